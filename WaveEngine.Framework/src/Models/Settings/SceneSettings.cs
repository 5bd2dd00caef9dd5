/*
 * Scene-level settings that keep a virtual screen category and a physics category in the inherited
 * Categories dictionary. CheckConsistency re-adds either category when it is absent and otherwise
 * lets it repair itself. It also drops any leftover render layer category.
 */
namespace WaveEngine.Framework.Models.Settings
{
    using System.Runtime.Serialization;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Models.Settings.Categories;

    /// <summary>
    /// Scene settings.
    /// </summary>
    [DataContract(Name = "SceneSettings", Namespace = "WaveEngine.Framework.Models.Settings")]
    public class SceneSettings : ASettings
    {
        /// <summary>
        /// These are dictionary keys. The constructor and CheckConsistency must use the same
        /// strings, or a loaded category would not be found and a new one would be added beside it.
        /// </summary>
        public const string VirtualScreenKey = "VirtualScreen";
        public const string PhysicsKey = "Physics";

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneSettings"/> class.
        /// </summary>
        public SceneSettings()
        {
            this.AddCategory(VirtualScreenKey, new VirtualScreenManager());
            this.AddCategory(PhysicsKey, new PhysicCategory());
        }

        /// <summary>
        /// Fix potentials errors (reset values or restore defaults).
        /// </summary>
        /// <returns>True, if data was fixed</returns>
        public override bool CheckConsistency()
        {
            // Accumulated with |= so a change reported by any category keeps the result true.
            bool hasChanges = false;

            if (!this.Categories.ContainsKey(VirtualScreenKey))
            {
                this.AddCategory(VirtualScreenKey, new VirtualScreenManager());
                hasChanges = true;
            }
            else
            {
                hasChanges |= this.Categories[VirtualScreenKey].CheckConsistency();
            }

            if (!this.Categories.ContainsKey(PhysicsKey))
            {
                this.AddCategory(PhysicsKey, new PhysicCategory());
                hasChanges = true;
            }
            else
            {
                hasChanges |= this.Categories[PhysicsKey].CheckConsistency();
            }

            // This is the same key GameSettings uses for render layers. A scene carrying it has
            // the entry removed, which counts as a change.
            if (this.Categories.ContainsKey("Render Layers"))
            {
                this.Categories.Remove("Render Layers");
                hasChanges = true;
            }

            return hasChanges;
        }
    }
}
