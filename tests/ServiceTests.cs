/*
 * Runs the message folder checks from the test process and reads the log lines they write.
 */
using System.IO;
using EvsaBex.MessageServices.BusinessWorkflows;
using Xunit;

namespace EvsaBex.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The log is written beside the assembly that logs, which the tests load from the build
        /// folder, not from the install folder.
        /// </summary>
        private static readonly string LogFile = Path.Combine(InstallFolder.BuildFolder, "VB.Log");

        [Fact]
        public void S1_FolderChecksCreateTheFourFoldersUnderARelativeRoot()
        {
            using (var install = new InstallFolder())
            {
                // The relative root resolves against the current directory, which InstallFolder
                // set to its own path.
                WorkflowHandler.VbMessageFolderChecks(@".\VB_Messages\");

                foreach (string folder in new[] { "OUT", "IN", "ERROR", "ARCHIVE" })
                    Assert.True(Directory.Exists(Path.Combine(install.Path, "VB_Messages", folder)), folder);
            }
        }

        [Fact]
        public void S8_LogKeepsLinesAtOrAboveTheConfiguredLevel()
        {
            using (var install = new InstallFolder())
            {
                File.WriteAllText(LogFile, string.Empty);

                WorkflowHandler.VbMessageFolderChecks(install.Path + @"\Messages\");

                string log = File.ReadAllText(LogFile);
                Assert.Contains(@"Created Folder : " + install.Path + @"\Messages\OUT", log);
                // A line naming the method itself must be absent, as it sits below the configured
                // level.
                Assert.DoesNotContain("VbMessageFolderChecks(", log);
            }
        }
    }
}
