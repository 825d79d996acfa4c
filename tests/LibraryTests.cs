/*
 * Runs the SSH library's client against the local server, with each fact opening its own
 * connection (through TestServer.Login or by connecting and logging in itself) and checking the
 * text, exit codes and connection state that come back. Several checks reach nonpublic members by
 * reflection, namely the virtual terminal's screen, the control's _terminal field and
 * Control.OnKeyPress, to read what a window would show or to feed it typed keys. WaitFor is the
 * shared polling loop: it pumps Windows Forms messages every 20 ms so the terminal control and
 * pending asynchronous calls can progress, and it fails the test after 20 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rebex.Net;
using Rebex.TerminalEmulation;
using Xunit;

namespace BackupAgent.Tests
{
    // The SSH shell library's public jobs (Rebex.Net.Ssh, SshTerminalControl) against the local server.
    public class LibraryTests
    {
        [Fact]
        public void LogsInWithAPasswordAndWithPasswordAndKeyTogether()
        {
            using (Ssh ssh = new Ssh())
            {
                // The key exchange is pinned through explicit SshParameters here, while the second
                // connection passes null and takes the defaults.
                ssh.Connect(TestServer.Host, 22, new SshParameters { KeyExchangeAlgorithms = SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1 });
                ssh.Login(TestServer.User, TestServer.Password);
                // RunCommand's result keeps the trailing newline that whoami prints.
                Assert.Equal("customer\n", ssh.RunCommand("whoami"));
            }
            using (Ssh ssh = new Ssh())
            {
                ssh.Connect(TestServer.Host, 22, null);
                // This login passes the password and the key together, and only the resulting user
                // name is checked.
                ssh.Login(TestServer.User, TestServer.Password, TestServer.Key);
                Assert.Equal(TestServer.User, ssh.UserName);
            }
        }

        [Fact]
        public void StartCommandMergesErrorsIntoTheOutputAndTellsTheExitCode()
        {
            using (Ssh ssh = TestServer.Login())
            {
                // The command writes one line to each stream and exits with 3; both lines are
                // expected from ReadAll in that order, and ExitCode is read only after the output
                // has ended.
                Shell shell = ssh.StartCommand("echo out; echo err >&2; exit 3");
                Assert.Equal("out\nerr\n", shell.ReadAll());
                Assert.Equal(3, shell.ExitCode);
            }
        }

        [Fact]
        public void AShellInEitherModeAnswersASentCommand()
        {
            using (Ssh ssh = TestServer.Login())
            {
                Shell known = ssh.StartShell(ShellMode.WellKnownShell);
                // The ls error text follows the arithmetic result 42 in the same ReadAll output.
                known.SendCommand("echo $((6*7)); ls /nonexistent");
                Assert.Equal("42\nls: cannot access '/nonexistent': No such file or directory\n", known.ReadAll());
                known.SendCommand("exit 5");
                // After exit 5 the shell closes, so ReadLine returns null at the end of the
                // stream, and only then is the exit code checked.
                Assert.Null(known.ReadLine());
                Assert.Equal(5, known.ExitCode);

                Shell prompt = ssh.StartShell(ShellMode.Prompt);
                // In prompt mode, prompt and echoed lines come back too, so the loop skips lines
                // until one trims to 42 and fails if any reports "command not found"; each read
                // may take up to 10 seconds.
                prompt.Timeout = 10000;
                prompt.SendCommand("echo $((6*7))");
                string line;
                while ((line = prompt.ReadLine().Trim()) != "42")
                    Assert.DoesNotContain("command not found", line);
            }
        }

        [Fact]
        public void AVirtualTerminalHasTheOptionsTerminalNameAndTheGivenSize()
        {
            using (Ssh ssh = TestServer.Login())
            {
                // Stty size prints rows before columns, so a 100-column, 30-row terminal must
                // answer "vt220 30 100".
                VirtualTerminal terminal = ssh.StartVirtualTerminal(new TerminalOptions { TerminalName = "vt220" }, 100, 30);
                terminal.SendToServer("echo \"$TERM $(stty size)\"\n");
                // Each poll calls Process(100) so received data reaches ScreenText. The echoed
                // command line holds "$TERM $(stty size)", so only the output itself matches.
                WaitFor(() => { terminal.Process(100); return terminal.ScreenText.Contains("\nvt220 30 100"); });

                // lines scrolled off the screen are kept whole in its history
                terminal.SendToServer("for i in $(seq 40); do echo x; done; echo end-$((6*7))\n");
                // The marker is computed by the shell, so the echoed command ("end-$((6*7))")
                // cannot match "\nend-42" before the output has arrived.
                WaitFor(() => { terminal.Process(100); return terminal.ScreenText.Contains("\nend-42"); });
                // The screen is a nonpublic property, and Capture is looked up by name on its
                // runtime type.
                object screen = typeof(VirtualTerminal).GetProperty("Screen", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(terminal);
                MethodInfo capture = screen.GetType().GetMethod("Capture");
                using (MemoryStream text = new MemoryStream())
                {
                    // The arguments are the target stream, plain text, SaveHistory so scrolled-off
                    // lines are included, null, and the zero value of whatever enum type the fifth
                    // parameter has, read from the method's signature.
                    capture.Invoke(screen, new object[] { text, TerminalCaptureFormat.Text, TerminalCaptureOptions.SaveHistory, null, Enum.ToObject(capture.GetParameters()[4].ParameterType, 0) });
                    // Exactly 40 lines equal to "x" once trailing spaces are trimmed means no
                    // output line was lost or split; the command line itself is longer than "x".
                    Assert.Equal(40, System.Text.Encoding.UTF8.GetString(text.ToArray()).Split('\n').Count(l => l.TrimEnd() == "x"));
                }
                terminal.Dispose();
            }
        }

        [Fact]
        public void EachBeginEndPairRunsThroughTheAsyncResult()
        {
            using (Ssh ssh = new Ssh())
            {
                // Each Begin call is ended at once by its End method, with null callback and
                // state.
                ssh.EndConnect(ssh.BeginConnect(TestServer.Host, 22, null, null, null));
                // This login uses the key alone, with a null password.
                ssh.EndLogin(ssh.BeginLogin(TestServer.User, null, TestServer.Key, null, null));
                Assert.Equal("async\n", ssh.EndStartCommand(ssh.BeginStartCommand("echo async", null, null)).ReadAll());
                Shell shell = ssh.EndStartShell(ssh.BeginStartShell(ShellMode.WellKnownShell, null, null));
                shell.SendCommand("echo shell");
                Assert.Equal("shell\n", shell.ReadAll());
                // Null options with an 80 by 25 size; the terminal is only started and disposed.
                ssh.EndStartVirtualTerminal(ssh.BeginStartVirtualTerminal(null, 80, 25, null, null)).Dispose();

                // a result is ended only by its own End method, and only once
                IAsyncResult result = ssh.BeginStartCommand("true", null, null);
                // The wrong End method throws ArgumentException and leaves the result still
                // endable, as the next call shows.
                Assert.Throws<ArgumentException>(() => ssh.EndStartShell(result));
                ssh.EndStartCommand(result);
                Assert.Throws<InvalidOperationException>(() => ssh.EndStartCommand(result));

                ssh.EndDisconnect(ssh.BeginDisconnect(null, null));
                Assert.False(ssh.GetConnectionState().Connected);

                // what the call threw is thrown by End as an SshException
                result = ssh.BeginConnect(TestServer.Host, TestServer.ClosedPort(), null, null, null);
                Assert.IsType<ProxySocketException>(Assert.Throws<SshException>(() => ssh.EndConnect(result)).InnerException);
            }
        }

        [Fact]
        public void ReachesTheServerThroughASocksProxyAndTellsWhenTheConnectionDrops()
        {
            // The proxy is put on a port that was free when ClosedPort picked it.
            int port = TestServer.ClosedPort();
            using (Process proxy = StartSocksProxy(port))
            using (Ssh ssh = new Ssh())
            {
                Assert.False(ssh.GetConnectionState().Connected);
                // The SOCKS5 proxy sits at Host:port, and "localhost" is the target as the proxy
                // resolves it.
                ssh.Proxy = new Proxy { ProxyType = ProxyType.Socks5, Host = TestServer.Host, Port = port };
                ssh.Connect("localhost", 22, null);
                ssh.Login(TestServer.User, TestServer.Key);
                Assert.Equal("via proxy\n", ssh.RunCommand("echo via proxy"));
                Assert.True(ssh.GetConnectionState().Connected);
                // While connected, CheckConnectionState returns without throwing.
                ssh.CheckConnectionState();

                // Killing the ssh process that carries the proxy drops the link. The state is then
                // polled until it reports a disconnection, and the native error code it records is
                // compared.
                proxy.Kill();
                proxy.WaitForExit();
                WaitFor(() => !ssh.GetConnectionState().Connected);
                Assert.Equal(10054, ssh.GetConnectionState().NativeErrorCode);
                Assert.Throws<SshException>(() => ssh.CheckConnectionState());
            }
        }

        [Fact]
        public void BindTakesOverALoggedInSessionWithoutOwningIt()
        {
            using (Ssh owner = TestServer.Login())
            {
                // Bind attaches this second client to the owner's logged-in session; disconnecting
                // it still leaves the owner able to run commands.
                Ssh bound = new Ssh();
                bound.Bind(owner.Session);
                Assert.Equal(TestServer.User, bound.UserName);
                Assert.Equal(22, bound.ServerPort);
                Assert.Equal("bound\n", bound.RunCommand("echo bound"));
                bound.Disconnect();
                Assert.Equal("still\n", owner.RunCommand("echo still"));

                // Bind is refused on a client that already has a session, and for a session that
                // is connected but not logged in.
                Assert.Throws<InvalidOperationException>(() => owner.Bind(owner.Session));
                Ssh connected = new Ssh();
                connected.Connect(TestServer.Host, 22, null);
                Assert.Throws<InvalidOperationException>(() => new Ssh().Bind(connected.Session));
                connected.Dispose();
            }
        }

        [Fact]
        public void TheTerminalControlShowsTheRemoteShellAndSendsTypedKeys()
        {
            // The form is shown so the messages that WaitFor pumps reach the docked control.
            using (Form form = new Form { ClientSize = new System.Drawing.Size(640, 400) })
            using (SshTerminalControl control = new SshTerminalControl { Dock = DockStyle.Fill, ServerName = TestServer.Host, UserName = TestServer.User, UserPrivateKey = TestServer.Key })
            {
                control.Options.TerminalName = "vt220";
                int connected = 0;
                // Counting Connected events checks that each connection raises it exactly once.
                control.Connected += (sender, e) => connected++;
                form.Controls.Add(control);
                form.Show();

                // Polling IsCompleted under WaitFor keeps window messages running during the
                // connect, so EndConnect afterwards only collects the result.
                IAsyncResult result = control.BeginConnect(null, null);
                WaitFor(() => result.IsCompleted);
                control.EndConnect(result);
                Assert.Equal(1, connected);
                // "\r" is the Enter key; the expected "vt220 42" appears only in the output, not
                // in the echoed command.
                Type(control, "echo \"$TERM $((6*7))\"\r");
                WaitFor(() => Screen(control).Contains("\nvt220 42"));

                control.Disconnect();
                // Disconnect clears the control's _terminal field.
                Assert.Null(typeof(TerminalControl).GetField("_terminal", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control));
                control.UserPrivateKey = null;
                control.UserPassword = TestServer.Password;
                // The reconnect switches to password login; the event count reaches 2, and a
                // further Connect while connected throws SshException.
                control.Connect();
                Assert.Equal(2, connected);
                Assert.Throws<SshException>(() => control.Connect());
                Type(control, "exit\r");
                // Typing exit ends the remote shell, and the wait ends when the control no longer
                // holds a terminal.
                WaitFor(() => Screen(control) == null);
            }
        }

        [Fact]
        public void ConnectRejectsBadHostsAndPortsAndCallsOutOfOrder()
        {
            Ssh ssh = new Ssh();
            // A blank host, an unresolvable host, and ports 0 and 65536 are each rejected before
            // any connection is attempted.
            Assert.Throws<ArgumentException>(() => ssh.Connect(" ", 22, null));
            Assert.Throws<ArgumentException>(() => ssh.Connect("no such host!", 22, null));
            Assert.Throws<ArgumentOutOfRangeException>(() => ssh.Connect(TestServer.Host, 0, null));
            Assert.Throws<ArgumentOutOfRangeException>(() => ssh.Connect(TestServer.Host, 65536, null));
            // Before Connect, Login, RunCommand and CheckConnectionState are refused as out of
            // order.
            Assert.Throws<InvalidOperationException>(() => ssh.Login(TestServer.User, TestServer.Password));
            Assert.Throws<InvalidOperationException>(() => ssh.RunCommand("true"));
            Assert.Throws<InvalidOperationException>(() => ssh.CheckConnectionState());

            ssh.Connect(TestServer.Host, 22, null);
            // Connected but not logged in, so commands are still refused.
            Assert.Throws<InvalidOperationException>(() => ssh.RunCommand("true"));
            Assert.Throws<InvalidOperationException>(() => ssh.Connect(TestServer.Host, 22, null));
            // a refused second Connect or Login leaves the session working
            ssh.Login(TestServer.User, TestServer.Password);
            Assert.Throws<InvalidOperationException>(() => ssh.Login(TestServer.User, TestServer.Password));
            Assert.Equal("kept\n", ssh.RunCommand("echo kept"));
            ssh.Dispose();
            // After Dispose, even reading the state throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => ssh.GetConnectionState());

            using (SshTerminalControl control = new SshTerminalControl { UserName = TestServer.User, UserPassword = TestServer.Password })
            {
                // The control reports bad input as SshException with these messages, and
                // BeginConnect checks the port before returning a result.
                Assert.Equal("Hostname cannot be empty.", Assert.Throws<SshException>(() => control.Connect()).Message);
                control.ServerName = TestServer.Host;
                control.ServerPort = 65536;
                Assert.Equal("Port is out of range of valid values.", Assert.Throws<SshException>(() => control.BeginConnect(null, null)).Message);
            }
        }

        [Fact]
        public void AClonedTerminalOptionsChangesApartFromItsOriginal()
        {
            TerminalOptions options = new TerminalOptions();
            // Setting 3 on the original and 5 on the clone, then reading both back, shows that the
            // clone holds its own copy of the color index.
            options.SetColorIndex(SchemeColorName.Foreground, 3);
            TerminalOptions clone = options.Clone();
            clone.SetColorIndex(SchemeColorName.Foreground, 5);
            Assert.Equal(3, options.GetColorIndex(SchemeColorName.Foreground));
            Assert.Equal(5, clone.GetColorIndex(SchemeColorName.Foreground));
        }

        // ssh -D: a SOCKS proxy on the port, logged in to the local server with a key of its own
        private static Process StartSocksProxy(int port)
        {
            // The proxy's key is a new 2048-bit RSA key saved without a passphrase, so ssh in
            // batch mode can use it without asking, and its public half is appended to the
            // account's key file.
            string key = Path.Combine(Path.GetTempPath(), "library-test-proxy-key");
            SshPrivateKey generated = SshPrivateKey.Generate(SshHostKeyAlgorithm.RSA, 2048);
            generated.Save(key, null);
            generated.SavePublicKey(key + ".pub");
            File.AppendAllText("/etc/ssh/backup_keys/" + TestServer.User, File.ReadAllText(key + ".pub"));
            // -N runs no remote command and -D binds the SOCKS listener at Host:port; host key
            // checks are off and known hosts go to /dev/null, so nothing prompts.
            Process proxy = Process.Start(new ProcessStartInfo("ssh", "-N -D " + TestServer.Host + ":" + port + " -i " + key +
                " -o BatchMode=yes -o StrictHostKeyChecking=no -o UserKnownHostsFile=/dev/null -o LogLevel=ERROR " +
                TestServer.User + "@" + TestServer.Host) { UseShellExecute = false });
            // The proxy is ready once a plain TCP connect to the port succeeds; a SocketException
            // means it is not listening yet.
            WaitFor(() =>
            {
                try { new TcpClient(TestServer.Host, port).Close(); return true; }
                catch (SocketException) { return false; }
            });
            return proxy;
        }

        // the terminal control's screen as text; null when it shows no shell
        private static string Screen(SshTerminalControl control)
        {
            // This reads the same nonpublic field whose clearing the control test asserts after
            // Disconnect.
            VirtualTerminal terminal = (VirtualTerminal)typeof(TerminalControl).GetField("_terminal", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            return terminal == null ? null : terminal.ScreenText;
        }

        // keys typed into the control, as Windows Forms hands them to it
        private static void Type(Control control, string keys)
        {
            // Calling OnKeyPress once per character, with KeyPressEventArgs, delivers the keys as
            // typed characters.
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (char c in keys)
                onKeyPress.Invoke(control, new object[] { new KeyPressEventArgs(c) });
        }

        // runs the window's messages until done, for at most 20 seconds
        private static void WaitFor(Func<bool> done)
        {
            // The deadline is fixed at entry. The condition is checked before each pump, so a
            // condition already true returns at once.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
