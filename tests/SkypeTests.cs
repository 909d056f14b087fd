/*
 * Checks WebLib's Skype-facing members against the SkypeClass behind lib.SkypeObject. The Friend
 * helper fills the friends list. Each test drives Skype directly and then asserts on what WebLib
 * reports, sorts, clears or passes on through its events.
 */
using SKYPE4COMLib;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace mcePhone.Tests
{
    public class SkypeTests : WebLibTest
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so every test gets its own WebLib
        /// and its own handlers.
        /// </summary>
        private readonly WebLib lib = new WebLib();
        private SkypeClass Skype { get { return (SkypeClass)lib.SkypeObject; } }

        /// <summary>
        /// Adds the user to the friends list and returns it, so a test can later change its status.
        /// </summary>
        private User Friend(string handle, string fullName, TOnlineStatus status, bool forwarding = false)
        {
            User user = new User { Handle = handle, FullName = fullName, OnlineStatus = status, IsCallForwardActive = forwarding };
            Skype.Friends.Add(user);
            return user;
        }

        [Fact]
        public void OnlineContactsCountCountsOnlineAndSkypeMe()
        {
            Friend("a", "A", TOnlineStatus.olsOnline);
            Friend("b", "B", TOnlineStatus.olsSkypeMe);
            Friend("c", "C", TOnlineStatus.olsAway);
            Friend("d", "D", TOnlineStatus.olsOffline);

            // Only online and SkypeMe count, so two of the four friends.
            Assert.Equal(2, lib.OnlineContactsCount);
        }

        [Fact]
        public void SortUserCollectionByStatusClassThenFullNameThenHandle()
        {
            // The expected order sorts by status class first, then full name, then handle: "away1"
            // precedes "away2" with equal names. "forwarded" named Zed still precedes "offline"
            // named Al, so call forwarding moves an offline friend into an earlier class.
            Friend("unknown", "Al", TOnlineStatus.olsUnknown);
            Friend("offline", "Al", TOnlineStatus.olsOffline);
            Friend("forwarded", "Zed", TOnlineStatus.olsOffline, true);
            Friend("away2", "Bo", TOnlineStatus.olsAway);
            Friend("away1", "Bo", TOnlineStatus.olsAway);
            Friend("skypeout", "Al", TOnlineStatus.olsSkypeOut);

            IEnumerable<string> sorted = lib.SortUserCollection(Skype.Friends).Cast<User>().Select(u => u.Handle);

            Assert.Equal(new[] { "skypeout", "away1", "away2", "forwarded", "offline", "unknown" }, sorted);
        }

        [Fact]
        public void SkypeOutBalanceIsTheProfilesBalanceAsText()
        {
            Skype.CurrentUserProfile.Balance = 1250;
            Skype.CurrentUserProfile.BalanceCurrency = "EUR";

            // The balance is held in hundredths: 1250 becomes 12.50, written after the currency
            // code.
            Assert.Equal("EUR 12.50", lib.SkypeOutBalance);
        }

        [Fact]
        public void SkypeEventsReachThePage()
        {
            List<string> events = new List<string>();
            lib.evtOnCallStatusChanged += (id, status) => events.Add("call " + id + " " + status);
            lib.evtOnCallHistoryChanged += () => events.Add("history");
            lib.evtOnOnlineStatus += (user, status) => events.Add("online " + ((User)user).Handle + " " + status);
            lib.evtonError += message => events.Add("error " + message);
            lib.evtOnMuteChanged += mute => events.Add("mute " + mute);
            lib.evtOnVoiceMailStatusChanged += (mail, status) => events.Add("voicemail " + ((Voicemail)mail).Id + " " + status);
            lib.evtOnSmsMessageStatusChanged += (sms, status) => events.Add("sms " + ((SmsMessage)sms).Id + " " + status);

            // The expected events follow the order of the calls below. The finished call raises
            // four status changes before the history change.
            Skype.PlaceCall("echo123").Finish();
            Skype.ChangeOnlineStatus(Friend("echo123", "Echo", TOnlineStatus.olsOffline), TOnlineStatus.olsOnline);
            Skype.SendCommand(new CommandClass { Command = "PING" });
            Skype.Mute = true;
            Skype.SendVoicemail("echo123");
            Skype.SendSms("+49301234567", "Hi", "");

            Assert.Equal(new[] { "call 1 1", "call 1 4", "call 1 5", "call 1 7", "history", "online echo123 1",
                "error Unknown command: PING", "mute True", "voicemail 2 7", "voicemail 2 10", "sms 3 3", "sms 3 4" }, events);
        }

        [Fact]
        public void ClearingSmsVoicemailsAndCallHistory()
        {
            List<string> errors = new List<string>();
            lib.evtonError += errors.Add;
            Skype.SendSms("+49301234567", "one", "");
            Skype.SendSms("+49301234568", "two", "");
            Skype.SendVoicemail("echo123");
            Skype.PlaceCall("echo123").Finish();

            lib.ClearSmsList();
            lib.ClearVoicemails();
            lib.ClearHistory((int)TCallHistory.chsMissedCalls);
            // Clearing missed calls leaves the one finished outgoing call; clearing outgoing calls
            // then removes it.
            Assert.Single(Skype.Calls(""));
            lib.ClearHistory((int)TCallHistory.chsOutgoingCalls);
            lib.SetSkypeSilentMode(true);

            // None of the clearing or silent-mode calls may raise an error event.
            Assert.Empty(errors);
            Assert.Empty(Skype.Smss);
            Assert.Empty(Skype.Voicemails);
            Assert.Empty(Skype.Calls(""));
            Assert.True(Skype.SilentMode);
        }

        [Fact]
        public void SetMCEFocusMinimisesSkype()
        {
            lib.SetMCEFocus();

            // Client.Requests records what was asked of the Skype client; focusing is expected to
            // ask only to minimize.
            Assert.Equal(new[] { "Minimize" }, Skype.Client.Requests);
        }
    }
}
