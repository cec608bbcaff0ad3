/*
 * Lets a forum admin rename a thread. Page_Load reads thread_id from the query string and loads
 * the thread row, which Page_PreRender then uses. Page_PreRender runs the admin check first. On
 * the first request it fills the form and the breadcrumb trail. On a postback it saves the trimmed
 * subject and redirects to the return URL held in the session navigator.
 */
namespace fentedor.forum {
	using System;
	using fentedor.bin;
	using System.Web.Security;
	using System.Web;
	using System.Web.UI.WebControls;
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using System.Web.UI.HtmlControls;
	//
	public class forum_edit_thread : forum_Base
	{
		/// <summary>
		/// Receives the thread ID on the first render. The save path reads the ID from the row that
		/// Page_Load loaded, not from this field.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden postBackThreadId;
		// ----------------------------------------------------------------------------
		// controls
		//
		protected System.Web.UI.WebControls.TextBox txtSubject;
	
		protected System.Web.UI.WebControls.Label lblCategoryName;
		protected System.Web.UI.WebControls.PlaceHolder plcNewThreadTable;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.WebControls.PlaceHolder plcCategoryLocked;
		// ----------------------------------------------------------------------------
		// data
		//
		private Forum_ThreadDS.Forum_ThreadRow thread;
		// ----------------------------------------------------------------------------
		// event handlers
		//
		private void Page_PreRender(object sender, EventArgs e)
		{
			// Stays false when the session has no member or holds a different type, because the
			// cast or dereference throws and the empty catch swallows it. That sends the visitor
			// to the login page.
			bool adminCheck = false;
			try{adminCheck = ((Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"]).admin;}catch(Exception){}
			
			if (!adminCheck){try{Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");}catch{} return;}
			// PreRender comes after Page_Load, so the thread field is set by now, and on a
			// postback txtSubject already holds the posted text.
			if(!this.Page.IsPostBack)
			{
				this.loadThreadInfo();
				this.updateForumTracker();
			}
			else
			{
				this.submitForumThread();
			}
		}
		/// <summary>
		/// Builds the trail Forum Home &gt; each ancestor category &gt; Edit Thread, walking from
		/// the thread's category up to the root, which is the category whose parent_category_id_fk
		/// is 0. Any failure is logged, and the trail keeps only the crumbs added before the
		/// failure.
		/// </summary>
		private void updateForumTracker()
		{
			try{
				forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
				Forum_CategoryDAO cd = new Forum_CategoryDAO();
				Forum_CategoryDS.Forum_CategoryRow c = cd.getForumCategory(thread.forum_category_id_fk);
				System.Collections.Hashtable crumbs = new System.Collections.Hashtable();
				System.Collections.ArrayList ids = new System.Collections.ArrayList();
				crumbs.Add(c.ID, c.title);
				ids.Add(c.ID);
				int parent = c.parent_category_id_fk;
				while(parent != 0)
				{
					c = cd.getForumCategory(parent);
					parent = c.parent_category_id_fk;
					// Hashtable.Add throws on a key it already has. If a category repeats in the
					// parent chain, the walk stops here and the exception is logged.
					crumbs.Add(c.ID, c.title);
					ids.Add(c.ID);
				}
				// The walk collects child first, so reversing gives root first. For example,
				// thread in category 7, whose parent is 3, whose parent is 0: ids [7,3] become
				// [3,7].
				ids.Reverse();
				foreach(int id in ids)
				{
					string cat_nm = (string) crumbs[id];
					forum_navbar.addCrumb(cat_nm, ConfigMgr.GetPageDirectory() + "forum_threads&category_id=" + id.ToString());
				}
				forum_navbar.addCrumb("Edit Thread", ConfigMgr.GetPageDirectory() + "forum_edit_thread&thread_id=" + thread.ID.ToString());
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}
		// ----------------------------------------------------------------------------
		// functional methods
		//
		private void loadThreadInfo()
		{
			try{
				bool adminCheck = false;
				try{adminCheck = ((Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"]).admin;}catch(Exception){}
				
				// A null thread means Page_Load failed to parse or load the thread_id. The form is
				// then left unfilled.
				if(thread != null)
				{
					postBackThreadId.Value = thread.ID.ToString();
					plcNewThreadTable.Visible = true;
					Forum_CategoryDAO cd = new Forum_CategoryDAO();
					Forum_CategoryDS.Forum_CategoryRow c = cd.getForumCategory(thread.forum_category_id_fk);
					this.lblCategoryName.Text = c.title;
					txtSubject.Text = thread.thread_title;
				}
			
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}
	
		// ----------------------------------------------------------------------------
		// 
		//Handle form submital
		//
		private void submitForumThread()
		{
			try{
				Forum_ThreadDAO td = new Forum_ThreadDAO();
				// Fetches the row again through td so that td.update() saves the title change made
				// to that row.
				thread = td.getForumThread(thread.ID);
				thread.thread_title = txtSubject.Text.Trim();
				td.update();
				Navigator nav = new Navigator();
				// If no navigator is stored in the session, nav is null. The dereference throws
				// inside the empty catch, so no redirect happens and the page renders again.
				nav = (Navigator) Session[ConfigMgr.GetAppPrefix() + "navigator"];
				try{Response.Redirect(nav._return_url);}catch{}
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}


		// ----------------------------------------------------------------------------
		//
		// ============================================================================
		// html generation methods
		//
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
		
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			
			}
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
					// int.Parse throws when thread_id is missing or not a number. The catch logs
					// it and thread stays null, and later steps that read thread fail inside their
					// own catch blocks.
					int thread_id = int.Parse(Request.QueryString["thread_id"]);
					Forum_ThreadDAO td = new Forum_ThreadDAO();
					this.thread = td.getForumThread(thread_id);
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}
	}
}
