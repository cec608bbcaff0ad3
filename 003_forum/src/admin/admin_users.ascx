<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.admin.admin_users" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="../controls/ForumNavBar.ascx" %>
<script language="javascript">
	function userAction(action, id) {
		if (action == 'user_delete' && !confirm('Delete this member and the member\'s watches?')) return;
		document.getElementById('<%=this.action.ClientID%>').value = action;
		document.getElementById('<%=user_id.ClientID%>').value = id;
		document.forms[0].submit();
	}
	function loadAll() {
		document.getElementById('<%=firstNameSearchTextBox.ClientID%>').value = '';
		document.getElementById('<%=lastNameSearchTextBox.ClientID%>').value = '';
		document.getElementById('<%=emailSearchTextBox.ClientID%>').value = '';
		document.getElementById('<%=companyTextBox.ClientID%>').value = '';
	}
</script>
<forum:navbar id="admin_navbar" runat="server" />
<input id="action" type="hidden" runat="server">
<input id="user_id" type="hidden" runat="server">
<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
	<tr><td class="forumGridHeader" colspan="2">Search Members</td></tr>
	<tr><td>First name:</td><td><asp:TextBox id="firstNameSearchTextBox" runat="server" Columns="30" /></td></tr>
	<tr><td>Last name:</td><td><asp:TextBox id="lastNameSearchTextBox" runat="server" Columns="30" /></td></tr>
	<tr><td>Email:</td><td><asp:TextBox id="emailSearchTextBox" runat="server" Columns="30" /></td></tr>
	<tr><td>Company:</td><td><asp:TextBox id="companyTextBox" runat="server" Columns="30" /></td></tr>
	<tr><td>Match:</td><td>
		<asp:RadioButtonList id="conditionButtonList" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
			<asp:ListItem Value="AND" Selected="True">all fields (AND)</asp:ListItem>
			<asp:ListItem Value="OR">any field (OR)</asp:ListItem>
		</asp:RadioButtonList>
	</td></tr>
	<tr><td></td><td><asp:CheckBox id="scopeCheckBox" runat="server" Text="All members (ignore the fields)" /></td></tr>
	<tr><td colspan="2">
		<input id="action_search" type="submit" value="Search" runat="server">
		<input id="action_load_all" type="submit" value="Load All" onclick="loadAll()" runat="server">
	</td></tr>
</table>
<asp:DataGrid id="dgUsers" runat="server" AutoGenerateColumns="False" AllowSorting="True" AllowPaging="True" PageSize="20" Width="100%" CssClass="forumGrid" CellPadding="4" GridLines="Horizontal">
	<HeaderStyle CssClass="forumGridHeader" />
	<ItemStyle CssClass="forumGridItem" />
	<PagerStyle Mode="NumericPages" />
	<Columns>
		<asp:TemplateColumn HeaderText="Name" SortExpression="full_name">
			<ItemTemplate><a href="<%# pageDirectory %>admin/admin_user_edit&user_id=<%# DataBinder.Eval(Container.DataItem, "ID") %>" title="Edit member"><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "full_name")) %></a></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Email" SortExpression="email">
			<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "email_link") %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="company" HeaderText="Company" SortExpression="company" />
		<asp:BoundColumn DataField="joined_date" HeaderText="Joined" SortExpression="member_date" />
		<asp:BoundColumn DataField="post_count" HeaderText="Posts" SortExpression="post_count" />
		<asp:TemplateColumn HeaderText="Admin" SortExpression="admin">
			<ItemTemplate><a href="javascript:userAction('user_admin', <%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Change"><%# (bool)DataBinder.Eval(Container.DataItem, "admin") ? "Yes" : "No" %></a></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Active" SortExpression="active">
			<ItemTemplate><a href="javascript:userAction('user_active', <%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Change"><%# (bool)DataBinder.Eval(Container.DataItem, "active") ? "Yes" : "No" %></a></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Team" SortExpression="team_member">
			<ItemTemplate><a href="javascript:userAction('user_team_member', <%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Change"><%# (bool)DataBinder.Eval(Container.DataItem, "team_member") ? "Yes" : "No" %></a></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn>
			<ItemTemplate><a href="javascript:userAction('user_delete', <%# DataBinder.Eval(Container.DataItem, "ID") %>)" title="Delete member"><img src="<%# imageDirectory %>delete_button.gif" border="0" alt="Delete"></a></ItemTemplate>
		</asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr><td class="forumGridHeader">Logged In Members</td></tr>
	<tr><td>
		<asp:DataGrid id="dgUsersActive" runat="server" AutoGenerateColumns="False" Width="100%" CellPadding="2" GridLines="None" ShowHeader="False">
			<Columns>
				<asp:TemplateColumn>
					<ItemTemplate><a href="<%# pageDirectory %>admin/admin_user_edit&user_id=<%# DataBinder.Eval(Container.DataItem, "ID") %>"><%# Server.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "full_name")) %></a></ItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn>
					<ItemTemplate><%# DataBinder.Eval(Container.DataItem, "email_link") %></ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
	</td></tr>
</table>
