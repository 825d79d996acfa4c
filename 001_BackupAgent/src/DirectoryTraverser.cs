/*
 * Walks a local directory tree depth-first and drives an IDirectoryVisitor over it. Each directory
 * is announced with EnterDirectory before its subdirectories are recursed into, and its files go
 * to VisitFile only after all subdirectories are done. Listings are read through volumeShadow's
 * snapshot path mapping, while paths handed to the visitor are mapped back to local form.
 * volumeShadow.checkRunAndEndVSS is called between steps, and a failed listing sets the shared
 * Util.travError flag.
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
    //TRAVERSER    
    class DirectoryTraverser
    {
        /// <summary>
        /// Receives every directory and file callback; set once by the constructor.
        /// </summary>
        private IDirectoryVisitor visitor;
        
        public DirectoryTraverser(IDirectoryVisitor visitor)
        {
            this.visitor = visitor;
        }

        /// <summary>
        /// Public entry point; sourceTree is the backup root and is passed down unchanged so the
        /// visitor can work out paths relative to it.
        /// </summary>
        public void Traverse(string path, Logger logger, Settings settings, SftpConnection client, string[] includes, LastRun lastRunObj, int dirEntry, string sourceTree)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(sourceTree);
            Traverse(path, logger, settings, client, includes, lastRunObj, dirEntry, dirInfo);
        }

        private void Traverse(string dirPath, Logger logger, Settings settings, SftpConnection client, string[] includes, LastRun lastRunObj, int dirEntry, DirectoryInfo sourceTree)
        {
            volumeShadow.checkRunAndEndVSS(logger);


            try
            {
                // Touches the directory through its snapshot path; any exception is logged, sets
                // Util.travError and skips this directory together with its whole subtree.
                DirectoryInfo test = new DirectoryInfo(volumeShadow.mapLocalToVssPath(dirPath));
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message + " (directory)");
                Util.travError = true;
                return;
            }

            // Called before recursing so the visitor can create the remote directory ahead of its
            // children; an exception thrown here is not caught and leaves Traverse entirely, and
            // the returned value is not used.
            visitor.EnterDirectory(new DirectoryInfo(dirPath), logger, settings, client, includes, sourceTree);
            String[] subdirs = null;
            try
            {
               subdirs = Directory.GetDirectories(volumeShadow.mapLocalToVssPath(dirPath));  
            }
            catch(UnauthorizedAccessException uex)
            {
                logger.LogIt("ERROR: " + uex.Message + " (directory)");
                Util.travError = true;
                // A failed listing ends only this call, so the parent goes on with its remaining
                // subdirectories, but this directory's own files are not visited.
                return;
            }
            
            foreach (string subdir in subdirs)
            {
                // The recursion carries the local form of the path, and each level maps it to the
                // snapshot path again before listing.
                string path = volumeShadow.mapVssToLocalPath(subdir);
               
                  volumeShadow.checkRunAndEndVSS(logger);

                //Detect reparse points and exclude them
                DirectoryInfo subdirInfo = new DirectoryInfo(volumeShadow.mapLocalToVssPath(subdir));
                // Junctions and symbolic links are not followed, which keeps link cycles out of
                // the recursion.
                if ((subdirInfo.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                {                              
                    Traverse(path, logger, settings, client, includes, lastRunObj, dirEntry, sourceTree);                    
                      volumeShadow.checkRunAndEndVSS(logger);
                }
            }
            String[] files = null;
            
            try
            {
                files = Directory.GetFiles(volumeShadow.mapLocalToVssPath(dirPath));
            }
            catch(UnauthorizedAccessException uex)
            {
                logger.LogIt("ERROR: " + uex.Message + " (file)");
                Util.travError = true;
                return;
            }

            foreach (string file in files)
            {
                try
                {
                    FileInfo info = new FileInfo(file);
                    
                    if ((info.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    {
                        continue;
                    }
                }
                catch
                {
                    // Files whose attributes cannot be read are skipped without logging.
                    continue;
                }
                try
                {
                      volumeShadow.checkRunAndEndVSS(logger);
                    string vssFilePath = volumeShadow.mapVssToLocalPath(file);                   
                    visitor.VisitFile(new FileInfo(vssFilePath), logger, settings, client, includes, sourceTree);   
                                        
                }
                catch (Exception e)
                {
                    // An exception from VisitFile, such as a failed upload, is shown against this
                    // source entry and the loop continues with the next file.
                    lastRunObj.AreaDisplay(dirEntry, settings.SourceDir[dirEntry], "ERROR: Some files could not be processed, see log");
                }
            }            
        }

    }
}
