using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

namespace Forum.Tests
{
	// What the site tests share: the web root's settings, the database and a mail listener on the SMTP port
	// that Web.config names. scripts/test.sh has started MariaDB and the site on a fresh database.
	public class Site : IDisposable
	{
		public const string Base = "http://127.0.0.1:8080/default.aspx?mg_forum_control=";
		public const string AdminEmail = "admin@forum.test", AdminPassword = "admin";
		public static readonly string Root = FindRoot();
		public static readonly string WebRoot = Path.Combine(Root, "003_forum", "src");
		public readonly MailCatcher Mail;

		public Site()
		{
			Mail = new MailCatcher(int.Parse(Setting("forum_email_smtp_port")));
		}

		public void Dispose()
		{
			Mail.Dispose();
		}

		private static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// The path is trimmed of a trailing '/' so that GetDirectoryName drops a whole
			// segment. The loop ends only when some ancestor holds 003_forum, or on an exception.
			while (!Directory.Exists(Path.Combine(dir, "003_forum")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		public static string Setting(string key)
		{
			// Web.config is read again on every call. First throws when no add element has this
			// key.
			return XDocument.Load(Path.Combine(WebRoot, "Web.config")).Descendants("add")
				.First(e => (string)e.Attribute("key") == key).Attribute("value").Value;
		}

		public static string ConnectionString
		{
			// The provider entry is removed so that only MySqlConnector keywords remain, e.g.
			// "server=h;database=forum; Provider=X" becomes "server=h;database=forum".
			get { return Regex.Replace(Setting("forum_db_connection_string"), @";\s*provider=[^;]*", "", RegexOptions.IgnoreCase); }
		}

		public static object Scalar(string sql, params object[] args)
		{
			using (MySqlConnection c = new MySqlConnection(ConnectionString))
			{
				c.Open();
				MySqlCommand command = new MySqlCommand(sql, c);
				foreach (object a in args)
					command.Parameters.Add(new MySqlParameter { Value = a });
				return command.ExecuteScalar();
			}
		}

		// Form fields by id from id, value pairs.
		public static Dictionary<string, string> Fields(params string[] idValue)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			// An odd count of strings throws on the last id. A repeated id keeps its later value.
			for (int i = 0; i < idValue.Length; i += 2)
				fields[idValue[i]] = idValue[i + 1];
			return fields;
		}

		// Runs an insert and gives back the new row's id.
		public static int Insert(string sql, params object[] args)
		{
			// LAST_INSERT_ID belongs to the connection, so it runs in the same command as the
			// insert. The insert gives no result set, so ExecuteScalar reads the SELECT.
			return Convert.ToInt32(Scalar(sql + "; SELECT LAST_INSERT_ID()", args));
		}
	}

	/// <summary>
	/// Test classes in this collection share one Site, and so one listener on the SMTP port. xUnit
	/// runs them one after another.
	/// </summary>
	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<Site>
	{
	}

	// A visitor with a browser: keeps the session cookie, follows redirects, posts forms back with their fields.
	public class Browser
	{
		private readonly HttpClient client;
		public string Url { get; set; }
		public string Html { get; set; }

		public Browser()
		{
			client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
			client.Timeout = TimeSpan.FromSeconds(60);
		}

		public string Get(string control)
		{
			return Show(client.GetAsync(control.StartsWith("http") ? control : Site.Base + control).Result);
		}

		private string Show(HttpResponseMessage response)
		{
			// This is the address after redirects. Post resolves a relative form action against
			// it.
			Url = response.RequestMessage.RequestUri.ToString();
			Html = response.Content.ReadAsStringAsync().Result;
			// The body is read before the check so that a failure shows it.
			Assert.True(response.IsSuccessStatusCode, Url + " answered " + (int)response.StatusCode + ": " + Html);
			return Html;
		}

		// The full name of the form field whose id ends in this one.
		public string Name(string id)
		{
			// The id is matched after a '$' or ':' container prefix, e.g. "login_email" finds
			// "ctl00$main$login_email". Without a match the id is used as it is.
			Match m = Regex.Match(Html, "name=\"([^\"]*[$:]" + Regex.Escape(id) + ")\"");
			return m.Success ? m.Groups[1].Value : id;
		}

		// Posts the page's form back: its hidden fields, the given fields (by id) and the button pressed.
		public string Post(IDictionary<string, string> fields, string button = null, IDictionary<string, byte[]> files = null)
		{
			MultipartFormDataContent form = new MultipartFormDataContent();
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>", RegexOptions.IgnoreCase))
			{
				Match name = Regex.Match(m.Value, "name=\"([^\"]*)\"");
				Match value = Regex.Match(m.Value, "value=\"([^\"]*)\"");
				if (name.Success)
					values[name.Groups[1].Value] = value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : "";
			}
			foreach (KeyValuePair<string, string> f in fields)
				values[Name(f.Key)] = f.Value;
			if (button != null)
				values[Name(button)] = "x";
			foreach (KeyValuePair<string, string> v in values)
				form.Add(new StringContent(v.Value), v.Key);
			if (files != null)
				foreach (KeyValuePair<string, byte[]> f in files)
					form.Add(new ByteArrayContent(f.Value), Name(f.Key.Split('|')[0]), f.Key.Split('|')[1]);
			// Only the page's first form is used.
			string action = HttpUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
			return Show(client.PostAsync(new Uri(new Uri(Url), action), form).Result);
		}

		// The token of the session that the action links of the page (delete, move) carry.
		public string Token()
		{
			// This gives an empty string when the page has no token link.
			return Regex.Match(Html, "token=([0-9A-F]+)").Groups[1].Value;
		}

		public Browser LogIn(string email, string password)
		{
			Get("member_login");
			Post(new Dictionary<string, string> { { "login_email", email }, { "login_password", password } }, "submit_login");
			return this;
		}
	}

	// A small SMTP listener: takes every mail the site sends and keeps its text.
	public class MailCatcher : IDisposable
	{
		private readonly TcpListener listener;
		private readonly List<string> mails = new List<string>();

		// While set, every mail is refused (554), as a mail server that cannot take it.
		public bool Refuse;

		public MailCatcher(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient c = listener.AcceptTcpClient();
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
			}
		}

		private void Serve(TcpClient c)
		{
			using (c)
			{
				NetworkStream s = c.GetStream();
				StreamReader reader = new StreamReader(s, Encoding.ASCII);
				// SMTP lines end in CRLF. AutoFlush sends each reply before the next read.
				StreamWriter writer = new StreamWriter(s, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
				writer.WriteLine("220 tests");
				string envelope = "";
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string verb = line.Split(' ')[0].ToUpperInvariant();
					if (verb == "DATA")
					{
						writer.WriteLine("354 go on");
						// The RCPT lines head the stored text, so WaitFor finds recipients by
						// envelope as well as by headers.
						StringBuilder data = new StringBuilder(envelope);
						// A lone "." ends the data. Dot-stuffed lines are kept as sent.
						while ((line = reader.ReadLine()) != null && line != ".")
							data.AppendLine(line);
						lock (mails)
							mails.Add(data.ToString());
						// This is cleared so that the next mail on this connection has only its
						// own recipients.
						envelope = "";
						writer.WriteLine("250 ok");
					}
					else if (verb == "QUIT")
					{
						writer.WriteLine("221 bye");
						return;
					}
					else
					{
						if (verb == "RCPT")
							envelope += line + "\r\n";
						// A one-line EHLO reply offers no extensions. Refuse answers MAIL only.
						writer.WriteLine(verb == "EHLO" ? "250 tests" : Refuse && verb == "MAIL" ? "554 refused" : "250 ok");
					}
				}
			}
		}

		// Waits for a mail to this address and gives back its text, quoted-printable and base64 parts decoded.
		public string WaitFor(string to)
		{
			// 200 tries of 100 ms give about 20 s.
			for (int i = 0; i < 200; i++)
			{
				lock (mails)
				{
					string mail = mails.FirstOrDefault(m => m.Contains("<" + to + ">"));
					if (mail != null)
					{
						// The mail is taken out, so a second wait for the same address needs a new
						// mail.
						mails.Remove(mail);
						return Decode(mail);
					}
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("no mail to " + to);
		}

		private static string Decode(string mail)
		{
			string text = mail;
			// Decoded parts are appended to the raw mail, so callers can search either one.
			foreach (Match m in Regex.Matches(mail, "Content-Transfer-Encoding: base64\r\n(?:[^\r\n]+\r\n)*\r\n((?:[A-Za-z0-9+/=]+\r\n)+)"))
				text += Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value.Replace("\r\n", "")));
			// Soft breaks go first. Each uppercase =XX becomes one char, so "=C3=A9" gives two
			// chars, not one.
			foreach (Match m in Regex.Matches(mail, "Content-Transfer-Encoding: quoted-printable\r\n(?:[^\r\n]+\r\n)*\r\n([\\s\\S]*?)(?:\r\n--|$)"))
				text += Regex.Replace(m.Groups[1].Value.Replace("=\r\n", ""), "=([0-9A-F]{2})", h => ((char)Convert.ToInt32(h.Groups[1].Value, 16)).ToString());
			return text;
		}

		public void Dispose()
		{
			listener.Stop();
		}
	}
}
