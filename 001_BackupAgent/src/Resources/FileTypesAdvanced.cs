/*
 * Edits the folder's own extra extensions in a multi-line box. LoadFT lists fts.defined from index
 * 0 up to definedInd, one per line. OK replaces the whole list with the box's non-blank lines.
 * Closing the form by any route clears Util.ftAdvancedOpen, so FileTypes may open a new one.
 */
using System;
using System.Windows.Forms;

namespace BackupAgent.Resources
{
	public class FileTypesAdvanced : Form
	{
			public FileTypesSelection fts;	// the folder's selection whose own extensions are edited

			private Label lblText;
			private TextBox tbExtensions;
			private Button buttonOK;
			private Button buttonCancel;


		public FileTypesAdvanced()
		{
			InitializeComponent();
		}

		// show the folder's own extensions, one a line
		public void LoadFT(string title)
		{
			this.Text = title + " - Advanced";
			for (int i = 0; i < fts.definedInd; i++)
				tbExtensions.AppendText(fts.defined[i] + Environment.NewLine);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			fts.removeAllDefined();
			foreach (string line in tbExtensions.Lines)
			{
				// A line " *.PDF " becomes "PDF": whitespace is trimmed, then any leading
				// asterisks and dots are removed. Case is kept, and a line holding only "*." is
				// dropped.
				string ext = line.Trim().TrimStart('*', '.');
				if (ext != "") fts.addDefined(ext);
			}
			Util.settingsChangedButNotSaved = true;
			this.Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void FileTypesAdvanced_FormClosed(object sender, FormClosedEventArgs e)
		{
			Util.ftAdvancedOpen = false;
		}

		private void InitializeComponent()
		{
			this.lblText = new System.Windows.Forms.Label();
			this.tbExtensions = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblText.AutoSize = true;
			this.lblText.Location = new System.Drawing.Point(12, 12);
			this.lblText.Text = "Also back up these extensions (one a line):";
			this.tbExtensions.Location = new System.Drawing.Point(16, 36);
			this.tbExtensions.Multiline = true;
			this.tbExtensions.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbExtensions.Size = new System.Drawing.Size(228, 140);
			this.buttonOK.Location = new System.Drawing.Point(37, 188);
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			this.buttonCancel.Location = new System.Drawing.Point(155, 188);
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(260, 225);
			this.Controls.Add(this.lblText);
			this.Controls.Add(this.tbExtensions);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FileTypesAdvanced";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FileTypesAdvanced_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
