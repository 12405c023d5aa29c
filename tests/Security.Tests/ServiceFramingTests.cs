using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Connection;
using Launcher.Models;
using LauncherService;
using Xunit;

namespace Security.Tests
{
    public class ServiceFramingTests
    {
        [DllImport("libc")]
        private static extern void _exit(int status);

        /// <summary>
        /// The programs' listeners run until the process ends, and Mono aborts them at exit,
        /// which their FailFast watch turns into a crash; so the process ends before that.
        /// </summary>
        internal static void EndProcessBeforeListenersAbort()
        {
            AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        }

        private static void OnProcessExit(object sender, EventArgs e) => _exit(Environment.ExitCode);

        private static string ReadLog(string path, long from)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(from, SeekOrigin.Begin);
                    return new StreamReader(stream).ReadToEnd();
                }
            }
            catch (IOException)
            {
                return "";
            }
        }

        [Fact]
        public async Task CommandLargerThanTheFirstChunkReachesTheService()
        {
            string logPath = Utils.GetSettingsPath(Utils.ClientName + "Launcher.log");
            long logStart = File.Exists(logPath) ? new FileInfo(logPath).Length : 0;
            string received = $"Received {Command.StopClient} command from 127.0.0.1";

            // The listeners block pool threads for good, and Mono completes a connect on the
            // pool; without spare threads it may not come within SendCommand's 200 ms.
            ThreadPool.SetMinThreads(16, 16);
            DiscoveryService.Init(new string[0]);
            EndProcessBeforeListenersAbort();
            DateTime deadline = DateTime.Now.AddSeconds(5);
            bool sent = false;
            while (!sent && DateTime.Now < deadline)
            {
                sent = TcpConnection.SendCommand(new IPEndPoint(IPAddress.Loopback, Ports.TcpPort), Command.StopClient, new byte[200000]);
                if (!sent)
                {
                    // The service's listener starts on its own task and may not be up yet.
                    await Task.Delay(100);
                }
            }

            Assert.True(sent);
            while (!ReadLog(logPath, logStart).Contains(received) && DateTime.Now < deadline)
            {
                await Task.Delay(100);
            }
            Assert.Contains(received, ReadLog(logPath, logStart));
        }
    }
}
