/*
 * Launches the device program and a CRM server program as dotnet child processes. It feeds a run's
 * events in on standard input and returns the non-empty lines the device printed. A phone is a
 * temporary folder passed as PHONE_HOME, the CRM address goes in CRMAPIURL, and a launch URI
 * becomes the program argument. The assembly attribute turns off parallel runs of test classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenmeLia.Tests
{
    /// <summary>
    /// Runs the app on the device stand-in (stubs/Device), each run a launch in a process of its own,
    /// and gives back what the phone shows. Runs on one phone share its storage.
    /// </summary>
    static class Device
    {
        /// <summary>
        /// No server is started at loopback port 9, so runs given this address see their CRM calls
        /// fail.
        /// </summary>
        public const string NoCrm = "http://127.0.0.1:9/api2/LoyaltyService.svc/";

        static readonly Lazy<string> crm = new Lazy<string>(StartCrm);

        /// <summary>The CRM stand-in, started once for the tests.</summary>
        public static string Crm => crm.Value;

        /// <summary>
        /// Each call makes a new empty folder; passing the same path to RunOn again keeps what an
        /// earlier run stored.
        /// </summary>
        public static string NewPhone() => Directory.CreateTempSubdirectory("zenmelia-phone").FullName;

        public static List<string> Run(params string[] events) => RunOn(NewPhone(), NoCrm, null, events);

        public static List<string> RunOn(string phone, string crmUrl, string launchUri, params string[] events)
        {
            var start = Start("Device.dll", launchUri);
            start.Environment["PHONE_HOME"] = phone;
            start.Environment["CRMAPIURL"] = crmUrl;
            // Fixes local time at UTC+8, which the DOB milliseconds asserted in PortalTests depend
            // on.
            start.Environment["TZ"] = "Asia/Kuala_Lumpur";
            using (var device = Process.Start(start))
            {
                // Closing input ends the event stream. Output is then read to its end before
                // waiting, so a full pipe cannot stall the child.
                device.StandardInput.Write(string.Join("\n", events) + "\n");
                device.StandardInput.Close();
                var shown = device.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
                device.WaitForExit();
                Assert.True(device.ExitCode == 0, device.StandardError.ReadToEnd());
                return shown;
            }
        }

        /// <summary>
        /// The program path is quoted and the argument is not; a null launch URI interpolates as an
        /// empty string.
        /// </summary>
        static ProcessStartInfo Start(string program, string argument) => new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, program)}\" {argument}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };

        static string StartCrm()
        {
            // Port 0 lets the OS pick a free port, which is released so the server can bind it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/api2/LoyaltyService.svc/";
            port.Stop();
            var server = Process.Start(Start("CrmServer.dll", url));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Kill();
            // Blocks until the server says it is listening, then drains its later output in the
            // background.
            Assert.StartsWith("listening on", server.StandardOutput.ReadLine());
            server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            return url;
        }
    }
}
