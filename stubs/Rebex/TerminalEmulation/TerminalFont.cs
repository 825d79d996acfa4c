// Stand-in for Rebex.TerminalEmulation.TerminalFont: a fixed-pitch font that draws a terminal screen's character cells through System.Drawing.
using System;
using System.Drawing;

namespace Rebex.TerminalEmulation
{
    public sealed class TerminalFont : IDisposable
    {
        private readonly Font _font;
        private readonly int _width;
        private readonly int _height;
        private Font[] _styles;

        public TerminalFont(Font font)
        {
            _font = font;
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                _width = (int)Math.Ceiling(g.MeasureString("WWWWWWWWWW", font, PointF.Empty, StringFormat.GenericTypographic).Width / 10);
            }
            _height = font.Height;
        }

        /// <summary>
        /// Width of a character cell in pixels.
        /// </summary>
        public int Width
        {
            get { return _width; }
        }

        /// <summary>
        /// Height of a character cell in pixels.
        /// </summary>
        public int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Prepares the font for drawing: creates its bold, italic and underlined forms.
        /// </summary>
        internal void PrepareStyles()
        {
            if (_styles != null)
                return;
            _styles = new Font[8];
            for (int i = 0; i < _styles.Length; i++)
                _styles[i] = new Font(_font, (FontStyle)i);
        }

        /// <summary>
        /// Fills a span of cells on the device context with a brush.
        /// </summary>
        internal void FillCells(IntPtr hdc, int x, int y, int count, ColorBrush brush)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                g.FillRectangle(brush.Brush, x, y, count * _width, _height);
            }
        }

        /// <summary>
        /// Draws a character in its cell on the device context, aligned and filled as DeviceContextSettings set the device context.
        /// </summary>
        internal void DrawCharacter(IntPtr hdc, char ch, int x, int y, FontStyle style, ColorBrush fore, ColorBrush back)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                RectangleF cell = new RectangleF(x, y, _width, _height);
                if (DeviceContextSettings.Opaque(hdc))
                    g.FillRectangle(back.Brush, cell);
                format.Alignment = DeviceContextSettings.Alignment(hdc);
                format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                g.DrawString(ch.ToString(), _styles[(int)style & 7], fore.Brush, cell, format);
            }
        }

        public void Dispose()
        {
            if (_styles != null)
            {
                foreach (Font font in _styles)
                    font.Dispose();
            }
        }
    }
}
