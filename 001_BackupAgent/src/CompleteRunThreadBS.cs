/*
 * Runs one complete backup pass on a worker thread and mirrors its progress into Windows Forms
 * controls owned by the UI thread. ThreadMain is the entry point. It calls RunThreadMain and turns
 * any exception into a logged error, a status message and a five-minute back-off. RunThreadMain
 * works through a fixed order of steps: update check, local checks, file counting, a server
 * handshake with start and stop marker files, an optional speed test, server verification,
 * optional volume shadow setup, a per-area upload loop, trigger files, log upload and clean-up.
 * Each helper opens its own SftpConnection and records failures on the shared LastRun object. The
 * label text is used as a RUN/STOP signal between the UI and the worker.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Rebex.Net;
using Alphaleonis.Win32.Vss;
using Kjs.AppLife.Update.Controller;
namespace BackupAgent
{
    /// <summary>
    /// Defines the asynchronous thread that performs the backup activity,
    /// updating the UI as it goes.
    /// </summary>
    public class CompleteRunThreadBS
    {
        /// <summary>
        /// Shared logger; the same instance is also passed explicitly to every helper and to the
        /// Util and volumeShadow calls.
        /// </summary>
        private Logger                  logger;
        private System.Windows.Forms.PictureBox             pbAnimated;
        private System.Windows.Forms.PictureBox             pbStatic;
        private FrontProgressBar                            frontProgressBar;
        private System.Windows.Forms.Label                  labelStatus;
        /// <summary>
        /// Private copy of the settings used for the whole run. StopFlagExists receives it by ref,
        /// so the object returned by Util.CheckConnection replaces it for every later step.
        /// </summary>
        private Settings                settings;
        private String                  lastRunFile;
        /// <summary>
        /// Written on the worker thread by UpdateStatus and read on the UI thread by
        /// UpdateStatusCallBack whenever the queued callback runs.
        /// </summary>
        private string                  statusText;
        /// <summary>
        /// May arrive null; RunThreadMain creates one in that case. ProcessComplete serializes it
        /// to lastRunFile as XML.
        /// </summary>
        private LastRun                 lastRunObj;
        private UpdateController        updateController1;
        /// <summary>
        /// Its Text carries the stop signal: ResetStopFlag writes "RUN" at the start of a run, and
        /// the exception handlers treat "STOP" as a user-requested stop.
        /// </summary>
        private System.Windows.Forms.Label                  labelStop;
        /// <summary>
        /// Snapshot of labelStop.Text taken by ReadStopFlag, compared against "STOP" after an
        /// exception.
        /// </summary>
        private String                  stopFlag;
        private bool                    manualRun = false;

        /// <summary>
        /// Constructor
        /// 
        ///     @param    Logger           logger
        ///     @param    PictureBox       pbAnimated
        ///     @param    PictureBox       pbStatic
        ///     @param    Label            labelStatus
        ///     @param    Settings         settings
        /// </summary>
        public CompleteRunThreadBS(Logger logger,
                    System.Windows.Forms.PictureBox pbAnimated, 
                    System.Windows.Forms.PictureBox pbStatic,
                    FrontProgressBar frontProgressBar,
                    System.Windows.Forms.Label labelStatus,
                    Settings settings,
                    String lastRunFile,
                    LastRun lastRunObj,
                    System.Windows.Forms.Label labelStop,
                    bool manual,
                    UpdateController updateController1)
        {
            // Only stores references; no thread, connection or UI change starts here. ThreadMain
            // is meant to run on a separate thread afterwards.
            this.logger             = logger;
            this.pbAnimated         = pbAnimated;
            this.pbStatic           = pbStatic;
            this.frontProgressBar   = frontProgressBar;
            this.settings           = new Settings( settings );  // take a copy so the option UI can update it's settings
            this.lastRunObj         = lastRunObj;
            this.lastRunFile        = lastRunFile;
            this.labelStatus        = labelStatus;
            this.labelStop          = labelStop;
            this.manualRun          = manual;
            this.updateController1  = updateController1;
        }


        ///////////////////////////////////////////////////////////////////////
        // Methods for click events to update the UI
        ///////////////////////////////////////////////////////////////////////

        private void UpdateStaticImage(object o, EventArgs e)
        {
            // These handlers have the EventHandler shape so Invoke/BeginInvoke can run them on the
            // thread that owns the controls. Together they switch the display from the animated
            // image to the static one at the end of a run.
            pbStatic.Visible = true;
        }


        /// <summary>
        /// Hides the animated picture; always paired with UpdateStaticImage in ProcessComplete and
        /// in ThreadMain's error path.
        /// </summary>
        private void UpdateAnimatedImage(object o, EventArgs e)
        {
            pbAnimated.Visible = false;
        }


        private void UpdateStatusCallBack(object o, EventArgs e)
        {
            // Reads the field when the callback executes, not when it was queued, so it shows the
            // latest text set by UpdateStatus.
            labelStatus.Text = statusText;
        }


        private void UpdateStatus( string text )
        {
            // The field is set before queuing because BeginInvoke does not wait. If two calls
            // happen before the UI thread runs the first callback, both callbacks display the
            // second text.
            this.statusText = text;
            object[] theArguments = new object[] {this, EventArgs.Empty};
            labelStatus.BeginInvoke(new EventHandler(UpdateStatusCallBack), theArguments);     
        }


        ///////////////////////////////////////////////////////////////////////
        // Methods to cause backend actions. i.e. upload, 
        ///////////////////////////////////////////////////////////////////////
        public int SpeedCheck( Settings settings, Logger logger )
        {
            // Size of the generated test file in bytes. The same number is also returned as the
            // rate when the upload takes under half a second.
            int FILECHECKSIZE=100000;


            // Throws on any local or server failure after closing its own connection, so the
            // caller sees the exception rather than a return code.
            logger.LogIt( "Connection Speed Test...");

            long filesize;
            
            String TestFile = Util.WorkingDir + "\\_SpeedTestFile";
            FileInfo f = new FileInfo( TestFile );
            // FileInfo.Delete does not throw when the file is absent, so this clears a leftover
            // test file without failing on a first run.
            f.Delete();

            // make test file
            logger.LogIt("Creating test file", Logger.LogOutput.LogOnly);
            // StreamWriter(path) writes UTF-8 without a byte-order mark. The 99,998 'X' characters
            // plus the two-character newline from WriteLine therefore give exactly 100,000 bytes
            // on disk.
            StreamWriter sw = new StreamWriter( TestFile );
            String X = new String('X', FILECHECKSIZE - 2);
            sw.WriteLine(X);
            sw.Close();


        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);


            FileInfo fi = new FileInfo( TestFile );
            try
            {
                // Reading Length throws if the file was never created; that case is logged and
                // rethrown, and the run ends through ThreadMain.
                filesize = fi.Length;
            }
            catch (Exception e)
            {
                logger.LogIt("Error: could not create test file (" + TestFile + ")");
                throw e;
            }

            // Connect to server
            logger.LogIt("Connecting to Server", Logger.LogOutput.LogOnly);
            SftpConnection remote = new SftpConnection( settings, logger );
            try
            {
                // Every failure path from here on disconnects and disposes the connection before
                // rethrowing, so no session stays open when the exception leaves the method.
                remote.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                logger.LogIt("ERROR: could not connect to server " + settings.getFtpServer);
                remote.Disconnect();
                remote.Dispose();
                throw e;
            }

            try
            {
                remote.EnterArea("send");
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                remote.Disconnect();
                remote.Dispose();
                throw e;
            }

            // Transfer file to server
            DateTime start = DateTime.Now;
            // The clock brackets only the PutFile call below; connecting and entering the area are
            // excluded from the measurement.
            logger.LogIt("Start clock - " + start.ToString(), Logger.LogOutput.LogOnly);

            logger.LogIt("Uploading...", Logger.LogOutput.LogOnly);
            // The remote name carries the agent id, so agents sharing the send area upload to
            // different file names.
            String remoteFilePath = ".BStest" + settings.AgentId;
            try
            {
                // A failed upload rethrows after closing the connection; the local test file is
                // left in place and is removed by the Delete at the start of the next speed test.
                remote.PutFile( TestFile, remoteFilePath );
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                remote.Disconnect();
                remote.Dispose();
                throw e;
            }

            DateTime stop = DateTime.Now;

            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);

            logger.LogIt("Stop clock - " + stop.ToString(), Logger.LogOutput.LogOnly);
            System.TimeSpan diff1 = stop - start;
            // Convert.ToInt32 rounds to the nearest whole second, with halves going to the even
            // value. For example, 2.5 s becomes 2 and 0.4 s becomes 0.
            int seconds = Convert.ToInt32(diff1.TotalSeconds);
            logger.LogIt( filesize.ToString()  + " bytes in " + seconds.ToString() + " seconds" ,Logger.LogOutput.LogOnly);

            // remove test file
            remote.DeleteFile( remoteFilePath );
            // The remote copy is deleted before the local one. Neither delete is guarded, so a
            // failure here propagates without the Disconnect below running.
            System.IO.File.Delete( TestFile );

            remote.Disconnect();
            remote.Dispose();

            int rate;
            // Worked example: 100,000 bytes in 4 s gives 25,000 bytes per second, and integer
            // division by 1024 gives 24 KBps. A zero-second result would divide by zero, so
            // FILECHECKSIZE (100000) is used as the rate instead.
            if( seconds > 0 )
            {
                rate =  (int)(filesize / seconds) / 1024;
            }
            else
            {
                rate = FILECHECKSIZE;
            }
            logger.LogIt( "Connection speed is: " + rate.ToString() + " KBps");
            return rate;
        }

        /// <summary>
        /// Unlike SpeedCheck, failures here are recorded as a general error on lastRunObj and the
        /// method returns normally, so the end of the run still completes.
        /// </summary>
        public void UploadLogs( Settings settings, Logger logger )
        {
            logger.LogIt( "Uploading logs" );
            // Connect to server
            SftpConnection remote = new SftpConnection( settings, logger );
            try
            {
                remote.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError( "Error connecting to " + settings.getFtpServer);
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            try
            {
                // The log files go under log/<AgentId> on the server. Both levels are entered in
                // order, and each failure closes the connection and returns.
                remote.EnterArea("log");
            }
            catch 
            {
                logger.LogIt("ERROR: could not create or go into 'send' directory on server");
                lastRunObj.SetGeneralError("Error finding log area on server");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            try
            {
                remote.EnterArea(settings.AgentId);
            }
            catch 
            {
                logger.LogIt( "ERROR: could not create or go into (" + settings.AgentId  + ") on server");
                lastRunObj.SetGeneralError("Error finding log area on server");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // Get list of log files from System
            DirectoryInfo di = new DirectoryInfo(Util.WorkingDir);
            // Only files in the working directory whose names match this pattern are uploaded;
            // other files there are left alone.
            FileInfo[] fiary = di.GetFiles("ValroViaAgent.*.log" );
            foreach( FileInfo file in fiary )
            {
                // 100 million bytes hard limit.
                long size = file.Length;
                // Worked example: a 250,000,000-byte log exceeds the limit and is logged as 250
                // MBytes (integer division by 1,000,000). It stays on disk and is neither uploaded
                // nor deleted.
                if( size > 100000000 )
                {
                    long tmp = size / 1000000;
                    logger.LogIt( "Skipping log (" + file.Name + ") too large (" + tmp.ToString() + ") MBytes", Logger.LogOutput.LogOnly);
                    continue;
                }

                // Upload the log file
                try
                {
                    // Each local log is deleted only after its own upload succeeds. The first
                    // failed upload stops the loop, so the remaining logs stay for a later run.
                    remote.PutFile( file.FullName, file.Name );
                }
                catch( Exception e)
                {
                    logger.LogIt( "ERROR: could not upload log (" + file.FullName + ") " +  e.Message );
                    lastRunObj.SetGeneralError( "Error uploading log" );
                    remote.Disconnect();
                    remote.Dispose();
                    return;
                }
                // delete uploaded file
                file.Delete();
            }

            // Logged before disconnecting; the local file this line goes into is written after the
            // uploads above.
            logger.LogIt( "Log upload complete" );
            remote.Disconnect();
            remote.Dispose();
        }


        /// <summary>
        /// Common finish for both the normal path and every early return in RunThreadMain. It
        /// writes the last-run XML, logs completion, switches the images, then clears the progress
        /// bar and refreshes the last-run display.
        /// </summary>
        private void ProcessComplete(Logger logger)      
        {
            // Finish up
            XmlSerializer serializer = new XmlSerializer(lastRunObj.GetType());
            StreamWriter sw = null;

            object[] theArguments = new object[] {this, EventArgs.Empty};
            try
            {
                // If the file cannot be opened, one retry is made after a one-second pause. A
                // second failure is logged and recorded, and sw stays null.
                sw = new StreamWriter(lastRunFile);
            }
            catch
            { 
                Thread.Sleep(1000);
                // try again
                try
                {
                    sw = new StreamWriter(lastRunFile);
                }
                catch (Exception e)
                {
                    logger.LogIt("ERROR, could not write lastRunFile: " + e.Message);
                    UpdateStatus("ERROR - see log");
                    lastRunObj.SetGeneralError("ERROR: could not write last run file");

                    Thread.Sleep(1000);
                }
            }
            try
            {
                // Any serialization failure is logged and recorded on lastRunObj. It does not stop
                // the UI reset that follows.
                serializer.Serialize(sw, lastRunObj);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR, could not write lastRunFile: " + e.Message);
                UpdateStatus("ERROR - see log");
                lastRunObj.SetGeneralError("ERROR: could not write last run file");

                Thread.Sleep(1000);
            }
            // Closing the writer flushes the XML to lastRunFile; the null check covers the case
            // where both open attempts failed.
            if (sw != null)
            {
                sw.Close();
            }
            
            logger.LogIt( "Process finished");
            logger.LogLine();

            UpdateStatus("Process finished");

            // Change images
            pbStatic.Invoke(new EventHandler(UpdateStaticImage), theArguments);
            pbAnimated.Invoke(new EventHandler(UpdateAnimatedImage), theArguments);

            // Keeps the final status and images visible for five seconds before the progress bar
            // is blanked; the worker thread is held for that time.
            Thread.Sleep(5000); // Wait 5 seconds for display purposes

            frontProgressBar.BlankProgressBar();

            // update the output area with last run information
            lastRunObj.ToDisplay();
        }




        /// <summary>
        /// Returns 0 when the server holds a matching verify.txt and 1 when the file is missing or
        /// does not match. A connection failure is rethrown instead of returned.
        /// </summary>
        private int VerifyAgainstServer( Settings settings, Logger logger )
        {
            string ServerFilePath = "verify.txt";      // the file that exists on server
            // Path.GetTempFileName creates an empty file with a unique name; it serves as the
            // local download target.
            string LocalFilePath  = Path.GetTempFileName();
        
            SftpConnection sftp = new SftpConnection( settings, logger );
            try
            {
                sftp.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                logger.LogIt("ERROR: could not connect to server " + settings.getFtpServer);
                lastRunObj.SetGeneralError( "ERROR, could not connect to server " + settings.getFtpServer);
                sftp.Disconnect();
                sftp.Dispose();
                throw e;
            }

            try
            {
                // A failed download returns 1 without deleting the temporary file.
                sftp.GetFile( ServerFilePath, LocalFilePath );
            }
            catch (Exception e)
            {
                logger.LogIt( "ERROR: Verification code not found on server");
                logger.LogIt("ERROR: " + LocalFilePath + " : " + e.Message);
                lastRunObj.SetGeneralError( "ERROR, verification code not found on server");
                sftp.Disconnect();
                sftp.Dispose();
                return 1;
            }

            // Read contents of file
            StreamReader sr = new StreamReader( LocalFilePath );
            // Only the first line is read. An empty file gives null, which the check below treats
            // as a mismatch.
            string line = sr.ReadLine();
            sr.Close();


            // delete temp file
            System.IO.FileInfo fl = new System.IO.FileInfo(LocalFilePath);
            // The temporary copy is deleted before the content is checked, so it does not remain
            // on either outcome.
            fl.Delete();

            // a fundamental change, but leaving checking in place
            if (line == null || line.Length < 10 || line.Substring(0, 10) != "version1.0" )
            {
                // Reached when the first line is null, shorter than ten characters, or does not
                // begin with "version1.0". Lines such as "version1.0" and "version1.01 build" pass
                // because only the first ten characters are compared.
                logger.LogIt("ERROR: Verification code on server does not match verification code for this software");
                lastRunObj.SetGeneralError("ERROR, verification code on server does not match code for this software");
                sftp.Disconnect();
                sftp.Dispose();
                return 1;
            }
            // The connection is closed on the success path too; RunThreadMain calls
            // ProcessComplete and stops when this method returns 1.
            sftp.Disconnect();
            sftp.Dispose();
            logger.LogIt("Verification of server complete");
            return 0;
        }



        /// <summary>
        /// Writes trigger file to designated reciever system to start rsync on server
        /// </summary>
        private void WriteSVNTriggerFile( Settings settings, Logger logger )
        {
           // Connect to server
            SftpConnection remote = new SftpConnection( settings, logger );
            // Connects and walks down to send/<AgentId>, the same area the upload loop uses. Each
            // failure records a general error and returns without throwing.
            try
            {
                remote.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                logger.LogIt("ERROR: could not connect to server " + settings.getFtpServer);
                lastRunObj.SetGeneralError( "ERROR, could not connect to server " + settings.getFtpServer);
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // Enter the 'send' area
            try
            {
                remote.EnterArea("send");
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, please see log");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // Enter the client area (which should exist)
            try
            {
                remote.EnterArea(settings.AgentId);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, please see log");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // The local file contains only an empty line and exists just long enough to be
            // uploaded under its fixed remote name.
            String TriggerFile =  Util.WorkingDir + "\\_rsynctrig";
            StreamWriter sw = new StreamWriter( TriggerFile );
            sw.WriteLine("");
            sw.Close();

            try
            {
                // The remote name is the same .rsynctrig that StopFlagExists deletes at the start
                // of a run. It is therefore absent while areas upload and is written only after
                // the upload loop.
                remote.PutFile( TriggerFile, ".rsynctrig" );
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, could not write server trigger file, see log");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // delete local trigger file
            System.IO.File.Delete( TriggerFile );

            // The local trigger is deleted only after a successful upload; on failure it remains
            // in the working directory and is overwritten next time.
            logger.LogIt( "Trigger file written",Logger.LogOutput.LogOnly );
            remote.Disconnect();
            remote.Dispose();
        }

        /// <summary>
        /// Removes this agent's directory of incomplete transfers from the server.
        /// </summary>
        private void RemovePartialsDirectory( Settings settings, Logger logger )
        {

            // Connect to server
            SftpConnection remote = new SftpConnection( settings, logger );
            // Connects and enters partial-transfers, then removes the subtree named after the
            // agent id if present. A missing subtree is not an error.
            try
            {
                remote.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                logger.LogIt("ERROR: could not connect to server " + settings.getFtpServer);
                lastRunObj.SetGeneralError( "ERROR, could not connect to server " + settings.getFtpServer);
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // Enter the 'partial-transfers' area
            try
            {
                remote.EnterArea("partial-transfers");
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, please see log");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // DirectoryExists is checked first so that an agent with no leftover partial transfers
            // causes no RemoveTree call.
            if (remote.DirectoryExists(settings.AgentId))
            {
                logger.LogIt("Removing partials directory", Logger.LogOutput.LogOnly);
                try
                {
                    // RemoveTree receives the logger, and a failure records a general error but
                    // does not throw, so ProcessComplete still runs afterwards.
                    remote.RemoveTree(settings.AgentId, logger);
                }
                catch (Exception e)
                {
                    logger.LogIt("ERROR: " + e.Message);
                    lastRunObj.SetGeneralError("ERROR, could not remove partials directory, see log");
                    remote.Disconnect();
                    remote.Dispose();
                    return;
                }
            }

            remote.Disconnect();
            remote.Dispose();
        }


        /// <summary>
        /// some overhead action which should write out a trigger file at the very
        /// end of process.  The trigger file indicates that the process is 'NOT'
        /// running and the software may be removed.
        /// </summary>
        private void WriteENDTriggerFile( Settings settings, Logger logger )
        {

           // Connect to server
            SftpConnection remote = new SftpConnection( settings, logger );
            // Same navigation as WriteSVNTriggerFile: connect, then send, then <AgentId>. Each
            // failure records a general error and returns.
            try
            {
                remote.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                logger.LogIt("ERROR: could not connect to server " + settings.getFtpServer);
                lastRunObj.SetGeneralError( "ERROR, could not connect to server " + settings.getFtpServer);
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // Enter the 'send' area
            try
            {
                remote.EnterArea("send");
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, please see log");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // Enter the client area (which should exist)
            try
            {
                remote.EnterArea(settings.AgentId);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, please see log");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // Same pattern as the rsync trigger: a one-line local file that is uploaded and then
            // deleted.
            String TriggerFile =  Util.WorkingDir + "\\_BSLaptopEnd";
            StreamWriter sw = new StreamWriter( TriggerFile );
            sw.WriteLine("");
            sw.Close();


            try
            {
                // The end marker is uploaded before the start marker is removed. If the upload
                // fails, the method returns early and .BSLaptopStart written by StopFlagExists
                // stays on the server.
                remote.PutFile( TriggerFile, ".BSLaptopEnd" );
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, could not write .BSLaptopEnd file, see log");
                remote.Disconnect();
                remote.Dispose();
                return;
            }

            // delete local trigger file
            System.IO.File.Delete( TriggerFile );

            // After a successful upload the server holds .BSLaptopEnd, and the FileExists check
            // below removes any .BSLaptopStart, so only the end marker remains.
            logger.LogIt(".BSLaptopEnd file written", Logger.LogOutput.LogOnly );

            // If .BSLaptopStart exists, -- remove it
            if (remote.FileExists(".BSLaptopStart"))
            {
                // DeleteFile is not wrapped in a try, so a failure here propagates out of the
                // method and the connection is not closed.
                remote.DeleteFile(".BSLaptopStart");
            }


            remote.Disconnect();
            remote.Dispose();
        }


        
        
        
        /// <summary>
        /// Returns 1 when the server holds .stoprsynctrig or the start marker cannot be uploaded,
        /// and 0 when the run may continue. It throws when the connection check or entering the
        /// areas fails. On success the server has no .rsynctrig and a fresh .BSLaptopStart.
        /// </summary>
        private int StopFlagExists(ref Settings settings, Logger logger, LastRun lastRunObj)
        {
            // some basic checking before we start first i.e. can we connect
            //  and can we enter the directory
            try
            {
                // Util.CheckConnection's return value replaces the caller's settings through the
                // ref parameter, so every later step of the run uses that object.
                settings = Util.CheckConnection(settings, logger);
            }
            catch 
            {
                lastRunObj.SetGeneralError("ERROR, could not connect to server: " + settings.getFtpServer);
                // The original exception is replaced by a plain "Connection Error"; ThreadMain
                // then reports it through its general error branch.
                throw new Exception("Connection Error");
            }


            // Connect to server
            SftpConnection remote = new SftpConnection( settings, logger );
            try
            {
                // A failure here is only logged; unlike the other helpers, execution carries on to
                // the area steps below with this connection object.
                remote.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                logger.LogIt("ERROR: could not connect to server: " + settings.getFtpServer);
            }
            
            // Enter the 'send' area
            try
            {
                remote.EnterArea("send");
            }
            catch (Exception e)
            {
                logger.LogIt("Problem accessing send directory on server");
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, please see log");
                remote.Disconnect();
                remote.Dispose();
                throw e;
            }

            // Enter the client area (which should exist)
            try
            {
                remote.EnterArea(settings.AgentId);
            }
            catch (Exception e)
            {
                logger.LogIt("Problem accessing agent area on server (" + settings.AgentId + ")");
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, please see log");
                remote.Disconnect();
                remote.Dispose();
                throw e;
            }
            

            // Get .stoprsynctrig flag
            if( remote.FileExists(".stoprsynctrig") )
            {
                // A stop flag ends the run through ProcessComplete in RunThreadMain before
                // anything is uploaded. It is not an exception, so no back-off is set.
                logger.LogIt("Stop flag found, process cannot continue");
                lastRunObj.SetGeneralError("Stop flag found, cannot run at present time");
                remote.Disconnect();
                remote.Dispose();
                return 1;
            }            

            // if rsync trig exists --DELETE
            if (remote.FileExists(".rsynctrig"))
            {
                // Any error while deleting the old rsync trigger is ignored; the run continues
                // either way.
                try
                {
                    remote.DeleteFile(".rsynctrig");
                }
                catch { }
            }

            // The local start marker is created before the remote check so that it is ready for
            // the upload below.
            String TriggerFile =  Util.WorkingDir + "\\_BSLaptopStart";
            StreamWriter sw = new StreamWriter( TriggerFile );
            sw.WriteLine("");
            sw.Close();

            // If .BSLaptopStart exists, -- remove it
            if (remote.FileExists(".BSLaptopStart"))
            {
                // An existing start marker from an earlier run is removed first, so the upload
                // below writes a fresh one.
                remote.DeleteFile(".BSLaptopStart");
            }


            try
            {
                // A failed start-marker upload returns 1, which stops the run the same way as a
                // stop flag.
                remote.PutFile( TriggerFile, ".BSLaptopStart" );
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.SetGeneralError("ERROR, could not write .BSLaptopStart file, see log");
                remote.Disconnect();
                remote.Dispose();
                return 1;
            }

            // delete local trigger file
            System.IO.File.Delete( TriggerFile );

            // The local file is deleted only on success; the early return above leaves it in the
            // working directory.
            logger.LogIt(".BSLaptopStart file written", Logger.LogOutput.LogOnly );


            remote.Disconnect();
            remote.Dispose();

            logger.LogIt("Stop flag check complete", Logger.LogOutput.LogOnly);
            return 0;
        }



        /// <summary>
        /// Runs on the UI thread; it copies the label text into the shared field for the worker to
        /// inspect.
        /// </summary>
        private void ReadStopFlagInvoked(object o, EventArgs e)
        {
            stopFlag = labelStop.Text;
        }



        private void ReadStopFlag()
        {
            // InvokeRequired is true when called from the worker thread. Invoke waits for the
            // read, so stopFlag is current when ReadStopFlag returns.
            if (labelStop.InvokeRequired)
            {
                // do invoke
                object[] theArguments = new object[] { this, EventArgs.Empty };
                labelStop.Invoke(new EventHandler(ReadStopFlagInvoked), theArguments);
            }
            else
            {
                stopFlag = labelStop.Text;
            }
        }


        private void ResetStopFlagInvoked(object o, EventArgs e)
        {
            // "RUN" is the neutral value; ThreadMain and the area loop act only when the text
            // reads "STOP".
            labelStop.Text = "RUN";
 
        }


        private void ResetStopFlag()
        {
            object[] theArguments = new object[] { this, EventArgs.Empty };
            // Always uses Invoke. When already on the UI thread, Control.Invoke runs the delegate
            // directly, so this also works from there.
            labelStop.Invoke(new EventHandler(ResetStopFlagInvoked), theArguments);
        }





        /// <summary>
        /// Entry point for the worker thread. Every exception from RunThreadMain is handled here:
        /// the user-stop, proxy-failure and general-failure branches each stop the backup, release
        /// resources and set the five-minute back-off.
        /// </summary>
        public void ThreadMain()
        {
            // Clears any "STOP" left from an earlier run so that a later exception is not misread
            // as a user stop.
            ResetStopFlag();

            try
            {
                RunThreadMain();
                // vssEnd runs only when RunThreadMain returns normally, including its early
                // returns; the exception path below relies on Util.ReleaseResources instead.
                volumeShadow.vssEnd(logger);
            }
            catch (Exception e)
            {
                try
                {
                    object[] theArguments = new object[] { this, EventArgs.Empty };

                    // The stop flag is checked first, so a user stop is reported as such even when
                    // the exception that surfaced is a connection error.
                    ReadStopFlag();
                    if (stopFlag == "STOP")
                    {
                        // Each branch sets Util.stopBackup and waits one second before releasing
                        // resources. Errors from the release are logged and do not stop the
                        // remaining handling.
                        Util.stopBackup = true;
                        Thread.Sleep(1000);

                        try
                        {
                            Util.ReleaseResources(logger);
                        }
                        catch (Exception x)
                        {
                            logger.LogIt("Release resources caused error (" + x.Message + ")");
                        }

                        lastRunObj.SetGeneralError("User stopped process");
                        UpdateStatus("User stopped process");
                        // The label is set back to "RUN" so the next run starts from the neutral
                        // value.
                        ResetStopFlag();
                    }
                    else if (e is ProxySocketException)
                    {
                        // Network failures that surface as ProxySocketException are reported as an
                        // internet or firewall problem and also call Util.ConnectionFail.
                        Util.stopBackup = true;
                        Thread.Sleep(1000);

                        try
                        {
                            Util.ReleaseResources(logger);
                        }
                        catch (Exception x)
                        {
                            logger.LogIt("Release resources caused error (" + x.Message + ")");
                        }

                        logger.LogIt("ERROR: " + e.Message);
                        logger.LogIt("*** Internet connection problem");
                        lastRunObj.SetGeneralError("ERROR, Check internet connection or firewall settings");
                        UpdateStatus("Internet connection unavailable");
                        Util.ConnectionFail();
                    }
                    else
                    {
                        // Any other exception is treated as an abnormal termination; it also calls
                        // Util.ConnectionFail, unlike the user-stop branch.
                        Util.stopBackup = true;
                        Thread.Sleep(1000);

                        try
                        {
                            Util.ReleaseResources(logger);
                        }
                        catch( Exception x )
                        {
                            logger.LogIt("Release resources caused error (" + x.Message + ")");
                        }

                        logger.LogIt("ERROR: " + e.Message);
                        logger.LogIt("*** Fatal error");
                        lastRunObj.SetGeneralError("Process terminated abnormally, (please see log)");
                        UpdateStatus("Abnormal termination");
                        Util.ConnectionFail();
                    }

                    // All three branches set the back-off. For example, a failure at 14:00:00
                    // gives a backOffTill of 14:05:00, logged in the form "dd MMM yyyy  HH:mm:ss".
                    Util.backOffTill = DateTime.Now.AddMinutes(5);
                    logger.LogIt( "*** Backup will not run again till " + Util.backOffTill.ToString("dd MMM yyyy  HH:mm:ss") );

                    // Change images
                    pbStatic.Invoke(new EventHandler(UpdateStaticImage), theArguments);
                    pbAnimated.Invoke(new EventHandler(UpdateAnimatedImage), theArguments);

                    // Unlike ProcessComplete, this path neither writes the last-run XML file nor
                    // pauses five seconds before blanking the progress bar.
                    frontProgressBar.BlankProgressBar();

                    // update the output area with last run information
                    lastRunObj.ToDisplay();
                }
                catch (ThreadInterruptedException)
                {
                    // Stop (Util.TerminateProcess) interrupts this thread after its subprocess has ended it, while it ends the run here
                }
            }

        }

        /// <summary>
        /// Performs the whole backup in order. Early returns go through ProcessComplete, while
        /// exceptions propagate to ThreadMain. The numbered areas in settings.SourceDir share their
        /// index with settings.FileTypes and the per-area data held in lastRunObj.
        /// </summary>
        public void RunThreadMain()
        {
            // Cleared at the start because ThreadMain's error branches leave it set to true after
            // a failed run.
            Util.stopBackup = false;
        
            volumeShadow.resetDriveHash();

            /////////////////////////////////////////////////

            // Check for a software update
            try
            {
                UpdateStatus("Checking for a software update..");

                logger.LogIt("Checking for a software update", Logger.LogOutput.Both);
                // Any exception from checking, downloading or applying an update is caught below
                // and logged; the backup continues either way.
                bool updateAvailable = this.updateController1.CheckForUpdate();

                if (updateAvailable == true)
                {
                    logger.LogIt("There is a new update to the backup agent", Logger.LogOutput.Both);
                    logger.LogIt("Downloading a new update to the backup agent", Logger.LogOutput.Both);
                    
                    this.updateController1.DownloadUpdate();

                    logger.LogIt("Applying a new update to the backup agent", Logger.LogOutput.Both);
                    this.updateController1.ApplyUpdate(ApplyUpdateOptions.AutoForceAndPromptRestart);
                    
                    logger.LogIt("Update successfully applied", Logger.LogOutput.Both);
                }
                else
                {
                    logger.LogIt("Software is latest version", Logger.LogOutput.Both);
                }
            }
            catch (Exception e)
            {
                UpdateStatus("Update check complete");
                logger.LogIt("Could not check and apply software update", Logger.LogOutput.Both);
                logger.LogIt("Exception:" + e.Message, Logger.LogOutput.Both);
            }

            /////////////////////////////////////////////////

            // add this detail to the top of the log for diagnostics
            try
            {
                try
                {
                    // Registry.GetValue returns null when the key itself is missing and the given
                    // default when only the value is missing. Any exception is swallowed, since
                    // this detail is diagnostic only.
                    string autok = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\ValroVia\\ValroVia Agent", "CURRENTCONFIGNAME", "");
                    logger.LogIt("Auto Setup Key: " + autok, Logger.LogOutput.LogOnly);
                }
                catch { }

                logger.LogIt("OS: " + Alphaleonis.Win32.Vss.OperatingSystemInfo.OSVersionName.ToString(), Logger.LogOutput.LogOnly);
                logger.LogIt("Hostname: " + Dns.GetHostName(), Logger.LogOutput.LogOnly);
            }
            catch { }

            try
            {
                // Every address for the host name is logged; a lookup failure is ignored.
                IPAddress[] anIPAddressArray = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                for (int i = 0; i < anIPAddressArray.Length; i++)
                {
                    logger.LogIt("IP Address: " + anIPAddressArray[i].ToString(), Logger.LogOutput.LogOnly);
                }
            }
            catch { }

            logger.LogIt("Process started");

            UpdateStatus("Process running.");


            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);

        
            // Compared with Util.lastFailTime at the end of the run to decide whether the failure
            // flag can be cleared.
            Util.startTime = DateTime.Now;  // for last failed and ARC reset
            Util.filesSent = 0;
        
            /////////////////////////////////////////////////
            // Setup an empty LastRun class if we don't have one
            if (lastRunObj == null)
            {
                // A fresh LastRun is created only when none was supplied; an existing one keeps
                // its data but has its general error cleared to null below.
                lastRunObj = new LastRun();
            }
            else
            {
                // overwrite any old general details
                lastRunObj.SetGeneralError(null);
            }

            ////////////////////////////////////////////////
            // Count up the files that will need to be processed to complete the get the total files for the
            // progress bar. (100%)
        
            frontProgressBar.Progress = 0;
            frontProgressBar.UpdateProgressBar( 10, 10f );

            // ensure the required directories exist
            DirectoryInfo d = new DirectoryInfo( Util.WorkingDir );
            // Missing prerequisites end the run through ProcessComplete, so the last-run file is
            // still written and the UI reset. ThreadMain then calls vssEnd.
            if( d == null || !d.Exists )
            {
                logger.LogIt( "ERROR: The working directory (" + Util.WorkingDir + ") does not exist" );
                ProcessComplete(logger);
                return;
            }
        
        
            FileInfo info = new FileInfo( Util.GpgLocation);
            if( info == null || !info.Exists )
            {
                logger.LogIt( "ERROR: The gpg utility could not be found (" + Util.GpgLocation + ")" );
                ProcessComplete(logger);
                return;
            }

            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);

            // remove temporary files left behind by earlier runs
            foreach (string tempFile in Directory.GetFiles(Util.WorkingDir, "*.bstmp.*"))
            {
                // Temporary files matching "*.bstmp.*" in the working directory are removed. Each
                // deletion failure is logged and the loop moves on to the next file.
                logger.LogIt("Deleting old temp file (" + tempFile + ")", Logger.LogOutput.LogOnly);
                try
                {
                    System.IO.File.Delete(tempFile);
                }
                catch (Exception e)
                {
                    logger.LogIt("ERROR: " + e.Message);
                }
            }

            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);

            // Per-area counts and display lines are cleared before the counting loop fills them
            // again for this run.
            lastRunObj.ZeroCounts();
            lastRunObj.ZeroAreaDisplay();

            ///////////////////////////////////////////////
            int totalFiles = 0;
        
            for( int i2 = 0; i2 < settings.SourceDirLength(); i2++ )
            {
                try
                {
                    // Each source path is replaced in the settings copy by Util.GetExactPathName's
                    // result; if that call throws, the original string is kept.
                    settings.SourceDir[i2] = Util.GetExactPathName( settings.SourceDir[i2] );
                }
                catch { }
            }

            // create a remote path that resembles the local for directories directly under the source directory
            // a good example if the local is 
            //  sourcedir     c:/docu/abcdfoodir
            //  remote        /AgentId12223/docu/abcdfoodir

            for( int i = 0; i < settings.SourceDirLength(); i++ )
            {
                // Backup tick clean
                volumeShadow.checkRunAndEndVSS(logger);


                // count the files to be backed up
                string[] filetypes = settings.FileTypes[i].returnFileTypes();

                // The counter is created anew for each area, so Count and Excluded describe only
                // settings.SourceDir[i].
                FileCounter fc = new FileCounter();
                logger.LogIt("Counting local files for " + settings.SourceDir[i], Logger.LogOutput.LogOnly);
            
                // Reset before each area so that the check below reports permission problems only
                // for the area just counted.
                Util.countError = false; // added to avoid problem with null times
                try
                {
                    // A counting failure is recorded for this area, but the loop still totals
                    // whatever fc holds and moves on.
                    fc.CountFiles( settings.SourceDir[i], false, filetypes, logger );
                }
                catch(Exception e)
                {
                    logger.LogIt( "ERROR: " + e.Message );
                    logger.LogIt("There was an error counting the local files in (" + settings.SourceDir[i] + ")");
                    lastRunObj.AreaDisplay( i, settings.SourceDir[i], "ERROR, could not count files to backup");
                }

                // Backup tick clean
                volumeShadow.checkRunAndEndVSS(logger);

                if (Util.countError == true)
                {
                    lastRunObj.AreaDisplay(i, settings.SourceDir[i], "ERROR, permission problems on some files, see log" );
                    lastRunObj.SetGeneralError("Some or all areas had file permission problems (see log)");
                }

                logger.LogIt( settings.SourceDir[i] + ": Local files to backup (" + fc.Count.ToString()
                        +")" + ", to exclude (" + fc.Excluded.ToString() + ")" );

                // total up the files, this will be denominator value for the
                // progress bar.
                totalFiles += fc.Count - fc.Excluded;
                // Stored per area index; the upload loop later reads Filecount and Excludecount to
                // size this area's share of the progress bar.
                lastRunObj.AddPreCountData(i, fc.Count, fc.Excluded );

                // 10% to 20% of progressbar
                frontProgressBar.UpdateProgressBar( 10, 10 + (10 * i ) );

                // Backup tick clean
                volumeShadow.checkRunAndEndVSS(logger);
            }


            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);

        // Set on the settings copy before StopFlagExists, which may then swap that copy for the
        // object returned by Util.CheckConnection.
        settings.SetUsePrimarySettings( true );

        /////////////////////////////
        int stopFlagExists = StopFlagExists( ref settings, logger, lastRunObj);
        // A return of 1 ends the run normally through ProcessComplete. Exceptions from
        // StopFlagExists propagate to ThreadMain instead.
        if( stopFlagExists == 1)
        {
            ProcessComplete(logger);
            return;
        }
        /////////////////////////////

        // SECURE CONNECTIONS
        Util.rate = 10;

        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);

        // Speed Check
        if( settings.Restricted == true )
        {
            // Only restricted configurations measure the speed; otherwise Util.rate keeps the
            // value 10 set above. A failing speed test throws and ends the run.
            Util.rate = SpeedCheck( settings, logger );
        }

        frontProgressBar.UpdateProgressBar( 10, 80);

        /////////////////////////////

        if( VerifyAgainstServer( settings, logger) == 1 )
        {
            // A missing or mismatched verify.txt ends the run here, before any volume shadow setup
            // or file upload.
            ProcessComplete(logger);
            return;
        }
        frontProgressBar.UpdateProgressBar( 10, 100f );
    
        // set progress to 10 percent AFTER files counting to clear
        frontProgressBar.Progress = 10;

        /////////////////////////////////////////////////////
        
        Util.useShadow = settings.LockedFiles;
        // The LockedFiles setting is dropped for this run when volumeShadow reports the service
        // unavailable.
        if( Util.useShadow == true && !volumeShadow.vssAvailable() )
        {
            logger.LogIt( "Backup Systems VSS Service not available" );
            Util.useShadow = false;
        }
        /////////////////////////////

        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);


        if( Util.useShadow == true )
        {
            //////////////////////////////////////////
            //Collect a unique list of drives and find out if they are NTFS and fixed (non-removable)
            // only NTFS and Fixed are eligible
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            // Maps a two-character drive prefix such as "C:" to "YES" when that drive is NTFS and
            // Fixed and to "NO" otherwise. It is rebuilt on each run.
            Util.driveCol = new Hashtable();
            // add source directories (and their drives) to a unique list
            for( int i = 0; i < settings.SourceDirLength(); i++ )
            {
                // Example: "D:\Projects" gives "D:", which matches the DriveInfo named "D:\". A
                // source path shorter than two characters makes Substring throw, which ends the
                // run through ThreadMain.
                string str = settings.GetSourceDir(i).Substring(0,2);
                str.ToUpper();
                if( Util.driveCol.Contains( str ) == false )
                {
                    foreach (DriveInfo di in allDrives)
                    {
                        // The first matching drive decides the entry and the loop breaks. If no
                        // drive matches, nothing is added, and later sources with the same prefix
                        // are checked again.
                        if( str == di.Name.Substring(0,2) )
                        {
                            // belt and braces, but add to hash if it's NTFS and Fixed
                            logger.LogIt( "Checking Drive: " + di.Name + ", type is " + di.DriveType + ", format is " + di.DriveFormat, Logger.LogOutput.LogOnly  );

                            if( "NTFS" == di.DriveFormat && "Fixed" == di.DriveType.ToString() )
                            {
                                logger.LogIt("Use VSS service for (" + str + ")", Logger.LogOutput.LogOnly);
                                Util.driveCol.Add( str, "YES" );
                                break;
                            }
                            else
                            {
                                logger.LogIt("VSS disabled on drive (" + str + ")", Logger.LogOutput.LogOnly);
                                Util.driveCol.Add( str, "NO" );
                                break;
                            }
                        }
                    }
                }
            }

            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);


            /////////////////////////////
            //Create list of NTFS and Fixed drive letters
            int listLength = 0;
            // Counts the eligible drives; zero means shadow copies are not used at all.
            foreach( string key in Util.driveCol.Keys )
            {
                if( (string)Util.driveCol[key] == "YES" )
                    listLength++;
            }

            // Example: {"C:"→YES, "D:"→NO, "E:"→YES} yields "CE". Hashtable key order is not
            // fixed, so the letters may also come out as "EC".
            string driveList = "";
            if( listLength == 0 )
            {
                // nothing qualifies so no point in using shadow system
                Util.useShadow = false;
            }
            else
            {

                foreach( string key in Util.driveCol.Keys  )
                {
                    if( (string)Util.driveCol[key] == "YES" )
                        driveList = driveList +  key.Substring(0,1);
                }
            }

            /////////////////////////////
            bool drivesAdded = false;
            if( Util.useShadow == true )
            {
                // vssDrives is called only with a non-empty letter list; a false result turns
                // shadow copies off for the run and records a general error.
                drivesAdded = volumeShadow.vssDrives( driveList, logger );
            }
            if( drivesAdded == false && Util.useShadow == true )
            {
                logger.LogIt( "ERROR: shadow volume could not be started" );
                logger.LogIt( "CHECK: That the VSS service is enabled in the control panel" );
                logger.LogIt( "CHECK: That this version of Backup Agent is appropriate for your operating system" );
                lastRunObj.SetGeneralError( "Shadow volume could not be started" );
                Util.useShadow = false;
            }

        }
        if( Util.useShadow == true )
        {
            logger.LogIt( "VSS Service started",Logger.LogOutput.LogOnly  );
        }




        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);



        // Go through each area that should be updated
        for( int curSrcCount = 0; curSrcCount < settings.SourceDirLength(); curSrcCount++ )
        {
            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);
        

            // Strips a single trailing backslash: "C:\Data\" becomes "C:\Data" and "C:\" becomes
            // "C:".
            String dirPath = Regex.Replace( settings.GetSourceDir( curSrcCount ), @"\\$", "" );
        
            if( dirPath == null )
            {
                logger.LogIt( "ERROR: source directory (" + curSrcCount + ") no entry" );
                lastRunObj.AreaDisplay(curSrcCount, "Area: " + curSrcCount, "ERROR, please check config, backup area (" + curSrcCount + ") does not have a valid entry" );
                continue;
            }
        
            logger.LogIt( "Processing directory: " + dirPath );
        
            // The mapped shadow path is used only to check that the area exists; traversal below
            // is given the plain dirPath.
            DirectoryInfo rootDir = new DirectoryInfo( volumeShadow.mapLocalToVssPath( dirPath ) );
            if( rootDir == null || !rootDir.Exists )
            {
                logger.LogIt( "ERROR: directory (" + dirPath + ") does not exist" );
                lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR, could not access (" + dirPath.ToString() + ")" );
                continue;
            }
        
        

            // Create the remote connection
            SftpConnection remote;

            // Each area gets its own connection. Every setup failure below records an area error,
            // closes the connection and continues with the next area rather than ending the run.
            remote = new SftpConnection(settings, logger);
            logger.LogIt( "Connecting to: " + settings.getFtpServer,Logger.LogOutput.LogOnly  );

            try
            {
                    
                remote.getConnection(settings, logger, true);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR: could not get connection");
                remote.Disconnect();
                remote.Dispose();
                continue;
            }

            // Backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);

            // Enter the 'send' area
            try
            {
                remote.EnterArea("send");
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message );
                lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR: could not find send directory, see log");
                remote.Disconnect();
                remote.Dispose();
                continue;
            }

            // Enter the client area (which should exist)
            try
            {
                remote.EnterArea(settings.AgentId);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.AreaDisplay( curSrcCount, settings.SourceDir[curSrcCount], "ERROR: could not locate laptop area on server, see log"  );
                remote.Disconnect();
                remote.Dispose();
                continue;
            }

            // Build the tree under this directory
            String[] subdirs = Util.Subdirs(dirPath);

            try
            {
                remote.EnterArea(subdirs);
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.AreaDisplay( curSrcCount, settings.SourceDir[curSrcCount], "ERROR: could not locate area on server, see log" );
                remote.Disconnect();
                remote.Dispose();
                continue;
            }

            // loop though all dirs under input directory
            //  makes sure the directories all exist

            remote.getAllDirectories( dirPath, settings );
        



            ////////////////////////////////////////////
            // Traverse root directory, copying new and changed files
            String[] filetypes = settings.FileTypes[curSrcCount].returnFileTypes();

            // The handler updates the shared progress bar while the traverser walks this area's
            // files.
            DirectoryWriter directoryHandler = new DirectoryWriter( frontProgressBar );
        
            // This area's pre-count minus its exclusions, taken from the data stored in the
            // counting loop.
            directoryHandler.FileTotal = lastRunObj.Filecount[curSrcCount] - lastRunObj.Excludecount[curSrcCount];
        
            // total should be 80 (%) - 10 spent on pre-counting - 10 spent 
            double tempTotalPercent = totalFiles == 0 ? 0 : ( (double)(directoryHandler.FileTotal) / (double)(totalFiles) * 100.0 * @global.PERCENT_FILE_TRANSFER );
            // Example: 250 files here out of 1,000 in total gives 25 × PERCENT_FILE_TRANSFER. That
            // share is split into sending and server-counting parts by the two global factors. A
            // total of 0 gives 0 for both.
            double percentBackup = tempTotalPercent * @global.PERCENT_SENDING_PART;
            double percentCount  = tempTotalPercent * @global.PERCENT_COUNTING_PART;
            // Truncated to an int, so the bar advances in whole units and small areas may
            // contribute 0.
            directoryHandler.PercentageOfOverallTotal = (int)percentBackup;
        
            DirectoryTraverser dt = new DirectoryTraverser( directoryHandler );
        
            // Reset before each area so the check after traversal reports only this area's access
            // problems.
            Util.travError = false;
            try
            {
                dt.Traverse( dirPath, logger, settings, remote, filetypes, lastRunObj, curSrcCount, dirPath );
            }
            catch( Exception e )
            {
                // When the label reads "STOP", this catch handles nothing, and execution carries
                // on with the steps below for this area.
                ReadStopFlag();
                if (stopFlag != "STOP")
                {

                    if (e is ProxySocketException)
                    {
                        logger.LogIt("ERROR: " + e.Message);
                        logger.LogIt("*** internet connection problem");

                        lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR: internet connection unavailable" );
                        lastRunObj.SetGeneralError("Check internet connection or firewall settings");
                        remote.Disconnect();
                        remote.Dispose();

                        // A proxy or socket failure is rethrown after closing the connection. This
                        // ends the whole run, and ThreadMain reports it and sets the back-off.
                        throw e;
                    }
                    else
                    {
                        logger.LogIt("ERROR: " + e.Message);
                        lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR: could not process, see log");
                        lastRunObj.SetGeneralError("Some or all areas failed to process (see log)");
                        // Other traversal errors skip the rest of this area, but the bar still
                        // advances by its sending share so later areas stay in step.
                        frontProgressBar.Progress += (int)percentBackup;
                        remote.Disconnect();
                        remote.Dispose();
                        continue;
                    }
                }
            }

            // backup tick clean
            volumeShadow.checkRunAndEndVSS(logger);

            // if some (or all) files could not be opened - let user know
            if (Util.travError == true)
            {
                lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR: some files could not be accessed, see log");
                lastRunObj.SetGeneralError("Some or all areas had permission problems (see log)");
            }


            // update progressbar
            frontProgressBar.Progress += (int)percentBackup;

            ////////////////////////////////////////////
            // Ensure local is a duplicate of the remote

            try
            {
                // A clean-up failure skips server counting for this area. Unlike the other steps,
                // it leaves no area error on lastRunObj.
                directoryHandler.cleanUpRemote( logger, settings, remote, dirPath);
            }
            catch( Exception r )
            {
                logger.LogIt( "ERROR: " + r.Message );
                remote.Disconnect();
                remote.Dispose();
                continue;
            }

            // return to the client build area (otherwise the clean trys to move up)
            try
            {
                // Climbs back out of the subdirectories entered earlier, so the connection is
                // positioned at the agent area again before server counting.
                remote.BackOut( subdirs );
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR: could not locate area on server, see log");
                remote.Disconnect();
                remote.Dispose();
                continue;
            }


            // Count the items on the server and update the count data #CountServerFilesHere
            // Could take a while so update progress bar while this is happening
            logger.LogIt("Counting files on server for " + dirPath,Logger.LogOutput.LogOnly );
            // Util.MakeServerPath turns the local area path into the server path that CountFiles
            // works on.
            String serverPath = Util.MakeServerPath( dirPath );
        
            int totalReceivedFiles = 0;
            try
            {
                // CountFiles is given the counting share of the bar and the expected local count
                // so it can update progress as it goes. Its result is stored per area by
                // AddPostCountData below.
                totalReceivedFiles = remote.CountFiles( remote, settings, serverPath, frontProgressBar, (int)percentCount, lastRunObj.Filecount[curSrcCount]-lastRunObj.Excludecount[curSrcCount], logger );
            }
            catch (Exception e)
            {
                logger.LogIt("ERROR: " + e.Message);
                logger.LogIt("Error counting files on server");
                lastRunObj.AreaDisplay(curSrcCount, settings.SourceDir[curSrcCount], "ERROR: could not count files on server, see log");
                lastRunObj.SetGeneralError("Some or all areas failed to process (see log)");
                // The counting share is still added on failure, keeping the bar consistent with
                // areas that succeeded.
                frontProgressBar.Progress += (int)percentCount;
                remote.Disconnect();
                remote.Dispose();
                continue;
            }

            //////////////////////////////////////////////////////////
            // #CountServerFilesHere
            lastRunObj.AddPostCountData( curSrcCount, totalReceivedFiles, settings.SourceDir[curSrcCount]);

            logger.LogIt(dirPath + ": Server file count (" + totalReceivedFiles.ToString() + ")");

            frontProgressBar.Progress += (int)percentCount;

            // send disconnect to remote side to end processing to make sure 
            // it stops
            remote.Disconnect();
            // Each area disposes its own connection before the next iteration opens a new one.
            remote.Dispose();

        }
        //////////////////////////////////////////////////////
        // All done,  finish off
        try
        {
            // Runs once after all areas; an error is logged and the closing steps still run.
            Util.ReleaseResources( logger );
        }
        catch (Exception e)
        {
            logger.LogIt("Release resources caused error (" + e.Message + ")");
        }

        logger.LogIt( "File upload complete" );
        logger.LogIt( "Total files sent to server this run (" + Util.filesSent + ")"  );

        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);

        // Closing order: rsync trigger, end marker, log upload, partial-transfer removal, then
        // ProcessComplete. Each of these helpers records its own errors instead of throwing on a
        // failed server step.
        WriteSVNTriggerFile( settings, logger );


        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);

        // Written after the rsync trigger; it also removes the start marker that StopFlagExists
        // placed at the beginning of the run.
        WriteENDTriggerFile( settings, logger );

        frontProgressBar.Progress += 90;
        frontProgressBar.UpdateProgressBar( 10, 40f );

        // Logs are uploaded and deleted before ProcessComplete writes its final lines, so those
        // lines are written after this upload.
        UploadLogs( settings, logger );

        frontProgressBar.UpdateProgressBar( 10, 100f );

        // Update progress to 100%
        frontProgressBar.Progress = 100;

        // Set only on this full path; early returns through ProcessComplete keep the previous
        // value.
        lastRunObj.LastRunDt = DateTime.Now;

        // Example: a run starting at 10:00 with the last failure at 09:30 clears Util.fail, while
        // a failure at 10:15 during this run keeps it set.
        if (Util.lastFailTime < Util.startTime)
        {
            Util.fail = false;
        }

        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);


        // As part of the closedown remove any incomplete transfers
        RemovePartialsDirectory( settings, logger );

        // Backup tick clean
        volumeShadow.checkRunAndEndVSS(logger);

        // Writes the last-run file and resets the UI; ThreadMain then ends the shadow copy with
        // vssEnd.
        ProcessComplete(logger);
    }





    }

}
