<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_edit_post" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<%@ Register TagPrefix="FCKeditorV2" Namespace="FredCK.FCKeditorV2" Assembly="forum" %>
<forum:navbar id="forum_navbar" runat="server" />
<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr><td class="forumGridHeader" colspan="2">Edit Post</td></tr>
	<tr><td>Subject:</td><td><asp:TextBox id="txtSubject" runat="server" Columns="60" MaxLength="255" /></td></tr>
	<tr><td valign="top">Message:</td><td><FCKeditorV2:FCKeditor id="postBackBody" runat="server" /></td></tr>
	<tr><td></td><td><input id="submit_post" type="submit" value="Save" runat="server"></td></tr>
</table>
