using System;
using System.Windows.Forms;

namespace ZalnoLio
{
	/// <summary>
	/// Picks a folder (the IIS drop folder) through the framework's folder browser.
	/// </summary>
	public class FolderSelector
	{
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;

		public string SelectedPath = "";

		public FolderSelector()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.Description = "Select the folder that the IIS SMTP service drops mail into.";
			this.folderBrowserDialog1.ShowNewFolderButton = false;
		}
		#endregion

		public DialogResult ShowDialog()
		{
			DialogResult dr = folderBrowserDialog1.ShowDialog();
			SelectedPath = folderBrowserDialog1.SelectedPath;
			return dr;
		}
	}
}
