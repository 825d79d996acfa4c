/*
 * Mirrors local files to a remote backup area as the visitor used by DirectoryTraverser.
 * EnterDirectory creates each missing remote directory under "/send/<AgentId>/". VisitFile removes
 * excluded files from the remote and skips files whose remote copy is as new; any other file is
 * uploaded either as a GPG-encrypted file over SFTP or through an external rsync-style executable
 * over ssh. Progress goes to a FrontProgressBar as files are handled. cleanUpRemote works from the
 * SftpConnection.allFiles and existingDirectories tables to delete remote entries that no longer
 * exist locally. Every method builds remote paths with the same conversion of the local full path.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics.Eventing;
using System.Xml.Serialization;
using Microsoft.Win32;
using Kjs.AppLife.Update.Controller;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using Rebex.Net;

namespace BackupAgent
{
    class DirectoryWriter : IDirectoryVisitor
    {

        /// <summary>
        /// Expected number of files in this pass and the divisor of the progress fraction, so it
        /// needs to be set before visiting starts.
        /// </summary>
        private int fileTotal;
        /// <summary>
        /// Share of the whole progress bar that this pass may fill.
        /// </summary>
        private int percentageOfOverallTotal;
        /// <summary>
        /// Counts non-excluded files visited, including those found to be up to date.
        /// </summary>
        private int filesProcessed;
        private FrontProgressBar frontProgressBar;

        public int FileTotal
        {
            get { return fileTotal; }
            set { fileTotal = value; }
        }

        public int PercentageOfOverallTotal
        {
            get { return percentageOfOverallTotal; }
            set { percentageOfOverallTotal = value; }
        }

        private void UpdateProgressBar()
        {
            // Scales the fraction of files handled into this pass's share; for example, 25 of 100
            // files with a share of 40 gives (25/100)*40 = 10.
            int progressPercentage = (int)(((float)filesProcessed / (float)fileTotal) * (float)percentageOfOverallTotal);
            frontProgressBar.UpdateProgressBar(percentageOfOverallTotal, progressPercentage);
        }

        public DirectoryWriter(FrontProgressBar frontProgressBar)
        {
          this.frontProgressBar = frontProgressBar;
        }

        //recursively remove the file & directories from remote that no longer exist locally
        public void cleanUpRemote(Logger logger, Settings settings, SftpConnection client, string sourceTree)
        {
            // Keys of allFiles are paths relative to the source tree, and each one is checked
            // against the local disk.
            IDictionaryEnumerator fileEnumerator = SftpConnection.allFiles.GetEnumerator();
            
            while (fileEnumerator.MoveNext())
            {
                string pathString = (string)fileEnumerator.Key;
                string localPath = sourceTree + "/" + pathString;                
                
                if (!File.Exists(localPath)) {
                    logger.LogIt("*** Removing remote file: " + localPath, Logger.LogOutput.LogOnly);
                    // Converts to the remote layout by dropping colons, dropping one trailing
                    // backslash, then turning backslashes into slashes, so "C:\Data\a.txt" becomes
                    // "C/Data/a.txt" and the target is "/send/<AgentId>/C/Data/a.txt".
                    string removePath = Regex.Replace(Regex.Replace(Regex.Replace(localPath, ":", ""), "\\\\$", ""), @"\\", "/");
                    string remotePath = "/send/" + settings.AgentId + "/" + removePath;

                    try
                    {
                        client.DeleteFile(remotePath);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is only logged, and the loop carries on with the
                        // remaining entries.
                        logger.LogIt("Could not delete remote file: " + pathString, Logger.LogOutput.Both);
                    }
                }
            }

            // Directories are handled after files; a directory missing locally is removed with its
            // whole remote subtree, and any error is ignored.
            IDictionaryEnumerator directoryEnumerator = SftpConnection.existingDirectories.GetEnumerator();

            while (directoryEnumerator.MoveNext())
            {
                string pathString = (string)directoryEnumerator.Key;
                string localPath = sourceTree + "/" + pathString;

                if (!Directory.Exists(localPath)) {
                    logger.LogIt("*** Removing remote directory: " + localPath, Logger.LogOutput.LogOnly);
                    string removePath = Regex.Replace(Regex.Replace(Regex.Replace(localPath, ":", ""), "\\\\$", ""), @"\\", "/");
                    string remotePath = "/send/" + settings.AgentId + "/" + removePath;

                    try
                    {
                        client.RemoveTree(remotePath, logger);
                    }
                    catch { }
                }
            }
        }

        public bool EnterDirectory(DirectoryInfo dirInfo, Logger logger, Settings settings, SftpConnection client, string[] includes, DirectoryInfo sourceTree)
        {
            logger.LogIt("Checking dir: " + dirInfo.FullName, Logger.LogOutput.LogOnly);
            
            // Same conversion as cleanUpRemote, so "C:\Data\Docs" maps to
            // "/send/<AgentId>/C/Data/Docs".
            string upPath = Regex.Replace(Regex.Replace(Regex.Replace(dirInfo.FullName, ":", ""), "\\\\$", ""), @"\\", "/");
            string remoteFullPath = "/send/" + settings.AgentId + "/" + upPath;

            string sourceString = sourceTree.FullName;
            string checkString = dirInfo.FullName;
            // Path relative to the backup root, used for the existence check: with root "C:\Data"
            // and directory "C:\Data\Docs" this gives "\Docs", then "Docs" once the leading
            // separator is stripped.
            string sendString = checkString.Replace(sourceString, "");
            sendString = Regex.Replace(sendString, @"^[\\/]", "");

            bool createDir = true;

            // Removes double backslashes, then splits on backslash; a drive root such as "C:\"
            // yields ["C:", ""], which is treated as the base directory and never created.
            string[] tokenCheck = Regex.Replace(dirInfo.FullName, @"\\\\", "").Split(new Char[] {'\\'});
            if (tokenCheck.Length == 2 && tokenCheck[1] == "")
            {
                logger.LogIt("Skip creating of (" + checkString + ") as already in base directory", Logger.LogOutput.LogOnly);
                createDir = false;
            }


            if (createDir && !client.BSDirectoryExists(settings, sendString))
            {
                logger.LogIt("*** Creating remote directory: " + checkString, Logger.LogOutput.LogOnly);

                try
                {
                    client.CreateDirectory(remoteFullPath);
                }
                catch (Exception f)
                {
                    logger.LogIt("ERROR: sftp could not create: " + checkString + " (" + f.Message + ")");                    
                    // Rethrown after logging, so the failure propagates out of the traversal
                    // instead of continuing into this directory.
                    throw f;             
                }
            }
            // True whenever creation was considered, whether or not the directory already existed;
            // false only for a drive root.
            return createDir;
        }

        public void VisitFile(FileInfo fileInfo, Logger logger, Settings settings, SftpConnection client, string[] includes, DirectoryInfo sourceTree)
        {
            logger.LogIt("Checking file: " + fileInfo.FullName, Logger.LogOutput.LogOnly);

            // Excluded files do not count toward progress, and any copy already on the remote is
            // deleted so the remote follows the include rules.
            if (Util.ExcludedFile(fileInfo, includes))
            {
                logger.LogIt("Excluding file " + fileInfo.FullName, Logger.LogOutput.LogOnly);
                if (client.BSFileExists2(settings, fileInfo, sourceTree))
                {
                    logger.LogIt("Excluded file exists on remote, removing...", Logger.LogOutput.LogOnly);
                    try
                    {
                        client.BSDeleteFile(settings, fileInfo);
                    }
                    catch
                    {
                        logger.LogIt("ERROR: could not remove " + fileInfo.Name);
                    }
                }
                return;
            }

            filesProcessed++;
            UpdateProgressBar();

            // Freshness is checked only for files already present remotely; missing ones go
            // straight to upload.
            if (client.BSFileExists2(settings, fileInfo, sourceTree))
            {
                DateTime localFileLwt = fileInfo.LastWriteTimeUtc;
                SftpItem item;

                try
                {
                    item = client.BSGetInfo2(settings, fileInfo, sourceTree);
                }
                catch (Exception f)
                {
                    logger.LogIt("ERROR: could not get info on remote file: (" + fileInfo.Name + ") ");
                    throw f;
                }

                DateTime remoteFileLwt = item.Modified;
                // Compares the local UTC last-write time with the remote item's Modified value; a
                // local time equal to or earlier than the remote one skips the upload.
                if (localFileLwt <= remoteFileLwt)
                {
                    logger.LogIt("File is up to date", Logger.LogOutput.LogOnly);
                    return;
                }
                else
                {
                    logger.LogIt("LocalLWT:" + localFileLwt, Logger.LogOutput.LogOnly);
                    logger.LogIt("RemoteLWT:" + remoteFileLwt, Logger.LogOutput.LogOnly);
                }
            }
            

            // The first two characters, such as "C:", select this drive's entry in Util.driveCol,
            // which says whether a shadow copy is used for it.
            string drive = fileInfo.FullName.Substring(0, 2);
 
            // Without a snapshot the file is read live, so it is opened and closed once to confirm
            // read access; a denied open logs an error and skips the file without counting it as
            // sent.
            if (!Util.useShadow || Util.driveCol[drive].Equals("NO"))
            {
                FileStream fs;
                try
                {
                    fs = fileInfo.OpenRead();
                }
                catch
                {
                    logger.LogIt("ERROR: Access to file (" + fileInfo.FullName + ") is denied");
                    return;
                }
                fs.Close();
                fs.Dispose();
            }
            
            if (settings.TranMethod == Settings.TransferMethod.FileUpload)
            {
                // Encrypted output goes to the working directory under a time-stamped suffix, for
                // example ".bstmp.140509" at 14:05:09, and a leftover file of that name is removed
                // first.
                string fileLoc = Util.WorkingDir + "\\" + fileInfo.Name;
                DateTime time = DateTime.Now;
                string tmpPartExt = ".bstmp." + time.ToString("HHmmss");

                fileLoc = fileLoc + tmpPartExt;
                FileInfo fi = new FileInfo(fileLoc);

                if (fi.Exists) { fi.Delete(); }
                // Encryption reads from the snapshot path; a non-zero result deletes the partial
                // output and throws.
                ExecReturnVal ret = Util.Encrypt(settings.EncryptKey, Util.GpgLocation, volumeShadow.mapLocalToVssPath(fileInfo.FullName), fileLoc, logger, settings);

                if (ret.ret != 0)
                {
                    logger.LogIt("ERROR: " + ret.ToString());
                    fi.Delete();
                    throw new Exception("could not encrypt file (" + fileInfo.Name + ")");
                }

                logger.LogIt("*** Uploading file: " + fileInfo.Name, Logger.LogOutput.LogOnly);

                string filePath = Regex.Replace(Regex.Replace(Regex.Replace(fileInfo.FullName, ":", ""), "\\\\$", ""), @"\\", "/");
                string remotePath = "/send/" + settings.AgentId + "/" + filePath;

                try
                {
                    // Uploads under the temporary suffix and retries once after a one-second
                    // pause; a second failure is logged and rethrown.
                    client.PutFile(fileLoc, remotePath + tmpPartExt);
                }
                catch
                {
                    Thread.Sleep(1000);
                    try
                    {
                        client.PutFile(fileLoc, remotePath + tmpPartExt);
                    }
                    catch (Exception f)
                    {
                        logger.LogIt("ERROR: could not upload file (" + fileInfo.Name + ") tmp name: (" + fi.Name + ")");
                        throw f;
                    }
                }

                //rename file to final place

                if (client.FileExists(remotePath))
                {
                    // The previous remote copy is deleted so the rename target is free; a failed
                    // delete is only logged, and the rename is still attempted.
                    try
                    {
                        client.DeleteFile(remotePath);
                    }
                    catch
                    {
                        logger.LogIt("ERROR: could not delete file on server (" + fileInfo.Name + ")");
                    }
                }

                try
                {
                    // The final name is written only by this rename, after the whole upload has
                    // finished under the temporary name; the local encrypted copy is deleted
                    // afterward.
                    client.Rename(remotePath + tmpPartExt, remotePath);
                }
                catch (Exception f)
                {
                    logger.LogIt("ERROR: could not rename file on server from (" + fi.Name + ") to (" + fileInfo.Name + ")");
                    throw f;
                }
                fi.Delete();
            }

            if (settings.TranMethod == Settings.TransferMethod.DeltaBlocking)
            {
                string localFile;
                string tmpFileLoc = "";
                string drive1 = fileInfo.FullName.Substring(0, 2);

                // On a shadowed drive the snapshot path is uploaded. If mapping leaves the path
                // unchanged, the file is first copied to a working "BSTmp.<n>" file, with n from 0
                // to 99998, and that copy is sent. Every path goes through Util.CygName for the
                // external tool.
                if (Util.useShadow && Util.driveCol[drive1].Equals("YES"))
                {
                    Random ran = new Random();
                    int randNum = ran.Next(99999);

                    string vssLoc = volumeShadow.mapLocalToVssPath(fileInfo.FullName);
                    if (vssLoc == fileInfo.FullName)
                    {
                        tmpFileLoc = Util.WorkingDir + "\\BSTmp." + randNum.ToString();
                        Util.ShadowCopyToTmp(fileInfo, tmpFileLoc, logger);
                        localFile = Util.CygName(tmpFileLoc);
                    }
                    else
                    {
                        localFile = Util.CygName(vssLoc);
                    }
                }
                else
                {
                    localFile = Util.CygName(fileInfo.FullName);
                }
                string keyLocation = Util.CygName(Util.keyLoc);
                string upPath = Regex.Replace(Regex.Replace(Regex.Replace(fileInfo.FullName, ":", ""), "\\\\$", ""), @"\\", "/");
                // Prefixes every non-word character with a backslash for the remote shell, so
                // "/send/7/C/a b.txt" becomes "\/send\/7\/C\/a\ b\.txt".
                string remotePath = Regex.Replace("/send/" + settings.AgentId + "/" + upPath, @"(\W)", @"\$1");
                FileInfo gpgExec = new FileInfo(Util.GpgLocation);
                string proxyParam = "";

                //Username & Password is set inside of ssh.exe wrapper if these are set
                if (SftpConnection.UseProxy && !SftpConnection.UseDirect) {

                    // Built only when a proxy is configured and direct connection is off. It uses
                    // "-S" for the SOCKS types and "-H" for HTTP CONNECT or any other type,
                    // followed by host:port and the %h %p placeholders.
                    proxyParam = "-o'ProxyCommand=connect ";
                    string paramSet = "-H";
                    if(SftpConnection.ProxyType == ProxyType.Socks4)
                    {
                        paramSet = "-S";
                    }else if(SftpConnection.ProxyType == ProxyType.Socks4a)
                    {
                        paramSet = "-S";
                    }else if(SftpConnection.ProxyType == ProxyType.Socks5)
                    {
                        paramSet = "-S";
                    }else if(SftpConnection.ProxyType == ProxyType.HttpConnect)
                    {
                        paramSet = "-H";
                    }

                    proxyParam += (paramSet + " ");
                    proxyParam += (SftpConnection.ProxyHost + ":" + SftpConnection.ProxyPort + " %h %p ");
                    proxyParam += "' ";
                }

                string rsyncExe = "BackupAgentSync.exe";

                // The -e option gives the ssh command line: password login is disabled, and
                // unknown host keys are accepted and stored in known_hosts in the working
                // directory.
                string rsyncParam = " -e \"ssh -o'PasswordAuthentication=no' -o'StrictHostKeyChecking=accept-new' -o'UserKnownHostsFile=" + Util.CygName(Util.WorkingDir + "\\known_hosts") + "' ";
                if (SftpConnection.UseProxy && !SftpConnection.UseDirect)
                {
                    rsyncParam += proxyParam;
                }
                string fUser = settings.FtpUser;
                
                //Special rule for Bridged laptop backups
                if(settings.Bridged && settings.getCustomerID > 0)
                {
                    // For bridged agents with a positive customer ID, that ID becomes the ssh port
                    // and the remote user becomes "laptops".
                    rsyncParam += " -p " + settings.getCustomerID;

                    fUser = "laptops";
                }

                rsyncParam += " \" "; //end closes

                if (settings.Restricted)
                {
                    // The limit is a percentage of Util.rate; for example, a rate of 1000 KBps at
                    // Throttle 50 gives --bwlimit=500.
                    int throttle = (int)((Util.rate) * ((double)settings.Throttle / 100));
                    logger.LogIt("Connecting at (" + settings.Throttle + "%) of " + Util.rate + " KBps: " + throttle + " KBps", Logger.LogOutput.LogOnly);
                    rsyncParam = rsyncParam + " --bwlimit=" + throttle +" ";
                }
                // Interrupted transfers leave their partial data in a per-agent directory on the
                // server, so a later run can resume them.
                string partialTransferFolder = "--partial-dir=\"/partial-transfers/"+ settings.AgentId +"\" ";

                rsyncParam = rsyncParam + "-z --timeout=120 --chmod=u+rwx,g+rwx,o+rwx --exclude=\".BSLaptopEnd\" "+partialTransferFolder+" "+
                                                                                    "\"" + localFile + "\" \"" + fUser + "@" + settings.getFtpServer + ":" + remotePath + "\"";

                logger.LogIt("*** File upload: " + fileInfo.Name, Logger.LogOutput.LogOnly);

                // Makes at most three attempts: i is incremented after each call, failures at i of
                // 1 or 2 retry, and the third failure throws, so the loop condition itself never
                // ends the loop.
                for (int i = 0; i <= 3; )
                {
                    volumeShadow.checkRunAndEndVSS(logger);
                    ExecReturnVal uploadResult = Util.DeltaBlockUpload(rsyncExe, rsyncParam, gpgExec.DirectoryName, "<key-passphrase>", keyLocation, SftpConnection.ProxyUsername, SftpConnection.ProxyPassword, logger);
                    i++;

                    if (uploadResult.ret == 0)
                    {
                        break;
                    }
                    else
                    {
                        logger.LogIt("There was an error uploading the file");
                        if (uploadResult.output.Length > 1) { logger.LogIt(uploadResult.output); }
                        if (uploadResult.error.Length > 1) { logger.LogIt(uploadResult.error); }

                        if (i < 3)
                        {
                            logger.LogIt("Retry.....");
                            continue;
                        }
                        else
                        {
                            throw (new Exception("Upload Failed on (" + fileInfo.FullName + ")"));
                        }
                    }
                }

                volumeShadow.checkRunAndEndVSS(logger);

                // Removes any temporary copy made for a shadowed drive; this is reached only after
                // a successful upload, because a failure throws first.
                if (Util.useShadow && Util.driveCol[drive1].Equals("YES"))
                {
                    Util.ShadowCopyToTmpCleanup(tmpFileLoc);
                }
            }

            // Counts files that reached the end of this method, that is, files not excluded, not
            // up to date and not skipped for denied access.
            Util.filesSent++;
        }

    }
}
