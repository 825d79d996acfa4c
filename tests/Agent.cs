using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace BackupAgent.Tests
{
    // Starts the agent's window as Program.Main does, where it keeps its files on this host.
    internal static class Agent
    {
        public const string Dir = "/usr/share/ValroVia";
        public static readonly string SettingsFile = Dir + "/ValroViaAgent.conf";

        // removes the saved configuration, so the next start is a first run
        public static void ClearSettings()
        {
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(Dir, "ValroViaAgent.conf*")) File.Delete(f);
        }

        public static void SaveSettings(Settings s)
        {
            ClearSettings();
            using (StreamWriter w = new StreamWriter(SettingsFile)) new XmlSerializer(typeof(Settings)).Serialize(w, s);
        }

        public static Settings LoadSettings()
        {
            using (StreamReader r = new StreamReader(SettingsFile)) return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(r);
        }

        public static mainForm Start()
        {
            return new mainForm();
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }
    }
}
