// Stand-in (plain) for Rebex.TerminalEmulation.TerminalControl: a control showing a shell channel's output, without escape sequences, on the screen TerminalScreen, and sending typed keys to it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rebex.TerminalEmulation
{
    public class TerminalControl : Control
    {
        private readonly TerminalFont _font = new TerminalFont(new Font(FontFamily.GenericMonospace, 10f));
        private readonly Timer _timer = new Timer();
        private TerminalOptions _options = new TerminalOptions();
        private VirtualTerminal _terminal;

        public TerminalControl()
        {
            BackColor = Color.Black;
            _timer.Interval = 50;
            _timer.Tick += OnTimerTick;
        }

        public TerminalOptions Options
        {
            get { return _options; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _options = value;
            }
        }

        /// <summary>
        /// Opens a shell channel of the control's size in characters and shows it.
        /// </summary>
        public void Bind(IShellChannelFactory factory)
        {
            Unbind();
            VirtualTerminal terminal = new VirtualTerminal(Math.Max(ClientSize.Width / _font.Width, 1), Math.Max(ClientSize.Height / _font.Height, 1));
            terminal.Options = _options;
            terminal.Bind(factory);
            _terminal = terminal;
            _timer.Start();
            Invalidate();
        }

        /// <summary>
        /// Closes the shown shell channel.
        /// </summary>
        public void Unbind()
        {
            _timer.Stop();
            if (_terminal == null)
                return;
            _terminal.Dispose();
            _terminal = null;
            Invalidate();
        }

        /// <summary>
        /// Called when the shown channel has closed: closes it on this side.
        /// </summary>
        protected virtual void OnDisconnected(EventArgs e)
        {
            Unbind();
        }

        // polls the channel on the UI thread (a Windows Forms timer), so the screen is written and drawn there;
        // takes at most 64 chunks a tick, so that endless output leaves the window responsive
        private void OnTimerTick(object sender, EventArgs e)
        {
            PollResult result = PollResult.Empty;
            for (int i = 0; i < 64 && (result = _terminal.Process(0)) == PollResult.Data; i++)
                Invalidate();
            if (result == PollResult.Closing)
                OnDisconnected(EventArgs.Empty);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (_terminal == null)
                return;
            _terminal.SendToServer(e.KeyChar == '\r' ? _options.GetNewLineSequence() : e.KeyChar.ToString());
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_terminal != null)
                _terminal.Screen.Draw(e.Graphics, _font, 0, 0, ClientSize.Width / _font.Width + 1, ClientSize.Height / _font.Height + 1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Unbind();
                _timer.Dispose();
                _font.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
