/*
 * Runs a backup agent's main window from the system tray. It reads an XML settings file into
 * settingsGlobal, shows it in the tab controls and writes edits back when the user saves. SetupGui
 * loads the config and the last-run record, then logs the result; it runs at startup and again
 * whenever an unattended or automatic setup changes the config. A two-minute timer calls
 * RunProcess, which uses the last-run file time, the failure flag and a back-off time to decide
 * whether to start a CompleteRunThreadBS on the worker thread held in crThread. Manual starts go
 * through RunThread. Static Util fields carry the state these paths share, such as firstEverRun,
 * the unsaved-changes flag and the stop request.
 */
using System;
using System.Windows.Forms;

using System.Security.Principal;
using System.Security.AccessControl;

using System.IO;
using System.Text;
using System.Reflection;
using System.Xml.Serialization;
using System.Drawing;
using Microsoft.Win32;

using Rebex.Net;


using System.Diagnostics;
using BackupAgent.Resources;

namespace BackupAgent
{
    public partial class mainForm : System.Windows.Forms.Form
    {

		/// <summary>
		/// Required designer variable.
		/// </summary>
        Label labelStop;

        /// <summary>
        /// Folder under the machine-wide application data directory that holds the SSH key pair;
        /// the constructor builds Util.keyLoc and Util.keyLocPub from it.
        /// </summary>
        string keyLocationDir;

        /// <summary>
        /// Same folder as keyLocationDir; it is also Util.WorkingDir, the log folder and the place
        /// searched for config files that match settingsFilePattern.
        /// </summary>
        string settingsFileDir;
        /// <summary>
        /// Wildcard passed to Util.GetNewestFile, so loading and saving both work on the newest of
        /// several numbered config files.
        /// </summary>
        string settingsFilePattern;

        /// <summary>
        /// Per-user config path; the constructor only reads it once, to move its file to
        /// settingsFileGlobal.
        /// </summary>
        string settingsFileGlobalLocal;
        /// <summary>
        /// Machine-wide config path used when no file matches settingsFilePattern; it is also
        /// handed to AutoSetup and Reset.
        /// </summary>
        string settingsFileGlobal;

        /// <summary>
        /// XML record of the last run; RunProcess and SetupGuiFromLastRunFile measure the run
        /// interval from the LastWriteTime of this file.
        /// </summary>
        string lastRunFile;

        /// <summary>
        /// Temp folder that Util.copyUtils copies helper tools into; when the copy succeeds,
        /// Util.GpgLocation points here instead of the install folder.
        /// </summary>
        string utilFiles;

        /// <summary>
        /// Holds the computer name and start time, so each launch writes to a new log file that the
        /// week-old cleanup in the constructor can later remove.
        /// </summary>
        string logFileName;

        Kjs.AppLife.Update.Controller.UpdateController updateController1;

        /// <summary>
        /// Worker object of the most recently started run; it is rebuilt every time a scheduled or
        /// manual run begins.
        /// </summary>
        private CompleteRunThreadBS crt;

        /// <summary>
        /// Wraps progressBarFtp. It is built after InitializeComponent and passed to each run and
        /// to Util.TerminateProcess.
        /// </summary>
        private FrontProgressBar frontProgressBar;

        /// <summary>
        /// Set when the type is first initialized and never updated in this class.
        /// </summary>
        public static DateTime startTime = DateTime.Now;

        /// <summary>
        /// Settings the form shows and runs with. It stays null until LoadConfigFromFile reads a
        /// file, and SetupGuiFromConfig treats a null value as the first-run signal.
        /// </summary>
        private Settings settingsGlobal;

        /// <summary>
        /// Two-minute timer that drives RunProcess; it is created only once setup is complete and
        /// Frequency is positive.
        /// </summary>
        System.Windows.Forms.Timer runTimer;

        /// <summary>
        /// Text passed from UpdateStatus to UpdateStatusCallBack. The callback reads whatever is
        /// stored at the moment it runs on the UI thread, so two quick calls can both show the
        /// later text.
        /// </summary>
        private string statusText;

        /// <summary>
        /// Last-run record that SetupGuiFromLastRunFile fills and that each run thread receives.
        /// </summary>
        LastRun lastRunGlobal;

        /// <summary>
        /// Tooltip on the throttle slider that shows its value as a percentage.
        /// </summary>
        System.Windows.Forms.ToolTip ToolTipTrackBar;

        /// <summary>
        /// Thread running crt.ThreadMain. Every start path checks IsAlive on it, so at most one run
        /// is active at a time.
        /// </summary>
        System.Threading.Thread crThread;

        /// <summary>
        /// Creates a Splash, keeps it hidden and calls its doUpdate, so the splash update logic
        /// runs without the window appearing.
        /// </summary>
        public void DoSplashUpdate()
        {
            Splash splash = new Splash();
            splash.Visible = false;
            splash.doUpdate();
        }

        /// <summary>
        /// Order matters here. Paths and Util statics come first, then ACL setup and config
        /// migration, then InitializeComponent, then objects that need the controls, then SetupGui,
        /// which loads the settingsGlobal that every later line uses.
        /// </summary>
        public mainForm()
        {
            // Paths are joined with literal backslashes, so every location built here assumes
            // Windows path separators.
            keyLocationDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ValroVia\\";

            settingsFileDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ValroVia\\";
            settingsFilePattern = "ValroViaAgent.conf.*";

            settingsFileGlobalLocal = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ValroViaAgent.conf";
            settingsFileGlobal = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ValroVia\\ValroViaAgent.conf";

            lastRunFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ValroVia\\ValroViaAgent.lastrun";

            utilFiles = System.IO.Path.GetTempPath() + "\\ValroViaAgentUtils";

            // The timestamp uses underscores instead of colons so that the result is a valid
            // Windows file name.
            logFileName = "ValroViaAgent." + System.Windows.Forms.SystemInformation.ComputerName + "."
            + DateTime.Now.ToString("yyyy_MMM_dd__HH_mm_ss") + ".log";
            // Empty record used until SetupGuiFromLastRunFile can deserialize the last-run file
            // over it.
            lastRunGlobal = new LastRun();

            ToolTipTrackBar = new ToolTip();
    
            // The key paths are set on Util before SetupGui runs, so the Util.KeyExists checks
            // made while building the GUI find them.
            Util.keyLoc = keyLocationDir + "\\key_dss.pem";
            Util.keyLocPub = keyLocationDir + "\\key_dss.pub";
            Util.settingsFileGlobal = settingsFileGlobal;

            // WorkingDir is also the log folder; Logger.logFile is built from it further down.
            Util.WorkingDir = settingsFileDir;

            // the default GPG location is the location specified during install
            System.IO.DirectoryInfo gpgDir = (new System.IO.FileInfo(Application.ExecutablePath)).Directory;
            Util.OrigGpgLocation = gpgDir.ToString() + "\\GnuPG\\gpg.exe"; //msi
            Util.GpgLocation = gpgDir.ToString() + "\\GnuPG\\gpg.exe"; // build real location after reading config file (we may have overriden the default)

            // Setting the back-off to the current time means the first timer tick is not held
            // back.
            Util.backOffTill = DateTime.Now;

            // Rule that grants the account running the agent full control; it is applied to the
            // settings folder and then to the machine-wide config file.
            FileSystemAccessRule rule = new FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name,
           FileSystemRights.FullControl, AccessControlType.Allow);


            // Makes sure the folder exists before its ACL is read below; GetAccessControl on a
            // missing folder would throw.
            System.IO.DirectoryInfo d = System.IO.Directory.CreateDirectory(settingsFileDir);  // will not overwrite existing directory

            // Changing the ACL can fail, for example without the needed rights; any failure is
            // ignored and startup continues.
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(settingsFileDir);
                DirectorySecurity dSecurity = null;
                dSecurity = dInfo.GetAccessControl();
                dSecurity.AddAccessRule(rule);
                dInfo.SetAccessControl(dSecurity);
            }
            catch
            {
            }
            
            // this is for upgrade from old non-domain specific locked config file, copy the conf file and then delete the old one
            if (System.IO.File.Exists(settingsFileGlobalLocal))
            {
                // File.Copy without the overwrite flag throws when the target already exists. The
                // catch then skips the Delete, so the per-user file stays in place.
                try
                {
                    System.IO.File.Copy(settingsFileGlobalLocal, settingsFileGlobal);
                    System.IO.File.Delete(settingsFileGlobalLocal);
                }
                catch
                {
                }
            }
            // This block runs even when the config file does not exist yet; GetAccessControl then
            // throws and the empty catch skips the grant.
            try
            {
                // if file exists, the global config file must have been created

                FileInfo fInfo = new FileInfo(settingsFileGlobal);
                FileSecurity fSecurity = null;
                fSecurity = fInfo.GetAccessControl();
                fSecurity.AddAccessRule(rule);
                fInfo.SetAccessControl(fSecurity);
            }
            catch
            {
            }

            // The controls do not exist before this call, so every line below that touches labels,
            // boxes or the progress bar must stay after it.
            InitializeComponent();


            FrontProgressBar f = new FrontProgressBar(progressBarFtp);
            frontProgressBar = f;
            // Logger is configured through static fields, so every Logger created later in this
            // form writes to this file and uses this stop label.
            Logger.logFile = Util.WorkingDir + "\\" + logFileName;
            Logger.labelStop = labelStop;


            // Locked-file backup is offered only when shadow copies are available; Util.useShadow
            // carries the result to the run code.
            if (volumeShadow.vssAvailable())
            {
                Util.useShadow = true;
                cbLocked.Enabled = true;
            }
            else
            {
                Util.useShadow = false;
                cbLocked.Enabled = false;
            }

            // Loads the config into settingsGlobal. From here on settingsGlobal is never null; it
            // is either read from disk or a fresh default.
            SetupGui();

            // Cleared right after each load, both here and again after the reload below.
            settingsGlobal.SshEmailAddress = "";
            Logger log = new Logger(listBoxLogOutput, lblProgress);
            // A positive status means the unattended setup changed the config, so the GUI is
            // rebuilt from it. A status of 2 also means a key was made, and its public line is
            // written to the desktop without any prompt.
            int setupStatus = Util.checkUnattendedSetup(log, settingsGlobal);
            if (setupStatus > 0)
            {
                SetupGui();
                settingsGlobal.SshEmailAddress = "";
                if (setupStatus == 2)
                {
                    // must have created a key, need to ValroViaKey on the desktop
                    // upload to the backup server
                    String desktopLoc = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    desktopLoc += "\\ValroViaKey.txt";
                    // Passing false skips every dialog and confirmation, and the key line goes
                    // straight to desktopLoc.
                    saveSshKey(false, desktopLoc);

		    log.LogIt("Autosetup - ValroViaKey.txt is on the desktop", Logger.LogOutput.Both); 
		    log.LogIt("Autosetup - and needs to be uploaded to a backup server", Logger.LogOutput.Both); 
                }
            }

            // One week in seconds: 60 * 60 * 24 * 7 = 604800. It is compared with the seconds
            // since each log file was last written.
            int oneWeek = 60 * 60 * 24 * 7;
            // delete old log files
            DirectoryInfo dirLogDelete = new DirectoryInfo(Util.WorkingDir);
            // Only the working folder is scanned. A log last written eight days ago (691200 s) is
            // deleted and noted in the current log; one written six days ago is kept.
            foreach (System.IO.FileInfo fLogDelete in dirLogDelete.GetFiles("ValroVia*.log"))
            {
                DateTime t = DateTime.Now;
                if ((t.Subtract(fLogDelete.LastWriteTime).TotalSeconds) > oneWeek)
                {
                    Util.LogFileOnly(Logger.logFile, "Removing old log: " + fLogDelete.FullName);
                    fLogDelete.Delete();
                }
            }

            String cpfrom = (new System.IO.FileInfo(Util.OrigGpgLocation)).DirectoryName + "\\BackupAgentSync.exe";
            // copyUtils receives the folder of the installed gpg.exe. On success gpg runs from the
            // temp copy; on failure GpgLocation keeps the install path set above.
            if (Util.copyUtils((new System.IO.FileInfo(Util.OrigGpgLocation)).DirectoryName, utilFiles))
            {
                Util.GpgLocation = utilFiles + "\\gpg.exe";
            }

            // Minimizing hides the window and double-clicking the tray icon restores it, so
            // between uses the form lives only in the tray.
            this.Resize += new EventHandler(this.Form1_Resize);
            notifyIcon1.DoubleClick += new EventHandler(this.notifyIcon1_DoubleClick);

            // firstEverRun was set inside SetupGui. A fresh install opens on the settings tab; a
            // configured install starts minimized and out of the taskbar.
            if (Util.firstEverRun)
            {
                // need to see this for first time config
                tabControl1.SelectTab("tabSettings");
            }
            else
            {
                // go straight to system tray
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
            }
            ToolTip ToolTip1 = ToolTipTrackBar;
            TrackBar tkBar1 = trackBarThrottle;
            // Seeds the throttle tooltip with the saved value, because trackBarThrottle_Scroll
            // only updates it once the slider is moved.
            int toolTipTrackBar = settingsGlobal.Throttle;;
            ToolTip1.SetToolTip(tkBar1, toolTipTrackBar.ToString() + " %");
        }

        /// <summary>
        /// Runs on the UI thread when ClearLog marshals to it.
        /// </summary>
        private void ClearLogCallBack(Object o, EventArgs e)
        {
            listBoxLogOutput.Items.Clear();
        }

        /// <summary>
        /// Invoke blocks the caller until the list is cleared on the UI thread, so the log can be
        /// cleared from any thread.
        /// </summary>
        public void ClearLog()
        {
            Object[] objArray = { this, EventArgs.Empty };
            listBoxLogOutput.Invoke(new EventHandler(this.ClearLogCallBack), objArray);
        }

        private void AnimatedVisible(Object o, EventArgs e)
        {
            pictureBoxAnimated.Visible = true;
        }

        private void StaticHidden(Object o, EventArgs e)
        {
            pictureBoxStatic.Visible = false;
        }

        /// <summary>
        /// Swaps the static picture for the animated one. The animated image is shown synchronously
        /// through Invoke, while the static one is hidden through BeginInvoke and may disappear a
        /// moment later.
        /// </summary>
        public void UpdatePB()
        {
            Object[] objArray = { this, EventArgs.Empty };
            pictureBoxStatic.Invoke(new EventHandler(this.AnimatedVisible), objArray);
            pictureBoxStatic.BeginInvoke(new EventHandler(this.StaticHidden), objArray);
        }


        private void UpdateStatusCallBack(Object o, EventArgs ea)
        {
            labelStatus.Text = statusText;
        }

        /// <summary>
        /// Can be called from any thread: the text is stored first and the label is updated later
        /// on the UI thread.
        /// </summary>
        public void UpdateStatus(string text)
        {

            statusText = text;
            Object[] objArray = { this, EventArgs.Empty };
            try
            {
                // BeginInvoke throws when the label has no window handle yet or has been disposed;
                // such an update is dropped without any message.
                labelStatus.BeginInvoke(new EventHandler(this.UpdateStatusCallBack), objArray);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Timer handler that decides whether a scheduled run is due. It checks, in order: whether
        /// a run is already alive, the back-off time, the schedule (the failure retry or the normal
        /// interval), unattended setup, the tool copy and a server connection; only then does it
        /// start a thread. Each early return leaves a status line that says why nothing started.
        /// </summary>
        private void RunProcess(Object source, EventArgs e)
        {

            Logger log = new Logger(listBoxLogOutput, lblProgress);

            // A run still in progress makes this tick do nothing; the next tick checks again two
            // minutes later.
            if (crThread != null && crThread.IsAlive)
            {
                // have running process by pid
                return;
            }

            // has process backed off
            if (DateTime.Now < Util.backOffTill)
            {
                // Format "t" is the short time pattern, so the status shows the hour and minute at
                // which the back-off ends.
                UpdateStatus("Waiting until " + Util.backOffTill.ToString("t") + " before running again");
                return;
            }
            

            // With no last-run file the run counts as the first one, which skips both the failure
            // retry and the interval checks.
            FileInfo fLastRun = new FileInfo(lastRunFile);
            if (fLastRun.Exists)
            {
                // After a failure the normal interval is ignored, and a fixed three-minute delay
                // from Util.lastFailTime applies instead.
                if (Util.fail == true)
                {
                    // have failed - output the time
                    DateTime t = DateTime.Now;
                    TimeSpan ts = t.Subtract(Util.lastFailTime);
                    int diff = (int)ts.TotalMinutes;

                    // Example: a failure 1 minute 40 seconds ago gives diff 1, because the cast
                    // truncates, so minutesLeft is 2 and the tick returns.
                    int minutesLeft = 3 - diff;
                    if (minutesLeft > 0)
                    {
                        UpdateStatus("About to retry following failure: " + minutesLeft.ToString() + " minutes till next run.");
                        return;
                    }
                    else
                    {
                        // must be due to run
                        UpdateStatus("Process due to retry now.");
                    }

                }
                else
                {
                    // first output the time to next run regardless
                    DateTime t = fLastRun.LastWriteTime;
                    DateTime now = DateTime.Now;
                    TimeSpan ts = now.Subtract(t);
                    // Whole minutes since the last-run file was written, truncated by the cast.
                    int diff = (int)ts.TotalMinutes;


                    // Example: Frequency 480 and a file written 475 minutes ago give minutesLeft
                    // 5, so nothing runs. At 480 minutes or more the result is 0 or less and the
                    // run goes ahead. Because the timer ticks every two minutes, a run can start
                    // up to about two minutes after it is due.
                    int minutesLeft = settingsGlobal.Frequency - diff;
                    if (minutesLeft > 0)
                    {
                        UpdateStatus(minutesLeft.ToString() + " minutes till next run.");
                        return;
                    }
                    else
                    {
                        // must be due to run
                        UpdateStatus("Process due to run now.");
                    }
                }
            }
            else
            {
                // file did not exist so must be first run
                UpdateStatus("Process due to run for first time.");
            }
            // Unattended setup is checked on every due run, so a setup that appears later is
            // picked up; a positive result rebuilds the GUI and settingsGlobal.
            int setupStatus = Util.checkUnattendedSetup(log, settingsGlobal);
            if (setupStatus > 0) SetupGui();

            // The tools are copied again before each run, and GpgLocation is switched to the temp
            // copy only when that copy succeeds.
            if (Util.copyUtils((new System.IO.FileInfo(Util.OrigGpgLocation)).DirectoryName, utilFiles))
            {
                Util.GpgLocation = utilFiles + "\\gpg.exe";
            }

            // check if exists connection before starting process
            try
            {
                // CheckConnection returns the settings to use, and they replace settingsGlobal.
                // Any exception is taken to mean no server is reachable, and the run waits for a
                // later tick.
                settingsGlobal = Util.CheckConnection(settingsGlobal, log);
            }
            catch
            {
                UpdateStatus("Process is due to run but there is no connection to server.");
                return;
            }

            // ClearLog marshals the clear to the UI thread through Invoke.
            if (checkBoxClearLog.Checked) ClearLog();

            UpdatePB();

            // Scheduled starts pass false here where RunThread passes true. The worker gets the
            // current settingsGlobal, the status controls, the last-run path and the shared
            // last-run record.
            crt = new CompleteRunThreadBS(log, pictureBoxAnimated, pictureBoxStatic, frontProgressBar, labelStatus, settingsGlobal, lastRunFile, lastRunGlobal, labelStop, false, updateController1);

            // If a run is alive at this point, the worker just built is dropped without starting.
            if (crThread != null && crThread.IsAlive)
            {
                return;
            }
            crThread = new System.Threading.Thread(crt.ThreadMain);
            // The worker thread is set to a single-threaded apartment; SetApartmentState must be
            // called before Start.
            crThread.SetApartmentState(System.Threading.ApartmentState.STA);
            crThread.Start();
            UpdateStatus("Process currently running.");
        }


        /// <summary>
        /// Hiding on minimize keeps the window off the taskbar until notifyIcon1_DoubleClick brings
        /// it back.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
                this.Hide();
        }

        private void notifyIcon1_DoubleClick(object Sender, EventArgs e)
        {
            // Show the form when the user double clicks on the notify icon.

            // Set the WindowState to normal if the form is minimized.
            this.Show();
            this.WindowState = FormWindowState.Normal;
            // Activate brings the restored window to the front and gives it focus.
            this.Activate();
        }

        /// <summary>
        /// Run button on the logs tab; it starts a manual run through RunThread.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            RunThread();
        }

        /// <summary>
        /// Stop button. The stop flag is raised whether or not a run is alive. TerminateProcess is
        /// called only when crThread is still alive; otherwise the log records that nothing is
        /// running.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            Util.stopBackup = true;
            Logger log = new Logger(listBoxLogOutput, lblProgress);

            if (crThread != null && crThread.IsAlive)
            {
                Util.TerminateProcess(crThread, pictureBoxAnimated, pictureBoxStatic, frontProgressBar, runTimer, log, settingsGlobal, labelStop);
            }
            else
            {
                log.LogIt("Nothing running");
            }
        }

        #region onsite
        /// <summary>
        /// Each folder button fills its own directory box from the shared folder dialog, and Cancel
        /// leaves the box unchanged. The box's Leave handler normalizes and checks the path once
        /// focus moves on.
        /// </summary>
        private void buttonDir1_Click(object sender, System.EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxDir1.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void buttonDir2_Click(object sender, System.EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxDir2.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void buttonDir3_Click(object sender, System.EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxDir3.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void buttonDir4_Click(object sender, System.EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxDir4.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void buttonDir5_Click(object sender, System.EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxDir5.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void buttonDir6_Click(object sender, System.EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxDir6.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void buttonDir7_Click(object sender, System.EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxDir7.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void textBox12_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                int res = Int32.Parse(textBoxFrequency.Text);
            }
            catch
            {
                textBoxFrequency.Text = "";
            }
            Util.settingsChangedButNotSaved = true;
        }

        private void textBox12_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (!Char.IsNumber(e.KeyChar) && !Char.IsControl(e.KeyChar))
                e.Handled = true;
        }

        /// <summary>
        /// Wired to the agent ID box; any edit marks the settings as unsaved.
        /// </summary>
        private void textBox3_TextChanged(object sender, System.EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBox3_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
        }
        #endregion

        #region settings
        /// <summary>
        /// Wired to the encryption key box: typed spaces are refused and every other key passes
        /// through.
        /// </summary>
        private void textBox4_KeyPress_1(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
        }

        #endregion


        #region Save
        /// <summary>
        /// Checks the form, converts it to a Settings object and writes it as XML; both Save
        /// buttons call it. Any failed check shows a message and returns before settingsGlobal
        /// changes. settingsGlobal is replaced only after every check passes and, on first run, the
        /// user confirms.
        /// </summary>
        public void SaveSettings(object sender, System.EventArgs e)
        {

            // These extra checks apply only before setup is complete, because SetupGuiFromConfig
            // makes the connection fields read-only afterwards.
            if (Util.firstEverRun)
            {
                // The user name may be blank only when the onsite (bridged) box is ticked, and one
                // of the two transfer methods must be selected.
                if ((textBoxServer.Text.Equals("")) || ((textBoxUser.Text.Equals("")) && !checkBoxBridged.Checked) || (textBoxAgentID.Text.Equals("")) || (!radioButtonFileUpload.Checked && !radioButtonDeltaBlocking.Checked))
                {
                    MessageBox.Show("The following fields must be filled in to complete setup; Server, User, AgentID, transfer method selected.");
                    return;
                }
                // On a bridged delta-blocking setup, the primary customer ID box, labelled Port on
                // the form, must have a value.
                if (radioButtonDeltaBlocking.Checked && checkBoxBridged.Checked && (textBoxCustID.Text.Equals("")))
                {
                    MessageBox.Show("Please enter a port number (Primary Connection)");
                    return;
                }
                if (radioButtonFileUpload.Checked && textBoxEncryptionKey.Text.Equals(""))
                {
                    MessageBox.Show("If using personal encryption, you must supply an encryption key to complete setup.");
                    return;
                }
                // The first save is blocked until Util.KeyExists reports a key file.
                if (!Util.KeyExists())
                {
                    MessageBox.Show("Please generate an SSH Key for authentication with the server.");
                    return;
                }
            }
            if (checkBoxProxy.Checked)
            {
                if ((proxyType.SelectedItem == null) || (proxyType.SelectedItem.ToString().Equals("")))
                {
                    MessageBox.Show("When using a Proxy the Type field must be filled in. (Primary Connection)");
                    return;
                }
            }

            if (checkBoxProxy2.Checked)
            {
                if ((proxyType2.SelectedItem == null) || (proxyType2.SelectedItem.ToString().Equals("")))
                {
                    MessageBox.Show("When using a Proxy the Type field must be filled in. (Secondary Connection)");
                    return;
                }
            }
            // Host and port are required only for the explicit proxy types; for the
            // browser-settings entry they may stay empty.
            if (checkBoxProxy.Checked && (proxyType.SelectedItem != null) && (!proxyType.SelectedItem.ToString().Equals("Internet Browser Settings")))
            {
                if ((proxyHost.Text == null) || (proxyPort.Text == null) || (proxyHost.Text.Equals("")) || (proxyPort.Text.Equals("")))
                {
                    MessageBox.Show("The Host and Port fields must be filled in. (Primary Connection)");
                    return;
                }
            }
            if (checkBoxProxy2.Checked && (proxyType2.SelectedItem != null) && (!proxyType2.SelectedItem.ToString().Equals("Internet Browser Settings")))
            {
                if ((proxyHost2.Text == null) || (proxyPort2.Text == null) || (proxyHost2.Text.Equals("")) || (proxyPort2.Text.Equals("")))
                {
                    MessageBox.Show("The Host and Port fields must be filled in. (Secondary Connection)");
                    return;
                }
            }
            // DisplayToSettings calls Int32.Parse on the same text, so this check keeps that call
            // from throwing; an empty box fails here.
            if (!Int32.TryParse(textBoxFrequency.Text, out _))
            {
                MessageBox.Show("The Backup Frequency (mins) field must be filled in.");
                return;
            }
            // Confirmation is the last step; answering No leaves everything, settingsGlobal
            // included, unchanged.
            if ((Util.firstEverRun) && (MessageBox.Show("Are you sure? The server authentication information cannot be changed once set.", "", MessageBoxButtons.YesNo) == DialogResult.No)) return;

            // DisplayToSettings first compacts the directory boxes and their file-type selections,
            // so the form itself can change at this point.
            settingsGlobal = DisplayToSettings(settingsGlobal);


            XmlSerializer s = new XmlSerializer(settingsGlobal.GetType());

            TextWriter w = null;

            // Saves over the newest matching config file, or to the fixed machine-wide path when
            // no matching file exists.
            string fileName = Util.GetNewestFile(settingsFileDir, settingsFilePattern);
            if (fileName == null) fileName = settingsFileGlobal;

            try
            {
                w = new StreamWriter(fileName);

            }
            catch
            {
                // If the file cannot be opened, the code waits one second and writes to the name
                // returned by Util.GetNextFile instead of retrying the same file.
                System.Threading.Thread.Sleep(1000);
                string fileNameAttempt2 = Util.GetNextFile(fileName);
                try
                {
                    w = new StreamWriter(fileNameAttempt2);
                }
                catch
                {
                    MessageBox.Show("There was a problem saving the configuration.");
                    return;
                }


            }
            try
            {
                // If serialization fails after the file was opened, the writer is closed and the
                // error is reported; settingsGlobal already holds the new values by then.
                s.Serialize(w, settingsGlobal);
            }
            catch
            {
                w.Close();
                MessageBox.Show("There was a problem writting the configuration to disk.");
                return;
            }
            w.Close();

            MessageBox.Show("Settings saved.");
            Logger log = new Logger(listBoxLogOutput, lblProgress);
            log.LogIt("Settings saved : " + settingsFileDir, Logger.LogOutput.LogOnly);

            // After the first save the GUI is rebuilt, so SetupGuiFromConfig reads the new file,
            // clears firstEverRun and locks the connection fields.
            if (Util.firstEverRun)
            {

                try
                {
                    SetupGui();
                }
                catch (Exception exc2)
                {
                    MessageBox.Show("There was an error applying the new settings (" + exc2.Message + ")");
                }
            }
            // Cleared only at the end, so a save that returned early leaves the unsaved-changes
            // warning active.
            Util.settingsChangedButNotSaved = false;
        }



        #endregion

        #region Bottom
        /// <summary>
        /// Save button on the connections tab.
        /// </summary>
        private void button26_Click(object sender, System.EventArgs e)
        {
            SaveSettings(sender, e);
        }

        /// <summary>
        /// Cancel reloads the form from settingsGlobal, discarding edits not yet saved, and then
        /// clears the unsaved flag that the reload itself may have set.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            SettingsToDisplay(settingsGlobal);
            Util.settingsChangedButNotSaved = false;
        }
        #endregion

        #region gui_functions
        /// <summary>
        /// Copies a Settings object into the controls and sets which controls are enabled. Setting
        /// Text and Checked here fires the change handlers, which mark the settings as unsaved, so
        /// the Cancel handlers clear the flag afterwards.
        /// </summary>
        private void SettingsToDisplay(Settings s)
        {
            textBoxServer.Text = s.FtpServerPrimary;
            textBoxServer2.Text = s.FtpServerSecondary;
            textBoxUser.Text = s.FtpUser;
            textBoxAgentID.Text = s.AgentId;
            textBoxDir1.Text = s.GetSourceDir(0);
            textBoxDir2.Text = s.GetSourceDir(1);
            textBoxDir3.Text = s.GetSourceDir(2);
            textBoxDir4.Text = s.GetSourceDir(3);
            textBoxDir5.Text = s.GetSourceDir(4);
            textBoxDir6.Text = s.GetSourceDir(5);
            textBoxDir7.Text = s.GetSourceDir(6);
            textBoxFrequency.Text = s.Frequency.ToString();
            cbLocked.Checked = s.LockedFiles;
            // The slider range is 10 to 100 percent and is set before any Value is assigned, so a
            // stored throttle inside that range is accepted.
            trackBarThrottle.Maximum = 100;
            trackBarThrottle.Minimum = 10;
            checkBoxRestrict.Checked = s.Restricted;
            cbLocked.Checked = s.LockedFiles;
            // The transfer method decides which fields apply: file upload uses the password and
            // encryption key, delta blocking uses the throttle and customer IDs. Once setup is
            // complete, the other method's radio button is disabled, so the method cannot be
            // switched.
            if (s.TranMethod == Settings.TransferMethod.FileUpload)
            {
                radioButtonFileUpload.Checked = true;
                textBoxPassword.Text = s.FtpPassword;
                textBoxEncryptionKey.Text = s.EncryptKey;
                
                textBoxCustID.Enabled = false;
                 textBoxCustID2.Enabled = false;
                labelCustID.Enabled = false;
                labelCustID2.Enabled = false;

                buttonKeyGen.Enabled = false;

                labelEncryptionKey.Enabled = true;
                textBoxEncryptionKey.Enabled = true;

                if (!Util.firstEverRun) radioButtonDeltaBlocking.Enabled = false;
                trackBarThrottle.Enabled = false;
                checkBoxRestrict.Enabled = false;

            }
            if (s.TranMethod == Settings.TransferMethod.DeltaBlocking)
            {
                radioButtonDeltaBlocking.Checked = true;
                textBoxCustID.Text = s.CustomerIDPrimary.ToString();
                textBoxCustID2.Text = s.CustomerIDSecondary.ToString();

                // A stored throttle outside 10 to 100 makes the TrackBar throw
                // ArgumentOutOfRangeException, and the slider then falls back to 100.
                try
                {
                    trackBarThrottle.Value = s.Throttle;
                }
                catch
                {
                    trackBarThrottle.Value = 100;
                }
                labelEncryptionKey.Enabled = false;
                textBoxEncryptionKey.Enabled = false;

                if (s.Restricted) trackBarThrottle.Enabled = true; else trackBarThrottle.Enabled = false;

                if (!Util.firstEverRun) radioButtonFileUpload.Enabled = false;
            }
            // Whatever the method, the bridged box and both customer ID boxes end up disabled
            // here; only their labels follow the stored Bridged value.
            checkBoxBridged.Enabled = false;
            textBoxCustID.Enabled = false;
            textBoxCustID2.Enabled = false;
            checkBoxBridged.Checked = s.Bridged;
            if (!s.Bridged)
            {
                labelCustID.Enabled = false;
                labelCustID2.Enabled = false;
            
                textBoxCustID.Clear();
                textBoxCustID2.Clear();
            }
            else
            {
                labelCustID.Enabled = true;
                labelCustID2.Enabled = true;
            
                // Bridged settings show no user name, so the box is emptied even when FtpUser
                // holds a value.
                textBoxUser.Clear();
            }
            checkBoxProxy.Checked = s.UseProxyPrimary;
            checkBoxProxy2.Checked = s.UseProxySecondary;
            proxyHost.Text = s.ProxyHostPrimary;
            proxyPort.Text = s.ProxyPortPrimary;
            proxyUsername.Text = s.ProxyUsernamePrimary;
            proxyPassword.Text = s.ProxyPasswordPrimary;
            proxyHost2.Text = s.ProxyHostSecondary;
            proxyPort2.Text = s.ProxyPortSecondary;
            proxyUsername2.Text = s.ProxyUsernameSecondary;
            proxyPassword2.Text = s.ProxyPasswordSecondary;

            // IndexOf returns -1 for a value that is not in the list, which sets SelectedIndex to
            // -1 and leaves no proxy type selected.
            if (s.ProxyTypePrimary != null)
                proxyType.SelectedIndex = proxyType.Items.IndexOf(s.ProxyTypePrimary); // only if it has a value
            if (s.ProxyTypeSecondary != null)
                proxyType2.SelectedIndex = proxyType2.Items.IndexOf(s.ProxyTypeSecondary); // only if it has a value
            if (!s.UseProxyPrimary)
            {
                proxyType.Enabled = false;
                proxyHost.Enabled = false;
                proxyPort.Enabled = false;
                proxyUsername.Enabled = false;
                proxyPassword.Enabled = false;
                labelProxyHost.Enabled = false;
                labelProxyType.Enabled = false;
                labelProxyUsername.Enabled = false;
            }


            if (!s.UseProxySecondary)
            {
                proxyType2.Enabled = false;
                proxyHost2.Enabled = false;
                proxyPort2.Enabled = false;
                proxyUsername2.Enabled = false;
                proxyPassword2.Enabled = false;
                labelProxyHost2.Enabled = false;
                labelProxyType2.Enabled = false;
                labelProxyUsername2.Enabled = false;
            }

            // The browser-settings type takes no host or port, so those boxes are disabled even
            // while the proxy is on.
            if (s.UseProxyPrimary && (proxyType.SelectedItem != null) && ("Internet Browser Settings".Equals(proxyType.SelectedItem.ToString())))
            {
                labelProxyHost.Enabled = false;
                proxyHost.Enabled = false;
                proxyPort.Enabled = false;
            }

            if (s.UseProxySecondary && (proxyType2.SelectedItem != null) && ("Internet Browser Settings".Equals(proxyType2.SelectedItem.ToString())))
            {
                labelProxyHost2.Enabled = false;
                proxyHost2.Enabled = false;
                proxyPort2.Enabled = false;
            }
        }

        /// <summary>
        /// Builds a new Settings object from curs and overwrites it with the values in the
        /// controls, then returns it without touching settingsGlobal. Int32.Parse on the frequency
        /// relies on the check in SaveSettings.
        /// </summary>
        private Settings DisplayToSettings(Settings curs)
        {
            shuffleDirEntries(); // if any blank entries - move the next one up

            Settings s = new Settings(curs);
            s.FtpServerPrimary = textBoxServer.Text;
            s.FtpServerSecondary = textBoxServer2.Text;

            s.FtpUser = textBoxUser.Text;
            s.AgentId = textBoxAgentID.Text;
            s.Frequency = Int32.Parse(textBoxFrequency.Text);
            s.Bridged = checkBoxBridged.Checked;
            // ConfigVersion always comes from settingsGlobal, never from the form.
            s.ConfigVersion = settingsGlobal.ConfigVersion;
            if (s.Bridged)
            {
                // When bridged, the primary customer ID is parsed as base 10 and an empty
                // secondary box is stored as -1; settings that are not bridged store 0 for both.
                s.CustomerIDPrimary = Convert.ToInt32(textBoxCustID.Text,10);
                if (textBoxCustID2.Text != "")
                    s.CustomerIDSecondary = Convert.ToInt32(textBoxCustID2.Text,10);
                else s.CustomerIDSecondary = -1;
            }
            else
            {
                s.CustomerIDPrimary = 0;
                s.CustomerIDSecondary = 0;
            }
            s.Restricted = checkBoxRestrict.Checked;
            s.Throttle = trackBarThrottle.Value;
            s.FtpPassword = textBoxPassword.Text;
            s.EncryptKey = textBoxEncryptionKey.Text;
            if (radioButtonDeltaBlocking.Checked) s.TranMethod = Settings.TransferMethod.DeltaBlocking;
            if (radioButtonFileUpload.Checked) s.TranMethod = Settings.TransferMethod.FileUpload;

            s.UseProxyPrimary = checkBoxProxy.Checked;
            s.UseProxySecondary = checkBoxProxy2.Checked;

            if (proxyType.SelectedItem != null)
                s.ProxyTypePrimary = proxyType.SelectedItem.ToString();
            else
                s.ProxyTypePrimary = "";
            if (proxyType2.SelectedItem != null)
                s.ProxyTypeSecondary = proxyType2.SelectedItem.ToString();
            else
                s.ProxyTypeSecondary = "";

            s.ProxyHostPrimary = proxyHost.Text;
            s.ProxyPortPrimary = proxyPort.Text;
            s.ProxyUsernamePrimary = proxyUsername.Text;
            s.ProxyPasswordPrimary = proxyPassword.Text;

            s.ProxyHostSecondary = proxyHost2.Text;
            s.ProxyPortSecondary = proxyPort2.Text;
            s.ProxyUsernameSecondary = proxyUsername2.Text;
            s.ProxyPasswordSecondary = proxyPassword2.Text;

            s.LockedFiles = cbLocked.Checked;

            // Counts boxes with more than one character. After shuffleDirEntries the filled boxes
            // sit at the top, so the array is sized to that count. Example: C:\Data, D:\ and five
            // empty boxes give nonEmptyDirs 2.
            int nonEmptyDirs = 0;

            if (textBoxDir1.Text.Length > 1) nonEmptyDirs++;
            if (textBoxDir2.Text.Length > 1) nonEmptyDirs++;
            if (textBoxDir3.Text.Length > 1) nonEmptyDirs++;
            if (textBoxDir4.Text.Length > 1) nonEmptyDirs++;
            if (textBoxDir5.Text.Length > 1) nonEmptyDirs++;
            if (textBoxDir6.Text.Length > 1) nonEmptyDirs++;
            if (textBoxDir7.Text.Length > 1) nonEmptyDirs++;
            s.SourceDir = new string[nonEmptyDirs];

            s.SetSourceDir(0, textBoxDir1.Text);
            s.SetSourceDir(1, textBoxDir2.Text);
            s.SetSourceDir(2, textBoxDir3.Text);
            s.SetSourceDir(3, textBoxDir4.Text);
            s.SetSourceDir(4, textBoxDir5.Text);
            s.SetSourceDir(5, textBoxDir6.Text);
            s.SetSourceDir(6, textBoxDir7.Text);

            return s;
        }
        #endregion

        /// <summary>
        /// Closing from the title bar only hides the form. It really closes only after
        /// TotalShutDown sets labelExit to X, or when the close does not come from the user, such
        /// as a Windows shutdown.
        /// </summary>
        private void Form1_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            this.Hide();
            if ((e.CloseReason == CloseReason.UserClosing) && (!labelExit.Text.Equals("X")))
                e.Cancel = true;
        }

        /// <summary>
        /// Start Backup item on the tray menu; it follows the same path as the Run button.
        /// </summary>
        private void toolStripMenuItemBackup_Click(object sender, EventArgs e)
        {
            RunThread();
        }

        /// <summary>
        /// Tray Stop item. Unlike the Stop button, it raises Util.stopBackup only when a run is
        /// alive.
        /// </summary>
        private void toolStripMenuStop_Click(object sender, EventArgs e)
        {
            Logger log = new Logger(listBoxLogOutput, lblProgress);
            if (crThread != null && crThread.IsAlive)
            {
                Util.stopBackup = true;
                Util.TerminateProcess(crThread, pictureBoxAnimated, pictureBoxStatic, frontProgressBar, runTimer, log, settingsGlobal, labelStop);
            }
            else
            {
                log.LogIt("Nothing running");
            }
        }


        /// <summary>
        /// Stops everything and exits. It raises the stop flag, ends shadow-copy use, releases
        /// resources and terminates any run; each step's failure is logged so the later steps still
        /// run. labelExit is set to X so Form1_FormClosing lets the close proceed, and the tray
        /// icon is hidden before Application.Exit.
        /// </summary>
        public void TotalShutDown()
        {
            Logger log = new Logger(listBoxLogOutput, lblProgress);
            Util.stopBackup = true;
            volumeShadow.vssEnd(log);
            try
            {
                Util.ReleaseResources(log);
            }
            catch (Exception e)
            {
                log.LogIt("Release resources caused error (" + e.Message + ")");
            }
            try
            {
                Util.TerminateProcess(crThread, pictureBoxAnimated, pictureBoxStatic, frontProgressBar, runTimer, log, settingsGlobal, labelStop);
            }
            catch (Exception e1)
            {
                log.LogIt("Terminate process caused error (" + e1.Message + ")");
            }
            log.LogIt("*** User closed application");
            labelExit.Text = "X";

            // Gives the stopping work one second before the application exits.
            System.Threading.Thread.Sleep(1000);

            notifyIcon1.Visible = false;
            Application.Exit();
        }

        /// <summary>
        /// Manual start used by the Run button and the tray Start items. Unlike RunProcess, it
        /// skips the schedule, the failure retry and the connection check, and resets the back-off
        /// to now so the next scheduled tick is not held back either. It does not set an apartment
        /// state on the thread.
        /// </summary>
        private void RunThread()
        {
            Logger log = new Logger(listBoxLogOutput, lblProgress);

            // Clears the list directly rather than through ClearLog, because this handler already
            // runs on the UI thread.
            if (checkBoxClearLog.Checked) listBoxLogOutput.Items.Clear();

            if (crThread != null && crThread.IsAlive)
            {
                return;
            }

            // Switches to the animated picture directly; UpdatePB gets the same effect through
            // Invoke.
            pictureBoxAnimated.Visible = true;
            pictureBoxStatic.Visible = false;


            Util.backOffTill = DateTime.Now;

            int setupStatus = Util.checkUnattendedSetup(log, settingsGlobal);
            if (setupStatus > 0) SetupGui();

            if (Util.copyUtils((new System.IO.FileInfo(Util.OrigGpgLocation)).DirectoryName, utilFiles))
            {
                Util.GpgLocation = utilFiles + "\\gpg.exe";
            }

            // Manual starts pass true here where RunProcess passes false; the other arguments are
            // the same.
            crt = new CompleteRunThreadBS(log, pictureBoxAnimated, pictureBoxStatic, frontProgressBar, labelStatus, settingsGlobal, lastRunFile, lastRunGlobal, labelStop, true, updateController1);

            if (crThread != null && crThread.IsAlive)
            {
                return;
            }
            crThread = new System.Threading.Thread(crt.ThreadMain);
            crThread.Start();
        }

        private void proxyPort_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (!Char.IsNumber(e.KeyChar) && !Char.IsControl(e.KeyChar))
                e.Handled = true;
        }

        /// <summary>
        /// Ticking the primary proxy box enables its fields; host and port are enabled only when
        /// the selected type is not the browser-settings entry.
        /// </summary>
        private void checkBoxProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxProxy.Checked)
            {
                proxyType.Enabled = true;
                proxyUsername.Enabled = true;
                proxyPassword.Enabled = true;
                labelProxyUsername.Enabled = true;
                labelProxyType.Enabled = true;
                if ((proxyType.SelectedItem != null) && ("Internet Browser Settings".Equals(proxyType.SelectedItem.ToString())))
                {
                    labelProxyHost.Enabled = false;
                    proxyHost.Enabled = false;
                    proxyPort.Enabled = false;
                }
                else
                {
                    labelProxyHost.Enabled = true;
                    proxyHost.Enabled = true;
                    proxyPort.Enabled = true;
                }
            }
            else
            {
                proxyType.Enabled = false;
                proxyHost.Enabled = false;
                proxyPort.Enabled = false;
                proxyUsername.Enabled = false;
                proxyPassword.Enabled = false;
                labelProxyHost.Enabled = false;
                labelProxyType.Enabled = false;
                labelProxyUsername.Enabled = false;
            }
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// Same rules as checkBoxProxy_CheckedChanged, applied to the secondary connection's
        /// controls.
        /// </summary>
        private void checkBoxProxy2_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxProxy2.Checked)
            {
                proxyType2.Enabled = true;
                proxyUsername2.Enabled = true;
                proxyPassword2.Enabled = true;
                labelProxyUsername2.Enabled = true;
                labelProxyType2.Enabled = true;

                if ((proxyType2.SelectedItem != null) && ("Internet Browser Settings".Equals(proxyType2.SelectedItem.ToString())))
                {
                    labelProxyHost2.Enabled = false;
                    proxyHost2.Enabled = false;
                    proxyPort2.Enabled = false;
                }
                else
                {
                    labelProxyHost2.Enabled = true;
                    proxyHost2.Enabled = true;
                    proxyPort2.Enabled = true;
                }
            }
            else
            {
                proxyType2.Enabled = false;
                proxyHost2.Enabled = false;
                proxyPort2.Enabled = false;
                proxyUsername2.Enabled = false;
                proxyPassword2.Enabled = false;
                labelProxyHost2.Enabled = false;
                labelProxyType2.Enabled = false;
                labelProxyUsername2.Enabled = false;
            }
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// Re-applies the host and port rule whenever the selected primary proxy type changes, and
        /// marks the settings unsaved.
        /// </summary>
        private void proxyType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((proxyType.SelectedItem != null) && ("Internet Browser Settings".Equals(proxyType.SelectedItem.ToString())))
            {
                labelProxyHost.Enabled = false;
                proxyHost.Enabled = false;
                proxyPort.Enabled = false;
            }
            else
            {
                labelProxyHost.Enabled = true;
                proxyHost.Enabled = true;
                proxyPort.Enabled = true;
            }
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// Secondary-connection version of proxyType_SelectedIndexChanged.
        /// </summary>
        private void proxyType2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((proxyType2.SelectedItem != null) && ("Internet Browser Settings".Equals(proxyType2.SelectedItem.ToString())))
            {
                labelProxyHost2.Enabled = false;
                proxyHost2.Enabled = false;
                proxyPort2.Enabled = false;
            }
            else
            {
                labelProxyHost2.Enabled = true;
                proxyHost2.Enabled = true;
                proxyPort2.Enabled = true;
            }
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxDir1_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxDir2_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxDir3_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxDir4_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxDir5_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxDir6_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxDir7_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }



        private void proxyHost_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void proxyHost2_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void proxyPort_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void proxyPort2_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void proxyUsername_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void proxyUsername2_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void proxyPassword_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void proxyPassword2_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// Warns when the user leaves the tab with edits. The flag is reset on entry, so only
        /// changes made during this visit trigger the warning.
        /// </summary>
        private void tabSettings_Leave(object sender, EventArgs e)
        {
            if (Util.settingsChangedButNotSaved == true)
                MessageBox.Show("Warning: settings changed but not saved. Settings are only applied when saved.");
        }

        /// <summary>
        /// Resets the flag on entry, so edits made on an earlier visit or while the form was being
        /// filled do not trigger the warning on leave.
        /// </summary>
        private void tabSettings_Enter(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = false;
        }

        private void tabSelection_Leave(object sender, EventArgs e)
        {
            if (Util.settingsChangedButNotSaved)
                MessageBox.Show("Warning: settings changed but not saved. Settings are only applied when saved.");
        }

        /// <summary>
        /// Besides resetting the flag, it enables the locked-file box whenever shadow copies are
        /// available.
        /// </summary>
        private void tabSelection_Enter(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = false;

            if (volumeShadow.vssAvailable())
            {
                cbLocked.Enabled = true;
            }
        }

        /// <summary>
        /// Opens the file-type window for directory 1, bound to settingsGlobal.FileTypes[0]; LoadFT
        /// takes the directory number counted from 1. Util.ftWindowOpen allows only one such
        /// window, and while it is set a click just brings the open window to the front.
        /// </summary>
        private void buttonFt1_Click(object sender, EventArgs e)
        {
            if (!Util.ftWindowOpen)
            {
                Util.fileTypes = new FileTypes();
                Util.fileTypes.fts = settingsGlobal.FileTypes[0];
                Util.fileTypes.LoadFT(1);
                Util.fileTypes.Show();
                Util.ftWindowOpen = true;
            } 
            else
            {
                Util.fileTypes.BringToFront();
            }
        }

        /// <summary>
        /// Same as buttonFt1_Click for directory 2, using FileTypes[1].
        /// </summary>
        private void buttonFt2_Click(object sender, EventArgs e)
        {
            if (!Util.ftWindowOpen)
            {
                Util.fileTypes = new FileTypes();
                Util.fileTypes.fts = settingsGlobal.FileTypes[1];
                Util.fileTypes.LoadFT(2);
                Util.fileTypes.Show();
                Util.ftWindowOpen = true;
            }
            else
            {
                Util.fileTypes.BringToFront();
            }
        }

        /// <summary>
        /// Same as buttonFt1_Click for directory 3, using FileTypes[2].
        /// </summary>
        private void buttonFt3_Click(object sender, EventArgs e)
        {
            if (!Util.ftWindowOpen)
            {
                Util.fileTypes = new FileTypes();
                Util.fileTypes.fts = settingsGlobal.FileTypes[2];
                Util.fileTypes.LoadFT(3);
                Util.fileTypes.Show();
                Util.ftWindowOpen = true;
            }
            else
            {
                Util.fileTypes.BringToFront();
            }
        }

        /// <summary>
        /// Same as buttonFt1_Click for directory 4, using FileTypes[3].
        /// </summary>
        private void buttonFt4_Click(object sender, EventArgs e)
        {
            if (!Util.ftWindowOpen)
            {
                Util.fileTypes = new FileTypes();
                Util.fileTypes.fts = settingsGlobal.FileTypes[3];
                Util.fileTypes.LoadFT(4);
                Util.fileTypes.Show();
                Util.ftWindowOpen = true;
            }
            else
            {
                Util.fileTypes.BringToFront();
            }
        }

        /// <summary>
        /// Same as buttonFt1_Click for directory 5, using FileTypes[4].
        /// </summary>
        private void buttonFt5_Click(object sender, EventArgs e)
        {
            if (!Util.ftWindowOpen)
            {
                Util.fileTypes = new FileTypes();
                Util.fileTypes.fts = settingsGlobal.FileTypes[4];
                Util.fileTypes.LoadFT(5);
                Util.fileTypes.Show();
                Util.ftWindowOpen = true;
            }
            else
            {
               Util.fileTypes.BringToFront();
            }
        }

        /// <summary>
        /// Same as buttonFt1_Click for directory 6, using FileTypes[5].
        /// </summary>
        private void buttonFt6_Click(object sender, EventArgs e)
        {
            if (!Util.ftWindowOpen)
            {
                Util.fileTypes = new FileTypes();
                Util.fileTypes.fts = settingsGlobal.FileTypes[5];
                Util.fileTypes.LoadFT(6);
                Util.fileTypes.Show();
                Util.ftWindowOpen = true;
            }
            else
            {
                Util.fileTypes.BringToFront();
            }
        }

        /// <summary>
        /// Same as buttonFt1_Click for directory 7, using FileTypes[6].
        /// </summary>
        private void buttonFt7_Click(object sender, EventArgs e)
        {
            if (!Util.ftWindowOpen)
            {
                Util.fileTypes = new FileTypes();
                Util.fileTypes.fts = settingsGlobal.FileTypes[6];
                Util.fileTypes.LoadFT(7);
                Util.fileTypes.Show();
                Util.ftWindowOpen = true;
            }
            else
            {
                Util.fileTypes.BringToFront();
            }
        }

        /// <summary>
        /// Edits to the encryption key mark the settings as unsaved.
        /// </summary>
        private void textBoxEncryptionKey_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// Makes a new SSH key pair and writes its public key as one text line. With prompts it
        /// confirms each step and asks where to save; without prompts it writes to pubFilename. Key
        /// files and field locks are set before the save location is known, so cancelling the
        /// dialog still leaves the new key in place.
        /// </summary>
        private void saveSshKey(bool showPrompts, string pubFilename)
        {
            // With prompts, an existing key is replaced only after the user confirms.
            if (showPrompts && Util.KeyExists())
            {
                if (MessageBox.Show("Every key is unique, if you generate a new key you will need to add the new key to the destination server via the web interface. Are you sure you want to generate a new key? ", "", MessageBoxButtons.YesNo) == DialogResult.No) return;
            }


            // A non-bridged key needs server, user and agent ID. A bridged key needs only server
            // and agent ID, because the user box is cleared in bridged mode.
            if (!checkBoxBridged.Checked)
            {
                if ((textBoxServer.Text.Equals("")) || (textBoxUser.Text.Equals("")) || (textBoxAgentID.Text.Equals("")))
                {
                    MessageBox.Show("The following 3 fields must be filled in before a key can be generated: Server, User, AgentID");
                    return;
                }
                if (!textBoxServer.ReadOnly || !textBoxUser.ReadOnly || !textBoxAgentID.ReadOnly)
                {
                    if (showPrompts && (MessageBox.Show("If you generate a Key now, Server, User and AgentID will no longer be changeable, continue?", "", MessageBoxButtons.YesNo) == DialogResult.No)) return;
                }
            }
            else
            {
                if ((textBoxServer.Text.Equals("")) || (textBoxAgentID.Text.Equals("")))
                {
                    MessageBox.Show("The following 2 fields must be filled in before a key can be generated: Server, AgentID");
                    return;
                }
                if (!textBoxServer.ReadOnly || !textBoxUser.ReadOnly || !textBoxAgentID.ReadOnly)
                {
                    if (showPrompts && (MessageBox.Show("If you generate a Key now, Server and AgentID will no longer be changeable, continue?", "", MessageBoxButtons.YesNo) == DialogResult.No)) return;
                }
            }
            // From here the connection identity is locked: these boxes go read-only before the key
            // is made, and they supply the trailing part of the public key line below.
            textBoxServer.ReadOnly = true;
            textBoxServer2.ReadOnly = true;
            textBoxUser.ReadOnly = true;
            textBoxAgentID.ReadOnly = true;

            // DSS with 1024 bits. The private key is saved with a passphrase to Util.keyLoc and
            // the public key to Util.keyLocPub, replacing any earlier pair.
            SshHostKeyAlgorithm algorithm = SshHostKeyAlgorithm.DSS;
            int keyLength = 1024;

            SshPrivateKey key = SshPrivateKey.Generate(algorithm, keyLength);
            key.Save(Util.keyLoc, "<key-passphrase>");
            key.SavePublicKey(Util.keyLocPub);

            byte[] buffer = key.GetPublicKey();

            // Format it as a native format
            string alg;
            // Maps the algorithm to the SSH key type name placed at the start of the line; any
            // other algorithm throws.
            switch (algorithm)
            {
                case SshHostKeyAlgorithm.RSA:
                    alg = "ssh-rsa";
                    break;
                case SshHostKeyAlgorithm.DSS:
                    alg = "ssh-dss";
                    break;
                default:
                    throw new ApplicationException("Unsupported algorithm.");
            }

            // One line in the usual SSH public key form: type, base64 key, then
            // user::server@agentID. Example: user u1, server s1 and agent PC1 give "ssh-dss
            // <base64> u1::s1@PC1".
            string s = string.Format("{0} {1} " + textBoxUser.Text + "::" + textBoxServer.Text + "@" + textBoxAgentID.Text, alg, Convert.ToBase64String(buffer));

            if (showPrompts) MessageBox.Show("Key generated. Save the key to a location, then upload to the destination server via the web interface.");
            string saveFileName = "";
            if (showPrompts)
            {
                // Cancelling the dialog returns here, and the key files written above stay on
                // disk.
                if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
                saveFileName = saveFileDialog1.FileName;
            }
            else
            {
                saveFileName = pubFilename;
            }
            
            System.IO.TextWriter keywr = null;
            try
            {
                keywr = new System.IO.StreamWriter(saveFileName);
            }
            catch (Exception keywe)
            {
                MessageBox.Show("There was an error writing to file (" + saveFileName + "): " + keywe.Message);
                return;
            }

            // A failed write is reported, but the method still closes the file and goes on to the
            // copy and the tick.
            try
            {
                keywr.WriteLine(s);
            }
            catch (Exception keywe2)
            {
                MessageBox.Show("There was an error writing sshkey to file (" + saveFileName + "): " + keywe2.Message);
            }


            keywr.Close();

            // When a UNC share is set in the settings, the key file is also copied there under a
            // name that includes the agent ID, overwriting any earlier copy; a failure is only
            // logged.
            if (settingsGlobal.UNCPathCopyKey != null && !settingsGlobal.UNCPathCopyKey.Equals(""))
            {
                String copyKeyName = settingsGlobal.UNCPathCopyKey + "\\ValroViaKey-" + settingsGlobal.AgentId + ".txt";
                try
                {
                    System.IO.File.Copy(saveFileName, copyKeyName, true);
                }
                catch (Exception copye)
                {
                    Logger log = new Logger(listBoxLogOutput, lblProgress);
                    log.LogIt("Autosetup - Could not copy key to [" + copyKeyName + "] : " + copye.Message, Logger.LogOutput.Both);
                }
            }

            // Shows the tick in place of the cross and disables key generation.
            pictureBoxCross.Visible = false;
            pictureBoxTick.Visible = true;
            buttonKeyGen.Enabled = false;
        }

		/// <summary>
		/// Create SSH Key button; it generates a key with prompts and a save dialog.
		/// </summary>
		private void button1_Click_1(object sender, EventArgs e)
		{
            saveSshKey(true,null);
		}

        /// <summary>
        /// The customer ID boxes accept only digits and control keys such as Backspace.
        /// </summary>
        private void textBoxCustID_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsNumber(e.KeyChar) && !Char.IsControl(e.KeyChar))
                e.Handled = true;
        }
        private void textBoxCustID2_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsNumber(e.KeyChar) && !Char.IsControl(e.KeyChar))
                e.Handled = true;
        }

		/// <summary>
		/// Cancel on the selection tab; it does the same as buttonCancel_Click.
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
            SettingsToDisplay(settingsGlobal);
            Util.settingsChangedButNotSaved = false;
		}

		/// <summary>
		/// Save on the selection tab.
		/// </summary>
		private void button3_Click_1(object sender, EventArgs e)
		{
            SaveSettings(sender, e);
		}

        /// <summary>
        /// The transfer method can change only before setup is complete; afterwards this handler
        /// does nothing. Choosing file upload turns off bridged mode and the delta-only controls,
        /// and enables the key, password and user fields.
        /// </summary>
        private void radioButtonFileUpload_CheckedChanged(object sender, EventArgs e)
        {
            if (!Util.firstEverRun) return; 

            if (radioButtonFileUpload.Checked)
            {
                radioButtonDeltaBlocking.Checked = false;
                checkBoxBridged.Checked = false;

                labelCustID.Enabled = false;
                labelCustID2.Enabled = false;
                textBoxCustID.Enabled = false;
                textBoxCustID2.Enabled = false;
                labelEncryptionKey.Enabled = true;
                labelPassword.Enabled = true;

                textBoxEncryptionKey.Enabled = true;
                textBoxPassword.Enabled = true;

                checkBoxRestrict.Enabled = false;
                trackBarThrottle.Enabled = false;
                labelUser.Enabled = true;
                textBoxUser.Enabled = true;
            }
        }

        /// <summary>
        /// Choosing delta blocking enables key generation, bridged mode and bandwidth restriction.
        /// The customer ID fields are enabled only if bridged is ticked, and the throttle only if
        /// restriction is ticked.
        /// </summary>
        private void radioButtonDeltaBlocking_CheckedChanged(object sender, EventArgs e)
        {
            if (!Util.firstEverRun) return; 

            if (radioButtonDeltaBlocking.Checked)
            {
                radioButtonFileUpload.Checked = false;
                buttonKeyGen.Enabled = true;
                checkBoxBridged.Enabled = true;
                checkBoxRestrict.Enabled = true;
                if (checkBoxBridged.Checked)
                {
                    labelCustID.Enabled = true;
                    labelCustID2.Enabled = true;
                    textBoxCustID.Enabled = true;
                    textBoxCustID2.Enabled = true;
                }
                else
                {
                    labelCustID.Enabled = false;
                    labelCustID2.Enabled = false;
                    textBoxCustID.Enabled = false;
                    textBoxCustID2.Enabled = false;
                }

                if (checkBoxRestrict.Checked)
                {
                    trackBarThrottle.Enabled = true;
                }

                labelEncryptionKey.Enabled = false;
                textBoxEncryptionKey.Enabled = false;
            }
        }

        /// <summary>
        /// Bridged mode forces delta blocking, disables file upload and clears the user name;
        /// unticking it re-enables file upload and the credential fields. Unlike the radio
        /// handlers, this one also acts after first run.
        /// </summary>
        private void checkBoxBridged_CheckedChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
            if (checkBoxBridged.Checked)
            {
                labelCustID.Enabled = true;
                labelCustID2.Enabled = true;
                textBoxCustID.Enabled = true;
                textBoxCustID2.Enabled = true;
                radioButtonFileUpload.Enabled = false;
                radioButtonFileUpload.Checked = false;
                textBoxEncryptionKey.Enabled = false;
                textBoxPassword.Enabled = false;
                radioButtonDeltaBlocking.Checked = true;
                labelUser.Enabled = false;
                textBoxUser.Enabled = false;
                textBoxUser.Clear();
            }
            else
            {
                labelCustID.Enabled = false;
                labelCustID2.Enabled = false;
                textBoxCustID.Enabled = false;
                textBoxCustID2.Enabled = false;
                radioButtonFileUpload.Enabled = true;
                textBoxEncryptionKey.Enabled = true;
                textBoxPassword.Enabled = true;
                labelEncryptionKey.Enabled = true;
                labelPassword.Enabled = true;
                labelUser.Enabled = true;
                textBoxUser.Enabled = true;
            }
        }

        private void textBoxFrequency_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxServer_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }
        private void textBoxServer2_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxUser_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxEncryptionDir_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxGpgLocation_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// Shows the current value in the tooltip, for example "40 %", and marks the settings
        /// unsaved.
        /// </summary>
        private void trackBarThrottle_Scroll(object sender, EventArgs e)
        {
            ToolTipTrackBar.SetToolTip(trackBarThrottle, trackBarThrottle.Value.ToString() + " %" );
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxCustID_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        private void textBoxCustID2_TextChanged(object sender, EventArgs e)
        {
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// The throttle slider is usable only while bandwidth restriction is ticked.
        /// </summary>
        private void checkBoxRestrict_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxRestrict.Checked)
            {
                trackBarThrottle.Enabled = true;
            }
            else
            {
                trackBarThrottle.Enabled = false;
            }
            Util.settingsChangedButNotSaved = true;
        }

        /// <summary>
        /// Util.fullLog mirrors the box for this session only; the value is not written to the
        /// config.
        /// </summary>
        private void checkBoxFullLog_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxFullLog.Checked)
            {
                Util.fullLog = true;
            }
            else
            {
                Util.fullLog = false;
            }
        }

        /// <summary>
        /// Closes gaps in the seven directory boxes by moving each path, together with its
        /// file-type selection, up into an empty slot above it. Each pass walks from slot 7 up to
        /// slot 1, so a path can climb several slots in one pass, and seven passes cover any
        /// layout. Example: blank, blank, A, blank, B becomes A, B, blank... after two passes. It
        /// changes both the form and settingsGlobal.FileTypes.
        /// </summary>
        private void shuffleDirEntries()
        {
            for (int i = 0; i < 7; i++)
            {
                if ((textBoxDir6.Text == "") && (textBoxDir7.Text != ""))
                {
                    textBoxDir6.Text = textBoxDir7.Text;
                    settingsGlobal.FileTypes[5].Copy(settingsGlobal.FileTypes[6]);
                    textBoxDir7.Text = "";
                    settingsGlobal.FileTypes[6].blank();
                }

                if ((textBoxDir5.Text == "") && (textBoxDir6.Text != ""))
                {
                    textBoxDir5.Text = textBoxDir6.Text;
                    settingsGlobal.FileTypes[4].Copy(settingsGlobal.FileTypes[5]);
                    textBoxDir6.Text = "";
                    settingsGlobal.FileTypes[5].blank();
                }

                if ((textBoxDir4.Text == "") && (textBoxDir5.Text != ""))
                {
                    textBoxDir4.Text = textBoxDir5.Text;
                    settingsGlobal.FileTypes[3].Copy(settingsGlobal.FileTypes[4]);
                    textBoxDir5.Text = "";
                    settingsGlobal.FileTypes[4].blank();
                }

                if ((textBoxDir3.Text == "") && (textBoxDir4.Text != ""))
                {
                    textBoxDir3.Text = textBoxDir4.Text;
                    settingsGlobal.FileTypes[2].Copy(settingsGlobal.FileTypes[3]);
                    textBoxDir4.Text = "";
                    settingsGlobal.FileTypes[3].blank();
                }

                if ((textBoxDir2.Text == "") && (textBoxDir3.Text != ""))
                {
                    textBoxDir2.Text = textBoxDir3.Text;
                    settingsGlobal.FileTypes[1].Copy(settingsGlobal.FileTypes[2]);
                    textBoxDir3.Text = "";
                    settingsGlobal.FileTypes[2].blank();
                }

                if ((textBoxDir1.Text == "") && (textBoxDir2.Text != ""))
                {
                    textBoxDir1.Text = textBoxDir2.Text;
                    settingsGlobal.FileTypes[0].Copy(settingsGlobal.FileTypes[1]);
                    textBoxDir2.Text = "";
                    settingsGlobal.FileTypes[1].blank();

                }
            }
            // Every box left empty gets a blank selection, so a cleared directory does not keep
            // its old file types.
            if (textBoxDir1.Text == "") settingsGlobal.FileTypes[0].blank();
            if (textBoxDir2.Text == "") settingsGlobal.FileTypes[1].blank();
            if (textBoxDir3.Text == "") settingsGlobal.FileTypes[2].blank();
            if (textBoxDir4.Text == "") settingsGlobal.FileTypes[3].blank();
            if (textBoxDir5.Text == "") settingsGlobal.FileTypes[4].blank();
            if (textBoxDir6.Text == "") settingsGlobal.FileTypes[5].blank();
            if (textBoxDir7.Text == "") settingsGlobal.FileTypes[6].blank();
        }

        /// <summary>
        /// When focus leaves the box, this capitalizes the first letter, turns a bare drive such as
        /// c: into C:\, marks the settings unsaved and warns when Util.checkLocation rejects the
        /// path. Example: d:\data becomes D:\data. The path is kept even when the warning appears.
        /// </summary>
        private void textBoxDir1_Leave(object sender, EventArgs e)
        {
            if (textBoxDir1.Text.Length > 1)
            {
                textBoxDir1.Text = textBoxDir1.Text.Substring(0, 1).ToUpper() + textBoxDir1.Text.Substring(1);
            }

            Util.settingsChangedButNotSaved = true;

            // Runs after the capitalization, so c: becomes C: and then C:\.
            if (textBoxDir1.Text.Length == 2)
            {
                textBoxDir1.Text = textBoxDir1.Text + "\\";
            }

            if ((textBoxDir1.Text.Length > 0) && (!Util.checkLocation(textBoxDir1.Text)))
            {
                MessageBox.Show("The directory (" + textBoxDir1.Text + ") does not exist");
            }

        }

        /// <summary>
        /// Same steps as textBoxDir1_Leave, applied to directory box 2.
        /// </summary>
        private void textBoxDir2_Leave(object sender, EventArgs e)
        {
            if (textBoxDir2.Text.Length > 1)
            {
                textBoxDir2.Text = textBoxDir2.Text.Substring(0, 1).ToUpper() + textBoxDir2.Text.Substring(1);
            }

            Util.settingsChangedButNotSaved = true;

            if (textBoxDir2.Text.Length == 2)
            {
                textBoxDir2.Text = textBoxDir2.Text + "\\";
            }

            if ((textBoxDir2.Text.Length > 0) && (!Util.checkLocation(textBoxDir2.Text)))
            {
                MessageBox.Show("The directory (" + textBoxDir2.Text + ") does not exist");
            }
            
        }

        /// <summary>
        /// Same steps as textBoxDir1_Leave, applied to directory box 3.
        /// </summary>
        private void textBoxDir3_Leave(object sender, EventArgs e)
        {
            if (textBoxDir3.Text.Length > 1)
            {
                textBoxDir3.Text = textBoxDir3.Text.Substring(0, 1).ToUpper() + textBoxDir3.Text.Substring(1);
            }

            Util.settingsChangedButNotSaved = true;

            if (textBoxDir3.Text.Length == 2)
            {
                textBoxDir3.Text = textBoxDir3.Text + "\\";
            }

            if ((textBoxDir3.Text.Length > 0) && (!Util.checkLocation(textBoxDir3.Text)))
            {
                MessageBox.Show("The directory (" + textBoxDir3.Text + ") does not exist");
            }
        }

        /// <summary>
        /// Same steps as textBoxDir1_Leave, applied to directory box 4.
        /// </summary>
        private void textBoxDir4_Leave(object sender, EventArgs e)
        {
            if (textBoxDir4.Text.Length > 1)
            {
                textBoxDir4.Text = textBoxDir4.Text.Substring(0, 1).ToUpper() + textBoxDir4.Text.Substring(1);
            }

            Util.settingsChangedButNotSaved = true;

            if (textBoxDir4.Text.Length == 2)
            {
                textBoxDir4.Text = textBoxDir4.Text + "\\";
            }

            if ((textBoxDir4.Text.Length > 0) && (!Util.checkLocation(textBoxDir4.Text)))
            {
                MessageBox.Show("The directory (" + textBoxDir4.Text + ") does not exist");
            }
            
        }

        /// <summary>
        /// Same steps as textBoxDir1_Leave, applied to directory box 5.
        /// </summary>
        private void textBoxDir5_Leave(object sender, EventArgs e)
        {
            if (textBoxDir5.Text.Length > 1)
            {
                textBoxDir5.Text = textBoxDir5.Text.Substring(0, 1).ToUpper() + textBoxDir5.Text.Substring(1);
            }

            Util.settingsChangedButNotSaved = true;

            if (textBoxDir5.Text.Length == 2)
            {
                textBoxDir5.Text = textBoxDir5.Text + "\\";
            }

            if ((textBoxDir5.Text.Length > 0) && (!Util.checkLocation(textBoxDir5.Text)))
            {
                MessageBox.Show("The directory (" + textBoxDir5.Text + ") does not exist");
            }
            
        }

        /// <summary>
        /// Same steps as textBoxDir1_Leave, applied to directory box 6.
        /// </summary>
        private void textBoxDir6_Leave(object sender, EventArgs e)
        {
            if (textBoxDir6.Text.Length > 1)
            {
                textBoxDir6.Text = textBoxDir6.Text.Substring(0, 1).ToUpper() + textBoxDir6.Text.Substring(1);
            }

            Util.settingsChangedButNotSaved = true;

            if (textBoxDir6.Text.Length == 2)
            {
                textBoxDir6.Text = textBoxDir6.Text + "\\";
            }

            if ((textBoxDir6.Text.Length > 0) && (!Util.checkLocation(textBoxDir6.Text)))
            {
                MessageBox.Show("The directory (" + textBoxDir6.Text + ") does not exist");
            }

        }

        /// <summary>
        /// Same steps as textBoxDir1_Leave, applied to directory box 7.
        /// </summary>
        private void textBoxDir7_Leave(object sender, EventArgs e)
        {
            if (textBoxDir7.Text.Length > 1)
            {
                textBoxDir7.Text = textBoxDir7.Text.Substring(0, 1).ToUpper() + textBoxDir7.Text.Substring(1);
            }


            Util.settingsChangedButNotSaved = true;

            if (textBoxDir7.Text.Length == 2)
            {
                textBoxDir7.Text = textBoxDir7.Text + "\\";
            }

            if ((textBoxDir7.Text.Length > 0) && (!Util.checkLocation(textBoxDir7.Text)))
            {
                MessageBox.Show("The directory (" + textBoxDir7.Text + ") does not exist");
            }

        }
       
        /// <summary>
        /// Auto Setup button. On success the GUI is rebuilt from the new config and the unsaved
        /// flag is cleared.
        /// </summary>
        private void button1_Click_2(object sender, EventArgs e)
        {
            bool setupWorked = AutoSetup.ShowBox(settingsFileGlobal);
            this.Enabled = true;    // AutoSetup disposes itself when done, which under Mono leaves this form disabled
            if (setupWorked)
            {
                SetupGui();
                Util.settingsChangedButNotSaved = false;
            }
        }

        /// <summary>
        /// Reset button. When Reset.ShowBox confirms, it clears the registry value holding the
        /// current config name under the user's key, then shuts the agent down.
        /// </summary>
        private void reset_Click(object sender, EventArgs e)
        {
            if (Reset.ShowBox(settingsFileGlobal))
            {
                Registry.SetValue("HKEY_CURRENT_USER\\Software\\ValroVia\\ValroVia Agent", "CURRENTCONFIGNAME", "");
                TotalShutDown();
            }
        }

        /// <summary>
        /// Order matters: SetupGuiFromConfig sets settingsGlobal and firstEverRun, which
        /// SetupGuiFromLastRunFile and DumpSettingsToLog both read.
        /// </summary>
        private void SetupGui()
        {
            SetupGuiFromConfig();
            SetupGuiFromLastRunFile();
            DumpSettingsToLog();
        }

        /// <summary>
        /// Writes the settings in use to the log file only, with the passwords and encryption key
        /// masked. Each source directory is followed by its file-type flags and any extra
        /// extensions.
        /// </summary>
        private void DumpSettingsToLog()
        {
            Util.LogFileOnly(Logger.logFile, "[Settings] Server: " + settingsGlobal.getFtpServer);
            Util.LogFileOnly(Logger.logFile, "[Settings] User: " + settingsGlobal.FtpUser);
            Util.LogFileOnly(Logger.logFile, "[Settings] Password: *******");
            Util.LogFileOnly(Logger.logFile, "[Settings] GPG: " + Util.GpgLocation);
            Util.LogFileOnly(Logger.logFile, "[Settings] Encryption: *******");
            Util.LogFileOnly(Logger.logFile, "[Settings] Agent ID: " + settingsGlobal.AgentId);
            Util.LogFileOnly(Logger.logFile, "[Settings] Working Dir: " + Util.WorkingDir);
            Util.LogFileOnly(Logger.logFile, "[Settings] Frequency: " + settingsGlobal.Frequency);
            Util.LogFileOnly(Logger.logFile, "[Settings] Locked Files: " + settingsGlobal.LockedFiles.ToString());

            // FileTypes is read with the same index as the source directories, so slot n holds the
            // selection for directory n.
            for (int index = 0; index < settingsGlobal.SourceDirLength(); index++)
            {
                Util.LogFileOnly(Logger.logFile, "[Settings] Source(" + index.ToString() + "): " + settingsGlobal.GetSourceDir(index));

                if (settingsGlobal.FileTypes[index].officeDocuments) Util.LogFileOnly(Logger.logFile, "[Settings] Office Documents = YES");
                else Util.LogFileOnly(Logger.logFile, "[Settings] Office Documents = NO");
                if (settingsGlobal.FileTypes[index].accounting) Util.LogFileOnly(Logger.logFile, "[Settings] Accounting = YES");
                else Util.LogFileOnly(Logger.logFile, "[Settings] Accounting = NO");
                if (settingsGlobal.FileTypes[index].music) Util.LogFileOnly(Logger.logFile, "[Settings] Music = YES");
                else Util.LogFileOnly(Logger.logFile, "[Settings] Music = NO");
                if (settingsGlobal.FileTypes[index].pictures) Util.LogFileOnly(Logger.logFile, "[Settings] Pictures = YES");
                else Util.LogFileOnly(Logger.logFile, "[Settings] Pictures = NO");
                if (settingsGlobal.FileTypes[index].sourceCode) Util.LogFileOnly(Logger.logFile, "[Settings] Source Code = YES");
                else Util.LogFileOnly(Logger.logFile, "[Settings] Source Code = NO");
                if (settingsGlobal.FileTypes[index].compiledCode) Util.LogFileOnly(Logger.logFile, "[Settings] Compiled Code = YES");
                else Util.LogFileOnly(Logger.logFile, "[Settings] Compiled Code = NO");
                if (settingsGlobal.FileTypes[index].getAll()) Util.LogFileOnly(Logger.logFile, "[Settings] All Files = YES");
                else Util.LogFileOnly(Logger.logFile, "[Settings] All Files = NO");
                // definedInd counts the used entries of the defined extension array, and only
                // those are logged.
                if (settingsGlobal.FileTypes[index].definedInd > 0)
                {
                    for (int i = 0; i < settingsGlobal.FileTypes[index].definedInd; i++)
                    {
                        Util.LogFileOnly(Logger.logFile, "[Settings] Include Ext: (" + settingsGlobal.FileTypes[index].defined[i] + ")");
                    }
                }
            }
            
        }

        /// <summary>
        /// Clears every status label, reads the last-run record if its file exists, fills the
        /// labels from it and then shows how long until the next run.
        /// </summary>
        private void SetupGuiFromLastRunFile()
        {
            labelLastRun.Text = "";
            labelLastError.Text = "";
            labelStatusDir1.Text = "";
            labelStatusDir2.Text = "";
            labelStatusDir3.Text = "";
            labelStatusDir4.Text = "";
            labelStatusDir5.Text = "";
            labelStatusDir6.Text = "";
            labelStatusDir7.Text = "";
            labelStatusDir1b.Text = "";
            labelStatusDir2b.Text = "";
            labelStatusDir3b.Text = "";
            labelStatusDir4b.Text = "";
            labelStatusDir5b.Text = "";
            labelStatusDir6b.Text = "";
            labelStatusDir7b.Text = "";

            XmlSerializer reader = new XmlSerializer(lastRunGlobal.GetType());
            FileInfo lastRunInfo = new FileInfo(lastRunFile);

            StreamReader file = null;

            // we will get an exception if there is no previous config file
            try
            {
                // If the file cannot be opened, file stays null, deserialization is skipped and
                // the record already in lastRunGlobal is kept.
                file = new StreamReader(lastRunFile);
            }
            catch
            {

            }
            if ((file != null) && (lastRunInfo.Exists))
            {
                lastRunGlobal = (LastRun)reader.Deserialize(file);
                file.Close();
            }

            // resizeArrays runs even when nothing was read, before the record fills the fourteen
            // directory labels.
            lastRunGlobal.resizeArrays();

            lastRunGlobal.LastRunLabels(labelStatusDir1, labelStatusDir2, labelStatusDir3, labelStatusDir4, labelStatusDir5,
                labelStatusDir6, labelStatusDir7, labelStatusDir1b, labelStatusDir2b, labelStatusDir3b, labelStatusDir4b,
                labelStatusDir5b, labelStatusDir6b, labelStatusDir7b, labelLastRun, labelLastError);

            if (!Util.firstEverRun)
            {
                // work out how long until next run and display status
                if (lastRunInfo.Exists)
                {
                    // Minutes since the last-run file was written: days * 1440 + hours * 60 +
                    // minutes. Example: 1 day 2 h 5 min gives 1440 + 120 + 5 = 1565; with
                    // Frequency 1440 that leaves -125, shown as due now.
                    DateTime t = lastRunInfo.LastWriteTime;
                    DateTime now = DateTime.Now;
                    TimeSpan ts = now.Subtract(t);
                    int diff = 0;
                    diff += ts.Days * 24 * 60;
                    diff += ts.Hours * 60 + ts.Minutes;

                    int minutesLeft = settingsGlobal.Frequency - diff;
                    if (minutesLeft > 0)
                    {
                        labelStatus.Text = minutesLeft.ToString() + " minutes till next run.";
                    }
                    else
                    {
                        labelStatus.Text = "Process due to run now.";
                    }

                    // ToDisplay is called only when a last-run file exists.
                    lastRunGlobal.ToDisplay();
                }
                else
                {
                    labelStatus.Text = "Preparing for first run.";
                }
            }
            else
            {
                if (Util.firstEverRun) labelStatus.Text = "Setup not complete - go to Settings Tab and save configuration";
            }

        }

        /// <summary>
        /// Loads the config and sets up the form for either a first run or a normal run. If
        /// settingsGlobal is still null after LoadConfigFromFile, this is a first run and it gets a
        /// fresh Settings with defaults; otherwise the connection fields are locked and
        /// ConfigLocked can freeze the selection tab. It then restarts the run timer, makes sure
        /// the working folder exists and copies the settings into the controls.
        /// </summary>
        private void SetupGuiFromConfig()
        {
            // Version of the entry assembly followed by a fixed installer tag.
            lbVersion.Text = Assembly.GetEntryAssembly().GetName().Version.ToString() + "(MSI)";

            // The startup checkbox is forced on and hidden; on first run the Run registry entry is
            // written directly by addStartupEntry instead.
            cbStartup.Checked = true;
            cbStartup.Enabled = false;
            cbStartup.Visible = false;
            LoadConfigFromFile();

            if (settingsGlobal == null)
            {
                Util.firstEverRun = true;
            }
            else
            {
                Util.firstEverRun = false;
            }

            if (Util.firstEverRun)
            {
                settingsGlobal = new Settings();
                // some defaults
                settingsGlobal.FileTypes = new FileTypesSelection[Util.numDirs];
                // A first run registers the agent to start at logon for the current user.
                addStartupEntry(true);
                // Every directory slot starts with office documents selected and all other file
                // types off.
                for (int i = 0; i < settingsGlobal.FileTypes.Length; i++)
                {
                    settingsGlobal.FileTypes[i] = new FileTypesSelection();
                    settingsGlobal.FileTypes[i].officeDocuments = true;
                    settingsGlobal.FileTypes[i].pictures = false;
                    settingsGlobal.FileTypes[i].music = false;
                    settingsGlobal.FileTypes[i].accounting = false;
                    settingsGlobal.FileTypes[i].sourceCode = false;
                    settingsGlobal.FileTypes[i].compiledCode = false;
                    settingsGlobal.FileTypes[i].all = false;
                    settingsGlobal.FileTypes[i].definedInd = 0;
                    settingsGlobal.FileTypes[i].all = false;
                }
            }

            // A config read without file-type data gets blank selections with office documents
            // turned on for each of the Util.numDirs slots.
            if (!Util.firstEverRun && settingsGlobal.FileTypes == null)
            {
                settingsGlobal.FileTypes = new FileTypesSelection[Util.numDirs];
                for (int i = 0; i < settingsGlobal.FileTypes.Length; i++)
                {
                    settingsGlobal.FileTypes[i] = new FileTypesSelection();
                    settingsGlobal.FileTypes[i].blank();
                    settingsGlobal.FileTypes[i].officeDocuments = true;
                }
            }

            if (!Util.firstEverRun)
            {
                // After setup, the connection identity and credentials become read-only.
                textBoxServer.ReadOnly = true;
                textBoxServer2.ReadOnly = true;
                textBoxUser.ReadOnly = true;
                textBoxPassword.ReadOnly = true;
                textBoxAgentID.ReadOnly = true;
                textBoxEncryptionKey.ReadOnly = true;
                textBoxCustID.ReadOnly = true;
                textBoxCustID2.ReadOnly = true;


                // The tick or cross and the key button reflect whether a key file exists now.
                if (Util.KeyExists())
                {
                    pictureBoxCross.Visible = false;
                    pictureBoxTick.Visible = true;
                    buttonKeyGen.Enabled = false;
                }
                else
                {
                    pictureBoxCross.Visible = true;
                    pictureBoxTick.Visible = false;
                    buttonKeyGen.Enabled = true;
                }

                // ConfigLocked disables every directory box, folder button, file-type button, Save
                // and Cancel button, and key generation; otherwise all of them are enabled again.
                if (settingsGlobal.ConfigLocked)
                {
                                textBoxDir1.ReadOnly = true;
                    textBoxDir2.ReadOnly = true;
                    textBoxDir3.ReadOnly = true;
                    textBoxDir4.ReadOnly = true;
                    textBoxDir5.ReadOnly = true;
                    textBoxDir6.ReadOnly = true;
                    textBoxDir7.ReadOnly = true;
                    textBoxDir1.Enabled = false;
                    textBoxDir2.Enabled = false;
                    textBoxDir3.Enabled = false;
                    textBoxDir4.Enabled = false;
                    textBoxDir5.Enabled = false;
                    textBoxDir6.Enabled = false;
                    textBoxDir7.Enabled = false;
                    buttonDir1.Enabled = false;
                    buttonDir2.Enabled = false;
                    buttonDir3.Enabled = false;
                    buttonDir4.Enabled = false;
                    buttonDir5.Enabled = false;
                    buttonDir6.Enabled = false;
                    buttonDir7.Enabled = false;
                    buttonFt1.Enabled = false;
                    buttonFt2.Enabled = false;
                    buttonFt3.Enabled = false;
                    buttonFt4.Enabled = false;
                    buttonFt5.Enabled = false;
                    buttonFt6.Enabled = false;
                    buttonFt7.Enabled = false;
                    cancel2.Enabled = false;
                    buttonCancel.Enabled = false;
                    save2.Enabled = false;
                    buttonSave.Enabled = false;
                    buttonKeyGen.Enabled = false;
                    
                }
                else
                {
                    textBoxDir1.ReadOnly = false;
                    textBoxDir2.ReadOnly = false;
                    textBoxDir3.ReadOnly = false;
                    textBoxDir4.ReadOnly = false;
                    textBoxDir5.ReadOnly = false;
                    textBoxDir6.ReadOnly = false;
                    textBoxDir7.ReadOnly = false;
                    textBoxDir1.Enabled = true;
                    textBoxDir2.Enabled = true;
                    textBoxDir3.Enabled = true;
                    textBoxDir4.Enabled = true;
                    textBoxDir5.Enabled = true;
                    textBoxDir6.Enabled = true;
                    textBoxDir7.Enabled = true;
                    buttonDir1.Enabled = true;
                    buttonDir2.Enabled = true;
                    buttonDir3.Enabled = true;
                    buttonDir4.Enabled = true;
                    buttonDir5.Enabled = true;
                    buttonDir6.Enabled = true;
                    buttonDir7.Enabled = true;
                    buttonFt1.Enabled = true;
                    buttonFt2.Enabled = true;
                    buttonFt3.Enabled = true;
                    buttonFt4.Enabled = true;
                    buttonFt5.Enabled = true;
                    buttonFt6.Enabled = true;
                    buttonFt7.Enabled = true;
                    cancel2.Enabled = true;
                    buttonCancel.Enabled = true;
                    save2.Enabled = true;
                    buttonSave.Enabled = true;
                    buttonKeyGen.Enabled = true;

                }
            }
            // A first run hides the run controls, uses the exit-only tray menu, fills the agent ID
            // with the computer name, starts with proxies off, and defaults to Documents as the
            // first folder, 480 minutes and locked files on.
            if (Util.firstEverRun)
            {
                lbLogStatus.Text = "Setup not complete - go to Settings Tab and save configuration";
                labelStatus.Text = "Complete setup and Save settings";
                if (Util.KeyExists())
                {
                    pictureBoxCross.Visible = false;
                    pictureBoxTick.Visible = true;
                    buttonKeyGen.Enabled = false;
                }
                else
                {
                    pictureBoxCross.Visible = true;
                    pictureBoxTick.Visible = false;
                    buttonKeyGen.Enabled = true;
                }

                checkBoxClearLog.Visible = false;
                buttonStop.Visible = false;

                textBoxAgentID.Text = System.Windows.Forms.SystemInformation.ComputerName;
                notifyIcon1.ContextMenuStrip = contextMenuStrip2;
                buttonCompleteRun.Visible = false;

                buttonCancel.Visible = false;
                cancel2.Visible = false;

                checkBoxProxy.Enabled = true;
                checkBoxProxy2.Enabled = true;
                proxyType.Enabled = false;
                proxyType2.Enabled = false;
                proxyHost.Enabled = false;
                proxyPort.Enabled = false;
                proxyUsername.Enabled = false;
                proxyPassword.Enabled = false;
                labelProxyHost.Enabled = false;
                labelProxyType.Enabled = false;
                labelProxyUsername.Enabled = false;
                proxyHost2.Enabled = false;
                proxyPort2.Enabled = false;
                proxyUsername2.Enabled = false;
                proxyPassword2.Enabled = false;
                labelProxyHost2.Enabled = false;
                labelProxyType2.Enabled = false;
                labelProxyUsername2.Enabled = false;

                radioButtonDeltaBlocking.Enabled = true;
                labelCustID.Enabled = false;
                labelCustID2.Enabled = false;
                textBoxCustID.Enabled = false;
                textBoxCustID2.Enabled = false;
                trackBarThrottle.Enabled = false;
                radioButtonFileUpload.Enabled = true;
                labelEncryptionKey.Enabled = false;
                textBoxEncryptionKey.Enabled = false;
                checkBoxFullLog.Visible = false;

                 String currentDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                 textBoxDir1.Text = currentDir;
                 FileInfo appDir = new FileInfo( Application.ExecutablePath);
                 FileInfo gpgDirFull = new FileInfo(appDir.Directory.ToString());
                 DirectoryInfo binDir = new DirectoryInfo(gpgDirFull.Directory.ToString());

                textBoxFrequency.Text = "480";
                cbLocked.Checked = true;


            }
            else
            {
                lbLogStatus.Text = "Manually run the process";
                if (Util.KeyExists())
                {
                    pictureBoxCross.Visible = false;
                    pictureBoxTick.Visible = true;
                    buttonKeyGen.Enabled = false;
                }
                else
                {
                    pictureBoxCross.Visible = true;
                    pictureBoxTick.Visible = false;
                    buttonKeyGen.Enabled = true;
                }

                checkBoxClearLog.Visible = true;
                buttonStop.Visible = true;
                notifyIcon1.ContextMenuStrip = contextMenuStrip1;
                buttonCompleteRun.Visible = true;
                buttonCancel.Visible = true;
                cancel2.Visible = true;
                checkBoxFullLog.Visible = true;
            }

            // Any existing timer is stopped before a new one replaces it, so repeated SetupGui
            // calls do not leave two timers calling RunProcess. An interval of 120000 ms is two
            // minutes.
            if (!Util.firstEverRun && settingsGlobal.Frequency > 0)
            {
                if (runTimer != null) runTimer.Stop();
                runTimer = new System.Windows.Forms.Timer();
                runTimer.Tick += new EventHandler(RunProcess);
                runTimer.Interval = 120000;
                runTimer.Start();
            }
            if (!Util.firstEverRun)
            {
                Util.LogFileOnly(Logger.logFile, "Application started @ " + DateTime.Now.ToString());

                // If the folder cannot be created, the method returns before SettingsToDisplay, so
                // the controls keep their previous contents.
                DirectoryInfo d = new DirectoryInfo(Util.WorkingDir);
                if (!d.Exists)
                {
                    Logger log = new Logger(listBoxLogOutput, lblProgress);
                    log.LogIt("Creating encrypted work directory: " + Util.WorkingDir);
                    try
                    {
                        d.Create();
                    }
                    catch (Exception e2)
                    {
                        log.LogIt("ERROR: failed to create (" + Util.WorkingDir + ") " + e2.Message);
                        return;
                    }
                }
                
            }

            // Runs last, so the controls show settingsGlobal after all the defaults and fixes
            // above.
            if (!Util.firstEverRun) SettingsToDisplay(settingsGlobal);

        }

        /// <summary>
        /// Reads the newest matching config, or the fixed path, into settingsGlobal. If the file
        /// cannot be opened it returns, and settingsGlobal keeps its current value, which is null
        /// on a fresh start. After reading, it expands folder tokens in the source paths, fills an
        /// empty first directory with Documents and replaces a placeholder or empty agent ID with
        /// the computer name.
        /// </summary>
        private void LoadConfigFromFile()
        {
            //load settings 
            string fileName = Util.GetNewestFile(settingsFileDir, settingsFilePattern);
            if (fileName == null) fileName = settingsFileGlobal;

            XmlSerializer reader = new XmlSerializer(new Settings().GetType());
            StreamReader file = null;
            try
            {
                file = new StreamReader(fileName);
            }
            catch
            {
                return;
            }
            if (file != null)
            {
                settingsGlobal = (Settings)reader.Deserialize(file);
                file.Close();
            }
            settingsGlobal.resizeFileTypes();

            // convert our environment variables to the correct absolute directory
            for (int i = 0; i < settingsGlobal.SourceDir.Length; i++)
            {
                string test = settingsGlobal.SourceDir[i];
                // Each token is replaced by the current user's folder. Example:
                // MYDOCUMENTS\Reports becomes the Documents path followed by \Reports.
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("MYDOCUMENTS", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("DESKTOP", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("FAVOURITES", Environment.GetFolderPath(Environment.SpecialFolder.Favorites));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("BSCOMMONAPPDATA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("BSLOCALAPPDATA", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("BSAPPDATA", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("BSCOOKIES", Environment.GetFolderPath(Environment.SpecialFolder.Cookies));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("BSMYMUSIC", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("BSMYVIDEOS", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("USERPROFILE", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                settingsGlobal.SourceDir[i] = settingsGlobal.SourceDir[i].Replace("BSMYPICTURES", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            }
            // An empty first directory falls back to the user's Documents folder.
            if ((settingsGlobal.SourceDir[0] == null) || (settingsGlobal.SourceDir[0].Equals("")))
            {
                settingsGlobal.SourceDir[0] = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            // Both the AGENTID placeholder and an empty value count as unset.
            if ((settingsGlobal.AgentId == "AGENTID") || (settingsGlobal.AgentId == ""))
            {
                settingsGlobal.AgentId = System.Windows.Forms.SystemInformation.ComputerName;
            }
        }

        /// <summary>
        /// Wired to the hidden startup box; it adds or removes the Run entry to match the box.
        /// </summary>
        private void cbStartup_CheckedChanged(object sender, EventArgs e)
        {
            if (cbStartup.Checked)
            {
                addStartupEntry(true);
            }
            else
            {
                addStartupEntry(false);
            }
        }

        /// <summary>
        /// Writes or removes the agent's value under the current user's Run key; CreateSubKey opens
        /// the key if it already exists. DeleteValue with false does not throw when the value is
        /// missing.
        /// </summary>
        private void addStartupEntry(bool addkey)
        {
            RegistryKey reg = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
            if (addkey)
            {
                reg.SetValue("ValroViaAgent", Application.ExecutablePath);
            }
            else
            {
                reg.DeleteValue("ValroViaAgent", false);
            }
            reg.Close();
        }

        private bool checkStartupEntry()
        {
            RegistryKey reg = Registry.CurrentUser;
            string exist = reg.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true).GetValue("ValroViaAgent", "NONE").ToString();
            if (exist == "NONE")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the selected log line to the clipboard.
        /// </summary>
        private void toolStripMenuItemCopy_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Clipboard.SetText(listBoxLogOutput.SelectedItem.ToString());
        }

        /// <summary>
        /// Joins every log line with a line break after each one and puts the result on the
        /// clipboard.
        /// </summary>
        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var item in listBoxLogOutput.Items)
            {
                builder.Append(item.ToString());
                builder.Append(Environment.NewLine);
            }
            System.Windows.Forms.Clipboard.SetText(builder.ToString());
            
        }

        /// <summary>
        /// Exit item used by both tray menus and the extra Exit item; it runs the full shutdown.
        /// </summary>
        private void toolStripMenuExit_Click(object sender, EventArgs e)
        {
            TotalShutDown();
        }

        /// <summary>
        /// Start item on the tray menu; it starts a manual run.
        /// </summary>
        private void toolStripMenuItemStart_Click(object sender, EventArgs e)
        {
            RunThread();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that the tray icon, context menus and update controller were
            // created with, so they are released together with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Container passed to the components created with it, such as the tray icon and the menus,
        /// so that Dispose releases them in one call.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbLocked;
        private System.Windows.Forms.CheckBox cbStartup;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TrackBar trackBarThrottle;
        private System.Windows.Forms.PictureBox pictureBoxAnimated;
        private System.Windows.Forms.PictureBox pictureBoxStatic;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.CheckBox checkBoxClearLog;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.TextBox textBoxDir5;
        private System.Windows.Forms.TextBox textBoxDir4;
        private System.Windows.Forms.TextBox textBoxDir3;
        private System.Windows.Forms.TextBox textBoxDir2;
        private System.Windows.Forms.TextBox textBoxDir1;
        private System.Windows.Forms.CheckBox checkBoxBridged;
        private System.Windows.Forms.TextBox textBoxUser;
        private System.Windows.Forms.TextBox textBoxFrequency;
        private System.Windows.Forms.TextBox textBoxAgentID;
        private System.Windows.Forms.RadioButton radioButtonFileUpload;
        private System.Windows.Forms.RadioButton radioButtonDeltaBlocking;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox textBoxEncryptionKey;
        private System.Windows.Forms.Button btnAutoSetup;
        private System.Windows.Forms.Button reset;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button cancel2;
        private System.Windows.Forms.Button save2;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button buttonFt5;
        private System.Windows.Forms.Button buttonFt4;
        private System.Windows.Forms.Button buttonFt3;
        private System.Windows.Forms.Button buttonFt2;
        private System.Windows.Forms.Button buttonFt1;
        private System.Windows.Forms.Button buttonDir5;
        private System.Windows.Forms.Button buttonDir4;
        private System.Windows.Forms.Button buttonDir3;
        private System.Windows.Forms.Button buttonDir2;
        private System.Windows.Forms.Button buttonDir1;
        private System.Windows.Forms.CheckBox checkBoxRestrict;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelEncryptionKey;
        private System.Windows.Forms.PictureBox pictureBoxCross;
        private System.Windows.Forms.PictureBox pictureBoxTick;
        private System.Windows.Forms.Button buttonKeyGen;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelUser;
        private System.Windows.Forms.Label labelExit;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Label lbVersion;
        private System.Windows.Forms.CheckBox checkBoxFullLog;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Button buttonCompleteRun;
        private System.Windows.Forms.Label lbLogStatus;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelLastRun;
        private System.Windows.Forms.Label labelStatusDir5b;
        private System.Windows.Forms.Label labelStatusDir1;
        private System.Windows.Forms.Label labelStatusDir4b;
        private System.Windows.Forms.Label labelStatusDir2;
        private System.Windows.Forms.Label labelStatusDir3b;
        private System.Windows.Forms.Label labelStatusDir5;
        private System.Windows.Forms.Label labelStatusDir2b;
        private System.Windows.Forms.Label labelStatusDir3;
        private System.Windows.Forms.Label labelStatusDir1b;
        private System.Windows.Forms.Label labelStatusDir4;
        private System.Windows.Forms.Label labelLastError;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemStart;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuStop;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuExit;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripListCopy;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ProgressBar progressBarFtp;
        private System.Windows.Forms.ListBox listBoxLogOutput;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.TextBox textBox4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelProxyUsername;
        private System.Windows.Forms.CheckBox checkBoxProxy;
        private System.Windows.Forms.Label labelProxyHost;
        private System.Windows.Forms.Label labelProxyType;
        private System.Windows.Forms.TextBox proxyPassword;
        private System.Windows.Forms.TextBox proxyUsername;
        private System.Windows.Forms.ComboBox proxyType;
        private System.Windows.Forms.TextBox proxyPort;
        private System.Windows.Forms.TextBox proxyHost;
        private System.Windows.Forms.TextBox textBoxServer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelCustID;
        private System.Windows.Forms.TextBox textBoxCustID;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label labelProxyUsername2;
        private System.Windows.Forms.CheckBox checkBoxProxy2;
        private System.Windows.Forms.Label labelProxyHost2;
        private System.Windows.Forms.Label labelProxyType2;
        private System.Windows.Forms.TextBox proxyPassword2;
        private System.Windows.Forms.TextBox proxyUsername2;
        private System.Windows.Forms.ComboBox proxyType2;
        private System.Windows.Forms.TextBox proxyPort2;
        private System.Windows.Forms.TextBox proxyHost2;
        private System.Windows.Forms.TextBox textBoxServer2;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label labelCustID2;
        private System.Windows.Forms.TextBox textBoxCustID2;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TextBox textBox5;
        private System.Windows.Forms.TextBox textBox6;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.TextBox textBox7;
        private System.Windows.Forms.TextBox textBox8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.TextBox textBoxDir7;
        private System.Windows.Forms.TextBox textBoxDir6;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Button buttonFt7;
        private System.Windows.Forms.Button buttonFt6;
        private System.Windows.Forms.Button buttonDir7;
        private System.Windows.Forms.Button buttonDir6;
        private System.Windows.Forms.Label labelStatusDir7b;
        private System.Windows.Forms.Label labelStatusDir6b;
        private System.Windows.Forms.Label labelStatusDir7;
        private System.Windows.Forms.Label labelStatusDir6;

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCopy;
            System.Windows.Forms.ToolStripMenuItem copyAllToolStripMenuItem;
            System.Windows.Forms.TabPage tabPage1;
            System.Windows.Forms.TabPage tabSettings;
            System.Windows.Forms.TabPage tabSelection;
            System.Windows.Forms.TabPage tabPage3;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainForm));
            this.progressBarFtp = new System.Windows.Forms.ProgressBar();
            this.labelStop = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelStatusDir7b = new System.Windows.Forms.Label();
            this.labelStatusDir6b = new System.Windows.Forms.Label();
            this.labelStatusDir7 = new System.Windows.Forms.Label();
            this.labelStatusDir6 = new System.Windows.Forms.Label();
            this.labelLastRun = new System.Windows.Forms.Label();
            this.labelStatusDir5b = new System.Windows.Forms.Label();
            this.labelStatusDir1 = new System.Windows.Forms.Label();
            this.labelStatusDir4b = new System.Windows.Forms.Label();
            this.labelStatusDir2 = new System.Windows.Forms.Label();
            this.labelStatusDir3b = new System.Windows.Forms.Label();
            this.labelStatusDir5 = new System.Windows.Forms.Label();
            this.labelStatusDir2b = new System.Windows.Forms.Label();
            this.labelStatusDir3 = new System.Windows.Forms.Label();
            this.labelStatusDir1b = new System.Windows.Forms.Label();
            this.labelStatusDir4 = new System.Windows.Forms.Label();
            this.labelLastError = new System.Windows.Forms.Label();
            this.labelExit = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelProxyUsername = new System.Windows.Forms.Label();
            this.checkBoxProxy = new System.Windows.Forms.CheckBox();
            this.labelProxyHost = new System.Windows.Forms.Label();
            this.labelProxyType = new System.Windows.Forms.Label();
            this.proxyPassword = new System.Windows.Forms.TextBox();
            this.proxyUsername = new System.Windows.Forms.TextBox();
            this.proxyType = new System.Windows.Forms.ComboBox();
            this.proxyPort = new System.Windows.Forms.TextBox();
            this.proxyHost = new System.Windows.Forms.TextBox();
            this.textBoxServer = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.labelCustID = new System.Windows.Forms.Label();
            this.textBoxCustID = new System.Windows.Forms.TextBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label27 = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.labelProxyUsername2 = new System.Windows.Forms.Label();
            this.checkBoxProxy2 = new System.Windows.Forms.CheckBox();
            this.labelProxyHost2 = new System.Windows.Forms.Label();
            this.labelProxyType2 = new System.Windows.Forms.Label();
            this.proxyPassword2 = new System.Windows.Forms.TextBox();
            this.proxyUsername2 = new System.Windows.Forms.TextBox();
            this.proxyType2 = new System.Windows.Forms.ComboBox();
            this.proxyPort2 = new System.Windows.Forms.TextBox();
            this.proxyHost2 = new System.Windows.Forms.TextBox();
            this.textBoxServer2 = new System.Windows.Forms.TextBox();
            this.label32 = new System.Windows.Forms.Label();
            this.labelCustID2 = new System.Windows.Forms.Label();
            this.textBoxCustID2 = new System.Windows.Forms.TextBox();
            this.btnAutoSetup = new System.Windows.Forms.Button();
            this.reset = new System.Windows.Forms.Button();
            this.checkBoxBridged = new System.Windows.Forms.CheckBox();
            this.pictureBoxCross = new System.Windows.Forms.PictureBox();
            this.pictureBoxTick = new System.Windows.Forms.PictureBox();
            this.buttonKeyGen = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.labelUser = new System.Windows.Forms.Label();
            this.textBoxAgentID = new System.Windows.Forms.TextBox();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbStartup = new System.Windows.Forms.CheckBox();
            this.checkBoxRestrict = new System.Windows.Forms.CheckBox();
            this.trackBarThrottle = new System.Windows.Forms.TrackBar();
            this.radioButtonFileUpload = new System.Windows.Forms.RadioButton();
            this.radioButtonDeltaBlocking = new System.Windows.Forms.RadioButton();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxEncryptionKey = new System.Windows.Forms.TextBox();
            this.labelEncryptionKey = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.label31 = new System.Windows.Forms.Label();
            this.textBoxDir7 = new System.Windows.Forms.TextBox();
            this.textBoxDir6 = new System.Windows.Forms.TextBox();
            this.label33 = new System.Windows.Forms.Label();
            this.buttonFt7 = new System.Windows.Forms.Button();
            this.buttonFt6 = new System.Windows.Forms.Button();
            this.buttonDir7 = new System.Windows.Forms.Button();
            this.buttonDir6 = new System.Windows.Forms.Button();
            this.cbLocked = new System.Windows.Forms.CheckBox();
            this.cancel2 = new System.Windows.Forms.Button();
            this.save2 = new System.Windows.Forms.Button();
            this.label19 = new System.Windows.Forms.Label();
            this.textBoxFrequency = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxDir5 = new System.Windows.Forms.TextBox();
            this.textBoxDir4 = new System.Windows.Forms.TextBox();
            this.textBoxDir3 = new System.Windows.Forms.TextBox();
            this.textBoxDir2 = new System.Windows.Forms.TextBox();
            this.textBoxDir1 = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.buttonFt5 = new System.Windows.Forms.Button();
            this.buttonFt4 = new System.Windows.Forms.Button();
            this.buttonFt3 = new System.Windows.Forms.Button();
            this.buttonFt2 = new System.Windows.Forms.Button();
            this.buttonFt1 = new System.Windows.Forms.Button();
            this.buttonDir5 = new System.Windows.Forms.Button();
            this.buttonDir4 = new System.Windows.Forms.Button();
            this.buttonDir3 = new System.Windows.Forms.Button();
            this.buttonDir2 = new System.Windows.Forms.Button();
            this.buttonDir1 = new System.Windows.Forms.Button();
            this.listBoxLogOutput = new System.Windows.Forms.ListBox();
            this.contextMenuStripListCopy = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.lblProgress = new System.Windows.Forms.Label();
            this.lbVersion = new System.Windows.Forms.Label();
            this.checkBoxFullLog = new System.Windows.Forms.CheckBox();
            this.buttonStop = new System.Windows.Forms.Button();
            this.checkBoxClearLog = new System.Windows.Forms.CheckBox();
            this.buttonCompleteRun = new System.Windows.Forms.Button();
            this.lbLogStatus = new System.Windows.Forms.Label();
            this.pictureBoxStatic = new System.Windows.Forms.PictureBox();
            this.pictureBoxAnimated = new System.Windows.Forms.PictureBox();
            this.updateController1 = new Kjs.AppLife.Update.Controller.UpdateController(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemStart = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuStop = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.textBox4 = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.label25 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.textBox5 = new System.Windows.Forms.TextBox();
            this.textBox6 = new System.Windows.Forms.TextBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.textBox7 = new System.Windows.Forms.TextBox();
            this.textBox8 = new System.Windows.Forms.TextBox();
            toolStripMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            tabPage1 = new System.Windows.Forms.TabPage();
            tabSettings = new System.Windows.Forms.TabPage();
            tabSelection = new System.Windows.Forms.TabPage();
            tabPage3 = new System.Windows.Forms.TabPage();
            tabPage1.SuspendLayout();
            this.panel1.SuspendLayout();
            tabSettings.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCross)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTick)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarThrottle)).BeginInit();
            tabSelection.SuspendLayout();
            tabPage3.SuspendLayout();
            this.contextMenuStripListCopy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAnimated)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.contextMenuStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripMenuItemCopy
            // 
            toolStripMenuItemCopy.Name = "toolStripMenuItemCopy";
            toolStripMenuItemCopy.Size = new System.Drawing.Size(124, 22);
            toolStripMenuItemCopy.Text = "Copy";
            toolStripMenuItemCopy.Click += new System.EventHandler(this.toolStripMenuItemCopy_Click);
            // 
            // copyAllToolStripMenuItem
            // 
            copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            copyAllToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            copyAllToolStripMenuItem.Text = "Copy All";
            copyAllToolStripMenuItem.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // tabPage1
            // 
            tabPage1.BackColor = System.Drawing.Color.White;
            tabPage1.Controls.Add(this.progressBarFtp);
            tabPage1.Controls.Add(this.labelStop);
            tabPage1.Controls.Add(this.panel1);
            tabPage1.Controls.Add(this.labelLastError);
            tabPage1.Controls.Add(this.labelExit);
            tabPage1.Controls.Add(this.labelStatus);
            tabPage1.Cursor = System.Windows.Forms.Cursors.Default;
            tabPage1.Location = new System.Drawing.Point(8, 40);
            tabPage1.Margin = new System.Windows.Forms.Padding(6);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new System.Windows.Forms.Padding(6);
            tabPage1.Size = new System.Drawing.Size(1274, 803);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Status";
            // 
            // progressBarFtp
            // 
            this.progressBarFtp.Cursor = System.Windows.Forms.Cursors.Default;
            this.progressBarFtp.Location = new System.Drawing.Point(24, 91);
            this.progressBarFtp.Margin = new System.Windows.Forms.Padding(6);
            this.progressBarFtp.Name = "progressBarFtp";
            this.progressBarFtp.Size = new System.Drawing.Size(1224, 44);
            this.progressBarFtp.TabIndex = 34;
            // 
            // labelStop
            // 
            this.labelStop.AutoSize = true;
            this.labelStop.Location = new System.Drawing.Point(34, 836);
            this.labelStop.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStop.Name = "labelStop";
            this.labelStop.Size = new System.Drawing.Size(43, 26);
            this.labelStop.TabIndex = 33;
            this.labelStop.Text = "run";
            this.labelStop.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.labelStatusDir7b);
            this.panel1.Controls.Add(this.labelStatusDir6b);
            this.panel1.Controls.Add(this.labelStatusDir7);
            this.panel1.Controls.Add(this.labelStatusDir6);
            this.panel1.Controls.Add(this.labelLastRun);
            this.panel1.Controls.Add(this.labelStatusDir5b);
            this.panel1.Controls.Add(this.labelStatusDir1);
            this.panel1.Controls.Add(this.labelStatusDir4b);
            this.panel1.Controls.Add(this.labelStatusDir2);
            this.panel1.Controls.Add(this.labelStatusDir3b);
            this.panel1.Controls.Add(this.labelStatusDir5);
            this.panel1.Controls.Add(this.labelStatusDir2b);
            this.panel1.Controls.Add(this.labelStatusDir3);
            this.panel1.Controls.Add(this.labelStatusDir1b);
            this.panel1.Controls.Add(this.labelStatusDir4);
            this.panel1.Location = new System.Drawing.Point(18, 231);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1222, 563);
            this.panel1.TabIndex = 32;
            // 
            // labelStatusDir7b
            // 
            this.labelStatusDir7b.AutoSize = true;
            this.labelStatusDir7b.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir7b.Location = new System.Drawing.Point(24, 519);
            this.labelStatusDir7b.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir7b.Name = "labelStatusDir7b";
            this.labelStatusDir7b.Size = new System.Drawing.Size(167, 26);
            this.labelStatusDir7b.TabIndex = 35;
            this.labelStatusDir7b.Text = "Checking status";
            // 
            // labelStatusDir6b
            // 
            this.labelStatusDir6b.AutoSize = true;
            this.labelStatusDir6b.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir6b.Location = new System.Drawing.Point(24, 444);
            this.labelStatusDir6b.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir6b.Name = "labelStatusDir6b";
            this.labelStatusDir6b.Size = new System.Drawing.Size(167, 26);
            this.labelStatusDir6b.TabIndex = 34;
            this.labelStatusDir6b.Text = "Checking status";
            // 
            // labelStatusDir7
            // 
            this.labelStatusDir7.AutoSize = true;
            this.labelStatusDir7.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDir7.Location = new System.Drawing.Point(24, 494);
            this.labelStatusDir7.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir7.Name = "labelStatusDir7";
            this.labelStatusDir7.Size = new System.Drawing.Size(182, 26);
            this.labelStatusDir7.TabIndex = 32;
            this.labelStatusDir7.Text = "Checking status";
            // 
            // labelStatusDir6
            // 
            this.labelStatusDir6.AutoSize = true;
            this.labelStatusDir6.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDir6.Location = new System.Drawing.Point(24, 419);
            this.labelStatusDir6.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir6.Name = "labelStatusDir6";
            this.labelStatusDir6.Size = new System.Drawing.Size(182, 26);
            this.labelStatusDir6.TabIndex = 33;
            this.labelStatusDir6.Text = "Checking status";
            // 
            // labelLastRun
            // 
            this.labelLastRun.AutoSize = true;
            this.labelLastRun.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLastRun.Location = new System.Drawing.Point(24, 17);
            this.labelLastRun.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelLastRun.Name = "labelLastRun";
            this.labelLastRun.Size = new System.Drawing.Size(89, 26);
            this.labelLastRun.TabIndex = 24;
            this.labelLastRun.Text = "label21";
            // 
            // labelStatusDir5b
            // 
            this.labelStatusDir5b.AutoSize = true;
            this.labelStatusDir5b.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir5b.Location = new System.Drawing.Point(24, 369);
            this.labelStatusDir5b.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir5b.Name = "labelStatusDir5b";
            this.labelStatusDir5b.Size = new System.Drawing.Size(167, 26);
            this.labelStatusDir5b.TabIndex = 31;
            this.labelStatusDir5b.Text = "Checking status";
            // 
            // labelStatusDir1
            // 
            this.labelStatusDir1.AutoSize = true;
            this.labelStatusDir1.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDir1.Location = new System.Drawing.Point(24, 61);
            this.labelStatusDir1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir1.Name = "labelStatusDir1";
            this.labelStatusDir1.Size = new System.Drawing.Size(182, 26);
            this.labelStatusDir1.TabIndex = 14;
            this.labelStatusDir1.Text = "Checking status";
            // 
            // labelStatusDir4b
            // 
            this.labelStatusDir4b.AutoSize = true;
            this.labelStatusDir4b.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir4b.Location = new System.Drawing.Point(24, 294);
            this.labelStatusDir4b.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir4b.Name = "labelStatusDir4b";
            this.labelStatusDir4b.Size = new System.Drawing.Size(167, 26);
            this.labelStatusDir4b.TabIndex = 30;
            this.labelStatusDir4b.Text = "Checking status";
            // 
            // labelStatusDir2
            // 
            this.labelStatusDir2.AutoSize = true;
            this.labelStatusDir2.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDir2.Location = new System.Drawing.Point(24, 127);
            this.labelStatusDir2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir2.Name = "labelStatusDir2";
            this.labelStatusDir2.Size = new System.Drawing.Size(182, 26);
            this.labelStatusDir2.TabIndex = 16;
            this.labelStatusDir2.Text = "Checking status";
            // 
            // labelStatusDir3b
            // 
            this.labelStatusDir3b.AutoSize = true;
            this.labelStatusDir3b.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir3b.Location = new System.Drawing.Point(24, 223);
            this.labelStatusDir3b.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir3b.Name = "labelStatusDir3b";
            this.labelStatusDir3b.Size = new System.Drawing.Size(167, 26);
            this.labelStatusDir3b.TabIndex = 29;
            this.labelStatusDir3b.Text = "Checking status";
            // 
            // labelStatusDir5
            // 
            this.labelStatusDir5.AutoSize = true;
            this.labelStatusDir5.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDir5.Location = new System.Drawing.Point(24, 344);
            this.labelStatusDir5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir5.Name = "labelStatusDir5";
            this.labelStatusDir5.Size = new System.Drawing.Size(182, 26);
            this.labelStatusDir5.TabIndex = 17;
            this.labelStatusDir5.Text = "Checking status";
            // 
            // labelStatusDir2b
            // 
            this.labelStatusDir2b.AutoSize = true;
            this.labelStatusDir2b.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir2b.Location = new System.Drawing.Point(24, 152);
            this.labelStatusDir2b.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir2b.Name = "labelStatusDir2b";
            this.labelStatusDir2b.Size = new System.Drawing.Size(167, 26);
            this.labelStatusDir2b.TabIndex = 28;
            this.labelStatusDir2b.Text = "Checking status";
            // 
            // labelStatusDir3
            // 
            this.labelStatusDir3.AutoSize = true;
            this.labelStatusDir3.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDir3.Location = new System.Drawing.Point(24, 198);
            this.labelStatusDir3.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir3.Name = "labelStatusDir3";
            this.labelStatusDir3.Size = new System.Drawing.Size(182, 26);
            this.labelStatusDir3.TabIndex = 18;
            this.labelStatusDir3.Text = "Checking status";
            // 
            // labelStatusDir1b
            // 
            this.labelStatusDir1b.AutoSize = true;
            this.labelStatusDir1b.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir1b.Location = new System.Drawing.Point(24, 86);
            this.labelStatusDir1b.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir1b.Name = "labelStatusDir1b";
            this.labelStatusDir1b.Size = new System.Drawing.Size(167, 26);
            this.labelStatusDir1b.TabIndex = 27;
            this.labelStatusDir1b.Text = "Checking status";
            // 
            // labelStatusDir4
            // 
            this.labelStatusDir4.AutoSize = true;
            this.labelStatusDir4.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatusDir4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusDir4.Location = new System.Drawing.Point(24, 269);
            this.labelStatusDir4.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatusDir4.Name = "labelStatusDir4";
            this.labelStatusDir4.Size = new System.Drawing.Size(182, 26);
            this.labelStatusDir4.TabIndex = 19;
            this.labelStatusDir4.Text = "Checking status";
            // 
            // labelLastError
            // 
            this.labelLastError.AutoSize = true;
            this.labelLastError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLastError.ForeColor = System.Drawing.Color.Red;
            this.labelLastError.Location = new System.Drawing.Point(12, 172);
            this.labelLastError.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelLastError.Name = "labelLastError";
            this.labelLastError.Size = new System.Drawing.Size(110, 26);
            this.labelLastError.TabIndex = 26;
            this.labelLastError.Text = "LastError";
            // 
            // labelExit
            // 
            this.labelExit.AutoSize = true;
            this.labelExit.Location = new System.Drawing.Point(-6, 836);
            this.labelExit.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelExit.Name = "labelExit";
            this.labelExit.Size = new System.Drawing.Size(27, 26);
            this.labelExit.TabIndex = 25;
            this.labelExit.Text = "A";
            this.labelExit.Visible = false;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelStatus.Location = new System.Drawing.Point(12, 41);
            this.labelStatus.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(167, 26);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "Checking status";
            // 
            // tabSettings
            // 
            tabSettings.BackColor = System.Drawing.Color.White;
            tabSettings.Controls.Add(this.tabControl2);
            tabSettings.Controls.Add(this.btnAutoSetup);
            tabSettings.Controls.Add(this.reset);
            tabSettings.Controls.Add(this.checkBoxBridged);
            tabSettings.Controls.Add(this.pictureBoxCross);
            tabSettings.Controls.Add(this.pictureBoxTick);
            tabSettings.Controls.Add(this.buttonKeyGen);
            tabSettings.Controls.Add(this.buttonCancel);
            tabSettings.Controls.Add(this.buttonSave);
            tabSettings.Controls.Add(this.label5);
            tabSettings.Controls.Add(this.labelUser);
            tabSettings.Controls.Add(this.textBoxAgentID);
            tabSettings.Controls.Add(this.textBoxUser);
            tabSettings.Controls.Add(this.groupBox2);
            tabSettings.Location = new System.Drawing.Point(8, 40);
            tabSettings.Margin = new System.Windows.Forms.Padding(6);
            tabSettings.Name = "tabSettings";
            tabSettings.Padding = new System.Windows.Forms.Padding(6);
            tabSettings.Size = new System.Drawing.Size(1274, 803);
            tabSettings.TabIndex = 1;
            tabSettings.Text = "Connections";
            tabSettings.Enter += new System.EventHandler(this.tabSettings_Enter);
            tabSettings.Leave += new System.EventHandler(this.tabSettings_Leave);
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPage2);
            this.tabControl2.Controls.Add(this.tabPage4);
            this.tabControl2.Location = new System.Drawing.Point(22, 127);
            this.tabControl2.Margin = new System.Windows.Forms.Padding(6);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(1240, 311);
            this.tabControl2.TabIndex = 83;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Controls.Add(this.textBoxServer);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.labelCustID);
            this.tabPage2.Controls.Add(this.textBoxCustID);
            this.tabPage2.Location = new System.Drawing.Point(8, 40);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(6);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(6);
            this.tabPage2.Size = new System.Drawing.Size(1224, 263);
            this.tabPage2.TabIndex = 0;
            this.tabPage2.Text = "Primary Connection";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.labelProxyUsername);
            this.groupBox1.Controls.Add(this.checkBoxProxy);
            this.groupBox1.Controls.Add(this.labelProxyHost);
            this.groupBox1.Controls.Add(this.labelProxyType);
            this.groupBox1.Controls.Add(this.proxyPassword);
            this.groupBox1.Controls.Add(this.proxyUsername);
            this.groupBox1.Controls.Add(this.proxyType);
            this.groupBox1.Controls.Add(this.proxyPort);
            this.groupBox1.Controls.Add(this.proxyHost);
            this.groupBox1.Location = new System.Drawing.Point(12, 66);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(1200, 175);
            this.groupBox1.TabIndex = 88;
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Cursor = System.Windows.Forms.Cursors.Default;
            this.label2.Location = new System.Drawing.Point(994, 61);
            this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 26);
            this.label2.TabIndex = 82;
            this.label2.Text = "Port";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Cursor = System.Windows.Forms.Cursors.Default;
            this.label1.Location = new System.Drawing.Point(596, 125);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 26);
            this.label1.TabIndex = 81;
            this.label1.Text = "Password";
            // 
            // labelProxyUsername
            // 
            this.labelProxyUsername.AutoSize = true;
            this.labelProxyUsername.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelProxyUsername.Location = new System.Drawing.Point(20, 125);
            this.labelProxyUsername.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProxyUsername.Name = "labelProxyUsername";
            this.labelProxyUsername.Size = new System.Drawing.Size(113, 26);
            this.labelProxyUsername.TabIndex = 74;
            this.labelProxyUsername.Text = "Username";
            // 
            // checkBoxProxy
            // 
            this.checkBoxProxy.AutoSize = true;
            this.checkBoxProxy.Location = new System.Drawing.Point(20, 25);
            this.checkBoxProxy.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxProxy.Name = "checkBoxProxy";
            this.checkBoxProxy.Size = new System.Drawing.Size(371, 30);
            this.checkBoxProxy.TabIndex = 15;
            this.checkBoxProxy.Text = "Use Proxy for Internet Connection";
            this.checkBoxProxy.UseVisualStyleBackColor = true;
            this.checkBoxProxy.CheckedChanged += new System.EventHandler(this.checkBoxProxy_CheckedChanged);
            // 
            // labelProxyHost
            // 
            this.labelProxyHost.AutoSize = true;
            this.labelProxyHost.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelProxyHost.Location = new System.Drawing.Point(644, 69);
            this.labelProxyHost.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProxyHost.Name = "labelProxyHost";
            this.labelProxyHost.Size = new System.Drawing.Size(57, 26);
            this.labelProxyHost.TabIndex = 71;
            this.labelProxyHost.Text = "Host";
            // 
            // labelProxyType
            // 
            this.labelProxyType.AutoSize = true;
            this.labelProxyType.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelProxyType.Location = new System.Drawing.Point(20, 69);
            this.labelProxyType.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProxyType.Name = "labelProxyType";
            this.labelProxyType.Size = new System.Drawing.Size(59, 26);
            this.labelProxyType.TabIndex = 67;
            this.labelProxyType.Text = "Type";
            // 
            // proxyPassword
            // 
            this.proxyPassword.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyPassword.Location = new System.Drawing.Point(714, 117);
            this.proxyPassword.Margin = new System.Windows.Forms.Padding(6);
            this.proxyPassword.Name = "proxyPassword";
            this.proxyPassword.Size = new System.Drawing.Size(442, 32);
            this.proxyPassword.TabIndex = 20;
            this.proxyPassword.TextChanged += new System.EventHandler(this.proxyPassword_TextChanged);
            // 
            // proxyUsername
            // 
            this.proxyUsername.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyUsername.Location = new System.Drawing.Point(136, 117);
            this.proxyUsername.Margin = new System.Windows.Forms.Padding(6);
            this.proxyUsername.Name = "proxyUsername";
            this.proxyUsername.Size = new System.Drawing.Size(302, 32);
            this.proxyUsername.TabIndex = 19;
            this.proxyUsername.TextChanged += new System.EventHandler(this.proxyUsername_TextChanged);
            // 
            // proxyType
            // 
            this.proxyType.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyType.FormattingEnabled = true;
            this.proxyType.Items.AddRange(new object[] {
            "Internet Browser Settings",
            "HTTP-Connect",
            "Socks4",
            "Socks4A",
            "Socks5"});
            this.proxyType.Location = new System.Drawing.Point(136, 61);
            this.proxyType.Margin = new System.Windows.Forms.Padding(6);
            this.proxyType.Name = "proxyType";
            this.proxyType.Size = new System.Drawing.Size(302, 34);
            this.proxyType.TabIndex = 16;
            this.proxyType.SelectedIndexChanged += new System.EventHandler(this.proxyType_SelectedIndexChanged);
            // 
            // proxyPort
            // 
            this.proxyPort.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyPort.Location = new System.Drawing.Point(1058, 56);
            this.proxyPort.Margin = new System.Windows.Forms.Padding(6);
            this.proxyPort.Name = "proxyPort";
            this.proxyPort.Size = new System.Drawing.Size(98, 32);
            this.proxyPort.TabIndex = 18;
            this.proxyPort.TextChanged += new System.EventHandler(this.proxyPort_TextChanged);
            // 
            // proxyHost
            // 
            this.proxyHost.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyHost.Location = new System.Drawing.Point(714, 61);
            this.proxyHost.Margin = new System.Windows.Forms.Padding(6);
            this.proxyHost.Name = "proxyHost";
            this.proxyHost.Size = new System.Drawing.Size(192, 32);
            this.proxyHost.TabIndex = 17;
            this.proxyHost.TextChanged += new System.EventHandler(this.proxyHost_TextChanged);
            // 
            // textBoxServer
            // 
            this.textBoxServer.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxServer.Location = new System.Drawing.Point(114, 22);
            this.textBoxServer.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxServer.Name = "textBoxServer";
            this.textBoxServer.Size = new System.Drawing.Size(226, 32);
            this.textBoxServer.TabIndex = 84;
            this.textBoxServer.TextChanged += new System.EventHandler(this.textBoxServer_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Cursor = System.Windows.Forms.Cursors.Default;
            this.label3.Location = new System.Drawing.Point(26, 28);
            this.label3.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(76, 26);
            this.label3.TabIndex = 85;
            this.label3.Text = "Server";
            // 
            // labelCustID
            // 
            this.labelCustID.AutoSize = true;
            this.labelCustID.Location = new System.Drawing.Point(360, 28);
            this.labelCustID.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelCustID.Name = "labelCustID";
            this.labelCustID.Size = new System.Drawing.Size(52, 26);
            this.labelCustID.TabIndex = 87;
            this.labelCustID.Text = "Port";
            // 
            // textBoxCustID
            // 
            this.textBoxCustID.Location = new System.Drawing.Point(424, 22);
            this.textBoxCustID.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxCustID.Name = "textBoxCustID";
            this.textBoxCustID.Size = new System.Drawing.Size(96, 32);
            this.textBoxCustID.TabIndex = 86;
            this.textBoxCustID.TextChanged += new System.EventHandler(this.textBoxCustID_TextChanged);
            this.textBoxCustID.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxCustID_KeyPress);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.groupBox3);
            this.tabPage4.Controls.Add(this.textBoxServer2);
            this.tabPage4.Controls.Add(this.label32);
            this.tabPage4.Controls.Add(this.labelCustID2);
            this.tabPage4.Controls.Add(this.textBoxCustID2);
            this.tabPage4.Location = new System.Drawing.Point(8, 40);
            this.tabPage4.Margin = new System.Windows.Forms.Padding(6);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(6);
            this.tabPage4.Size = new System.Drawing.Size(1224, 263);
            this.tabPage4.TabIndex = 1;
            this.tabPage4.Text = "Secondary Connection";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label27);
            this.groupBox3.Controls.Add(this.label28);
            this.groupBox3.Controls.Add(this.labelProxyUsername2);
            this.groupBox3.Controls.Add(this.checkBoxProxy2);
            this.groupBox3.Controls.Add(this.labelProxyHost2);
            this.groupBox3.Controls.Add(this.labelProxyType2);
            this.groupBox3.Controls.Add(this.proxyPassword2);
            this.groupBox3.Controls.Add(this.proxyUsername2);
            this.groupBox3.Controls.Add(this.proxyType2);
            this.groupBox3.Controls.Add(this.proxyPort2);
            this.groupBox3.Controls.Add(this.proxyHost2);
            this.groupBox3.Location = new System.Drawing.Point(12, 66);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox3.Size = new System.Drawing.Size(1200, 175);
            this.groupBox3.TabIndex = 88;
            this.groupBox3.TabStop = false;
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Cursor = System.Windows.Forms.Cursors.Default;
            this.label27.Location = new System.Drawing.Point(994, 61);
            this.label27.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(52, 26);
            this.label27.TabIndex = 82;
            this.label27.Text = "Port";
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Cursor = System.Windows.Forms.Cursors.Default;
            this.label28.Location = new System.Drawing.Point(596, 125);
            this.label28.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(108, 26);
            this.label28.TabIndex = 81;
            this.label28.Text = "Password";
            // 
            // labelProxyUsername2
            // 
            this.labelProxyUsername2.AutoSize = true;
            this.labelProxyUsername2.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelProxyUsername2.Location = new System.Drawing.Point(20, 125);
            this.labelProxyUsername2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProxyUsername2.Name = "labelProxyUsername2";
            this.labelProxyUsername2.Size = new System.Drawing.Size(113, 26);
            this.labelProxyUsername2.TabIndex = 74;
            this.labelProxyUsername2.Text = "Username";
            // 
            // checkBoxProxy2
            // 
            this.checkBoxProxy2.AutoSize = true;
            this.checkBoxProxy2.Location = new System.Drawing.Point(20, 25);
            this.checkBoxProxy2.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxProxy2.Name = "checkBoxProxy2";
            this.checkBoxProxy2.Size = new System.Drawing.Size(371, 30);
            this.checkBoxProxy2.TabIndex = 15;
            this.checkBoxProxy2.Text = "Use Proxy for Internet Connection";
            this.checkBoxProxy2.UseVisualStyleBackColor = true;
            this.checkBoxProxy2.CheckedChanged += new System.EventHandler(this.checkBoxProxy2_CheckedChanged);
            // 
            // labelProxyHost2
            // 
            this.labelProxyHost2.AutoSize = true;
            this.labelProxyHost2.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelProxyHost2.Location = new System.Drawing.Point(644, 69);
            this.labelProxyHost2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProxyHost2.Name = "labelProxyHost2";
            this.labelProxyHost2.Size = new System.Drawing.Size(57, 26);
            this.labelProxyHost2.TabIndex = 71;
            this.labelProxyHost2.Text = "Host";
            // 
            // labelProxyType2
            // 
            this.labelProxyType2.AutoSize = true;
            this.labelProxyType2.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelProxyType2.Location = new System.Drawing.Point(20, 69);
            this.labelProxyType2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProxyType2.Name = "labelProxyType2";
            this.labelProxyType2.Size = new System.Drawing.Size(59, 26);
            this.labelProxyType2.TabIndex = 67;
            this.labelProxyType2.Text = "Type";
            // 
            // proxyPassword2
            // 
            this.proxyPassword2.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyPassword2.Location = new System.Drawing.Point(714, 117);
            this.proxyPassword2.Margin = new System.Windows.Forms.Padding(6);
            this.proxyPassword2.Name = "proxyPassword2";
            this.proxyPassword2.Size = new System.Drawing.Size(442, 32);
            this.proxyPassword2.TabIndex = 20;
            this.proxyPassword2.TextChanged += new System.EventHandler(this.proxyPassword2_TextChanged);
            // 
            // proxyUsername2
            // 
            this.proxyUsername2.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyUsername2.Location = new System.Drawing.Point(136, 117);
            this.proxyUsername2.Margin = new System.Windows.Forms.Padding(6);
            this.proxyUsername2.Name = "proxyUsername2";
            this.proxyUsername2.Size = new System.Drawing.Size(302, 32);
            this.proxyUsername2.TabIndex = 19;
            this.proxyUsername2.TextChanged += new System.EventHandler(this.proxyUsername2_TextChanged);
            // 
            // proxyType2
            // 
            this.proxyType2.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyType2.FormattingEnabled = true;
            this.proxyType2.Items.AddRange(new object[] {
            "Internet Browser Settings",
            "HTTP-Connect",
            "Socks4",
            "Socks4A",
            "Socks5"});
            this.proxyType2.Location = new System.Drawing.Point(136, 61);
            this.proxyType2.Margin = new System.Windows.Forms.Padding(6);
            this.proxyType2.Name = "proxyType2";
            this.proxyType2.Size = new System.Drawing.Size(302, 34);
            this.proxyType2.TabIndex = 16;
            this.proxyType2.SelectedIndexChanged += new System.EventHandler(this.proxyType2_SelectedIndexChanged);
            // 
            // proxyPort2
            // 
            this.proxyPort2.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyPort2.Location = new System.Drawing.Point(1058, 56);
            this.proxyPort2.Margin = new System.Windows.Forms.Padding(6);
            this.proxyPort2.Name = "proxyPort2";
            this.proxyPort2.Size = new System.Drawing.Size(98, 32);
            this.proxyPort2.TabIndex = 18;
            this.proxyPort2.TextChanged += new System.EventHandler(this.proxyPort2_TextChanged);
            // 
            // proxyHost2
            // 
            this.proxyHost2.Cursor = System.Windows.Forms.Cursors.Default;
            this.proxyHost2.Location = new System.Drawing.Point(714, 61);
            this.proxyHost2.Margin = new System.Windows.Forms.Padding(6);
            this.proxyHost2.Name = "proxyHost2";
            this.proxyHost2.Size = new System.Drawing.Size(192, 32);
            this.proxyHost2.TabIndex = 17;
            this.proxyHost2.TextChanged += new System.EventHandler(this.proxyHost2_TextChanged);
            // 
            // textBoxServer2
            // 
            this.textBoxServer2.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxServer2.Location = new System.Drawing.Point(114, 22);
            this.textBoxServer2.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxServer2.Name = "textBoxServer2";
            this.textBoxServer2.Size = new System.Drawing.Size(226, 32);
            this.textBoxServer2.TabIndex = 84;
            this.textBoxServer2.TextChanged += new System.EventHandler(this.textBoxServer2_TextChanged);
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.Cursor = System.Windows.Forms.Cursors.Default;
            this.label32.Location = new System.Drawing.Point(26, 28);
            this.label32.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(76, 26);
            this.label32.TabIndex = 85;
            this.label32.Text = "Server";
            // 
            // labelCustID2
            // 
            this.labelCustID2.AutoSize = true;
            this.labelCustID2.Location = new System.Drawing.Point(360, 28);
            this.labelCustID2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelCustID2.Name = "labelCustID2";
            this.labelCustID2.Size = new System.Drawing.Size(52, 26);
            this.labelCustID2.TabIndex = 87;
            this.labelCustID2.Text = "Port";
            // 
            // textBoxCustID2
            // 
            this.textBoxCustID2.Location = new System.Drawing.Point(424, 22);
            this.textBoxCustID2.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxCustID2.Name = "textBoxCustID2";
            this.textBoxCustID2.Size = new System.Drawing.Size(96, 32);
            this.textBoxCustID2.TabIndex = 86;
            this.textBoxCustID2.TextChanged += new System.EventHandler(this.textBoxCustID2_TextChanged);
            this.textBoxCustID2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxCustID2_KeyPress);
            // 
            // btnAutoSetup
            // 
            this.btnAutoSetup.Location = new System.Drawing.Point(950, 14);
            this.btnAutoSetup.Margin = new System.Windows.Forms.Padding(6);
            this.btnAutoSetup.Name = "btnAutoSetup";
            this.btnAutoSetup.Size = new System.Drawing.Size(150, 44);
            this.btnAutoSetup.TabIndex = 82;
            this.btnAutoSetup.Text = "&Auto Setup";
            this.btnAutoSetup.UseVisualStyleBackColor = true;
            this.btnAutoSetup.Click += new System.EventHandler(this.button1_Click_2);
            // 
            // reset
            // 
            this.reset.Location = new System.Drawing.Point(1112, 14);
            this.reset.Margin = new System.Windows.Forms.Padding(6);
            this.reset.Name = "reset";
            this.reset.Size = new System.Drawing.Size(150, 44);
            this.reset.TabIndex = 81;
            this.reset.Text = "&Reset";
            this.reset.UseVisualStyleBackColor = true;
            this.reset.Click += new System.EventHandler(this.reset_Click);
            // 
            // checkBoxBridged
            // 
            this.checkBoxBridged.AutoSize = true;
            this.checkBoxBridged.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxBridged.Location = new System.Drawing.Point(20, 19);
            this.checkBoxBridged.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxBridged.Name = "checkBoxBridged";
            this.checkBoxBridged.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxBridged.Size = new System.Drawing.Size(367, 30);
            this.checkBoxBridged.TabIndex = 11;
            this.checkBoxBridged.Text = "Connect to Onsite Backup Server";
            this.checkBoxBridged.UseVisualStyleBackColor = true;
            this.checkBoxBridged.CheckedChanged += new System.EventHandler(this.checkBoxBridged_CheckedChanged);
            // 
            // pictureBoxCross
            // 
            this.pictureBoxCross.Image = global::BackupAgent.Properties.Resources.cross;
            this.pictureBoxCross.Location = new System.Drawing.Point(756, 736);
            this.pictureBoxCross.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBoxCross.Name = "pictureBoxCross";
            this.pictureBoxCross.Size = new System.Drawing.Size(68, 58);
            this.pictureBoxCross.TabIndex = 80;
            this.pictureBoxCross.TabStop = false;
            // 
            // pictureBoxTick
            // 
            this.pictureBoxTick.Image = global::BackupAgent.Properties.Resources.tick;
            this.pictureBoxTick.InitialImage = null;
            this.pictureBoxTick.Location = new System.Drawing.Point(756, 736);
            this.pictureBoxTick.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBoxTick.Name = "pictureBoxTick";
            this.pictureBoxTick.Size = new System.Drawing.Size(68, 58);
            this.pictureBoxTick.TabIndex = 79;
            this.pictureBoxTick.TabStop = false;
            // 
            // buttonKeyGen
            // 
            this.buttonKeyGen.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonKeyGen.Location = new System.Drawing.Point(534, 744);
            this.buttonKeyGen.Margin = new System.Windows.Forms.Padding(6);
            this.buttonKeyGen.Name = "buttonKeyGen";
            this.buttonKeyGen.Size = new System.Drawing.Size(206, 44);
            this.buttonKeyGen.TabIndex = 9;
            this.buttonKeyGen.Text = "&Create SSH Key";
            this.buttonKeyGen.UseVisualStyleBackColor = true;
            this.buttonKeyGen.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonCancel.Location = new System.Drawing.Point(950, 744);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(150, 44);
            this.buttonCancel.TabIndex = 21;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonSave.Location = new System.Drawing.Point(1112, 744);
            this.buttonSave.Margin = new System.Windows.Forms.Padding(6);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(150, 44);
            this.buttonSave.TabIndex = 22;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.button26_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Cursor = System.Windows.Forms.Cursors.Default;
            this.label5.Location = new System.Drawing.Point(478, 23);
            this.label5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(97, 26);
            this.label5.TabIndex = 7;
            this.label5.Text = "Agent ID";
            // 
            // labelUser
            // 
            this.labelUser.AutoSize = true;
            this.labelUser.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelUser.Location = new System.Drawing.Point(518, 72);
            this.labelUser.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(58, 26);
            this.labelUser.TabIndex = 6;
            this.labelUser.Text = "User";
            // 
            // textBoxAgentID
            // 
            this.textBoxAgentID.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxAgentID.Location = new System.Drawing.Point(594, 16);
            this.textBoxAgentID.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxAgentID.Name = "textBoxAgentID";
            this.textBoxAgentID.ReadOnly = true;
            this.textBoxAgentID.Size = new System.Drawing.Size(226, 32);
            this.textBoxAgentID.TabIndex = 3;
            this.textBoxAgentID.TextChanged += new System.EventHandler(this.textBox3_TextChanged);
            this.textBoxAgentID.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox3_KeyPress);
            // 
            // textBoxUser
            // 
            this.textBoxUser.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxUser.Location = new System.Drawing.Point(594, 66);
            this.textBoxUser.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(226, 32);
            this.textBoxUser.TabIndex = 2;
            this.textBoxUser.TextChanged += new System.EventHandler(this.textBoxUser_TextChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cbStartup);
            this.groupBox2.Controls.Add(this.checkBoxRestrict);
            this.groupBox2.Controls.Add(this.trackBarThrottle);
            this.groupBox2.Controls.Add(this.radioButtonFileUpload);
            this.groupBox2.Controls.Add(this.radioButtonDeltaBlocking);
            this.groupBox2.Controls.Add(this.textBoxPassword);
            this.groupBox2.Controls.Add(this.labelPassword);
            this.groupBox2.Controls.Add(this.textBoxEncryptionKey);
            this.groupBox2.Controls.Add(this.labelEncryptionKey);
            this.groupBox2.Location = new System.Drawing.Point(22, 450);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox2.Size = new System.Drawing.Size(1240, 259);
            this.groupBox2.TabIndex = 78;
            this.groupBox2.TabStop = false;
            // 
            // cbStartup
            // 
            this.cbStartup.AutoSize = true;
            this.cbStartup.Location = new System.Drawing.Point(1032, 36);
            this.cbStartup.Margin = new System.Windows.Forms.Padding(6);
            this.cbStartup.Name = "cbStartup";
            this.cbStartup.Size = new System.Drawing.Size(190, 30);
            this.cbStartup.TabIndex = 82;
            this.cbStartup.Text = "Run on Startup";
            this.cbStartup.UseVisualStyleBackColor = true;
            this.cbStartup.CheckedChanged += new System.EventHandler(this.cbStartup_CheckedChanged);
            // 
            // checkBoxRestrict
            // 
            this.checkBoxRestrict.AutoSize = true;
            this.checkBoxRestrict.Location = new System.Drawing.Point(54, 98);
            this.checkBoxRestrict.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxRestrict.Name = "checkBoxRestrict";
            this.checkBoxRestrict.Size = new System.Drawing.Size(295, 30);
            this.checkBoxRestrict.TabIndex = 83;
            this.checkBoxRestrict.Text = "Restrict Bandwidth Usage";
            this.checkBoxRestrict.UseVisualStyleBackColor = true;
            this.checkBoxRestrict.CheckedChanged += new System.EventHandler(this.checkBoxRestrict_CheckedChanged);
            // 
            // trackBarThrottle
            // 
            this.trackBarThrottle.BackColor = System.Drawing.SystemColors.Window;
            this.trackBarThrottle.Location = new System.Drawing.Point(54, 142);
            this.trackBarThrottle.Margin = new System.Windows.Forms.Padding(6);
            this.trackBarThrottle.Maximum = 100;
            this.trackBarThrottle.Minimum = 10;
            this.trackBarThrottle.Name = "trackBarThrottle";
            this.trackBarThrottle.Size = new System.Drawing.Size(208, 90);
            this.trackBarThrottle.TabIndex = 10;
            this.trackBarThrottle.Value = 100;
            this.trackBarThrottle.Scroll += new System.EventHandler(this.trackBarThrottle_Scroll);
            // 
            // radioButtonFileUpload
            // 
            this.radioButtonFileUpload.AutoSize = true;
            this.radioButtonFileUpload.Location = new System.Drawing.Point(502, 36);
            this.radioButtonFileUpload.Margin = new System.Windows.Forms.Padding(6);
            this.radioButtonFileUpload.Name = "radioButtonFileUpload";
            this.radioButtonFileUpload.Size = new System.Drawing.Size(238, 30);
            this.radioButtonFileUpload.TabIndex = 12;
            this.radioButtonFileUpload.Text = "Personal Encryption";
            this.radioButtonFileUpload.UseVisualStyleBackColor = true;
            this.radioButtonFileUpload.CheckedChanged += new System.EventHandler(this.radioButtonFileUpload_CheckedChanged);
            // 
            // radioButtonDeltaBlocking
            // 
            this.radioButtonDeltaBlocking.AutoSize = true;
            this.radioButtonDeltaBlocking.Checked = true;
            this.radioButtonDeltaBlocking.Location = new System.Drawing.Point(22, 36);
            this.radioButtonDeltaBlocking.Margin = new System.Windows.Forms.Padding(6);
            this.radioButtonDeltaBlocking.Name = "radioButtonDeltaBlocking";
            this.radioButtonDeltaBlocking.Size = new System.Drawing.Size(279, 30);
            this.radioButtonDeltaBlocking.TabIndex = 8;
            this.radioButtonDeltaBlocking.TabStop = true;
            this.radioButtonDeltaBlocking.Text = "Optimised Data Transfer";
            this.radioButtonDeltaBlocking.UseVisualStyleBackColor = true;
            this.radioButtonDeltaBlocking.CheckedChanged += new System.EventHandler(this.radioButtonDeltaBlocking_CheckedChanged);
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxPassword.Location = new System.Drawing.Point(624, 144);
            this.textBoxPassword.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(226, 32);
            this.textBoxPassword.TabIndex = 13;
            this.textBoxPassword.Visible = false;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelPassword.Location = new System.Drawing.Point(506, 150);
            this.labelPassword.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(108, 26);
            this.labelPassword.TabIndex = 1;
            this.labelPassword.Text = "Password";
            this.labelPassword.Visible = false;
            // 
            // textBoxEncryptionKey
            // 
            this.textBoxEncryptionKey.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxEncryptionKey.Location = new System.Drawing.Point(624, 94);
            this.textBoxEncryptionKey.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxEncryptionKey.Name = "textBoxEncryptionKey";
            this.textBoxEncryptionKey.Size = new System.Drawing.Size(226, 32);
            this.textBoxEncryptionKey.TabIndex = 14;
            this.textBoxEncryptionKey.TextChanged += new System.EventHandler(this.textBoxEncryptionKey_TextChanged);
            this.textBoxEncryptionKey.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox4_KeyPress_1);
            // 
            // labelEncryptionKey
            // 
            this.labelEncryptionKey.AutoSize = true;
            this.labelEncryptionKey.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelEncryptionKey.Location = new System.Drawing.Point(456, 100);
            this.labelEncryptionKey.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelEncryptionKey.Name = "labelEncryptionKey";
            this.labelEncryptionKey.Size = new System.Drawing.Size(159, 26);
            this.labelEncryptionKey.TabIndex = 8;
            this.labelEncryptionKey.Text = "Encryption Key";
            // 
            // tabSelection
            // 
            tabSelection.BackColor = System.Drawing.Color.White;
            tabSelection.Controls.Add(this.label29);
            tabSelection.Controls.Add(this.label30);
            tabSelection.Controls.Add(this.label31);
            tabSelection.Controls.Add(this.textBoxDir7);
            tabSelection.Controls.Add(this.textBoxDir6);
            tabSelection.Controls.Add(this.label33);
            tabSelection.Controls.Add(this.buttonFt7);
            tabSelection.Controls.Add(this.buttonFt6);
            tabSelection.Controls.Add(this.buttonDir7);
            tabSelection.Controls.Add(this.buttonDir6);
            tabSelection.Controls.Add(this.cbLocked);
            tabSelection.Controls.Add(this.cancel2);
            tabSelection.Controls.Add(this.save2);
            tabSelection.Controls.Add(this.label19);
            tabSelection.Controls.Add(this.textBoxFrequency);
            tabSelection.Controls.Add(this.label18);
            tabSelection.Controls.Add(this.label17);
            tabSelection.Controls.Add(this.label16);
            tabSelection.Controls.Add(this.label15);
            tabSelection.Controls.Add(this.label14);
            tabSelection.Controls.Add(this.label13);
            tabSelection.Controls.Add(this.textBoxDir5);
            tabSelection.Controls.Add(this.textBoxDir4);
            tabSelection.Controls.Add(this.textBoxDir3);
            tabSelection.Controls.Add(this.textBoxDir2);
            tabSelection.Controls.Add(this.textBoxDir1);
            tabSelection.Controls.Add(this.label12);
            tabSelection.Controls.Add(this.label11);
            tabSelection.Controls.Add(this.label10);
            tabSelection.Controls.Add(this.label9);
            tabSelection.Controls.Add(this.label8);
            tabSelection.Controls.Add(this.buttonFt5);
            tabSelection.Controls.Add(this.buttonFt4);
            tabSelection.Controls.Add(this.buttonFt3);
            tabSelection.Controls.Add(this.buttonFt2);
            tabSelection.Controls.Add(this.buttonFt1);
            tabSelection.Controls.Add(this.buttonDir5);
            tabSelection.Controls.Add(this.buttonDir4);
            tabSelection.Controls.Add(this.buttonDir3);
            tabSelection.Controls.Add(this.buttonDir2);
            tabSelection.Controls.Add(this.buttonDir1);
            tabSelection.Location = new System.Drawing.Point(8, 40);
            tabSelection.Margin = new System.Windows.Forms.Padding(6);
            tabSelection.Name = "tabSelection";
            tabSelection.Padding = new System.Windows.Forms.Padding(6);
            tabSelection.Size = new System.Drawing.Size(1274, 803);
            tabSelection.TabIndex = 3;
            tabSelection.Text = "Backup Selection";
            tabSelection.Enter += new System.EventHandler(this.tabSelection_Enter);
            tabSelection.Leave += new System.EventHandler(this.tabSelection_Leave);
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Cursor = System.Windows.Forms.Cursors.Default;
            this.label29.Location = new System.Drawing.Point(961, 433);
            this.label29.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(211, 26);
            this.label29.TabIndex = 96;
            this.label29.Text = "File Types to Include";
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Cursor = System.Windows.Forms.Cursors.Default;
            this.label30.Location = new System.Drawing.Point(961, 375);
            this.label30.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(211, 26);
            this.label30.TabIndex = 95;
            this.label30.Text = "File Types to Include";
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Cursor = System.Windows.Forms.Cursors.Default;
            this.label31.Location = new System.Drawing.Point(13, 433);
            this.label31.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(99, 26);
            this.label31.TabIndex = 94;
            this.label31.Text = "Directory";
            // 
            // textBoxDir7
            // 
            this.textBoxDir7.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxDir7.Location = new System.Drawing.Point(123, 424);
            this.textBoxDir7.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxDir7.Name = "textBoxDir7";
            this.textBoxDir7.Size = new System.Drawing.Size(694, 32);
            this.textBoxDir7.TabIndex = 90;
            this.textBoxDir7.Leave += new System.EventHandler(this.textBoxDir7_Leave);
            // 
            // textBoxDir6
            // 
            this.textBoxDir6.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxDir6.Location = new System.Drawing.Point(123, 372);
            this.textBoxDir6.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxDir6.Name = "textBoxDir6";
            this.textBoxDir6.Size = new System.Drawing.Size(694, 32);
            this.textBoxDir6.TabIndex = 87;
            this.textBoxDir6.Leave += new System.EventHandler(this.textBoxDir6_Leave);
            // 
            // label33
            // 
            this.label33.AutoSize = true;
            this.label33.Cursor = System.Windows.Forms.Cursors.Default;
            this.label33.Location = new System.Drawing.Point(13, 377);
            this.label33.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size(99, 26);
            this.label33.TabIndex = 93;
            this.label33.Text = "Directory";
            // 
            // buttonFt7
            // 
            this.buttonFt7.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonFt7.Image = global::BackupAgent.Properties.Resources.folder_plus_icon;
            this.buttonFt7.Location = new System.Drawing.Point(1183, 424);
            this.buttonFt7.Margin = new System.Windows.Forms.Padding(6);
            this.buttonFt7.Name = "buttonFt7";
            this.buttonFt7.Size = new System.Drawing.Size(62, 42);
            this.buttonFt7.TabIndex = 92;
            this.buttonFt7.UseVisualStyleBackColor = true;
            this.buttonFt7.Click += new System.EventHandler(this.buttonFt7_Click);
            // 
            // buttonFt6
            // 
            this.buttonFt6.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonFt6.Image = global::BackupAgent.Properties.Resources.folder_plus_icon;
            this.buttonFt6.Location = new System.Drawing.Point(1183, 367);
            this.buttonFt6.Margin = new System.Windows.Forms.Padding(6);
            this.buttonFt6.Name = "buttonFt6";
            this.buttonFt6.Size = new System.Drawing.Size(62, 42);
            this.buttonFt6.TabIndex = 89;
            this.buttonFt6.UseVisualStyleBackColor = true;
            this.buttonFt6.Click += new System.EventHandler(this.buttonFt6_Click);
            // 
            // buttonDir7
            // 
            this.buttonDir7.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonDir7.Image = global::BackupAgent.Properties.Resources.folder_icon;
            this.buttonDir7.Location = new System.Drawing.Point(833, 424);
            this.buttonDir7.Margin = new System.Windows.Forms.Padding(6);
            this.buttonDir7.Name = "buttonDir7";
            this.buttonDir7.Size = new System.Drawing.Size(62, 42);
            this.buttonDir7.TabIndex = 91;
            this.buttonDir7.UseVisualStyleBackColor = true;
            this.buttonDir7.Click += new System.EventHandler(this.buttonDir7_Click);
            // 
            // buttonDir6
            // 
            this.buttonDir6.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonDir6.Image = global::BackupAgent.Properties.Resources.folder_icon;
            this.buttonDir6.Location = new System.Drawing.Point(833, 367);
            this.buttonDir6.Margin = new System.Windows.Forms.Padding(6);
            this.buttonDir6.Name = "buttonDir6";
            this.buttonDir6.Size = new System.Drawing.Size(62, 42);
            this.buttonDir6.TabIndex = 88;
            this.buttonDir6.UseVisualStyleBackColor = true;
            this.buttonDir6.Click += new System.EventHandler(this.buttonDir6_Click);
            // 
            // cbLocked
            // 
            this.cbLocked.AutoSize = true;
            this.cbLocked.Location = new System.Drawing.Point(12, 570);
            this.cbLocked.Margin = new System.Windows.Forms.Padding(6);
            this.cbLocked.Name = "cbLocked";
            this.cbLocked.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbLocked.Size = new System.Drawing.Size(245, 30);
            this.cbLocked.TabIndex = 86;
            this.cbLocked.Text = "Backup Locked Files";
            this.cbLocked.UseVisualStyleBackColor = true;
            // 
            // cancel2
            // 
            this.cancel2.Cursor = System.Windows.Forms.Cursors.Default;
            this.cancel2.Location = new System.Drawing.Point(950, 750);
            this.cancel2.Margin = new System.Windows.Forms.Padding(6);
            this.cancel2.Name = "cancel2";
            this.cancel2.Size = new System.Drawing.Size(150, 44);
            this.cancel2.TabIndex = 17;
            this.cancel2.Text = "Cancel";
            this.cancel2.UseVisualStyleBackColor = true;
            this.cancel2.Click += new System.EventHandler(this.button2_Click);
            // 
            // save2
            // 
            this.save2.Cursor = System.Windows.Forms.Cursors.Default;
            this.save2.Location = new System.Drawing.Point(1112, 750);
            this.save2.Margin = new System.Windows.Forms.Padding(6);
            this.save2.Name = "save2";
            this.save2.Size = new System.Drawing.Size(150, 44);
            this.save2.TabIndex = 18;
            this.save2.Text = "Save";
            this.save2.UseVisualStyleBackColor = true;
            this.save2.Click += new System.EventHandler(this.button3_Click_1);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Cursor = System.Windows.Forms.Cursors.Default;
            this.label19.Location = new System.Drawing.Point(12, 511);
            this.label19.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(260, 26);
            this.label19.TabIndex = 85;
            this.label19.Text = "Backup Frequency (mins)";
            // 
            // textBoxFrequency
            // 
            this.textBoxFrequency.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxFrequency.Location = new System.Drawing.Point(278, 505);
            this.textBoxFrequency.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxFrequency.Name = "textBoxFrequency";
            this.textBoxFrequency.Size = new System.Drawing.Size(176, 32);
            this.textBoxFrequency.TabIndex = 16;
            this.textBoxFrequency.Text = "480";
            this.textBoxFrequency.TextChanged += new System.EventHandler(this.textBoxFrequency_TextChanged);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Cursor = System.Windows.Forms.Cursors.Default;
            this.label18.Location = new System.Drawing.Point(960, 323);
            this.label18.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(211, 26);
            this.label18.TabIndex = 83;
            this.label18.Text = "File Types to Include";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Cursor = System.Windows.Forms.Cursors.Default;
            this.label17.Location = new System.Drawing.Point(960, 267);
            this.label17.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(211, 26);
            this.label17.TabIndex = 82;
            this.label17.Text = "File Types to Include";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Cursor = System.Windows.Forms.Cursors.Default;
            this.label16.Location = new System.Drawing.Point(960, 214);
            this.label16.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(211, 26);
            this.label16.TabIndex = 81;
            this.label16.Text = "File Types to Include";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Cursor = System.Windows.Forms.Cursors.Default;
            this.label15.Location = new System.Drawing.Point(960, 159);
            this.label15.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(211, 26);
            this.label15.TabIndex = 80;
            this.label15.Text = "File Types to Include";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Cursor = System.Windows.Forms.Cursors.Default;
            this.label14.Location = new System.Drawing.Point(960, 108);
            this.label14.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(211, 26);
            this.label14.TabIndex = 78;
            this.label14.Text = "File Types to Include";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Cursor = System.Windows.Forms.Cursors.Default;
            this.label13.Location = new System.Drawing.Point(12, 323);
            this.label13.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(99, 26);
            this.label13.TabIndex = 75;
            this.label13.Text = "Directory";
            // 
            // textBoxDir5
            // 
            this.textBoxDir5.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxDir5.Location = new System.Drawing.Point(122, 314);
            this.textBoxDir5.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxDir5.Name = "textBoxDir5";
            this.textBoxDir5.Size = new System.Drawing.Size(694, 32);
            this.textBoxDir5.TabIndex = 13;
            this.textBoxDir5.Leave += new System.EventHandler(this.textBoxDir5_Leave);
            // 
            // textBoxDir4
            // 
            this.textBoxDir4.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxDir4.Location = new System.Drawing.Point(122, 264);
            this.textBoxDir4.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxDir4.Name = "textBoxDir4";
            this.textBoxDir4.Size = new System.Drawing.Size(694, 32);
            this.textBoxDir4.TabIndex = 10;
            this.textBoxDir4.Leave += new System.EventHandler(this.textBoxDir4_Leave);
            // 
            // textBoxDir3
            // 
            this.textBoxDir3.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxDir3.Location = new System.Drawing.Point(122, 209);
            this.textBoxDir3.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxDir3.Name = "textBoxDir3";
            this.textBoxDir3.Size = new System.Drawing.Size(694, 32);
            this.textBoxDir3.TabIndex = 7;
            this.textBoxDir3.Leave += new System.EventHandler(this.textBoxDir3_Leave);
            // 
            // textBoxDir2
            // 
            this.textBoxDir2.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxDir2.Location = new System.Drawing.Point(122, 156);
            this.textBoxDir2.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxDir2.Name = "textBoxDir2";
            this.textBoxDir2.Size = new System.Drawing.Size(694, 32);
            this.textBoxDir2.TabIndex = 4;
            this.textBoxDir2.Leave += new System.EventHandler(this.textBoxDir2_Leave);
            // 
            // textBoxDir1
            // 
            this.textBoxDir1.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxDir1.Location = new System.Drawing.Point(122, 102);
            this.textBoxDir1.Margin = new System.Windows.Forms.Padding(6);
            this.textBoxDir1.Name = "textBoxDir1";
            this.textBoxDir1.Size = new System.Drawing.Size(694, 32);
            this.textBoxDir1.TabIndex = 1;
            this.textBoxDir1.Leave += new System.EventHandler(this.textBoxDir1_Leave);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Cursor = System.Windows.Forms.Cursors.Default;
            this.label12.Location = new System.Drawing.Point(12, 269);
            this.label12.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(99, 26);
            this.label12.TabIndex = 69;
            this.label12.Text = "Directory";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Cursor = System.Windows.Forms.Cursors.Default;
            this.label11.Location = new System.Drawing.Point(12, 216);
            this.label11.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(99, 26);
            this.label11.TabIndex = 67;
            this.label11.Text = "Directory";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Cursor = System.Windows.Forms.Cursors.Default;
            this.label10.Location = new System.Drawing.Point(12, 161);
            this.label10.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(99, 26);
            this.label10.TabIndex = 66;
            this.label10.Text = "Directory";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Cursor = System.Windows.Forms.Cursors.Default;
            this.label9.Location = new System.Drawing.Point(12, 108);
            this.label9.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(99, 26);
            this.label9.TabIndex = 63;
            this.label9.Text = "Directory";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Cursor = System.Windows.Forms.Cursors.Default;
            this.label8.Location = new System.Drawing.Point(12, 41);
            this.label8.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(413, 26);
            this.label8.TabIndex = 62;
            this.label8.Text = "Select directories and file types to backup";
            // 
            // buttonFt5
            // 
            this.buttonFt5.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonFt5.Image = global::BackupAgent.Properties.Resources.folder_plus_icon;
            this.buttonFt5.Location = new System.Drawing.Point(1182, 314);
            this.buttonFt5.Margin = new System.Windows.Forms.Padding(6);
            this.buttonFt5.Name = "buttonFt5";
            this.buttonFt5.Size = new System.Drawing.Size(62, 42);
            this.buttonFt5.TabIndex = 15;
            this.buttonFt5.UseVisualStyleBackColor = true;
            this.buttonFt5.Click += new System.EventHandler(this.buttonFt5_Click);
            // 
            // buttonFt4
            // 
            this.buttonFt4.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonFt4.Image = global::BackupAgent.Properties.Resources.folder_plus_icon;
            this.buttonFt4.Location = new System.Drawing.Point(1182, 259);
            this.buttonFt4.Margin = new System.Windows.Forms.Padding(6);
            this.buttonFt4.Name = "buttonFt4";
            this.buttonFt4.Size = new System.Drawing.Size(62, 42);
            this.buttonFt4.TabIndex = 12;
            this.buttonFt4.UseVisualStyleBackColor = true;
            this.buttonFt4.Click += new System.EventHandler(this.buttonFt4_Click);
            // 
            // buttonFt3
            // 
            this.buttonFt3.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonFt3.Image = global::BackupAgent.Properties.Resources.folder_plus_icon;
            this.buttonFt3.Location = new System.Drawing.Point(1182, 206);
            this.buttonFt3.Margin = new System.Windows.Forms.Padding(6);
            this.buttonFt3.Name = "buttonFt3";
            this.buttonFt3.Size = new System.Drawing.Size(62, 42);
            this.buttonFt3.TabIndex = 9;
            this.buttonFt3.UseVisualStyleBackColor = true;
            this.buttonFt3.Click += new System.EventHandler(this.buttonFt3_Click);
            // 
            // buttonFt2
            // 
            this.buttonFt2.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonFt2.Image = global::BackupAgent.Properties.Resources.folder_plus_icon;
            this.buttonFt2.Location = new System.Drawing.Point(1182, 152);
            this.buttonFt2.Margin = new System.Windows.Forms.Padding(6);
            this.buttonFt2.Name = "buttonFt2";
            this.buttonFt2.Size = new System.Drawing.Size(62, 42);
            this.buttonFt2.TabIndex = 6;
            this.buttonFt2.UseVisualStyleBackColor = true;
            this.buttonFt2.Click += new System.EventHandler(this.buttonFt2_Click);
            // 
            // buttonFt1
            // 
            this.buttonFt1.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonFt1.Image = global::BackupAgent.Properties.Resources.folder_plus_icon;
            this.buttonFt1.Location = new System.Drawing.Point(1182, 98);
            this.buttonFt1.Margin = new System.Windows.Forms.Padding(6);
            this.buttonFt1.Name = "buttonFt1";
            this.buttonFt1.Size = new System.Drawing.Size(62, 42);
            this.buttonFt1.TabIndex = 3;
            this.buttonFt1.UseVisualStyleBackColor = true;
            this.buttonFt1.Click += new System.EventHandler(this.buttonFt1_Click);
            // 
            // buttonDir5
            // 
            this.buttonDir5.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonDir5.Image = global::BackupAgent.Properties.Resources.folder_icon;
            this.buttonDir5.Location = new System.Drawing.Point(832, 314);
            this.buttonDir5.Margin = new System.Windows.Forms.Padding(6);
            this.buttonDir5.Name = "buttonDir5";
            this.buttonDir5.Size = new System.Drawing.Size(62, 42);
            this.buttonDir5.TabIndex = 14;
            this.buttonDir5.UseVisualStyleBackColor = true;
            this.buttonDir5.Click += new System.EventHandler(this.buttonDir5_Click);
            // 
            // buttonDir4
            // 
            this.buttonDir4.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonDir4.Image = global::BackupAgent.Properties.Resources.folder_icon;
            this.buttonDir4.Location = new System.Drawing.Point(832, 259);
            this.buttonDir4.Margin = new System.Windows.Forms.Padding(6);
            this.buttonDir4.Name = "buttonDir4";
            this.buttonDir4.Size = new System.Drawing.Size(62, 42);
            this.buttonDir4.TabIndex = 11;
            this.buttonDir4.UseVisualStyleBackColor = true;
            this.buttonDir4.Click += new System.EventHandler(this.buttonDir4_Click);
            // 
            // buttonDir3
            // 
            this.buttonDir3.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonDir3.Image = global::BackupAgent.Properties.Resources.folder_icon;
            this.buttonDir3.Location = new System.Drawing.Point(832, 206);
            this.buttonDir3.Margin = new System.Windows.Forms.Padding(6);
            this.buttonDir3.Name = "buttonDir3";
            this.buttonDir3.Size = new System.Drawing.Size(62, 42);
            this.buttonDir3.TabIndex = 8;
            this.buttonDir3.UseVisualStyleBackColor = true;
            this.buttonDir3.Click += new System.EventHandler(this.buttonDir3_Click);
            // 
            // buttonDir2
            // 
            this.buttonDir2.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonDir2.Image = global::BackupAgent.Properties.Resources.folder_icon;
            this.buttonDir2.Location = new System.Drawing.Point(832, 152);
            this.buttonDir2.Margin = new System.Windows.Forms.Padding(6);
            this.buttonDir2.Name = "buttonDir2";
            this.buttonDir2.Size = new System.Drawing.Size(62, 42);
            this.buttonDir2.TabIndex = 5;
            this.buttonDir2.UseVisualStyleBackColor = true;
            this.buttonDir2.Click += new System.EventHandler(this.buttonDir2_Click);
            // 
            // buttonDir1
            // 
            this.buttonDir1.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonDir1.Image = global::BackupAgent.Properties.Resources.folder_icon;
            this.buttonDir1.Location = new System.Drawing.Point(832, 98);
            this.buttonDir1.Margin = new System.Windows.Forms.Padding(6);
            this.buttonDir1.Name = "buttonDir1";
            this.buttonDir1.Size = new System.Drawing.Size(62, 42);
            this.buttonDir1.TabIndex = 2;
            this.buttonDir1.UseVisualStyleBackColor = true;
            this.buttonDir1.Click += new System.EventHandler(this.buttonDir1_Click);
            // 
            // tabPage3
            // 
            tabPage3.BackColor = System.Drawing.Color.White;
            tabPage3.Controls.Add(this.listBoxLogOutput);
            tabPage3.Controls.Add(this.lblProgress);
            tabPage3.Controls.Add(this.lbVersion);
            tabPage3.Controls.Add(this.checkBoxFullLog);
            tabPage3.Controls.Add(this.buttonStop);
            tabPage3.Controls.Add(this.checkBoxClearLog);
            tabPage3.Controls.Add(this.buttonCompleteRun);
            tabPage3.Controls.Add(this.lbLogStatus);
            tabPage3.Controls.Add(this.pictureBoxStatic);
            tabPage3.Controls.Add(this.pictureBoxAnimated);
            tabPage3.Cursor = System.Windows.Forms.Cursors.Default;
            tabPage3.Location = new System.Drawing.Point(8, 40);
            tabPage3.Margin = new System.Windows.Forms.Padding(6);
            tabPage3.Name = "tabPage3";
            tabPage3.Size = new System.Drawing.Size(1274, 803);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "Backup Logs";
            // 
            // listBoxLogOutput
            // 
            this.listBoxLogOutput.ContextMenuStrip = this.contextMenuStripListCopy;
            this.listBoxLogOutput.Cursor = System.Windows.Forms.Cursors.Default;
            this.listBoxLogOutput.FormattingEnabled = true;
            this.listBoxLogOutput.HorizontalScrollbar = true;
            this.listBoxLogOutput.ItemHeight = 26;
            this.listBoxLogOutput.Location = new System.Drawing.Point(26, 183);
            this.listBoxLogOutput.Margin = new System.Windows.Forms.Padding(6);
            this.listBoxLogOutput.Name = "listBoxLogOutput";
            this.listBoxLogOutput.Size = new System.Drawing.Size(1216, 550);
            this.listBoxLogOutput.TabIndex = 13;
            // 
            // contextMenuStripListCopy
            // 
            this.contextMenuStripListCopy.BackColor = System.Drawing.Color.White;
            this.contextMenuStripListCopy.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStripListCopy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem6,
            this.toolStripMenuItem7});
            this.contextMenuStripListCopy.Name = "contextMenuStripListCopy";
            this.contextMenuStripListCopy.Size = new System.Drawing.Size(180, 76);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(179, 36);
            this.toolStripMenuItem6.Text = "Copy";
            this.toolStripMenuItem6.Click += new System.EventHandler(this.toolStripMenuItemCopy_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(179, 36);
            this.toolStripMenuItem7.Text = "Copy All";
            this.toolStripMenuItem7.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.BackColor = System.Drawing.SystemColors.Window;
            this.lblProgress.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblProgress.Location = new System.Drawing.Point(18, 769);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(0, 26);
            this.lblProgress.TabIndex = 12;
            // 
            // lbVersion
            // 
            this.lbVersion.Location = new System.Drawing.Point(1022, 17);
            this.lbVersion.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.lbVersion.Size = new System.Drawing.Size(200, 25);
            this.lbVersion.TabIndex = 11;
            // 
            // checkBoxFullLog
            // 
            this.checkBoxFullLog.AutoSize = true;
            this.checkBoxFullLog.Cursor = System.Windows.Forms.Cursors.Default;
            this.checkBoxFullLog.Location = new System.Drawing.Point(682, 125);
            this.checkBoxFullLog.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxFullLog.Name = "checkBoxFullLog";
            this.checkBoxFullLog.Size = new System.Drawing.Size(121, 30);
            this.checkBoxFullLog.TabIndex = 10;
            this.checkBoxFullLog.Text = "Full Log";
            this.checkBoxFullLog.UseVisualStyleBackColor = true;
            this.checkBoxFullLog.CheckedChanged += new System.EventHandler(this.checkBoxFullLog_CheckedChanged);
            // 
            // buttonStop
            // 
            this.buttonStop.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonStop.Location = new System.Drawing.Point(206, 117);
            this.buttonStop.Margin = new System.Windows.Forms.Padding(6);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(150, 44);
            this.buttonStop.TabIndex = 2;
            this.buttonStop.Text = "Stop";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new System.EventHandler(this.button3_Click);
            // 
            // checkBoxClearLog
            // 
            this.checkBoxClearLog.AutoSize = true;
            this.checkBoxClearLog.Checked = true;
            this.checkBoxClearLog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxClearLog.Cursor = System.Windows.Forms.Cursors.Default;
            this.checkBoxClearLog.Location = new System.Drawing.Point(368, 125);
            this.checkBoxClearLog.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxClearLog.Name = "checkBoxClearLog";
            this.checkBoxClearLog.Size = new System.Drawing.Size(300, 30);
            this.checkBoxClearLog.TabIndex = 3;
            this.checkBoxClearLog.Text = "Clear log window each run";
            this.checkBoxClearLog.UseVisualStyleBackColor = true;
            // 
            // buttonCompleteRun
            // 
            this.buttonCompleteRun.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonCompleteRun.Location = new System.Drawing.Point(18, 117);
            this.buttonCompleteRun.Margin = new System.Windows.Forms.Padding(6);
            this.buttonCompleteRun.Name = "buttonCompleteRun";
            this.buttonCompleteRun.Size = new System.Drawing.Size(176, 44);
            this.buttonCompleteRun.TabIndex = 1;
            this.buttonCompleteRun.Text = "Run";
            this.buttonCompleteRun.UseVisualStyleBackColor = true;
            this.buttonCompleteRun.Click += new System.EventHandler(this.button1_Click);
            // 
            // lbLogStatus
            // 
            this.lbLogStatus.AutoSize = true;
            this.lbLogStatus.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbLogStatus.Location = new System.Drawing.Point(12, 41);
            this.lbLogStatus.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lbLogStatus.Name = "lbLogStatus";
            this.lbLogStatus.Size = new System.Drawing.Size(260, 26);
            this.lbLogStatus.TabIndex = 0;
            this.lbLogStatus.Text = "Manually run the process.";
            // 
            // pictureBoxStatic
            // 
            this.pictureBoxStatic.Cursor = System.Windows.Forms.Cursors.Default;
            this.pictureBoxStatic.Image = global::BackupAgent.Properties.Resources.bs_static;
            this.pictureBoxStatic.InitialImage = null;
            this.pictureBoxStatic.Location = new System.Drawing.Point(1132, 48);
            this.pictureBoxStatic.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBoxStatic.Name = "pictureBoxStatic";
            this.pictureBoxStatic.Size = new System.Drawing.Size(106, 98);
            this.pictureBoxStatic.TabIndex = 9;
            this.pictureBoxStatic.TabStop = false;
            // 
            // pictureBoxAnimated
            // 
            this.pictureBoxAnimated.Cursor = System.Windows.Forms.Cursors.Default;
            this.pictureBoxAnimated.Image = global::BackupAgent.Properties.Resources.bs_anim;
            this.pictureBoxAnimated.InitialImage = null;
            this.pictureBoxAnimated.Location = new System.Drawing.Point(1132, 48);
            this.pictureBoxAnimated.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBoxAnimated.Name = "pictureBoxAnimated";
            this.pictureBoxAnimated.Size = new System.Drawing.Size(106, 98);
            this.pictureBoxAnimated.TabIndex = 8;
            this.pictureBoxAnimated.TabStop = false;
            // 
            // updateController1
            // 
            this.updateController1.ApplicationId = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.updateController1.BypassProxyOnLocal = true;
            this.updateController1.ElevationType = Kjs.AppLife.Update.Controller.UpdateElevationType.AppLifeUpdateService;
            this.updateController1.PublicKeyToken = resources.GetString("updateController1.PublicKeyToken");
            this.updateController1.UpdateLocation = "http://updates.example/downloads/MSIUpdates/Agent2";
            this.updateController1.UseHostAssemblyVersion = true;
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(103, 22);
            this.toolStripMenuItem1.Text = "Exit";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuExit_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.FileName = "ValroViaKey.txt";
            this.saveFileDialog1.InitialDirectory = "C:\\Documents and Settings\\Administrator\\Desktop";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(tabPage1);
            this.tabControl1.Controls.Add(tabSettings);
            this.tabControl1.Controls.Add(tabSelection);
            this.tabControl1.Controls.Add(tabPage3);
            this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabControl1.Location = new System.Drawing.Point(6, 9);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(6);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1290, 851);
            this.tabControl1.TabIndex = 0;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "exe";
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "ValroVia Agent";
            this.notifyIcon1.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemStart,
            this.toolStripMenuStop,
            this.toolStripMenuExit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(223, 112);
            // 
            // toolStripMenuItemStart
            // 
            this.toolStripMenuItemStart.Name = "toolStripMenuItemStart";
            this.toolStripMenuItemStart.Size = new System.Drawing.Size(222, 36);
            this.toolStripMenuItemStart.Text = "Start Backup";
            this.toolStripMenuItemStart.Click += new System.EventHandler(this.toolStripMenuItemStart_Click);
            // 
            // toolStripMenuStop
            // 
            this.toolStripMenuStop.Name = "toolStripMenuStop";
            this.toolStripMenuStop.Size = new System.Drawing.Size(222, 36);
            this.toolStripMenuStop.Text = "Stop Backup";
            this.toolStripMenuStop.Click += new System.EventHandler(this.toolStripMenuStop_Click);
            // 
            // toolStripMenuExit
            // 
            this.toolStripMenuExit.Name = "toolStripMenuExit";
            this.toolStripMenuExit.Size = new System.Drawing.Size(222, 36);
            this.toolStripMenuExit.Text = "Exit";
            this.toolStripMenuExit.Click += new System.EventHandler(this.toolStripMenuExit_Click);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem5});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Size = new System.Drawing.Size(128, 40);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(127, 36);
            this.toolStripMenuItem5.Text = "Exit";
            this.toolStripMenuItem5.Click += new System.EventHandler(this.toolStripMenuExit_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Cursor = System.Windows.Forms.Cursors.Default;
            this.label4.Location = new System.Drawing.Point(497, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 82;
            this.label4.Text = "Port";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Cursor = System.Windows.Forms.Cursors.Default;
            this.label6.Location = new System.Drawing.Point(298, 65);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 13);
            this.label6.TabIndex = 81;
            this.label6.Text = "Password";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Cursor = System.Windows.Forms.Cursors.Default;
            this.label7.Location = new System.Drawing.Point(10, 65);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(55, 13);
            this.label7.TabIndex = 74;
            this.label7.Text = "Username";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(10, 13);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(185, 17);
            this.checkBox1.TabIndex = 15;
            this.checkBox1.Text = "Use Proxy for Internet Connection";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Cursor = System.Windows.Forms.Cursors.Default;
            this.label20.Location = new System.Drawing.Point(322, 36);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(29, 13);
            this.label20.TabIndex = 71;
            this.label20.Text = "Host";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Cursor = System.Windows.Forms.Cursors.Default;
            this.label21.Location = new System.Drawing.Point(10, 36);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(31, 13);
            this.label21.TabIndex = 67;
            this.label21.Text = "Type";
            // 
            // textBox1
            // 
            this.textBox1.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox1.Location = new System.Drawing.Point(357, 61);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(223, 31);
            this.textBox1.TabIndex = 20;
            // 
            // textBox2
            // 
            this.textBox2.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox2.Location = new System.Drawing.Point(68, 61);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(153, 31);
            this.textBox2.TabIndex = 19;
            // 
            // comboBox1
            // 
            this.comboBox1.Cursor = System.Windows.Forms.Cursors.Default;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Internet Browser Settings",
            "HTTP-Connect",
            "Socks4",
            "Socks4A",
            "Socks5"});
            this.comboBox1.Location = new System.Drawing.Point(68, 32);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(153, 33);
            this.comboBox1.TabIndex = 16;
            // 
            // textBox3
            // 
            this.textBox3.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox3.Location = new System.Drawing.Point(529, 29);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(51, 31);
            this.textBox3.TabIndex = 18;
            // 
            // textBox4
            // 
            this.textBox4.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox4.Location = new System.Drawing.Point(357, 32);
            this.textBox4.Name = "textBox4";
            this.textBox4.Size = new System.Drawing.Size(98, 31);
            this.textBox4.TabIndex = 17;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Cursor = System.Windows.Forms.Cursors.Default;
            this.label22.Location = new System.Drawing.Point(497, 32);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(26, 13);
            this.label22.TabIndex = 82;
            this.label22.Text = "Port";
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Cursor = System.Windows.Forms.Cursors.Default;
            this.label23.Location = new System.Drawing.Point(298, 65);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(53, 13);
            this.label23.TabIndex = 81;
            this.label23.Text = "Password";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Cursor = System.Windows.Forms.Cursors.Default;
            this.label24.Location = new System.Drawing.Point(10, 65);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(55, 13);
            this.label24.TabIndex = 74;
            this.label24.Text = "Username";
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(10, 13);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(185, 17);
            this.checkBox2.TabIndex = 15;
            this.checkBox2.Text = "Use Proxy for Internet Connection";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Cursor = System.Windows.Forms.Cursors.Default;
            this.label25.Location = new System.Drawing.Point(322, 36);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(29, 13);
            this.label25.TabIndex = 71;
            this.label25.Text = "Host";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Cursor = System.Windows.Forms.Cursors.Default;
            this.label26.Location = new System.Drawing.Point(10, 36);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(31, 13);
            this.label26.TabIndex = 67;
            this.label26.Text = "Type";
            // 
            // textBox5
            // 
            this.textBox5.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox5.Location = new System.Drawing.Point(357, 61);
            this.textBox5.Name = "textBox5";
            this.textBox5.Size = new System.Drawing.Size(223, 31);
            this.textBox5.TabIndex = 20;
            // 
            // textBox6
            // 
            this.textBox6.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox6.Location = new System.Drawing.Point(68, 61);
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new System.Drawing.Size(153, 31);
            this.textBox6.TabIndex = 19;
            // 
            // comboBox2
            // 
            this.comboBox2.Cursor = System.Windows.Forms.Cursors.Default;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Items.AddRange(new object[] {
            "Internet Browser Settings",
            "HTTP-Connect",
            "Socks4",
            "Socks4A",
            "Socks5"});
            this.comboBox2.Location = new System.Drawing.Point(68, 32);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(153, 33);
            this.comboBox2.TabIndex = 16;
            // 
            // textBox7
            // 
            this.textBox7.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox7.Location = new System.Drawing.Point(529, 29);
            this.textBox7.Name = "textBox7";
            this.textBox7.Size = new System.Drawing.Size(51, 31);
            this.textBox7.TabIndex = 18;
            // 
            // textBox8
            // 
            this.textBox8.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBox8.Location = new System.Drawing.Point(357, 32);
            this.textBox8.Name = "textBox8";
            this.textBox8.Size = new System.Drawing.Size(98, 31);
            this.textBox8.TabIndex = 17;
            // 
            // mainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1291, 858);
            this.Controls.Add(this.tabControl1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(6);
            this.MaximizeBox = false;
            this.Name = "mainForm";
            this.Text = "ValroVia Agent";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            tabSettings.ResumeLayout(false);
            tabSettings.PerformLayout();
            this.tabControl2.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCross)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTick)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarThrottle)).EndInit();
            tabSelection.ResumeLayout(false);
            tabSelection.PerformLayout();
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            this.contextMenuStripListCopy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAnimated)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
