/*
 * Admin page for one forum category's team: it lists the members who hold group rights on the
 * category and applies a change to one member's admin, moderator and membership flags posted
 * through hidden fields. Page_PreRender does all the work. It sends non-admins to login with this
 * page saved as the return address, reads category_id and applies any pending change through
 * updateUser. It then reloads the team list and counts, and on first load builds breadcrumbs from
 * the category's parent chain.
 */
namespace fentedor.forum
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using fentedor.bin;

	public class forum_category_admin : forum_Base
	{

		protected Label lblTeamMembers;
		protected DataGrid dg_admins;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;

		protected HtmlInputHidden user_id;
		protected HtmlInputHidden admin;
		protected HtmlInputHidden moderator;
		protected HtmlInputHidden group_member;
		protected Forum_MemberDAO memberDAO = new Forum_MemberDAO();

		/// <summary>
		/// Moderator and administrator counts for the category, filled by loadTeamMembers.
		/// </summary>
		protected int moderators=0;
		protected int administrators=0;
		protected bool is_moderated=false;
		protected bool is_locked=false;

		protected int cat_id;
		protected Label lblSettings;
		protected PlaceHolder settings_plc;


		#region Private Methods Called by Page Events


		protected Forum_CategoryDS.Forum_CategoryRow category;

		private void Page_PreRender(object sender, System.EventArgs e)
		{

			bool is_admin = false;

			try{
				Forum_MemberDS.Forum_MemberRow member = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
				is_admin = member.admin;
			}
			catch{}

			if(!is_admin)
			{
				Navigator n = new Navigator();
				// The Navigator in session holds this page's address, with its category, as the
				// place to return to after login.
				n._return_url=ConfigMgr.GetPageDirectory() + "forum_category_admin&category_id=" + Request.QueryString["category_id"];
				Session[ConfigMgr.GetAppPrefix() + "navigator"] = n;

				try{
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");
				}
				catch{}
				return;
			}


			try
			{
				cat_id=int.Parse(Request.QueryString["category_id"]);
				Forum_CategoryDAO categoryDAO = new Forum_CategoryDAO();
				category=categoryDAO.getForumCategory(cat_id);

				// A non-empty user_id means a change was posted; bool.Parse accepts only "true" or
				// "false" in any case, and bad values throw into the catch, which logs and skips
				// the list reload.
				if(user_id.Value!="")
				{
					int alter_user_id= int.Parse(user_id.Value.ToString());
					bool admin_bool = bool.Parse(this.admin.Value.ToString());
					bool moderator_bool = bool.Parse(moderator.Value.ToString());
					bool group_member_bool = bool.Parse(this.group_member.Value.ToString());
					updateUser(alter_user_id,admin_bool,moderator_bool,group_member_bool);
				}

				loadTeamMembers();

				if(!Page.IsPostBack)
				{			
					updateForumTracker();				
				}
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}


		private void loadTeamMembers()
		{
				memberDAO = new Forum_MemberDAO();
				// The grid binds when the category has team members, or on any postback even with
				// none, which replaces rows shown before.
				if(memberDAO.loadTeamMembers(cat_id)>0 || Page.IsPostBack)
				{
					dg_admins.DataSource=memberDAO.Forum_Member;
					dg_admins.DataBind();	
				}

				Forum_GroupDAO groupDAO = new Forum_GroupDAO();
				moderators=groupDAO.getGroupModerators(cat_id);
				administrators=groupDAO.getGroupAdmins(cat_id);
		}


		private void updateForumTracker()
		{
			try
			{
				forum_navbar.addCrumb("Forum Home",ConfigMgr.GetPageDirectory() + "forum");				

				Forum_CategoryDAO d = new Forum_CategoryDAO();
				System.Collections.Hashtable catNames=new System.Collections.Hashtable();
				System.Collections.ArrayList catIds=new System.Collections.ArrayList();

				// Climbs parent_category_id_fk until it reaches 0, collecting ids from the leaf
				// upward; reversing gives crumbs from the root down, so the chain 7→3→1 becomes 1,
				// 3, 7. A repeated id makes Hashtable.Add throw, which is logged.
				catNames.Add(category.ID,category.title);
				catIds.Add(category.ID);

               
				int parent_id=category.parent_category_id_fk;
				
				while(parent_id!=0)
				{
					category=d.getForumCategory(parent_id);
					parent_id=category.parent_category_id_fk;
					catNames.Add(category.ID,category.title);
					catIds.Add(category.ID);
				}

				catIds.Reverse();

				foreach(int i in catIds)
				{
					string cat_name=(string)catNames[i];
					forum_navbar.addCrumb(cat_name,ConfigMgr.GetPageDirectory() + "forum_threads&category_id=" + i.ToString());
				}

				forum_navbar.addCrumb("Edit User Permissions",ConfigMgr.GetPageDirectory() + "forum_category_admin&category_id=" + this.cat_id.ToString());

			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}


		#endregion

		#region Override - HTML Generated Code
		protected override void OnInit(EventArgs e)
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
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}
		#endregion Override - HTML Generated Code

		#region Private Methods
		/// <summary>
		/// Always removes the member's row for this category first, then re-adds it with the admin
		/// and moderator flags only when group_member is true, so clearing membership drops every
		/// right on the category.
		/// </summary>
		private void updateUser(int member_id,bool admin,bool moderator,bool group_member)
		{
			try
			{
				//delete this record from the user admin group and then possibly recreate it if the
				//admin checkbox is checked.

				Forum_GroupDAO.removeFromGroup(this.cat_id,member_id);

				if(group_member)
				{
					Forum_GroupDAO.addToGroup(this.cat_id,member_id,admin,moderator);
				}

			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}


		#endregion
	}
}
