/*
 * Wraps the game settings in a file model and can repair a loaded instance that lacks an Id or
 * settings.
 */
using System.Runtime.Serialization;
using WaveEngine.Framework.Models.Settings;

namespace WaveEngine.Framework.Models
{
    /// <summary>
    /// Game info.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models", Name = "GameInfoModel")]
    public class GameInfoModel : FileModel
    {
        [DataMember]
        public GameSettings GameSettings { get; set; }

        /// <summary>
        /// Returns true when anything was repaired, here or inside GameSettings.CheckConsistency.
        /// </summary>
        public bool CheckConsistency()
        {
            bool changed = false;

            if (string.IsNullOrEmpty(this.Id))
            {
                this.AutoGenerateId();
                changed = true;
            }

            if (this.GameSettings == null)
            {
                this.GameSettings = new GameSettings();
                changed = true;
            }

            // The |= operator always runs the settings check, even when changed is already true.
            changed |= this.GameSettings.CheckConsistency();

            return changed;
        }
    }
}
