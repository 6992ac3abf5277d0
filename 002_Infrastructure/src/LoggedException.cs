using System;

namespace Infrastructure
{
    /// <summary>
    /// The game's error for things that should not happen: thrown, or handed to
    /// Debug.LogException so the error is logged with a stack trace and the game goes on.
    /// The message is a format string filled with args, as in string.Format; without args it is
    /// taken as it is, so a message that contains braces is safe.
    /// </summary>
    public class LoggedException : Exception
    {
        public LoggedException(string message) : base(message)
        {
        }

        public LoggedException(string format, params object[] args) : base(Format(format, args))
        {
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            return string.Format(format, args);
        }
    }
}
