using mcePhone.Utils;
using PamelaLib;
using System;
using System.Runtime.InteropServices;

namespace mcePhone
{
    /// <summary>
    /// Remote control of the Pamela call recorder through Pamela's automation object.
    /// </summary>
    public static class PamRemote
    {
        private static Pamela mobjPamela = null;

        /// <summary>
        /// This function will be used to connect to Pamela.
        /// </summary>
        /// <returns>true if Pamela answered, false otherwise.</returns>
        public static bool Connect()
        {
            try
            {
                mobjPamela = new PamelaClass();
            }
            catch (Exception ex)
            {
                ToolsLib.LogStr("Pamela connect failed: " + ex.Message);
                mobjPamela = null;
            }
            return mobjPamela != null;
        }

        /// <summary>
        /// This function will be used to release Pamela's automation object.
        /// </summary>
        public static void Disconnect()
        {
            if (mobjPamela != null && Marshal.IsComObject(mobjPamela))
                Marshal.ReleaseComObject(mobjPamela);
            mobjPamela = null;
        }

        public static bool Connected
        {
            get { return mobjPamela != null; }
        }

        public static bool Recording
        {
            get { return Connected && mobjPamela.Recording; }
        }

        public static void StartRecord()
        {
            if (Connected)
                mobjPamela.StartRecording();
        }

        public static void StopRecord()
        {
            if (Connected)
                mobjPamela.StopRecording();
        }

        /// <summary>
        /// This function will be used to read a numeric option of Pamela.
        /// </summary>
        /// <param name="name">The option's name, such as "m_numericSettings[OPT_CALL_RECORD_ENABLED]".</param>
        /// <param name="defaultValue">Returned while Pamela is not connected or has no such number.</param>
        public static int GetOption(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetOption(name, ""), out value) ? value : defaultValue;
        }

        /// <summary>
        /// This function will be used to read a text option of Pamela.
        /// </summary>
        /// <param name="name">The option's name, such as "m_callRecordFolder".</param>
        /// <param name="defaultValue">Returned while Pamela is not connected or has no such option.</param>
        public static string GetOption(string name, string defaultValue)
        {
            string value = Connected ? mobjPamela.GetOption(name) : null;
            return value ?? defaultValue;
        }

        /// <summary>
        /// This function will be used to read the days left in Pamela's trial; 0 while not connected.
        /// </summary>
        public static int GetTrialDays()
        {
            return Connected ? mobjPamela.TrialDaysLeft : 0;
        }
    }
}
