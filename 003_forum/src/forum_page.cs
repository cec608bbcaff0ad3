using System;
using System.Reflection;
using System.Web;

namespace fentedor.forum
{
	/// <summary>
	///		The host page (default.aspx). Under Mono, Response.Redirect ends the request with a Thread.Abort that the
	///		pages' try/catch blocks do not reliably pass on (the code after the redirect sometimes runs on, and Page
	///		sometimes fails with ThreadStateException "no abort was requested"). Turning off the request's timeout
	///		period makes Response.End complete the request without the abort, the same way every time.
	/// </summary>
	public class forum_page : System.Web.UI.Page
	{
		public override void ProcessRequest(HttpContext context)
		{
			// Looked up by reflection because the method is non-public. When the runtime lacks it,
			// the request is processed as usual.
			MethodInfo endTimeoutPossible = typeof(HttpContext).GetMethod("EndTimeoutPossible", BindingFlags.NonPublic | BindingFlags.Instance);
			if(endTimeoutPossible != null)
				endTimeoutPossible.Invoke(context, null);
			base.ProcessRequest(context);
		}
	}
}
