/*
 * A controller whose connection flag can be both read and set.
 */
namespace WaveEngine.Common.Input
{
    public interface IController
    {
        bool IsConnected { get; set; }
    }
}
