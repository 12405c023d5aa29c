/*
 * Writes log entries as single-line XML-like elements to a file described by a LogElement. The
 * constructor resolves the path, trims the folder to the configured file count and opens the file.
 * It then writes a header entry, builds one format string from the configured tokens and chooses
 * which writer method Write forwards to. Every entry is flushed at once, and the file stays open
 * until Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ObtaVio.Logging
{
    internal class FileLogger : ILogger, IDisposable
    {
        private delegate void WriteLogEntry(LogEntry entry);
        private event WriteLogEntry WriteLog;
        /// <summary>
        /// Deletes the file with the earliest creation time. On equal times the first one listed
        /// wins because the test is strict, an empty folder deletes nothing, and a failed delete is
        /// swallowed.
        /// </summary>
        private static void RemoveOldest(DirectoryInfo dir)
        {
            DateTime oldestDate = DateTime.MaxValue;
            FileInfo fileInfo = null;
            var fileInfos = dir.GetFiles();
            foreach (var file in fileInfos)
            {
                if (file.CreationTime < oldestDate)
                {
                    oldestDate = file.CreationTime;
                    fileInfo = file;
                }
            }
            if (fileInfo != null)
            {
                try
                {
                    File.Delete(fileInfo.FullName);
                }
                catch
                {

                }
            }
        }
        private string FormatString = "<entry time=\"{0}\" level=\"{1}\" message\"{2}\"/>";
        public FileLogger(LogElement logger)
        {
            // Every tilde, not only the leading one, becomes the user profile folder, and the
            // expanded path is written back into the passed LogElement.
            if (logger.Path.StartsWith("~"))
            {
                logger.Path = logger.Path.Replace("~", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            }
            var fileinfo = new FileInfo(logger.Path);
            if (!fileinfo.Directory.Exists)
            {
                // create the directory
                fileinfo.Directory.Create();
            }
            // Counts all files in the folder, not only logs. Example: five files with MaxFiles
            // three run the loop for i 5 and 4 and delete two, so three remain before the new file
            // is added.
            int fileCount = fileinfo.Directory.GetFiles().Length;
            for (int i = fileCount; i > logger.MaxFiles; i--)
            {
                RemoveOldest(fileinfo.Directory);
            }
            // DATETIME in the name becomes the current time formatted as _MMddyy__HH_mm_ss_, which
            // gives each run its own file; without it, FileMode.Create overwrites the same file on
            // every run.
            if (fileinfo.Name.Contains("DATETIME"))
            {
                fileinfo = new FileInfo($"{fileinfo.DirectoryName}\\{fileinfo.Name.Replace("DATETIME", DateTime.Now.ToString("_MMddyy__HH_mm_ss_"))}");
            }
            LogWriter = new StreamWriter(new FileStream(fileinfo.FullName, FileMode.Create, FileAccess.Write, FileShare.Read));
            var assembly = Assembly.GetCallingAssembly();
            LogWriter.WriteLine("<entry time=\"{0}\" message=\"{1}, {2}\"/>", DateTime.Now, assembly.FullName, Environment.MachineName);
            string formatString = "<entry ";
            // Tokens are split on semicolons and must match exactly; any other token is skipped.
            // {0} is the time, {1} the message and {2} the assembly, while the machine name is
            // written into the text right here. Example: "{DATETIME};{MESSAGE}" yields <entry
            // time="{0}" message="{1}" />.
            var availableItems = logger.Format.Split(';');
            foreach (var availableItem in availableItems)
            {
                switch (availableItem)
                {
                    case "{DATETIME}":
                        formatString += "time=\"{0}\" ";
                        break;
                    case "{MACHINENAME}":
                        formatString += $"machine=\"{Environment.MachineName}\" ";
                        break;
                    case "{ASSEMBLY}":
                        formatString += "assembly=\"{2}\" ";
                        WriteLog += Write3;
                        break;
                    case "{MESSAGE}":
                        formatString += "message=\"{1}\" ";
                        break;
                }
            }
            // Without the assembly token no handler was subscribed, so Write2 is used; either way
            // Write finds a handler.
            if (WriteLog == null)
            {
                WriteLog += Write2;
            }
            FormatString = formatString += "/>";
        }
        public void Write(LogEntry entry)
        {
            WriteLog(entry);
        }
        private void Write2(LogEntry entry)
        {
            LogWriter.WriteLine(FormatString, DateTime.Now, entry.Message);
            LogWriter.Flush();
        }
        private void Write3(LogEntry entry)
        {
            LogWriter.WriteLine(FormatString, DateTime.Now, entry.Message, entry.CallingAssembly);
            LogWriter.Flush();
        }
        ~FileLogger()
        {
            Dispose(false);
        }
        private StreamWriter LogWriter;

        /// <summary>
        /// Only an explicit Dispose closes the writer; the call from the finalizer releases
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                LogWriter.Dispose();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
