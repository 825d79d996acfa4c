/*
 * Provides the fixtures the tests share: TestServer holds the account's fixed credentials, a key
 * made once per process and registered with the server, and helpers for a logged-in client and a
 * closed port. Reading the const fields does not run the static constructor, but KeyPath, Key and
 * the methods do. WebFiles replaces the process-wide default proxy and certificate callback when
 * built, serves one connection at a time on a background thread, and Dispose restores the proxy
 * and clears the callback.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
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
            // A 1024-bit DSS key is saved encrypted with Passphrase and then loaded back from the
            // file, so Key is the copy read from disk.
            SshPrivateKey generated = SshPrivateKey.Generate(SshHostKeyAlgorithm.DSS, 1024);
            generated.Save(KeyPath, Passphrase);
            Key = new SshPrivateKey(KeyPath, Passphrase);
            Authorize(User, Key);
        }

        public static void Authorize(string user, SshPrivateKey key)
        {
            // Each call appends one line, "ssh-dss " followed by the base64 public key, so
            // repeated runs add lines rather than replacing them.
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
            // Port 0 lets the system pick a free port, and stopping the listener leaves nothing on
            // it.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    // A web server on loopback that the agent's downloads reach as their proxy (WebRequest.DefaultWebProxy):
    // a GET of a URL in Files is answered with its content, any other with 404. An https URL is tunnelled
    // (CONNECT) and served under a certificate made here, which the tests' process alone trusts.
    internal class WebFiles : IDisposable
    {
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The proxy in effect before the constructor body replaces it is captured here, for
        /// Dispose to restore.
        /// </summary>
        private readonly IWebProxy proxyBefore = WebRequest.DefaultWebProxy;
        private static readonly X509Certificate2 Certificate = MakeCertificate();

        public WebFiles()
        {
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            // The callback accepts only a certificate whose hash equals the one made here, for
            // every request in the process.
            ServicePointManager.ServerCertificateValidationCallback = (o, cert, chain, errors) => cert != null && cert.GetCertHashString() == Certificate.GetCertHashString();
            // As a background thread, the server does not keep the process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static X509Certificate2 MakeCertificate()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backupagent-web-cert")).FullName;
            // Openssl first makes a self-signed certificate for CN=localhost with an unencrypted
            // key, then packs both into PKCS#12 with SHA1 and 3DES algorithms, under the password
            // used to load it below.
            foreach (string args in new[] {
                "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -keyout key.pem -out cert.pem",
                "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -in cert.pem -inkey key.pem -out cert.pfx -passout pass:web" })
                using (Process p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
                {
                    // Stderr is read to the end before WaitForExit so the child cannot block on a
                    // full pipe.
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
            return new X509Certificate2(Path.Combine(dir, "cert.pfx"), "web");
        }

        private void Serve()
        {
            // Stopping the listener makes AcceptTcpClient throw, which ends the loop and the
            // thread through the empty catch.
            try
            {
                while (true)
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (Stream tcp = client.GetStream())
                    {
                        Stream stream = tcp;
                        StreamReader reader = new StreamReader(stream);
                        // The request line splits into method and target; for a proxied GET the
                        // target is the full URL, matched directly against Files. Headers are
                        // skipped up to the blank line.
                        string[] request = reader.ReadLine().Split(' ');
                        string url = request[1];
                        while (reader.ReadLine() != "") { }
                        if (request[0] == "CONNECT")
                        {
                            byte[] established = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\n\r\n");
                            tcp.Write(established, 0, established.Length);
                            SslStream tls = new SslStream(tcp);
                            tls.AuthenticateAsServer(Certificate);
                            stream = tls;
                            reader = new StreamReader(stream);
                            url = "https://" + url.Split(':')[0] + reader.ReadLine().Split(' ')[1];
                            while (reader.ReadLine() != "") { }
                        }
                        byte[] body;
                        // A missing URL is answered with 404 and an empty body; Connection: close
                        // and Content-Length tell the client where the body ends.
                        string status = Files.TryGetValue(url, out body) ? "200 OK" : "404 Not Found";
                        body = body ?? new byte[0];
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        // The reply goes to the TLS stream for tunnelled requests, otherwise to
                        // the plain socket.
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            // Stopping the listener also ends the serving thread; the proxy and certificate
            // callback are process-wide, so both are put back here.
            listener.Stop();
            WebRequest.DefaultWebProxy = proxyBefore;
            ServicePointManager.ServerCertificateValidationCallback = null;
        }
    }
}
