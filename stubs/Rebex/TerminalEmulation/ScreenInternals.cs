// Stand-in for the terminal library's internal screen types that TerminalScreen derives from and uses (buffering, buffers, attributes, brush, device-context settings).
using System;
using System.Drawing;
using System.IO;

namespace Rebex.TerminalEmulation
{
    /// <summary>
    /// A terminal screen as VirtualTerminal and TerminalControl use it; TerminalScreen overrides and calls nothing of it
    /// and implements these members with its own public ones.
    /// </summary>
    internal interface ITerminalScreen
    {
        void SetOptions(TerminalOptions options);
        void BeginBuffering(BufferingMode mode);
        void EndBuffering();
        void Write(string text);
        void Draw(Graphics g, TerminalFont font, int x, int y, int width, int height);
        void Capture(Stream output, TerminalCaptureFormat format, TerminalCaptureOptions captureOptions, TerminalFont font, CaptureBuffer buffer);
        void Dispose();
    }

    /// <summary>
    /// Buffering mode of a locked screen; TerminalScreen takes -1 as unlocked and compares levels 1 and 2 by number
    /// (1: cursor drawn at the end, 2 and up: the changed cells found by comparing with the state at locking).
    /// </summary>
    internal enum BufferingMode
    {
        Normal = 0,
        Auto = 3,
    }

    /// <summary>
    /// Screen buffer in use.
    /// </summary>
    internal enum ScreenBufferType
    {
        Normal,
        Alternate,
    }

    /// <summary>
    /// Screen buffer to capture.
    /// </summary>
    internal enum CaptureBuffer
    {
        Buffer,
        BackBuffer,
    }

    /// <summary>
    /// Intensity of written characters.
    /// </summary>
    internal enum TextIntensity
    {
        Normal,
        Bold,
    }

    /// <summary>
    /// Blink mode of written characters (no caller sets one).
    /// </summary>
    internal enum BlinkMode
    {
        None,
    }

    /// <summary>
    /// A solid brush of one palette color.
    /// </summary>
    internal sealed class ColorBrush : IDisposable
    {
        internal readonly SolidBrush Brush;

        public ColorBrush(Color color)
        {
            Brush = new SolidBrush(color);
        }

        public void Dispose()
        {
            Brush.Dispose();
        }
    }

    /// <summary>
    /// Settings of the device context being drawn on (this thread's last one), with GDI's values:
    /// text alignment (TA_RIGHT 2, TA_CENTER 6) and background mode (TRANSPARENT 1, OPAQUE 2).
    /// TerminalFont draws each character by them.
    /// </summary>
    internal static class DeviceContextSettings
    {
        [ThreadStatic] private static IntPtr _hdc;
        [ThreadStatic] private static int _align;
        [ThreadStatic] private static int _mode;

        /// <summary>
        /// Sets the text alignment of a character in its cell.
        /// </summary>
        public static void SetTextAlignment(IntPtr hdc, int align)
        {
            Select(hdc);
            _align = align;
        }

        /// <summary>
        /// Sets the background mode: opaque fills a character's cell before drawing it.
        /// </summary>
        public static void SetBackgroundMode(IntPtr hdc, int mode)
        {
            Select(hdc);
            _mode = mode;
        }

        internal static StringAlignment Alignment(IntPtr hdc)
        {
            int align = hdc == _hdc ? _align & 6 : 0;
            return align == 6 ? StringAlignment.Center : align == 2 ? StringAlignment.Far : StringAlignment.Near;
        }

        internal static bool Opaque(IntPtr hdc)
        {
            return hdc != _hdc || _mode != 1;
        }

        // GDI's defaults for a device context not set up before: left aligned, opaque
        private static void Select(IntPtr hdc)
        {
            if (hdc == _hdc)
                return;
            _hdc = hdc;
            _align = 0;
            _mode = 2;
        }
    }
}
