<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_avatar" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<script language="javascript">
	var selectedDiv = null;
	// Marks the image clicked. Avatars are shown from images/users/, so a gallery image is named from there.
	function divClick(div, name) {
		if (selectedDiv != null) selectedDiv.style.borderColor = '';
		selectedDiv = div;
		div.style.borderColor = '#316AC5';
		var value = '';
		if (name != '') {
			var src = div.getElementsByTagName('img')[0].getAttribute('src');
			value = src.substring(src.indexOf('<%=imageDirectory%>') + '<%=imageDirectory%>'.length);
			value = value.indexOf('users/') == 0 ? value.substring(6) : '../' + value;
		}
		document.getElementById('<%=SelectedImageName.ClientID%>').value = value;
	}
	function returnImage(name) {
		document.getElementById('<%=selectButton.ClientID%>').click();
	}
	function gotoFolder(root, folder) {
		location.href = '<%=pageDirectory%>forum_avatar&rif=' + encodeURIComponent(root) + '&cif=' + encodeURIComponent(folder);
	}
</script>
<forum:navbar id="forum_navbar" runat="server" />
<input id="RootImagesFolder" type="hidden" runat="server">
<input id="CurrentImagesFolder" type="hidden" runat="server">
<input id="SelectedImageName" type="hidden" runat="server" EnableViewState="False">
<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr><td class="forumGridHeader">Choose an Avatar</td></tr>
	<tr><td>Click an image and Select, or double-click it; double-click a folder to open it.</td></tr>
	<tr><td><asp:Label id="gallerymessage" runat="server" /><asp:Panel id="GalleryPanel" runat="server" /></td></tr>
	<tr><td>
		<asp:Button id="selectButton" runat="server" Text="Select" />
		<asp:Button id="cancelButton" runat="server" Text="Cancel" CausesValidation="False" />
	</td></tr>
	<tr><td class="forumGridHeader">Upload an Image</td></tr>
	<tr><td>
		<input id="UploadFile" type="file" size="40" runat="server">
		<input id="uploadButton" type="submit" value="Upload" runat="server">
		<asp:RegularExpressionValidator id="FileValidator" runat="server" EnableClientScript="False" ControlToValidate="UploadFile" Display="Dynamic" CssClass="forumError" />
		<asp:Label id="ResultsMessage" runat="server" CssClass="forumError" />
		<div>Images larger than 100x100 are made smaller.</div>
	</td></tr>
</table>
