/*
 * Declares a COM dispatch event interface for notifications about errors, call, online, voicemail
 * and SMS status, status text and percent progress, mute changes and call history; COM clients
 * match each handler by its fixed dispatch ID.
 */
using System;
using System.Runtime.InteropServices;


namespace mcePhone
{
    /// <summary>
    /// COM identifies this event interface by this GUID.
    /// </summary>
    [Guid("A2803872-E934-4d5c-81A3-3CEB89288E2E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface mcePhoneEvents
    {
        /// <summary>
        /// Dispatch calls are routed by these IDs, not by method names, so each ID must stay as
        /// written; the numbering has gaps.
        /// </summary>
        [DispId(1610743808)]
        void evtonError(string ErrorMessage);
        [DispId(1610743809)]
        void evtOnCallStatusChanged(int callID, int Status);
        [DispId(1610743812)]
        void evtOnOnlineStatus(object SkypeUser, int Status);
        [DispId(1610743813)]
        void evtOnVoiceMailStatusChanged(object SkypeVoiceMail, int Status);
        [DispId(1610743814)]
        void evtOnStatusMessage(string status);
        [DispId(1610743815)]
        void evtOnStatusPercent(int percent);
        [DispId(1610743816)]
        void evtOnMuteChanged(bool mute);
        [DispId(1610743817)]
        void evtOnCallHistoryChanged();
        [DispId(1610743825)]
        void evtOnSmsMessageStatusChanged(object SMSMessage, int Status);
    }
}
