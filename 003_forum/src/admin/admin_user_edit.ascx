<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.admin.admin_user_edit" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="../controls/ForumNavBar.ascx" %>
<forum:navbar id="admin_navbar" runat="server" />
<table cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr>
		<td valign="top">
			<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
				<tr><td class="forumGridHeader" colspan="2">Member Details</td></tr>
				<tr><td>Email: *</td><td><input id="account_email" type="text" size="30" runat="server"></td></tr>
				<tr><td>First name:</td><td><input id="account_name_first" type="text" size="30" runat="server"></td></tr>
				<tr><td>Last name:</td><td><input id="account_name_last" type="text" size="30" runat="server"></td></tr>
				<tr><td>Company:</td><td><input id="account_company" type="text" size="30" runat="server"></td></tr>
				<tr><td>Website:</td><td><input id="account_website_url" type="text" size="30" runat="server"></td></tr>
				<tr><td colspan="2">
					<input id="submit_update_account" type="submit" value="Update Details" runat="server">
					<asp:RequiredFieldValidator id="validator_account_email_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_email" Display="None" ErrorMessage="Please enter an email address." />
					<asp:RegularExpressionValidator id="validator_account_email_valid" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_email" Display="None" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" ErrorMessage="Please enter a valid email address." />
					<asp:ValidationSummary id="validation_summary_account" runat="server" Enabled="False" EnableClientScript="False" CssClass="forumError" />
					<asp:Label id="validator_update_account_success_label" runat="server" Visible="False" EnableViewState="False" CssClass="forumError">The details have been updated.</asp:Label>
					<asp:Label id="validator_update_account_error_label" runat="server" Visible="False" EnableViewState="False" CssClass="forumError">The details could not be updated.</asp:Label>
					<asp:Label id="validator_update_account_user_exists_label" runat="server" Visible="False" EnableViewState="False" CssClass="forumError">That email address is already used by another member.</asp:Label>
				</td></tr>
			</table>
			<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
				<tr><td class="forumGridHeader" colspan="2">Password</td></tr>
				<tr><td>Current password:</td><td><asp:Label id="account_current_password" runat="server" /></td></tr>
				<tr><td>New password:</td><td><input id="account_password1" type="password" size="30" runat="server"></td></tr>
				<tr><td>Again:</td><td><input id="account_password2" type="password" size="30" runat="server"></td></tr>
				<tr><td colspan="2">
					<input id="submit_update_password" type="submit" value="Change Password" runat="server">
					<asp:RequiredFieldValidator id="validator_account_password1_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_password1" Display="None" ErrorMessage="Please enter the new password." />
					<asp:RequiredFieldValidator id="validator_account_password2_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_password2" Display="None" ErrorMessage="Please enter the new password again." />
					<asp:CompareValidator id="validator_account_passwords_match" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_password2" ControlToCompare="account_password1" Display="None" ErrorMessage="The two passwords do not match." />
					<asp:ValidationSummary id="validation_summary_password" runat="server" Enabled="False" EnableClientScript="False" CssClass="forumError" />
					<asp:Label id="validator_update_password_success_label" runat="server" Visible="False" EnableViewState="False" CssClass="forumError">The password has been changed.</asp:Label>
					<asp:Label id="validator_update_password_error_label" runat="server" Visible="False" EnableViewState="False" CssClass="forumError">The password could not be changed.</asp:Label>
				</td></tr>
			</table>
		</td>
		<td valign="top">
			<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
				<tr><td class="forumGridHeader">Avatar</td></tr>
				<tr><td align="center"><img src="<%=imageDirectory%><%=avatar_image%>" border="0" alt="Avatar"></td></tr>
				<tr><td>
					<input id="action_browse" type="submit" value="Browse" runat="server">
					<input id="deleteAvatarButton" type="submit" value="Delete" runat="server">
				</td></tr>
			</table>
		</td>
	</tr>
</table>
