/*
 * Settings window and tray controller for a mail service program. The static side, entered through
 * Main, checks a licence and sets the mailbox limit. It then builds a notification-area icon with
 * a context menu and starts the POP3 server, the SMTP server (unless the UseIIS registry flag is
 * set) and the send/receive worker, and pumps messages until IsClosing is set. The Configure menu
 * item opens a Form1 instance, whose constructor reads every setting from the registry and from
 * trusted.dat, junk.dat and attach.dat in the program folder. Apply or Close writes them back in
 * the same formats, and the services are then restarted so they pick up the new values.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZalnoLio
{
	/// <summary>
	/// Instance members drive the modal settings dialog. Static members own the tray icon, the
	/// menu, the running services and the shutdown flag, and they outlive any dialog instance.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabUsers;
		private System.Windows.Forms.Button btnAddAccount;
		private System.Windows.Forms.Button btnEditAccount;
		private System.Windows.Forms.Button btnRemoveAccount;
		/// <summary>
		/// In-memory POP3Connection list edited on the POP3 Client tab. Its order gives the
		/// registry suffixes POP3Conn0, POP3Conn1 and so on when saved.
		/// </summary>
		ArrayList arrPOP3Connections;
		/// <summary>
		/// UserDetails list behind lbUsers and cbForwardUNDTo. LoadUsers adds entries in list
		/// order, so index i here matches row i in lbUsers, which the edit and delete handlers rely
		/// on.
		/// </summary>
		public ArrayList arrUsers;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown udIncomingCheck;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListBox lbUsers;
		private System.Windows.Forms.Button btnNewUser;
		private System.Windows.Forms.Button btnEditUser;
		private System.Windows.Forms.Button btnDeleteUser;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.RadioButton rbForwardUND;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.RadioButton rbLeaveUND;
		private System.Windows.Forms.RadioButton rbReturnUND;
		private System.Windows.Forms.RadioButton rbDeleteUND;
		private System.Windows.Forms.TabPage tabPOP3Client;
		private System.Windows.Forms.TabPage tabSMTPClient;
		private System.Windows.Forms.TabPage tabTrustedList;
		private System.Windows.Forms.TabPage tabPOP3Server;
		private System.Windows.Forms.TabPage tabSMTPServer;
		private System.Windows.Forms.TabPage tabAttachments;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.NumericUpDown udSMTPPort;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox tbDropFolder;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.GroupBox gbPOP3Settings;
		private System.Windows.Forms.NumericUpDown udPOP3Timeout;
		private System.Windows.Forms.NumericUpDown udPOP3Conns;
		private System.Windows.Forms.NumericUpDown udPOP3Port;
		private System.Windows.Forms.RadioButton rbUseInternalSMTP;
		private System.Windows.Forms.Button btnBrowseDropFolder;
		private System.Windows.Forms.RadioButton rbUseCWMESMTP;
		private System.Windows.Forms.NumericUpDown udSMTPConns;
		private System.Windows.Forms.NumericUpDown udSMTPTimeout;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ColumnHeader chPOP3Server;
		private System.Windows.Forms.ColumnHeader chUserName;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ListView lvPOP3Servers;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox cbSendDirect;
		private System.Windows.Forms.CheckBox cbSendVia;
		private System.Windows.Forms.GroupBox gbSendVia;
		private System.Windows.Forms.TextBox tbSendViaServer;
		private System.Windows.Forms.TextBox tbSendViaUsername;
		private System.Windows.Forms.TextBox tbSendViaPassword;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.ListBox lbTrusted;
		private System.Windows.Forms.Button btnAddTrusted;
		private System.Windows.Forms.ComboBox cbRelaying;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.ListBox lbJunkSenders;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Button btnAddJunkSender;
		private System.Windows.Forms.Button btnDeleteJunkSender;
		private System.Windows.Forms.RadioButton rbAttachExcept;
		private System.Windows.Forms.RadioButton rbAttachOnly;
		private System.Windows.Forms.Button btnAddFileType;
		private System.Windows.Forms.Button btnDeleteFileType;
		private System.Windows.Forms.CheckBox cbAcceptTrusted;
		private System.Windows.Forms.CheckBox cbAcceptInternal;
		private System.Windows.Forms.ListView lvAttachments;
		private System.Windows.Forms.ColumnHeader chPattern;
		private System.Windows.Forms.ColumnHeader chFileType;
		private System.Windows.Forms.GroupBox gbCWMESMTP;
		private System.Windows.Forms.TabPage tabJunkSenders;
		private System.Windows.Forms.NumericUpDown udSendViaPort;
		private System.Windows.Forms.ComboBox cbForwardUNDTo;
		private System.Windows.Forms.Button btnDeleteTrusted;
		/// <summary>
		/// Tray icon shared by the static service handlers. Its image switches between Stopped.ico,
		/// Running.ico and Check.ico to show service state.
		/// </summary>
		public static System.Windows.Forms.NotifyIcon SELBELIXIcon;
		public static System.Windows.Forms.ContextMenu SELBELIXMenu;
		public static System.Windows.Forms.MenuItem miConfigure;
		public static System.Windows.Forms.MenuItem miStart;
		public static System.Windows.Forms.MenuItem miRestart;
		public static System.Windows.Forms.MenuItem miStop;
		public static System.Windows.Forms.MenuItem miUpdate;
		public static System.Windows.Forms.MenuItem miClose;
		public static System.Windows.Forms.MenuItem miHelp;
		public static System.Windows.Forms.MenuItem miCheck;
		public static string Version = "1.02";
		/// <summary>
		/// Background bitmap loaded by each Form1 constructor and assigned to the form and all
		/// eight tab pages. Each new dialog replaces this reference.
		/// </summary>
		public static Bitmap bmpBack = null;
		private System.Windows.Forms.CheckBox cbSendImmediate;
		/// <summary>
		/// Running service instances, null while stopped. StartServices creates new ones;
		/// StopServices stops them and clears them, so the null checks make a repeated stop do
		/// nothing extra.
		/// </summary>
		static POP3Server pop3Server = null;
		static SendAndReceive sendAndReceive = null;
		/// <summary>
		/// Stays null whenever StartServices runs with UseIIS set, because no SMTPServer is created
		/// in that case.
		/// </summary>
		static SMTPServer smtpServer = null;
		private System.Windows.Forms.CheckBox cbStartBoot;
		private System.Windows.Forms.CheckBox chKeepCopy;
		private System.Windows.Forms.Button btnCopyMail;
		/// <summary>
		/// Exit flag polled by the loop in Main. It is set by CloseUp, and by CheckUpdates when the
		/// update dialog returns Abort.
		/// </summary>
		public static bool IsClosing = false;
		/// <summary>
		/// Mailbox limit checked by btnNewUser_Click. Main sets it from the licence code and keeps
		/// 1 for any code not listed there.
		/// </summary>
		public static int MaxMailboxes = 1;

		public Form1()
		{
			InitializeComponent();

			// The background is read from shortback.bmp in the folder GetCWD returns. There is no
			// error handling around the open, so a failure here ends construction with an
			// exception.
			StaticSystem.SaveCWD();
			bmpBack = new Bitmap(System.IO.File.OpenRead(StaticSystem.GetCWD() + "\\shortback.bmp"));

			// The same Bitmap object is assigned to the form and to every tab page, so they share
			// one image.
			this.BackgroundImage = bmpBack;
			tabPOP3Server.BackgroundImage = bmpBack;
			tabSMTPServer.BackgroundImage = bmpBack;
			tabPOP3Client.BackgroundImage = bmpBack;
			tabSMTPClient.BackgroundImage = bmpBack;
			tabUsers.BackgroundImage = bmpBack;
			tabTrustedList.BackgroundImage = bmpBack;
			tabJunkSenders.BackgroundImage = bmpBack;
			tabAttachments.BackgroundImage = bmpBack;

			// Runs after InitializeComponent, so stored values overwrite designer defaults such as
			// POP3 port 110.
			LoadSettings();
		}

		/// <summary>
		/// Fills every control from the registry and the .dat files. Stored numbers pass through
		/// StrToInt into NumericUpDown.Value, which rejects values outside the Minimum and Maximum
		/// set in InitializeComponent; for example, a port of 0 or 70000 is refused.
		/// </summary>
		public void LoadSettings()
		{
			udPOP3Port.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("POP3Port", "110"));
			udPOP3Conns.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("POP3Conns", "10"));
			udPOP3Timeout.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("POP3Timeout", "10"));

			// SMTP Server Tab
			bool UseIIS = StaticSystem.StrToBool(StaticSystem.GetRegValue("UseIIS", "N"));
			// The two radio buttons are set explicitly as opposites. Their CheckedChanged handlers
			// call UpdateSMTPServerTab, which enables the server settings group only when
			// rbUseCWMESMTP is checked.
			rbUseInternalSMTP.Checked = UseIIS;
			rbUseCWMESMTP.Checked = !UseIIS;
			tbDropFolder.Text = StaticSystem.GetRegValue("DropFolder", "");
			udSMTPPort.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("SMTPPort", "25"));
			udSMTPConns.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("SMTPConns", "10"));
			udSMTPTimeout.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("SMTPTimeout", "10"));
			// Relaying is stored as the combo box index: 0 means no relaying, 1 means the trusted
			// list only and 2 means anyone, matching the item order in InitializeComponent.
			cbRelaying.SelectedIndex = StaticSystem.StrToInt(StaticSystem.GetRegValue("Relaying", "0"));

			// POP3 Client Tab
			arrPOP3Connections = new ArrayList();
			arrUsers = new ArrayList();

			int i = 0;
			bool Finished = false;
			string sEachPOP3Conn;
			char[] pipeDelimiter = { '|' };
			POP3Connection NewPOP3Connection;
			string[] sValues;
			string sEachUser;
			UserDetails NewUserDetails;
			string[] Split;
			int j;
			int UNDAction;
			bool OnlyListed;

			// Reads POP3Conn0, POP3Conn1 and so on until the first empty value. The number of
			// stored connections is therefore set by the first gap in the numbering, which
			// SaveSettings creates by deleting the value just past the last one it writes.
			while (!Finished)
			{
				sEachPOP3Conn = StaticSystem.GetRegValue("POP3Conn" + i.ToString());

				if (sEachPOP3Conn == "") Finished = true;
				else
				{
					NewPOP3Connection = new POP3Connection();
					// Fields are pipe-separated: description, server, port, username, password and
					// leave-copy flag. For example, 'Home|mail.host|110|bob|pw|T' splits into six
					// parts and becomes one connection. Fewer than six parts fails the length
					// check and the entry is skipped.
					sValues = sEachPOP3Conn.Split(pipeDelimiter);

					// Only add complete connections
					if (sValues.Length > 5)
					{
						NewPOP3Connection.Description = sValues[0];
						NewPOP3Connection.POP3Server = sValues[1];
						NewPOP3Connection.PortNumber = StaticSystem.StrToInt(sValues[2]);
						NewPOP3Connection.Username = sValues[3];
						NewPOP3Connection.Password = sValues[4];
						NewPOP3Connection.LeaveCopyOnServer = StaticSystem.StrToBool(sValues[5]);

						// Add our new pop3 connection to our connection list
						arrPOP3Connections.Add(NewPOP3Connection);
					}

					// i advances whether or not the entry was complete, so one short value does
					// not hide the entries numbered after it.
					i += 1;
				}
			}

			udIncomingCheck.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("CheckPeriod", "10"));
			chKeepCopy.Checked = StaticSystem.StrToBool(StaticSystem.GetRegValue("KeepCopy", "F"));
			// Must follow the loop above, because it rebuilds lvPOP3Servers from
			// arrPOP3Connections.
			LoadPOP3List();

			cbSendDirect.Checked = StaticSystem.StrToBool(StaticSystem.GetRegValue("SendDirect", "T"));
			cbSendVia.Checked = StaticSystem.StrToBool(StaticSystem.GetRegValue("SendVia", "F"));
			tbSendViaServer.Text = StaticSystem.GetRegValue("SendViaServer", "");
			tbSendViaUsername.Text = StaticSystem.GetRegValue("SendViaUsername", "");
			tbSendViaPassword.Text = StaticSystem.GetRegValue("SendViaPassword", "");
			udSendViaPort.Value = StaticSystem.StrToInt(StaticSystem.GetRegValue("SendViaPort", "25"));
			cbSendImmediate.Checked = StaticSystem.StrToBool(StaticSystem.GetRegValue("SendImmediate", "T"));

			i = 0;
			Finished = false;

			// Same numbered scan for User0, User1 and so on, ending at the first empty value.
			while (!Finished)
			{
				sEachUser = StaticSystem.GetRegValue("User" + i.ToString());

				if (sEachUser == "") Finished = true;
				else
				{
					NewUserDetails = new UserDetails();
					// Format is username|password followed by any number of addresses. For
					// example, 'ann|pw|ann@a|sales@a' gives Username ann, Password pw and two
					// entries in arrEmails. A value with only one field is skipped.
					Split = sEachUser.Split(pipeDelimiter);

					if (Split.Length > 1)
					{
						NewUserDetails.Username = Split[0];
						NewUserDetails.Password = Split[1];

						for (j = 2; j < Split.Length; j++)
						{
							NewUserDetails.arrEmails.Add(Split[j]);
						}

						arrUsers.Add(NewUserDetails);
					}

					i += 1;
				}
			}

			// UNDAction holds 0 to 3 and checks the matching radio button. Any other value leaves
			// the designer default, rbLeaveUND, checked.
			UNDAction = StaticSystem.StrToInt(StaticSystem.GetRegValue("UNDAction"));
			if (UNDAction == 0) rbLeaveUND.Checked = true;
			if (UNDAction == 1) rbReturnUND.Checked = true;
			if (UNDAction == 2) rbDeleteUND.Checked = true;
			if (UNDAction == 3) rbForwardUND.Checked = true;

			// LoadUsers fills cbForwardUNDTo first, so FindStringExact can locate the saved name.
			// If the name is missing, the index becomes -1 and the following LoadUsers call falls
			// back to the first user when there is one.
			LoadUsers();
			cbForwardUNDTo.SelectedIndex = cbForwardUNDTo.FindStringExact(StaticSystem.GetRegValue("ForwardUNDTo"));

			LoadUsers();

			// Trusted and junk senders are plain text files with one address per line in the
			// program folder.
			LoadEmailList(lbTrusted, "trusted.dat");
			LoadEmailList(lbJunkSenders, "junk.dat");

			cbAcceptInternal.Checked = StaticSystem.StrToBool(StaticSystem.GetRegValue("AccAttInternal"));
			cbAcceptTrusted.Checked = StaticSystem.StrToBool(StaticSystem.GetRegValue("AccAttTrusted"));

			OnlyListed = StaticSystem.StrToBool(StaticSystem.GetRegValue("OnlyListedAttachments"));
			// Exactly one attachment mode is checked: 'only listed' when OnlyListedAttachments is
			// true, otherwise 'all except listed'.
			if (OnlyListed == true) rbAttachOnly.Checked = true; else rbAttachExcept.Checked = true;
			LoadFileTypeList(lvAttachments, "attach.dat");

			// Start-up state comes from the Windows Run key, not from this program's settings.
			// Assigning true here raises cbStartBoot_CheckedChanged, because the designer default
			// is unchecked, and that rewrites the Run entry with the current path.
			cbStartBoot.Checked = GetStartUp();
		}

		/// <summary>
		/// Replaces the box contents with the file's lines, one item per line, blank lines
		/// included. If the file cannot be opened, for example before the first save, the method
		/// returns and the box stays empty.
		/// </summary>
		private void LoadEmailList(ListBox box, string filename)
		{
			box.Items.Clear();

			System.IO.StreamReader objMyStream;

			try
			{
				objMyStream = new System.IO.StreamReader(StaticSystem.GetCWD() + "\\" + filename);
			}
			catch (Exception)
			{
				return;
			}

			bool Finished = false;

			while (!Finished)
			{
				string FileLine = objMyStream.ReadLine();

				// ReadLine returns null only at end of file, which ends the loop.
				if (FileLine == null) Finished = true;
				else
				{
					box.Items.Add(FileLine);
				}
			}

			objMyStream.Close();
		}

		/// <summary>
		/// Uses the same file handling as LoadEmailList. Each line is a pattern shown in the first
		/// column, with SelectFileType.GetFileType supplying the second column; only the pattern is
		/// written back on save.
		/// </summary>
		private void LoadFileTypeList(ListView view, string filename)
		{
			view.Items.Clear();

			System.IO.StreamReader objMyStream;

			try
			{
				objMyStream = new System.IO.StreamReader(StaticSystem.GetCWD() + "\\" + filename);
			}
			catch (Exception)
			{
				return;
			}

			bool Finished = false;

			while (!Finished)
			{
				string FileLine = objMyStream.ReadLine();

				if (FileLine == null) Finished = true;
				else
				{
					ListViewItem NewItem = new ListViewItem(FileLine, 0);
					NewItem.SubItems.Add(SelectFileType.GetFileType(FileLine));
					view.Items.Add(NewItem);
				}
			}

			objMyStream.Close();
		}

		/// <summary>
		/// Overwrites the file (the append argument is false) with one item per line, so the file
		/// mirrors the box exactly. An empty box produces an empty file.
		/// </summary>
		private void SaveEmailList(ListBox box, string filename)
		{
			System.IO.StreamWriter objMyStreamW = new System.IO.StreamWriter(StaticSystem.GetCWD() + "\\" + filename, false);

			for (int i = 0; i < box.Items.Count; i++)
			{
				// Every item was added as a string, either by LoadEmailList or by the add
				// handlers, so this cast holds.
				string Line = (string)box.Items[i];
				objMyStreamW.WriteLine(Line);
			}

			objMyStreamW.Flush();
			objMyStreamW.Close();
		}

		/// <summary>
		/// Writes only each item's Text, the pattern. The description column is recomputed from the
		/// pattern on load.
		/// </summary>
		private void SaveFileTypeList(ListView view, string filename)
		{
			System.IO.StreamWriter objMyStreamW = new System.IO.StreamWriter(StaticSystem.GetCWD() + "\\" + filename, false);

			for (int i = 0; i < view.Items.Count; i++)
			{
				string Line = view.Items[i].Text;
				objMyStreamW.WriteLine(Line);
			}

			objMyStreamW.Flush();
			objMyStreamW.Close();
		}

		/// <summary>
		/// Rebuilds the view as one row per connection showing server and username. Row index
		/// therefore equals list index, which the edit and remove handlers use to map a selected
		/// row back to its connection.
		/// </summary>
		private void LoadPOP3List()
		{
			lvPOP3Servers.Items.Clear();

			for (int i = 0; i < arrPOP3Connections.Count; i++)
			{
				POP3Connection NewPOP3Connection = (POP3Connection)arrPOP3Connections[i];
				ListViewItem lvNewItem = new ListViewItem(NewPOP3Connection.POP3Server);
				lvNewItem.SubItems.Add(NewPOP3Connection.Username);
				lvPOP3Servers.Items.Add(lvNewItem);
			}
		}

		/// <summary>
		/// Rebuilds lbUsers and cbForwardUNDTo from arrUsers while keeping the forward-to choice by
		/// name. For example, with bob selected and ann deleted ahead of him, bob's index shifts
		/// from 1 to 0, but FindStringExact finds him again. If bob himself was deleted, the first
		/// remaining user is chosen; with no users, nothing is selected.
		/// </summary>
		private void LoadUsers()
		{
			int SelectedUser = cbForwardUNDTo.SelectedIndex;
			string SelectedItem = "";
			// The name is captured before the Clear calls below, because clearing resets the
			// selection.
			if (SelectedUser > -1) SelectedItem = cbForwardUNDTo.Items[SelectedUser].ToString();

			lbUsers.Items.Clear();
			cbForwardUNDTo.Items.Clear();

			for (int i = 0; i < arrUsers.Count; i++)
			{
				UserDetails NewUser = (UserDetails)arrUsers[i];
				lbUsers.Items.Add(NewUser.Username);
				cbForwardUNDTo.Items.Add(NewUser.Username);
			}

			if (SelectedItem != "") cbForwardUNDTo.SelectedIndex = cbForwardUNDTo.FindStringExact(SelectedItem);

			if (cbForwardUNDTo.SelectedIndex == -1 & cbForwardUNDTo.Items.Count > 0) cbForwardUNDTo.SelectedIndex = 0;
		}

		/// <summary>
		/// Disposes designer-created components when called from Dispose(), then lets the base form
		/// release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPOP3Server = new System.Windows.Forms.TabPage();
			this.gbPOP3Settings = new System.Windows.Forms.GroupBox();
			this.label12 = new System.Windows.Forms.Label();
			this.udPOP3Timeout = new System.Windows.Forms.NumericUpDown();
			this.label13 = new System.Windows.Forms.Label();
			this.udPOP3Conns = new System.Windows.Forms.NumericUpDown();
			this.label14 = new System.Windows.Forms.Label();
			this.udPOP3Port = new System.Windows.Forms.NumericUpDown();
			this.label15 = new System.Windows.Forms.Label();
			this.tabSMTPServer = new System.Windows.Forms.TabPage();
			this.gbCWMESMTP = new System.Windows.Forms.GroupBox();
			this.label18 = new System.Windows.Forms.Label();
			this.cbRelaying = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.udSMTPTimeout = new System.Windows.Forms.NumericUpDown();
			this.label10 = new System.Windows.Forms.Label();
			this.udSMTPConns = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.udSMTPPort = new System.Windows.Forms.NumericUpDown();
			this.label7 = new System.Windows.Forms.Label();
			this.rbUseCWMESMTP = new System.Windows.Forms.RadioButton();
			this.rbUseInternalSMTP = new System.Windows.Forms.RadioButton();
			this.label8 = new System.Windows.Forms.Label();
			this.tbDropFolder = new System.Windows.Forms.TextBox();
			this.btnBrowseDropFolder = new System.Windows.Forms.Button();
			this.tabPOP3Client = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.udIncomingCheck = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.chKeepCopy = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lvPOP3Servers = new System.Windows.Forms.ListView();
			this.chPOP3Server = new System.Windows.Forms.ColumnHeader();
			this.chUserName = new System.Windows.Forms.ColumnHeader();
			this.btnRemoveAccount = new System.Windows.Forms.Button();
			this.btnEditAccount = new System.Windows.Forms.Button();
			this.btnAddAccount = new System.Windows.Forms.Button();
			this.tabSMTPClient = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.cbSendImmediate = new System.Windows.Forms.CheckBox();
			this.gbSendVia = new System.Windows.Forms.GroupBox();
			this.udSendViaPort = new System.Windows.Forms.NumericUpDown();
			this.label16 = new System.Windows.Forms.Label();
			this.tbSendViaPassword = new System.Windows.Forms.TextBox();
			this.tbSendViaUsername = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbSendViaServer = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbSendVia = new System.Windows.Forms.CheckBox();
			this.cbSendDirect = new System.Windows.Forms.CheckBox();
			this.tabUsers = new System.Windows.Forms.TabPage();
			this.cbForwardUNDTo = new System.Windows.Forms.ComboBox();
			this.rbForwardUND = new System.Windows.Forms.RadioButton();
			this.rbDeleteUND = new System.Windows.Forms.RadioButton();
			this.rbReturnUND = new System.Windows.Forms.RadioButton();
			this.label5 = new System.Windows.Forms.Label();
			this.rbLeaveUND = new System.Windows.Forms.RadioButton();
			this.btnDeleteUser = new System.Windows.Forms.Button();
			this.btnEditUser = new System.Windows.Forms.Button();
			this.btnNewUser = new System.Windows.Forms.Button();
			this.lbUsers = new System.Windows.Forms.ListBox();
			this.tabAttachments = new System.Windows.Forms.TabPage();
			this.lvAttachments = new System.Windows.Forms.ListView();
			this.chPattern = new System.Windows.Forms.ColumnHeader();
			this.chFileType = new System.Windows.Forms.ColumnHeader();
			this.cbAcceptInternal = new System.Windows.Forms.CheckBox();
			this.cbAcceptTrusted = new System.Windows.Forms.CheckBox();
			this.btnDeleteFileType = new System.Windows.Forms.Button();
			this.btnAddFileType = new System.Windows.Forms.Button();
			this.rbAttachOnly = new System.Windows.Forms.RadioButton();
			this.rbAttachExcept = new System.Windows.Forms.RadioButton();
			this.tabTrustedList = new System.Windows.Forms.TabPage();
			this.btnDeleteTrusted = new System.Windows.Forms.Button();
			this.btnAddTrusted = new System.Windows.Forms.Button();
			this.lbTrusted = new System.Windows.Forms.ListBox();
			this.label17 = new System.Windows.Forms.Label();
			this.tabJunkSenders = new System.Windows.Forms.TabPage();
			this.btnDeleteJunkSender = new System.Windows.Forms.Button();
			this.btnAddJunkSender = new System.Windows.Forms.Button();
			this.label19 = new System.Windows.Forms.Label();
			this.lbJunkSenders = new System.Windows.Forms.ListBox();
			this.btnApply = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.cbStartBoot = new System.Windows.Forms.CheckBox();
			this.btnCopyMail = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPOP3Server.SuspendLayout();
			this.gbPOP3Settings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udPOP3Timeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udPOP3Conns)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udPOP3Port)).BeginInit();
			this.tabSMTPServer.SuspendLayout();
			this.gbCWMESMTP.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udSMTPTimeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udSMTPConns)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udSMTPPort)).BeginInit();
			this.tabPOP3Client.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udIncomingCheck)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.tabSMTPClient.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.gbSendVia.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udSendViaPort)).BeginInit();
			this.tabUsers.SuspendLayout();
			this.tabAttachments.SuspendLayout();
			this.tabTrustedList.SuspendLayout();
			this.tabJunkSenders.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.tabPOP3Server,
																					  this.tabSMTPServer,
																					  this.tabPOP3Client,
																					  this.tabSMTPClient,
																					  this.tabUsers,
																					  this.tabAttachments,
																					  this.tabTrustedList,
																					  this.tabJunkSenders});
			this.tabControl1.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Multiline = true;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(520, 424);
			this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
			this.tabControl1.TabIndex = 3;
			this.tabControl1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tabControl1_DrawItem);
			// 
			// tabPOP3Server
			// 
			this.tabPOP3Server.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.gbPOP3Settings});
			this.tabPOP3Server.Location = new System.Drawing.Point(4, 46);
			this.tabPOP3Server.Name = "tabPOP3Server";
			this.tabPOP3Server.Size = new System.Drawing.Size(512, 374);
			this.tabPOP3Server.TabIndex = 6;
			this.tabPOP3Server.Text = "POP3 Server";
			// 
			// gbPOP3Settings
			// 
			this.gbPOP3Settings.BackColor = System.Drawing.Color.Transparent;
			this.gbPOP3Settings.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.label12,
																						 this.udPOP3Timeout,
																						 this.label13,
																						 this.udPOP3Conns,
																						 this.label14,
																						 this.udPOP3Port,
																						 this.label15});
			this.gbPOP3Settings.Location = new System.Drawing.Point(8, 16);
			this.gbPOP3Settings.Name = "gbPOP3Settings";
			this.gbPOP3Settings.Size = new System.Drawing.Size(496, 128);
			this.gbPOP3Settings.TabIndex = 10;
			this.gbPOP3Settings.TabStop = false;
			this.gbPOP3Settings.Text = "SyveRia POP3 Server Settings";
			this.gbPOP3Settings.Enter += new System.EventHandler(this.gbPOP3Settings_Enter);
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label12.Location = new System.Drawing.Point(352, 88);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(56, 23);
			this.label12.TabIndex = 14;
			this.label12.Text = "minutes";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// udPOP3Timeout
			// 
			this.udPOP3Timeout.Location = new System.Drawing.Point(288, 88);
			this.udPOP3Timeout.Maximum = new System.Decimal(new int[] {
																		  65535,
																		  0,
																		  0,
																		  0});
			this.udPOP3Timeout.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			this.udPOP3Timeout.Name = "udPOP3Timeout";
			this.udPOP3Timeout.Size = new System.Drawing.Size(56, 22);
			this.udPOP3Timeout.TabIndex = 13;
			this.udPOP3Timeout.Value = new System.Decimal(new int[] {
																		10,
																		0,
																		0,
																		0});
			// 
			// label13
			// 
			this.label13.BackColor = System.Drawing.Color.Transparent;
			this.label13.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label13.Location = new System.Drawing.Point(16, 88);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(256, 23);
			this.label13.TabIndex = 12;
			this.label13.Text = "Timeout connection after";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// udPOP3Conns
			// 
			this.udPOP3Conns.Location = new System.Drawing.Point(288, 56);
			this.udPOP3Conns.Maximum = new System.Decimal(new int[] {
																		100000,
																		0,
																		0,
																		0});
			this.udPOP3Conns.Minimum = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			this.udPOP3Conns.Name = "udPOP3Conns";
			this.udPOP3Conns.Size = new System.Drawing.Size(56, 22);
			this.udPOP3Conns.TabIndex = 11;
			this.udPOP3Conns.Value = new System.Decimal(new int[] {
																	  10,
																	  0,
																	  0,
																	  0});
			// 
			// label14
			// 
			this.label14.BackColor = System.Drawing.Color.Transparent;
			this.label14.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label14.Location = new System.Drawing.Point(16, 56);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(256, 23);
			this.label14.TabIndex = 10;
			this.label14.Text = "Maximum Simultaneous Connections";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// udPOP3Port
			// 
			this.udPOP3Port.Location = new System.Drawing.Point(288, 24);
			this.udPOP3Port.Maximum = new System.Decimal(new int[] {
																	   65535,
																	   0,
																	   0,
																	   0});
			this.udPOP3Port.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.udPOP3Port.Name = "udPOP3Port";
			this.udPOP3Port.Size = new System.Drawing.Size(56, 22);
			this.udPOP3Port.TabIndex = 9;
			this.udPOP3Port.Value = new System.Decimal(new int[] {
																	 110,
																	 0,
																	 0,
																	 0});
			// 
			// label15
			// 
			this.label15.BackColor = System.Drawing.Color.Transparent;
			this.label15.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label15.Location = new System.Drawing.Point(128, 24);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(144, 23);
			this.label15.TabIndex = 8;
			this.label15.Text = "POP3 Port number";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tabSMTPServer
			// 
			this.tabSMTPServer.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.gbCWMESMTP,
																						this.rbUseCWMESMTP,
																						this.rbUseInternalSMTP,
																						this.label8,
																						this.tbDropFolder,
																						this.btnBrowseDropFolder});
			this.tabSMTPServer.Location = new System.Drawing.Point(4, 46);
			this.tabSMTPServer.Name = "tabSMTPServer";
			this.tabSMTPServer.Size = new System.Drawing.Size(512, 374);
			this.tabSMTPServer.TabIndex = 7;
			this.tabSMTPServer.Text = "SMTP Server";
			// 
			// gbCWMESMTP
			// 
			this.gbCWMESMTP.BackColor = System.Drawing.Color.Transparent;
			this.gbCWMESMTP.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.label18,
																					  this.cbRelaying,
																					  this.label11,
																					  this.udSMTPTimeout,
																					  this.label10,
																					  this.udSMTPConns,
																					  this.label9,
																					  this.udSMTPPort,
																					  this.label7});
			this.gbCWMESMTP.Location = new System.Drawing.Point(24, 72);
			this.gbCWMESMTP.Name = "gbCWMESMTP";
			this.gbCWMESMTP.Size = new System.Drawing.Size(480, 216);
			this.gbCWMESMTP.TabIndex = 9;
			this.gbCWMESMTP.TabStop = false;
			this.gbCWMESMTP.Text = "SyveRia SMTP Server Settings";
			// 
			// label18
			// 
			this.label18.BackColor = System.Drawing.Color.Transparent;
			this.label18.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label18.Location = new System.Drawing.Point(64, 120);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(64, 23);
			this.label18.TabIndex = 16;
			this.label18.Text = "Relaying";
			this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbRelaying
			// 
			this.cbRelaying.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbRelaying.Items.AddRange(new object[] {
															"Do not allow relaying for any mail",
															"Allow relaying for trusted list only",
															"Allow relaying for anyone"});
			this.cbRelaying.Location = new System.Drawing.Point(136, 120);
			this.cbRelaying.Name = "cbRelaying";
			this.cbRelaying.Size = new System.Drawing.Size(328, 24);
			this.cbRelaying.TabIndex = 15;
			// 
			// label11
			// 
			this.label11.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label11.Location = new System.Drawing.Point(352, 88);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(56, 23);
			this.label11.TabIndex = 14;
			this.label11.Text = "minutes";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// udSMTPTimeout
			// 
			this.udSMTPTimeout.Location = new System.Drawing.Point(288, 88);
			this.udSMTPTimeout.Maximum = new System.Decimal(new int[] {
																		  65535,
																		  0,
																		  0,
																		  0});
			this.udSMTPTimeout.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			this.udSMTPTimeout.Name = "udSMTPTimeout";
			this.udSMTPTimeout.Size = new System.Drawing.Size(56, 22);
			this.udSMTPTimeout.TabIndex = 13;
			this.udSMTPTimeout.Value = new System.Decimal(new int[] {
																		25,
																		0,
																		0,
																		0});
			// 
			// label10
			// 
			this.label10.BackColor = System.Drawing.Color.Transparent;
			this.label10.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label10.Location = new System.Drawing.Point(16, 88);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(256, 23);
			this.label10.TabIndex = 12;
			this.label10.Text = "Timeout connection after";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// udSMTPConns
			// 
			this.udSMTPConns.Location = new System.Drawing.Point(288, 56);
			this.udSMTPConns.Maximum = new System.Decimal(new int[] {
																		100000,
																		0,
																		0,
																		0});
			this.udSMTPConns.Minimum = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			this.udSMTPConns.Name = "udSMTPConns";
			this.udSMTPConns.Size = new System.Drawing.Size(56, 22);
			this.udSMTPConns.TabIndex = 11;
			this.udSMTPConns.Value = new System.Decimal(new int[] {
																	  10,
																	  0,
																	  0,
																	  0});
			// 
			// label9
			// 
			this.label9.BackColor = System.Drawing.Color.Transparent;
			this.label9.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label9.Location = new System.Drawing.Point(16, 56);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(256, 23);
			this.label9.TabIndex = 10;
			this.label9.Text = "Maximum Simultaneous Connections";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// udSMTPPort
			// 
			this.udSMTPPort.Location = new System.Drawing.Point(288, 24);
			this.udSMTPPort.Maximum = new System.Decimal(new int[] {
																	   65535,
																	   0,
																	   0,
																	   0});
			this.udSMTPPort.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.udSMTPPort.Name = "udSMTPPort";
			this.udSMTPPort.Size = new System.Drawing.Size(56, 22);
			this.udSMTPPort.TabIndex = 9;
			this.udSMTPPort.Value = new System.Decimal(new int[] {
																	 25,
																	 0,
																	 0,
																	 0});
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label7.Location = new System.Drawing.Point(128, 24);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(144, 23);
			this.label7.TabIndex = 8;
			this.label7.Text = "SMTP Port number";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// rbUseCWMESMTP
			// 
			this.rbUseCWMESMTP.BackColor = System.Drawing.Color.Transparent;
			this.rbUseCWMESMTP.Checked = true;
			this.rbUseCWMESMTP.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbUseCWMESMTP.Location = new System.Drawing.Point(8, 40);
			this.rbUseCWMESMTP.Name = "rbUseCWMESMTP";
			this.rbUseCWMESMTP.Size = new System.Drawing.Size(272, 24);
			this.rbUseCWMESMTP.TabIndex = 8;
			this.rbUseCWMESMTP.TabStop = true;
			this.rbUseCWMESMTP.Text = "Use SyveRia SMTP Server";
			this.rbUseCWMESMTP.CheckedChanged += new System.EventHandler(this.rbUseCWMESMTP_CheckedChanged);
			// 
			// rbUseInternalSMTP
			// 
			this.rbUseInternalSMTP.BackColor = System.Drawing.Color.Transparent;
			this.rbUseInternalSMTP.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbUseInternalSMTP.Location = new System.Drawing.Point(8, 16);
			this.rbUseInternalSMTP.Name = "rbUseInternalSMTP";
			this.rbUseInternalSMTP.Size = new System.Drawing.Size(224, 24);
			this.rbUseInternalSMTP.TabIndex = 0;
			this.rbUseInternalSMTP.Text = "Use Internal (IIS) SMTP Server";
			this.rbUseInternalSMTP.CheckedChanged += new System.EventHandler(this.rbUseInternalSMTP_CheckedChanged);
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.Location = new System.Drawing.Point(24, 312);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(88, 23);
			this.label8.TabIndex = 7;
			this.label8.Text = "Drop Folder";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbDropFolder
			// 
			this.tbDropFolder.Location = new System.Drawing.Point(120, 312);
			this.tbDropFolder.Name = "tbDropFolder";
			this.tbDropFolder.Size = new System.Drawing.Size(296, 22);
			this.tbDropFolder.TabIndex = 5;
			this.tbDropFolder.Text = "";
			// 
			// btnBrowseDropFolder
			// 
			this.btnBrowseDropFolder.BackColor = System.Drawing.SystemColors.Control;
			this.btnBrowseDropFolder.Location = new System.Drawing.Point(424, 312);
			this.btnBrowseDropFolder.Name = "btnBrowseDropFolder";
			this.btnBrowseDropFolder.TabIndex = 6;
			this.btnBrowseDropFolder.Text = "Browse...";
			this.btnBrowseDropFolder.Click += new System.EventHandler(this.btnBrowseDropFolder_Click);
			// 
			// tabPOP3Client
			// 
			this.tabPOP3Client.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.groupBox2,
																						this.groupBox1});
			this.tabPOP3Client.Location = new System.Drawing.Point(4, 46);
			this.tabPOP3Client.Name = "tabPOP3Client";
			this.tabPOP3Client.Size = new System.Drawing.Size(512, 374);
			this.tabPOP3Client.TabIndex = 1;
			this.tabPOP3Client.Text = "POP3 Client";
			// 
			// groupBox2
			// 
			this.groupBox2.BackColor = System.Drawing.Color.Transparent;
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label4,
																					this.udIncomingCheck,
																					this.label3,
																					this.chKeepCopy});
			this.groupBox2.Location = new System.Drawing.Point(8, 200);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(496, 88);
			this.groupBox2.TabIndex = 13;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "POP3 Client Settings";
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(280, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 23);
			this.label4.TabIndex = 9;
			this.label4.Text = "minutes.";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// udIncomingCheck
			// 
			this.udIncomingCheck.Location = new System.Drawing.Point(208, 24);
			this.udIncomingCheck.Maximum = new System.Decimal(new int[] {
																			600,
																			0,
																			0,
																			0});
			this.udIncomingCheck.Minimum = new System.Decimal(new int[] {
																			1,
																			0,
																			0,
																			0});
			this.udIncomingCheck.Name = "udIncomingCheck";
			this.udIncomingCheck.Size = new System.Drawing.Size(64, 22);
			this.udIncomingCheck.TabIndex = 8;
			this.udIncomingCheck.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.udIncomingCheck.Value = new System.Decimal(new int[] {
																		  10,
																		  0,
																		  0,
																		  0});
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(8, 24);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(192, 23);
			this.label3.TabIndex = 7;
			this.label3.Text = "Check these accounts every";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// chKeepCopy
			// 
			this.chKeepCopy.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.chKeepCopy.Location = new System.Drawing.Point(24, 48);
			this.chKeepCopy.Name = "chKeepCopy";
			this.chKeepCopy.Size = new System.Drawing.Size(416, 24);
			this.chKeepCopy.TabIndex = 14;
			this.chKeepCopy.Text = "Keep a permanent copy of all incoming mail on the server.";
			// 
			// groupBox1
			// 
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.lvPOP3Servers,
																					this.btnRemoveAccount,
																					this.btnEditAccount,
																					this.btnAddAccount});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(496, 184);
			this.groupBox1.TabIndex = 12;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Receive POP3 mail from the following account(s)";
			// 
			// lvPOP3Servers
			// 
			this.lvPOP3Servers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.chPOP3Server,
																							 this.chUserName});
			this.lvPOP3Servers.FullRowSelect = true;
			this.lvPOP3Servers.Location = new System.Drawing.Point(16, 24);
			this.lvPOP3Servers.Name = "lvPOP3Servers";
			this.lvPOP3Servers.Size = new System.Drawing.Size(344, 144);
			this.lvPOP3Servers.TabIndex = 12;
			this.lvPOP3Servers.View = System.Windows.Forms.View.Details;
			this.lvPOP3Servers.SelectedIndexChanged += new System.EventHandler(this.lvPOP3Servers_SelectedIndexChanged);
			// 
			// chPOP3Server
			// 
			this.chPOP3Server.Text = "POP3 Server";
			this.chPOP3Server.Width = 180;
			// 
			// chUserName
			// 
			this.chUserName.Text = "User Name";
			this.chUserName.Width = 136;
			// 
			// btnRemoveAccount
			// 
			this.btnRemoveAccount.BackColor = System.Drawing.SystemColors.Control;
			this.btnRemoveAccount.Enabled = false;
			this.btnRemoveAccount.Location = new System.Drawing.Point(368, 128);
			this.btnRemoveAccount.Name = "btnRemoveAccount";
			this.btnRemoveAccount.Size = new System.Drawing.Size(120, 32);
			this.btnRemoveAccount.TabIndex = 4;
			this.btnRemoveAccount.Text = "Remove account";
			this.btnRemoveAccount.Click += new System.EventHandler(this.btnRemoveAccount_Click);
			// 
			// btnEditAccount
			// 
			this.btnEditAccount.BackColor = System.Drawing.SystemColors.Control;
			this.btnEditAccount.Enabled = false;
			this.btnEditAccount.Location = new System.Drawing.Point(368, 80);
			this.btnEditAccount.Name = "btnEditAccount";
			this.btnEditAccount.Size = new System.Drawing.Size(120, 32);
			this.btnEditAccount.TabIndex = 3;
			this.btnEditAccount.Text = "Edit account";
			this.btnEditAccount.Click += new System.EventHandler(this.btnEditAccount_Click);
			// 
			// btnAddAccount
			// 
			this.btnAddAccount.BackColor = System.Drawing.SystemColors.Control;
			this.btnAddAccount.Location = new System.Drawing.Point(368, 32);
			this.btnAddAccount.Name = "btnAddAccount";
			this.btnAddAccount.Size = new System.Drawing.Size(120, 32);
			this.btnAddAccount.TabIndex = 2;
			this.btnAddAccount.Text = "Add account";
			this.btnAddAccount.Click += new System.EventHandler(this.btnAddAccount_Click);
			// 
			// tabSMTPClient
			// 
			this.tabSMTPClient.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.groupBox3
																					});
			this.tabSMTPClient.Location = new System.Drawing.Point(4, 46);
			this.tabSMTPClient.Name = "tabSMTPClient";
			this.tabSMTPClient.Size = new System.Drawing.Size(512, 374);
			this.tabSMTPClient.TabIndex = 2;
			this.tabSMTPClient.Text = "SMTP Client";
			// 
			// groupBox3
			// 
			this.groupBox3.BackColor = System.Drawing.Color.Transparent;
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.cbSendImmediate,
																					this.gbSendVia,
																					this.cbSendVia,
																					this.cbSendDirect});
			this.groupBox3.Location = new System.Drawing.Point(8, 8);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(496, 240);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "SMTP Client Settings";
			// 
			// cbSendImmediate
			// 
			this.cbSendImmediate.BackColor = System.Drawing.Color.Transparent;
			this.cbSendImmediate.Checked = true;
			this.cbSendImmediate.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbSendImmediate.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbSendImmediate.Location = new System.Drawing.Point(16, 208);
			this.cbSendImmediate.Name = "cbSendImmediate";
			this.cbSendImmediate.Size = new System.Drawing.Size(272, 24);
			this.cbSendImmediate.TabIndex = 3;
			this.cbSendImmediate.Text = "Send mail out immediately";
			// 
			// gbSendVia
			// 
			this.gbSendVia.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.udSendViaPort,
																					this.label16,
																					this.tbSendViaPassword,
																					this.tbSendViaUsername,
																					this.label6,
																					this.label2,
																					this.tbSendViaServer,
																					this.label1});
			this.gbSendVia.Enabled = false;
			this.gbSendVia.Location = new System.Drawing.Point(40, 80);
			this.gbSendVia.Name = "gbSendVia";
			this.gbSendVia.Size = new System.Drawing.Size(448, 120);
			this.gbSendVia.TabIndex = 2;
			this.gbSendVia.TabStop = false;
			this.gbSendVia.Text = "SMTP Server to use";
			// 
			// udSendViaPort
			// 
			this.udSendViaPort.Location = new System.Drawing.Point(368, 24);
			this.udSendViaPort.Maximum = new System.Decimal(new int[] {
																		  65535,
																		  0,
																		  0,
																		  0});
			this.udSendViaPort.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			this.udSendViaPort.Name = "udSendViaPort";
			this.udSendViaPort.Size = new System.Drawing.Size(56, 22);
			this.udSendViaPort.TabIndex = 7;
			this.udSendViaPort.Value = new System.Decimal(new int[] {
																		25,
																		0,
																		0,
																		0});
			// 
			// label16
			// 
			this.label16.BackColor = System.Drawing.Color.Transparent;
			this.label16.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label16.Location = new System.Drawing.Point(328, 24);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(32, 23);
			this.label16.TabIndex = 6;
			this.label16.Text = "Port";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbSendViaPassword
			// 
			this.tbSendViaPassword.Location = new System.Drawing.Point(128, 88);
			this.tbSendViaPassword.Name = "tbSendViaPassword";
			this.tbSendViaPassword.PasswordChar = '*';
			this.tbSendViaPassword.Size = new System.Drawing.Size(184, 22);
			this.tbSendViaPassword.TabIndex = 5;
			this.tbSendViaPassword.Text = "";
			// 
			// tbSendViaUsername
			// 
			this.tbSendViaUsername.Location = new System.Drawing.Point(128, 56);
			this.tbSendViaUsername.Name = "tbSendViaUsername";
			this.tbSendViaUsername.Size = new System.Drawing.Size(184, 22);
			this.tbSendViaUsername.TabIndex = 4;
			this.tbSendViaUsername.Text = "";
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label6.Location = new System.Drawing.Point(16, 88);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(104, 23);
			this.label6.TabIndex = 3;
			this.label6.Text = "Password";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(16, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Username";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbSendViaServer
			// 
			this.tbSendViaServer.Location = new System.Drawing.Point(128, 24);
			this.tbSendViaServer.Name = "tbSendViaServer";
			this.tbSendViaServer.Size = new System.Drawing.Size(184, 22);
			this.tbSendViaServer.TabIndex = 1;
			this.tbSendViaServer.Text = "";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "SMTP Server";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbSendVia
			// 
			this.cbSendVia.BackColor = System.Drawing.Color.Transparent;
			this.cbSendVia.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbSendVia.Location = new System.Drawing.Point(16, 56);
			this.cbSendVia.Name = "cbSendVia";
			this.cbSendVia.Size = new System.Drawing.Size(272, 24);
			this.cbSendVia.TabIndex = 1;
			this.cbSendVia.Text = "Send mail via SMTP server:";
			this.cbSendVia.CheckedChanged += new System.EventHandler(this.cbSendVia_CheckedChanged);
			// 
			// cbSendDirect
			// 
			this.cbSendDirect.BackColor = System.Drawing.Color.Transparent;
			this.cbSendDirect.Checked = true;
			this.cbSendDirect.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbSendDirect.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbSendDirect.Location = new System.Drawing.Point(16, 24);
			this.cbSendDirect.Name = "cbSendDirect";
			this.cbSendDirect.Size = new System.Drawing.Size(272, 24);
			this.cbSendDirect.TabIndex = 0;
			this.cbSendDirect.Text = "Try to send mail directly to recipient";
			// 
			// tabUsers
			// 
			this.tabUsers.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.btnCopyMail,
																				  this.cbForwardUNDTo,
																				  this.rbForwardUND,
																				  this.rbDeleteUND,
																				  this.rbReturnUND,
																				  this.label5,
																				  this.rbLeaveUND,
																				  this.btnDeleteUser,
																				  this.btnEditUser,
																				  this.btnNewUser,
																				  this.lbUsers});
			this.tabUsers.Location = new System.Drawing.Point(4, 46);
			this.tabUsers.Name = "tabUsers";
			this.tabUsers.Size = new System.Drawing.Size(512, 374);
			this.tabUsers.TabIndex = 3;
			this.tabUsers.Text = "Users";
			// 
			// cbForwardUNDTo
			// 
			this.cbForwardUNDTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbForwardUNDTo.Enabled = false;
			this.cbForwardUNDTo.Location = new System.Drawing.Point(144, 344);
			this.cbForwardUNDTo.Name = "cbForwardUNDTo";
			this.cbForwardUNDTo.Size = new System.Drawing.Size(160, 24);
			this.cbForwardUNDTo.TabIndex = 11;
			// 
			// rbForwardUND
			// 
			this.rbForwardUND.BackColor = System.Drawing.Color.Transparent;
			this.rbForwardUND.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbForwardUND.Location = new System.Drawing.Point(40, 344);
			this.rbForwardUND.Name = "rbForwardUND";
			this.rbForwardUND.TabIndex = 10;
			this.rbForwardUND.Text = "Forward it to";
			this.rbForwardUND.CheckedChanged += new System.EventHandler(this.rbForwardUND_CheckedChanged);
			// 
			// rbDeleteUND
			// 
			this.rbDeleteUND.BackColor = System.Drawing.Color.Transparent;
			this.rbDeleteUND.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbDeleteUND.Location = new System.Drawing.Point(40, 320);
			this.rbDeleteUND.Name = "rbDeleteUND";
			this.rbDeleteUND.Size = new System.Drawing.Size(168, 24);
			this.rbDeleteUND.TabIndex = 9;
			this.rbDeleteUND.Text = "Delete it";
			// 
			// rbReturnUND
			// 
			this.rbReturnUND.BackColor = System.Drawing.Color.Transparent;
			this.rbReturnUND.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbReturnUND.Location = new System.Drawing.Point(40, 296);
			this.rbReturnUND.Name = "rbReturnUND";
			this.rbReturnUND.Size = new System.Drawing.Size(168, 24);
			this.rbReturnUND.TabIndex = 8;
			this.rbReturnUND.Text = "Return it to sender";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(24, 248);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(264, 23);
			this.label5.TabIndex = 7;
			this.label5.Text = "What to do when mail is undeliverable";
			// 
			// rbLeaveUND
			// 
			this.rbLeaveUND.BackColor = System.Drawing.Color.Transparent;
			this.rbLeaveUND.Checked = true;
			this.rbLeaveUND.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbLeaveUND.Location = new System.Drawing.Point(40, 272);
			this.rbLeaveUND.Name = "rbLeaveUND";
			this.rbLeaveUND.Size = new System.Drawing.Size(168, 24);
			this.rbLeaveUND.TabIndex = 6;
			this.rbLeaveUND.TabStop = true;
			this.rbLeaveUND.Text = "Leave it on the server";
			// 
			// btnDeleteUser
			// 
			this.btnDeleteUser.Enabled = false;
			this.btnDeleteUser.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnDeleteUser.Location = new System.Drawing.Point(392, 112);
			this.btnDeleteUser.Name = "btnDeleteUser";
			this.btnDeleteUser.Size = new System.Drawing.Size(112, 32);
			this.btnDeleteUser.TabIndex = 3;
			this.btnDeleteUser.Text = "Delete user";
			this.btnDeleteUser.Click += new System.EventHandler(this.btnDeleteUser_Click);
			// 
			// btnEditUser
			// 
			this.btnEditUser.Enabled = false;
			this.btnEditUser.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnEditUser.Location = new System.Drawing.Point(392, 64);
			this.btnEditUser.Name = "btnEditUser";
			this.btnEditUser.Size = new System.Drawing.Size(112, 32);
			this.btnEditUser.TabIndex = 2;
			this.btnEditUser.Text = "Edit user";
			this.btnEditUser.Click += new System.EventHandler(this.btnEditUser_Click);
			// 
			// btnNewUser
			// 
			this.btnNewUser.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnNewUser.Location = new System.Drawing.Point(392, 16);
			this.btnNewUser.Name = "btnNewUser";
			this.btnNewUser.Size = new System.Drawing.Size(112, 32);
			this.btnNewUser.TabIndex = 1;
			this.btnNewUser.Text = "New user";
			this.btnNewUser.Click += new System.EventHandler(this.btnNewUser_Click);
			// 
			// lbUsers
			// 
			this.lbUsers.IntegralHeight = false;
			this.lbUsers.ItemHeight = 16;
			this.lbUsers.Location = new System.Drawing.Point(8, 16);
			this.lbUsers.Name = "lbUsers";
			this.lbUsers.Size = new System.Drawing.Size(376, 216);
			this.lbUsers.TabIndex = 0;
			this.lbUsers.SelectedIndexChanged += new System.EventHandler(this.lbUsers_SelectedIndexChanged);
			// 
			// tabAttachments
			// 
			this.tabAttachments.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.lvAttachments,
																						 this.cbAcceptInternal,
																						 this.cbAcceptTrusted,
																						 this.btnDeleteFileType,
																						 this.btnAddFileType,
																						 this.rbAttachOnly,
																						 this.rbAttachExcept});
			this.tabAttachments.Location = new System.Drawing.Point(4, 46);
			this.tabAttachments.Name = "tabAttachments";
			this.tabAttachments.Size = new System.Drawing.Size(512, 374);
			this.tabAttachments.TabIndex = 9;
			this.tabAttachments.Text = "Attachments";
			// 
			// lvAttachments
			// 
			this.lvAttachments.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.chPattern,
																							this.chFileType});
			this.lvAttachments.Location = new System.Drawing.Point(40, 56);
			this.lvAttachments.Name = "lvAttachments";
			this.lvAttachments.Size = new System.Drawing.Size(336, 240);
			this.lvAttachments.TabIndex = 7;
			this.lvAttachments.View = System.Windows.Forms.View.Details;
			this.lvAttachments.SelectedIndexChanged += new System.EventHandler(this.lvAttachments_SelectedIndexChanged);
			// 
			// chPattern
			// 
			this.chPattern.Text = "Pattern";
			this.chPattern.Width = 95;
			// 
			// chFileType
			// 
			this.chFileType.Text = "File Type";
			this.chFileType.Width = 213;
			// 
			// cbAcceptInternal
			// 
			this.cbAcceptInternal.BackColor = System.Drawing.Color.Transparent;
			this.cbAcceptInternal.Checked = true;
			this.cbAcceptInternal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbAcceptInternal.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbAcceptInternal.Location = new System.Drawing.Point(16, 320);
			this.cbAcceptInternal.Name = "cbAcceptInternal";
			this.cbAcceptInternal.Size = new System.Drawing.Size(416, 24);
			this.cbAcceptInternal.TabIndex = 6;
			this.cbAcceptInternal.Text = "Accept all attachments from internal users";
			// 
			// cbAcceptTrusted
			// 
			this.cbAcceptTrusted.BackColor = System.Drawing.Color.Transparent;
			this.cbAcceptTrusted.Checked = true;
			this.cbAcceptTrusted.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbAcceptTrusted.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbAcceptTrusted.Location = new System.Drawing.Point(16, 344);
			this.cbAcceptTrusted.Name = "cbAcceptTrusted";
			this.cbAcceptTrusted.Size = new System.Drawing.Size(416, 24);
			this.cbAcceptTrusted.TabIndex = 5;
			this.cbAcceptTrusted.Text = "Accept all attachments from e-mail addresses on trusted list";
			// 
			// btnDeleteFileType
			// 
			this.btnDeleteFileType.Enabled = false;
			this.btnDeleteFileType.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnDeleteFileType.Location = new System.Drawing.Point(384, 112);
			this.btnDeleteFileType.Name = "btnDeleteFileType";
			this.btnDeleteFileType.Size = new System.Drawing.Size(120, 32);
			this.btnDeleteFileType.TabIndex = 4;
			this.btnDeleteFileType.Text = "Delete file type";
			this.btnDeleteFileType.Click += new System.EventHandler(this.btnDeleteFileType_Click);
			// 
			// btnAddFileType
			// 
			this.btnAddFileType.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAddFileType.Location = new System.Drawing.Point(384, 64);
			this.btnAddFileType.Name = "btnAddFileType";
			this.btnAddFileType.Size = new System.Drawing.Size(120, 32);
			this.btnAddFileType.TabIndex = 3;
			this.btnAddFileType.Text = "Add file type";
			this.btnAddFileType.Click += new System.EventHandler(this.btnAddFileType_Click);
			// 
			// rbAttachOnly
			// 
			this.rbAttachOnly.BackColor = System.Drawing.Color.Transparent;
			this.rbAttachOnly.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbAttachOnly.Location = new System.Drawing.Point(16, 32);
			this.rbAttachOnly.Name = "rbAttachOnly";
			this.rbAttachOnly.Size = new System.Drawing.Size(424, 24);
			this.rbAttachOnly.TabIndex = 1;
			this.rbAttachOnly.Text = "Accept only the the following types of attachment:";
			// 
			// rbAttachExcept
			// 
			this.rbAttachExcept.BackColor = System.Drawing.Color.Transparent;
			this.rbAttachExcept.Checked = true;
			this.rbAttachExcept.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbAttachExcept.Location = new System.Drawing.Point(16, 8);
			this.rbAttachExcept.Name = "rbAttachExcept";
			this.rbAttachExcept.Size = new System.Drawing.Size(424, 24);
			this.rbAttachExcept.TabIndex = 0;
			this.rbAttachExcept.TabStop = true;
			this.rbAttachExcept.Text = "Accept all attachments, except the following types:";
			// 
			// tabTrustedList
			// 
			this.tabTrustedList.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.btnDeleteTrusted,
																						 this.btnAddTrusted,
																						 this.lbTrusted,
																						 this.label17});
			this.tabTrustedList.Location = new System.Drawing.Point(4, 40);
			this.tabTrustedList.Name = "tabTrustedList";
			this.tabTrustedList.Size = new System.Drawing.Size(512, 380);
			this.tabTrustedList.TabIndex = 5;
			this.tabTrustedList.Text = "Trusted List";
			// 
			// btnDeleteTrusted
			// 
			this.btnDeleteTrusted.Enabled = false;
			this.btnDeleteTrusted.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnDeleteTrusted.Location = new System.Drawing.Point(384, 88);
			this.btnDeleteTrusted.Name = "btnDeleteTrusted";
			this.btnDeleteTrusted.Size = new System.Drawing.Size(120, 32);
			this.btnDeleteTrusted.TabIndex = 3;
			this.btnDeleteTrusted.Text = "Delete Trusted";
			this.btnDeleteTrusted.Click += new System.EventHandler(this.btnDeleteTrusted_Click);
			// 
			// btnAddTrusted
			// 
			this.btnAddTrusted.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAddTrusted.Location = new System.Drawing.Point(384, 40);
			this.btnAddTrusted.Name = "btnAddTrusted";
			this.btnAddTrusted.Size = new System.Drawing.Size(120, 32);
			this.btnAddTrusted.TabIndex = 2;
			this.btnAddTrusted.Text = "Add Trusted";
			this.btnAddTrusted.Click += new System.EventHandler(this.btnAddTrusted_Click);
			// 
			// lbTrusted
			// 
			this.lbTrusted.ItemHeight = 16;
			this.lbTrusted.Location = new System.Drawing.Point(24, 32);
			this.lbTrusted.Name = "lbTrusted";
			this.lbTrusted.Size = new System.Drawing.Size(352, 292);
			this.lbTrusted.TabIndex = 1;
			this.lbTrusted.SelectedIndexChanged += new System.EventHandler(this.lbTrusted_SelectedIndexChanged);
			// 
			// label17
			// 
			this.label17.BackColor = System.Drawing.Color.Transparent;
			this.label17.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label17.Location = new System.Drawing.Point(8, 8);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(288, 23);
			this.label17.TabIndex = 0;
			this.label17.Text = "The following e-mail addresses are trusted:";
			// 
			// tabJunkSenders
			// 
			this.tabJunkSenders.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.btnDeleteJunkSender,
																						 this.btnAddJunkSender,
																						 this.label19,
																						 this.lbJunkSenders});
			this.tabJunkSenders.Location = new System.Drawing.Point(4, 40);
			this.tabJunkSenders.Name = "tabJunkSenders";
			this.tabJunkSenders.Size = new System.Drawing.Size(512, 380);
			this.tabJunkSenders.TabIndex = 8;
			this.tabJunkSenders.Text = "Junk Senders";
			// 
			// btnDeleteJunkSender
			// 
			this.btnDeleteJunkSender.Enabled = false;
			this.btnDeleteJunkSender.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnDeleteJunkSender.Location = new System.Drawing.Point(360, 80);
			this.btnDeleteJunkSender.Name = "btnDeleteJunkSender";
			this.btnDeleteJunkSender.Size = new System.Drawing.Size(144, 32);
			this.btnDeleteJunkSender.TabIndex = 3;
			this.btnDeleteJunkSender.Text = "Delete Junk Sender";
			this.btnDeleteJunkSender.Click += new System.EventHandler(this.btnDeleteJunkSender_Click);
			// 
			// btnAddJunkSender
			// 
			this.btnAddJunkSender.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAddJunkSender.Location = new System.Drawing.Point(360, 32);
			this.btnAddJunkSender.Name = "btnAddJunkSender";
			this.btnAddJunkSender.Size = new System.Drawing.Size(144, 32);
			this.btnAddJunkSender.TabIndex = 2;
			this.btnAddJunkSender.Text = "Add Junk Sender";
			this.btnAddJunkSender.Click += new System.EventHandler(this.btnAddJunkSender_Click);
			// 
			// label19
			// 
			this.label19.BackColor = System.Drawing.Color.Transparent;
			this.label19.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label19.Location = new System.Drawing.Point(8, 8);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(456, 23);
			this.label19.TabIndex = 1;
			this.label19.Text = "Emails from receipients in the following list are deleted upon arrival:";
			// 
			// lbJunkSenders
			// 
			this.lbJunkSenders.ItemHeight = 16;
			this.lbJunkSenders.Location = new System.Drawing.Point(16, 32);
			this.lbJunkSenders.Name = "lbJunkSenders";
			this.lbJunkSenders.Size = new System.Drawing.Size(336, 292);
			this.lbJunkSenders.TabIndex = 0;
			this.lbJunkSenders.SelectedIndexChanged += new System.EventHandler(this.lbJunkSenders_SelectedIndexChanged);
			// 
			// btnApply
			// 
			this.btnApply.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnApply.Location = new System.Drawing.Point(384, 440);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(112, 32);
			this.btnApply.TabIndex = 5;
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnOK.Location = new System.Drawing.Point(256, 440);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(112, 32);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "Close";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// cbStartBoot
			// 
			this.cbStartBoot.BackColor = System.Drawing.Color.Transparent;
			this.cbStartBoot.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbStartBoot.Location = new System.Drawing.Point(12, 444);
			this.cbStartBoot.Name = "cbStartBoot";
			this.cbStartBoot.Size = new System.Drawing.Size(216, 24);
			this.cbStartBoot.TabIndex = 7;
			this.cbStartBoot.Text = "Start services on boot-up";
			this.cbStartBoot.CheckedChanged += new System.EventHandler(this.cbStartBoot_CheckedChanged);
			// 
			// btnCopyMail
			// 
			this.btnCopyMail.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCopyMail.Location = new System.Drawing.Point(392, 280);
			this.btnCopyMail.Name = "btnCopyMail";
			this.btnCopyMail.Size = new System.Drawing.Size(112, 32);
			this.btnCopyMail.TabIndex = 12;
			this.btnCopyMail.Text = "Copy mail...";
			this.btnCopyMail.Click += new System.EventHandler(this.btnCopyMail_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(538, 479);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cbStartBoot,
																		  this.btnOK,
																		  this.btnApply,
																		  this.tabControl1});
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DrareNor Mail Exchange Settings";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.tabControl1.ResumeLayout(false);
			this.tabPOP3Server.ResumeLayout(false);
			this.gbPOP3Settings.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udPOP3Timeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udPOP3Conns)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udPOP3Port)).EndInit();
			this.tabSMTPServer.ResumeLayout(false);
			this.gbCWMESMTP.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udSMTPTimeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udSMTPConns)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udSMTPPort)).EndInit();
			this.tabPOP3Client.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udIncomingCheck)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.tabSMTPClient.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.gbSendVia.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udSendViaPort)).EndInit();
			this.tabUsers.ResumeLayout(false);
			this.tabAttachments.ResumeLayout(false);
			this.tabTrustedList.ResumeLayout(false);
			this.tabJunkSenders.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Entry point. Registration is checked first, and the program returns without starting
		/// anything unless the licence dialog ends with OK.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Licence lic = new Licence();
			if (!lic.IsRegistered())
			{
				DialogResult httReg = lic.ShowDialog();
				if (httReg != DialogResult.OK) return;
			}

			// IntCode sets the mailbox limit: an empty code or '2' gives 25, '0' gives 5 and '1'
			// gives 10. Any other code keeps the initial value of 1.
			switch (lic.IntCode)
			{
				case "": MaxMailboxes = 25; break;
				case "0": MaxMailboxes = 5; break;
				case "1": MaxMailboxes = 10; break;
				case "2": MaxMailboxes = 25; break;
			}

			IsClosing = false;

			// Called before any GetCWD use below, such as the icon paths.
			StaticSystem.SaveCWD();

			// No form is shown at start-up. The tray icon and its context menu carry the UI until
			// Configure opens the dialog.
			SELBELIXIcon = new NotifyIcon();
			SELBELIXMenu  = new ContextMenu();
			miConfigure = new MenuItem();
			miStart = new MenuItem();
			miRestart = new MenuItem();
			miStop = new MenuItem();
			miUpdate = new MenuItem();
			miClose = new MenuItem();
			miHelp = new MenuItem();
			miCheck = new MenuItem();

			SELBELIXIcon.ContextMenu = SELBELIXMenu;
			SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD() + "\\Stopped.ico");
			SELBELIXIcon.Text = "DrareNor Mail Exchange";
			SELBELIXIcon.Visible = true;
			SELBELIXIcon.DoubleClick += new System.EventHandler(OpenConfigure);

			// The order in AddRange matches the Index values assigned below, from Configure at 0
			// through Stop and Exit at 7.
			SELBELIXMenu.MenuItems.AddRange(new MenuItem[] {miConfigure, miStart, miRestart, miStop, miCheck, miUpdate, miHelp, miClose });

			// Double-clicking the icon and choosing this default item both call OpenConfigure.
			miConfigure.DefaultItem = true;
			miConfigure.Index = 0;
			miConfigure.Text = "Configure";
			miConfigure.Click += new System.EventHandler(OpenConfigure);

			miStart.Index = 1;
			miStart.Text = "Start mail services";
			miStart.Click += new System.EventHandler(StartServices);

			miRestart.Index = 2;
			miRestart.Text = "Restart mail services";
			miRestart.Click += new System.EventHandler(ReStartServices);

			miStop.Index = 3;
			miStop.Text = "Stop mail services";
			miStop.Click += new System.EventHandler(StopServices);

			miCheck.Index = 4;
			miCheck.Text = "Check for mail now";
			miCheck.Click += new System.EventHandler(CheckMail);

			miUpdate.Index = 5;
			miUpdate.Text = "Check for updates";
			miUpdate.Click += new System.EventHandler(CheckUpdates);

			miHelp.Index = 6;
			miHelp.Text = "View help file";
			miHelp.Click += new System.EventHandler(ViewHelp);

			miClose.Index = 7;
			miClose.Text = "Stop and Exit";
			miClose.Click += new System.EventHandler(CloseUp);

			// Services start as soon as the tray is set up, using the settings already stored.
			StartServices();


			// This loop replaces Application.Run. It calls DoEvents every 100 ms so tray and menu
			// events are handled on this thread until IsClosing is set. Handlers run inside
			// DoEvents, so a modal dialog opened from the menu holds this loop until the dialog
			// closes.
			while (!IsClosing)
			{
				System.Threading.Thread.Sleep(100);
				Application.DoEvents();
			}

			// Disposing the NotifyIcon removes it from the notification area before the process
			// ends.
			SELBELIXIcon.Dispose();
		}

		/// <summary>
		/// Shows a new settings dialog modally, then stops and restarts all services so saved
		/// values take effect, even when nothing changed. Form1_Closing has already stopped the
		/// services when the dialog closed; StopServices then clears the references and resets the
		/// menu.
		/// </summary>
		public static void OpenConfigure(object sender, System.EventArgs e)
		{
			Form1 form1 = new Form1();
			form1.ShowDialog();

			form1.Visible = false;
			form1.Dispose();

			StopServices();
			StartServices();
		}

		public static void StartServices(object sender, System.EventArgs e)
		{
			StartServices();
		}

		/// <summary>
		/// The five-second pause runs on the tray thread, so menu and icon events wait until
		/// StartServices returns.
		/// </summary>
		public static void ReStartServices(object sender, System.EventArgs e)
		{
			StopServices();
			System.Threading.Thread.Sleep(5000);
			StartServices();
		}

		/// <summary>
		/// FolderName is relative to GetCWD. The folder is created only when it is absent.
		/// </summary>
		public static void ForceExist(string FolderName)
		{
			if (!System.IO.Directory.Exists(StaticSystem.GetCWD() + "\\" + FolderName))
				System.IO.Directory.CreateDirectory(StaticSystem.GetCWD() + "\\" + FolderName); 
		}

		/// <summary>
		/// UseIIS is read fresh on every start, so a changed setting applies at the next restart.
		/// All services are constructed first and then started in the order POP3, SMTP,
		/// send/receive. The menu items and the icon change only after every StartService call has
		/// returned.
		/// </summary>
		public static void StartServices()
		{
			bool UseIIS = StaticSystem.StrToBool(StaticSystem.GetRegValue("UseIIS"));

			pop3Server = new POP3Server();
			if (!UseIIS) smtpServer = new SMTPServer();
			sendAndReceive = new SendAndReceive();

			pop3Server.StartService();
			if (!UseIIS) smtpServer.StartService();
			sendAndReceive.StartService();

			miStart.Enabled = false;
			miStop.Enabled = true;

			SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD() + "\\Running.ico");
		}

		public static void StopServices(object sender, System.EventArgs e)
		{
			StopServices();
		}

		/// <summary>
		/// Stops whatever is running and nulls each reference, so a second call does no more than
		/// reset the menu items and the icon.
		/// </summary>
		public static void StopServices()
		{
			if (pop3Server != null) pop3Server.StopService();
			if (smtpServer != null) smtpServer.StopService();
			if (sendAndReceive != null) sendAndReceive.StopService();
			pop3Server = null;
			smtpServer = null;
			sendAndReceive = null;

			miStart.Enabled = true;
			miStop.Enabled = false;

			SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD() + "\\Stopped.ico");
		}

		//----- CloseUp(): handler for "close" menu action

		public static void CloseUp(object sender, System.EventArgs e)
		{
			// Services stop before IsClosing ends the loop in Main.
			StopServices();
			IsClosing = true;
		}

		//----- CheckMail(): handler for "check for mail" menu action

		public static void CheckMail(object sender, System.EventArgs e)
		{
			// Check.ico stays up while a send pass and then a receive pass run synchronously on
			// this thread, then Running.ico is shown.
			SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD() + "\\Check.ico");
			SendAndReceive.Send();
			SendAndReceive.Receive();

			SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD() + "\\Running.ico");
		}

		public static void ViewHelp(object sender, System.EventArgs e)
		{
			// The manual is expected in the program folder. If it is absent, the user is asked
			// before anything is downloaded.
			string HelpFile = StaticSystem.GetCWD() + "\\SELBELIX_man.pdf";

			if (!System.IO.File.Exists(HelpFile))
			{
				if (MessageBox.Show("The help file for this software is not on your computer.\n\nWould you like to download it now?",
					"Help file not found", MessageBoxButtons.YesNo) != DialogResult.Yes) return;

				System.Net.WebClient objDownload = new System.Net.WebClient();

				try
				{
					// The file name is appended to the UpdateURL registry value, or to the
					// built-in fallback when that value is missing, so the stored value should end
					// with a slash.
					objDownload.DownloadFile(StaticSystem.GetRegValue("UpdateURL", "http://www.drarenor.example/Files/") + "SELBELIX_man.pdf", HelpFile);
				}
				catch (Exception error)
				{
					MessageBox.Show("Unable to download help file. The error was:\n\n" + error.Message, "Download failed");
					return;
				}
			}

			try
			{
				// Starting a document path opens it with the viewer associated with its file type;
				// failure is reported and not rethrown.
				System.Diagnostics.Process.Start(HelpFile);
			}
			catch (Exception error)
			{
				MessageBox.Show("Unable to show help file. The error was:\n\n" + error.Message, "Help file failed to open");
			}
		}

		public static void CheckUpdates(object sender, System.EventArgs e)
		{
			Update update = new Update();
			DialogResult dr = update.ShowDialog();
			
			// Abort from the update dialog is the only result that stops services and ends the
			// main loop.
			if (dr == DialogResult.Abort)
			{
				StopServices();
				IsClosing = true;
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			pop3Server.StartService();
			smtpServer.StartService();
			sendAndReceive.StartService();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			pop3Server.StopService();
			smtpServer.StopService();
			sendAndReceive.StopService();
		}

		/// <summary>
		/// Edit and Remove are enabled only while a row is selected, which lets their handlers read
		/// SelectedIndices[0].
		/// </summary>
		private void lvPOP3Servers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lvPOP3Servers.SelectedIndices.Count > 0)
			{
				btnEditAccount.Enabled = true;
				btnRemoveAccount.Enabled = true;
			}
			else
			{
				btnEditAccount.Enabled = false;
				btnRemoveAccount.Enabled = false;
			}
		}

		private void btnAddAccount_Click(object sender, System.EventArgs e)
		{
			EditPOP3Connection epopconn = new EditPOP3Connection();

			DialogResult dr = epopconn.ShowDialog();

			if (dr == DialogResult.OK)
			{
				// The dialog's connection is appended only on OK, so it becomes the
				// highest-numbered POP3Conn entry on the next save.
				arrPOP3Connections.Add(epopconn.pop3Conn);
				LoadPOP3List();
			}
		}

		private void btnEditAccount_Click(object sender, System.EventArgs e)
		{
			int SelectedIndex = lvPOP3Servers.SelectedIndices[0];

			if (SelectedIndex < 0 || SelectedIndex >= arrPOP3Connections.Count)	return;

			EditPOP3Connection epopconn = new EditPOP3Connection();
			// The dialog receives the stored object itself. On OK only the view is rebuilt and the
			// list entry is not replaced, so edits reach arrPOP3Connections only through that
			// shared object.
			epopconn.pop3Conn = (POP3Connection)arrPOP3Connections[SelectedIndex];
			
			DialogResult dr = epopconn.ShowDialog();

			if (dr == DialogResult.OK)
			{
				LoadPOP3List();
			}
		}

		private void btnRemoveAccount_Click(object sender, System.EventArgs e)
		{
			int SelectedIndex = lvPOP3Servers.SelectedIndices[0];

			if (SelectedIndex < 0 || SelectedIndex >= arrPOP3Connections.Count)	return;

			DialogResult dr = MessageBox.Show("Are you sure you wish to remove this connection?", "Confirm remove", MessageBoxButtons.YesNo);

			if (dr == DialogResult.Yes)
			{
				// Later connections shift down by one. SaveSettings renumbers them from POP3Conn0
				// and deletes the value just past the new last one.
				arrPOP3Connections.RemoveAt(SelectedIndex);
				LoadPOP3List();
			}
		}

		private void lbUsers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Edit and Delete depend on a selected row in the same way as the POP3 buttons.
			if (lbUsers.SelectedIndex > -1)
			{
				btnEditUser.Enabled = true;
				btnDeleteUser.Enabled = true;
			}
			else
			{
				btnEditUser.Enabled = false;
				btnDeleteUser.Enabled = false;
			}
		}

		private void rbForwardUND_CheckedChanged(object sender, System.EventArgs e)
		{
			// The forward-to combo is usable only while the forward option is checked.
			cbForwardUNDTo.Enabled = rbForwardUND.Checked;
		}

		private void btnNewUser_Click(object sender, System.EventArgs e)
		{
			// Refuses to open the dialog once arrUsers holds MaxMailboxes users. With a limit of
			// 5, the sixth user is blocked; a limit of 0 or below turns the check off.
			if (arrUsers.Count >= MaxMailboxes && MaxMailboxes > 0)
			{
				MessageBox.Show("You have reached the maximum number of mailboxes for this version\nof SyveRia. Please consider upgrading to a larger version.");
				return;
			}

			User user = new User();

			DialogResult dr = user.ShowDialog();

			if (dr == DialogResult.OK)
			{
				arrUsers.Add(user.user);
				LoadUsers();
			}
		}

		private void btnEditUser_Click(object sender, System.EventArgs e)
		{
			int SelectedIndex = lbUsers.SelectedIndex;

			if (SelectedIndex < 0 || SelectedIndex >= arrUsers.Count)	return;

			User user = new User();
			// As with POP3 accounts, the stored UserDetails object is handed to the dialog and not
			// replaced afterwards.
			user.user = (UserDetails)arrUsers[SelectedIndex];

			DialogResult dr = user.ShowDialog();

			if (dr == DialogResult.OK)
			{
				LoadUsers();
			}
		}

		private void btnDeleteUser_Click(object sender, System.EventArgs e)
		{
			int SelectedIndex = lbUsers.SelectedIndex;

			if (SelectedIndex < 0 || SelectedIndex >= arrUsers.Count)	return;

			// Removal happens without confirmation. LoadUsers then keeps the forward-to choice if
			// that user still exists.
			arrUsers.RemoveAt(SelectedIndex);
			LoadUsers();
		}

		private void btnApply_Click(object sender, System.EventArgs e)
		{
			SaveSettings();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Settings are saved before DialogResult is set, which ends ShowDialog in
			// OpenConfigure. Close also raises Form1_Closing.
			SaveSettings();
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Writes every control back using the keys and formats LoadSettings reads, so the two
		/// methods must be changed together.
		/// </summary>
		private void SaveSettings()
		{
			// POP3 Server Tab
			StaticSystem.SetRegValue("POP3Port", udPOP3Port.Value.ToString());
			StaticSystem.SetRegValue("POP3Conns", udPOP3Conns.Value.ToString());
			StaticSystem.SetRegValue("POP3Timeout", udPOP3Timeout.Value.ToString());

		
			// SMTP Server Tab
			StaticSystem.SetRegValue("UseIIS", StaticSystem.BoolToStr(rbUseInternalSMTP.Checked));
			StaticSystem.SetRegValue("DropFolder", tbDropFolder.Text);
			StaticSystem.SetRegValue("SMTPPort", udSMTPPort.Value.ToString());
			StaticSystem.SetRegValue("SMTPConns", udSMTPConns.Value.ToString());
			StaticSystem.SetRegValue("SMTPTimeout", udSMTPTimeout.Value.ToString());
			StaticSystem.SetRegValue("Relaying", cbRelaying.SelectedIndex.ToString());


			// POP3 Client Tab
			string sEachPOP3Conn = "";
			int i = 0;
			POP3Connection pop3Conn;

			for (; i < arrPOP3Connections.Count; i++)
			{
				pop3Conn = (POP3Connection)arrPOP3Connections[i];
				// Joins the fields in load order. For example, server mail.host, port 110 and user
				// bob give 'Home|mail.host|110|bob|pw|' followed by BoolToStr's text for the flag.
				sEachPOP3Conn = pop3Conn.Description + "|" + pop3Conn.POP3Server + "|" + pop3Conn.PortNumber + "|" + pop3Conn.Username + "|" + pop3Conn.Password + "|" + StaticSystem.BoolToStr(pop3Conn.LeaveCopyOnServer);
				StaticSystem.SetRegValue("POP3Conn" + i.ToString(), sEachPOP3Conn);
			}

			// i now equals the count. With two connections, POP3Conn0 and POP3Conn1 are written
			// and POP3Conn2 is deleted, so the load loop stops after two even if higher-numbered
			// values remain.
			StaticSystem.DeleteRegValue("POP3Conn" + i.ToString());
			StaticSystem.SetRegValue("CheckPeriod", udIncomingCheck.Value.ToString());
			StaticSystem.SetRegValue("KeepCopy", StaticSystem.BoolToStr(chKeepCopy.Checked));


			// SMTP Client Tab
			StaticSystem.SetRegValue("SendDirect", StaticSystem.BoolToStr(cbSendDirect.Checked));
			StaticSystem.SetRegValue("SendVia", StaticSystem.BoolToStr(cbSendVia.Checked));
			StaticSystem.SetRegValue("SendViaServer", tbSendViaServer.Text);
			StaticSystem.SetRegValue("SendViaUsername", tbSendViaUsername.Text);
			StaticSystem.SetRegValue("SendViaPassword", tbSendViaPassword.Text);
			StaticSystem.SetRegValue("SendViaPort", udSendViaPort.Value.ToString());
			StaticSystem.SetRegValue("SendImmediate", StaticSystem.BoolToStr(cbSendImmediate.Checked));


			// Users Tab
			string sEachUser = "";
			i = 0;
			UserDetails NewUserDetails;
			int j;

			for (; i < arrUsers.Count; i++)
			{
				NewUserDetails = ((UserDetails)arrUsers[i]);
				// Produces username|password|address..., the reverse of the split in LoadSettings.
				sEachUser = NewUserDetails.Username + "|" + NewUserDetails.Password;

				for (j = 0; j < NewUserDetails.arrEmails.Count; j++)
				{
					sEachUser = sEachUser + "|" + NewUserDetails.arrEmails[j].ToString();
				}

				StaticSystem.SetRegValue("User" + i.ToString(), sEachUser);
			}

			// Ends the User numbering the same way as POP3Conn.
			StaticSystem.DeleteRegValue("User" + i.ToString());
			// Each checked radio button maps back to the 0 to 3 code LoadSettings expects. Only
			// one button in the group is checked, so at most one assignment applies.
			int UNDAction = 0;
			if (rbReturnUND.Checked == true) UNDAction = 1;
			if (rbDeleteUND.Checked == true) UNDAction = 2;
			if (rbForwardUND.Checked == true) UNDAction = 3;
			StaticSystem.SetRegValue("UNDAction", UNDAction.ToString());

			// The forward-to name is saved even when the forward option is off, and an empty
			// string is saved when there are no users.
			int SelectedUser = cbForwardUNDTo.SelectedIndex;
			if (SelectedUser > -1)
				StaticSystem.SetRegValue("ForwardUNDTo", (string)cbForwardUNDTo.Items[SelectedUser]);
			else
				StaticSystem.SetRegValue("ForwardUNDTo", "");


			// Trusted List Tab
			SaveEmailList(lbTrusted, "trusted.dat");


			// Junk Senders Tab
			SaveEmailList(lbJunkSenders, "junk.dat");


			// Attachments Tab
			StaticSystem.SetRegValue("AccAttInternal", StaticSystem.BoolToStr(cbAcceptInternal.Checked));
			// Attachment flags are stored as BoolToStr text and read back with StrToBool.
			StaticSystem.SetRegValue("AccAttTrusted", StaticSystem.BoolToStr(cbAcceptTrusted.Checked));
			StaticSystem.SetRegValue("OnlyListedAttachments", StaticSystem.BoolToStr(rbAttachOnly.Checked));
			// Only the patterns are persisted. The list is written on every save, even when
			// unchanged.
			SaveFileTypeList(lvAttachments, "attach.dat");
		}

		private void btnCheckNow_Click(object sender, System.EventArgs e)
		{
			SendAndReceive.SendEmail();
			SendAndReceive.ReceiveEmail();
		}

		private void gbPOP3Settings_Enter(object sender, System.EventArgs e)
		{
		
		}

		private void rbUseInternalSMTP_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateSMTPServerTab();
		}

		/// <summary>
		/// Both radio handlers call this method, so it runs for the button being unchecked and for
		/// the one being checked. Reading rbUseCWMESMTP directly gives the same result either way.
		/// </summary>
		private void UpdateSMTPServerTab()
		{
			bool UseCWMESMTP = rbUseCWMESMTP.Checked;

			gbCWMESMTP.Enabled = UseCWMESMTP;
		}

		private void rbUseCWMESMTP_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateSMTPServerTab();
		}

		private void cbSendVia_CheckedChanged(object sender, System.EventArgs e)
		{
			gbSendVia.Enabled = cbSendVia.Checked;
		}

		/// <summary>
		/// Needed because the tab control's DrawMode is OwnerDrawFixed. Each header is filled light
		/// sky blue and its page title is centred in the header bounds; the brushes and
		/// StringFormat are created per call and disposed here.
		/// </summary>
		private void tabControl1_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			Brush myBack = new SolidBrush(Color.LightSkyBlue);
			e.Graphics.FillRectangle(myBack, e.Bounds);

			Brush myFore = new SolidBrush(e.ForeColor);
			StringFormat objSF = new StringFormat();
			objSF.Alignment = StringAlignment.Center;
			objSF.LineAlignment = StringAlignment.Center;
			e.Graphics.DrawString(tabControl1.TabPages[e.Index].Text, e.Font, myFore, e.Bounds, objSF);
			myBack.Dispose();
			myFore.Dispose();
			objSF.Dispose();

			e.DrawFocusRectangle();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Stops any running services whenever the dialog closes but leaves the references set.
		/// OpenConfigure's StopServices call afterwards clears them.
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (pop3Server != null) pop3Server.StopService();
			if (smtpServer != null) smtpServer.StopService();
			if (sendAndReceive != null) sendAndReceive.StopService();
		}

		private void lbJunkSenders_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Delete is enabled only while an address is selected.
			btnDeleteJunkSender.Enabled = lbJunkSenders.SelectedIndex > -1;
		}

		private void btnAddJunkSender_Click(object sender, System.EventArgs e)
		{
			AddEmail addEmail = new AddEmail();

			if (addEmail.ShowDialog() == DialogResult.OK)
			{
				lbJunkSenders.Items.Add(addEmail.tbEmail.Text);
				// IndexOf returns the first match, so when the address is already listed, the
				// earlier copy is the one selected.
				lbJunkSenders.SelectedIndex = lbJunkSenders.Items.IndexOf(addEmail.tbEmail.Text);
				btnDeleteJunkSender.Enabled = lbJunkSenders.SelectedIndex > -1;
			}
		}

		private void btnDeleteJunkSender_Click(object sender, System.EventArgs e)
		{
			int i = lbJunkSenders.SelectedIndex;
			if (i > -1) lbJunkSenders.Items.RemoveAt(i);
			// Clearing the selection and disabling Delete leaves the buttons consistent after
			// removal.
			lbJunkSenders.SelectedIndex = -1;
			btnDeleteJunkSender.Enabled = false;
		}

		private void lbTrusted_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnDeleteTrusted.Enabled = lbTrusted.SelectedIndex > -1;
		}

		private void btnAddTrusted_Click(object sender, System.EventArgs e)
		{
			AddEmail addEmail = new AddEmail();

			if (addEmail.ShowDialog() == DialogResult.OK)
			{
				lbTrusted.Items.Add(addEmail.tbEmail.Text);
				// Selection follows the same first-match rule as the junk list.
				lbTrusted.SelectedIndex = lbTrusted.Items.IndexOf(addEmail.tbEmail.Text);
				btnDeleteTrusted.Enabled = lbTrusted.SelectedIndex > -1;
			}
		}

		private void btnDeleteTrusted_Click(object sender, System.EventArgs e)
		{
			int i = lbTrusted.SelectedIndex;
			if (i > -1) lbTrusted.Items.RemoveAt(i);
			lbTrusted.SelectedIndex = -1;
			btnDeleteTrusted.Enabled = false;
		}

		private void lvAttachments_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lvAttachments.SelectedIndices.Count > 0)
			{
				btnDeleteFileType.Enabled = true;
			}
			else
			{
				btnDeleteFileType.Enabled = false;
			}
		}

		private void btnAddFileType_Click(object sender, System.EventArgs e)
		{
			SelectFileType objPickFileType = new SelectFileType();

			if (objPickFileType.ShowDialog() == DialogResult.OK)
			{
				// The chosen pattern fills the first column and the dialog's description fills the
				// second, matching the rows LoadFileTypeList builds.
				ListViewItem NewItem = new ListViewItem(objPickFileType.FileTypeChosen, 0);
				NewItem.SubItems.Add(objPickFileType.FileTypeDescription);
				lvAttachments.Items.Add(NewItem);
			}
		}

		private void btnDeleteFileType_Click(object sender, System.EventArgs e)
		{
			// Removes only the first selected row, even if several are selected.
			if (lvAttachments.SelectedIndices.Count == 0) return;
			lvAttachments.Items.RemoveAt(lvAttachments.SelectedIndices[0]);
		}

		private void cbStartBoot_CheckedChanged(object sender, System.EventArgs e)
		{
			// Writes the Run key immediately rather than on Apply. This handler also fires when
			// LoadSettings assigns the checkbox.
			SetStartUp(cbStartBoot.Checked);
		}

		private bool GetStartUp()
		{
			RegistryKey MyReg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");

			// Start-up counts as enabled when the program's Run value exists and is non-empty.
			bool IsSet = MyReg.GetValue("SyveRia", "").ToString() != "";
			MyReg.Close();
			return IsSet;
		} 
		
		private void SetStartUp(bool start)
		{
			if (start)
			{
				// Writing under HKEY_LOCAL_MACHINE requires write access to that key. The
				// executable path is quoted so a folder containing spaces still starts correctly.
				RegistryKey MyReg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
				MyReg.SetValue("SyveRia", "\"" + StaticSystem.GetCWD() + "\\SyveRia.exe\"");
				MyReg.Close();
				return;
			}

			RegistryKey MyReg2 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
			// Passing false means a missing value is not treated as an error.
			MyReg2.DeleteValue("SyveRia", false);
			MyReg2.Close();
		} 

		private void btnBrowseDropFolder_Click(object sender, System.EventArgs e)
		{
			FolderSelector objSelFolder = new FolderSelector();

			if (objSelFolder.ShowDialog() == DialogResult.OK)
			{
				// The text box changes only when the folder dialog ends with OK; the path is saved
				// later by SaveSettings.
				tbDropFolder.Text = objSelFolder.SelectedPath;
			}
		}

		private void btnCopyMail_Click(object sender, System.EventArgs e)
		{
			CopyMailForm NewCopyMailForm = new CopyMailForm();
			// The dialog receives the arrUsers list itself rather than a copy.
			NewCopyMailForm.SetUsersArray(arrUsers);
			NewCopyMailForm.ShowDialog();
		}
	}
}
