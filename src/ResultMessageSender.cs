/*
 * Sends text to one MSMQ queue as BinaryMessageFormatter bodies, the format that
 * QueueMessageProcessor.ReadStringBody parses. Sending is synchronous. Failures are logged and the
 * queue object is rebuilt, and they are never thrown to the caller.
 */
using System;
using System.Messaging;
using System.Threading.Tasks;

namespace TestDockerMsmq
{
    public class ResultMessageSender: IResultMessageSender
    {
        private readonly ILogger _logger;

        private MessageQueue _messageQueue;

        private readonly string _queueName;

        public ResultMessageSender(ILogger logger, string queuename)
        {
            _logger = logger;
            _queueName = queuename;
            SetupQueue();
        }

        private void SetupQueue()
        {
            // Releases the previous queue before replacing it. The constructor calls this once,
            // and each failed send calls it again.
            if (_messageQueue != null) _messageQueue.Dispose();
            _messageQueue = new MessageQueue(_queueName)
            {
                Formatter = new BinaryMessageFormatter()
            };
        }

        public Task SendResult(String messageText)
        {
            try
            {
                Message message = new Message
                {
                    Formatter = new BinaryMessageFormatter()
                };
                message.Body = messageText;
                // Send completes before the method returns, so the task handed back is already
                // finished.
                _messageQueue.Send(message);
            }
            catch (MessageQueueException mqe)
            {
                // The failed text is dropped rather than resent, and the caller still gets a
                // completed task.
                SetupQueue();
                _logger?.Error(777, mqe.Message + " - " + mqe.StackTrace, mqe);
            }
            catch (Exception e)
            {
                SetupQueue();
                _logger?.Error(777, e.Message + " - " + e.StackTrace, e);
            }

            return Task.CompletedTask;
        }
    }
}
