/*
 * Runs a minimal SMTP server on a loopback port chosen by the system and keeps every message it
 * receives so tests can read it back. The constructor starts listening and an accept thread that
 * starts one conversation thread per client. Each conversation answers commands, collects the RCPT
 * addresses and passes the DATA lines to Read, which fills in the subject and body. Finished mails
 * go into a list shared under a lock, and WaitFor polls that list. Dispose stops the listener,
 * which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WELRITRO.Tests
{
	/// <summary>
	/// A mail server for the tests on a free port of 127.0.0.1: it takes every message an SMTP
	/// client hands it (no authentication, no TLS) and keeps it to be read back.
	/// </summary>
	public sealed class SmtpListener : IDisposable
	{
		public class Mail
		{
			public List<string> Recipients = new List<string>();
			public string Subject = "";
			public string Body = "";
		}

		/// <summary>
		/// Port 0 lets the system pick a free port, which Port reads back once Start has run.
		/// </summary>
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly List<Mail> mails = new List<Mail>();

		public SmtpListener()
		{
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// The first mail that matches, waiting up to ten seconds for it; null when none came.
		/// </summary>
		public Mail WaitFor(Func<Mail, bool> match)
		{
			// Checks every 50 ms, about 200 times, before giving up.
			for (int waited = 0; waited < 10000; waited += 50)
			{
				// Conversation threads add to this list concurrently, so every read and write
				// holds its lock.
				lock (mails)
				{
					Mail mail = mails.FirstOrDefault(match);
					if (mail != null)
						return mail;
				}
				Thread.Sleep(50);
			}
			return null;
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					// Blocks until a client connects, and throws SocketException once Dispose has
					// stopped the listener.
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => Converse(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
				// Stopped.
			}
		}

		private void Converse(TcpClient client)
		{
			using (client)
			using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
			using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
			{
				writer.WriteLine("220 127.0.0.1 test mail");
				Mail mail = new Mail();
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// Commands match on their first four characters in any case, so "ehlo x" and
					// "EHLO" are the same command. A line shorter than four characters is compared
					// whole and gets the default 250.
					string command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
					if (command == "EHLO" || command == "HELO")
					{
						writer.WriteLine("250 127.0.0.1");
					}
					else if (command == "RCPT")
					{
						// The greedy group takes the text from the first '<' to the last '>'. A
						// line with no brackets adds an empty recipient.
						mail.Recipients.Add(Regex.Match(line, "<(.*)>").Groups[1].Value);
						writer.WriteLine("250 OK");
					}
					else if (command == "DATA")
					{
						writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
						List<string> data = new List<string>();
						// A lone "." ends the data, and one leading dot is removed from
						// dot-stuffed lines, so "..x" is read as ".x".
						while ((line = reader.ReadLine()) != null && line != ".")
							data.Add(line.StartsWith("..") ? line.Substring(1) : line);
						Read(mail, data);
						lock (mails)
							mails.Add(mail);
						// A fresh Mail means a second transaction on the same connection starts
						// with no recipients.
						mail = new Mail();
						writer.WriteLine("250 OK");
					}
					else if (command == "QUIT")
					{
						writer.WriteLine("221 Bye");
						return;
					}
					else
					{
						// Every other command, such as MAIL or RSET, is simply accepted.
						writer.WriteLine("250 OK");
					}
				}
			}
		}

		/// <summary>
		/// Subject and body of a plain-text message as SmtpClient writes it.
		/// </summary>
		private static void Read(Mail mail, List<string> data)
		{
			// Headers are the lines before the first empty line, and the body is everything after
			// it.
			int blank = data.IndexOf("");
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string last = null;
			foreach (string header in data.Take(blank))
			{
				// A folded header line, one starting with a space or tab, is joined to the header
				// before it.
				if ((header.StartsWith(" ") || header.StartsWith("\t")) && last != null)
					headers[last] += header.Trim();
				else
				{
					last = header.Substring(0, header.IndexOf(':'));
					headers[last] = header.Substring(header.IndexOf(':') + 1).Trim();
				}
			}
			// Each B-encoded word is replaced by its base64 text decoded as UTF-8, whatever
			// charset it names.
			mail.Subject = Regex.Replace(headers["Subject"], @"=\?[^?]+\?B\?([^?]*)\?=", m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)));
			string body = string.Join("\r\n", data.Skip(blank + 1));
			string encoding;
			headers.TryGetValue("Content-Transfer-Encoding", out encoding);
			if (string.Equals(encoding, "base64", StringComparison.OrdinalIgnoreCase))
				body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\r\n", "")));
			else if (string.Equals(encoding, "quoted-printable", StringComparison.OrdinalIgnoreCase))
				body = Regex.Replace(body.Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
			mail.Body = body;
		}

		public void Dispose()
		{
			// Stopping makes the pending AcceptTcpClient throw, so the accept thread ends.
			listener.Stop();
		}
	}
}
