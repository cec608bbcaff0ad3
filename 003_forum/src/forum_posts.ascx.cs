/*
 * Shows the posts of one forum thread in a grid, with reply, edit and delete links on each post,
 * and carries out delete requests that arrive in the query string. Page_Load reads thread_id,
 * loads the thread and its category into fields, and stores a navigator in session. Page_PreRender
 * then uses those fields to check membership of private categories, run any delete, bind the grid,
 * set the watch buttons and, on the first request only, build the breadcrumb trail. Each method
 * reads the logged-in member from session under the app prefix, and a missing entry counts as a
 * guest. The lock flags keep the lock state of the first row bound, and every later row in the
 * request reuses it.
 */
namespace fentedor.forum
{
	#region using directives
	
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Mail;
	using System.Text;
	using System.Collections;
	
	using fentedor.bin;
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using fentedor.forum.controls;
	
	#endregion
	
	public class forum_posts : forum_Base
	{
		protected System.Web.UI.WebControls.DataGrid	dgPst;
		protected System.Web.UI.WebControls.Label		lblThreadName;
		protected System.Web.UI.WebControls.PlaceHolder plcWatchCurrent;
		protected System.Web.UI.WebControls.PlaceHolder plcWatch;
		protected ForumNavBar forum_navbar;
		/// <summary>
		/// Its Forum_Post table holds the thread's posts after loadForumPosts runs, and the grid
		/// binds to a view over that table.
		/// </summary>
		protected Forum_PostDAO forum_PostDAO1 = new Forum_PostDAO();
		/// <summary>
		/// parentThreadLocked holds the cached lock result, and parentThreadLockedChecked records
		/// that the result has been computed, so getLockedStatus inspects only one row per request.
		/// </summary>
		protected bool parentThreadLocked = false;
		protected bool parentThreadLockedChecked = false;
		protected System.Web.UI.HtmlControls.HtmlInputHidden thread_id_input;
		/// <summary>
		/// Set in Page_Load. If that load fails, this stays null and the first use in
		/// Page_PreRender throws into its outer catch, which shows the error panel.
		/// </summary>
		protected Forum_ThreadDS.Forum_ThreadRow thread;
		protected DropDownList ddl_order;
		protected Forum_CategoryDS.Forum_CategoryRow category;
		protected Label error_label;
		protected HtmlGenericControl error_div;
		protected HtmlGenericControl main_div;
		/// <summary>
		/// DataView sort expression. The empty default keeps the order the DAO returns, and
		/// choosing "new" in ddl_order changes it to "ID DESC" for the current request only.
		/// </summary>
		protected string sort="";

		#region private void Page_PreRender(object sender, System.EventArgs e)
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			try
			{
				this.thread_id_input.Value = this.Request.QueryString["thread_id"];

				// -1 means no logged-in member, and it is the value passed to the group-membership
				// check.
				int member_id_logged = -1;
				try
				{
					Forum_MemberDS.Forum_MemberRow sess_row = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
					member_id_logged = sess_row.ID;
				}
				catch{}

				// Failing the private-category check only switches the panels. The rest of the
				// method still runs and loads posts into the hidden main panel.
				if(this.category.is_private && !Forum_GroupDAO.isGroupMember(this.category.ID, member_id_logged))
				{
					this.error_label.Text="You are not authorized to view this Post.";
					this.error_div.Visible=true;
					this.main_div.Visible=false;
				}
				else 
				{
					this.error_div.Visible=false;
				}


				try
				{
					string action = this.Request.QueryString["action"];
					// An action is acted on only when the token parameter equals actionToken. A
					// missing or different token skips the action without any message.
					if(action!=null && this.Request.QueryString["token"] == actionToken)
					{
						// A missing or non-numeric postid makes int.Parse throw, and the catch
						// below logs it before rendering continues.
						int postID = int.Parse(this.Request.QueryString["postid"]);
						switch(action)
						{
							case "delete":
								// removePost runs its own admin-or-author check, so a matching
								// token by itself does not delete anything.
								removePost(postID);
								break;
						}
						try
						{
							// The redirect reloads the thread without the action, token and postid
							// parameters. The empty catch receives the ThreadAbortException that
							// Response.Redirect raises to end the request.
							this.Response.Redirect(ConfigMgr.GetPageDirectory() + "forum_posts" +  "&thread_id=" + this.Request.QueryString["thread_id"]);
						}
						catch{}
					}
				}
				catch(Exception exc)
				{
					MGLogger.logError(exc);
				}
				// Binding happens here on every request, after any delete, so a removed post is
				// not listed.
				loadForumPosts();
				toggleWatchButtons();

				if(!this.Page.IsPostBack)
				{
					buildForumCrumbs();
				}
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				this.error_label.Text="Error Loading Thread.  The sytem is unable to load the requested thread you have requested.";
				this.error_div.Visible=true;
				this.main_div.Visible=false;
			}
		}
		#endregion

		#region private void loadForumPosts()
		/// <summary>
		/// Loads the thread's posts, shows the HTML-encoded thread title, and binds the grid
		/// through a DataView sorted by the sort field. It is called from PreRender and from the
		/// paging handler, so a page change binds twice. Errors are logged and leave the grid
		/// unbound.
		/// </summary>
		private void loadForumPosts()
		{
			try
			{
				forum_PostDAO1.loadForumPosts(this.thread.ID);
				this.lblThreadName.Text = Server.HtmlEncode(this.thread.thread_title);

				DataView dv = new DataView(forum_PostDAO1.Forum_Post);
				dv.Sort = sort;

				this.dgPst.DataSource = dv;
				this.dgPst.DataBind();
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion

		#region protected string getNewPostLink(object obj)
		/// <summary>
		/// Called by the grid for each row, with a DataRowView. On a locked thread, everyone sees
		/// the lock icon and only admins also get a reply link. On an unlocked thread, everyone
		/// gets a reply link. For example, post 42 viewed by its own author on an unlocked thread
		/// gets a forum_new_post&amp;post_id=42 reply link plus edit and delete links. Returns ""
		/// on any error.
		/// </summary>
		protected string getNewPostLink(object obj)
		{
			try
			{
				Forum_PostDS.Forum_PostRow row = (Forum_PostDS.Forum_PostRow)((DataRowView) obj).Row;
				bool locked_status = getLockedStatus(row);
				bool admin = false;
				bool postByMember = false;
				try
				{
					Forum_MemberDS.Forum_MemberRow sess_row = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
					if(sess_row!=null)
					{
						admin = sess_row.admin;
						// Authorship counts only when the configuration allows post editing.
						if((row.member_id_fk == sess_row.ID) && (ConfigMgr.AllowPostEdit()))
						{
							postByMember = true;
						}
					}
				}
				catch{}

				StringBuilder sb = new StringBuilder();
				if(locked_status)
				{
					if(admin)
					{
						sb.Append("<img src=\"" + ConfigMgr.GetImageDirectory() + "icon_locked.gif\" border=\"0\" align=\"absmiddle\">&nbsp;<a href=\"" + ConfigMgr.GetPageDirectory() + "forum_new_post" + "&post_id=");
						sb.Append(row.ID);
						sb.Append("\"><img src=\"" + ConfigMgr.GetImageDirectory() + "post_reply_button.gif\" border=\"0\" align=\"absmiddle\"></a>");
					}
					else
					{
						sb.Append("<img src=\"" + ConfigMgr.GetImageDirectory() + "icon_locked.gif\" border=\"0\">");
					}
				}
				else
				{
					sb.Append("<a href=\"" + ConfigMgr.GetPageDirectory() + "forum_new_post" + "&post_id=");
					sb.Append(row.ID);
					sb.Append("\"><img src=\"" + ConfigMgr.GetImageDirectory() + "post_reply_button.gif\" border=\"0\"></a>");
				}
				//
				// admin functions
				//
				if(admin || (postByMember&&!locked_status))
				{
					// Admins always get edit and delete links, and authors get them only while the
					// thread and category are unlocked.
					sb.Append("&nbsp;<a href=\"" + ConfigMgr.GetPageDirectory() + "forum_edit_post" +  "&post_id=");
					sb.Append(row.ID);
					sb.Append("\"><img src=\"" + ConfigMgr.GetImageDirectory() + "edit_button_small.gif\" border=\"0\"></a>&nbsp;");

					// Delete calls a client-side removePost function with the post ID. It does not
					// link straight to the delete action.
					sb.Append("<a href='javascript:removePost(");
					sb.Append(row.ID);
					sb.Append(")' title=\"Delete this post\" xonmouseover=\"window.status='Delete this post';return true;\" xonmouseout=\"window.status='';return true;\">");
					sb.Append("<img src=\"");
					sb.Append(ConfigMgr.GetImageDirectory() + "delete_button.gif\" border=\"0\"><img src=\"" + ConfigMgr.GetImageDirectory() + "spacer2.gif\" border=\"0\"></a>&nbsp;");
				}
				return sb.ToString();
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				return "";
			}
		}
		#endregion

		#region private bool getLockedStatus(Forum_PostDS.Forum_PostRow row)
		/// <summary>
		/// The first row checked decides the state: it is locked if that row has thread_locked or
		/// category_locked set. Later rows return the cached value. On an exception the current
		/// cached value is returned, which is false if nothing was cached yet.
		/// </summary>
		private bool getLockedStatus(Forum_PostDS.Forum_PostRow row)
		{
			try
			{
				if(!parentThreadLockedChecked)
				{
					if(row.thread_locked || row.category_locked)
					{
						parentThreadLocked = true;
					}
					else
					{
						parentThreadLocked = false;
					}
					parentThreadLockedChecked = true;
				}
				return parentThreadLocked;
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				return parentThreadLocked;
			}
		}
		#endregion

		#region private void toggleWatchButtons()
		/// <summary>
		/// By default the "watch" placeholder is shown. If any of the member's watch rows matches
		/// thread_id, the "currently watching" placeholder is shown instead. With no session
		/// member, sess_row.ID throws and the empty catch keeps the default.
		/// </summary>
		private void toggleWatchButtons()
		{
			try
			{
				this.plcWatchCurrent.Visible=false;
				this.plcWatch.Visible=true;

				Forum_MemberDS.Forum_MemberRow sess_row = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
				Forum_WatchDAO dao = new Forum_WatchDAO();
				dao.loadForumWatches(sess_row.ID);

				int thread_id = int.Parse(this.Request.QueryString["thread_id"]);

				foreach (Forum_WatchDS.Forum_WatchRow row in dao.Forum_Watch.Rows)
				{
					if(row.forum_thread_id_fk == thread_id)
					{
						this.plcWatchCurrent.Visible=true;
						this.plcWatch.Visible=false;
						break;
					}
				}
			}
			catch{}
		}
		#endregion

		#region private void buildForumCrumbs()
		/// <summary>
		/// Walks from the thread's category up through parent_category_id_fk until it reaches 0,
		/// collecting IDs from child to root. It then reverses the list so the crumbs run from the
		/// root down. Example: category 7 whose parent is 3, where 3 has parent 0, gives keys
		/// [7,3], reversed to [3,7], so the trail is Forum Home, 3, 7, then the thread. A repeated
		/// ID in the chain makes Hashtable.Add throw, and only the crumbs already added remain.
		/// </summary>
		private void buildForumCrumbs()
		{
			try
			{
				this.forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");

				Forum_CategoryDAO dao = new Forum_CategoryDAO();

				Hashtable hs = new Hashtable();
				ArrayList keys = new ArrayList();

				hs.Add(this.category.ID, this.category.title);
				keys.Add(this.category.ID);
				int parent_id = this.category.parent_category_id_fk;
				Forum_CategoryDS.Forum_CategoryRow row;
				while(parent_id!=0)
				{
					row = dao.getForumCategory(parent_id);
					parent_id = row.parent_category_id_fk;

					hs.Add(row.ID, row.title);
					keys.Add(row.ID);
				}
				
				keys.Reverse();
				string title;
				foreach(int id in keys)
				{
					title = (string)hs[id];
					this.forum_navbar.addCrumb(title, ConfigMgr.GetPageDirectory() + "forum_threads" +  "&category_id=" + id);
				}
				this.forum_navbar.addCrumb(thread.thread_title, ConfigMgr.GetPageDirectory() + "forum_posts" +  "&thread_id=" + this.thread.ID);
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion

		#region protected void removePost(int postID)
		/// <summary>
		/// Deletes only when the session member is an admin, or is the post's author while post
		/// editing is allowed. With no session member or no post row, the inner try throws and the
		/// method returns without deleting. deletePost also receives the post's thread and category
		/// IDs.
		/// </summary>
		protected void removePost(int postID)
		{
			try
			{
				bool postByMember = false;
				Forum_PostDAO dao = new Forum_PostDAO();
				Forum_PostDS.Forum_PostRow row = dao.getForumPost(postID);
				try
				{
					Forum_MemberDS.Forum_MemberRow sess_row = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
					if(row.member_id_fk == sess_row.ID && ConfigMgr.AllowPostEdit())
					{
						postByMember = true;
					}
					if(!sess_row.admin && !postByMember) return;
				}
				catch
				{
					return;
				}
				dao.deletePost(row.ID, row.forum_thread_id_fk, row.forum_category_id_fk);
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion

		#region private void dgPst_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		/// <summary>
		/// Sets the new page index and rebinds. PreRender binds again later in the same request.
		/// </summary>
		private void dgPst_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgPst.CurrentPageIndex=e.NewPageIndex;
			loadForumPosts();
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
			ddl_order.SelectedIndexChanged += new EventHandler(ddl_order_SelectedIndexChanged);
			this.dgPst.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgPst_PageIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
		}

		#region private void Page_Load(object sender, System.EventArgs e)
		/// <summary>
		/// A bad thread_id, or a failed load, is logged and leaves thread or category null.
		/// PreRender then shows its error panel.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				int thread_id = int.Parse(this.Request.QueryString["thread_id"]);
				Forum_ThreadDAO thread_dao = new Forum_ThreadDAO();
				thread = thread_dao.getForumThread(thread_id);

				Forum_CategoryDAO cat_dao = new Forum_CategoryDAO();
				category = cat_dao.getForumCategory(thread.forum_category_id_fk);

				Navigator navigator = new Navigator();
				// Stores a navigator in session whose return URL is this thread's page.
				navigator._return_url = ConfigMgr.GetPageDirectory() + "forum_posts" +  "&thread_id=" + this.thread.ID;
				Session[ConfigMgr.GetAppPrefix() + "navigator"]=navigator;
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}

		}

		#endregion

		/// <summary>
		/// This change event runs before PreRender, so the sort set here applies to this request's
		/// binding. Only "new" changes the sort, and any other value keeps it empty.
		/// </summary>
		private void ddl_order_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				switch(this.ddl_order.SelectedValue)
				{
					case "new":
						this.sort="ID DESC";
						break;
					default:
						break;
				}
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
	}
}
