/*
 * Records editor usage as newline-separated JSON records in local files and uploads them
 * gzip-compressed to a remote analytics endpoint. Open starts a session file named after a new
 * GUID, TagEvent appends event records while the session is open, and Close appends a closing
 * record. Upload runs on a worker task: it folds every session file into one upload file headed by
 * a device record, then posts all upload files through asynchronous callbacks that delete them
 * once a response arrives. A meta file keeps an install GUID and the next header sequence number.
 * Public calls log and swallow exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using WaveEditor.Core.Services.Analytics.Hardware;
using WaveEditor.Core.Services.Analytics.OperationSystem;

namespace WaveEditor.Core.Services
{
    public class AnalyticsService
    {
        /// <summary>
        /// Open refuses to start a session once the folder holds more than this many files.
        /// GetNumberOfStoredSessions counts every file there, including upload and meta files, so
        /// 11 files of any kind block a new session.
        /// </summary>
        private const int MaxStoredSessions = 10;
        private const int MaxNameLength = 100;
        private const string LibraryVersion = "win_cs_2.0";
        private const string DirectoryName = "localytics";
        private const string SessionFilePrefix = "s_";
        private const string UploadFilePrefix = "u_";
        private const string MetaFileName = "m_meta";
        private const string ServiceURLBase = "http://analytics.localytics.com/api/v2/applications/";

        /// <summary>
        /// GUID of the current session; it names the session file and is written as "u" in the
        /// start record and as "su" in event and close records.
        /// </summary>
        private string sessionUUID;
        private string sessionFilename;
        private string localyticsFolder;
        /// <summary>
        /// isSessionOpen is true between a successful Open and Close and gates TagEvent and Close;
        /// isSessionClosed is set by Close and cleared by the next Open.
        /// </summary>
        private bool isSessionOpen;
        private bool isSessionClosed;
        private double sessionStartTime;
        /// <summary>
        /// Static, so only one upload runs at a time across all instances; Upload sets it and each
        /// exit path of the upload chain clears it.
        /// </summary>
        private static bool isUploading;

        private readonly string appKey = "YOUR_LOCALYTICS_APP_KEY";
        private readonly string appVersion = "2.0 Alpha";
        private readonly string userDataFolder = "WaveEditor2/Localytics/";

        private static string version;


        public AnalyticsService()
        {
            // Only the path is built here; the folder itself is created on the first write by
            // AppendTextToFile.
            this.localyticsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), userDataFolder);
        }

        /// <summary>
        /// Returns 0 when the folder does not exist yet, otherwise the count of all files in it
        /// regardless of prefix.
        /// </summary>
        private int GetNumberOfStoredSessions()
        {
            if (!Directory.Exists(localyticsFolder))
            {
                return 0;
            }
            return Directory.GetFiles(localyticsFolder).Length;
        }

        /// <summary>
        /// Creates the folder on demand, and FileMode.Append creates the file when it is missing,
        /// so the first write to a new session, upload or meta file needs no separate setup.
        /// </summary>
        private void AppendTextToFile(string text, string filename)
        {
            if (!Directory.Exists(localyticsFolder))
            {
                Directory.CreateDirectory(localyticsFolder);
            }

            using (FileStream stream = new FileStream(System.IO.Path.Combine(localyticsFolder, filename), FileMode.Append))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(text);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// FileMode.Open throws if the file is missing, so callers pass names they have just listed
        /// or created.
        /// </summary>
        private string GetFileContents(string filename)
        {
            using (FileStream stream = new FileStream(System.IO.Path.Combine(localyticsFolder, filename), FileMode.Open))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Concatenates every file with the upload prefix into one string, so upload files left by
        /// a failed earlier upload are resent together with the new one.
        /// </summary>
        private string GetUploadContents()
        {
            StringBuilder sb = new StringBuilder();
            if (Directory.Exists(localyticsFolder))
            {
                foreach (string file in Directory.GetFiles(localyticsFolder))
                {
                    string guidFilename = Path.GetFileName(file);
                    if (guidFilename.StartsWith(UploadFilePrefix))
                    {
                        sb.Append(GetFileContents(guidFilename));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs after the server has answered and removes every upload file, including those that
        /// were resent from earlier failed attempts.
        /// </summary>
        private void DeleteUploadFiles()
        {
            if (Directory.Exists(localyticsFolder))
            {
                foreach (string file in Directory.GetFiles(localyticsFolder, "u_*"))
                {
                    string path = Path.GetFileName(file);
                    if (path.StartsWith(UploadFilePrefix))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Moves all session files into a single new upload file. The header record is written
        /// once, before the first session's content, and each session file is deleted after its
        /// content is copied. With no session files, no upload file is created and no sequence
        /// number is used. The file of a session that is still open is moved too, and later appends
        /// recreate it under the same name.
        /// </summary>
        private void RenameOrAppendSessionFiles()
        {
            if (Directory.Exists(localyticsFolder))
            {
                string[] files = Directory.GetFiles(localyticsFolder, "s_*");
                bool headerWritten = false;
                string uploadFile = UploadFilePrefix + System.Guid.NewGuid().ToString();
                foreach (string file in files)
                {
                    string path = Path.GetFileName(file);
                    if (path.StartsWith(SessionFilePrefix))
                    {
                        if (!headerWritten)
                        {
                            AppendTextToFile(GetBlobHeader(), uploadFile);
                            headerWritten = true;
                        }
                        AppendTextToFile(GetFileContents(path), uploadFile);
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// First step of the upload chain, run on a worker task by Upload. It prepares the upload
        /// file and starts an asynchronous request for the POST body stream, which
        /// HttpRequestCallback continues. If anything throws, SafeExecuteInternal returns false and
        /// the flag is cleared here so later Upload calls are not blocked.
        /// </summary>
        private void BeginUpload()
        {
            bool started = SafeExecuteInternal(() =>
            {
                LogMessage("Beginning upload");

                RenameOrAppendSessionFiles();

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ServiceURLBase + appKey + "/uploads");
                request.Method = "POST";
                request.ContentType = "application/x-gzip";

                request.BeginGetRequestStream(HttpRequestCallback, request);
                return true;
            });
            if (!started)
            {
                isUploading = false;
            }
        }

        /// <summary>
        /// Second step: writes all upload files, UTF-8 encoded and gzip-compressed, into the
        /// request body, then starts the asynchronous response read handled by GetResponseCallback.
        /// The GZipStream is disposed first so the compressed data is complete before the body
        /// stream closes.
        /// </summary>
        private void HttpRequestCallback(IAsyncResult asynchronousResult)
        {
            bool sent = SafeExecuteInternal(() =>
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                using (Stream postStream = webRequest.EndGetRequestStream(asynchronousResult))
                {
                    string postData = GetUploadContents();
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                    using (GZipStream sw = new GZipStream(postStream, CompressionMode.Compress))
                        sw.Write(byteArray, 0, byteArray.Length);
                }

                webRequest.BeginGetResponse(GetResponseCallback, webRequest);
                return true;
            });
            if (!sent)
            {
                isUploading = false;
            }
        }

        /// <summary>
        /// Last step: upload files are deleted only when a response is read without an exception.
        /// On a WebException or any other failure they stay on disk for the next upload, and the
        /// finally block clears the flag on every outcome.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult))
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(responseStream))
                {
                    string data = sr.ReadToEnd();
                    LogMessage("Upload complete. Response: " + data);
                    DeleteUploadFiles();
                }

            }
            catch (WebException e)
            {
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, "WebException raised.");
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, string.Format("\n{0}", e.Message));
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, string.Format("\n{0}", e.Status));
            }
            catch (Exception e)
            {
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, "Exception raised!");
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, "Message : " + e.Message);
            }
            finally
            {
                isUploading = false;
            }
        }

        /// <summary>
        /// Reads the second line of the meta file, which holds the next sequence number as text. If
        /// the meta file is missing, it is created with 1 and "1" is returned.
        /// </summary>
        private string GetSequenceNumber()
        {
            string path = System.IO.Path.Combine(localyticsFolder, MetaFileName);
            string number;

            if (!File.Exists(path))
            {
                SetNextSequenceNumber("1");
                number = "1";
            }
            else
            {
                using (FileStream stream = new FileStream(path, System.IO.FileMode.Open))
                {
                    using (TextReader reader = new StreamReader(stream))
                    {
                        reader.ReadLine();
                        number = reader.ReadLine();
                    }
                }
            }

            return number;
        }

        /// <summary>
        /// Keeps the meta file's two-line layout. On first use it writes a new install GUID and the
        /// number; otherwise it reads the existing GUID, truncates the file and writes that GUID
        /// back followed by the new number, so the install GUID stays the same.
        /// </summary>
        private void SetNextSequenceNumber(string number)
        {
            string path = System.IO.Path.Combine(localyticsFolder, MetaFileName);

            if (!File.Exists(path))
            {
                Guid id = Guid.NewGuid();
                this.AppendTextToFile(id.ToString() + Environment.NewLine + number, MetaFileName);
            }
            else
            {
                string guid;
                using (FileStream stream = new FileStream(path, System.IO.FileMode.Open))
                {
                    using (TextReader reader = new StreamReader(stream))
                    {
                        guid = reader.ReadLine();
                    }
                }

                using (FileStream stream = new FileStream(path, System.IO.FileMode.Truncate))
                {
                    using (TextWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(guid);
                        writer.Write(number);
                        writer.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the meta file's creation time as whole seconds since 1970-01-01. Both operands
        /// are local clock times, because the epoch is converted with ToLocalTime, so the local
        /// offset cancels out. If the meta file is missing, it is created first and
        /// DateTimeOffset.MinValue is used instead.
        /// </summary>
        private string GetPersistStoreCreateTime()
        {
            string path = System.IO.Path.Combine(localyticsFolder, MetaFileName);

            DateTimeOffset initTime;
            if (!File.Exists(path))
            {
                this.SetNextSequenceNumber("1");
                initTime = DateTimeOffset.MinValue;
            }
            else
            {
                initTime = File.GetCreationTime(path);
            }

            int date = (int)Math.Round((initTime.DateTime - new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds);
            return date.ToString();
        }
        private static string GetDatestring()
        {
            return DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'");
        }

        private static double GetTimeInUnixTime()
        {
            // Whole seconds since 1970-01-01 from the UTC clock, rounded to the nearest second;
            // used for the ct and ss fields.
            return Math.Round((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
        }

        /// <summary>
        /// Builds the header record that opens each upload file. seq comes from the meta file and
        /// the stored number is then advanced, so a meta file holding 3 gives seq 3 and leaves 4
        /// for the next upload. u is a fresh GUID for each header, and iu is the install GUID from
        /// the meta file's first line.
        /// </summary>
        private string GetBlobHeader()
        {
            StringBuilder blob = new StringBuilder();

            IOperatingSystem operatingSystem = OperatingSystemFactory.GetOperatingSystem();
            IHardware hardware = operatingSystem.Hardware;

            blob.Append("{\"dt\":\"h\",");
            // GetPersistStoreCreateTime runs first and creates the meta file if needed, so
            // GetSequenceNumber and GetInstallId below find it.
            blob.Append("\"pa\":" + this.GetPersistStoreCreateTime() + ",");
            string sequenceNumber = GetSequenceNumber();
            blob.Append("\"seq\":" + sequenceNumber + ",");
            SetNextSequenceNumber((int.Parse(sequenceNumber) + 1).ToString());
            blob.Append("\"u\":\"" + System.Guid.NewGuid().ToString() + "\",");
            blob.Append("\"attrs\":");
            blob.Append("{\"dt\":\"a\",");
            blob.Append("\"au\":\"" + this.appKey + "\",");
            blob.Append("\"du\":\"" + this.GetDeviceInfo() + "\",");
            blob.Append("\"lv\":\"" + LibraryVersion + "\",");
            blob.Append("\"av\":\"" + this.GetAppVersion() + "\",");
            blob.Append("\"dp\":\"" + operatingSystem.Platform + "\",");
            blob.Append("\"dll\":\"" + GetLocaleLanguage() + "\",");
            blob.Append("\"dmo\":\"" + hardware.ProcessorName + "\",");
            blob.Append("\"dov\":\"" + operatingSystem.Version + "\",");
            blob.Append("\"iu\":\"" + GetInstallId() + "\"");
            blob.Append("}}");
            blob.Append(Environment.NewLine);

            return blob.ToString();
        }

        public bool IsRunningOnMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        /// <summary>
        /// Outside Mono it reads MachineGuid from the 64-bit registry view, so a 32-bit process
        /// sees the same value; under Mono it skips the registry and returns the text of a default
        /// Guid.
        /// </summary>
        private string GetDeviceInfo()
        {
            if (!this.IsRunningOnMono)
            {
                RegistryKey view = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey rk = view.OpenSubKey(@"Software\Microsoft\Cryptography");
                object machineGuid = rk.GetValue("MachineGuid");
                rk.Close();
                return machineGuid.ToString();
            }
            else
            {
                System.Guid guid = new System.Guid();
                return guid.ToString();
            }
        }

        /// <summary>
        /// Wraps text in quotes for JSON. Backslashes are escaped before quotes so the backslashes
        /// added for quotes are not doubled: a"b\c becomes "a\"b\\c".
        /// </summary>
        private static string EscapeString(string input)
        {
            string escapedBackslash = input.Replace("\\", "\\\\");
            return "\"" + escapedBackslash.Replace("\"", "\\\"") + "\"";
        }

        private static void LogMessage(string msg)
        {
            WaveEditorServices.LogService.WriteDebug("Analytics", msg);
        }

        /// <summary>
        /// Runs the delegate and returns its result; on any exception it logs the message and
        /// returns default(T), which is false for the bool steps of the upload chain.
        /// </summary>
        private static T SafeExecuteInternal<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                WaveEditorServices.LogService.WriteDebug("Analytics", "Swallowing exception: " + e.Message);
            }

            return default(T);
        }

        private static void SafeExecute(Action action)
        {
            SafeExecuteInternal<int>(() =>
            {
                action();
                return 0;
            });
        }

        public string GetAppVersion()
        {
            return this.appVersion;
        }

        private string GetInstallId()
        {
            string path = System.IO.Path.Combine(localyticsFolder, MetaFileName);

            string guid;
            using (FileStream stream = new FileStream(path, System.IO.FileMode.Open))
            {
                using (TextReader reader = new StreamReader(stream))
                {
                    guid = reader.ReadLine();
                }
            }

            return guid;
        }

        private string GetOSVersion()
        {
            return Environment.OSVersion.Version.Build.ToString();
        }

        private string GetLocaleLanguage()
        {
            return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Starts a session unless one is already open or the stored-file limit is exceeded; a
        /// previous Close only produces a log line. isSessionOpen is set last, so if writing the
        /// start record throws, the session stays closed.
        /// </summary>
        public void Open()
        {
            SafeExecute(() =>
                {
                    if (this.isSessionOpen)
                    {
                        LogMessage("Session is already opened");
                        return;
                    }
                    if (this.appKey == null)
                    {
                        LogMessage("Invalid Localytics App Key specified. Session not opened");
                        return;
                    }
                    if (this.isSessionClosed)
                    {
                        LogMessage("Previous session has been closed. Trying to opening a new session");
                    }

                    if (this.GetNumberOfStoredSessions() > MaxStoredSessions)
                    {
                        LogMessage("Local stored session count exceeded");
                        return;
                    }

                    this.sessionUUID = System.Guid.NewGuid().ToString();
                    this.sessionFilename = SessionFilePrefix + sessionUUID;
                    this.sessionStartTime = GetTimeInUnixTime();
                    this.isSessionClosed = false;

                    StringBuilder blob = new StringBuilder();
                    // Start record: type s, the creation time in Unix seconds and the session
                    // GUID, written as one JSON object per line.
                    blob.Append("{\"dt\":\"s\",");
                    blob.Append("\"ct\":" + GetTimeInUnixTime().ToString() + ",");
                    blob.Append("\"u\":\"" + this.sessionUUID + "\"");
                    blob.Append("}");
                    blob.Append(Environment.NewLine);

                    AppendTextToFile(blob.ToString(), sessionFilename);

                    LogMessage("Session opened");
                    this.isSessionOpen = true;
                });
        }

        /// <summary>
        /// Appends the close record, which carries its own new GUID as u and links back to the
        /// session through su and the start time ss. Does nothing unless a session is open.
        /// </summary>
        public void Close()
        {
            SafeExecute(() =>
            {
                if (!this.isSessionOpen || this.isSessionClosed)
                {
                    LogMessage("Session not closed because it is either not open or already closed");
                    return;
                }

                StringBuilder blob = new StringBuilder();
                blob.Append("{\"dt\":\"c\",");
                blob.Append("\"u\":\"" + System.Guid.NewGuid().ToString() + "\",");
                blob.Append("\"ss\":" + this.sessionStartTime.ToString() + ",");
                blob.Append("\"su\":\"" + this.sessionUUID + "\",");
                blob.Append("\"ct\":" + GetTimeInUnixTime().ToString());
                blob.Append("}");
                blob.Append(Environment.NewLine);

                AppendTextToFile(blob.ToString(), this.sessionFilename);

                this.isSessionOpen = false;
                this.isSessionClosed = true;

                LogMessage("Session closed");
            });
        }

        /// <summary>
        /// Returns at once when an upload is already running. Otherwise it sets the flag before
        /// queuing BeginUpload, so a second call made before the task starts is also rejected; the
        /// log line is written when the task is queued.
        /// </summary>
        public void Upload()
        {
            SafeExecute(() =>
            {
                if (isUploading)
                {
                    return;
                }

                isUploading = true;
                Task.Run(() => BeginUpload());
                LogMessage("Done uploading!!!");
            });
        }

        /// <summary>
        /// Appends an event record to the open session's file; with no open session the event is
        /// dropped. The name and each attribute key and value are escaped, and null values become
        /// empty strings. For TagEvent("Save", {"kind":"scene"}) the record ends with
        /// "n":"Save","attrs": {"kind":"scene"}}.
        /// </summary>
        public void TagEvent(string eventName, Dictionary<string, string> attributes = null)
        {
            SafeExecute(() =>
                {
                    if (!this.isSessionOpen)
                    {
                        LogMessage("Event not tagged because session is not open.");
                        return;
                    }

                    StringBuilder blob = new StringBuilder();
                    blob.Append("{\"dt\":\"e\",");
                    blob.Append("\"ct\":" + AnalyticsService.GetTimeInUnixTime().ToString() + ",");
                    blob.Append("\"u\":\"" + System.Guid.NewGuid().ToString() + "\",");
                    blob.Append("\"su\":\"" + this.sessionUUID + "\",");
                    blob.Append("\"n\":" + EscapeString(eventName));

                    if (attributes != null)
                    {
                        blob.Append(",\"attrs\": {");
                        bool first = true;
                        // The first flag puts commas only between pairs; an empty dictionary gives
                        // an empty attrs object.
                        foreach (string key in attributes.Keys)
                        {
                            if (!first)
                            {
                                blob.Append(",");
                            }
                            blob.Append(EscapeString(key ?? string.Empty) + ":" + EscapeString(attributes[key] ?? string.Empty));
                            first = false;
                        }
                        blob.Append("}");
                    }

                    blob.Append("}");
                    blob.Append(Environment.NewLine);

                    AppendTextToFile(blob.ToString(), this.sessionFilename);
                    LogMessage("Tagged event: " + AnalyticsService.EscapeString(eventName));
                });
        }
    }
}
