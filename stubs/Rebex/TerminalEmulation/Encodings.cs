// Stand-in for Rebex.TerminalEmulation.Encodings: which encodings a terminal converts with.
using System.Text;

namespace Rebex.TerminalEmulation
{
    public static class Encodings
    {
        /// <summary>
        /// Single-byte encodings are supported (TerminalOptions takes UTF-8 besides).
        /// </summary>
        public static bool Supports(Encoding encoding)
        {
            return encoding.IsSingleByte;
        }
    }
}
