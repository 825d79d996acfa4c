using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using Rebex;
using Rebex.Net;

using Rebex.TerminalEmulation;

namespace Rebex.Net
{
	// *************************************************************************
	// *************************************************************************
	//
	//
	//	Class:       Rebex.Net.Ssh
	//	Superclass:  Rebex.Net.NetworkSession, IDisposable, IShellChannelFactory
	//	Purpose:     SSH session.
	//
	//
	// *************************************************************************
	// *************************************************************************

	/// <summary>
	/// Defines a secure shell client connector.
	/// </summary>
	/// <include file='include/ssh.doc.xml' path='doc/class[@name="Ssh"]/*' />
	public class Ssh :
			NetworkSession,
			IDisposable,
			IShellChannelFactory
	{
		/// <summary>
		/// Occurs for every textual message received during the connection negotiation.
		/// </summary>
		/// <include file='include/ssh.doc.xml' path='doc/event[@name="BannerReceived"]/*' />
		/// <see cref="SshMessageEventHandler"/>
		/// <see cref="SshMessageEventArgs"/>
		public event SshMessageEventHandler BannerReceived;

		/// <summary>
		/// Occurs when the server's fingerprint needs to be approved.
		/// </summary>
		/// <include file='include/ssh.doc.xml' path='doc/event[@name="FingerprintCheck"]/*' />
		/// <see cref="SshFingerprintEventHandler"/>
		/// <see cref="SshFingerprintEventArgs"/>
		public event SshFingerprintEventHandler FingerprintCheck;

		/// <summary>
		/// Gets the disposition of the object.
		/// </summary>
		/// <value>
		/// <b>True</b> if the object was disposed by calling <see cref="Ssh.Dispose()"/>;
		/// otherwise, <b>false</b>.
		/// </value>
		/// <remarks>
		/// <para>For more information about closing and disposing resources,
		/// see <see href="frlrfsystemidisposableclasstopic.htm" target="_blank">
		/// Implementing a Dispose Method</see> at Microsoft Developer Network.</para>
		/// </remarks>
		public bool IsDisposed { get { return this._disposed; } }

		internal bool IsBound { get { return this._session != null; } }

		/// <summary>
		/// Default port number for SSH servers.
		/// </summary>
		/// <include file='include/ssh.doc.xml' path='doc/field[@name="DefaultPort"]/*' />
		public const int DefaultPort = 22;

		internal const string Name = "Ssh";

		private ISocketFactory _factory;

		private bool _disposed = false;
		private bool _connecting = false;
		private bool _authenticated = false;

		private Encoding _encoding = Encoding.Default;
		private int _timeout = (60 * 1000);

		private SshSession _session;
		private bool _ownsSession;

		private object _sync = new object();

		/// <summary>
		/// Initializes a new instance of the <b>Ssh</b> class with default settings.
		/// </summary>
		/// <include file='include/ssh.doc.xml' path='doc/ctor[@name="Ssh"]/*' />
		public Ssh()
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				throw new NotSupportedException("This version of Rebex SSH Shell does not support .NET Compact Framework. Please use the CF version.");
			}

			ResetState();
		}

		internal void WriteLog(LogLevel level, SshShellInternals.LogArea area, string message, byte[] data, int offset, int count)
		{
			if (LogWriter != null && LogWriter.Level <= level)
			{
				LogWriter.Write(level, GetType(), InstanceId, area.ToString(), message, data, offset, count);
			}
		}

		internal void WriteLog(LogLevel level, SshShellInternals.LogArea area, string format, params object[] args)
		{
			if (LogWriter != null && LogWriter.Level <= level)
			{
				string message;

				if (args == null || args.Length == 0)
					message = format;
				else
					message = string.Format(format, args);

				LogWriter.Write(level, GetType(), InstanceId, area.ToString(), message);
			}
		}

		/// <summary>
		/// Releases all resources used by this <b>Ssh</b> object.
		/// </summary>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Dispose()"]/*' />
		/// <remarks>
		/// <para>For more information about closing and disposing resources,
		/// see <see href="frlrfsystemidisposableclasstopic.htm" target="_blank">
		/// Implementing a Dispose Method</see> at Microsoft Developer Network.</para>
		/// </remarks>
		public void Dispose()
		{
			// note: this method is public and not inherited from Dispose, see:
			// <http://msdn.microsoft.com/en-us/library/b1yfkh5e%28VS.80%29.aspx>

			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <b>Ssh</b> and optionally releases
		/// the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <b>true</b> to release both managed and unmanaged resources;
		/// <b>false</b> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			this._disposed = true;

			if (disposing)
			{
				ReleaseSession();
			}
			else
			{
				ResetState();
			}
		}

		// free managed resources
		private void ReleaseSession()
		{
			// close the session if we use bundled session
			if (_ownsSession)
			{
				try { if (_session != null) _session.Close(); }
				catch (Exception ex) { WriteLog(LogLevel.Error, SshShellInternals.LogArea.Info, "Error while shutting down the SSH session: {0}", ex); }
			}

			// reset the state to defaults
			if (!_disposed)
			{
				ResetState();
			}
		}

		private Exception ProcessException(SocketException ex)
		{
			ProcessException((Exception) ex);

			ReleaseSession();

			return new SshException(ProxySocketException.GetSocketExceptionMessage(ex), ex);
		}

		private void ProcessException(Exception ex)
		{
			if (LogWriter != null)
			{
				WriteLog(LogLevel.Error, SshShellInternals.LogArea.Info, ex.ToString());
			}

			if (_disposed && !(ex is System.ObjectDisposedException))
			{
				throw new SshException("Ssh object was disposed while an operation was in progress.", ex);
			}
		}

		// reset the state to defaults
		private void ResetState()
		{
			lock (_sync)
			{
				_session = null;
				_ownsSession = false;
				_connecting = false;
				_authenticated = false;
				ServerName = null;
				ServerPort = 0;
				UserName = null;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <b>Ssh</b> and performs other
		/// cleanup operations before the <b>Ssh</b> is reclaimed by garbage collection.
		/// </summary>
		~Ssh() { Dispose(false); }

		private void CheckConnected()
		{
			if (_disposed)
				throw new ObjectDisposedException(Name);

			if (_session == null)
				throw new InvalidOperationException("Not connected to the server.");
		}

		private void CheckAuthenticated()
		{
			CheckConnected();

			if (!_authenticated)
				throw new InvalidOperationException("Not authenticated to the server.");
		}

		// start an async operation
		private IAsyncResult BeginAsync(AsyncCallback asyncCallback, object asyncState, MethodInfo methodInfo, params object[] args)
		{
			if (args == null)
				args = new object[1];

			SshShell.Async.AsyncMethodResult result = new SshShell.Async.AsyncMethodResult(
				this,
				methodInfo,
				asyncCallback,
				asyncState,
				args);

			result.Start();

			return result;
		}

		// end an async operation
		private object EndAsync(IAsyncResult asyncResult, MethodBase expectedMethod)
		{
			SshShell.Async.AsyncMethodResult result = asyncResult as SshShell.Async.AsyncMethodResult;

			MethodInfo asyncMethod = expectedMethod as MethodInfo;

			if (result == null || asyncMethod == null)
			{
				throw new ArgumentException(
					String.Format(
						System.Globalization.CultureInfo.InvariantCulture,
						"The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.",
						expectedMethod.Name), "asyncResult");
			}

			object obj = result.End(this, asyncMethod);

			Exception ex = obj as Exception;

			if (ex != null)
			{
				throw new SshException(ex.Message, ex);
			}

			return obj;
		}

		#region Connect

		/// <summary>
		/// Negotiates the connection with the <see cref="Ssh"/> server.
		/// </summary>
		/// <param name="serverName">
		/// The <b>String</b> that contains name of the server to connect to.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Connect(System.String)"]/*' />
		/// <see cref="Connect(String serverName, Int32 serverPort)">Ssh.Connect(String,Int32)</see>
		/// <see cref="Connect(String serverName, Int32 serverPort, SshParameters parameters)">Ssh.Connect(String,Int32,SshParameters)</see>
		/// <see cref="BeginConnect(String serverName, Int32 serverPort, SshParameters parameters, AsyncCallback callback, Object asyncState)">Ssh.BeginConnect(String,Int32,SshParameters,AsyncCallback,Object)</see>
		public void Connect(string serverName)
		{
			Connect(serverName, DefaultPort, null);
		}

		/// <summary>
		/// Negotiates the connection with the <see cref="Ssh"/> server with
		/// default parameters.
		/// </summary>
		/// <param name="serverName">
		/// The <b>String</b> that contains name of the server to connect to.
		/// </param>
		/// <param name="serverPort">
		/// The <b>Int32</b> that contains network port of the SSH server.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Connect(System.String,System.Int32)"]/*' />
		/// <see cref="Connect(String serverName)">Ssh.Connect(String)</see>
		/// <see cref="Connect(String serverName, Int32 serverPort, SshParameters parameters)">Ssh.Connect(String,Int32,SshParameters)</see>
		/// <seealso cref="Ssh.DefaultPort"/>
		/// <seealso cref="Ssh.BeginConnect(String,Int32,SshParameters,AsyncCallback,Object)"/>
		public void Connect(string serverName, int serverPort)
		{
			Connect(serverName, serverPort, null);
		}

		/// <summary>
		/// Negotiates the connection with the <see cref="Ssh"/> server.
		/// </summary>
		/// <param name="serverName">
		/// The <b>String</b> that contains name of the server to connect to.
		/// </param>
		/// <param name="serverPort">
		/// The <b>Int32</b> that contains network port of the SSH server.
		/// </param>
		/// <param name="parameters">
		/// The <see cref="SshParameters"/> object that specifies parameters of the connection.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Connect(System.String,System.Int32,Rebex.Net.SshParameters)"]/*' />
		/// <exception cref="System.ArgumentException">
		/// <paramref name="serverName"/> is empty or <b>null</b>.
		/// </exception>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="serverPort"/> is not in valid range.
		/// </exception>
		/// <see cref="Connect(String serverName)">Ssh.Connect(String)</see>
		/// <see cref="Connect(String serverName, Int32 serverPort)">Ssh.Connect(String,Int32)</see>
		/// <see cref="BeginConnect(String serverName, Int32 serverPort, SshParameters parameters, AsyncCallback callback, Object asyncState)">Ssh.BeginConnect(String,Int32,SshParameters,AsyncCallback,Object)</see>
		public void Connect(string serverName, int serverPort, SshParameters parameters)
		{
			if (serverName == null)
			{
				throw new ArgumentNullException("serverName", "Hostname cannot be null.");
			}

			serverName = serverName.Trim();

			if (serverName.Length == 0)
			{
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			}

			if (!ProxySocket.IsValidHost(serverName))
			{
				throw new ArgumentException("Hostname is invalid.", "serverName");
			}

			if (serverPort < 1 || serverPort > 65535)
			{
				throw ExceptionHelper.ArgumentOutOfRange("serverPort", serverPort, "Port is out of range of valid values.");
			}

			lock (_sync)
			{
				if (_connecting)
					throw new InvalidOperationException("Already connecting to the server.");

				if (_session != null)
					throw new InvalidOperationException("Already connected to the server.");

				// mark the class as busy
				_connecting = true;
			}

			try
			{
				ISocketFactory socketFactory = _factory;

				if (socketFactory == null)
					socketFactory = new Proxy();

				WriteLog(LogLevel.Info, SshShellInternals.LogArea.Info, "Connecting to {0}:{1} using {2} {3}.", serverName, serverPort, Name, base.GetType().Assembly.GetName().Version);
				if (_factory != null)
				{
					WriteLog(LogLevel.Info, SshShellInternals.LogArea.Info, "Using proxy {0}.", _factory);
				}

				// create and connect underlaying socket
				ISocket socket = socketFactory.CreateSocket();

				socket.Timeout = _timeout;
				socket.Connect(serverName, serverPort);

				SshSession session = new SshSession(socket);

				// delegate events
				session.BannerReceived += this.OnBannerReceived;
				session.FingerprintCheck += this.OnFingerprintCheck;

				if (LogWriter != null)
				{
					// decorate log preffixing session object signature
					session.LogWriter = new SshShell.Logging.PrefixLogWriter(LogWriter, GetType(), InstanceId, null);
				}
				session.Timeout = _timeout;

				session.Parameters = parameters;

				// negotiate connection parameters
				session.Negotiate();

				this._session = session;
				this._ownsSession = true;
				this.ServerName = serverName;
				this.ServerPort = serverPort;

				// log some basic information about the negotiation result
				WriteLog(LogLevel.Info, SshShellInternals.LogArea.Info, "Server: {0}", session.ServerIdentification);
				WriteLog(LogLevel.Info, SshShellInternals.LogArea.Info, "Fingerprint: {0}", session.Fingerprint);
				WriteLog(LogLevel.Info, SshShellInternals.LogArea.Info, "Cipher info: {0}", session.Cipher);
			}
			catch (SocketException ex)
			{
				throw ProcessException(ex);
			}
			catch (Exception ex)
			{
				ReleaseSession();

				ProcessException(ex);

				throw;
			}
			finally
			{
				lock (_sync)
				{
					// no longer busy
					_connecting = false;
				}
			}
		}

		private void OnBannerReceived(object sender, SshMessageEventArgs e)
		{
			if (BannerReceived != null)
			{
				// forward the event
				BannerReceived(this, e);
			}
		}

		private void OnFingerprintCheck(object sender, SshFingerprintEventArgs e)
		{
			if (FingerprintCheck != null)
			{
				// forward the event
				FingerprintCheck(this, e);
			}
			else
			{
				// no handler, fingerprint is accepted by default
				e.Accept = true;
			}
		}

		#endregion

		#region Logout

		/// <summary>
		/// Closes the session.
		/// </summary>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Disconnect"]/*' />
		/// <exception cref="SshException">
		/// An error occurred while closing the underlying network connection. It can also indicate
		/// internal error.
		/// </exception>
		/// <see cref="BeginDisconnect"/>
		public void Disconnect()
		{
			lock (_sync)
			{
				ReleaseSession();
			}
		}

		#endregion

		#region Login

		/// <summary>
		/// Authenticates user using provided password.
		/// </summary>
		/// <param name="userName">
		/// The <b>String</b> that contains name of the user used in the SSH session.
		/// </param>
		/// <param name="password">
		/// The <b>String</b> that contains user's password.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Login(System.String,System.String)"]/*' />
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="password"/> is <b>null</b>.
		/// </exception>
		/// <seealso cref="Login(String userName, SshPrivateKey privateKey)"/>
		/// <seealso cref="Login(String userName, String password, SshPrivateKey privateKey)"/>
		/// <seealso cref="BeginLogin(String userName, String password, SshPrivateKey privateKey, AsyncCallback callback, Object asyncState)"/>
		/// <seealso cref="Login(SshGssApiCredentials credentials)"/>
		public void Login(string userName, string password)
		{
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}

			Login(userName, password, null);
		}

		/// <summary>
		/// Authenticates user using provided private key.
		/// </summary>
		/// <param name="userName">
		/// The <b>String</b> that contains name of the user used in the SSH session.
		/// </param>
		/// <param name="privateKey">
		/// The <see cref="SshPrivateKey"/> to use for user authentication.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Login(System.String,Rebex.Net.SshPrivateKey)"]/*' />
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="privateKey"/> is <b>null</b>.
		/// </exception>
		/// <seealso cref="Login(String userName, String password)"/>
		/// <seealso cref="Login(String userName, String password, SshPrivateKey privateKey)"/>
		/// <seealso cref="BeginLogin(String userName, String password, SshPrivateKey privateKey, AsyncCallback callback, Object asyncState)"/>
		/// <seealso cref="Login(SshGssApiCredentials credentials)"/>
		public void Login(string userName, SshPrivateKey privateKey)
		{
			if (privateKey == null)
			{
				throw new ArgumentNullException("privateKey");
			}

			Login(userName, null, privateKey);
		}

		/// <summary>
		/// Authenticates user using provided password or private key.
		/// </summary>
		/// <param name="userName">
		/// The <b>String</b> that contains name of the user used in the SSH session.
		/// </param>
		/// <param name="password">
		/// The <b>String</b> that contains user's password or <b>null</b> if password is not
		/// generally used.
		/// </param>
		/// <param name="privateKey">
		/// The <see cref="SshPrivateKey"/> to use for user authentication.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Login(System.String,System.String,Rebex.Net.SshPrivateKey)"]/*' />
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="userName"/> is <b>null</b>.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// Both <paramref name="password"/> and <paramref name="privateKey"/> are <b>null</b>.
		/// </exception>
		/// <seealso cref="Login(String userName, String password)"/>
		/// <seealso cref="Login(String userName, SshPrivateKey privateKey)"/>
		/// <seealso cref="BeginLogin(String userName, String password, SshPrivateKey privateKey, AsyncCallback callback, Object asyncState)"/>
		/// <seealso cref="Login(SshGssApiCredentials credentials)"/>
		public void Login(string userName, string password, SshPrivateKey privateKey)
		{
			if (userName == null)
				throw new ArgumentNullException("userName");

			if (password == null && privateKey == null)
				throw new ArgumentException("Either private key or password must be specified.");

			lock (_sync)
			{
				if (_authenticated)
					throw new InvalidOperationException("Already authenticated to the server.");

				try
				{
					CheckConnected();

					if (_session == null)
						throw new InvalidOperationException("Not connected to the server.");

					// authenticate the session
					_session.Authenticate(userName, password, privateKey);
					UserName = _session.UserName;
					_authenticated = true;
				}
				catch (SocketException ex)
				{
					throw ProcessException(ex);
				}
				catch (Exception ex)
				{
					ReleaseSession();

					ProcessException(ex);

					throw;
				}
			}
		}

		/// <summary>
		/// Authenticates user using provided GSSAPI credentials.
		/// </summary>
		/// <param name="credentials">
		/// The <see cref="SshGssApiCredentials"/> to use for user authentication.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Login(Rebex.Net.SshGssApiCredentials)"]/*' />
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="credentials"/> is <b>null</b>.
		/// </exception>
		public void Login(SshGssApiCredentials credentials)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException("credentials");
			}

			lock (_sync)
			{
				if (_authenticated)
					throw new InvalidOperationException("Already authenticated to the server.");

				try
				{
					CheckConnected();

					if (_session == null)
						throw new InvalidOperationException("Not connected to the server.");

					credentials = credentials.Clone();

					if (credentials.TargetName == null)
					{
						if (ServerName == null)
						{
							throw new InvalidOperationException("Target host name needs to be specified for GSSAPI authentication.");
						}

						credentials.TargetName = ServerName;
					}

					// authenticate the session
					_session.Authenticate(credentials);
					UserName = _session.UserName;
					_authenticated = true;
				}
				catch (SocketException ex)
				{
					throw ProcessException(ex);
				}
				catch (Exception ex)
				{
					ReleaseSession();

					ProcessException(ex);

					throw;
				}
			}
		}

		#endregion

		#region SshSession

		/// <summary>
		/// Attaches <b>Ssh</b> to a pre-negotiated <see cref="SshSession"/> object.
		/// </summary>
		/// <param name="session">
		/// The <b>SshSession</b> to attach to.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="Bind(Rebex.Net.SshSession)"]/*' />
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="session"/> is <b>null</b>.
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// The <paramref name="session"/> hasn't been authenticated.
		/// </exception>
		public void Bind(SshSession session)
		{
			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			if (!session.Authenticated)
			{
				throw new InvalidOperationException("Not authenticated to the server.");
			}

			lock (_sync)
			{
				if (_disposed)
					throw new ObjectDisposedException(Name);

				if (_connecting || _session != null)
					throw new InvalidOperationException("Already connected to the server.");

				_session = session;
				_ownsSession = false;
				_authenticated = true;
				this.ServerName = session.ServerName;
				this.ServerPort = session.ServerPort;
				this.UserName = session.UserName;
			}
		}

		//
		// Combines Connect and Login calls.
		//
		internal void CombinedLogin(
			string serverName, int serverPort, SshParameters parameters,
			string userName, string password, SshPrivateKey privateKey)
		{
			Connect(serverName, serverPort, parameters);
			Login(userName, password, privateKey);
		}

		#endregion

		/// <summary>
		/// Executes the <paramref name="command"/> on the SSH server and returns the results in
		/// an instance of <see cref="Shell"/>.
		/// </summary>
		/// <param name="command">
		/// The command to execute on the SSH server.
		/// </param>
		/// <returns>
		/// The <see cref="Shell"/> object that is attached to the standard output and
		/// standard error stream of the server-side process. Input is not enabled and
		/// user cannot write anything to the process.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="StartCommand(System.String)"]/*' />
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="command"/> is <b>null</b>.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="command"/> is empty.
		/// </exception>
		/// <seealso cref="StartShell(ShellMode mode)"/>
		/// <seealso cref="StartVirtualTerminal(TerminalOptions options, Int32 columns, Int32 rows)">StartVirtualTerminal(…)</seealso>
		/// <seealso cref="BeginStartCommand(String command, AsyncCallback callback, Object asyncState)"/>
		/// <seealso cref="Rebex.TerminalEmulation.Shell"/>
		/// <seealso cref="Rebex.TerminalEmulation.Shell.ExitCode"/>
		/// <seealso cref="Rebex.TerminalEmulation.Shell.Signal"/>
		/// <seealso cref="Rebex.TerminalEmulation.Shell.ErrorReason"/>
		/// <seealso cref="Rebex.TerminalEmulation.Shell.Error"/>
		public Shell StartCommand(string command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			if (command.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "command");
			}

			try
			{
				CheckAuthenticated();

				SshChannel channel = _session.OpenSession();

				channel.ExtendedDataMode = SshChannelExtendedDataMode.Merge;

				channel.RequestExec(command);

				Shell shell = new SshShellInternals.SshChannelShell(this, channel, ShellChannelOptions.ExitCodeRequested);

				shell.Timeout = _timeout;

				return shell;
			}
			catch (SocketException ex)
			{
				throw ProcessException(ex);
			}
			catch (Exception ex)
			{
				ProcessException(ex);

				throw;
			}
		}

		/// <summary>
		/// Starts a remote shell with specified <paramref name="mode"/>.
		/// </summary>
		/// <param name="mode">
		/// The mode to start the shell in.
		/// </param>
		/// <returns>The <see cref="Shell"/> object.</returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="StartShell(Rebex.TerminalEmulation.ShellMode)"]/*' />
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="mode"/> is out of range of valid values.
		/// </exception>
		/// <seealso cref="StartCommand(String command)">StartCommand(String)</seealso>
		/// <seealso cref="StartVirtualTerminal(TerminalOptions options, Int32 columns, Int32 rows)">StartVirtualTerminal(…)</seealso>
		/// <seealso cref="Rebex.TerminalEmulation.Shell"/>
		/// <seealso cref="Rebex.TerminalEmulation.ShellMode"/>
		/// <seealso cref="BeginStartShell(ShellMode mode, AsyncCallback callback, Object asyncState)"/>
		public Shell StartShell(ShellMode mode)
		{
			switch (mode)
			{
				case ShellMode.Prompt:
				case ShellMode.WellKnownShell:
					break;

				default:
					throw ExceptionHelper.ArgumentOutOfRange("mode", mode, "Argument is out of range of valid values.");
			}

			try
			{
				CheckAuthenticated();

				ShellChannelOptions channelOptions;

				// create a new session channel and start shell (session should only contains one shell)
				SshChannel channel = _session.OpenSession();

				// specify session behavior
				channelOptions = (ShellChannelOptions.ExitCodeRequested | ShellChannelOptions.ExtendedData);

				// setup pseudo-terminal (or not if a well-known shell is used)
				if (mode != ShellMode.WellKnownShell)
				{
					channelOptions |= ShellChannelOptions.PseudoTerminalRequested;

					// create pseudoterminal and start shell
					channel.RequestPseudoTerminal(SshShellInternals.SshShellChannel.DefaultTerminalName, SshShellInternals.SshShellChannel.DefaultTerminalWidth, SshShellInternals.SshShellChannel.DefaultTerminalHeight);
				}

				channel.RequestShell();

				// create the class
				SshShellInternals.SshChannelShell shell = new SshShellInternals.SshChannelShell(this, channel, channelOptions);

				shell.Timeout = _timeout;

				// detect if the shell is known (supports echo, etc...)
				if (mode == ShellMode.WellKnownShell)
				{
					shell.DetectWellKnownShell();
				}

				return shell;
			}
			catch (SocketException ex)
			{
				throw ProcessException(ex);
			}
			catch (Exception ex)
			{
				ProcessException(ex);

				throw;
			}
		}

		/// <summary>
		/// Starts a remote shell in the emulated mode using the specified options.
		/// </summary>
		/// <param name="options">
		/// The <see cref="TerminalOptions"/> controlling various aspects of interaction with
		/// terminal emulation component.
		/// </param>
		/// <param name="columns">
		/// The width of the terminal in characters.
		/// </param>
		/// <param name="rows">
		/// The height of the terminal in characters.
		/// </param>
		/// <returns>
		/// The <see cref="VirtualTerminal"/> object that can be used for further interaction with
		/// the remote shell.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="StartVirtualTerminal(Rebex.TerminalEmulation.TerminalOptions,System.Int32,System.Int32)"]/*' />
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// Value of the <paramref name="columns"/> or <paramref name="rows"/> is not in valid
		/// range.
		/// </exception>
		/// <seealso cref="VirtualTerminal"/>
		/// <seealso cref="VirtualTerminal.StartCommand(String command)">VirtualTerminal.StartCommand(String)</seealso>
		/// <seealso cref="StartCommand(String command)">StartCommand(String)</seealso>
		/// <seealso cref="StartShell(ShellMode mode)">StartShell(ShellMode)</seealso>
		/// <seealso cref="TerminalEmulation.VirtualTerminal.BeginStartCommand(String command, AsyncCallback callback, Object asyncState)">BeginStartCommand(String, AsyncCallback, Object asyncState)</seealso>
		/// <seealso cref="BeginStartVirtualTerminal(TerminalOptions options, Int32 columns, Int32 rows, AsyncCallback callback, Object asyncState)"/>
		public VirtualTerminal StartVirtualTerminal(TerminalOptions options, int columns, int rows)
		{
			try
			{
				CheckAuthenticated();

				VirtualTerminal terminal = new VirtualTerminal(columns, rows);

				if (options != null)
				{
					terminal.Options = options;
				}

				bool success = false;

				try
				{
					// associate virtual terminal with the session
					terminal.Bind(this);

					success = true;

					return terminal;
				}
				finally
				{
					if (!success)
						terminal.Dispose();
				}
			}
			catch (SocketException ex)
			{
				throw ProcessException(ex);
			}
			catch (Exception ex)
			{
				ProcessException(ex);

				throw;
			}
		}

		#region IShellChannelFactory

		ShellChannel IShellChannelFactory.CreateShellChannel(TerminalOptions options, int columns, int rows)
		{
			try
			{
				CheckAuthenticated();

				// create a new session channel with PTY
				SshChannel channel = _session.OpenSession();

				channel.RequestPseudoTerminal(options.TerminalName, columns, rows);

				// start the shell
				channel.RequestShell();

				// use extra capability of interactive shell that understands TERM and
				// supports things like terminal size change
				const ShellChannelOptions channelOptions = (
					(ShellChannelOptions.ExitCodeRequested) |
					(ShellChannelOptions.PseudoTerminalRequested) |
					(ShellChannelOptions.ExtendedData));

				return new SshShellInternals.SshShellChannel(this, channel, channelOptions, options);
			}
			catch (SocketException ex)
			{
				throw ProcessException(ex);
			}
			catch (Exception ex)
			{
				ProcessException(ex);

				throw;
			}
		}

		#endregion

		#region Check state

		/// <summary>
		/// Checks whether the Ssh is connected.
		/// </summary>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="CheckConnectionState()"]/*' />
		/// <exception cref="SshException">
		/// The state of either <see cref="Ssh"/> or <see cref="ISocket"/> is <c>Error</c>.
		/// </exception>
		/// <seealso cref="GetConnectionState()"/>
		public void CheckConnectionState()
		{
			SocketException ex = GetSocketExceptionIfNotConnected();

			if (ex == null)
			{
				return;
			}

			throw new SshException(ProxySocketException.GetSocketExceptionMessage(ex), ex);
		}

		/// <summary>
		/// Gets whether the Ssh is connected.
		/// </summary>
		/// <returns>True if the connection is ok; false otherwise.</returns>
		/// <exception cref="ObjectDisposedException">
		/// The object was disposed.
		/// </exception>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="GetConnectionState()"]/*' />
		/// <seealso cref="CheckConnectionState()"/>
		public SshConnectionState GetConnectionState()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(Name);
			}

			// uninitialized
			if (_session == null)
			{
				return new SshConnectionState(false, 0);
			}

			SocketException ex = GetSocketExceptionIfNotConnected();

			if (ex == null)
			{
				return SshConnectionState.OK;
			}

			return new SshConnectionState(false, ex.NativeErrorCode);
		}

		private SocketException GetSocketExceptionIfNotConnected()
		{
			SshSession session = this._session;

			CheckConnected();

			ISocket socket = session.Socket;

			ProxySocket proxySocket = socket as ProxySocket;

			// Mono sends no empty packet, so the probe below cannot see a dropped connection: ask the socket first
			if (proxySocket == null || socket.GetConnectionState() != SocketState.Ok)
			{
				if (socket.GetConnectionState() != SocketState.Ok)
				{
					return new SocketException(10054);
				}

				return null;
			}

			Socket s = proxySocket.Socket;

			bool prevState = s.Blocking;

			try
			{
				s.Blocking = false;

				// send an empty packet to find out whether the connection is still alive

				s.Send(new byte[1], 0, SocketFlags.None);
			}
			catch (SocketException ex)
			{
				int code = ex.NativeErrorCode;

				if (code != 10035)
				{
					ReleaseSession();
					return ex;
				}
			}

			s.Blocking = prevState;

			return null;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Returns a <see cref="String"/> that represents the currently connected
		/// <b>Ssh</b>.
		/// </summary>
		/// <returns><see cref="String"/> that represents the currently
		/// connected <b>Ssh</b>.</returns>
		public override string ToString()
		{
			return string.Format("{0}({1})", Name, InstanceId);
		}

		/// <summary>
		/// Executes a command on the SSH server and returns the results
		/// in a string.
		/// </summary>
		/// <param name="command">
		/// The command to execute on the SSH server.
		/// </param>
		/// <returns>
		/// A <b>String</b> that contains text output of the command,
		/// including error output.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="RunCommand(System.String)"]/*' />
		public string RunCommand(string command)
		{
			Shell shell = StartCommand(command);

			shell.Timeout = _timeout;

			return shell.ReadAll();
		}

		/// <summary>
		/// Opens new <see cref="VirtualTerminal"/> with default settings.
		/// </summary>
		/// <returns>
		/// The new instance of the <see cref="VirtualTerminal"/> object.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="StartVirtualTerminal()"]/*' />
		/// <seealso cref="StartVirtualTerminal(TerminalOptions options, Int32 columns, Int32 rows)"/>
		public VirtualTerminal StartVirtualTerminal()
		{
			return StartVirtualTerminal(null, SshShellInternals.SshShellChannel.DefaultTerminalWidth, SshShellInternals.SshShellChannel.DefaultTerminalHeight);
		}

		#endregion

		#region Settings

		/// <summary>
		/// Gets or sets <see cref="Rebex.Net.Proxy"/> used for the connection.
		/// </summary>
		/// <value>
		/// The <see cref="Rebex.Net.Proxy"/> used to establish the connection.
		/// </value>
		/// <remarks>
		/// <para>Use of property setter is optional if you need to set properties
		/// of your proxy object individually.</para>
		/// <para>Property value is <b>null</b> if you called the
		/// <see cref="SetSocketFactory"/> and specified a custom
		/// socket factory.</para>
		/// </remarks>
		public Proxy Proxy
		{
			get
			{
				Proxy proxy;

				lock (_sync)
				{
					if (_factory == null)
					{
						// make sure that the factory is set to Proxy
						_factory = new Proxy();
					}

					// return only if proxy is Proxy (custom factory can be set)
					proxy = _factory as Proxy;
				}

				return proxy;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				lock (_sync)
				{
					_factory = value;
				}
			}
		}

		/// <summary>
		/// Sets a <see cref="ISocket"/> factory to be used for the connection.
		/// </summary>
		/// <param name="factory">
		/// The <see cref="ISocketFactory"/> used to create a <see cref="ISocket"/> to connect.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="SetSocketFactory(Rebex.Net.ISocketFactory)"]/*' />
		public void SetSocketFactory(ISocketFactory factory)
		{
			lock (_sync)
			{
				_factory = factory;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Encoding"/> to use.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">
		/// The value specified for a set operation is <b>null</b>.
		/// </exception>
		/// <value>The <see cref="Encoding"/> to use when interacting with the SSH
		/// server. By default, <see cref="Encoding.Default"/>.</value>
		public Encoding Encoding
		{
			get { return _encoding; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				if (_encoding == value)
					return;

				_encoding = value;
			}
		}

		/// <summary>
		/// Gets or sets a number of milliseconds that this instance will wait for a
		/// blocking operation to complete. Value -1 disables the timeout.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// Value specified for a set operation is not valid.
		/// </exception>
		/// <value>An <b>Int32</b> value that specifies the time-out value of this object in
		/// milliseconds. The default value is 60000 (one minute). Value of
		/// -1 disables the timeout.</value>
		public int Timeout
		{
			get
			{
				if (_timeout == Int32.MaxValue)
					return -1;

				return _timeout;
			}
			set
			{
				if (value < -1)
				{
					throw ExceptionHelper.ArgumentOutOfRange("value", value, "Timeout is out of range of valid values.");
				}

				if (value < 1)
					_timeout = -1;
				else if (value < 1000)
					_timeout = 1000;
				else
					_timeout = value;
			}
		}

		/// <summary>
		/// Gets <see cref="System.Version"/> of the assembly containing <see cref="Ssh"/>
		/// class.
		/// </summary>
		public static Version Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version; }
		}

		/// <summary>
		/// Gets a <see cref="String"/> that represents the server's fingerprint.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// <b>Ssh</b> is not connected.
		/// </exception>
		public string Fingerprint
		{
			get
			{
				string fingerprintStr;

				lock (_sync)
				{
					if (_session == null)
					{
						throw new InvalidOperationException("Not connected to the server.");
					}

					fingerprintStr = _session.Fingerprint.ToString();
				}

				return fingerprintStr;
			}
		}

		/// <summary>
		/// Gets a <see cref="SshSession"/>.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// <b>Ssh</b> is not connected.
		/// </exception>
		public SshSession Session
		{
			get
			{
				SshSession session;

				lock (_sync)
				{
					if (_session == null)
					{
						throw new InvalidOperationException("Not connected to the server.");
					}

					session = _session;
				}

				return session;
			}
		}

		/// <summary>
		/// Gets a <see cref="EndPoint"/> of the client.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// <b>Ssh</b> is not connected.
		/// </exception>
		public EndPoint LocalEndPoint
		{
			get
			{
				EndPoint ep;

				lock (_sync)
				{
					if (_session == null)
					{
						throw new InvalidOperationException("Not connected to the server.");
					}

					ep = _session.LocalEndPoint;
				}

				return ep;
			}
		}

		/// <summary>
		/// Gets <see cref="EndPoint"/> of the server.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// <b>Ssh</b> is not connected.
		/// </exception>
		public EndPoint RemoteEndPoint
		{
			get
			{
				EndPoint ep;

				lock (_sync)
				{
					if (_session == null)
					{
						throw new InvalidOperationException("Not connected to the server.");
					}

					ep = _session.RemoteEndPoint;
				}

				return ep;
			}
		}

		#endregion

		#region Async methods

		#region Connect

		/// <summary>
		/// Ends pending asynchronous connection request.
		/// </summary>
		/// <param name="asyncResult">
		/// The <see cref="IAsyncResult"/> object that represents the pending
		/// asynchronous request.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="EndConnect(System.IAsyncResult)"]/*' />
		/// <exception cref="System.ArgumentException">
		/// <paramref name="asyncResult"/> object was not returned by a
		/// previous call to <see cref="Ssh.BeginConnect"/> on this
		/// instance.
		/// </exception>
		public void EndConnect(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, SshShellInternals.SshMethods.Connect);
		}

		/// <summary>
		/// Begins asynchronous operation to negotiate the connection with the
		/// sSSH server.
		/// </summary>
		/// <param name="serverName">
		/// The <b>String</b> that contains name of the server to connect to.
		/// </param>
		/// <param name="serverPort">
		/// The <b>Int32</b> that contains port number of the server to connect to.
		/// </param>
		/// <param name="parameters">
		/// The <see cref="SshParameters"/> object specifying the parameters of the connection.
		/// </param>
		/// <param name="callback">
		/// Optional <see cref="AsyncCallback"/> delegate to call when the
		/// asynchronous request completes.
		/// </param>
		/// <param name="state">
		/// User supplied object to carry custom data with the asynchronous
		/// request.
		/// </param>
		/// <returns>
		/// <b>IAsyncResult</b> that represents the asynchronous connection.
		/// </returns>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="serverName"/> is empty or <b>null</b>.
		/// </exception>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="serverPort"/> is not in valid range.
		/// </exception>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="BeginConnect(System.String,System.Int32,Rebex.Net.SshParameters,System.AsyncCallback,System.Object)"]/*' />
		/// <see cref="EndConnect(IAsyncResult asyncResult)" />
		public IAsyncResult BeginConnect(string serverName, int serverPort, SshParameters parameters,
			AsyncCallback callback, object state)
		{
			return BeginAsync(callback, state, SshShellInternals.SshMethods.Connect, serverName, serverPort, parameters);
		}

		#endregion

		#region Logout

		/// <summary>
		/// Begins asynchronous operation to close the session.
		/// </summary>
		/// <param name="callback">
		/// Optional <see cref="AsyncCallback"/> delegate to call when the
		/// asynchronous request completes.
		/// </param>
		/// <param name="state">
		/// User supplied object to carry custom data with the asynchronous
		/// request. Pass <b>null</b> if not needed.
		/// </param>
		/// <returns>
		/// <b>IAsyncResult</b> that represents the asynchronous disconnection.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="BeginDisconnect(System.AsyncCallback,System.Object)"]/*' />
		public IAsyncResult BeginDisconnect(AsyncCallback callback, object state)
		{
			return BeginAsync(callback, state, SshShellInternals.SshMethods.Disconnect);
		}

		/// <summary>
		/// Ends pending asynchronous disconnection request.
		/// </summary>
		/// <param name="asyncResult">
		/// The <see cref="IAsyncResult"/> object that represents the pending
		/// asynchronous request.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="EndDisconnect(System.IAsyncResult)"]/*' />
		public void EndDisconnect(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, SshShellInternals.SshMethods.Disconnect);
		}

		#endregion

		#region Login

		/// <summary>
		/// Ends pending asynchronous login request.
		/// </summary>
		/// <param name="asyncResult">
		/// The <see cref="IAsyncResult"/> object that represents the pending
		/// asynchronous request.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="EndLogin(System.IAsyncResult)"]/*' />
		/// <exception cref="System.ArgumentException">
		/// <paramref name="asyncResult"/> object does not match <b>IAsyncResult</b>
		/// object created through previous call to <see cref="Ssh.BeginLogin"/>.
		/// </exception>
		public void EndLogin(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, SshShellInternals.SshMethods.Login);
		}

		/// <summary>
		/// Begins asynchronous operation to authenticate user using provided password or
		/// private key.
		/// </summary>
		/// <param name="userName">
		/// The <b>String</b> that contains name of the user used in the SSH session.
		/// </param>
		/// <param name="password">
		/// The <b>String</b> that contains user's password or null if password is not
		/// generally used.
		/// </param>
		/// <param name="privateKey">
		/// The <see cref="SshPrivateKey"/> to use for user authentication.
		/// </param>
		/// <param name="callback">
		/// Optional <see cref="AsyncCallback"/> delegate to call when the
		/// asynchronous request completes.
		/// </param>
		/// <param name="state">
		/// User supplied object to carry custom data with the asynchronous
		/// request.
		/// </param>
		/// <returns>
		/// <b>IAsyncResult</b> that represents the asynchronous login.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="BeginLogin(System.String,System.String,Rebex.Net.SshPrivateKey,System.AsyncCallback,System.Object)"]/*' />
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="userName"/> is <b>null</b>.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// Both <paramref name="password"/> and <paramref name="privateKey"/> are <b>null</b>.
		/// </exception>
		/// <see cref="EndLogin(IAsyncResult asyncResult)" />
		public IAsyncResult BeginLogin(string userName, string password, SshPrivateKey privateKey,
			AsyncCallback callback, object state)
		{
			return BeginAsync(callback, state, SshShellInternals.SshMethods.Login, userName, password, privateKey);
		}

		#endregion

		#region StartCommand

		/// <summary>
		/// Ends pending asynchronous shell request.
		/// </summary>
		/// <param name="asyncResult">
		/// The <see cref="IAsyncResult"/> object that represents the pending
		/// asynchronous request.
		/// </param>
		/// <returns>The <see cref="Shell"/> object.</returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="EndStartCommand(System.IAsyncResult)"]/*' />
		/// <exception cref="System.ArgumentException">
		/// <paramref name="asyncResult"/> object does not match <b>IAsyncResult</b>
		/// object created through previous call to <see cref="Ssh.BeginStartCommand(System.String,System.AsyncCallback,System.Object)"/>.
		/// </exception>
		public Shell EndStartCommand(IAsyncResult asyncResult)
		{
			return (Shell)EndAsync(asyncResult, SshShellInternals.SshMethods.StartCommand);
		}

		/// <summary>
		/// Begins asynchronous operation to execute the <paramref name="command"/>
		/// in the <see cref="Shell"/> object.
		/// </summary>
		/// <param name="command">
		/// The command to execute in the shell.
		/// </param>
		/// <param name="callback">
		/// Optional <see cref="AsyncCallback"/> delegate to call when the
		/// asynchronous request completes.
		/// </param>
		/// <param name="state">
		/// User supplied object to carry custom data with the asynchronous
		/// request.
		/// </param>
		/// <returns>
		/// <b>IAsyncResult</b> that represents the asynchronous shell request.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="BeginStartCommand(System.String,System.AsyncCallback,System.Object)"]/*' />
		/// <exception cref="System.ArgumentException">
		/// <paramref name="command"/> is empty or <b>null</b>.
		/// </exception>
		/// <see cref="EndStartCommand(IAsyncResult asyncResult)" />
		public IAsyncResult BeginStartCommand(string command, AsyncCallback callback, object state)
		{
			return BeginAsync(callback, state, SshShellInternals.SshMethods.StartCommand, command);
		}

		#endregion

		#region StartShell

		/// <summary>
		/// Ends pending asynchronous shell request.
		/// </summary>
		/// <param name="asyncResult">
		/// The <see cref="IAsyncResult"/> object that represents the pending
		/// asynchronous request.
		/// </param>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="EndStartShell(System.IAsyncResult)"]/*' />
		/// <returns>
		/// The <see cref="Shell"/> object.
		/// </returns>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="asyncResult"/> object does not match <b>IAsyncResult</b>
		/// object created through previous call to <see cref="Ssh.BeginStartShell(ShellMode,AsyncCallback,Object)"/>.
		/// </exception>
		public Shell EndStartShell(IAsyncResult asyncResult)
		{
			return (Shell)EndAsync(asyncResult, SshShellInternals.SshMethods.StartShell);
		}

		/// <summary>
		/// Begins asynchronous operation to start remote shell using custom
		/// options.
		/// </summary>
		/// <param name="mode">
		/// The <see cref="ShellMode"/> to start the shell in.
		/// </param>
		/// <param name="callback">
		/// Optional <see cref="AsyncCallback"/> delegate to call when the
		/// asynchronous request completes.
		/// </param>
		/// <param name="state">
		/// User supplied object to carry custom data with the asynchronous
		/// request.
		/// </param>
		/// <returns>
		/// <b>IAsyncResult</b> that represents the asynchronous shell request.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="BeginStartShell(Rebex.TerminalEmulation.ShellMode,System.AsyncCallback,System.Object)"]/*' />
		/// <see cref="EndStartShell(IAsyncResult asyncResult)" />
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="mode"/> argument is out of valid range.
		/// </exception>
		public IAsyncResult BeginStartShell(ShellMode mode, AsyncCallback callback, object state)
		{
			return BeginAsync(callback, state, SshShellInternals.SshMethods.StartShell, mode);
		}

		#endregion

		#region StartVirtualTerminal

		/// <summary>
		/// Ends pending asynchronous VirtualTerminal request.
		/// </summary>
		/// <param name="asyncResult">
		/// The <see cref="IAsyncResult"/> object that represents the pending
		/// asynchronous request.
		/// </param>
		/// <return>The <see cref="VirtualTerminal"/> object.</return>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="EndStartVirtualTerminal(System.IAsyncResult)"]/*' />
		/// <exception cref="System.ArgumentException">
		/// <paramref name="asyncResult"/> object does not match <b>IAsyncResult</b>
		/// object created through previous call to <see cref="Ssh.BeginStartVirtualTerminal(TerminalOptions, Int32, Int32, AsyncCallback, Object)"/>.
		/// </exception>
		public VirtualTerminal EndStartVirtualTerminal(IAsyncResult asyncResult)
		{
			return (VirtualTerminal)EndAsync(asyncResult, SshShellInternals.SshMethods.StartVirtualTerminal);
		}

		/// <summary>
		/// Begins asynchronous operation to open new <see cref="VirtualTerminal"/>
		/// using custom options.
		/// </summary>
		/// <param name="options">
		/// The <see cref="TerminalOptions"/> controlling various aspects of interaction with
		/// terminal emulation component.
		/// </param>
		/// <param name="columns">
		/// The width of the terminal in characters.
		/// </param>
		/// <param name="rows">
		/// The height of the terminal in characters.
		/// </param>
		/// <param name="callback">
		/// Optional <see cref="AsyncCallback"/> delegate to call when the
		/// asynchronous request completes.
		/// </param>
		/// <param name="state">
		/// User supplied object to carry custom data with the asynchronous
		/// request.
		/// </param>
		/// <returns>
		/// <b>IAsyncResult</b> that represents the asynchronous VirtualTerminal request.
		/// </returns>
		/// <include file='include/ssh.doc.xml' path='doc/method[@name="BeginStartVirtualTerminal(Rebex.TerminalEmulation.TerminalOptions,System.Int32,System.Int32,System.AsyncCallback,System.Object)"]/*' />
		/// <see cref="EndStartVirtualTerminal(IAsyncResult asyncResult)" />
		public IAsyncResult BeginStartVirtualTerminal(TerminalOptions options, int columns, int rows,
			AsyncCallback callback, object state)
		{
			return BeginAsync(callback, state, SshShellInternals.SshMethods.StartVirtualTerminal, options, columns, rows);
		}

		#endregion

		#region CombinedConnectLogin

		// begins async Connect+Login operation
		internal IAsyncResult BeginConnectLogin(
			string serverName, int serverPort, SshParameters parameters,
			string userName, string password, SshPrivateKey privateKey,
			AsyncCallback callback, object state)
		{
			return BeginAsync(callback, state, SshShellInternals.SshMethods.ConnectLogin,
				serverName, serverPort, parameters, userName, password, privateKey);
		}

		// ends async Connect+Login operation
		internal void EndConnectLogin(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, SshShellInternals.SshMethods.ConnectLogin);
		}

		#endregion

		#endregion
	}
}



namespace Rebex.Net
{

	/// <summary>
	/// Holds information about the SSH connection state.
	/// </summary>
	[Serializable]
	public class SshConnectionState
	{
		private readonly bool _connected;
		private readonly int _errorCode;

		/// <summary>
		/// Gets whether the <see cref="Ssh"/> object is connected.
		/// </summary>
		/// <value>
		/// <see cref="System.Boolean"/> value indicating whether the SSH object
		/// is connected to the server.
		/// </value>
		public bool Connected
		{
			get { return _connected; }
		}

		/// <summary>
		/// Gets connection error code in the raw format.
		/// </summary>
		/// <value>The connection error code.</value>
		public int NativeErrorCode
		{
			get { return _errorCode; }
		}

		internal SshConnectionState(bool connected, int errorCode)
		{
			_connected = connected;
			_errorCode = errorCode;
		}

		/// <summary>
		/// Represents a connected state without an error.
		/// </summary>
		internal static readonly SshConnectionState OK = new SshConnectionState(true, 0);
	}
}
