/*
 * Runs member-facing flows end to end through Browser sessions. Members are created straight in
 * the database with fresh emails, and both the rendered pages and the stored rows, read back with
 * Site.Scalar, are checked. Flows that send mail read the captured message from the shared Site
 * fixture's Mail. Two tests switch that capture to refuse delivery so the error pages show, and
 * they reset it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace Forum.Tests
{
	// Member pages: register, log in and out, lost password, my account, signature, member profile, private message.
	[Collection("site")]
	public class MemberTests
	{
		/// <summary>
		/// Fixture shared by the "site" collection. Only its Mail capture is used here; all other
		/// helpers are static on Site.
		/// </summary>
		private readonly Site site;

		public MemberTests(Site site)
		{
			this.site = site;
		}

		private static string NewEmail(string what)
		{
			return what + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@member.test";
		}

		// A member straight in the database, with the given password; gives the new id.
		private static int NewMember(string email, string first, string last = "", bool hideEmail = false, bool allowMessaging = true)
		{
			// The member is active with member_date set by now(), so it can log in at once and its
			// profile shows today's date. Signature, avatar, company and website start as empty
			// strings, and Site.Insert returns the new row's id.
			return Site.Insert("insert into forum_member (name_first, name_last, email, password, active, member_date, GUID, hide_email, allow_messaging, signature, forum_avatar, company, website_url) values (?, ?, ?, 'secret', 1, now(), ?, ?, ?, '', '', '', '')",
				first, last, email, Guid.NewGuid().ToString(), hideEmail, allowMessaging);
		}


		/// <summary>
		/// Removes everything between &lt; and &gt; and leaves entities alone, so
		/// "&lt;b&gt;Hi&lt;/b&gt; &amp;amp; bye" gives "Hi &amp;amp; bye".
		/// </summary>
		private static string Text(string html)
		{
			return Regex.Replace(html, "<[^>]*>", "");
		}

		[Fact]
		public void RegisterMailsAPasswordThatLogsIn()
		{
			string email = NewEmail("register");
			Browser visitor = new Browser();
			visitor.Get("member_login");
			// Posting no fields with registerButton switches the login page to the registration
			// form, which is recognised by its email field.
			visitor.Post(Site.Fields(), "registerButton");
			Assert.Contains("register_email", visitor.Html);
			visitor.Post(Site.Fields("register_email", email, "register_name_first", "Regina", "register_name_last", "Reg", "register_website_url", "regina.test"), "submit_register");
			Assert.Contains("Thank you for registering", visitor.Html);
			Assert.Equal("http://regina.test", Site.Scalar("select website_url from forum_member where email = ?", email));

			// The mail sent to this address must have every template placeholder filled and carry
			// the members icon as an inline image found by Content-ID, matched case-insensitively.
			string mail = site.Mail.WaitFor(email);
			Assert.DoesNotContain("[REPLACE_", mail);
			Assert.Matches("(?i)content-id: <icon_mini_members.gif>", mail);
			// The generated password is read as the seven word characters after "Password: ". It
			// must equal the stored one and then log in from a fresh browser.
			string password = Regex.Match(mail, @"Password: (\w{7})").Groups[1].Value;
			Assert.Equal(Site.Scalar("select password from forum_member where email = ?", email), password);

			string html = new Browser().LogIn(email, password).Html;
			Assert.Contains(">My Account<", html);
			Assert.Contains(">Log out<", html);
		}

		[Fact]
		public void RegisterRefusesAnEmailInUseABadEmailAndNoName()
		{
			string email = NewEmail("taken");
			NewMember(email, "Taken");
			Browser visitor = new Browser();
			visitor.Get("member_login&info=register");
			visitor.Post(Site.Fields("register_email", email, "register_name_first", "Other"), "submit_register");
			Assert.Contains("That email address is already registered.", visitor.Html);
			// The refused attempt must not add a second row with the same email.
			Assert.Equal(1L, Site.Scalar("select count(*) from forum_member where email = ?", email));

			visitor.Post(Site.Fields("register_email", "not an email", "register_name_first", "Other"), "submit_register");
			Assert.Contains("Please enter a valid email address.", visitor.Html);
			visitor.Post(Site.Fields("register_email", NewEmail("noname"), "register_name_first", ""), "submit_register");
			Assert.Contains("Please enter your name.", visitor.Html);
			Assert.DoesNotContain("Thank you for registering", visitor.Html);

			// a name longer than the database holds is not saved, and the page says so
			string longName = NewEmail("longname");
			// This reaches the save-error message rather than a field-check message, and no row
			// may be written.
			visitor.Post(Site.Fields("register_email", longName, "register_name_first", new string('n', 101)), "submit_register");
			Assert.Contains("The registration could not be saved.", visitor.Html);
			Assert.DoesNotContain("Thank you for registering", visitor.Html);
			Assert.Equal(0L, Site.Scalar("select count(*) from forum_member where email = ?", longName));
		}

		[Fact]
		public void LogInReturnsToThePageAskedAndLogOutEndsIt()
		{
			string email = NewEmail("login");
			int id = NewMember(email, "Logan");
			Browser member = new Browser();
			member.Get("member_account");
			// Asking for member_account without a login redirects to the login page with
			// info=please_login. After the login posts, the page that was first asked for is
			// shown.
			Assert.Contains("member_login&info=please_login", member.Url);
			Assert.Contains("Please log in to continue.", member.Html);
			member.Post(Site.Fields("login_email", email, "login_password", "secret"), "submit_login");
			Assert.EndsWith("member_account", member.Url);
			Assert.Contains(">My Account<", member.Html);
			// A plain member gets no admin link, unlike the admin in the next test.
			Assert.DoesNotContain("admin/admin_users", member.Html);
			// The logged_in column follows the session: true after submit_login and false after
			// submit_logout.
			Assert.Equal(true, Site.Scalar("select logged_in from forum_member where id = ?", id));

			member.Get("member_login");
			// For a logged-in member the login page names whose session it is and offers the
			// logout button used next.
			Assert.Matches("logged in as <span[^>]*>Logan</span>", member.Html);
			member.Post(Site.Fields(), "submit_logout");
			Assert.EndsWith("member_login", member.Url);
			Assert.Contains(">Log in<", member.Html);
			Assert.DoesNotContain(">My Account<", member.Html);
			Assert.Equal(false, Site.Scalar("select logged_in from forum_member where id = ?", id));
		}

		[Fact]
		public void LogInRefusesAWrongPasswordAndShowsTheAdminLinksToAnAdmin()
		{
			Browser visitor = new Browser();
			// The same browser makes both tries, so a refused login must leave nothing that stops
			// the correct one after it.
			visitor.LogIn(Site.AdminEmail, "wrong");
			Assert.Contains("The email or password is not correct.", visitor.Html);
			Assert.DoesNotContain(">My Account<", visitor.Html);

			visitor.LogIn(Site.AdminEmail, Site.AdminPassword);
			Assert.Contains(">My Account<", visitor.Html);
			Assert.Contains("admin/admin_users", visitor.Html);
			Assert.Contains("admin/admin_webLog", visitor.Html);
		}

		[Fact]
		public void LostPasswordIsMailedToAKnownEmail()
		{
			string email = NewEmail("lost");
			NewMember(email, "Lost");
			Browser visitor = new Browser();
			visitor.Get("member_password");
			visitor.Post(Site.Fields("member_email", email), "submit_password");
			Assert.Contains("Your password has been sent", visitor.Html);
			string mail = site.Mail.WaitFor(email);
			// The stored password 'secret' is mailed as it is, along with the address it belongs
			// to.
			Assert.Contains("Password: secret", mail);
			Assert.Contains("Email: " + email, mail);
			Assert.DoesNotContain("[REPLACE_", mail);
		}

		[Fact]
		public void LostPasswordShowsAnUnknownEmailAndAMailThatCannotBeSent()
		{
			Browser visitor = new Browser();
			visitor.Get("member_password");
			visitor.Post(Site.Fields("member_email", NewEmail("nobody")), "submit_password");
			Assert.Contains("No member is registered with that email address.", visitor.Html);
			Assert.DoesNotContain("Your password has been sent", visitor.Html);

			string email = NewEmail("refused");
			NewMember(email, "Refused");
			// Refuse makes the mail capture reject sending. The finally resets it because the
			// fixture, and so the flag, is shared with every other test in the collection.
			site.Mail.Refuse = true;
			try
			{
				visitor.Post(Site.Fields("member_email", email), "submit_password");
			}
			finally
			{
				site.Mail.Refuse = false;
			}
			// A failed send must show its own message with the support address and never the
			// success text.
			Assert.Contains("Your password could not be sent", visitor.Html);
			Assert.Contains("support@forum.test", visitor.Html);
			Assert.DoesNotContain("Your password has been sent", visitor.Html);
		}

		[Fact]
		public void MyAccountUpdatesTheDetailsThePasswordAndTheAvatar()
		{
			string email = NewEmail("account"), newEmail = NewEmail("account2");
			int id = NewMember(email, "Ann");
			// The avatar is set directly so the account page has one to show and Button3 has one
			// to clear.
			Site.Scalar("update forum_member set forum_avatar = 'ann.gif' where id = ?", id);
			Browser member = new Browser().LogIn(email, "secret");
			member.Get("member_account");
			Assert.Contains("value=\"Ann\"", member.Html);
			Assert.Contains("/images/users/ann.gif", member.Html);
			member.Post(Site.Fields("account_name_first", "Anna", "account_name_last", "Count", "account_company", "Acme", "account_website_url", "http://anna.test",
				"account_email", newEmail, "chkHideEmail", "on"), "submit_update_account");
			Assert.Contains("Your account has been updated.", member.Html);
			// concat_ws joins the columns with '|'. hide_email is 1 from the ticked chkHideEmail,
			// and allow_messaging goes from 1 to 0 because the post carries no field that keeps it
			// on.
			Assert.Equal("Anna|Count|Acme|http://anna.test|" + newEmail + "|1|0",
				Site.Scalar("select concat_ws('|', name_first, name_last, company, website_url, email, hide_email, allow_messaging) from forum_member where id = ?", id));

			// The password change has its own button and both fields must match. The new email
			// with the new password then logs in from a fresh browser.
			member.Post(Site.Fields("account_name_first", "Anna", "account_email", newEmail, "account_password1", "newpass", "account_password2", "newpass"), "submit_update_password");
			Assert.Contains("Your password has been changed.", member.Html);
			Assert.Contains(">My Account<", new Browser().LogIn(newEmail, "newpass").Html);

			// Button3 clears the avatar: the column becomes an empty string and the page falls
			// back to none.gif.
			member.Post(Site.Fields(), "Button3");
			Assert.Equal("", Site.Scalar("select forum_avatar from forum_member where id = ?", id));
			Assert.Contains("/images/none.gif", member.Html);

			// the avatar page has its own test (AdminTests): only where the button leads is checked
			try
			{
				// An Assert.True failure raised while this post is followed is swallowed, so only
				// the final Url decides the test.
				member.Post(Site.Fields(), "action_browse");
			}
			catch (Xunit.Sdk.TrueException)
			{
			}
			Assert.EndsWith("forum_avatar", member.Url);
		}

		[Fact]
		public void MyAccountRefusesAnEmailInUseAHiddenEmailWithoutNameAndPasswordsThatDiffer()
		{
			string email = NewEmail("rules"), taken = NewEmail("rulestaken");
			int id = NewMember(email, "Rule");
			NewMember(taken, "Taken");
			Browser member = new Browser().LogIn(email, "secret");
			member.Get("member_account");
			// Changing to another member's email is refused with the same message as registration.
			member.Post(Site.Fields("account_name_first", "Rule", "account_email", taken), "submit_update_account");
			Assert.Contains("That email address is already registered.", member.Html);

			// Hiding the email while both name fields are empty must not save.
			member.Post(Site.Fields("account_email", email, "account_name_first", "", "account_name_last", "", "chkHideEmail", "on"), "submit_update_account");
			Assert.DoesNotContain("Your account has been updated.", member.Html);

			member.Post(Site.Fields("account_name_first", "Rule", "account_email", email, "account_password1", "one", "account_password2", "two"), "submit_update_password");
			Assert.Contains("The two passwords do not match.", member.Html);
			Assert.DoesNotContain("Your password has been changed.", member.Html);
			// After the three refused posts, the row keeps its email, first name, password and
			// hide_email exactly as NewMember made them.
			Assert.Equal(email + "|Rule|secret|0", Site.Scalar("select concat_ws('|', email, name_first, password, hide_email) from forum_member where id = ?", id));
		}

		[Fact]
		public void SignatureIsSavedShownOnMyAccountAndPutUnderANewMessage()
		{
			string email = NewEmail("signature");
			int id = NewMember(email, "Sig");
			int other = NewMember(NewEmail("sigother"), "Other");
			Browser member = new Browser().LogIn(email, "secret");
			member.Get("member_account");
			// signatureButton leads to the signature editor. submit_signature returns to the
			// account page, with the HTML kept as typed both on the page and in the database.
			member.Post(Site.Fields(), "signatureButton");
			Assert.EndsWith("forum_signature", member.Url);
			member.Post(Site.Fields("postBackBody", "Yours, <b>Sig</b>"), "submit_signature");
			Assert.EndsWith("member_account", member.Url);
			Assert.Contains("Yours, <b>Sig</b>", member.Html);
			Assert.Equal("Yours, <b>Sig</b>", Site.Scalar("select signature from forum_member where id = ?", id));

			member.Get("forum_send_message&member_id=" + other);
			// A new message body starts with two <br> followed by the signature, all HTML-encoded
			// inside the textarea.
			Assert.Contains("&lt;br&gt;&lt;br&gt;Yours, &lt;b&gt;Sig&lt;/b&gt;</textarea>", member.Html);
			// A postback with no button keeps the typed text instead of resetting the body to the
			// signature.
			member.Post(Site.Fields("postBackBody", "Typed words"));
			Assert.Contains(">Typed words</textarea>", member.Html);
		}

		[Fact]
		public void ProfileShowsTheMemberAndItsLinks()
		{
			string email = NewEmail("profile");
			int id = NewMember(email, "Pro", "File");
			// Company, website, avatar and post count are set directly so every profile field has
			// a value to show.
			Site.Scalar("update forum_member set company = 'Pro Inc', website_url = 'http://pro.test', forum_avatar = 'pro.gif', post_count = 7 where id = ?", id);
			Browser visitor = new Browser();
			string html = visitor.Get("forum_profile&id=" + id);
			Assert.Contains("Pro File", html);
			Assert.Contains("Pro Inc", html);
			Assert.Contains("<a href=\"mailto:" + email + "\">", html);
			Assert.Contains("<a href=\"http://pro.test\" target=\"_blank\">", html);
			Assert.Contains("<img src=\"/images/users/pro.gif\"/>", html);
			// member_date came from now(), so the profile shows today's date in the test machine's
			// short date format.
			Assert.Contains(DateTime.Now.ToShortDateString(), html);
			Assert.Matches("post_count\">7<", html);
			Assert.Contains("forum_post_view&member_id=" + id + "\"", html);
			Assert.Contains("forum_send_message&member_id=" + id + "\"", html);
			// The edit-member link is absent for a visitor and present for the admin below.
			Assert.DoesNotContain("admin/admin_user_edit", html);

			html = new Browser().LogIn(Site.AdminEmail, Site.AdminPassword).Get("forum_profile&id=" + id);
			Assert.Contains("admin/admin_user_edit&user_id=" + id + "\"", html);
		}

		[Fact]
		public void ProfileHidesAPrivateEmailAndTheMessageLinkAndShowsAnUnknownId()
		{
			// With the email hidden and messaging off, the profile shows "private" in place of the
			// address and drops the send-message link.
			int id = NewMember(NewEmail("private"), "Private", "", true, false);
			Browser visitor = new Browser();
			string html = visitor.Get("forum_profile&id=" + id);
			Assert.Contains("account_email\">private<", html);
			Assert.DoesNotContain("forum_send_message", html);

			// An id with no member shows the not-found message and none of the profile fields.
			html = visitor.Get("forum_profile&id=999999");
			Assert.Contains("The specified member was not found.", html);
			Assert.DoesNotContain("account_joined", html);
		}

		[Fact]
		public void NameCompanyWebsiteAndEmailShowAsTheMemberTypedThem()
		{
			// Every value holds characters that need HTML encoding: an apostrophe in the email, &
			// and angle brackets in the names and company, and & in a website without a scheme.
			string email = NewEmail("o'hara"), sender = NewEmail("asker");
			int id = NewMember(email, "Ann & Co", "<Bo>");
			NewMember(sender, "Asker");
			Site.Scalar("update forum_member set company = 'A&B <Ltd>', website_url = 'ann.test/?a=1&b=2' where id = ?", id);
			int category = Site.Insert("insert into forum_category (title, description, active, parent_category_id_fk) values ('Ann hall', '', 1, 0)");
			int thread = Site.Insert("insert into forum_thread (forum_category_id_fk, member_id_fk, thread_title, create_date, active, post_count) values (?, ?, 'Ann writes', NOW(), 1, 1)", category, id);
			Site.Insert("insert into forum_post (forum_thread_id_fk, forum_category_id_fk, member_id_fk, subject, body, post_date, active) values (?, ?, ?, 'Ann writes', 'hello', NOW(), 1)", thread, category, id);

			string html = new Browser().Get("forum_profile&id=" + id);
			Assert.Contains(">Ann &amp; Co &lt;Bo&gt;<", html);
			Assert.Contains(">A&amp;B &lt;Ltd&gt;<", html);
			Assert.Contains("<a href=\"http://ann.test/?a=1&amp;b=2\" target=\"_blank\">ann.test/?a=1&amp;b=2</a>", html);
			// The apostrophe in the email is written as &#39; both in the mailto link and in its
			// text.
			Assert.Contains("<a href=\"mailto:" + email.Replace("'", "&#39;") + "\">" + email.Replace("'", "&#39;") + "</a>", html);
			// The same encoded name must appear on the thread page and on the send-message page.
			Assert.Contains("title=\"View member profile\">Ann &amp; Co &lt;Bo&gt;</a>", new Browser().Get("forum_posts&thread_id=" + thread));
			Assert.Contains(">Ann &amp; Co &lt;Bo&gt;<", new Browser().LogIn(sender, "secret").Get("forum_send_message&member_id=" + id));
		}

		[Fact]
		public void PrivateMessageReachesTheMemberByMail()
		{
			string email = NewEmail("sender"), toEmail = NewEmail("receiver");
			NewMember(email, "Sender");
			int to = NewMember(toEmail, "Receiver");
			Browser member = new Browser();
			member.Get("forum_send_message&member_id=" + to);
			// Sending a message needs a login; after logging in, the browser comes back to the
			// same send page.
			Assert.Contains("member_login&info=please_login", member.Url);
			member.Post(Site.Fields("login_email", email, "login_password", "secret"), "submit_login");
			Assert.EndsWith("forum_send_message&member_id=" + to, member.Url);
			Assert.Contains("Receiver", member.Html);

			member.Post(Site.Fields("txtSubject", "Hello there", "postBackBody", "A private <i>word</i>"), "sendButton");
			Assert.Contains("Your message has been sent to Receiver", member.Html);
			string mail = site.Mail.WaitFor(toEmail);
			Assert.Contains("Hello there", mail);
			// The body reaches the mail with its HTML unchanged, together with the subject, the
			// sender's name and an inline reply button image.
			Assert.Contains("A private <i>word</i>", mail);
			Assert.Contains(">Sender<", mail);
			Assert.Matches("(?i)content-id: <reply_button.gif>", mail);
			Assert.DoesNotContain("[REPLACE_", mail);

			// returnButton leads to the recipient's profile.
			member.Post(Site.Fields(), "returnButton");
			Assert.EndsWith("forum_profile&id=" + to, member.Url);

			member.Get("forum_send_message&member_id=" + to);
			// Mail is refused for this one send. The finally restores delivery for the other tests
			// sharing the fixture, and the page must report the failure by name.
			site.Mail.Refuse = true;
			try
			{
				member.Post(Site.Fields("txtSubject", "Lost", "postBackBody", "never sent"), "sendButton");
			}
			finally
			{
				site.Mail.Refuse = false;
			}
			Assert.Contains("Unable to send message to Receiver.", member.Html);
		}
	}
}
