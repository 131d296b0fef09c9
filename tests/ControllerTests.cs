using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvsaBex.ServiceController;
using Xunit;

namespace EvsaBex.Tests
{
    public class ControllerTests : IClassFixture<WebServiceStandIn>
    {
        private readonly WebServiceStandIn web;

        public ControllerTests(WebServiceStandIn web)
        {
            this.web = web;
        }

        /// <summary>
        /// Searches the whole control tree by name and takes the first match; a name with no
        /// control throws IndexOutOfRangeException.
        /// </summary>
        private static string Text(Form form, string name) => form.Controls.Find(name, true)[0].Text;

        // The service as the form creates it, under a name of its own
        private static EvsaBexServices Service() =>
            new EvsaBexServices("HIM.exe", "HIM.exe.config", "EvsaBex-" + Guid.NewGuid().ToString("N"), "EvsaBex test", "VB.snk");

        // A HIM.exe of another file version
        private static string OtherVersion => typeof(FactAttribute).Assembly.Location;

        [Fact]
        public void C1_OpenShowsTheStateOfTheInstallFolder()
        {
            using (var install = new InstallFolder())
            using (var form = new EvsaBexServiceController())
            {
                // Showing the form and pumping messages once lets the form finish loading before
                // its labels and text boxes are read.
                form.Show();
                Application.DoEvents();

                Assert.StartsWith("Version 1.0.0.0", Text(form, "NameLabel"));
                Assert.Equal("Current Status: NOT INSTALLED", Text(form, "StatusLabel"));
                // InstallFolder copies only HIM.exe and its config, so no VB.snk is beside them
                // until the test writes one further down.
                Assert.Equal("Key File: MISSING", Text(form, "KeyFileLabel"));
                Assert.Equal("A0A001-A", Text(form, "txtEndpointId"));
                Assert.Equal(@".\VB_Messages\", Text(form, "txtVbMessageRootFolder"));
                Assert.True(form.Controls.Find("InstallButton", true)[0].Enabled);
                Assert.False(form.Controls.Find("StartButton", true)[0].Enabled);

                // The update timer shows the key file loaded since, and keeps an unsaved edit
                form.Controls.Find("txtEndpointId", true)[0].Text = "G0G007-G";
                File.WriteAllText(install.File("VB.snk"), "facility-g-key");
                // The form's update timer is a private field, reached by reflection and shortened
                // to 100 ms so the wait below does not depend on the form's own interval.
                var updateTimer = (Timer)form.GetType().GetField("UpdateTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                updateTimer.Interval = 100;
                // A Windows Forms timer ticks only while messages are pumped, so the loop calls
                // DoEvents until the label changes or 10 seconds pass; the assert after it reports
                // a timeout.
                for (var clock = Stopwatch.StartNew(); Text(form, "KeyFileLabel") != "Key File: OK" && clock.Elapsed.TotalSeconds < 10;)
                    Application.DoEvents();
                Assert.Equal("Key File: OK", Text(form, "KeyFileLabel"));
                // The timer refreshed the key file label without overwriting the text typed but
                // not saved.
                Assert.Equal("G0G007-G", Text(form, "txtEndpointId"));
                form.Close();
            }
        }
    
        [Fact]
        public void C2_C3_C4_InstallStartSendAllStopUninstall()
        {
            using (var install = new InstallFolder())
            {
                install.SetSetting("EndpointId", "D0D004-D");
                install.SetSetting("WebServiceEndpoint", WebServiceStandIn.Endpoint);
                File.WriteAllText(install.File("VB.snk"), "facility-d-key");
                EvsaBexServices service = Service();
                // A new, unique name has no record in the stub's services folder, so the service
                // reads as Not_Installed.
                Assert.Equal(EvsaBexServices.VbServiceStatus.Not_Installed, service.Status);

                Assert.True(service.InstallService());
                Assert.Equal(EvsaBexServices.VbServiceStatus.Stopped, service.Status);
                // Installing the same name again returns false, as the stub refuses an existing
                // record, and the reason lands in ErrorMessage rather than escaping as an
                // exception.
                Assert.False(service.InstallService());
                Assert.NotEmpty(service.ErrorMessage);

                Assert.True(service.StartService());
                Assert.Equal(EvsaBexServices.VbServiceStatus.Running, service.Status);
                Assert.Contains("EvsaBex Service: Started", File.ReadAllText(install.File("VB.Log")));

                // The stub keeps each service's pid in a lock file in the services folder beside
                // the built library, here the build folder.
                string lockFile = Path.Combine(InstallFolder.BuildFolder, "services", service.ServiceName + ".lock");
                string firstProcess = File.ReadAllText(lockFile);
                Assert.True(service.SendAllMessages());
                Assert.Equal(EvsaBexServices.VbServiceStatus.Running, service.Status);
                // A different pid in the lock file shows that sending all messages restarted the
                // service process.
                Assert.NotEqual(firstProcess, File.ReadAllText(lockFile));

                Assert.True(service.StopService());
                Assert.Equal(EvsaBexServices.VbServiceStatus.Stopped, service.Status);
                Assert.Contains("<HpiFacilityId>D0D004-D</HpiFacilityId><HimOnLine>false</HimOnLine>", web.Call("/HimDirectory/A0A001-A", "A0A001-A"));

                // A service that exits while starting is reported, not waited for without end
                File.WriteAllText(install.File("HIM.exe.config"), File.ReadAllText(install.File("HIM.exe.config")).Replace("key=\"EndpointId\"", "key=\"Unknown\""));
                // Renaming the EndpointId key above leaves the config without that setting;
                // running StartService on a task with a 60 second wait makes a call that never
                // returns fail the test instead of blocking the run.
                Task<bool> start = Task.Run(() => service.StartService());
                Assert.True(start.Wait(60000));
                Assert.False(start.Result);
                Assert.Equal(EvsaBexServices.VbServiceStatus.Stopped, service.Status);

                Assert.True(service.UnInstallService());
                Assert.Equal(EvsaBexServices.VbServiceStatus.Not_Installed, service.Status);
            }
        }

        [Fact]
        public void C5_SavedSettingsReadBack_AndABadConfigIsReported()
        {
            using (var install = new InstallFolder())
            {
                EvsaBexServices service = Service();
                service.EndpointID = "E0E005-E";
                service.VbMessageRootFolder = @"/var/messages";
                service.PollingInterval_Sender = 20;
                service.LogLevel = "Detailed";
                service.ArchiveMessages = true;
                Assert.True(service.ConfigurationFileUpdate());

                EvsaBexServices saved = Service();
                Assert.Equal("E0E005-E", saved.EndpointID);
                // The root folder is read back with a trailing backslash added.
                Assert.Equal(@"/var/messages\", saved.VbMessageRootFolder);
                Assert.Equal(20, saved.PollingInterval_Sender);
                Assert.Equal("Detailed", saved.LogLevel);
                Assert.True(saved.ArchiveMessages);

                install.SetSetting("PollingInterval_ReceiveMessages", "fifteen");
                // An interval that does not parse as a number is read back as 15.
                Assert.Equal(15, Service().PollingInterval_Receiver);

                // With the LogLevel key renamed, saving fails and reports why.
                File.WriteAllText(install.File("HIM.exe.config"), File.ReadAllText(install.File("HIM.exe.config")).Replace("key=\"LogLevel\"", "key=\"Unknown\""));
                EvsaBexServices lacking = Service();
                Assert.False(lacking.ConfigurationFileUpdate());
                Assert.NotEmpty(lacking.ErrorMessage);
            }
        }

        [Fact]
        public void C6_UpdateCopiesNewFilesButKeepsTheSavedConfig()
        {
            using (var install = new InstallFolder())
            {
                install.SetSetting("EndpointId", "F0F006-F");
                File.Copy(OtherVersion, install.File("ServiceUpdates/HIM.exe"));
                // The update's config holds no settings, so the EndpointId read back after the
                // update shows that the installed config was kept.
                File.WriteAllText(install.File("ServiceUpdates/HIM.exe.config"), "<configuration />");
                File.WriteAllText(install.File("ServiceUpdates/HimNotes.txt"), "notes");
                EvsaBexServices service = Service();
                Assert.True(service.UpdateExists());

                Assert.True(service.UpdateHandler());

                Assert.Equal(FileVersionInfo.GetVersionInfo(OtherVersion).FileVersion, FileVersionInfo.GetVersionInfo(install.File("HIM.exe")).FileVersion);
                // Files other than the executable and config are copied as well.
                Assert.True(File.Exists(install.File("HimNotes.txt")));
                Assert.Equal("F0F006-F", Service().EndpointID);
                // Once applied, the update no longer counts as pending.
                Assert.False(service.UpdateExists());
            }
        }

        [Fact]
        public void C6_FirstInstallCopiesTheConfigAndFillsInDefaults()
        {
            // Without HIM.exe.config in the install folder the service reads as Not_Deployed.
            using (var install = new InstallFolder(withConfig: false))
            {
                File.Copy(OtherVersion, install.File("ServiceUpdates/HIM.exe"));
                File.Copy(Path.Combine(InstallFolder.BuildFolder, "HIM.exe.config"), install.File("ServiceUpdates/HIM.exe.config"));
                // The update's config gets an empty EndpointId and a root folder without its
                // trailing backslash, so the asserts below check that a first install fills in
                // A0A001-A and adds the backslash.
                File.WriteAllText(install.File("ServiceUpdates/HIM.exe.config"), File.ReadAllText(install.File("ServiceUpdates/HIM.exe.config"))
                    .Replace("value=\"A0A001-A\"", "value=\"\"").Replace(@"value="".\VB_Messages\""", @"value="".\Messages"""));
                EvsaBexServices service = Service();
                Assert.Equal(EvsaBexServices.VbServiceStatus.Not_Deployed, service.Status);

                Assert.True(service.UpdateHandler());
                Assert.Equal(EvsaBexServices.VbServiceStatus.Not_Installed, service.Status);
                EvsaBexServices installed = Service();
                Assert.Equal("A0A001-A", installed.EndpointID);
                Assert.Equal(@".\Messages\", installed.VbMessageRootFolder);

                Assert.True(service.InstallService());
                Assert.Equal(EvsaBexServices.VbServiceStatus.Stopped, service.Status);
                Assert.True(service.UnInstallService());
            }
        }

        [Fact]
        public void C7_ClearLogEmptiesTheLogFile()
        {
            using (var install = new InstallFolder())
            using (var form = new EvsaBexServiceController())
            {
                File.WriteAllText(install.File("VB.Log"), "a line of the log");
                form.Show();
                Application.DoEvents();

                ((Button)form.Controls.Find("ClearLogButton", true)[0]).PerformClick();

                // Clearing the log empties the file rather than deleting it, as ReadAllText would
                // throw on a missing file.
                Assert.Equal(string.Empty, File.ReadAllText(install.File("VB.Log")));
                form.Close();
            }
        }
    }
}
