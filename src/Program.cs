/*
 * Reads the read and write queue names from a JSON file beside the executable, then runs in one of
 * two modes. With the /writeonly argument it sends each typed console line to the write queue.
 * Otherwise it starts a listener on the read queue, which forwards each received text to the write
 * queue through the same sender.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TestDockerMsmq
{
    class Program
    {
        private static ILogger _logger;
        private static IQueueMessageProcessor _queueMessageProcessor;

        private static IResultMessageSender _resultMessageSender;

        static void Main(string[] args)
        {
            // Wait blocks until the async work ends, so the process exits only after the console
            // loop or the listener returns.
            MainAsync(args).Wait();
        }

        private static async Task MainAsync(string[] args)
        {
            QueueSettings queues = await ReadQueueNames();
            _logger = new ApiLogger {IsDebug = true};
            _resultMessageSender = new ResultMessageSender(_logger, queues.WriteToQueueName);

            // Every line is sent, including the closing endsend, because the loop condition is
            // checked only after SendResult.
            if (args != null && args.Contains("/writeonly"))
            {
                string input = "";
                do
                {
                    Console.Write("Enter text to send: ");
                    input = Console.ReadLine();
                    // End of input ends the loop too; there is no line left to send.
                    if (input == null) break;
                    await _resultMessageSender.SendResult(input);
                } while (input != "endsend");
            }
            else
            {
                _queueMessageProcessor = new QueueMessageProcessor(_resultMessageSender, _logger, queues.ReadFromQueueName);
                await _queueMessageProcessor.ProcessQueue(); 
            }
        }

        private static async Task<QueueSettings> ReadQueueNames()
        {
            // The path is resolved under a Configs folder of the base directory. A missing file or
            // invalid JSON throws out of MainAsync and ends the program.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Configs\queues.json");
            using (StreamReader sr = new StreamReader(path))
            {
                return JsonConvert.DeserializeObject<QueueSettings>(sr.ReadToEnd());
            }
        }
    }
}
