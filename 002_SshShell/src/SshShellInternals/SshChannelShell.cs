/*
 * Adapts an SSH channel to the Shell base class by wrapping it in an SshShellChannel.
 */
namespace SshShellInternals
{
	internal class SshChannelShell : Rebex.TerminalEmulation.Shell
	{
		internal SshChannelShell(Rebex.Net.Ssh owner, Rebex.Net.SshChannel channel, Rebex.TerminalEmulation.ShellChannelOptions options)
            : base(new SshShellInternals.SshShellChannel(owner, channel, options))
		{
		}

		/// <summary>
		/// Lets Ssh.StartShell run the base class's known-shell detection in WellKnownShell mode.
		/// </summary>
		internal void DetectWellKnownShell()
		{
			this.DetectKnownShell();
		}
	}
}
