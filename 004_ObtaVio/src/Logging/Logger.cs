/*
 * Queues formatted log entries from any thread. One background thread passes each entry, in order,
 * to every sink built from the configured LogElement list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using ObtaVio.Sources.Models;

namespace ObtaVio.Logging {
	[Serializable]
	public class LogEntry {
		public string Message { get; private set; }
		public string CallingAssembly { get; private set; }

		/// <summary>
		/// With no parameters the line is kept verbatim, so braces in it are not read as
		/// placeholders. WriteLine(Exception) relies on this by passing an empty array.
		/// </summary>
		public LogEntry(string callingAssembly, string line, params object[] parameters) {
			if (parameters == null || parameters.Length < 1) {
				Message = line;
			} else {
				Message = string.Format(line, parameters);
			}

			CallingAssembly = callingAssembly;
		}
	}

	public static class Logger {
		static Logger() {
			LogQueue = new Queue<LogEntry>();

			var loggers = new List<ILogger>();

			foreach (LogElement logger in StringResources.Loggers) {
				// Type must resolve to an ILogger that has a constructor taking a LogElement.
				var instance = Activator.CreateInstance(Type.GetType(logger.Type), new object[] { logger }) as ILogger;
				loggers.Add(instance);
			}

			Loggers = loggers.ToArray();

			var worker = new Thread(Worker) { IsBackground = true, Priority = ThreadPriority.BelowNormal };
			worker.Start();
		}

		public static void WriteLine(string line, params object[] parameters) {
			var entry = new LogEntry(Assembly.GetCallingAssembly().FullName, line, parameters);

			if (entry != null) {
				lock (LogQueue) {
					LogQueue.Enqueue(entry);
				}
			}
		}

		public static void WriteLine(Exception e) {
			WriteLine(e.ToString(), new object[] { });
		}

		/// <summary>
		/// Polls the queue and sleeps 100 ms when it is empty. The lock covers only the dequeue, so
		/// slow sinks never block callers of WriteLine.
		/// </summary>
		private static void Worker() {
			while (true) {
				LogEntry item = null;
				lock (LogQueue) {
					if (LogQueue.Count > 0) {
						item = LogQueue.Dequeue();
					}
				}

				if (item == null) {
					Thread.Sleep(100);
					continue;
				}

				foreach (var logger in Loggers) {
					logger.Write(item);
				}
			}
		}

		private static ILogger[] Loggers;
		private static Queue<LogEntry> LogQueue;
	}
}
