namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// The six degrees of freedom of a generic joint, numbered as the physics engine indexes
    /// them: the three translations, then the three rotations.
    /// </summary>
    public enum DOFType
    {
        TranslationX = 0,
        TranslationY = 1,
        TranslationZ = 2,
        RotationX = 3,
        RotationY = 4,
        RotationZ = 5,
    }
}
