/*
 * Writes timestamped messages to a log file, a ListBox, or both, and animates a dot counter on a
 * progress label. Each message first checks a shared stop label: while it reads "STOP", messages
 * starting with "ERROR" are dropped. Work that starts off the UI thread is marshalled with
 * synchronous Invoke calls. The message text is parked in instance fields for the UI handler to
 * read. The log file path and stop label are static, so every instance shares them.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
// ReSharper disable InconsistentNaming

namespace BackupAgent
{	// ReSharper disable once InconsistentNaming
	public class Logger
	{
		private ListBox listBox;
		private Label lbProgress;
		private string tmpTime, tmpText;
		/// <summary>
		/// Filled by ReadStopFlag just before each message is filtered, so it reflects the stop
		/// label at the time of logging.
		/// </summary>
		private string stopFlag;

		/// <summary>
		/// Must be assigned before any LogIt call, because ReadStopFlag reads it on every message.
		/// </summary>
		public static Label labelStop;
		public static string logFile;

		public Logger(ListBox listBox, Label lblProgress)
		{
			this.listBox = listBox;
			this.lbProgress = lblProgress;
		}

		private void UpdateUI(object o, EventArgs e)
		{
			listBox.Items.Add(tmpTime + "   " + tmpText);
		}

		private void UpdateDot(object o, EventArgs e)
		{
			lbProgress.Text += ".";
			if (lbProgress.Text.Length > 5)
			{
				lbProgress.Text = "";
			}
		}

		public enum LogOutput
		{
			LogOnly,
			ScreenOnly,
			Both
		}

		private void ReadStopFlagInvoked(object o, EventArgs e)
		{
			stopFlag = labelStop.Text;
		}

		/// <summary>
		/// Invoke blocks until the UI thread has copied the label text, so stopFlag is set before
		/// LogItWrite tests it.
		/// </summary>
		private void ReadStopFlag()
		{
			if (labelStop.InvokeRequired)
			{
				object[] parms = {this, EventArgs.Empty};
				labelStop.Invoke(new EventHandler(ReadStopFlagInvoked), parms);
			}
			else
			{
				stopFlag = labelStop.Text;
			}
		}

		#region Logging
		// ReSharper disable once InconsistentNaming
		public void LogIt(string logText)
		{
			LogItWrite(logText, LogOutput.Both);
		}

		// ReSharper disable once InconsistentNaming
		public void LogIt(string logText, LogOutput lo)
		{
			LogItWrite(logText, lo);
		}

		// ReSharper disable once InconsistentNaming
		public void LogDot()
		{
			// Cycles through zero to five dots. The sixth appended dot makes the length 6, which
			// exceeds 5 and resets the label to empty.
			if (lbProgress.InvokeRequired)
			{
				object[] parms = {this, EventArgs.Empty};
				lbProgress.Invoke(new EventHandler(UpdateDot), parms);
			}
			else
			{
				lbProgress.Text = lbProgress.Text + ".";
				if (lbProgress.Text.Length > 5)
				{
					lbProgress.Text = "";
				}
			}
		}

		private void LogItWrite(string logText, LogOutput lo)
		{
			// The locals below shadow the fields of the same name. The fields are written only on
			// the marshalled path, where UpdateUI needs them.
			ReadStopFlag();

			// Don't log this error when system is going down, as it is to be notified in file
			if (stopFlag == "STOP" && logText.StartsWith("ERROR", StringComparison.Ordinal))
			{
				// Ordinal StartsWith makes this a case-sensitive prefix match, so "Error" or
				// "error" messages are still logged.
				return;
			}

			string tmpTime = DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss");
			// Two spellings of one word are swapped for a fixed substitute. Then carriage returns
			// and form feeds become spaces so each message stays on one line; newlines are not
			// touched.
			string tmpText = Regex.Replace(logText, "rsync", "BackupSystemsDelta");
			tmpText = Regex.Replace(tmpText, "Rsync", "BackupSystemsDelta");

			// Get rid of return
			tmpText = Regex.Replace(tmpText, "[\r\f]", " ");

			if (lo == LogOutput.Both || lo == LogOutput.LogOnly)
			{
				Util.LogFileOnly(logFile, tmpTime + "   " + tmpText);
				// LogOnly stops after the file write unless Util.fullLog is set, in which case the
				// message also reaches the screen. ScreenOnly skips the file entirely.
				if (lo == LogOutput.LogOnly && !Util.fullLog)
				{
					return;
				}
			}
			// The 400-character cut applies only to the ListBox copy. The file line above already
			// holds the full text.
			if (tmpText.Length > 400)
			{
				tmpText = tmpText.Substring(0, 400);
			}

			if (listBox.InvokeRequired)
			{
				// The lock keeps another thread from overwriting the shared fields before the
				// synchronous Invoke has let UpdateUI read them.
				lock (this)
				{
					this.tmpTime = tmpTime;
					this.tmpText = tmpText;
					object[] parms = {this, EventArgs.Empty};
					listBox.Invoke(new EventHandler(UpdateUI), parms);
				}
			}
			else
			{
				listBox.Items.Add(tmpTime + "   " + tmpText);
			}
		}

		private void ClearUI(object o, EventArgs e)
		{
			listBox.Items.Clear();
		}

		// ReSharper disable once InconsistentNaming
		public void Clear()
		{
			if (listBox.InvokeRequired)
			{
				object[] parms = {this, EventArgs.Empty};
				listBox.Invoke(new EventHandler(ClearUI), parms);
			}
			else
			{
				listBox.Items.Clear();
			}
		}

		// ReSharper disable once InconsistentNaming
		public void LogLine()
		{
			// Writes a timestamp with no message to the file, and a row of blanks to the ListBox,
			// as a separator.
			string tmpTime = DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss");
			Util.LogFileOnly(logFile, tmpTime + "   ");
			this.tmpTime = "                     ";
			this.tmpText = "   ";
			if (listBox.InvokeRequired)
			{
				object[] parms = {this, EventArgs.Empty};
				listBox.Invoke(new EventHandler(UpdateUI), parms);
			}
			else
			{
				listBox.Items.Add(this.tmpTime + "   " + this.tmpText);
			}
		}

		#endregion

	}
}
