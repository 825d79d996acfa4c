/*
 * Adapts an SSH channel to the terminal-emulation shell-channel abstraction and provides a Windows
 * Forms terminal control that owns one Ssh session for its whole lifetime. SshShellChannel
 * forwards reads, writes, polling, resizing and break requests to the wrapped SshChannel and logs
 * each transfer through the Ssh object. Its state checks count unread data as still connected, so
 * buffered output can be drained after the remote side has closed. SshTerminalControl holds server
 * and credential settings and validates host and port before running a combined connect-and-login,
 * either blocking or as a Begin/End pair. If login fails it disconnects the session; on success it
 * binds the base control to the session and raises Connected, and Disconnect unbinds before
 * tearing the session down.
 */
namespace SshShellInternals
{
    using System;
    
    /// <summary>
    /// Wraps one SshChannel together with the Ssh session that owns it; the session is used only
    /// for logging, and every data and state call goes to the channel.
    /// </summary>
    internal class SshShellChannel : Rebex.TerminalEmulation.ShellChannel
    {
        
        public const string DefaultTerminalName = "vt100";
        
        public const int DefaultTerminalWidth = 80;
        
        public const int DefaultTerminalHeight = 25;
        
        private Rebex.Net.Ssh _ssh;
        
        private Rebex.Net.SshChannel _channel;
        
        /// <summary>
        /// Set only by Close; it makes repeated Close calls no-ops and makes the state checks
        /// report disconnected even while the channel still says Connected, unless unread data
        /// remains.
        /// </summary>
        private bool _closed;
        
        /// <summary>
        /// Fixed at construction and returned unchanged by Options.
        /// </summary>
        private readonly Rebex.TerminalEmulation.ShellChannelOptions _flags;
        
        /// <summary>
        /// May be null, because the four-argument constructor is also reached from the
        /// three-argument one; only SendBreak reads it.
        /// </summary>
        private readonly Rebex.TerminalEmulation.TerminalOptions _options;
        
        /// <summary>
        /// Passes null terminal options, so SendBreak on such an instance always falls back to the
        /// channel's protocol-level break.
        /// </summary>
        internal SshShellChannel(Rebex.Net.Ssh ssh, Rebex.Net.SshChannel channel, Rebex.TerminalEmulation.ShellChannelOptions flags) : 
                this(ssh, channel, flags, null)
        {
        }
        
        internal SshShellChannel(Rebex.Net.Ssh ssh, Rebex.Net.SshChannel channel, Rebex.TerminalEmulation.ShellChannelOptions flags, Rebex.TerminalEmulation.TerminalOptions options)
        {
            this._ssh = ssh;
            this._channel = channel;
            this._flags = flags;
            this._options = options;
        }
        
        public override Rebex.TerminalEmulation.ShellChannelOptions Options
        {
            get
            {
                return this._flags;
            }
        }
        
        public override int Available
        {
            get
            {
                return this._channel.GetAvailable();
            }
        }
        
        /// <summary>
        /// Pending data wins over channel state: if the remote end has closed but 10 bytes are
        /// still buffered, this returns true so a reader keeps pulling until the buffer is empty.
        /// </summary>
        public override bool Connected
        {
            get
            {
                if ((this._channel.GetAvailable() > 0))
                {
                    return true;
                }
                return ((this._channel.State == Rebex.Net.SshChannelState.Connected) 
                            && (this._closed == false));
            }
        }
        
        /// <summary>
        /// Returns 0 while the channel has no exit status yet, so 0 cannot tell "still running"
        /// apart from a successful exit; otherwise the reported code is cast to int.
        /// </summary>
        public override int ExitCode
        {
            get
            {
                Rebex.Net.SshChannelExitStatus status = this._channel.ExitStatus;
                if ((null == status))
                {
                    return 0;
                }
                return ((int)(status.ExitCode));
            }
        }
        
        public override int TerminalWidth
        {
            get
            {
                return this._channel.TerminalWidth;
            }
        }
        
        public override int TerminalHeight
        {
            get
            {
                return this._channel.TerminalHeight;
            }
        }
        
        /// <summary>
        /// Uses the same rule as Connected, but under a lock on the channel object so the two
        /// checks are not interleaved with Poll, which takes the same lock.
        /// </summary>
        public override Rebex.TerminalEmulation.ShellChannelState GetConnectionState()
        {
            lock (this._channel)
            {
                if ((this._channel.GetAvailable() > 0))
                {
                    return Rebex.TerminalEmulation.ShellChannelState.Connected;
                }
                if (((this._channel.State == Rebex.Net.SshChannelState.Connected) 
                            && (this._closed == false)))
                {
                    return Rebex.TerminalEmulation.ShellChannelState.Connected;
                }
                return Rebex.TerminalEmulation.ShellChannelState.Disconnected;
            }
        }
        
        /// <summary>
        /// Maps a read-readiness poll to three outcomes: the timeout expires with nothing readable
        /// gives Empty, readable with bytes gives Data, and readable with zero bytes gives Closing,
        /// because readability without data signals the end of the stream.
        /// </summary>
        public override Rebex.TerminalEmulation.PollResult Poll(int microSeconds)
        {
            lock (this._channel)
            {
                if ((this._channel.Poll(microSeconds, Rebex.Net.SocketSelectMode.SelectRead) == false))
                {
                    return Rebex.TerminalEmulation.PollResult.Empty;
                }
                if ((this._channel.Available > 0))
                {
                    return Rebex.TerminalEmulation.PollResult.Data;
                }
                return Rebex.TerminalEmulation.PollResult.Closing;
            }
        }
        
        /// <summary>
        /// Returns the count the channel reports; only that many bytes from offset are written to
        /// the Debug log, while the Info entry records just the count.
        /// </summary>
        public override int Send(byte[] buffer, int offset, int count)
        {
            int res = this._channel.Send(buffer, offset, count);
            this._ssh.WriteLog(Rebex.LogLevel.Info, SshShellInternals.LogArea.Info, "Sent {0} bytes of data.", res);
            this._ssh.WriteLog(Rebex.LogLevel.Debug, SshShellInternals.LogArea.Info, "Sent data: ", buffer, offset, res);
            return res;
        }
        
        /// <summary>
        /// Receive logs the same way as Send, so a return of 0 is still logged as "Received 0
        /// bytes".
        /// </summary>
        public override int Receive(byte[] buffer, int offset, int count)
        {
            int res = this._channel.Receive(buffer, offset, count);
            this._ssh.WriteLog(Rebex.LogLevel.Info, SshShellInternals.LogArea.Info, "Received {0} bytes of data.", res);
            this._ssh.WriteLog(Rebex.LogLevel.Debug, SshShellInternals.LogArea.Info, "Received data: ", buffer, offset, res);
            return res;
        }
        
        /// <summary>
        /// The channel is resized first and the new size is logged only if that call returns
        /// without throwing.
        /// </summary>
        public override void SetTerminalSize(int width, int height)
        {
            this._channel.SetTerminalSize(width, height);
            this._ssh.WriteLog(Rebex.LogLevel.Info, SshShellInternals.LogArea.Info, "Set terminal size to {0}x{1}.", width, height);
        }
        
        /// <summary>
        /// Picks the break style from the terminal options, where null options count as None. None
        /// and any unlisted value go to the default branch and send a protocol break of
        /// breakLength. CtrlC, CtrlX and CtrlZ instead write one control byte through Send, so it
        /// is logged like normal data and breakLength is ignored.
        /// </summary>
        public override void SendBreak(int breakLength)
        {
            Rebex.TerminalEmulation.BreakSequence sequence = Rebex.TerminalEmulation.BreakSequence.None;
            if ((null == this._options))
            {
                sequence = Rebex.TerminalEmulation.BreakSequence.None;
            }
            else
            {
                sequence = this._options.BreakSequence;
            }
            switch (sequence)
            {
                default:
                    this._channel.SendBreak(breakLength);
                    return;
                case Rebex.TerminalEmulation.BreakSequence.CtrlC:
                    this.Send(BREAK_CTRLC, 0, BREAK_CTRLC.Length);
                    return;
                case Rebex.TerminalEmulation.BreakSequence.CtrlX:
                    this.Send(BREAK_CTRLX, 0, BREAK_CTRLX.Length);
                    return;
                case Rebex.TerminalEmulation.BreakSequence.CtrlZ:
                    this.Send(BREAK_CTRLZ, 0, BREAK_CTRLZ.Length);
                    return;
            }
        }
        
        /// <summary>
        /// True maps to Merge, which folds the channel's extended data into the normal stream;
        /// false maps to Ignore, which drops it. The getter reports true only for Merge, so any
        /// other mode set directly on the channel reads back as false.
        /// </summary>
        public override bool TreatExtendedDataAsNormal
        {
            get
            {
                return (this._channel.ExtendedDataMode == Rebex.Net.SshChannelExtendedDataMode.Merge);
            }
            set
            {
                if (value)
                {
                    this._channel.ExtendedDataMode = Rebex.Net.SshChannelExtendedDataMode.Merge;
                    return;
                }
                this._channel.ExtendedDataMode = Rebex.Net.SshChannelExtendedDataMode.Ignore;
            }
        }
        
        /// <summary>
        /// Idempotent: the flag is checked first and set last, and a null channel is skipped so the
        /// instance is still marked closed.
        /// </summary>
        public override void Close()
        {
            if ((true == this._closed))
            {
                return;
            }
            if ((null != this._channel))
            {
                this._channel.Close();
            }
            this._closed = true;
        }
        
        /// <summary>
        /// One-byte ASCII control codes sent by SendBreak: 3 is Ctrl+C, 24 is Ctrl+X and 26 is
        /// Ctrl+Z.
        /// </summary>
        private static readonly byte[] BREAK_CTRLC = new byte[] {
                3};
        
        private static readonly byte[] BREAK_CTRLX = new byte[] {
                24};
        
        private static readonly byte[] BREAK_CTRLZ = new byte[] {
                26};
    }
    
    /// <summary>
    /// Holds message text as constants; the private constructor prevents instances.
    /// </summary>
    internal class Messages
    {
        
        public const string MissingCredentials = "Either private key or password must be specified.";
        
        public const string NotConnected = "Not connected to the server.";
        
        public const string NotAuthenticated = "Not authenticated to the server.";
        
        public const string ConnectInProgress = "Already connecting to the server.";
        
        public const string AlreadyConnected = "Already connected to the server.";
        
        public const string AlreadyAuthenticated = "Already authenticated to the server.";
        
        public const string TargetNameNeeded = "Target host name needs to be specified for GSSAPI authentication.";
        
        public const string DisposedWhileRunning = "Ssh object was disposed while an operation was in progress.";
        
        public const string WrongPlatform = "This version of Rebex SSH Shell does not support .NET Compact Framework. Please use the CF version.";
        
        private Messages()
        {
        }
    }
}

namespace Rebex.TerminalEmulation
{
    using SshShellInternals;
    using System;
    using System.Drawing.Printing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Rebex;
    using Rebex.Net;
    
    /// <summary>
    /// Owns a single Ssh instance that is created in the constructor, never replaced because the
    /// field is readonly, and disposed with the control.
    /// </summary>
    public class SshTerminalControl : Rebex.TerminalEmulation.TerminalControl
    {
        
        private const string ServerNameDefault = "";
        
        private const int ServerPortDefault = 22;
        
        private const string UserNameDefault = "";
        
        private const string UserPasswordDefault = "";
        
        private readonly Rebex.Net.Ssh _ssh;
        
        /// <summary>
        /// Never null, because the ServerName setter rejects null; Connect relies on this when it
        /// calls Trim.
        /// </summary>
        private string _serverName = ServerNameDefault;
        
        private int _serverPort = ServerPortDefault;
        
        private Rebex.Net.SshParameters _serverParameters;
        
        /// <summary>
        /// Never null, because the UserName setter rejects null. The password and the private key,
        /// by contrast, can be null and are passed to login unchanged.
        /// </summary>
        private string _userName = UserNameDefault;
        
        private string _userPassword = UserPasswordDefault;
        
        private Rebex.Net.SshPrivateKey _userPrivateKey;
        
        /// <summary>
        /// Passes straight through to the session; it is hidden from the property grid and not
        /// serialized by the designer.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        public Rebex.Net.Proxy Proxy
        {
            get
            {
                return this._ssh.Proxy;
            }
            set
            {
                this._ssh.Proxy = value;
            }
        }
        
        /// <summary>
        /// Accepts any non-null string, including blank or padded ones; trimming and host
        /// validation happen only when a connection is started.
        /// </summary>
        [System.ComponentModel.DefaultValue(ServerNameDefault)]
        [System.ComponentModel.Description("Gets or sets the server address - either a hostname or a dotted string IP address.")]
        public string ServerName
        {
            get
            {
                return this._serverName;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("value");
                }
                this._serverName = value;
            }
        }
        
        /// <summary>
        /// Not range-checked here; values outside 1 to 65535 are rejected when Connect or
        /// BeginConnect runs.
        /// </summary>
        [System.ComponentModel.DefaultValue(ServerPortDefault)]
        [System.ComponentModel.Description("Gets or sets the server port. Default value is 22.")]
        public int ServerPort
        {
            get
            {
                return this._serverPort;
            }
            set
            {
                this._serverPort = value;
            }
        }
        
        /// <summary>
        /// Handed to login as is, including null.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Rebex.Net.SshParameters ServerParameters
        {
            get
            {
                return this._serverParameters;
            }
            set
            {
                this._serverParameters = value;
            }
        }
        
        [System.ComponentModel.DefaultValue(UserNameDefault)]
        [System.ComponentModel.Description("Gets or sets the username to be used to authenticate to the server.")]
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("value");
                }
                this._userName = value;
            }
        }
        
        /// <summary>
        /// Unlike UserName, this setter accepts null.
        /// </summary>
        [System.ComponentModel.DefaultValue(UserPasswordDefault)]
        [System.ComponentModel.Description("Gets or sets the password to be used to authenticate to the server.")]
        public string UserPassword
        {
            get
            {
                return this._userPassword;
            }
            set
            {
                this._userPassword = value;
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        public Rebex.Net.SshPrivateKey UserPrivateKey
        {
            get
            {
                return this._userPrivateKey;
            }
            set
            {
                this._userPrivateKey = value;
            }
        }
        
        /// <summary>
        /// Read live from the session, so its value depends on the session's current connection
        /// rather than on anything stored by the control.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string Fingerprint
        {
            get
            {
                return this._ssh.Fingerprint;
            }
        }
        
        /// <summary>
        /// Hidden from IntelliSense and the property grid; get and set simply defer to the base
        /// control.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }
        
        public Rebex.ILogWriter LogWriter
        {
            get
            {
                return this._ssh.LogWriter;
            }
            set
            {
                this._ssh.LogWriter = value;
            }
        }
        /// <summary>
        /// Backing delegate for the Connected event; OnConnected invokes it after a successful
        /// Connect or EndConnect.
        /// </summary>
        private System.EventHandler connectedHandler;
        
        /// <summary>
        /// Add and remove are synchronized on the instance, and Combine and Remove build new
        /// delegates, so a handler list read earlier is never changed afterwards.
        /// </summary>
        public event System.EventHandler Connected {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.connectedHandler = ((System.EventHandler)(System.Delegate.Combine(this.connectedHandler, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.connectedHandler = ((System.EventHandler)(System.Delegate.Remove(this.connectedHandler, value)));
            }
        }
        
        /// <summary>
        /// The handler is copied to a local first, so a concurrent remove between the null check
        /// and the call cannot cause a call through null.
        /// </summary>
        protected virtual void OnConnected(System.EventArgs e)
        {
            System.EventHandler handler = this.connectedHandler;
            if ((handler != null))
            {
                handler(this, e);
            }
        }
        
        /// <summary>
        /// Runs the base handling first, then disconnects the session.
        /// </summary>
        protected override void OnDisconnected(System.EventArgs e)
        {
            base.OnDisconnected(e);
            this._ssh.Disconnect();
        }
        
        public SshTerminalControl() : 
                base()
        {
            this._ssh = new Rebex.Net.Ssh();
        }
        
        /// <summary>
        /// The session is disposed only on an explicit Dispose (disposing is true), after the base
        /// control has been disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                this._ssh.Dispose();
            }
        }
        
        /// <summary>
        /// Validation runs in a fixed order: bound session, empty host, invalid host, then port
        /// range. For example, "  host  " is trimmed to "host" before checking, and port 0 throws.
        /// If CombinedLogin throws, the finally block disconnects the session and the exception
        /// propagates; Bind and the Connected event happen only after a successful login.
        /// </summary>
        public void Connect()
        {
            if (this._ssh.IsBound)
            {
                throw new Rebex.Net.SshException("Already connected to the server.");
            }
            System.String serverHost = this._serverName.Trim();
            if ((serverHost.Length == 0))
            {
                throw new Rebex.Net.SshException("Hostname cannot be empty.");
            }
            if ((Rebex.Net.ProxySocket.IsValidHost(serverHost) == false))
            {
                throw new Rebex.Net.SshException("Hostname is invalid.");
            }
            if (((this._serverPort < 1) 
                        || (this._serverPort > 65535)))
            {
                throw new Rebex.Net.SshException("Port is out of range of valid values.");
            }
            bool connected = false;
            try
            {
                this._ssh.CombinedLogin(serverHost, this._serverPort, this._serverParameters, this._userName, this._userPassword, this._userPrivateKey);
                connected = true;
            }
            finally
            {
                if ((connected == false))
                {
                    this._ssh.Disconnect();
                }
            }
            base.Bind(this._ssh);
            this.OnConnected(System.EventArgs.Empty);
        }
        
        /// <summary>
        /// Validates synchronously with the same checks as Connect, so bad settings throw here on
        /// the caller's thread; login failures surface later from EndConnect.
        /// </summary>
        public System.IAsyncResult BeginConnect(System.AsyncCallback callback, object state)
        {
            if (this._ssh.IsBound)
            {
                throw new Rebex.Net.SshException("Already connected to the server.");
            }
            System.String serverHost = this._serverName.Trim();
            if ((serverHost.Length == 0))
            {
                throw new Rebex.Net.SshException("Hostname cannot be empty.");
            }
            if ((Rebex.Net.ProxySocket.IsValidHost(serverHost) == false))
            {
                throw new Rebex.Net.SshException("Hostname is invalid.");
            }
            if (((this._serverPort < 1) 
                        || (this._serverPort > 65535)))
            {
                throw new Rebex.Net.SshException("Port is out of range of valid values.");
            }
            return this._ssh.BeginConnectLogin(serverHost, this._serverPort, this._serverParameters, this._userName, this._userPassword, this._userPrivateKey, callback, state);
        }
        
        /// <summary>
        /// Expects the result returned by BeginConnect. A failure rethrown by EndConnectLogin
        /// disconnects the session before it propagates, and success binds the control and raises
        /// Connected exactly as Connect does.
        /// </summary>
        public void EndConnect(System.IAsyncResult asyncResult)
        {
            bool connected = false;
            try
            {
                this._ssh.EndConnectLogin(asyncResult);
                connected = true;
            }
            finally
            {
                if ((connected == false))
                {
                    this._ssh.Disconnect();
                }
            }
            base.Bind(this._ssh);
            this.OnConnected(System.EventArgs.Empty);
        }
        
        /// <summary>
        /// Unbinds the control first, then disconnects only if the session still reports bound. The
        /// OnDisconnected call runs the override above, which calls Disconnect on the session a
        /// second time.
        /// </summary>
        public void Disconnect()
        {
            base.Unbind();
            if (this._ssh.IsBound)
            {
                this._ssh.Disconnect();
                this.OnDisconnected(System.EventArgs.Empty);
            }
        }
    }
}
