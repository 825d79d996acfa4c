/*
 * Holds process-wide state shared between the user interface and the backup thread, and offers
 * helpers for paths, external processes and unattended configuration. The state includes the stop
 * flag, the back-off time, key and settings paths, and the running child processes.
 * checkUnattendedSetup downloads an XML configuration named in the registry and replaces the
 * global settings file when its version is higher. CheckConnection tries the primary server and
 * then the secondary server, and sets a five-minute back-off when both fail. Encrypt,
 * ExecuteCommand and DeltaBlockUpload start child processes and record them in cmd or rsync, so
 * that ReleaseResources and TerminateProcess can kill them from another thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using Microsoft.Win32;
using BackupAgent.Resources;

namespace BackupAgent
{
    /// <summary>
    /// Every member is static, so a single copy of this state is shared by everything in the
    /// process; for example, TerminateProcess writes stopBackup and backOffTill while other code
    /// reads them.
    /// </summary>
    public static class Util
    {
        public static bool fullLog = false;
        /// <summary>
        /// TerminateProcess sets this to true; nothing in this class sets it back to false.
        /// </summary>
        public static bool stopBackup = false;

        /// <summary>
        /// Earliest time the next backup may run. CheckConnection sets it to now plus five minutes
        /// on a failed connection, and TerminateProcess sets it to now plus settings.Frequency
        /// minutes.
        /// </summary>
        public static DateTime backOffTill;

        //Used for counting the number of files in destination
        public static Hashtable driveCol;
        public static int filesSent = 0;

        //Used to tell if eventlogging triggered an error to later log
        //the message. This guarantees that the error triggered by the
        //eventlogger will be picked up by the logger after the backup
        //process has finished.
        public static bool countError = false;
        public static bool travError = false;

        //Number of directories in progress table
        public static int numDirs = 7;
        public static bool ftWindowOpen = false;
        public static bool ftAdvancedOpen = false;
        /// <summary>
        /// checkUnattendedSetup clears this after it writes downloaded settings to disk.
        /// </summary>
        public static bool settingsChangedButNotSaved = false;
        /// <summary>
        /// When this is true and driveCol maps the file's drive to "YES", Encrypt reads from a VSS
        /// copy instead of the live file.
        /// </summary>
        public static bool useShadow = false;

        /// <summary>
        /// Encrypt puts its temporary VSS copies here as BSTmp.&lt;random number&gt;.
        /// </summary>
        public static string WorkingDir;
        public static string OrigGpgLocation;
        public static string GpgLocation;
        public static string ValroViaVSSLocation;

        public static bool firstEverRun;

        //File types
        public static BackupAgent.Resources.FileTypes fileTypes;
        public static BackupAgent.Resources.FileTypesAdvanced fileTypesAdvanced;

        public static int rate;

        /// <summary>
        /// Child process started by ExecuteWithInput or ExecuteCommand. It is null when none is
        /// running, and ReleaseResources kills it.
        /// </summary>
        public static Process cmd;
        /// <summary>
        /// Child process started by DeltaBlockUpload. It is null when none is running, and
        /// ReleaseResources kills it.
        /// </summary>
        public static Process rsync;

        //Key locations
        public static string keyLoc;
        /// <summary>
        /// KeyExists needs both keyLoc and keyLocPub to be set and both files to exist.
        /// </summary>
        public static string keyLocPub;
        /// <summary>
        /// checkUnattendedSetup deletes this file and rewrites it when newer settings are
        /// downloaded.
        /// </summary>
        public static string settingsFileGlobal;
        /// <summary>
        /// ConnectionFail sets this together with fail.
        /// </summary>
        public static DateTime lastFailTime;
        public static DateTime startTime;

        public static bool fail = false;

        //A bug on windows paths can cause a file path to end up all in caps
        //if the case of the file has been modified by eg SVN. This function
        //finds the case sensitive path and returns it
        public static string GetExactPathName(string pathName)
        {
            // A path that does not exist is returned unchanged, because the lookup below needs a
            // real directory entry at each level.
            if (!(File.Exists(pathName) || Directory.Exists(pathName)))
                return pathName;

            var di = new DirectoryInfo(pathName);

            // Recurses up to the root, asking each parent for the entry that matches the name.
            // Windows matches names without regard to case and returns the stored casing, so
            // C:\DOCS\README.TXT stored as Docs\ReadMe.txt comes back as C:\Docs\ReadMe.txt. The
            // root part keeps the casing the caller gave.
            if (di.Parent != null)
            {
                return Path.Combine(
                    GetExactPathName(di.Parent.FullName),
                    di.Parent.GetFileSystemInfos(di.Name)[0].Name);
            }
            else
            {
                return di.FullName;
            }
        }

        /// <summary>
        /// Returns 0 when there is no configuration name, on any failure, or when the downloaded
        /// version is not higher than the current one. Returns 2 when a name appears for the first
        /// time and is installed. Returns 1 when an already known name is upgraded.
        /// </summary>
        public static int checkUnattendedSetup(Logger logger, Settings settingsGlobal)
        {
            RegistryKey key = Registry.LocalMachine;
            // Registry.GetValue returns null when the key itself is missing, which is why both
            // values are set to an empty string further down.
            string autosetup = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\ValroVia\ValroVia Agent", "AUTOSETUP", "");
            string autoemail = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\ValroVia\ValroVia Agent", "AUTOEMAIL", "");
            
            // The configuration name stored in the current settings wins; the per-user registry
            // copy is read only when the settings have none.
            string lastautosetup = settingsGlobal.ConfigName;

            if (lastautosetup==null || lastautosetup == "")
            {
                lastautosetup = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\ValroVia\ValroVia Agent", "CURRENTCONFIGNAME", "");
            }

            // Writes the name back before anything is downloaded, so the per-user registry copy
            // matches the settings even when the download fails.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\ValroVia\ValroVia Agent", "CURRENTCONFIGNAME", lastautosetup ?? "");

            bool firstTimeSetup = false;

            if (autosetup == null) autosetup = "";
            if (lastautosetup == null) lastautosetup = "";

            // Case table (lastautosetup, autosetup): equal and non-empty gives not first time;
            // last only gives not first time and uses last; machine value only gives first time;
            // both non-empty but different gives not first time and uses the machine value.
            if (autosetup!="" || lastautosetup!="")
            {
                //Determine if this is a new autosetup
                if ( (lastautosetup != "" && autosetup != "") && (lastautosetup == autosetup) )
                {
                    firstTimeSetup = false;
                }
                else
                {
                    if (lastautosetup != "" && autosetup == "")
                    {
                        firstTimeSetup = false;
                        autosetup = lastautosetup;
                    }
                    else
                    {
                        if (lastautosetup == "" && autosetup != "")
                        {
                            firstTimeSetup = true;
                        }
                    }
                }

                logger.LogIt("Autosetup - " + autosetup);

                string path = System.IO.Path.GetTempPath();

                string fileLocRemote = @"https://www.vendor.example/laptop-autoconf/";
                // The remote file name and the local temp file name are both the upper-cased
                // configuration name.
                fileLocRemote += autosetup.ToUpper();
                string fileLocLocal = path + autosetup.ToUpper();

                // Removes any earlier copy so that the File.Exists check after the download
                // reflects only this download.
                if (File.Exists(fileLocLocal))
                {
                    try
                    {
                        File.Delete(fileLocLocal);
                    }
                    catch (Exception ex)
                    {
                        logger.LogIt("Autosetup - Could not delete existing autosetup file: " + ex.Message);
                        return 0;
                    }
                }

                // The download goes through the system default proxy and uses the current user's
                // credentials.
                System.Net.WebClient Client = new System.Net.WebClient();
                Client.Proxy = System.Net.WebRequest.DefaultWebProxy;
                Client.Credentials = System.Net.CredentialCache.DefaultCredentials;

                bool downloadComplete = false;

                try
                {
                    Client.DownloadFile(fileLocRemote, fileLocLocal);
                    downloadComplete = true;
                }
                catch (Exception ex)
                {
                    logger.LogIt("Autosetup - Could not connect to download autosetup file: " + ex.Message);
                    return 0;
                }


                if (downloadComplete)
                {
                    Settings settings=null;

                    //Try to move file to the backup location
                    if (File.Exists(fileLocLocal))
                    {
                        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(new Settings().GetType());
                        StreamReader xmlIn = null;
                        StreamWriter xmlOut = null;

                        //Try to read the downloaded config file
                        try
                        {
                            xmlIn = new StreamReader(fileLocLocal);
                        }
                        catch (Exception ex)
                        {
                            logger.LogIt("Autosetup - XML file was not valid: " + ex.Message);
                            return 0;
                        }

                        if (xmlIn != null)
                        {
                            try
                            {
                                // DTD processing is prohibited and no resolver is set, so the
                                // downloaded XML cannot bring in external entities.
                                settings = (Settings)xs.Deserialize(System.Xml.XmlReader.Create(xmlIn, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }));
                                xmlIn.Close();

                                //Only run config if version number is higher
                                if (settings.ConfigVersion > settingsGlobal.ConfigVersion)
                                {
                                    logger.LogIt("Autosetup - New settings are available - Current Version is ["+settingsGlobal.ConfigVersion+"]");
                                    logger.LogIt("Autosetup - Upgrading to  ["+settings.ConfigVersion + "]");

                                    // If the delete succeeds but the writer cannot be opened, the
                                    // method returns 0 with the old settings file already gone.
                                    if (File.Exists(settingsFileGlobal))
                                    {
                                        try
                                        {
                                            File.Delete(settingsFileGlobal);
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.LogIt("Autosetup - Could not delete existing settings file: " + ex.Message);
                                            return 0;
                                        }
                                    }

                                    try
                                    {
                                        xmlOut = new StreamWriter(settingsFileGlobal);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.LogIt("Autosetup - Could not write new settings file: " + ex.Message);
                                        return 0;
                                    }

                                    try
                                    {
                                        xs.Serialize(xmlOut, settings);

                                        xmlOut.Close();

                                        // Grants the current Windows user full control of the new
                                        // file. Any failure while applying the rule is ignored, so
                                        // this step never fails the install.
                                        FileSystemAccessRule rule = new FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name,FileSystemRights.FullControl, AccessControlType.Allow);
                                        
                                        //Set permissions
                                        try
                                        {
                                            FileInfo fInfo = new FileInfo(settingsFileGlobal);
                                            System.Security.AccessControl.FileSecurity fileSecurity = null;
                                            fileSecurity = fInfo.GetAccessControl();
                                            fileSecurity.AddAccessRule(rule);
                                            fInfo.SetAccessControl(fileSecurity);
                                        }
                                        catch 
                                        {
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.LogIt("Autosetup - Could not write new settings file: " + ex.Message);
                                        return 0;
                                    }
                                }
                                else
                                {
                                    logger.LogIt("Autosetup - No new settings are available - Current Version is [" + settingsGlobal.ConfigVersion + "]");
                                    return 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches deserialization errors and any other unhandled error in
                                // this block, closing the reader before returning 0.
                                xmlIn.Close();
                                logger.LogIt("Autosetup - XML file was not valid: " + ex.Message);
                                return 0;
                            }

                            // The new settings exist only on disk at this point; the
                            // settingsGlobal object passed in is not changed.
                            settingsChangedButNotSaved = false;

                            logger.LogIt("Autosetup - Downloaded and installed successfully");

                            // Records the applied name per user, so the next call finds
                            // lastautosetup equal to the machine value.
                            Registry.SetValue(@"HKEY_CURRENT_USER\Software\ValroVia\ValroVia Agent", "CURRENTCONFIGNAME", autosetup);

                            //All GOOD! Indicates to mdi that the configuration has been updated 
                            if (firstTimeSetup)
                            {
                                return 2;
                            }
                        }
                        else
                        {
                            logger.LogIt("Autosetup - Settings File could not be loaded");
                            return 0;
                        }
                    }
                    else
                    {
                        logger.LogIt("Autosetup - Settings File was not downloaded");
                        return 0;
                    }
                }
                else
                {
                    logger.LogIt("Autosetup - There was a problem downloading the settings file");
                    return 0;
                }
                // Reached only after a successful install that is not first-time, which is the
                // upgrade case returning 1.
                logger.LogIt("Autosetup - Finished");
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Copies only the top-level files of copyFrom, overwriting same-named files, and creates
        /// copyTo when it is missing. Any error returns false, and files copied before the error
        /// stay in place.
        /// </summary>
        public static bool copyUtils(string copyFrom, string copyTo)
        {
            bool success=false;
            DirectoryInfo dInfo;

            if (!Directory.Exists(copyTo))
            {
                try
                {
                    Directory.CreateDirectory(copyTo);
                }
                catch
                {
                    return false;
                }
            }

            try
            {
                string[] filenames=Directory.GetFiles(copyFrom);

                foreach (string file in filenames)
                {
                     File.Copy(file, copyTo + "\\" + Path.GetFileName(file),true);
                }
            }
            catch
            {
                return false;
            }

            return true;
            
        }

        public static bool checkLocation(string loc)
        {
            DirectoryInfo dInfo;
            bool success=false;

            try
            {
                // The constructor throws on malformed input such as an empty string, which gives
                // false. A path naming a file rather than a directory also gives false, because
                // DirectoryInfo.Exists is false for files.
                dInfo=new DirectoryInfo(loc);
            }
            catch
            {
                return false;
            }

            
            return dInfo.Exists;
        }

        /// <summary>
        /// Marks the connection as failed and records when; CheckConnection calls this before it
        /// throws.
        /// </summary>
        public static void ConnectionFail()
        {
            fail=true;
            lastFailTime=DateTime.Now;
        }

        public static Settings CheckConnection(Settings settings, Logger logger)
        {
            // Changes the settings object passed in and returns that same object. It returns only
            // when a connection succeeds; otherwise it throws.
            settings.SetUsePrimarySettings(true);

            bool connected=false;

            // When bridged with a positive customer ID, the FTP user is replaced with a fixed
            // name. Otherwise both customer IDs are forced to the same fixed value.
            if (settings.Bridged && settings.getCustomerID > 0)
            {
                settings.FtpUser = "laptops";
            }
            else
            {
                settings.CustomerIDPrimary = 22;
                settings.customerIDSecondary = 22;
            }

            try
            {
                // The third argument is false for the primary attempt and true for the secondary
                // attempt.
                connected = SftpConnection.determineProxyConnection(settings, logger, false);
            }
            catch (Exception ex)
            {
                logger.LogIt("ERROR: "+ex.Message);
                logger.LogIt("ERROR: could not connect to primary server: " + settings.getFtpServer);
                connected = false;
            }

            //Try attempting to connect to secondary settings
            if (connected==false)
            {
                // Switches the settings to their secondary values before the second attempt, so
                // getFtpServer in the log names the secondary server.
                settings.SetUsePrimarySettings(false);
                try
                {
                    connected = SftpConnection.determineProxyConnection(settings, logger, true);
                }
                catch (Exception ex)
                {
                    logger.LogIt("ERROR: "+ex.Message);
                    logger.LogIt("ERROR: could not connect to secondary server: " + settings.getFtpServer);
                    connected = false;
                }
            }

            if (connected==false)
            {
                logger.LogIt("----------------------------------------------------------");
                logger.LogIt("1. Check that this computer is connected to the internet");
                logger.LogIt("2. Check that outbound port 22 (SSH) is open");
                logger.LogIt("3. Check that the login credentials on the Settings tab");
                logger.LogIt("   are correct");
                logger.LogIt("4. Check a key has been generated and uploaded to the"); 
                logger.LogIt("   server using the web interface");
                logger.LogIt("--------------------------------------------------------");

                // Blocks backups for five minutes, then marks the failure and throws. Callers must
                // catch this, because a failed connection never returns a value.
                backOffTill = DateTime.Now.AddMinutes(5);

                logger.LogIt("*** Backup will not run again till " + backOffTill.ToString("dd MMM yyyy  HH:mm:ss"));
                
                Util.ConnectionFail();
                throw new Exception("Connection Error");
            }

            return settings;
        }

        public static void ReleaseResources(Logger logger)
        {
            // Each child process is killed and logged, and errors are written to the log rather
            // than thrown. The field is cleared in every case, so a second call does nothing.
            if (cmd!=null)
            {
                try
                {
                    logger.LogIt("Stopping encryption sub-process", Logger.LogOutput.LogOnly);
                    logger.LogIt("Process ID (" + cmd.Id + "): " + cmd.ProcessName, Logger.LogOutput.LogOnly);

                    cmd.Kill();
                }
                catch (Exception ex)
                {
                    logger.LogIt(ex.Message);
                }
                cmd = null;
            }

            if (rsync != null)
            {
                logger.LogIt("Stopping transfer sub-process", Logger.LogOutput.LogOnly);
                logger.LogIt("Process ID (" + rsync.Id + "): " + rsync.ProcessName, Logger.LogOutput.LogOnly);

                try
                {
                    rsync.Kill();
                }
                catch (Exception ex)
                {
                    logger.LogIt(ex.Message);
                }
                rsync = null;
            }
        }

        public static void ShadowCopyToTmpCleanup(string tmp)
        {
            // Exceptions from Delete are not caught here and reach the caller.
            FileInfo tmpFile = new FileInfo(tmp);

            if (tmpFile.Exists)
            {
                tmpFile.Delete();
            }
        }

        public static void ShadowCopyToTmp(FileInfo target, string tmpFile, Logger logger)
        {
            // Any leftover file at tmpFile is removed first. If that delete fails, the error is
            // logged and thrown again.
            FileInfo targetTmp = new FileInfo(tmpFile);

            if (targetTmp.Exists)
            {
                try
                {
                    targetTmp.Delete();
                }
                catch (Exception ex)
                {
                    logger.LogIt("ERROR: " + ex.Message);
                    throw ex;
                }
            }

            logger.LogIt("*** Taking VSS copy of file: " + target.Name, Logger.LogOutput.LogOnly);

            // Two separate checks: the copy call can report failure, or it can report success
            // while no file appears at tmpFile. Both cases throw.
            if (!volumeShadow.vssCopyFile(target, tmpFile, logger))
            {
                logger.LogIt("ERROR: VSS Could not copy file: " + target.FullName);
                throw new Exception("VSS Could not copy file: " + target.FullName);
            }

            if (!(new FileInfo(tmpFile)).Exists)
            {
                logger.LogIt("ERROR: VSS Could not copy file (check permissions): " + target.FullName);
                throw new Exception("VSS Could not copy file: " + target.FullName);
            }
        }

		public static bool KeyExists()
		{
			// Both key paths must already be set, because FileInfo throws on a null path.
			FileInfo pubKey = new FileInfo(keyLocPub);
			FileInfo key = new FileInfo(keyLoc);

			return (pubKey.Exists && key.Exists);
		}

        //Converts a path from dos to cyg notation
        public static string CygName(string filename)
        {
            // Example: C:\Data\a.txt becomes c:/Data/a.txt after the slash swap and lowercasing,
            // then /cygdrive/c/Data/a.txt after the regex. Only the first character is lowercased.
            // A UNC path such as \\srv\share becomes //srv/share, with no drive prefix. An empty
            // filename throws from Substring.
            string backslashRepl = "";

            for (int i=0;i<filename.Length;i++)
            {
                if (filename[i]=='\\')
                    backslashRepl += "/";
                else
                    backslashRepl += filename[i];
            }

            string firstLetter = backslashRepl.Substring(0,1);
            string replLetter = backslashRepl.Substring(1);

            backslashRepl = firstLetter.ToLower() + replLetter;

            return Regex.Replace(backslashRepl,@"^(.):","/cygdrive/$1");
        }
        public static string MakeServerPath(string dosPath)
		{
			// Drops one trailing backslash and every colon. Example: C:\Docs\ becomes C\Docs and
			// then C/Docs; \\server\share\dir becomes server/share/dir. A result shorter than two
			// characters makes the index check throw.
			string newPath = Regex.Replace(Regex.Replace(dosPath,@"\\$",""),":","");
			string replacedPath = "";

			if (newPath[0]=='\\' && newPath[1]=='\\')
				newPath=newPath.Substring(2);

			//Change all slashes to unix
			for (int i=0;i<newPath.Length;i++)
			{
				if (newPath[i]=='\\')
					replacedPath += "/";
				else
					replacedPath += newPath[i];
			}

			return replacedPath;
		}

        public static string[] Subdirs(string path)
        {
            // Splits on both kinds of slash and blanks the last element, which is normally the
            // file name, so the array keeps its length. Example: C:\a\b.txt gives ["C:", "a", ""].
            string[] splitted=path.Split('\\', '/');
            splitted[splitted.Length-1] = "";
            return splitted;
        }
        public static string GetNewestFile(string path, string pattern)
        {
            string[] files=System.IO.Directory.GetFiles(path,pattern);

            // Returns null when nothing matches. Otherwise it returns the file with the latest
            // last-write time in UTC; on a tie, the file listed first by GetFiles wins.
            if (files.Length==0) return null;

            int idx;
            string tmp = files[0];

            for (idx=0;idx<files.Length;idx++)
            {
                if (System.IO.File.GetLastWriteTimeUtc(files[idx]) > System.IO.File.GetLastWriteTimeUtc(tmp)) tmp = files[idx];
            }
            
            return tmp;
        }
        public static string GetNextFile(string current)
        {
            // Increments a numeric suffix: log.3 becomes log.4. A suffix that does not parse gives
            // log.txt.1, and so does one outside the Int16 range, such as log.40000, which gives
            // log.40000.1. A name with no dot throws from Substring, outside the try.
            int pos=current.LastIndexOf('.');
            string stem=current.Substring(0,pos);
            string sNum=current.Substring(pos+1,current.Length-pos-1);
            
            try
            {
                int num=Int16.Parse(sNum);
                num++;
                
                return stem + "." + num;
            }
            catch
            {
                return current + ".1";
            }
        }
        public static void TerminateProcess(Thread crThread, PictureBox pictureBoxAnimated, PictureBox pictureBoxStatic, FrontProgressBar frontProgressBar, System.Windows.Forms.Timer runTimer, Logger logger, Settings settings, Label labelStop)
        {
            // Sets the shared stop flag before anything else. The back-off at the end is applied
            // whether or not a worker thread was running.
            stopBackup = true;
            
            if (crThread != null)
            {
                if (crThread.IsAlive)
                {
                    logger.LogIt("Preparing to interrupt thread", Logger.LogOutput.LogOnly);

                    // Turning the Windows Forms timer off and on again restarts its interval from
                    // zero.
                    runTimer.Enabled = false;
                    runTimer.Enabled = true;
                    labelStop.Text = "STOP";
                    pictureBoxStatic.Visible = true;
                    pictureBoxAnimated.Visible = false;
                    frontProgressBar.BlankProgressBar();
                    logger.LogIt("*** Process terminated by user");

                    try
                    {
                        // Kills the gpg and transfer child processes first, so the worker thread
                        // is not left waiting on them.
                        ReleaseResources(logger);
                    }
                    catch (Exception ex)
                    {
                        logger.LogIt("Release resources caused error (" + ex.Message + ")");
                    }
                    // Blocks the calling thread for two seconds between killing the child
                    // processes and interrupting the worker.
                    Thread.Sleep(2000);
                    logger.LogIt("About to interrupt thread", Logger.LogOutput.LogOnly);

                    try
                    {
                        crThread.Interrupt();
                    }
                    catch (Exception ex)
                    {
                        logger.LogIt("Interrupt of thread caused error (" + ex.Message + ")", Logger.LogOutput.LogOnly);
                    }

                    // Interrupt takes effect only when the thread blocks in a wait, sleep or join,
                    // so Abort is tried if the thread is still alive. Errors from either call are
                    // only logged.
                    if (crThread.IsAlive)
                    {
                        logger.LogIt("About to abort thread", Logger.LogOutput.LogOnly);

                        try
                        {
                            crThread.Abort();
                        }
                        catch (Exception ex)
                        {
                            logger.LogIt("Abort of thread caused error (" + ex.Message + ")", Logger.LogOutput.LogOnly);
                        }
                    }
                }
            }
            backOffTill = DateTime.Now.AddMinutes(settings.Frequency);
            logger.LogIt("*** Backup will not run again till " + backOffTill.ToString("dd MMM yyyy  HH:mm:ss"));
        }

        public static bool ExcludedFile(FileInfo file, string[] includes)
        {
            string fname=file.FullName;

            // A first entry of TAKE_ALL_FILES accepts every file; includes must have at least one
            // element. A return value of true means the file is excluded.
            if (includes[0]=="TAKE_ALL_FILES")
                return false;

            int lastDot=fname.LastIndexOf('.');

            // A name with no dot, or with its only dot at index 0, is excluded.
            if (lastDot<=0) return true;

            string extension=fname.Substring(lastDot+1,fname.Length-lastDot-1);

            //For all accepted extensions
            foreach (string m in includes)
            {
                // Entries are checked in order, ignoring case. An empty or null entry reached
                // before a match ends the search with exclusion, so entries after it are never
                // checked. Example: Report.DOC with {"doc", "xls"} matches on the first entry and
                // is kept.
                if (m=="") return true;
                if (m==null) return true;
                extension = extension.ToUpper();
                string n = m.ToUpper();
                //Match, don't reject
                if (extension==n) return false;
            }

            return true;
        }
        public static void LogFileOnly(string logFile, string txt)
        {
            StreamWriter file;
            try
            {
                // AppendText creates the file when it is missing. If the file cannot be opened,
                // the line is dropped silently.
                file=File.AppendText(logFile);
            }
            catch
            {
                return;	
            }

            file.WriteLine(txt);
            file.Close();
        }

        public static ExecReturnVal Encrypt(string key, string gpg, string sourceFile, string targetFile, Logger logger, Settings s)
        {
            ExecReturnVal res;

            string displayFile=sourceFile;

            // The first two characters, for example "C:", are the key into driveCol. When
            // useShadow is on, driveCol must hold that key, because a missing entry casts to null
            // and the Equals call then throws.
            string drive = sourceFile.Substring(0,2);
            string tmpFile;

            if (Util.useShadow && ((string)Util.driveCol[drive]).Equals("YES"))
            {
                Random random = new Random();
                int rNum = random.Next(99999);
                // Temporary VSS copy named BSTmp.<0..99998> in WorkingDir. sourceFile is replaced
                // by this path, so gpg reads the snapshot.
                tmpFile = Util.WorkingDir + @"\BSTmp." + rNum;
                
                ShadowCopyToTmp(new FileInfo(sourceFile), tmpFile, logger);
                sourceFile = tmpFile;
            }

            // Logs the original path, not the temporary copy.
            logger.LogIt("*** Encrypting file: " + displayFile, Logger.LogOutput.LogOnly);

            // --passphrase-fd 0 makes gpg read the key from standard input, which ExecuteWithInput
            // writes, so the key stays off the command line. --batch stops gpg from prompting.
            res = ExecuteWithInput(gpg, "-o \"" + targetFile +"\" --batch --passphrase-fd 0 --symmetric \"" +sourceFile+ "\"", key);
            
            // The same condition as above, so the temporary copy is deleted after gpg finishes,
            // and only when one was made.
            if (Util.useShadow && ((string)Util.driveCol[drive]).Equals("YES"))
                ShadowCopyToTmpCleanup(sourceFile);

            return res;
        }

        //Runs a program directly and passes the given text on its standard input
        private static ExecReturnVal ExecuteWithInput(string file, string args, string input)
        {
            int iExitCode;
            Process proc;

            // Starts the program directly rather than through a shell, with standard input, output
            // and error all redirected.
            ProcessStartInfo info = new ProcessStartInfo(file, args);

            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.RedirectStandardInput=true;
            info.RedirectStandardOutput=true;
            info.RedirectStandardError=true;

            try
            {
                proc = Process.Start(info);
            }
            catch (Exception ex)
            {
                return new ExecReturnVal(-1, ex.Message, "");
            }

            // Published while the process runs, so that ReleaseResources on another thread can
            // kill it.
            Util.cmd = proc;

            // Writing the input and then closing the stream signals end of input to the child. An
            // IOException, which can happen if the child has already closed the pipe, is ignored.
            try
            {
                proc.StandardInput.WriteLine(input);
                proc.StandardInput.Close();
            }
            catch (IOException)
            {
            }

            // Standard error is drained asynchronously while standard output is read to the end,
            // so a full buffer on either pipe cannot leave the child blocked forever.
            System.Threading.Tasks.Task<string> errorRead = proc.StandardError.ReadToEndAsync();
            string consoleOut = proc.StandardOutput.ReadToEnd();
            string consoleError = errorRead.Result;

            proc.WaitForExit();

            Util.cmd = null;

            try
            {
                // Reading ExitCode can throw; in that case -1 is returned with the message in the
                // output slot, matching the start-failure result.
                iExitCode = proc.ExitCode;
            }
            catch (Exception ex)
            {
                return new ExecReturnVal(-1, ex.Message, "");
            }

            proc.Close();
            return new ExecReturnVal(iExitCode,consoleOut,consoleError);
        }

        public static ExecReturnVal ExecuteCommand(string cmd)
        {
            ExecReturnVal ret=new ExecReturnVal(0,"","");
            int iExitCode;

            Process proc = new Process();

            // Runs the string through cmd.exe /C, so shell syntax such as redirections and pipes
            // in cmd is interpreted. Standard input is not redirected.
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe","/C " + cmd);

            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.RedirectStandardOutput=true;
            info.RedirectStandardError=true;

            try
            {
                proc = Process.Start(info);
            }
            catch (Exception ex)
            {
                return new ExecReturnVal(-1, ex.Message, "");
            }

            // Shares the cmd field with ExecuteWithInput, so ReleaseResources kills whichever of
            // the two is running.
            Util.cmd = proc;


            System.Threading.Tasks.Task<string> errorRead = proc.StandardError.ReadToEndAsync();
            string consoleOut = proc.StandardOutput.ReadToEnd();
            string consoleError = errorRead.Result;

            proc.WaitForExit();

            Util.cmd = null;

            try
            {
                iExitCode = proc.ExitCode;
            }
            catch (Exception ex)
            {
                return new ExecReturnVal(-1, ex.Message, "");
            }

            proc.Close();
            return new ExecReturnVal(iExitCode,consoleOut,consoleError);
        }
        public static ExecReturnVal DeltaBlockUpload(string file, string cmd, string dir, string phrase, string identityFile, string proxyUser, string proxyPass, Logger logger)
        {
            ExecReturnVal ret=new ExecReturnVal(0,"","");
            int iExitCode;

            // Changes the process-wide current directory to dir for the whole call and restores it
            // on every return path. Other threads see the changed directory while the call runs.
            string originalDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory=dir;

            Process proc = new Process();
            
            ProcessStartInfo info = new ProcessStartInfo(file, cmd);

            info.WorkingDirectory=dir;

            // Puts the working directory first on PATH, so programs placed in dir are found before
            // system copies.
            string path= ".\\;" + System.Environment.GetEnvironmentVariable("PATH");

            // PATH is removed before it is added, because adding a key that already exists throws.
            info.EnvironmentVariables.Remove("PATH");
            info.EnvironmentVariables.Add("PATH", path);
            // The passphrase, identity file and proxy credentials reach the child only through its
            // environment, not its arguments.
            info.EnvironmentVariables["SSHPHRASE"] = phrase;
            info.EnvironmentVariables["SSHIDENTITY"] = identityFile;
            info.EnvironmentVariables["CYGWIN"] = "nontsec";
            info.EnvironmentVariables["CONNECT_USER"] = proxyUser;
            info.EnvironmentVariables["CONNECT_PASSWORD"] = proxyPass;

            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.RedirectStandardOutput=true;
            info.RedirectStandardError=true;

            try
            {
                proc = Process.Start(info);
            }
            catch (Exception ex)
            {
                Environment.CurrentDirectory=originalDir;
                return new ExecReturnVal(-1, ex.Message, "");
            }

            // Recorded in rsync, not cmd, so that ReleaseResources can stop the transfer
            // separately from encryption.
            Util.rsync = proc;

            System.Threading.Tasks.Task<string> errorRead = proc.StandardError.ReadToEndAsync();
            string consoleOut = proc.StandardOutput.ReadToEnd();
            string consoleError = errorRead.Result;

            proc.WaitForExit();

            Util.rsync = null;

            try
            {
                iExitCode = proc.ExitCode;
            }
            catch (Exception ex)
            {
                Environment.CurrentDirectory=originalDir;
                return new ExecReturnVal(-1, ex.Message, "");
            }

            proc.Close();
            ExecReturnVal res = new ExecReturnVal(iExitCode,consoleOut,consoleError);

            // Restored only after the result is built, so the successful path also leaves the
            // original current directory in place.
            Environment.CurrentDirectory=originalDir;

            return res;
        }
    }
}
