using System;
using System.Collections.Generic;

namespace FenraNex
{
    public class Report
    {
        public enum ReportType
        {
            Invoice,
            PurchaseOrder
        }

        public ReportType Type { get { throw new NotImplementedException(); } } // TODO #6
    }

    public class ReportsManager
    {
        public bool Update() { throw new NotImplementedException(); } // TODO #6
        public Report GetDefaultReport(string docType) { throw new NotImplementedException(); } // TODO #6
        public List<Report> GetReports(Report.ReportType type) { throw new NotImplementedException(); } // TODO #6
    }
}
