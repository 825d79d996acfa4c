/*
 * Runs complete backups from the agent's window against the local test servers and checks what
 * reaches them. The constructor installs a shared agent key for both server accounts and clears
 * run state. Each test then builds a source tree with Tree, saves settings with NewSettings and
 * Start, triggers a run by button or timer, and waits in Run until the run's thread crThread ends.
 * Results are read from the server folders, the log files, the last-run file, form labels and
 * Util's static fields such as backOffTill.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rebex.Net;
using Xunit;

namespace BackupAgent.Tests
{
    // Backup runs (CompleteRunThreadBS) started from the agent's window against the local server (tests/server/setup.sh).
    public class BackupRunTests
    {
        /// <summary>
        /// Local source trees live under the temp folder, one per agent id; Decrypt also keeps its
        /// gpg home here.
        /// </summary>
        static readonly string Data = Path.Combine(Path.GetTempPath(), "backup-run-tests");
        static readonly string KeyFile = Agent.Dir + "/key_dss.pem";
        /// <summary>
        /// Generated once for the class and reused by every test instance.
        /// </summary>
        static readonly SshPrivateKey Key = SshPrivateKey.Generate(SshHostKeyAlgorithm.DSS, 1024);

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public BackupRunTests()
        {
            // the agent's key, under the passphrase every key load uses, allowed for both accounts
            Directory.CreateDirectory(Agent.Dir);
            // Saved in the agent's folder under the passphrase that every key load uses, with the
            // public line built from the same key.
            Key.Save(KeyFile, "<key-passphrase>");
            string line = "ssh-dss " + Convert.ToBase64String(Key.GetPublicKey());
            // The public line is appended to each account's key file only when it is missing, so
            // repeated constructions add it once.
            foreach (string user in new[] { "customer", "laptops" })
                if (!File.ReadAllText("/etc/ssh/backup_keys/" + user).Contains(line)) File.AppendAllText("/etc/ssh/backup_keys/" + user, line + "\n");
            // Each test starts with no record of an earlier run.
            File.Delete(Agent.Dir + "/ValroViaAgent.lastrun");
            // Util.fail is static and outlives each test, so it is reset here.
            Util.fail = false;
        }

        /// <summary>
        /// Only the office types are uploaded, encrypted with EncryptKey, under a server path that
        /// repeats the full local path. A second run re-sends the changed file, removes the deleted
        /// file and the excluded type from the server, and leaves the unchanged file with its old
        /// write time.
        /// </summary>
        [Fact]
        public void AFileUploadRunSendsTheChosenTypesEncryptedAndTheNextRunOnlyWhatChanged()
        {
            string dir = Tree("run-fu");
            string remote = "/send/run-fu" + dir;
            using (mainForm form = Start(NewSettings("run-fu", Settings.TransferMethod.FileUpload, dir)))
            {
                Run(form);
                Assert.Equal(new[] { "a.doc", "sub/c.xls", "sub/deep/d.docx" }, RemoteFiles(remote));
                Assert.Equal("doc a\n", Decrypt(remote + "/a.doc"));
                Assert.DoesNotContain("ERROR", File.ReadAllText(Directory.GetFiles("/log/run-fu", "ValroViaAgent.*.log").Single()));
                Assert.EndsWith("Files backed up on server (3)", Agent.Field<Label>(form, "labelStatusDir1b").Text);
                Assert.Equal(Color.Black, Agent.Field<Label>(form, "labelStatusDir1b").ForeColor);
                DateTime unchanged = File.GetLastWriteTimeUtc(remote + "/sub/c.xls");

                File.WriteAllText(dir + "/a.doc", "doc a, changed\n");
                File.Delete(dir + "/sub/deep/d.docx");
                // A type not chosen, placed on the server by hand; the second run removes it.
                File.WriteAllText(remote + "/notes.xyz", "an excluded type");
                Run(form);
                Assert.Equal(new[] { "a.doc", "sub/c.xls" }, RemoteFiles(remote));
                Assert.Equal("doc a, changed\n", Decrypt(remote + "/a.doc"));
                Assert.Equal(unchanged, File.GetLastWriteTimeUtc(remote + "/sub/c.xls"));
            }
        }

        /// <summary>
        /// Bridged uses CustomerIDPrimary as the SSH port, here 2222. The run goes through the
        /// SOCKS proxy, writes files owned by laptops, and logs the throttle: 40% of 100000 KBps
        /// gives 40000 KBps. It leaves its end and trigger marks, and removes the agent's
        /// partial-transfer folder.
        /// </summary>
        [Fact]
        public void ABridgedRestrictedDeltaBlockingRunSendsByRsyncAsLaptopsThroughSocksAndLeavesItsMarks()
        {
            string dir = Tree("run-db");
            string remote = "/send/run-db" + dir;
            Settings s = NewSettings("run-db", Settings.TransferMethod.DeltaBlocking, dir);
            s.Bridged = true;
            s.CustomerIDPrimary = 2222;
            s.Restricted = true;
            s.Throttle = 40;
            s.UseProxy = true;
            s.ProxyType = "Socks5";
            s.ProxyHost = "127.0.0.1";
            s.ProxyPort = "10800";
            s.ConfigName = "run-db-setup";
            // A left-over partial folder, opened to every user so the run can remove it, which the
            // check below proves.
            Directory.CreateDirectory("/partial-transfers/run-db/left-over");
            Output("chmod", "-R 777 /partial-transfers/run-db");
            int socks = Count("/var/log/backup-socks.log", "new dynamic-tcpip");
            // Removed so the host-key check below proves this run wrote it.
            File.Delete(Agent.Dir + "/known_hosts");
            using (mainForm form = Start(s))
                Run(form);
            // rsync's ssh checks the server's host key and keeps it for the next runs
            Assert.Contains("found", Output("ssh-keygen", "-F [127.0.0.1]:2222 -f " + Agent.Dir + "/known_hosts"));
            Assert.Equal(new[] { "a.doc", "sub/c.xls", "sub/deep/d.docx" }, RemoteFiles(remote));
            Assert.Equal("doc a\n", File.ReadAllText(remote + "/a.doc"));
            Assert.Equal("laptops", Owner(remote + "/a.doc"));
            // The proxy log gains at least three new tunnel lines during this run.
            Assert.True(Count("/var/log/backup-socks.log", "new dynamic-tcpip") >= socks + 3);
            string log = File.ReadAllText(Directory.GetFiles("/log/run-db", "ValroViaAgent.*.log").Single());
            Assert.Contains("Connecting at (40%) of 100000 KBps: 40000 KBps", log);
            Assert.Contains("Auto Setup Key: run-db-setup", log);
            // Clears the registry name so later tests start without a current configuration.
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\ValroVia\ValroVia Agent", "CURRENTCONFIGNAME", "");
            Assert.True(File.Exists("/send/run-db/.BSLaptopEnd") && File.Exists("/send/run-db/.rsynctrig"));
            Assert.False(File.Exists("/send/run-db/.BSLaptopStart"));
            Assert.False(Directory.Exists("/partial-transfers/run-db"));
            Assert.Contains("<LastRunDt>", File.ReadAllText(Agent.Dir + "/ValroViaAgent.lastrun"));
        }

        /// <summary>
        /// A stop-flag file in the agent's server folder ends the run with "Stop flag found". A
        /// missing verify.txt on the second server, then one with other content, each end the run
        /// with its own error. The last error is kept in the last-run file, and no tmp folder is
        /// left on either server.
        /// </summary>
        [Fact]
        public void AStopFlagOrAMissingOrWrongVerificationFileEndsTheRunBeforeAnythingIsSent()
        {
            string dir = Tree("run-stop");
            Settings s = NewSettings("run-stop", Settings.TransferMethod.DeltaBlocking, dir);
            Directory.CreateDirectory("/send/run-stop");
            File.WriteAllText("/send/run-stop/.stoprsynctrig", "");
            using (mainForm form = Start(s))
            {
                Run(form);
                Assert.StartsWith("Stop flag found", Agent.Field<Label>(form, "labelLastError").Text);
            }

            // the second server (port 2200, a bridged connection) holds no verify.txt, then an old one
            s.Bridged = true;
            s.CustomerIDPrimary = 2200;
            File.Delete("/srv/backup-test/verify.txt");
            using (mainForm form = Start(s))
            {
                Run(form);
                Assert.StartsWith("ERROR, verification code not found on server", Agent.Field<Label>(form, "labelLastError").Text);
                File.WriteAllText("/srv/backup-test/verify.txt", "version0.9\n");
                Run(form);
                Assert.StartsWith("ERROR, verification code on server does not match", Agent.Field<Label>(form, "labelLastError").Text);
            }
            Assert.Contains("verification code on server does not match", File.ReadAllText(Agent.Dir + "/ValroViaAgent.lastrun"));
            Assert.False(Directory.Exists("/send/run-stop/tmp"));
            Assert.False(Directory.Exists("/srv/backup-test/send/run-stop/tmp"));
        }

        /// <summary>
        /// The primary address gets no connection, so the run connects to the secondary through its
        /// authenticating HTTP proxy, which logs at least four tunnels. With both addresses failing
        /// the run ends abnormally, and backOffTill is set four to five minutes ahead.
        /// </summary>
        [Fact]
        public void WhenThePrimaryServerFailsTheSecondaryIsUsedThroughItsHttpProxyAndWhenBothFailTheRunBacksOff()
        {
            string dir = Tree("run-second");
            Settings s = NewSettings("run-second", Settings.TransferMethod.DeltaBlocking, dir);
            s.FtpServerPrimary = "127.0.0.2";
            s.FtpServerSecondary = "127.0.0.1";
            s.UseProxySecondary = true;
            s.ProxyTypeSecondary = "HTTP-Connect";
            s.ProxyHostSecondary = "127.0.0.1";
            s.ProxyPortSecondary = "18888";
            s.ProxyUsernameSecondary = "proxy-user";
            s.ProxyPasswordSecondary = "proxy-pw";
            int connects = Count("/var/log/backup-tinyproxy.log", "CONNECT 127.0.0.1:22 ");
            using (mainForm form = Start(s))
                Run(form);
            Assert.Equal(new[] { "a.doc", "sub/c.xls", "sub/deep/d.docx" }, RemoteFiles("/send/run-second" + dir));
            Assert.True(Count("/var/log/backup-tinyproxy.log", "CONNECT 127.0.0.1:22 ") >= connects + 4);

            s.FtpServerSecondary = "127.0.0.3";
            using (mainForm form = Start(s))
            {
                Run(form);
                Assert.StartsWith("Process terminated abnormally", Agent.Field<Label>(form, "labelLastError").Text);
            }
            Assert.InRange(Util.backOffTill, DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(5));
        }

        /// <summary>
        /// Frequency is 60 minutes. With the last run 20 minutes ago a tick reports 60 - 20 = 40
        /// minutes left. At 61 minutes a pending back-off blocks the run and nothing is sent. Once
        /// the back-off time has come, the next tick starts a run, which Run(form, null) waits for
        /// without clicking.
        /// </summary>
        [Fact]
        public void TheTimerRunsOnlyWhenFrequencyMinutesHavePassedAndNotDuringABackOff()
        {
            string dir = Tree("run-timer");
            using (mainForm form = Start(NewSettings("run-timer", Settings.TransferMethod.DeltaBlocking, dir)))
            {
                Label status = Agent.Field<Label>(form, "labelStatus");
                string lastRun = Agent.Dir + "/ValroViaAgent.lastrun";
                File.WriteAllText(lastRun, "");
                File.SetLastWriteTime(lastRun, DateTime.Now.AddMinutes(-20));
                Tick(form);
                Assert.Equal("40 minutes till next run.", status.Text);

                File.SetLastWriteTime(lastRun, DateTime.Now.AddMinutes(-61));
                Util.backOffTill = DateTime.Now.AddMinutes(3);
                Tick(form);
                Assert.Equal("Waiting until " + Util.backOffTill.ToString("t") + " before running again", status.Text);
                Assert.False(Directory.Exists("/send/run-timer" + dir));

                Util.backOffTill = DateTime.Now;
                Tick(form);
                Run(form, null);
                Assert.Equal(new[] { "a.doc", "sub/c.xls", "sub/deep/d.docx" }, RemoteFiles("/send/run-timer" + dir));
            }
        }

        /// <summary>
        /// 20 MB of random bytes at a 1% throttle keeps the transfer going long enough to stop it.
        /// The loop waits until Util.rsync is set or the thread ends. The stopped run leaves no
        /// file, no end mark and no last-run file, and backs off between 4 and 60 minutes.
        /// </summary>
        [Fact]
        public void StopEndsTheRunningTransferAndTheRunAndPutsTheNextRunOff()
        {
            string dir = Tree("run-halt");
            byte[] big = new byte[20000000];
            new Random().NextBytes(big);
            File.WriteAllBytes(dir + "/big.doc", big);
            Settings s = NewSettings("run-halt", Settings.TransferMethod.DeltaBlocking, dir);
            s.Restricted = true;
            s.Throttle = 1;
            using (mainForm form = Start(s))
            {
                // shown as Program.Main shows it (minimised to the tray), so the run's thread waits for the window's thread to update it
                form.Show();
                Click(form, "buttonCompleteRun");
                while (Util.rsync == null && Agent.Field<Thread>(form, "crThread").IsAlive) { Application.DoEvents(); Thread.Sleep(20); }
                Click(form, "buttonStop");
                Run(form, null);
            }
            Assert.Contains("*** Process terminated by user", File.ReadAllText(Directory.GetFiles(Agent.Dir, "ValroViaAgent.*.log").Single()));
            Assert.False(File.Exists("/send/run-halt" + dir + "/big.doc"));
            Assert.False(File.Exists("/send/run-halt/.BSLaptopEnd"));
            Assert.False(File.Exists(Agent.Dir + "/ValroViaAgent.lastrun"));
            Assert.InRange(Util.backOffTill, DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(60));
        }

        /// <summary>
        /// 300 blocks of 1 MB make a file large enough to stop while gpg encrypts it. Temp files
        /// from earlier runs are removed and the gpg processes running beforehand are noted, so any
        /// new process left behind shows.
        /// </summary>
        [Fact]
        public void StopWhileAFileUploadRunEncryptsEndsGpgAndTheRun()
        {
            string dir = Tree("run-crypt");
            byte[] block = new byte[1000000];
            new Random().NextBytes(block);
            using (FileStream big = File.Create(dir + "/big.doc"))
                for (int i = 0; i < 300; i++) big.Write(block, 0, block.Length);
            foreach (string f in Directory.GetFiles(Agent.Dir, "big.doc.bstmp.*")) File.Delete(f);
            // Processes already running before the test are excluded from the check that no gpg
            // remains.
            string[] before = GpgProcesses();
            using (mainForm form = Start(NewSettings("run-crypt", Settings.TransferMethod.FileUpload, dir)))
            {
                form.Show();
                Click(form, "buttonCompleteRun");
                // Stop once gpg has written a part of big.doc's encrypted copy, as a user would while it encrypts
                while (Directory.GetFiles(Agent.Dir, "big.doc.bstmp.*").Sum(f => new FileInfo(f).Length) < 90000000 && Agent.Field<Thread>(form, "crThread").IsAlive) { Application.DoEvents(); Thread.Sleep(20); }
                Click(form, "buttonStop");
                Run(form, null);
            }
            Assert.Contains("*** Process terminated by user", File.ReadAllText(Directory.GetFiles(Agent.Dir, "ValroViaAgent.*.log").Single()));
            Assert.Empty(GpgProcesses().Except(before));
            // the part that gpg wrote is neither uploaded nor left behind
            Assert.DoesNotContain(RemoteFiles("/send/run-crypt" + dir), f => f.StartsWith("big.doc"));
            Assert.Empty(Directory.GetFiles(Agent.Dir, "big.doc.bstmp.*"));
        }

        // a source tree of office documents (chosen by default) and other types, and no server folders for the agent id
        static string Tree(string agentId)
        {
            // Removes the local tree and the agent's send and log folders on the server first, so
            // every test starts from an empty server folder for its id.
            string dir = Path.Combine(Data, agentId);
            foreach (string d in new[] { dir, "/send/" + agentId, "/log/" + agentId })
                if (Directory.Exists(d)) Directory.Delete(d, true);
            Directory.CreateDirectory(dir + "/sub/deep");
            File.WriteAllText(dir + "/a.doc", "doc a\n");
            File.WriteAllText(dir + "/notes.xyz", "not chosen\n");
            File.WriteAllText(dir + "/sub/c.xls", "sheet c\n");
            File.WriteAllText(dir + "/sub/e.jpg", "not chosen\n");
            File.WriteAllText(dir + "/sub/deep/d.docx", "deep d\n");
            return dir;
        }

        /// <summary>
        /// A DeltaBlocking or FileUpload setup for the local server as customer, with a 60-minute
        /// Frequency, one source folder and a default FileTypes entry for each of Util.numDirs
        /// slots.
        /// </summary>
        static Settings NewSettings(string agentId, Settings.TransferMethod method, string dir)
        {
            Settings s = new Settings();
            s.FtpServerPrimary = "127.0.0.1";
            s.FtpUser = "customer";
            s.AgentId = agentId;
            s.TranMethod = method;
            s.EncryptKey = "run test encryption key";
            s.Frequency = 60;
            s.SourceDir = new[] { dir };
            s.FileTypes = new FileTypesSelection[Util.numDirs];
            for (int i = 0; i < s.FileTypes.Length; i++) s.FileTypes[i] = new FileTypesSelection();
            return s;
        }

        /// <summary>
        /// Saves the settings and deletes earlier log files before building the form, because the
        /// form reads the file when it is built. Reading Handle creates the window's handle without
        /// showing the window.
        /// </summary>
        static mainForm Start(Settings s)
        {
            Agent.SaveSettings(s);
            foreach (string f in Directory.GetFiles(Agent.Dir, "ValroViaAgent.*.log")) File.Delete(f);
            mainForm form = Agent.Start();
            IntPtr created = form.Handle;
            // the installer's GnuPG folder is beside the program, not beside the test runner
            Util.OrigGpgLocation = Path.GetDirectoryName(typeof(mainForm).Assembly.Location) + "/GnuPG/gpg.exe";
            return form;
        }

        /// <summary>
        /// Raises OnClick directly, without the Enabled check that Agent.Click makes.
        /// </summary>
        static void Click(mainForm form, string button)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Agent.Field<Control>(form, button), new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Raises the run timer's Tick by reflection, then DoEvents handles what it posted to the
        /// window.
        /// </summary>
        static void Tick(mainForm form)
        {
            typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Agent.Field<System.Windows.Forms.Timer>(form, "runTimer"), new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        // clicks the button (unless null), then lets the window work until the run's thread has ended
        static void Run(mainForm form, string button = "buttonCompleteRun")
        {
            // crThread is read after the click, once the run's thread has been stored; a null or
            // finished thread ends the wait at once.
            if (button != null) Click(form, button);
            Thread run = Agent.Field<Thread>(form, "crThread");
            while (run != null && run.IsAlive) { Application.DoEvents(); Thread.Sleep(20); }
            Application.DoEvents();
        }

        static string[] RemoteFiles(string dir)
        {
            // Paths relative to dir, with the separator removed, sorted ordinally so that
            // comparisons with expected arrays do not depend on culture or directory order.
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => f.Substring(dir.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Counts matching lines, so tests can compare a log's count before and after a run.
        /// </summary>
        static int Count(string file, string text)
        {
            return File.ReadLines(file).Count(l => l.Contains(text));
        }

        /// <summary>
        /// Decrypts with the passphrase that NewSettings sets as EncryptKey, in a gpg home of its
        /// own with loopback pinentry so no prompt appears. It then ends the gpg-agent that gpg
        /// started for that home.
        /// </summary>
        static string Decrypt(string file)
        {
            string home = Directory.CreateDirectory(Path.Combine(Data, "gnupg")).FullName;
            string text = Output("gpg", "--homedir " + home + " --batch --quiet --no-permission-warning --pinentry-mode loopback --passphrase \"run test encryption key\" -d " + file);
            Output("gpgconf", "--homedir " + home + " --kill gpg-agent");
            return text;
        }

        // the running gpg.exe, gpg and gpg-agent processes: pid and arguments
        static string[] GpgProcesses()
        {
            // Lines from ps that mention gpg, leaving out zombie entries, which are already dead.
            return Output("ps", "-eo pid=,args=").Split('\n').Where(l => l.Contains("gpg") && !l.Contains("<defunct>")).ToArray();
        }

        static string Owner(string file)
        {
            // stat prints the file owner's user name; the trailing newline is trimmed.
            return Output("stat", "-c %U " + file).Trim();
        }

        static string Output(string program, string args)
        {
            // Only standard output is redirected and read to its end, which also waits for the
            // program to close it.
            ProcessStartInfo info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
                return p.StandardOutput.ReadToEnd();
        }
    }
}
