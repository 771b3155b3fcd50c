/*
 * Listens on one MSMQ queue in a background loop, decodes each message body as a binary-serialized
 * string and hands non-empty text to an optional result sender. The queue and the message are
 * shared fields that SetupQueue builds in the constructor and rebuilds after any failure. Because
 * of that rebuild, the loop keeps going until RunListener is cleared. Exceptions from receiving,
 * decoding or forwarding all land in the same two catch blocks.
 */
using System;
using System.IO;
using System.Messaging;
using System.Text;
using System.Threading.Tasks;

namespace TestDockerMsmq
{
    public class QueueMessageProcessor: IQueueMessageProcessor
    {
        private MessageQueue _messageQueue;
        private Message _message;

        private readonly string _queueName;

        /// <summary>
        /// receiveTimeout is in seconds and bounds each Receive call. Passing false for runlistener
        /// makes ProcessQueue finish without receiving anything.
        /// </summary>
        public QueueMessageProcessor(IResultMessageSender resultSender, ILogger logger, string queuename,
                                     int receiveTimeout = 30, bool runlistener = true)
        {
            logger?.Info("Initialising queue processor to listen on {0}.", queuename);
            _queueName = queuename;
            RunListener = runlistener;
            ApiLogger = logger;
            ResultSender = resultSender;
            ReceiveTimeout = receiveTimeout;
            SetupQueue();
        }

        /// <summary>
        /// Disposes any existing queue and message before creating new ones, so each rebuild
        /// releases the previous instances.
        /// </summary>
        private void SetupQueue()
        {
            _messageQueue?.Dispose();
            _message?.Dispose();
            _messageQueue = new MessageQueue(_queueName)
            {
                Formatter = new BinaryMessageFormatter()
            };
            _message = new Message()
            {
                Formatter = new BinaryMessageFormatter()
            };
        }

        public async Task ProcessQueue()
        {
            await Task.Factory.StartNew(async () =>
            {
                ApiLogger?.Info("Start listening for messages on {0}.", _queueName);

                // RunListener is re-read before each receive. Clearing it stops the loop once the
                // current Receive returns or times out, at most ReceiveTimeout seconds later.
                while (RunListener)
                {
                    try
                    {
                        // TimeSpan(0,0,0,n) is n seconds, so with the default of 30 each wait
                        // lasts up to 30 seconds.
                        _message = _messageQueue.Receive(new TimeSpan(0, 0, 0, ReceiveTimeout));
                        if (_message == null) continue;

                        await ForwardMessage(ReadStringBody(_message));
                    }
                    catch (MessageQueueException mqe)
                    {
                        // A receive that times out raises MessageQueueException, so an idle queue
                        // logs here at debug level and is rebuilt every ReceiveTimeout seconds.
                        ApiLogger?.Debug("Exception reading " + _queueName + " - " + mqe.Message, mqe);
                        SetupQueue();
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions are logged as errors, such as InvalidDataException from
                        // ReadStringBody. The message that caused them has already been received,
                        // so it is not processed again.
                        ApiLogger?.Error(0,ex.Message,  ex);
                        SetupQueue();
                    }
                }
            });
        }

        private static string ReadStringBody(Message message)
        {
            // Reads a string written by BinaryMessageFormatter: header record, string record, end record.
            Stream body = message.BodyStream;
            // Rewinds the body so parsing starts at its first byte. The reader leaves the stream
            // open because the stream belongs to the message.
            body.Position = 0;
            using (var reader = new BinaryReader(body, Encoding.UTF8, true))
            {
                if (reader.ReadByte() != 0) throw new InvalidDataException("Message body has no binary serialization header.");
                // The remaining 16 bytes of the header record are skipped unread.
                reader.ReadBytes(16);
                if (reader.ReadByte() != 6) throw new InvalidDataException("Message body is not a serialized string.");
                // An integer before the string is skipped. ReadString then reads a 7-bit encoded
                // length followed by that many UTF-8 bytes.
                reader.ReadInt32();
                string value = reader.ReadString();
                if (reader.ReadByte() != 11) throw new InvalidDataException("Message body has unexpected content after the string.");
                return value;
            }
        }

        private async Task ForwardMessage(string message)
        {
            // Null or empty text is neither logged nor forwarded.
            if (string.IsNullOrEmpty(message)) return;

            ApiLogger.Info(message);

            if (ResultSender != null)
            {
                await ResultSender.SendResult(message);
            }
        }

        public int ReceiveTimeout { get; set; }

        public bool RunListener { get; set; }
        public ILogger ApiLogger { get; private set; }
        public IResultMessageSender ResultSender { get; private set; }
    }
}
