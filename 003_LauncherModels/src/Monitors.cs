/*
 * Snapshots the attached screens once, when the Monitors type is first used, and pairs each with
 * its pixel size read through ResolutionFinder; it can also launch the client with a
 * display-showing argument.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

namespace Launcher.Models{
    public enum LauncherMode
    {
        /// <summary>
        /// None is -1, so the later members take 0, 1 and 2; LauncherSettings maps unknown stored
        /// values to None.
        /// </summary>
        None = -1,
        HMD,
        Cave,
        Untracked,
    }
    public static class Monitors
    {
        private static Screen[] screens;

        public static Screen[] Screens
        {
            get { return screens; }
            // MonitorInfos is filled in the same order as the screens; a screen whose device
            // context cannot be created gets 0 by 0.
            private set { MonitorInfos = value.Select(s => { Rectangle res = ResolutionFinder.GetResolution(s.DeviceName); return new MonitorInfo(res.Size.Width, res.Size.Height); }).ToArray(); screens = value; }
        }

        public static MonitorInfo[] MonitorInfos { get; private set; }

        
        static Monitors() {Screens = Screen.AllScreens;}

        /// <summary>
        /// Starts an instance of MoreViz with the arguments -showDisplays 10000.
        /// </summary>
        public static void Show()
        {
            string arguments = " -showDisplays 10000";
            // Resolved from the folder holding this assembly, one level up and then into Client.
            string clientPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\Client\moreViz.exe");
            try
            {
                Utils.Log("Starting moreViz with parameters: " + clientPath + " " + arguments);
                ProcessStartInfo info = new ProcessStartInfo { FileName = clientPath, Arguments = arguments };
                Process clientInstance = new ClientProcess { StartInfo = info, EnableRaisingEvents = true };
                // The process is started and not waited on; failures such as a missing executable
                // are only logged.
                clientInstance.Start();
            }
            catch (Exception e)
            {
                Utils.Log($"Couldn't launch MoreViz command for Enumeration in {Path.GetFullPath(clientPath)} :\n{e.Message}");
            }
        }
    }

    public class MonitorInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public MonitorInfo(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
