/*
 * Manages one Windows service and its files on the local machine. It finds the service executable
 * and config file in a runtime folder, installs, uninstalls, starts and stops the service through
 * the Service Control Manager, and reads and writes the config file's appSettings. It also applies
 * updates staged in a ServiceUpdates subfolder. The constructor creates Controller and reads the
 * settings only when both the exe and the config file exist; otherwise Controller stays null and
 * Status is Not_Deployed. UpdateHandler combines the version check, StopService, CopyNewFiles,
 * ConfigurationFileRead, ConfigurationFileUpdate and StartService. The service operations return
 * false and set ErrorMessage on failure instead of throwing.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Collections.Specialized;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

namespace EvsaBex.ServiceController
{
    /// <summary>
    /// Holds one service's paths, its configuration values and its last known Status; callers read
    /// the properties after each call.
    /// </summary>
    public class EvsaBexServices
    {
        /// <summary>
        /// Keys into the appSettings section of the service config file, read by
        /// ConfigurationFileRead and written by ConfigurationFileUpdate.
        /// </summary>
        const string CONFIG_LOG_FILENAME = "LogFileName";
        const string CONFIG_LOG_LEVEL = "LogLevel";
        const string CONFIG_ENDPOINT_ID = "EndpointId";
        const string CONFIG_ARCHIVE_MESSAGES = "ArchiveMessages";
        const string CONFIG_VB_MESSAGE_ROOT_FOLDER = "RootFolder_VbMessages";
        const string CONFIG_POLLING_INTERVAL_DIRECTORY = "PollingInterval_DirectoryServices";
        const string CONFIG_POLLING_INTERVAL_SEND = "PollingInterval_SendMessages";
        const string CONFIG_POLLING_INTERVAL_RECEIVE = "PollingInterval_ReceiveMessages";

        /// <summary>
        /// Replaces the working directory as RuntimeFolder when the program runs from a bin\debug
        /// or bin\run folder.
        /// </summary>
        static string TestRuntimeFolder = @"C:\Program Files\CALVADEX\EvsaBex\";
        static string MachineName = System.Environment.MachineName;
        /// <summary>
        /// Relative to RuntimeFolder; the trailing backslash is needed because file names are
        /// appended by plain string concatenation.
        /// </summary>
        static string ServiceUpdates = @"ServiceUpdates\";

        /// <summary>
        /// Defaults
        /// </summary>
        static string VbMessageRootFolder_Default = @"C:\VB_Messages\";
        /// <summary>
        /// Applied at the start of every ConfigurationFileRead, so a setting that is missing or
        /// cannot be parsed keeps its default.
        /// </summary>
        static string EndpointId_Default = "A0A001-A";
        static bool Archiving_Default = false;
        static string LogFileName_Default = "VB.Log";
        static string LogLevel_Default = "Normal";
        static int PollingInterval_Directory_Default = 5;
        static int PollingInterval_Sender_Default = 10;
        static int PollingInterval_Receiver_Default = 15;

        /// <summary>
        /// Not_Deployed means the exe or config file is missing, or the config could not be opened.
        /// Not_Installed means querying the controller failed. Stopped covers every state other
        /// than Running.
        /// </summary>
        public enum VbServiceStatus
        {
            Not_Deployed,
            Not_Installed,
            Stopped,
            Running,
            Status_Read_Error
        }

        /// <summary>
        /// Bridge Service Properties
        /// </summary>
        public string ServiceExeFile { get; set; }
        public string ServiceConfigFile { get; set; }
        public string ServiceName { get; set; }
        public string ServiceDescription { get; set; }
        public string ServiceKeyFile { get; set; }
        /// <summary>
        /// Set only by ConfigurationFileRead; ConfigurationFileUpdate writes through it, so a
        /// successful read must come first.
        /// </summary>
        public Configuration ConfigFile { get; set; }
        public System.ServiceProcess.ServiceController Controller { get; set; }
        public VbServiceStatus Status { get; set; }
        public ExeConfigurationFileMap ConfigurationFileMap { get; set; }

        /// <summary>
        /// configuration file
        /// </summary>
        public string VbMessageRootFolder { get; set; }
        public string DisplayName { get; set; }
        public string ErrorMessage { get; set; }
        public string EndpointID { get; set; }
        public bool ArchiveMessages { get; set; }
        public string LogFileName { get; set; }

        public string LogLevel { get; set; }

        public int PollingInterval_Directory { get; set; }
        public int PollingInterval_Sender { get; set; }
        public int PollingInterval_Receiver { get; set; }
        public string RuntimeFolder { get; set; }
        public string UpdatesFolder { get; set; }
        public string UpdatesFile { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public EvsaBexServices(string serviceExeFile, string serviceConfigFile, string serviceName, string serviceDescription, string serviceKeyFile )
        {
            ServiceExeFile = serviceExeFile;
            ServiceConfigFile = serviceConfigFile;
            ServiceName = serviceName;
            ServiceDescription = serviceDescription;
            ServiceKeyFile = serviceKeyFile;
            Status = VbServiceStatus.Not_Deployed;

            ConfigurationFileMap = new ExeConfigurationFileMap();
            DisplayName = ServiceName;
            // Taken from the process working directory, not from the location of the executable.
            RuntimeFolder = Environment.CurrentDirectory;

            // Every later path is built by concatenation, so the folder must end with a backslash.
            if (!RuntimeFolder.EndsWith("\\"))
                RuntimeFolder += "\\";

            // Lowercased first, so the match ignores case, e.g. a folder ending in \Bin\Debug\
            // also matches.
            if (RuntimeFolder.ToLower().EndsWith(@"\bin\debug\") || RuntimeFolder.ToLower().EndsWith(@"\bin\run\"))
            {
                RuntimeFolder = TestRuntimeFolder;
            }

            UpdatesFolder = RuntimeFolder + ServiceUpdates;
            // For example, RuntimeFolder C:\App\ and exe Svc.exe give
            // C:\App\ServiceUpdates\Svc.exe.
            UpdatesFile = UpdatesFolder + ServiceExeFile;

            // When either file is missing, Version, Controller and the configuration properties
            // are left unset.
            if ( File.Exists(RuntimeFolder + ServiceExeFile ) && File.Exists(RuntimeFolder + ServiceConfigFile ) )
            {
                GetCurrentVersion();
                // Creating a ServiceController does not check that the service is registered;
                // GetServiceStatus finds that out.
                Controller = new System.ServiceProcess.ServiceController(ServiceName, MachineName);
                ErrorMessage = string.Empty;

                GetServiceStatus();
                ConfigurationFileRead();
            }
            else
                Status = VbServiceStatus.Not_Deployed;
        }

        /// <summary>
        /// Install Service
        /// </summary>
        public bool InstallService()
        {
            bool ok = true;

            try
            {
                // The process installer supplies the LocalSystem account to the service installer
                // through the Parent link set below.
                ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();

                processInstaller.Account = ServiceAccount.LocalSystem;

                ServiceInstaller serviceInstaller = new ServiceInstaller();

                // Passed as an InstallContext parameter, /assemblypath tells the installer which
                // executable to register for the service.
                string path = string.Format("/assemblypath={0}", RuntimeFolder + ServiceExeFile);
                string[] commandLine = { path };

                InstallContext Context = new InstallContext(string.Empty, commandLine);
                serviceInstaller.Context = Context;

                serviceInstaller.DisplayName = ServiceName;
                serviceInstaller.Description = ServiceDescription;
                serviceInstaller.ServiceName = ServiceName;
                serviceInstaller.StartType = ServiceStartMode.Automatic;
                serviceInstaller.Parent = processInstaller;

                // The install state is kept only in this local dictionary and is not stored
                // anywhere.
                ListDictionary state = new ListDictionary();

                serviceInstaller.Install(state);
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }
            finally
            {
                // Runs on success and on failure, so Status always shows the state after the
                // attempt.
                GetServiceStatus();
            }

            return ok;
        }

        /// <summary>
        /// UnInstall Service
        /// </summary>
        public bool UnInstallService()
        {
            bool ok = true;

            try
            {
                // The stop request is sent but not waited for before the uninstall.
                if ( Controller.Status != ServiceControllerStatus.Stopped )
                    Controller.Stop();

                ServiceInstaller ServiceInstaller = new ServiceInstaller();
                InstallContext Context = new InstallContext();

                ServiceInstaller.Context = Context;
                ServiceInstaller.ServiceName = ServiceName;

                // The service is identified only by ServiceName; no saved install state is passed.
                ServiceInstaller.Uninstall(null);
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }
            finally
            {
                GetServiceStatus();
            }
            return ok;
        }

        /// <summary>
        /// Start this service
        /// </summary>
        public bool StartService()
        {
            bool ok = true;

            try
            {
                // An already running service is left alone and the method returns true.
                if ( Controller.Status != ServiceControllerStatus.Running )
                {
                    Controller.Start();
                    // A service that exits while starting is reported after the 30 seconds that
                    // the Service Control Manager gives a service to start.
                    Controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }
            finally
            {
                GetServiceStatus();
            }

            return ok;
        }

        /// <summary>
        /// Stop this service.
        /// </summary>
        public bool StopService()
        {
            bool ok = true;

            try
            {
                if ( Controller.Status != ServiceControllerStatus.Stopped )
                {
                    Controller.Stop();
                    // No timeout is given, so this call blocks until the service reports Stopped.
                    Controller.WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }
            finally
            {
                GetServiceStatus();
            }

            return ok;
        }

        /// <summary>
        /// Get service status
        /// </summary>
        private void GetServiceStatus()
        {
            try
            {
                // ServiceController caches its Status, so Refresh is needed to see changes made
                // since the last query.
                Controller.Refresh();
                // Paused and the pending states are all mapped to Stopped.
                if (Controller.Status == ServiceControllerStatus.Running)
                    Status = VbServiceStatus.Running;
                else
                    Status = VbServiceStatus.Stopped;
            }
            catch
            {
                // Reached when the service is not registered, or when Controller is null because
                // the files were not deployed.
                Status = VbServiceStatus.Not_Installed;
            }
        }

        /// <summary>
        /// Read service configuration file
        /// </summary>
        public void ConfigurationFileRead()
        {
            // Resetting first ensures that a key missing now does not keep a value from an earlier
            // read.
            VbMessageRootFolder = VbMessageRootFolder_Default;
            LogFileName = LogFileName_Default;
            LogLevel = LogLevel_Default;
            PollingInterval_Directory = PollingInterval_Directory_Default;
            PollingInterval_Sender = PollingInterval_Sender_Default;
            PollingInterval_Receiver = PollingInterval_Receiver_Default;
            EndpointID = EndpointId_Default;
            ArchiveMessages = Archiving_Default;

            try
            {
                ConfigurationFileMap.ExeConfigFilename = RuntimeFolder + ServiceConfigFile;
                // If the file cannot be opened, the outer catch marks the service Not_Deployed.
                ConfigFile = ConfigurationManager.OpenMappedExeConfiguration(ConfigurationFileMap, ConfigurationUserLevel.None);

                try
                {
                    // A missing key makes the indexer return null, so .Value throws; the empty
                    // catch then keeps the default.
                    EndpointID = ConfigFile.AppSettings.Settings[CONFIG_ENDPOINT_ID].Value.ToString();

                    if (string.IsNullOrEmpty(EndpointID))
                        EndpointID = EndpointId_Default;
                }
                catch
                {
                }

                try
                {
                    // Only the exact text "1" turns archiving on; "true", "yes" or a missing key
                    // leave it false.
                    ArchiveMessages = ConfigFile.AppSettings.Settings[CONFIG_ARCHIVE_MESSAGES].Value.ToString() == "1";
                }
                catch
                {
                }

                try
                {
                    VbMessageRootFolder = ConfigFile.AppSettings.Settings[CONFIG_VB_MESSAGE_ROOT_FOLDER].Value.ToString();

                    if (string.IsNullOrEmpty(VbMessageRootFolder))
                        VbMessageRootFolder = VbMessageRootFolder_Default;
                }
                catch
                {
                }

                try
                {
                    LogFileName = ConfigFile.AppSettings.Settings[CONFIG_LOG_FILENAME].Value.ToString();

                    if (string.IsNullOrEmpty(LogFileName))
                        LogFileName = LogFileName_Default;
                }
                catch
                {
                }

                try
                {
                    LogLevel = ConfigFile.AppSettings.Settings[CONFIG_LOG_LEVEL].Value.ToString();

                    if (string.IsNullOrEmpty(LogLevel))
                        LogLevel = LogLevel_Default;
                }
                catch
                {
                }

                try
                {
                     // Empty or non-numeric text makes Convert throw, which keeps the default.
                     // Zero and negative numbers are accepted as they are.
                     PollingInterval_Directory = Convert.ToInt32(ConfigFile.AppSettings.Settings[CONFIG_POLLING_INTERVAL_DIRECTORY].Value);
                }
                catch
                {
                }

                 try
                {
                    PollingInterval_Sender = Convert.ToInt32(ConfigFile.AppSettings.Settings[CONFIG_POLLING_INTERVAL_SEND].Value);
                }
                catch
                {
                }

                 try
                {
                    PollingInterval_Receiver = Convert.ToInt32(ConfigFile.AppSettings.Settings[CONFIG_POLLING_INTERVAL_RECEIVE].Value);
                }
                catch
                {
                }
            }
            catch
            {
                // This overrides the Running or Stopped status set earlier by GetServiceStatus in
                // the constructor.
                Status = VbServiceStatus.Not_Deployed;
            }
        }

        /// <summary>
        /// Update service configuration file
        /// </summary>
        public bool ConfigurationFileUpdate()
        {
            bool ok = true;

            const string Backslash = @"\";

            string path = string.Empty;

            try
            {
                // If any key is missing from the file, the indexer returns null and the assignment
                // throws. Values already changed stay changed only in memory, nothing is saved,
                // and the method returns false.
                ConfigFile.AppSettings.Settings[CONFIG_ENDPOINT_ID].Value = EndpointID;

             // Update the datastore path and make sure this path ends with a '\'
                path = VbMessageRootFolder.Trim();
                // For example, " D:\Msg " is stored as "D:\Msg\". The VbMessageRootFolder property
                // itself is not changed.
                ConfigFile.AppSettings.Settings[CONFIG_VB_MESSAGE_ROOT_FOLDER].Value = ( path.EndsWith(Backslash) ) ? path : path + Backslash;

                ConfigFile.AppSettings.Settings[CONFIG_LOG_FILENAME].Value = LogFileName;
                ConfigFile.AppSettings.Settings[CONFIG_LOG_LEVEL].Value = LogLevel;

                ConfigFile.AppSettings.Settings[CONFIG_POLLING_INTERVAL_DIRECTORY].Value = PollingInterval_Directory.ToString().Trim();
                ConfigFile.AppSettings.Settings[CONFIG_POLLING_INTERVAL_SEND].Value = PollingInterval_Sender.ToString().Trim();
                ConfigFile.AppSettings.Settings[CONFIG_POLLING_INTERVAL_RECEIVE].Value = PollingInterval_Receiver.ToString().Trim();

                // Written in the same "1"/"0" form that ConfigurationFileRead accepts.
                ConfigFile.AppSettings.Settings[CONFIG_ARCHIVE_MESSAGES].Value = (ArchiveMessages) ? "1" : "0";

                // Modified mode writes only the values that changed.
                ConfigFile.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Check updates folder...if update exists copy new files to runtime folder
        /// </summary>
        public bool UpdateHandler()
        {
            bool ok = true;
            bool FirstInstall = false;
            bool NeedToInstall = false;
            bool ServiceRunning = false;
            bool ServiceStartRequired = false;
            string UpdateVersionString = string.Empty;

            try
            {
                // If no staged exe exists, nothing happens and the method returns true.
                if ( File.Exists(UpdatesFile))
                {
                    UpdateVersionString = FileVersionInfo.GetVersionInfo(UpdatesFile).FileVersion;

                    // A first install also copies the staged config file, because none exists in
                    // the runtime folder.
                    if ( Status == VbServiceStatus.Not_Deployed )
                    {   
                        // Perform first time install...since we don't have a config file
                        FirstInstall = true;
                        NeedToInstall = true;
                    }
                    else if ( UpdateVersionString != Version )
                    {
                        // We have a new version...requires service stop...copy files...then start
                        NeedToInstall = true;
                        ServiceRunning = (Status == VbServiceStatus.Running );
                    }

                    if (ServiceRunning)
                        ServiceStartRequired = StopService();

                    if (NeedToInstall)
                    {
                        // Nothing is copied over a service that could not be stopped, and a failed
                        // copy is reported.
                        ok = ( ServiceStartRequired || !ServiceRunning ) && CopyNewFiles(FirstInstall);
                        if ( ok )
                            Version = UpdateVersionString;
                    }

                    if ( FirstInstall && ok )
                    {
                        // Loads the newly copied config, then writes it back in normalized form,
                        // e.g. the folder gets a trailing backslash and the archive flag becomes 1
                        // or 0.
                        ConfigurationFileRead();
                        ConfigurationFileUpdate();
                        // Needed because the constructor skipped creating Controller when the
                        // files were missing.
                        Controller = new System.ServiceProcess.ServiceController(ServiceName, MachineName);

                        // Set without querying the Service Control Manager; the service still has
                        // to be registered with InstallService.
                        Status = VbServiceStatus.Not_Installed;
                    }

                    if (ServiceStartRequired)
                        StartService();
                }
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Copy all files from Updates folder to runtime folder
        /// </summary>
        /// <param name="copyConfig">Copy configuration file if copyConfig = true</param>
        private bool CopyNewFiles(bool copyConfig)
        {
            bool ok = true;

            try
            {
                // Only files directly in the updates folder are copied; subfolders are skipped.
                string[] files = Directory.GetFiles(UpdatesFolder);

                foreach (string file in files)
                {
                    string FileName = Path.GetFileName(file);

                    // The config file is copied only when copyConfig is true, so upgrades keep the
                    // existing settings. The name comparison is case-sensitive.
                    if (( FileName == ServiceConfigFile && copyConfig ) || FileName != ServiceConfigFile)
                        File.Copy(UpdatesFolder + FileName, RuntimeFolder + FileName, true);
                }
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Get current file version from current service exe file 
        /// </summary>
        public void GetCurrentVersion()
        {
            // Throws if the exe is missing. FileVersion may be null when the file has no version
            // resource.
            Version = FileVersionInfo.GetVersionInfo(RuntimeFolder + ServiceExeFile).FileVersion;
        }

        /// <summary>
        /// Does an update exist ... upon return Version will contain the current version
        /// </summary>
        public bool UpdateExists()
        {
            // Unlike UpdateHandler, this re-reads Version from disk before comparing.
            bool UpdateExists = File.Exists(UpdatesFile);

            GetCurrentVersion();

            if (UpdateExists)
            {
                string UpdateVersion = FileVersionInfo.GetVersionInfo(UpdatesFile).FileVersion;
                // Any difference in the version strings counts as an update, including an older
                // staged version.
                UpdateExists = (UpdateVersion != Version);
            }

            return UpdateExists;
        }

        /// <summary>
        /// Send all unsent messages ... we do this by stopping and re-starting service
        /// </summary>
        public bool SendAllMessages()
        {
            bool ok = true;

            try
            {
                // Does nothing and returns true when the service is not running. The Stop and
                // Start results are ignored; their failures show only in ErrorMessage and Status.
                if ( Controller.Status == ServiceControllerStatus.Running)
                {
                    StopService();
                    StartService();
                }
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Check for existence of key file
        /// </summary>
        public bool KeyFileExists()
        {
            // Checks only that the file exists in the runtime folder; its contents are not read.
            return File.Exists(RuntimeFolder + ServiceKeyFile);
        }
    }
}
