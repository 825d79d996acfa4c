/*
 * Counts the files under a directory tree before a backup pass, recursing into subdirectories
 * first and skipping junctions and symbolic links. It separately counts files that are excluded or
 * whose attributes cannot be read. volumeShadow.checkRunAndEndVSS is called between steps, and a
 * failed listing sets Util.countError.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Security.Principal;
using System.Diagnostics.Eventing;
using System.Xml.Serialization;
using Microsoft.Win32;
using Kjs.AppLife.Update.Controller;
using System.Windows.Forms;
using System.IO.Compression;
using Rebex;
using Rebex.Net;
using BackupAgent;

namespace BackupAgent
{
    class FileCounter
    {
        /// <summary>
        /// Every listed file, including reparse points and unreadable names, because it is
        /// incremented before any check.
        /// </summary>
        private int count;
        /// <summary>
        /// Subset of listed files that either failed the attribute read or matched
        /// Util.ExcludedFile.
        /// </summary>
        private int excluded;

        public int Count
        {
            get { return count; }
        }

        public int Excluded
        {
            get { return excluded; }
        }

        public FileCounter()
        {
            count = 0;
            excluded = 0;
        }

        /// <summary>
        /// Reads live paths directly, without snapshot mapping. A failed listing ends only this
        /// call, so siblings in the parent are still counted. If the file listing fails, the
        /// subdirectories have already been counted. The recursion passes false for inExcludedDir.
        /// </summary>
        public void CountFiles(string dirPath, bool inExcludedDir, string[] includes, Logger logger)
        {
            String[] subdirs = null;
            
            volumeShadow.checkRunAndEndVSS(logger);
             
            try
            {
                subdirs = Directory.GetDirectories(dirPath);
            }
            catch (Exception uex)
            {
                logger.LogIt("ERROR: " + uex.Message);
                Util.countError = true;
                return;
            }

             
            volumeShadow.checkRunAndEndVSS(logger);
            foreach (string subdir in subdirs)
            {
                 volumeShadow.checkRunAndEndVSS(logger);
                //Detect reparse points and exclude them
                DirectoryInfo subdirInfo = new DirectoryInfo(subdir);
                if ((subdirInfo.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                {
                    CountFiles(subdir, false, includes, logger);
                }
            }

            
            volumeShadow.checkRunAndEndVSS(logger);

            String[] files = null;
            
            try
            {
                files = Directory.GetFiles(dirPath);
            }
            catch (Exception uex)
            {
                logger.LogIt("ERROR: " + uex.Message);
                Util.countError = true;
                return;
            }

            foreach (string file in files)
            {
                count++;

               
                volumeShadow.checkRunAndEndVSS(logger);
                try
                {
                    FileInfo info = new FileInfo(file);

                    // File reparse points stay in count but are not tested against the exclude
                    // rules.
                    if ((info.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    {
                        continue;
                    }
                }
                catch
                {
                    logger.LogIt("Excluding bad filename: " + file, Logger.LogOutput.LogOnly);
                    excluded++;
                    continue;
                }

                
                volumeShadow.checkRunAndEndVSS(logger);

                // Errors from the exclusion check are swallowed, leaving the file counted but not
                // excluded.
                try
                {
                    //Also count excludes
                    if (Util.ExcludedFile(new FileInfo(file), includes))
                    {
                        excluded++;
                    }
                }
                catch { }
            }
        }

    }
}
