/*
 * Parses the command line into a host, port, user and credentials, then takes one of two paths:
 * log in over SSH and write one command's output to standard output, or open a window whose
 * terminal control connects by itself. All checks on the arguments run before any network call, so
 * a bad argument count returns 2 without connecting. In window mode the connection runs
 * asynchronously after the form appears, and its result is handled on the form's thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rebex.Net;
using Rebex.TerminalEmulation;

namespace SshExample
{
    // Connects to an SSH server and runs one command, printing its output; with -window, shows the server's shell in a terminal window.
    internal static class Program
    {
        private const string Usage = "usage: SshExample.exe HOST[:PORT] USER (-password PASSWORD | -key KEYFILE [-passphrase PASSPHRASE]) (COMMAND | -window)";

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs the -window
        /// form.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            string password = null, keyFile = null, passphrase = null;
            bool window = false;
            List<string> rest = new List<string>();
            // A value flag takes the next argument only if one exists, so a trailing "-key" with
            // nothing after it is kept as a positional argument.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-window")
                    window = true;
                else if (i + 1 < args.Length && args[i] == "-password")
                    password = args[++i];
                else if (i + 1 < args.Length && args[i] == "-key")
                    keyFile = args[++i];
                else if (i + 1 < args.Length && args[i] == "-passphrase")
                    passphrase = args[++i];
                else
                    rest.Add(args[i]);
            }
            // The positional arguments must be HOST and USER, plus COMMAND unless -window is
            // given; "h alice -password p ls" leaves three and passes. At least one of a password
            // or a key is required, and both may be given.
            if (rest.Count != (window ? 2 : 3) || (password == null && keyFile == null))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // "example.org:2222" gives port 2222, and a bare host uses Ssh.DefaultPort; a port
            // that is not a number makes int.Parse throw.
            string[] hostPort = rest[0].Split(':');
            string host = hostPort[0];
            int port = hostPort.Length > 1 ? int.Parse(hostPort[1]) : Ssh.DefaultPort;
            SshPrivateKey key = keyFile == null ? null : new SshPrivateKey(keyFile, passphrase);

            if (window)
            {
                ShowTerminal(host, port, rest[1], password, key);
                return 0;
            }

            using (Ssh ssh = new Ssh())
            {
                ssh.Connect(host, port, null);
                ssh.Login(rest[1], password, key);
                // The output is written exactly as returned, with no newline added.
                Console.Write(ssh.RunCommand(rest[2]));
            }
            return 0;
        }

        // a window filled by a terminal control that connects once the window is shown
        private static void ShowTerminal(string host, int port, string user, string password, SshPrivateKey key)
        {
            Form form = new Form { Text = "SshExample: " + user + "@" + host, ClientSize = new System.Drawing.Size(800, 480) };
            SshTerminalControl terminal = new SshTerminalControl { Dock = DockStyle.Fill, ServerName = host, ServerPort = port, UserName = user, UserPassword = password, UserPrivateKey = key };
            form.Controls.Add(terminal);
            // Focus moves to the terminal once it is connected, so keystrokes reach the shell.
            terminal.Connected += (sender, e) => terminal.Focus();
            // The completion callback may run off the UI thread, so EndConnect runs through
            // form.BeginInvoke on the form's thread. A failed connection shows its message and
            // closes the form.
            form.Shown += (sender, e) => terminal.BeginConnect(result => form.BeginInvoke(new Action(() =>
            {
                try
                {
                    terminal.EndConnect(result);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(form, ex.Message, "SshExample");
                    form.Close();
                }
            })), null);
            // This blocks until the form closes, so Main returns 0 even when the connection
            // failed.
            Application.Run(form);
        }
    }
}
