<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_new_category" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<%@ Register TagPrefix="FCKeditorV2" Namespace="FredCK.FCKeditorV2" Assembly="forum" %>
<forum:navbar id="forum_navbar" runat="server" />
<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr><td class="forumGridHeader" colspan="2">New Category <asp:Label id="lblCategoryName" runat="server" /></td></tr>
	<tr><td>Title:</td><td><asp:TextBox id="txtSubject" runat="server" Columns="60" MaxLength="255" /></td></tr>
	<tr><td valign="top">Description:</td><td><FCKeditorV2:FCKeditor id="postBackBody" runat="server" /></td></tr>
	<tr><td>Options:</td><td>
		<asp:CheckBox id="LockedCheckBox" runat="server" Text="Locked" />
		<asp:CheckBox id="ModeratedCheckBox" runat="server" Text="Moderated" />
		<asp:CheckBox id="PrivateCheckBox" runat="server" Text="Private" />
		<asp:CheckBox id="InheritCheckBox" runat="server" Text="Inherit the parent's group members" />
	</td></tr>
	<tr><td colspan="2"><input id="submit_category" type="submit" value="Create Category"></td></tr>
</table>
