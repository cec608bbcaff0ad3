<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_new_post" %>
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
<asp:PlaceHolder id="plcNewPostTable" runat="server" Visible="False">
	<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
		<tr><td class="forumGridHeader" colspan="2">In reply to</td></tr>
		<tr>
			<td valign="top" width="150">
				<span class="forumAuthorName"><asp:Label id="lblAuthorName" runat="server" /></span><br>
				<asp:Label id="lblAuthorAvatarImage" runat="server" /><br>
				Joined: <asp:Label id="lblAuthorJoined" runat="server" /><br>
				Posts: <asp:Label id="lblAuthorPostCount" runat="server" />
			</td>
			<td valign="top">
				<b><asp:Label id="lblSubject" runat="server" /></b><br>Posted: <asp:Label id="lblPostDate" runat="server" /><hr>
				<asp:Label id="lblBody" runat="server" />
			</td>
		</tr>
	</table>
	<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
		<tr><td class="forumGridHeader" colspan="2">Reply</td></tr>
		<tr><td>Author:</td><td><asp:Label id="lblNewAuthor" runat="server" CssClass="forumAuthorName" /></td></tr>
		<tr><td>Subject:</td><td><asp:Label id="lblNewSubject" runat="server" /></td></tr>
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
		<tr><td></td><td><input type="button" value="Post Reply" onclick="postAction('submit_post')"></td></tr>
	</table>
</asp:PlaceHolder>
<asp:PlaceHolder id="plcThreadLocked" runat="server">
	<p class="forumError"><img src="<%=imageDirectory%>icon_locked.gif" border="0" align="absmiddle"> This thread is locked: no replies may be posted.</p>
</asp:PlaceHolder>
<asp:PlaceHolder id="plcCategoryModerated" runat="server" Visible="False">
	<p>This category is moderated: your reply will show once a moderator has approved it.</p>
	<asp:HyperLink id="continue_link" runat="server" />
</asp:PlaceHolder>
