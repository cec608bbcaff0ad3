<%@ Application Language="C#" %>
<script runat="server">
	// Mono: the abort that ends a Response.Redirect, once caught by a page's try/catch, sometimes reaches Page unset,
	// and Page's ResetAbort then throws ThreadStateException. The redirect is already in the response: send it.
	void Application_Error(object sender, EventArgs e)
	{
		if (Server.GetLastError().GetBaseException() is System.Threading.ThreadStateException && Response.IsRequestBeingRedirected)
			Server.ClearError();
	}
</script>
