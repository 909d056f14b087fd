using System.IO;
using Xunit;

namespace mcePhone.Tests
{
    public class PhoneAndPictureTests : WebLibTest
    {
        [Fact]
        public void PhoneNumbersAreValidatedAndFormatted()
        {
            WebLib lib = new WebLib();

            // Validation drops spaces, brackets, dashes and trailing words, keeping the plus and
            // the digits. Formatting splits "+49-30-1234567" into three space-separated groups.
            Assert.Equal("+49301234567", lib.ValidateCallNumber("+49 (30) 123-4567 call me", false));
            Assert.Equal("+49 30 1234567", lib.FormatPhoneNumber("+49-30-1234567"));

            // Input that does not start with a plus comes back unchanged only when the second
            // argument is true, and empty otherwise. FormatPhoneNumber leaves it as it is.
            Assert.Equal("none", lib.ValidateCallNumber("none", true));
            Assert.Equal("", lib.ValidateCallNumber("none", false));
            Assert.Equal("none", lib.FormatPhoneNumber("none"));

            Assert.Equal("030 1234567", lib.ValidateCallNumber("030 1234567", true));
            Assert.Equal("", lib.ValidateCallNumber("030 1234567", false));
            Assert.Equal("030 1234567", lib.FormatPhoneNumber("030 1234567"));
        }

        [Fact]
        public void UserImageFallsBackToTheNotAvailablePicture()
        {
            WebLib lib = new WebLib();
            string pictures = Path.Combine(InstallDir, "userimages");
            Directory.CreateDirectory(pictures);
            // With no picture for the name and no unknown.gif, the result is null rather than a
            // path.
            Assert.Null(lib.getUserImage("anna"));

            Directory.CreateDirectory(Path.Combine(InstallDir, "web", "images"));
            File.Copy(Path.Combine(TestFiles, "web", "images", "unknown.gif"), Path.Combine(InstallDir, "web", "images", "unknown.gif"));
            Assert.True(File.Exists(lib.getUserImage("anna")));
            Assert.EndsWith("unknown.gif", lib.getUserImage("anna"));

            // A png for the name replaces the fallback. Once a jpg also exists, the jpg is chosen
            // over the png.
            File.WriteAllText(Path.Combine(pictures, "anna.png"), "");
            Assert.EndsWith("anna.png", lib.getUserImage("anna"));
            File.WriteAllText(Path.Combine(pictures, "anna.jpg"), "");
            Assert.EndsWith("anna.jpg", lib.getUserImage("anna"));
        }

        [Fact]
        public void OldUserImageForAMissingPictureOnly()
        {
            WebLib lib = new WebLib();
            Directory.CreateDirectory(Path.Combine(InstallDir, "userimages"));
            // OldUserImage is true while no jpg exists for the name, and false once one does.
            Assert.True(lib.OldUserImage("anna"));

            File.WriteAllText(Path.Combine(InstallDir, "userimages", "anna.jpg"), "");
            Assert.False(lib.OldUserImage("anna"));
        }
    }
}
