using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using fentedor.bin;

namespace fentedor.forum
{
	public class dl : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{ 
				string fileToDL = Request.QueryString["dlFileName"];
				//only a file of the attachment folder itself: the name without any folder in it
				fileToDL = System.IO.Path.GetFileName(HttpUtility.UrlDecode(fileToDL));

				// Drops any buffered output and headers so that only the file goes out.
				HttpContext.Current.Response.Clear();
				HttpContext.Current.Response.ClearHeaders();
				HttpContext.Current.Response.ClearContent();
  
				// A generic binary type, so browsers save the file rather than display it.
				HttpContext.Current.Response.ContentType = "application/x-msdownload";
  
				// The download name is the part after the first underscore, so "12_report.pdf" is
				// offered as "report.pdf". Without an underscore, IndexOf gives -1 and the whole
				// name is kept.
				HttpContext.Current.Response.AppendHeader("Content-disposition", "attachment; filename="+fileToDL.Substring(fileToDL.IndexOf("_")+1));
				HttpContext.Current.Response.WriteFile(ConfigMgr.GetApplicationAttachmentDirectory() + fileToDL);

				try
				{
					// Ends the response so no page markup follows the file bytes.
					HttpContext.Current.Response.End();	
				}
				catch{}
			}
			catch (Exception exception)
			{
				MGLogger.logError(exception);
			}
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
