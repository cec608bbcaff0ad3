<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_post_view" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<forum:navbar id="forum_navbar" runat="server" />
<div id="error_div" runat="server">
	<asp:Label id="error_label" runat="server" CssClass="forumError">You are not authorized to view this post.</asp:Label>
</div>
<div id="main_div" runat="server">
	<p><asp:Label id="lblViewName" runat="server" CssClass="forumThreadTitle" /></p>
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
			<asp:TemplateColumn HeaderText="Post">
				<ItemTemplate>
					<a href="<%# pageDirectory %>forum_posts&thread_id=<%# DataBinder.Eval(Container.DataItem, "forum_thread_id_fk") %>" class="forumThreadTitle"><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "thread_title")) %></a><br>
					<b><%# highlightSynopsis(Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "subject"))) %></b><br>Posted: <%# DataBinder.Eval(Container.DataItem, "post_date") %><hr>
					<%# highlightSynopsis(DataBinder.Eval(Container.DataItem, "body")) %>
					<%# DataBinder.Eval(Container.DataItem, "attachment_link") %>
				</ItemTemplate>
			</asp:TemplateColumn>
		</Columns>
	</asp:DataGrid>
</div>
