/*
 * Shows forum posts awaiting moderation for a category and carries out moderator actions on them.
 * Page_PreRender parses category_id, stores a navigator pointing back here, and lets in only site
 * admins or group admins and moderators of that category. It then runs the action posted in the
 * hidden fields action, postid and note. Next it rebinds the pending-post grid, so the grid shows
 * the result of that action. Approval updates the post, member, thread and category rows in a
 * fixed order, then sends mail and refreshes stats on background threads.
 */
namespace fentedor.forum {
	using System;
	using System.Data;
	using System.Text;
	using System.Threading;
	using fentedor.bin;
	using System.Web.Security;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Collections;
	using fentedor.forum.DAL;
	using System.Web.UI.HtmlControls;
	using fentedor.forum.DAL.DAO;
	public class forum_moderate_posts : forum_Base
	{
		// ----------------------------------------------------------------------------
		// controls
		//
		protected System.Web.UI.WebControls.DataGrid dgPst;
		protected System.Web.UI.WebControls.PlaceHolder plcWatch;
		protected System.Web.UI.WebControls.PlaceHolder plcWatchCurrent;
		protected System.Web.UI.WebControls.DropDownList ddl_order;
		protected System.Web.UI.WebControls.Label lblThreadName;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.HtmlControls.HtmlInputHidden action;
		protected System.Web.UI.HtmlControls.HtmlInputHidden postid;
		protected System.Web.UI.HtmlControls.HtmlInputHidden note;
		protected System.Web.UI.WebControls.Label lblNewPosts;
		// ----------------------------------------------------------------------------
		// data
		//
		protected int cat_id = 0;
		protected int member_id;
		// ----------------------------------------------------------------------------
		// event handlers
		//
		//
		private void Page_PreRender(object sender, EventArgs e)
		{
			try{
				if(Request.QueryString["category_id"] != null)
				{
					cat_id = int.Parse(Request.QueryString["category_id"]);
				}
				// Edit pages reached from the grid redirect to this URL after saving. The URL
				// keeps the same category_id.
				Navigator nav = new Navigator();
				nav._return_url = ConfigMgr.GetPageDirectory() + "forum_moderate_posts&category_id=" + cat_id.ToString();
				Session[ConfigMgr.GetAppPrefix()+ "navigator"] = nav;
				Forum_MemberDS.Forum_MemberRow member = (Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"];
				// With no member in the session, member is null and this line throws. The catch
				// below then sends the visitor to login.
				member_id = member.ID;
				if(!member.admin && !Forum_GroupDAO.isGroupAdmin(cat_id, member.ID) && !Forum_GroupDAO.isGroupModerator(cat_id, member.ID))
				{
					try{Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");}catch{}
					return;
				}
			}
			catch
			{try{Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");}catch{} return;}
			try
			{
				// The hidden fields are empty on a plain visit, so the action is skipped. A postid
				// that is not a number throws, is logged, and the grid still loads.
				if(action.Value != "" && postid.Value != "")
				{
					string sAction = action.Value.ToString();
					int sPostID = int.Parse(postid.Value.ToString());
					string sNote = "";
					
					//the rights go by the category of the post acted on, not the one in the query string
					int sCategoryID = new Forum_PostDAO().getForumPost(sPostID).forum_category_id_fk;
					// The permission check guards only the switch. An unknown action string or a
					// refused check does nothing.
					if(Forum_MemberDAO.isForumAdmin(member_id) || Forum_GroupDAO.isGroupAdmin(sCategoryID, member_id) || Forum_GroupDAO.isGroupModerator(sCategoryID, member_id))
					switch(sAction)
					{
						case "approve":
							this.approvePost(sPostID);
							break;
						case "reject":
							if(note.Value != null){sNote = note.Value.ToString();}
							this.rejectPost(sPostID, sNote);
							break;
						case "edit_thread_title":
							if(note.Value != null){sNote = note.Value.ToString();}
							this.editThreadTitle(sPostID, sNote);
							break;
					}
				}
			}catch(Exception ex)
			{MGLogger.logError(ex);}
			
			// Runs after the action so an approved or rejected post has already left the pending
			// list. The crumbs are added only on the first request.
			this.loadForumPosts();
			if(!this.Page.IsPostBack)
			{this.buildForumCrumbs();}
		}
		// ----------------------------------------------------------------------------
		// functional methods
		//
		private void loadForumPosts()
		{
			try{
				Forum_PostDAO pd = new Forum_PostDAO();
				// The table filled here feeds both the grid and the count. lblNewPosts shows every
				// loaded row, not only those on the current grid page.
				pd.loadPendingForumPosts(cat_id, member_id);
				dgPst.DataSource = new DataView(pd.Forum_Post);
				
				dgPst.DataBind();
				lblNewPosts.Text = pd.Forum_Post.Count.ToString();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}
		
		/// <summary>
		/// Called from the grid's item template with a DataRowView. It returns the approve, edit
		/// and delete links for the post. The approve and delete links call page script functions
		/// with the post ID. On any error it returns an empty string, so the cell renders blank.
		/// </summary>
		protected string getPostLinks(object obj)
		{
			try{
				
				Forum_PostDS.Forum_PostRow post = (Forum_PostDS.Forum_PostRow) ((DataRowView) obj).Row;
				StringBuilder sb = new StringBuilder();
				sb.Append("<a href='javascript:approvePost(");sb.Append(post.ID);sb.Append(")' title='Approve this post'><img src='" + ConfigMgr.GetImageDirectory() + "approve_post_button.gif' border='0'></a>");
				sb.Append("&nbsp;<a href='" + ConfigMgr.GetPageDirectory() + "forum_edit_post&post_id=");sb.Append(post.ID);sb.Append("'  title='Edit this post'><img src='" + ConfigMgr.GetImageDirectory() + "edit_button_small.gif' border='0'></a>&nbsp;");
				sb.Append("<a href='javascript:removePost(");sb.Append(post.ID);sb.Append(")' title='Delete this post'><img src='");
				sb.Append(ConfigMgr.GetImageDirectory() + "reject_post_button.gif' border='0'></a>&nbsp;&nbsp;");
				return sb.ToString();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
				return "";
			}
		}
		/// <summary>
		/// Same ancestor walk as on the other forum pages. With cat_id 0 the trail is only Forum
		/// Home &gt; Moderate Posts.
		/// </summary>
		private void buildForumCrumbs()
		{
			try
			{
				forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
				if(cat_id != 0)
				{
					Forum_CategoryDAO cd = new Forum_CategoryDAO();
					Forum_CategoryDS.Forum_CategoryRow c = cd.getForumCategory(cat_id);
					Hashtable crumbs = new Hashtable();
					ArrayList ids = new ArrayList();
					crumbs.Add(c.ID, c.title);
					ids.Add(c.ID);
					int parent = c.parent_category_id_fk;
					while(parent != 0)
					{
						c = cd.getForumCategory(parent);
						parent = c.parent_category_id_fk;
						crumbs.Add(c.ID, c.title);
						ids.Add(c.ID);
					}
					ids.Reverse();
					foreach(int id in ids)
					{
						string cat_nm = (string) crumbs[id];
						forum_navbar.addCrumb(cat_nm, ConfigMgr.GetPageDirectory() + "forum_threads&category_id=" + id.ToString());
					}
				}
				forum_navbar.addCrumb("Moderate Posts", ConfigMgr.GetPageDirectory() + "forum_moderate_posts&category_id=" + cat_id.ToString());
			}
			catch(Exception e) 
			{
				MGLogger.logError(e);
			}
		}
		/// <summary>
		/// A post whose thread_pending flag is set goes through rejectThread on its thread. Any
		/// other post is rejected alone. The post and author rows are read first, so the rejection
		/// mail can still use them. Sending then runs on a new thread, so the page does not wait
		/// for the mail server.
		/// </summary>
		protected void rejectPost(int postID, string note)
		{
			try
			{
				Forum_PostDAO pd = new Forum_PostDAO();
				Forum_PostDS.Forum_PostRow p = pd.getForumPost(postID);
				Forum_MemberDAO md = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow author = md.loadForumMember(p.member_id_fk);
				if(p.thread_pending)
				{
					Forum_ThreadDAO td = new Forum_ThreadDAO();
					td.rejectThread(p.forum_thread_id_fk);
				}
				else
				{
					pd.rejectPost(postID);
				}
				MailManager mailmanager = new MailManager();
				mailmanager.rejectPost(p, author, note);
				Thread emailthread = new Thread(new ThreadStart(mailmanager.sendMessage));
				emailthread.Start();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}
		/// <summary>
		/// An empty note keeps the old titles but still calls both updates. A non-empty note
		/// becomes both the thread title and the post subject.
		/// </summary>
		protected void editThreadTitle(int postID, string note)
		{
			try
			{
				Forum_PostDAO pd = new Forum_PostDAO();
				Forum_PostDS.Forum_PostRow p = pd.getForumPost(postID);
				Forum_ThreadDAO td = new Forum_ThreadDAO();
				Forum_ThreadDS.Forum_ThreadRow t = td.getForumThread(p.forum_thread_id_fk);
				if(note != "")
				{
					t.thread_title = note;
					p.subject = note;
				}
				pd.update();
				td.update();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}
		/// <summary>
		/// Approves a post and rolls its counts into the author, thread and category.
		/// </summary>
		protected void approvePost(int postID)
		{
			try
			{
				Forum_PostDAO pd = new Forum_PostDAO();
				Forum_PostDS.Forum_PostRow p = pd.getForumPost(postID);
				//a post approved already (the page sent again) is not counted nor mailed twice
				if(!p.pending)
				{
					return;
				}
				
				Forum_ThreadDAO td = new Forum_ThreadDAO();
				Forum_ThreadDS.Forum_ThreadRow t = td.getForumThread(p.forum_thread_id_fk);

				Forum_CategoryDAO cd = new Forum_CategoryDAO();
				Forum_CategoryDS.Forum_CategoryRow c = cd.getForumCategory(p.forum_category_id_fk);
				
				Forum_MemberDAO md = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow author = md.loadForumMember(p.member_id_fk);
				
				//1) update post tables
				p.pending = false;
				
				//*** Make sure the that Forum_PostDAO is updated AFTER p.pending = false
				//*** The Forum_PostDAO needs to be updated BEFORE the Forum_ThreadDAO

				pd.update();
				
				// Saved by md.update() below, which runs after pd.update() and before td.update().
				author.post_count = author.post_count + 1;
				
				//2) update category tables
				c.last_forum_post_id_fk = p.ID;
				c.last_forum_post_author = author.full_name;
				c.last_forum_post_author_id_fk = author.ID;
				c.last_forum_post_date = p.post_date;
				c.post_count = c.post_count + 1;
				
				// Checked before t.pending is cleared. Only a thread's first approved post raises
				// the category's thread count. For example, post_count 10 and thread_count 4
				// become 11 and 5 for a new thread's opening post, and 11 and 4 otherwise.
				if(t.pending)
				{
					c.thread_count = c.thread_count + 1;
				}
				
				//3) update thread tables
				t.pending = false;
				t.last_forum_post_id_fk = p.ID;
				t.post_count = t.post_count + 1;
				t.last_forum_post_author = author.full_name;
				t.last_forum_post_author_id_fk = author.ID;
				t.last_forum_post_date = p.post_date;
				
				//4) update member table
				md.update();
				
				//6) update changes
				td.update();
				cd.update();
				// Called only after cd.update() has saved the category's new totals.
				cd.updateRecursiveCategoryDisplay(c,false);
				
				// Fetches the post again after the updates, so the mail is built from the stored
				// row.
				p = pd.getForumPost(p.ID);
				
				// Watch notices, the author's approval mail and the stats refresh each run on
				// their own thread. A failure on one of those threads is not caught by this
				// method's catch.
				MailManager mailmanager1 = new MailManager();
				mailmanager1.sendWatches(p, author);
				Thread watchthread = new Thread(new ThreadStart(mailmanager1.sendMessage));
				watchthread.Start();
				
				MailManager mailmanager = new MailManager();
				mailmanager.approvePost(p, author);
				Thread mailthread = new Thread(new ThreadStart(mailmanager.sendMessage));
				mailthread.Start();
				
				Forum_StatsDAO sd = new Forum_StatsDAO();
				Thread statsthread = new Thread(new ThreadStart(sd.updateStats));
				statsthread.Start();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}
		
		/// <summary>
		/// Changes the grid page and rebinds. Page_PreRender runs later in the same request and
		/// binds again using this page index.
		/// </summary>
		private void dgPst_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{	
			dgPst.CurrentPageIndex = e.NewPageIndex;
			this.loadForumPosts();
		}
		
		// ----------------------------------------------------------------------------
		//
		// ============================================================================
		// html generation methods
		//
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#region Web Form Designer generated code
		/// <summary>
		/// Only PreRender is wired here. This page has no Page_Load, so all reading and acting
		/// happens in Page_PreRender.
		/// </summary>
		private void InitializeComponent()
		{
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}
		#endregion
	}
}
