/*
 * Seeds a category and blanks the cached stats row through direct SQL. It then loads the forum
 * home page as a logged-out visitor and checks the category, the login link, the active-member
 * count and a link to the newest member's profile.
 */
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Forum.Tests
{
	[Collection("site")]
	public class HomePageTests
	{
		[Fact]
		public void CategoryAndStatsShowOnTheHomePage()
		{
			Site.Scalar("update forum_stats set stats_html = 'empty'");
			Site.Insert("insert into forum_category (title, description, active, parent_category_id_fk, display_order) values (?, ?, 1, 0, 0)", "Home page category", "Talk about the home page");
			Browser visitor = new Browser();
			string html = visitor.Get("forum");
			Assert.Contains("Home page category", html);
			Assert.Contains("Talk about the home page", html);
			Assert.Contains("Log in", html);

			// the first view finds no stats and has updateStats run in the background; a later view shows its counts
			string members = Site.Scalar("select count(*) from forum_member where active <> 0").ToString();
			// Polls at most 50 times, 200 ms apart, which is about ten seconds, until the count
			// appears. The Assert.Matches after the loop fails if it never does.
			for (int i = 0; i < 50 && !Regex.IsMatch(html, "Members:</td><td>" + members + "<"); i++)
			{
				Thread.Sleep(200);
				html = visitor.Get("forum");
			}
			Assert.Matches("Members:</td><td>" + members + "<", html);
			object newest = Site.Scalar("select id from forum_member where active <> 0 order by member_date desc, id desc limit 1");
			Assert.Contains("forum_profile&id=" + newest + "\">", html);
		}
	}
}
