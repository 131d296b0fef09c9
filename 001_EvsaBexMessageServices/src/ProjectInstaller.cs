/*
 * Lets installation tools find this installer through RunInstaller(true); its constructor builds
 * the designer-made installers that register the service under LocalSystem with automatic start.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Xml.Serialization;

namespace EvsaBex.MessageServices
{
    /// <summary>
    /// Summary description for Installer.
    /// </summary>
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
