/*
 * Watches a folder for newly created files and hands them one at a time to the
 * DroppedFilesProcessor on a background thread. Start creates the watcher, starts the worker
 * thread and queues any files already in the folder. onFileCreated runs on the watcher's thread;
 * it drops repeat events for a path seen within the hot folder delay, appends the path to the
 * shared m_Files queue under lock, and signals m_FileEnqeued. The worker in process takes paths in
 * arrival order, waits the delay so copying can finish, then passes each file on. Stop undoes
 * Start, and Reset restarts only a running watcher.
 */
using Commons;
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FenraNex
{
    public class HotFolderProcessor
    {
        /// <summary>
        /// Auto-reset: each Set wakes at most one WaitOne, and a Set made while the worker is busy
        /// stays pending until its next wait, so a signal is not lost.
        /// </summary>
        AutoResetEvent m_FileEnqeued = new AutoResetEvent(false);
        DroppedFilesProcessor m_FileProcessor;
        FileSystemWatcher m_Watcher;
        /// <summary>
        /// First-in-first-out queue of full paths shared by Start, the watcher callback and the
        /// worker; access is guarded by locking the list itself.
        /// </summary>
        List<string> m_Files = new List<string>();
        Thread m_ProcessThread;
        bool m_Cancelled = false;
        /// <summary>
        /// Lower-cased path mapped to the time of its last accepted Created event, used to drop
        /// repeats; entries older than 30 minutes are pruned on each event.
        /// </summary>
        Dictionary<string,DateTime> m_ProcessedFiles = new Dictionary<string, DateTime>();
        ILog m_Logger = LogManager.GetLogger(typeof(HotFolderProcessor));

        public HotFolderProcessor(DroppedFilesProcessor fileProcessor)
        {
            m_FileProcessor = fileProcessor;
        }

        public TAppContext Context
        {
            get
            {
                return m_FileProcessor.Context;
            }
        }

        /// <summary>
        /// Saves the choice only on OK; a running watcher keeps the folder it was created with
        /// until Reset restarts it.
        /// </summary>
        public void SelectHotFolder()
        {
            using( var fb = new FolderBrowserDialog() )
            {
                fb.Description = "Please select Hot Folder";
                var curVal = m_FileProcessor.Context.GetHotFolder();
                if( !string.IsNullOrWhiteSpace(curVal) )
                    fb.SelectedPath = curVal;
                fb.ShowNewFolderButton = true;

                if( fb.ShowDialog() == DialogResult.OK )
                {
                    m_FileProcessor.Context.SetHotFolder(fb.SelectedPath);
                }
            }
        }

        public void OpenHotFolder()
        {
            try
            {
                string folderName = m_FileProcessor.Context.GetHotFolder();
                if( string.IsNullOrWhiteSpace(folderName) )
                {
                    // Default is a subfolder of the user's Personal folder with a trailing
                    // separator; CreateDirectory does nothing if it already exists, and the path
                    // is saved so later calls reuse it.
                    folderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "zenvorio") + Path.DirectorySeparatorChar;
                    Directory.CreateDirectory(folderName);
                    m_FileProcessor.Context.SetHotFolder(folderName);
                }

                Process cmd = new Process();
                cmd.StartInfo.FileName = "explorer.exe";
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.Arguments = folderName;
                cmd.Start();
            }
            catch(Exception ex)
            {
                m_Logger.Error("OpenHotFolder() failed.",ex);
            }
        }

        /// <summary>
        /// A stopped processor stays stopped; a running one is rebuilt on the currently configured
        /// folder.
        /// </summary>
        public void Reset()
        {
            if( IsStarted() )
            {
                Stop();
                Start();
            }
        }

        /// <summary>
        /// Both Stop and Start's failure path set m_Watcher to null, so either leaves this false.
        /// </summary>
        public bool IsStarted()
        {
            return m_Watcher != null && m_Watcher.EnableRaisingEvents;
        }

        public void Start()
        {
            try
            {
                string folderName = m_FileProcessor.Context.GetHotFolder();
                if( string.IsNullOrWhiteSpace(folderName) )
                {
                    // use default folder
                    folderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "zenvorio") + Path.DirectorySeparatorChar;
                    Directory.CreateDirectory(folderName);
                    m_FileProcessor.Context.SetHotFolder(folderName);
                }

                if( !string.IsNullOrWhiteSpace(folderName) )
                {
                    // The FileName filter covers name changes, but only Created is handled, which
                    // also fires for files moved in.
                    m_Watcher = new FileSystemWatcher(folderName);
                    m_Watcher.NotifyFilter = NotifyFilters.FileName;
                    m_Watcher.Created += new FileSystemEventHandler(onFileCreated);
                    m_Watcher.EnableRaisingEvents = true;

                    // Cleared before the thread starts so a restart after Stop does not exit the
                    // new loop at once.
                    m_Cancelled = false;
                    m_ProcessThread = new Thread(process);
                    m_ProcessThread.Start();

                    // Files already in the folder when watching begins are queued so they are
                    // processed too.
                    lock( m_Files )
                    {
                        DirectoryInfo d = new DirectoryInfo(folderName);
                        foreach( var f in d.GetFiles() )
                            m_Files.Add(f.FullName);
                    }

                    // Wakes the worker only when the startup scan or an early event queued
                    // something.
                    if( m_Files.Count > 0 )
                        m_FileEnqeued.Set();
                }
                else
                    m_Logger.Warn("Start() failed. Empty hot folder name.");
            }
            catch(Exception ex)
            {
                m_Logger.Error("Start() failed.",ex);

                // Undoes the watcher so IsStarted reports false after a failed Start.
                if( m_Watcher != null )
                {
                    m_Watcher.EnableRaisingEvents = false;
                    m_Watcher.Dispose();
                    m_Watcher = null;
                }
                if( m_ProcessThread != null )
                {
                    m_ProcessThread = null;
                }
            }
        }

        /// <summary>
        /// Does nothing if not started. The worker checks m_Cancelled only at the top of its loop,
        /// so one blocked in WaitOne, sleeping or processing a file may not finish within the 1000
        /// ms join and is then aborted.
        /// </summary>
        public void Stop()
        {
            if( m_Watcher != null )
            {
                m_Watcher.EnableRaisingEvents = false;
                m_Watcher.Dispose();
                m_Watcher = null;

                m_Files.Clear();
                m_Cancelled = true;

                if( !m_ProcessThread.Join(1000) )
                    m_ProcessThread.Abort();

                m_ProcessThread = null;
            }
        }

        // The created event is thrown when a file is moved into the watched folder.
        // It does not mean that the file is ready
        // Make sure that you wait a fraction of second before picking it up,
        // enough for the file to be entirely written.
        private void onFileCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                DateTime now = DateTime.Now;

                lock( m_ProcessedFiles )
                {
                    // Lower-casing makes paths that differ only in case share one entry.
                    string fn = e.FullPath.ToLower();
                    if( m_ProcessedFiles.ContainsKey(fn) )
                    {
                        // Example with a 5 s delay: an event at 10:00:00 is accepted, one for the
                        // same file at 10:00:03 is dropped, one at 10:00:06 is accepted. A dropped
                        // event does not refresh the stored time.
                        if( (now - m_ProcessedFiles[fn]).TotalSeconds < m_FileProcessor.Context.GetHotFolderDelay() )
                        {
                            // skip the file because it has been processed recently
                            return;
                        }
                    }

                    m_ProcessedFiles[fn] = now;

                    // Keys are collected first because the dictionary cannot be changed while
                    // enumerating it.
                    var oldKeys = new List<string>();
                    foreach( string key in m_ProcessedFiles.Keys )
                    {
                        if( (now-m_ProcessedFiles[key]).TotalMinutes > 30 )
                            oldKeys.Add(key);
                    }
                    foreach( var key in oldKeys )
                        m_ProcessedFiles.Remove(key);
                }

                lock( m_Files )
                {
                    m_Files.Add(e.FullPath);
                }

                // Signalled after the queue lock is released so the woken worker can take the file
                // at once.
                m_FileEnqeued.Set();
            }
            catch(Exception ex)
            {
                m_Logger.Error("onFileCreated() failed.", ex);
            }
        }

        private void process()
        {
            while( !m_Cancelled )
            {
                string file = null;

                lock( m_Files )
                {
                    if( m_Files.Count > 0 )
                    {
                        file = m_Files[0];
                        m_Files.RemoveAt(0);
                    }
                }

                // Empty queue: block until signalled, then loop to recheck the cancel flag and the
                // queue.
                if( file == null )
                {
                    m_FileEnqeued.WaitOne();
                    continue;
                }

                // wait for a time long enough for the file to be copied
                Thread.Sleep(m_FileProcessor.Context.GetHotFolderDelay()*1000);

                // The delay in seconds is applied before every file, e.g. 3 s gives a 3000 ms
                // sleep, so N queued files take at least N times the delay.
                m_Logger.Info("Enqueue "+file+" for processing");
                m_FileProcessor.Process(new string [] {file}, true );
            }
        }
    }
}
