<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.member_password" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<forum:navbar id="forum_navbar" runat="server" />
<table id="tbl_find" class="forumGrid" cellspacing="0" cellpadding="4" border="0" runat="server">
	<tr><td class="forumGridHeader" colspan="2">Lost password</td></tr>
	<tr><td colspan="2">Enter the email address you registered with; your password will be sent to it.</td></tr>
	<tr><td>Email:</td><td><input id="member_email" type="text" size="30" runat="server"></td></tr>
	<tr><td colspan="2"><input id="submit_password" type="submit" value="Send my password" runat="server"></td></tr>
</table>
<table id="tbl_notfound" cellspacing="0" cellpadding="4" border="0" runat="server">
	<tr><td class="forumError">No member is registered with that email address.</td></tr>
</table>
<table id="tbl_confirm" class="forumGrid" cellspacing="0" cellpadding="4" border="0" runat="server">
	<tr><td>Your password has been sent to your email address. <a href="<%=pageDirectory%>member_login">Log in</a></td></tr>
</table>
<table id="tbl_error" cellspacing="0" cellpadding="4" border="0" runat="server">
	<tr><td class="forumError">Your password could not be sent. Please try again later or write to <a href="mailto:<%=support_email%>"><%=support_email%></a>.</td></tr>
</table>
