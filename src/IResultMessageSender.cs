/*
 * Contract for sending one text result and returning an awaitable task.
 */
using System.Threading.Tasks;

namespace TestDockerMsmq
{
    public interface IResultMessageSender
    {
        Task SendResult(string response);
    }
}
