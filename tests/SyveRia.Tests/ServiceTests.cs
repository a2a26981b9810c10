/*
 * Checks the tray menu's Start, Stop and Close items and the settings window's Close against the
 * two local servers on free ports. Answers decides whether a port greets a fresh client, which is
 * how these tests tell that a server is listening. Clients held open across a stop show whether
 * existing connections are ended too.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using ZalnoLio;

/// <summary>Jobs 2, 14 and 17: the tray menu's service items and the settings window's Close.</summary>
public class ServiceTests : Host
{
	readonly int smtpPort = FreePort();
	readonly int pop3Port = FreePort();

	public ServiceTests()
	{
		Set("SMTPPort", smtpPort.ToString());
		Set("POP3Port", pop3Port.ToString());
	}

	/// <summary>
	/// Returns true only when a new connection gets a first line. A refused connection throws
	/// SocketException and counts as not listening, and a connection closed at once reads null.
	/// </summary>
	static bool Answers(int port)
	{
		try
		{
			using (LineClient client = new LineClient(port)) return client.Read() != null;
		}
		catch (SocketException)
		{
			return false;
		}
	}

	[Fact]
	public void StopClosesPortsAndConnectionsAndStartOpensThem()
	{
		StartTray();
		Assert.False(Form1.miStart.Enabled);
		Assert.True(Form1.miStop.Enabled);
		LineClient pop3 = new LineClient(pop3Port);
		LineClient smtp = new LineClient(smtpPort);
		LineClient smtp2 = new LineClient(smtpPort);
		pop3.Read();
		smtp.Read();
		smtp2.Read();

		// stop then start at once, as closing the settings window does
		Form1.StopServices(null, EventArgs.Empty);
		Assert.True(Form1.miStart.Enabled);
		Assert.False(Form1.miStop.Enabled);
		Assert.False(Answers(pop3Port));
		Assert.False(Answers(smtpPort));
		Form1.StartServices(null, EventArgs.Empty);

		// Clients opened before the stop must have been closed by it rather than carried over to
		// the restarted servers, so their next read gets null.
		Assert.Null(pop3.Read());
		Assert.Null(smtp.Read());
		Assert.Null(smtp2.Read());
		Assert.True(Answers(pop3Port));
		Assert.True(Answers(smtpPort));
		Assert.False(Form1.miStart.Enabled);

		// CloseUp must mark the program as closing and leave both ports shut.
		Form1.CloseUp(null, EventArgs.Empty);
		Assert.True(Form1.IsClosing);
		Assert.False(Answers(pop3Port));
		Assert.False(Answers(smtpPort));
	}

	[Fact]
	public void ClosingTheSettingsWindowRestartsTheServicesWithItsSettings()
	{
		StartTray();
		int newPort = FreePort();
		When("Form1", form =>
		{
			// Changing the POP3 port and the SMTP choice, then pressing Close, must save the new
			// port and restart the servers. Afterwards only the new POP3 port answers.
			Field<NumericUpDown>(form, "udPOP3Port").Value = newPort;
			Field<RadioButton>(form, "rbUseInternalSMTP").Checked = true;
			Click(form, "Close");
		});
		Form1.OpenConfigure(null, EventArgs.Empty);

		Assert.Equal(newPort.ToString(), StaticSystem.GetRegValue("POP3Port"));
		Assert.True(Answers(newPort));
		Assert.False(Answers(pop3Port));
		Assert.False(Answers(smtpPort));
	}

	[Fact]
	public void ConnectionsEndingAtOnceAreAllClosed()
	{
		// The limits are raised to 100 so forty clients per round stay under them. Disposing the
		// clients in parallel ends many connections at the same moment, and both servers'
		// connection lists must still drain to zero while accepting new clients.
		Set("SMTPConns", "100");
		Set("POP3Conns", "100");
		StartTray();
		for (int round = 0; round < 10; round++)
		{
			List<LineClient> clients = new List<LineClient>();
			for (int i = 0; i < 40; i++)
			{
				clients.Add(new LineClient(i % 2 == 0 ? smtpPort : pop3Port));
				clients[i].Read();
			}
			Parallel.ForEach(clients, client => client.Dispose());
		}

		WaitFor(() => SMTPServer.arrConns.Count == 0 && POP3Server.arrConns.Count == 0);
		Assert.True(Answers(smtpPort));
		Assert.True(Answers(pop3Port));
	}

	[Fact]
	public void IdleConnectionsAreClosedAfterTheTimeout()
	{
		// A timeout of 0 closes each idle connection right after its greeting. The second Read
		// sees that as null, and the log records it with the connection number.
		Set("POP3Timeout", "0");
		Set("SMTPTimeout", "0");
		StartTray();
		using (LineClient pop3 = new LineClient(pop3Port))
		using (LineClient smtp = new LineClient(smtpPort))
		{
			pop3.Read();
			smtp.Read();
			Assert.Null(pop3.Read());
			Assert.Null(smtp.Read());
		}
		Assert.Matches(@"POP3 INT\.\.\.S\.\.\.Connection \(\d+\) timed out", Log());
		Assert.Matches(@"SMTP INT\.\.\.S\.\.\.Connection \(\d+\) timed out", Log());
	}
}
