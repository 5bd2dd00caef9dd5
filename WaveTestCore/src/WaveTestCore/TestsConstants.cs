/*
 * File and folder names used by the test tooling. ConfigFileName is the file TestingEngine checks
 * at startup to decide whether test mode is on. Because the name is relative, it is resolved
 * against the process's current directory.
 */
namespace WaveTestCore
{
    public class TestsConstants
    {
        public static readonly string ConfigFileName = ".wetest";
        public static readonly string TimelineFileName = "timeline.json";
        public static readonly string ResultFileName = "result.json";
        public static readonly string OutputHtmlReportFileName = "report.html";
        public static readonly string SummaryTxtFileName = "summary.txt";
        public static readonly string SummaryZipFileName = "summary.zip";
        public static readonly string SummaryIndexHtmlFileName = "index.html";
        public static readonly string WetestFolderName = "wetest";
        public static readonly string BinFolderName = "bin";
        public static readonly string CapturesFolderName = "captures";
        public static readonly string DiffFolderName = "diffs";
        public static readonly string ExpectedFolderName = "expected";
    }
}
