<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_threads" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<script language="javascript">
	var categoryPage = '<%=pageDirectory%>forum_threads&category_id=<%=Server.UrlEncode(Request.QueryString["category_id"])%>&token=<%=actionToken%>';
	function removeCategory(id) {
		if (confirm('Delete this category?')) {
			var recursive = confirm('Also delete its threads and posts?\n(OK = yes, Cancel = keep them)');
			location.href = categoryPage + '&action=delete&categoryid=' + id + '&recursive=' + recursive;
		}
	}
	function moveThread(id) {
		var categoryid = prompt('Move this thread to the category number:', '');
		if (categoryid) {
			location.href = categoryPage + '&action=move_thread&threadid=' + id + '&categoryid=' + categoryid;
		}
	}
	function removeThread(id) {
		if (confirm('Delete this thread?')) {
			var recursive = confirm('Also delete its posts?\n(OK = yes, Cancel = keep them)');
			location.href = categoryPage + '&action=delete_thread&threadid=' + id + '&recursive=' + recursive;
		}
	}
</script>
<forum:navbar id="forum_navbar" runat="server" />
<input id="category_id_input" type="hidden" runat="server">
<div id="error_div" runat="server">
	<asp:Label id="error_label" runat="server" CssClass="forumError">This category is private: only its members may view it.</asp:Label>
</div>
<div id="main_div" runat="server">
	<table cellspacing="0" cellpadding="0" width="100%" border="0">
		<tr>
			<td><asp:Label id="lblCategoryName" runat="server" CssClass="forumCategoryTitle" /></td>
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
					<a href="<%# pageDirectory %>forum_threads&category_id=<%# Server.UrlEncode(Request.QueryString["category_id"]) %>&action=move_up&categoryid=<%# DataBinder.Eval(Container.DataItem, "ID") %>&token=<%# actionToken %>" title="Move up"><img src="<%# imageDirectory %>arrow_up.gif" border="0" alt="Move up"></a>
					<a href="<%# pageDirectory %>forum_threads&category_id=<%# Server.UrlEncode(Request.QueryString["category_id"]) %>&action=move_down&categoryid=<%# DataBinder.Eval(Container.DataItem, "ID") %>&token=<%# actionToken %>" title="Move down"><img src="<%# imageDirectory %>arrow_down.gif" border="0" alt="Move down"></a>
					<a href="javascript:removeCategory(<%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Delete"><img src="<%# imageDirectory %>delete_button.gif" border="0" alt="Delete"></a>
				</ItemTemplate>
			</asp:TemplateColumn>
		</Columns>
	</asp:DataGrid>
	<table cellspacing="0" cellpadding="0" width="100%" border="0">
		<tr>
			<td><asp:Label id="lblCategoryThreads" runat="server" CssClass="forumCategoryTitle" /></td>
			<td align="right"><asp:PlaceHolder id="plcNewThreadLink1" runat="server" /></td>
		</tr>
	</table>
	<asp:DataGrid id="dgThd" runat="server" AutoGenerateColumns="False" AllowSorting="True" AllowPaging="True" PageSize="20" Width="100%" CssClass="forumGrid" CellPadding="4" GridLines="Horizontal">
		<HeaderStyle CssClass="forumGridHeader" />
		<ItemStyle CssClass="forumGridItem" />
		<PagerStyle Mode="NumericPages" />
		<Columns>
			<asp:TemplateColumn>
				<ItemStyle Width="20" />
				<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "image_icon") %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Thread" SortExpression="thread_title">
				<ItemTemplate><a href="<%# pageDirectory %>forum_posts&thread_id=<%# DataBinder.Eval(Container.DataItem, "ID") %>" class="forumThreadTitle"><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "thread_title")) %></a></ItemTemplate>
			</asp:TemplateColumn>
			<asp:BoundColumn DataField="post_count" HeaderText="Posts" SortExpression="post_count" />
			<asp:TemplateColumn HeaderText="Last Post" SortExpression="last_forum_post_date">
				<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "last_post_string") %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Admin">
				<ItemTemplate>
					<a href="javascript:moveThread(<%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Move to another category"><img src="<%# imageDirectory %>arrow_breadcrumbs.gif" border="0" alt="Move"></a>
					<a href="javascript:removeThread(<%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Delete"><img src="<%# imageDirectory %>delete_button.gif" border="0" alt="Delete"></a>
				</ItemTemplate>
			</asp:TemplateColumn>
		</Columns>
	</asp:DataGrid>
	<table cellspacing="0" cellpadding="0" width="100%" border="0">
		<tr>
			<td>Search this category: <asp:TextBox id="search_text" runat="server" Columns="30" /> <input id="action_search" type="submit" value="Search" runat="server"></td>
			<td align="right"><asp:PlaceHolder id="plcNewThreadLink2" runat="server" /></td>
		</tr>
	</table>
</div>
