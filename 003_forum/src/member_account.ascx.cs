/*
 * Shows and edits the signed-in member's own record: name, company, website, e-mail, privacy
 * flags, password and avatar, with links out to the avatar and signature pages. The session entry
 * under prefix + "member" is the shared state, and every handler casts it to a Forum_MemberRow.
 * Each handler that saves reloads that row by ID through a Forum_MemberDAO, changes it, calls
 * update() on the same DAO and puts the reloaded row back in session. PreRender runs after the
 * click handlers, so it only fills the form itself on a first GET. It also records this page in
 * the session navigator so member_login can come back here.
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
	using fentedor.forum.controls;
	using fentedor.forum.DAL.DAO;
	using fentedor.forum.DAL;
    
    /// <summary>
	///		Summary description for member_account.
	/// </summary>
	public class member_account : forum_Base
	{
		protected System.Web.UI.HtmlControls.HtmlInputText account_name_first;
		protected System.Web.UI.HtmlControls.HtmlInputText account_name_last;
		protected System.Web.UI.HtmlControls.HtmlInputText account_company;
		protected System.Web.UI.HtmlControls.HtmlInputText account_website_url;
		protected System.Web.UI.HtmlControls.HtmlInputText account_email;
		protected System.Web.UI.HtmlControls.HtmlInputButton submit_update_account;
		protected System.Web.UI.HtmlControls.HtmlInputButton submit_update_password;
		protected System.Web.UI.HtmlControls.HtmlInputText account_password1;
		protected System.Web.UI.HtmlControls.HtmlInputText account_password2;
		protected System.Web.UI.WebControls.RegularExpressionValidator validator_account_email_valid;
		protected System.Web.UI.WebControls.RequiredFieldValidator validator_account_password1_required;
		protected System.Web.UI.WebControls.RequiredFieldValidator validator_account_password2_required;
		protected System.Web.UI.WebControls.CompareValidator validator_account_passwords_match;
		protected System.Web.UI.WebControls.ValidationSummary validation_summary_password;
		protected System.Web.UI.WebControls.ValidationSummary validation_summary_account;
		protected System.Web.UI.WebControls.Label validator_update_account_error_label;
		protected System.Web.UI.WebControls.Label validator_update_password_error_label;
		protected System.Web.UI.WebControls.Label validator_update_account_success_label;
		protected System.Web.UI.WebControls.Label validator_update_password_success_label;

		protected System.Web.UI.WebControls.Label validator_update_account_user_exists_label;
		/// <summary>
		/// Shows the current password masked rather than in clear text.
		/// </summary>
		protected System.Web.UI.WebControls.Label account_current_password;
		protected System.Web.UI.WebControls.CheckBox chkHideEmail;
		protected System.Web.UI.WebControls.CheckBox chkAllowMessage;
		/// <summary>
		/// Receives the avatar HtmlImage that loadCurrentAccountInfo builds in code.
		/// </summary>
		protected System.Web.UI.WebControls.Panel imagePanelBox;
		protected System.Web.UI.HtmlControls.HtmlInputButton action_browse;
		protected System.Web.UI.HtmlControls.HtmlInputButton Button3;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.WebControls.Label lblSignature;
		protected System.Web.UI.HtmlControls.HtmlInputButton signatureButton;
		protected System.Web.UI.WebControls.RequiredFieldValidator validator_account_first_name_required;
		/// <summary>
		/// Shown only when the site configuration allows member messaging.
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder plcMessage;
	
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			// The navigator is stored before the login check below, so a visitor bounced to
			// member_login is sent back here by getTransferURL after logging in.
			Navigator nav = new Navigator();
			nav._return_url = ConfigMgr.GetPageDirectory() + "member_account";
			this.Session[ConfigMgr.GetAppPrefix() + "navigator"] = nav;

			try
			{
				plcMessage.Visible = ConfigMgr.AllowMessaging();

				// The "as" cast gives null both when nothing is in session and when logout has
				// left an empty string there; either case sends the visitor to the login page.
				Forum_MemberDS.Forum_MemberRow member = this.Session[ConfigMgr.GetAppPrefix() + "member"] as Forum_MemberDS.Forum_MemberRow;
				if (member == null)
				{
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login");
					return;
				}
			}
			catch
			{}

			try
			{
				// On a postback the click handlers have already refreshed the form where needed,
				// so loading here would overwrite what they set.
				if (!this.Page.IsPostBack) 
				{
					loadCurrentAccountInfo();
					forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
					forum_navbar.addCrumb("My Account", ConfigMgr.GetPageDirectory() + "member_account");

				}	
		

			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
		}

	
		/// <summary>
		/// Rebuilds the form from a fresh database copy of the session member, so the page shows
		/// saved values rather than the possibly stale session row.
		/// </summary>
		private void loadCurrentAccountInfo() 
		{
			try 
			{
				Forum_MemberDAO dataAccess	= new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow forum_member	= (Forum_MemberDS.Forum_MemberRow)this.Session[ConfigMgr.GetAppPrefix() + "member"];

				forum_member					= dataAccess.loadForumMember(forum_member.ID);

				account_company.Value			= forum_member.company;
				account_email.Value				= forum_member.email;
				account_name_first.Value		= forum_member.name_first;
				account_name_last.Value			= forum_member.name_last;
				// Shows one asterisk per character, so a 7-character generated password becomes
				// "[*******]".
				account_current_password.Text	= "[" + new string('*', forum_member.password.Length) + "]";
				account_website_url.Value		= forum_member.website_url;
				chkHideEmail.Checked			= forum_member.hide_email;
				chkAllowMessage.Checked			= forum_member.allow_messaging;
				// Turns stored CRLF line breaks into HTML breaks so a multi-line signature keeps
				// its lines in the label.
				lblSignature.Text				= forum_member.signature.Replace("\r\n","<br>");
					
				// Create a new HtmlImage.
				HtmlImage myImage = new HtmlImage();

				// Set the src property.
				if (forum_member.forum_avatar == "") 
				{
					// An empty avatar name means the member has none, so a placeholder image from
					// the shared image directory is shown.
					myImage.Src = ConfigMgr.GetImageDirectory() + "none.gif";
				} 
				else 
				{
					myImage.Src = ConfigMgr.GetAvatarUserDirectory() + forum_member.forum_avatar;
				}

				// Align the image using the ALIGN attribute.
				myImage.Align = "center";

					// Assign the image to the Image panel
				imagePanelBox.Controls.Add(myImage);
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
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
			this.submit_update_account.ServerClick += new System.EventHandler(this.submit_update_account_ServerClick);
			this.signatureButton.ServerClick += new System.EventHandler(this.signatureButton_ServerClick);
			this.action_browse.ServerClick += new System.EventHandler(this.action_browse_ServerClick);
			this.Button3.ServerClick += new System.EventHandler(this.Button3_ServerClick);
			this.submit_update_password.ServerClick += new System.EventHandler(this.submit_update_password_ServerClick);
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}

		/// <summary>
		/// Tells whether the e-mail typed in the form already belongs to another member, so the
		/// account update can refuse it.
		/// </summary>
		private bool userExists()
		{
			try 
			{
				//If the current e-mail is the same as the e-mail
				//in the form, return false
				if (account_email.Value.Trim().Equals(((Forum_MemberDS.Forum_MemberRow)this.Session[ConfigMgr.GetAppPrefix() + "member"]).email)) 
				{
					return false;
				}

				Forum_MemberDAO dataAccess	= new Forum_MemberDAO();
				return dataAccess.emailInUse(account_email.Value.Trim());
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
				// A failed lookup counts as "exists", so the update is refused rather than risking
				// a duplicate address.
				return true;
			}
		}

		private bool processPasswordUpdate()
		{
			try 
			{ 
				Forum_MemberDS.Forum_MemberRow forum_member	= (Forum_MemberDS.Forum_MemberRow)this.Session[ConfigMgr.GetAppPrefix() + "member"];
				Forum_MemberDAO dataAccess					= new Forum_MemberDAO();

				// update() is given no row, so the reload and the save go through this one
				// dataAccess instance.
				forum_member								= dataAccess.loadForumMember(forum_member.ID);
				forum_member.password						= account_password1.Value.Trim();
				dataAccess.update();
					
				// The refreshed row replaces the session copy so later requests mask and compare
				// against the new values.
				this.Session[ConfigMgr.GetAppPrefix() + "member"] = forum_member;
				return true;
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
				return false;
			}
		}

		private bool processAccountUpdate()
		{
			try 
			{
				Forum_MemberDS.Forum_MemberRow forum_member = (Forum_MemberDS.Forum_MemberRow)this.Session[ConfigMgr.GetAppPrefix() + "member"];
				Forum_MemberDAO dataAccess = new Forum_MemberDAO();
				forum_member = dataAccess.loadForumMember(forum_member.ID);
				// Saving the profile also marks the account active.
				forum_member.active = true;
				forum_member.company = account_company.Value.Trim();
				forum_member.name_first = account_name_first.Value.Trim();
				forum_member.name_last = account_name_last.Value.Trim();
				forum_member.website_url = account_website_url.Value.Trim();
				forum_member.email = account_email.Value.Trim();
					
				forum_member.hide_email = chkHideEmail.Checked;
				forum_member.allow_messaging = chkAllowMessage.Checked;

				// If emails are being hidden, the name MUST be filled in.
				if ( (forum_member.hide_email == true) && (forum_member.name_first == "") && (forum_member.name_last == "") ) 
				{
					return false;
				}

				dataAccess.update();
					
				this.Session[ConfigMgr.GetAppPrefix() + "member"] = forum_member;

				return true;
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
				return false;
			}
		}
		/// <summary>
		/// Runs the account validators, then the e-mail clash check, then the save, showing exactly
		/// one of the success, error or "user exists" labels.
		/// </summary>
		private void submit_update_account_ServerClick(object sender, EventArgs e)
		{
			try 
			{
				validation_summary_account.Enabled					= true;
				validator_account_first_name_required.Enabled		= true;
				validator_account_passwords_match.Enabled			= true;
				// Page.Validate() checks every enabled validator, so only the ones switched on
				// here decide IsValid for this form.
				this.Page.Validate();

				if (this.Page.IsValid) 
				{
					if (!userExists())
					{
						if (processAccountUpdate())
						{
							validator_update_account_success_label.Visible = true;
							// Reloads the form from the database so the saved values appear, since
							// PreRender skips loading on a postback.
							loadCurrentAccountInfo();
						}
						else
						{
							validator_update_account_error_label.Visible = true;
						}
					}
					else 
					{
						validator_update_account_user_exists_label.Visible = true;
					}
				}
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);	
				validator_update_account_error_label.Visible = true;
			}
		}

		/// <summary>
		/// Same pattern as the account update, but only the two password fields are validated and
		/// no e-mail check is needed.
		/// </summary>
		private void submit_update_password_ServerClick(object sender, EventArgs e)
		{
			try 
			{
				validation_summary_password.Enabled				= true;
				validator_account_password1_required.Enabled	= true;
				validator_account_password2_required.Enabled	= true;
				validator_account_passwords_match.Enabled		= true;
				this.Page.Validate();

				if (this.Page.IsValid) 
				{
					if (processPasswordUpdate()) 
					{
						validator_update_password_success_label.Visible = true;
						loadCurrentAccountInfo();
					}
					else 
					{
						validator_update_password_error_label.Visible = true;
					}
				}
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);	
				validator_update_password_error_label.Visible = true;
			}
		}

		/// <summary>
		/// Avatar choice happens on its own page; Redirect ends this request, and the empty catch
		/// keeps that from being logged.
		/// </summary>
		private void action_browse_ServerClick(object sender, System.EventArgs e)
		{
			try
			{
				Response.Redirect(ConfigMgr.GetPageDirectory() + "forum_avatar");
			}
			catch
			{}	
		}

		/// <summary>
		/// Clears the stored avatar name, which loadCurrentAccountInfo then shows as the
		/// placeholder image.
		/// </summary>
		private void Button3_ServerClick(object sender, System.EventArgs e)
		{
			try
			{
				Forum_MemberDS.Forum_MemberRow forum_member = (Forum_MemberDS.Forum_MemberRow)this.Session[ConfigMgr.GetAppPrefix() + "member"];
				Forum_MemberDAO dataAccess = new Forum_MemberDAO();
				forum_member = dataAccess.loadForumMember(forum_member.ID);
				forum_member.forum_avatar = "";
				dataAccess.update();
					
				this.Session[ConfigMgr.GetAppPrefix() + "member"] = forum_member;
				loadCurrentAccountInfo();
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
		}

		/// <summary>
		/// Signature editing happens on a separate page; the redirect ends this request.
		/// </summary>
		private void signatureButton_ServerClick(object sender, System.EventArgs e)
		{
			try
			{
				Response.Redirect(ConfigMgr.GetPageDirectory() + "forum_signature");
			}
			catch
			{}	
		}
	}//end class
}//end namespace
