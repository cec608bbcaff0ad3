/*
 * Exercises the forum's reading and posting pages through Browser sessions of visitors, members
 * and the admin. Helpers insert members, categories and seeded threads straight into the database,
 * and others drive the new-thread, reply and search forms. Results are checked both in the
 * rendered HTML and in the counters and rows read back with Site.Scalar. Every test creates its
 * own categories, titled and worded apart from the others, so one test's listing and search checks
 * are not met by another test's rows. Watch and moderation mails are read from the shared Site
 * fixture's Mail capture.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Forum.Tests
{
	// Reading and posting: category page, new thread, thread page, reply, attachments, a member's posts, search,
	// category watch and post edit. Creates fewer than 30 posts (the trial check counts the whole database).
	[Collection("site")]
	public class PostingTests
	{
		/// <summary>
		/// Fixture shared by the "site" collection; it is used here for its Mail capture.
		/// </summary>
		private readonly Site site;

		public PostingTests(Site site)
		{
			this.site = site;
		}

		// A member who logs in with password "pw"; the part of the email before @ is the first name.
		private static int Member(string email)
		{
			return Site.Insert("insert into forum_member (name_first, email, password, active, member_date, GUID) values (?, ?, 'pw', 1, NOW(), UUID())", email.Split('@')[0], email);
		}

		// flag: the column set to 1 besides active (locked, is_moderated, is_private).
		private static int Category(string title, int parent = 0, string flag = "display_order")
		{
			// flag is spliced into the column list and set to 1, so Category("Back room", 0,
			// "is_private") inserts is_private = 1. The default only sets display_order and adds
			// no restriction, and a parent of 0 makes a top-level category.
			return Site.Insert("insert into forum_category (title, description, active, parent_category_id_fk, " + flag + ") values (?, ?, 1, ?, 1)", title, "About " + title, parent);
		}

		// A thread with one post, straight into the database; gives the post's id.
		private static int Seed(int category, string subject, string body, int member = 1)
		{
			// The thread goes in first because the post needs its id. Its post_count starts at 1
			// for the one post, and the author defaults to member id 1.
			int thread = Site.Insert("insert into forum_thread (forum_category_id_fk, member_id_fk, thread_title, create_date, active, post_count) values (?, ?, ?, NOW(), 1, 1)", category, member, subject);
			return Site.Insert("insert into forum_post (forum_thread_id_fk, forum_category_id_fk, member_id_fk, subject, body, post_date, active) values (?, ?, ?, ?, ?, NOW(), 1)", thread, category, member, subject, body);
		}

		private static Browser LogIn(string email)
		{
			// The admin logs in with Site.AdminPassword, while every member made by Member uses
			// "pw".
			return new Browser().LogIn(email, email == Site.AdminEmail ? Site.AdminPassword : "pw");
		}

		private static string NewThread(Browser b, int category, string subject, string body, bool watch = false)
		{
			b.Get("forum_new_thread&category_id=" + category);
			// The action field names the submit step directly. chkAddWatch is added only when
			// watching, because an absent checkbox field reads as unticked.
			Dictionary<string, string> fields = new Dictionary<string, string> { { "action", "submit_thread" }, { "txtSubject", subject }, { "postBackBody", body } };
			if (watch)
				fields["chkAddWatch"] = "on";
			return b.Post(fields);
		}

		private static string Reply(Browser b, int post, string body)
		{
			// Loads the reply page first so the post goes back to it. The subject is left to the
			// page, which fills in RE: plus the original subject.
			b.Get("forum_new_post&post_id=" + post);
			return b.Post(new Dictionary<string, string> { { "action", "submit_post" }, { "postBackBody", body } });
		}

		private static string Search(Browser b, string words, string which = "rdoAnyWords")
		{
			b.Get("forum_search");
			// which picks the search mode: rdoAnyWords by default, or rdoAllWords to require every
			// word.
			return b.Post(new Dictionary<string, string> { { "txtSearchCriteria", words }, { "searchWords", which } }, "submit_search");
		}

		private static int PostId(string subject)
		{
			// max(ID) takes the newest post with that subject, which is the one just made even if
			// the subject was used before.
			return (int)Site.Scalar("select max(ID) from forum_post where subject = ?", subject);
		}

		private static int ThreadOf(int post)
		{
			return (int)Site.Scalar("select forum_thread_id_fk from forum_post where ID = ?", post);
		}

		// post count / thread count / last post of a category
		private static string Counts(int category)
		{
			// For example, "2/1/57" means two posts in one thread ending with post 57. ifnull
			// makes a category with no last post read "0/0/0".
			return (string)Site.Scalar("select concat(post_count, '/', thread_count, '/', ifnull(last_forum_post_id_fk, 0)) from forum_category where ID = ?", category);
		}

		private static string ThreadCounts(int thread)
		{
			// Post count and last post id of a thread, for example "1/57"; a thread with no last
			// post gives 0 after the slash.
			return (string)Site.Scalar("select concat(post_count, '/', ifnull(last_forum_post_id_fk, 0)) from forum_thread where ID = ?", thread);
		}

		private static void InOrder(string html, params string[] texts)
		{
			// Compares the first occurrence of each neighbouring pair. A missing text has IndexOf
			// -1, so a missing later text fails, while a missing earlier text passes when the
			// later one is present.
			for (int i = 1; i < texts.Length; i++)
				Assert.True(html.IndexOf(texts[i - 1]) < html.IndexOf(texts[i]), texts[i - 1] + " before " + texts[i]);
		}

		[Fact]
		public void CategoryPageListsSubcategoriesAndThreadsNewestFirstAndSortsByHeader()
		{
			int hall = Category("Sorting hall");
			Category("Sorting annex", hall);
			// age is read for the interval before 4 + age-- lowers it. Alpha is 3 minutes old with
			// 7 posts, Gamma 2 minutes with 6, and Beta 1 minute with 5, so newest first gives
			// Beta, Gamma, Alpha and only Alpha shows 7.
			int age = 3;
			foreach (string title in new[] { "Alpha talk", "Gamma talk", "Beta talk" })
				Site.Insert("insert into forum_thread (forum_category_id_fk, member_id_fk, thread_title, create_date, active, post_count) values (?, 1, ?, NOW() - INTERVAL ? MINUTE, 1, ?)", hall, title, age, 4 + age--);
			Browser visitor = new Browser();
			string html = visitor.Get("forum_threads&category_id=" + hall);
			Assert.Contains("Sorting annex", html);
			Assert.Contains("icon_thread.gif", html);
			Assert.Contains("<td>7</td>", html);
			InOrder(html, "Beta talk", "Gamma talk", "Alpha talk");
			// Pulls the postback target of the Thread column header out of its __doPostBack call,
			// where the quotes appear as &#39;. Posting it as __EVENTTARGET sorts by title,
			// ascending on the first click and descending on the second.
			string header = Regex.Match(html, "__doPostBack\\(&#39;([^&]*dgThd[^&]*)&#39;,&#39;&#39;\\)\">Thread<").Groups[1].Value;
			InOrder(visitor.Post(new Dictionary<string, string> { { "__EVENTTARGET", header } }), "Alpha talk", "Beta talk", "Gamma talk");
			InOrder(visitor.Post(new Dictionary<string, string> { { "__EVENTTARGET", header } }), "Gamma talk", "Beta talk", "Alpha talk");
		}

		[Fact]
		public void CategorySearchBoxNarrowsThreadsLeavingOutCommonWords()
		{
			int hall = Category("Grazing hall");
			Seed(hall, "Llama thread", "a llama grazing");
			Seed(hall, "Alpaca thread", "an alpaca resting");
			Browser visitor = new Browser();
			visitor.Get("forum_threads&category_id=" + hall);
			// "the" is dropped as a common word and LLAMA matches llama regardless of case, which
			// leaves only the llama thread. A search made only of common words filters nothing.
			string html = visitor.Post(new Dictionary<string, string> { { "search_text", "the LLAMA" } }, "action_search");
			Assert.Contains("Llama thread", html);
			Assert.DoesNotContain("Alpaca thread", html);
			html = visitor.Post(new Dictionary<string, string> { { "search_text", "the" } }, "action_search");
			Assert.Contains("Llama thread", html);
			Assert.Contains("Alpaca thread", html);
		}

		[Fact]
		public void CategoryPageShowsWhatEachRoleMaySee()
		{
			int closed = Category("Back room", 0, "is_private");
			int locked = Category("Archive hall", 0, "locked");
			int member = Member("roles@posting.test");
			// A private category is closed to visitors, and to members outside it, until a
			// forum_group row adds the member.
			Assert.Contains("only its members may view it", new Browser().Get("forum_threads&category_id=" + closed));
			Browser m = LogIn("roles@posting.test");
			Assert.Contains("only its members may view it", m.Get("forum_threads&category_id=" + closed));
			Site.Insert("insert into forum_group (CategoryId, MemberId) values (?, ?)", closed, member);
			Assert.DoesNotContain("only its members may view it", m.Get("forum_threads&category_id=" + closed));
			Assert.Contains("forum_watch&category_id=" + closed, m.Html);
			// A plain member gets the watch link but neither the new-category button nor the
			// moderate button.
			Assert.DoesNotContain("new_category_button.gif", m.Html);
			Assert.DoesNotContain("moderate_posts_button.gif", m.Html);

			// In a locked category a member sees the lock icon and no new-thread link. The admin
			// still gets that link along with the other admin tools.
			string html = m.Get("forum_threads&category_id=" + locked);
			Assert.Contains("icon_locked.gif", html);
			Assert.DoesNotContain("forum_new_thread", html);
			html = LogIn(Site.AdminEmail).Get("forum_threads&category_id=" + locked);
			Assert.Contains("forum_new_thread&category_id=" + locked, html);
			Assert.Contains("forum_new_category&category_id=" + locked, html);
			Assert.Contains("manage_members_button.gif", html);
			Assert.Contains("forum_moderate_posts&category_id=" + locked, html);
		}

		[Fact]
		public void NewThreadIsPostedWithItsAttachmentAndWatch()
		{
			int hall = Category("Poster hall");
			int poster = Member("poster@posting.test");
			Site.Scalar("update forum_member set signature = 'Poster signs off' where ID = ?", poster);
			Browser b = new Browser();
			b.Get("forum_new_thread&category_id=" + hall);
			Assert.Contains("member_login&info=please_login", b.Url);
			b.LogIn("poster@posting.test", "pw").Get("forum_new_thread&category_id=" + hall);
			Assert.Contains("Poster signs off</textarea>", b.Html);
			// Each file key names the form field and the file name, split by '|', and the null
			// button leaves the action field to drive the step. Two files are attached and one is
			// deleted, so only the kept one must reach the posted thread.
			b.Post(new Dictionary<string, string> { { "action", "attach_file" } }, null, new Dictionary<string, byte[]> { { "UploadFile|keep.txt", Encoding.ASCII.GetBytes("kept") } });
			b.Post(new Dictionary<string, string> { { "action", "attach_file" } }, null, new Dictionary<string, byte[]> { { "UploadFile|drop.txt", Encoding.ASCII.GetBytes("dropped") } });
			Assert.Contains("forumPlainText\">drop.txt", b.Html);
			Assert.DoesNotContain("forumPlainText\">drop.txt", b.Post(new Dictionary<string, string> { { "action", "delete_attachment" }, { "fileName", "drop.txt" } }));
			// Submitting lands on the new thread, which shows the body, the download link of the
			// kept file and the watch started by chkAddWatch. The apostrophe in the subject is
			// encoded on the category page.
			string html = b.Post(new Dictionary<string, string> { { "action", "submit_thread" }, { "txtSubject", "Poster's first" }, { "postBackBody", "Poster body" }, { "chkAddWatch", "on" } });
			Assert.Contains("forum_posts&thread_id=", b.Url);
			Assert.Contains("Poster body", html);
			Assert.Contains("dl.aspx?dlFileName=", html);
			Assert.Contains("keep.txt", html);
			Assert.DoesNotContain("drop.txt", html);
			Assert.Contains("You are watching this thread", html);
			Assert.Contains("Poster&#39;s first", new Browser().Get("forum_threads&category_id=" + hall));
		}

		[Fact]
		public void AttachmentsStayWithinTheirNumberAndSize()
		{
			int hall = Category("Upload hall");
			Member("uploader@posting.test");
			Browser b = LogIn("uploader@posting.test");
			b.Get("forum_new_thread&category_id=" + hall);
			// Three attachments fill the post, so the fourth is refused with the limit message.
			for (int i = 1; i <= 3; i++)
				b.Post(new Dictionary<string, string> { { "action", "attach_file" } }, null, new Dictionary<string, byte[]> { { "UploadFile|f" + i + ".txt", new byte[] { 1 } } });
			string html = b.Post(new Dictionary<string, string> { { "action", "attach_file" } }, null, new Dictionary<string, byte[]> { { "UploadFile|f4.txt", new byte[] { 1 } } });
			Assert.Contains("forumPlainText\">f3.txt", html);
			Assert.Contains("You are limited to 3 attachments per post.", html);
			Assert.DoesNotContain("forumPlainText\">f4.txt", html);
			// Deleting f1 frees a slot, so the refusal of big.txt, at 2,000,001 bytes, comes from
			// its size and not from the count.
			b.Post(new Dictionary<string, string> { { "action", "delete_attachment" }, { "fileName", "f1.txt" } });
			html = b.Post(new Dictionary<string, string> { { "action", "attach_file" } }, null, new Dictionary<string, byte[]> { { "UploadFile|big.txt", new byte[2000001] } });
			Assert.Contains("File exceeds the allowed size", html);
			Assert.DoesNotContain("forumPlainText\">big.txt", html);
		}

		[Fact]
		public void AttachmentDownloadsUnderItsOriginalName()
		{
			int post = Seed(Category("Download hall"), "Shared notes", "see the file");
			// The stored name is the post id, '_' and the original name. The thread page must show
			// the original name and link to the full stored one.
			File.WriteAllText(Path.Combine(Site.WebRoot, "attachments", post + "_notes.txt"), "shared notes");
			string html = new Browser().Get("forum_posts&thread_id=" + ThreadOf(post));
			Assert.Contains("notes.txt</a>", html);
			Assert.Contains("href=/dl.aspx?dlFileName=" + post + "_notes.txt>", html);
			// Fetched with a plain HttpClient outside any Browser session. Content-Disposition
			// must give back the name without the post-id prefix.
			HttpResponseMessage file = new HttpClient().GetAsync("http://127.0.0.1:8080/dl.aspx?dlFileName=" + post + "_notes.txt").Result;
			Assert.Equal("shared notes", file.Content.ReadAsStringAsync().Result);
			Assert.Equal("attachment; filename=notes.txt", string.Join("", file.Content.Headers.GetValues("Content-disposition")));
		}

		[Fact]
		public void ThreadPageShowsPostsOrdersThemAndLetsTheirAuthorsDelete()
		{
			int hall = Category("Reading hall");
			int opener = Member("opener@posting.test");
			int answerer = Member("answerer@posting.test");
			Browser a = LogIn("opener@posting.test");
			NewThread(a, hall, "Reading topic", "Opening words");
			int first = PostId("Reading topic");
			Browser b = LogIn("answerer@posting.test");
			Reply(b, first, "Answering words");
			int reply = PostId("RE: Reading topic");
			string html = a.Get("forum_posts&thread_id=" + ThreadOf(first));
			// Each post links to its author's profile, and the opener sees a remove link for their
			// own post but not for the reply.
			Assert.Contains("forum_profile&id=" + opener, html);
			Assert.Contains("forum_profile&id=" + answerer, html);
			Assert.Contains("Joined: ", html);
			InOrder(html, "Opening words", "Answering words");
			Assert.Contains("removePost(" + first + ")", html);
			Assert.DoesNotContain("removePost(" + reply + ")", html);
			// ddl_order "new" reverses the order, putting the newest post first.
			InOrder(a.Post(new Dictionary<string, string> { { "ddl_order", "new" } }), "Answering words", "Opening words");

			// Deleting needs the post's author and that author's token. The opener's token can't
			// remove the reply, the answerer without a token can't either, and the answerer with
			// their own token does.
			string delete = "forum_posts&thread_id=" + ThreadOf(first) + "&action=delete&postid=" + reply + "&token=";
			Assert.Contains("Answering words", a.Get(delete + a.Token()));
			Assert.Contains("Answering words", b.Get(delete));
			Assert.DoesNotContain("Answering words", b.Get(delete + b.Token()));

			int closed = Category("Reading back room", 0, "is_private");
			// Moving the thread into a private category hides it from the answerer, who is not in
			// that category's group.
			Site.Scalar("update forum_thread set forum_category_id_fk = ? where ID = ?", closed, ThreadOf(first));
			html = b.Get("forum_posts&thread_id=" + ThreadOf(first));
			Assert.Contains("You are not authorized to view this Post.", html);
			Assert.DoesNotContain("Opening words", html);
		}

		[Fact]
		public void ReplyQuotesThePostGoesBackToTheThreadAndMailsItsWatchers()
		{
			int hall = Category("Reply hall");
			Member("asker@posting.test");
			Member("replier@posting.test");
			NewThread(LogIn("asker@posting.test"), hall, "Reply topic", "Asking words", true);
			int first = PostId("Reply topic");
			Browser b = LogIn("replier@posting.test");
			string html = b.Get("forum_new_post&post_id=" + first);
			Assert.Contains("RE: Reply topic", html);
			Assert.Contains("Asking words", html);
			Reply(b, first, "Replying words");
			Assert.Contains("forum_posts&thread_id=" + ThreadOf(first), b.Url);
			Assert.Contains("Replying words", b.Html);
			// The thread now counts 2 posts and names the reply as its last post.
			Assert.Equal("2/" + PostId("RE: Reply topic"), ThreadCounts(ThreadOf(first)));
			// The asker ticked watch when opening the thread, so the reply mails them.
			site.Mail.WaitFor("asker@posting.test");

			b.Get("forum_new_post&post_id=" + first);
			// A fresh Browser given only b's Url and Html posts the reply form without b's login,
			// so it is sent to the login page.
			Browser expired = new Browser { Url = b.Url, Html = b.Html };
			expired.Post(new Dictionary<string, string> { { "action", "submit_post" }, { "postBackBody", "Lost reply" } });
			Assert.Contains("member_login&info=please_login", expired.Url);

			// Locking the thread removes the reply box for the member but not for the admin.
			Site.Scalar("update forum_thread set locked = 1 where ID = ?", ThreadOf(first));
			html = b.Get("forum_new_post&post_id=" + first);
			Assert.Contains("This thread is locked", html);
			Assert.DoesNotContain("postBackBody", html);
			Assert.Contains("postBackBody", LogIn(Site.AdminEmail).Get("forum_new_post&post_id=" + first));
		}

		[Fact]
		public void MemberPostsAndOnePostShowWithoutPrivateOnes()
		{
			int hall = Category("Okapi hall");
			int closed = Category("Okapi back room", 0, "is_private");
			int writer = Member("writer@posting.test");
			Site.Insert("insert into forum_group (CategoryId, MemberId) values (?, ?)", closed, writer);
			int open = Seed(hall, "Okapi open", "the okapi is shy", writer);
			int hidden = Seed(closed, "Okapi closed", "the okapi is hidden", writer);
			Browser visitor = new Browser();
			// A visitor's list of the writer's posts leaves out the one in the private category;
			// the writer, who is a member of it, sees both.
			string html = visitor.Get("forum_post_view&member_id=" + writer);
			Assert.Contains("okapi is shy", html);
			Assert.DoesNotContain("okapi is hidden", html);
			Assert.Contains("okapi is hidden", LogIn("writer@posting.test").Get("forum_post_view&member_id=" + writer));
			// search=OKAPI highlights okapi whatever its case, and adding span as a search word
			// does not break the inserted span tags.
			html = visitor.Get("forum_post_view&post_id=" + open + "&search=OKAPI");
			Assert.Contains("the <span class=\"highlight\">okapi</span> is shy", html);
			Assert.Contains("the <span class=\"highlight\">okapi</span> is shy", visitor.Get("forum_post_view&post_id=" + open + "&search=OKAPI,span"));
			// An unknown post id falls back to the Search Results page, and a post in a private
			// category is refused to a visitor.
			Assert.Contains(">Search Results<", visitor.Get("forum_post_view&post_id=999999"));
			html = visitor.Get("forum_post_view&post_id=" + hidden);
			Assert.Contains("You are not authorized to view this post.", html);
			Assert.DoesNotContain("okapi is hidden", html);
		}

		[Fact]
		public void SearchFindsPostsShowsCountAndBoldsMatches()
		{
			int post = Seed(Category("Quokka hall"), "Quokka smiles", "a quokka smiles at you");
			// The single result has its match bolded and links to the post with the search term.
			// Searching for b as well leaves the inserted <b> tags whole.
			string html = Search(new Browser(), "quokka");
			Assert.Contains("Search returned 1 result(s).", html);
			Assert.Contains("a <b>quokka</b> smiles at you", html);
			Assert.Contains("forum_post_view&post_id=" + post + "&search=quokka", html);
			Assert.Contains("a <b>quokka</b> smiles at you", Search(new Browser(), "quokka b"));
		}

		[Fact]
		public void SearchLeavesOutCommonWordsAndPrivatePostsAndMatchesAllOrAnyWords()
		{
			int hall = Category("Wombat hall");
			int closed = Category("Wombat back room", 0, "is_private");
			Seed(hall, "Wombat one", "wombat digging burrows");
			Seed(hall, "Wombat two", "wombat sleeping");
			Seed(closed, "Wombat three", "wombat digging secretly");
			Browser visitor = new Browser();
			// With only common words no search runs, and both words are listed as omitted.
			string html = Search(visitor, "the and");
			Assert.DoesNotContain("Search returned", html);
			Assert.Contains("omitted from search: <i><b>'the'</b></i>, <i><b>'and'</b></i>", html);
			// With all words required, 'the' is omitted and only Wombat one is a public post with
			// both wombat and digging, so 1 result. Any words also matches Wombat two, giving 2,
			// and the admin also sees the private Wombat three, giving 3.
			html = Search(visitor, "the wombat digging", "rdoAllWords");
			Assert.Contains("Search returned 1 result(s).", html);
			Assert.Contains("omitted from search: <i><b>'the'</b></i><", html);
			Assert.Contains("Search returned 2 result(s).", Search(visitor, "the wombat digging"));
			Assert.Contains("Search returned 3 result(s).", Search(LogIn(Site.AdminEmail), "wombat digging"));
		}

		[Fact]
		public void WatchingACategoryMailsItsNewThreads()
		{
			int hall = Category("Watched hall");
			int watcher = Member("watcher@posting.test");
			Member("starter@posting.test");
			Browser w = LogIn("watcher@posting.test");
			// Reads the watch link from the category page. Following it twice still leaves one
			// forum_watch row, where forum_thread_id_fk = 0 marks a watch on the whole category,
			// and returns to the category.
			string link = Regex.Match(w.Get("forum_threads&category_id=" + hall), "href=\"[^\"]*(forum_watch&category_id=\\d+)").Groups[1].Value;
			w.Get(link);
			w.Get(link);
			Assert.Contains("forum_threads&category_id=" + hall, w.Url);
			Assert.Equal(1L, Site.Scalar("select count(*) from forum_watch where member_id_fk = ? and forum_category_id_fk = ? and forum_thread_id_fk = 0", watcher, hall));
			// A new thread by another member must mail the watcher.
			NewThread(LogIn("starter@posting.test"), hall, "Watched news", "news for watchers");
			site.Mail.WaitFor("watcher@posting.test");
		}

		[Fact]
		public void PostEditIsForItsAuthorAndAdmins()
		{
			int hall = Category("Editing hall");
			Member("editor@posting.test");
			Member("bystander@posting.test");
			Browser a = LogIn("editor@posting.test");
			NewThread(a, hall, "Draft subject", "Draft body");
			int post = PostId("Draft subject");
			// The author finds an edit link on the new thread's page. The edit form holds the
			// body, and saving returns to the thread showing only the new subject and body.
			Assert.Contains("forum_edit_post&post_id=" + post, a.Html);
			a.Get("forum_edit_post&post_id=" + post);
			Assert.Contains("Draft body</textarea>", a.Html);
			string html = a.Post(new Dictionary<string, string> { { "txtSubject", "Final subject" }, { "postBackBody", "Final body" } }, "submit_post");
			Assert.Contains("forum_posts&thread_id=" + ThreadOf(post), a.Url);
			Assert.Contains("Final subject", html);
			Assert.Contains("Final body", html);
			Assert.DoesNotContain("Draft body", html);
			Browser other = LogIn("bystander@posting.test");
			// Another member and a visitor are both sent to the login page, while the admin gets
			// the edit form.
			other.Get("forum_edit_post&post_id=" + post);
			Assert.Contains("member_login&info=please_login", other.Url);
			Browser visitor = new Browser();
			visitor.Get("forum_edit_post&post_id=" + post);
			Assert.Contains("member_login&info=please_login", visitor.Url);
			Assert.Contains("Final body</textarea>", LogIn(Site.AdminEmail).Get("forum_edit_post&post_id=" + post));
		}

		[Fact]
		public void CountsAndLastPostsFollowNewThreadReplyAndDelete()
		{
			// Three nested categories, so each counter must reach every ancestor and not just the
			// hall holding the thread.
			int top = Category("Counting top");
			int middle = Category("Counting middle", top);
			int hall = Category("Counting hall", middle);
			int counter = Member("counter@posting.test");
			NewThread(LogIn("counter@posting.test"), hall, "Counted topic", "counted");
			int first = PostId("Counted topic");
			int thread = ThreadOf(first);
			Assert.Equal("1/" + first, ThreadCounts(thread));
			foreach (int c in new[] { hall, middle, top })
				Assert.Equal("1/1/" + first, Counts(c));
			// The new thread also raises the author's post_count.
			Assert.Equal(1, (int)Site.Scalar("select post_count from forum_member where ID = ?", counter));

			Browser admin = LogIn(Site.AdminEmail);
			// The admin's reply gives 2 posts, still 1 thread, and the reply as last post at every
			// level. The top category names the admin as its last poster.
			Reply(admin, first, "counted again");
			int reply = PostId("RE: Counted topic");
			Assert.Equal("2/" + reply, ThreadCounts(thread));
			foreach (int c in new[] { hall, middle, top })
				Assert.Equal("2/1/" + reply, Counts(c));
			Assert.Contains("title=\"View member profile\">Administrator</a>", admin.Get("forum_threads&category_id=" + top));

			// Loading the thread first lets Token() take the admin's token from that page.
			// Deleting the reply returns the thread and every category to the first post.
			admin.Get("forum_posts&thread_id=" + thread);
			admin.Get("forum_posts&thread_id=" + thread + "&action=delete&postid=" + reply + "&token=" + admin.Token());
			Assert.Equal("1/" + first, ThreadCounts(thread));
			foreach (int c in new[] { hall, middle, top })
				Assert.Equal("1/1/" + first, Counts(c));
		}

		[Fact]
		public void PendingPostsOfAModeratedCategoryStayOutAndReachTheModerator()
		{
			// A moderated category with one moderator, added through a forum_group row with
			// IsModerator = 1.
			int hall = Category("Moderated hall", 0, "is_moderated");
			int moderator = Member("moderator@posting.test");
			Site.Insert("insert into forum_group (CategoryId, MemberId, IsModerator) values (?, ?, 1)", hall, moderator);
			Member("newcomer@posting.test");
			Browser b = LogIn("newcomer@posting.test");
			string html = NewThread(b, hall, "Waiting topic", "waiting words");
			// The pending thread gets a waiting message linking back to the category and mails the
			// moderator. It stays off the list and out of the counters.
			Assert.Contains("your thread will show once a moderator has approved it", html);
			Assert.Contains("forum_threads&amp;category_id=" + hall, html);
			site.Mail.WaitFor("moderator@posting.test");
			Assert.DoesNotContain("Waiting topic", b.Get("forum_threads&category_id=" + hall));
			Assert.Equal("0/0/0", Counts(hall));

			// The admin's thread is not held, so it counts. The newcomer's reply to it is held,
			// mails the moderator and leaves the thread and category counters on the first post.
			NewThread(LogIn(Site.AdminEmail), hall, "Approved topic", "approved words");
			int first = PostId("Approved topic");
			html = Reply(b, first, "waiting reply");
			Assert.Contains("your reply will show once a moderator has approved it", html);
			site.Mail.WaitFor("moderator@posting.test");
			Assert.DoesNotContain("waiting reply", b.Get("forum_posts&thread_id=" + ThreadOf(first)));
			Assert.Equal("1/" + first, ThreadCounts(ThreadOf(first)));
			Assert.Equal("1/1/" + first, Counts(hall));
		}
	}
}
