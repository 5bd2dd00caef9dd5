/*
 * Root settings object built on ASettings: the constructor registers five named categories and
 * creates empty lists for recent projects and version strings. The KnownType attributes let the
 * data contract serializer write and read the concrete category and nested types behind the base
 * members. GetProperty finds a setting by its property name across every registered category.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Model
{
    [DataContract(Namespace = "WaveEditor.Core.Model", Name = "Information")]
    [KnownType(typeof(GeneralDataModel))]
    [KnownType(typeof(FontsDataModel))]
    [KnownType(typeof(RecentProjectModel))]
    [KnownType(typeof(SessionModel))]
    [KnownType(typeof(UserModel))]
    [KnownType(typeof(AutoSaveModel))]
    [KnownType(typeof(NugetModel))]
    public class InformationModel : ASettings
    {
        public InformationModel()
            : base()
        {
            // UserModel and RecentProjectModel are known types but are not registered as
            // categories, so GetProperty never searches their properties.
            this.AddCategory("General", new GeneralDataModel());
            this.AddCategory("Fonts", new FontsDataModel());
            this.AddCategory("Session", new SessionModel());
            this.AddCategory("Auto Save", new AutoSaveModel());
            this.AddCategory("Nuget", new NugetModel());

            // Both lists start empty on a freshly constructed instance.
            this.WaveVersions = new List<string>();
            this.RecentProjects = new List<RecentProjectModel>();
        }

        [DataMember]
        public List<RecentProjectModel> RecentProjects;

        [DataMember]
        public List<string> WaveVersions;

        /// <summary>
        /// Walks categories in the order Categories.Values yields them and returns the first public
        /// instance property whose name matches exactly and case-sensitively, so DecimalDigits
        /// gives the General category's value; null means no categories, no match, or a matching
        /// property holding null.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            if (this.Categories != null)
            {
                foreach (var category in this.Categories.Values)
                {
                    foreach (var prop in category.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (prop.Name == propertyName)
                        {
                            return prop.GetValue(category);
                        }
                    }
                }
            }

            return null;
        }
    }
}
