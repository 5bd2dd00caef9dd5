/*
 * Messages expose a numeric id and the platform they belong to.
 */
using WaveTestCore.Model;

namespace WaveTestCore.Messages.Interfaces
{
    public interface IMessage
    {
        int MessageId();

        Platform Platform { get; set; }
    }
}
