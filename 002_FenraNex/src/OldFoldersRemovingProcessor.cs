/*
 * Deletes aged subfolders from the application's temp and sent folders, once at startup and then
 * once a day. StartUp runs one pass on the calling thread, then arms a repeating
 * System.Timers.Timer whose Elapsed handler runs the same pass on a thread-pool thread. Each pass
 * works out a cutoff date from the context's removal period. It then removes whole folder trees
 * created before that date, logging and skipping any folder that fails to delete.
 */
using System;
using System.IO;
using Commons;

namespace FenraNex
{
    class OldFoldersRemovingProcessor
    {
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(OldFoldersRemovingProcessor));

        /// <summary>
        /// Supplies the removal period in days and both folder paths; all three are read through
        /// the context on every pass rather than cached here.
        /// </summary>
        private TAppContext m_Context;
        private System.Timers.Timer m_Timer;

        public OldFoldersRemovingProcessor(Commons.TAppContext context)
        {
            m_Context = context;
        }

        public void StartUp()
        {
            doRemoveOldFolders();
            // The interval is one day in milliseconds: 24*60*60*1000 = 86,400,000. The first pass
            // has already run just above, so the timer only covers later passes.
            m_Timer = new System.Timers.Timer(24 * 60 * 60 * 1000);
            m_Timer.Elapsed += onTimer;
            m_Timer.AutoReset = true;
            m_Timer.Enabled = true;
        }

        private void onTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            doRemoveOldFolders();
        }

        protected void doRemoveOldFolders()
        {
            try
            {
                m_Logger.Info("doRemoveOldFolders " + m_Context.GetOldFoldersRemovingPeriod());
                // Example: a period of 7 at 10:00 on the 10th gives a cutoff of 10:00 on the 3rd.
                // A period of 0 makes the cutoff the current moment, so any subfolder created
                // before it qualifies.
                DateTime minDate = DateTime.Now.AddDays(-m_Context.GetOldFoldersRemovingPeriod());
                m_Logger.Info("minDate " + minDate);

                DirectoryInfo tempDirecrory = new DirectoryInfo(m_Context.GetTempFolder());
                var tempSubDirectorys = tempDirecrory.GetDirectories();
                foreach (var subDirectory in tempSubDirectorys)
                {
                    m_Logger.Info("subDirectory.CreationTime " + subDirectory.CreationTime);
                    // Only direct subfolders are compared, by their local creation time; files
                    // lying directly in the folder are never touched.
                    if (subDirectory.CreationTime < minDate)
                    {
                        try
                        {
                            // The recursive delete removes the folder with all its contents. An
                            // error on one folder is logged and the loop moves on to the next.
                            subDirectory.Delete(true);
                            m_Logger.Info("deleted ");
                        }
                        catch (Exception ex)
                        {
                            m_Logger.Error("delete " + subDirectory.FullName + " failed.", ex);
                        }
                    }

                }

                // Reached only if the temp pass did not throw outside its per-folder try. When the
                // temp folder cannot be listed, the outer catch ends the run and the sent folder
                // waits for the next pass.
                DirectoryInfo srntDirecrory = new DirectoryInfo(m_Context.GetSentFolder());
                var srntSubDirectorys = srntDirecrory.GetDirectories();
                foreach (var subDirectory in srntSubDirectorys)
                {
                    m_Logger.Info("subDirectory.CreationTime " + subDirectory.CreationTime);
                    if (subDirectory.CreationTime < minDate)
                    {
                        try
                        {
                            subDirectory.Delete(true);
                            m_Logger.Info("deleted ");
                        }
                        catch (Exception ex)
                        {
                            m_Logger.Error("delete " + subDirectory.FullName + " failed.", ex);
                        }
                    }

                }



            }
            catch (Exception e)
            {
                m_Logger.Error("doRemoveOldFolders() failed.", e);
            }
        }

    }
}
