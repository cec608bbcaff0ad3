<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_send_message" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<%@ Register TagPrefix="FCKeditorV2" Namespace="FredCK.FCKeditorV2" Assembly="forum" %>
<forum:navbar id="forum_navbar" runat="server" />
<asp:PlaceHolder id="plcEmailTable" runat="server">
	<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
		<tr><td class="forumGridHeader" colspan="2">Private message</td></tr>
		<tr><td>To:</td><td><asp:Label id="lblNewAuthor" runat="server" /></td></tr>
		<tr><td>Subject:</td><td><asp:TextBox id="txtSubject" runat="server" Columns="60" /></td></tr>
		<tr><td colspan="2"><FCKeditorV2:FCKeditor id="postBackBody" runat="server" /></td></tr>
		<tr><td colspan="2"><input id="sendButton" type="submit" value="Send" runat="server"></td></tr>
	</table>
</asp:PlaceHolder>
<asp:PlaceHolder id="plcReturnTable" runat="server">
	<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
		<tr><td><asp:Label id="sentMessageLabel" runat="server">Your message has been sent to </asp:Label></td></tr>
		<tr><td><input id="returnButton" type="submit" value="Back to the profile" runat="server"></td></tr>
	</table>
</asp:PlaceHolder>
