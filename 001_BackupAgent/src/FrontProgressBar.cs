using System;
using System.Windows.Forms;

namespace BackupAgent
{
	/// <summary>
	/// Summary for Progress and ProgressBar. 
	/// </summary>
	public class FrontProgressBar
	{
		private int progress;
		private int progressCurrent;
		private ProgressBar bar;

		public int Progress
		{
			get { return progress; }
			set { progress = value; }
		}

		public FrontProgressBar(ProgressBar bar)
		{
			this.progress = 0;
			this.bar = bar;
		}

		/// <summary>
		/// Blanks the progress bar and zeroes the progress count
		/// </summary>
		public void BlankProgressBar()
		{
			progressCurrent = 0;
			progress = 0;
			object[] parms = {this, EventArgs.Empty};
			bar.Invoke(new EventHandler(UpdateProgressBarInvoked), parms);
		}

		#region Update the interface

		/// <summary>
		/// Updates the progress bar
		/// </summary>
		private void UpdateProgressBarInvoked(object o, EventArgs e)
		{
			if (progressCurrent > 100 || progressCurrent < 0)
			{
				progressCurrent = 100;
			}
			bar.Value = progressCurrent;
		}

		/// <summary>
		/// Updates the progress bar this process is hosting
		/// </summary>
		public void UpdateProgressBar(int totalPercent, float donePercent)
		{
			progressCurrent = progress + (int)((donePercent / 100d) * totalPercent);
			object[] parms = {this, EventArgs.Empty};
			bar.Invoke(new EventHandler(UpdateProgressBarInvoked), parms);
		}
		#endregion
	}
}
