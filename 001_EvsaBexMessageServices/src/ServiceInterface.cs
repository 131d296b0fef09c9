/*
 * Windows service that checks the message folders, loads the endpoint directory and flushes queued
 * outgoing messages at start, then runs three timers. One refreshes the directory, one sends
 * messages or uploads the log once a day, and one receives messages and checks for updates when
 * nothing arrived. The timers share the directory list, the folder path and the two timestamps on
 * this instance. The send and receive timers restart themselves only after each pass, while the
 * directory timer repeats on its own. Stopping asks the web service to mark this endpoint offline.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Timers;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using EvsaBex.MessageServices.ServiceInterfaces;
using EvsaBex.MessageServices.BusinessClasses;
using EvsaBex.MessageServices.BusinessWorkflows;
using System.Threading;
using System.Configuration.Install;


namespace EvsaBex.MessageServices
{
    public class ServiceInterface : System.ServiceProcess.ServiceBase
    {
        private System.Timers.Timer directoryServicesTimer = new System.Timers.Timer();
        private System.Timers.Timer sendMessagesTimer = new System.Timers.Timer();
        private System.Timers.Timer receiveMessagesTimer = new System.Timers.Timer();

        private string rootFolder_VbMessages = string.Empty;

        /// <summary>
        /// Replaced as a whole by each directory load, so the send timer reads either the old list
        /// or the new one.
        /// </summary>
        private List<EndpointDirectoryEntry> endpointDirectoryListing = new List<EndpointDirectoryEntry>();

        /// <summary>
        /// Starts 65 minutes in the past so the first directory tick passes the 60-minute check and
        /// reloads, unless OnStart already loaded a listing.
        /// </summary>
        private DateTime lastDirectoryLoading = System.DateTime.Now.AddMinutes(-65);
        /// <summary>
        /// Starts 26 hours in the past so the first send tick passes the 24-hour check and uploads
        /// the log instead of sending messages.
        /// </summary>
        private DateTime lastLogFileSubmit = System.DateTime.Now.AddHours(-26);

        /// <summary>
        /// Read while the instance is built; a missing EndpointId setting makes ToString throw and
        /// the service object cannot be created.
        /// </summary>
        string endpointId = System.Configuration.ConfigurationManager.AppSettings["EndpointId"].ToString();
        /// <summary>
        /// Archiving is on only when the setting is exactly "1"; "true" or "yes" leave it off.
        /// </summary>
        bool archiveMessages = System.Configuration.ConfigurationManager.AppSettings["ArchiveMessages"].ToString() == "1";

        private System.ComponentModel.IContainer components = null;

        public ServiceInterface()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Ten minutes in milliseconds, only a default; OnStart replaces it with the configured
            // minute value before starting the timer.
            directoryServicesTimer.Interval = 600000;
            // All three timers stay off until OnStart starts them, and each stays off if its
            // polling setting is missing, not a number or not positive.
            directoryServicesTimer.Enabled = false;
            directoryServicesTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.DirectoryServicesTimer_Elapsed);

            sendMessagesTimer.Interval = 600000;
            sendMessagesTimer.Enabled = false;
            // Started again when a pass ends, so a pass that outlasts the interval is not overlapped
            sendMessagesTimer.AutoReset = false;
            sendMessagesTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.SendMessagesTimer_Elapsed);

            receiveMessagesTimer.Interval = 600000;
            receiveMessagesTimer.Enabled = false;
            // Started again when a pass ends, so a pass that outlasts the interval is not overlapped
            receiveMessagesTimer.AutoReset = false;
            receiveMessagesTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.ReceiveMessagesTimer_Elapsed);
        }

        protected override void OnStart(string[] args)
        {
            Log.Write("EvsaBex Service: Started", LogLevel.Normal);

            // Get VB File Transfer Folder
            rootFolder_VbMessages = ConfigurationManager.AppSettings["RootFolder_VbMessages"].ToString();

            try
            {
                // The checks run on the configured value before it is turned into an absolute
                // path.
                WorkflowHandler.VbMessageFolderChecks(rootFolder_VbMessages);

                // Convert Possible Relative Path to Absolute Path
                rootFolder_VbMessages = MessageFolder.GetFullPathNameRootFolder(rootFolder_VbMessages);
            }
            catch
            {
                // Any failure in checking or resolving the folders is replaced by this exception,
                // which stops the service from starting; the original message is not kept.
                throw new Exception("Cannot Start Service - VB Message Folders Missing");
            }

            try
            {
                // Get Endpoint Directory
                this.endpointDirectoryListing = WorkflowHandler.GetEndpointDirectory(this.endpointId);
                // A listing counts as loaded only with more than one entry; with one or none the
                // timestamp stays old and no start-up send happens, so the next directory tick
                // retries.
                if (this.endpointDirectoryListing.Count > 1)
                {
                    this.lastDirectoryLoading = System.DateTime.Now;

                    // Attempt to Send All Messages Queued
                    WorkflowHandler.SendMessages(this.rootFolder_VbMessages, this.endpointId, endpointDirectoryListing, this.archiveMessages);
                }
            }
            catch (Exception ex)
            {
                // Directory and send failures at start are only logged, so the service still goes
                // on to start its timers.
                Log.Write("Unable to Send All Messages on Starting: " + ex.Message, LogLevel.ExceptionOnly);
            }

            // Start Directory Services Service
            try
            {
                // The setting is in minutes: 5 gives 5 × 60 × 1000 = 300000 ms. A missing key or a
                // non-number throws into the catch, leaving this timer off while the others still
                // start.
                int pollingInterval_DirSvc = int.Parse(ConfigurationManager.AppSettings["PollingInterval_DirectoryServices"].ToString());
                if (pollingInterval_DirSvc > 0)
                {
                    this.directoryServicesTimer.Interval = pollingInterval_DirSvc * 60 * 1000;
                    this.directoryServicesTimer.Start();
                    Log.Write("Directory Services Started", LogLevel.Normal);
                }
            }
            catch (Exception directoryServicesConfigException)
            {
                Log.Write("Directory Services Configuration Error: " + directoryServicesConfigException.Message, LogLevel.ExceptionOnly);
            }

            // Start Outgoing Message Service
            try
            {
                // Same minute conversion; with AutoReset off this start covers one tick, and the
                // handler starts the timer again.
                int pollingInterval_SendMsg = int.Parse(ConfigurationManager.AppSettings["PollingInterval_SendMessages"].ToString());
                if (pollingInterval_SendMsg > 0)
                {
                    this.sendMessagesTimer.Interval = pollingInterval_SendMsg * 60 * 1000;
                    this.sendMessagesTimer.Start();
                    Log.Write("Send Message Service Started", LogLevel.Normal);
                }
            }
            catch (Exception sendConfigException)
            {
                Log.Write("VB Sender Configuration Error: " + sendConfigException.Message, LogLevel.ExceptionOnly);
            }

            // Start Incoming Message Service
            try
            {
                int pollingInterval_ReceiveMsg = int.Parse(ConfigurationManager.AppSettings["PollingInterval_ReceiveMessages"].ToString());
                if (pollingInterval_ReceiveMsg > 0)
                {
                    this.receiveMessagesTimer.Interval = pollingInterval_ReceiveMsg * 60 * 1000;
                    this.receiveMessagesTimer.Start();
                    Log.Write("Receive Message Service Started", LogLevel.Normal);
                }
            }
            catch (Exception receiveConfigException)
            {
                Log.Write("VB Receiver Configuration Error: " + receiveConfigException.Message, LogLevel.ExceptionOnly);
            }
        }

        protected override void OnStop()
        {
            // Re-reads the id from configuration before going offline.
            endpointId = System.Configuration.ConfigurationManager.AppSettings["EndpointId"].ToString();
            // A failed web call yields false, and the log line then reads "Could Not Be Taken
            // Off-Line".
            bool takeOffLine = WorkflowHandler.TakeFacilityOffLine(this.endpointId);
            Log.Write(this.endpointId + " : " + (takeOffLine ? " " : "Could Not Be ") + "Taken Off-Line", LogLevel.Normal);
            Log.Write("EvsaBex Message Service: Stopped", LogLevel.Normal);
        }

        private void DirectoryServicesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Ticks come every polling interval, but the directory reloads at most about once
                // an hour; only a listing with more than one entry resets the clock, so a thin
                // reply is retried on the next tick.
                if (((DateTime.Now - this.lastDirectoryLoading).TotalMinutes) >= 60)
                {
                    this.endpointDirectoryListing = WorkflowHandler.GetEndpointDirectory(this.endpointId);
                    if (this.endpointDirectoryListing.Count > 1)
                    {
                        this.lastDirectoryLoading = System.DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR (Directory Services): " + ex.Message, LogLevel.ExceptionOnly);
            }
        }

        private void SendMessagesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // On the daily upload tick the upload replaces the message send, so sending waits
                // one interval; the timestamp moves even when the upload was not confirmed, since
                // SendTruncateLogFile reports nothing back.
                if (((DateTime.Now - this.lastLogFileSubmit).TotalHours) >= 24)
                {
                    WorkflowHandler.SendTruncateLogFile();
                    this.lastLogFileSubmit = DateTime.Now;
                }
                else
                {
                    WorkflowHandler.SendMessages(this.rootFolder_VbMessages, this.endpointId, this.endpointDirectoryListing, this.archiveMessages);
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR (Sender): " + ex.Message, LogLevel.ExceptionOnly);
            }
            finally
            {
                // Restarting in finally, after the pass, keeps the next tick a full interval after
                // the end of this pass, whether it succeeded or threw.
                this.sendMessagesTimer.Start();
            }
        }

        private void ReceiveMessagesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                int filesCopied = WorkflowHandler.ReceiveMessages(this.endpointId, this.rootFolder_VbMessages);
                // An update check runs only on a pass that copied nothing in, so incoming messages
                // come first; that check may block this thread for about 130 seconds while an
                // updater runs.
                if (filesCopied < 1)
                {
                    WorkflowHandler.GetVbAppUpdate();
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR (Receiver): " + ex.Message, LogLevel.ExceptionOnly);
            }
            finally
            {
                // As with sending, the timer restarts only after the pass, so receive passes never
                // overlap.
                this.receiveMessagesTimer.Start();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }

    /// <summary>
    /// Hands the single service instance to the service control manager, which then calls OnStart
    /// and OnStop.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new ServiceInterface() };
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }
    }
}
