// Stand-in for Rebex.Net.Sftp, SftpItem, SftpItemType and SftpItemCollection: SFTP by SSH.NET's SftpClient over the same proxy-aware connection and session as Ssh.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace Rebex.Net
{
    /// <summary>
    /// Connect opens a socket through Proxy, with 60-second socket and session timeouts, and keeps
    /// the session only once negotiation succeeds, closing it otherwise; Login then authenticates
    /// with a private key, disconnecting on failure, and sets the SFTP operation timeout. Every
    /// file and directory method passes a delegate to Run, which refuses to act before
    /// authentication and hands it the session's SftpClient. Listings drop "." and ".." and map
    /// each other entry to an SftpItem typed Directory, RegularFile or Other. Disconnect or Dispose
    /// closes the session so Connect can run again.
    /// </summary>
    public enum SftpItemType { RegularFile, Directory, Other }

    public class SftpItem
    {
        private readonly SftpItemType _type;

        public SftpItem(string name, long size, SftpItemType type, DateTime modified, DateTime lastAccess)
        {
            Name = name;
            Size = size;
            _type = type;
            Modified = modified;
        }

        public string Name { get; private set; }

        public long Size { get; private set; }

        // in UTC
        public DateTime Modified { get; private set; }

        public bool IsFile { get { return _type == SftpItemType.RegularFile; } }

        public bool IsDirectory { get { return _type == SftpItemType.Directory; } }
    }

    public class SftpItemCollection : IEnumerable<SftpItem>
    {
        private readonly List<SftpItem> _items;

        internal SftpItemCollection(IEnumerable<SftpItem> items)
        {
            _items = items.ToList();
        }

        // null when there is no item of that name
        public SftpItem this[string name] { get { return _items.Find(item => item.Name == name); } }

        public IEnumerator<SftpItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Sftp : IDisposable
    {
        private const int Timeout = 60 * 1000;

        private Proxy _proxy = new Proxy();
        private SshSession _session;

        public Proxy Proxy
        {
            get { return _proxy; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _proxy = value;
            }
        }

        public void Connect(string serverName, int serverPort, SshParameters parameters)
        {
            if (_session != null)
                throw new InvalidOperationException("Already connected to the server.");

            ISocket socket = _proxy.CreateSocket();
            socket.Timeout = Timeout;
            socket.Connect(serverName, serverPort);
            SshSession session = new SshSession(socket, true);
            session.Timeout = Timeout;
            session.Parameters = parameters;
            try
            {
                session.Negotiate();
            }
            catch (SocketException ex)
            {
                session.Close();
                throw new SshException(ProxySocketException.GetSocketExceptionMessage(ex), ex);
            }
            catch
            {
                session.Close();
                throw;
            }
            _session = session;
        }

        public void Login(string userName, SshPrivateKey privateKey)
        {
            if (_session == null)
                throw new InvalidOperationException("Not connected to the server.");
            try
            {
                _session.Authenticate(userName, null, privateKey);
            }
            catch
            {
                Disconnect();
                throw;
            }
            _session.SftpClient.OperationTimeout = TimeSpan.FromMilliseconds(Timeout);
        }

        public void Disconnect()
        {
            if (_session != null)
                _session.Close();
            _session = null;
        }

        public void Dispose()
        {
            Disconnect();
        }

        public void PutFile(string localPath, string remotePath)
        {
            using (FileStream stream = File.OpenRead(localPath))
                Run(client => client.UploadFile(stream, remotePath));
        }

        public void GetFile(string remotePath, string localPath)
        {
            using (FileStream stream = File.Create(localPath))
                Run(client => client.DownloadFile(remotePath, stream));
        }

        public void DeleteFile(string remotePath)
        {
            Run(client => client.DeleteFile(remotePath));
        }

        public void Rename(string fromPath, string toPath)
        {
            Run(client => client.RenameFile(fromPath, toPath));
        }

        public bool FileExists(string remotePath)
        {
            return Run(client => client.Exists(remotePath) && !client.GetAttributes(remotePath).IsDirectory);
        }

        public bool DirectoryExists(string remotePath)
        {
            return Run(client => client.Exists(remotePath) && client.GetAttributes(remotePath).IsDirectory);
        }

        public void CreateDirectory(string remotePath)
        {
            Run(client => client.CreateDirectory(remotePath));
        }

        public void RemoveDirectory(string remotePath)
        {
            Run(client => client.DeleteDirectory(remotePath));
        }

        public void ChangeDirectory(string remotePath)
        {
            Run(client => client.ChangeDirectory(remotePath));
        }

        public string GetCurrentDirectory()
        {
            return Run(client => client.WorkingDirectory);
        }

        public SftpItemCollection GetList()
        {
            return Run(client => new SftpItemCollection(client.ListDirectory(client.WorkingDirectory)
                .Where(file => file.Name != "." && file.Name != "..").Select(ToItem)));
        }

        public SftpItem GetInfo(string remotePath)
        {
            return Run(client => ToItem(client.Get(remotePath)));
        }

        private static SftpItem ToItem(ISftpFile file)
        {
            SftpItemType type = file.IsDirectory ? SftpItemType.Directory : file.IsRegularFile ? SftpItemType.RegularFile : SftpItemType.Other;
            return new SftpItem(file.Name, file.Length, type, file.LastWriteTimeUtc, file.LastAccessTimeUtc);
        }

        private void Run(Action<SftpClient> operation)
        {
            Run(client => { operation(client); return true; });
        }

        // a lost connection is a ProxySocketException, as when connecting; a refused operation an SshException
        private T Run<T>(Func<SftpClient, T> operation)
        {
            if (_session == null || !_session.Authenticated)
                throw new InvalidOperationException("Not authenticated to the server.");
            try
            {
                return operation(_session.SftpClient);
            }
            catch (Exception ex) when (ex is Renci.SshNet.Common.SshConnectionException || ex is SocketException || ex is ObjectDisposedException)
            {
                throw new ProxySocketException("The connection to the server was lost: " + ex.Message, ex);
            }
            catch (Renci.SshNet.Common.SshException ex)
            {
                throw new SshException(ex.Message, ex);
            }
        }
    }
}
