<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.member_account" %>
<%@ Register TagPrefix="forum" TagName="navbar" Src="controls/ForumNavBar.ascx" %>
<forum:navbar id="forum_navbar" runat="server" />
<table cellspacing="0" cellpadding="4" width="100%" border="0">
	<tr>
		<td valign="top">
			<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
				<tr><td class="forumGridHeader" colspan="2">My Account</td></tr>
				<tr><td>First name: *</td><td><input id="account_name_first" type="text" size="30" runat="server"></td></tr>
				<tr><td>Last name:</td><td><input id="account_name_last" type="text" size="30" runat="server"></td></tr>
				<tr><td>Company:</td><td><input id="account_company" type="text" size="30" runat="server"></td></tr>
				<tr><td>Website:</td><td><input id="account_website_url" type="text" size="30" runat="server"></td></tr>
				<tr><td>Email:</td><td><input id="account_email" type="text" size="30" runat="server"></td></tr>
				<tr><td colspan="2"><asp:CheckBox id="chkHideEmail" runat="server" Text="Hide my email address from other members" /></td></tr>
				<asp:PlaceHolder id="plcMessage" runat="server">
				<tr><td colspan="2"><asp:CheckBox id="chkAllowMessage" runat="server" Text="Allow other members to send me messages" /></td></tr>
				</asp:PlaceHolder>
				<tr><td colspan="2">
					<input id="submit_update_account" type="submit" value="Update account" runat="server">
					<asp:RequiredFieldValidator id="validator_account_first_name_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_name_first" Display="None" ErrorMessage="Please enter your first name." />
					<asp:RegularExpressionValidator id="validator_account_email_valid" runat="server" EnableClientScript="False" ControlToValidate="account_email" Display="None" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" ErrorMessage="Please enter a valid email address." />
					<asp:ValidationSummary id="validation_summary_account" runat="server" Enabled="False" EnableClientScript="False" CssClass="forumError" />
					<asp:Label id="validator_update_account_success_label" runat="server" Visible="False" CssClass="forumError">Your account has been updated.</asp:Label>
					<asp:Label id="validator_update_account_error_label" runat="server" Visible="False" CssClass="forumError">Your account could not be updated. A hidden email address needs a name.</asp:Label>
					<asp:Label id="validator_update_account_user_exists_label" runat="server" Visible="False" CssClass="forumError">That email address is already registered.</asp:Label>
				</td></tr>
			</table>
			<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
				<tr><td class="forumGridHeader" colspan="2">Password</td></tr>
				<tr><td>Current password:</td><td><asp:Label id="account_current_password" runat="server" /></td></tr>
				<tr><td>New password:</td><td><input id="account_password1" type="password" size="30" runat="server"></td></tr>
				<tr><td>New password again:</td><td><input id="account_password2" type="password" size="30" runat="server"></td></tr>
				<tr><td colspan="2">
					<input id="submit_update_password" type="submit" value="Change password" runat="server">
					<asp:RequiredFieldValidator id="validator_account_password1_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_password1" Display="None" ErrorMessage="Please enter the new password." />
					<asp:RequiredFieldValidator id="validator_account_password2_required" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_password2" Display="None" ErrorMessage="Please enter the new password again." />
					<asp:CompareValidator id="validator_account_passwords_match" runat="server" Enabled="False" EnableClientScript="False" ControlToValidate="account_password2" ControlToCompare="account_password1" Display="None" ErrorMessage="The two passwords do not match." />
					<asp:ValidationSummary id="validation_summary_password" runat="server" Enabled="False" EnableClientScript="False" CssClass="forumError" />
					<asp:Label id="validator_update_password_success_label" runat="server" Visible="False" CssClass="forumError">Your password has been changed.</asp:Label>
					<asp:Label id="validator_update_password_error_label" runat="server" Visible="False" CssClass="forumError">Your password could not be changed.</asp:Label>
				</td></tr>
			</table>
		</td>
		<td valign="top">
			<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
				<tr><td class="forumGridHeader">Avatar</td></tr>
				<tr><td align="center"><asp:Panel id="imagePanelBox" runat="server" /></td></tr>
				<tr><td><input id="action_browse" type="submit" value="Change avatar" runat="server"> <input id="Button3" type="submit" value="Remove avatar" runat="server"></td></tr>
			</table>
			<table class="forumGrid" cellspacing="0" cellpadding="4" border="0">
				<tr><td class="forumGridHeader">Signature</td></tr>
				<tr><td><asp:Label id="lblSignature" runat="server" /></td></tr>
				<tr><td><input id="signatureButton" type="submit" value="Edit signature" runat="server"></td></tr>
			</table>
		</td>
	</tr>
</table>
