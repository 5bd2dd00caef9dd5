namespace WaveEngine.Framework
{
    /// <summary>
    /// Callback invoked when a dependency property changes.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void PropertyChangedCallback(object sender, ref DependencyPropertyChangedEventArgs e);
}
