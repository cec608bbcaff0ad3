using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Xsl;

using fentedor.bin;
using fentedor.forum.DAL;
using fentedor.forum.DAL.DAO;
using fentedor.forum.controls;

namespace fentedor.forum.admin
{
	/// <summary>
	///		Summary description for admin_webLog.
	/// </summary>
	public class admin_webLog : forum_Base
	{

		protected System.Web.UI.HtmlControls.HtmlInputButton Submit2;
		protected System.Web.UI.HtmlControls.HtmlInputButton Submit3;
		protected System.Web.UI.HtmlControls.HtmlInputButton action_clear_log;
		protected System.Web.UI.HtmlControls.HtmlInputButton action_test_log;
		protected System.Web.UI.HtmlControls.HtmlInputButton none;
		protected System.Web.UI.WebControls.PlaceHolder logContainer;

		protected ForumNavBar admin_navbar;

		private void Page_PreRender(object sender, System.EventArgs e)
		{
			Navigator nav = new Navigator();
			nav._return_url = ConfigMgr.GetPageDirectory() + "admin/admin_webLog";
			Session[ConfigMgr.GetAppPrefix() + "navigator"] = nav;
			
			

			bool isAdmin = false;
			try
			{
				isAdmin = ((Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"]).admin;
			}
			catch(Exception) {}
			if(!isAdmin)
			{
				try
				{
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login_admin");
				}
				catch(Exception) {}
				return;
			}

			try
			{
				if(!this.Page.IsPostBack)
				{	
					admin_navbar.addCrumb("Web Log", ConfigMgr.GetPageDirectory() + "admin/admin_webLog");
				}
				//create a new xml document from the web log file
				XmlDocument log = new XmlDocument();
				log.XmlResolver = null;
				log.Load(ConfigMgr.GetForumErrorLogPath());


				//take any records that are in the database and add them to the log document
				Forum_ErrorDAO dao = new Forum_ErrorDAO();
				dao.loadForumErrors();
				

				foreach(Forum_ErrorDS.Forum_ErrorRow err in dao.Forum_Error.Rows)
				{
					XmlNode logEntry = log.CreateElement("log_entry");
					logEntry.InnerXml = err.message;
					log.DocumentElement.InsertBefore(logEntry, log.DocumentElement.FirstChild);
				}



				//Create the XslTransform 
			    XslTransform xslTransform = new XslTransform();
				xslTransform.Load(ConfigMgr.GetForumErrorLogXsl()); 

				//Create a Memory Stream to pass to the XslTransorm
				MemoryStream ms = new MemoryStream();

				//Perform the Transform and send the output to the MemoryStream
				xslTransform.Transform(log, null, ms); 
				
				//Set the Position of the Memeory Stream to the begining
				ms.Seek(0,SeekOrigin.Begin); 
				
				//Create a Stream Reader to retreive the XHTML text from the Memory Stream
				StreamReader sReader = new StreamReader(ms);

				this.logContainer.Controls.Add(new LiteralControl(sReader.ReadToEnd()));
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				this.logContainer.Controls.Add(new LiteralControl("<p class=\"forumError\">" + Server.HtmlEncode(exc.Message) + "</p>"));
			}
		}

		/// <summary>
		/// Creates a log entry to test the web log feature
		/// </summary>
		private void testLog()
		{
			try
			{
				//log a test message
				MGLogger.logMessage("LOG TEST by user " + ((Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"]).full_name);
			}
			catch{}
		}

		
		/// <summary>
		/// Clear log entries from the web log as well as from the database
		/// </summary>
		private void clearLog()
		{
			try
			{

				//clear the log entries
				Forum_ErrorDAO dao = new Forum_ErrorDAO();
				dao.clearLog();


				MGLogger.logMessage("LOG CLEARED by user " + ((Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"]).full_name);
			}
			catch(Exception exc)
			{
				this.logContainer.Controls.Add(new LiteralControl("<p class=\"forumError\">" + Server.HtmlEncode(exc.Message) + "</p>"));
			}
		}






		override protected void OnInit(EventArgs e)
		{	
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.action_test_log.ServerClick += new System.EventHandler(this.action_test_log_ServerClick);
			this.action_clear_log.ServerClick += new System.EventHandler(this.action_clear_log_ServerClick);
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}

		private void action_clear_log_ServerClick(object sender, System.EventArgs e)
		{
			if(memberIsAdmin())
				clearLog();
		
		}
		private void action_test_log_ServerClick(object sender, System.EventArgs e)
		{
			if(memberIsAdmin())
				testLog();
			
		}
	
	}
}
