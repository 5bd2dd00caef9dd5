/*
 * Component that links an editor helper entity to the scene entity it stands for.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Components
{
    using WaveEngine.Framework;

    public class FacadeEntityData : Component
    {
        public Entity OriginalEntity { get; set; }
    }
}
