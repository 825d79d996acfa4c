/*
 * Drives the agent's main window through its setup jobs. Each test first sets up what the window's
 * constructor reads: the settings file, the key files in Agent.Dir, and values under the agent's
 * registry key. It then builds a mainForm with Agent.Start and works its controls through
 * reflection: Agent.Click raises a control's Click, and Agent.Field reads or writes private
 * fields. A Dialogs instance records the text of each message box and answers it with its Reply,
 * which is Yes unless a test sets it. Its Other callback presses the buttons of file, folder, auto
 * setup and reset windows. Registry values are put back in finally blocks, because later tests and
 * later starts read them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using BackupAgent.Resources;
using Microsoft.Win32;
using Xunit;

namespace BackupAgent.Tests
{
    // The agent's setup jobs, clicked in its window as Program.Main joins it.
    public class AgentSetupTests
    {
        /// <summary>
        /// A full key name with its hive, as Registry.GetValue needs; SetValue takes the same path
        /// relative to a root key instead.
        /// </summary>
        private const string AgentKey = @"HKEY_CURRENT_USER\Software\ValroVia\ValroVia Agent";
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; the startup test looks here for the agent's value.
        /// </summary>
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The tests only need these two files to exist or not, so SetKey writes them empty rather
        /// than as real keys.
        /// </summary>
        private static readonly string KeyFile = Agent.Dir + "/key_dss.pem";
        private static readonly string PubKeyFile = Agent.Dir + "/key_dss.pub";

        /// <summary>
        /// Builds a minimal saved configuration for the test server. Frequency 480 is the value the
        /// cancel test expects back in textBoxFrequency. ConfigVersion 1 sits below the versions 3
        /// and 4 that the unattended tests serve, and above 2. FileTypes gets one default entry for
        /// each of Util.numDirs slots, so no slot is null when serialized.
        /// </summary>
        private static Settings Saved(string agentId, params string[] dirs)
        {
            Settings s = new Settings();
            s.FtpServerPrimary = TestServer.Host;
            s.FtpUser = TestServer.User;
            s.AgentId = agentId;
            s.SourceDir = dirs;
            s.Frequency = 480;
            s.ConfigVersion = 1;
            s.FileTypes = new FileTypesSelection[Util.numDirs];
            for (int i = 0; i < s.FileTypes.Length; i++) s.FileTypes[i] = new FileTypesSelection();
            return s;
        }

        /// <summary>
        /// Serializes settings into the bytes that a WebFiles entry hands back for an
        /// auto-configuration address.
        /// </summary>
        private static byte[] Xml(Settings s)
        {
            using (MemoryStream m = new MemoryStream())
            {
                new XmlSerializer(typeof(Settings)).Serialize(m, s);
                return m.ToArray();
            }
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so repeated runs reuse the
        /// same temp folder and whatever it holds.
        /// </summary>
        private static string NewDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// With exists true both files are written empty, or emptied if they exist; with false they
        /// are deleted, and a missing file is no error.
        /// </summary>
        private static void SetKey(bool exists)
        {
            foreach (string f in new[] { KeyFile, PubKeyFile })
                if (exists) File.WriteAllText(f, "");
                else File.Delete(f);
        }

        /// <summary>
        /// Depth-first search of the window's controls for a Button with exactly this Text. A
        /// control that is not a match, including a button with other text, is searched through its
        /// children, and the first match found in control order wins. Returns null when nothing
        /// matches, which makes the PerformClick in a test's Other throw.
        /// </summary>
        private static Button ButtonOf(Control window, string text)
        {
            foreach (Control c in window.Controls)
            {
                Button b = c as Button != null && c.Text == text ? (Button)c : ButtonOf(c, text);
                if (b != null) return b;
            }
            return null;
        }

        // Mono keeps registry writes a moment before it writes them to disk: flushed here so they outlast this process
        private static void SetValue(RegistryKey root, string name, string value)
        {
            using (RegistryKey key = root.CreateSubKey(@"Software\ValroVia\ValroVia Agent"))
            {
                // DeleteValue with throwOnMissingValue false, so clearing a value that is not
                // there does not throw.
                if (value == null) key.DeleteValue(name, false);
                else key.SetValue(name, value);
                key.Flush();
            }
        }

        /// <summary>
        /// Single throws when no item or more than one item has this text, so a renamed or
        /// duplicated menu entry fails the test rather than clicking the wrong item.
        /// </summary>
        private static void Menu(ContextMenuStrip menu, string text)
        {
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
        }

        /// <summary>
        /// A first run with no key on disk, so the key button is enabled. The generated public line
        /// is saved through the window's save dialog and then put on the server to prove it works.
        /// </summary>
        [Fact]
        public void CreateSshKeySavesAKeyWhoseLineLetsTheAgentLogIn()
        {
            Agent.ClearSettings();
            SetKey(false);
            string line = Path.Combine(NewDir("backupagent-issue4"), "ValroViaKey.txt");
            // Deleted first so reading it below proves that this run wrote it.
            File.Delete(line);
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                // Shown after Dialogs is built, so the window is not in Dialogs' list of windows
                // present at its start. Other still skips it, because it acts only on windows
                // whose type is DialogForm.
                form.Show();
                Agent.Field<TextBox>(form, "textBoxServer").Text = TestServer.Host;
                Agent.Field<TextBox>(form, "textBoxUser").Text = TestServer.User;
                // Points the save dialog at the temp folder, so pressing Save writes
                // ValroViaKey.txt there.
                Agent.Field<SaveFileDialog>(form, "saveFileDialog1").InitialDirectory = Path.GetDirectoryName(line);
                dialogs.Other = f => { if (f.GetType().Name == "DialogForm") ButtonOf(f, "Save").PerformClick(); };
                Agent.Click(form, "buttonKeyGen");

                // The confirmation is answered with Dialogs' default Yes, so generation goes on
                // and the second message follows.
                Assert.Equal(new[] {
                    "If you generate a Key now, Server, User and AgentID will no longer be changeable, continue?",
                    "Key generated. Save the key to a location, then upload to the destination server via the web interface." }, dialogs.Shown);
                // A public key line has the form type, base64 key, comment. words[2] is the
                // comment, built as user::server@agentid, for example someone::host@AGENT7.
                string[] words = File.ReadAllText(line).Trim().Split(' ');
                Assert.Equal("ssh-dss", words[0]);
                Assert.Equal(TestServer.User + "::" + TestServer.Host + "@" + Agent.Field<TextBox>(form, "textBoxAgentID").Text, words[2]);
                // After generation the tick is shown and the key button is disabled, matching the
                // first message's warning that Server, User and AgentID become fixed.
                Assert.True(Agent.Field<PictureBox>(form, "pictureBoxTick").Visible);
                Assert.False(Agent.Field<Button>(form, "buttonKeyGen").Enabled);

                // Adds the saved line to the test server's key file for that user, then
                // CheckConnection logs in with the key just generated, writing to the form's log
                // list and progress label.
                File.AppendAllText("/etc/ssh/backup_keys/" + TestServer.User, File.ReadAllText(line));
                Util.CheckConnection(Saved("issue4-key", "/tmp"), new Logger(Agent.Field<ListBox>(form, "listBoxLogOutput"), Agent.Field<Label>(form, "lblProgress")));
            }
        }

        /// <summary>
        /// Each click on an empty form gives one message listing the missing fields. Checking
        /// Bridged removes User from the list (3 fields become 2), and no key file is written in
        /// either case.
        /// </summary>
        [Fact]
        public void CreateSshKeyAsksForTheFieldsItNeeds()
        {
            Agent.ClearSettings();
            SetKey(false);
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                Agent.Click(form, "buttonKeyGen");
                Agent.Click(form, "checkBoxBridged");
                Agent.Click(form, "buttonKeyGen");
                Assert.Equal(new[] {
                    "The following 3 fields must be filled in before a key can be generated: Server, User, AgentID",
                    "The following 2 fields must be filled in before a key can be generated: Server, AgentID" }, dialogs.Shown);
                Assert.False(File.Exists(KeyFile));
            }
        }

        /// <summary>
        /// SetKey(true) gets past the key check. The first Save stops at the empty frequency. The
        /// second Save is confirmed with the default Yes and then written, and a fresh start reads
        /// the same values back.
        /// </summary>
        [Fact]
        public void SaveWritesTheSettingsThatTheNextStartReadsBack()
        {
            Agent.ClearSettings();
            SetKey(true);
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                Agent.Field<TextBox>(form, "textBoxServer").Text = "backup.issue4.test";
                Agent.Field<TextBox>(form, "textBoxUser").Text = "issue4user";
                Agent.Field<TextBox>(form, "textBoxFrequency").Text = "";
                Agent.Click(form, "buttonSave");
                Agent.Field<TextBox>(form, "textBoxFrequency").Text = "75";
                Agent.Click(form, "buttonSave");
                Assert.Equal(new[] { "The Backup Frequency (mins) field must be filled in.",
                    "Are you sure? The server authentication information cannot be changed once set.", "Settings saved." }, dialogs.Shown);
            }
            // A second window built over the file the first one saved: firstEverRun false shows
            // the file was found.
            using (mainForm form = Agent.Start())
            {
                Assert.False(Util.firstEverRun);
                Assert.Equal("backup.issue4.test", Agent.Field<TextBox>(form, "textBoxServer").Text);
                Assert.Equal("issue4user", Agent.Field<TextBox>(form, "textBoxUser").Text);
                Assert.Equal("75", Agent.Field<TextBox>(form, "textBoxFrequency").Text);
            }
        }

        /// <summary>
        /// Every one of the eight Save clicks gives exactly one message, in the order listed below,
        /// and each step clears the previous complaint before the next Save.
        /// </summary>
        [Fact]
        public void SaveOnTheFirstRunNamesWhatIsMissing()
        {
            Agent.ClearSettings();
            SetKey(false);
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                Agent.Click(form, "buttonSave");
                Agent.Field<TextBox>(form, "textBoxServer").Text = TestServer.Host;
                Agent.Field<TextBox>(form, "textBoxUser").Text = TestServer.User;
                Agent.Click(form, "buttonSave");
                // The key files now exist, so the key message is not repeated and the next check
                // is reached.
                SetKey(true);
                Agent.Click(form, "radioButtonFileUpload");
                Agent.Click(form, "buttonSave");
                Agent.Click(form, "checkBoxBridged");
                Agent.Click(form, "buttonSave");
                // Bridged is unchecked again and User is typed again before the proxy checks.
                Agent.Click(form, "checkBoxBridged");
                Agent.Field<TextBox>(form, "textBoxUser").Text = TestServer.User;
                Agent.Click(form, "checkBoxProxy");
                Agent.Click(form, "buttonSave");
                // With a proxy type chosen but Host and Port still empty, the complaint moves on
                // to those fields.
                Agent.Field<ComboBox>(form, "proxyType").SelectedItem = "Socks5";
                Agent.Click(form, "buttonSave");
                Agent.Click(form, "checkBoxProxy");
                Agent.Click(form, "checkBoxProxy2");
                Agent.Click(form, "buttonSave");
                Agent.Click(form, "checkBoxProxy2");
                // Every field check now passes. The final confirmation is answered No, so nothing
                // is saved, which the missing settings file shows.
                dialogs.Reply = DialogResult.No;
                Agent.Click(form, "buttonSave");
                Assert.Equal(new[] {
                    "The following fields must be filled in to complete setup; Server, User, AgentID, transfer method selected.",
                    "Please generate an SSH Key for authentication with the server.",
                    "If using personal encryption, you must supply an encryption key to complete setup.",
                    "Please enter a port number (Primary Connection)",
                    "When using a Proxy the Type field must be filled in. (Primary Connection)",
                    "The Host and Port fields must be filled in. (Primary Connection)",
                    "When using a Proxy the Type field must be filled in. (Secondary Connection)",
                    "Are you sure? The server authentication information cannot be changed once set." }, dialogs.Shown);
                Assert.False(File.Exists(Agent.SettingsFile));
            }
        }

        /// <summary>
        /// Changing fields on one tab and leaving it warns; Cancel restores the saved values and
        /// clears the changed state, so leaving again gives no warning.
        /// </summary>
        [Fact]
        public void CancelPutsTheSavedValuesBackAndLeavingATabWarnsOfUnsavedChanges()
        {
            const string warning = "Warning: settings changed but not saved. Settings are only applied when saved.";
            Agent.SaveSettings(Saved("issue4-cancel", "/tmp"));
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                // A saved settings file makes the window start minimised, as AgentStartTests
                // checks, so it is set to Normal and shown before its tabs are switched.
                form.WindowState = FormWindowState.Normal;
                form.Show();
                TabControl tabs = Agent.Field<TabControl>(form, "tabControl1");
                tabs.SelectTab("tabSelection");
                Agent.Field<TextBox>(form, "textBoxFrequency").Text = "30";
                Agent.Field<TextBox>(form, "textBoxDir1").Text = "/var";
                tabs.SelectTab("tabPage3");
                Assert.Contains(warning, dialogs.Shown);

                tabs.SelectTab("tabSelection");
                // Restores the fields from the saved file: 480 and /tmp are the values Saved put
                // there.
                Agent.Click(form, "cancel2");
                Assert.Equal("480", Agent.Field<TextBox>(form, "textBoxFrequency").Text);
                Assert.Equal("/tmp", Agent.Field<TextBox>(form, "textBoxDir1").Text);
                // Cleared so the empty check below covers only the second leave.
                dialogs.Shown.Clear();
                tabs.SelectTab("tabPage3");
                Assert.Empty(dialogs.Shown);
            }
        }

        /// <summary>
        /// The first folder is browsed and the third one typed, with the second left empty. The
        /// saved list closes the gap, so the third folder and its file types move to index 1.
        /// </summary>
        [Fact]
        public void FoldersAndTheirFileTypesAreSavedShuffledUpAndListedInTheLog()
        {
            string browsed = NewDir("backupagent-issue4-a"), typed = NewDir("backupagent-issue4-b");
            Agent.SaveSettings(Saved("issue4-selection", "/tmp"));
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                Agent.Field<FolderBrowserDialog>(form, "folderBrowserDialog1").SelectedPath = browsed;
                // Presses OK in the folder dialog, whose SelectedPath was preset above, so the
                // path lands in textBoxDir1.
                dialogs.Other = f => { if (f.GetType().Name == "DialogForm") ButtonOf(f, "OK").PerformClick(); };
                Agent.Click(form, "buttonDir1");
                Assert.Equal(browsed, Agent.Field<TextBox>(form, "textBoxDir1").Text);

                Agent.Field<TextBox>(form, "textBoxDir3").Text = typed;
                Agent.Click(form, "buttonFt3");
                FileTypes types = Util.fileTypes;
                Agent.Field<CheckBox>(types, "cbPictures").Checked = true;
                Agent.Click(types, "buttonAdvanced");
                // Extensions typed in the advanced window and confirmed with its OK become the
                // folder's defined types, saved as ["xyz"].
                Agent.Field<TextBox>(Util.fileTypesAdvanced, "tbExtensions").Text = "xyz";
                Agent.Click(Util.fileTypesAdvanced, "buttonOK");
                // Clicking another folder's types button while the types window is open keeps the
                // same Util.fileTypes instance rather than opening a second one.
                Agent.Click(form, "buttonFt1");
                Assert.Same(types, Util.fileTypes);
                Agent.Click(types, "buttonOK");
                Agent.Click(form, "save2");
                Assert.Equal(new[] { "Settings saved." }, dialogs.Shown);
            }
            // SourceDir holds only the two non-empty folders. FileTypes[1] carries the third box's
            // choices: pictures plus xyz.
            Settings saved = Agent.LoadSettings();
            Assert.Equal(new[] { browsed, typed }, saved.SourceDir);
            Assert.True(saved.FileTypes[1].pictures);
            Assert.Equal(new[] { "xyz" }, saved.FileTypes[1].defined);
            // The next start writes the saved extension list into the log file.
            using (Agent.Start())
                Assert.Contains("[Settings] Include Ext: (xyz)", File.ReadAllLines(Logger.logFile));
        }

        /// <summary>
        /// The Leave handler is invoked directly, with the box as sender. A lower-case drive letter
        /// is upper-cased, and a folder that does not exist raises a message.
        /// </summary>
        [Fact]
        public void LeavingAFolderBoxCapitalisesItAndWarnsWhenTheFolderIsMissing()
        {
            Agent.SaveSettings(Saved("issue4-leave", "/tmp"));
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                TextBox box = Agent.Field<TextBox>(form, "textBoxDir2");
                box.Text = @"c:\issue4-nowhere";
                Agent.Call(form, "textBoxDir2_Leave", box, EventArgs.Empty);
                Assert.Equal(@"C:\issue4-nowhere", box.Text);
                // /tmp exists, so the second leave adds no message; Shown holds only the one from
                // the first leave.
                box.Text = "/tmp";
                Agent.Call(form, "textBoxDir2_Leave", box, EventArgs.Empty);
                Assert.Equal(new[] { @"The directory (C:\issue4-nowhere) does not exist" }, dialogs.Shown);
            }
        }

        /// <summary>
        /// Auto setup fetches the settings stored for a customer id and installs them at once. The
        /// id is typed in lower case, while the WebFiles entry is keyed by its upper-case form.
        /// </summary>
        [Fact]
        public void AutoSetupInstallsTheSettingsDownloadedForACustomerId()
        {
            Agent.SaveSettings(Saved("issue4-before", "/tmp"));
            using (WebFiles web = new WebFiles())
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                Settings auto = Saved("issue4-auto", "/var");
                auto.ConfigName = "ISSUE4CUST";
                auto.UNCPathCopyKey = "/tmp";
                web.Files["https://www.fabrikam.example/laptop-autoconf/ISSUE4CUST"] = Xml(auto);
                // Other runs at every tick while the AutoSetup window is open; it types the id and
                // clicks only while button1 is enabled.
                dialogs.Other = f =>
                {
                    if (!(f is AutoSetup) || !Agent.Field<Button>(f, "button1").Enabled) return;
                    Agent.Field<TextBox>(f, "tbClientID").Text = "issue4cust";
                    Agent.Click(f, "button1");
                };
                Agent.Click(form, "btnAutoSetup");
                // No message box at all: the install is saved without a confirmation, leaving no
                // unsaved changes and the downloaded folder in the file.
                Assert.Empty(dialogs.Shown);
                Assert.Equal("issue4-auto", Agent.Field<TextBox>(form, "textBoxAgentID").Text);
                Assert.False(Util.settingsChangedButNotSaved);
                Assert.Equal("/var", Agent.LoadSettings().SourceDir[0]);

                // a later Save keeps the configuration's name and key share
                Agent.Click(form, "buttonSave");
                Assert.Equal(new[] { "Settings saved." }, dialogs.Shown);
                Assert.Equal("ISSUE4CUST", Agent.LoadSettings().ConfigName);
                Assert.Equal("/tmp", Agent.LoadSettings().UNCPathCopyKey);
            }
        }

        /// <summary>
        /// WebFiles serves no entry, so any id is unknown. Other first submits an id. Once the
        /// single error message has been recorded it clicks button2, closing the window without
        /// change, so the saved AgentId stays.
        /// </summary>
        [Fact]
        public void AutoSetupSaysAnUnknownCustomerIdIsNotValidAndCancelKeepsTheSettings()
        {
            Agent.SaveSettings(Saved("issue4-kept", "/tmp"));
            using (new WebFiles())
            using (mainForm form = Agent.Start())
            using (Dialogs dialogs = new Dialogs())
            {
                bool asked = false;
                dialogs.Other = f =>
                {
                    if (!(f is AutoSetup)) return;
                    if (!asked)
                    {
                        asked = true;
                        Agent.Field<TextBox>(f, "tbClientID").Text = "issue4-unknown";
                        Agent.Click(f, "button1");
                    }
                    else if (dialogs.Shown.Count == 1) Agent.Click(f, "button2");
                };
                Agent.Click(form, "btnAutoSetup");
                Assert.Equal(new[] { "That Customer Id is not valid" }, dialogs.Shown);
                Assert.Equal("issue4-kept", Agent.LoadSettings().AgentId);
            }
        }

        /// <summary>
        /// At start the agent reads AUTOSETUP from HKEY_LOCAL_MACHINE and fetches that
        /// configuration. Version 3 is newer than the installed 1, so it is installed without
        /// showing the window. The new key's public line is written to the desktop and copied to
        /// UNCPathCopyKey under a name carrying the agent id.
        /// </summary>
        [Fact]
        public void UnattendedSetupInstallsANewerVersionAndPutsTheNewKeyOnTheDesktop()
        {
            Agent.SaveSettings(Saved("issue4-old", "/tmp"));
            Settings next = Saved("issue4-unattended", "/var");
            next.ConfigVersion = 3;
            next.UNCPathCopyKey = NewDir("backupagent-issue4-share");
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Created in case the host has no desktop folder, so the key file can be written and
            // read there.
            Directory.CreateDirectory(desktop);
            File.Delete(Path.Combine(desktop, "ValroViaKey.txt"));
            // An empty current name means no configuration has been installed by auto setup yet;
            // afterwards it holds the installed name.
            SetValue(Registry.CurrentUser, "CURRENTCONFIGNAME", "");
            SetValue(Registry.LocalMachine, "AUTOSETUP", "issue4unattended");
            try
            {
                using (WebFiles web = new WebFiles())
                {
                    web.Files["https://www.vendor.example/laptop-autoconf/ISSUE4UNATTENDED"] = Xml(next);
                    // Building the form alone runs the unattended setup; disposing it right away
                    // is enough.
                    using (Agent.Start()) { }
                }
                Assert.Equal(3, Agent.LoadSettings().ConfigVersion);
                string line = File.ReadAllText(Path.Combine(desktop, "ValroViaKey.txt"));
                Assert.EndsWith("@issue4-unattended", line.Trim());
                Assert.Equal(line, File.ReadAllText(Path.Combine(next.UNCPathCopyKey, "ValroViaKey-issue4-unattended.txt")));
                Assert.Equal("issue4unattended", Registry.GetValue(AgentKey, "CURRENTCONFIGNAME", null));
            }
            finally
            {
                SetValue(Registry.LocalMachine, "AUTOSETUP", null);
                SetValue(Registry.CurrentUser, "CURRENTCONFIGNAME", "");
            }
        }

        /// <summary>
        /// The current name already matches and version 3 is installed. A served version 2 is
        /// ignored, and a later served version 4 replaces it. Neither start writes a key to the
        /// desktop.
        /// </summary>
        [Fact]
        public void UnattendedSetupLeavesAnOlderVersionAndTakesTheNextNewerOne()
        {
            Settings installed = Saved("issue4-v3", "/tmp");
            installed.ConfigVersion = 3;
            Agent.SaveSettings(installed);
            string desktopKey = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ValroViaKey.txt");
            File.Delete(desktopKey);
            SetValue(Registry.CurrentUser, "CURRENTCONFIGNAME", "issue4unattended");
            SetValue(Registry.LocalMachine, "AUTOSETUP", "issue4unattended");
            try
            {
                using (WebFiles web = new WebFiles())
                {
                    string url = "https://www.vendor.example/laptop-autoconf/ISSUE4UNATTENDED";
                    Settings older = Saved("issue4-v2", "/tmp");
                    older.ConfigVersion = 2;
                    web.Files[url] = Xml(older);
                    using (Agent.Start()) { }
                    Assert.Equal("issue4-v3", Agent.LoadSettings().AgentId);

                    Settings newer = Saved("issue4-v4", "/tmp");
                    newer.ConfigVersion = 4;
                    web.Files[url] = Xml(newer);
                    using (Agent.Start()) { }
                    Assert.Equal("issue4-v4", Agent.LoadSettings().AgentId);
                }
                Assert.False(File.Exists(desktopKey));
            }
            finally
            {
                SetValue(Registry.LocalMachine, "AUTOSETUP", null);
                SetValue(Registry.CurrentUser, "CURRENTCONFIGNAME", "");
            }
        }

        /// <summary>
        /// The first Reset window is answered with button2 and changes nothing. The second is
        /// answered with button1, which removes the settings file, clears the registry name and
        /// closes the window, so the next start is a first run.
        /// </summary>
        [Fact]
        public void ResetAsksThenRemovesTheConfigurationAndTheNextStartIsAFirstRun()
        {
            Agent.SaveSettings(Saved("issue4-reset", "/tmp"));
            SetValue(Registry.CurrentUser, "CURRENTCONFIGNAME", "issue4reset");
            try
            {
                using (new WebFiles())
                using (mainForm form = Agent.Start())
                using (Dialogs dialogs = new Dialogs())
                {
                    form.Show();
                    int asked = 0;
                    dialogs.Other = f => { if (f is Reset) Agent.Click(f, asked++ == 0 ? "button2" : "button1"); };
                    Agent.Click(form, "reset");
                    Assert.True(File.Exists(Agent.SettingsFile));
                    Agent.Click(form, "reset");
                    // Lets the window's close and dispose be processed before they are checked.
                    Application.DoEvents();
                    Assert.False(File.Exists(Agent.SettingsFile));
                    Assert.Equal("", Registry.GetValue(AgentKey, "CURRENTCONFIGNAME", null));
                    Assert.True(form.IsDisposed);
                }
            }
            finally
            {
                SetValue(Registry.CurrentUser, "CURRENTCONFIGNAME", "");
            }
            using (Agent.Start())
                Assert.True(Util.firstEverRun);
        }

        /// <summary>
        /// The first run writes the executable path as the agent's startup value. Unchecking
        /// cbStartup deletes it, and checkStartupEntry reports which state applies.
        /// </summary>
        [Fact]
        public void TheFirstRunAddsTheStartupEntryThatUncheckingRemoves()
        {
            Agent.ClearSettings();
            // DeleteValue with false does not throw when the value is already absent.
            Registry.CurrentUser.CreateSubKey(RunKey).DeleteValue("ValroViaAgent", false);
            using (mainForm form = Agent.Start())
            {
                Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("ValroViaAgent"));
                Assert.True((bool)Agent.Call(form, "checkStartupEntry"));
                Agent.Field<CheckBox>(form, "cbStartup").Checked = false;
                Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("ValroViaAgent"));
                Assert.False((bool)Agent.Call(form, "checkStartupEntry"));
            }
        }

        /// <summary>
        /// Runs a backup from the tray menu and waits for it, then stops with nothing running and
        /// exits. Each step is checked in the log list or the log file.
        /// </summary>
        [Fact]
        public void TheTrayMenuStartsABackupStopsAndExits()
        {
            Agent.SaveSettings(Saved("issue4-tray", NewDir("backupagent-issue4-tray")));
            string lastRun = Agent.Dir + "/ValroViaAgent.lastrun";
            // A last-run file serialized from a default LastRun, for the start to read.
            using (StreamWriter w = new StreamWriter(lastRun)) new XmlSerializer(typeof(LastRun)).Serialize(w, new LastRun());
            using (mainForm form = Agent.Start())
            {
                form.Show();
                // the start has read the last-run file and left it free for the run to write
                new StreamWriter(lastRun, true).Close();
                // the program's GnuPG folder: beside the agent, not beside the test runner
                Util.OrigGpgLocation = Util.GpgLocation = Path.Combine(Path.GetDirectoryName(typeof(AgentSetupTests).Assembly.Location), "GnuPG", "gpg.exe");
                // The tray icon's menu, whose items Menu finds by their text.
                ContextMenuStrip tray = Agent.Field<NotifyIcon>(form, "notifyIcon1").ContextMenuStrip;
                ListBox log = Agent.Field<ListBox>(form, "listBoxLogOutput");
                // This line is gone after the run, showing that a run clears earlier lines from
                // the list.
                log.Items.Add("an old line");
                Agent.Field<CheckBox>(form, "checkBoxFullLog").Checked = true;
                try
                {
                    Menu(tray, "Start Backup");
                    Thread run = Agent.Field<Thread>(form, "crThread");
                    // The wait is capped at two minutes; DoEvents keeps the window's thread
                    // handling the run's updates meanwhile.
                    DateTime end = DateTime.Now.AddMinutes(2);
                    while (run.IsAlive && DateTime.Now < end) Application.DoEvents();
                    // read once the run has ended: the run adds its lines from its own thread
                    Assert.DoesNotContain("an old line", log.Items.Cast<string>());
                    Assert.Contains(log.Items.Cast<string>(), l => l.EndsWith("Process started"));
                    Assert.Contains(log.Items.Cast<string>(), l => l.EndsWith("Determining connection to use"));   // a line for the log file only, shown with Full log
                }
                finally
                {
                    // Unchecked even when an assertion fails, so the full-log setting does not
                    // outlast the test.
                    Agent.Field<CheckBox>(form, "checkBoxFullLog").Checked = false;
                }
                // With no run in progress, Stop only logs that nothing is running.
                Menu(tray, "Stop Backup");
                Assert.EndsWith("Nothing running", log.Items.Cast<string>().Last());
                Menu(tray, "Exit");
                Application.DoEvents();
                Assert.EndsWith("*** User closed application", File.ReadAllLines(Logger.logFile).Last());
                Assert.True(form.IsDisposed);
                // hidden before the program ends: Mono's shutdown hangs on a tray icon still shown
                Assert.False(Agent.Field<NotifyIcon>(form, "notifyIcon1").Visible);
            }
        }

        /// <summary>
        /// Copy takes only the selected line, with no newline. Copy All puts each line followed by
        /// Environment.NewLine, so two lines end with a trailing newline.
        /// </summary>
        [Fact]
        public void TheLogMenuCopiesTheSelectedLineOrAllLines()
        {
            Agent.SaveSettings(Saved("issue4-copy", "/tmp"));
            using (mainForm form = Agent.Start())
            {
                ListBox log = Agent.Field<ListBox>(form, "listBoxLogOutput");
                log.Items.Clear();
                log.Items.AddRange(new object[] { "first line", "second line" });
                log.SelectedIndex = 1;
                Menu(log.ContextMenuStrip, "Copy");
                Assert.Equal("second line", Clipboard.GetText());
                Menu(log.ContextMenuStrip, "Copy All");
                Assert.Equal("first line" + Environment.NewLine + "second line" + Environment.NewLine, Clipboard.GetText());
            }
        }
    }
}
