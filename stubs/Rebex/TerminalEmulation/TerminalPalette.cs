// Stand-in for Rebex.TerminalEmulation.TerminalPalette: the 16 colors a terminal screen draws with, in ANSI order.
using System.Drawing;

namespace Rebex.TerminalEmulation
{
    public sealed class TerminalPalette
    {
        /// <summary>
        /// The classic ANSI colors: black, red, green, yellow, blue, magenta, cyan, white, then their bright forms.
        /// </summary>
        public static readonly TerminalPalette Ansi = new TerminalPalette(new Color[] {
            Color.FromArgb(0, 0, 0), Color.FromArgb(170, 0, 0), Color.FromArgb(0, 170, 0), Color.FromArgb(170, 85, 0),
            Color.FromArgb(0, 0, 170), Color.FromArgb(170, 0, 170), Color.FromArgb(0, 170, 170), Color.FromArgb(170, 170, 170),
            Color.FromArgb(85, 85, 85), Color.FromArgb(255, 85, 85), Color.FromArgb(85, 255, 85), Color.FromArgb(255, 255, 85),
            Color.FromArgb(85, 85, 255), Color.FromArgb(255, 85, 255), Color.FromArgb(85, 255, 255), Color.FromArgb(255, 255, 255) });

        private readonly Color[] _colors;

        private TerminalPalette(Color[] colors)
        {
            _colors = colors;
        }

        public Color GetColor(int index)
        {
            return _colors[index];
        }

        /// <summary>
        /// Returns the SGR code that selects the palette color as foreground or background (30-37/90-97, 40-47/100-107).
        /// </summary>
        internal static int GetSgrCode(int index, bool foreground)
        {
            return (index < 8 ? 30 + index : 82 + index) + (foreground ? 0 : 10);
        }
    }
}
