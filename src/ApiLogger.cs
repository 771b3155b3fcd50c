using System;

namespace TestDockerMsmq
{
    /// <summary>
    /// Writes each entry as one line on the console.
    /// </summary>
    public class ApiLogger : ILogger
    {
        /// <summary>
        /// Debug entries are written only when this is true.
        /// </summary>
        public bool IsDebug { get; set; }

        /// <summary>
        /// With no arguments the text is written as it is, so message bodies with braces are not
        /// taken for a format string.
        /// </summary>
        public void Info(string message, params object[] args)
        {
            Write("INFO", args == null || args.Length == 0 ? message : string.Format(message, args));
        }

        public void Debug(string message, Exception exception)
        {
            if (IsDebug) Write("DEBUG", message);
        }

        public void Error(int eventId, string message, Exception exception)
        {
            Write("ERROR " + eventId, message + " - " + exception?.Message);
        }

        private static void Write(string level, string text)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, level, text);
        }
    }
}
