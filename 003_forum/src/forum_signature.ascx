<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_signature" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<%@ Register TagPrefix="FCKeditorV2" Namespace="FredCK.FCKeditorV2" Assembly="forum" %>
<forum:navbar id="forum_navbar" runat="server" />
<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
	<tr><td class="forumGridHeader">Signature</td></tr>
	<tr><td>Your signature is added to your new posts and messages.</td></tr>
	<tr><td><FCKeditorV2:FCKeditor id="postBackBody" runat="server" /></td></tr>
	<tr><td><input id="submit_signature" name="submit_signature" type="submit" value="Save"> <a href="<%=pageDirectory%>member_account">Cancel</a></td></tr>
</table>
