/*
 * Confirms and performs removal of the agent's configuration file in a modal dialog. ShowBox
 * resets a static success flag, shows the form and returns the flag once the dialog ends. The OK
 * handler raises the flag only if the delete did not throw, and both buttons end the dialog by
 * disposing the form held in the static field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BackupAgent
{
	public class Reset : Form
	{
			private static Reset resetForm;		// local form reference
			private static Boolean resetWorked;	// flag indicating the configuration file was removed

			private string settingsFileGlobal;	// the config file to remove

			private IContainer components;

			private Label lblText;
			private Button button1;
			private Button button2;


		/// <summary>
		/// Ask the user to confirm, then remove the configuration file
		/// </summary>
		/// <param name="settingsFileGlobal">Full file system location of the config file</param>
		/// <returns>true when the config file was removed</returns>
		public static Boolean ShowBox(string settingsFileGlobal)
		{
			try
			{
				// The flag is static and outlives each dialog, so it must be cleared before every
				// showing or an earlier success would be returned again.
				Reset.resetWorked = false;
				Reset.resetForm = new Reset(settingsFileGlobal);
				Reset.resetForm.ShowDialog();
				return Reset.resetWorked;
			}
			catch
			{
				return false;
			}
		}

		public Reset(string settingsFileGlobal)
		{
			InitializeComponent();
			this.settingsFileGlobal = settingsFileGlobal;
		}

		// the ok button
		private void button1_Click(object sender, EventArgs e)
		{
			try
			{
				// File.Delete does not throw when the file is already gone, so a missing config
				// file still counts as removed.
				File.Delete(this.settingsFileGlobal);
				Reset.resetWorked = true;
			}
			catch
			{
				MessageBox.Show("Could not delete existing config file [" + this.settingsFileGlobal + "]");
			}
			Reset.resetForm.Dispose();
		}

		// cancel button
		private void button2_Click(object sender, EventArgs e)
		{
			Reset.resetForm.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblText = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblText.Location = new System.Drawing.Point(12, 12);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(233, 50);
			this.lblText.TabIndex = 0;
			this.lblText.Text = "Remove the configuration? The agent will close and must be set up again.";
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(37, 78);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(155, 78);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(257, 117);
			this.ControlBox = false;
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.lblText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Reset";
			this.Text = "Reset";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
	}
}
