/*
 * Drives the relay job end to end on two private queues: each test empties both queues, seeds the
 * input queue, runs RunRelay and compares what reached the output queue. RunRelay lets the
 * listener run three seconds, checks it is still running, then clears RunListener and awaits it,
 * so reading starts only after the loop has stopped.
 */
using System;
using System.IO;
using System.Messaging;
using System.Threading.Tasks;
using Xunit;

namespace TestDockerMsmq.Tests
{
    /// <summary>
    /// The relay job: QueueMessageProcessor forwarding through ResultMessageSender, as Program joins them.
    /// </summary>
    [Collection("Console")]
    public class RelayTests
    {
        private const string ReadQueue = @".\private$\RelayTestsIn";
        private const string WriteQueue = @".\private$\RelayTestsOut";

        [Fact]
        public async Task RelayForwardsNonEmptyStringMessagesInOrderUntilStopped()
        {
            // Draining both queues first keeps messages left by an earlier run out of the final
            // comparison.
            QueueHelper.ReadAll(ReadQueue);
            QueueHelper.ReadAll(WriteQueue);
            QueueHelper.Send(ReadQueue, "first", new BinaryMessageFormatter());
            QueueHelper.Send(ReadQueue, "{\"id\":1}", new BinaryMessageFormatter());
            // The empty body is expected to be dropped, so only two bodies reach the output queue.
            QueueHelper.Send(ReadQueue, "", new BinaryMessageFormatter());

            await RunRelay();

            Assert.Equal(new[] { "first", "{\"id\":1}" }, QueueHelper.ReadAll(WriteQueue));
        }

        [Fact]
        public async Task BodyThatIsNotASerializedStringIsLoggedAsErrorAndRelayGoesOn()
        {
            QueueHelper.ReadAll(ReadQueue);
            QueueHelper.ReadAll(WriteQueue);
            // An XML-formatted body lacks the binary header, so it is expected to be logged as an
            // error while the next message is still forwarded.
            QueueHelper.Send(ReadQueue, "xml", new XmlMessageFormatter());
            QueueHelper.Send(ReadQueue, "next", new BinaryMessageFormatter());
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                await RunRelay();
            }
            finally
            {
                // Restored in finally so a failing relay does not leave later tests writing into
                // this buffer.
                Console.SetOut(console);
            }

            Assert.Contains("ERROR 0: Message body has no binary serialization header.", output.ToString());
            Assert.Equal(new[] { "next" }, QueueHelper.ReadAll(WriteQueue));
        }

        private static async Task RunRelay()
        {
            var logger = new ApiLogger { IsDebug = true };
            var processor = new QueueMessageProcessor(new ResultMessageSender(logger, WriteQueue), logger, ReadQueue, 1);
            Task listening = processor.ProcessQueue();
            await Task.Delay(3000);
            Assert.False(listening.IsCompleted);
            processor.RunListener = false;
            await listening;
        }
    }
}
