using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZalnoLio
{
	/// <summary>
	/// Asks for an attachment file-name pattern such as *.exe for the attachment filter.
	/// </summary>
	public class SelectFileType : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbPattern;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public string FileTypeChosen = "";
		public string FileTypeDescription = "";

		public SelectFileType()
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
			this.tbPattern = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(352, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "File name pattern (for example *.exe):";
			// 
			// tbPattern
			// 
			this.tbPattern.Location = new System.Drawing.Point(8, 32);
			this.tbPattern.Name = "tbPattern";
			this.tbPattern.Size = new System.Drawing.Size(352, 22);
			this.tbPattern.TabIndex = 1;
			this.tbPattern.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(168, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 28);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(272, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 28);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// SelectFileType
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(370, 101);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.tbPattern,
																		  this.label1});
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectFileType";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add file type";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			FileTypeChosen = tbPattern.Text.Trim();
			FileTypeDescription = GetFileType(FileTypeChosen);
		}

		/// <summary>
		/// The description Windows keeps for the pattern's extension (extension, then its class
		/// name, then that class's default value); else the extension in capitals and " File".
		/// </summary>
		public static string GetFileType(string pattern)
		{
			string Extension = pattern.Substring(pattern.LastIndexOf(".") + 1);

			RegistryKey ExtKey = Registry.ClassesRoot.OpenSubKey("." + Extension);
			if (ExtKey != null)
			{
				string ClassName = ExtKey.GetValue("", "").ToString();
				ExtKey.Close();

				RegistryKey ClassKey = null;
				if (ClassName != "") ClassKey = Registry.ClassesRoot.OpenSubKey(ClassName);
				if (ClassKey != null)
				{
					string Description = ClassKey.GetValue("", "").ToString();
					ClassKey.Close();
					if (Description != "") return Description;
				}
			}

			return Extension.ToUpper() + " File";
		}
	}
}
