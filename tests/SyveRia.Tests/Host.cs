using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZalnoLio;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What Main does behind the licence check, on a fresh program folder and empty settings.
/// Every test class derives from it; Dispose stops the services.
/// </summary>
public class Host : IDisposable
{
	public readonly string Dir;

	public Host()
	{
		Dir = Path.Combine(Path.GetTempPath(), "syveria-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		foreach (string art in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
			if (art.EndsWith(".ico") || art.EndsWith(".bmp")) File.Copy(art, Path.Combine(Dir, Path.GetFileName(art)));
		Directory.SetCurrentDirectory(Dir);
		StaticSystem.SaveCWD();

		Registry.CurrentUser.DeleteSubKeyTree("Software\\SyveRia", false);
		// Windows always has this key; Form1.GetStartUp opens it.
		Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run").Close();
		Set("CheckPeriod", "600");
		Set("SendImmediate", "F");
		Form1.MaxMailboxes = 5;
	}

	public static void Set(string name, string value)
	{
		StaticSystem.SetRegValue(name, value);
	}

	/// <summary>The tray icon and menu as Main builds them, then StartServices.</summary>
	public void StartTray()
	{
		Form1.IsClosing = false;
		Form1.SELBELIXIcon = new NotifyIcon();
		Form1.miConfigure = new MenuItem();
		Form1.miStart = new MenuItem();
		Form1.miRestart = new MenuItem();
		Form1.miStop = new MenuItem();
		Form1.miUpdate = new MenuItem();
		Form1.miClose = new MenuItem();
		Form1.miHelp = new MenuItem();
		Form1.miCheck = new MenuItem();
		Form1.StartServices();
		// the send-and-receive service checks once at start; wait for that pass to end
		WaitFor(() => Log().Contains("All mail received"));
	}

	public virtual void Dispose()
	{
		if (Form1.miStop != null && Form1.miStop.Enabled) Form1.StopServices();
		Form1.miStop = null;
		Registry.CurrentUser.DeleteSubKeyTree("Software\\SyveRia", false);
	}

	public string Log()
	{
		string file = Path.Combine(Dir, DateTime.Today.ToString("yyyy-MM-dd") + ".log");
		if (!File.Exists(file)) return "";
		using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			return new StreamReader(fs).ReadToEnd();
	}

	public string[] Mail(string folder)
	{
		string path = Path.Combine(Dir, folder);
		return Directory.Exists(path) ? Directory.GetFiles(path, "*.eml") : new string[0];
	}

	public void WriteMail(string folder, string name, string text)
	{
		Directory.CreateDirectory(Path.Combine(Dir, folder));
		File.WriteAllText(Path.Combine(Dir, folder, name), text);
	}

	public static void WaitFor(Func<bool> done)
	{
		DateTime end = DateTime.Now.AddSeconds(30);
		while (!done())
		{
			Assert.True(DateTime.Now < end, "timed out waiting");
			Application.DoEvents();
			Thread.Sleep(100);
		}
	}

	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>
	/// A remote mail server for the error paths the program's own servers never take: it sends its
	/// replies in turn, one for each line it reads (all the lines of a message after a 354), writes
	/// each line end in a second packet, and a null reply hangs up.
	/// </summary>
	public static int Peer(params string[] replies)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		new Thread(() =>
		{
			using (Socket s = listener.AcceptSocket())
			{
				StreamReader reader = new StreamReader(new NetworkStream(s));
				foreach (string reply in replies)
				{
					if (reply == null) break;
					s.Send(Encoding.ASCII.GetBytes(reply + "\r"));
					Thread.Sleep(100);
					s.Send(Encoding.ASCII.GetBytes("\n"));
					string line = reader.ReadLine();
					while (reply.StartsWith("354") && line != null && line != ".") line = reader.ReadLine();
				}
			}
			listener.Stop();
		}) { IsBackground = true }.Start();
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	// ---- the settings window and its dialogs, driven as a user would ----

	/// <summary>Acts on the first shown form whose class is named typeName, from inside its modal loop.</summary>
	public static void When(string typeName, Action<Form> act)
	{
		System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
		DateTime end = DateTime.Now.AddSeconds(30);
		t.Interval = 100;
		t.Tick += delegate
		{
			Form shown = null;
			foreach (Form f in Application.OpenForms)
				if (f.GetType().Name == typeName && f.Visible) shown = f;
			if (shown == null && DateTime.Now < end) return;
			t.Stop();
			t.Dispose();
			if (shown != null) act(shown);
		};
		t.Start();
	}

	public static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	/// <summary>Runs the event handler a control of the form is wired to.</summary>
	public static void Call(object o, string handler)
	{
		o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
	}

	/// <summary>Clicks the button named buttonText on the form (a message box's "OK", "Yes", ...).</summary>
	public static void Click(Control c, string buttonText)
	{
		foreach (Control child in c.Controls)
		{
			if (child is Button && child.Text.Replace("&", "") == buttonText) { ((Button)child).PerformClick(); return; }
			Click(child, buttonText);
		}
	}
}

/// <summary>A mail client's side of a POP3 or SMTP conversation, a line at a time.</summary>
public class LineClient : IDisposable
{
	readonly TcpClient client;
	readonly StreamReader reader;
	readonly StreamWriter writer;

	public LineClient(int port, string host = "127.0.0.1")
	{
		client = new TcpClient(host, port);
		client.ReceiveTimeout = 10000;
		reader = new StreamReader(client.GetStream());
		writer = new StreamWriter(client.GetStream());
		writer.NewLine = "\r\n";
		writer.AutoFlush = true;
	}

	public string Read()
	{
		return reader.ReadLine();
	}

	/// <summary>Sends a line and returns the first line of the answer.</summary>
	public string Say(string line)
	{
		writer.WriteLine(line);
		return reader.ReadLine();
	}

	/// <summary>Reads a multi-line answer up to its closing ".".</summary>
	public string ReadToDot()
	{
		string text = "";
		for (string line = reader.ReadLine(); line != "."; line = reader.ReadLine()) text += line + "\n";
		return text;
	}

	public void Dispose()
	{
		client.Close();
	}
}
