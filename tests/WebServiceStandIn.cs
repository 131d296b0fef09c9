using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace EvsaBex.Tests
{
    /// <summary>
    /// Runs stubs/vb_web_service.py on the port of the tests' WebServiceEndpoint, with the facilities
    /// A0A001-A and B0B002-B, a folder of application files of version 9.9.9.9 and a log folder.
    /// </summary>
    public sealed class WebServiceStandIn : IDisposable
    {
        /// <summary>
        /// Must agree with the --port argument passed in Start.
        /// </summary>
        public const string Endpoint = "http://localhost:5081";
        public readonly string AppFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vb-apps-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly string LogFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vb-logs-" + Guid.NewGuid().ToString("N"))).FullName;
        private Process process;

        public WebServiceStandIn()
        {
            File.WriteAllText(Path.Combine(AppFolder, "HimNotes.txt"), "notes of version 9.9.9.9");
            // The key beside the HIM.exe that the tests load
            File.WriteAllText(Path.Combine(InstallFolder.BuildFolder, "VB.snk"), "test-user-key");
            Start();
        }

        public void Start()
        {
            string script = InstallFolder.BuildFolder;
            // Walks up from the build folder to the first folder holding stubs/vb_web_service.py;
            // the trailing slash of BaseDirectory is trimmed because GetDirectoryName of a path
            // ending in a slash gives back that same folder.
            while (!File.Exists(Path.Combine(script, "stubs", "vb_web_service.py")))
                script = Path.GetDirectoryName(script.TrimEnd('/'));

            var started = new ManualResetEventSlim();
            process = new Process();
            process.StartInfo = new ProcessStartInfo("python3",
                $"{Path.Combine(script, "stubs", "vb_web_service.py")} --port 5081 --namespace urn:VbWebService --facility A0A001-A --facility B0B002-B --app-folder {AppFolder} --app-version 9.9.9.9 --log-folder {LogFolder}")
            { UseShellExecute = false, RedirectStandardOutput = true };
            process.OutputDataReceived += (sender, line) => started.Set();
            process.Start();
            process.BeginOutputReadLine();
            started.Wait(10000);
        }

        public void Stop()
        {
            // Start makes a new Process, so a test may call Start again after Stop.
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>A GET from the stand-in as the facility given, or a POST of the body given.</summary>
        public string Call(string path, string facility, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Endpoint + path);
            request.Headers.Add("FACILITYID", facility);
            // The same key that the constructor writes into VB.snk beside the built HIM.exe.
            request.Headers.Add("USERKEY", "test-user-key");
            if (body != null)
            {
                request.Method = "POST";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(body);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(AppFolder, true);
            Directory.Delete(LogFolder, true);
        }
    }
}
