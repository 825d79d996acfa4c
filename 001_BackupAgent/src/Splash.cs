/*
 * Shows a small borderless "checking for update" window. doUpdate asks the update controller
 * whether an update exists; if one does, it is downloaded and then applied, and otherwise the
 * current version is logged as latest. Each step is written to the log file only. An exception
 * from the check, download or apply is caught and logged instead of reaching the caller.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Kjs.AppLife.Update.Controller;

namespace BackupAgent
{
	public class Splash : Form
	{
			private IContainer components;

			private Label lblText;
			private UpdateController updateController1;


		public Splash()
		{
			InitializeComponent();
		}

		// check for a software update, download and apply it (as a backup run does)
		public void doUpdate()
		{
			try
			{
				Util.LogFileOnly(Logger.logFile, "Checking for a software update");
				if (this.updateController1.CheckForUpdate())
				{
					Util.LogFileOnly(Logger.logFile, "Downloading a new update to the backup agent");
					this.updateController1.DownloadUpdate();

					Util.LogFileOnly(Logger.logFile, "Applying a new update to the backup agent");
					this.updateController1.ApplyUpdate(ApplyUpdateOptions.AutoForceAndPromptRestart);

					Util.LogFileOnly(Logger.logFile, "Update successfully applied");
				}
				else
				{
					Util.LogFileOnly(Logger.logFile, "Software is latest version");
				}
			}
			catch (Exception e)
			{
				Util.LogFileOnly(Logger.logFile, "Could not check and apply software update");
				Util.LogFileOnly(Logger.logFile, "Exception:" + e.Message);
			}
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainForm));
			this.lblText = new System.Windows.Forms.Label();
			this.updateController1 = new Kjs.AppLife.Update.Controller.UpdateController(this.components);
			this.SuspendLayout();
			this.lblText.AutoSize = true;
			this.lblText.Location = new System.Drawing.Point(12, 12);
			this.lblText.Name = "lblText";
			this.lblText.TabIndex = 0;
			this.lblText.Text = "Checking for a software update..";
			this.updateController1.ApplicationId = new System.Guid("00000000-0000-0000-0000-000000000000");
			this.updateController1.BypassProxyOnLocal = true;
			this.updateController1.ElevationType = Kjs.AppLife.Update.Controller.UpdateElevationType.AppLifeUpdateService;
			this.updateController1.PublicKeyToken = resources.GetString("updateController1.PublicKeyToken");
			this.updateController1.UpdateLocation = "http://updates.example/downloads/MSIUpdates/Agent2";
			this.updateController1.UseHostAssemblyVersion = true;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(257, 40);
			this.Controls.Add(this.lblText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Splash";
			this.Text = "Splash";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
