using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Logging
{
    /// <summary>
    /// A file-based logger. Supports log rotation.
    /// </summary>
    public sealed class FileLogger : FormattedLogger, IDisposable
    {
        // File backing store.
        private FileStream fileStream;

        // Syncronization object for multi-thread access of fileStream.
        private readonly object lockObj = new object();

        // Only one archive at a time
        private readonly object archiveLockObj = new object();

        /// <summary>
        /// Initializes a new instance of the FileLogger class.
        /// </summary>
        /// <param name="sourceName">logger name.</param>
        /// <param name="logFolder">log full path folder.</param>
        /// <param name="includeVerbose">flag to include verbose logging.</param>
        /// <param name="autoFlush">flag to automatically flush each message.</param>
        /// <param name="maxFileSizeInBytes">maximum file size to enable log rotation.</param>
        public FileLogger(string sourceName, string logFolder, bool includeVerbose, bool autoFlush, long maxFileSizeInBytes)
        {
            ValidateArgumentNotEmpty(nameof(sourceName), sourceName);
            ValidateArgumentNotEmpty(nameof(logFolder), logFolder);

            IncludeVerbose = includeVerbose;
            AutoFlush = autoFlush;
            MaxLogSizeInBytes = maxFileSizeInBytes;

            try
            {
                SourceName = sourceName;
                LogFilename = Path.Combine(logFolder, sourceName + ".log");
                // Archives go in a sibling folder named after the source, for example
                // "AgentLogArchive" for a source named "Agent".
                LogArchiveFolder = Path.Combine(logFolder, sourceName + @"LogArchive");

                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                PrepareLogStream(true);
            }
            catch (Exception e)
            {
                // Construction never throws after validation: a failure is reported to the trace
                // and event log, and the logger is left disposed so that Log writes nothing.
                LogLogError("Failed to initialize log file with errors: {0}", e.Message);

                // release managed resources.
                Dispose();
            }
        }

        /// <summary>
        /// Finalizes an instance of FileLogger class.
        /// </summary>
        ~FileLogger()
        {
            // dispose can be safely called more than once, so no need to protect against multiple
            // calls (i.e. call Dispose only once).
            Dispose(false);
        }

        /// <summary>
        /// Get list of files in LogsArchiveFolder.
        /// </summary>
        /// <param name="maxCount">maxCount to return (latest first).</param>
        /// <returns>list of latest files sorted by datetime descending (newest first).</returns>
        public IEnumerable<string> GetArchivedFiles(int maxCount = 10)
        {
            // Matches only the zips for this source, for example "Agent*.zip"; the lock keeps the
            // listing from running while an archive is being written or trimmed.
            var searchPattern = $"{Path.GetFileNameWithoutExtension(LogFilename)}*.zip";
            lock (archiveLockObj)
            {
                return GetLatestFiles(LogArchiveFolder, searchPattern, maxCount);
            }
        }

        /// <summary>
        /// Rotates log immediately to archive locks
        /// </summary>
        public void RotateNow()
        {
            // wait for the rotate log file to be archived
            using (var archivedEvent = new ManualResetEvent(false))
            {
                // Rotation runs under the write lock so no message is written while the file is
                // closed and moved.
                lock (lockObj)
                {
                    RotateLogFile(archivedEvent);
                }

                // Waits at most ten seconds. If the archive step did not start, because the move
                // failed, the event is never set and the full timeout elapses.
                archivedEvent.WaitOne(10000, false); // wait for archive to finish prior to returning.
            }
        }

        /// <summary>
        /// Returns a list files in a given folder with given filter and maxCount (latest first).
        /// </summary>
        /// <param name="folder">folder to search.</param>
        /// <param name="searchPattern">filter to match files in folder.</param>
        /// <param name="maxCount">maximum latest files to match.</param>
        /// <returns>list of latest files sorted by datetime descending (newest first).</returns>
        public static IEnumerable<string> GetLatestFiles(string folder, string searchPattern, int maxCount)
        {
            // Takes match folder and filter to make latest files sorted by datetime descending (newest first).
            // without messing around with sorting ourselves.
            var dirInfo = new DirectoryInfo(folder);
            // No folder yet, for example before the first rotation, means no files.
            if (!dirInfo.Exists)
            {
                return Enumerable.Empty<string>();
            }

            // Only the top level of the folder is searched; OfType drops directories that match
            // the pattern.
            var fileSystemInfoList = dirInfo.GetFileSystemInfos(searchPattern);
            var logFileInfoList = fileSystemInfoList.OfType<FileInfo>();
            var latestFileInfoList = logFileInfoList.OrderByDescending(f => f.LastWriteTimeUtc).Select(fi => fi.FullName).Take(maxCount);
            return latestFileInfoList;
        }

        /// <summary>
        /// Write log message to file.
        /// </summary>
        /// <param name="messageType">log message type.</param>
        /// <param name="message">log message.</param>
        protected override void Log(MessageType messageType, string message)
        {
            // This check runs outside the lock, so after a failed open or dispose, messages are
            // dropped silently.
            if (fileStream != null && !IsDisposed)
            {
                // Each entry ends in CRLF and is encoded as UTF-8 before the lock is taken, which
                // keeps the locked section short.
                var encodedMessage = Encoding.UTF8.GetBytes(message + "\r\n");
                lock (lockObj)
                {
                    try
                    {
                        fileStream.Write(encodedMessage, 0, encodedMessage.Length);

                        if (AutoFlush)
                        {
                            fileStream.Flush();
                        }

                        // Rotation starts after the write that passes the limit, so a file can
                        // exceed MaxLogSizeInBytes by up to one message.
                        if (fileStream.Position > MaxLogSizeInBytes)
                        {
                            RotateLogFile();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any write or rotation failure disposes the logger for good; later
                        // messages are dropped rather than retried.
                        LogLogError("Failed to write log file with errors: {0}", e.Message);

                        // release managed resources.
                        Dispose();
                    }
                }
            }
        }

        private void ValidateArgumentNotEmpty(string name, string arg)
        {
            // Whitespace-only values are rejected as well as null and empty ones.
            if (string.IsNullOrEmpty(arg) || arg.Trim().Length == 0)
            {
                throw new ArgumentException(name + @" cannot be empty");
            }
        }

        private void PrepareLogStream(bool append)
        {
            // A MaxLogSizeInBytes of zero or less means no stream is ever opened, so the logger
            // writes nothing.
            if (MaxLogSizeInBytes > 0)
            {
                // Up to four attempts 200 ms apart, about 600 ms in total, to ride out a file
                // briefly held by another process; the last IOException is rethrown.
                for (var i = 1; i <= 4; i++)
                {
                    try
                    {
                        // FileShare.Read lets other processes read the log while it is being
                        // written.
                        fileStream = new FileStream(LogFilename, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);

                        // Get out of the loop
                        break;
                    }
                    catch (System.IO.IOException)
                    {
                        if (i == 4)
                        {
                            throw;
                        }

                        // Try again in 200 milliseconds
                        Thread.Sleep(200);
                    }
                }
            }
        }

        /// <summary>
        /// Last-resort error channel for the logger's own failures. It writes to the trace and the
        /// Application event log and swallows every error, since creating an event source can need
        /// rights the process lacks.
        /// </summary>
        private void LogLogError(string format, params object[] args)
        {
            try
            {
                var message = string.Format(format, args);
                Trace.WriteLine(SourceName + @" : " + message);
                if (!EventLog.SourceExists(SourceName))
                {
                    EventLog.CreateEventSource(SourceName, @"Application");
                }

                EventLog.WriteEntry(SourceName, message, EventLogEntryType.Error);
            }
            catch
            {
                // ignored, can't do anything about it at this point.
            }
        }

        /// <summary>
        /// Must be called while holding lockObj. The file is closed and moved synchronously;
        /// zipping happens on a worker thread so the writer is not blocked.
        /// </summary>
        private void RotateLogFile(EventWaitHandle archivedEvent = null)
        {
            if (string.IsNullOrEmpty(LogFilename))
            {
                return;
            }

            var archivedFilename = Path.GetFileNameWithoutExtension(LogFilename);
            // The sortable format with milliseconds and dashes for colons, which are not allowed in
            // Windows file names, gives "2024-05-01T13-45-10.123".
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd'T'HH-mm-ss.fff", CultureInfo.InvariantCulture);
            var backupFilename = Path.Combine(LogArchiveFolder, archivedFilename + "_" + timestamp + ".log.zip");
            var tempFilename = Path.Combine(LogArchiveFolder, archivedFilename + "_" + timestamp + ".log");

            // Fast close log so we can rename it in ArchiveLogFile (Task)
            fileStream?.Close();

            try
            {
                if (!Directory.Exists(LogArchiveFolder))
                {
                    Directory.CreateDirectory(LogArchiveFolder);
                }

                // Clears a leftover temp file with the same millisecond-resolution name, which
                // would otherwise make File.Move fail.
                Utility.DeleteFile(tempFilename);

                // Fast rename log file (without locks)
                File.Move(LogFilename, tempFilename);

                // Rename log file and archive in another thread
                Task.Factory.StartNew(() => ArchiveLogFile(tempFilename, backupFilename, archivedEvent));
            }
            catch (Exception e)
            {
                // If the move fails, the old file stays in place and is reopened below in Append
                // mode, so its contents are kept.
                LogLogError("Failed to rotate log file to {0} with errors: {1}", backupFilename, e.Message);
            }

            // open a new log file, or the old one again when it could not be moved
            PrepareLogStream(true);
        }

        private void ArchiveLogFile(string tempFilename, string backupFilename, EventWaitHandle archivedEvent)
        {
            try
            {
                // Only one archive at a time
                lock (archiveLockObj)
                {
                    // Runs under archiveLockObj so concurrent rotations never compress and trim at
                    // the same time.
                    using (var zipFile = new ZipFile(backupFilename))
                    {
                        // An empty directory path stores the log at the root of the zip.
                        zipFile.AddFile(tempFilename, "");
                        zipFile.Save();
                    }

                    // Remove temp log file
                    Utility.DeleteFile(tempFilename);

                    var dirInfo = new DirectoryInfo(LogArchiveFolder);
                    // The pattern matches every zip in the folder, not only those for this source;
                    // the list is ordered oldest first.
                    var fileInfoList = dirInfo.GetFileSystemInfos(@"*.zip").OfType<FileInfo>().OrderBy(f => f.LastWriteTimeUtc).ToList();
                    var zipFilesSize = fileInfoList.Sum(f => f.Length);
                    // The archive total is capped by the same MaxLogSizeInBytes as the live file.
                    // Oldest zips are removed first, and the newest one can be deleted too if it
                    // alone exceeds the cap.
                    while (zipFilesSize > MaxLogSizeInBytes && fileInfoList.Count > 0)
                    {
                        var oldestArchiveFileName = fileInfoList[0].FullName;
                        try
                        {
                            Utility.DeleteFile(oldestArchiveFileName);
                        }
                        catch (Exception e)
                        {
                            LogLogError("Fail to delete old log file {0} with errors: {1}", oldestArchiveFileName, e.Message);
                        }

                        // The entry is dropped from the list even if the delete failed, so the
                        // loop always ends.
                        fileInfoList.RemoveAt(0);
                        zipFilesSize = fileInfoList.Sum(f => f.Length);
                    }
                }
            }
            catch (Exception e)
            {
                LogLogError("Fail to zip log file {0} with errors: {1}", tempFilename, e.Message);
            }

            // Check and see if anyone is waiting to archive
            if (archivedEvent != null)
            {
                // The handle may already be disposed if RotateNow timed out and left its using
                // block, so any error from Set is ignored.
                try
                {
                    archivedEvent.Set();
                }
                catch
                {
                    // do nothing and ignore;
                }
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Gets a value that indicates true if flush immediately enabled.
        /// </summary>
        public bool AutoFlush { get; }

        /// <summary>
        /// Gets a value that indicates true if log rotation is enabled and maximum log size.
        /// </summary>
        public long MaxLogSizeInBytes { get; }

        /// <summary>
        /// Gets a value that indicates if the object has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Gets the log file name.
        /// </summary>
        public string LogFilename { get; }

        /// <summary>
        /// Gets the log archive folder.
        /// </summary>
        public string LogArchiveFolder { get; }

        /// <summary>
        /// Releases all resources used by the FileLogger.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the Finalization queue to prevent finalization code for this
            // object from executing a second time, thus freeing up the main thread to not
            // interrupt operation.
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "fileStream is properly disposed in Dispose(bool disposing) method")]
        private void Dispose(bool disposing)
        {
            // Marks the object disposed before the lock is taken, so Log stops accepting messages
            // straight away; the finalizer path only sets this flag.
            IsDisposed = true;
            if (disposing)
            {
                // Synchornize access to fileStream.
                lock (lockObj)
                {
                    // Close and dispose of fileStream to prevent locking.
                    fileStream?.Close();
                    fileStream = null;
                }
            }
        }
        #endregion
    }
}
