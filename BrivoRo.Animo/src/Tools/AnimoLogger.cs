using System;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// The library's log: messages go to the console's output, errors to its error stream.
    /// </summary>
    public static class AnimoLogger
    {
        /// <summary>
        /// When set, a NaN observation is logged as well as an infinite one.
        /// </summary>
        public static bool LogNans { get; set; } = false;

        public static void Log(string message) => Console.Out.WriteLine(message);

        public static void LogError(string message) => Console.Error.WriteLine(message);

        public static void LogError(Exception exception) => LogError(exception.ToString());

        public static void LogException(Exception exception) => LogError(exception);
    }
}
