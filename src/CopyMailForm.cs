/*
 * Edits the copy rules in memory and writes them to the registry only when OK is clicked, so
 * Cancel drops every change. The constructor loads arrRules and lists them, and SetUsersArray
 * later fills the user boxes and redraws the list with names. Selecting a rule copies it into the
 * controls, and each control edit writes straight back into that CopyRule and its list text.
 * IsLoading is raised while code changes controls, so the events this raises do not copy half-set
 * fields back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalnoLio
{
	/// <summary>
	/// Lists and edits the copy rules; OK saves them as CopyRule0, CopyRule1, ... with the fields
	/// joined by '|', as the users are saved.
	/// </summary>
	public class CopyMailForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox lbRules;
		private System.Windows.Forms.Button btnAddRule;
		private System.Windows.Forms.Button btnDeleteRule;
		private System.Windows.Forms.GroupBox gbRule;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cbEvent;
		private System.Windows.Forms.ComboBox cbFromUser;
		private System.Windows.Forms.TextBox tbSenderMatch;
		private System.Windows.Forms.TextBox tbRecipientMatch;
		private System.Windows.Forms.TextBox tbHeaderMatch;
		private System.Windows.Forms.TextBox tbBodyMatch;
		private System.Windows.Forms.ComboBox cbAction;
		private System.Windows.Forms.ComboBox cbToUser;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		ArrayList arrRules = new ArrayList();
		/// <summary>
		/// Empty until SetUsersArray is called, so until then UserName shows "?" for every index
		/// but -1.
		/// </summary>
		ArrayList arrUsers = new ArrayList();
		bool IsLoading = false;

		public CopyMailForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			LoadRules(arrRules);
			LoadRuleList();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbRules = new System.Windows.Forms.ListBox();
			this.btnAddRule = new System.Windows.Forms.Button();
			this.btnDeleteRule = new System.Windows.Forms.Button();
			this.gbRule = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbEvent = new System.Windows.Forms.ComboBox();
			this.cbFromUser = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbSenderMatch = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.tbRecipientMatch = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.tbHeaderMatch = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbBodyMatch = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.cbAction = new System.Windows.Forms.ComboBox();
			this.cbToUser = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.gbRule.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbRules
			// 
			this.lbRules.IntegralHeight = false;
			this.lbRules.ItemHeight = 16;
			this.lbRules.Location = new System.Drawing.Point(8, 8);
			this.lbRules.Name = "lbRules";
			this.lbRules.Size = new System.Drawing.Size(408, 120);
			this.lbRules.TabIndex = 0;
			this.lbRules.SelectedIndexChanged += new System.EventHandler(this.lbRules_SelectedIndexChanged);
			// 
			// btnAddRule
			// 
			this.btnAddRule.Location = new System.Drawing.Point(424, 8);
			this.btnAddRule.Name = "btnAddRule";
			this.btnAddRule.Size = new System.Drawing.Size(104, 32);
			this.btnAddRule.TabIndex = 1;
			this.btnAddRule.Text = "Add rule";
			this.btnAddRule.Click += new System.EventHandler(this.btnAddRule_Click);
			// 
			// btnDeleteRule
			// 
			this.btnDeleteRule.Enabled = false;
			this.btnDeleteRule.Location = new System.Drawing.Point(424, 48);
			this.btnDeleteRule.Name = "btnDeleteRule";
			this.btnDeleteRule.Size = new System.Drawing.Size(104, 32);
			this.btnDeleteRule.TabIndex = 2;
			this.btnDeleteRule.Text = "Delete rule";
			this.btnDeleteRule.Click += new System.EventHandler(this.btnDeleteRule_Click);
			// 
			// gbRule
			// 
			this.gbRule.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.label1,
																				 this.cbEvent,
																												 this.cbFromUser,
																				 this.label3,
																				 this.tbSenderMatch,
																				 this.label4,
																				 this.tbRecipientMatch,
																				 this.label5,
																				 this.tbHeaderMatch,
																				 this.label6,
																				 this.tbBodyMatch,
																				 this.label7,
																				 this.cbAction,
																												 this.cbToUser});
			this.gbRule.Enabled = false;
			this.gbRule.Location = new System.Drawing.Point(8, 136);
			this.gbRule.Name = "gbRule";
			this.gbRule.Size = new System.Drawing.Size(520, 232);
			this.gbRule.TabIndex = 3;
			this.gbRule.TabStop = false;
			this.gbRule.Text = "Selected rule (text matches are optional)";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "When mail is";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbEvent
			// 
			this.cbEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEvent.Items.AddRange(new object[] {
														 "sent by",
														 "received for"});
			this.cbEvent.Location = new System.Drawing.Point(152, 24);
			this.cbEvent.Name = "cbEvent";
			this.cbEvent.Size = new System.Drawing.Size(160, 24);
			this.cbEvent.TabIndex = 1;
			this.cbEvent.SelectedIndexChanged += new System.EventHandler(this.RuleChanged);
			// 
			// cbFromUser
			// 
			this.cbFromUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFromUser.Location = new System.Drawing.Point(344, 24);
			this.cbFromUser.Name = "cbFromUser";
			this.cbFromUser.Size = new System.Drawing.Size(160, 24);
			this.cbFromUser.TabIndex = 3;
			this.cbFromUser.SelectedIndexChanged += new System.EventHandler(this.RuleChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(136, 23);
			this.label3.TabIndex = 4;
			this.label3.Text = "Sender contains";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbSenderMatch
			// 
			this.tbSenderMatch.Location = new System.Drawing.Point(152, 56);
			this.tbSenderMatch.Name = "tbSenderMatch";
			this.tbSenderMatch.Size = new System.Drawing.Size(352, 22);
			this.tbSenderMatch.TabIndex = 5;
			this.tbSenderMatch.Text = "";
			this.tbSenderMatch.TextChanged += new System.EventHandler(this.RuleChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 88);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(136, 23);
			this.label4.TabIndex = 6;
			this.label4.Text = "Recipient contains";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbRecipientMatch
			// 
			this.tbRecipientMatch.Location = new System.Drawing.Point(152, 88);
			this.tbRecipientMatch.Name = "tbRecipientMatch";
			this.tbRecipientMatch.Size = new System.Drawing.Size(352, 22);
			this.tbRecipientMatch.TabIndex = 7;
			this.tbRecipientMatch.Text = "";
			this.tbRecipientMatch.TextChanged += new System.EventHandler(this.RuleChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 120);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(136, 23);
			this.label5.TabIndex = 8;
			this.label5.Text = "Headers contain";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbHeaderMatch
			// 
			this.tbHeaderMatch.Location = new System.Drawing.Point(152, 120);
			this.tbHeaderMatch.Name = "tbHeaderMatch";
			this.tbHeaderMatch.Size = new System.Drawing.Size(352, 22);
			this.tbHeaderMatch.TabIndex = 9;
			this.tbHeaderMatch.Text = "";
			this.tbHeaderMatch.TextChanged += new System.EventHandler(this.RuleChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 152);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(136, 23);
			this.label6.TabIndex = 10;
			this.label6.Text = "Body contains";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbBodyMatch
			// 
			this.tbBodyMatch.Location = new System.Drawing.Point(152, 152);
			this.tbBodyMatch.Name = "tbBodyMatch";
			this.tbBodyMatch.Size = new System.Drawing.Size(352, 22);
			this.tbBodyMatch.TabIndex = 11;
			this.tbBodyMatch.Text = "";
			this.tbBodyMatch.TextChanged += new System.EventHandler(this.RuleChanged);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 192);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(136, 23);
			this.label7.TabIndex = 12;
			this.label7.Text = "Then";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbAction
			// 
			this.cbAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAction.Items.AddRange(new object[] {
														  "do nothing",
														  "send a copy to",
														  "send the original to",
														  "delete it"});
			this.cbAction.Location = new System.Drawing.Point(152, 192);
			this.cbAction.Name = "cbAction";
			this.cbAction.Size = new System.Drawing.Size(160, 24);
			this.cbAction.TabIndex = 13;
			this.cbAction.SelectedIndexChanged += new System.EventHandler(this.RuleChanged);
			// 
			// cbToUser
			// 
			this.cbToUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbToUser.Location = new System.Drawing.Point(344, 192);
			this.cbToUser.Name = "cbToUser";
			this.cbToUser.Size = new System.Drawing.Size(160, 24);
			this.cbToUser.TabIndex = 15;
			this.cbToUser.SelectedIndexChanged += new System.EventHandler(this.RuleChanged);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(312, 376);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(104, 32);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(424, 376);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(104, 32);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// CopyMailForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(538, 417);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.gbRule,
																		  this.btnDeleteRule,
																		  this.btnAddRule,
																		  this.lbRules});
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CopyMailForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Copy mail rules";
			this.gbRule.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public static void LoadRules(ArrayList rules)
		{
			rules.Clear();

			int i = 0;
			string sEachRule = StaticSystem.GetRegValue("CopyRule0");

			// Reads CopyRule0, CopyRule1 and so on, stopping at the first empty value. A value
			// with fewer than eight fields is skipped but still counts, so the next name is still
			// read.
			while (sEachRule != "")
			{
				string[] Split = sEachRule.Split('|');

				// Only add complete rules
				if (Split.Length > 7)
				{
					CopyRule NewRule = new CopyRule();
					// For "1|-1|||||1|0" the fields give Event OnMailReceived, FromUser -1 (any
					// user), four empty matches, Action SendCopyTo and ToUser 0.
					NewRule.Event = (CopyRuleEvent)StaticSystem.StrToInt(Split[0]);
					NewRule.FromUser = StaticSystem.StrToInt(Split[1]);
					NewRule.SenderMatch = Split[2];
					NewRule.RecipientMatch = Split[3];
					NewRule.HeaderMatch = Split[4];
					NewRule.BodyMatch = Split[5];
					NewRule.Action = (CopyRuleAction)StaticSystem.StrToInt(Split[6]);
					NewRule.ToUser = StaticSystem.StrToInt(Split[7]);
					rules.Add(NewRule);
				}

				i += 1;
				sEachRule = StaticSystem.GetRegValue("CopyRule" + i.ToString());
			}
		}

		private static void SaveRules(ArrayList rules)
		{
			int i = 0;

			for (; i < rules.Count; i++)
			{
				CopyRule cr = (CopyRule)rules[i];
				StaticSystem.SetRegValue("CopyRule" + i.ToString(), ((int)cr.Event).ToString() + "|" + cr.FromUser.ToString() + "|" + cr.SenderMatch + "|" + cr.RecipientMatch + "|" + cr.HeaderMatch + "|" + cr.BodyMatch + "|" + ((int)cr.Action).ToString() + "|" + cr.ToUser.ToString());
			}

			// Deleting the value one past the last rule ends the chain that LoadRules follows, so
			// rules removed here are not read back.
			StaticSystem.DeleteRegValue("CopyRule" + i.ToString());
		}

		public void SetUsersArray(ArrayList users)
		{
			arrUsers = users;

			cbFromUser.Items.Clear();
			cbToUser.Items.Clear();
			// Only the sender box has this extra first item, so user i is item i+1 there but item
			// i in cbToUser; ShowRule and RuleChanged shift by one to match.
			cbFromUser.Items.Add("any user");

			for (int i = 0; i < arrUsers.Count; i++)
			{
				cbFromUser.Items.Add(((UserDetails)arrUsers[i]).Username);
				cbToUser.Items.Add(((UserDetails)arrUsers[i]).Username);
			}

			LoadRuleList();
		}

		private string UserName(int index)
		{
			if (index == -1) return "any user";
			if (index < 0 || index >= arrUsers.Count) return "?";
			return ((UserDetails)arrUsers[index]).Username;
		}

		private string DescribeRule(CopyRule cr)
		{
			// Indexes the combo items by enum value, so the enum order must match the item order
			// set in InitializeComponent. For example, Event 1, FromUser -1, Action 1 and ToUser 0
			// gives "When mail is received for any user, send a copy to" followed by user 0's
			// name.
			string Text = "When mail is " + cbEvent.Items[(int)cr.Event] + " " + UserName(cr.FromUser) + ", " + cbAction.Items[(int)cr.Action];
			if (cr.Action == CopyRuleAction.SendCopyTo || cr.Action == CopyRuleAction.SendOriginalTo) Text = Text + " " + UserName(cr.ToUser);
			return Text;
		}

		private void LoadRuleList()
		{
			int SelectedRule = lbRules.SelectedIndex;

			IsLoading = true;
			lbRules.Items.Clear();
			for (int i = 0; i < arrRules.Count; i++) lbRules.Items.Add(DescribeRule((CopyRule)arrRules[i]));
			// Clearing the items drops the selection, and it is restored only while still in
			// range. After deleting the last rule nothing is selected; deleting any other rule
			// leaves the following rule selected.
			if (SelectedRule < lbRules.Items.Count) lbRules.SelectedIndex = SelectedRule;
			IsLoading = false;

			ShowRule();
		}

		private void ShowRule()
		{
			int SelectedRule = lbRules.SelectedIndex;
			gbRule.Enabled = SelectedRule > -1;
			btnDeleteRule.Enabled = SelectedRule > -1;
			if (SelectedRule < 0) return;

			CopyRule cr = (CopyRule)arrRules[SelectedRule];

			IsLoading = true;
			cbEvent.SelectedIndex = (int)cr.Event;
			// A stored index with no matching item shows as no selection instead of throwing.
			cbFromUser.SelectedIndex = cr.FromUser + 1 < cbFromUser.Items.Count ? cr.FromUser + 1 : -1;
			tbSenderMatch.Text = cr.SenderMatch;
			tbRecipientMatch.Text = cr.RecipientMatch;
			tbHeaderMatch.Text = cr.HeaderMatch;
			tbBodyMatch.Text = cr.BodyMatch;
			cbAction.SelectedIndex = (int)cr.Action;
			cbToUser.SelectedIndex = cr.ToUser < cbToUser.Items.Count ? cr.ToUser : -1;
			IsLoading = false;
		}

		private void lbRules_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!IsLoading) ShowRule();
		}

		private void RuleChanged(object sender, System.EventArgs e)
		{
			int SelectedRule = lbRules.SelectedIndex;
			if (IsLoading || SelectedRule < 0) return;

			CopyRule cr = (CopyRule)arrRules[SelectedRule];
			cr.Event = (CopyRuleEvent)cbEvent.SelectedIndex;
			// With nothing selected in the box, the stored user index is kept as it was.
			if (cbFromUser.SelectedIndex > -1) cr.FromUser = cbFromUser.SelectedIndex - 1;
			cr.SenderMatch = tbSenderMatch.Text;
			cr.RecipientMatch = tbRecipientMatch.Text;
			cr.HeaderMatch = tbHeaderMatch.Text;
			cr.BodyMatch = tbBodyMatch.Text;
			cr.Action = (CopyRuleAction)cbAction.SelectedIndex;
			if (cbToUser.SelectedIndex > -1) cr.ToUser = cbToUser.SelectedIndex;

			// Guarded so any list event raised by replacing the item text does not reload the
			// controls mid-edit.
			IsLoading = true;
			lbRules.Items[SelectedRule] = DescribeRule(cr);
			IsLoading = false;
		}

		private void btnAddRule_Click(object sender, System.EventArgs e)
		{
			arrRules.Add(new CopyRule());
			LoadRuleList();
			// Selecting the new rule raises SelectedIndexChanged with IsLoading false, so ShowRule
			// fills the controls with the CopyRule defaults.
			lbRules.SelectedIndex = arrRules.Count - 1;
		}

		private void btnDeleteRule_Click(object sender, System.EventArgs e)
		{
			int SelectedRule = lbRules.SelectedIndex;
			if (SelectedRule < 0) return;

			arrRules.RemoveAt(SelectedRule);
			LoadRuleList();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// btnOK also carries DialogResult.OK, so the form closes after this handler has saved.
			SaveRules(arrRules);
		}
	}
}
