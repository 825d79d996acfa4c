/*
 * Checks what the window does at start with and without a settings file. A first run opens it on
 * the Connections tab in a normal window, while a saved file fills the fields and starts it
 * minimised.
 */
using System.Windows.Forms;
using Xunit;

namespace BackupAgent.Tests
{
    public class AgentStartTests
    {
        [Fact]
        public void TheFirstRunOpensTheWindowOnTheConnectionsTab()
        {
            // With no settings file the start counts as a first run.
            Agent.ClearSettings();
            using (mainForm form = Agent.Start())
            {
                Assert.True(Util.firstEverRun);
                Assert.Equal("tabSettings", Agent.Field<TabControl>(form, "tabControl1").SelectedTab.Name);
                Assert.Equal(FormWindowState.Normal, form.WindowState);
            }
        }

        /// <summary>
        /// The start reads each saved field into its box, showing Frequency 90 as the text "90",
        /// and starts minimised to the tray.
        /// </summary>
        [Fact]
        public void ASavedSettingsFileIsReadBackIntoTheFieldsAndTheWindowStartsInTheTray()
        {
            Settings s = new Settings();
            s.FtpServerPrimary = "backup.example.test";
            s.FtpUser = "someone";
            s.AgentId = "AGENT7";
            s.SourceDir = new[] { "/home/someone/Documents", "", "", "", "", "", "" };
            s.Frequency = 90;
            // One default FileTypesSelection for each of Util.numDirs folder slots, so no slot is
            // null.
            s.FileTypes = new FileTypesSelection[Util.numDirs];
            for (int i = 0; i < s.FileTypes.Length; i++) s.FileTypes[i] = new FileTypesSelection();
            Agent.SaveSettings(s);
            using (mainForm form = Agent.Start())
            {
                Assert.False(Util.firstEverRun);
                Assert.Equal("backup.example.test", Agent.Field<TextBox>(form, "textBoxServer").Text);
                Assert.Equal("someone", Agent.Field<TextBox>(form, "textBoxUser").Text);
                Assert.Equal("AGENT7", Agent.Field<TextBox>(form, "textBoxAgentID").Text);
                Assert.Equal("/home/someone/Documents", Agent.Field<TextBox>(form, "textBoxDir1").Text);
                Assert.Equal("90", Agent.Field<TextBox>(form, "textBoxFrequency").Text);
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
            }
        }
    }
}
