// Stand-in for the FCKeditor.Net server control (FredCK.FCKeditorV2.FCKeditor), which no package registry
// serves: a plain textarea whose text posts back as Value. BasePath and SkinPath are kept as set; no editor
// script is loaded.
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;

namespace FredCK.FCKeditorV2
{
	public class FCKeditor : Control, IPostBackDataHandler
	{
		public string Value
		{
			get { return (string)ViewState["Value"] ?? ""; }
			set { ViewState["Value"] = value; }
		}

		public string BasePath { get; set; }
		public string SkinPath { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<textarea name=\"" + UniqueID + "\" id=\"" + ClientID + "\" rows=\"12\" cols=\"80\">" + HttpUtility.HtmlEncode(Value) + "</textarea>");
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			Value = postCollection[postDataKey];
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}
	}
}
