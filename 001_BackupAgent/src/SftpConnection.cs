/*
 * Wraps the Rebex SFTP client for a backup agent with three parts: a shared proxy decision, a
 * cached remote listing, and helpers that map local Windows paths onto remote paths.
 * determineProxyConnection fills the static proxy fields and must run before instances are built,
 * because the constructor copies those fields into each client's Proxy. getAllDirectories runs a
 * remote find over a separate SSH session and fills the two shared static tables. The BS lookups
 * and CountFiles then read those tables instead of asking the server for each file. Local paths
 * become remote ones by dropping colons and a trailing backslash and turning backslashes into
 * slashes.
 */
using Rebex.Net;
using System;
using System.Collections;
using Rebex.TerminalEmulation;
using System.Text.RegularExpressions;
using System.IO;

namespace BackupAgent
{
    public class SftpConnection : Sftp
    {
        /// <summary>
        /// Set by determineProxyConnection: useProxy records that settings asked for a proxy, and
        /// useDirect records that no working proxy was found. A proxy is applied only when useProxy
        /// is true and useDirect is false.
        /// </summary>
        static bool useProxy = false;
        /// <summary>
        /// True only while the proxy address is being taken from the browser settings rather than
        /// from the setup values.
        /// </summary>
        static bool deriveFromExplorer = false;
        static bool useDirect = false;
        /// <summary>
        /// Proxy details shared by every instance; username and password keep their earlier values
        /// when settings later supply null.
        /// </summary>
        static ProxyType proxyType;
        static string proxyHost;
        static int proxyPort;
        static string proxyUsername;
        static string proxyPassword;

        /// <summary>
        /// Keyed by path relative to the searched remote folder, with forward slashes, and valued
        /// by modification time. existingDirectories holds entries of type d and allFiles holds the
        /// rest. Both tables are replaced, not cleared, on each getAllDirectories call, so a
        /// reference taken earlier keeps the old listing.
        /// </summary>
        public static Hashtable existingDirectories=new Hashtable();
        public static Hashtable allFiles = new Hashtable();

        public static bool UseProxy
        {
            get {return useProxy;}
        }
        public static bool UseDirect
        {
            get {return useDirect;}
        }
        public static ProxyType ProxyType
        {
            get{ return proxyType;}
        }
        public static string ProxyHost
        {
            get{ return proxyHost;}
        }
        public static int ProxyPort
        {
            get{ return proxyPort;}
        }
        public static string ProxyUsername
        {
            get{ return proxyUsername;}
        }
        public static string ProxyPassword
        {
            get{ return proxyPassword;}
        }
        /// <summary>
        /// Lists the whole remote copy of sourceTree in one round trip and caches it. Example:
        /// sourceTree "C:\Data\" becomes "C/Data", so find runs on "/send/{AgentId}/C/Data".
        /// </summary>
        public void getAllDirectories(string sourceTree, Settings s)
        {
            allFiles=new Hashtable();
            existingDirectories = new Hashtable();
            string dir = Regex.Replace(Regex.Replace(Regex.Replace(sourceTree, ":", ""), @"\\$", ""), @"\\", "/");
            String pattern = "/send/" + s.AgentId + "/" + dir;

            // The listing needs a shell command, so it uses its own Ssh session, which follows the
            // same proxy rule as the constructor.
            Ssh ssh = new Ssh();
            ssh.Proxy.ProxyType = ProxyType.None;
            if (useProxy && !useDirect)
            {
                ssh.Proxy.ProxyType = proxyType;
                ssh.Proxy.Host = proxyHost;
                ssh.Proxy.Port = proxyPort;
                if (proxyUsername != null && proxyUsername.Length > 1)
                {
                    ssh.Proxy.UserName = proxyUsername;
                }

                if (proxyPassword != null && proxyPassword.Length > 1)
                {
                    ssh.Proxy.Password = proxyPassword;
                }
            }

            SshParameters sshSettings = new SshParameters();
            // Key exchange is pinned to Diffie-Hellman group 14 with SHA-1, the same as in
            // getConnection.
            sshSettings.KeyExchangeAlgorithms = SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1;

            // The second argument is the port, taken here from getCustomerID.
            ssh.Connect(s.getFtpServer, s.getCustomerID, sshSettings);
            SshPrivateKey key = new SshPrivateKey(Util.keyLoc, "<key-passphrase>");
            ssh.Login(s.FtpUser, key);
            // Each single quote becomes '\'' so the path stays one single-quoted shell word;
            // otherwise a quote in a folder name would end the argument early.
            string quotedPattern = pattern.Replace("'", "'\\''");
            // For each entry, find prints the path relative to the start folder (%P), its type
            // with links followed (%Y, "d" for directories) and its modification time in epoch
            // seconds with a fraction (%T@), joined by ":::". The start folder itself prints an
            // empty path.
            Shell shell = ssh.StartCommand("find '" + quotedPattern + "' -printf '%P:::%Y:::%T@\n'");

            string resline;
            while ((resline = shell.ReadLine()) != null)
            {
                volumeShadow.checkRunAndEndVSS(null);
                // Example: "sub/a.txt:::f:::1000.25" splits into path, type and time. The fraction
                // is cut, giving 1000 seconds after the Unix epoch, and the entry goes into
                // allFiles.
                string[] split = Regex.Split(resline, @":::");
                // A line with fewer than three fields, a non-numeric time or a path already added
                // throws inside this try and is skipped, so the first entry for a path wins.
                try
                {
                    DateTime date = new DateTime(1970, 1, 1);
                    string secondsText = split[2];
                    int seconds = 0;
                    if (secondsText.Contains("."))
                    {
                        secondsText = secondsText.Split('.')[0];
                    }
                    seconds = int.Parse(secondsText);
                    date = date.AddSeconds(seconds);
                    if (split[1] == "d")
                    {
                        existingDirectories.Add(split[0], date);
                    }
                    else
                    {
                        allFiles.Add(split[0], date);
                    }
                }
                catch { } 
            }
            
            ssh.Disconnect();
        }
        /// <summary>
        /// Normalises FullName the way getAllDirectories does, without removing any source-tree
        /// prefix, and looks the result up among the cached directory keys.
        /// </summary>
        public bool BSDirectoryExists(Settings s, string FullName)
        {
            string dir = Regex.Replace(Regex.Replace(Regex.Replace(FullName, ":", ""), @"\\$", ""), @"\\", "/");
            return existingDirectories.ContainsKey(dir);
        }
        public bool BSFileExists2(Settings s,FileInfo fileInfo, DirectoryInfo sourceTree)
        {
            string sourceTreeFullName = sourceTree.FullName;
            // Example: sourceTree "C:\Data" and file "C:\Data\sub\a.txt" give "\sub\a.txt", then
            // "sub\a.txt", then "sub/a.txt", which matches the relative %P key.
            string dir = Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(fileInfo.FullName.Replace(sourceTreeFullName, ""), @"^[\\/]", ""), ":", ""), @"\\$", ""), @"\\", "/");
            return allFiles.ContainsKey(dir);
        }
        public void BSDeleteFile(Settings s,FileInfo fileInfo)
        {
            // Builds the absolute remote path under /send/{AgentId} from the full local path, with
            // colons dropped.
            string dir = Regex.Replace(Regex.Replace(Regex.Replace(fileInfo.FullName, ":", ""), @"\\$", ""), @"\\", "/");
            String pattern = "/send/" + s.AgentId + "/" + dir;
            DeleteFile(pattern);
        }
        public SftpItem BSGetInfo2(Settings s,FileInfo fileInfo, DirectoryInfo sourceTree)
        {
            string sourceTreeFullName = sourceTree.FullName;
            string dir = Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(fileInfo.FullName.Replace(sourceTreeFullName,""), @"^[\\/]", ""),":",""), @"\\$", ""), @"\\", "/");
            SftpItem item = null;
            // A cache hit yields an item with size 0 and the cached time as both times, without
            // contacting the server. A miss asks the server, which resolves the relative path
            // against the current remote directory.
            if (allFiles.ContainsKey(dir))
            {
                item = new SftpItem(fileInfo.Name, 0, SftpItemType.RegularFile, (DateTime)allFiles[dir], (DateTime)allFiles[dir]);
            }
            else
            {
                item = GetInfo(dir);
            }
            return item;
        }
        public SftpItem BSGetInfo(string filename)
        {
            // Looks up by the current remote directory and then by file name. GetInfo runs again
            // when the cached lookup gives null, so the server is consulted whenever the cache
            // yields nothing.
            string currDir = GetCurrentDirectory();
            SftpItem result = null;
            if (existingDirectories.ContainsKey(currDir))
            {
                result = ((SftpItemCollection)existingDirectories[currDir])[filename];
            }
            else
            {
                result = GetInfo(filename);
            }
            if (result == null)
            {
                result = GetInfo(filename);
            }
            return result;
        }

        /// <summary>
        /// Chooses between a proxy and a direct connection, stores the choice in the static fields
        /// and tests it with a real login. Returns true if the proxy, or failing that the direct
        /// connection, logs in, and false if the direct try fails. An unknown proxy type string
        /// throws before any connection is made.
        /// </summary>
        public static bool determineProxyConnection(Settings s, Logger logger, bool reportFailure)
        {
            deriveFromExplorer = false;
            // Defaults to direct; only a successful proxy test leaves useDirect false.
            useDirect = true;
            logger.LogIt("Determining connection to use", Logger.LogOutput.LogOnly);
            if (s.getUseProxy)
            {
                useProxy = true;
                useDirect = false;
                deriveFromExplorer = false;

                if (s.getProxyType == "Socks4")
                {
                    proxyType = ProxyType.Socks4;
                }
                else if (s.getProxyType == "Socks4A")
                {
                    proxyType = ProxyType.Socks4a;
                }
                else if (s.getProxyType == "Socks5")
                {
                    proxyType = ProxyType.Socks5;
                }
                else if (s.getProxyType == "HTTP-Connect")
                {
                    proxyType = ProxyType.HttpConnect;
                }
                else if (s.getProxyType == "Internet Browser Settings")
                {
                    proxyType = ProxyType.HttpConnect;
                    deriveFromExplorer = true;
                }
                else
                {
                    throw new System.Exception("Proxy used but no Proxy type defined - Check setup");
                }

                if (deriveFromExplorer)
                {
                    useDirect = false;
                    logger.LogIt("Getting proxy settings from Internet Browser");

                    string prx = null;
                    try
                    {
                        // The browser is asked for the proxy for an http URL to the server; the
                        // answer is used as host:port, and null or "0" is treated as no proxy.
                        prx = IEProxy.GetProxyForUrl("http://"+s.getFtpServer);
                        
                    }
                    catch (Exception ex)
                    {
                        logger.LogIt("Internet Browser Error: " + ex.ToString());
                        useDirect = true;
                    }

                    if (prx == null || prx == "0")
                    {
                        useDirect = true;
                    }
                    if (!useDirect)
                    {
                        // Example: "proxy:8080" gives host "proxy" and port 8080.
                        string[] sep = prx.Split(':');
                        proxyHost = sep[0];
                        proxyPort = Convert.ToInt32(sep[1]);
                        logger.LogIt("Internet Browser Settings, Host(" + proxyHost + ") Port(" + proxyPort + ")");
                    }
                    else
                    {
                        logger.LogIt("Internet Browser has not suggested a proxy", Logger.LogOutput.LogOnly);
                    }
                }
                else
                {
                    proxyHost = s.getProxyHost;
                    proxyPort = Convert.ToInt32(s.getProxyPort);

                    logger.LogIt("Using proxy as entered on setup, Host(" + proxyHost + ") Port(" + proxyPort + ")");
                }

                // Credentials are copied only when non-null, so values from an earlier call
                // survive; the constructor further ignores any of length 0 or 1.
                if (s.getProxyUsername != null)
                {
                    proxyUsername = s.getProxyUsername;
                }

                if (s.getProxyPassword != null)
                {
                    proxyPassword = s.getProxyPassword;
                }

                logger.LogIt("Trying proxy connection");
                // The constructor reads the static fields just set, so this test client goes
                // through the chosen proxy.
                SftpConnection client = new SftpConnection(s, logger);
                try
                {
                    // The proxy test always passes true for reportFailure, whatever the caller
                    // asked.
                    client.getConnection(s, logger, true); //force a connection so we can close it below
                }
                catch
                {
                    logger.LogIt("Proxy connection failed", Logger.LogOutput.LogOnly);
                    client.Dispose();
                    // A failed proxy test switches to direct and falls through to the direct
                    // attempt below. useProxy stays true, but useDirect makes later clients skip
                    // the proxy.
                    useDirect = true;
                }
                if (!useDirect)
                {
                    logger.LogIt("Proxy connection works");
                    client.Disconnect();
                    client.Dispose();
                    return true;
                }
            }
            else
            {
                useProxy = false;
            }
            logger.LogIt("Trying direct connection");
            // useDirect is true on every path that reaches this line, so this client has no proxy.
            SftpConnection direct = new SftpConnection(s, logger);

            try
            {
                direct.getConnection(s, logger, reportFailure); //force a connection so we can close it below
            }
            catch
            {
                logger.LogIt("Direct connection failed", Logger.LogOutput.LogOnly);
                direct.Dispose();
                return false;
            }

            direct.Disconnect();
            direct.Dispose();
            logger.LogIt("Direct connection works");
            return true;
        }
        public SftpConnection(Settings s, Logger logger)
            : base()
        {
            // Copies the static proxy choice into this client, so a proxy is used only if
            // determineProxyConnection has run first.
            this.Proxy.ProxyType = ProxyType.None;
            if (useProxy && !useDirect)
            {
                this.Proxy.ProxyType = proxyType;
                this.Proxy.Host = proxyHost;
                this.Proxy.Port = proxyPort;
                // Only credentials longer than one character are set.
                if (proxyUsername != null && proxyUsername.Length > 1)
                {
                    this.Proxy.UserName = proxyUsername;
                }

                if (proxyPassword != null && proxyPassword.Length > 1)
                {
                    this.Proxy.Password = proxyPassword;
                }
            }
        }
        /// <summary>
        /// Deletes a remote directory tree by depth-first recursion on relative names. The current
        /// remote directory must be the parent of remove, and it is that directory again when the
        /// method returns normally. If remove cannot be entered, nothing is deleted and no error is
        /// raised.
        /// </summary>
        public void RemoveTree(string remove, Logger logger)
        {
            SftpItemCollection items;

            try
            {
                ChangeDirectory(remove);

            }
            catch
            {
                return;
            }
            items = GetList();
            // Subdirectories go first, each call leaving the current directory back here, then
            // items reported as files, so the directory is emptied before RemoveDirectory.
            foreach (SftpItem fileItem in items)
            {
                if (fileItem.IsDirectory != true)
                    continue;

                RemoveTree(fileItem.Name, logger);
            }

            foreach (SftpItem fileItem in items)
            {
                if (fileItem.IsFile != true)
                    continue;

                DeleteFile(fileItem.Name);
            }

            // Stepping up is needed because remove is a name relative to the parent.
            ChangeDirectory("..");
            RemoveDirectory(remove);
        }

        /// <summary>
        /// Refreshes the listing through client and returns the size of the shared allFiles table,
        /// which counts every non-directory entry under dir.
        /// </summary>
        public int CountFiles(SftpConnection client,Settings settings, string dir, FrontProgressBar frontProgressBar, int percentage, int expected, Logger logger)
        {
            client.getAllDirectories(dir, settings);
            return allFiles.Count;
        }
        /// <summary>
        /// Connects and logs in this instance with the key file at Util.keyLoc. Bridged settings
        /// with a positive customer ID use the user "laptops" and that ID as the port; all other
        /// settings use port 22 and FtpUser. Every failure is logged and rethrown, and only
        /// connection failures call Util.ConnectionFail, and then only when reportFailure is set.
        /// </summary>
        public void getConnection(Settings settings, Logger logger, bool reportFailure)
        {
            string server = settings.getFtpServer;
            int port;
            string username = settings.FtpUser;

            if (settings.Bridged && settings.getCustomerID > 0)
            {
                username = "laptops";

                port = settings.getCustomerID;
                try //in case we are proxying
                {
                    SshParameters sshSettings = new SshParameters();
                    sshSettings.KeyExchangeAlgorithms = SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1;

                    Connect(server, port, sshSettings);
                }
                catch (Exception e)
                {
                    if (reportFailure)
                    {
                        Util.ConnectionFail();
                    }
                    logger.LogIt("Could not connect to (" + server + ") on port (" + port + "): (" + e.Message + ")");
                    throw e;
                }
            }
            else
            {
                //normal connection
                try
                {
                    SshParameters sshSettings = new SshParameters();
                    sshSettings.KeyExchangeAlgorithms = SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1;

                    Connect(server, 22, sshSettings);
                }
                catch (Exception e)
                {
                    if (reportFailure)
                    {
                        Util.ConnectionFail();
                    }
                    logger.LogIt("Could not connect to server (" + server + "): (" + e.Message + ")");
                    throw e;
                }
            }

            string STKFile = Util.keyLoc;

            // Key loading and login are tried separately so the log shows which step failed.
            SshPrivateKey key = null;
            try
            {
                key = new SshPrivateKey(STKFile, "<key-passphrase>");
            }
            catch (Exception ex)
            {
                logger.LogIt("Could not load valid key (" + STKFile + "): (" + ex.Message + ")");
                throw ex;
            }
            try
            {
                Login(username, key);
            }
            catch (Exception ex)
            {
                logger.LogIt("Could not login using (" + username + "/" + STKFile + "): (" + ex.Message + ")");
                throw ex;
            }
        }
        /// <summary>
        /// Enters one remote directory, creating it first if absent. Colons and one trailing
        /// backslash are removed, so "C:" becomes "C", while inner backslashes are kept.
        /// </summary>
        public void EnterArea(string targetDir)
        {
            string formatedPath = Regex.Replace(Regex.Replace(targetDir, ":", ""), @"\\$", "");
            if (!DirectoryExists(formatedPath))
            {
                CreateDirectory(formatedPath);
            }

            ChangeDirectory(formatedPath);
        }
        public void EnterArea(string[] dirs)
        {
            if (dirs == null)
            {
                return;
            }
            if (dirs.Length == 0)
            {
                return;
            }
            // Each non-empty name is entered relative to the previous one, so {"C:", "Data"} ends
            // in C/Data beneath the starting directory.
            for (int i = 0; i < dirs.Length; i++)
            {
                if (dirs[i] == "")
                {
                    continue;
                }
                EnterArea(dirs[i]);
            }
        }
        /// <summary>
        /// Undoes EnterArea given the same array: it takes one ".." per non-empty entry, and
        /// skipping empty names here as well is what returns it to the starting directory.
        /// </summary>
        public void BackOut(string[] dirs)
        {
            if (dirs == null)
            {
                return;
            }
            if (dirs.Length == 0)
            {
                return;
            }
            for (int i = 0; i < dirs.Length; i++)
            {
                if (dirs[i] == "")
                {
                    continue;
                }
                ChangeDirectory("..");
            }

        }
    }
}
