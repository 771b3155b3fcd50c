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
            QueueHelper.ReadAll(ReadQueue);
            QueueHelper.ReadAll(WriteQueue);
            QueueHelper.Send(ReadQueue, "first", new BinaryMessageFormatter());
            QueueHelper.Send(ReadQueue, "{\"id\":1}", new BinaryMessageFormatter());
            QueueHelper.Send(ReadQueue, "", new BinaryMessageFormatter());

            var logger = new ApiLogger { IsDebug = true };
            var processor = new QueueMessageProcessor(new ResultMessageSender(logger, WriteQueue), logger, ReadQueue, 1);
            Task listening = processor.ProcessQueue();
            await Task.Delay(3000);
            Assert.False(listening.IsCompleted);
            processor.RunListener = false;
            await listening;

            Assert.Equal(new[] { "first", "{\"id\":1}" }, QueueHelper.ReadAll(WriteQueue));
        }
    }
}
