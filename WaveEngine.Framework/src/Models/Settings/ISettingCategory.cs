namespace WaveEngine.Framework.Models.Settings
{
    /// <summary>
    /// A category of settings, kept by name in <see cref="ASettings.Categories"/>.
    /// </summary>
    public interface ISettingCategory
    {
        /// <summary>
        /// Fixes potential errors of the category.
        /// </summary>
        /// <returns>True if the category was fixed.</returns>
        bool CheckConsistency();
    }
}
