using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;

using fentedor.forum;
using fentedor.forum.DAL;
using fentedor.forum.DAL.DAO;
using fentedor.forum.controls;
using fentedor.bin;
namespace fentedor.forum
{
	/// <summary>
	///		Summary description for forum_base.
	/// </summary>
	public class forum_Base : System.Web.UI.UserControl
	{
		/// <summary>
		/// Filled from ConfigMgr on every Load for use by the forum controls.
		/// </summary>
		protected string imageDirectory;
		protected string pageDirectory;
		protected string controlDirectory;
		protected string forumStyleSheet;

		private void Page_Load(object sender, System.EventArgs e)
		{
			imageDirectory = ConfigMgr.GetImageDirectory();
			pageDirectory = ConfigMgr.GetPageDirectory();
			forumStyleSheet = ConfigMgr.GetForumStyleSheet();
			controlDirectory = ConfigMgr.GetForumFilesPath();

		}

		/// <summary>
		///		A random token of the member's session that the links to the pages' actions (delete, move) carry:
		///		an action runs only for a link of this forum's own pages.
		/// </summary>
		protected string actionToken
		{
			get
			{
				if(Session[ConfigMgr.GetAppPrefix() + "action_token"] == null)
				{
					// 16 random bytes become 32 hex characters. The token is made once per session
					// and then reused.
					byte[] token = new byte[16];
					new RNGCryptoServiceProvider().GetBytes(token);
					Session[ConfigMgr.GetAppPrefix() + "action_token"] = BitConverter.ToString(token).Replace("-", "");
				}
				return (string)Session[ConfigMgr.GetAppPrefix() + "action_token"];
			}
		}

		/// <summary>
		///		Whether the member logged in is a forum admin. The buttons of the admin pages ask it themselves:
		///		their click events come before the pages' own check in PreRender.
		/// </summary>
		protected bool memberIsAdmin()
		{
			try
			{
				// No member in session or a failed cast counts as not admin.
				return ((Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"]).admin;
			}
			catch(Exception) {}
			return false;
		}

		override protected void OnInit(EventArgs e)
		{	
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(Page_Load);
		}
		
	}
}
