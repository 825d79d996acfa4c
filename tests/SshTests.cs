using System;
using System.IO;
using Rebex.Net;
using Rebex.TerminalEmulation;
using Xunit;

namespace BackupAgent.Tests
{
    public class SshTests
    {
        [Fact]
        public void LogsInWithASavedGeneratedKeyAndRunsACommand()
        {
            using (Ssh ssh = TestServer.Login())
            {
                Assert.Equal("hello\ncustomer\n", ssh.RunCommand("echo hello; whoami"));
            }
        }

        [Fact]
        public void StartCommandReadsTheOutputLineByLine()
        {
            using (Ssh ssh = TestServer.Login())
            {
                Shell shell = ssh.StartCommand("printf 'one\\ntwo:::d\\n'; echo three");
                Assert.Equal("one", shell.ReadLine());
                Assert.Equal("two:::d", shell.ReadLine());
                Assert.Equal("three", shell.ReadLine());
                Assert.Null(shell.ReadLine());
            }
        }

        [Fact]
        public void SftpPutsListsGetsRenamesAndDeletes()
        {
            string local = Path.GetTempFileName();
            File.WriteAllText(local, "sftp content");
            string dir = "/send/sftp-test-" + Guid.NewGuid().ToString("N");
            using (Sftp sftp = new Sftp())
            {
                sftp.Connect(TestServer.Host, 22, null);
                sftp.Login(TestServer.User, TestServer.Key);
                sftp.CreateDirectory(dir);
                sftp.ChangeDirectory(dir);
                sftp.PutFile(local, "a.tmp");
                sftp.Rename("a.tmp", "a.txt");
                SftpItem item = sftp.GetList()["a.txt"];
                Assert.Equal(12, item.Size);
                Assert.False(sftp.FileExists("a.tmp"));
                string back = local + ".back";
                sftp.GetFile(dir + "/a.txt", back);
                Assert.Equal("sftp content", File.ReadAllText(back));
                sftp.DeleteFile("a.txt");
                Assert.False(sftp.FileExists(dir + "/a.txt"));
                sftp.ChangeDirectory("..");
                sftp.RemoveDirectory(dir);
                Assert.False(sftp.DirectoryExists(dir));
            }
        }

        [Fact]
        public void AWrongKeyAndAClosedPortFailWithTheExceptionsTheAgentCatches()
        {
            using (Ssh ssh = new Ssh())
            {
                ssh.Connect(TestServer.Host, 22, null);
                Assert.Throws<SshException>(() => ssh.Login(TestServer.User, SshPrivateKey.Generate(SshHostKeyAlgorithm.DSS, 1024)));
            }
            using (Ssh ssh = new Ssh())
            {
                Assert.Throws<ProxySocketException>(() => ssh.Connect(TestServer.Host, TestServer.ClosedPort(), null));
            }
        }
    }
}
