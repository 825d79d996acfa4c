/*
 * Holds the outcome of the most recent run: when it was attempted and when it completed, the last
 * error text, and one display line pair plus file counts for each of seven areas. Count data
 * arrives in two steps: AddPreCountData, then AddPostCountData, which builds the summary text and
 * a colour flag. LastRunLabels must bind the sixteen labels before ToDisplay copies these fields
 * onto them. ToDisplay works from any thread. Off the UI thread it queues one handler per label;
 * on the UI thread it writes the labels directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackupAgent
{
	public class LastRun
	{
		private DateTime lastRunAttempt;
		private DateTime lastRun;
		private string lastError;
		/// <summary>
		/// Each per-area array is indexed 0..6 in step with the seven label pairs, so index i in
		/// every array describes the same area.
		/// </summary>
		private string[] dir = new string[7];
		private string[] dirb = new string[7];
		private int[] filecount = new int[7];
		private int[] excludecount = new int[7];
		private int[] serverfilecount = new int[7];
		/// <summary>
		/// Per-area colour flag: 1 paints the matching summary label red, and any other value
		/// paints it black.
		/// </summary>
		private int[] col = new int[7];
		
		/// <summary>
		/// These stay null until LastRunLabels is called, so ToDisplay would throw a
		/// NullReferenceException if it ran first.
		/// </summary>
		private Label lastRunLabel, lastErrorLabel, ldir1, ldir2, ldir3, ldir4, ldir5, ldir6, ldir7, ldir1b, ldir2b, ldir3b, ldir4b, ldir5b, ldir6b, ldir7b;

		public DateTime LastRunAttempt
		{
			get { return lastRunAttempt; }
            set { lastRunAttempt = value; }
		}

		/// <summary>
		/// A completed run also counts as an attempt, so setting this moves both timestamps
		/// together, while LastRunAttempt can be set on its own for runs that did not finish.
		/// </summary>
		public DateTime LastRunDt
		{
			get { return lastRun; }
			set
			{
				lastRun = value;
				lastRunAttempt = value;
			}
		}

		public string LastError
		{
			get { return lastError; }
			set { lastError = value; }
		}

		public string[] Dir
		{
			get { return dir; }
			set { dir = value; }
		}

		public string[] Dirb
		{
			get { return dirb; }
			set { dirb = value; }
		}

		public int[] Col
		{
			get { return col; }
			set { col = value; }
		}

		public int[] Filecount
		{
			get { return filecount; }
			set { filecount = value; }
		}

		public int[] Excludecount
		{
			get { return excludecount; }
			set { excludecount = value; }
		}

		public int[] Serverfilecount
		{
			get { return serverfilecount; }
			set { serverfilecount = value; }
		}


		/// <summary>
		/// Clears only the three count arrays. The area texts and colour flags keep their values.
		/// </summary>
		public void ZeroCounts()
		{
			for (int i = 0; i < filecount.Length; i++)
			{
				filecount[i] = 0;
			}
			for (int i = 0; i < excludecount.Length; i++)
			{
				excludecount[i] = 0;
			}
			for (int i = 0; i < serverfilecount.Length; i++)
			{
				serverfilecount[i] = 0;
			}
		}

		/// <summary>
		/// Arrays assigned through the setters may be shorter than seven. Array.Resize grows them
		/// and pads new slots with null or 0, so indexes 0..6 used by the display code stay valid.
		/// Longer arrays are left as they are.
		/// </summary>
		public void resizeArrays()
		{
			if (dir.Length < 7)
			{
				Array.Resize(ref dir, 7);
			}
			if (dirb.Length < 7)
			{
				Array.Resize(ref dirb, 7);
			}
			if (filecount.Length < 7)
			{
				Array.Resize(ref filecount, 7);
			}
			if (excludecount.Length < 7)
			{
				Array.Resize(ref excludecount, 7);
			}
			if (serverfilecount.Length < 7)
			{
				Array.Resize(ref serverfilecount, 7);
			}
			if (col.Length < 7)
			{
				Array.Resize(ref col, 7);
			}
		}

		/// <summary>
		/// First half of the per-area count: records how many files were found and how many of
		/// those are excluded, before the server count is known. The index must be 0..6.
		/// </summary>
		public void AddPreCountData(int i, int filesToTake, int filesToExclude)
		{
			filecount[i] = filesToTake;
			excludecount[i] = filesToExclude;
		}

		/// <summary>
		/// Compares the expected backup count with the server's count and flags any mismatch.
		/// Example: 120 found, 20 excluded gives toBackup 100; a server count of 98 sets Col[i] to
		/// 1 (red), while 100 sets it to 0 (black). Needs AddPreCountData for the same index first,
		/// or the stored counts belong to an earlier call.
		/// </summary>
		public void AddPostCountData(int i, int count, string sourceDir)
		{
			serverfilecount[i] = count;
			int toBackup = filecount[i] - excludecount[i];
			if (toBackup != count)
			{
				Col[i] = 1;
			}
			else
			{
				Col[i] = 0;
			}
			dir[i] = sourceDir;
			dirb[i] =
				"Total files in area (" + filecount[i] +
				"), to exclude (" + excludecount[i] +
				"), to backup (" + toBackup + "). Files backed up on server (" +
				serverfilecount[i] + ")";
		}

		public void SetGeneralError(string text)
		{
			lastRunAttempt = DateTime.Now;
			// A null text still stamps the attempt time but clears the error to an empty string
			// instead of adding a timestamp suffix.
			lastError = (text == null) ? "" : text + " at " + DateTime.Now.ToString("dd MMM yyyy HH:mm:ss");
		}

		public void ZeroAreaDisplay()
		{
			for (int i = 0; i < dir.Length; i++)
			{
				// A single space rather than an empty string is written into both texts of each
				// area.
				dir[i] = " ";
				dirb[i] = " ";
			}
		}

		public void AreaDisplay(int i, string area, string text)
		{
			dir[i] = area;
			dirb[i] = text;
		}

		/// <summary>
		/// Stores references to the form's labels. The first seven show area names and the "b"
		/// seven show each area's count summary with its colour.
		/// </summary>
		public void LastRunLabels(Label dir1, Label dir2, Label dir3, Label dir4, Label dir5, Label dir6, Label dir7, Label dir1b, Label dir2b, Label dir3b, Label dir4b, Label dir5b, Label dir6b, Label dir7b, Label lastRunLabel, Label lastErrorLabel)
		{
			this.lastRunLabel = lastRunLabel;
			this.lastErrorLabel = lastErrorLabel;
			ldir1 = dir1;
			ldir2 = dir2;
			ldir3 = dir3;
			ldir4 = dir4;
			ldir5 = dir5;
			ldir6 = dir6;
			ldir7 = dir7;
			ldir1b = dir1b;
			ldir2b = dir2b;
			ldir3b = dir3b;
			ldir4b = dir4b;
			ldir5b = dir5b;
			ldir6b = dir6b;
			ldir7b = dir7b;
		}

		private void UpdateLastrun(object o, EventArgs e)
		{
			// An unset DateTime field holds DateTime.MinValue, so this value means no completed
			// run has been recorded.
			if (lastRun.Equals(DateTime.MinValue))
			{
				lastRunLabel.Text = "Process has never sucessfully run to completion";
			}
			else
			{
				lastRunLabel.Text = "Last run at " + lastRun.ToString("dd MMM yyyy HH:mm:ss");
			}
		}

		private void UpdateLasterror(object o, EventArgs e)
		{
			lastErrorLabel.Text = lastError;
		}

		private void UpdateDir1(object o, EventArgs e)
		{
			ldir1.Text = this.dir[0];
		}
		private void UpdateDir2(object o, EventArgs e)
		{
			ldir2.Text = this.dir[1];
		}
		private void UpdateDir3(object o, EventArgs e)
		{
			ldir3.Text = this.dir[2];
		}
		private void UpdateDir4(object o, EventArgs e)
		{
			ldir4.Text = this.dir[3];
		}
		private void UpdateDir5(object o, EventArgs e)
		{
			ldir5.Text = this.dir[4];
		}
		private void UpdateDir6(object o, EventArgs e)
		{
			ldir6.Text = this.dir[5];
		}
		private void UpdateDir7(object o, EventArgs e)
		{
			ldir7.Text = this.dir[6];
		}

		/// <summary>
		/// The seven "b" handlers share one pattern: copy the summary text at their index and
		/// choose red or black from col at the same index.
		/// </summary>
		private void UpdateDir1b(object o, EventArgs e)
		{
			ldir1b.Text = this.dirb[0];
			if (col[0] == 1)
			{
				ldir1b.ForeColor = Color.Red;
			}
			else
			{
				ldir1b.ForeColor = Color.Black;
			}
		}
		private void UpdateDir2b(object o, EventArgs e)
		{
			ldir2b.Text = this.dirb[1];
			if (col[1] == 1)
			{
				ldir2b.ForeColor = Color.Red;
			}
			else
			{
				ldir2b.ForeColor = Color.Black;
			}
		}
		private void UpdateDir3b(object o, EventArgs e)
		{
			ldir3b.Text = this.dirb[2];
			if (col[2] == 1)
			{
				ldir3b.ForeColor = Color.Red;
			}
			else
			{
				ldir3b.ForeColor = Color.Black;
			}
		}
		private void UpdateDir4b(object o, EventArgs e)
		{
			ldir4b.Text = this.dirb[3];
			if (col[3] == 1)
			{
				ldir4b.ForeColor = Color.Red;
			}
			else
			{
				ldir4b.ForeColor = Color.Black;
			}
		}
		private void UpdateDir5b(object o, EventArgs e)
		{
			ldir5b.Text = this.dirb[4];
			if (col[4] == 1)
			{
				ldir5b.ForeColor = Color.Red;
			}
			else
			{
				ldir5b.ForeColor = Color.Black;
			}
		}
		private void UpdateDir6b(object o, EventArgs e)
		{
			ldir6b.Text = this.dirb[5];
			if (col[5] == 1)
			{
				ldir6b.ForeColor = Color.Red;
			}
			else
			{
				ldir6b.ForeColor = Color.Black;
			}
		}
		private void UpdateDir7b(object o, EventArgs e)
		{
			ldir7b.Text = this.dirb[6];
			if (col[6] == 1)
			{
				ldir7b.ForeColor = Color.Red;
			}
			else
			{
				ldir7b.ForeColor = Color.Black;
			}
		}

		/// <summary>
		/// Pushes the current field values to the bound labels. Only lastRunLabel is checked for
		/// InvokeRequired, on the basis that all sixteen labels belong to the same UI thread.
		/// </summary>
		public void ToDisplay()
		{
			if (lastRunLabel.InvokeRequired)
			{
				object[] parms = {this, EventArgs.Empty};
				// BeginInvoke returns at once, so each handler reads the fields when it runs on
				// the UI thread, not at this call. Changes made in between will appear on screen.
				lastRunLabel.BeginInvoke(new EventHandler(UpdateLastrun), parms);
				lastErrorLabel.BeginInvoke(new EventHandler(UpdateLasterror), parms);
				ldir1.BeginInvoke(new EventHandler(UpdateDir1), parms);
				ldir2.BeginInvoke(new EventHandler(UpdateDir2), parms);
				ldir3.BeginInvoke(new EventHandler(UpdateDir3), parms);
				ldir4.BeginInvoke(new EventHandler(UpdateDir4), parms);
				ldir5.BeginInvoke(new EventHandler(UpdateDir5), parms);
				ldir6.BeginInvoke(new EventHandler(UpdateDir6), parms);
				ldir7.BeginInvoke(new EventHandler(UpdateDir7), parms);
				ldir1b.BeginInvoke(new EventHandler(UpdateDir1b), parms);
				ldir2b.BeginInvoke(new EventHandler(UpdateDir2b), parms);
				ldir3b.BeginInvoke(new EventHandler(UpdateDir3b), parms);
				ldir4b.BeginInvoke(new EventHandler(UpdateDir4b), parms);
				ldir5b.BeginInvoke(new EventHandler(UpdateDir5b), parms);
				ldir6b.BeginInvoke(new EventHandler(UpdateDir6b), parms);
				ldir7b.BeginInvoke(new EventHandler(UpdateDir7b), parms);
			}
			else
			{
				// Same text as UpdateLastrun, repeated here because the direct path does not go
				// through the handlers.
				if (lastRun.Equals(DateTime.MinValue))
				{
					lastRunLabel.Text = "Process has never sucessfully run to completion";
				}
				else
				{
					lastRunLabel.Text = "Last run at " + lastRun.ToString("dd MMM yyyy HH:mm:ss");
				}

				lastErrorLabel.Text = lastError;
				ldir1.Text = this.dir[0];
				ldir2.Text = this.dir[1];
				ldir3.Text = this.dir[2];
				ldir4.Text = this.dir[3];
				ldir5.Text = this.dir[4];
				ldir6.Text = this.dir[5];
				ldir7.Text = this.dir[6];
				ldir1b.Text = this.dirb[0];
				ldir2b.Text = this.dirb[1];
				ldir3b.Text = this.dirb[2];
				ldir4b.Text = this.dirb[3];
				ldir5b.Text = this.dirb[4];
				ldir6b.Text = this.dirb[5];
				ldir7b.Text = this.dirb[6];

				// An empty colour array is replaced by seven zeros, so every summary label below
				// shows black.
				if (col.Length == 0)
				{
					col = new int[7];
				}
				if (col[0] == 1)
				{
					ldir1b.ForeColor = Color.Red;
				}
				else
				{
					ldir1b.ForeColor = Color.Black;
				}
				if (col[1] == 1)
				{
					ldir2b.ForeColor = Color.Red;
				}
				else
				{
					ldir2b.ForeColor = Color.Black;
				}
				if (col[2] == 1)
				{
					ldir3b.ForeColor = Color.Red;
				}
				else
				{
					ldir3b.ForeColor = Color.Black;
				}
				if (col[3] == 1)
				{
					ldir4b.ForeColor = Color.Red;
				}
				else
				{
					ldir4b.ForeColor = Color.Black;
				}
				if (col[4] == 1)
				{
					ldir5b.ForeColor = Color.Red;
				}
				else
				{
					ldir5b.ForeColor = Color.Black;
				}
				if (col[5] == 1)
				{
					ldir6b.ForeColor = Color.Red;
				}
				else
				{
					ldir6b.ForeColor = Color.Black;
				}
				if (col[6] == 1)
				{
					ldir7b.ForeColor = Color.Red;
				}
				else
				{
					ldir7b.ForeColor = Color.Black;
				}
			}
		}
	}

}
