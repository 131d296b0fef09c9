using System.Windows.Forms;
using EvsaBex.ServiceController;
using Xunit;

namespace EvsaBex.Tests
{
    public class ControllerTests
    {
        private static string Text(Form form, string name) => form.Controls.Find(name, true)[0].Text;

        [Fact]
        public void C1_OpenShowsTheStateOfTheInstallFolder()
        {
            using (new InstallFolder())
            using (var form = new EvsaBexServiceController())
            {
                form.Show();
                Application.DoEvents();

                Assert.StartsWith("Version 1.0.0.0", Text(form, "NameLabel"));
                Assert.Equal("Current Status: NOT INSTALLED", Text(form, "StatusLabel"));
                Assert.Equal("Key File: MISSING", Text(form, "KeyFileLabel"));
                Assert.Equal("A0A001-A", Text(form, "txtEndpointId"));
                Assert.Equal(@".\VB_Messages\", Text(form, "txtVbMessageRootFolder"));
                Assert.True(form.Controls.Find("InstallButton", true)[0].Enabled);
                Assert.False(form.Controls.Find("StartButton", true)[0].Enabled);
                form.Close();
            }
        }
    }
}
