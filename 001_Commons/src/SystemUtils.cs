using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Commons
{
    public static class SystemUtils
    {
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const int SW_RESTORE = 9;

        /// <summary>
        /// Whether the tray's IPC server publishes its uploaders on the given port: a Ping through the channel.
        /// </summary>
        public static bool RemoteServiceExists(string portName)
        {
            try
            {
                var service = (IRemoteService)Activator.GetObject(typeof(IRemoteService), "ipc://" + portName + "/PdfUploader");
                service.Ping();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Process GetProcessByName(string name)
        {
            return Process.GetProcesses().FirstOrDefault(p => p.Id != Process.GetCurrentProcess().Id && runsProgram(p, name));
        }

        /// <summary>
        /// Under Mono every program runs as the process "mono": the program is the .exe named on its command line.
        /// A process that ends while the list is read runs nothing.
        /// </summary>
        private static bool runsProgram(Process process, string name)
        {
            try
            {
                return process.ProcessName == name || File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0')
                    .Any(a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && Path.GetFileNameWithoutExtension(a.Replace('\\', '/')) == name);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void ShowProcessWindow(Process process)
        {
            IntPtr handle = process.MainWindowHandle;
            if (handle == IntPtr.Zero)
                return;
            ShowWindow(handle, SW_RESTORE);
            SetForegroundWindow(handle);
        }

        public static void Clear(DirectoryInfo dir)
        {
            if (!dir.Exists)
                return;
            foreach (FileInfo file in dir.GetFiles())
                file.Delete();
            foreach (DirectoryInfo subDir in dir.GetDirectories())
                subDir.Delete(true);
        }
    }
}
