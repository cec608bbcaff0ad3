<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_profile" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<forum:navbar id="forum_navbar" runat="server" />
<div id="not_valid" runat="server" visible="false">
	<asp:Label id="not_valid_label" runat="server" CssClass="forumError" />
</div>
<div id="content" runat="server">
	<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
		<tr><td class="forumGridHeader" colspan="3">Member Profile: <asp:Label id="account_full_name" runat="server" /></td></tr>
		<tr><td>Email:</td><td><asp:Label id="account_email" runat="server" /></td><td rowspan="5" valign="top"><asp:Label id="account_avatar_image" runat="server" /></td></tr>
		<tr><td>Company:</td><td><asp:Label id="account_company" runat="server" /></td></tr>
		<tr><td>Website:</td><td><asp:Label id="account_website_url" runat="server" /></td></tr>
		<tr><td>Joined:</td><td><asp:Label id="account_joined" runat="server" /></td></tr>
		<tr><td>Posts:</td><td><asp:Label id="account_post_count" runat="server" /> <a href="<%=pageDirectory%>forum_post_view&member_id=<%=user_id%>">View posts</a></td></tr>
		<tr><td colspan="3">
			<asp:PlaceHolder id="plcMessage" runat="server"><a href="<%=pageDirectory%>forum_send_message&member_id=<%=user_id%>">Send a private message</a></asp:PlaceHolder>
			<asp:PlaceHolder id="plcAdmin" runat="server">| <a href="<%=pageDirectory%>admin/admin_user_edit&user_id=<%=user_id%>">Edit member</a></asp:PlaceHolder>
		</td></tr>
	</table>
</div>
