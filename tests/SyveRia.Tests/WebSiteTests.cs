/*
 * Checks the update check and the help download against a local HTTP server run with python3 -m
 * http.server on a free port. The constructor walks up from the test output folder until it finds
 * a stubs folder, and takes stubs/www as the site. Serve starts the server on a given folder and
 * waits until the port accepts a connection; Dispose stops it. Tests point UpdateURL at the served
 * folder before calling into Form1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZalnoLio;

/// <summary>
/// Jobs 15 and 16: Check for updates and View help, against the stand-in for the maker's site
/// (stubs/www) served with python3 -m http.server on a loopback port.
/// </summary>
public class WebSiteTests : Host
{
	readonly int port = FreePort();
	readonly string site;
	Process web;

	public WebSiteTests()
	{
		string root = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
		site = Path.Combine(root, "stubs", "www");
		Set("POP3Port", FreePort().ToString());
		Set("SMTPPort", FreePort().ToString());
	}

	string Serve(string folder)
	{
		web = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + folder) { UseShellExecute = false, RedirectStandardError = true });
		// The Python process starts listening some time after it is launched, so WaitFor polls
		// until a TCP connection to the port succeeds.
		WaitFor(() => { try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); return true; } catch (Exception) { return false; } });
		return "http://127.0.0.1:" + port + "/";
	}

	public override void Dispose()
	{
		web.Kill();
		base.Dispose();
	}

	[Fact]
	public void UpdateCheckReportsTheNewestVersionAndInstallsANewerOne()
	{
		// Three site roots are built. The top one has the shipped version.txt. Missing offers 1.10
		// with no installer. Newer offers 9.99 with an installer, built from setup.cs with mcs,
		// that only writes installed.txt.
		string root = Path.Combine(Dir, "www");
		Directory.CreateDirectory(Path.Combine(root, "Newer"));
		Directory.CreateDirectory(Path.Combine(root, "Missing"));
		File.Copy(Path.Combine(site, "Files", "version.txt"), Path.Combine(root, "version.txt"));
		File.WriteAllText(Path.Combine(root, "Newer", "version.txt"), "9.99");
		File.WriteAllText(Path.Combine(root, "Missing", "version.txt"), "1.10");
		File.WriteAllText(Path.Combine(root, "setup.cs"), "class Setup { static void Main() { System.IO.File.WriteAllText(\"installed.txt\", \"\"); } }");
		Process.Start("mcs", "-out:" + Path.Combine(root, "Newer", "SyveRia_setup.exe") + " " + Path.Combine(root, "setup.cs")).WaitForExit();
		string url = Serve(root);
		StartTray();

		string status = null;
		Set("UpdateURL", url);
		When("Update", u => { status = Field<Label>(u, "lblStatus").Text; Click(u, "Close"); });
		Form1.CheckUpdates(null, EventArgs.Empty);
		// The shipped version.txt matches the running version 1.02, so no update is offered.
		Assert.Equal("You have the newest version (1.02).", status);

		Set("UpdateURL", url + "Missing/");
		When("Update", u =>
		{
			Assert.Equal("Version 1.10 is available. You have version 1.02.", Field<Label>(u, "lblStatus").Text);
			Click(u, "Download and install");
			status = Field<Label>(u, "lblStatus").Text;
			Click(u, "Close");
		});
		Form1.CheckUpdates(null, EventArgs.Empty);
		// A failed download must show the error in the status label and must not close the
		// program.
		Assert.StartsWith("Unable to download the update. The error was:", status);
		Assert.False(Form1.IsClosing);

		Set("UpdateURL", url + "Newer/");
		When("Update", u => Click(u, "Download and install"));
		Form1.CheckUpdates(null, EventArgs.Empty);
		// installed.txt is written by relative path, so it appears in Dir. Starting the installer
		// must close the program and stop its services, which leaves Start enabled.
		WaitFor(() => File.Exists(Path.Combine(Dir, "installed.txt")));
		Assert.True(Form1.IsClosing);
		Assert.True(Form1.miStart.Enabled);
	}

	[Fact]
	public void ViewHelpDownloadsTheManualWhenAbsent()
	{
		Set("UpdateURL", Serve(site) + "Files/");
		bool offered = false;
		// The first message box offers to download the manual and Yes accepts it; the second When,
		// set up inside it, answers the box that follows.
		When("MessageBoxForm", m =>
		{
			offered = true;
			Click(m, "Yes");
			// no PDF viewer on this host: the program says it cannot show the file
			When("MessageBoxForm", shown => Click(shown, "OK"));
		});
		Form1.ViewHelp(null, EventArgs.Empty);

		Assert.True(offered);
		// The downloaded manual must match the site's file byte for byte.
		Assert.Equal(File.ReadAllBytes(Path.Combine(site, "Files", "SELBELIX_man.pdf")), File.ReadAllBytes(Path.Combine(Dir, "SELBELIX_man.pdf")));
	}
}
