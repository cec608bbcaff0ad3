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
