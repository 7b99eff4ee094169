/*
 * Starts the Windows Forms application only when no other process holds the named "FenraNex"
 * mutex, and then runs a ServiceForm on the current thread until it closes.
 */
using System;
using System.Windows.Forms;

using Microsoft.Win32;

namespace FenraNex
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.Threading.Mutex mutexMe = new System.Threading.Mutex(false, "FenraNex");
            try
            {
                // A zero timeout makes this a non-blocking check: if another instance already owns
                // the mutex, this returns false and Main goes straight to the finally block and
                // exits without opening a window.
                if (mutexMe.WaitOne(0, false))
                {
                    System.Threading.Thread.CurrentThread.Name = "MainGUI";

                    Control.CheckForIllegalCrossThreadCalls = true;

                    WindowsFormsSynchronizationContext.AutoInstall = false;

                    //引入启动参数，用于决定是否显示界面
                    string[] args = System.Environment.GetCommandLineArgs();

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    SystemEvents.DisplaySettingsChanged   += (o,ev) => { };
                    SystemEvents.DisplaySettingsChanging  += (o,ev) => { };
                    SystemEvents.UserPreferenceChanged    += (o,ev) => { };
                    // GetCommandLineArgs puts the program path in element 0, so a length of 1
                    // means no arguments were given and true is passed.
                    Application.Run(new ServiceForm(args.Length <= 1));
                }
            }
            finally
            {
                if (mutexMe != null)
                {
                    mutexMe.Close();
                    mutexMe = null;
                }
            }
        }
    }
}
