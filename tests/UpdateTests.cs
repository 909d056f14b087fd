/*
 * Runs CheckUpdate against a Python stub on a loopback port, and checks what it stores in the
 * settings and which status messages it raises. The stub is reached through a resstrings row that
 * translates the update site's address to the stub's address in language 1. Other tests cover a
 * program the server does not list, a recent check and an unreachable server.
 */
using mcePhone.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace mcePhone.Tests
{
    public class UpdateTests : WebLibTest
    {
        /// <summary>
        /// Runs CheckUpdate against stubs/update_server.py, started on a free loopback port for the programs
        /// it serves, with the update site's address translated to it, as the page's settings do.
        /// </summary>
        private bool CheckUpdateAgainstServer(WebLib lib, bool bIgnoreLastCheckDate, string served)
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped right away
            // so the stub can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // With Language 1, the update site's address translates to the stub's address on that
            // port.
            Sqlite("INSERT INTO resstrings VALUES ('http://127.0.0.1:" + port + "', 'http://www.galvira.com')");
            Setting("Language", "1");

            // The stub gets the port and the served program list as arguments. Redirecting its
            // output lets the test wait for its ready line.
            ProcessStartInfo start = new ProcessStartInfo("python3", Path.Combine(TestFiles, "update_server.py") + " " + port + " " + served);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process server = Process.Start(start))
            {
                try
                {
                    // Waits for "listening", so CheckUpdate only runs once the stub has bound the
                    // port.
                    Assert.Equal("listening", server.StandardOutput.ReadLine());
                    return lib.CheckUpdate(bIgnoreLastCheckDate);
                }
                finally
                {
                    // The stub is killed in finally, even when the assert or CheckUpdate throws.
                    server.Kill();
                }
            }
        }

        [Fact]
        public void CheckUpdateWritesWhatTheServerReturns()
        {
            Setting("InstalledVersion", "1.2");
            List<string> status = new List<string>();
            WebLib lib = new WebLib();
            lib.evtOnStatusMessage += status.Add;

            // Installed 1.2 against served 1.10 sets UpdateAvailable to 1, so the versions are
            // compared by parts, not as decimals. The served InstallDir is ignored: the setting
            // keeps the test's directory.
            Assert.True(CheckUpdateAgainstServer(lib, true, "mcephone=1.10 InstallDir:elsewhere"));
            Assert.Equal("1.10", lib.ReadRegValue("", "NewestVersion", ""));
            Assert.Equal(InstallDir, lib.ReadRegValue("", "InstallDir", ""));
            Assert.Equal("1", lib.ReadRegValue("", "UpdateAvailable", ""));
            Assert.Equal(ToolsLib.PackDate(DateTime.Now), lib.ReadRegValue("", "LastUpdateCheck", ""));
            Assert.Equal(new[] { "Checking for updates..." }, status);
        }

        [Fact]
        public void CheckUpdateOfAProgramNotServedFails()
        {
            WebLib lib = new WebLib();

            Assert.False(CheckUpdateAgainstServer(lib, false, "otherprog=1.0"));
            // When the server does not list mcephone, CheckUpdate returns false, LastError names
            // the program and NewestVersion stays unset.
            Assert.Contains("mcephone", lib.LastError);
            Assert.Equal("", lib.ReadRegValue("", "NewestVersion", ""));
        }

        [Fact]
        public void RecentCheckAsksNothingAndAnUnreachableServerIsNoError()
        {
            // a closed loopback port: any request would fail
            Sqlite("INSERT INTO resstrings VALUES ('http://127.0.0.1:1', 'http://www.galvira.com')");
            Setting("Language", "1");
            // A check 13 days ago counts as recent. Without forcing, CheckUpdate returns true
            // without a request and raises no status message.
            Setting("LastUpdateCheck", ToolsLib.PackDate(DateTime.Now.AddDays(-13)));
            List<string> status = new List<string>();
            WebLib lib = new WebLib();
            lib.evtOnStatusMessage += status.Add;

            Assert.True(lib.CheckUpdate(false));
            Assert.Empty(status);

            // A forced check against the closed port 1 still returns true, and LastUpdateCheck
            // moves to today.
            Assert.True(lib.CheckUpdate(true));
            Assert.Equal(ToolsLib.PackDate(DateTime.Now), lib.ReadRegValue("", "LastUpdateCheck", ""));
        }
    }
}
