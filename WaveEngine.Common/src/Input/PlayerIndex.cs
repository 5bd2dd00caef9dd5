/*
 * Player slots numbered from zero, so One is 0 and Four is 3.
 */
namespace WaveEngine.Common.Input
{
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3
    }
}
