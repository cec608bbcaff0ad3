/*
 * Lets a forum admin view and edit one member's account, picked by the user_id query value: the
 * member's details, password and avatar. On each request PreRender stores a Navigator return URL
 * in session and sends non-admins to the login page. On the first load only, it adds breadcrumbs
 * and fills the inputs through loadCurrentAccountInfo. The click handlers run before PreRender, so
 * the ones that change data check memberIsAdmin themselves. Each of them loads the member through
 * a new Forum_MemberDAO, saves with update(), and reloads the inputs from the stored row.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using fentedor.bin;
using fentedor.forum.controls;
using fentedor.forum.DAL;
using fentedor.forum.DAL.DAO;

namespace fentedor.forum.admin
{
	/// <summary>
	///		Summary description for admin_user_edit.
	/// </summary>
	public class admin_user_edit : forum_Base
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

		protected System.Web.UI.WebControls.RequiredFieldValidator validator_account_email_required;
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
		protected System.Web.UI.WebControls.Label account_current_password;

		protected System.Web.UI.HtmlControls.HtmlInputButton action_browse;
		protected System.Web.UI.HtmlControls.HtmlInputButton deleteAvatarButton;


		protected ForumNavBar admin_navbar;
		/// <summary>
		/// Set by loadCurrentAccountInfo to none.gif when the member has no avatar, otherwise to
		/// the file name under users/.
		/// </summary>
		protected string avatar_image;

		private void Page_PreRender(object sender, System.EventArgs e)
		{
			Navigator nav = new Navigator();
			// The return URL carries the same user_id query value, so it points back to this
			// member's edit page.
			nav._return_url = ConfigMgr.GetPageDirectory() + "admin/admin_user_edit&user_id=" + Request.QueryString["user_id"];
			Session[ConfigMgr.GetAppPrefix() + "navigator"] = nav;
			
			

			bool isAdmin = false;
			// A missing session member or a failed cast leaves isAdmin false, so the request is
			// treated as a non-admin's.
			try
			{
				isAdmin = ((Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"]).admin;
			}
			catch(Exception) {}
			if(!isAdmin)
			{
				try
				{
					// Redirect ends the response by throwing, and the empty catch absorbs that;
					// the return still skips filling the form.
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");
				}
				catch(Exception) {}
				return;
			}
			
			try
			{
				// Filling only on the first load keeps the admin's posted edits in the inputs
				// across postbacks; after a successful save the handlers reload the inputs
				// themselves.
				if(!this.Page.IsPostBack)
				{	
					
					admin_navbar.addCrumb("Users", ConfigMgr.GetPageDirectory() + "admin/admin_users");
					admin_navbar.addCrumb("Edit User", ConfigMgr.GetPageDirectory() + "admin/admin_user_edit&user_id=" + Request.QueryString["user_id"]);

					loadCurrentAccountInfo();					

				}
				
			}
			
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		/// <summary>
		/// Load in the information about the current member into the text boxes
		/// </summary>
		private void loadCurrentAccountInfo()
		{
			try
			{

				// int.Parse throws on a missing or non-numeric user_id; the catch below logs it
				// and the inputs keep whatever they already held.
				int user_id = int.Parse(Request.QueryString["user_id"]);
				Forum_MemberDAO dao = new Forum_MemberDAO();

				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

				account_company.Value = mem.company;
				account_email.Value = mem.email;
				account_name_first.Value = mem.name_first;
				account_name_last.Value = mem.name_last;
				// Only the length of the stored password is shown, as asterisks in brackets; a
				// 6-character password displays as [******].
				account_current_password.Text = "[" + new String('*', mem.password.Length) + "]";
				account_website_url.Value = mem.website_url;

				// An empty forum_avatar means the default image.
				if(mem.forum_avatar == "")
				{
					avatar_image = "none.gif";
				}
				else
				{
					avatar_image = "users/" + mem.forum_avatar;
				}
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}


		


		override protected void OnInit(EventArgs e)
		{	
			// The handlers are wired before base.OnInit, which wires the base class's Load
			// handler.
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.submit_update_account.ServerClick += new System.EventHandler(this.submit_update_account_ServerClick);
			this.action_browse.ServerClick += new System.EventHandler(this.action_browse_ServerClick);
			this.deleteAvatarButton.ServerClick += new System.EventHandler(this.deleteAvatarButton_ServerClick);
			this.submit_update_password.ServerClick += new System.EventHandler(this.submit_update_password_ServerClick);
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}


		/// <summary>
		/// Determines whether a user exists with the specified email address.
		/// </summary>
		/// <returns></returns>
		private bool userExists()
		{
			try
			{

				int user_id = int.Parse(Request.QueryString["user_id"]);
				Forum_MemberDAO dao = new Forum_MemberDAO();

				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

				//if the emails are the same, the user does not already exist!
				if(this.account_email.Value.Trim() == mem.email)
				{
					// The comparison is exact and case-sensitive against the stored value, so a
					// change of case alone is still checked through emailInUse.
					return false;
				}
				
				//otherwise see if another member has the same email
				return dao.emailInUse(this.account_email.Value.Trim());

			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
				// Any failure counts as a clash, so the account handler shows the user-exists
				// label and saves nothing.
				return true;
			}
		}


		/// <summary>
		/// Updates the password on the database
		/// </summary>
		/// <returns></returns>
		private bool processPasswordUpdate()
		{
			try
			{
				
				int user_id = int.Parse(Request.QueryString["user_id"]);
				Forum_MemberDAO dao = new Forum_MemberDAO();

				// dao.update() takes no row, so the change must be made to the row loaded by this
				// same dao.
				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

			
				mem.password = this.account_password1.Value.Trim();	//un-hashed password

				dao.update();

				return true;
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
				// false makes the click handler show the error label instead of the success label.
				return false;
			}
		}

		/// <summary>
		/// Updates general information about the account.
		/// </summary>
		/// <returns></returns>
		private bool processAccountUpdate()
		{
			try
			{
				
				int user_id = int.Parse(Request.QueryString["user_id"]);
				Forum_MemberDAO dao = new Forum_MemberDAO();

				// Every field is trimmed before saving; the email written here has already passed
				// userExists in the click handler.
				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

			
				mem.company = this.account_company.Value.Trim();
				mem.email = this.account_email.Value.Trim();
				mem.name_first = this.account_name_first.Value.Trim();
				mem.name_last = this.account_name_last.Value.Trim();				
				mem.website_url = this.account_website_url.Value.Trim();
				
				dao.update();

				return true;
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
				return false;
			}
		}

		#region Event Handlers
		private void submit_update_account_ServerClick(object sender, System.EventArgs e)
		{
			// Stops non-admins before any validation or save.
			if(!memberIsAdmin()) return;
			try
			{
				// These validators are switched on for this click, and Page.Validate then checks
				// all enabled validators, including the password-match compare enabled here too.
				this.validation_summary_account.Enabled = true;
				this.validator_account_email_required.Enabled = true;
				this.validator_account_email_valid.Enabled = true;				
				this.validator_account_passwords_match.Enabled = true;							
			
				Page.Validate();
				if(Page.IsValid)
				{
					// An email that another member already uses shows the user-exists label and
					// saves nothing.
					if(!userExists())
					{
						if(processAccountUpdate())
						{
							this.validator_update_account_success_label.Visible = true;
							// The reload shows the saved, trimmed values and refreshes the
							// password mask and avatar.
							this.loadCurrentAccountInfo();
						}
						else
						{
							this.validator_update_account_error_label.Visible = true;
						}
					
					}
					else
					{
						this.validator_update_account_user_exists_label.Visible = true;
					}
				}

			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
				this.validator_update_account_error_label.Visible = true;
			}
		}
		
		private void submit_update_password_ServerClick(object sender, System.EventArgs e)
		{
			if(!memberIsAdmin()) return;
			try
			{
				// Only the password validators and their summary are switched on for this click
				// before Page.Validate.
				this.validation_summary_password.Enabled = true;
				this.validator_account_password1_required.Enabled = true;
				this.validator_account_password2_required.Enabled = true;				
				this.validator_account_passwords_match.Enabled = true;							
			
				Page.Validate();
				if(Page.IsValid)
				{
					if(processPasswordUpdate())
					{
						this.validator_update_password_success_label.Visible = true;
						// The reload updates the asterisk mask to the new password's length.
						this.loadCurrentAccountInfo();
					}
					else
					{
						this.validator_update_password_error_label.Visible = true;
					}
					
				}

			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
				this.validator_update_password_error_label.Visible = true;
			}
		}


		private void action_browse_ServerClick(object sender, System.EventArgs e)
		{
			try
			{

				// The id is parsed to an int before it goes into the URL, so only a number is
				// passed on; a bad id, or the exception Redirect throws to end the response, is
				// absorbed by the empty catch.
				int user_id = int.Parse(Request.QueryString["user_id"]);
				//redirect the member to the browse avatar page
				Response.Redirect(fentedor.bin.ConfigMgr.GetPageDirectory() + "forum_avatar&user_id=" + user_id.ToString());
			}
			catch{}
		}
		private void deleteAvatarButton_ServerClick(object sender, System.EventArgs e)
		{
			// Stops non-admins before the avatar is cleared.
			if(!memberIsAdmin()) return;
			try
			{
				int user_id = int.Parse(Request.QueryString["user_id"]);

				//create the DAO
				Forum_MemberDAO dao = new Forum_MemberDAO();

				//load the member
				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

				//update the forum_avatar to indicate that the member is using the default avatar if there is no avatar defined
				mem.forum_avatar = "";

				dao.update();

				// The reload sets avatar_image back to none.gif for this render.
				loadCurrentAccountInfo();
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}
		#endregion
	
	
	}
}
