/*
 * Checks section-based setting reads and writes, appending to the log file, and which date counts
 * as empty.
 */
using mcePhone.Utils;
using System;
using System.IO;
using Xunit;

namespace mcePhone.Tests
{
    public class SettingsTests : WebLibTest
    {
        [Fact]
        public void SettingsRoundTripWithAndWithoutSection()
        {
            WebLib lib = new WebLib();
            // An empty section and a named section are separate places, so the same value name
            // holds "anna" in one and "bert" in the other.
            lib.WriteRegValue("", "Username", "anna");
            lib.WriteRegValue("Skype", "Username", "bert");

            Assert.Equal("anna", lib.ReadRegValue("", "Username", "none"));
            Assert.Equal("bert", lib.ReadRegValue("Skype", "Username", "none"));
            Assert.Equal("none", lib.ReadRegValue("Skype", "Missing", "none"));
            // A missing value and a missing section both return the given default.
            Assert.Equal("none", lib.ReadRegValue("NoSection", "Username", "none"));
        }

        [Fact]
        public void LogMessageAppendsToTheLogFile()
        {
            string marker = Guid.NewGuid().ToString();
            new WebLib().LogMessage(marker);

            Assert.Contains(marker, File.ReadAllText(ToolsLib.LogFile));
        }

        [Fact]
        public void IsEmptyDateOnlyForTheFirstOf1900()
        {
            WebLib lib = new WebLib();

            // Only 1 January 1900 counts as empty; the following day already does not.
            Assert.True(lib.IsEmptyDate(new DateTime(1900, 1, 1)));
            Assert.False(lib.IsEmptyDate(new DateTime(1900, 1, 2)));
        }
    }
}
