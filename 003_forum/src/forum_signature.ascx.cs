/*
 * Lets a logged-in forum member edit their signature in a rich-text editor. Page_PreRender sends
 * visitors with no session member to the login page and points the editor at its script and skin
 * folders. On first display it fills the editor and the breadcrumbs; on postback it saves the
 * posted text instead. submitSignature reloads the member row, writes the new signature, stores
 * the row back in session and redirects to the account page. Page_Load only records this page as
 * the session's return URL.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FredCK.FCKeditorV2;

namespace fentedor.forum
{
	/// <summary>
	/// Summary description for forum_signature.
	/// </summary>
	public class forum_signature : forum_Base
	{
		/// <summary>
		/// forum signature
		/// July 17, 2004 7:45 PM
		/// </summary>
		protected FredCK.FCKeditorV2.FCKeditor postBackBody;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;

#region Page_PreRender
private void Page_PreRender(object sender, System.EventArgs e)
			{
			DAL.Forum_MemberDS.Forum_MemberRow member = (DAL.Forum_MemberDS.Forum_MemberRow) Session[bin.ConfigMgr.GetAppPrefix()+"member"];
			try
			{
				// Reading a field of the session row throws when no member is stored, and the
				// catch turns that into a redirect to the login page.
				member.logged_in.GetType();
			}
			catch
			{
				Response.Redirect(bin.ConfigMgr.GetPageDirectory()+"member_login&info=please_login");
				return;
			}

			try
			{
				postBackBody.BasePath = fentedor.bin.ConfigMgr.getBasePath()+"FCKeditor/";
				postBackBody.SkinPath = fentedor.bin.ConfigMgr.getBasePath()+"FCKeditor/editor/skins/"+fentedor.bin.ConfigMgr.GetTextBoxButtonType()+"/";
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}

			// The editor paths are set before this branch on every request, whether the page is
			// being shown or saved.
			if (this.Page.IsPostBack)
			{
				submitSignature();
			}
			else
			{
				postBackBody.Value = member.signature;
				updateForumTracker();
			}
		}
#endregion

		private void updateForumTracker()
        {
			try
			{
				forum_navbar.addCrumb("Forum Home",bin.ConfigMgr.GetPageDirectory()+"forum");
				forum_navbar.addCrumb("My Account",bin.ConfigMgr.GetPageDirectory()+"member_account");
				forum_navbar.addCrumb("Modify Signature",bin.ConfigMgr.GetPageDirectory()+"forum_signature");
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}

		}

		#region submitSignature
private void submitSignature()
			{
			try
			{
				DAL.Forum_MemberDS.Forum_MemberRow member = (DAL.Forum_MemberDS.Forum_MemberRow) Session[bin.ConfigMgr.GetAppPrefix()+"member"];

				DAL.DAO.Forum_MemberDAO memberDAO = new DAL.DAO.Forum_MemberDAO();
				// The row is reloaded from the database by ID so that memberDAO holds the row it
				// will save; the session copy only supplies the ID.
				member = memberDAO.loadForumMember(member.ID);

                            member.signature = postBackBody.Value;
				memberDAO.update();
				
				// Replacing the session row lets later pages show the new signature without
				// loading the member again.
				Session[bin.ConfigMgr.GetAppPrefix()+"member"]= member;

				try
				{
					Response.Redirect(bin.ConfigMgr.GetPageDirectory()+"member_account");
				}
				catch
				{
				}
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
			}
#endregion

		#region OnInit
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}
		#endregion
		
		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				fentedor.bin.Navigator lo_navigator = new fentedor.bin.Navigator();
				lo_navigator._return_url = fentedor.bin.ConfigMgr.GetPageDirectory()+"forum_signature";
				Session[fentedor.bin.ConfigMgr.GetAppPrefix()+"navigator"] = lo_navigator;
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}
		#endregion
	}
}
