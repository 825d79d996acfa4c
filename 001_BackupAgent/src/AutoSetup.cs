using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Campari.Software.Networking;
using System.IO;
using System.Xml.Serialization;
using System.Security.AccessControl;

namespace BackupAgent
{
	public class AutoSetup : Form
	{
			private FileDownloader downloader;  // for downloading the configuration from the web
			private static AutoSetup setupForm;	// local form reference
			private static Boolean setupWorked; // flag indicateing the setup process finished successfully

			private string settingsFileGlobal;	// where to store the downloaded config file
			private string downloadPath;		// where we place the download file for parsing

			private IContainer components;

			private Label lblText;
			private TextBox tbClientID;
			private Button button1;
			private Button button2;
		


		/// <summary>
		/// Prompt the user for an ID to download a config file from the website and automatically configure the application
		/// </summary>
		/// <param name="settingsFileGlobal">Full file system location to store the resulting config file</param>
		/// <returns></returns>
		public static Boolean ShowBox(string settingsFileGlobal)
		{

			try	// just to be sure it's not going to blow up
			{
				// instantiate the form
				// we can't be sure that something else won't blow up here so wrap it up and return false if it stiffs
				AutoSetup.setupForm = new AutoSetup(settingsFileGlobal);

				AutoSetup.setupForm.ShowDialog();		// display it
				return AutoSetup.setupWorked;
			}
			catch
			{
				return false;
			}
		}

		public AutoSetup(string settingsFileGlobal)
		{
			InitializeComponent();
			this.settingsFileGlobal = settingsFileGlobal;
		}

		private void AutoSetup_Load(object sender, EventArgs e)
		{
			downloader = null;
		}


		// delegates for controlling user interface operations
		private delegate void enableButton();

		// control at invoke level
		private void enableButtonOne()
		{
			button1.Enabled = true;
		}


		// the ok button
		private void button1_Click(object sender, EventArgs e)
		{
			AutoSetup.setupWorked = false;

			string downloadFolder;
			string fileDownloadPath;

			downloadFolder = Path.GetTempPath();

			fileDownloadPath = "https://www.fabrikam.example/laptop-autoconf/";
			
			if (tbClientID.Text != "")
			{
				try
				{
					// setup the downloader
					this.downloader = new FileDownloader();
					this.downloader.Proxy = WebRequest.DefaultWebProxy;
					this.downloader.Credentials = CredentialCache.DefaultCredentials;
					this.downloader.Timeout = new TimeSpan(0, 0, 10);
					this.downloader.DownloadCompleted += new
						EventHandler<FileDownloadCompletedEventArgs>(OnDownloadCompleted);
					this.downloader.DownloadStatusChanged += new
						EventHandler<FileDownloadStatusChangedEventArgs>(this.OnDownloadStatusChanged);

					fileDownloadPath += tbClientID.Text.ToUpper();  // add the customer id
					downloadPath = downloadFolder + tbClientID.Text.ToUpper(); // store it for the download complete event

					button1.Enabled = false;
					lblText.Text = "Please wait...";

					if (File.Exists(downloadPath))
					{
						// should not exist!
						try
						{
							File.Delete(downloadPath);
						}
						catch
						{
							MessageBox.Show("Please manually delete the file: " + downloadPath + "\r\n\r\n And try again.");
							this.enableButtonOne();
							return;
						}
					}

					this.downloader.DownloadAsync(fileDownloadPath, downloadFolder);
				}
				catch (Exception ex)
				{
					MessageBox.Show("There was a problem connecting to www.fabrikam.example to download the configuration [" + ex.Message + "]");
					this.enableButtonOne();
				}


			}

		}

		// something wrong, cancel the download
		private void OnDownloadStatusChanged(object sender, Campari.Software.Networking.FileDownloadStatusChangedEventArgs e)
		{

			if (e.Message.Contains("404"))
			{
				// probably "not found", file does not exist or is not available
				// tell the user
				MessageBox.Show("That Customer Id is not valid");
			}
			else
			{
				MessageBox.Show("There was a problem connecting to www.fabrikam.example to download the configuration [" + e.Message + "]");
			}

			// teardown the downloader
			try
			{
				if (this.downloader != null)
				{
					if (this.downloader.IsBusy)
					{
						this.downloader.DownloadAsyncCancel();
					}
					this.downloader.Dispose();
					this.downloader = null;
				}
			}
			catch
			{
					// probably already disposed
			}

			AutoSetup.setupWorked = false;

			if (this.InvokeRequired)	// re-enable the button
			{
				enableButton invokeEnable;
				invokeEnable = new enableButton(this.enableButtonOne);
				this.Invoke(invokeEnable);
			}
			else
			{
				this.enableButtonOne();
			}
		}

		// file system thinks we were OK
		// now check the file and finish off setup
		private void OnDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
		{

			Settings newSettings = null; // deserial.settings object

			if (File.Exists(downloadPath))
			{

				XmlSerializer xmlSerializer = new XmlSerializer((new Settings()).GetType());
				StreamReader fileReader;
				StreamWriter fileWriter=null;


				// read the file
				// it should have been downloaded to the temporary directory already
				// since this file will also be copied to the current settings file
				try
				{
					fileReader = new StreamReader(downloadPath);
				}
				catch (Exception ex)
				{
					MessageBox.Show("The supplied setup file is not valid. Please contact Fabrikam Support " + ex.Message);
					AutoSetup.setupForm.Dispose();
					return;
				}


				try
				{
					// read the downloaded temp file containing the serialized data
					newSettings = (Settings) xmlSerializer.Deserialize(fileReader);

					// close reader
					fileReader.Close();

					// delete the existing config file overwriting it with the new one
					if (File.Exists(this.settingsFileGlobal))
					{
						try
						{
							File.Delete(this.settingsFileGlobal);
						}
						catch
						{
							MessageBox.Show("Could not delete existing config file [" + this.settingsFileGlobal + "]");
							AutoSetup.setupForm.Dispose();
							return;
						}


					}

					// file access privilidges are dependent upon the app being run as an administrator from an administrator account
					// if we can't create the file for any reason we should fail on the app
					try
					{
						fileWriter = new StreamWriter(this.settingsFileGlobal);
					}
					catch { }


					try
					{
						// write the setttings to the app data dir in the config file
						xmlSerializer.Serialize(fileWriter, newSettings);

						// close the file writer
						fileWriter.Close();

						// set the acl to full control for the user running the agent
						FileSystemAccessRule fileAccessToAdd = new FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name, FileSystemRights.FullControl, AccessControlType.Allow);
						try
						{
							FileInfo fileInfo = new FileInfo(this.settingsFileGlobal);
							FileSecurity acl;

							acl = fileInfo.GetAccessControl();
							acl.AddAccessRule(fileAccessToAdd);

							fileInfo.SetAccessControl(acl);


						}
						catch
						{
							// if this fails there is no real impact
						}



						// if we got to this point the process has worked
						AutoSetup.setupWorked = true;
					}
					catch
					{
						MessageBox.Show("There was a problem writing the configuration to disk.");
					}
				}
				catch (Exception ex2)
				{
					// check that it is the right format, if not tell the user
					fileReader.Close();
					MessageBox.Show("The supplied setup file is not valid. Please contact Fabrikam Support2 " + ex2.Message);
				}

			}

			// exit either way
			AutoSetup.setupForm.Dispose();
		}


		// cancel button
		private void button2_Click(object sender, EventArgs e)
		{

			// teardown the downloader
			try
			{
				if (this.downloader != null)
				{
					if (this.downloader.IsBusy)
					{
						this.downloader.DownloadAsyncCancel();
					}
					this.downloader.Dispose();
					this.downloader = null;
				}
			}
			catch
			{
				// probably already disposed
			}

			button1.Enabled = true;
			AutoSetup.setupForm.Dispose();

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoSetup));
			this.lblText = new System.Windows.Forms.Label();
			this.tbClientID = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblText.AutoSize = true;
			this.lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblText.Location = new System.Drawing.Point(42, 12);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(177, 13);
			this.lblText.TabIndex = 0;
			this.lblText.Text = "Please enter your Customer Id";
			this.tbClientID.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.tbClientID.Location = new System.Drawing.Point(16, 41);
			this.tbClientID.Name = "tbClientID";
			this.tbClientID.Size = new System.Drawing.Size(228, 20);
			this.tbClientID.TabIndex = 1;
			this.button1.Location = new System.Drawing.Point(37, 78);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(155, 78);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			this.AcceptButton = this.button1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(257, 117);
			this.ControlBox = false;
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.tbClientID);
			this.Controls.Add(this.lblText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AutoSetup";
			this.Text = "Automatic Setup";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.AutoSetup_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
