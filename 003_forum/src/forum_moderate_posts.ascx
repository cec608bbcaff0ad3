<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_moderate_posts" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<script language="javascript">
	function moderate(action, id, note) {
		document.getElementById('<%=this.action.ClientID%>').value = action;
		document.getElementById('<%=postid.ClientID%>').value = id;
		document.getElementById('<%=this.note.ClientID%>').value = note;
		document.forms[0].submit();
	}
	function approvePost(id) {
		moderate('approve', id, '');
	}
	function removePost(id) {
		var note = prompt('Reject this post. A note for its author:', '');
		if (note != null) moderate('reject', id, note);
	}
	function editThreadTitle(id, title) {
		var note = prompt('Thread title:', title);
		if (note != null) moderate('edit_thread_title', id, note);
	}
</script>
<forum:navbar id="forum_navbar" runat="server" />
<input id="action" type="hidden" runat="server">
<input id="postid" type="hidden" runat="server">
<input id="note" type="hidden" runat="server">
<div>Posts waiting for approval: <asp:Label id="lblNewPosts" runat="server" /></div>
<asp:DataGrid id="dgPst" runat="server" AutoGenerateColumns="False" Width="100%" CssClass="forumGrid" CellPadding="4" GridLines="Horizontal">
	<HeaderStyle CssClass="forumGridHeader" />
	<ItemStyle CssClass="forumGridItem" VerticalAlign="Top" />
	<Columns>
		<asp:TemplateColumn>
			<ItemStyle Width="20" />
			<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "post_type") %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Post">
			<ItemTemplate>
				<%# DataBinder.Eval(Container.DataItem, "thread_title") %> in <%# DataBinder.Eval(Container.DataItem, "category_title") %>
				<div><b><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "subject")) %></b></div>
				<div><%# DataBinder.Eval(Container.DataItem, "body") %></div>
				<%# DataBinder.Eval(Container.DataItem, "attachment_link") %>
			</ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Posted">
			<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "posted_string") %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Moderate">
			<ItemStyle Wrap="False" />
			<ItemTemplate><%# getPostLinks(Container.DataItem) %></ItemTemplate>
		</asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
