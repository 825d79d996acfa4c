// Stand-in for the option enums of Rebex.TerminalEmulation that TerminalOptions, TerminalScreen and SshShellChannel use (members those callers name; each first member is the default).
using System;

namespace Rebex.TerminalEmulation
{
    public enum TerminalType
    {
        Ansi,
    }

    public enum AutoWrapMode
    {
        Off,
        On,
        Dos,
    }

    public enum NewLineSequence
    {
        CR,
        CRLF,
    }

    public enum BackspaceSequence
    {
        Backspace,
    }

    public enum CursorKeyMode
    {
        Normal,
        Application,
    }

    public enum HomeEndKeysMode
    {
        Standard,
        Rxvt,
    }

    public enum FunctionKeysMode
    {
        CommonExtended,
        VT52,
    }

    public enum ColorScheme
    {
        Color,
        Terminal,
        Custom,
    }

    /// <summary>
    /// Index of a color in the custom scheme, as TerminalOptions.GetConsoleColors reads it (index 3 is read by no caller).
    /// </summary>
    public enum SchemeColorName
    {
        Background = 0,
        Foreground = 1,
        Bold = 2,
        Italic = 4,
        Underline = 5,
        DoubleUnderline = 6,
    }

    public enum BreakSequence
    {
        Default,
        None,
        CtrlC,
        CtrlX,
        CtrlZ,
    }

    public enum ConsoleUnderline
    {
        None,
        Single,
        Double,
    }

    public enum TextSelectionMode
    {
        Linear,
        Block,
    }

    public enum TerminalCaptureFormat
    {
        Text,
        Html,
        Ansi,
        Gif,
        Png,
        Bmp,
        Jpeg,
        Tiff,
    }

    [Flags]
    public enum TerminalCaptureOptions
    {
        None = 0,
        DoNotHideCursor = 1,
        SaveHistory = 2,
        SaveTerminalResolution = 4,
    }

    /// <summary>
    /// Terminal modes kept by TerminalOptions.
    /// </summary>
    [Flags]
    internal enum VT_MODE
    {
        AutoWrap = 1,
        DosWrap = 2,
        CursorKeyApplication = 4,
        VT52 = 8,
    }
}
