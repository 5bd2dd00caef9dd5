/*
 * Used by ProjectAsVector: points are scaled by DirectorVector, then offset by CoordinatesOrigin.
 */
using WaveEngine.Common.Math;

namespace WaveEditor.GTK.Controls.Models
{
    internal class ReferenceSystem2
    {
        public Vector2 CoordinatesOrigin { get; set; }
        public Vector2 DirectorVector { get; set; }
    }
}
