// Stand-in for Rebex.LogLevel and Rebex.ILogWriter: the logging contract the SSH classes write to.
using System;

namespace Rebex
{
    public enum LogLevel { Debug, Info, Error }

    public interface ILogWriter
    {
        LogLevel Level { get; set; }

        void Write(LogLevel level, Type objectType, int objectId, string area, string message);

        void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length);
    }
}
