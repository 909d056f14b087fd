// Stand-in for SKYPE4COMLib, the interop assembly of Skype's COM API: a plain Skype client held in
// memory, starting empty, with only what WebLib, the example and the tests call. PlaceCall, a call's
// Finish, SendSms, SendVoicemail, Mute and ChangeOnlineStatus play Skype's side and raise its events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SKYPE4COMLib
{
    public enum TOnlineStatus { olsUnknown = -1, olsOffline = 0, olsOnline = 1, olsAway = 2, olsNotAvailable = 3, olsDoNotDisturb = 4, olsSkypeOut = 5, olsSkypeMe = 6 }
    public enum TCallStatus { clsRouting = 1, clsRinging = 4, clsInProgress = 5, clsFinished = 7 }
    public enum TCallHistory { chsAllCalls = 0, chsMissedCalls = 1, chsIncomingCalls = 2, chsOutgoingCalls = 3 }
    public enum TAttachmentStatus { apiAttachSuccess = 0 }
    public enum TVoicemailStatus { vmsRecording = 7, vmsUploaded = 10 }
    public enum TSmsMessageStatus { smsMessageStatusSendingToServer = 3, smsMessageStatusSentToServer = 4 }

    public delegate void _ISkypeEvents_CallStatusEventHandler(Call pCall, TCallStatus Status);
    public delegate void _ISkypeEvents_CallHistoryEventHandler();
    public delegate void _ISkypeEvents_OnlineStatusEventHandler(User pUser, TOnlineStatus Status);
    public delegate void _ISkypeEvents_ErrorEventHandler(Command pCommand, int Number, string Description);
    public delegate void _ISkypeEvents_AttachmentStatusEventHandler(TAttachmentStatus Status);
    public delegate void _ISkypeEvents_MuteEventHandler(bool Mute);
    public delegate void _ISkypeEvents_VoicemailStatusEventHandler(Voicemail pMail, TVoicemailStatus Status);
    public delegate void _ISkypeEvents_SmsMessageStatusChangedEventHandler(SmsMessage pMessage, TSmsMessageStatus Status);

    public interface _ISkypeEvents_Event
    {
        event _ISkypeEvents_CallStatusEventHandler CallStatus;
        event _ISkypeEvents_CallHistoryEventHandler CallHistory;
        event _ISkypeEvents_OnlineStatusEventHandler OnlineStatus;
        event _ISkypeEvents_ErrorEventHandler Error;
        event _ISkypeEvents_AttachmentStatusEventHandler AttachmentStatus;
        event _ISkypeEvents_MuteEventHandler Mute;
        event _ISkypeEvents_VoicemailStatusEventHandler VoicemailStatus;
        event _ISkypeEvents_SmsMessageStatusChangedEventHandler SmsMessageStatusChanged;
    }

    public interface Skype { }

    public class SkypeClass : Skype, _ISkypeEvents_Event
    {
        private int lastId = 0;
        private bool mute = false;
        private _ISkypeEvents_MuteEventHandler muteHandlers;
        private List<Call> calls = new List<Call>();
        private List<SmsMessage> smss = new List<SmsMessage>();
        private List<Voicemail> voicemails = new List<Voicemail>();

        public event _ISkypeEvents_CallStatusEventHandler CallStatus;
        public event _ISkypeEvents_CallHistoryEventHandler CallHistory;
        public event _ISkypeEvents_OnlineStatusEventHandler OnlineStatus;
        public event _ISkypeEvents_ErrorEventHandler Error;
        public event _ISkypeEvents_AttachmentStatusEventHandler AttachmentStatus;
        public event _ISkypeEvents_VoicemailStatusEventHandler VoicemailStatus;
        public event _ISkypeEvents_SmsMessageStatusChangedEventHandler SmsMessageStatusChanged;

        event _ISkypeEvents_MuteEventHandler _ISkypeEvents_Event.Mute
        {
            add { muteHandlers += value; }
            remove { muteHandlers -= value; }
        }

        public UserCollection Friends { get; } = new UserCollectionClass();
        public User CurrentUser { get; } = new User();
        public string CurrentUserHandle { get { return CurrentUser.Handle; } }
        public Profile CurrentUserProfile { get; } = new Profile();
        public Client Client { get; } = new Client();
        public Conversion Convert { get; } = new ConversionClass();
        /// <summary>
        /// Always "" in this stub, whereas Skype reports the version of the running client.
        /// </summary>
        public string Version { get; } = "";
        public bool SilentMode { get; set; }

        /// <summary>A new list on each read, as Skype hands out a new collection.</summary>
        public List<SmsMessage> Smss { get { return new List<SmsMessage>(smss); } }
        public List<Voicemail> Voicemails { get { return new List<Voicemail>(voicemails); } }
        public List<Call> Calls(string Target)
        {
            return calls.FindAll(c => Target == "" || c.PartnerHandle == Target);
        }

        /// <summary>
        /// Protocol and Wait are ignored and success is reported at once, whereas Skype4COM
        /// attaches to a running Skype client and waits for its answer.
        /// </summary>
        public void Attach(int Protocol, bool Wait)
        {
            AttachmentStatus?.Invoke(TAttachmentStatus.apiAttachSuccess);
        }

        public bool Mute
        {
            get { return mute; }
            set { mute = value; muteHandlers?.Invoke(value); }
        }

        /// <summary>Carries out "DELETE SMS &lt;id&gt;"; anything else raises Error.</summary>
        public void SendCommand(Command pCommand)
        {
            string[] words = pCommand.Command.Split(' ');
            if (words.Length != 3 || words[0] != "DELETE" || words[1] != "SMS")
                Error?.Invoke(pCommand, 2, "Unknown command: " + pCommand.Command);
            else if (smss.RemoveAll(s => s.Id.ToString(CultureInfo.InvariantCulture) == words[2]) == 0)
                Error?.Invoke(pCommand, 1, "Invalid SMS id: " + words[2]);
        }

        public void ClearVoicemailHistory()
        {
            voicemails.Clear();
        }

        /// <summary>The stand-in places outgoing calls only, so missed and incoming calls match none.</summary>
        public void ClearCallHistory(string Username, TCallHistory Type)
        {
            if (Type == TCallHistory.chsAllCalls || Type == TCallHistory.chsOutgoingCalls)
                calls.RemoveAll(c => c.Status == TCallStatus.clsFinished && (Username == "ALL" || c.PartnerHandle == Username));
            CallHistory?.Invoke();
        }

        /// <summary>
        /// Unlike a real Skype call, which the client moves through its statuses over time, this
        /// stub raises routing, ringing and in progress before returning, and the call stays in
        /// progress until Finish is called.
        /// </summary>
        public Call PlaceCall(string Target)
        {
            Call call = new Call(this, ++lastId, Target);
            calls.Add(call);
            call.SetStatus(TCallStatus.clsRouting);
            call.SetStatus(TCallStatus.clsRinging);
            call.SetStatus(TCallStatus.clsInProgress);
            return call;
        }

        internal void OnCallStatus(Call pCall)
        {
            CallStatus?.Invoke(pCall, pCall.Status);
            if (pCall.Status == TCallStatus.clsFinished)
                CallHistory?.Invoke();
        }

        public SmsMessage SendSms(string PhoneNumbers, string Body, string ReplyToNumber)
        {
            SmsMessage sms = new SmsMessage(++lastId);
            smss.Add(sms);
            SmsMessageStatusChanged?.Invoke(sms, TSmsMessageStatus.smsMessageStatusSendingToServer);
            SmsMessageStatusChanged?.Invoke(sms, TSmsMessageStatus.smsMessageStatusSentToServer);
            return sms;
        }

        public Voicemail SendVoicemail(string Username)
        {
            Voicemail mail = new Voicemail(++lastId);
            voicemails.Add(mail);
            VoicemailStatus?.Invoke(mail, TVoicemailStatus.vmsRecording);
            VoicemailStatus?.Invoke(mail, TVoicemailStatus.vmsUploaded);
            return mail;
        }

        /// <summary>A friend's status changes.</summary>
        public void ChangeOnlineStatus(User pUser, TOnlineStatus Status)
        {
            pUser.OnlineStatus = Status;
            OnlineStatus?.Invoke(pUser, Status);
        }
    }

    public class User
    {
        public string Handle { get; set; } = "";
        public string FullName { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public TOnlineStatus OnlineStatus { get; set; } = TOnlineStatus.olsOffline;
        public bool IsCallForwardActive { get; set; }
    }

    public interface UserCollection : IEnumerable
    {
        int Count { get; }
        void Add(User pUser);
    }

    public class UserCollectionClass : List<User>, UserCollection { }

    public class Profile
    {
        /// <summary>The balance in hundredths of its currency.</summary>
        public int Balance { get; set; }
        public string BalanceCurrency { get; set; } = "";
        public string BalanceToText
        {
            get { return BalanceCurrency + " " + (Balance / 100m).ToString("0.00", CultureInfo.InvariantCulture); }
        }
    }

    public class Client
    {
        /// <summary>What was asked of the client, in order.</summary>
        public List<string> Requests { get; } = new List<string>();
        public void Minimize() { Requests.Add("Minimize"); }
        public void OpenUserInfoDialog(string Username) { Requests.Add("OpenUserInfoDialog " + Username); }
    }

    public interface Command
    {
        bool Blocking { get; set; }
        int Timeout { get; set; }
        string Command { get; set; }
        string Expected { get; set; }
    }

    public class CommandClass : Command
    {
        public bool Blocking { get; set; }
        public int Timeout { get; set; }
        public string Command { get; set; }
        public string Expected { get; set; }
    }

    public class Call
    {
        private SkypeClass skype;

        internal Call(SkypeClass owner, int id, string target)
        {
            skype = owner;
            Id = id;
            PartnerHandle = target;
        }

        public int Id { get; }
        public string PartnerHandle { get; }
        public TCallStatus Status { get; private set; }

        internal void SetStatus(TCallStatus status)
        {
            Status = status;
            skype.OnCallStatus(this);
        }

        public void Finish()
        {
            SetStatus(TCallStatus.clsFinished);
        }
    }

    public class SmsMessage
    {
        internal SmsMessage(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    public class Voicemail
    {
        internal Voicemail(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    public interface Conversion
    {
        string CallStatusToText(TCallStatus Status);
        string AttachmentStatusToText(TAttachmentStatus Status);
        string VoicemailStatusToText(TVoicemailStatus Status);
        string SmsMessageStatusToText(TSmsMessageStatus Status);
    }

    /// <summary>Texts made from the status names, without their lower-case prefix.</summary>
    public class ConversionClass : Conversion
    {
        public string CallStatusToText(TCallStatus Status) { return ToText(Status); }
        public string AttachmentStatusToText(TAttachmentStatus Status) { return ToText(Status); }
        public string VoicemailStatusToText(TVoicemailStatus Status) { return ToText(Status); }
        public string SmsMessageStatusToText(TSmsMessageStatus Status) { return ToText(Status); }

        /// <summary>
        /// Skype's Convert returns readable status text; this stub only strips the leading
        /// lower-case letters, so clsInProgress gives "InProgress" and smsMessageStatusSentToServer
        /// gives "MessageStatusSentToServer".
        /// </summary>
        private static string ToText(Enum status)
        {
            return status.ToString().TrimStart("abcdefghijklmnopqrstuvwxyz".ToCharArray());
        }
    }
}
