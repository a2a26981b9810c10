/*
 * Talks to the program's SMTP server as a mail client over a LineClient on a free port, with alice
 * and bob as local users. Send runs MAIL FROM, RCPT TO and DATA and returns the answer to the
 * message, or the refusal of the recipient. One test checks that delivery applies junk.dat and
 * attach.dat and removes dot-stuffing. The other checks when mail for a remote address is relayed
 * or refused, and that accepted remote mail is queued in the Outbox behind x-sender and x-receiver
 * lines.
 */
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

/// <summary>Job 11: a mail client on the SMTP port.</summary>
public class SmtpServerTests : Host
{
	readonly int port = FreePort();

	public SmtpServerTests()
	{
		Set("SMTPPort", port.ToString());
		Set("POP3Port", FreePort().ToString());
		Set("User0", "alice|secret|alice@syveria.test");
		Set("User1", "bob|secret|bob@syveria.test");
	}

	/// <summary>
	/// MAIL FROM must be accepted. A refused RCPT is returned as it stands and DATA is skipped, so
	/// callers can check the refusal; otherwise the message is ended with a line holding a single
	/// dot.
	/// </summary>
	static string Send(LineClient smtp, string from, string to, string message)
	{
		Assert.StartsWith("250", smtp.Say("MAIL FROM:<" + from + ">"));
		string answer = smtp.Say("RCPT TO:<" + to + ">");
		if (!answer.StartsWith("250")) return answer;
		Assert.StartsWith("354", smtp.Say("DATA"));
		return smtp.Say(message + "\r\n.");
	}

	[Fact]
	public void LocalMailIsDeliveredThroughTheJunkAndAttachmentFilters()
	{
		File.WriteAllText(Path.Combine(Dir, "junk.dat"), "spammer@*\r\n");
		File.WriteAllText(Path.Combine(Dir, "attach.dat"), "*.exe\r\n");
		StartTray();

		using (LineClient smtp = new LineClient(port))
		{
			Assert.StartsWith("220", smtp.Read());
			Assert.StartsWith("250", smtp.Say("HELO client"));
			// notes.exe.txt ends in .txt, so only run.exe matches *.exe. The closing line ..dotted
			// line must arrive with a single dot.
			Assert.StartsWith("250", Send(smtp, "friend@outside.invalid", "alice@syveria.test",
				"Subject: files\r\n\r\n------=_NextPart_1\r\nContent-Type: text/plain\r\n\r\nHello\r\n" +
				"------=_NextPart_1\r\nContent-Disposition: attachment; filename=\"run.exe\"\r\n\r\nTVqQAAMAAAAEAAAA\r\n" +
				"------=_NextPart_1\r\nContent-Disposition: attachment; filename=\"notes.exe.txt\"\r\n\r\nbm90ZXM=\r\n------=_NextPart_1--\r\n..dotted line"));
			Assert.StartsWith("250", Send(smtp, "spammer@junk.invalid", "alice@syveria.test", "Subject: buy\r\n\r\nbuy now"));
			Assert.StartsWith("250", Send(smtp, "nospammer@junk.invalid", "bob@syveria.test", "Subject: not junk\r\n\r\nhi"));
			Assert.StartsWith("221", smtp.Say("QUIT"));
		}

		WaitFor(() => Mail("alice").Length > 0);
		// Only one mail is in alice's folder: the spammer's mail to her must not be there.
		Assert.Single(Mail("alice"));
		string mail = File.ReadAllText(Mail("alice")[0]);
		Assert.Contains("Hello", mail);
		Assert.Contains("The attachment \"run.exe\" was removed", mail);
		Assert.DoesNotContain("TVqQAAMAAAAEAAAA", mail);
		Assert.Contains("bm90ZXM=", mail);
		Assert.Contains("\r\n.dotted line", mail);
		Assert.DoesNotContain("..dotted", mail);
		WaitFor(() => Mail("bob").Length == 1);
	}

	[Fact]
	public void RelayingFollowsTheSettingAndLocalSendersQueueInTheOutbox()
	{
		File.WriteAllText(Path.Combine(Dir, "trusted.dat"), "trusted@outside.invalid\r\n");
		StartTray();

		using (LineClient smtp = new LineClient(port))
		{
			smtp.Read();
			// With relaying off, mail from an outside sender to an outside recipient is refused,
			// and the reply shows the sender in upper case.
			Assert.Equal("550 Unable to relay for FRIEND@OUTSIDE.INVALID", Send(smtp, "friend@outside.invalid", "someone@elsewhere.invalid", ""));
			// Relaying 1 still refuses this sender but lets the trusted.dat address through. The
			// value is changed mid-session, so the server must read it again per command.
			Set("Relaying", "1");
			Assert.StartsWith("550", Send(smtp, "friend@outside.invalid", "someone@elsewhere.invalid", ""));
			Assert.StartsWith("250", smtp.Say("RSET"));
			Assert.StartsWith("250", Send(smtp, "trusted@outside.invalid", "someone@elsewhere.invalid", "Subject: trusted\r\n\r\nrelayed"));
			Set("Relaying", "0");
			// With relaying off again, a local user's address as sender over loopback is accepted
			// and queued for sending.
			Assert.StartsWith("250", Send(smtp, "bob@syveria.test", "someone@elsewhere.invalid", "Subject: out\r\n\r\nfrom bob"));
		}

		// from an address outside the local network, a local user's address does not make a local sender
		foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
			foreach (UnicastIPAddressInformation u in n.GetIPProperties().UnicastAddresses)
			{
				byte[] b = u.Address.GetAddressBytes();
				// Only public IPv4 addresses of this host are tried: loopback and the 10, 172.16
				// to 172.31 and 192.168 private ranges are skipped. On a host without such an
				// address the loop sends nothing.
				if (u.Address.AddressFamily != AddressFamily.InterNetwork || b[0] == 127 || b[0] == 10 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168)) continue;
				using (LineClient smtp = new LineClient(port, u.Address.ToString()))
				{
					smtp.Read();
					Assert.StartsWith("550", Send(smtp, "bob@syveria.test", "someone@elsewhere.invalid", ""));
				}
			}

		// Two mails are queued, the trusted relay and bob's, and each Outbox file starts with
		// x-sender and x-receiver lines ahead of the original headers.
		WaitFor(() => Mail("Outbox").Length == 2);
		string all = (File.ReadAllText(Mail("Outbox")[0]) + File.ReadAllText(Mail("Outbox")[1])).Replace("\r", "");
		Assert.Contains("x-sender: bob@syveria.test\nx-receiver: someone@elsewhere.invalid\nSubject: out", all);
		Assert.Contains("x-sender: trusted@outside.invalid", all);
	}
}
