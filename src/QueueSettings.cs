/*
 * Holds the queue names from queues.json: one to listen on and one to send to.
 */
namespace TestDockerMsmq
{
    public class QueueSettings
    {
        public string ReadFromQueueName { get; set; }

        public string WriteToQueueName { get; set; }
    }
}
