/*
 * Wraps one mail message so callers can set sender, recipients, subject, HTML body and inline
 * files, then send it. Server, credentials and port are only stored until sendMessage reads them
 * to choose relayed or direct delivery; failures are reported through Error rather than thrown.
 */
using System;
using devBiz.Net.Mail;

namespace elberix
{
	public class ForumMessage
	{
		private string smtp_server;
		private string username;
		private string password;
		private string error;
		private MailMessage mail = new MailMessage();
		/// <summary>
		/// Port 25 is used unless Port is set before sendMessage runs.
		/// </summary>
		private int port=25;

		public ForumMessage()
		{}

		public string From
		{
			set
			{	mail.From.EMail = value;}
		}

		public void AddEmail(string name,string email)
		{
			mail.To.Add(new Address(name,email));
		}

		public void AddBcc(string name,string email)
		{
			mail.Bcc.Add(new Address(name,email));
		}

		public string Subject
		{
			get
			{return mail.Subject;}

			set
			{ mail.Subject = value;}
		}

		public string Body
		{
			get
			{	return mail.HTMLMessage.Body;}

			set
			{	mail.HTMLMessage.Body=value;}
		}

		public string Smtp_server
		{
			get
			{	return smtp_server;	}

			set
			{	smtp_server = value;}
		}

		public string Username
		{
			get
			{	return username;	}

			set
			{	username=value;	}

		}

		public string Password
		{
			get
			{	return password;	}

			set
			{	password = value;}

		}

		public int Port
		{
			get
			{	return port;}

			set
			{	port = value;	}
		}

		public string Error
		{
			get
			{	return error;	}
		}

		public void AttachInlineFile(string location,string alt_text,string content_id)
		{
			mail.AttachInlineFile(location,alt_text,content_id);
		}

		/// <summary>
		/// Returns true on success; on failure it returns false and leaves the reason in Error.
		/// </summary>
		public bool sendMessage()
		{
			try
			{
				// A null or empty server name falls through to direct delivery.
				if (smtp_server!=null && smtp_server!="") 
				{
					mail.SMTPServer = new SMTP();
					// Credentials are set only when a username is given; a password alone is
					// ignored.
					if (username!="" && username!=null) 
					{
						mail.SMTPServer.Username = username;
						mail.SMTPServer.Password = password;
					}
					mail.SMTPServer.Host=smtp_server;
					mail.SMTPServer.Port=port;
					if (!mail.Send())
					{
						error=mail.SMTPServer.LastError;
						return false;
					}
				}
				else
				{
					DirectSmtp	dsend=new DirectSmtp();
					if (!dsend.SendMessage(mail))
					{
						error=mail.SMTPServer.LastError;
						return false;
					}
				}
				return true;
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			return false;
		}
	}
}
