using Grabber;
using Microsoft.Win32;
using mcePhone.Utils;
using SKYPE4COMLib;
using System;
using System.Collections;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace mcePhone
{
	/// <summary>
	/// ComSourceInterfaces binds the evt... events to the methods of mcePhoneEvents by name, so
	/// renaming an event breaks the COM client's handler for it.
	/// </summary>
	[Guid("B79E5FFD-99D8-4019-AA12-FCF5E86C8AF3")]
	[ComSourceInterfaces(typeof(mcePhoneEvents))]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class WebLib
	{
		#region import dll stuff

		[DllImport("Kernel32.dll", EntryPoint = "SetEnvironmentVariable")]
		public static extern bool SetEnvironmentVariable(string lpName, string lpValue);

		/// <summary>
		/// Find a window
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		/// <summary>
		/// Start Skype ui hook
		/// </summary>
		[DllImport("SkypeWinHk.dll")]
		private static extern int StartHook(IntPtr HandleofTarget, IntPtr HandleOfApp);

		/// <summary>
		/// Stop Skype ui hook
		/// </summary>
		[DllImport("SkypeWinHk.dll")]
		private static extern int StopHook();

		/// <summary>
		/// Minimize a window
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool CloseWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool LockWindowUpdate(IntPtr hWndLock);

		#endregion

        public event onErrorHandler evtonError;
		public event OnCallStatusChangedHandler evtOnCallStatusChanged;
		public event OnCallHistoryChangedHandler evtOnCallHistoryChanged;
		public event OnOnlineStatusHandler evtOnOnlineStatus;
		public event OnMuteChangedHandler evtOnMuteChanged;
		public event OnStatusMessageHandler evtOnStatusMessage;
		public event OnStatusPercentHandler evtOnStatusPercent;
		public event OnVoiceMailStatusChangedHandler evtOnVoiceMailStatusChanged;
		public event OnSmsMessageStatusChangedHandler evtOnSmsMessageStatusChanged;

        public delegate void onErrorHandler(string ErrorMessage);

        public delegate void OnCallStatusChangedHandler(int callID, int Status);
        public delegate void OnCallHistoryChangedHandler();
        public delegate void OnOnlineStatusHandler(object SkypeUser, int Status);
        public delegate void OnMuteChangedHandler(bool mute);
        public delegate void OnStatusMessageHandler(string status);
        public delegate void OnStatusPercentHandler(int percent);
        public delegate void OnVoiceMailStatusChangedHandler(object SkypeVoiceMail, int Status);
        public delegate void OnSmsMessageStatusChangedHandler(object SmsMessage, int Status);

        private string sAppLicPassword = "<app-license-password>";

        private Conversion mobjSkypeConversion;
        private OleDbConnection mobjSysDataConn;
        private SkypeClass mobjSkype = null;

        public string LastError;
        /// <summary>
        /// These names may not be overwritten by the update response; CheckUpdate compares them
        /// case-insensitively.
        /// </summary>
        private static readonly string[] sLocalSettings = { "InstallDir", "InstalledVersion", "Language", "Debug" };
        private string InstallDir;
        private string _pamExecutable = "";
        private bool _hookRunning = false;

        public WebLib()
        {
            // The trailing backslash lets later paths append file and folder names directly. An
            // empty registry value leaves "\", so those paths resolve against the root of the
            // current drive.
            InstallDir = ReadRegValue("", "InstallDir", "") + "\\";

            mobjSkype = new SkypeClass();
            mobjSkypeConversion = mobjSkype.Convert;

            // Events are subscribed through the event interface, where names such as Mute refer to
            // the events rather than to same-named members of the class.
            _ISkypeEvents_Event skypeEvents = mobjSkype;
            skypeEvents.CallStatus += OnCallStatusChanged;
            skypeEvents.CallHistory += OnCallHistoryChanged;
            skypeEvents.OnlineStatus += OnOnlineStatus;
            skypeEvents.Error += OnError;
            skypeEvents.AttachmentStatus += OnAPIStatusChanged;
            skypeEvents.Mute += OnMuteChanged;
            skypeEvents.VoicemailStatus += OnVoiceMailStatusChanged;
            skypeEvents.SmsMessageStatusChanged += OnSmsMessageStatusChanged;
            // All handlers are attached before Attach, so attachment status changes raised during
            // it already reach OnAPIStatusChanged.
            mobjSkype.Attach(5, true);

            SearchPamela();
        }

        ~WebLib() { }

        #region Pamela

        private void SearchPamela()
        {
            string key = "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Pamela.exe";

            // The empty value name reads the key's default value, which holds the full path of the
            // executable. If the key is missing the result is "", and PamInstalled is then false.
            _pamExecutable = RegistryUtil.ReadFromRegistry(Registry.LocalMachine, key, "", "");
        }

        public bool PamInstalled
        {
            get
            {
                return File.Exists(_pamExecutable);
            }
        }

        public bool PamConnected
        {
            get
            {
                return PamRemote.Connected;
            }
        }

        public bool HookRunning
        {
            get { return _hookRunning; }
        }

        public bool Recording
        {
            get
            {
                return PamRemote.Recording;
            }
        }

        public string PamExe
        {
            get
            {
                return _pamExecutable;
            }
        }

        /// <summary>
        /// Manual recording is assumed unless recording is enabled (1) and the incoming mode is 2;
        /// any other enabled value also counts as manual.
        /// </summary>
        public bool PamRecordIncomingManually
        {
            get
            {
                LogMessage("RecIn Check");
                LogMessage("  EN  = " + PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_ENABLED]",0));
                LogMessage("  IN  = " + PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_IN_MODE]",0));
                LogMessage("  OUT = " + PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_OUT_MODE]",0));


                int enabled = PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_ENABLED]", 0);

                if (enabled == 1)
                {
                    return PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_IN_MODE]", 0) != 2;
                }
                else
                {
                    return true;
                }

            }
        }

        /// <summary>
        /// Same rule as PamRecordIncomingManually, but it checks the outgoing mode.
        /// </summary>
        public bool PamRecordOutgoingManually
        {
            get
            {
                LogMessage("RecOut Check");
                LogMessage("  EN  = " + PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_ENABLED]", 0));
                LogMessage("  IN  = " + PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_IN_MODE]", 0));
                LogMessage("  OUT = " + PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_OUT_MODE]", 0));

                int enabled = PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_ENABLED]", 0);

                if (enabled == 1)
                {
                    return PamRemote.GetOption("m_numericSettings[OPT_CALL_RECORD_OUT_MODE]", 0) != 2;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns "pamela" in its stored casing only when Pamela is actually present; otherwise
        /// Username and TrialDaysLeft use their default branch.
        /// </summary>
        public string Branded
        {
            get
            {
                string sBranded = ReadRegValue("", "Branded", "");

                if (sBranded.ToLower() == "pamela" && PamInstalled)
                    return sBranded;
                else // fallback mode
                    return "";
            }
        }

        public string Username
        {
            get
            {

                string sBranded = Branded.ToLower();

                switch (sBranded)
                {
                    case "pamela":
                        // Order of preference: display name, then full name, then the Skype
                        // handle.
                        if (mobjSkype.CurrentUser.DisplayName != "")
                            return mobjSkype.CurrentUser.DisplayName;
                        else if (mobjSkype.CurrentUser.FullName != "")
                            return mobjSkype.CurrentUser.FullName;
                        else
                            return mobjSkype.CurrentUser.Handle;
                }

                return ReadRegValue("", "Username", "");
            }
        }

        #endregion


        private void onErrorOccured(string ErrorMessage)
        {
            ToolsLib.LogStr("error: " + ErrorMessage);

            // Subscriber exceptions are swallowed here and in every event relay below, so an error
            // in a client handler never propagates back into the Skype event source.
            if (evtonError != null)
            {
                try
                {
                    evtonError(ErrorMessage);
                }
                catch
                { }
            }
        }

		private void onStatusMessage(string message)
		{
			ToolsLib.LogStr("status: " + message);

			if (evtOnStatusMessage != null)
                {
                    try
                    {
                        evtOnStatusMessage(message);
                        // DoEvents lets the new status text paint while the caller carries on with
                        // blocking work. It can also dispatch other queued messages, including
                        // further Skype events, before returning.
                        System.Windows.Forms.Application.DoEvents();
                    }
                catch
                { }
            }
		}

		private void onStatusPercent(int percent)
		{
			if (evtOnStatusPercent != null)     
                {
                    try
                    {
                        evtOnStatusPercent(percent);
                        System.Windows.Forms.Application.DoEvents();
                    }
                catch
                { }
            }
		}

		/// <summary>
		/// This function will be used to read information stored in the registry.
		/// </summary>
		/// <param name="sSection">Optional. The name of the section.</param>
		/// <param name="sName">Required. The name of the value we are trying to read.</param>
		/// <param name="sDefault">Required. The default value if the value does not exist.</param>
		/// <returns>The data we need to retrieve.</returns>
		public string ReadRegValue(string sSection, string sName, string sDefault)
		{
			// An empty sSection reads directly under the product key. For example, section "Foo"
			// and name "Bar" read Bar from SOFTWARE\Galvira\mcePhone\Foo.
			return RegistryUtil.ReadFromRegistry(Registry.LocalMachine, "SOFTWARE\\Galvira\\mcePhone" + (sSection == "" ? "" : "\\" + sSection), sName, sDefault);
		}

		/// <summary>
		/// This function will be used to store information in our registry.
		/// </summary>
		/// <param name="sSection">Optional. The name of the section.</param>
		/// <param name="sName">Required. The name of the value we are trying to store.</param>
		/// <param name="sValue">Required. The value we will be storing.</param>
		public void WriteRegValue(string sSection, string sName, string sValue)
		{
			RegistryUtil.WriteToRegistry(Registry.LocalMachine, "SOFTWARE\\Galvira\\mcePhone" + (sSection == "" ? "" : "\\" + sSection),sName, sValue);
		}

		/// <summary>
		/// This function will be used to connect to the system database.
		/// </summary>
		/// <returns>true if connection is successfully opened, false otherwise.</returns>
		private bool ConnectDB()
		{
			string sDatabaseConnection;
			// The install directory is read from the registry again here, independent of the
			// InstallDir field.
			sDatabaseConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ReadRegValue("", "InstallDir", "") + "\\web\\langdata.mdb";

			mobjSysDataConn = new OleDbConnection(sDatabaseConnection);

			try
			{
				mobjSysDataConn.Open();
			}
			catch (OleDbException oleException)
			{
				// Only the first provider error is kept in the message. ConnectDB never returns
				// false; a failure always throws.
				throw new Exception("Unable to open System Database " + oleException.Errors[0].Message);
			}

			return true;
		}

		/// <summary>
		/// This function will be used to retrieve language define strings.
		/// </summary>
		/// <param name="sNative">The string we would like to translate into our language.</param>
		/// <returns>Our language version of the sNative string</returns>
		public string getTranslation(string sNative)
		{
			string sFieldName;

			// The connection is opened lazily once and then reused. It is opened before the
			// native-language check, so even untranslated use requires the database to open.
			if (mobjSysDataConn == null) ConnectDB();

			// Language2 holds the native text. With that language selected and Debug not set to
			// "1", the text is returned without touching the table.
			sFieldName = "Language" + ReadRegValue("", "Language", "2");
			if ((sFieldName == "Language2") & (ReadRegValue("", "Debug", "0") != "1"))
			{
				return sNative;
			}
			else
			{
				string sReturnValue = sNative;
				try
				{
					string sSQL;
					OleDbCommand oCommand;
					OleDbDataReader oReader;

					// The column name comes from the Language registry value and cannot be passed
					// as a parameter, so that value must be a bare column suffix.
					sSQL = "SELECT " + sFieldName + " FROM resstrings WHERE Language2=?";

					oCommand = new OleDbCommand(sSQL, mobjSysDataConn);
					// OleDb binds "?" placeholders by position; the parameter name is ignored.
					oCommand.Parameters.AddWithValue("?", sNative);
					oReader = oCommand.ExecuteReader();

					if (oReader.Read())
					{
						// An empty translation cell falls back to the native text.
						if (oReader.GetValue(0).ToString() != "") sReturnValue = oReader.GetValue(0).ToString();
						oReader.Close();
					}
					else
					{
						// insert new string in translation table
						oReader.Close();
						// An unknown string is added with only its native column filled, so later
						// lookups find the row and return the native text until a translation is
						// entered.
						sSQL = "INSERT INTO resstrings (Language2) VALUES (?)";
						oCommand = new OleDbCommand(sSQL, mobjSysDataConn);
						oCommand.Parameters.AddWithValue("?", sNative);
						oCommand.ExecuteNonQuery();
					}
				}
				catch (Exception ex)
				{
					// Any database error is logged and the native text is returned.
					ToolsLib.LogStr(ex.Message);
				}
				return sReturnValue;
			}
		}

		/// <summary>
		/// This function will be used to retrieve language define strings.
		/// </summary>
		/// <param name="sNative">The string we would like to translate into our language.</param>
		/// <param name="sPlaceHolder1">Used to replace $1 in the srtings.</param>
		/// <returns>Our language version of the sNative string</returns>
		public string getTranslation1(string sNative, string sPlaceHolder1)
		{
			return getTranslation(sNative).Replace("$1", sPlaceHolder1);
		}

		/// <summary>
		/// This function will be used to retrieve language define strings.
		/// </summary>
		/// <param name="sNative">The string we would like to translate into our language.</param>
		/// <param name="sPlaceHolder1">Used to replace $1 in the srtings.</param>
		/// <param name="sPlaceHolder2">Used to replace $2 in the srtings.</param>
		/// <returns>Our language version of the sNative string</returns>
		public string getTranslation2(string sNative, string sPlaceHolder1, string sPlaceHolder2)
		{
			// $1 is replaced first, so a "$2" inside sPlaceHolder1 is also replaced by
			// sPlaceHolder2.
			return getTranslation(sNative).Replace("$1", sPlaceHolder1).Replace("$2", sPlaceHolder2);
		}

		/// <summary>
		/// This function will be used to get the number of users that have a status of "Online" or "SkypeMe".
		/// </summary>
		/// <returns>Integer indication of the count.</returns>
		public int OnlineContactsCount
		{
			get
			{
				int iCount = 0;
				foreach (User oUser in mobjSkype.Friends)
				{
					if (oUser.OnlineStatus == TOnlineStatus.olsOnline || oUser.OnlineStatus == TOnlineStatus.olsSkypeMe)
						iCount++;
				}
				return iCount;
			}
		}

		/// <summary>
		/// This function will be used to sort user collection.
		/// <remarks>
		///		The User Online Status will be sorted with the following
		///		Value   0 -> olsOnline, olsAway, olsNotAvailable, olsDoNotDisturb, olsSkypeOut
		///				1 -> olsOffline with call forwarding active
		///				2 -> olsOffline
		///				9 -> any other status
		/// </remarks>
		/// </summary>
		/// <param name="colUsers">The collection of users we would like to sort.</param>
		/// <returns>The sorted user collection.</returns>
		public UserCollection SortUserCollection(UserCollection colUsers)
		{
			SortedList oList = new SortedList();
			UserCollection oColReturn;

			oColReturn = new UserCollectionClass();

			foreach (User oUserLoop in colUsers)
			{
				// The key sorts by status group, then by full name, then by handle, e.g. "0 Anna
				// Smith anna.s". SortedList.Add throws on a duplicate key, which needs identical
				// status, name and handle.
				oList.Add(SortStatusValue(oUserLoop) + " " + oUserLoop.FullName + " " + oUserLoop.Handle, oUserLoop);
			}

			foreach (User oUserLoop in oList.Values)
			{
				oColReturn.Add(oUserLoop);
			}

			return oColReturn;
		}

		/// <summary>
		/// This function will be used to get a positional string representation of the user online status
		/// </summary>
		/// <param name="oUser">The xreference to online status string we're interested in.</param>
		/// <returns></returns>
		private string SortStatusValue(User oUser)
		{
			// Each group is a single digit, so comparing the key strings orders the groups
			// numerically.
			switch (oUser.OnlineStatus)
			{
				case TOnlineStatus.olsOffline:
                    if (oUser.IsCallForwardActive)
                        return "1";
                    else
                        return "2";
				case TOnlineStatus.olsOnline:
				case TOnlineStatus.olsAway:
				case TOnlineStatus.olsNotAvailable:
				case TOnlineStatus.olsDoNotDisturb:
                case TOnlineStatus.olsSkypeOut:
					return "0";
				default:
					return "9";
			}

		}

		/// <summary>
		/// This function will be used to convert a DateTime object to its short date string
		/// </summary>
		/// <param name="dtin">The DateTime to convert.</param>
		/// <returns>The short date string version.</returns>
		public string DateTimeToShortDate(DateTime dtin)
		{
			return dtin.ToShortDateString();
		}

		public string DateTimeTolongDate(DateTime dtin)
		{
			return dtin.ToLongDateString();
		}

		public string DateTimeToLongTime(DateTime dtin)
		{
            return dtin.ToLongTimeString();
		}

		public bool IsEmptyDate(DateTime dtin)
		{
			// Midnight on 1 January 1900 serves as the empty-date marker; only that exact value
			// matches.
			if (dtin == new DateTime(1900, 1, 1, 0, 0, 0, 0))
				return true;
			else
				return false;
		}

		/// <summary>
		/// This function will be used to retrive the app status for the days left
		/// </summary>
		public int TrialDaysLeft
		{
			get
			{
				string sBranded = Branded.ToLower();

				switch (sBranded)
				{
					case "pamela":
						return PamRemote.GetTrialDays();
					default:
						return OneWay.AppStatus(sAppLicPassword);
				}
			}
		}

		public Skype SkypeObject
		{
			get
			{
				return mobjSkype;
			}
		}

		public Conversion SkypeConversionObject
		{
			get
			{
				return mobjSkypeConversion;
			}
		}

		/// <summary>
		/// This function will be used to set mce window as the active window.
		/// </summary>
		public void SetMCEFocus()
		{
			try
			{				
				// Skype is minimized first. Media Center is restarted only when this code runs
				// inside ehshell or ehexthost, and any failure is ignored.
				mobjSkype.Client.Minimize();

				ToolsLib.LogStr("SetMCEFocus process: " + Process.GetCurrentProcess().ProcessName);
				if (Process.GetCurrentProcess().ProcessName.ToLower() == "ehshell" ||
					Process.GetCurrentProcess().ProcessName.ToLower() == "ehexthost")
				{
					Process pMCE = new Process();
					pMCE.EnableRaisingEvents = false;
					string sMCE = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\ehShell.exe";
					ToolsLib.LogStr("running MCE: " + sMCE);
					pMCE.StartInfo.FileName = sMCE;
					pMCE.Start();
				}
			}
			catch
			{ }
		}

		public bool OldUserImage(string sUserHandle)
		{
			string strPath;
			strPath = InstallDir + "userimages\\";
			string fileName = strPath + sUserHandle + ".jpg";
			FileInfo fileInfo = new FileInfo(fileName);

			if (!fileInfo.Exists)
				return true;

			// if creation date is older than 1 day -> grab new profile image
			if (fileInfo.CreationTime < DateTime.Now.AddDays(-1))
				return true;

			return false;
		}

		/// <summary>
		/// This function will be used to gather the profile image for the requested userhandle.
		/// </summary>
		/// <param name="sUserHandle">The user handle of the user we're interested in.</param>
		/// <returns>A string indicating the filelocation of the user image.</returns>
		public string GrabUserImage(string sUserHandle)
		{ 
			ToolsLib.LogStr("GrabUserImage: " + sUserHandle);
			string strPath = InstallDir + "userimages\\";

			// The user info dialog has to be open before the grabber can read the profile picture;
			// the 300 ms pause gives it time to appear.
			mobjSkype.Client.OpenUserInfoDialog(sUserHandle);
			DoSleep(300);

			SkypeGrabber grabber = new SkypeGrabber();

			// grab image
			Bitmap bmp = null;
			string sFilename = "";
			int iLoop = 0;
			// The post-increment allows exactly 20 attempts 100 ms apart, about two seconds in
			// all. If no bitmap is found, the method returns "".
			while (bmp == null && iLoop++ < 20)
			{
				bmp = grabber.GetSkypeUserProfileBitmap( mobjSkype.Version );
				DoSleep(100);
			}

			if (bmp != null)
			{
				sFilename = strPath + sUserHandle + ".jpg"; // default
				iLoop = 0;

				// save image
				bmp.Save(sFilename, System.Drawing.Imaging.ImageFormat.Jpeg);
				bmp.Dispose();

				// close skype info window
				while (grabber.UserWindowOpen)
				{
					DoSleep(20);
					grabber.CloseWindows();
				}
			}

			return sFilename;
		}

		/// <summary>
		/// Sleeps in 10 ms steps while pumping messages, so the UI and COM events keep running
		/// during the wait. The wait is rounded up to a multiple of 10: 25 gives three steps, 30
		/// ms. Zero or a negative value returns at once.
		/// </summary>
		private void DoSleep(int MilliSeconds)
		{
			while (MilliSeconds > 0)
			{
				Thread.Sleep(10);
				Application.DoEvents();
				MilliSeconds -= 10;
			}
		}

		/// <summary>
		/// This function will be used to validate the call number.
		/// </summary>
		/// <param name="origNumber">The number we would like to validate or format.</param>
		/// <param name="returnOrigOnError">true if we would like to return the original number on error.</param>
		/// <returns>The formated number he returned by Skype's number parser</returns>
		public string ValidateCallNumber(string origNumber, bool returnOrigOnError)
		{
			char[] allowedChars = { '+', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
			string tempNum = "";

			foreach (char c in origNumber)
				foreach (char ac in allowedChars)
					if (ac == c)
					{
						tempNum += c;
						break;
					}

			if (tempNum.Length < 1)
				if (returnOrigOnError)
					return origNumber;
				else
					return ""; // return empty string

			// Only '+' and digits survive the filter, and then a space is put before the last
			// character. For example "+49 (0)30-1234" is reduced to "+490301234" and passed to the
			// parser as "+49030123 4".
			tempNum = tempNum.Insert(tempNum.Length - 1, " ");

			// parse number
			SPhoneParserLib.PhoneNumberRecognizer parser = new SPhoneParserLib.PhoneNumberRecognizerClass();
			SPhoneParserLib.FoundSkypeNumberCollection coll = parser.Parse(tempNum, "", "", "", false, false);

			// The first match is read as coll[1], so the collection is indexed from 1; any further
			// matches are ignored.
			if (coll.Count > 0)
				return coll[1].NumberToCall;
			else
				if (returnOrigOnError)
					return origNumber;
				else
					return "";
		}

		/// <summary>
		/// This function will be used to format a number using Skype's number parser.
		/// </summary>
		/// <param name="origNumber">The number we would like to format.</param>
		/// <returns>The formated number he returned by Skype's number parser</returns>
		public string FormatPhoneNumber(string origNumber)
		{
			char[] allowedChars = { '+', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
			string tempNum = "";

			foreach (char c in origNumber)
				foreach (char ac in allowedChars)
					if (ac == c)
					{
						tempNum += c;
						break;
					}

			if (tempNum.Length < 1)
				return origNumber;

			tempNum = tempNum.Insert(tempNum.Length - 1, " ");

			// parse number
			SPhoneParserLib.PhoneNumberRecognizer parser = new SPhoneParserLib.PhoneNumberRecognizerClass();
			SPhoneParserLib.FoundSkypeNumberCollection coll = parser.Parse(tempNum, "", "", "", false, false);

			// As in ValidateCallNumber, coll[1] is the first match. Only the display form is
			// returned, and an unparsed number comes back unchanged.
			if (coll.Count > 0)
				return coll[1].NumberToDisplay;
			else
				return origNumber;
		}

		/// <summary>
		/// This function will be used to retrieve the current skypeout balance.
		/// </summary>
		public string SkypeOutBalance
		{
			get
			{
                return mobjSkype.CurrentUserProfile.BalanceToText;
			}
		}

		public string getUserImage(string userhandle)
		{
			string strPath = InstallDir + "userimages\\";

			if (File.Exists(strPath + userhandle + ".jpg"))
				return strPath + userhandle + ".jpg";

			if (File.Exists(strPath + userhandle + ".gif"))
				return strPath + userhandle + ".gif";

			if (File.Exists(strPath + userhandle + ".png"))
				return strPath + userhandle + ".png";

			// return "not available" picture
			if (File.Exists(InstallDir + "web\\images\\unknown.jpg"))
				return InstallDir + "web\\images\\unknown.jpg";

			if (File.Exists(InstallDir + "web\\images\\unknown.gif"))
				return InstallDir + "web\\images\\unknown.gif";

			return null;
		}

        public void LogMessage(string msg)
		{
			ToolsLib.LogStr(msg);
		}

		public void ClearSmsList()
		{
			string commandFormat = "DELETE SMS {0}";
			// A single blocking command object is reused for every message. Each delete waits up
			// to 1000 ms for a reply equal to the command text.
			Command command = new CommandClass();
			command.Blocking = true;
			command.Timeout = 1000;

			foreach (SmsMessage sms in this.mobjSkype.Smss)
			{
				command.Command = string.Format(commandFormat, sms.Id);
				command.Expected = command.Command;
				mobjSkype.SendCommand(command);
			}
		}

		public void ClearHistory(int type)
		{
			// The type is cast directly to TCallHistory, so callers must pass a valid enum value.
			mobjSkype.ClearCallHistory("ALL", (TCallHistory)type);
		}

		public void ClearVoicemails()
		{
			mobjSkype.ClearVoicemailHistory();
		}

		public void SetSkypeSilentMode(bool silentOn)
		{
			mobjSkype.SilentMode = silentOn;
		}

		/// <summary>
		/// This function will be used to check to see if we need to proceed with the update.
		/// </summary>
		/// <param name="bIgnoreLastCheckDate">true if want to ignore the last update check date.</param>
		/// <returns>true if the update should be proceed, false otherwise</returns>
		public bool CheckUpdate(bool bIgnoreLastCheckDate)
		{
			bool bReturnValue = true;
			string sUrl;
			HttpWebRequest httpWReq;
			WebResponse httpWResp = null;
			Stream oStreamResponse;
			XmlTextReader xmlReader;
			string sCurrentName;

			// The server is queried at most once every 14 days unless the caller forces it.
			if (bIgnoreLastCheckDate || ToolsLib.UnpackDate(ReadRegValue("", "LastUpdateCheck", "20050101")) < System.DateTime.Now.AddDays(-14))
			{
				onStatusMessage(getTranslation("Checking for updates..."));
				// The base address goes through the translation table, so a language row can
				// supply its own host. RegNum and UserName are URL-encoded and joined by an
				// unencoded '|'.
				sUrl = getTranslation("http://www.galvira.com") + "/getactversion.php4?" +
					   "prog=mcephone&" +
					   "V=" + ReadRegValue("", "InstalledVersion", "") + "&" + 
					   "r=" + HttpUtility.UrlEncode(ReadRegValue("", "RegNum", "")) + "|" +  HttpUtility.UrlEncode(ReadRegValue("", "UserName", ""));

				try
				{
					httpWReq = (HttpWebRequest)WebRequest.Create(sUrl);
					httpWResp = httpWReq.GetResponse();
					oStreamResponse = httpWResp.GetResponseStream();

					xmlReader = new XmlTextReader(oStreamResponse);

                    // do not resolve external entities
                    xmlReader.XmlResolver = null;

                    xmlReader.WhitespaceHandling = WhitespaceHandling.None;
					xmlReader.MoveToContent();

					sCurrentName = "";

					// A "Name" element must come before its "Val", because each Val is written
					// under the most recent Name. A repeated Name overwrites the earlier value.
					while (xmlReader.Read())
					{
						if (xmlReader.IsStartElement())
						{
							switch (xmlReader.Name)
							{
								case "RegVal":
									break;
								case "Name":
									sCurrentName = xmlReader.ReadString();
									break;
								case "Val":
									// the update server may not change where the library is installed, its version, its language or its debug switch
									if (Array.Exists(sLocalSettings, s => string.Compare(s, sCurrentName, true) == 0))
										break;
									WriteRegValue("", sCurrentName, xmlReader.ReadString());
									break;
								case "ShowMsgBox":
									// Any ShowMsgBox element makes the method return false and
									// leaves its text in LastError for the caller.
									LastError = xmlReader.ReadString();
									bReturnValue = false;
									break;
							}
						} 
					}
				}
				catch (XmlException xmlEx)
				{
					LogMessage(xmlEx.Message);
				}
				catch (WebException webEx)
				{
					LogMessage(webEx.Message);
				}
				finally
				{
					if (httpWResp != null) httpWResp.Close();
				}

				// record the last check date.
				WriteRegValue("", "LastUpdateCheck", ToolsLib.PackDate(DateTime.Now));
			}

			LogMessage("CheckUpdate returns: " + bReturnValue);
			return bReturnValue;
		}

        public bool PamConnect()
        {
            if (!PamInstalled)
            {
                LogMessage("PC: Pam not installed!");
                return false;
            }

            if (PamRemote.Connect())
            {
                LogMessage("Pam connected!");
                return true;
            }

            LogMessage("Pam not connected!");
            return false;
        }

        public void PamDisconnect()
        {
            if(!PamInstalled)
            {
                LogMessage("PDC: Pam not installed!");
                return;
            }

            LogMessage("Disconnecting Pam!");
            PamRemote.Disconnect();
        }

        public int InstalledPamelaVersion()
        {
            // The checks run in this order, so a machine with both the version 2 data folder and
            // the version 1 registry setting reports 2.
            if(Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Pamela"))
            {
                return 2;
            }
            else if(RegistryUtil.ReadFromRegistry(Registry.CurrentUser, "Software\\Pamela\\Settings\\1.0", "m_callRecordFolder", "") != "")
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public PamCallCollection ReadPamCalls(string sRegKey)
        {
            PamCallCollection calls = new PamCallCollection();
            int index = 0;
            PamCall call;

            if(InstalledPamelaVersion() == 1)
            {
                // Version 1 entries are numbered subkeys from 0 upward. Reading stops at the first
                // index without an m_id, so a gap hides every later entry.
                while (RegistryUtil.ReadFromRegistry(Registry.CurrentUser, "Software\\Pamela\\Settings\\1.0\\m_" + sRegKey + "List\\" + index, "m_id", "") != "")
                {
                    call = new PamCall(sRegKey, index);
                    calls.Add(call);
                    index++;
                }
            }
            else
            {
                // Every Pamela version other than 1 takes this path, including 0. With no Pamela
                // data folder the Load below then throws.
                string recordType;

                switch (sRegKey)
                {
                    case "recordCall":
                        recordType = "recordings";
                        break;
                    case "pamcastCall":
                        recordType = "pamcasts";
                        break;
                    case "blogCall":
                        recordType = "blogs";
                        break;
                    case "customRecords":
                        recordType = "customrecordings";
                        break;
                    default:
                        recordType = "calls";
                        break;
                }

                string recordPath = getPamPath(sRegKey);

                XmlDocument recordDoc = new XmlDocument();
                // The list file lives under the Skype handle of the current user, so the result
                // depends on who is signed in to Skype.
                recordDoc.Load(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Pamela\\" + mobjSkype.CurrentUserHandle + "\\" + recordType + ".xml");
                XmlNodeList CallNodes = recordDoc.SelectNodes("//SUBITEM");

                foreach(XmlNode node in CallNodes)
                {
                    call = new PamCall(sRegKey, index, node);
                    call.FullName = Path.Combine(recordPath, call.FileName);
                    calls.Add(call);
                    index++;
                }
            
            }
            return calls;
        }

        public string getPamPath(string sRegKey)
        {
            // DirectoryInfo.ToString returns the path as it was given, so the ".." stays in the
            // text. With m_callRecordFolder = C:\Rec\Calls\ the parent is C:\Rec\Calls\..\ and the
            // Pamcast folder becomes C:\Rec\Calls\..\Pamcast\, a sibling of the record folder.
            // This only works when the stored folder ends in a backslash.
            DirectoryInfo di = new DirectoryInfo(getPamSetting("m_callRecordFolder") + "..\\");
            string parentPath = di.ToString();
            string pamPath = "";

            switch (sRegKey)
            {
                case "recordCall":
                    pamPath = getPamSetting("m_callRecordFolder");
                    break;
                case "pamcastCall":
                    pamPath = parentPath + "Pamcast\\";
                    break;
                case "blogCall":
                    pamPath = parentPath + "Blog\\";
                    break;
                case "customRecords":
                    pamPath = parentPath + "CustomRecord\\";
                    break;
                default:
                    pamPath = getPamSetting("m_voiceMessagePath");
                    break;
            }

            LogMessage("getPamPath(" + sRegKey + ") = " + pamPath);

            return pamPath;
        }

        private string getPamSetting(string key)
        {
            // The installed version is looked up again on every call; version 0 falls through to
            // the empty result.
            if(InstalledPamelaVersion() == 1)
            {
                return RegistryUtil.ReadFromRegistry(Registry.CurrentUser, "Software\\Pamela\\Settings\\1.0", key, "");
            }
            else if(InstalledPamelaVersion() == 2)
            {
               XmlDocument doc = new XmlDocument();
               doc.Load(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Pamela\\settings.xml");
               // The key is placed inside single quotes in the XPath, so it must not contain an
               // apostrophe. An element without a "value" attribute throws.
               XmlNode node = doc.SelectSingleNode("//UNICODE[@name='" + key + "']");
               if(node != null)
                {
                    LogMessage("getPamSetting(" + key + ") = " + node.Attributes["value"].Value);
                    return node.Attributes["value"].Value;
                }
            }

            LogMessage("getPamSetting(" + key + ") = ''");
            return "";
        }


        /// <summary>
        /// Only used for debugging purposes!!!!!
        /// </summary>
        /// <returns>Some option values as text</returns>
        public string TestOptionFuncs()
        {
           string ret = "";
           ret += "(string) m_callRecordFolder = " + PamRemote.GetOption("m_callRecordFolder", "failure") + "\r\n";
           ret += "(int) m_numericSettings[OPT_GENERAL_MESSAGE_CENTER_STATE] = " + PamRemote.GetOption("m_numericSettings[OPT_GENERAL_MESSAGE_CENTER_STATE]", -1) + "\r\n";
           ret += "(string) getPamPath('recordCall') = " + getPamPath("recordCall") + "\r\n";
           return ret;
        }

        public string GetPamOption(string name)
        {
            return PamRemote.GetOption(name, "");
        }

        public void StartPamRecord()
        {
            if (PamInstalled)
            {
                PamRemote.StartRecord();
            }
        }

        public void StopPamRecord()
        {
            if (PamInstalled)
            {
                PamRemote.StopRecord();
            }
        }

        public unsafe bool StartSkypeUIHook()
		{
			int iResult = 0;

			// The hook targets Skype's main window, found by its window class. If the window is
			// missing, _hookRunning is left unchanged.
			IntPtr hFormMain = FindWindow("tSkMainForm.UnicodeClass", null);

			if (hFormMain != IntPtr.Zero)
			{
				iResult = StartHook(hFormMain, IntPtr.Zero);
				// A non-zero result from StartHook means the hook is active.
				_hookRunning = (iResult != 0);

				if (_hookRunning)
				{
					ToolsLib.LogStr("Hook Started");
				}
				else
				{
					ToolsLib.LogStr("Hook Starting Failure 1");
				}
			}
			else
			{
				ToolsLib.LogStr("Hook Starting Failure 2");
			}
			return (iResult != 0);		
		}

		public void StopSkypeUIHook()
		{
			// The flag is cleared before StopHook, whether or not a hook was started.
			_hookRunning = false;
			StopHook();
			ToolsLib.LogStr("Hook Stopped");
		}

		public void RunImageImporter()
		{
			string pathToImageImporter = InstallDir + "mcePhoneImageImporter.exe";
			Process.Start(pathToImageImporter);

			// Only the first ehshell process found is minimized.
			Process[] ehSvr = Process.GetProcessesByName("ehshell");

			if (ehSvr.Length > 0)
			{
				ToolsLib.LogStr("MCE Process found...hiding Window");
				CloseWindow(ehSvr[0].MainWindowHandle);
			}
			else
			{
				ToolsLib.LogStr("MCE Process not found.");
			}
		}

		#region skype events


		/// <summary>
		/// This event handler will be executed whenever the call status of any call has been changed.
		/// </summary>
		/// <param name="pCall">The call object associated with the call.</param>
		/// <param name="Status">The new call status.</param>
		private void OnCallStatusChanged(Call pCall, TCallStatus Status)
		{
			ToolsLib.LogStr("CallStatusChanged " + pCall.Id + ": " + mobjSkypeConversion.CallStatusToText(Status));

			if (evtOnCallStatusChanged != null)
			{
				try
				{
					// Statuses are passed as int so COM clients receive plain numbers rather than
					// Skype enum types.
					evtOnCallStatusChanged(pCall.Id, (int)Status);
				}
				catch
				{ }
			}
        }

		/// <summary>
		/// This event handler gets executed whenever the user's call history has been updated.
		/// </summary>
		private void OnCallHistoryChanged()
		{
			ToolsLib.LogStr("CallHistoryChanged");

			if (evtOnCallHistoryChanged != null)
			{
				try
				{
					evtOnCallHistoryChanged();
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// This event handler gets executed whenever a user has changed their status.
		/// </summary>
		/// <param name="pUser">The user object of the user.</param>
		/// <param name="Status">The new online status.</param>
		private void OnOnlineStatus(User pUser, TOnlineStatus Status)
		{			
			if (evtOnOnlineStatus != null)
			{
				try
				{
					evtOnOnlineStatus(pUser, (int)Status);
				}
				catch
				{ }
			}
		}


		/// <summary>
		/// This event handler gets executed whenever an error has occurred.
		/// </summary>
		/// <param name="pCommand">The command object causing this error.</param>
		/// <param name="Number">The error number.</param>
		/// <param name="Description">The description corresponding to this error.</param>
		private void OnError(Command pCommand, int Number, string Description)
		{
			ToolsLib.LogStr("OnError " + Number + ": " + Description);
			onErrorOccured(Description);
		}

		/// <summary>
		/// This event handler gets executed whenever the API connection status changed.
		/// </summary>
		/// <param name="Status">The new connection status.</param>
		private void OnAPIStatusChanged(TAttachmentStatus Status)
		{			
			ToolsLib.LogStr("APIStatusChanged: " + mobjSkypeConversion.AttachmentStatusToText(Status));
		}

		
		/// <summary>
		/// This event handler gets executed whenever the user's mute option has changed.
		/// </summary>
		/// <param name="mute">true if sound capture was disabled, false if re-enabled.</param>
		private void OnMuteChanged(bool mute)
		{	
			ToolsLib.LogStr("MuteChanged: " + mute);
			if (evtOnMuteChanged != null)
			{
				try
				{
					evtOnMuteChanged(mute);
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// This event handler gets executed whenever the voicemail status has changed.
		/// </summary>
		/// <param name="pMail">The voicemail object representing the voicemail box.</param>
		/// <param name="Status">The new voicemail status.</param>
		private void OnVoiceMailStatusChanged(Voicemail pMail, TVoicemailStatus Status)
		{			
			ToolsLib.LogStr("VoiceMailStatusChanged: " + pMail.Id + " -> " + mobjSkypeConversion.VoicemailStatusToText(Status));
			if (evtOnVoiceMailStatusChanged != null)
			{
				try
				{
					evtOnVoiceMailStatusChanged(pMail, (int)Status);
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// This event handler gets executed whenever an SMS message status has changed.
		/// </summary>
		/// <param name="pMessage">The SMS message object.</param>
		/// <param name="Status">The new SMS message status.</param>
		private void OnSmsMessageStatusChanged(SmsMessage pMessage, TSmsMessageStatus Status)
		{			
			ToolsLib.LogStr("SmsMessageStatusChanged: " + pMessage.Id + " -> " + mobjSkypeConversion.SmsMessageStatusToText(Status));
			if (evtOnSmsMessageStatusChanged != null)
			{
				try
				{
					evtOnSmsMessageStatusChanged(pMessage, (int)Status);
				}
				catch
				{ }
			}
		}

        #endregion
    }
}
