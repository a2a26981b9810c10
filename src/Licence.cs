/*
 * Decides whether this computer holds a valid registration code and, if not, lets the user enter
 * one. IsRegistered checks the code stored under RegCode, and on success IntCode holds its licence
 * type digit. The Register button shows a Register dialog with the machine code, checks the code
 * it returns, stores it under RegCode and closes this form with OK. Exit closes the form with
 * Cancel.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography;

#endregion

namespace ZalnoLio
{
	/// <summary>
	/// Checks the registration code stored in RegCode against this computer, and offers to
	/// register when it does not check out.
	/// </summary>
	public class Licence : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbMachineCode;
		private System.Windows.Forms.Button btnRegister;
		private System.Windows.Forms.Button btnExit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public string IntCode = "";
		/// <summary>
		/// Upper-cased, so machine names that differ only in letter case need the same code.
		/// </summary>
		string MachineCode = Environment.MachineName.ToUpper();

		public Licence()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			tbMachineCode.Text = MachineCode;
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
			this.tbMachineCode = new System.Windows.Forms.TextBox();
			this.btnRegister = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(352, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "This copy of SyveRia is not registered.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "Machine code:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbMachineCode
			// 
			this.tbMachineCode.Location = new System.Drawing.Point(136, 40);
			this.tbMachineCode.Name = "tbMachineCode";
			this.tbMachineCode.ReadOnly = true;
			this.tbMachineCode.Size = new System.Drawing.Size(224, 22);
			this.tbMachineCode.TabIndex = 2;
			this.tbMachineCode.Text = "";
			// 
			// btnRegister
			// 
			this.btnRegister.Location = new System.Drawing.Point(80, 80);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(104, 32);
			this.btnRegister.TabIndex = 3;
			this.btnRegister.Text = "Register...";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// btnExit
			// 
			this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnExit.Location = new System.Drawing.Point(192, 80);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(104, 32);
			this.btnExit.TabIndex = 4;
			this.btnExit.Text = "Exit";
			// 
			// Licence
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnExit;
			this.ClientSize = new System.Drawing.Size(370, 121);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnExit,
																		  this.btnRegister,
																		  this.tbMachineCode,
																		  this.label2,
																		  this.label1});
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Licence";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SyveRia Licence";
			this.ResumeLayout(false);

		}
		#endregion

		public bool IsRegistered()
		{
			return CheckCode(StaticSystem.GetRegValue("RegCode"));
		}

		/// <summary>
		/// A code is the licence type ("0", "1" or "2") followed by the first 15 hexadecimal digits
		/// of the MD5 hash of the type and the machine code.
		/// </summary>
		private bool CheckCode(string code)
		{
			// Sixteen characters: one type digit plus fifteen hash digits.
			if (code.Length != 16) return false;

			string LicenceType = code.Substring(0, 1);
			if ("012".IndexOf(LicenceType) < 0) return false;

			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] Hash = md5.ComputeHash(Encoding.ASCII.GetBytes(LicenceType + MachineCode));
			// BitConverter writes upper-case hex pairs joined by dashes, so the comparison below
			// is case-sensitive and rejects a code typed in lower case.
			string HexHash = BitConverter.ToString(Hash).Replace("-", "");
			if (code.Substring(1) != HexHash.Substring(0, 15)) return false;

			// Left unchanged when any check fails.
			IntCode = LicenceType;
			return true;
		}

		private void btnRegister_Click(object sender, System.EventArgs e)
		{
			Register register = new Register();
			register.Machine = MachineCode;
			register.Serial = Form1.Version;

			if (register.ShowDialog() != DialogResult.OK) return;

			if (!CheckCode(register.RegistrationCode))
			{
				MessageBox.Show("The registration code is not valid for this computer.", "Registration failed");
				return;
			}

			StaticSystem.SetRegValue("RegCode", register.RegistrationCode);
			// On a form shown with ShowDialog, setting DialogResult closes it.
			DialogResult = DialogResult.OK;
		}
	}
}
