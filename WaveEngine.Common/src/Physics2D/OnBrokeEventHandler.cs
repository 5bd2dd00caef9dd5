namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Handler invoked when a joint breaks.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="jointError">The joint error.</param>
    public delegate void OnBrokeEventHandler(object sender, float jointError);
}
