// Stand-in for Pamela's automation object (the type library of the Pamela call recorder). Its options
// come from Pamela's own settings file, ApplicationData\Pamela\settings.xml; its recording state is
// held in memory; its trial has 0 days left unless a test's own call sets TrialDays.
using System;
using System.IO;
using System.Xml;

namespace PamelaLib
{
    public interface Pamela
    {
        bool Recording { get; }
        void StartRecording();
        void StopRecording();
        /// <summary>The option's value, or null where Pamela has no such option.</summary>
        string GetOption(string name);
        int TrialDaysLeft { get; }
    }

    public class PamelaClass : Pamela
    {
        /// <summary>What TrialDaysLeft reports: 0 unless a test's own call sets it.</summary>
        public static int TrialDays = 0;

        private static bool recording = false;

        public bool Recording { get { return recording; } }
        public void StartRecording() { recording = true; }
        public void StopRecording() { recording = false; }
        public int TrialDaysLeft { get { return TrialDays; } }

        public string GetOption(string name)
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pamela", "settings.xml");
            if (!File.Exists(file))
                return null;

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement option in doc.SelectNodes("//*[@name]"))
            {
                if (option.GetAttribute("name") == name)
                    return option.GetAttribute("value");
            }
            return null;
        }
    }
}
