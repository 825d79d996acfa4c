// Stand-in for Rebex.Net.SshChannel and its state, exit status and extended data types: one SSH session channel carried by SSH.NET (an SshCommand for exec and for a shell without a terminal, a ShellStream for a shell with one).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Renci.SshNet;

namespace Rebex.Net
{
    public enum SshChannelState { Connected, Closed }

    public enum SshChannelExtendedDataMode { Ignore, Merge }

    public class SshChannelExitStatus
    {
        internal SshChannelExitStatus(int exitCode)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; private set; }
    }

    public class SshChannel
    {
        private readonly SshClient _client;
        private readonly object _sync = new object();
        private string _terminalName;
        private SshCommand _command;
        private IAsyncResult _execution;
        private ShellStream _shell;
        private bool _closed;

        internal SshChannel(SshClient client)
        {
            _client = client;
            ExtendedDataMode = SshChannelExtendedDataMode.Ignore;
        }

        public SshChannelExtendedDataMode ExtendedDataMode { get; set; }

        public int TerminalWidth { get; private set; }

        public int TerminalHeight { get; private set; }

        public SshChannelState State { get { return IsOpen() ? SshChannelState.Connected : SshChannelState.Closed; } }

        // null until a command or a shell without a terminal has ended (SSH.NET does not report the exit status of a ShellStream)
        public SshChannelExitStatus ExitStatus
        {
            get { return _command != null && _execution.IsCompleted ? new SshChannelExitStatus(_command.ExitStatus) : null; }
        }

        public int Available { get { return GetAvailable(); } }

        // the terminal is requested together with the shell
        public void RequestPseudoTerminal(string terminalName, int columns, int rows)
        {
            _terminalName = terminalName;
            TerminalWidth = columns;
            TerminalHeight = rows;
        }

        public void RequestExec(string command)
        {
            CheckFree();
            _command = _client.CreateCommand(command);
            _execution = _command.BeginExecute();
        }

        /// <summary>
        /// Without a pseudo-terminal this stub sends an exec request that starts the login shell,
        /// where Rebex sends the SSH "shell" channel request itself.
        /// </summary>
        public void RequestShell()
        {
            CheckFree();
            // SSH.NET's shell always asks for a pseudo-terminal; without one, the user's shell is run as a command
            if (_terminalName == null)
                RequestExec("exec \"$SHELL\" -l");
            else
                _shell = _client.CreateShellStream(_terminalName, (uint)TerminalWidth, (uint)TerminalHeight, 0, 0, 32 * 1024);
        }

        public int GetAvailable()
        {
            lock (_sync)
            {
                if (_closed)
                    return 0;
                if (_shell != null)
                    return (int)_shell.Length;
                if (_command == null)
                    return 0;
                return (int)_command.OutputStream.Length + (ExtendedDataMode == SshChannelExtendedDataMode.Merge ? (int)_command.ExtendedOutputStream.Length : 0);
            }
        }

        // true when data can be received or the channel has ended
        public bool Poll(int microSeconds, SocketSelectMode mode)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (GetAvailable() == 0 && IsOpen())
            {
                if (microSeconds >= 0 && watch.Elapsed.TotalMilliseconds * 1000 >= microSeconds)
                    return false;
                Thread.Sleep(5);
            }
            return true;
        }

        // waits for data; 0 once the channel has ended
        public int Receive(byte[] buffer, int offset, int count)
        {
            CheckStarted();
            Poll(-1, SocketSelectMode.SelectRead);
            lock (_sync)
            {
                if (_closed)
                    return 0;
                if (_shell != null)
                    return _shell.Read(buffer, offset, count);
                if (ExtendedDataMode == SshChannelExtendedDataMode.Ignore)
                {
                    byte[] ignored = new byte[_command.ExtendedOutputStream.Length];
                    Take(_command.ExtendedOutputStream, ignored, 0, ignored.Length);
                }
                int received = Take(_command.OutputStream, buffer, offset, count);
                if (ExtendedDataMode == SshChannelExtendedDataMode.Merge)
                    received += Take(_command.ExtendedOutputStream, buffer, offset + received, count - received);
                return received;
            }
        }

        public int Send(byte[] buffer, int offset, int count)
        {
            CheckStarted();
            lock (_sync)
            {
                try
                {
                    if (_shell == null)
                    {
                        ChannelRequest(_command, "SendData", buffer, offset, count);
                        return count;
                    }
                    _shell.Write(buffer, offset, count);
                    _shell.Flush();
                }
                catch (ObjectDisposedException ex)
                {
                    throw new SshException("The channel is closed.", ex);
                }
            }
            return count;
        }

        public void SetTerminalSize(int columns, int rows)
        {
            TerminalWidth = columns;
            TerminalHeight = rows;
            if (_shell != null)
                ChannelRequest(_shell, "SendWindowChangeRequest", (uint)columns, (uint)rows, 0u, 0u);
        }

        public void SendBreak(int breakLength)
        {
            CheckStarted();
            ChannelRequest((object)_shell ?? _command, "SendBreakRequest", (uint)breakLength);
        }

        public void Close()
        {
            lock (_sync)
            {
                if (_closed)
                    return;
                _closed = true;
                if (_shell != null)
                    _shell.Dispose();
                if (_command != null)
                {
                    if (!_execution.IsCompleted)
                        _command.CancelAsync();
                    _command.Dispose();
                }
            }
        }

        private bool IsOpen()
        {
            lock (_sync)
            {
                if (_closed || !_client.IsConnected)
                    return false;
                if (_command != null)
                    return !_execution.IsCompleted;
                if (_shell == null)
                    return true;
                try
                {
                    // SSH.NET disposes a ShellStream whose channel the server closed
                    _shell.Flush();
                    return true;
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
            }
        }

        private void CheckFree()
        {
            if (_command != null || _shell != null)
                throw new InvalidOperationException("The channel already runs a command or a shell.");
        }

        private void CheckStarted()
        {
            if (_command == null && _shell == null)
                throw new InvalidOperationException("No command or shell was requested on the channel.");
        }

        // reads what is there without waiting; SSH.NET's pipe only reads into offset 0
        private static int Take(Stream pipe, byte[] buffer, int offset, int count)
        {
            int length = (int)Math.Min(count, pipe.Length);
            if (length == 0)
                return 0;
            byte[] chunk = new byte[length];
            length = pipe.Read(chunk, 0, length);
            Buffer.BlockCopy(chunk, 0, buffer, offset, length);
            return length;
        }

        // SSH.NET 2023.0.0 keeps the session channel of a ShellStream or an SshCommand in a private field and has no public call for
        // these requests, nor for a command's input
        private static void ChannelRequest(object owner, string request, params object[] args)
        {
            object channel = owner.GetType().GetField("_channel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
            if (channel == null)
                throw new SshException("The channel is closed.");
            Type type = typeof(SshClient).Assembly.GetType("Renci.SshNet.Channels.IChannelSession");
            MethodInfo method = type.GetInterfaces().Concat(new[] { type }).Select(t => t.GetMethod(request, Type.GetTypeArray(args))).First(m => m != null);
            method.Invoke(channel, args);
        }
    }
}
