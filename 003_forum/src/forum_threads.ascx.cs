/*
 * Shows one forum category, named by the category_id query value: its threads in dgThd, its
 * sub-categories in dgCat, breadcrumbs, and links that depend on the viewer's role. Page_Load runs
 * first. It sets privacy visibility and admin status and, for admins, carries out a move or delete
 * named in the query string before redirecting back. The grids' sort and page events only record
 * state, the sort in session and the page index on the grid. Page_PreRender then calls
 * loadForumThreads to load, sort and bind both grids. A filled search box turns the thread load
 * into a search built by getSearch.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using fentedor.forum.DAL;
using fentedor.forum.DAL.DAO;

namespace fentedor.forum 
{
	/// <summary>
	/// Summary description for forum_threads.
	/// </summary>
	public class forum_threads : forum_Base
	{
		/// <summary>
		/// main forum page, load threads from database into representative datagrid
		/// Nov 6, 2003 8:25AM
		/// </summary>
		protected System.Web.UI.WebControls.DataGrid dgThd;
		protected System.Web.UI.WebControls.Label lblCategoryName;
		protected System.Web.UI.WebControls.PlaceHolder plcNewThreadLink2;
		protected System.Web.UI.WebControls.PlaceHolder plcCategoryIcon;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.WebControls.DataGrid dgCat;
		protected System.Web.UI.WebControls.PlaceHolder plcNewCategoryLink;
		protected System.Web.UI.WebControls.Label lblCategoryThreads;
		protected System.Web.UI.WebControls.PlaceHolder plcNewThreadLink1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl error_div;
		protected System.Web.UI.HtmlControls.HtmlGenericControl main_div;
		protected System.Web.UI.WebControls.Label error_label;
		protected System.Web.UI.WebControls.PlaceHolder plcModerate;
		protected System.Web.UI.WebControls.PlaceHolder plcGroupMembers;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox search_text;
		protected System.Web.UI.HtmlControls.HtmlInputButton action_search;

		/// <summary>
		/// Copied from the current category row in loadForumThreads. The locked flag is passed to
		/// the thread queries and also chooses the new-thread link.
		/// </summary>
		protected bool parentCategoryLocked=false;
		/// <summary>
		/// Set in Page_Load from Forum_CategoryDAO.isCategoryPrivate, then again from the category
		/// row in loadForumThreads.
		/// </summary>
		protected bool categoryPrivate=false;
		protected bool categoryModerated=false;
		/// <summary>
		/// Holds the categories loaded under the shown category's ID, which are bound to dgCat.
		/// </summary>
		protected fentedor.forum.DAL.DAO.Forum_CategoryDAO categoryDAO1 = new fentedor.forum.DAL.DAO.Forum_CategoryDAO();
		/// <summary>
		/// Holds the thread table that loadForumThreads binds to dgThd, whether it was loaded in
		/// full or by search.
		/// </summary>
		protected fentedor.forum.DAL.DAO.Forum_ThreadDAO forum_ThreadDAO1 = new fentedor.forum.DAL.DAO.Forum_ThreadDAO();
		/// <summary>
		/// removeOmittedSearchTerms appends each kept search term here, comma-separated. It starts
		/// empty on each request because each request gets a new page object.
		/// </summary>
		protected string terms_string = "";
		/// <summary>
		/// Holds the values for the ? marks in the clause built by getSearch, in the same order as
		/// the marks.
		/// </summary>
		protected ArrayList search_values = new ArrayList();
		protected System.Web.UI.HtmlControls.HtmlInputHidden category_id_input;


#region Page_PreRender
private void Page_PreRender(object sender, System.EventArgs e)
			{
			// Copies the query's category_id into a hidden input on every request. A value of "0"
			// sends the visitor to the main forum page instead.
			category_id_input.Value = Request.QueryString["category_id"];
			if (category_id_input.Value == "0")
			{
				try
				{
					Response.Redirect(bin.ConfigMgr.GetPageDirectory()+"forum");
				}
				catch
				{
				}
			}
			
			// Breadcrumbs are built and stale sorts cleared only on first display, but the grids
			// are rebound on every request. A postback's sort and page events run before
			// PreRender, so the rebind already sees their new state.
			if (!this.Page.IsPostBack)
			{
			//set sort session variable to null or else will have sorter from latest page long after
                  // user has navigated exitedly from this page, leading to unknown sorter column error
                  Session[bin.ConfigMgr.GetAppPrefix()+"thdSort"]=null;
			Session[bin.ConfigMgr.GetAppPrefix()+"catSort"]=null;

                  updateForumTracker();
                }
                loadForumThreads();
            }
#endregion

		#region Session Variable Setters
		/// <summary>
		/// Sets the sort direction by comparing the clicked column with the stored sort. Clicking
		/// title stores "title", clicking it again stores "title DESC", and a third click stores
		/// "title" because "title DESC" no longer equals the expression. A different column always
		/// starts ascending.
		/// </summary>
		private void Sort_ThdGrid(object sender, System.Web.UI.WebControls.DataGridSortCommandEventArgs e) 
		{
			try
			{
				string l_sortAttribute = (string) Session[bin.ConfigMgr.GetAppPrefix()+"thdSort"]; 

				if (l_sortAttribute != e.SortExpression)
                {
					l_sortAttribute = e.SortExpression;
                }
				else
                {
					l_sortAttribute = e.SortExpression + " DESC";
                }

				Session[bin.ConfigMgr.GetAppPrefix()+"thdSort"]= l_sortAttribute;
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}

		/// <summary>
		/// Uses the same toggle as Sort_ThdGrid, kept under its own session key so each grid has
		/// its own order.
		/// </summary>
		private void Sort_CatGrid(object sender, System.Web.UI.WebControls.DataGridSortCommandEventArgs e) 
		{
			try
			{
				string l_sortAttribute = (string) Session[bin.ConfigMgr.GetAppPrefix()+"catSort"]; 

				if (l_sortAttribute != e.SortExpression)
                {
					l_sortAttribute = e.SortExpression;
                }
				else
                {
					l_sortAttribute = e.SortExpression + " DESC";
                }

				Session[bin.ConfigMgr.GetAppPrefix()+"catSort"]= l_sortAttribute;
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);

			}
		}
#endregion

		#region Page Change
		/// <summary>
		/// Only the index is stored here; the grid is rebound with it in Page_PreRender.
		/// </summary>
		private void dgThd_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgThd.CurrentPageIndex = e.NewPageIndex;
		}

		private void dgCat_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgCat.CurrentPageIndex = e.NewPageIndex;
		}
#endregion

		#region Load Forum Threads
		private void loadForumThreads()
        {   
            try
			{
				DAL.DAO.Forum_CategoryDAO categoryDAO = new DAL.DAO.Forum_CategoryDAO();
				DAL.Forum_CategoryDS.Forum_CategoryRow categoryRow;
				// A missing or non-numeric category_id makes int.Parse throw, so nothing is bound
				// and the error is logged.
				int categoryID = int.Parse(Request.QueryString["category_id"]);
				categoryRow = categoryDAO.getForumCategory(categoryID);
				parentCategoryLocked = categoryRow.locked;
				categoryPrivate = categoryRow.is_private;
				
				categoryModerated = categoryRow.is_moderated;

				string search = "";
				// A search runs only when the box has text. getSearch can still return empty when
				// every word is dropped, and then the full thread list loads.
				if (search_text.Text != "")					
				{
					search = getSearch();
				}

				if (search != "")
				{
					forum_ThreadDAO1.searchForumThreads(search, search_values, categoryID, parentCategoryLocked);				
				}
				else
				{
					forum_ThreadDAO1.loadForumThreads(categoryID, parentCategoryLocked);
				}
				
				
				DataView v = new DataView(forum_ThreadDAO1.Forum_Thread);

				// The session sort is a DataView sort string such as "title DESC", set by
				// Sort_ThdGrid. Without it the view keeps the load order.
				if (Session[bin.ConfigMgr.GetAppPrefix()+"thdSort"] != null)
                {
					v.Sort = (string) Session[bin.ConfigMgr.GetAppPrefix()+"thdSort"];
                }
				dgThd.DataSource = v;

				dgThd.DataBind();

				categoryDAO1.loadForumCategories(categoryRow.ID);
                
				// When no categories are loaded, dgCat is hidden, and that later decides which
				// label shows the category title.
				if (categoryDAO1.Forum_Category.Rows.Count>0)
				{
					DataView v2 = new DataView(categoryDAO1.Forum_Category);

					if (Session[bin.ConfigMgr.GetAppPrefix()+"catSort"] != null)
						v2.Sort = (string) Session[bin.ConfigMgr.GetAppPrefix()+"catSort"];

					dgCat.DataSource = v2;

					dgCat.DataBind();
				}
				else
				{
					dgCat.Visible = false;
				}

				lblCategoryThreads.Text = categoryRow.title + " - Threads";
				bool admin=false;
				DAL.Forum_MemberDS.Forum_MemberRow member;
				// With no member in session the cast yields null and reading admin throws. The
				// empty catch then leaves admin false and adds no category links.
				try
				{
					member = (DAL.Forum_MemberDS.Forum_MemberRow) Session[bin.ConfigMgr.GetAppPrefix()+"member"];
					admin = member.admin;
					bool group_admin = DAL.DAO.Forum_GroupDAO.isGroupAdmin(categoryRow.ID,member.ID);
					bool group_moderator = DAL.DAO.Forum_GroupDAO.isGroupModerator(categoryRow.ID,member.ID);

					// All links go into one placeholder. Every member gets the watch link and site
					// admins get the new-category link. Admins and group admins get the manage
					// link, and those plus group moderators get the moderate link.
					string categoryLinks = "" ;
					categoryLinks = get_watch_category_link(categoryRow.ID.ToString());
					plcNewCategoryLink.Controls.Add(new LiteralControl(categoryLinks));

					if (admin)
					{
						categoryLinks = get_new_category_link(categoryRow.ID.ToString());
						plcNewCategoryLink.Controls.Add(new LiteralControl(categoryLinks));
					}
					if ((admin) || (group_admin))
					{
						categoryLinks = get_manage_group_link(categoryRow.ID.ToString());
						plcNewCategoryLink.Controls.Add(new LiteralControl(categoryLinks));
					}
					if ((admin) || (group_admin) || (group_moderator))
					{
						categoryLinks = get_moderate_posts_link(categoryRow.ID.ToString());
						plcNewCategoryLink.Controls.Add(new LiteralControl(categoryLinks));
					}
				}
				catch
				{
				}

				// Only the member's own admin flag is passed here, so a group admin still sees the
				// lock icon in a locked category. The same markup goes above and below the grid.
				string newThreadLink = new_thread_link(categoryRow.ID.ToString(),parentCategoryLocked, admin);
				plcNewThreadLink1.Controls.Add(new LiteralControl(newThreadLink));
				plcNewThreadLink2.Controls.Add(new LiteralControl(newThreadLink));

				// Both branches replace the text set above. When sub-categories are shown, the
				// title moves to lblCategoryName and the thread label reads just "Threads".
				if (dgCat.Visible)
                {
					lblCategoryName.Text = categoryRow.title;
					lblCategoryThreads.Text = "Threads";
                }
				else
                {
					lblCategoryThreads.Text = categoryRow.title;
                }
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}

		/// <summary>
		/// Drops single letters, a fixed list of common words, and blank entries left by repeated
		/// spaces. Each trimmed term is compared in lower case, but kept terms keep their case. For
		/// example, "The Cat and dog" keeps "Cat" and "dog". On any exception it logs and returns
		/// null.
		/// </summary>
		private ArrayList removeOmittedSearchTerms(ArrayList searchTerms)
		{
			try
			{
				string omittedTerms = "a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p,q,r,s,t,u,v,w,x,y,z";
				omittedTerms = omittedTerms + ",and,the,but,from,in,is,because,to,for,or,if,what,that";
				omittedTerms = omittedTerms + ",as,after,although,because,since,so,when,whenever,wherever,where,while";
				omittedTerms = omittedTerms + ",object,sitevendor,sitevendor.example";

				ArrayList omittedTermsArray = new ArrayList(omittedTerms.Split(','));
				ArrayList cleanTermsArray = new ArrayList();
				ArrayList removedTermsArray = new ArrayList();
				string terms_string_delim = "";
				foreach (string term in searchTerms)
				{
					if(omittedTermsArray.Contains(term.Trim().ToLower()))
					{
						removedTermsArray.Add(term.Trim());
					}
					else if(term.Trim() != "")
					{
						cleanTermsArray.Add(term.Trim());
						terms_string = terms_string + terms_string_delim + term.Trim();
						terms_string_delim = ",";
					}
				}
				return cleanTermsArray;
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return null;
			}
		}

		private string getSearch()
		{
			try
			{
				string searchTextNoQuotes = search_text.Text;
				// Quote characters become the LIKE wildcard %, so "don't" becomes "don%t" and
				// matches "don", then any run of characters, then "t".
				searchTextNoQuotes = searchTextNoQuotes.Replace("'","%");
				searchTextNoQuotes = searchTextNoQuotes.Replace("\"","%");

				ArrayList arr = new ArrayList( searchTextNoQuotes.Split(' '));
				arr = removeOmittedSearchTerms(arr);

				if (arr.Count == 0)
				{
					return "";
				}
				else
				{
					StringBuilder sb1 = new StringBuilder();
					sb1.Append(" post.body like ?");
					StringBuilder sb2 = new StringBuilder();
					sb2.Append(" OR post.subject like ?");
					// The loop starts at 1 because the first body and subject conditions were
					// appended above. For two terms the clause is: post.body like ? OR post.body
					// like ? OR post.subject like ? OR post.subject like ?.
					for(int i=1; i<arr.Count;i++)
					{
						sb1.Append(" OR post.body like ?");
						sb2.Append(" OR post.subject like ?");
					}
					string s = sb1.ToString()+sb2.ToString();
					//the words are parameters, for the body and then for the subject
					foreach(string term in arr)
					{
						search_values.Add("%" + term + "%");
					}
					// Appending a copy of the list gives the subject marks their values. For "cat
					// dog" the values are %cat%, %dog%, %cat%, %dog%, in the same order as the
					// clause.
					search_values.AddRange(search_values.ToArray());
					return s;
				}
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return "";
			}
		}
		#endregion

		#region category controls
		private string new_thread_link(string category_id, bool locked, bool admin)
		{
			try
			{
				StringBuilder l_buffer = new StringBuilder();
				// In a locked category only admins get the new-thread link; everyone else sees a
				// lock icon with no link.
				if (locked==true)
				{
					if (admin == true)
					{
						l_buffer.Append("<a href=\""+bin.ConfigMgr.GetPageDirectory()+"forum_new_thread&category_id=");
						l_buffer.Append(category_id);
						l_buffer.Append("\"><IMG src=\""+bin.ConfigMgr.GetImageDirectory()+"new_thread_button.gif\" border=\"0\" style=\"CURSOR:hand\" vspace=\"10px\"></a>");
					}
					else
					{
						l_buffer.Append("<img src=\""+bin.ConfigMgr.GetImageDirectory()+"icon_locked.gif\" border=\"0\" vspace=\"10px\">");
					}
				}
				else
				{
					l_buffer.Append("<a href=\""+bin.ConfigMgr.GetPageDirectory()+"forum_new_thread&category_id=");
					l_buffer.Append(category_id);
					l_buffer.Append("\"><IMG src=\""+bin.ConfigMgr.GetImageDirectory()+"new_thread_button.gif\" border=\"0\" style=\"CURSOR:hand\"></a>");
				}

				return l_buffer.ToString();			
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return "";
			}
		}

		private string get_watch_category_link(string category_id)
		{
			try
			{
				StringBuilder l_buffer = new StringBuilder();
				l_buffer.Append("<a href=\""+bin.ConfigMgr.GetPageDirectory()+"forum_watch&category_id=");
				l_buffer.Append(category_id);
				l_buffer.Append("\"><IMG src=\""+bin.ConfigMgr.GetImageDirectory()+"watch_category_button.gif\" border=\"0\" style=\"CURSOR:hand\"></a>");

				return l_buffer.ToString();			
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return "";
			}
		}

		private string get_new_category_link(string category_id)
		{
			try
			{
				StringBuilder l_buffer = new StringBuilder();
				l_buffer.Append("<a href=\""+bin.ConfigMgr.GetPageDirectory()+"forum_new_category&category_id=");
				l_buffer.Append(category_id);
				l_buffer.Append("\"><IMG src=\""+bin.ConfigMgr.GetImageDirectory()+"new_category_button.gif\" border=\"0\" style=\"CURSOR:hand\"></a>");
				return l_buffer.ToString();			
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return "";
			}
		}

		private string get_manage_group_link(string category_id)
		{
			try
			{
				StringBuilder l_buffer = new StringBuilder();
				l_buffer.Append("<a href=\""+bin.ConfigMgr.GetPageDirectory()+"forum_category_admin&category_id=");
				l_buffer.Append(category_id);
				l_buffer.Append("\"><IMG src=\""+bin.ConfigMgr.GetImageDirectory()+"manage_members_button.gif\" border=\"0\" style=\"CURSOR:hand\"></a>");

				return l_buffer.ToString();

			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return "";
			}
		}

		private string get_moderate_posts_link(string category_id)
		{
			try
			{
				StringBuilder l_buffer = new StringBuilder();
				l_buffer.Append("<a href=\""+bin.ConfigMgr.GetPageDirectory()+"forum_moderate_posts&category_id=");
				l_buffer.Append(category_id);
				l_buffer.Append("\"><IMG src=\""+bin.ConfigMgr.GetImageDirectory()+"moderate_posts_button.gif\" border=\"0\" style=\"CURSOR:hand\"></a>");

				return l_buffer.ToString();

			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return "";
			}
		}
		#endregion

		#region Admin
		protected string getAdminColumn(object obj)
		{
			try
			{
				DAL.Forum_CategoryDS.Forum_CategoryRow pRow = (DAL.Forum_CategoryDS.Forum_CategoryRow)((System.Data.DataRowView)obj).Row;
				bool admin = false;
				DAL.Forum_MemberDS.Forum_MemberRow member;
				try
				{
					member = (DAL.Forum_MemberDS.Forum_MemberRow) Session[bin.ConfigMgr.GetAppPrefix()+"member"];
					if (member != null) 
						admin = member.admin;
				}
				catch(Exception ex)
				{
					ex.Message.GetType();
				}
				StringBuilder l_adminCol = new StringBuilder();
				// The method always returns an empty string. Its only effect is to show column 5
				// of dgCat and column 4 of dgThd for admins, the same columns Page_Load toggles.
				if (admin == true)
				{
					dgCat.Columns[5].Visible = true;
					dgThd.Columns[4].Visible = true;
				}

				return l_adminCol.ToString();
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
				return "";
			}
		}

		/// <summary>
		/// Whether the action's thread is in this category, or the category it moves or deletes is one of this
		/// category's sub-categories: the rights were checked on this category.
		/// </summary>
		private bool isOnThisPage(int categoryID)
		{
			try
			{
				// When threadid is present, the check uses the thread's current category, even for
				// move_thread, which also carries a destination categoryid. Otherwise categoryid
				// must name a category whose parent is this one. Missing or unparsable values, or
				// a failed lookup, give false, so the action is skipped.
				if (Request.QueryString["threadid"] != null)
				{
					return new DAL.DAO.Forum_ThreadDAO().getForumThread(int.Parse(Request.QueryString["threadid"])).forum_category_id_fk == categoryID;
				}
				return new DAL.DAO.Forum_CategoryDAO().getForumCategory(int.Parse(Request.QueryString["categoryid"])).parent_category_id_fk == categoryID;
			}
			catch
			{
				return false;
			}
		}

		protected void removeCategory(int categoryID, bool recursive)
        {
			try
			{
				DAL.DAO.Forum_CategoryDAO categoryDAO = new DAL.DAO.Forum_CategoryDAO();
				categoryDAO.deleteCategory(categoryID,recursive);
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}

		protected void moveCategoryUp(int categoryID)
        {
			try
			{
				DAL.DAO.Forum_CategoryDAO categoryDAO = new DAL.DAO.Forum_CategoryDAO();
				categoryDAO.moveCategoryUp(categoryID);
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}

		protected void moveCategoryDown(int categoryID)
        {
			try
			{
				DAL.DAO.Forum_CategoryDAO categoryDAO = new DAL.DAO.Forum_CategoryDAO();
				categoryDAO.moveCategoryDown(categoryID);
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}

		protected void removeThread(int threadID, bool recursive)
        {
			try
			{
				DAL.DAO.Forum_ThreadDAO threadDAO = new DAL.DAO.Forum_ThreadDAO();
				// The category passed to deleteThread comes from this page's category_id, not from
				// the thread row.
				threadDAO.deleteThread(int.Parse(Request.QueryString["category_id"]),threadID,recursive);
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}

		protected void moveThread(int threadID, int categoryID)
        {
			try
			{
				// A destination ID of zero or less does nothing.
				if (categoryID > 0)
				{
					DAL.DAO.Forum_ThreadDAO threadDAO = new DAL.DAO.Forum_ThreadDAO();
					DAL.Forum_ThreadDS.Forum_ThreadRow threadRow = threadDAO.getForumThread(threadID);

					DAL.DAO.Forum_CategoryDAO fromCategoryDAO = new DAL.DAO.Forum_CategoryDAO();
					DAL.DAO.Forum_CategoryDAO toCategoryDAO = new DAL.DAO.Forum_CategoryDAO();

					DAL.Forum_CategoryDS.Forum_CategoryRow fromCategoryRow = fromCategoryDAO.getForumCategory(threadRow.forum_category_id_fk);
					DAL.Forum_CategoryDS.Forum_CategoryRow toCategoryRow = toCategoryDAO.getForumCategory(categoryID);

					// The moved thread takes the destination's locked flag, and its post_count
					// moves between the two categories. For example, moving a 12-post thread from
					// a category with 40 posts and 5 threads to one with 10 and 2 leaves 28 and 4,
					// and 22 and 3.
					threadRow.forum_category_id_fk = categoryID;
					threadRow.locked = toCategoryRow.locked;
					fromCategoryRow.post_count = fromCategoryRow.post_count - threadRow.post_count;
					fromCategoryRow.thread_count = fromCategoryRow.thread_count - 1;
					toCategoryRow.post_count = toCategoryRow.post_count + threadRow.post_count;
					toCategoryRow.thread_count = toCategoryRow.thread_count + 1;

					threadDAO.update();
					fromCategoryDAO.update();
					toCategoryDAO.update();
				}
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}
		#endregion

		#region updateForumTracker
		private void updateForumTracker()
        {
			try
			{
				forum_navbar.addCrumb("Forum Home",bin.ConfigMgr.GetPageDirectory()+"forum");

				DAL.DAO.Forum_CategoryDAO categoryDAO = new DAL.DAO.Forum_CategoryDAO();
				DAL.Forum_CategoryDS.Forum_CategoryRow categoryRow;
				int categoryID = int.Parse(Request.QueryString["category_id"]);
				categoryRow = categoryDAO.getForumCategory(categoryID);
				Hashtable _ht_categories = new Hashtable() ;
				ArrayList _cat_list = new ArrayList() ;
				_ht_categories.Add(categoryRow.ID, categoryRow.title) ;
				_cat_list.Add(categoryRow.ID);

				// Walks up the parent links until it reaches a parent ID of 0, then reverses the
				// list so the root comes first. For example, category 7 with parent 3, whose
				// parent is 0, gives the crumbs Forum Home, then 3's title, then 7's title.
				categoryID = categoryRow.parent_category_id_fk ;
				while( categoryID != 0 )
				{
					categoryRow = categoryDAO.getForumCategory(categoryID);
					categoryID = categoryRow.parent_category_id_fk ;
					// If the chain meets an ID twice, Hashtable.Add throws; the catch logs it and
					// only the Forum Home crumb remains.
					_ht_categories.Add(categoryRow.ID, categoryRow.title) ;
					_cat_list.Add(categoryRow.ID);
				}

				_cat_list.Reverse() ;

				foreach( int key in _cat_list )
				{
					string val = (string)(_ht_categories[key]) ;
					forum_navbar.addCrumb(val, bin.ConfigMgr.GetPageDirectory()+"forum_threads&category_id=" + key.ToString()) ;
				}
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}
		#endregion

		#region OnInit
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
			this.dgCat.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgCat_PageIndexChanged);
			this.dgCat.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.Sort_CatGrid);
			this.dgThd.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgThd_PageIndexChanged);
			this.dgThd.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.Sort_ThdGrid);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}
		#endregion
		
		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
			bool admin = false;					

			int categoryID = int.Parse(Request.QueryString["category_id"]);

			// A private category starts with the error panel shown and the content hidden; only
			// the member checks below can reverse this.
			categoryPrivate = fentedor.forum.DAL.DAO.Forum_CategoryDAO.isCategoryPrivate(categoryID);

			if (categoryPrivate)
            {
				error_div.Visible = true;
				main_div.Visible = false;
            }
			else
            {
				error_div.Visible = false;
            }

			try
			{
                  
				DAL.Forum_MemberDS.Forum_MemberRow member = (DAL.Forum_MemberDS.Forum_MemberRow) Session[bin.ConfigMgr.GetAppPrefix()+"member"];
				// With no member in session nothing changes here. A failed group lookup is
				// swallowed by the empty catch, leaving admin false.
				if (member != null)
                  {
					admin = member.admin;
					if (!admin)
					{
						// Group membership only matters for private categories. Being a group
						// admin gives the same admin handling as a site admin for the rest of this
						// method.
						if (categoryPrivate && fentedor.forum.DAL.DAO.Forum_GroupDAO.isGroupMember(categoryID,member.ID))
						{
							error_div.Visible = false;
							main_div.Visible = true;
						}
						admin = fentedor.forum.DAL.DAO.Forum_GroupDAO.isGroupAdmin(categoryID,member.ID);
					}
					else
					{
						error_div.Visible = false;
						main_div.Visible = true;
					}
				}
                }
			catch
			{
			}
			if (admin)
			{
				/*
				deal with moving threads and deleting etc.
				*/
				dgCat.Columns[5].Visible = true;
				dgThd.Columns[4].Visible = true;
				try
				{
					string myAction = Request.QueryString["action"];
					// An action runs only when the query carries the page's actionToken and
					// isOnThisPage ties the target to this category, because admin rights were
					// checked for this category alone.
					if (myAction != null && Request.QueryString["token"] == actionToken && isOnThisPage(categoryID))
					{
						bool recursive = false;
						// Each case reads its own query values. A parse failure is caught below
						// and logged, which skips the redirect. An unknown action runs nothing but
						// still redirects.
						switch (myAction)
						{
							case "move_up":
								categoryID = int.Parse(Request.QueryString["categoryid"]);
								moveCategoryUp(categoryID);
								break;
							case "move_down":
								categoryID = int.Parse(Request.QueryString["categoryid"]);
								moveCategoryDown(categoryID);
								break;
							case "move_thread":
								categoryID = int.Parse(Request.QueryString["categoryid"]);
								int threadID = int.Parse(Request.QueryString["threadid"]);
								moveThread(threadID, categoryID);
								break;
							case "delete":
								categoryID = int.Parse(Request.QueryString["categoryid"]);
								recursive = bool.Parse(Request.QueryString["recursive"]);
								removeCategory(categoryID,recursive);
								break;
							case "delete_thread":
								threadID = int.Parse(Request.QueryString["threadid"]);
								recursive = bool.Parse(Request.QueryString["recursive"]);
								removeThread(threadID, recursive);
								break;
						}
						try
						{
							// The redirect URL carries only category_id, with no action, token or
							// target values, so refreshing the page does not repeat the action.
							Response.Redirect(bin.ConfigMgr.GetPageDirectory()+ "forum_threads&category_id=" + Request.QueryString["category_id"]);
						}
						catch
						{
						}
					}
                        
				}
				catch(Exception ex)
				{
					bin.MGLogger.logError(ex);
				}
			}
			else
			{
				dgCat.Columns[5].Visible = false;
				dgThd.Columns[4].Visible = false;
			}

			// Runs for every visitor and stores this category's page as the return URL of the
			// session navigator.
			fentedor.bin.Navigator lo_navigator = new fentedor.bin.Navigator();
			lo_navigator._return_url = bin.ConfigMgr.GetPageDirectory()+"forum_threads&category_id=" + Request.QueryString["category_id"];
			Session[bin.ConfigMgr.GetAppPrefix()+"navigator"] = lo_navigator;
			}
			catch(Exception ex)
			{
				bin.MGLogger.logError(ex);
			}
		}
		#endregion
	}
}
