using System;
using System.Collections;
using System.IO;
using System.ServiceProcess;

namespace BackupAgent
{
    // Volume Shadow Copy of locked files. Shadow copies come from the Windows VSS service only:
    // where it is missing (any other host) none is taken, paths map to themselves and a file's copy is a plain copy.
    static class volumeShadow
    {
        public static bool vssAvailable()
        {
            try
            {
                return Array.Exists(ServiceController.GetServices(), s => s.ServiceName == "VSS");
            }
            catch
            {
                return false;
            }
        }

        // no shadow copy provider is built in: the drives stay unshadowed
        public static bool vssDrives(string driveList, Logger logger)
        {
            logger.LogIt("No shadow copy provider for drives (" + driveList + ")", Logger.LogOutput.LogOnly);
            return false;
        }

        public static string mapLocalToVssPath(string path)
        {
            return path;
        }

        public static string mapVssToLocalPath(string path)
        {
            return path;
        }

        public static bool vssCopyFile(FileInfo target, string tmpFile, Logger logger)
        {
            try
            {
                File.Copy(mapLocalToVssPath(target.FullName), tmpFile, true);
                return true;
            }
            catch (Exception ex)
            {
                logger.LogIt("ERROR: " + ex.Message);
                return false;
            }
        }

        // the backup tick: once the run is told to stop, shadow copies are ended and so is the run
        public static void checkRunAndEndVSS(Logger logger)
        {
            if (!Util.stopBackup) return;
            vssEnd(logger);
            throw new Exception("Backup stopped");
        }

        public static void vssEnd(Logger logger)
        {
            Util.useShadow = false;
        }

        public static void resetDriveHash()
        {
            Util.driveCol = new Hashtable();
        }
    }
}
