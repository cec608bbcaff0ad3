/*
 * Shows a grid of forum posts, either the single post given by post_id or every post by the member
 * given by member_id, and sets matching breadcrumbs and a navigator return URL. For a single post
 * in a private category, readers outside that category's group get an error panel instead. The
 * posts load once on the first render and again whenever the grid changes page. highlightSynopsis
 * wraps the comma-separated search terms from the search query string in highlight spans.
 */
namespace fentedor.forum{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	
	using System.Text.RegularExpressions;

	using fentedor.forum.DAL.DAO;
	using fentedor.forum.DAL;

	using fentedor.bin;


	/// <summary>
	///		Summary description for forum_post_view.
	/// </summary>
	public class forum_post_view : fentedor.forum.forum_Base 
	{
		/// <summary>
		/// This one DAO both loads the rows and serves as the grid's data source.
		/// </summary>
		protected fentedor.forum.DAL.DAO.Forum_PostDAO forum_PostDAO1 = new fentedor.forum.DAL.DAO.Forum_PostDAO();
		protected DataGrid dgPst;
		protected Label lblViewName;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected fentedor.forum.DAL.DAO.Forum_MemberDAO forum_MemberDAO1 = new fentedor.forum.DAL.DAO.Forum_MemberDAO();
		protected System.Web.UI.WebControls.Label error_label;
		protected System.Web.UI.HtmlControls.HtmlGenericControl error_div;
		protected System.Web.UI.HtmlControls.HtmlGenericControl main_div;

		private void Page_PreRender(object sender, System.EventArgs e)
		{
				
			error_div.Visible = false;

			// Postbacks don't reload here, because paging calls loadForumPosts itself.
			if(!this.Page.IsPostBack)
			{
				loadForumPosts();
			}
		}

		private void loadForumPosts()
		{

			try
			{
				forum_navbar.clearCrumbs();

				string memberid = Request.QueryString["member_id"];
				string postid = Request.QueryString["post_id"];
				// Stays -1 when no member is in session: reading ID from a null row throws, and
				// the empty catch leaves the default.
				int user_id = -1;
				
				try
				{
					fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow member = (fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"];
					user_id = member.ID;
				}
				catch{}


				if(postid != null)
				{
					int id = int.Parse(postid);
					fentedor.forum.DAL.Forum_PostDS.Forum_PostRow post = forum_PostDAO1.getForumPost(id);

					// check to see if the requested category is private.
					// if it's private, then check to see if the current
					// user is in that group.  If not, deny access.
					if(post != null && Forum_CategoryDAO.isCategoryPrivate(post.forum_category_id_fk) &&
						!Forum_GroupDAO.isGroupMember(post.forum_category_id_fk, user_id))
					{
						// The error panel replaces the whole view, and nothing is bound.
						error_div.Visible = true;
						main_div.Visible = false;
						return;
					}


					forum_navbar.addCrumb("Forum Home",ConfigMgr.GetPageDirectory() + "forum");
					// This crumb returns to the search results through browser history.
					forum_navbar.addCrumb("Search Results","javascript:history.go(-1)");
				
					if(post != null)
					{
						
						dgPst.DataSource = forum_PostDAO1;
						dgPst.DataBind();
						lblViewName.Text = Server.HtmlEncode(post.subject);
						forum_navbar.addCrumb(post.subject,ConfigMgr.GetPageDirectory() + "forum_post_view&post_id=" + postid);

						Navigator navigator = new Navigator();

						navigator._return_url = ConfigMgr.GetPageDirectory() + "forum_post_view&post_id=" + postid;
						
						Session[ConfigMgr.GetAppPrefix() + "navigator"] = navigator;
					}

				}

				if(memberid != null)
				{
					int id = int.Parse(memberid);

					fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow member = forum_MemberDAO1.loadForumMember(id);
					
					// Loads the author's posts and passes the viewer's ID along, which is -1 for
					// guests.
					forum_PostDAO1.loadForumPostsByAuthor(id, user_id);
					
					forum_navbar.addCrumb("Forum Home",ConfigMgr.GetPageDirectory() + "forum");
					forum_navbar.addCrumb("Member Profile",ConfigMgr.GetPageDirectory() + "forum_profile&id=" + memberid);

					// When the member has no posts, nothing is bound and only the first two crumbs
					// show.
					if(forum_PostDAO1.Forum_Post.Rows.Count != 0)
					{
						dgPst.DataSource = forum_PostDAO1;
						dgPst.DataBind();
						lblViewName.Text = "View all member posts: " + Server.HtmlEncode(member.full_name);
						forum_navbar.addCrumb("View Member Posts",ConfigMgr.GetPageDirectory() + "forum_post_view&member_id=" + memberid);

						Navigator navigator = new Navigator();

						navigator._return_url = ConfigMgr.GetPageDirectory() + "forum_post_view&member_id=" + memberid;
						
						Session[ConfigMgr.GetAppPrefix() + "navigator"] = navigator;
					}

				}

			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}

		}

		/// <summary>
		/// Returns "[No Content]" for null. Otherwise each URL-decoded, comma-separated key is
		/// escaped and replaced case-insensitively. The lookahead (?![^&lt;]*&gt;) skips matches
		/// inside a tag: with key "b", "&lt;b class=x&gt;Foo&lt;/b&gt;" keeps its tag intact, while
		/// key "foo" yields "&lt;b class=x&gt;&lt;span
		/// class="highlight"&gt;Foo&lt;/span&gt;&lt;/b&gt;".
		/// </summary>
		protected string highlightSynopsis(object obj)
		{
			try
			{
				if(obj == null)
				{
					return "[No Content]";
				}
			
				string synopsis = (string)obj;

				string search_keys = Request.QueryString["search"];

				if(search_keys!= null)
				{
					
					string[] keys = HttpUtility.UrlDecode(search_keys).Split(',');
					MatchEvaluator me = new MatchEvaluator(highlightMatchEvaluator);
					for(int i =0; i < keys.Length; i++)
					{
						Regex r = new Regex(Regex.Escape(keys[i]) + "(?![^<]*>)",RegexOptions.IgnoreCase);
						synopsis = r.Replace(synopsis, me);
					}
					
				}

				return synopsis;
			}
			catch(Exception err)
			{
				MGLogger.logError(err);
				// On failure the error is logged and a marker is returned, so rendering goes on.
				return "[ERROR]";
			}
		}

		private string highlightMatchEvaluator(Match match)
		{
			return "<span class=\"highlight\">" + match.Value + "</span>";
		}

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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgPst.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgPst_PageIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{	
		}

		private void dgPst_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			try
			{
				// The new page index must be set before reloading so that the rebind shows that
				// page.
				this.dgPst.CurrentPageIndex = e.NewPageIndex;
				this.loadForumPosts();
			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}
		}
	}
}
