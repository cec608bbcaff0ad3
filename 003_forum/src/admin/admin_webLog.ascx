<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.admin.admin_webLog" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="../controls/ForumNavBar.ascx" %>
<forum:navbar id="admin_navbar" runat="server" />
<table cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr><td>
		<input id="action_test_log" type="submit" value="Test" runat="server">
		<input id="action_clear_log" type="submit" value="Clear" onclick="return confirm('Clear the web log?');" runat="server">
	</td></tr>
</table>
<asp:PlaceHolder id="logContainer" runat="server" />
