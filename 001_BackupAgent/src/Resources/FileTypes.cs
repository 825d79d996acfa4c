/*
 * Edits one folder's choice of file categories, held in the shared FileTypesSelection fts. The
 * caller sets fts and then calls LoadFT to copy its flags into the check boxes. Closing the form
 * copies the boxes back into fts, closes any open advanced window, clears Util.ftWindowOpen and
 * marks settings as unsaved. The Advanced button opens a single FileTypesAdvanced that works on
 * the same fts.
 */
using System;
using System.Windows.Forms;

namespace BackupAgent.Resources
{
	public class FileTypes : Form
	{
			public FileTypesSelection fts;	// the folder's selection, edited in place

			private CheckBox cbOffice;
			private CheckBox cbPictures;
			private CheckBox cbMusic;
			private CheckBox cbAccounting;
			private CheckBox cbSourceCode;
			private CheckBox cbCompiledCode;
			private CheckBox cbAll;
			private Button buttonAdvanced;
			private Button buttonOK;


		public FileTypes()
		{
			InitializeComponent();
		}

		// show the selection of folder n (1 to Util.numDirs)
		public void LoadFT(int n)
		{
			// For folder 3 the title is "File Types - Folder 3", which the advanced window reuses
			// as the start of its own title.
			this.Text = "File Types - Folder " + n;
			cbOffice.Checked = fts.officeDocuments;
			cbPictures.Checked = fts.pictures;
			cbMusic.Checked = fts.music;
			cbAccounting.Checked = fts.accounting;
			cbSourceCode.Checked = fts.sourceCode;
			cbCompiledCode.Checked = fts.compiledCode;
			cbAll.Checked = fts.all;
		}

		private void buttonAdvanced_Click(object sender, EventArgs e)
		{
			// Only one advanced window exists at a time, since its FormClosed handler clears this
			// flag; while it is set, a click only brings that window forward.
			if (!Util.ftAdvancedOpen)
			{
				Util.fileTypesAdvanced = new FileTypesAdvanced();
				Util.fileTypesAdvanced.fts = fts;
				Util.fileTypesAdvanced.LoadFT(this.Text);
				Util.fileTypesAdvanced.Show();
				Util.ftAdvancedOpen = true;
			}
			else
			{
				Util.fileTypesAdvanced.BringToFront();
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void FileTypes_FormClosed(object sender, FormClosedEventArgs e)
		{
			// This runs on every close, including the title-bar close button, so the current check
			// states are kept even without pressing OK.
			fts.officeDocuments = cbOffice.Checked;
			fts.pictures = cbPictures.Checked;
			fts.music = cbMusic.Checked;
			fts.accounting = cbAccounting.Checked;
			fts.sourceCode = cbSourceCode.Checked;
			fts.compiledCode = cbCompiledCode.Checked;
			fts.all = cbAll.Checked;
			// Closing the advanced window from here fires its own FormClosed, which clears
			// ftAdvancedOpen, and drops any edits not yet confirmed with its OK.
			if (Util.ftAdvancedOpen) Util.fileTypesAdvanced.Close();
			Util.ftWindowOpen = false;
			Util.settingsChangedButNotSaved = true;
		}

		/// <summary>
		/// Places a box at x = 16 and the given y and adds it to the form. The callers space the
		/// boxes 24 pixels apart, from 12 to 156.
		/// </summary>
		private CheckBox NewCheckBox(string text, int y)
		{
			CheckBox cb = new CheckBox();
			cb.AutoSize = true;
			cb.Location = new System.Drawing.Point(16, y);
			cb.Text = text;
			this.Controls.Add(cb);
			return cb;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.cbOffice = NewCheckBox("Office documents", 12);
			this.cbPictures = NewCheckBox("Pictures", 36);
			this.cbMusic = NewCheckBox("Music", 60);
			this.cbAccounting = NewCheckBox("Accounting", 84);
			this.cbSourceCode = NewCheckBox("Source code", 108);
			this.cbCompiledCode = NewCheckBox("Compiled code", 132);
			this.cbAll = NewCheckBox("All files", 156);
			this.buttonAdvanced = new System.Windows.Forms.Button();
			this.buttonAdvanced.Location = new System.Drawing.Point(16, 188);
			this.buttonAdvanced.Size = new System.Drawing.Size(100, 23);
			this.buttonAdvanced.Text = "Advanced...";
			this.buttonAdvanced.UseVisualStyleBackColor = true;
			this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonOK.Location = new System.Drawing.Point(140, 188);
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			this.Controls.Add(this.buttonAdvanced);
			this.Controls.Add(this.buttonOK);
			this.AcceptButton = this.buttonOK;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(240, 225);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FileTypes";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FileTypes_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
