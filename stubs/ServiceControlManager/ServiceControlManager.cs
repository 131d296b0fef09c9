// Stand-in for the Windows Service Control Manager as System.ServiceProcess reaches it; not the real
// one. Mono implements none of it on Linux, so the controller compiles against this library there.
// An installed service is a record in the folder "services" beside this library; it runs under
// mono-service, and is Running while the process named in its lock file is alive and past OnStart.
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>
    /// Holds two of the real enum's seven members, with the same numbers, so the stub never reports
    /// a pending or paused state.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public enum ServiceAccount
    {
        LocalSystem = 3
    }

    public enum ServiceStartMode
    {
        Automatic = 2
    }

    internal static class ServiceRecords
    {
        internal static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(ServiceRecords).Assembly.Location), "services");

        internal static string Record(string serviceName) => Path.Combine(Folder, serviceName + ".service");

        internal static string LockFile(string serviceName) => Path.Combine(Folder, serviceName + ".lock");

        internal static string ExeFile(string serviceName)
        {
            if (!File.Exists(Record(serviceName)))
                throw new InvalidOperationException($"Service {serviceName} was not found on computer.");
            return File.ReadAllText(Record(serviceName));
        }

        // Mono's InstallContext lower-cases the assembly path: find the file that it names
        internal static string FindIgnoringCase(string path)
        {
            string found = "/";
            foreach (string part in path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = Directory.EnumerateFileSystemEntries(found)
                    .FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    throw new FileNotFoundException("Service executable not found", path);
            }
            return found;
        }
    }

    public class ServiceController
    {
        private readonly string serviceName;

        /// <summary>
        /// The machine name is ignored here; the real class addresses the Service Control Manager
        /// of the named machine.
        /// </summary>
        public ServiceController(string name, string machineName)
        {
            serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                ServiceRecords.ExeFile(serviceName);
                return ProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        // The pid in the service's lock file once that process catches SIGTERM, which mono-service
        // does when OnStart has returned; else 0
        private int ProcessId()
        {
            try
            {
                int pid = int.Parse(File.ReadAllText(ServiceRecords.LockFile(serviceName)).Trim());
                string caught = File.ReadAllLines($"/proc/{pid}/status").First(line => line.StartsWith("SigCgt:")).Substring(7).Trim();
                return (Convert.ToUInt64(caught, 16) & (1UL << 14)) != 0 ? pid : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Empty here because Status reads the lock file on every get, whereas the real class
        /// caches the status until Refresh is called.
        /// </summary>
        public void Refresh()
        {
        }

        public void Start()
        {
            string exeFile = ServiceRecords.ExeFile(serviceName);
            string arguments = $"-l:{ServiceRecords.LockFile(serviceName)} -d:{Path.GetDirectoryName(exeFile)} {exeFile}";
            using (Process monoService = Process.Start(new ProcessStartInfo("mono-service", arguments) { UseShellExecute = false }))
                monoService.WaitForExit();
        }

        public void Stop()
        {
            int pid = ProcessId();
            // A service that is not running is passed over silently, where the real Stop throws
            // InvalidOperationException.
            if (pid > 0)
                using (Process kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + pid) { UseShellExecute = false }))
                    kill.WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            // Throws System.TimeoutException, where the real class throws its own
            // System.ServiceProcess.TimeoutException.
            for (Stopwatch clock = Stopwatch.StartNew(); Status != desiredStatus; Thread.Sleep(250))
                if (clock.Elapsed > timeout)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
        }
    }

    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }
    }

    public class ServiceInstaller : Installer
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ServiceName { get; set; }
        public ServiceStartMode StartType { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            string assemblyPath = Context.Parameters["assemblypath"] ?? Context.Parameters["/assemblypath"];
            if (File.Exists(ServiceRecords.Record(ServiceName)))
                throw new InvalidOperationException($"The specified service {ServiceName} already exists.");
            Directory.CreateDirectory(ServiceRecords.Folder);
            File.WriteAllText(ServiceRecords.Record(ServiceName), ServiceRecords.FindIgnoringCase(assemblyPath));
        }

        public override void Uninstall(IDictionary savedState)
        {
            ServiceRecords.ExeFile(ServiceName);
            File.Delete(ServiceRecords.Record(ServiceName));
        }
    }
}
