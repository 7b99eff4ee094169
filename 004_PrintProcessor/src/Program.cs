/*
 * Starts the print processor's window. It sets up visual styles, an app context and logging, and
 * hooks application events that only write log entries. It reads an optional project name and
 * auto-open flag from the command line, then runs the main form until it closes. Afterwards it
 * deletes that project's temp files, and it always shuts logging down last.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Commons;
using log4net;

namespace PrintProcessor {
    static class Program {
        [STAThread]
        static void Main() {
            try {
                Thread.CurrentThread.Name = "MainGUI";
                // These two calls must come before any window is created, or
                // SetCompatibleTextRenderingDefault throws.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                TAppContext appContext = new TAppContext("PrintProcessor", null);
                Logger.Init(appContext);
                Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                Application.ThreadExit += new EventHandler(Application_ThreadExit);
                string project = "";
                bool autoOpenFlag = false;
                // Index 0 holds the executable path, so the project is args[1]. Any third
                // argument, whatever its value, turns on auto-open.
                string[] args = Environment.GetCommandLineArgs();
                if( args.Length>1 ) {
                    project = args[1];
                    if (args.Length > 2)
                        autoOpenFlag = true;
                }
                Application.Run(new ResizableForm(appContext, project, autoOpenFlag));
                LogManager.GetLogger(typeof(Program)).Info("Main form exited");
                if (project.Length > 0) {
                    try {
                        DirectoryInfo tempDirInfo = new DirectoryInfo(appContext.GetTempFolder());
                        // For project "Job1" this removes files such as "Job1.pdf" in the temp
                        // folder, then the "Job1" subfolder with its contents. Failures are
                        // logged, not rethrown.
                        foreach (FileInfo file in tempDirInfo.GetFiles(project + ".*")) {
                            file.Delete();
                        }
                        System.IO.Directory.Delete(appContext.GetTempFolder() + "\\" + project, true);
                    } catch (Exception ex) {
                        LogManager.GetLogger(typeof(Program)).Error("Can't delete temp files:", ex);
                    }
                }
            } finally {
                // Runs even if startup or the form throws.
                Logger.Destroy();
            }
        }

        private static void Application_ThreadExit(object sender, EventArgs e) {
            LogManager.GetLogger(typeof(Program)).Info("Application_ThreadExit");
        }

        /// <summary>
        /// With this handler attached, UI-thread exceptions are logged and do not end the app.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
            LogManager.GetLogger(typeof(Program)).Error("Application_ThreadException ", e.Exception);
        }

        private static void Application_ApplicationExit(object sender, EventArgs e) {
            LogManager.GetLogger(typeof(Program)).Info("Application_ApplicationExit");
        }
    }
}
