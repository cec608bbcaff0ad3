/*
 * Handles login, logout and self-registration, switching which HTML tables are visible for each
 * state. A successful login stores the member row from Forum_MemberDAO.login in session under
 * prefix + "member" and redirects to the URL kept in the session navigator, falling back to the
 * forum page. Registration creates the member row with a generated password, saves it, and mails
 * the password on a background thread. Logout clears the session entry to an empty string, which
 * checkMemberLoggedIn and member_account both treat as "not logged in". The submit buttons do not
 * validate on their own; each handler enables its own validators and calls Page.Validate().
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
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using fentedor.bin;

	/// <summary>
	///		Summary description for member_login.
	/// </summary>
	public class member_login : forum_Base
	{
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.HtmlControls.HtmlInputButton submit_login;
		protected System.Web.UI.HtmlControls.HtmlInputText register_email;
		protected System.Web.UI.HtmlControls.HtmlInputText login_password;
		protected System.Web.UI.HtmlControls.HtmlInputText register_name_last;
		protected System.Web.UI.HtmlControls.HtmlInputText register_company;
		protected System.Web.UI.HtmlControls.HtmlInputText register_website_url;
		protected System.Web.UI.WebControls.RegularExpressionValidator validator_register_email_valid;
		protected System.Web.UI.WebControls.RequiredFieldValidator validator_register_email_required;
		protected System.Web.UI.HtmlControls.HtmlInputText register_name_first;
		protected System.Web.UI.WebControls.ValidationSummary validation_summary_login;
		protected System.Web.UI.WebControls.ValidationSummary validation_summary_register;
		protected System.Web.UI.WebControls.RequiredFieldValidator validator_login_email_required;
		protected System.Web.UI.WebControls.RequiredFieldValidator validator_login_password_required;
		protected System.Web.UI.HtmlControls.HtmlInputText login_email;
		protected System.Web.UI.WebControls.Label validator_login_failed_label;
		protected System.Web.UI.WebControls.Label validator_register_failed_label;
		protected System.Web.UI.WebControls.Label validator_register_error_label;
		protected System.Web.UI.HtmlControls.HtmlInputButton submit_register;
		protected System.Web.UI.HtmlControls.HtmlInputButton submit_logout;
		protected System.Web.UI.WebControls.Label info_logged_in_as_label;
		protected System.Web.UI.HtmlControls.HtmlTable logout_table;
		protected System.Web.UI.WebControls.Label info_please_log_in;
		/// <summary>
		/// Shown when another page sends the visitor here with info=please_login_admin.
		/// </summary>
		protected System.Web.UI.WebControls.Label info_please_log_in_admin;
		protected System.Web.UI.WebControls.Label lblRegistrationCompleted;
		protected System.Web.UI.WebControls.Button registerButton;
		protected System.Web.UI.HtmlControls.HtmlTable login_table;
		protected System.Web.UI.HtmlControls.HtmlTable register_table;
		protected System.Web.UI.WebControls.Panel registerPanel;
		protected System.Web.UI.HtmlControls.HtmlTable full_login_table;
		protected System.Web.UI.WebControls.RequiredFieldValidator validator_register_username;
		protected System.Web.UI.HtmlControls.HtmlTable requiredinfo_table;
		
		/// <summary>
		/// The info query value picks the view: "register" opens the sign-up tables directly;
		/// anything else shows the login or logout view, plus a notice for "please_login" or
		/// "please_login_admin".
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            if (Request.QueryString["info"] != null && Request.QueryString["info"] == "register")
            {
                this.full_login_table.Visible = false;
                this.logout_table.Visible = false;
                this.register_table.Visible = true;
                this.requiredinfo_table.Visible = true;
            }
            else
            {
                if (Request.QueryString["info"] != null && Request.QueryString["info"] == "please_login")
                {
                    this.info_please_log_in.Visible = true;
                }

                if (Request.QueryString["info"] != null && Request.QueryString["info"] == "please_login_admin")
                {
                    this.info_please_log_in_admin.Visible = true;
                }

                checkMemberLoggedIn();

            }
		}

		/// <summary>
		/// Resets the tables to the login view, then switches to the logout view only if the
		/// session holds a member row with logged_in set.
		/// </summary>
		public void checkMemberLoggedIn() 
		{
			try 
			{
                this.register_table.Visible = false;
                this.requiredinfo_table.Visible = false;
                this.logout_table.Visible = false;
                this.full_login_table.Visible = true;
                this.login_table.Visible = true;

				// With no session entry the row is null, and after logout the entry is an empty
				// string that fails the cast; either throws here, the empty catch swallows it, and
				// the login view set above stays.
				try {
                    Forum_MemberDS.Forum_MemberRow forum_member = (Forum_MemberDS.Forum_MemberRow)this.Session[ConfigMgr.GetAppPrefix() + "member"];

                    if (forum_member.logged_in == true)
                    {
                        this.full_login_table.Visible = true;
                        this.login_table.Visible = false;
                        this.logout_table.Visible = true;
                        this.register_table.Visible = false;
                        this.requiredinfo_table.Visible = false;
                        // The name is HTML-encoded because it comes from member-entered data.
                        this.info_logged_in_as_label.Text = Server.HtmlEncode(forum_member.full_name);
                    }
                    else 
                    {
                        this.full_login_table.Visible = true;
                        this.login_table.Visible = true;
                        this.logout_table.Visible = false;
                        this.register_table.Visible = false;
                        this.requiredinfo_table.Visible = false;
                    }
				}	
				catch {}
            
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
		}

		override protected void OnInit(EventArgs e) 
		{
			// Without this, clicking either button would validate every validator on the page,
			// including those for the other form; the handlers validate only their own fields
			// instead.
			this.submit_register.CausesValidation	= false;
			this.submit_login.CausesValidation		= false;

			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
			this.submit_login.ServerClick += new System.EventHandler(this.submit_login_ServerClick);
			this.submit_logout.ServerClick += new System.EventHandler(this.submit_logout_ServerClick);
			this.submit_register.ServerClick += new System.EventHandler(this.submit_register_ServerClick);
			this.ID = "member_form";
			this.Load += new System.EventHandler(this.Page_Load);

		}

		/// <summary>
		/// Validates the registration fields, then refuses an e-mail already in use before creating
		/// the member.
		/// </summary>
		private void submit_register_ServerClick(object sender, EventArgs e)
		{
			try 
			{
				this.validation_summary_register.Enabled		= true;
				this.validator_register_email_required.Enabled	= true;
				this.validator_register_email_valid.Enabled		= true;
				this.validator_register_username.Enabled		= true;
				this.Page.Validate();

				if (this.Page.IsValid) 
				{
					//If member doesn't already exist, register them.
					if (!userExists()) 
					{
						if (processRegistration()) 
						{
							this.lblRegistrationCompleted.Visible = true;
						}
						else
						{
							this.validator_register_error_label.Visible = true;
						}
					}
					else 
					{
						this.validator_register_failed_label.Visible = true;
					}
				}
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
		}

		private void submit_login_ServerClick(object sender, EventArgs e)
		{
			try 
			{
				this.validation_summary_login.Enabled			= true;
				this.validator_login_email_required.Enabled		= true;
				this.validator_login_password_required.Enabled	= true;
				this.Page.Validate();

				if (this.Page.IsValid) 
				{
					if (this.processLogin()) 
					{
						try 
						{
							// A successful Redirect ends the request by aborting the thread; the
							// empty catch stops that from reaching the outer handler and being
							// logged.
							this.Response.Redirect(this.getTransferURL());
						}
						catch {}
					}
					else 
					{
						this.validator_login_failed_label.Visible = true;
					}
				}

			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
		}

		/// <summary>
		/// Picks where a successful login goes: the navigator's return URL if one was set, else the
		/// forum page.
		/// </summary>
		private string getTransferURL() 
		{
			string retVal = null;
			try 
			{
				//We add the "forum" because the first thing this page does is load the forum page
                //With the querystring... and that opens forum.aspx, without it we open default.aspx
                //which is not neccessarily in the same dir - caveat of using querystrings.
				retVal = ConfigMgr.GetPageDirectory() + "forum";
				if (Session[ConfigMgr.GetAppPrefix() + "navigator"] != null) 
				{
					Navigator nav = (Navigator)Session[ConfigMgr.GetAppPrefix() + "navigator"];
					if (nav._return_url != null) 
					{
						// The return URL is cleared on the navigator after use, so it applies to
						// one login only; for example member_account sets it to its own page
						// before sending a visitor here.
						retVal = nav._return_url;
						nav._return_url = null;
					}
				}				
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
			return retVal;
		}

		private bool processRegistration() 
		{
			try
			{
				//Get the Member in DS Dataset
				Forum_MemberDAO dataAccess = new Forum_MemberDAO();
				// The new row comes from the DAO's own table so that adding it there and calling
				// update() saves it.
				Forum_MemberDS.Forum_MemberRow forum_member = dataAccess.Forum_Member.NewForum_MemberRow();

				forum_member.active			= true;
				forum_member.company		= this.register_company.Value.Trim();
				forum_member.email			= this.register_email.Value.Trim();
				forum_member.member_date	= DateTime.Now;
				forum_member.name_first		= this.register_name_first.Value.Trim();
				forum_member.name_last		= this.register_name_last.Value.Trim();

				if (this.register_website_url.Value != "") 
				{
					if (this.register_website_url.Value.IndexOf("http://") != -1 || this.register_website_url.Value.IndexOf("https://") != -1)
					{
						forum_member.website_url = this.register_website_url.Value.Trim();
					}
					else 
					{
						forum_member.website_url = "http://" + this.register_website_url.Value.Trim();
					}
				}

				//Generate Password by taking 7 character portion of GUID
				forum_member.GUID			= System.Guid.NewGuid().ToString();
				// A GUID string starts with eight hex digits before its first dash, so the
				// password is always seven hex digits; the full GUID is kept on the row and later
				// passed to logout.
				forum_member.password		= forum_member.GUID.Substring(0, 7);
				forum_member.admin			= false;
				forum_member.logged_in		= false;
				// New members start with their e-mail hidden and not logged in; they must log in
				// with the mailed password.
				forum_member.hide_email		= true;
                forum_member.allow_messaging = ConfigMgr.AllowMessaging();                   
                
				dataAccess.Forum_Member.Rows.Add(forum_member);
				dataAccess.update(); 

				//update() logs a failure to save and goes on: the member is then still to be added
				if (forum_member.RowState == System.Data.DataRowState.Added)
				{
					return false;
				}

				// Session holds the saved row, but since logged_in is false, checkMemberLoggedIn
				// below shows the login view again with the completion label, overriding the table
				// settings just made.
				this.Session[ConfigMgr.GetAppPrefix() + "member"] = forum_member;

				this.full_login_table.Visible = true;
				this.logout_table.Visible = true;
				this.register_table.Visible = false;
				this.requiredinfo_table.Visible = false;
				checkMemberLoggedIn();

				//Email the users login information
				MailManager mailManager = new MailManager();
				// This only builds the message; sendMessage on the thread below sends it.
				mailManager.sendNewAccountInfo(forum_member.full_name,forum_member.email,forum_member.password);

				//We can't wait for email because some servers don't support the smtp service.
				//We'll use background processing that won't block this thread.
				System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(mailManager.sendMessage));
				thread.Start();
				
				return true;
			}	
			catch (Exception exc)
			{
				MGLogger.logError(exc);
				return false;
			}
		}

		/// <summary>
		/// Checks the registration e-mail; a lookup failure is treated as "in use" so no duplicate
		/// row is risked.
		/// </summary>
		private bool userExists()
		{
			try 
			{
				Forum_MemberDAO dataAccess = new Forum_MemberDAO();
				return dataAccess.emailInUse(this.register_email.Value.Trim());
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
				return true;
			}
		}

		private bool processLogin() 
		{
			try 
			{
				Forum_MemberDAO dataAccess = new Forum_MemberDAO();

				// Both values are trimmed; login returns null when the pair does not match a
				// member.
				Forum_MemberDS.Forum_MemberRow forum_member = dataAccess.login(this.login_email.Value.Trim(), this.login_password.Value.Trim());
				if (forum_member == null) 
				{
					return false;
				}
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
		/// Logs out through the DAO using the session member's e-mail and GUID, then sends the
		/// visitor to a fresh login page.
		/// </summary>
		private void submit_logout_ServerClick(object sender, EventArgs e)
		{
			try 
			{
				Forum_MemberDS.Forum_MemberRow forum_member = (Forum_MemberDS.Forum_MemberRow)this.Session[ConfigMgr.GetAppPrefix() + "member"];
				Forum_MemberDAO dataAccess = new Forum_MemberDAO();
					
				forum_member = dataAccess.logout(forum_member.email, forum_member.GUID);
					
				// An empty string, not null, is left in session; pages reading it treat a non-row
				// value as logged out.
				this.Session[ConfigMgr.GetAppPrefix() + "member"] = "";

				try 
				{
					Navigator nav = new Navigator();
					// The next login after a logout returns to the forum page rather than to any
					// earlier return URL.
					nav._return_url = ConfigMgr.GetPageDirectory() + "forum";
					this.Session[ConfigMgr.GetAppPrefix() + "navigator"] = nav;
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login");
				}	
				catch {}
			}
			catch (Exception exc)
			{
				MGLogger.logError(exc);
			}
		}

		/// <summary>
		/// Shows the same sign-up view as arriving with info=register.
		/// </summary>
		private void registerButton_Click(object sender, EventArgs e)
		{
            this.full_login_table.Visible = false;
            this.logout_table.Visible = false;
            this.register_table.Visible = true;
            this.requiredinfo_table.Visible = true;
		}
	}//end class
}//end namespace
