namespace WaveEngine.Common.Serialization.YAML
{
    /// <summary>
    /// Generic class to manage Mutable objects.
    /// </summary>
    /// <typeparam name="T">The type of object.</typeparam>
    public abstract class ToMutable<T>
    {
        /// <summary>
        /// Returns the inmutable version of the object.
        /// </summary>
        /// <returns>The inmutable object version.</returns>
        public abstract T ToImmutable();
    }
}
