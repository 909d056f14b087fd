using mcePhone;
using Microsoft.Win32;
using SKYPE4COMLib;
using System;
using System.IO;

namespace mcePhoneExample
{
    /// <summary>
    /// Does the media-center page's part: writes what the installer would have written, creates WebLib,
    /// prints its events and calls a few of its methods. Skype's side is played on the Skype stand-in.
    /// </summary>
    class Program
    {
        /// <param name="args">The install folder, holding web\langdata.mdb.</param>
        static void Main(string[] args)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Galvira\\mcePhone"))
            {
                // Without a command-line argument, args[0] throws here: the key is already
                // created, but no value is set yet. A relative path is made absolute against the
                // current folder.
                key.SetValue("InstallDir", Path.GetFullPath(args[0]));
                key.SetValue("Language", "1");
                key.SetValue("InstalledVersion", "1.0");
            }

            WebLib lib = new WebLib();
            lib.evtonError += message => Console.WriteLine("evtonError: " + message);
            lib.evtOnCallStatusChanged += (callID, status) => Console.WriteLine("evtOnCallStatusChanged: call " + callID + ", status " + status);
            lib.evtOnCallHistoryChanged += () => Console.WriteLine("evtOnCallHistoryChanged");
            // The event hands its arguments over as plain objects, so this handler and the two for
            // voicemail and SMS cast them back to the SKYPE4COMLib types to print a handle or id.
            lib.evtOnOnlineStatus += (user, status) => Console.WriteLine("evtOnOnlineStatus: " + ((User)user).Handle + ", status " + status);
            lib.evtOnMuteChanged += mute => Console.WriteLine("evtOnMuteChanged: " + mute);
            lib.evtOnStatusMessage += status => Console.WriteLine("evtOnStatusMessage: " + status);
            lib.evtOnStatusPercent += percent => Console.WriteLine("evtOnStatusPercent: " + percent);
            lib.evtOnVoiceMailStatusChanged += (mail, status) => Console.WriteLine("evtOnVoiceMailStatusChanged: " + ((Voicemail)mail).Id + ", status " + status);
            lib.evtOnSmsMessageStatusChanged += (sms, status) => Console.WriteLine("evtOnSmsMessageStatusChanged: " + ((SmsMessage)sms).Id + ", status " + status);

            Console.WriteLine("CheckUpdate: " + lib.CheckUpdate(true) + " " + lib.LastError);
            Console.WriteLine("NewestVersion: " + lib.ReadRegValue("", "NewestVersion", "") + ", UpdateAvailable: " + lib.ReadRegValue("", "UpdateAvailable", ""));
            Console.WriteLine("getTranslation1: " + lib.getTranslation1("Calling $1", "Echo"));
            Console.WriteLine("FormatPhoneNumber: " + lib.FormatPhoneNumber("+49 (30) 123-4567"));
            Console.WriteLine("ValidateCallNumber: " + lib.ValidateCallNumber("+49 (30) 123-4567", false));
            Console.WriteLine("TrialDaysLeft: " + lib.TrialDaysLeft);

            // The cast holds only while SkypeObject is a SkypeClass. The following calls act on
            // that object directly rather than through WebLib.
            SkypeClass skype = (SkypeClass)lib.SkypeObject;
            User echo = new User { Handle = "echo123", FullName = "Echo Sound Test" };
            skype.Friends.Add(echo);
            skype.ChangeOnlineStatus(echo, TOnlineStatus.olsOnline);
            Console.WriteLine("OnlineContactsCount: " + lib.OnlineContactsCount);
            skype.PlaceCall("echo123").Finish();
            skype.SendSms("+49301234567", "Hello", "");
            lib.ClearSmsList();
            Console.WriteLine("getUserImage: " + lib.getUserImage("echo123"));
        }
    }
}
