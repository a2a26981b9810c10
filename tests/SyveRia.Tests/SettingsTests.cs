/*
 * Drives the settings window by setting its private controls and calling its click handlers
 * through Field and Call. When sets up what to do in the next form of the named type, before the
 * call that opens it. Each test changes settings, calls btnApply_Click to save them and opens a
 * fresh window to check they load back. Saved values are read with StaticSystem.GetRegValue or
 * from the .dat files in Dir. Two tests then start the tray and send mail over SMTP to see the
 * saved settings take effect.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZalnoLio;

/// <summary>Jobs 3 to 9: the settings window's tabs and dialogs, saved by Apply and loaded again.</summary>
public class SettingsTests : Host
{
	/// <summary>
	/// A fresh window loads the saved settings, so opening one after Apply shows whether they were
	/// kept.
	/// </summary>
	static Form1 Open()
	{
		Form1 form = new Form1();
		form.Show();
		return form;
	}

	/// <summary>Brings a tab of the settings window to the front, as a click on it does.</summary>
	static void Tab(Form1 form, string page)
	{
		Field<TabControl>(form, "tabControl1").SelectedTab = Field<TabPage>(form, page);
	}

	static void Type(Form dialog, string box, string text)
	{
		Field<TextBox>(dialog, box).Text = text;
	}

	[Fact]
	public void Pop3AccountsAreAddedEditedAndRemoved()
	{
		Form1 form = Open();
		// This dialog is filled in and accepted when btnAddAccount_Click opens it; port 995 and
		// the ticked leave-copy box reappear in the saved value.
		When("EditPOP3Connection", d =>
		{
			Type(d, "tbDescription", "Work");
			Type(d, "tbPOP3Server", "pop.work.invalid");
			Field<NumericUpDown>(d, "udPortNumber").Value = 995;
			Type(d, "tbUsername", "me");
			Type(d, "tbPassword", "pw");
			Field<CheckBox>(d, "cbLeaveCopy").Checked = true;
			Click(d, "OK");
		});
		Call(form, "btnAddAccount_Click");
		Tab(form, "tabPOP3Client");
		ListView accounts = Field<ListView>(form, "lvPOP3Servers");
		accounts.Items[0].Selected = true;
		// Cancel in the edit dialog must discard the new description, so the saved value still
		// says Work.
		When("EditPOP3Connection", d =>
		{
			Assert.Equal("pop.work.invalid", Field<TextBox>(d, "tbPOP3Server").Text);
			Type(d, "tbDescription", "Not kept");
			Click(d, "Cancel");
		});
		Call(form, "btnEditAccount_Click");
		Field<NumericUpDown>(form, "udIncomingCheck").Value = 15;
		Field<CheckBox>(form, "chKeepCopy").Checked = true;
		Call(form, "btnApply_Click");
		// The saved account is description|server|port|user|password|leave-copy, with T for a
		// ticked box.
		Assert.Equal("Work|pop.work.invalid|995|me|pw|T", StaticSystem.GetRegValue("POP3Conn0"));

		form = Open();
		Assert.Equal(15, Field<NumericUpDown>(form, "udIncomingCheck").Value);
		Assert.True(Field<CheckBox>(form, "chKeepCopy").Checked);
		Tab(form, "tabPOP3Client");
		accounts = Field<ListView>(form, "lvPOP3Servers");
		Assert.Equal("me", accounts.Items[0].SubItems[1].Text);
		accounts.Items[0].Selected = true;
		// Removing an account asks for confirmation, and Yes goes through; after Apply the first
		// account value reads as an empty string.
		When("MessageBoxForm", m => Click(m, "Yes"));
		Call(form, "btnRemoveAccount_Click");
		Call(form, "btnApply_Click");
		Assert.Equal("", StaticSystem.GetRegValue("POP3Conn0"));
	}

	[Fact]
	public void UsersAreKeptWithinTheMailboxLimit()
	{
		// With the limit at 2, the third New user call must be refused with a message box, which
		// sets refused.
		Form1.MaxMailboxes = 2;
		Form1 form = Open();
		foreach (string name in new string[] { "alice", "bob" })
		{
			When("User", d =>
			{
				Type(d, "tbUsername", name);
				Type(d, "tbPassword", "pw");
				// The second address has spaces around it. The saved User0 value shows both
				// addresses trimmed and joined to the user with bars.
				Field<TextBox>(d, "tbEmails").Lines = new string[] { name + "@syveria.test", " " + name + ".other@syveria.test " };
				Click(d, "OK");
			});
			Call(form, "btnNewUser_Click");
		}
		bool refused = false;
		When("MessageBoxForm", m => { refused = true; Click(m, "OK"); });
		Call(form, "btnNewUser_Click");
		Assert.True(refused);

		Field<ListBox>(form, "lbUsers").SelectedIndex = 0;
		// Renaming and then cancelling leaves alice as she was, which the saved User0 value
		// confirms.
		When("User", d => { Type(d, "tbUsername", "renamed"); Click(d, "Cancel"); });
		Call(form, "btnEditUser_Click");
		Field<RadioButton>(form, "rbForwardUND").Checked = true;
		// Forwarding to the second user saves UNDAction 3 and ForwardUNDTo bob, the same numbering
		// SendReceiveTests uses for the undeliverable actions.
		Field<ComboBox>(form, "cbForwardUNDTo").SelectedIndex = 1;
		Call(form, "btnApply_Click");
		Assert.Equal("alice|pw|alice@syveria.test|alice.other@syveria.test", StaticSystem.GetRegValue("User0"));
		Assert.Equal("3", StaticSystem.GetRegValue("UNDAction"));
		Assert.Equal("bob", StaticSystem.GetRegValue("ForwardUNDTo"));

		form = Open();
		Assert.Equal(2, Field<ListBox>(form, "lbUsers").Items.Count);
		Assert.True(Field<RadioButton>(form, "rbForwardUND").Checked);
		Assert.Equal("bob", Field<ComboBox>(form, "cbForwardUNDTo").Text);
		Field<ListBox>(form, "lbUsers").SelectedIndex = 0;
		// Deleting the first user moves bob up into User0 and leaves User1 empty after Apply.
		Call(form, "btnDeleteUser_Click");
		Call(form, "btnApply_Click");
		Assert.StartsWith("bob|", StaticSystem.GetRegValue("User0"));
		Assert.Equal("", StaticSystem.GetRegValue("User1"));
	}

	[Fact]
	public void TrustedAndJunkListsAreSavedToTheirFiles()
	{
		Form1 form = Open();
		foreach (string address in new string[] { "friend@outside.invalid", "other@outside.invalid" })
		{
			// Two trusted addresses are added and the cancelled junk entry is not. The first
			// trusted one is deleted, so each .dat file ends with a single line.
			When("AddEmail", d => { Type(d, "tbEmail", address); Click(d, "OK"); });
			Call(form, "btnAddTrusted_Click");
		}
		When("AddEmail", d => { Type(d, "tbEmail", "spammer@*"); Click(d, "OK"); });
		Call(form, "btnAddJunkSender_Click");
		When("AddEmail", d => { Type(d, "tbEmail", "not added"); Click(d, "Cancel"); });
		Call(form, "btnAddJunkSender_Click");
		Field<ListBox>(form, "lbTrusted").SelectedIndex = 0;
		Call(form, "btnDeleteTrusted_Click");
		Call(form, "btnApply_Click");

		Assert.Equal(new string[] { "other@outside.invalid" }, File.ReadAllLines(Path.Combine(Dir, "trusted.dat")));
		Assert.Equal(new string[] { "spammer@*" }, File.ReadAllLines(Path.Combine(Dir, "junk.dat")));
		Assert.Single(Field<ListBox>(Open(), "lbJunkSenders").Items);
	}

	[Fact]
	public void OnlyListedAttachmentTypesGetThrough()
	{
		int port = FreePort();
		Set("SMTPPort", port.ToString());
		Set("POP3Port", FreePort().ToString());
		Set("User0", "alice|pw|alice@syveria.test");
		// A .syv type with a description is registered under HKEY_CLASSES_ROOT and deleted again
		// right after the patterns are added. The description checked later must therefore have
		// been taken when the pattern was added.
		RegistryKey ext = Registry.ClassesRoot.CreateSubKey(".syv");
		ext.SetValue("", "SyveRia.Sample");
		Registry.ClassesRoot.CreateSubKey("SyveRia.Sample").SetValue("", "SyveRia sample file");

		Form1 form = Open();
		foreach (string pattern in new string[] { "*.exe", "*.syv" })
		{
			When("SelectFileType", d => { Type(d, "tbPattern", pattern); Click(d, "OK"); });
			Call(form, "btnAddFileType_Click");
		}
		Registry.ClassesRoot.DeleteSubKey(".syv");
		Registry.ClassesRoot.DeleteSubKey("SyveRia.Sample");
		Tab(form, "tabAttachments");
		ListView types = Field<ListView>(form, "lvAttachments");
		Assert.Equal("EXE File", types.Items[0].SubItems[1].Text);
		Assert.Equal("SyveRia sample file", types.Items[1].SubItems[1].Text);
		types.Items[1].Selected = true;
		Call(form, "btnDeleteFileType_Click");
		// With only *.exe left and rbAttachOnly chosen, the SMTP mail below keeps tool.exe, loses
		// notes.txt and gets a note saying it was removed.
		Field<RadioButton>(form, "rbAttachOnly").Checked = true;
		Field<CheckBox>(form, "cbAcceptTrusted").Checked = false;
		Call(form, "btnApply_Click");
		Assert.Equal(new string[] { "*.exe" }, File.ReadAllLines(Path.Combine(Dir, "attach.dat")));
		Assert.True(Field<RadioButton>(Open(), "rbAttachOnly").Checked);

		StartTray();
		using (LineClient smtp = new LineClient(port))
		{
			smtp.Read();
			smtp.Say("MAIL FROM:<friend@outside.invalid>");
			smtp.Say("RCPT TO:<alice@syveria.test>");
			smtp.Say("DATA");
			// Parts are split on the ------=_NextPart_1 boundary and named by their
			// Content-Disposition filename; the final line with a single dot ends DATA.
			Assert.StartsWith("250", smtp.Say("Subject: files\r\n\r\n" +
				"------=_NextPart_1\r\nContent-Disposition: attachment; filename=\"tool.exe\"\r\n\r\nEXEDATA\r\n" +
				"------=_NextPart_1\r\nContent-Disposition: attachment; filename=\"notes.txt\"\r\n\r\nTXTDATA\r\n------=_NextPart_1--\r\n."));
		}
		WaitFor(() => Mail("alice").Length == 1);
		string mail = File.ReadAllText(Mail("alice")[0]);
		Assert.Contains("EXEDATA", mail);
		Assert.DoesNotContain("TXTDATA", mail);
		Assert.Contains("The attachment \"notes.txt\" was removed", mail);
	}

	[Fact]
	public void BrowsePicksTheDropFolder()
	{
		Form1 form = Open();
		// The folder dialog's tree is found among its controls. Its first node is expanded and the
		// child named Personal chosen, so the Personal special folder's path is what gets saved.
		When("DialogForm", d =>
		{
			TreeView tree = null;
			foreach (Control c in d.Controls) if (c is TreeView) tree = (TreeView)c;
			tree.Nodes[0].Expand();
			foreach (TreeNode node in tree.Nodes[0].Nodes) if (node.Text == "Personal") tree.SelectedNode = node;
			Click(d, "OK");
		});
		Call(form, "btnBrowseDropFolder_Click");
		Call(form, "btnApply_Click");
		Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StaticSystem.GetRegValue("DropFolder"));
	}

	[Fact]
	public void StartAtBootWritesAndRemovesTheRunEntry()
	{
		Form1 form = Open();
		// Ticking the box writes the Run value at once, without Apply, as the quoted program path
		// under Dir; clearing it removes the value.
		Field<CheckBox>(form, "cbStartBoot").Checked = true;
		RegistryKey run = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
		Assert.Equal("\"" + Dir + "\\SyveRia.exe\"", run.GetValue("SyveRia"));
		Assert.True(Field<CheckBox>(Open(), "cbStartBoot").Checked);
		Field<CheckBox>(form, "cbStartBoot").Checked = false;
		Assert.Null(Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("SyveRia"));
	}

	[Fact]
	public void CopyRuleSendsAliceMailToBob()
	{
		int port = FreePort();
		Set("SMTPPort", port.ToString());
		Set("POP3Port", FreePort().ToString());
		Set("User0", "alice|pw|alice@syveria.test");
		Set("User1", "bob|pw|bob@syveria.test");
		Set("DropFolder", Path.Combine(Dir, "drop"));

		Form1 form = Open();
		// Two rules are added and the first deleted, leaving one. That rule is set to copy mail
		// received for alice to bob, and its text in the list is checked before OK.
		When("CopyMailForm", d =>
		{
			Call(d, "btnAddRule_Click");
			Call(d, "btnAddRule_Click");
			Field<ComboBox>(d, "cbEvent").SelectedIndex = (int)CopyRuleEvent.OnMailReceived;
			Field<ComboBox>(d, "cbFromUser").SelectedIndex = 1;
			Field<ComboBox>(d, "cbAction").SelectedIndex = (int)CopyRuleAction.SendCopyTo;
			Field<ComboBox>(d, "cbToUser").SelectedIndex = 1;
			// All three later mails carry a Subject line starting with by, which differs from this
			// match text only in case. Bob must get a copy of each.
			Type(d, "tbHeaderMatch", "subject: by");
			Field<ListBox>(d, "lbRules").SelectedIndex = 0;
			Call(d, "btnDeleteRule_Click");
			Assert.Equal("When mail is received for alice, send a copy to bob", Field<ListBox>(d, "lbRules").Items[0]);
			Click(d, "OK");
		});
		Call(form, "btnCopyMail_Click");
		// Deleting the first rule leaves only CopyRule0 saved as a bar-separated value, and
		// CopyRule1 reads empty.
		Assert.Equal("1|0|||subject: by||1|1", StaticSystem.GetRegValue("CopyRule0"));
		Assert.Equal("", StaticSystem.GetRegValue("CopyRule1"));

		StartTray();
		using (LineClient smtp = new LineClient(port))
		{
			smtp.Read();
			smtp.Say("MAIL FROM:<friend@outside.invalid>");
			smtp.Say("RCPT TO:<alice@syveria.test>");
			smtp.Say("DATA");
			Assert.StartsWith("250", smtp.Say("Subject: by smtp\r\n\r\nhello\r\n."));
			// a mail of headers alone has no blank line to end them
			smtp.Say("MAIL FROM:<friend@outside.invalid>");
			smtp.Say("RCPT TO:<alice@syveria.test>");
			smtp.Say("DATA");
			Assert.StartsWith("250", smtp.Say("Subject: by smtp, no body\r\n."));
		}
		// A third mail arrives through the drop folder, so the rule must fire on both the SMTP
		// path and the drop path.
		WriteMail("drop", "in.eml", "From: friend@outside.invalid\r\nTo: alice@syveria.test\r\nSubject: by drop\r\n\r\nhello\r\n");
		Form1.CheckMail(null, EventArgs.Empty);

		// Bob gets one copy of each of the three mails while alice keeps the originals.
		WaitFor(() => Mail("bob").Length == 3);
		Assert.Equal(3, Mail("alice").Length);
	}
}
