using System;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace fentedor.forum
{
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using System.Web.Mail;
	using fentedor.bin;

	/// <summary>
	///		Summary description for forum_loader.
	///		The entry point of our interface.
	/// </summary>
	public class forum_loader : System.Web.UI.UserControl
	{

		/// <summary>
		/// Loads the page control named by mg_forum_control. A value that is missing, fails the
		/// pattern or names this control falls back to "forum". Loading forum_loader itself would
		/// read the same query string and load itself again. "admin/members" passes, while "../x"
		/// and "a.b" fall back.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//Check for a control parameter, if no param then load our default.
			string control_src = Request.QueryString["mg_forum_control"];

			//only a page of the forum's own folder or of its admin folder, and not this control itself
			if (control_src == null || !System.Text.RegularExpressions.Regex.IsMatch(control_src, "^(admin/)?\\w+$") || control_src == "forum_loader") 
			{
				//Default Page
				control_src = "forum";
			}

			// Attach the .ascx file extension
			control_src = control_src + ".ascx";

			// Load the user control identified by the path in control_src
			this.Controls.Add(LoadControl(control_src));
		}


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
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}//end class
}//end namespace
