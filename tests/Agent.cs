using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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

        // clicks an enabled control of a window as a user does: its Click event
        public static void Click(object o, string name)
        {
            Control control = Field<Control>(o, name);
            if (!control.Enabled) throw new InvalidOperationException(name + " is disabled");
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }
    }

    // Answers the windows the agent opens while this lives: a message box is noted in Shown and closed with Reply;
    // any other window opened meanwhile is handed to Other at each tick.
    internal class Dialogs : IDisposable
    {
        public readonly List<string> Shown = new List<string>();
        public DialogResult Reply = DialogResult.Yes;
        public Action<Form> Other;
        private readonly HashSet<Form> done = new HashSet<Form>(Application.OpenForms.Cast<Form>());
        private readonly Timer timer = new Timer { Interval = 100 };

        public Dialogs()
        {
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !done.Contains(f)).ToList())
                {
                    if (f.GetType().Name != "MessageBoxForm")
                    {
                        if (Other != null) Other(f);
                        continue;
                    }
                    done.Add(f);
                    Shown.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                    f.DialogResult = Reply;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
