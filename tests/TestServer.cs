using System;
using System.IO;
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
}
