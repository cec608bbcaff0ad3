/*
 * Writes and emails a private message to the member named by member_id in the query string, using
 * an FCKeditor body. Page_PreRender runs on every request. It picks the compose or result panel
 * from sentMessage, which the send button's handler sets before PreRender runs. It then sets the
 * editor paths, loads the recipient, stores a navigator, sends guests to login, and pre-fills the
 * signature on the first load. sendMessage loads the recipient itself because it runs before
 * PreRender fills forumMember.
 */
namespace fentedor.forum
{
	#region using directives

	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using FredCK.FCKeditorV2;

	using fentedor.bin;
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using fentedor.forum.controls;
	
	#endregion
	
	/// <summary>
	/// Page for sending a private message to a member.
	/// </summary>
	public class forum_send_message : forum_Base
	{
		protected Label lblNewAuthor;
		protected FCKeditor postBackBody;
		protected TextBox txtSubject;
		protected ForumNavBar forum_navbar;
		/// <summary>
		/// Set after every send attempt, successful or not, and it switches the page to the result
		/// panel.
		/// </summary>
		private bool sentMessage = false;

		private Forum_MemberDS.Forum_MemberRow forumMember;
		protected HtmlInputButton sendButton;
		protected Label lblCategoryName;
		protected PlaceHolder plcEmailTable;
		protected PlaceHolder plcReturnTable;

		private void Page_PreRender(object sender, EventArgs e)
		{
			if(sentMessage)
			{
				this.plcEmailTable.Visible=false;
				this.plcReturnTable.Visible=true;
			}
			else 
			{
				this.plcEmailTable.Visible=true;
				this.plcReturnTable.Visible=false;
			}
			
			
			try
			{
				this.postBackBody.BasePath = ConfigMgr.getBasePath() + @"FCKeditor/";
				this.postBackBody.SkinPath = ConfigMgr.getBasePath() + @"FCKeditor/editor/skins/" + ConfigMgr.GetTextBoxButtonType() + @"/";
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}

			// This parse is outside any try in this method, so a missing or non-numeric member_id
			// throws out of PreRender.
			int member_id= int.Parse(Request.QueryString["member_id"]);
			Forum_MemberDAO mdao = new Forum_MemberDAO();
			forumMember = mdao.loadForumMember(member_id);

			lblNewAuthor.Text = Server.HtmlEncode(forumMember.full_name);

			Navigator navigator = new Navigator();
			navigator._return_url = ConfigMgr.GetPageDirectory() + "forum_send_message" + "&member_id=" + member_id.ToString();
			Session[ConfigMgr.GetAppPrefix() + "navigator"]=navigator;

			//
			//	Check for signature.
			//
			try
			{
				Forum_MemberDS.Forum_MemberRow sess_row= (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
				// A guest is sent to the login page before the signature is read.
				if(sess_row == null)
				{
					//
					// User must log in to send a message
					//
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login" + "&info=please_login");
				}
				// The signature is pre-filled only on the first load, so on a postback the editor
				// keeps the text the user typed.
				if(!Page.IsPostBack && sess_row.signature!="")
				{
					postBackBody.Value = "<br><br>" + sess_row.signature;
				}
			}catch{}


			if(!Page.IsPostBack)
			{
				updateForumTracker();
			}
		}
		#region private void updateForumTracker()
		private void updateForumTracker()
		{
			try
			{
				this.forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
				this.forum_navbar.addCrumb("Member Profile", ConfigMgr.GetPageDirectory() + "forum_profile" + "&id=" + forumMember.ID);
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion

		#region private void sendMessage()
		/// <summary>
		/// Checks the login again, reloads the recipient, and passes the subject, the editor body
		/// and the sender's row to MailManager. On success, the recipient's name is appended to
		/// sentMessageLabel's existing text. On failure or an exception, the label text is replaced
		/// with an error. Either way sentMessage becomes true.
		/// </summary>
		private void sendMessage()
		{
			try
			{
				//
				//	LOGIN CHECK
				//
				Forum_MemberDS.Forum_MemberRow sess_row = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
				if(sess_row == null)
				{
					//
					// User must log in to send a message
					//
					try
					{
						Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login" + "&info=please_login");
					}
					catch{}
					return;
				}
			
				int member_id= int.Parse(Request.QueryString["member_id"]);
				Forum_MemberDAO mdao = new Forum_MemberDAO();
				forumMember = mdao.loadForumMember(member_id);

				string subject = txtSubject.Text.Trim();
				string toName = forumMember.full_name;
				
				string body = postBackBody.Value;

				string toEmail = forumMember.email;
				MailManager mm = new MailManager();
				mm.sendPrivateMessage(toEmail, toName, subject, body, sess_row);

				if(mm.sendMessageWithResponse())
				{
					sentMessage=true;
					sentMessageLabel.Text+=toName;

				}
				else
				{
					sentMessage=true;
					sentMessageLabel.Text="Unable to send message to " + toName + ".  Please try again later.";
				}
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				sentMessage=true;
				sentMessageLabel.Text="Unable to send message.  Please try again later.";
			}
		}
		#endregion

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.sendButton.ServerClick +=new EventHandler (sendButton_ServerClick);
			this.returnButton.ServerClick +=new EventHandler (returnButton_ServerClick);
			this.PreRender +=new EventHandler (this.Page_PreRender);
		}
		#endregion

		private void sendButton_ServerClick(object sender, EventArgs e)
		{
			sendMessage();
		}
		protected HtmlInputButton returnButton;
		protected Label sentMessageLabel;

		private void returnButton_ServerClick(object sender, EventArgs e)
		{
			try
			{
				// Returns to the recipient's profile, using the raw member_id query-string value.
				Response.Redirect(ConfigMgr.GetPageDirectory() + "forum_profile" + "&id=" + Request.QueryString["member_id"]);
			}catch{}
		}
	}
}
