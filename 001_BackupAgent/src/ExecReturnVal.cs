/*
 * Bundles an integer exit code with output and error strings. The parameterless constructor starts
 * them at zero and empty text, and ToString puts all three on one line.
 */
using System;

namespace BackupAgent
{
	public class ExecReturnVal
	{
		public int ret;
		public string output;
		public string error;

		public ExecReturnVal()
		{
			ret = 0;
			output = "";
			error = "";
		}

		public ExecReturnVal(int ret, string output, string error)
		{
			this.ret = ret;
			this.output = output;
			this.error = error;
		}

		public override string ToString()
		{
			return "Exit(" + Convert.ToString(ret) + ") Output(" + output + ") Error(" + error + ")";
		}
	}
}
