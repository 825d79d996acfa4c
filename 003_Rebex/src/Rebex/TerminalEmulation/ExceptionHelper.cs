using System;

namespace Rebex.TerminalEmulation
{
    /// <summary>
    /// Creates the exceptions thrown for arguments out of their valid range.
    /// </summary>
    internal static class ExceptionHelper
    {
        public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, object actualValue, string message)
        {
            return new ArgumentOutOfRangeException(paramName, actualValue, message);
        }
    }
}
