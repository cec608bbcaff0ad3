<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_posts" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<script language="javascript">
	function removePost(id) {
		if (confirm('Delete this post?')) {
			location.href = '<%=pageDirectory%>forum_posts&thread_id=' + document.getElementById('<%=thread_id_input.ClientID%>').value + '&action=delete&postid=' + id + '&token=<%=actionToken%>';
		}
	}
</script>
<forum:navbar id="forum_navbar" runat="server" />
<input id="thread_id_input" type="hidden" runat="server">
<div id="error_div" runat="server">
	<asp:Label id="error_label" runat="server" CssClass="forumError" />
</div>
<div id="main_div" runat="server">
	<table cellspacing="0" cellpadding="4" width="100%" border="0">
		<tr>
			<td><asp:Label id="lblThreadName" runat="server" CssClass="forumThreadTitle" /></td>
			<td align="right">
				<asp:PlaceHolder id="plcWatchCurrent" runat="server"><img src="<%=imageDirectory%>icon_watch.gif" border="0" align="absmiddle"> You are watching this thread.</asp:PlaceHolder>
				<asp:PlaceHolder id="plcWatch" runat="server"><a href="<%=pageDirectory%>forum_watch&category_id=<%=category.ID%>"><img src="<%=imageDirectory%>watch_category_button.gif" border="0" align="absmiddle" alt="Watch this category"></a></asp:PlaceHolder>
				<asp:DropDownList id="ddl_order" runat="server" AutoPostBack="True">
					<asp:ListItem Value="old">Oldest first</asp:ListItem>
					<asp:ListItem Value="new">Newest first</asp:ListItem>
				</asp:DropDownList>
			</td>
		</tr>
	</table>
	<asp:DataGrid id="dgPst" runat="server" AutoGenerateColumns="False" AllowPaging="True" PageSize="20" Width="100%" CssClass="forumGrid" CellPadding="4" GridLines="Horizontal">
		<HeaderStyle CssClass="forumGridHeader" />
		<ItemStyle CssClass="forumGridItem" VerticalAlign="Top" />
		<PagerStyle Mode="NumericPages" />
		<Columns>
			<asp:TemplateColumn HeaderText="Author">
				<ItemStyle Width="150" />
				<ItemTemplate>
					<span class="forumAuthorName"><%# DataBinder.Eval(Container.DataItem, "author_name_link") %></span><br>
					<%# DataBinder.Eval(Container.DataItem, "author_avatar_image") %><br>
					Joined: <%# DataBinder.Eval(Container.DataItem, "author_joined_date") %><br>
					Posts: <%# DataBinder.Eval(Container.DataItem, "author_post_count") %>
				</ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Message">
				<ItemTemplate>
					<table cellspacing="0" cellpadding="0" width="100%" border="0">
						<tr>
							<td><b><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "subject")) %></b><br>Posted: <%# DataBinder.Eval(Container.DataItem, "post_date") %></td>
							<td align="right"><%# getNewPostLink(Container.DataItem) %></td>
						</tr>
					</table>
					<hr>
					<%# DataBinder.Eval(Container.DataItem, "body") %>
					<%# DataBinder.Eval(Container.DataItem, "attachment_link") %>
				</ItemTemplate>
			</asp:TemplateColumn>
		</Columns>
	</asp:DataGrid>
</div>
