// Stand-in for Rebex.Net.SshSession and its companions (SshParameters, SshKeyExchangeAlgorithm, SshException, the banner and fingerprint event types, SshGssApiCredentials): runs SSH.NET over an ISocket connection through a loopback relay.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Renci.SshNet;

namespace Rebex.Net
{
    public class SshException : Exception
    {
        public SshException(string message) : base(message)
        {
        }

        public SshException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public delegate void SshMessageEventHandler(object sender, SshMessageEventArgs e);

    public class SshMessageEventArgs : EventArgs
    {
        public SshMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public delegate void SshFingerprintEventHandler(object sender, SshFingerprintEventArgs e);

    public class SshFingerprintEventArgs : EventArgs
    {
        public SshFingerprintEventArgs(string fingerprint)
        {
            Fingerprint = fingerprint;
        }

        public string Fingerprint { get; private set; }

        public bool Accept { get; set; }
    }

    public class SshGssApiCredentials
    {
        public string TargetName { get; set; }

        public SshGssApiCredentials Clone()
        {
            return (SshGssApiCredentials)MemberwiseClone();
        }
    }

    /// <summary>
    /// This stub's flags enum defines only diffie-hellman-group14-sha1, while Rebex's
    /// SshKeyExchangeAlgorithm lists further key exchange methods.
    /// </summary>
    [Flags]
    public enum SshKeyExchangeAlgorithm
    {
        DiffieHellmanGroup14SHA1 = 1,
    }

    public class SshParameters
    {
        private static readonly Dictionary<SshKeyExchangeAlgorithm, string> KeyExchangeNames = new Dictionary<SshKeyExchangeAlgorithm, string>
        {
            { SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1, "diffie-hellman-group14-sha1" },
        };

        // none set: SSH.NET offers all it has
        public SshKeyExchangeAlgorithm KeyExchangeAlgorithms { get; set; }

        internal void Apply(ConnectionInfo info)
        {
            if (KeyExchangeAlgorithms == 0)
                return;
            HashSet<string> allowed = new HashSet<string>(KeyExchangeNames.Where(k => (KeyExchangeAlgorithms & k.Key) != 0).Select(k => k.Value));
            foreach (string name in info.KeyExchangeAlgorithms.Keys.ToList())
            {
                if (!allowed.Contains(name))
                    info.KeyExchangeAlgorithms.Remove(name);
            }
        }
    }

    public class SshSession
    {
        private readonly ISocket _socket;
        private readonly bool _sftp;
        private byte[] _negotiated;
        private TcpListener _relay;
        private Socket _relayed;
        private BaseClient _client;

        public SshSession(ISocket socket) : this(socket, false)
        {
        }

        // sftp: the session runs SSH.NET's SftpClient instead of its SshClient
        internal SshSession(ISocket socket, bool sftp)
        {
            _socket = socket;
            _sftp = sftp;
            Timeout = 60 * 1000;
            Fingerprint = "";
        }

        public event SshMessageEventHandler BannerReceived;

        public event SshFingerprintEventHandler FingerprintCheck;

        public ILogWriter LogWriter { get; set; }

        public int Timeout { get; set; }

        public SshParameters Parameters { get; set; }

        public ISocket Socket { get { return _socket; } }

        public EndPoint LocalEndPoint { get { return _socket.LocalEndPoint; } }

        public EndPoint RemoteEndPoint { get { return _socket.RemoteEndPoint; } }

        public string ServerName { get { ProxySocket socket = _socket as ProxySocket; return socket == null ? null : socket.ServerName; } }

        public int ServerPort { get { ProxySocket socket = _socket as ProxySocket; return socket == null ? 0 : socket.ServerPort; } }

        public string ServerIdentification { get; private set; }

        // known once authenticated: SSH.NET runs the key exchange and the login in one call
        public string Fingerprint { get; private set; }

        public string Cipher { get; private set; }

        public string UserName { get; private set; }

        public bool Authenticated { get; private set; }

        internal SftpClient SftpClient { get { return _client as SftpClient; } }

        // reads the server's identification; what was read is handed to SSH.NET first when it connects
        public void Negotiate()
        {
            List<byte> read = new List<byte>();
            byte[] one = new byte[1];
            string line = "";
            while (!line.StartsWith("SSH-"))
            {
                int start = read.Count;
                do
                {
                    if (_socket.Receive(one, 0, 1) == 0)
                        throw new SshException("The server closed the connection before identifying itself.");
                    read.Add(one[0]);
                }
                while (one[0] != '\n');
                line = Encoding.ASCII.GetString(read.ToArray(), start, read.Count - start).TrimEnd('\r', '\n');
            }
            _negotiated = read.ToArray();
            ServerIdentification = line;
            WriteLog(LogLevel.Info, "Server identification: " + line);
        }

        public void Authenticate(string userName, string password, SshPrivateKey privateKey)
        {
            if (_negotiated == null)
                throw new InvalidOperationException("Not connected to the server.");
            if (Authenticated)
                throw new InvalidOperationException("Already authenticated to the server.");

            List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
            if (privateKey != null)
                methods.Add(new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile));
            if (password != null)
                methods.Add(new PasswordAuthenticationMethod(userName, password));

            StartRelay();
            ConnectionInfo info = new ConnectionInfo(IPAddress.Loopback.ToString(), ((IPEndPoint)_relay.LocalEndpoint).Port, userName, methods.ToArray());
            info.Timeout = Timeout > 0 ? TimeSpan.FromMilliseconds(Timeout) : System.Threading.Timeout.InfiniteTimeSpan;
            if (Parameters != null)
                Parameters.Apply(info);
            info.AuthenticationBanner += (sender, e) =>
            {
                if (BannerReceived != null)
                    BannerReceived(this, new SshMessageEventArgs(e.BannerMessage));
            };

            _client = _sftp ? (BaseClient)new SftpClient(info) : new SshClient(info);
            bool accepted = true;
            _client.HostKeyReceived += (sender, e) =>
            {
                Fingerprint = BitConverter.ToString(e.FingerPrint).Replace('-', ':').ToLowerInvariant();
                SshFingerprintEventArgs check = new SshFingerprintEventArgs(Fingerprint);
                // with no one to ask, the fingerprint is accepted
                if (FingerprintCheck != null)
                    FingerprintCheck(this, check);
                else
                    check.Accept = true;
                e.CanTrust = accepted = check.Accept;
            };

            try
            {
                _client.Connect();
            }
            catch (Exception ex)
            {
                WriteLog(LogLevel.Error, "Login failed: " + ex.Message);
                throw new SshException(accepted ? ex.Message : "The server's fingerprint was not accepted.", ex);
            }

            ConnectionInfo current = _client.ConnectionInfo;
            Cipher = string.Format("key exchange {0}, host key {1}, cipher {2}/{3}, MAC {4}/{5}",
                current.CurrentKeyExchangeAlgorithm, current.CurrentHostKeyAlgorithm,
                current.CurrentClientEncryption, current.CurrentServerEncryption,
                current.CurrentClientHmacAlgorithm, current.CurrentServerHmacAlgorithm);
            UserName = userName;
            Authenticated = true;
            WriteLog(LogLevel.Info, "Logged in as " + userName + "; " + Cipher + ".");
        }

        /// <summary>
        /// Rebex's SshSession logs in with the given GSSAPI credentials, whereas this stub always
        /// throws.
        /// </summary>
        public void Authenticate(SshGssApiCredentials credentials)
        {
            // SSH.NET, which carries the sessions, has no GSSAPI authentication
            throw new NotSupportedException("GSSAPI authentication is not available.");
        }

        public SshChannel OpenSession()
        {
            SshClient client = _client as SshClient;
            if (!Authenticated || client == null)
                throw new InvalidOperationException("Not authenticated to the server.");
            return new SshChannel(client);
        }

        public void Close()
        {
            if (_client != null)
                _client.Dispose();
            if (_relay != null)
                _relay.Stop();
            if (_relayed != null)
                _relayed.Close();
            _socket.Close();
        }

        // SSH.NET makes its own TCP connection, so it is given a loopback one whose bytes are pumped to and from the ISocket
        private void StartRelay()
        {
            _relay = new TcpListener(IPAddress.Loopback, 0);
            _relay.Start(1);
            // from here on SSH.NET keeps the time limits
            _socket.Timeout = -1;
            Thread accept = new Thread(() =>
            {
                try
                {
                    _relayed = _relay.AcceptSocket();
                    _relay.Stop();
                    _relayed.Send(_negotiated);
                }
                catch (SocketException)
                {
                    // the session was closed before SSH.NET connected
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Thread upstream = new Thread(() => Pump((buffer, offset, count) => _relayed.Receive(buffer, offset, count, SocketFlags.None), _socket.Send));
                upstream.IsBackground = true;
                upstream.Start();
                Pump(_socket.Receive, (buffer, offset, count) => _relayed.Send(buffer, offset, count, SocketFlags.None));
            });
            accept.IsBackground = true;
            accept.Start();
        }

        // copies until either side ends, then closes both
        private void Pump(Func<byte[], int, int, int> receive, Func<byte[], int, int, int> send)
        {
            byte[] buffer = new byte[32 * 1024];
            try
            {
                int count;
                while ((count = receive(buffer, 0, buffer.Length)) > 0)
                {
                    for (int sent = 0; sent < count; )
                        sent += send(buffer, sent, count - sent);
                }
            }
            catch (SocketException ex)
            {
                WriteLog(LogLevel.Debug, "Connection ended: " + ex.Message);
            }
            catch (ObjectDisposedException ex)
            {
                WriteLog(LogLevel.Debug, "Connection ended: " + ex.Message);
            }
            finally
            {
                _relayed.Close();
                _socket.Close();
            }
        }

        private void WriteLog(LogLevel level, string message)
        {
            if (LogWriter != null && LogWriter.Level <= level)
                LogWriter.Write(level, GetType(), 0, "SSH", message);
        }
    }
}
