// Stand-in for devBiz.Net.Mail, which no package registry serves: only the members that 001_cs's
// elberix.ForumMessage calls. It sends for real through System.Net.Mail: an HTML body with inline files
// by content id, through the SMTP server set, or (DirectSmtp) straight to each recipient's mail host.
using System;
using System.Collections;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;

namespace devBiz.Net.Mail
{
	public class Address
	{
		public Address()
		{
		}

		public Address(string name, string email)
		{
			Name = name;
			EMail = email;
		}

		public string Name { get; set; }
		public string EMail { get; set; }

		internal MailAddress ToMailAddress()
		{
			return new MailAddress(EMail, Name);
		}
	}

	public class HTMLMessage
	{
		public string Body { get; set; }
	}

	public class SMTP
	{
		public string Host { get; set; }
		public int Port { get; set; } = 25;
		public string Username { get; set; }
		public string Password { get; set; }
		public string LastError { get; set; }
	}

	public class MailMessage
	{
		internal readonly ArrayList InlineFiles = new ArrayList();

		public Address From { get; set; } = new Address();
		public ArrayList To { get; } = new ArrayList();
		public ArrayList Bcc { get; } = new ArrayList();
		public string Subject { get; set; }
		public HTMLMessage HTMLMessage { get; } = new HTMLMessage();
		public SMTP SMTPServer { get; set; }

		public void AttachInlineFile(string location, string altText, string contentId)
		{
			InlineFiles.Add(new string[] { location, contentId });
		}

		public bool Send()
		{
			try
			{
				using (System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage())
				{
					message.From = From.ToMailAddress();
					foreach (Address a in To)
						message.To.Add(a.ToMailAddress());
					foreach (Address a in Bcc)
						message.Bcc.Add(a.ToMailAddress());
					message.Subject = Subject;
					// with no Body, Mono's SmtpClient sends a lone view without its linked resources
					message.Body = "";
					AlternateView html = AlternateView.CreateAlternateViewFromString(HTMLMessage.Body ?? "", null, MediaTypeNames.Text.Html);
					foreach (string[] file in InlineFiles)
					{
						LinkedResource resource = new LinkedResource(file[0], MediaTypeNames.Application.Octet);
						resource.ContentId = file[1];
						resource.ContentType.Name = file[1];
						html.LinkedResources.Add(resource);
					}
					message.AlternateViews.Add(html);

					SmtpClient client = new SmtpClient(SMTPServer.Host, SMTPServer.Port);
					if (!string.IsNullOrEmpty(SMTPServer.Username))
						client.Credentials = new NetworkCredential(SMTPServer.Username, SMTPServer.Password);
					client.Send(message);
				}
				return true;
			}
			catch (Exception e)
			{
				SMTPServer.LastError = e.Message;
				return false;
			}
		}
	}

	// Sends with no SMTP server set: to the mail host of each recipient's domain, port 25.
	public class DirectSmtp
	{
		public bool SendMessage(MailMessage mail)
		{
			ArrayList recipients = new ArrayList(mail.To);
			recipients.AddRange(mail.Bcc);
			bool sent = true;
			foreach (Address recipient in recipients)
			{
				MailMessage single = new MailMessage();
				single.From = mail.From;
				single.Subject = mail.Subject;
				single.HTMLMessage.Body = mail.HTMLMessage.Body;
				single.InlineFiles.AddRange(mail.InlineFiles);
				single.To.Add(recipient);
				single.SMTPServer = new SMTP { Host = recipient.EMail.Substring(recipient.EMail.IndexOf('@') + 1) };
				if (!single.Send())
				{
					mail.SMTPServer = single.SMTPServer;
					sent = false;
				}
			}
			return sent;
		}
	}
}
