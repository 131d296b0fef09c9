/*
 * Creates a uniquely named folder under the system temp path with a ServiceUpdates subfolder,
 * copies the built files into it and switches the current directory to it; Dispose switches back
 * and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EvsaBex.Tests
{
    /// <summary>
    /// A temporary install folder holding the built HIM.exe and HIM.exe.config, made the current
    /// directory as the controller is started from its install folder.
    /// </summary>
    public sealed class InstallFolder : IDisposable
    {
        public static readonly string BuildFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Captured by the field initializer, which runs before the constructor changes the current
        /// directory.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "evsabex-" + Guid.NewGuid().ToString("N"));

        public InstallFolder(bool withConfig = true)
        {
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "ServiceUpdates"));
            System.IO.File.Copy(System.IO.Path.Combine(BuildFolder, "HIM.exe"), File("HIM.exe"));
            if (withConfig)
                System.IO.File.Copy(System.IO.Path.Combine(BuildFolder, "HIM.exe.config"), File("HIM.exe.config"));
            Environment.CurrentDirectory = Path;
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void SetSetting(string key, string value)
        {
            XDocument config = XDocument.Load(File("HIM.exe.config"));
            // Single throws unless exactly one add element carries the key, so a renamed or
            // missing setting fails the test at once.
            config.Descendants("add").Single(add => (string)add.Attribute("key") == key).SetAttributeValue("value", value);
            config.Save(File("HIM.exe.config"));
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            // An IOException while deleting is ignored, so the folder can be left behind without
            // failing the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
