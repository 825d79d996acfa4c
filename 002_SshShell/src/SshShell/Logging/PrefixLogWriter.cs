/*
 * Forwards every log message to a wrapped log writer, putting a fixed prefix in front of the
 * message text. It also replaces the caller's type and ID with the type and ID given at
 * construction. The Level property reads and writes straight through to the wrapped writer, so all
 * wrappers sharing one writer also share one level.
 */
using System;

using Rebex;
namespace SshShell.Logging
{
    /// <summary>
    /// Log writer that inserts user-defined prefix into log output.
    /// It is used to keep logs all together when multiple components share single log writer.
    /// </summary>
    internal class PrefixLogWriter : ILogWriter
    {
        /// <summary>
        /// Wrapped writer that receives every message; when it is null, both Write overloads drop
        /// the message silently.
        /// </summary>
        private readonly ILogWriter _inner;
        /// <summary>
        /// Text put in front of each message; null means messages pass through unchanged. Example:
        /// prefix "[A] " and message "open" give "[A] open".
        /// </summary>
        private readonly string _prefix;
        /// <summary>
        /// Source type reported for every message, used in place of the objectType argument passed
        /// to Write.
        /// </summary>
        private readonly Type _objectType;
        /// <summary>
        /// Source ID reported for every message, used in place of the objectId argument passed to
        /// Write.
        /// </summary>
        private readonly int _objectId;

        /// <summary>
        /// Stores the arguments as given with no checks, so a null inner writer or a null prefix is
        /// accepted and handled at write time.
        /// </summary>
        public PrefixLogWriter(ILogWriter inner, Type objectType, int objectId, string prefix)
        {
            _objectType = objectType;
            _objectId = objectId;
            _inner = inner;
            _prefix = prefix;
        }

        /// <summary>
        /// Gets or sets minimum logging level of the underlying log writer.
        /// </summary>
        public LogLevel Level
        {
            get
            {
                return _inner.Level;
            }
            set
            {
                // No local copy is kept, so setting the level here changes it for every other user
                // of the same inner writer.
                _inner.Level = value;
            }
        }

        /// <summary>
        /// Writes a message to the log.
        /// </summary>
        /// <param name="level">Log level. Should be between Fatal and Trace.</param>
        /// <param name="objectType">Type of the logging class.</param>
        /// <param name="objectId">An ID of the logging class (to distingwish between multiple instances
        /// of the same class).</param>
        /// <param name="area">Logging area (may be empty). Should not be null.</param>
        /// <param name="message">A message to log.</param>
        public void Write(LogLevel level, Type objectType, int objectId, string area, string message)
        {
            if (_inner != null)
            {
                if (_prefix != null)
                {
                    // The caller's objectType and objectId are ignored; the values fixed at
                    // construction are sent instead, while level and area pass through unchanged.
                    _inner.Write(level, _objectType, _objectId, area, _prefix + message);
                }
                else
                {
                    _inner.Write(level, _objectType, _objectId, area, message);
                }
            }
        }

        /// <summary>
        /// Writes a message to the log, including a dump.
        /// </summary>
        /// <param name="level">Log level. Should be between Fatal and Trace.</param>
        /// <param name="objectType">Type of the logging class.</param>
        /// <param name="objectId">An ID of the logging class (to distingwish between multiple instances
        /// of the same class).</param>
        /// <param name="area">Logging area (may be empty). Should not be null.</param>
        /// <param name="message">A message to log.</param>
        /// <param name="buffer">A buffer containg data to log.</param>
        /// <param name="offset">An zero-based offset of data in a buffer to log</param>
        /// <param name="length">A number of bytes to log</param>
        public void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
        {
            if (_inner != null)
            {
                if (_prefix != null)
                {
                    // Same substitution as the plain overload; buffer, offset and length are
                    // passed on untouched and are not checked here.
                    _inner.Write(level, _objectType, _objectId, area, _prefix + message, buffer, offset, length);
                }
                else
                {
                    _inner.Write(level, _objectType, _objectId, area, message, buffer, offset, length);
                }
            }
        }
    }
}
