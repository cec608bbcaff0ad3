using System;

namespace fentedor.forum
{
	/// <summary>
	/// Summary description for forum_watch.
	/// </summary>
	public class forum_watch : forum_Base
	{
		/// <summary>
		/// watch a category: record the member's watch, back to the category page
		/// </summary>
		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			// No member in session means not logged in. Send the user to login, and return so
			// nothing below reads member.
			DAL.Forum_MemberDS.Forum_MemberRow member = (DAL.Forum_MemberDS.Forum_MemberRow) Session[bin.ConfigMgr.GetAppPrefix()+"member"];
			if (member == null)
			{
				try
				{
					Response.Redirect(bin.ConfigMgr.GetPageDirectory()+"member_login&info=please_login");
				}
				catch
				{
				}
				return;
			}

			try
			{
				// A missing or non-numeric category_id throws here and is only logged. No watch is
				// added and no redirect happens.
				int categoryID = int.Parse(Request.QueryString["category_id"]);
				// Checked first so that a repeat visit adds no second watch.
				if (!DAL.DAO.Forum_WatchDAO.isMemberWatchingCategory(member.ID, categoryID))
				{
					DAL.DAO.Forum_WatchDAO watchDAO = new DAL.DAO.Forum_WatchDAO();
					watchDAO.addForumWatch(member.ID, categoryID, 0);
				}

				try
				{
					Response.Redirect(bin.ConfigMgr.GetPageDirectory()+"forum_threads&category_id="+categoryID.ToString());
				}
				catch
				{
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
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
