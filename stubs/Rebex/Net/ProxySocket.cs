// Stand-in for Rebex.Net's socket layer (ISocketFactory, ISocket, Proxy, ProxyType, ProxySocket, ProxySocketException, SocketState, SocketSelectMode): a TCP connection made directly or through a SOCKS4, SOCKS4a, SOCKS5 or HTTP CONNECT proxy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rebex.Net
{
    public interface ISocketFactory
    {
        ISocket CreateSocket();
    }

    public interface ISocket
    {
        int Timeout { get; set; }

        EndPoint LocalEndPoint { get; }

        EndPoint RemoteEndPoint { get; }

        void Connect(string serverName, int serverPort);

        int Send(byte[] buffer, int offset, int count);

        int Receive(byte[] buffer, int offset, int count);

        SocketState GetConnectionState();

        void Close();
    }

    public enum SocketState { Ok, NotConnected }

    public enum SocketSelectMode { SelectRead }

    public enum ProxyType { None, Socks4, Socks4a, Socks5, HttpConnect }

    public class Proxy : ISocketFactory
    {
        public ProxyType ProxyType { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public ISocket CreateSocket()
        {
            return new ProxySocket(this);
        }

        public override string ToString()
        {
            return ProxyType == ProxyType.None ? "none" : string.Format("{0} {1}:{2}", ProxyType, Host, Port);
        }
    }

    public class ProxySocketException : Exception
    {
        public ProxySocketException(string message) : base(message)
        {
        }

        public ProxySocketException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static string GetSocketExceptionMessage(SocketException ex)
        {
            return string.Format("{0} ({1}).", ex.Message.TrimEnd('.'), ex.SocketErrorCode);
        }
    }

    public class ProxySocket : ISocket
    {
        private readonly Proxy _proxy;
        private Socket _socket;
        private int _timeout = -1;

        public ProxySocket(Proxy proxy)
        {
            _proxy = proxy;
        }

        public Socket Socket { get { return _socket; } }

        public string ServerName { get; private set; }

        public int ServerPort { get; private set; }

        public EndPoint LocalEndPoint { get { return _socket.LocalEndPoint; } }

        public EndPoint RemoteEndPoint { get { return _socket.RemoteEndPoint; } }

        // milliseconds for connecting, sending and receiving; zero or less waits without limit
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                if (_socket != null)
                    _socket.SendTimeout = _socket.ReceiveTimeout = Math.Max(value, 0);
            }
        }

        public static bool IsValidHost(string host)
        {
            return Uri.CheckHostName(host) != UriHostNameType.Unknown;
        }

        public void Connect(string serverName, int serverPort)
        {
            ProxyType type = _proxy == null ? ProxyType.None : _proxy.ProxyType;
            try
            {
                IPAddress address = Resolve(type == ProxyType.None ? serverName : _proxy.Host);
                _socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                Timeout = _timeout;
                IAsyncResult connecting = _socket.BeginConnect(address, type == ProxyType.None ? serverPort : _proxy.Port, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(_timeout > 0 ? _timeout : -1))
                    throw new SocketException((int)SocketError.TimedOut);
                _socket.EndConnect(connecting);

                if (type == ProxyType.Socks4 || type == ProxyType.Socks4a)
                    Socks4(serverName, serverPort, type == ProxyType.Socks4a);
                else if (type == ProxyType.Socks5)
                    Socks5(serverName, serverPort);
                else if (type == ProxyType.HttpConnect)
                    HttpConnect(serverName, serverPort);
            }
            catch (SocketException ex)
            {
                Close();
                throw new ProxySocketException(ProxySocketException.GetSocketExceptionMessage(ex), ex);
            }
            catch (ProxySocketException)
            {
                Close();
                throw;
            }
            ServerName = serverName;
            ServerPort = serverPort;
        }

        public int Send(byte[] buffer, int offset, int count)
        {
            return _socket.Send(buffer, offset, count, SocketFlags.None);
        }

        public int Receive(byte[] buffer, int offset, int count)
        {
            return _socket.Receive(buffer, offset, count, SocketFlags.None);
        }

        // the session's relay reads this socket and closes it once the connection has ended
        public SocketState GetConnectionState()
        {
            return _socket != null && _socket.Connected ? SocketState.Ok : SocketState.NotConnected;
        }

        public void Close()
        {
            if (_socket != null)
                _socket.Close();
        }

        private static IPAddress Resolve(string host)
        {
            IPAddress[] addresses = Dns.GetHostAddresses(host);
            return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
        }

        private void Socks4(string serverName, int serverPort, bool remoteResolve)
        {
            List<byte> request = new List<byte> { 4, 1, (byte)(serverPort >> 8), (byte)serverPort };
            if (remoteResolve)
                request.AddRange(new byte[] { 0, 0, 0, 1 });
            else
                request.AddRange(Dns.GetHostAddresses(serverName).First(a => a.AddressFamily == AddressFamily.InterNetwork).GetAddressBytes());
            request.AddRange(Encoding.ASCII.GetBytes(_proxy.UserName ?? ""));
            request.Add(0);
            if (remoteResolve)
            {
                request.AddRange(Encoding.ASCII.GetBytes(serverName));
                request.Add(0);
            }
            SendAll(request.ToArray());

            byte[] reply = ReceiveExactly(8);
            if (reply[1] != 0x5A)
                throw new ProxySocketException(string.Format("The SOCKS4 proxy refused the connection to {0}:{1} (code {2}).", serverName, serverPort, reply[1]));
        }

        private void Socks5(string serverName, int serverPort)
        {
            bool credentials = !string.IsNullOrEmpty(_proxy.UserName);
            SendAll(credentials ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
            byte method = ReceiveExactly(2)[1];
            if (method == 2 && credentials)
            {
                byte[] user = Encoding.UTF8.GetBytes(_proxy.UserName);
                byte[] password = Encoding.UTF8.GetBytes(_proxy.Password ?? "");
                SendAll(new byte[] { 1, (byte)user.Length }.Concat(user).Concat(new byte[] { (byte)password.Length }).Concat(password).ToArray());
                if (ReceiveExactly(2)[1] != 0)
                    throw new ProxySocketException("The SOCKS5 proxy did not accept the user name and password.");
            }
            else if (method != 0)
            {
                throw new ProxySocketException("The SOCKS5 proxy accepts none of the offered authentication methods.");
            }

            byte[] host = Encoding.ASCII.GetBytes(serverName);
            SendAll(new byte[] { 5, 1, 0, 3, (byte)host.Length }.Concat(host).Concat(new byte[] { (byte)(serverPort >> 8), (byte)serverPort }).ToArray());
            byte[] reply = ReceiveExactly(4);
            if (reply[1] != 0)
                throw new ProxySocketException(string.Format("The SOCKS5 proxy refused the connection to {0}:{1} (code {2}).", serverName, serverPort, reply[1]));
            // skip the bound address and port
            int addressLength = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ReceiveExactly(1)[0];
            ReceiveExactly(addressLength + 2);
        }

        private void HttpConnect(string serverName, int serverPort)
        {
            string target = serverName + ":" + serverPort;
            string request = "CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n";
            if (!string.IsNullOrEmpty(_proxy.UserName))
                request += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_proxy.UserName + ":" + _proxy.Password)) + "\r\n";
            SendAll(Encoding.ASCII.GetBytes(request + "\r\n"));

            List<byte> response = new List<byte>();
            while (response.Count < 4 || response[response.Count - 1] != '\n' || response[response.Count - 3] != '\n')
                response.Add(ReceiveExactly(1)[0]);
            string status = Encoding.ASCII.GetString(response.ToArray()).Split('\r')[0];
            string[] parts = status.Split(' ');
            if (parts.Length < 2 || parts[1] != "200")
                throw new ProxySocketException("The HTTP proxy refused the connection to " + target + ": " + status);
        }

        private void SendAll(byte[] data)
        {
            for (int sent = 0; sent < data.Length; )
                sent += Send(data, sent, data.Length - sent);
        }

        private byte[] ReceiveExactly(int count)
        {
            byte[] data = new byte[count];
            for (int received = 0; received < count; )
            {
                int n = Receive(data, received, count - received);
                if (n == 0)
                    throw new ProxySocketException("The proxy closed the connection.");
                received += n;
            }
            return data;
        }
    }
}
