<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.member_login" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<forum:navbar id="forum_navbar" runat="server" />
<asp:Label id="info_please_log_in" runat="server" Visible="False" CssClass="forumError">Please log in to continue.</asp:Label>
<asp:Label id="info_please_log_in_admin" runat="server" Visible="False" CssClass="forumError">Please log in as an administrator to continue.</asp:Label>
<asp:Label id="lblRegistrationCompleted" runat="server" Visible="False" CssClass="forumError">Thank you for registering. Your password has been sent to your email address.</asp:Label>
<asp:Label id="validator_register_failed_label" runat="server" Visible="False" CssClass="forumError">That email address is already registered.</asp:Label>
<asp:Label id="validator_register_error_label" runat="server" Visible="False" CssClass="forumError">The registration could not be saved. Please try again.</asp:Label>
<table id="full_login_table" cellspacing="0" cellpadding="4" width="100%" border="0" runat="server">
	<tr>
		<td valign="top">
			<table id="login_table" class="forumGrid" cellspacing="0" cellpadding="4" border="0" runat="server">
				<tr><td class="forumGridHeader" colspan="2">Log in</td></tr>
				<tr><td>Email:</td><td><input id="login_email" type="text" size="30" runat="server"></td></tr>
				<tr><td>Password:</td><td><input id="login_password" type="password" size="30" runat="server"></td></tr>
				<tr><td colspan="2">
					<input id="submit_login" type="submit" value="Log in" runat="server">
					<a href="<%=pageDirectory%>member_password">Lost your password?</a>
					<asp:RequiredFieldValidator id="validator_login_email_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="login_email" Display="None" ErrorMessage="Please enter your email address." />
					<asp:RequiredFieldValidator id="validator_login_password_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="login_password" Display="None" ErrorMessage="Please enter your password." />
					<asp:ValidationSummary id="validation_summary_login" runat="server" Enabled="False" EnableClientScript="False" CssClass="forumError" />
					<asp:Label id="validator_login_failed_label" runat="server" Visible="False" CssClass="forumError">The email or password is not correct.</asp:Label>
				</td></tr>
			</table>
			<asp:Panel id="registerPanel" runat="server">New here? <asp:Button id="registerButton" runat="server" Text="Register" CausesValidation="False" /></asp:Panel>
			<table id="logout_table" class="forumGrid" cellspacing="0" cellpadding="4" border="0" runat="server">
				<tr><td class="forumGridHeader">Log out</td></tr>
				<tr><td>You are logged in as <asp:Label id="info_logged_in_as_label" runat="server" />.</td></tr>
				<tr><td><input id="submit_logout" type="submit" value="Log out" runat="server"></td></tr>
			</table>
		</td>
	</tr>
</table>
<table id="register_table" class="forumGrid" cellspacing="0" cellpadding="4" border="0" runat="server">
	<tr><td class="forumGridHeader" colspan="2">Register</td></tr>
	<tr><td>Email: *</td><td><input id="register_email" type="text" size="30" runat="server"></td></tr>
	<tr><td>First name: *</td><td><input id="register_name_first" type="text" size="30" runat="server"></td></tr>
	<tr><td>Last name:</td><td><input id="register_name_last" type="text" size="30" runat="server"></td></tr>
	<tr><td>Company:</td><td><input id="register_company" type="text" size="30" runat="server"></td></tr>
	<tr><td>Website:</td><td><input id="register_website_url" type="text" size="30" runat="server"></td></tr>
	<tr><td colspan="2">
		<input id="submit_register" type="submit" value="Register" runat="server">
		<asp:RequiredFieldValidator id="validator_register_email_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="register_email" Display="None" ErrorMessage="Please enter your email address." />
		<asp:RegularExpressionValidator id="validator_register_email_valid" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="register_email" Display="None" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" ErrorMessage="Please enter a valid email address." />
		<asp:RequiredFieldValidator id="validator_register_username" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="register_name_first" Display="None" ErrorMessage="Please enter your name." />
		<asp:ValidationSummary id="validation_summary_register" runat="server" Enabled="False" EnableClientScript="False" CssClass="forumError" />
	</td></tr>
</table>
<table id="requiredinfo_table" cellspacing="0" cellpadding="4" border="0" runat="server">
	<tr><td>* required. Your password will be sent to your email address.</td></tr>
</table>
