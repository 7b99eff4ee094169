using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Commons;
using FenraNex.QuickBooksOnline;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>
    /// The invoices hub (InvoicesProcessor) driving QuickBooks Online against this run's own QuickBooks Online
    /// stand-in (stubs/QuickBooksOnline on a free port, with a copy of its company data), through the settings
    /// the program reads. Settings written here are put back afterwards.
    /// </summary>
    [Collection("Tray")]
    public class InvoicesHubTests : IDisposable
    {
        private const string Realm = "9130347246421581";
        private const string V3 = "http://schema.intuit.com/finance/v3";

        private static readonly string[] Settings = {
            "QBQueryURL", "QBAuthRequestUrl", "QBAuthAccessUrl", "QBAuthUserAuthorizeUrl", "QBAuthCallBackUrl", "QBAuthReconnectUrl",
            "QBAuthDisconnectUrl", "QBConsumerKey", "QBConsumerSecret", "QBAccessToken", "QBAccessSecret", "QBAccessTokenDate", "QBCompanyId",
            "QBCompanyName", "QBIntegrationEnabled", "QBCheckInvoicesDateTime", "QBCheckPurchaseOrdersDateTime", "InvoicesBaseFolder", "AuthToken",
            "QBPONumberFieldName", "QBCheckInvoicesPeriodSecs" };

        private readonly Dictionary<string, string> m_Saved = new Dictionary<string, string>();
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "qbo-hub-tests-" + Guid.NewGuid().ToString("N")) + "/";
        private readonly string m_Repo;
        private readonly string m_DataFile;
        private readonly string m_Url;
        private Process m_StandIn;
        private static bool s_Built;
        private readonly List<InvoicesProcessor> m_Hubs = new List<InvoicesProcessor>();

        public InvoicesHubTests()
        {
            m_Repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(m_Repo, "stubs")))
                m_Repo = Path.GetDirectoryName(m_Repo.TrimEnd('/'));
            Directory.CreateDirectory(m_Folder);
            m_DataFile = m_Folder + "company.xml";
            // the seed data without its purchase order, so the first list does not hang on the machine's date
            var seed = new XmlDocument();
            seed.Load(Path.Combine(m_Repo, "stubs", "QuickBooksOnline", "company.xml"));
            var po201 = seed.SelectSingleNode("/Company/Entities/PurchaseOrder[Id='201']");
            po201.ParentNode.RemoveChild(po201);
            seed.Save(m_DataFile);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            if (!s_Built)
                Assert.Equal(0, run("dotnet", "build -v q -nologo \"" + Path.Combine(m_Repo, "stubs", "QuickBooksOnline", "QuickBooksOnline.csproj") + "\""));
            s_Built = true;
            startStandIn();

            var context = new ServiceContext(null, false);
            foreach (string name in Settings)
                m_Saved[name] = context.ReadValue<string>(name, null);
            set(context, "QBQueryURL", m_Url + "v3/company/");
            set(context, "QBAuthRequestUrl", m_Url + "oauth/v1/get_request_token");
            set(context, "QBAuthAccessUrl", m_Url + "oauth/v1/get_access_token");
            set(context, "QBAuthUserAuthorizeUrl", m_Url + "oauth/authorize");
            set(context, "QBAuthCallBackUrl", m_Url + "oauth/callback");
            set(context, "QBAuthReconnectUrl", m_Url + "api/v1/connection/reconnect");
            set(context, "QBAuthDisconnectUrl", m_Url + "api/v1/connection/disconnect");
            set(context, "QBConsumerKey", "qyprdStubConsumerKey");
            set(context, "QBConsumerSecret", "stubConsumerSecret0123");
            set(context, "QBCompanyId", Realm);
            set(context, "QBCompanyName", null);
            set(context, "QBIntegrationEnabled", "1");
            set(context, "QBCheckInvoicesDateTime", "2026-12-01T00:00:00"); // the last check came before the seed's invoices
            set(context, "QBCheckPurchaseOrdersDateTime", null);
            set(context, "InvoicesBaseFolder", m_Folder);
            set(context, "AuthToken", null);
            // what QBOAuthForm stores once the stand-in granted the token
            new QBOContext(context).SetAccessToken("qyprdStubAccessToken0001", "stubAccessSecret0001");
        }

        public void Dispose()
        {
            m_Hubs.ForEach(h => h.ShutDown());
            var context = new ServiceContext(null, false);
            foreach (var saved in m_Saved)
                context.WriteValue(saved.Key, saved.Value);
            stopStandIn();
            Directory.Delete(m_Folder, true);
        }

        private static void set(ServiceContext context, string name, string value)
        {
            context.WriteValue(name, value);
        }

        private static int run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private void startStandIn()
        {
            m_StandIn = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(m_Repo, "stubs", "QuickBooksOnline", "bin", "QuickBooksOnline.exe") + "\" \"" + m_DataFile + "\" " + new Uri(m_Url).Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            m_StandIn.OutputDataReceived += (o, e) => { };
            m_StandIn.BeginOutputReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var c = new TcpClient())
                    {
                        c.Connect(new Uri(m_Url).Host, new Uri(m_Url).Port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Assert.True(false, "stand-in did not start");
        }

        private void stopStandIn()
        {
            if (m_StandIn != null && !m_StandIn.HasExited)
            {
                m_StandIn.Kill();
                m_StandIn.WaitForExit();
            }
        }

        private void standIn(string path)
        {
            new WebClient().DownloadString(m_Url + path);
        }

        /// <summary>A hub as FenraNex starts it (StartUp enables the services whose integration is on).</summary>
        private InvoicesProcessor startHub(out ServiceContext context)
        {
            context = new ServiceContext(null, false);
            context.SetSynchronizationContext(new SynchronizationContext());
            var hub = context.GetInvoicesProcessor();
            hub.StartUp();
            m_Hubs.Add(hub);
            return hub;
        }

        // Changes the stand-in's company data as a user of the service would; the stand-in stamps the changed records.
        private void editData(Action<XmlElement> edit)
        {
            Thread.Sleep(1100); // LastUpdatedTime has whole seconds: keep the edit after the last check's time
            var doc = new XmlDocument();
            doc.Load(m_DataFile);
            edit((XmlElement)doc.DocumentElement.SelectSingleNode("Entities"));
            doc.Save(m_DataFile);
        }

        private static XmlElement entity(XmlElement entities, string name, string id)
        {
            return (XmlElement)entities.SelectSingleNode(name + "[Id='" + id + "']");
        }

        private static void addInvoice(XmlElement entities, string id, string number)
        {
            var invoice = (XmlElement)entities.AppendChild(entities.OwnerDocument.CreateElement("Invoice"));
            invoice.InnerXml = "<Id>" + id + "</Id><DocNumber>" + number + "</DocNumber><TxnDate>2026-12-18</TxnDate>"
                + "<Line><Id>1</Id><Description>Rock Fountain</Description><Amount>275.00</Amount></Line>"
                + "<CustomerRef name=\"Sonnenschein Family Store\">24</CustomerRef><SalesTermRef>3</SalesTermRef><TotalAmt>275.00</TotalAmt>";
        }

        [Fact]
        public void ConnectWithStoredKeyReadsCompanyNameAndCallsBack()
        {
            ServiceContext context;
            var hub = startHub(out context);
            var authorized = new List<ServiceType>();
            hub.Authorized += (o, e) => authorized.Add(e.Source);
            var done = new ManualResetEvent(false);
            bool result = false;

            hub.AsyncCheckAccessKey(ServiceType.QuickBooksOnline, null, ok => { result = ok; done.Set(); });

            Assert.True(done.WaitOne(20000));
            Assert.True(result);
            Assert.False(hub.GetConnectionIsInProgress(ServiceType.QuickBooksOnline));
            Assert.Equal("Larkspur Garden Supply", context.GetCompanyName(ServiceType.QuickBooksOnline));
            // a key already held is only checked: Authorized (which makes the settings tab check again) stays quiet
            Assert.Empty(authorized);
            Assert.Equal(new List<string> { "PO Number", "Crew #" }, hub.GetCustomFieldsList(ServiceType.QuickBooksOnline));
        }

        [Fact]
        public void CheckFindsNewUpdatedVoidedAndDeletedDocumentsAndKeepsThemOverARestart()
        {
            ServiceContext context;
            var hub = startHub(out context);
            var changes = new List<InvoicesProcessor.InvoicesListChangedEventArgs>();
            var processed = new List<Invoice>();
            hub.InvoicesListChanged += (o, e) => changes.Add(e);
            hub.InvoicesProcessed += (o, e) => processed.AddRange(e.Invoices);

            // the first list of the service is taken as it stands
            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);
            Assert.Empty(changes);
            Assert.Equal(new[] { "QBO130", "QBO131" }, hub.GetInvoices(ServiceType.QuickBooksOnline).Select(i => i.Id).OrderBy(i => i));

            editData(entities =>
            {
                addInvoice(entities, "140", "1040");
                entity(entities, "Invoice", "131").SelectSingleNode("TotalAmt").InnerText = "52.00";
                var voided = entities.OwnerDocument.CreateElement("PrivateNote");
                voided.InnerText = "Voided";
                entity(entities, "Invoice", "130").AppendChild(voided);
                var po = (XmlElement)entities.AppendChild(entities.OwnerDocument.CreateElement("PurchaseOrder"));
                po.InnerXml = "<Id>210</Id><DocNumber>1010</DocNumber><TxnDate>2026-12-18</TxnDate><Line><Id>1</Id><ItemBasedExpenseLineDetail><ItemRef name=\"Garden Hose\">7</ItemRef></ItemBasedExpenseLineDetail></Line>"
                    + "<VendorRef name=\"Hicks Hardware\">41</VendorRef><TotalAmt>120.00</TotalAmt>";
            });
            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);

            var change = Assert.Single(changes);
            Assert.Equal(ServiceType.QuickBooksOnline, change.Source);
            Assert.False(change.Missed);
            Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { change.NewInvoicesCount, change.UpdatedInvoicesCount, change.NewPurchaseOrdersCount, change.UpdatedPurchaseOrdersCount });
            var po210 = change.Invoices.Single(i => i.Id == "QBO210");
            Assert.Equal("purchase_order", po210.DocType);
            Assert.Equal("Hicks Hardware", po210.CompanyName);
            Assert.True(change.Invoices.Single(i => i.Id == "QBO131").IsUpdated);
            Assert.Equal(new[] { "QBO130" }, processed.Select(i => i.Id));
            Assert.Null(hub.GetInvoice("QBO130"));

            hub.SetInvoiceSeen(hub.GetInvoice("QBO210"));
            int newInv, updInv, newPO, updPO;
            hub.GetAllUnseenDocumentsCounts(ServiceType.QuickBooksOnline, out newInv, out updInv, out newPO, out updPO);
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { newInv, updInv, newPO, updPO });

            // FenraNex restarted: the list and its seen state come back from disk
            ServiceContext again;
            var restarted = startHub(out again);
            restarted.GetAllUnseenDocumentsCounts(ServiceType.QuickBooksOnline, out newInv, out updInv, out newPO, out updPO);
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { newInv, updInv, newPO, updPO });
            var later = new List<InvoicesProcessor.InvoicesListChangedEventArgs>();
            restarted.InvoicesListChanged += (o, e) => later.Add(e);
            restarted.InvoicesProcessed += (o, e) => processed.AddRange(e.Invoices);

            editData(entities => entities.RemoveChild(entity(entities, "Invoice", "140")));
            restarted.CheckForInvoices(ServiceType.QuickBooksOnline, true);

            Assert.True(Assert.Single(later).Missed); // changed while FenraNex was away
            Assert.Contains("QBO140", processed.Select(i => i.Id));
            Assert.Equal(new[] { "QBO131", "QBO210" }, restarted.GetInvoices(ServiceType.QuickBooksOnline).Select(i => i.Id).OrderBy(i => i));
        }

        [Fact]
        public void RefusedKeyIsDroppedAndReportedUnauthorized()
        {
            ServiceContext context;
            var hub = startHub(out context);
            var unauthorized = new List<ServiceType>();
            hub.Unauthorized += (o, e) => unauthorized.Add(e.Source);
            standIn("stub/unauthorized?on=1");

            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);

            Assert.Equal(new[] { ServiceType.QuickBooksOnline }, unauthorized);
            // so ServicesNotificationProcessor shows "Please connect to QuickBooks Online!"
            Assert.False(context.GetServiceIntegrationValid(ServiceType.QuickBooksOnline));
        }

        [Fact]
        public void LostConnectionIsReportedUnavailableAndItsReturnAvailable()
        {
            ServiceContext context;
            var hub = startHub(out context);
            var events = new List<string>();
            hub.Unavailable += (o, e) => events.Add("unavailable " + ((InvoicesProcessor.ServiceUnavailableEventArgs)e).AskToRestartService);
            hub.Available += (o, e) => events.Add("available");

            stopStandIn();
            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);
            Assert.Equal(new[] { "unavailable False" }, events);
            // "Connection to QuickBooks Online lost!" is shown only while the service reads as unavailable
            Assert.False(hub.IsServiceProcessorAvailable(ServiceType.QuickBooksOnline));
            Assert.True(context.GetServiceIntegrationValid(ServiceType.QuickBooksOnline));

            startStandIn();
            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);
            Assert.Equal(new[] { "unavailable False", "available" }, events);
            Assert.True(hub.IsServiceProcessorAvailable(ServiceType.QuickBooksOnline));
        }

        [Fact]
        public void ACheckRenewsATokenPastItsRenewPeriodAndListsWithTheNewOne()
        {
            ServiceContext context;
            var hub = startHub(out context);
            new QBOContext(context).AccessTokenDate = DateTime.Now.AddDays(-160);

            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);

            Assert.NotEqual("qyprdStubAccessToken0001", context.ReadValue<string>("QBAccessToken", null));
            Assert.False(new QBOContext(context).ShouldRenewAccessToken());
            Assert.Equal(new[] { "QBO130", "QBO131" }, hub.GetInvoices(ServiceType.QuickBooksOnline).Select(i => i.Id).OrderBy(i => i));
        }

        [Fact]
        public void SettingsOkSavesThePONumberFieldChosenFromTheServicesList()
        {
            ServiceContext context;
            startHub(out context);
            Func<SettingsForm, string, object> member = (form, name) =>
                typeof(SettingsForm).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            TestServer.OnGuiThread(() =>
            {
                using (var form = new SettingsForm(context))
                {
                    form.Show();
                    form.OpenServiceTab(ServiceType.QuickBooksOnline);
                    // the tab is marked loaded last, once the service's field list is filled and its choice made
                    var loaded = (Dictionary<ServiceType, bool>)member(form, "m_ServiceStateLoaded");
                    TestServer.WaitFor(() => { Application.DoEvents(); return loaded[ServiceType.QuickBooksOnline]; }, 20000);
                    ((ComboBox)member(form, "m_QBCustomFieldsList")).SelectedItem = "Crew #";
                    ((Button)member(form, "m_OKButton")).PerformClick();
                }
            });
            Assert.Equal("Crew #", context.ReadValue<string>("QBPONumberFieldName", null));
        }

        [Fact]
        public void RenewTokenAndDisconnectReachTheService()
        {
            ServiceContext context;
            var hub = startHub(out context);
            var disconnected = new List<ServiceType>();
            hub.Disconnected += (o, e) => disconnected.Add(e.Source);

            Assert.True(hub.RenewToken(ServiceType.QuickBooksOnline));
            string renewed = context.ReadValue<string>("QBAccessToken", null);
            Assert.NotEqual("qyprdStubAccessToken0001", renewed);
            Assert.Equal("Larkspur Garden Supply", hub.GetServiceProcessor(ServiceType.QuickBooksOnline).QueryCompanyName());

            hub.Disconnect(ServiceType.QuickBooksOnline);
            Assert.Equal(new[] { ServiceType.QuickBooksOnline }, disconnected);
            // the service dropped the token: it is refused from now on
            Assert.Throws<UnauthorizedException>(() => hub.GetServiceProcessor(ServiceType.QuickBooksOnline).QueryCompanyName());
        }

        [Fact]
        public void AutoPrintQueuesTheDocumentAndPrintProcessorReportsBack()
        {
            ServiceContext context;
            var hub = startHub(out context);
            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);
            var notes = new List<InvoicesProcessor.InvoiceProcessingNotificationEventArgs>();
            var noted = new ManualResetEvent(false);
            hub.InvoiceBackgroundProcessingNotification += (o, e) => { notes.Add(e); noted.Set(); };
            var processed = new List<Invoice>();
            hub.InvoicesProcessed += (o, e) => processed.AddRange(e.Invoices);

            hub.AutoPrintInvoices(new List<Invoice> { hub.GetInvoice("QBO131") });

            // the auto-print worker took the document and reports on it
            Assert.True(noted.WaitOne(20000));
            Assert.Equal("QBO131", notes[0].Invoice.Id);

            // PrintProcessor's calls over IPC
            IInvoicesProcessor remote = hub;
            remote.SetInvoicePrinted("QBO130");
            remote.SetInvoiceSent("QBO130", false);
            remote.SetInvoiceSendingError("QBO131", "Printer jammed");
            Assert.Equal(new[] { "QBO130", "QBO130" }, processed.Select(i => i.Id));
            Assert.Equal("Printer jammed", notes.Last().Message);

            ServiceContext again;
            var restarted = startHub(out again);
            Assert.NotEqual(DateTime.MinValue, restarted.GetInvoice("QBO130").PrintDate);
            Assert.NotEqual(DateTime.MinValue, restarted.GetInvoice("QBO130").SendDate);
            Assert.True(restarted.GetInvoice("QBO131").SendingFailed);
        }

        [Fact]
        public void ViewInvoicesListsTheDocumentsAndPrintsTheSelectedOne()
        {
            ServiceContext context;
            var hub = startHub(out context);
            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);
            editData(entities => addInvoice(entities, "141", "1041"));
            hub.CheckForInvoices(ServiceType.QuickBooksOnline, true);
            var wanted = new List<Invoice>();
            hub.WantPrintInvoice += (o, e) => wanted.Add(e.Invoice);
            var settings = new List<ServiceType>();
            hub.WantEditSettings += (o, e) => settings.Add(e.Source);

            using (var form = new InvoicesListForm(context))
            {
                form.Show();
                var grid = form.Controls.OfType<DataGridView>().Single();
                var rows = grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => (string)r.Cells[2].Value, r => r);
                Assert.Equal(new[] { "1037", "1038", "1041" }, rows.Keys.OrderBy(k => k));
                Assert.Equal("New", rows["1041"].Cells[7].Value);
                Assert.Equal("", rows["1037"].Cells[7].Value);

                grid.ClearSelection();
                rows["1041"].Selected = true;
                var buttons = form.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).ToDictionary(b => b.Text);
                buttons["Print"].PerformClick();
                buttons["Settings"].PerformClick();
            }

            Assert.Equal("QBO141", Assert.Single(wanted).Id);
            Assert.Equal(new[] { ServiceType.QuickBooksOnline }, settings);
        }
    }
}
