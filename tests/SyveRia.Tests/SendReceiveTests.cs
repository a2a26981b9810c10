/*
 * Runs the tray program's send and receive step end to end. Each test writes settings through Set,
 * places .eml files in folders under Dir, starts the tray, then checks which folders hold mail and
 * what the log says. The constructor puts the program's own SMTP and POP3 servers on two free
 * ports. Through SendViaServer and SendViaPort it also makes outgoing mail go back into that same
 * SMTP server, so the local servers act as the remote side. Three users are defined as
 * name|password|address, and tests override single values before StartTray when they need another
 * setup.
 */
using System;
using System.IO;
using Xunit;
using ZalnoLio;

/// <summary>
/// Jobs 12 and 13: the send-and-receive service, with the program's own SMTP and POP3 servers on
/// loopback ports as the remote side.
/// </summary>
public class SendReceiveTests : Host
{
	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own pair of free ports and
	/// servers from different tests do not collide.
	/// </summary>
	readonly int smtpPort = FreePort();
	readonly int pop3Port = FreePort();

	public SendReceiveTests()
	{
		Set("SMTPPort", smtpPort.ToString());
		Set("POP3Port", pop3Port.ToString());
		Set("User0", "alice|pw|alice@syveria.test");
		Set("User1", "bob|pw|bob@syveria.test");
		Set("User2", "remote|pw|remote@syveria.test");
		Set("SendViaServer", "127.0.0.1");
		Set("SendViaPort", smtpPort.ToString());
	}

	[Fact]
	public void OutboxIsSentViaTheSmtpServerAtStart()
	{
		// The x-sender and x-receiver lines carry the envelope. The body holds a line starting
		// with a dot and a line with a lone dot, and both must survive the trip out and back
		// unchanged, as the Contains check verifies.
		WriteMail("Outbox", "out.eml", "x-sender: carol@outside.invalid\r\nx-receiver: alice@syveria.test\r\nSubject: queued\r\n\r\n.leading dot\r\n.\r\nafter the dot\r\n");
		StartTray();

		Assert.Empty(Mail("Outbox"));
		string mail = File.ReadAllText(Mail("alice")[0]);
		Assert.Contains("Subject: queued\r\n\r\n.leading dot\r\n.\r\nafter the dot", mail);
		Assert.Contains("E-mail sent from carol@outside.invalid to alice@syveria.test", Log());
	}

	[Fact]
	public void MailIsSentStraightToADomainWithNoMailHost()
	{
		// Port 25 and an empty relay host make the program deliver to the recipient's domain
		// itself. The test expects bob@localhost to be reached through this program's own server
		// listening on 25.
		Set("SMTPPort", "25");
		Set("User1", "bob|pw|bob@localhost");
		Set("SendViaServer", "");
		WriteMail("Outbox", "out.eml", "x-sender: carol@outside.invalid\r\nx-receiver: bob@localhost\r\n\r\nhi\r\n");
		StartTray();

		Assert.Empty(Mail("Outbox"));
		Assert.Single(Mail("bob"));
	}

	[Fact]
	public void ATemporaryFailureKeepsTheMailInTheOutbox()
	{
		// The scripted peer greets, accepts the hello and answers the next command with 451. The
		// send must log that reply and leave the file in the Outbox.
		Set("SendViaPort", Peer("220 peer", "250 hello", "451 try again later", "250 ok", "354 go on", "250 queued", "221 bye").ToString());
		WriteMail("Outbox", "out.eml", "x-sender: carol@outside.invalid\r\nx-receiver: dave@elsewhere.invalid\r\n\r\nhi\r\n");
		StartTray();

		Assert.Contains("451 try again later", Log());
		Assert.Single(Mail("Outbox"));
	}

	[Fact]
	public void AServerThatHangsUpEndsTheSend()
	{
		// The peer greets and then reaches the null entry that ends its script; the mail must stay
		// queued.
		Set("SendViaPort", Peer("220 peer", null).ToString());
		WriteMail("Outbox", "out.eml", "x-sender: carol@outside.invalid\r\nx-receiver: dave@elsewhere.invalid\r\n\r\nhi\r\n");
		StartTray();

		Assert.Single(Mail("Outbox"));
	}

	[Fact]
	public void SendImmediatelyPicksUpNewOutboxMail()
	{
		// With SendImmediate on, a file written after start is sent without any CheckMail call, so
		// the test can only wait for the Outbox to empty.
		Set("SendImmediate", "T");
		StartTray();
		WriteMail("Outbox", "out.eml", "x-sender: carol@outside.invalid\r\nx-receiver: bob@syveria.test\r\nSubject: now\r\n\r\nhi\r\n");

		// the mail reaches bob's folder before it leaves the Outbox
		WaitFor(() => Mail("Outbox").Length == 0);
		Assert.Single(Mail("bob"));
	}

	[Fact]
	public void WithAPasswordSetSendingTriesEhloFirst()
	{
		// With a username and password set, the log must show both an EHLO and a HELO, each naming
		// the sender's domain outside.invalid.
		Set("SendViaUsername", "carol");
		Set("SendViaPassword", "secret");
		StartTray();
		WriteMail("Outbox", "out.eml", "x-sender: carol@outside.invalid\r\nx-receiver: bob@syveria.test\r\nSubject: with auth\r\n\r\nhi\r\n");
		// CheckMail runs one send-and-receive pass by hand, for mail written after StartTray.
		Form1.CheckMail(null, EventArgs.Empty);

		Assert.Empty(Mail("Outbox"));
		Assert.Single(Mail("bob"));
		Assert.Contains("SMTP EXT...S...EHLO outside.invalid", Log());
		Assert.Contains("SMTP EXT...S...HELO outside.invalid", Log());
	}

	[Fact]
	public void Pop3AccountIsCollectedAndDeleted()
	{
		// POP3Conn0 is description|server|port|user|password|leave-copy; F means the message is
		// removed from the remote folder after download.
		Set("POP3Conn0", "Remote|127.0.0.1|" + pop3Port + "|remote|pw|F");
		WriteMail("remote", "m1.eml", "From: carol@outside.invalid\r\nTo: Alice <alice@syveria.test>\r\nSubject: collected\r\n\r\nhi\r\n");
		StartTray();

		Assert.Single(Mail("alice"));
		Assert.Contains("Subject: collected", File.ReadAllText(Mail("alice")[0]));
		// Removal on the server side is waited for rather than asserted at once, since it may
		// finish after the local file appears.
		WaitFor(() => Mail("remote").Length == 0);
	}

	[Fact]
	public void Pop3AccountLeavingACopyIsNotFetchedTwice()
	{
		// With leave-copy T the message stays on the server. The second CheckMail pass must not
		// fetch it again, and the host-named .prev file in Dir is where seen messages are kept.
		Set("POP3Conn0", "Remote|127.0.0.1|" + pop3Port + "|remote|pw|T");
		WriteMail("remote", "m1.eml", "From: carol@outside.invalid\r\nTo: bob@syveria.test\r\n\r\nhi\r\n");
		StartTray();
		Form1.CheckMail(null, EventArgs.Empty);

		Assert.Single(Mail("bob"));
		Assert.Single(Mail("remote"));
		Assert.True(File.Exists(Path.Combine(Dir, "127.0.0.1.prev")));
	}

	[Fact]
	public void AMessageThatFailedToArriveIsNotRecordedAsSeen()
	{
		// The scripted peer lists two messages, answers the first retrieve with -ERR and sends the
		// second with a dot-stuffed line. Only the id kept may be written to .prev, and ..dot must
		// arrive as .dot.
		int peer = Peer("+OK ready", "+OK", "+OK", "+OK 2 40", "+OK\r\n1 lost\r\n2 kept\r\n.", "-ERR not now",
			"+OK\r\nTo: bob@syveria.test\r\n\r\n..dot\r\n.", "+OK bye");
		Set("POP3Conn0", "Peer|127.0.0.1|" + peer + "|remote|pw|T");
		StartTray();

		Assert.Equal("kept", File.ReadAllText(Path.Combine(Dir, "127.0.0.1.prev")));
		Assert.Contains("\r\n.dot\r\n", File.ReadAllText(Mail("bob")[0]));
	}

	[Fact]
	public void DropFolderIsEmptiedIntoTheUsersFoldersWithAnArchiveCopy()
	{
		// Drop-folder files are shared out by their To and Cc addresses, and KeepCopy T adds one
		// copy in Archive.
		Set("DropFolder", Path.Combine(Dir, "drop"));
		Set("KeepCopy", "T");
		WriteMail("drop", "a.eml", "From: carol@outside.invalid\r\nTo: alice@syveria.test\r\nCc: bob@syveria.test\r\n\r\nhi\r\n");
		StartTray();

		Assert.Empty(Mail("drop"));
		Assert.Single(Mail("alice"));
		Assert.Single(Mail("bob"));
		Assert.Single(Mail("Archive"));
	}

	/// <summary>
	/// UNDAction 0 keeps undeliverable mail in Undeliverable, 1 bounces it to the sender bob, 2
	/// leaves it nowhere, and 3 forwards it to the ForwardUNDTo user alice.
	/// </summary>
	[Theory]
	[InlineData(0, "Undeliverable")]
	[InlineData(1, "bob")]
	[InlineData(2, null)]
	[InlineData(3, "alice")]
	public void UndeliverableMailFollowsTheChosenAction(int action, string folder)
	{
		Set("DropFolder", Path.Combine(Dir, "drop"));
		Set("UNDAction", action.ToString());
		Set("ForwardUNDTo", "alice");
		StartTray();
		WriteMail("drop", "a.eml", "From: bob@syveria.test\r\nTo: nobody@syveria.test\r\nSubject: lost\r\n\r\nhi\r\n");
		Form1.CheckMail(null, EventArgs.Empty);
		// a bounce is queued by the receive step and leaves at the next send
		Form1.CheckMail(null, EventArgs.Empty);

		Assert.Empty(Mail("drop"));
		Assert.Empty(Mail("Outbox"));
		foreach (string user in new string[] { "Undeliverable", "alice", "bob" })
			Assert.Equal(user == folder ? 1 : 0, Mail(user).Length);
		if (action == 1)
			Assert.Contains("Delivery to the following recipient(s) failed:", File.ReadAllText(Mail("bob")[0]));
	}
}
