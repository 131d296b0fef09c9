using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using EvsaBex.MessageServices.BusinessWorkflows;
using Xunit;

namespace EvsaBex.Tests
{
    public class WebServiceTests : IClassFixture<WebServiceStandIn>
    {
        /// <summary>
        /// An HL7 message from A0A001-A with segments split by carriage returns; {0} fills the
        /// receiving facility field that names where it goes.
        /// </summary>
        private const string Message = "MSH|^~\\&|APP|A0A001-A|APP|{0}^X|20261213||ORU^R01|MSG1|P|2.4\rPID|1||123\r";
        private static readonly string LogFile = Path.Combine(InstallFolder.BuildFolder, "VB.Log");
        private readonly WebServiceStandIn web;

        public WebServiceTests(WebServiceStandIn web)
        {
            this.web = web;
        }

        /// <summary>
        /// Builds OUT, IN, ERROR and ARCHIVE directly in the install folder, so
        /// install.File("OUT/...") lands in them, and returns that root.
        /// </summary>
        private static string MessageFolders(InstallFolder install)
        {
            WorkflowHandler.VbMessageFolderChecks(install.Path + @"\");
            return install.Path + @"\";
        }

        private static void WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 250 ms until the condition holds or the time runs out; the last check
            // then decides the test.
            for (var clock = Stopwatch.StartNew(); !condition() && clock.Elapsed.TotalSeconds < seconds;)
                Thread.Sleep(250);
            Assert.True(condition());
        }

        [Fact]
        public void S2_SendPostsMessagesToDirectoryEntriesAndMovesTheRestToError()
        {
            using (var install = new InstallFolder())
            {
                string root = MessageFolders(install);
                var directory = WorkflowHandler.GetEndpointDirectory("A0A001-A");
                File.WriteAllText(install.File("OUT/good.hl7"), string.Format(Message, "B0B002-B"));
                File.WriteAllText(install.File("OUT/notes.txt"), "not a message");
                File.WriteAllText(install.File("OUT/stranger.hl7"), string.Format(Message, "Z9Z999-Z"));
                File.WriteAllText(install.File("ARCHIVE/good.hl7"), "sent before");
                File.WriteAllText(install.File("ERROR/notes.txt"), "refused before");

                // A message that could not be posted waits in OUT for the next pass
                web.Stop();
                try
                {
                    WorkflowHandler.SendMessages(root, "A0A001-A", directory, true);
                }
                finally
                {
                    web.Start();
                }
                Assert.Equal(new[] { install.File("OUT/good.hl7") }, Directory.GetFiles(install.File("OUT")));

                WorkflowHandler.SendMessages(root, "A0A001-A", directory, true);

                // Files of the same names moved there before are kept beside them
                Assert.Empty(Directory.GetFiles(install.File("OUT")));
                Assert.Equal("sent before", File.ReadAllText(install.File("ARCHIVE/good.hl7")));
                // Two good.hl7 files in ARCHIVE, one of them the earlier copy unchanged, show that
                // the new file went in under another name.
                Assert.Equal(2, Directory.GetFiles(install.File("ARCHIVE"), "good.hl7*").Length);
                Assert.Equal(2, Directory.GetFiles(install.File("ERROR"), "notes.txt*").Length);
                Assert.True(File.Exists(install.File("ERROR/stranger.hl7")));
                string waiting = web.Call("/HiMessages/B0B002-B", "B0B002-B");
                Assert.Contains("<messageFileName>good.hl7</messageFileName>", waiting);
                // The message to Z9Z999-Z, a facility absent from the directory, was never posted.
                Assert.DoesNotContain("stranger.hl7", waiting);
            }
        }

        [Fact]
        public void S4_ReceiveWritesEachWaitingMessageIntoInOnce()
        {
            using (var install = new InstallFolder())
            {
                string root = MessageFolders(install);
                string message = string.Format(Message, "A0A001-A");
                // A message that can't be decoded is left, and the one after it is still received
                web.Call("/HiMessage", "B0B002-B", "<SaveHiMessageRequest><fileName>broken.hl7</fileName><messageHeader>" +
                    SecurityElement.Escape(message.Split('\r')[0]) + "</messageHeader><encryptedMessage>not-encrypted</encryptedMessage></SaveHiMessageRequest>");
                File.WriteAllText(install.File("OUT/to-self.hl7"), message);
                WorkflowHandler.SendMessages(root, "A0A001-A", WorkflowHandler.GetEndpointDirectory("A0A001-A"), true);

                // Only to-self.hl7 counts as received; the broken one is skipped without ending
                // the pass.
                Assert.Equal(1, WorkflowHandler.ReceiveMessages("A0A001-A", root));
                Assert.Equal(message, File.ReadAllText(install.File("IN/to-self.hl7")));
                Assert.False(File.Exists(install.File("IN/broken.hl7")));
                // A second pass finds nothing new, so a received message is not written twice.
                Assert.Equal(0, WorkflowHandler.ReceiveMessages("A0A001-A", root));
            }
        }

        [Fact]
        public void S6_S7_DirectoryListsFacilitiesAndTakeOffLineMarksOneOffline()
        {
            var directory = WorkflowHandler.GetEndpointDirectory("A0A001-A");
            Assert.Contains(directory, entry => entry.EndpointId == "B0B002-B" && entry.VbOnLine == true);

            Assert.True(WorkflowHandler.TakeFacilityOffLine("B0B002-B"));

            directory = WorkflowHandler.GetEndpointDirectory("A0A001-A");
            Assert.Contains(directory, entry => entry.EndpointId == "B0B002-B" && entry.VbOnLine == false);
            Assert.Contains(directory, entry => entry.EndpointId == "A0A001-A" && entry.VbOnLine == true);
        }

        [Fact]
        public void S3_LogIsPostedThenTruncated_AndKeptWhenTheWebServiceIsUnreachable()
        {
            using (var install = new InstallFolder())
            {
                File.WriteAllText(LogFile, string.Empty);
                // Creating the folders writes Created Folder lines to the log that is posted
                // below.
                MessageFolders(install);
                string logText = File.ReadAllText(LogFile);
                Assert.Contains("Created Folder", logText);

                web.Stop();
                try
                {
                    WorkflowHandler.SendTruncateLogFile();
                    // With the web service down the log is not truncated; StartsWith allows for
                    // lines added while failing.
                    Assert.StartsWith(logText, File.ReadAllText(LogFile));
                }
                finally
                {
                    web.Start();
                }

                WorkflowHandler.SendTruncateLogFile();
                Assert.Contains(logText, File.ReadAllText(Path.Combine(web.LogFolder, "A0A001-A.log")));
                Assert.Equal(string.Empty, File.ReadAllText(LogFile));
            }
        }

        [Fact]
        public void EndToEnd_ServiceUnderMonoServiceStartsSendsUpdatesAndStops()
        {
            using (var install = new InstallFolder())
            {
                install.SetSetting("EndpointId", "C0C003-C");
                install.SetSetting("WebServiceEndpoint", WebServiceStandIn.Endpoint);
                install.SetSetting("LogLevel", "Detailed");
                // Sets every polling interval to 1 so the timers fire soon after start.
                foreach (string timer in new[] { "DirectoryServices", "SendMessages", "ReceiveMessages" })
                    install.SetSetting("PollingInterval_" + timer, "1");
                File.WriteAllText(install.File("VB.snk"), "facility-c-key");
                // The message waits in OUT before the service starts, so the pass made at start is
                // what sends it.
                Directory.CreateDirectory(install.File("VB_Messages/OUT"));
                File.WriteAllText(install.File("VB_Messages/OUT/waiting.hl7"), string.Format(Message, "B0B002-B"));

                // The launcher is waited for, then the service runs on with its pid in HIM.lock.
                Process.Start("mono-service", $"-l:{install.File("HIM.lock")} -d:{install.Path} {install.File("HIM.exe")}").WaitForExit();
                try
                {
                    // S1: folders, the waiting message sent, timers started
                    WaitFor(() => File.Exists(install.File("VB.Log")) && File.ReadAllText(install.File("VB.Log")).Contains("Receive Message Service Started"), 30);
                    foreach (string folder in new[] { "OUT", "IN", "ERROR", "ARCHIVE" })
                        Assert.True(Directory.Exists(install.File("VB_Messages/" + folder)), folder);
                    Assert.Empty(Directory.GetFiles(install.File("VB_Messages/OUT")));
                    Assert.Contains("<messageFileName>waiting.hl7</messageFileName>", web.Call("/HiMessages/B0B002-B", "B0B002-B"));

                    // S5: the receive timer finds nothing and collects the application files
                    WaitFor(() => File.Exists(install.File("ServiceUpdates/HimNotes.txt")), 90);
                    Assert.Equal("notes of version 9.9.9.9", File.ReadAllText(install.File("ServiceUpdates/HimNotes.txt")));
                }
                finally
                {
                    // kill sends SIGTERM by default, which mono-service turns into the service's
                    // stop.
                    Process.Start("kill", File.ReadAllText(install.File("HIM.lock")).Trim()).WaitForExit();
                }

                // S7: OnStop takes the facility off-line
                WaitFor(() => !File.Exists(install.File("HIM.lock")), 30);
                Assert.Contains("<HpiFacilityId>C0C003-C</HpiFacilityId><HimOnLine>false</HimOnLine>", web.Call("/HimDirectory/A0A001-A", "A0A001-A"));
                Assert.Contains("C0C003-C :  Taken Off-Line", File.ReadAllText(install.File("VB.Log")));
            }
        }
    }
}
