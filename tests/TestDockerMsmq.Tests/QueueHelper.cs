using System;
using System.Collections.Generic;
using System.Messaging;

namespace TestDockerMsmq.Tests
{
    /// <summary>
    /// Fills and drains the tests' queues on the broker.
    /// </summary>
    internal static class QueueHelper
    {
        public static void Send(string queueName, object body, IMessageFormatter formatter)
        {
            using (var queue = new MessageQueue(queueName))
            {
                queue.Send(new Message(body, formatter));
            }
        }

        /// <summary>
        /// Receives string bodies until the queue stays empty for a second.
        /// </summary>
        public static List<string> ReadAll(string queueName)
        {
            var bodies = new List<string>();
            using (var queue = new MessageQueue(queueName) { Formatter = new BinaryMessageFormatter() })
            {
                try
                {
                    while (true)
                    {
                        bodies.Add((string)queue.Receive(TimeSpan.FromSeconds(1)).Body);
                    }
                }
                catch (MessageQueueException)
                {
                    return bodies;
                }
            }
        }
    }
}
