using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Forum.Tests
{
	// Administration and moderation: category order and removal, new category, edit thread, moderation,
	// category permissions, members, edit member, web log, avatars.
	[Collection("site")]
	public class AdminTests
	{
		private readonly Site site;

		public AdminTests(Site site)
		{
			this.site = site;
		}

		private static string Email(string name)
		{
			return name.ToLower() + "@admin.test";
		}

		/// <summary>
		/// Inserts an active member whose password is stored as plain 'pw'. Callers use the
		/// returned value as the member's ID.
		/// </summary>
		private static int Member(string name, string company = "", bool team = false)
		{
			return Site.Insert("insert into forum_member (name_first, email, company, password, active, member_date, GUID, team_member) values (?, ?, ?, 'pw', 1, NOW(), UUID(), ?)",
				name, Email(name), company, team);
		}

		/// <summary>
		/// Parent 0 makes a top-level category. The top-level categories in these tests each get
		/// their own display_order, from 90 to 96.
		/// </summary>
		private static int Category(string title, int parent = 0, int order = 0, bool moderated = false, bool isPrivate = false)
		{
			return Site.Insert("insert into forum_category (title, description, active, parent_category_id_fk, display_order, is_moderated, is_private) values (?, '', 1, ?, ?, ?, ?)",
				title, parent, order, moderated, isPrivate);
		}

		/// <summary>
		/// post_count is stored as given and is not worked out from the posts. Tests pass the
		/// number of posts they add to the thread.
		/// </summary>
		private static int Thread(int category, int member, string title, bool pending, int posts = 0)
		{
			return Site.Insert("insert into forum_thread (forum_category_id_fk, member_id_fk, thread_title, create_date, active, pending, post_count) values (?, ?, ?, NOW(), 1, ?, ?)",
				category, member, title, pending, posts);
		}

		private static int Post(int thread, int category, int member, string subject, bool pending)
		{
			return Site.Insert("insert into forum_post (forum_thread_id_fk, forum_category_id_fk, member_id_fk, subject, body, post_date, active, pending) values (?, ?, ?, ?, 'body', NOW(), 1, ?)",
				thread, category, member, subject, pending);
		}

		private static void Group(int category, int member, bool admin, bool moderator)
		{
			Site.Insert("insert into forum_group (CategoryId, MemberId, IsAdmin, IsModerator) values (?, ?, ?, ?)", category, member, admin, moderator);
		}

		/// <summary>
		/// Gives the result as a string, so counts compare as text such as "0".
		/// </summary>
		private static string Value(string sql, params object[] args)
		{
			return Convert.ToString(Site.Scalar(sql, args));
		}

		private static Browser Admin()
		{
			return new Browser().LogIn(Site.AdminEmail, Site.AdminPassword);
		}

		private static Browser As(string name)
		{
			return new Browser().LogIn(Email(name), "pw");
		}


		[Fact]
		public void CategoriesMoveAndAreDeletedFromTheHomePageByAdminsOnly()
		{
			int p = Category("Adm order parent", 0, 90);
			int a = Category("Adm A", p, 0), b = Category("Adm B", p, 1), c = Category("Adm C", p, 2);
			// The child IDs as a comma list in display order, e.g. "12,13,14" for a, b, c.
			Func<string> order = () => Value("select group_concat(ID order by display_order) from forum_category where parent_category_id_fk = ?", p);
			Browser admin = Admin();
			Assert.Contains("forum&action=move_up&categoryid=" + p + "&token=", admin.Get("forum"));
			// The token is read after the admin's forum page has loaded. Every move and delete
			// link below must carry it.
			string token = "&token=" + admin.Token();
			Browser visitor = new Browser();
			Assert.DoesNotContain("action=move_up", visitor.Get("forum"));
			// A visitor gets no move links, and sending the URL by hand leaves the order as it
			// was.
			visitor.Get("forum&action=move_up&categoryid=" + b);
			Assert.Equal(a + "," + b + "," + c, order());

			// a link without the session's token (not one of the forum's pages) moves nothing
			admin.Get("forum&action=move_up&categoryid=" + b);
			Assert.Equal(a + "," + b + "," + c, order());

			// the first can't go up nor the last down; the others swap places with their neighbour
			admin.Get("forum&action=move_up&categoryid=" + a + token);
			// A move that cannot happen still ends back on the forum page.
			Assert.EndsWith("mg_forum_control=forum", admin.Url);
			admin.Get("forum&action=move_down&categoryid=" + c + token);
			Assert.Equal(a + "," + b + "," + c, order());
			admin.Get("forum&action=move_up&categoryid=" + c + token);
			Assert.Equal(a + "," + c + "," + b, order());
			admin.Get("forum&action=move_down&categoryid=" + a + token);
			Assert.Equal(c + "," + a + "," + b, order());

			// recursive=true takes the category's threads and posts with it, false leaves them
			int m = Member("AdmPoster");
			// Each thread's post_count of 1 matches the single post added to it below.
			int tb = Thread(b, m, "Adm thread in B", false, 1), tc = Thread(c, m, "Adm thread in C", false, 1);
			Post(tb, b, m, "in B", false);
			Post(tc, c, m, "in C", false);
			admin.Get("forum&action=delete&categoryid=" + b + "&recursive=true" + token);
			admin.Get("forum&action=delete&categoryid=" + c + "&recursive=false" + token);
			// Both deleted categories leave the list. B's thread and posts are gone, but C's
			// thread stays because recursive was false.
			Assert.Equal(a.ToString(), order());
			Assert.Equal("0", Value("select count(*) from forum_post where forum_thread_id_fk = ?", tb));
			Assert.Equal("0", Value("select count(*) from forum_thread where ID = ?", tb));
			Assert.Equal("1", Value("select count(*) from forum_thread where ID = ?", tc));

			// the thread left behind is deleted from its category's page, opened before the category went
			admin.Get("forum_threads&category_id=" + c + "&action=delete_thread&threadid=" + tc + "&recursive=true" + token);
			Assert.Equal("0", Value("select count(*) from forum_thread where ID = ?", tc));
		}

		[Fact]
		public void CategoryPageMovesAndDeletesThreadsWithTheirCounts()
		{
			int from = Category("Adm from"), to = Category("Adm to");
			int m = Member("AdmMover");
			int t = Thread(from, m, "Adm moving thread", false, 2), gone = Thread(from, m, "Adm deleted thread", false, 1);
			Post(t, from, m, "one", false);
			Post(t, from, m, "two", false);
			Post(gone, from, m, "three", false);
			// The inserts above leave the category counts alone, so they are set here to match: 2
			// threads and 3 posts.
			Site.Scalar("update forum_category set thread_count = 2, post_count = 3 where ID = ?", from);
			Browser admin = Admin();
			admin.Get("forum_threads&category_id=" + from);
			string token = "&token=" + admin.Token();
			admin.Get("forum_threads&category_id=" + from + "&action=move_thread&threadid=" + t + "&categoryid=" + to + token);
			Assert.EndsWith("forum_threads&category_id=" + from, admin.Url);
			Assert.Equal(to.ToString(), Value("select forum_category_id_fk from forum_thread where ID = ?", t));
			// The moved thread takes its 2 posts along. "from" drops to 1 thread and 1 post, and
			// "to" rises from 0 0 to 1 thread and 2 posts.
			Assert.Equal("1 1", Value("select concat(thread_count, ' ', post_count) from forum_category where ID = ?", from));
			Assert.Equal("1 2", Value("select concat(thread_count, ' ', post_count) from forum_category where ID = ?", to));
			admin.Get("forum_threads&category_id=" + from + "&action=delete_thread&threadid=" + gone + "&recursive=true" + token);
			Assert.Equal("0", Value("select count(*) from forum_post where forum_thread_id_fk = ?", gone));
			Assert.Equal("0 0", Value("select concat(thread_count, ' ', post_count) from forum_category where ID = ?", from));
		}

		[Fact]
		public void NewCategoryComesNextInOrderAndInheritsTheParentsGroup()
		{
			// This parent is both moderated and private, so with inherit on, every group row is
			// copied to the child.
			int p = Category("Adm new parent", 0, 91, true, true);
			Category("Adm older child", p, 0);
			int ga = Member("AdmGroupAdmin"), gm = Member("AdmGroupMod"), gu = Member("AdmGroupUser");
			Group(p, ga, true, false);
			Group(p, gm, false, true);
			Group(p, gu, false, false);
			Browser admin = Admin();
			admin.Get("forum_new_category&category_id=" + p);
			admin.Post(Site.Fields("txtSubject", "Adm new child", "postBackBody", "A child <b>category</b>", "ModeratedCheckBox", "on",
				"PrivateCheckBox", "on", "InheritCheckBox", "on"));
			string id = Value("select ID from forum_category where title = 'Adm new child'");
			Assert.EndsWith("forum_threads&category_id=" + id, admin.Url);
			// display_order is 1 because the older child holds 0. The description keeps its HTML
			// as typed.
			Assert.Equal(p + " 1 1 1 0 A child <b>category</b>", Value("select concat(parent_category_id_fk, ' ', display_order, ' ', is_moderated, ' ', is_private, ' ', locked, ' ', description) from forum_category where ID = ?", id));
			Assert.Equal(ga + ":1:0," + gm + ":0:1," + gu + ":0:0", Value("select group_concat(concat(MemberId, ':', IsAdmin, ':', IsModerator) order by MemberId) from forum_group where CategoryId = ?", id));

			// without inherit, or under a parent that is neither moderated nor private, only what applies is copied
			int q = Category("Adm open parent", 0, 92);
			Group(q, ga, true, false);
			Group(q, gm, false, true);
			admin.Get("forum_new_category&category_id=" + q);
			admin.Post(Site.Fields("txtSubject", "Adm open child", "ModeratedCheckBox", "on", "InheritCheckBox", "on"));
			// The parent is neither moderated nor private, so only the group admin row is copied.
			// This holds even though the child itself is moderated.
			Assert.Equal(ga.ToString(), Value("select group_concat(MemberId) from forum_group where CategoryId = (select ID from forum_category where title = 'Adm open child')"));
			admin.Get("forum_new_category&category_id=" + p);
			// With no inherit box posted, no group rows are copied, even from the moderated,
			// private parent.
			admin.Post(Site.Fields("txtSubject", "Adm lone child"));
			Assert.Equal("0", Value("select count(*) from forum_group where CategoryId = (select ID from forum_category where title = 'Adm lone child')"));
		}

		[Fact]
		public void EditThreadChangesTheTitleAndGoesBackToTheCategory()
		{
			int c = Category("Adm edit thread category");
			int t = Thread(c, Member("AdmTitler"), "Adm old title", false);
			Browser admin = Admin();
			admin.Get("forum_threads&category_id=" + c);
			Assert.Contains("Adm old title", admin.Get("forum_edit_thread&thread_id=" + t));
			// The surrounding spaces are trimmed before the title is stored.
			admin.Post(Site.Fields("txtSubject", " Adm new title "));
			Assert.EndsWith("forum_threads&category_id=" + c, admin.Url);
			Assert.Equal("Adm new title", Value("select thread_title from forum_thread where ID = ?", t));
		}

		[Fact]
		public void ModeratorsApproveAndRejectPendingPostsWithCountsAndMail()
		{
			int c = Category("Adm moderated", 0, 93, true);
			int author = Member("AdmAuthor"), mod = Member("AdmModerator");
			Group(c, mod, false, true);
			int live = Thread(c, author, "Adm live thread", false, 1);
			Post(live, c, author, "Adm live thread", false);
			int reply = Post(live, c, author, "Adm pending reply", true);
			int fresh = Thread(c, author, "Adm pending thread", true);
			int first = Post(fresh, c, author, "Adm pending thread", true);
			int badReply = Post(live, c, author, "Adm bad reply", true);
			int badThread = Thread(c, author, "Adm bad thread", true);
			int badFirst = Post(badThread, c, author, "Adm bad thread", true);
			// The category counts only the live thread and its one approved post; pending posts
			// are not counted yet.
			Site.Scalar("update forum_category set thread_count = 1, post_count = 1 where ID = ?", c);

			Browser moderator = As("AdmModerator");
			string html = moderator.Get("forum_moderate_posts&category_id=" + c);
			Assert.Contains("Posts are waiting for approval", html);
			Assert.Contains("javascript:approvePost(" + reply + ")", html);
			Assert.Contains("javascript:removePost(" + badFirst + ")", html);
			Assert.Contains("editThreadTitle(" + first + ",\"Adm pending thread\")", html);
			Assert.Contains("function removePost(", html);

			moderator.Post(Site.Fields("action", "approve", "postid", reply.ToString(), "note", ""));
			Assert.Contains("Your Post Has Been Approved", site.Mail.WaitFor(Email("AdmAuthor")));
			Assert.Equal("0", Value("select pending + 0 from forum_post where ID = ?", reply));
			// The thread's count rises to 2 and its last post becomes the approved reply.
			Assert.Equal("2 " + reply, Value("select concat(post_count, ' ', last_forum_post_id_fk) from forum_thread where ID = ?", live));
			Assert.Equal("1 2", Value("select concat(thread_count, ' ', post_count) from forum_category where ID = ?", c));
			// The author's count only moves on approval, because the posts were inserted with no
			// count change.
			Assert.Equal("1", Value("select post_count from forum_member where ID = ?", author));
			// the same approval sent again (the page refreshed) counts nothing twice
			moderator.Post(Site.Fields("action", "approve", "postid", reply.ToString(), "note", ""));
			Assert.Equal("2 " + reply, Value("select concat(post_count, ' ', last_forum_post_id_fk) from forum_thread where ID = ?", live));
			Assert.Equal("1 2", Value("select concat(thread_count, ' ', post_count) from forum_category where ID = ?", c));
			Assert.Equal("1", Value("select post_count from forum_member where ID = ?", author));

			// The title is renamed while the first post is still pending, so the approved thread
			// carries the new title.
			moderator.Post(Site.Fields("action", "edit_thread_title", "postid", first.ToString(), "note", "Adm renamed thread"));
			moderator.Post(Site.Fields("action", "approve", "postid", first.ToString(), "note", ""));
			site.Mail.WaitFor(Email("AdmAuthor"));
			// Approving the first post makes the thread live. The category goes from 1 thread and
			// 2 posts to 2 threads and 3 posts.
			Assert.Equal("0 1 Adm renamed thread", Value("select concat(pending, ' ', post_count, ' ', thread_title) from forum_thread where ID = ?", fresh));
			Assert.Equal("2 3", Value("select concat(thread_count, ' ', post_count) from forum_category where ID = ?", c));

			moderator.Post(Site.Fields("action", "reject", "postid", badReply.ToString(), "note", "Adm off topic"));
			Assert.Contains("Adm off topic", site.Mail.WaitFor(Email("AdmAuthor")));
			moderator.Post(Site.Fields("action", "reject", "postid", badFirst.ToString(), "note", "Adm duplicate"));
			Assert.Contains("Adm duplicate", site.Mail.WaitFor(Email("AdmAuthor")));
			// Rejected posts are deleted. A thread whose only post was rejected goes with it, and
			// the category counts stay at 2 and 3.
			Assert.Equal("0", Value("select count(*) from forum_post where ID in (?, ?)", badReply, badFirst));
			Assert.Equal("0", Value("select count(*) from forum_thread where ID = ?", badThread));
			Assert.Equal("2 3", Value("select concat(thread_count, ' ', post_count) from forum_category where ID = ?", c));
			Assert.Contains(">0</span>", moderator.Html);
			Assert.DoesNotContain("Posts are waiting for approval", moderator.Get("forum_moderate_posts&category_id=" + c));
		}

		[Fact]
		public void PendingThreadTitlesShowToTheModeratorAsTyped()
		{
			int c = Category("Adm quoting", 0, 96, true);
			int author = Member("AdmQuoter");
			int t = Thread(c, author, "Adm \"best\" tools & tips", true);
			int first = Post(t, c, author, "Adm \"best\" tools & tips", true);
			string html = Admin().Get("forum_moderate_posts&category_id=" + c);
			// Inside the script string, a quote shows as \&quot; and & shows as &amp;. In the link
			// and the bold title, the same text is only HTML-encoded.
			Assert.Contains("editThreadTitle(" + first + ",\"Adm \\&quot;best\\&quot; tools &amp; tips\")", html);
			Assert.Contains(">Adm &quot;best&quot; tools &amp; tips</a>", html);
			Assert.Contains("<b>Adm &quot;best&quot; tools &amp; tips</b>", html);
		}

		[Fact]
		public void CategoryPermissionsAddChangeAndRemoveGroupMembers()
		{
			int c = Category("Adm private", 0, 94, false, true);
			Thread(c, 1, "Adm secret thread", false);
			int t = Member("AdmTeam", "", true);
			Browser admin = Admin();
			string html = admin.Get("forum_category_admin&category_id=" + c);
			// The checkbox renders without "checked" before the member is added and with it
			// afterwards.
			Assert.Contains("id=\"member_" + t + "\" onclick=\"updateUser(" + t + ")\" >", html);
			Assert.Contains("function updateUser(", html);

			// group_member true with both flags false adds a plain row (0 0), which is enough for
			// the team member to see the private category's thread.
			admin.Post(Site.Fields("user_id", t.ToString(), "admin", "false", "moderator", "false", "group_member", "true"));
			Assert.Equal("0 0", Value("select concat(IsAdmin, ' ', IsModerator) from forum_group where CategoryId = ? and MemberId = ?", c, t));
			Assert.Contains("id=\"member_" + t + "\" onclick=\"updateUser(" + t + ")\" checked>", admin.Html);
			Assert.Contains("Adm secret thread", As("AdmTeam").Get("forum_threads&category_id=" + c));

			admin.Post(Site.Fields("user_id", t.ToString(), "admin", "false", "moderator", "true", "group_member", "true"));
			Assert.Equal("0 1", Value("select concat(IsAdmin, ' ', IsModerator) from forum_group where CategoryId = ? and MemberId = ?", c, t));
			Assert.Contains("1 moderator(s)", admin.Html);
			// group_member false removes the row whatever the other flags say.
			admin.Post(Site.Fields("user_id", t.ToString(), "admin", "false", "moderator", "false", "group_member", "false"));
			Assert.Equal("0", Value("select count(*) from forum_group where CategoryId = ? and MemberId = ?", c, t));
		}

		[Fact]
		public void MembersAreSearchedSortedAndChanged()
		{
			// "Quillon" also matches "Quillonia" by first name, which the OR search below shows.
			// AND therefore keeps only the member who matches both name and company.
			int both = Member("Quillon", "Quillcorp"), name = Member("Quillonia", "Elsewhere"), company = Member("Brannock", "Quillcorp");
			Browser admin = Admin();
			admin.Get("admin/admin_users");
			string html = admin.Post(Site.Fields("firstNameSearchTextBox", "Quillon", "companyTextBox", "Quillcorp", "conditionButtonList", "AND"), "action_search");
			Func<int, string> row = id => "admin_user_edit&user_id=" + id + "\"";
			Assert.Contains(row(both), html);
			Assert.DoesNotContain(row(name), html);
			Assert.DoesNotContain(row(company), html);
			html = admin.Post(Site.Fields("firstNameSearchTextBox", "Quillon", "companyTextBox", "Quillcorp", "conditionButtonList", "OR"), "action_search");
			Assert.Contains(row(both), html);
			Assert.Contains(row(name), html);
			Assert.Contains(row(company), html);
			// Member 1 appears in the results only once scopeCheckBox is on (see below). The part
			// after "Logged In Members" is left out of this check.
			Assert.DoesNotContain(row(1), html.Substring(0, html.IndexOf("Logged In Members")));

			// sorting by company, then the other way
			string sort = Regex.Match(html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\">Company<").Groups[1].Value;
			html = admin.Post(Site.Fields("__EVENTTARGET", sort));
			Assert.True(html.IndexOf(row(name)) < html.IndexOf(row(company)));
			html = admin.Post(Site.Fields("__EVENTTARGET", sort));
			Assert.True(html.IndexOf(row(name)) > html.IndexOf(row(company)));

			html = admin.Post(Site.Fields("scopeCheckBox", "on"), "action_search");
			Assert.Contains(row(1), html.Substring(0, html.IndexOf("Logged In Members")));
			Assert.Contains("Administrator</a>", html.Substring(html.IndexOf("Logged In Members")));

			// Each action flips one flag. Making a member team member sets the avatar to
			// team_member.gif. Admin replaces it with forum_admin.gif, which survives dropping
			// team member. Dropping admin clears the avatar to "".
			admin.Post(Site.Fields("action", "user_active", "user_id", name.ToString()));
			admin.Post(Site.Fields("action", "user_team_member", "user_id", name.ToString()));
			Assert.Equal("0 1 0 team_member.gif", Value("select concat(active, ' ', team_member, ' ', admin, ' ', forum_avatar) from forum_member where ID = ?", name));
			admin.Post(Site.Fields("action", "user_admin", "user_id", name.ToString()));
			Assert.Equal("1 forum_admin.gif", Value("select concat(admin, ' ', forum_avatar) from forum_member where ID = ?", name));
			admin.Post(Site.Fields("action", "user_team_member", "user_id", name.ToString()));
			Assert.Equal("0 1 forum_admin.gif", Value("select concat(team_member, ' ', admin, ' ', forum_avatar) from forum_member where ID = ?", name));
			admin.Post(Site.Fields("action", "user_admin", "user_id", name.ToString()));
			Assert.Equal("0 ", Value("select concat(admin, ' ', forum_avatar) from forum_member where ID = ?", name));

			// A watch row is added so the delete can be seen removing the member's watches too.
			Site.Insert("insert into forum_watch (member_id_fk, forum_category_id_fk, forum_thread_id_fk) values (?, 1, 0)", company);
			html = admin.Post(Site.Fields("action", "user_delete", "user_id", company.ToString()));
			Assert.Equal("0", Value("select count(*) from forum_member where ID = ?", company));
			Assert.Equal("0", Value("select count(*) from forum_watch where member_id_fk = ?", company));
			Assert.DoesNotContain(row(company), html);
		}

		[Fact]
		public void EditUserChangesDetailsPasswordAndAvatar()
		{
			int u = Member("AdmEdited", "Old Co");
			Member("AdmTaken");
			Site.Scalar("update forum_member set forum_avatar = 'team_member.gif' where ID = ?", u);
			Browser admin = Admin();
			string page = "admin/admin_user_edit&user_id=" + u;
			// The edit page is fetched again before each post, so every button posts from a fresh
			// form.
			Func<string, string[], string> post = (button, fields) => { admin.Get(page); return admin.Post(Site.Fields(fields), button); };
			Assert.Contains("src=\"/images/users/team_member.gif\"", admin.Get(page));

			Assert.Contains("already used by another member", post("submit_update_account", new[] { "account_email", Email("AdmTaken") }));
			post("submit_update_account", new[] { "account_email", "admrenamed@admin.test", "account_name_first", "AdmRenamed", "account_company", "New Co" });
			Assert.Contains("The details have been updated.", admin.Html);
			Assert.Equal("admrenamed@admin.test AdmRenamed New Co", Value("select concat(email, ' ', name_first, ' ', company) from forum_member where ID = ?", u));

			Assert.Contains("The two passwords do not match.", post("submit_update_password", new[] { "account_password1", "secret1", "account_password2", "secret2" }));
			// A mismatch leaves the stored password as it was. Passwords are stored as typed.
			Assert.Equal("pw", Value("select password from forum_member where ID = ?", u));
			Assert.Contains("The password has been changed.", post("submit_update_password", new[] { "account_password1", "secret1", "account_password2", "secret1" }));
			Assert.Equal("secret1", Value("select password from forum_member where ID = ?", u));

			Assert.Contains("src=\"/images/none.gif\"", post("deleteAvatarButton", new string[0]));
			Assert.Equal("", Value("select forum_avatar from forum_member where ID = ?", u));
			post("action_browse", new string[0]);
			Assert.EndsWith("forum_avatar&user_id=" + u, admin.Url);
		}

		[Fact]
		public void WebLogShowsTestsAndClears()
		{
			Browser admin = Admin();
			admin.Get("admin/admin_webLog");
			Assert.Contains("LOG TEST by user Administrator", admin.Post(Site.Fields(), "action_test_log"));
			string html = admin.Post(Site.Fields(), "action_clear_log");
			Assert.Contains("LOG CLEARED by user Administrator", html);
			Assert.DoesNotContain("LOG TEST", html);
			Assert.Contains("<td>info</td>", html);
		}

		[Fact]
		public void AvatarsAreChosenFromTheGalleryOrUploadedAndMadeSmaller()
		{
			int u = Member("AdmAvatar");
			string adminAvatar = Value("select forum_avatar from forum_member where ID = 1");
			Browser member = As("AdmAvatar");
			string html = member.Get("forum_avatar");
			Assert.Contains("src=\"/images/avatars/avatar1.gif\"", html);
			Assert.Contains("function divClick(", html);
			Browser admin = Admin();
			html = admin.Get("forum_avatar");
			Assert.Contains("gotoFolder(&#39;images/avatars_admin&#39;,&#39;images/avatars_admin/staff&#39;)", html);
			Assert.Contains("src=\"/images/avatars_admin/staff/staff1.gif\"", admin.Get("forum_avatar&rif=images/avatars_admin&cif=images/avatars_admin/staff"));

			// the admin picks a gallery image for a member from Edit User: the member's avatar is named from images/users/
			admin.Get("admin/admin_user_edit&user_id=" + u);
			admin.Post(Site.Fields(), "action_browse");
			// The selected name is relative to images/users/, so the page shows
			// "/images/users/../avatars/avatar2.gif".
			admin.Post(Site.Fields("SelectedImageName", "../avatars/avatar2.gif"), "selectButton");
			Assert.EndsWith("admin/admin_user_edit&user_id=" + u, admin.Url);
			Assert.Contains("src=\"/images/users/../avatars/avatar2.gif\"", admin.Html);

			// an upload larger than 100x100 is saved smaller as a jpg under images/users/
			MemoryStream jpg = new MemoryStream();
			using (Bitmap b = new Bitmap(300, 150))
				b.Save(jpg, ImageFormat.Jpeg);
			admin.Post(Site.Fields(), "action_browse");
			html = admin.Post(Site.Fields(), "uploadButton", new Dictionary<string, byte[]> { { "UploadFile|me.jpg", jpg.ToArray() } });
			Assert.Contains("Uploaded Sucessfully", html);
			admin.Post(Site.Fields(), "selectButton");
			string file = Value("select forum_avatar from forum_member where ID = ?", u);
			Assert.Matches("^[0-9a-f-]{36}\\.jpg$", file);
			using (Image saved = Image.FromFile(Path.Combine(Site.WebRoot, "images", "users", file)))
				Assert.Equal("100x50", saved.Width + "x" + saved.Height);
			// An upload the admin makes for another member must not change member 1's avatar.
			Assert.Equal(adminAvatar, Value("select forum_avatar from forum_member where ID = 1"));

			// Both .txt and .bmp are refused, and the message lists the allowed types.
			Assert.Contains("Invalid file type", member.Post(Site.Fields(), "uploadButton", new Dictionary<string, byte[]> { { "UploadFile|me.txt", new byte[] { 65 } } }));
			Assert.Contains("jpg, JPG, jpeg", member.Post(Site.Fields(), "uploadButton", new Dictionary<string, byte[]> { { "UploadFile|me.bmp", new byte[] { 65 } } }));
		}

		[Fact]
		public void AdminPagesAreReachedOnlyByThoseTheyAreFor()
		{
			int c = Category("Adm guarded", 0, 95, true);
			int ga = Member("AdmGuardAdmin"), mod = Member("AdmGuardMod"), m = Member("AdmPlain");
			Group(c, ga, true, false);
			Group(c, mod, false, true);
			int t = Thread(c, m, "Adm guarded thread", false);
			string[] pages = { "forum_new_category&category_id=0", "forum_edit_thread&thread_id=" + t, "forum_moderate_posts&category_id=" + c,
				"forum_category_admin&category_id=" + c, "admin/admin_users", "admin/admin_user_edit&user_id=" + m, "admin/admin_webLog" };
			Browser admin = Admin();
			foreach (string page in pages)
			{
				admin.Get(page);
				Assert.DoesNotContain("please_login", admin.Url);
			}
			Dictionary<string, Browser> others = new Dictionary<string, Browser> {
				{ "visitor", new Browser() }, { "member", As("AdmPlain") }, { "group admin", As("AdmGuardAdmin") }, { "moderator", As("AdmGuardMod") } };
			foreach (KeyValuePair<string, Browser> who in others)
				foreach (string page in pages)
				{
					who.Value.Get(page);
					// Only the moderation page admits a group admin or a moderator. Every other
					// page, and every page for a visitor or a plain member, redirects to
					// please_login_admin.
					bool allowed = page.StartsWith("forum_moderate_posts") && (who.Key == "group admin" || who.Key == "moderator");
					Assert.True(allowed != who.Value.Url.EndsWith("member_login&info=please_login_admin"), who.Key + " on " + page + ": " + who.Value.Url);
				}
			// A visitor on the avatar page gets the ordinary login prompt, not the admin one.
			others["visitor"].Get("forum_avatar");
			Assert.EndsWith("member_login&info=please_login", others["visitor"].Url);
		}
	}
}
