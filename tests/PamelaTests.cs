/*
 * Checks how WebLib finds Pamela, connects to it and reads its settings, recordings and version.
 * The WebLibTest fixture registers a fake Pamela.exe, writes settings.xml or the 1.x registry key,
 * and resets the PamRemote connection and the static TrialDays before every test. Without Pamela,
 * the tests expect empty strings and false, not exceptions. With Pamela, they install it and write
 * its settings before building WebLib. Version detection follows whichever store exists: the 1.x
 * registry key gives 1, settings.xml gives 2 and neither gives 0.
 */
using Microsoft.Win32;
using PamelaLib;
using SKYPE4COMLib;
using System.IO;
using System.Linq;
using Xunit;

namespace mcePhone.Tests
{
    public class PamelaTests : WebLibTest
    {
        /// <summary>
        /// Pamela 1.x keeps its settings under this current-user key. The fixture deletes the whole
        /// Software\Pamela tree before each test, so only the keys a test writes here exist.
        /// </summary>
        private const string Pamela1Key = "Software\\Pamela\\Settings\\1.0";

        /// <summary>
        /// Builds the settings.xml elements for the record folder and three numeric options, e.g.
        /// Options(1, 2, 1) stores enabled 1, incoming mode 2 and outgoing mode 1.
        /// </summary>
        private static string Options(int enabled, int inMode, int outMode)
        {
            return "<UNICODE name='m_callRecordFolder' value='/rec/calls/' />" +
                "<NUMBER name='m_numericSettings[OPT_CALL_RECORD_ENABLED]' value='" + enabled + "' />" +
                "<NUMBER name='m_numericSettings[OPT_CALL_RECORD_IN_MODE]' value='" + inMode + "' />" +
                "<NUMBER name='m_numericSettings[OPT_CALL_RECORD_OUT_MODE]' value='" + outMode + "' />";
        }

        [Fact]
        public void WithoutPamelaNothingConnects()
        {
            WebLib lib = new WebLib();

            Assert.False(lib.PamInstalled);
            Assert.Equal("", lib.PamExe);
            // Without an App Paths entry, connecting fails and the later calls fall back:
            // StartPamRecord leaves Recording false and option reads give an empty string.
            Assert.False(lib.PamConnect());
            Assert.False(lib.PamConnected);
            lib.StartPamRecord();
            Assert.False(lib.Recording);
            Assert.Equal("", lib.GetPamOption("m_callRecordFolder"));
        }

        [Fact]
        public void PamelaIsControlledThroughItsAutomationObject()
        {
            string exe = InstallPamela();
            // Options(1, 2, 1) is what the later asserts rely on: incoming mode 2 with enabled 1
            // reads as not manual, and outgoing mode 1 reads as manual.
            PamelaSettings(Options(1, 2, 1));
            WebLib lib = new WebLib();

            Assert.True(lib.PamInstalled);
            Assert.Equal(exe, lib.PamExe);
            Assert.True(lib.PamConnect());
            Assert.True(lib.PamConnected);

            lib.StartPamRecord();
            Assert.True(lib.Recording);
            lib.StopPamRecord();
            Assert.False(lib.Recording);

            Assert.Equal("/rec/calls/", lib.GetPamOption("m_callRecordFolder"));
            Assert.Equal("", lib.GetPamOption("m_missing"));
            Assert.False(lib.PamRecordIncomingManually);
            Assert.True(lib.PamRecordOutgoingManually);
            // settings.xml is rewritten while the same WebLib stays connected, and the next reads
            // are expected to reflect it. With enabled 0, incoming mode 2 now reads as manual too.
            PamelaSettings(Options(0, 2, 2));
            Assert.True(lib.PamRecordIncomingManually);
            Assert.True(lib.PamRecordOutgoingManually);
            Assert.Contains("(string) m_callRecordFolder = /rec/calls/", lib.TestOptionFuncs());
            // The option dump also lists options that settings.xml does not contain; this one is
            // expected at -1.
            Assert.Contains("OPT_GENERAL_MESSAGE_CENTER_STATE] = -1", lib.TestOptionFuncs());

            lib.PamDisconnect();
            Assert.False(lib.PamConnected);
            // After disconnecting, option reads are empty again, as they were before connecting.
            Assert.Equal("", lib.GetPamOption("m_callRecordFolder"));
        }

        [Fact]
        public void BrandingTrialAndUsername()
        {
            Setting("Branded", "Pamela");
            Setting("Username", "registered");
            // TrialDays is static, so it carries over between tests unless the fixture resets it
            // to 0. Here it is 5, and it only reaches TrialDaysLeft once connected.
            PamelaClass.TrialDays = 5;
            WebLib lib = new WebLib();

            // Before Pamela is installed, the Branded setting is ignored and TrialDaysLeft is 0,
            // while Username comes from the setting.
            Assert.Equal("", lib.Branded);
            Assert.Equal("registered", lib.Username);
            Assert.Equal(0, lib.TrialDaysLeft);

            InstallPamela();
            lib = new WebLib();
            // Username prefers the display name, then the full name, then the handle; each assert
            // below sets the next preferred field and sees it win.
            User me = ((SkypeClass)lib.SkypeObject).CurrentUser;
            me.Handle = "anna.handle";
            Assert.Equal("Pamela", lib.Branded);
            Assert.Equal("anna.handle", lib.Username);
            me.FullName = "Anna Full";
            Assert.Equal("Anna Full", lib.Username);
            me.DisplayName = "Anna";
            Assert.Equal("Anna", lib.Username);

            Assert.True(lib.PamConnect());
            Assert.Equal(5, lib.TrialDaysLeft);
        }

        [Fact]
        public void PamelaVersionAndPaths()
        {
            WebLib lib = new WebLib();
            // With neither the 1.x key nor settings.xml present, the version is 0.
            Assert.Equal(0, lib.InstalledPamelaVersion());

            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(Pamela1Key))
            {
                settings.SetValue("m_callRecordFolder", "/rec1/calls/");
                settings.SetValue("m_voiceMessagePath", "/rec1/voice/");
            }
            Assert.Equal(1, lib.InstalledPamelaVersion());
            Assert.Equal("/rec1/calls/", lib.getPamPath("recordCall"));
            // The derived folders are the record folder with a relative part appended literally,
            // e.g. "/rec1/calls/" plus "..\Pamcast\".
            Assert.Equal("/rec1/calls/..\\Pamcast\\", lib.getPamPath("pamcastCall"));
            Assert.Equal("/rec1/calls/..\\Blog\\", lib.getPamPath("blogCall"));
            Assert.Equal("/rec1/calls/..\\CustomRecord\\", lib.getPamPath("customRecords"));
            Assert.Equal("/rec1/voice/", lib.getPamPath("voiceMessage"));

            // Writing settings.xml while the 1.x key still exists makes the version 2.
            // voiceMessage then reads empty because the file has no such element.
            PamelaSettings("<UNICODE name='m_callRecordFolder' value='/rec2/calls/' />");
            Assert.Equal(2, lib.InstalledPamelaVersion());
            Assert.Equal("/rec2/calls/", lib.getPamPath("recordCall"));
            Assert.Equal("", lib.getPamPath("voiceMessage"));
        }

        [Fact]
        public void ReadPamCallsOfPamela1()
        {
            for (int index = 0; index < 2; index++)
            {
                // Each Pamela 1.x recording is a numbered subkey of m_recordCallList holding an id
                // and a full file path.
                using (RegistryKey call = Registry.CurrentUser.CreateSubKey(Pamela1Key + "\\m_recordCallList\\" + index))
                {
                    call.SetValue("m_id", "id" + index);
                    call.SetValue("m_fileName", "/rec1/calls/call" + index + ".wav");
                }
            }
            Registry.CurrentUser.CreateSubKey(Pamela1Key).SetValue("m_callRecordFolder", "/rec1/calls/");

            PamCallCollection calls = new WebLib().ReadPamCalls("recordCall");

            Assert.Equal(2, calls.Count);
            // FileName is expected to be the bare name of the stored path, and FullName the path
            // itself.
            Assert.Equal("call1.wav", calls[1].FileName);
            Assert.Equal("/rec1/calls/call1.wav", calls[1].FullName);
        }

        [Fact]
        public void ReadPamCallsOfPamela2()
        {
            PamelaSettings("<UNICODE name='m_callRecordFolder' value='/rec2/calls/' />");
            // Pamela 2.x keeps recordings.xml in a folder named after the Skype handle. The handle
            // is set on the current user after WebLib is built but before ReadPamCalls.
            Directory.CreateDirectory(Path.Combine(AppData, "Pamela", "anna.handle"));
            File.WriteAllText(Path.Combine(AppData, "Pamela", "anna.handle", "recordings.xml"),
                "<LIST><SUBITEM><UNICODE name='m_fileName' value='a.wav' /></SUBITEM><SUBITEM><UNICODE name='m_fileName' value='b.wav' /></SUBITEM></LIST>");
            WebLib lib = new WebLib();
            ((SkypeClass)lib.SkypeObject).CurrentUser.Handle = "anna.handle";

            PamCallCollection calls = lib.ReadPamCalls("recordCall");

            Assert.Equal(new[] { "a.wav", "b.wav" }, calls.Cast<PamCall>().Select(c => c.FileName));
            // FullName joins the record folder from settings.xml with the stored name:
            // "/rec2/calls/" plus "b.wav".
            Assert.Equal("/rec2/calls/b.wav", calls[1].FullName);
        }
    }
}
