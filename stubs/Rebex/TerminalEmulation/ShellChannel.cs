// Stand-in for Rebex.TerminalEmulation.ShellChannel, its option/state/poll types, IShellChannelFactory and ShellMode: the channel a shell or terminal talks through.
using System;

namespace Rebex.TerminalEmulation
{
    [Flags]
    public enum ShellChannelOptions
    {
        ExitCodeRequested = 1,
        PseudoTerminalRequested = 2,
        ExtendedData = 4,
    }

    public enum ShellChannelState
    {
        Connected,
        Disconnected,
    }

    /// <summary>
    /// Result of waiting on a channel: nothing came, data can be received, or the channel is closing and nothing is left.
    /// </summary>
    public enum PollResult
    {
        Empty,
        Data,
        Closing,
    }

    public enum ShellMode
    {
        /// <summary>A shell with a pseudo terminal and its own prompt.</summary>
        Prompt,
        /// <summary>A shell without a pseudo terminal whose output is made recognisable by Shell.DetectKnownShell.</summary>
        WellKnownShell,
    }

    /// <summary>
    /// A connection carrying a remote shell's input and output.
    /// </summary>
    public abstract class ShellChannel
    {
        public abstract ShellChannelOptions Options { get; }
        public abstract int Available { get; }
        public abstract bool Connected { get; }
        public abstract int ExitCode { get; }
        public abstract int TerminalWidth { get; }
        public abstract int TerminalHeight { get; }
        public abstract bool TreatExtendedDataAsNormal { get; set; }
        public abstract ShellChannelState GetConnectionState();
        public abstract PollResult Poll(int microSeconds);
        public abstract int Send(byte[] buffer, int offset, int count);
        public abstract int Receive(byte[] buffer, int offset, int count);
        public abstract void SetTerminalSize(int width, int height);
        public abstract void SendBreak(int breakLength);
        public abstract void Close();
    }

    /// <summary>
    /// Opens shell channels for a terminal.
    /// </summary>
    public interface IShellChannelFactory
    {
        ShellChannel CreateShellChannel(TerminalOptions options, int columns, int rows);
    }
}
