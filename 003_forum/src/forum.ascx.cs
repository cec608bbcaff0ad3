/*
 * Web user control that lists forum categories in the dgCat grid and lets administrators reorder
 * or delete them. Page_Load drops the saved sort on a first visit and reads admin rights from the
 * member row in session. For admins it runs a move or delete action from the query string when its
 * token matches actionToken, then redirects. The grid is bound in dgCat_PreRender, after sort and
 * paging handlers have changed the session sort key or page index, so each response shows the
 * current state.
 */
namespace fentedor.forum
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using fentedor.bin;
	using fentedor.forum;
	using fentedor.forum.DAL.DAO;
	using fentedor.forum.DAL;

	public class forum : forum_Base
	{
		protected System.Web.UI.WebControls.PlaceHolder plcNewCategoryLink;
		protected System.Web.UI.HtmlControls.HtmlGenericControl plcStats;
		protected System.Web.UI.WebControls.DataGrid dgCat;		
		protected System.Web.UI.WebControls.ImageButton AdminDeleteButton;
		protected System.Web.UI.HtmlControls.HtmlInputHidden postBackRemoveCategoryId;
		protected System.Web.UI.HtmlControls.HtmlInputHidden postBackRemoveCategoryRecursive;
		protected System.Web.UI.HtmlControls.HtmlInputHidden postBackMoveUpCategoryId;
		protected System.Web.UI.WebControls.Image Image1;		
		protected System.Web.UI.HtmlControls.HtmlTable StatTable;
		protected System.Web.UI.WebControls.Literal statsLiteral;
		protected System.Web.UI.HtmlControls.HtmlInputHidden postBackMoveDownCategoryId;
		/// <summary>
		/// Replaced on each loadForumCategories call, so it holds the categories last bound to the
		/// grid.
		/// </summary>
		protected Forum_CategoryDAO categoryDAO1 = new Forum_CategoryDAO();

		#region Methods

		private void loadForumCategories()
		{
			try
			{
				int category_id = 0;
				// Without a category_id, 0 is loaded; a non-numeric value makes int.Parse throw,
				// the error is logged and the grid stays unbound.
				if(Request.QueryString["category_id"] != null){
					category_id = int.Parse(Request.QueryString["category_id"]);
				}

				categoryDAO1 = new Forum_CategoryDAO();
				categoryDAO1.loadForumCategories(category_id);

				DataView categoryDV = new DataView(categoryDAO1.Forum_Category);
				// Applies the key stored by dgCat_SortCommand, for example "title DESC"; Page_Load
				// resets it to null on every non-postback visit.
				if(Session[ConfigMgr.GetAppPrefix() + "catSort"] != null){
					categoryDV.Sort = (string) Session[ConfigMgr.GetAppPrefix() + "catSort"];
				}
				dgCat.DataSource = categoryDV;
				dgCat.DataBind();



				//Add links for administrative additions and deletions
				bool admin = false; 
				try{
					// With no member in session the cast yields null and reading admin throws; the
					// empty catch leaves admin false.
					admin = ((Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix()+"member"]).admin;
				}
				catch(Exception){}		


				string categoryLink = "";
				if(admin)
				{
					// Always passes "0", so the link targets the top level whatever category is
					// shown.
					categoryLink = new_category_link("0");
				}

				//To prevent _VIEWSTATE corruption on add/delete operation we must destroy the existing labels
				plcNewCategoryLink.Controls.Clear();
				plcNewCategoryLink.Controls.Add(new LiteralControl(categoryLink));

				// Page_Load has already set plcStats.Visible from ConfigMgr.ShowStats, so the
				// stats HTML is only fetched when it will be shown.
				if(plcStats.Visible){
					statsLiteral.Text = Forum_StatsDAO.getStatsHTML();
				}

			}catch(Exception e){
				MGLogger.logError(e);
			}
		}


		private string new_category_link(string category_id)
		{
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Builds <a href="{page directory}forum_new_category&category_id=0"> around the
				// button image; on error an empty string is returned and no link appears.
				sb.Append("<a href=\"" + ConfigMgr.GetPageDirectory() + "forum_new_category&category_id=");
				sb.Append(category_id);
				sb.Append("\"><IMG src=\"" + ConfigMgr.GetImageDirectory() + "new_category_button.gif\" border=\"0\" style=\"CURSOR:hand\"></a>");
				return sb.ToString();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
				return "";
			}
		}


		/// <summary>
		/// This and the two move wrappers create a fresh Forum_CategoryDAO and only log failures,
		/// so Page_Load still redirects when the change failed.
		/// </summary>
		protected void removeCategory(int categoryID, bool recursive){
			try
			{
				Forum_CategoryDAO cat = new Forum_CategoryDAO();
				cat.deleteCategory(categoryID,recursive);

			}catch(Exception e){
				MGLogger.logError(e);
			}
		}


		protected void moveCategoryUp(int categoryID){
			try
			{
				Forum_CategoryDAO cat = new Forum_CategoryDAO();
				cat.moveCategoryUp(categoryID);

			}catch(Exception e){
				MGLogger.logError(e);
			}
		}


		protected void moveCategoryDown(int categoryID){
			try
			{
				Forum_CategoryDAO cat = new Forum_CategoryDAO();
				cat.moveCategoryDown(categoryID);

			}catch(Exception e){
				MGLogger.logError(e);
			}
		}

		#endregion

		#region Event Handlers

		private void Page_Load(object sender, System.EventArgs e)
		{ 
			try
			{  
				// Only a fresh visit resets sorting; postbacks keep the sort chosen earlier.
				if(!Page.IsPostBack){
					Session[ConfigMgr.GetAppPrefix() + "catSort"] = null;
				}



				//Check to see if this user is an admin
				bool admin = false;
				try 
				{ 
					Forum_MemberDS.Forum_MemberRow m = (Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix()+"member"];			
					// Without a member in session admin stays false.
					if (m != null)				
						admin = m.admin;
				}
				catch
				{
					//ignore
				}

				//Remove delete button if not admin
				dgCat.Columns[5].Visible = admin;

				if(admin)
				{

					try
					{
						string action = Request.QueryString["action"];
						// An action runs only when the token query value equals actionToken; a
						// link without it or with another value is ignored.
						if(action != null && Request.QueryString["token"] == actionToken)
						{
							// A missing or non-numeric categoryid throws here and is logged, so
							// neither the action nor the redirect happens.
							int categoryid = int.Parse(Request.QueryString["categoryid"]);
							switch (action)
							{
								case "move_up":
									moveCategoryUp(categoryid);
									break;
								case "move_down":
									moveCategoryDown(categoryid);
									break;
								case "delete":
									// recursive must parse as a boolean ("true" or "false");
									// anything else throws before removeCategory is called.
									bool recursive = bool.Parse(Request.QueryString["recursive"]);
									removeCategory(categoryid,recursive);
									break;
							}
							// Redirecting to the plain forum page drops the action from the URL,
							// so reloading the page does not repeat it.
							try{ Response.Redirect(ConfigMgr.GetPageDirectory() + "forum");	}catch{}
						}
					}
					catch (Exception ex)
					{
						MGLogger.logError(ex);
					}
				}

				Navigator myNav = new Navigator();
				myNav._return_url = ConfigMgr.GetPageDirectory() + "forum";
				// Stored in session under the application prefix, with this page as _return_url.
				Session[ConfigMgr.GetAppPrefix() + "navigator"] = myNav;

				if(!ConfigMgr.ShowStats()){
					// Hiding plcStats here makes loadForumCategories skip
					// Forum_StatsDAO.getStatsHTML.
					plcStats.Visible = false;
				}

			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		#endregion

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgCat.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgCat_PageIndexChanged);
			this.dgCat.PreRender += new System.EventHandler(this.dgCat_PreRender);
			this.dgCat.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgCat_SortCommand);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void dgCat_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			// loadForumCategories binds the new page now, and dgCat_PreRender binds again before
			// rendering.
			dgCat.CurrentPageIndex = e.NewPageIndex;
			loadForumCategories();
		}

		private void dgCat_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e){
			try
			{ 
				string s = (string) Session[ConfigMgr.GetAppPrefix() + "catSort"];

				// Toggles direction: a first click on "title" stores "title", a second stores
				// "title DESC", and a third stores "title" again because "title DESC" differs from
				// the expression.
				if(s != e.SortExpression){
					s = e.SortExpression;
				}else{
					s = e.SortExpression + " DESC";
				}

				Session[ConfigMgr.GetAppPrefix() + "catSort"] = s;

			}catch (Exception ex){
				MGLogger.logError(ex);
			}
		}
		private void dgCat_PreRender(object sender, System.EventArgs e)
		{
			// Binding here, after all event handlers, makes a sort chosen in dgCat_SortCommand
			// show in the same response.
			loadForumCategories();
		}
	}
}
