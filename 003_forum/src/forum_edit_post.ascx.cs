using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using fentedor.forum.DAL.DAO;
using fentedor.forum.DAL;
using fentedor.bin;
using FredCK.FCKeditorV2;

namespace fentedor.forum
{
	/// <summary>
	/// Summary description for forum_edit_post.
	/// </summary>
	public class forum_edit_post : forum_Base
	{
		#region web controls
		protected System.Web.UI.WebControls.TextBox txtSubject;
		protected System.Web.UI.HtmlControls.HtmlInputButton submit_post;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected FredCK.FCKeditorV2.FCKeditor postBackBody;
		#endregion web controls

		protected fentedor.forum.DAL.DAO.Forum_PostDAO forum_PostDAO = new fentedor.forum.DAL.DAO.Forum_PostDAO();
		protected Forum_PostDS.Forum_PostRow thisPost = null;
		protected bool canEdit = false;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// the post's author (when post edit is allowed) or an admin; others log in first
			try
			{
				// A missing or non-numeric post_id, no session member, or no such post all leave
				// canEdit false.
				thisPost = forum_PostDAO.getForumPost(int.Parse(Request.QueryString["post_id"]));
				Forum_MemberDS.Forum_MemberRow thisMember = (Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"];
				// Admins may edit any post; authors may edit only their own, and only while post
				// editing is allowed.
				canEdit = thisMember.admin || (thisPost.member_id_fk == thisMember.ID && ConfigMgr.AllowPostEdit());
			}
			catch{}
			if(! canEdit)
			{
				try
				{
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login");
				}
				catch{}
				return;
			}
			// Fields are filled only on first view, so a postback keeps the edited text for the
			// click handler.
			if(! IsPostBack)
			{
				txtSubject.Text = thisPost.subject;
				postBackBody.Value = thisPost.body;
				forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
				forum_navbar.addCrumb(thisPost.thread_title, ConfigMgr.GetPageDirectory() + "forum_posts&thread_id=" + thisPost.forum_thread_id_fk);
				forum_navbar.addCrumb("Edit Post", ConfigMgr.GetPageDirectory() + "forum_edit_post&post_id=" + thisPost.ID);
			}
		}

		private void submit_post_ServerClick(object sender, System.EventArgs e)
		{
			// The click runs after Load, so this skips the save whenever Load refused access.
			if(! canEdit)
			{
				return;
			}
			try
			{
				thisPost.subject = txtSubject.Text.Trim();
				thisPost.body = postBackBody.Value;
				forum_PostDAO.update();
				try
				{
					Response.Redirect(ConfigMgr.GetPageDirectory() + "forum_posts&thread_id=" + thisPost.forum_thread_id_fk);
				}
				catch{}
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.submit_post.ServerClick += new EventHandler(this.submit_post_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
