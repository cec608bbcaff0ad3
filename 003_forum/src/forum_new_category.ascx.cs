/*
 * Lets a forum admin create a category under the category in the query string, or at the top level
 * when category_id is 0. Page_Load resolves the parent and sets the session navigator.
 * Page_PreRender checks admin rights and sets the editor paths. On the first request it builds the
 * crumbs and presets the flags from the parent. On a postback it inserts the new row, copies group
 * roles from the parent if asked, and redirects to the new category.
 */
namespace fentedor.forum {
	using System;
	using fentedor.bin;
	using System.Web.Security;
	using System.Web;
	using System.Web.UI.WebControls;
	using FredCK.FCKeditorV2;
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using System.Web.UI.HtmlControls;
	//
	public class forum_new_category : forum_Base
	{
		/// <summary>
		/// Rich-text editor whose value becomes the new category's description.
		/// </summary>
		protected FredCK.FCKeditorV2.FCKeditor postBackBody;
		protected System.Web.UI.HtmlControls.HtmlInputHidden postBackCategoryId;
		// ----------------------------------------------------------------------------
		// controls
		//
		protected System.Web.UI.WebControls.TextBox txtSubject;
		protected System.Web.UI.WebControls.Label lblCategoryName;
		protected System.Web.UI.WebControls.CheckBox CheckBox1;
		protected System.Web.UI.WebControls.Label lblWatchDescription;
		protected System.Web.UI.WebControls.CheckBox chkAddWatch;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.WebControls.PlaceHolder plcNewCategoryTable;
		protected System.Web.UI.WebControls.CheckBox LockedCheckBox;
		// ----------------------------------------------------------------------------
		// data
		//
		private Forum_CategoryDS.Forum_CategoryRow parentCategory;
		// ----------------------------------------------------------------------------
		// event handlers
		//
		//
		//
		private void Page_PreRender(object sender, EventArgs e)
		{
			bool adminCheck = false;
			try{adminCheck = ((Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"]).admin;}catch(Exception){}
			
			if (!adminCheck){try{Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");}catch{} return;}
			
			
			try
			{
				this.postBackBody.BasePath = ConfigMgr.getBasePath() + "FCKeditor/";
				this.postBackBody.SkinPath = ConfigMgr.getBasePath() + "FCKeditor/editor/skins/" + ConfigMgr.GetTextBoxButtonType() + "/";
			}
			catch(Exception ex)
			{MGLogger.logError(ex);}
			
			if(this.Page.IsPostBack)
			{
				this.submitForumCategory();
			}
			else
			{
				this.updateForumTracker();
				// A top-level category has no parent to inherit from, so inheriting is unchecked
				// and disabled.
				if(parentCategoryID == 0)
				{
					LockedCheckBox.Checked = false;
					InheritCheckBox.Checked = false;
					InheritCheckBox.Enabled = false;
				}
				else
				{
					// Defaults copy the parent's locked, moderated and private flags. A locked
					// parent also disables the moderated box.
					LockedCheckBox.Checked = parentCategory.locked;
					ModeratedCheckBox.Checked = parentCategory.is_moderated;
					PrivateCheckBox.Checked = parentCategory.is_private;
					if(parentCategory.locked){ModeratedCheckBox.Enabled = false;}
					InheritCheckBox.Checked = true;
				}
			}
		}
		/// <summary>
		/// For a top-level category the trail is Forum Home &gt; New Category. Otherwise the
		/// parent's ancestors are walked up to the root and listed root first before New Category.
		/// </summary>
		private void updateForumTracker()
		{
			try{
				//Load the forum crumbs....
				forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
				if(parentCategoryID == 0)
				{
					forum_navbar.addCrumb("New Category", ConfigMgr.GetPageDirectory() + "forum_new_category&category_id=" + parentCategoryID.ToString());
				}
				else
				{
					Forum_CategoryDAO cd = new Forum_CategoryDAO();
					this.lblCategoryName.Text = parentCategory.title;
					Forum_CategoryDS.Forum_CategoryRow c = parentCategory;
					System.Collections.Hashtable crumbs = new System.Collections.Hashtable();
					System.Collections.ArrayList ids = new System.Collections.ArrayList();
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
					forum_navbar.addCrumb("New Category", ConfigMgr.GetPageDirectory() + "forum_new_category&category_id=" + parentCategoryID.ToString());
				}
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}

		// ----------------------------------------------------------------------------
		// functional methods
		//
		// ----------------------------------------------------------------------------
		// form submital
		//
		protected int parentCategoryID;
		private void submitForumCategory()
		{
			try{
				Forum_CategoryDAO cd = new Forum_CategoryDAO();
				// Places the new category after its existing siblings under the same parent.
				int display_order = cd.getNextDisplayOrder(parentCategoryID);
				Forum_CategoryDS.Forum_CategoryRow c = cd.Forum_Category.NewForum_CategoryRow();
				c.active = true;
				c.title = txtSubject.Text.Trim();
				c.description = this.postBackBody.Value;
				c.display_order = display_order;
				c.locked = LockedCheckBox.Checked;
				c.is_moderated = ModeratedCheckBox.Checked;
				c.is_private = PrivateCheckBox.Checked;
				c.parent_category_id_fk = parentCategoryID;
				cd.Forum_Category.Rows.Add(c);
				cd.update();
				// The new row's ID is read after cd.update() has saved it. Group admins are copied
				// whenever inheriting is checked.
				if(parentCategoryID != 0 && InheritCheckBox.Checked)
				{
					Forum_GroupDAO gd = new Forum_GroupDAO();
					gd.inheritGroupAdmins(parentCategory.ID, c.ID);
					// Moderators are copied only when both parent and child are moderated. Members
					// are copied only when both are private.
					if(parentCategory.is_moderated && c.is_moderated)
					{gd.inheritGroupModerators(parentCategory.ID, c.ID);}
					if(parentCategory.is_private && c.is_private)
					{gd.inheritGroupMembers(parentCategory.ID, c.ID);}
				}
				// The redirect takes the admin to the new category's thread list. If the insert or
				// the inheritance throws, no redirect happens and the error is logged.
				try{Response.Redirect(ConfigMgr.GetPageDirectory() + "forum_threads&category_id=" + c.ID);}catch{}
				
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
		protected System.Web.UI.WebControls.CheckBox ModeratedCheckBox;
		protected System.Web.UI.WebControls.CheckBox PrivateCheckBox;
		protected System.Web.UI.WebControls.CheckBox InheritCheckBox;
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#region Web Form Designer generated code
		private void InitializeComponent()
		{
		
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			
			}
		#endregion
		/// <summary>
		/// Runs before Page_PreRender, so the parent and the navigator are ready there.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				parentCategoryID = int.Parse(Request.QueryString["category_id"]) ;
				
				Forum_CategoryDAO cd = new Forum_CategoryDAO();
				parentCategory = cd.getForumCategory(parentCategoryID);
				Navigator nav = new Navigator();
				// Pages that return through the navigator come back to this form for the same
				// parent.
				nav._return_url = ConfigMgr.GetPageDirectory() + "forum_new_category&category_id=" + parentCategoryID.ToString();
				Session[ConfigMgr.GetAppPrefix() + "navigator"] = nav;
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

	}
}
