/*
 * Each test makes its own database, points the wizard's connection string at it, and runs its
 * steps inside Run; afterwards it checks the recorded dialogs and the database through
 * Site.Scalar. The test must enqueue an answer before the click that opens its dialog, because the
 * timer takes answers in order, one per new dialog, and gives "OK" once the queue is empty. The
 * dialog list is complete only after Run returns, since the UI thread fills it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Mongoose.ForumsConfig;
using Xunit;

namespace Forum.Tests
{
	// The database setup wizard (DBWizard) driven in-process on a display of xvfb-run's: its fields are filled and its
	// buttons clicked on a UI thread of the test's own, and each dialog that opens over it (DBConfirm, message boxes)
	// is written down and answered from a timer. Each test has a fresh database on the site's MariaDB.
	public class WizardTests : IDisposable
	{
		/// <summary>
		/// The name is "wizard_" plus eight hex digits of a new GUID, such as wizard_3f2a9c1b, so
		/// it can go unquoted into create and drop database.
		/// </summary>
		private readonly string db = "wizard_" + Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly string connString;
		private readonly List<string> dialogs = new List<string>();
		private readonly Queue<string> answers = new Queue<string>();
		/// <summary>
		/// The timer ticks every 100 ms while a dialog stays open, and this set makes sure each
		/// form is recorded and answered only once.
		/// </summary>
		private readonly HashSet<Form> answered = new HashSet<Form>();
		private DBWizard wizard;

		public WizardTests()
		{
			Site.Scalar("create database " + db);
			// Only the database part of the site's setting changes. Site.Scalar still connects to
			// the site's own database, so the queries below name this one explicitly.
			connString = Regex.Replace(Site.Setting("forum_db_connection_string"), @"database=\w+", "database=" + db);
		}

		public void Dispose()
		{
			Site.Scalar("drop database if exists " + db);
		}

		// Opens the wizard, runs the steps on its thread, closes it.
		private void Run(Action steps)
		{
			// Exceptions on the UI thread are kept here and rethrown after Join, so they fail the
			// test rather than being lost.
			Exception error = null;
			Thread ui = new Thread(() =>
			{
				try
				{
					wizard = new DBWizard();
					// A Windows Forms timer ticks on this thread's message loop, and a modal
					// dialog's own loop keeps it ticking, so dialogs are answered while a
					// PerformClick in steps is blocked.
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
					timer.Tick += AnswerDialogs;
					timer.Start();
					wizard.Show();
					steps();
					timer.Stop();
					wizard.Dispose();
				}
				catch (Exception e)
				{
					error = e;
				}
			}) { IsBackground = true };
			// Windows Forms needs a single-threaded apartment.
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			// If the thread is not done after 60 s, the failure lists the dialogs seen, which
			// shows the one left waiting.
			Assert.True(ui.Join(60000), "the wizard hangs; dialogs: " + string.Join(" / ", dialogs));
			if (error != null)
				throw new Exception("on the wizard's thread", error);
		}

		// Writes down each dialog that has opened (caption, message, label texts; Mono's message box keeps its message in
		// msgbox_text) and clicks the next answer's button (or its first one).
		private void AnswerDialogs(object sender, EventArgs e)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				// Add returns false for a form already handled, so repeated ticks skip it.
				if (f == wizard || !f.Visible || !answered.Add(f))
					continue;
				FieldInfo message = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				// For example "Invalid Entry!: Passwords do not match..." has a caption, a colon,
				// then the message and any labels.
				dialogs.Add(f.Text + ": " + (message != null ? message.GetValue(f) : "")
					+ string.Join("|", f.Controls.OfType<Label>().Reverse().Select(l => l.Text)));
				// An answer matches a button's Name or its Text without the & accelerator mark.
				// With no match, the first button is clicked.
				string answer = answers.Count > 0 ? answers.Dequeue() : "OK";
				List<Button> buttons = f.Controls.OfType<Button>().ToList();
				(buttons.FirstOrDefault(b => b.Name == answer || b.Text.Replace("&", "") == answer) ?? buttons[0]).PerformClick();
			}
		}

		private T Field<T>(string name) where T : Control
		{
			// This searches nested controls too, and Single fails unless exactly one control has
			// the name.
			return (T)wizard.Controls.Find(name, true).Single();
		}

		private void Fill(string conn, string admin, string email, string password, string confirm)
		{
			Field<TextBox>("txtConnString").Text = conn;
			Field<TextBox>("txtAdminUserName").Text = admin;
			Field<TextBox>("txtAdminEmail").Text = email;
			Field<TextBox>("txtPassword").Text = password;
			Field<TextBox>("txtPassConfirm").Text = confirm;
		}

		private long Tables()
		{
			return Convert.ToInt64(Site.Scalar("select count(*) from information_schema.tables where table_schema = ?", db));
		}

		[Fact]
		public void SetupCreatesTheTablesTheAdminAndUpdateStats()
		{
			bool closed = false;
			Run(() =>
			{
				Assert.Equal("Forums.NET Database Setup Wizard", wizard.Text);
				Assert.True(Field<RadioButton>("rdoDB_SQLServer").Checked);
				Assert.False(Field<RadioButton>("rdoDB_VistaDB").Enabled || Field<RadioButton>("rdoDB_MySQL").Enabled);
				Fill(connString, "Wiz O'Admin", "wizard@forum.test", "s3cret", "s3cret");

				// Cancel on the confirm dialog changes nothing
				answers.Enqueue("btnCancel");
				Field<Button>("btnSetupNow").PerformClick();
				// PerformClick returns only after the dialog is answered, so the count already
				// reflects the cancel.
				Assert.Equal(0, Tables());

				// The second answer goes to the completion message that follows the confirm
				// dialog.
				answers.Enqueue("btnOK");
				answers.Enqueue("No");
				Field<Button>("btnSetupNow").PerformClick();
				closed = wizard.IsDisposed;
			});
			string confirm = "Confirm Database Setup: Forums.NET will be set up in this database.  Please confirm:|Database:|Microsoft SQL Server|"
				+ "Connection String: " + connString + "|Admin Username:|Wiz O'Admin|Email Address:|wizard@forum.test";
			Assert.Equal(3, dialogs.Count);
			Assert.Equal(confirm, dialogs[0]);
			Assert.Equal(confirm, dialogs[1]);
			Assert.StartsWith("Database Setup Complete: Forums.NET database setup is complete.", dialogs[2]);
			Assert.True(closed);

			Assert.Equal(8L, Tables());
			// The count subquery makes the row match only while exactly one member exists.
			// Otherwise Scalar gives null and the check fails.
			Assert.Equal("Wiz O'Admin|wizard@forum.test|s3cret|1|1", Site.Scalar("select concat_ws('|', name_first, email, password, admin, active) from "
				+ db + ".forum_member where ID = 1 and (select count(*) from " + db + ".forum_member) = 1"));
			// This calls the procedure that setup created and checks the member count it writes
			// into forum_stats.
			Site.Scalar("call " + db + ".updateStats('01/01/2000', 'default.aspx?mg_forum_control=')");
			Assert.Contains("Members:</td><td>1</td>", (string)Site.Scalar("select stats_html from " + db + ".forum_stats"));
		}

		[Fact]
		public void SetupIsReadyOnlyWhileConnectionAdminEmailAndPasswordAreFilled()
		{
			Run(() =>
			{
				Button setup = Field<Button>("btnSetupNow");
				Assert.False(setup.Enabled);
				// The confirm box is left empty on purpose, since it does not gate the button.
				Fill(connString, "Admin", "wizard@forum.test", "s3cret", "");
				Assert.True(setup.Enabled);
				foreach (string name in new[] { "txtConnString", "txtAdminUserName", "txtAdminEmail", "txtPassword" })
				{
					TextBox box = Field<TextBox>(name);
					string text = box.Text;
					// Whitespace alone counts as empty.
					box.Text = "  ";
					Assert.False(setup.Enabled, name);
					box.Text = text;
					Assert.True(setup.Enabled, name);
				}
			});
		}

		[Fact]
		public void MismatchedPasswordsChangeNothing()
		{
			bool open = false;
			Run(() =>
			{
				Fill(connString, "Admin", "wizard@forum.test", "s3cret", "other");
				Field<Button>("btnSetupNow").PerformClick();
				open = !wizard.IsDisposed;
			});
			Assert.Equal(new[] { "Invalid Entry!: Passwords do not match.  Please re-enter passwords" }, dialogs);
			Assert.True(open);
			Assert.Equal(0, Tables());
		}

		[Fact]
		public void TestConnectionTellsSuccessOrFailure()
		{
			string ok = null, failed = null;
			Run(() =>
			{
				Field<TextBox>("txtConnString").Text = connString;
				Field<Button>("testConnButton").PerformClick();
				ok = Field<Label>("testResultsLabel").Text;

				// An unknown database makes the test fail and show exactly one error dialog.
				Field<TextBox>("txtConnString").Text = connString.Replace(db, db + "_missing");
				Field<Button>("testConnButton").PerformClick();
				failed = Field<Label>("testResultsLabel").Text;
			});
			Assert.Equal("Success!", ok);
			Assert.Equal("Connection failed.  Please check the connection string.", failed);
			Assert.Single(dialogs);
			Assert.StartsWith("Error connecting to database: Unknown database '" + db + "_missing'", dialogs[0]);
		}
	}
}
