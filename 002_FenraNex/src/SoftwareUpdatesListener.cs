/*
 * Asks the vendor's printer API for the latest version (GET SoftwareUpdatesApiUrl?version=<AppVersion>;
 * XML reply: resultCode 0, version, url) at start, every SoftwareUpdatesPeriodSecs and on demand.
 * A version newer than LastAppVersion (AppVersion when asked on demand) raises
 * SoftwareUpdatesAvailable with its UpdatesInfo; an on-demand check without one raises it with
 * null. InstallUpdates downloads the update into TmpDir and starts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Commons;
using log4net;

namespace FenraNex
{
    public class UpdatesInfo
    {
        public string Version { get; set; }
        public string Url { get; set; }
    }

    public class SoftwareUpdatesListener
    {
        public class SoftwareUpdatesEventArgs : EventArgs
        {
            public UpdatesInfo UpdatesInfo;
        }

        public event EventHandler<SoftwareUpdatesEventArgs> SoftwareUpdatesAvailable = delegate { };

        public SoftwareUpdatesListener(ServiceContext context)
        {
            m_Context = context;
        }

        public void StartListening()
        {
            int secs = m_Context.GetSoftwareUpdatesPeriodSecs();
            if (secs > 0)
            {
                m_Timer = new System.Timers.Timer(secs * 1000.0);
                m_Timer.Elapsed += (s, e) => checkForUpdates(false);
                m_Timer.Start();
            }
            Task.Factory.StartNew(() => checkForUpdates(false), TaskCreationOptions.LongRunning);
        }

        public void CheckForUpdates()
        {
            Task.Factory.StartNew(() => checkForUpdates(true), TaskCreationOptions.LongRunning);
        }

        public void InstallUpdates(UpdatesInfo info)
        {
            try
            {
                string path = m_Context.GetTempFolder() + "\\" + Path.GetFileName(new Uri(info.Url).LocalPath);
                m_Logger.Info("Download update " + info.Version + " from " + info.Url + " to " + path);
                using (var client = new WebClient())
                {
                    client.DownloadFile(info.Url, path);
                }
                using (var p = new Process())
                {
                    p.StartInfo.FileName = path;
                    p.StartInfo.UseShellExecute = false;
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("InstallUpdates() failed.", ex);
            }
        }

        private void checkForUpdates(bool onDemand)
        {
            try
            {
                var wrq = (HttpWebRequest)WebRequest.Create(m_Context.GetSoftwareUpdatesApiUrl() + "?version=" + Uri.EscapeDataString(m_Context.GetProductVersion() ?? ""));
                wrq.Method = "GET";
                wrq.UserAgent = "Darwin";
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                using (var response = (HttpWebResponse)wrq.GetResponse())
                {
                    doc.Load(response.GetResponseStream());
                }
                int resultCode = XmlUtils.GetElementValue(doc.DocumentElement, "resultCode", 1);
                if (resultCode != 0)
                {
                    throw new Exception("Updates check failed. Result=" + resultCode);
                }
                var info = new UpdatesInfo()
                {
                    Version = XmlUtils.GetElementValue(doc.DocumentElement, "version", ""),
                    Url = XmlUtils.GetElementValue(doc.DocumentElement, "url", "")
                };
                string current = onDemand ? m_Context.GetProductVersion() : m_Context.GetLastProductVersion();
                m_Logger.Info("Offered version " + info.Version + ", current " + current);
                if (new Version(info.Version) > new Version(current))
                {
                    SoftwareUpdatesAvailable(this, new SoftwareUpdatesEventArgs() { UpdatesInfo = info });
                }
                else if (onDemand)
                {
                    SoftwareUpdatesAvailable(this, new SoftwareUpdatesEventArgs() { UpdatesInfo = null });
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("checkForUpdates() failed.", ex);
            }
        }

        private ServiceContext m_Context;
        private System.Timers.Timer m_Timer;
        private ILog m_Logger = LogManager.GetLogger(typeof(SoftwareUpdatesListener));
    }
}
