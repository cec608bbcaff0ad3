/*
 * Lists forum members for an admin in two grids. One shows the members who are logged in and is
 * re-queried on every render. The other shows all members found by a search and can be sorted and
 * paged. After the grid events have run, PreRender checks that the session member is an admin. It
 * then either applies an action posted through the hidden action and user_id fields (toggle admin,
 * active or team member, or delete), or runs a new search when the postback came from neither
 * paging nor sorting, and finally binds both grids. The search result table is kept in session
 * under "dgUsers" and the sort expression under "sort", so loadData can rebind the same rows in
 * the same order on later postbacks.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;


using fentedor.bin;
using fentedor.forum.DAL;
using fentedor.forum.DAL.DAO;
using fentedor.forum.controls;

namespace fentedor.forum.admin
{
	/// <summary>
	///		Summary description for admin_users.
	/// </summary>
	public class admin_users : forum_Base
	{
		

		protected System.Web.UI.HtmlControls.HtmlInputButton Submit2;
		protected System.Web.UI.HtmlControls.HtmlInputButton Submit3;
		protected System.Web.UI.HtmlControls.HtmlInputButton none;
		protected System.Web.UI.HtmlControls.HtmlInputButton Submit1;
		protected System.Web.UI.HtmlControls.HtmlInputButton action_search;
		protected System.Web.UI.HtmlControls.HtmlInputButton action_load_all;
		protected System.Web.UI.WebControls.DataGrid dgUsersActive;
		protected System.Web.UI.WebControls.RadioButtonList conditionButtonList;
		protected System.Web.UI.WebControls.TextBox firstNameSearchTextBox;
		protected System.Web.UI.WebControls.TextBox lastNameSearchTextBox;
		protected System.Web.UI.WebControls.TextBox emailSearchTextBox;
		protected System.Web.UI.WebControls.TextBox companyTextBox;
		/// <summary>
		/// Holds the latest search result; search stores its Forum_Member table in session.
		/// </summary>
		protected Forum_MemberDAO memberDAO1 = new Forum_MemberDAO();
		/// <summary>
		/// Filled with the logged-in members on each loadData for the active grid.
		/// </summary>
		protected Forum_MemberDAO loggedInDAO = new Forum_MemberDAO();
		protected System.Web.UI.WebControls.DataGrid dgUsers;
		protected ForumNavBar admin_navbar;

		/// <summary>
		/// Set by the grid's sort and page events, which run before PreRender, so that PreRender
		/// does not replace the stored search with a new one on that postback.
		/// </summary>
		bool columnsSorted = false;
		bool pageIndexed = false;
		protected System.Web.UI.WebControls.CheckBox scopeCheckBox;
		/// <summary>
		/// action names the change to make and user_id the member it applies to; each change method
		/// empties both after its save, so a later postback does not repeat the change.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden action;
		protected System.Web.UI.HtmlControls.HtmlInputHidden user_id;
	

		private void Page_PreRender(object sender, System.EventArgs e)
		{
			Navigator nav = new Navigator();
			nav._return_url = ConfigMgr.GetPageDirectory() + "admin/admin_users";
			Session[ConfigMgr.GetAppPrefix() + "navigator"] = nav;
			
			

			bool isAdmin = false;
			try
			{
				// A missing session member or a failed cast leaves isAdmin false and sends the
				// request to the login page.
				isAdmin = ((Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"]).admin;
			}
			catch(Exception) {}
			if(!isAdmin)
			{
				try
				{
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");
				}
				catch(Exception) {}
				return;
			}

			try
			{
				if(!this.Page.IsPostBack)
				{	
					admin_navbar.addCrumb("Users", ConfigMgr.GetPageDirectory() + "admin/admin_users");
				}
				//chech if the action has been set
				if(this.action.Value != "")
				{
					// The four action names are checked one by one; an unknown name changes
					// nothing but still reloads the grids.
					if(this.action.Value.ToString() == "user_admin")
					{
						// A non-numeric user_id throws here and skips the reload; the outer catch
						// only logs it.
						int u_id = int.Parse(this.user_id.Value.ToString());
						changeUserAdmin(u_id);
					}
					if(this.action.Value.ToString() == "user_active")
					{
						int u_id = int.Parse(this.user_id.Value.ToString());
						changeUserActive(u_id);
					}
					if(this.action.Value.ToString() == "user_team_member")
					{
						int u_id = int.Parse(this.user_id.Value.ToString());
						changeUserTeamMember(u_id);
					}
					if(this.action.Value.ToString() == "user_delete")
					{
						int u_id = int.Parse(this.user_id.Value.ToString());
						deleteUser(u_id);
					}

					// An action postback never reaches the search branch below, because each
					// change method has already re-run the search.
					loadData();
						
				}


				else if(this.Page.IsPostBack && !pageIndexed && !columnsSorted)
				{
					// With scope checked, empty strings are passed in place of the four text
					// boxes.
					if(this.scopeCheckBox.Checked)
					{
						search("", "", "", "");
					}
					else
					{
						search(this.firstNameSearchTextBox.Text, this.lastNameSearchTextBox.Text, this.emailSearchTextBox.Text, this.companyTextBox.Text);
					}
					
				}
				// Runs on every render that passed the admin check, including paging and sorting
				// postbacks, where it rebinds the stored result.
				loadData();

			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}


		private void loadData()
		{
			try
			{
				//load the active members
				loggedInDAO.loadLoggedInForumMembers(true);
				// The active grid has no session copy and is queried again on each call.
				dgUsersActive.DataSource = loggedInDAO;
				dgUsersActive.DataBind();



				//load the master user list if it isn't already loaded
				if(this.dgUsers.DataSource == null && Session[ConfigMgr.GetAppPrefix() + "dgUsers"] != null)
				{
					// Reached only when nothing has bound dgUsers earlier in this request and a
					// search result is in session. search binds the grid itself, while the change
					// methods null its source to land here. Without a stored table the grid is
					// left unbound.
					DataTable dt = (DataTable)Session[ConfigMgr.GetAppPrefix() + "dgUsers"];
					

					DataView dv = new DataView(dt);
					// The stored sort, if any, is applied again so the order survives postbacks,
					// and the CurrentPageIndex set by paging picks the page.
					if(Session[ConfigMgr.GetAppPrefix() + "sort"] != null)
					{
						dv.Sort = (string)Session[ConfigMgr.GetAppPrefix() + "sort"];
					}

					dgUsers.DataSource = dv;
					dgUsers.DataBind();
				}
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		/// <summary>
		/// Search for users based on the specified criteria
		/// </summary>
		/// <param name="first_name"></param>
		/// <param name="last_name"></param>
		/// <param name="email"></param>
		/// <param name="company"></param>
		private void search(string first_name, string last_name, string email, string company)
		{
			try
			{
				// The selected condition value is passed to searchMembers unchanged, together with
				// the four fields.
				string searchConditions = this.conditionButtonList.SelectedValue;
				memberDAO1.searchMembers(first_name, last_name, email, company, searchConditions, true);

				//set the session
				Session[ConfigMgr.GetAppPrefix() + "dgUsers"] = memberDAO1.Forum_Member;


				// A new search starts at the first page and drops any saved sort; the change
				// methods put both back afterwards.
				this.dgUsers.CurrentPageIndex = 0;
				
				dgUsers.DataSource = new DataView(memberDAO1.Forum_Member);
				dgUsers.DataBind();

				//clear out the sort order session
				Session[ConfigMgr.GetAppPrefix() + "sort"] = null;

			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		#region Event Handlers

		
		/// <summary>
		/// Sort Grid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Sort_Grid(Object sender, DataGridSortCommandEventArgs e)
		{
			try
			{
				DataTable dt = (DataTable)Session[ConfigMgr.GetAppPrefix() + "dgUsers"];					
				string temp = (string)Session[ConfigMgr.GetAppPrefix() + "sort"];

				DataView dv = new DataView(dt);

				// A second click on the same column toggles to descending. With "email" stored, a
				// second click on email stores "email DESC". A third click compares "email DESC"
				// with "email", finds them different, and goes back to ascending.
				if (temp != e.SortExpression)
				{
					dv.Sort = e.SortExpression;
				}
				else
				{
					dv.Sort = e.SortExpression + " DESC";
				}

				// Only the expression is saved here; loadData in PreRender rebinds the grid from
				// session with it.
				Session[ConfigMgr.GetAppPrefix() + "sort"] = dv.Sort;

				// Tells PreRender not to start a new search on this postback.
				this.columnsSorted = true;				
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}




		


		private void changeUserAdmin(int user_id)
		{
			try
			{
				Forum_MemberDAO dao = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

				if(mem != null)
				{
					// Turning admin on sets forum_admin.gif. Turning it off replaces only that
					// avatar, with team_member.gif for team members and empty (the default) for
					// everyone else, and leaves any other avatar as it is.
					mem.admin = !mem.admin;
					if(mem.admin)
					{
						mem.forum_avatar = "forum_admin.gif";
					}
					else if(mem.forum_avatar == "forum_admin.gif")
					{
						mem.forum_avatar = mem.team_member ? "team_member.gif" : "";
					}

					dao.update();
				}

				this.action.Value = "";
				this.user_id.Value = "";
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}

			// The search below resets the page index and the sort, so both are saved first and
			// restored afterwards.
			int pgIdx = this.dgUsers.CurrentPageIndex;
			string sort = (string)Session[ConfigMgr.GetAppPrefix() + "sort"];
			
			//refresh the user list
			if(this.scopeCheckBox.Checked)
			{
				search("", "", "", "");
			}
			else
			{
				search(this.firstNameSearchTextBox.Text, this.lastNameSearchTextBox.Text, this.emailSearchTextBox.Text, this.companyTextBox.Text);
			}

			this.dgUsers.CurrentPageIndex = pgIdx;
			Session[ConfigMgr.GetAppPrefix() + "sort"] = sort;

			//set the data source to null so that the page loader will know to reload the data based on the current session variables
			this.dgUsers.DataSource = null;
			this.loadData();

		}

		private void changeUserActive(int user_id)
		{
			try
			{
				Forum_MemberDAO dao = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

				if(mem != null)
				{
					// Only the active flag flips; the avatar is not touched.
					mem.active = !mem.active;
					dao.update();
				}

				this.action.Value = "";
				this.user_id.Value = "";
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
			// The same refresh sequence as in changeUserAdmin keeps the current page and sort.
			int pgIdx = this.dgUsers.CurrentPageIndex;
			string sort = (string)Session[ConfigMgr.GetAppPrefix() + "sort"];
			
			//refresh the user list
			if(this.scopeCheckBox.Checked)
			{
				search("", "", "", "");
			}
			else
			{
				search(this.firstNameSearchTextBox.Text, this.lastNameSearchTextBox.Text, this.emailSearchTextBox.Text, this.companyTextBox.Text);
			}

			this.dgUsers.CurrentPageIndex = pgIdx;
			Session[ConfigMgr.GetAppPrefix() + "sort"] = sort;

			//set the data source to null so that the page loader will know to reload the data based on the current session variables
			this.dgUsers.DataSource = null;
			this.loadData();
		}


		private void changeUserTeamMember(int user_id)
		{
			try
			{
				Forum_MemberDAO dao = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

				if(mem != null)
				{
					// The admin avatar takes priority over the team-member one. A non-admin who
					// becomes a team member gets team_member.gif, and losing the flag clears the
					// avatar to empty even if the member had chosen another image.
					mem.team_member = !mem.team_member;
					if(mem.admin)
					{
						mem.forum_avatar = "forum_admin.gif";
					}
					else if(mem.team_member)
					{
						mem.forum_avatar = "team_member.gif";
					}
					else
					{
						mem.forum_avatar = "";
					}

					dao.update();
				}

				this.action.Value = "";
				this.user_id.Value = "";
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
			int pgIdx = this.dgUsers.CurrentPageIndex;
			string sort = (string)Session[ConfigMgr.GetAppPrefix() + "sort"];
			
			//refresh the user list
			if(this.scopeCheckBox.Checked)
			{
				search("", "", "", "");
			}
			else
			{
				search(this.firstNameSearchTextBox.Text, this.lastNameSearchTextBox.Text, this.emailSearchTextBox.Text, this.companyTextBox.Text);
			}

			this.dgUsers.CurrentPageIndex = pgIdx;
			Session[ConfigMgr.GetAppPrefix() + "sort"] = sort;

			//set the data source to null so that the page loader will know to reload the data based on the current session variables
			this.dgUsers.DataSource = null;
			this.loadData();
		}
		

		private void deleteUser(int user_id)
		{
			try
			{
				Forum_MemberDAO dao = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow mem = dao.loadForumMember(user_id);

				if(mem != null)
				{
					// Delete marks the row, and dao.update writes the deletion.
					mem.Delete();
					dao.update();
				}

				//delete the member's watch records
				Forum_WatchDAO watchDAO = new Forum_WatchDAO();
				// Watch records are removed by user_id even when no member row was found.
				watchDAO.removeMemberWatches(user_id);

				this.action.Value = "";
				this.user_id.Value = "";
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
			int pgIdx = this.dgUsers.CurrentPageIndex;
			string sort = (string)Session[ConfigMgr.GetAppPrefix() + "sort"];
			
			//refresh the user list
			if(this.scopeCheckBox.Checked)
			{
				search("", "", "", "");
			}
			else
			{
				search(this.firstNameSearchTextBox.Text, this.lastNameSearchTextBox.Text, this.emailSearchTextBox.Text, this.companyTextBox.Text);
			}

			this.dgUsers.CurrentPageIndex = pgIdx;
			Session[ConfigMgr.GetAppPrefix() + "sort"] = sort;

			//set the data source to null so that the page loader will know to reload the data based on the current session variables
			this.dgUsers.DataSource = null;
			this.loadData();
		}
		private void dgUsers_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			// Only records the new page; PreRender's loadData rebinds the stored result, and
			// pageIndexed keeps a new search from resetting to page 0.
			this.dgUsers.CurrentPageIndex = e.NewPageIndex;
			this.pageIndexed = true;
		}

		
		#endregion
	

		override protected void OnInit(EventArgs e)
		{	
			// The grid and PreRender handlers are wired before base.OnInit, which wires the base
			// class's Load handler.
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			this.dgUsers.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgUsers_PageIndexChanged);
			this.dgUsers.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.Sort_Grid);

		}
	
	}
}
