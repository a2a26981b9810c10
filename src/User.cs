/*
 * Copies the fields of the user object into the text boxes on Load and back on OK, so the caller
 * sets user before ShowDialog and reads it afterwards. OK replaces the whole address list with the
 * non-blank, trimmed lines typed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalnoLio
{
	/// <summary>
	/// Edits one mailbox user; the changes reach user only when OK is pressed.
	/// </summary>
	public class User : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbUsername;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.TextBox tbEmails;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public UserDetails user = new UserDetails();

		public User()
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
			this.tbUsername = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.tbEmails = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Username";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbUsername
			// 
			this.tbUsername.Location = new System.Drawing.Point(120, 16);
			this.tbUsername.Name = "tbUsername";
			this.tbUsername.Size = new System.Drawing.Size(184, 22);
			this.tbUsername.TabIndex = 1;
			this.tbUsername.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Password";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(120, 48);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(184, 22);
			this.tbPassword.TabIndex = 3;
			this.tbPassword.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(296, 23);
			this.label3.TabIndex = 4;
			this.label3.Text = "E-mail addresses (one on each line):";
			// 
			// tbEmails
			// 
			this.tbEmails.AcceptsReturn = true;
			this.tbEmails.Location = new System.Drawing.Point(8, 104);
			this.tbEmails.Multiline = true;
			this.tbEmails.Name = "tbEmails";
			this.tbEmails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbEmails.Size = new System.Drawing.Size(296, 112);
			this.tbEmails.TabIndex = 5;
			this.tbEmails.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(112, 224);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 28);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(216, 224);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 28);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// User
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(314, 263);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.tbEmails,
																		  this.label3,
																		  this.tbPassword,
																		  this.label2,
																		  this.tbUsername,
																		  this.label1});
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "User";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "User";
			this.Load += new System.EventHandler(this.User_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void User_Load(object sender, System.EventArgs e)
		{
			tbUsername.Text = user.Username;
			tbPassword.Text = user.Password;
			// arrEmails is an untyped list; ToArray(typeof(string)) needs every item to be a
			// string.
			tbEmails.Lines = (string[])user.arrEmails.ToArray(typeof(string));
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Username and password are stored as typed, untrimmed.
			user.Username = tbUsername.Text;
			user.Password = tbPassword.Text;
			// Cleared first so addresses removed from the box disappear; e.g. lines " a@x ", "",
			// "b@y" give a@x and b@y.
			user.arrEmails.Clear();

			for (int i = 0; i < tbEmails.Lines.Length; i++)
			{
				string Email = tbEmails.Lines[i].Trim();
				if (Email != "") user.arrEmails.Add(Email);
			}
		}
	}
}
