/*
 * Shows the public profile of the member selected by the id query-string value, along with the
 * messaging and admin panels. Page_PreRender hides both panels first. fillProfileInfo then fills
 * the labels from the member row and shows each panel only when its conditions hold. Breadcrumbs
 * are added on the first request only.
 */
namespace fentedor.forum
{
	#region using directives
	
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	using fentedor.bin;
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using fentedor.forum.controls;
	
	#endregion
	
	public class forum_profile : forum_Base
	{
		protected Label account_email;
		protected Label account_name_first;
		protected Label account_name_last;
		protected Label account_website_url;
		protected Label account_avatar_image;
		protected Label account_joined;
		protected Label account_post_count;
		protected Label account_full_name;
		protected Label account_company;
		protected PlaceHolder plcAdmin;
		protected ForumNavBar forum_navbar;
		protected PlaceHolder plcMessage;
		protected Label not_valid_label;
		protected HtmlGenericControl content;
		protected HtmlGenericControl not_valid;
		protected string user_id;

		#region private void Page_PreRender(object sender, EventArgs e)
		private void Page_PreRender(object sender, EventArgs e)
		{
			try
			{
				this.plcAdmin.Visible=false;
				this.plcMessage.Visible=false;

				fillProfileInfo();

				if(!this.Page.IsPostBack)
				{
					this.forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
					this.forum_navbar.addCrumb("Member Profile", ConfigMgr.GetPageDirectory() + "forum_profile" + "&id=" + this.Request.QueryString["id"]);
				}
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion

		#region private void fillProfileInfo()
		private void fillProfileInfo()
		{
			try
			{
				// A missing or non-numeric id makes int.Parse throw into the outer catch, leaving
				// user_id null and the labels empty.
				int id = int.Parse(this.Request.QueryString["id"]);
				user_id = this.Request.QueryString["id"];
				Forum_MemberDAO dao = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow row = dao.loadForumMember(id);

				if(row!=null)
				{
					this.account_company.Text = Server.HtmlEncode(row.company);
					// The email, website and avatar labels take markup built by the DAO, while
					// company and full name are HTML-encoded here.
					this.account_email.Text = dao.getEmailLink(row);
					this.account_full_name.Text = Server.HtmlEncode(row.full_name);
					this.account_website_url.Text = dao.getWebsiteLink(row);
					this.account_avatar_image.Text = dao.getAvatarImage(row);
					this.account_joined.Text = row.joined_date;
					this.account_post_count.Text = row.post_count.ToString();
				}
				else 
				{
					this.content.Visible=false;
					this.not_valid.Visible=true;
					this.not_valid_label.Text="The specified member was not found.";
				}

				//
				// message links
				//
				try
				{	
					// The message panel needs both the site-wide messaging setting and the
					// member's own allow_messaging setting. When the member was not found, row is
					// null, this line throws, and the empty catch leaves both panels hidden.
					if(ConfigMgr.AllowMessaging() && row.allow_messaging)
					{
						this.plcMessage.Visible=true;
					}

					// row is reused here to hold the viewer's session member. With no session
					// member, row.admin throws and the admin panel stays hidden.
					row = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
					if(row.admin)
					{
						//
						// person looking is admin
						//
						this.plcAdmin.Visible=true;
					}
				}
				catch{}
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PreRender += new EventHandler(this.Page_PreRender);
		}
	}
}
