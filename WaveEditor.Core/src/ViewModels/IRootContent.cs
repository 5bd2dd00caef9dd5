/*
 * Exposes the top-level property container held by implementing content.
 */
namespace WaveEditor.Core.ViewModels
{
    public interface IRootContent
    {
        IPropertyContainer RootContainer { get; }
    }
}
