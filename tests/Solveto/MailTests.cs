/*
 * Checks the Solveto mail pieces: RFC 822 date parsing, header encoding by the message writer, and
 * a Pop3Server driven over a loopback socket against an in-memory MessageStore. The Factory logs
 * in only user u with password p. The server reads messages through WriteMessageTo and hands the
 * delete flags to Update when the session ends. Call, Multi and Line speak the POP3 line protocol
 * by hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Mail;
using Solveto.Web.Mail;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class MailTests
	{
		[Fact]
		public void Rfc822DateWithLetterZoneParsesToUniversalTime()
		{
			// EST is five hours behind UTC, so 10:00 becomes 15:00.
			DateTime d = DateTimeRfc822.Parse("Mon, 14 Dec 2026 10:00:00 EST").ToUniversalTime();
			Assert.Equal(new DateTime(2026, 12, 14, 15, 0, 0, DateTimeKind.Utc), d);
		}

		[Fact]
		public void Rfc822DateWithOneDigitDayCommentAndNoSeconds()
		{
			DateTime want = new DateTime(2010, 6, 1, 1, 0, 0, DateTimeKind.Utc);
			// 10:00 at +0900 is 01:00 UTC and the parenthesised comment is ignored; the second
			// form has no weekday, a one-digit day and no seconds.
			Assert.Equal(want, DateTimeRfc822.Parse("Tue, 1 Jun 2010 10:00:00 +0900 (JST)").ToUniversalTime());
			Assert.Equal(want, DateTimeRfc822.Parse("1 Jun 2010 01:00 GMT").ToUniversalTime());
			Assert.Throws<FormatException>(() => DateTimeRfc822.Parse("yesterday"));
		}

		[Fact]
		public void MessageWriterEncodesNamesButKeepsAddresses()
		{
			MailMessage msg = new MailMessage();
			msg.From = "山田 <yamada@example.com>";
			msg.To = "a@example.com, 鈴木 <suzuki@example.com>";
			msg.Subject = "会議";
			msg.Body = "本文";
			msg.BodyEncoding = Encoding.UTF8;
			MemoryStream stm = new MemoryStream();
			Rfc822MessageWriter.Write(stm, msg, new DateTime(2026, 1, 2, 3, 4, 5));
			string text = Encoding.UTF8.GetString(stm.ToArray());
			Assert.StartsWith("Date: Fri, 02 Jan 2026 03:04:05 GMT\r\n", text);
			// Only the display names become base64 encoded words in UTF-8; addresses, bare or in
			// angle brackets, stay as written.
			Assert.Contains("From: =?utf-8?B?5bGx55Sw?= <yamada@example.com>\r\n", text);
			Assert.Contains("To: a@example.com, =?utf-8?B?6Yi05pyo?= <suzuki@example.com>\r\n", text);
			Assert.Contains("Subject: =?utf-8?B?5Lya6K2w?=\r\n", text);
			// The UTF-8 body goes out as 8bit after the blank line that ends the headers.
			Assert.Contains("Content-Transfer-Encoding: 8bit\r\n\r\n本文", text);
		}

		class Store : MessageStore
		{
			public List<string> Messages = new List<string>();
			/// <summary>
			/// Receives the delete flags passed to Update, one bit per message.
			/// </summary>
			public BitArray Deleted;
			public override int Count { get { return Messages.Count; } }
			public override void WriteMessageTo(int imsg, Stream stm)
			{
				byte[] b = Encoding.ASCII.GetBytes(Messages[imsg]);
				stm.Write(b, 0, b.Length);
			}
			public override void Update(BitArray markRead, BitArray delete) { Deleted = delete; }
		}

		class Factory : IMessageStoreFactory
		{
			public Store Store = new Store();
			public IMessageStore Login(string user, string password)
			{
				return user == "u" && password == "p" ? Store : null;
			}
		}

		[Fact]
		public void Pop3ClientRetrievesAndDeletesMessages()
		{
			Factory f = new Factory();
			// The first message has a line starting with a dot and the second lacks a final line
			// end; each is 20 bytes, giving STAT 2 40.
			f.Store.Messages.Add("Subject: a\r\n\r\n.dot\r\n");
			f.Store.Messages.Add("Subject: b\r\n\r\nno end");
			int port = Site.FreePort();
			using (Pop3Server server = new Pop3Server(f)) {
				server.Port = port;
				server.Start();
				TcpClient client = new TcpClient();
				// The listener may not be up yet, so connecting is retried every 100 ms and gives
				// up after about 50 failures.
				for (int i = 0; !client.Connected; i++) {
					try { client.Connect(IPAddress.Loopback, port); }
					catch (SocketException) { if (i > 50) throw; System.Threading.Thread.Sleep(100); }
				}
				using (client) {
					Stream s = client.GetStream();
					Assert.StartsWith("+OK", Line(s));
					// STAT before login is refused.
					Assert.StartsWith("-ERR", Call(s, "STAT"));
					Assert.StartsWith("+OK", Call(s, "USER u"));
					Assert.StartsWith("+OK", Call(s, "PASS p"));
					Assert.Equal("+OK 2 40", Call(s, "STAT"));
					Assert.Equal("1 20|2 20", Multi(s, "LIST"));
					Assert.Equal(2, Multi(s, "UIDL").Split('|').Length);
					// The leading dot is doubled, and the empty field between the bars is the
					// blank line after the header.
					Assert.Equal("Subject: a||..dot", Multi(s, "RETR 1"));
					// The server ends the last line itself, so the closing dot stands on its own
					// line.
					Assert.Equal("Subject: b||no end", Multi(s, "RETR 2"));
					Assert.StartsWith("+OK", Call(s, "DELE 1"));
					// A deleted message leaves STAT at once, and RETR of it fails.
					Assert.Equal("+OK 1 20", Call(s, "STAT"));
					Assert.StartsWith("-ERR", Call(s, "RETR 1"));
					Assert.StartsWith("+OK", Call(s, "QUIT"));
				}
				// After the session, only message 1's delete bit is set.
				Assert.True(f.Store.Deleted[0]);
				Assert.False(f.Store.Deleted[1]);
			}
		}

		static string Call(Stream s, string cmd)
		{
			byte[] b = Encoding.ASCII.GetBytes(cmd + "\r\n");
			s.Write(b, 0, b.Length);
			return Line(s);
		}

		/// <summary>A multi-line answer's lines joined by '|', without the "+OK" line and the final ".".</summary>
		static string Multi(Stream s, string cmd)
		{
			Assert.StartsWith("+OK", Call(s, cmd));
			List<string> lines = new List<string>();
			for (string l = Line(s); l != "."; l = Line(s))
				lines.Add(l);
			return string.Join("|", lines);
		}

		/// <summary>One line; POP3 lines end in CRLF.</summary>
		static string Line(Stream s)
		{
			MemoryStream m = new MemoryStream();
			int c;
			// Reads byte by byte up to the LF, then checks and drops the CR before it.
			while ((c = s.ReadByte()) != '\n')
				m.WriteByte((byte)c);
			byte[] b = m.ToArray();
			Assert.Equal((byte)'\r', b[b.Length - 1]);
			return Encoding.ASCII.GetString(b, 0, b.Length - 1);
		}
	}
}
