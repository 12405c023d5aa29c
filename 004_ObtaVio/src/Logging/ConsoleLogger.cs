/*
 * Console sink for Logger. The constructor prints a header line, then turns the
 * semicolon-separated tokens of LogElement.Format into a composite format string and picks the
 * writer method that fills it.
 */
using System;
using System.Reflection;

namespace ObtaVio.Logging {
	internal class ConsoleLogger : ILogger, IDisposable {
		public ConsoleLogger(LogElement logger) {
			var assembly = Assembly.GetCallingAssembly();
			Console.WriteLine("[{0}] {1}, {2}", DateTime.Now, assembly.FullName, Environment.MachineName);

			string format = "";
			// Tokens map to {0} for time, {1} for message and {2} for assembly. The machine name
			// is inlined as text and unknown tokens are dropped, so "{DATETIME};{MESSAGE}" gives
			// "[{0}] {1} ".
			foreach (var arg in logger.Format.Split(';')) {
				switch (arg) {
					case "{DATETIME}":
						format += "[{0}] ";
						break;

					case "{MACHINENAME}":
						format += $"{Environment.MachineName} ";
						break;

					case "{ASSEMBLY}":
						format += "{2} ";
						WriteLog += Write3;
						break;

					case "{MESSAGE}":
						format += "{1} ";
						break;

					default:
						break;
				}
			}

			// Without {ASSEMBLY}, the two-argument writer is used, so WriteLog is set before Write
			// ever runs.
			if (WriteLog == null) {
				WriteLog += Write2;
			}

			FormatString = format;
		}

		public void Write(LogEntry entry) {
			WriteLog.Invoke(entry);
		}

		void Write2(LogEntry entry) {
			Console.WriteLine(FormatString, DateTime.Now.ToString("HH:mm:ss"), entry.Message);
		}

		void Write3(LogEntry entry) {
			Console.WriteLine(FormatString, DateTime.Now.ToString("HH:mm:ss"), entry.Message, entry.CallingAssembly);
		}

		~ConsoleLogger() {
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing) {
		}

		public void Dispose() {
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		private delegate void WriteLogEntry(LogEntry entry);
		private event WriteLogEntry WriteLog;
		private string FormatString = "[{0}] {1}";
	}
}
