/*
 * Two-value enum choosing between the ASCII font set and a custom one.
 */
namespace WaveEngine.Framework.Models.Profiles
{
    public enum FontSet
    {
        ASCII,
        Custom
    }
}
