/*
 * Asks for a registration code, checks it over HTTP and keeps the result in RegistrationCode. The
 * constructor loads the background bitmap. A click sends a query built from the code, Machine and
 * Serial, and replaces the code with the reply when the reply is exactly 16 bytes. The dialog then
 * closes with OK in every case.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Net;
using System.Text;
using System.Security.Cryptography;

#endregion

namespace ZalnoLio
{
	public class Register : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbRegister;
		private System.Windows.Forms.Button btnRegister;
		private System.Net.WebClient webClient1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Machine and Serial go into the query as given, and both stay empty unless set before the
		/// click.
		/// </summary>
		public string RegistrationCode = "";
		public string Machine = "";
		public string Serial = "";

		public Register()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Finds the folder from the working directory: C:\App\bin\Debug becomes c:\app. Each
			// Replace strips every match anywhere in the path.
			string s = System.IO.Directory.GetCurrentDirectory();
			s = s.ToLower();
			s = s.Replace("\\bin", "");
			s = s.Replace("\\debug", "");
			s = s.Replace("\\release", "");
			Bitmap newBitmap = new Bitmap(System.IO.File.OpenRead(s+"\\shortback.bmp"));
			this.BackgroundImage = newBitmap;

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
			this.tbRegister = new System.Windows.Forms.TextBox();
			this.btnRegister = new System.Windows.Forms.Button();
			this.webClient1 = new System.Net.WebClient();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(352, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter the registration code given to you on purchase:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tbRegister
			// 
			this.tbRegister.Font = new System.Drawing.Font("Arial Narrow", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbRegister.Location = new System.Drawing.Point(40, 32);
			this.tbRegister.Name = "tbRegister";
			this.tbRegister.Size = new System.Drawing.Size(272, 25);
			this.tbRegister.TabIndex = 4;
			this.tbRegister.Text = "";
			// 
			// btnRegister
			// 
			this.btnRegister.Location = new System.Drawing.Point(128, 64);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(104, 32);
			this.btnRegister.TabIndex = 5;
			this.btnRegister.Text = "Register";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// webClient1
			// 
			this.webClient1.BaseAddress = "";
			this.webClient1.Credentials = null;
			// 
			// Register
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 18);
			this.ClientSize = new System.Drawing.Size(370, 103);
			this.Controls.Add(this.btnRegister);
			this.Controls.Add(this.tbRegister);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Arial Narrow", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Register";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Register Outlook Share";
			this.Load += new System.EventHandler(this.Register_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnRegister_Click(object sender, System.EventArgs e)
		{
			RegistrationCode = tbRegister.Text.Replace("-", "").ToUpper();
			string url = "http://www.registration.example/software/conv.asp?PV=4&PC="+RegistrationCode+"&MC="+Machine+"&Ser="+Serial;

			// validate registration code online
			byte[] newLic;
			// A failed download leaves a one-byte array, so the typed code is kept.
			try{newLic = webClient1.DownloadData(url);} catch {newLic = new byte[1];}
			if (newLic.Length == 16)
			{
				RegistrationCode = Encoding.ASCII.GetString(newLic);
			}

			this.DialogResult = DialogResult.OK;
		}

		private void Register_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}
