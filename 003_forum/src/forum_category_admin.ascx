<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_category_admin" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<script language="javascript">
	function updateUser(id) {
		var admin = document.getElementById('admin_' + id).checked;
		var moderator = document.getElementById('moderator_' + id).checked;
		var member = document.getElementById('member_' + id).checked || admin || moderator;
		document.getElementById('<%=user_id.ClientID%>').value = id;
		document.getElementById('<%=this.admin.ClientID%>').value = admin;
		document.getElementById('<%=this.moderator.ClientID%>').value = moderator;
		document.getElementById('<%=group_member.ClientID%>').value = member;
		document.forms[0].submit();
	}
</script>
<forum:navbar id="forum_navbar" runat="server" />
<input id="user_id" type="hidden" runat="server">
<input id="admin" type="hidden" runat="server">
<input id="moderator" type="hidden" runat="server">
<input id="group_member" type="hidden" runat="server">
<div>Team members of this category: <%=administrators%> group administrator(s), <%=moderators%> moderator(s).</div>
<asp:DataGrid id="dg_admins" runat="server" AutoGenerateColumns="False" Width="100%" CssClass="forumGrid" CellPadding="4" GridLines="Horizontal">
	<HeaderStyle CssClass="forumGridHeader" />
	<ItemStyle CssClass="forumGridItem" />
	<Columns>
		<asp:TemplateColumn HeaderText="Team Member">
			<ItemTemplate><a href="<%# pageDirectory %>forum_profile&id=<%# DataBinder.Eval(Container.DataItem, "ID") %>"><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "full_name")) %></a></ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="joined_date" HeaderText="Joined" />
		<asp:TemplateColumn HeaderText="Group Admin">
			<ItemTemplate><input type="checkbox" id="admin_<%# DataBinder.Eval(Container.DataItem, "ID") %>" onclick="updateUser(<%# DataBinder.Eval(Container.DataItem, "ID") %>)" <%# (bool)DataBinder.Eval(Container.DataItem, "is_cat_admin") ? "checked" : "" %>></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Moderator">
			<ItemTemplate><input type="checkbox" id="moderator_<%# DataBinder.Eval(Container.DataItem, "ID") %>" onclick="updateUser(<%# DataBinder.Eval(Container.DataItem, "ID") %>)" <%# (bool)DataBinder.Eval(Container.DataItem, "is_cat_moderator") ? "checked" : "" %>></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Member">
			<ItemTemplate><input type="checkbox" id="member_<%# DataBinder.Eval(Container.DataItem, "ID") %>" onclick="updateUser(<%# DataBinder.Eval(Container.DataItem, "ID") %>)" <%# (bool)DataBinder.Eval(Container.DataItem, "is_group_member") ? "checked" : "" %>></ItemTemplate>
		</asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
