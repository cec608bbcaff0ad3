<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_edit_thread" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<forum:navbar id="forum_navbar" runat="server" />
<input id="postBackThreadId" type="hidden" runat="server">
<asp:PlaceHolder id="plcNewThreadTable" runat="server" Visible="False">
<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr><td class="forumGridHeader" colspan="2">Edit Thread in <asp:Label id="lblCategoryName" runat="server" /></td></tr>
	<tr><td>Title:</td><td><asp:TextBox id="txtSubject" runat="server" Columns="60" MaxLength="255" /></td></tr>
	<tr><td colspan="2"><input id="submit_thread" type="submit" value="Save Thread"></td></tr>
</table>
</asp:PlaceHolder>
