<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.controls.ForumNavBar" %>
<link href="<%=forumStyleSheet%>" type="text/css" rel="stylesheet">
<table class="forumNavBar" cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr>
		<td>
			<asp:PlaceHolder id="plcForumTitle" runat="server"><a href="<%=PageDirectory%>forum"><asp:Label id="lblForumTitle" runat="server" CssClass="forumTitle" /></a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcForumLogo" runat="server"><a href="<%=PageDirectory%>forum"><img src="<%=ImageDirectory%>mg_forums.gif" border="0" alt="Forums.NET"></a></asp:PlaceHolder>
		</td>
		<td class="forumNavBarLinks" align="right">
			<a href="<%=PageDirectory%>forum" class="forumNavBarLink">Forums</a>
			| <a href="<%=PageDirectory%>forum_search" class="forumNavBarLink">Search</a>
			<asp:PlaceHolder id="plcLogin" runat="server">| <a href="<%=PageDirectory%>member_login" class="forumNavBarLink">Log in</a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcRegister" runat="server">| <a href="<%=PageDirectory%>member_login&info=register" class="forumNavBarLink">Register</a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcAccount" runat="server">| <a href="<%=PageDirectory%>member_account" class="forumNavBarLink">My Account</a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcWatchList" runat="server" />
			<asp:PlaceHolder id="plcMembers" runat="server" />
			<asp:PlaceHolder id="plcAdminMembers" runat="server">| <a href="<%=PageDirectory%>admin/admin_users" class="forumNavBarLink">Members</a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcWebLog" runat="server">| <a href="<%=PageDirectory%>admin/admin_webLog" class="forumNavBarLink">Web Log</a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcModerate" runat="server">| <a href="<%=PageDirectory%>forum_moderate_posts" class="forumNavBarLink">Moderate</a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcLogout" runat="server">| <a href="<%=PageDirectory%>member_login" class="forumNavBarLink">Log out</a></asp:PlaceHolder>
		</td>
	</tr>
	<asp:PlaceHolder id="plc_crumbBorder" runat="server">
	<tr>
		<td class="forumNavBarCrumbs" colspan="2">
			<asp:Label id="forum_crumb_link" runat="server" />
			<asp:PlaceHolder id="plcPendingPosts" runat="server">&nbsp;<a href="<%=PageDirectory%>forum_moderate_posts" class="forumPendingPosts"><img src="<%=ImageDirectory%>icon_alert.gif" border="0" align="absmiddle"> Posts are waiting for approval</a></asp:PlaceHolder>
		</td>
	</tr>
	</asp:PlaceHolder>
</table>
