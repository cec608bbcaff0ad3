<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<script language="javascript">
	function removeCategory(id) {
		if (confirm('Delete this category?')) {
			var recursive = confirm('Also delete its threads and posts?\n(OK = yes, Cancel = keep them)');
			location.href = '<%=pageDirectory%>forum&action=delete&categoryid=' + id + '&recursive=' + recursive + '&token=<%=actionToken%>';
		}
	}
</script>
<forum:navbar id="forum_navbar" runat="server" />
<input id="postBackRemoveCategoryId" type="hidden" runat="server">
<input id="postBackRemoveCategoryRecursive" type="hidden" runat="server">
<input id="postBackMoveUpCategoryId" type="hidden" runat="server">
<input id="postBackMoveDownCategoryId" type="hidden" runat="server">
<asp:ImageButton id="AdminDeleteButton" runat="server" Visible="False" ImageUrl="images/delete_button.gif" />
<table cellspacing="0" cellpadding="0" width="100%" border="0">
	<tr>
		<td align="right"><asp:PlaceHolder id="plcNewCategoryLink" runat="server" /></td>
	</tr>
</table>
<asp:DataGrid id="dgCat" runat="server" AutoGenerateColumns="False" AllowSorting="True" Width="100%" CssClass="forumGrid" CellPadding="4" GridLines="Horizontal">
	<HeaderStyle CssClass="forumGridHeader" />
	<ItemStyle CssClass="forumGridItem" />
	<Columns>
		<asp:TemplateColumn>
			<ItemStyle Width="20" />
			<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "image_icon") %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Forum" SortExpression="title">
			<ItemTemplate>
				<a href="<%# pageDirectory %>forum_threads&category_id=<%# DataBinder.Eval(Container.DataItem, "ID") %>" class="forumCategoryTitle"><%# DataBinder.Eval(Container.DataItem, "title") %></a>
				<div class="forumCategoryDescription"><%# DataBinder.Eval(Container.DataItem, "description") %></div>
			</ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="thread_count" HeaderText="Threads" SortExpression="thread_count" />
		<asp:BoundColumn DataField="post_count" HeaderText="Posts" SortExpression="post_count" />
		<asp:TemplateColumn HeaderText="Last Post" SortExpression="last_forum_post_date">
			<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "last_post_string") %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Admin">
			<ItemTemplate>
				<a href="<%# pageDirectory %>forum&action=move_up&categoryid=<%# DataBinder.Eval(Container.DataItem, "ID") %>&token=<%# actionToken %>" title="Move up"><img src="<%# imageDirectory %>arrow_up.gif" border="0" alt="Move up"></a>
				<a href="<%# pageDirectory %>forum&action=move_down&categoryid=<%# DataBinder.Eval(Container.DataItem, "ID") %>&token=<%# actionToken %>" title="Move down"><img src="<%# imageDirectory %>arrow_down.gif" border="0" alt="Move down"></a>
				<a href="javascript:removeCategory(<%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Delete"><img src="<%# imageDirectory %>delete_button.gif" border="0" alt="Delete"></a>
			</ItemTemplate>
		</asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
<div id="plcStats" runat="server">
	<table id="StatTable" class="forumStats" cellspacing="0" cellpadding="4" width="100%" border="0" runat="server">
		<tr>
			<td class="forumStatsHeader"><asp:Image id="Image1" runat="server" ImageUrl="images/icon_stats.gif" ImageAlign="AbsMiddle" /> Forum Statistics</td>
		</tr>
		<tr>
			<td><asp:Literal id="statsLiteral" runat="server" /></td>
		</tr>
	</table>
</div>
