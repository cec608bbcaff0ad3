<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_search" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<forum:navbar id="forum_navbar" runat="server" />
<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr><td class="forumGridHeader">Search the forums</td></tr>
	<tr>
		<td>
			<input id="txtSearchCriteria" type="text" size="40" runat="server">
			<input id="submit_search" type="submit" value="Search" runat="server">
			<asp:RadioButton id="rdoAllWords" runat="server" GroupName="searchWords" Text="All words" Checked="True" />
			<asp:RadioButton id="rdoAnyWords" runat="server" GroupName="searchWords" Text="Any words" />
		</td>
	</tr>
	<tr><td><asp:Label id="lblResultCount" runat="server" /> <asp:Label id="lblOmittedTerms" runat="server" /></td></tr>
</table>
<asp:DataGrid id="dgPst" runat="server" AutoGenerateColumns="False" AllowPaging="True" PageSize="20" Width="100%" CssClass="forumGrid" CellPadding="4" GridLines="Horizontal">
	<HeaderStyle CssClass="forumGridHeader" />
	<ItemStyle CssClass="forumGridItem" VerticalAlign="Top" />
	<PagerStyle Mode="NumericPages" />
	<Columns>
		<asp:TemplateColumn HeaderText="Post">
			<ItemTemplate>
				<a href="<%# pageDirectory %>forum_post_view&post_id=<%# DataBinder.Eval(Container.DataItem, "ID") %>&search=<%# Server.UrlEncode(terms_string) %>" class="forumThreadTitle"><%# boldMatchWords(Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "subject"))) %></a><br>
				<%# boldMatchWords(DataBinder.Eval(Container.DataItem, "body")) %>
			</ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Thread">
			<ItemTemplate>
				<a href="<%# pageDirectory %>forum_posts&thread_id=<%# DataBinder.Eval(Container.DataItem, "forum_thread_id_fk") %>"><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "thread_title")) %></a><br>
				in <a href="<%# pageDirectory %>forum_threads&category_id=<%# DataBinder.Eval(Container.DataItem, "forum_category_id_fk") %>"><%# DataBinder.Eval(Container.DataItem, "category_title") %></a>
			</ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Posted">
			<ItemStyle Width="150" />
			<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "posted_string") %></ItemTemplate>
		</asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
