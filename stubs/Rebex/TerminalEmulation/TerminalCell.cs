// Stand-in for Rebex.TerminalEmulation.TerminalCell: one character cell of a terminal screen with its colors and attributes.
namespace Rebex.TerminalEmulation
{
    public struct TerminalCell
    {
        public char Character { get; set; }
        public int ForeColor { get; set; }
        public int BackColor { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public ConsoleUnderline Underline { get; set; }
    }
}
