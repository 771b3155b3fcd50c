/*
 * Contract for a listener that receives queue messages and forwards their text to a result sender.
 */
using System.Threading.Tasks;

namespace TestDockerMsmq
{
    public interface IQueueMessageProcessor
    {
        bool RunListener { get; set; }

        ILogger ApiLogger { get; }

        IResultMessageSender ResultSender { get; }

        Task ProcessQueue();
    }
}
