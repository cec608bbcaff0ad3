<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_new_thread" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<%@ Register TagPrefix="FCKeditorV2" Namespace="FredCK.FCKeditorV2" Assembly="forum" %>
<script language="javascript">
	function postAction(value) {
		document.getElementById('<%=action.ClientID%>').value = value;
		document.forms[0].submit();
	}
	function delete_attachment(name) {
		document.getElementById('<%=fileName.ClientID%>').value = name;
		postAction('delete_attachment');
	}
</script>
<forum:navbar id="forum_navbar" runat="server" />
<input id="action" type="hidden" runat="server">
<input id="fileName" type="hidden" runat="server">
<input id="postBackCategoryId" type="hidden" runat="server">
<asp:PlaceHolder id="plcNewThreadTable" runat="server" Visible="False">
	<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
		<tr><td class="forumGridHeader" colspan="2">New Thread in <asp:Label id="lblCategoryName" runat="server" /></td></tr>
		<tr><td>Author:</td><td><asp:Label id="lblNewAuthor" runat="server" CssClass="forumAuthorName" /></td></tr>
		<tr><td>Subject:</td><td><asp:TextBox id="txtSubject" runat="server" Columns="60" MaxLength="255" /></td></tr>
		<tr><td valign="top">Message:</td><td><FCKeditorV2:FCKeditor id="postBackBody" runat="server" /></td></tr>
		<asp:PlaceHolder id="plcAddWatch" runat="server">
		<tr><td></td><td><asp:CheckBox id="chkAddWatch" runat="server" Text="Watch this thread: mail me when someone replies" /></td></tr>
		</asp:PlaceHolder>
		<asp:PlaceHolder id="plcAttachFile" runat="server">
		<tr><td valign="top">Attachments:</td><td>
			<input id="UploadFile" type="file" runat="server">
			<input id="uploadButton" type="button" value="Attach" onclick="postAction('attach_file')" runat="server">
			<asp:Label id="ResultsMessage" runat="server" CssClass="forumError" />
			<asp:PlaceHolder id="plcAttachmentList" runat="server" />
		</td></tr>
		</asp:PlaceHolder>
		<tr><td></td><td><input type="button" value="Post New Thread" onclick="postAction('submit_thread')"></td></tr>
	</table>
</asp:PlaceHolder>
<asp:PlaceHolder id="plcCategoryLocked" runat="server" Visible="False">
	<p class="forumError"><img src="<%=imageDirectory%>icon_locked.gif" border="0" align="absmiddle"> This category is locked: no new threads may be posted.</p>
</asp:PlaceHolder>
<asp:PlaceHolder id="plcCategoryModerated" runat="server" Visible="False">
	<p>This category is moderated: your thread will show once a moderator has approved it.</p>
	<asp:HyperLink id="continue_link" runat="server" />
</asp:PlaceHolder>
