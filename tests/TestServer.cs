using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Rebex.Net;

namespace BackupAgent.Tests
{
    // The local backup server that tests/server/setup.sh starts, and a key for its account `customer`.
    internal static class TestServer
    {
        public const string Host = "127.0.0.1";
        public const string User = "customer";
        public const string Password = "customer-pw";
        public const string Passphrase = "test passphrase";
        public static readonly string KeyPath = Path.Combine(Path.GetTempPath(), "backupagent-test-key.pem");
        public static readonly SshPrivateKey Key;

        static TestServer()
        {
            SshPrivateKey generated = SshPrivateKey.Generate(SshHostKeyAlgorithm.DSS, 1024);
            generated.Save(KeyPath, Passphrase);
            Key = new SshPrivateKey(KeyPath, Passphrase);
            Authorize(User, Key);
        }

        public static void Authorize(string user, SshPrivateKey key)
        {
            File.AppendAllText("/etc/ssh/backup_keys/" + user, "ssh-dss " + Convert.ToBase64String(key.GetPublicKey()) + "\n");
        }

        public static Ssh Login()
        {
            Ssh ssh = new Ssh();
            ssh.Connect(Host, 22, null);
            ssh.Login(User, Key);
            return ssh;
        }

        // a free port on loopback that nothing listens on
        public static int ClosedPort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    // A web server on loopback that the agent's downloads reach as their proxy (WebRequest.DefaultWebProxy):
    // a GET of a URL in Files is answered with its content, any other with 404.
    internal class WebFiles : IDisposable
    {
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly IWebProxy proxyBefore = WebRequest.DefaultWebProxy;

        public WebFiles()
        {
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (Stream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream);
                        string url = reader.ReadLine().Split(' ')[1];
                        while (reader.ReadLine() != "") { }
                        byte[] body;
                        string status = Files.TryGetValue(url, out body) ? "200 OK" : "404 Not Found";
                        body = body ?? new byte[0];
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            listener.Stop();
            WebRequest.DefaultWebProxy = proxyBefore;
        }
    }
}
