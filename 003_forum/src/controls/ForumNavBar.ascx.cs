/*
 * Renders the forum navigation bar: a breadcrumb trail, a title or logo, and account, moderation
 * and admin links chosen by the member in Session. On each load, Page_Load resets every
 * placeholder to the logged-out layout, picks title or logo from ConfigMgr and then calls
 * buildForumLinks to reveal links by login state and roles. Hosting pages build the trail through
 * addCrumb and clearCrumbs, which append to or empty the forum_crumb_link label. Exceptions in
 * these methods are logged through MGLogger and not rethrown.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using fentedor.bin;
using fentedor.forum.DAL;
using fentedor.forum.DAL.DAO;

namespace fentedor.forum.controls
{
	public abstract class ForumNavBar : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.PlaceHolder plcWatchList;
		protected System.Web.UI.WebControls.PlaceHolder plcLogin;
		protected System.Web.UI.WebControls.PlaceHolder plcRegister;
		protected System.Web.UI.WebControls.PlaceHolder plcLogout;
		protected System.Web.UI.WebControls.PlaceHolder plcAccount;
		protected System.Web.UI.WebControls.PlaceHolder plcMembers;
		protected string ImageDirectory;
		protected string PageDirectory;
		protected string forumStyleSheet;
		protected System.Web.UI.WebControls.PlaceHolder plcWebLog;
		protected System.Web.UI.WebControls.PlaceHolder plc_crumbBorder;
		protected System.Web.UI.WebControls.PlaceHolder plcForumLogo;
		protected System.Web.UI.WebControls.Label lblForumTitle;
		protected System.Web.UI.WebControls.PlaceHolder plcForumTitle;
			protected Label forum_crumb_link;
		protected System.Web.UI.WebControls.PlaceHolder plcPendingPosts;
		protected System.Web.UI.WebControls.PlaceHolder plcModerate;
		protected System.Web.UI.WebControls.PlaceHolder plcAdminMembers;

		public void addCrumb(string crumb_name, string crumb_url)
		{
			try
			{
				// The arrow image goes only between crumbs: the first call adds just a link, and
				// the second adds an arrow and then its link.
				if(forum_crumb_link.Text != "")
				{
					forum_crumb_link.Text += "<img src=\"" + ConfigMgr.GetImageDirectory() + "arrow_breadcrumbs.gif\" hspace=\"5\" border=\"0\"/>";
				}
				forum_crumb_link.Text += "<A class=forumNavBarCrumbLink href=\"";
				// The URL and name are HTML-encoded so quotes or angle brackets in them cannot
				// break the anchor markup.
				forum_crumb_link.Text += Server.HtmlEncode(crumb_url);
				forum_crumb_link.Text += "\">" + Server.HtmlEncode(crumb_name) + "</A>";
				// Showing the border here covers crumbs added after Page_Load has already hidden
				// it.
				plc_crumbBorder.Visible = true;
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}

		public void clearCrumbs()
		{
			try
			{
				// Only the text is cleared; plc_crumbBorder keeps whatever visibility it had.
				forum_crumb_link.Text = "";
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}

		private void buildForumLinks()
		{
			try
			{
				// A missing session entry gives null and falls to the logged-out branch; an entry
				// of another type makes the cast throw, which is logged.
				Forum_MemberDS.Forum_MemberRow member = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
				if(member != null && member.logged_in)
				{
					plcAccount.Visible = true;
					plcLogin.Visible = false;
					plcLogout.Visible = true;
					plcRegister.Visible = false;
					plcWatchList.Visible = true;

					// Admins get the admin-members, web log and moderate links, while other
					// logged-in members get plcMembers instead.
					if(member.admin)
					{
						plcAdminMembers.Visible = true;
						plcWebLog.Visible = true;
						plcModerate.Visible = true;
					}
					else
					{
						plcMembers.Visible = true;
					}

					// Being admin or moderator of group 0 also shows the moderate link, even for
					// non-admins.
					if(fentedor.forum.DAL.DAO.Forum_GroupDAO.isGroupAdmin(0 , member.ID) || fentedor.forum.DAL.DAO.Forum_GroupDAO.isGroupModerator(0,member.ID))
					{
						plcModerate.Visible = true;
					}
					
					// Pending posts are queried only for members who can moderate; when there are
					// any, the crumb border is shown too.
					if(plcModerate.Visible)
					{	
						plcPendingPosts.Visible = Forum_PostDAO.checkPendingPosts(member.ID);
						if ( plcPendingPosts.Visible == true )
						{
							plc_crumbBorder.Visible = true;
						}
					}
				}
				else
				{
					// This repeats the Page_Load defaults, and plcPendingPosts stays hidden from
					// there.
					plcAccount.Visible = false;
					plcLogin.Visible = true;	
					plcLogout.Visible = false;
					plcRegister.Visible = true;
					plcWatchList.Visible = false;
					plcMembers.Visible = false;
					plcAdminMembers.Visible = false;
					plcWebLog.Visible = false;
					plcModerate.Visible = false;
				}
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so Page_Load is attached before the base class raises
			// Init.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
				//hide by default
				plcAccount.Visible = false;
				plcLogin.Visible = true;
				plcLogout.Visible = false;
				plcRegister.Visible = true;
				plcWatchList.Visible = false;
				plcMembers.Visible = false;
				plcAdminMembers.Visible = false;
				plcWebLog.Visible = false;
				plcModerate.Visible = false;
				plc_crumbBorder.Visible = false;
				plcForumTitle.Visible = false;
				plcForumLogo.Visible = false;
				plcPendingPosts.Visible = false;

				// An empty configured title hides the title and shows the logo instead.
				lblForumTitle.Text = ConfigMgr.GetForumTitle();
		
				if(lblForumTitle.Text != "" )
				{
					plcForumTitle.Visible = true;
				}
				else
				{
					plcForumLogo.Visible = true;
				}

				// Crumbs added before this control's Load is raised keep the border visible after
				// the reset above.
				if(forum_crumb_link.Text != "")
				{
					plc_crumbBorder.Visible = true;
				}
					
			ImageDirectory = ConfigMgr.GetImageDirectory();
			PageDirectory = ConfigMgr.GetPageDirectory();
			forumStyleSheet = ConfigMgr.GetForumStyleSheet();
			

			// load the links based on member info
			buildForumLinks();
		}
	}
}
