using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Commons;
using FenraNex.Services;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>
    /// The QuickBooks Online stand-in (stubs/QuickBooksOnline) on a free port over a copy of its company data, and a
    /// reports listing as the vendor stand-in serves it (GET reports/ → {"objects":[{name,url,updated}]}, GET reports/&lt;file&gt;)
    /// over a copy of stubs/VendorServer/data/reports.
    /// </summary>
    public class PrintingServers : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "reports-tests-" + Guid.NewGuid());
        public readonly string CompanyFile;
        public readonly string ServedReports;
        public readonly string QboUrl;
        public readonly string ReportsUrl;
        private readonly Process m_Qbo;
        private readonly HttpListener m_Reports = new HttpListener();

        public PrintingServers()
        {
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            Directory.CreateDirectory(Root);
            CompanyFile = Path.Combine(Root, "company.xml");
            File.Copy(Path.Combine(repo, "stubs", "QuickBooksOnline", "company.xml"), CompanyFile);
            ServedReports = Path.Combine(Root, "served");
            Directory.CreateDirectory(ServedReports);
            foreach (string file in Directory.GetFiles(Path.Combine(repo, "stubs", "VendorServer", "data", "reports")))
                File.Copy(file, Path.Combine(ServedReports, Path.GetFileName(file)));

            QboUrl = "http://127.0.0.1:" + TestServer.FreePort() + "/";
            m_Qbo = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(repo, "stubs", "QuickBooksOnline", "bin", "QuickBooksOnline.exe") + "\" \"" + CompanyFile + "\" " + new Uri(QboUrl).Port)
            { UseShellExecute = false, RedirectStandardOutput = true });
            m_Qbo.OutputDataReceived += (s, e) => { };
            m_Qbo.BeginOutputReadLine();

            ReportsUrl = "http://127.0.0.1:" + TestServer.FreePort() + "/reports/";
            m_Reports.Prefixes.Add(ReportsUrl);
            m_Reports.Start();
            new Thread(serveReports) { IsBackground = true }.Start();

            var watch = Stopwatch.StartNew();
            while (!answers(QboUrl + "stub/unauthorized"))
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "QuickBooks Online stand-in did not start");
                Thread.Sleep(200);
            }
        }

        public void SetQboUnauthorized(bool on)
        {
            using (var client = new WebClient())
                client.DownloadString(QboUrl + "stub/unauthorized?on=" + (on ? 1 : 0));
        }

        /// <summary>Removes an entity from the stand-in's data: the service then reports it deleted.</summary>
        public void DeleteAtService(string entity, string id)
        {
            XDocument doc = XDocument.Load(CompanyFile);
            doc.Root.Element("Entities").Elements(entity).First(e => (string)e.Element("Id") == id).Remove();
            doc.Save(CompanyFile);
        }

        private void serveReports()
        {
            while (m_Reports.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_Reports.GetContext(); } catch (Exception) { return; }
                string name = ctx.Request.Url.AbsolutePath.Substring("/reports/".Length);
                byte[] body;
                if (name.Length == 0)
                    body = Encoding.UTF8.GetBytes("{\"objects\":[" + string.Join(",", Directory.GetFiles(ServedReports).OrderBy(f => f).Select(f =>
                        "{\"name\":\"" + Path.GetFileName(f) + "\",\"url\":\"" + ReportsUrl + Path.GetFileName(f) + "\",\"updated\":\"" + File.GetLastWriteTimeUtc(f).ToString("s") + "\"}")) + "]}");
                else
                    body = File.ReadAllBytes(Path.Combine(ServedReports, name));
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        private static bool answers(string url)
        {
            try { using (var client = new WebClient()) client.DownloadString(url); return true; }
            catch (WebException) { return false; }
        }

        public void Dispose()
        {
            m_Reports.Close();
            m_Qbo.Kill();
            m_Qbo.WaitForExit(5000);
            Directory.Delete(Root, true);
        }
    }

    [Collection("Tray")]
    public class InvoicePrintingTests : IClassFixture<PrintingServers>, IDisposable
    {
        private class ProgressRecorder : IOperationProgressUI
        {
            public readonly List<string> States = new List<string>();
            public void ShowState(string msg, bool isError) { lock (States) States.Add(msg); }
        }

        private readonly TrayFixture m_Tray;
        private readonly PrintingServers m_Servers;
        private readonly TestContext m_Context;
        private readonly InvoicesProcessor m_Hub;
        private readonly string m_BaseFolder;

        public InvoicePrintingTests(TrayFixture tray, PrintingServers servers)
        {
            m_Tray = tray;
            m_Servers = servers;
            File.Delete(Path.Combine(m_Tray.InstallDir, "PrintProcessor.args"));
            m_BaseFolder = Path.Combine(servers.Root, Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_BaseFolder);
            m_Tray.Set("InvoicesBaseFolder", m_BaseFolder);
            m_Tray.Set("ReportsUrl", servers.ReportsUrl);
            m_Tray.Set("QBQueryURL", servers.QboUrl + "v3/company/");
            m_Tray.Set("QBConsumerKey", "qyprdStubConsumerKey");
            m_Tray.Set("QBConsumerSecret", "stubConsumerSecret0123");
            m_Tray.Set("QBAccessToken", "qyprdStubAccessToken0001");
            m_Tray.Set("QBAccessSecret", "stubAccessSecret0001");
            m_Tray.Set("QBAccessTokenDate", DateTime.Now.ToString());
            m_Tray.Set("QBCompanyId", "9130347246421581");
            m_Tray.Set("QBPONumberFieldName", "PO Number");
            m_Tray.Set("QBCheckInvoicesDateTime", new DateTime(2020, 1, 1).ToString());
            m_Tray.Set("QBCheckPurchaseOrdersDateTime", new DateTime(2020, 1, 1).ToString());
            m_Tray.Set("AuthToken", "a1b2c3d4e5f60718293a4b5c6d7e8f90");
            m_Tray.Set("invoiceLastReportFileName", "");
            m_Tray.Set("purchase_orderLastReportFileName", "");
            m_Tray.Set("LastReportFileName", "");

            // a context made now reads InvoicesBaseFolder and ReportsUrl; its hub lists the stand-in's documents
            m_Context = new TestContext();
            m_Hub = m_Context.GetInvoicesProcessor();
            m_Hub.EnableServiceProcessor(ServiceType.QuickBooksOnline);
            m_Hub.CheckForInvoices(ServiceType.QuickBooksOnline, false);
        }

        public void Dispose()
        {
            m_Hub.ShutDown();
        }

        private static bool waitFor(Func<bool> condition, int ms = 30000)
        {
            return TestServer.WaitFor(condition, ms);
        }

        private XElement texts(string id)
        {
            return XDocument.Load(Path.Combine(m_Context.GetTempFolder(), id, "texts.xml")).Root;
        }

        private Report defaultReport(string docType)
        {
            ReportsManager reports = m_Hub.GetReportsManager();
            Assert.True(reports.Update());
            return reports.GetDefaultReport(docType);
        }

        [Fact]
        public void PrintingAnInvoiceWritesTheTaskFolderWithTheServiceFieldsAndStartsPrintProcessor()
        {
            var progress = new ProgressRecorder();
            var processed = new List<Invoice>();
            m_Hub.InvoicesProcessed += (s, e) => processed.AddRange(e.Invoices);

            Assert.True(m_Hub.PrintInvoice("QBO130", defaultReport("invoice"), progress, false));

            Assert.True(waitFor(() => m_Tray.PrintProcessorArgs == "QBO130"), "PrintProcessor started with " + m_Tray.PrintProcessorArgs);
            XElement root = texts("QBO130");
            Assert.Equal("QBO130", (string)root.Attribute("documentId"));
            Assert.Equal("invoice", (string)root.Attribute("documentType"));
            XElement fields = root.Element("Fields");
            Assert.Equal("1037", (string)fields.Element("invoice"));
            Assert.Equal("PO-7781", (string)fields.Element("purchase_order"));
            Assert.Equal("297.00", (string)fields.Element("value"));
            Assert.Equal("russ@sonnenschein.example", (string)fields.Element("email"));
            Assert.Equal("Sonnenschein Family Store", (string)fields.Element("company"));
            XElement product = root.Element("Products").Element("Product");
            Assert.Equal("Rock Fountain", (string)product.Element("Name"));
            Assert.Equal("036000291452", (string)product.Element("Upc"));
            Assert.Equal("5647 Cypress Hill Ave.", (string)root.Element("Customer").Element("StreetAddr1"));
            Assert.Equal("-1", (string)root.Element("CarrierCode"));
            XElement page = root.Element("Page");
            using (var stream = File.OpenRead(Path.Combine(m_Context.GetTempFolder(), "QBO130", "page0.png")))
            using (var image = Image.FromStream(stream))
                Assert.Equal((string)page.Attribute("width") + "x" + (string)page.Attribute("height"), image.Width + "x" + image.Height);

            Invoice invoice = m_Hub.GetInvoice("QBO130");
            Assert.NotEqual(DateTime.MinValue, invoice.PrintDate);
            Assert.False(invoice.PrintingFailed);
            Assert.Contains(invoice, processed);
            Assert.Contains("Preparing the Invoice pages ...", progress.States);
        }

        [Fact]
        public void APurchaseOrderPrintsWithThePurchaseOrderReport()
        {
            Report report = defaultReport("purchase_order");
            Assert.Equal(Report.ReportType.PurchaseOrder, report.Type);

            Assert.True(m_Hub.PrintInvoice("QBO201", report, null, false));

            XElement root = texts("QBO201");
            Assert.Equal("purchase_order", (string)root.Attribute("documentType"));
            Assert.Equal("1005", (string)root.Element("Fields").Element("purchase_order"));
            Assert.Null(root.Element("Fields").Element("invoice"));
            Assert.Equal("Hicks Hardware", (string)root.Element("Fields").Element("company"));
            Assert.Equal("10", (string)root.Element("Products").Element("Product").Element("Qty"));
        }

        [Fact]
        public void AutoPrintPrintsANewDocumentInBackgroundMode()
        {
            m_Hub.AutoPrintInvoices(new List<Invoice>() { m_Hub.GetInvoice("QBO131") });

            Assert.True(waitFor(() => m_Tray.PrintProcessorArgs == "QBO131 auto"), "PrintProcessor started with " + m_Tray.PrintProcessorArgs);
            Assert.True(waitFor(() => m_Hub.GetInvoice("QBO131").PrintDate != DateTime.MinValue));
            Assert.Equal("invoice", (string)texts("QBO131").Attribute("documentType"));
        }

        [Fact]
        public void AutoPrintSignedOutWaitsForTheSignIn()
        {
            var messages = new List<string>();
            m_Hub.InvoiceBackgroundProcessingNotification += (s, e) => { lock (messages) messages.Add(e.Message); };
            m_Tray.Set("AuthToken", "");

            m_Hub.AutoPrintInvoices(new List<Invoice>() { m_Hub.GetInvoice("QBO130") });

            Assert.True(waitFor(() => { lock (messages) return messages.Contains("Please Log in to ZenvoRio"); }));
            Thread.Sleep(500);
            Assert.Equal(DateTime.MinValue, m_Hub.GetInvoice("QBO130").PrintDate);
            m_Tray.Set("AuthToken", "a1b2c3d4e5f60718293a4b5c6d7e8f90");
            m_Context.EmitLoggedIn();
            Assert.True(waitFor(() => m_Tray.PrintProcessorArgs == "QBO130 auto"));
        }

        [Fact]
        public void PrintErrorsReachTheCallerAndAreRecorded()
        {
            // deleted at the service: the form says "… is deleted in …", auto-print warns
            m_Servers.DeleteAtService("Invoice", "131");
            Assert.Throws<ObjectDeletedException>(() => m_Hub.PrintInvoice("QBO131", defaultReport("invoice"), null, false));
            Assert.True(m_Hub.GetInvoice("QBO131").PrintingFailed);

            var messages = new List<string>();
            m_Hub.InvoiceBackgroundProcessingNotification += (s, e) => { lock (messages) messages.Add(e.Message); };
            m_Hub.AutoPrintInvoices(new List<Invoice>() { m_Hub.GetInvoice("QBO131") });
            Assert.True(waitFor(() => { lock (messages) return messages.Contains("The document is deleted in QuickBooks Online"); }));

            // refused by the service: the form says "Please sign in to …"
            m_Servers.SetQboUnauthorized(true);
            try
            {
                Assert.Throws<UnauthorizedException>(() => m_Hub.PrintInvoice("QBO130", defaultReport("invoice"), null, false));
            }
            finally
            {
                m_Servers.SetQboUnauthorized(false);
            }
            Assert.True(m_Hub.GetInvoice("QBO130").PrintingFailed);
        }

        [Fact]
        public void TheDefaultReportIsTheLastChosenOneElseTheFirstOfTheDocumentsType()
        {
            ReportsManager reports = m_Hub.GetReportsManager();
            File.Copy(Path.Combine(m_Servers.ServedReports, "Invoice.xml"), Path.Combine(m_Servers.ServedReports, "Invoice2.xml"));
            try
            {
                Assert.True(reports.Update());
            }
            finally
            {
                File.Delete(Path.Combine(m_Servers.ServedReports, "Invoice2.xml"));
            }

            Assert.Equal(new[] { "Invoice.xml", "Invoice2.xml" }, reports.GetReports(Report.ReportType.Invoice).Select(r => r.FileName));
            Assert.Equal("Invoice.xml", reports.GetDefaultReport("invoice").FileName);
            Assert.Equal("PurchaseOrder.xml", reports.GetDefaultReport("purchase_order").FileName);

            m_Context.SetLastReportFileName("invoice", "Invoice2.xml");
            Assert.Equal("Invoice2.xml", reports.GetDefaultReport("invoice").FileName);
            // the chosen one counts whatever its type (auto-print then takes the first of the right type)
            m_Context.SetLastReportFileName("invoice", "PurchaseOrder.xml");
            Assert.Equal(Report.ReportType.PurchaseOrder, reports.GetDefaultReport("invoice").Type);
            // a name no longer there falls back to the first of the type
            m_Context.SetLastReportFileName("invoice", "Gone.xml");
            Assert.Equal("Invoice.xml", reports.GetDefaultReport("invoice").FileName);
        }

        [Fact]
        public void UpdateFetchesChangedDefinitionsAndKeepsTheLocalOnesWithoutTheServer()
        {
            ReportsManager reports = m_Hub.GetReportsManager();
            string local = Path.Combine(m_BaseFolder, "Reports", "Invoice.xml");
            Assert.True(reports.Update());
            Assert.True(File.Exists(local));

            string served = Path.Combine(m_Servers.ServedReports, "Invoice.xml");
            string original = File.ReadAllText(served);
            try
            {
                File.WriteAllText(served, original.Replace("name=\"Invoice\"", "name=\"Invoice v2\""));
                File.SetLastWriteTimeUtc(served, DateTime.UtcNow.AddMinutes(1));
                Assert.True(reports.Update());
                Assert.Contains("Invoice v2", File.ReadAllText(local));
            }
            finally
            {
                File.WriteAllText(served, original);
            }

            m_Tray.Set("ReportsUrl", "http://127.0.0.1:9/reports/");
            var offline = new TestContext().GetInvoicesProcessor().GetReportsManager();
            Assert.True(offline.Update());
            Assert.Equal(2, offline.GetReports(Report.ReportType.Invoice).Count + offline.GetReports(Report.ReportType.PurchaseOrder).Count);

            Directory.Delete(Path.Combine(m_BaseFolder, "Reports"), true);
            Assert.False(offline.Update());
        }
    }
}
