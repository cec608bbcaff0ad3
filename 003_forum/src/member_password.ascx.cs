/*
 * Mails a member their stored password after they enter their e-mail address. Four tables act as
 * states: the lookup form, not found, sent and error. The first GET shows the form alone, and any
 * postback runs sendPassword, which looks the member up and sends synchronously so the page can
 * report whether mailing succeeded.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace fentedor.forum
{
	using fentedor.bin;
	using fentedor.forum.DAL.DAO;
	using fentedor.forum.DAL;

	/// <summary>
	///		Summary description for member_password.
	/// </summary>
	public class member_password : forum_Base
	{
		protected System.Web.UI.HtmlControls.HtmlInputText member_email;
		protected System.Web.UI.HtmlControls.HtmlTable tbl_find;
		protected System.Web.UI.HtmlControls.HtmlTable tbl_notfound;
		protected System.Web.UI.HtmlControls.HtmlTable tbl_confirm;
		protected System.Web.UI.HtmlControls.HtmlTable tbl_error;
		protected System.Web.UI.HtmlControls.HtmlInputButton submit_password;
		/// <summary>
		/// Filled from configuration before each render for the page to show.
		/// </summary>
		protected string support_email;

		
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			support_email = fentedor.bin.ConfigMgr.GetSupportEmail();

			if (!this.Page.IsPostBack) 
			{
				this.tbl_find.Visible	 = true;
				this.tbl_confirm.Visible = false;
				this.tbl_notfound.Visible= false;
				this.tbl_error.Visible	 = false;
				return;
			}

			// Any postback runs the lookup, since no button handler is wired up.
			sendPassword();
		}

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
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}

		private void sendPassword()
		{ 
			try
			{
				Forum_MemberDAO	dataAccess = new Forum_MemberDAO();
				// A null result means no member has that trimmed address, so the form stays
				// visible with the not-found notice for another try.
				Forum_MemberDS.Forum_MemberRow forum_member = dataAccess.loadForumMemberByEmail(this.member_email.Value.Trim());

				if (forum_member == null) 
				{					
					this.tbl_find.Visible	 = true;
					this.tbl_confirm.Visible = false;
					this.tbl_notfound.Visible= true;
					this.tbl_error.Visible	 = false;
				}
				else 
				{
					MailManager mailManager = new MailManager();
					mailManager.sendLostPassword(forum_member.full_name, forum_member.email, forum_member.password);
						
					// Unlike registration, the send happens on this thread, so its result decides
					// between the confirmation and the error table.
					bool sendResponse = mailManager.sendMessageWithResponse();
						
					if (sendResponse == true) 
					{
						//Email Sent
						this.tbl_find.Visible	 = false;
						this.tbl_confirm.Visible = true;
						this.tbl_notfound.Visible= false;
						this.tbl_error.Visible	 = false;
					}
					else 
					{
						//Error occurred
						this.tbl_find.Visible	 = true;
						this.tbl_confirm.Visible = false;
						this.tbl_notfound.Visible= false;
						this.tbl_error.Visible	 = true;
					}
				}
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
				MGLogger.logMessage("ERROR SENDING PASSWORD LOOKUP EMAIL");
				// An exception gives the same view as a failed send: the form with the error
				// table.
				this.tbl_find.Visible	 = true;
				this.tbl_confirm.Visible = false;
				this.tbl_notfound.Visible= false;
				this.tbl_error.Visible	 = true;
			}
		}
	}//end class
}//end namespace
