using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace TestDockerMsmq.Tests
{
    /// <summary>
    /// The write-only job through the program's entry point, and the sender it rests on.
    /// </summary>
    [Collection("Console")]
    public class WriteOnlyTests
    {
        [Fact]
        public void WriteOnlySendsEachTypedLineToTheConfiguredQueueEndsendLast()
        {
            const string writeQueue = @".\private$\TestDockerMsmqOut";
            QueueHelper.ReadAll(writeQueue);
            TextReader input = Console.In;
            Console.SetIn(new StringReader("one\n{\"id\":2}\nendsend\nafter\n"));
            try
            {
                typeof(ApiLogger).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "/writeonly" } });
            }
            finally
            {
                Console.SetIn(input);
            }

            Assert.Equal(new[] { "one", "{\"id\":2}", "endsend" }, QueueHelper.ReadAll(writeQueue));
        }

        [Fact]
        public async Task FailedSendIsLoggedWithEventId777AndDoesNotThrow()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                await new ResultMessageSender(new ApiLogger(), @".\private$\" + new string('x', 300)).SendResult("lost");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("ERROR 777: ", output.ToString());
        }
    }
}
