// Stand-in for Rebex.TerminalEmulation.Shell: reads a remote command's or shell's output (without escape sequences) line by line or whole, and sends a shell commands.
using System;
using System.Text;

namespace Rebex.TerminalEmulation
{
    public class Shell
    {
        private readonly ShellChannel _channel;
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private readonly VtFilter _filter = new VtFilter();
        private readonly StringBuilder _text = new StringBuilder();
        private readonly byte[] _buffer = new byte[4096];
        private readonly char[] _chars = new char[Encoding.UTF8.GetMaxCharCount(4096)];
        private int _timeout = 60000;
        private string _prompt;

        public Shell(ShellChannel channel)
        {
            _channel = channel;
            if ((channel.Options & ShellChannelOptions.ExtendedData) != 0)
                channel.TreatExtendedDataAsNormal = true;
        }

        /// <summary>
        /// Milliseconds a read waits for more output before it throws a TerminalException; -1 waits without limit.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public int ExitCode
        {
            get { return _channel.ExitCode; }
        }

        /// <summary>
        /// Returns the next line of output without its line end; null once the channel has closed and all was read,
        /// or, when the prompt is known, once only the prompt is left (which is then consumed).
        /// </summary>
        public string ReadLine()
        {
            while (true)
            {
                string text = _text.ToString();
                int end = text.IndexOf('\n');
                int prompt = BeforePrompt();
                if (end >= 0 || prompt > 0)
                {
                    _text.Remove(0, end >= 0 ? end + 1 : prompt);
                    return text.Substring(0, end >= 0 ? end : prompt).TrimEnd('\r');
                }
                if (prompt == 0 || !Receive())
                {
                    _text.Length = 0;
                    return prompt == 0 || text.Length == 0 ? null : text.TrimEnd('\r');
                }
            }
        }

        /// <summary>
        /// Returns all output until the channel closes or, when the prompt is known, up to the next prompt (which is consumed).
        /// </summary>
        public string ReadAll()
        {
            while (BeforePrompt() < 0 && Receive())
            {
            }
            int prompt = BeforePrompt();
            string all = _text.ToString(0, prompt < 0 ? _text.Length : prompt);
            _text.Length = 0;
            return all;
        }

        /// <summary>
        /// Sends a command line; when the prompt is known, the shell prints it again after the command.
        /// </summary>
        public void SendCommand(string command)
        {
            Send(command + "\n");
            if (_prompt != null)
                SendPrompt();
        }

        public void Close()
        {
            _channel.Close();
        }

        /// <summary>
        /// Makes a shell's output recognisable without a terminal's prompt: has a POSIX-like shell send its errors
        /// with its output (in order) and print a marker as its prompt, after this and every later command, and reads
        /// up to the first one (a shell that does not understand it lets the read time out).
        /// </summary>
        protected void DetectKnownShell()
        {
            _prompt = "[" + Guid.NewGuid().ToString("N").Substring(0, 12) + "]$ ";
            Send("exec 2>&1\n");
            SendPrompt();
            ReadAll();
        }

        // the marker is quoted in two parts, so that an echo of the command line does not contain it
        private void SendPrompt()
        {
            Send("printf '%s' '" + _prompt.Substring(0, 6) + "''" + _prompt.Substring(6) + "'\n");
        }

        private void Send(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            for (int sent = 0; sent < bytes.Length; )
                sent += _channel.Send(bytes, sent, bytes.Length - sent);
        }

        // Length of the output before the prompt when the output read so far ends with the known prompt, else -1.
        private int BeforePrompt()
        {
            int start = _text.Length - (_prompt == null ? 0 : _prompt.Length);
            if (_prompt == null || start < 0 || _text.ToString(start, _prompt.Length) != _prompt)
                return -1;
            return start;
        }

        // Waits for more output and appends it, decoded and without escape sequences; false once the channel is closing.
        private bool Receive()
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(_timeout);
            while (true)
            {
                switch (_channel.Poll(100000))
                {
                    case PollResult.Data:
                        int count = _channel.Receive(_buffer, 0, _buffer.Length);
                        _text.Append(_filter.Filter(new string(_chars, 0, _decoder.GetChars(_buffer, 0, count, _chars, 0))));
                        return true;

                    case PollResult.Closing:
                        return false;
                }
                if (_timeout >= 0 && DateTime.UtcNow >= end)
                    throw new TerminalException(TerminalExceptionStatus.Timeout, "No output from the shell within the timeout.");
            }
        }
    }
}
