namespace WaveTestCore.Model
{
    /// <summary>
    /// Outcome of comparing one test's frames, with one entry per frame in each array.
    /// </summary>
    public class TraceResult
    {
        /// <summary>
        /// Gets or sets the current images.
        /// </summary>
        /// <value>The current images.</value>
        public string[] CurrentImages { get; set; }

        /// <summary>
        /// Gets or sets the expected images.
        /// </summary>
        /// <value>The expected images.</value>
        public string[] ExpectedImages { get; set; }

        /// <summary>
        /// Gets or sets the diff images.
        /// </summary>
        /// <value>The diff images.</value>
        public string[] DifferenceImages { get; set; }

        /// <summary>
        /// Gets or sets the diff count.
        /// </summary>
        /// <value>The diff count.</value>
        public int[] DifferenceCount { get; set; }

        /// <summary>
        /// Gets or sets the errors.
        /// </summary>
        /// <value>The errors.</value>
        public string Errors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TraceResult"/> is successfull.
        /// </summary>
        /// <value><c>true</c> if successfull; otherwise, <c>false</c>.</value>
        public bool Successfull { get; set; }

        /// <summary>
        /// Gets or sets the report file path.
        /// </summary>
        /// <value>The report file path.</value>
        public string ReportFilePath { get; set; }

        /// <summary>
        /// Gets or sets the test path.
        /// </summary>
        /// <value>The test path.</value>
        public string TestPath { get; set; }
    }
}
