namespace WaveEngine.Framework.Models.Settings
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework.Models.Settings.Categories;

    /// <summary>
    /// Game Settings.
    /// </summary>
    [DataContract(Name = "GameInfoModel", Namespace = "WaveEngine.Framework.Models.Settings")]
    public class GameSettings : ASettings
    {
        /// <summary>
        /// These keys are the dictionary names under which categories are stored and serialized;
        /// renaming one makes existing files lose that category, which CheckConsistency then
        /// recreates with defaults.
        /// </summary>
        public const string ServicesKey = "Services";
        public const string RenderLayersKey = "Render Layers";
        public const string OptimizationsCheckKey = "Optimizations";

        /// <summary>
        /// Initializes a new instance of the <see cref="GameSettings"/> class.
        /// </summary>
        public GameSettings()
        {
            this.AddCategory(ServicesKey, new ServicesData());
            this.AddCategory(RenderLayersKey, new RenderLayerData());
            this.AddCategory(OptimizationsCheckKey, new OptimizationsData());
        }

        /// <summary>
        /// Gets the services.
        /// </summary>
        public List<Service> Services
        {
            get
            {
                // Throws if the category is missing; the 'as' cast yields null if it holds another
                // type, so the property access then throws.
                return (this.Categories[ServicesKey] as ServicesData).ServiceItems;
            }
        }

        /// <summary>
        /// Gets the render layers.
        /// </summary>
        /// <value>The render layers.</value>
        public List<RenderLayerDescription> RenderLayers
        {
            get
            {
                return (this.Categories[RenderLayersKey] as RenderLayerData).RenderLayers;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether binarize resources.
        /// </summary>
        public bool OptimizeResources
        {
            get
            {
                return (this.Categories[OptimizationsCheckKey] as OptimizationsData).UseBinaryResources;
            }

            set
            {
                (this.Categories[OptimizationsCheckKey] as OptimizationsData).UseBinaryResources = value;
            }
        }

        /// <summary>
        /// Fix potentials errors (reset values or restore defaults).
        /// </summary>
        /// <returns>True, if data was fixed</returns>
        public override bool CheckConsistency()
        {
            bool hasChanges = false;

            // Each known category is either recreated when missing or asked to repair itself; the
            // result is true if any step changed data.
            if (!this.Categories.ContainsKey(ServicesKey))
            {
                this.AddCategory(ServicesKey, new ServicesData());
                hasChanges = true;
            }
            else
            {
                // The compound OR keeps earlier changes flagged even when this category reports
                // none.
                hasChanges |= this.Categories[ServicesKey].CheckConsistency();
            }

            if (!this.Categories.ContainsKey(RenderLayersKey))
            {
                this.AddCategory(RenderLayersKey, new RenderLayerData());
                hasChanges = true;
            }
            else
            {
                hasChanges |= this.Categories[RenderLayersKey].CheckConsistency();
            }

            if (!this.Categories.ContainsKey(OptimizationsCheckKey))
            {
                this.AddCategory(OptimizationsCheckKey, new OptimizationsData());
                hasChanges = true;
            }
            else
            {
                hasChanges |= this.Categories[OptimizationsCheckKey].CheckConsistency();
            }

            return hasChanges;
        }

        /// <summary>
        /// Finds an render layer by id.
        /// </summary>
        /// <param name="id">Layer id.</param>
        /// <returns>Layer finded.</returns>
        public RenderLayerDescription FindLayerById(int id)
        {
            // Returns null when no layer has the id; if several share it, the first in list order
            // wins.
            return this.RenderLayers.Where(l => l.Id == id).FirstOrDefault();
        }
    }
}
