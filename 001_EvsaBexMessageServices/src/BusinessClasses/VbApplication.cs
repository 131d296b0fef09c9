/*
 * Downloads application update files for the running assembly's version, writes them into a
 * ServiceUpdates subfolder of the entry assembly's folder, and launches an updater executable from
 * that folder once at least one file was saved. It also posts the log file to the web service and
 * truncates it only after a successful post. The update path catches and logs every exception, so
 * a failed download, decode or write never reaches the caller.
 */
using System.Xml.Linq;
using EvsaBex.MessageServices.ServiceInterfaces;
using System.Configuration;
using System.IO;
using System;
using System.Diagnostics;
using System.Threading;
using System.Reflection;

namespace EvsaBex.MessageServices.BusinessClasses
{
    internal static class VbApplication
    {

        private static string GetWebResponseNamespace()
        {
            return ConfigurationManager.AppSettings["WebResponseNamespace"];
        }

        internal static void GetAppUpdate()
        {
            // Collected Application Files for Installation
            try
            {
                bool appFilesCollected = false;

                // Current Version of Software Requesting Updates
                string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // Local Install Folder
                string localInstallFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                // Guarantees a trailing backslash so the plain string concatenation below forms
                // valid paths.
                if (localInstallFolder.EndsWith("\\") == false) { localInstallFolder = localInstallFolder + "\\"; }

                // Local Install\Updates Sub-Folder
                string localUpdateFolder = localInstallFolder + "ServiceUpdates\\";

                // Collect Application Files
                string responseFileContent = WebServiceClient.GetAppUpdate(appVersion);

                if (!String.IsNullOrEmpty(responseFileContent))
                {
                    XDocument responseFiles = XDocument.Parse(responseFileContent);
                    XNamespace checkWs = GetWebResponseNamespace();
                    foreach (XElement xe in responseFiles.Root.Descendants(checkWs + "HimAppFile"))
                    {
                        // GetFileName drops any directory part of the sent name, so every file
                        // lands directly in the update folder.
                        string appFileName = Path.GetFileName(xe.Element(checkWs + "fileName").Value);
                        Log.Write("Collected Application File: " + appFileName, LogLevel.Detailed);

                        string appFileAsString = xe.Element(checkWs + "fileText").Value;
                        // Invalid base64 throws FormatException, which ends the loop; files
                        // already written stay on disk.
                        byte[] appFileBytes = Convert.FromBase64String(appFileAsString);

                        // The ServiceUpdates folder must already exist; otherwise this first write
                        // throws and the catch below logs it, ending the update.
                        File.WriteAllBytes(localUpdateFolder + appFileName, appFileBytes);
                        Log.Write("Saved: " + localUpdateFolder + appFileName, LogLevel.Detailed);

                        // Set only after a successful write, so the updater runs only when this
                        // call saved at least one file.
                        appFilesCollected = true;
                    }

                    // Transfer Updates to Install Folder
                    if (appFilesCollected == true)
                    {
                        // The updater must arrive with the update files or already sit in the
                        // update folder; without it nothing more happens here.
                        string vbUpdaterApp = localUpdateFolder + "HimServiceConsole.exe";

                        if (File.Exists(vbUpdaterApp))
                        {
                            CallServiceUpdater(vbUpdaterApp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("ERROR: " + ex.Message, LogLevel.ExceptionOnly);
            }
        }

        internal static void SendTruncateLogFile()
        {
            // Send Log
            bool logSent = WebServiceClient.PostClientLogFile();

            // Truncation waits for a confirmed post so log text is not lost when the upload fails.
            if (logSent)
            {
                Log.Write("Log File Posted to Web Server", LogLevel.Detailed);

                // Delete Log File
                Log.TruncateLogFile();
                Log.Write("Log File Truncated", LogLevel.Detailed);
            }
        }

        private static void CallServiceUpdater(string vbUpdaterApp)
        {

            // Disposing releases only the process handle; leaving this block does not stop the
            // started program.
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(vbUpdaterApp);
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.ErrorDialog = false;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Log.Write("Started " + vbUpdaterApp, LogLevel.Detailed);
                p.Start();

                // Allow 10 Seconds - No Need to Wait for End
                Thread.Sleep(10 * 1000);

                // Waits in two stages, a fixed 10-second sleep and then up to 2 more minutes, so
                // the calling thread blocks for at most about 130 seconds before the updater is
                // killed.
                if (p.HasExited)
                {
                    // Program Exited Within 10 Seconds - No Need to Wait for End
                    Log.Write("Exited " + vbUpdaterApp, LogLevel.Detailed);
                }
                else
                {
                    // Give Program Another 2 Minutes to Complete and Exit
                    p.WaitForExit(2 * 60 * 1000);
                    if (p.HasExited)
                    {
                        // Exited During Additional 2 Minutes
                        Log.Write("Exited " + vbUpdaterApp, LogLevel.Detailed);
                    }
                    else
                    {
                        // On Its Own - Force Termination
                        p.Kill();
                        Log.Write("ERROR: Terminated " + vbUpdaterApp, LogLevel.ExceptionOnly);
                    }
                }
            }

        }

    }
}
