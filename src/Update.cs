/*
 * On Load, reads version.txt from the address in setting UpdateURL and shows the download button
 * only when that number is greater than Form1.Version. The button saves SyveRia_setup.exe into the
 * folder kept by StaticSystem.SaveCWD and starts it. Any network or parse error becomes text in
 * the status label instead of an exception.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Net;

#endregion

namespace ZalnoLio
{
	/// <summary>
	/// Asks the maker's site (setting UpdateURL) for the newest version and offers to install it;
	/// closes with Abort when the installer has been started, so the program exits for it.
	/// </summary>
	public class Update : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Button btnDownload;
		private System.Windows.Forms.Button btnClose;
		private System.Net.WebClient webClient1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Read once when the form is built; file names are appended to it directly, so the value
		/// must end with a slash.
		/// </summary>
		string UpdateURL = StaticSystem.GetRegValue("UpdateURL", "http://www.drarenor.example/Files/");

		public Update()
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
			this.lblStatus = new System.Windows.Forms.Label();
			this.btnDownload = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.webClient1 = new System.Net.WebClient();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(8, 8);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(352, 72);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.Text = "Checking for updates...";
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnDownload
			// 
			this.btnDownload.Location = new System.Drawing.Point(80, 88);
			this.btnDownload.Name = "btnDownload";
			this.btnDownload.Size = new System.Drawing.Size(160, 32);
			this.btnDownload.TabIndex = 1;
			this.btnDownload.Text = "Download and install";
			this.btnDownload.Visible = false;
			this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(256, 88);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(104, 32);
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "Close";
			// 
			// webClient1
			// 
			this.webClient1.BaseAddress = "";
			this.webClient1.Credentials = null;
			// 
			// Update
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(370, 129);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnClose,
																		  this.btnDownload,
																		  this.lblStatus});
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Update";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Check for updates";
			this.Load += new System.EventHandler(this.Update_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void Update_Load(object sender, System.EventArgs e)
		{
			try
			{
				string NewVersion = webClient1.DownloadString(UpdateURL + "version.txt").Trim();

				// Both sides are parsed as invariant decimals, so "1.10" counts as 1.1, less than
				// "1.2"; a non-number lands in the catch.
				if (decimal.Parse(NewVersion, CultureInfo.InvariantCulture) > decimal.Parse(Form1.Version, CultureInfo.InvariantCulture))
				{
					lblStatus.Text = "Version " + NewVersion + " is available. You have version " + Form1.Version + ".";
					btnDownload.Visible = true;
				}
				else
				{
					lblStatus.Text = "You have the newest version (" + Form1.Version + ").";
				}
			}
			catch (Exception error)
			{
				lblStatus.Text = "Unable to check for updates. The error was:\n\n" + error.Message;
			}
		}

		private void btnDownload_Click(object sender, System.EventArgs e)
		{
			string SetupFile = StaticSystem.GetCWD() + "\\SyveRia_setup.exe";

			try
			{
				webClient1.DownloadFile(UpdateURL + "SyveRia_setup.exe", SetupFile);
				// Process.Start launches the installer without waiting for it.
				System.Diagnostics.Process.Start(SetupFile);
			}
			catch (Exception error)
			{
				lblStatus.Text = "Unable to download the update. The error was:\n\n" + error.Message;
				// Returning keeps the dialog open with the error shown and DialogResult unset.
				return;
			}

			DialogResult = DialogResult.Abort;
		}
	}
}
