/*
 * A fixed dialog for one remote POP3 account. The caller assigns pop3Conn before ShowDialog, the
 * Load handler copies its fields into the controls, and the OK handler copies them back. Cancel
 * therefore leaves pop3Conn as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalnoLio
{
	/// <summary>
	/// Edits one remote POP3 account; the changes reach pop3Conn only when OK is pressed.
	/// </summary>
	public class EditPOP3Connection : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tbDescription;
		private System.Windows.Forms.TextBox tbPOP3Server;
		private System.Windows.Forms.NumericUpDown udPortNumber;
		private System.Windows.Forms.TextBox tbUsername;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.CheckBox cbLeaveCopy;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Must be set before ShowDialog, since the Load handler reads it once, when the form first
		/// shows.
		/// </summary>
		public POP3Connection pop3Conn = new POP3Connection();

		public EditPOP3Connection()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tbDescription = new System.Windows.Forms.TextBox();
			this.tbPOP3Server = new System.Windows.Forms.TextBox();
			this.udPortNumber = new System.Windows.Forms.NumericUpDown();
			this.tbUsername = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.cbLeaveCopy = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.udPortNumber)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Description";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbDescription
			// 
			this.tbDescription.Location = new System.Drawing.Point(120, 16);
			this.tbDescription.Name = "tbDescription";
			this.tbDescription.Size = new System.Drawing.Size(248, 22);
			this.tbDescription.TabIndex = 1;
			this.tbDescription.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "POP3 Server";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbPOP3Server
			// 
			this.tbPOP3Server.Location = new System.Drawing.Point(120, 48);
			this.tbPOP3Server.Name = "tbPOP3Server";
			this.tbPOP3Server.Size = new System.Drawing.Size(160, 22);
			this.tbPOP3Server.TabIndex = 3;
			this.tbPOP3Server.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(280, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 23);
			this.label3.TabIndex = 4;
			this.label3.Text = "Port";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// udPortNumber
			// 
			this.udPortNumber.Location = new System.Drawing.Point(312, 48);
			this.udPortNumber.Maximum = new System.Decimal(new int[] {
																		 65535,
																		 0,
																		 0,
																		 0});
			this.udPortNumber.Minimum = new System.Decimal(new int[] {
																		 1,
																		 0,
																		 0,
																		 0});
			this.udPortNumber.Name = "udPortNumber";
			this.udPortNumber.Size = new System.Drawing.Size(56, 22);
			this.udPortNumber.TabIndex = 5;
			this.udPortNumber.Value = new System.Decimal(new int[] {
																	   110,
																	   0,
																	   0,
																	   0});
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 80);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(104, 23);
			this.label4.TabIndex = 6;
			this.label4.Text = "Username";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbUsername
			// 
			this.tbUsername.Location = new System.Drawing.Point(120, 80);
			this.tbUsername.Name = "tbUsername";
			this.tbUsername.Size = new System.Drawing.Size(160, 22);
			this.tbUsername.TabIndex = 7;
			this.tbUsername.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 112);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(104, 23);
			this.label5.TabIndex = 8;
			this.label5.Text = "Password";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(120, 112);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(160, 22);
			this.tbPassword.TabIndex = 9;
			this.tbPassword.Text = "";
			// 
			// cbLeaveCopy
			// 
			this.cbLeaveCopy.Location = new System.Drawing.Point(120, 144);
			this.cbLeaveCopy.Name = "cbLeaveCopy";
			this.cbLeaveCopy.Size = new System.Drawing.Size(248, 24);
			this.cbLeaveCopy.TabIndex = 10;
			this.cbLeaveCopy.Text = "Leave a copy of mail on the server";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(176, 184);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 28);
			this.btnOK.TabIndex = 11;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(280, 184);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 28);
			this.btnCancel.TabIndex = 12;
			this.btnCancel.Text = "Cancel";
			// 
			// EditPOP3Connection
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(378, 223);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.cbLeaveCopy,
																		  this.tbPassword,
																		  this.label5,
																		  this.tbUsername,
																		  this.label4,
																		  this.udPortNumber,
																		  this.label3,
																		  this.tbPOP3Server,
																		  this.label2,
																		  this.tbDescription,
																		  this.label1});
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditPOP3Connection";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "POP3 Account";
			this.Load += new System.EventHandler(this.EditPOP3Connection_Load);
			((System.ComponentModel.ISupportInitialize)(this.udPortNumber)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void EditPOP3Connection_Load(object sender, System.EventArgs e)
		{
			tbDescription.Text = pop3Conn.Description;
			tbPOP3Server.Text = pop3Conn.POP3Server;
			// PortNumber must lie in the control's range of 1 to 65535, or setting Value throws.
			udPortNumber.Value = pop3Conn.PortNumber;
			tbUsername.Text = pop3Conn.Username;
			tbPassword.Text = pop3Conn.Password;
			cbLeaveCopy.Checked = pop3Conn.LeaveCopyOnServer;
		}

		/// <summary>
		/// Runs before the dialog closes, because btnOK's DialogResult closes it only after this
		/// Click handler returns.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			pop3Conn.Description = tbDescription.Text;
			pop3Conn.POP3Server = tbPOP3Server.Text;
			pop3Conn.PortNumber = (int)udPortNumber.Value;
			pop3Conn.Username = tbUsername.Text;
			pop3Conn.Password = tbPassword.Text;
			pop3Conn.LeaveCopyOnServer = cbLeaveCopy.Checked;
		}
	}
}
