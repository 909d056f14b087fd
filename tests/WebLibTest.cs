using mcePhone;
using Microsoft.Win32;
using PamelaLib;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mcePhone.Tests
{
    /// <summary>
    /// Each test starts from an empty install: no settings, no Pamela, a new InstallDir holding an empty
    /// web\langdata.mdb made from web/langdata.sql.
    /// </summary>
    public abstract class WebLibTest : IDisposable
    {
        protected const string PamelaAppPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Pamela.exe";
        protected static readonly string TestFiles = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        protected readonly string InstallDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected WebLibTest()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Galvira", false);
            Registry.LocalMachine.DeleteSubKeyTree(PamelaAppPath, false);
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Pamela", false);
            if (Directory.Exists(Path.Combine(AppData, "Pamela")))
                Directory.Delete(Path.Combine(AppData, "Pamela"), true);
            PamRemote.Disconnect();
            PamelaClass.TrialDays = 0;

            Directory.CreateDirectory(Path.Combine(InstallDir, "web"));
            Sqlite(".read " + Path.Combine(TestFiles, "web", "langdata.sql"));
            Setting("InstallDir", InstallDir);
        }

        public void Dispose()
        {
            Directory.Delete(InstallDir, true);
        }

        /// <summary>Writes a value of the library's key, as the installer or the page does.</summary>
        protected static void Setting(string name, string value)
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Galvira\\mcePhone").SetValue(name, value);
        }

        /// <summary>Runs sqlite3 on InstallDir\web\langdata.mdb and returns what it prints.</summary>
        protected string Sqlite(string command)
        {
            ProcessStartInfo start = new ProcessStartInfo("sqlite3") { UseShellExecute = false, RedirectStandardOutput = true };
            start.Arguments = "\"" + Path.Combine(InstallDir, "web", "langdata.mdb") + "\" \"" + command + "\"";
            using (Process sqlite = Process.Start(start))
            {
                string output = sqlite.StandardOutput.ReadToEnd().Trim();
                sqlite.WaitForExit();
                Assert.Equal(0, sqlite.ExitCode);
                return output;
            }
        }

        /// <summary>Registers Pamela.exe in App Paths, as Pamela's installer does.</summary>
        protected string InstallPamela()
        {
            string exe = Path.Combine(InstallDir, "Pamela.exe");
            File.WriteAllText(exe, "");
            Registry.LocalMachine.CreateSubKey(PamelaAppPath).SetValue("", exe);
            return exe;
        }

        /// <summary>Writes Pamela 2.x's settings file, one element with name and value each.</summary>
        protected static void PamelaSettings(string elements)
        {
            Directory.CreateDirectory(Path.Combine(AppData, "Pamela"));
            File.WriteAllText(Path.Combine(AppData, "Pamela", "settings.xml"), "<SETTINGS>" + elements + "</SETTINGS>");
        }
    }
}
