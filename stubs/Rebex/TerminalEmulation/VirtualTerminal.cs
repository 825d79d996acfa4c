// Stand-in for Rebex.TerminalEmulation.VirtualTerminal: a shell channel's output (without escape sequences) written to a screen (TerminalScreen) read back as text.
using System;
using System.IO;
using System.Text;

namespace Rebex.TerminalEmulation
{
    public class VirtualTerminal : IDisposable
    {
        private readonly int _columns;
        private readonly int _rows;
        private readonly ITerminalScreen _screen;
        private readonly VtFilter _filter = new VtFilter();
        private readonly byte[] _buffer = new byte[4096];
        private TerminalOptions _options = new TerminalOptions();
        private ShellChannel _channel;
        private Decoder _decoder;

        public VirtualTerminal(int columns, int rows)
        {
            if (columns < 1 || columns > 1024)
                throw ExceptionHelper.ArgumentOutOfRange("columns", columns, "Argument is out of range of valid values.");
            if (rows < 1 || rows > 1024)
                throw ExceptionHelper.ArgumentOutOfRange("rows", rows, "Argument is out of range of valid values.");
            _columns = columns;
            _rows = rows;
            _screen = new TerminalScreen(columns, rows);
            _screen.SetOptions(_options);
        }

        public TerminalOptions Options
        {
            get { return _options; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _options = value;
                _screen.SetOptions(value);
            }
        }

        internal ITerminalScreen Screen
        {
            get { return _screen; }
        }

        /// <summary>
        /// Opens the shell channel this terminal shows.
        /// </summary>
        public void Bind(IShellChannelFactory factory)
        {
            _channel = factory.CreateShellChannel(_options, _columns, _rows);
            _decoder = _options.Encoding.GetDecoder();
        }

        public void SendToServer(string text)
        {
            byte[] bytes = _options.Encoding.GetBytes(text);
            for (int sent = 0; sent < bytes.Length; )
                sent += _channel.Send(bytes, sent, bytes.Length - sent);
        }

        /// <summary>
        /// Waits up to the timeout (milliseconds) for output and writes what arrived to the screen.
        /// </summary>
        /// <returns>Data when output was written, Empty when none came, Closing when the channel is closing.</returns>
        public PollResult Process(int timeout)
        {
            PollResult result = _channel.Poll(timeout * 1000);
            if (result != PollResult.Data)
                return result;
            int count = _channel.Receive(_buffer, 0, _buffer.Length);
            char[] chars = new char[_decoder.GetCharCount(_buffer, 0, count)];
            _decoder.GetChars(_buffer, 0, count, chars, 0);
            _screen.BeginBuffering(BufferingMode.Normal);
            try
            {
                _screen.Write(_filter.Filter(new string(chars)));
            }
            finally
            {
                _screen.EndBuffering();
            }
            return result;
        }

        /// <summary>
        /// The screen as text, one line per row.
        /// </summary>
        public string ScreenText
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    _screen.Capture(stream, TerminalCaptureFormat.Text, TerminalCaptureOptions.None, null, CaptureBuffer.Buffer);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        public void Dispose()
        {
            if (_channel != null)
                _channel.Close();
            _screen.Dispose();
        }
    }
}
