using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Commons;
using log4net;
using Newtonsoft.Json.Linq;
using ReportRenderer;

namespace FenraNex
{
    /// <summary>One report definition file of the local reports folder; its type comes from the definition.</summary>
    public class Report
    {
        public enum ReportType
        {
            Invoice,
            PurchaseOrder
        }

        public Report(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
            Type = (ReportType)Enum.Parse(typeof(ReportType), new ReportDocument(filePath).Type, true);
        }

        public string FileName { get; private set; }
        public string FilePath { get; private set; }
        public ReportType Type { get; private set; }
    }

    /// <summary>
    /// Keeps the report definitions served at ServiceContext.ReportsURL (a list {"objects":[{name, url, updated}]})
    /// in InvoicesBaseFolder\Reports\ and picks the report a document prints with.
    /// </summary>
    public class ReportsManager
    {
        private ILog m_Logger = LogManager.GetLogger(typeof(ReportsManager));
        private ServiceContext m_Context;
        private List<Report> m_Reports = new List<Report>();

        public ReportsManager(ServiceContext context)
        {
            m_Context = context;
        }

        /// <summary>
        /// Downloads the definitions that are new or changed at the server, then loads the local folder. Without
        /// the server the local copies are used; false when there is no report at all.
        /// </summary>
        public bool Update()
        {
            string folder = m_Context.InvoicesBaseFolder + "Reports\\";
            lock (m_Reports)
            {
                Directory.CreateDirectory(folder);
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        JObject list = JObject.Parse(client.DownloadString(m_Context.ReportsURL + "?format=json&limit=0"));
                        foreach (JToken item in list["objects"])
                        {
                            string path = folder + Path.GetFileName((string)item["name"]);
                            DateTime updated = (DateTime)item["updated"];
                            if (!File.Exists(path) || File.GetLastWriteTimeUtc(path) < updated)
                            {
                                m_Logger.Info("Download report " + item["name"]);
                                File.WriteAllBytes(path, client.DownloadData((string)item["url"]));
                                File.SetLastWriteTimeUtc(path, updated);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Warn("Reports update from " + m_Context.ReportsURL + " failed, the local reports are used", ex);
                }

                m_Reports.Clear();
                foreach (string path in Directory.GetFiles(folder, "*.xml").OrderBy(p => p))
                {
                    m_Reports.Add(new Report(path));
                }
                m_Logger.Info(m_Reports.Count + " report(s) in " + folder);
                return m_Reports.Count > 0;
            }
        }

        /// <summary>The report last chosen for the document type (any type), else the first one of that type.</summary>
        public Report GetDefaultReport(string docType)
        {
            string fileName = m_Context.GetLastReportFileName(docType);
            lock (m_Reports)
            {
                Report report = m_Reports.Find(r => r.FileName.Equals(fileName, StringComparison.InvariantCultureIgnoreCase));
                if (report != null)
                    return report;
            }
            List<Report> reports = GetReports("purchase_order".Equals(docType, StringComparison.InvariantCultureIgnoreCase) ? Report.ReportType.PurchaseOrder : Report.ReportType.Invoice);
            return reports.Count > 0 ? reports[0] : null;
        }

        public List<Report> GetReports(Report.ReportType type)
        {
            lock (m_Reports)
            {
                return m_Reports.FindAll(r => r.Type == type);
            }
        }
    }
}
