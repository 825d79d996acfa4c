// Stand-in for Rebex.TerminalEmulation.TerminalException and TerminalExceptionStatus: the error of a terminal or shell operation.
using System;

namespace Rebex.TerminalEmulation
{
    public enum TerminalExceptionStatus
    {
        InternalError,
        ProcessingError,
        Timeout,
    }

    public class TerminalException : Exception
    {
        private readonly TerminalExceptionStatus _status;

        public TerminalException(TerminalExceptionStatus status, string message) : base(message)
        {
            _status = status;
        }

        public TerminalExceptionStatus Status
        {
            get { return _status; }
        }
    }
}
