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
            Assert.True(RunWriteOnly("one\n{\"id\":2}\nendsend\nafter\n"));
            Assert.Equal(new[] { "one", "{\"id\":2}", "endsend" }, QueueHelper.ReadAll(writeQueue));

            // Input that ends before "endsend" ends the run after the lines it holds.
            Assert.True(RunWriteOnly("two\n"));
            Assert.Equal(new[] { "two" }, QueueHelper.ReadAll(writeQueue));
        }

        /// <summary>
        /// Runs the program's entry point with /writeonly on the given input; false if it has not
        /// returned within 30 seconds.
        /// </summary>
        private static bool RunWriteOnly(string lines)
        {
            TextReader input = Console.In;
            Console.SetIn(new StringReader(lines));
            try
            {
                return Task.Run(() => typeof(ApiLogger).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "/writeonly" } }))
                    .Wait(TimeSpan.FromSeconds(30));
            }
            finally
            {
                Console.SetIn(input);
            }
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
