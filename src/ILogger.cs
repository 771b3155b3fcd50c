using System;

namespace TestDockerMsmq
{
    /// <summary>
    /// Log sink handed to every part of the program.
    /// </summary>
    public interface ILogger
    {
        void Info(string message, params object[] args);

        void Debug(string message, Exception exception);

        void Error(int eventId, string message, Exception exception);
    }
}
