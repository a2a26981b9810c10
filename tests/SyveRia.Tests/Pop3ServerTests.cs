/*
 * Runs the program's POP3 service on a free port with one user and two stored messages, then
 * drives a client through login, mailbox locking, the connection limit, listing, reading and
 * deleting; only the message deleted before QUIT is removed from disk.
 */
using System.IO;
using Xunit;
using ZalnoLio;

/// <summary>Job 10: a mail client on the POP3 port.</summary>
public class Pop3ServerTests : Host
{
	[Fact]
	public void ClientReadsAndDeletesMailOverPop3()
	{
		int port = FreePort();
		Set("POP3Port", port.ToString());
		// Two allowed connections: the second gets a greeting, the third is turned away at once.
		Set("POP3Conns", "2");
		Set("User0", "alice|secret|alice@syveria.test");
		WriteMail("alice", "first.eml", "Subject: one\r\n\r\n.\r\nline 2\r\nline 3\r\n");
		WriteMail("alice", "second.eml", "Subject: two\r\n\r\nsecond body\r\n.\r\n.dot\r\nend\r\n");
		StartTray();

		using (LineClient pop = new LineClient(port))
		{
			Assert.StartsWith("+OK", pop.Read());
			Assert.StartsWith("+OK", pop.Say("USER alice"));
			Assert.StartsWith("-ERR", pop.Say("PASS wrong"));
			Assert.StartsWith("+OK", pop.Say("PASS secret"));

			using (LineClient second = new LineClient(port))
			{
				second.Read();
				Assert.Equal("-ERR Mailbox for alice is locked.", second.Say("USER alice"));
				using (LineClient third = new LineClient(port))
					Assert.StartsWith("-ERR Maximum connections", third.Read());
			}

			// STAT's octet count is expected to equal the summed file sizes.
			long size = new FileInfo(Path.Combine(Dir, "alice", "first.eml")).Length + new FileInfo(Path.Combine(Dir, "alice", "second.eml")).Length;
			Assert.Equal("+OK 2 " + size, pop.Say("STAT"));
			Assert.StartsWith("+OK", pop.Say("LIST"));
			Assert.Equal(2, pop.ReadToDot().Split('\n').Length - 1);
			Assert.StartsWith("+OK", pop.Say("UIDL"));
			string uidl = pop.ReadToDot();
			Assert.Contains("first", uidl);
			Assert.Contains("second", uidl);

			// The test takes UIDL order as message-number order, so the number for first.eml comes
			// from where its name appears.
			int first = uidl.IndexOf("first") < uidl.IndexOf("second") ? 1 : 2;
			Assert.StartsWith("+OK", pop.Say("TOP " + first + " 1"));
			// lines that begin with a dot go out with a second one
			Assert.Equal("Subject: one\n\n..\n", pop.ReadToDot());
			Assert.StartsWith("+OK", pop.Say("RETR " + (3 - first)));
			Assert.Contains("second body\n..\n..dot\nend\n", pop.ReadToDot());

			Assert.StartsWith("+OK", pop.Say("DELE " + first));
			// A deleted message can no longer be read; RSET undoes the deletion, so DELE succeeds
			// again.
			Assert.StartsWith("-ERR", pop.Say("TOP " + first + " 1"));
			Assert.StartsWith("-ERR", pop.Say("RETR " + first));
			Assert.StartsWith("+OK", pop.Say("RSET"));
			Assert.StartsWith("+OK", pop.Say("DELE " + first));
			Assert.StartsWith("+OK 1 ", pop.Say("STAT"));
			Assert.StartsWith("+OK", pop.Say("QUIT"));
		}

		// The file goes only after QUIT, so the test polls the folder.
		WaitFor(() => Mail("alice").Length == 1);
		Assert.EndsWith("second.eml", Mail("alice")[0]);
	}
}
