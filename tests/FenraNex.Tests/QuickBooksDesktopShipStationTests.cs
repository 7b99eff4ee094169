using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Commons;
using FenraNex;
using FenraNex.QuickBooksDesktop;
using FenraNex.ShipStation;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>
    /// One hub (InvoicesProcessor) over a fresh company file for the QuickBooks Desktop stand-in (in process, reached
    /// through QuickBooksDesktopSdk and the ole32 table) and a ShipStation stand-in server on 127.0.0.1:18703.
    /// </summary>
    public class QbdSstFixture : IDisposable
    {
        public const string SstKey = "test-key";
        public const string SstSecret = "test-secret";
        public readonly string Dir;
        public readonly string CompanyFile;
        public readonly string SstDataFile;
        public readonly ServiceContext Context;
        public readonly InvoicesProcessor Hub;
        private readonly Process mSst;
        private const string SettingsKey = @"SOFTWARE\ZenvoRio\CloudPrinter";
        // the user's settings these tests write, put back afterwards
        private readonly string[] mSettings = { "InvoicesBaseFolder", "ShipstationApiUrl", "QBDIntegrationEnabled", "QBDConnected",
            "QBDCheckInvoicesDateTime", "QBDCheckPurchaseOrdersDateTime", "SSTCheckInvoicesDateTime", "SSTIntegrationEnabled",
            "ShipstationAccessToken", "ShipstationApiKey", "ShipstationApiSecret" };
        private readonly Dictionary<string, object> mSaved = new Dictionary<string, object>();

        public QbdSstFixture()
        {
            Dir = Path.Combine(Path.GetTempPath(), "qbd-sst-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string bin = Path.GetDirectoryName(typeof(QbdSstFixture).Assembly.Location);

            CompanyFile = Path.Combine(Dir, "QBDCompany.xml");
            File.Copy(Path.Combine(bin, "QBDCompany.xml"), CompanyFile);
            Environment.SetEnvironmentVariable("QBD_COMPANY_FILE", CompanyFile);

            string stubDir = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "stubs", "ShipStation"));
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(stubDir, "data.json")));
            data["apiKey"] = SstKey;
            data["apiSecret"] = SstSecret;
            SstDataFile = Path.Combine(Dir, "sst.json");
            File.WriteAllText(SstDataFile, data.ToString());
            mSst = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(stubDir, "bin", "ShipStationStandIn.exe") + "\" \"" + SstDataFile + "\" http://127.0.0.1:18703/")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            mSst.OutputDataReceived += (o, e) => { };
            mSst.BeginOutputReadLine();
            waitForPort(18703);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                foreach (string name in mSettings)
                    mSaved[name] = key.GetValue(name);
                key.SetValue("InvoicesBaseFolder", Dir + Path.DirectorySeparatorChar);
                key.SetValue("ShipstationApiUrl", "http://127.0.0.1:18703");
                key.SetValue("QBDIntegrationEnabled", "1");
                key.SetValue("QBDConnected", "False");
                foreach (string name in mSettings.Skip(4))
                    key.DeleteValue(name, false);
            }
            Context = new ServiceContext(new Form(), false);
            Hub = Context.GetInvoicesProcessor();
            Hub.StartUp();
        }

        public QBDInvoicesProcessor Qbd { get { return (QBDInvoicesProcessor)Hub.GetServiceProcessor(ServiceType.QuickBooksDesktop); } }

        public ShipstationOrdersProcessor Sst
        {
            get
            {
                Hub.EnableServiceProcessor(ServiceType.ShipStation);
                return (ShipstationOrdersProcessor)Hub.GetServiceProcessor(ServiceType.ShipStation);
            }
        }

        public void EditSstData(Action<JObject> edit)
        {
            JObject data = JObject.Parse(File.ReadAllText(SstDataFile));
            edit(data);
            File.WriteAllText(SstDataFile, data.ToString());
        }

        public void ConnectSst(string key, string secret)
        {
            Sst.ServiceContext.ApiKey = key;
            Sst.ServiceContext.ApiSecret = secret;
            Sst.ServiceContext.CreateAccessToken();
            Sst.Connect();
        }

        private static void waitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new TimeoutException("ShipStation stand-in did not start");
        }

        public void Dispose()
        {
            Hub.ShutDown();
            if (!mSst.HasExited)
                mSst.Kill();
            Environment.SetEnvironmentVariable("QBD_COMPANY_FILE", null);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                foreach (var saved in mSaved)
                {
                    if (saved.Value == null)
                        key.DeleteValue(saved.Key, false);
                    else
                        key.SetValue(saved.Key, saved.Value);
                }
            }
            Directory.Delete(Dir, true);
        }
    }

    // In the collection of the other tests that write the user's settings, so they never run at once.
    [Collection("Tray")]
    public class QuickBooksDesktopShipStationTests : IClassFixture<QbdSstFixture>
    {
        private readonly QbdSstFixture f;

        public QuickBooksDesktopShipStationTests(QbdSstFixture fixture)
        {
            f = fixture;
        }

        private static string qbdNow(int addSeconds)
        {
            return DateTime.Now.AddSeconds(addSeconds).ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        private static Invoice find(XmlElement changes, ServiceType source, string ownId)
        {
            foreach (XmlElement e in changes.ChildNodes.OfType<XmlElement>())
            {
                var inv = new Invoice() { Source = source };
                inv.DeserializeFromOrigin(e);
                if (inv.OwnId == ownId)
                    return inv;
            }
            return null;
        }

        [Fact]
        public void QbdConnectDataEventAndDisconnect()
        {
            var changed = new ManualResetEvent(false);
            InvoicesProcessor.InvoicesListChangedEventArgs args = null;
            EventHandler<InvoicesProcessor.InvoicesListChangedEventArgs> handler = (o, e) =>
            {
                if (e.Source == ServiceType.QuickBooksDesktop) { args = e; changed.Set(); }
            };
            f.Hub.InvoicesListChanged += handler;
            try
            {
                f.Qbd.Connect();
                Assert.True(f.Hub.HasAccessKey(ServiceType.QuickBooksDesktop));
                Assert.Equal("Harbor Light Supplies", f.Qbd.QueryCompanyName());
                f.Hub.CheckForInvoices(ServiceType.QuickBooksDesktop, true);

                // QuickBooks changes an invoice: the stand-in informs the callback registered through COMNative.
                string xml = File.ReadAllText(f.CompanyFile);
                File.WriteAllText(f.CompanyFile, xml.Replace("<TimeModified>2026-12-16T15:30:00-08:00</TimeModified>",
                    "<TimeModified>" + qbdNow(0) + "</TimeModified>"));
                Assert.True(changed.WaitOne(15000), "no data event reached the hub");
                Assert.Equal(1, args.UpdatedInvoicesCount);
                Assert.Equal("1002", args.Invoices.Single().No);

                f.Hub.Disconnect(ServiceType.QuickBooksDesktop);
                Assert.False(f.Hub.HasAccessKey(ServiceType.QuickBooksDesktop));
                Assert.DoesNotContain("DataEventSubscriptionRet", File.ReadAllText(f.CompanyFile + ".subscriptions.xml"));
            }
            finally
            {
                f.Hub.InvoicesListChanged -= handler;
            }
        }

        [Fact]
        public void QbdInvoiceAndPurchaseOrderPrintData()
        {
            f.Context.SetLastCheckInvoicesDateTime(ServiceType.QuickBooksDesktop, new DateTime(2026, 12, 1));
            f.Context.SetLastCheckPurchaseOrdersDateTime(ServiceType.QuickBooksDesktop, new DateTime(2026, 12, 1));
            var changes = new QBDInvoicesProcessor(f.Context).QueryChangedInvoices(null);
            var qbd = new QBDInvoicesProcessor(f.Context);

            var doc = qbd.QueryInvoiceData(find(changes, ServiceType.QuickBooksDesktop, "1A2B-1071507001"), null).DocumentElement;
            Assert.Equal("1001", XmlUtils.GetElementValue(doc, "DocNumber", null));
            Assert.Equal("118.65", XmlUtils.GetElementValue(doc, "TotalAmt", null));
            Assert.Equal("Maya", XmlUtils.GetElementValue(doc, "GivenName", null));
            Assert.Equal("maya@cedargrove.example", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(doc, "BillEmail"), "Address", null));
            Assert.Equal("Net 30", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(doc, "Term"), "Name", null));
            Assert.Equal("Harbor Light Supplies", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(doc, "CompanyInfo"), "CompanyName", null));
            Assert.Equal("5", XmlUtils.GetElementValue(doc, "TaxPercent", null));
            Assert.Equal(new[] { "98.00", "15.00", "113.00" }, doc.SelectNodes("Line/Amount").OfType<XmlElement>().Select(e => e.InnerText).ToArray());

            var po = qbd.QueryInvoiceData(find(changes, ServiceType.QuickBooksDesktop, "2B1A-1071508001"), null).DocumentElement;
            Assert.Equal("purchase_order", XmlUtils.GetElementValue(po, "DocType", null));
            Assert.Equal("Northwind Paper Co", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(po, "Customer"), "CompanyName", null));
            // the vendor address line "Tel. ..." is the phone, not an address line
            Assert.Equal("253-555-0170", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(po, "Customer"), "FreeFormNumber", null));
            Assert.Null(XmlUtils.GetFirstElement(XmlUtils.GetFirstElement(po, "BillAddr"), "Line3"));
        }

        [Fact]
        public void QbdUnknownTransactionAndHostNotRunning()
        {
            var qbd = new QBDInvoicesProcessor(f.Context);
            var missing = new Invoice() { Source = ServiceType.QuickBooksDesktop };
            var origin = new XmlDocument();
            origin.LoadXml("<Invoice><Id>0000-NOSUCHTXN</Id></Invoice>");
            missing.DeserializeFromOrigin(origin.DocumentElement);
            // statusCode 1 (no match) is "no data", not an error
            Assert.Null(qbd.QueryInvoiceData(missing, null));

            InvoicesProcessor.ServiceUnavailableEventArgs lost = null;
            bool back = false;
            EventHandler<InvoicesProcessor.ServiceEventArgs> onLost = (o, e) => lost = e as InvoicesProcessor.ServiceUnavailableEventArgs;
            EventHandler<InvoicesProcessor.ServiceEventArgs> onBack = (o, e) => back = true;
            f.Hub.Unavailable += onLost;
            f.Hub.Available += onBack;
            File.Move(f.CompanyFile, f.CompanyFile + ".away");
            try
            {
                // QuickBooks not running: BeginSession fails with 0x80040408, "Connection to QuickBooks Desktop lost!"
                f.Hub.CheckForInvoices(ServiceType.QuickBooksDesktop, true);
                Assert.NotNull(lost);
                Assert.False(lost.AskToRestartService);
            }
            finally
            {
                File.Move(f.CompanyFile + ".away", f.CompanyFile);
            }
            f.Hub.CheckForInvoices(ServiceType.QuickBooksDesktop, true);
            f.Hub.Unavailable -= onLost;
            f.Hub.Available -= onBack;
            Assert.True(back);
        }

        [Fact]
        public void SstConnectRefusesWrongSecretAndAcceptsRightOne()
        {
            f.ConnectSst(QbdSstFixture.SstKey, "wrong");
            Assert.False(f.Sst.TestConnection());
            f.ConnectSst(QbdSstFixture.SstKey, QbdSstFixture.SstSecret);
            Assert.True(f.Sst.TestConnection());
            Assert.True(f.Sst.HasAccessKey());
            Assert.Equal("Bluewater Goods", f.Sst.QueryCompanyName());
        }

        [Fact]
        public void SstChangedOrderFoundAndPrintDataCarriesTracking()
        {
            f.ConnectSst(QbdSstFixture.SstKey, QbdSstFixture.SstSecret);
            InvoicesProcessor.InvoicesListChangedEventArgs args = null;
            EventHandler<InvoicesProcessor.InvoicesListChangedEventArgs> handler = (o, e) => { if (e.Source == ServiceType.ShipStation) args = e; };
            f.Hub.InvoicesListChanged += handler;
            try
            {
                f.Hub.CheckForInvoices(ServiceType.ShipStation, true);
                Thread.Sleep(1100);
                f.EditSstData(d => d["orders"][1]["items"][0]["quantity"] = 2);
                f.Hub.CheckForInvoices(ServiceType.ShipStation, true);
                Assert.NotNull(args);
                Assert.Equal(1, args.UpdatedInvoicesCount);
                Assert.Equal("SS-1002", args.Invoices.Single().No);
            }
            finally
            {
                f.Hub.InvoicesListChanged -= handler;
            }

            var order = new Invoice() { Source = ServiceType.ShipStation };
            var origin = new XmlDocument();
            origin.LoadXml("<Invoice><Id>940001</Id></Invoice>");
            order.DeserializeFromOrigin(origin.DocumentElement);
            var doc = f.Sst.QueryInvoiceData(order, null).DocumentElement;
            // the voided stamps_com shipment is skipped: the FedEx one is printed
            Assert.Equal("794612345678", XmlUtils.GetElementValue(doc, "TrackingNum", null));
            Assert.Equal(((int)CarrierCode.FedEx).ToString(), XmlUtils.GetElementValue(doc, "CarrierCode", null));
            Assert.Equal("Priya", XmlUtils.GetElementValue(doc, "GivenName", null));
            Assert.Equal("Bluewater Goods", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(doc, "CompanyInfo"), "CompanyName", null));
        }

        [Theory]
        [InlineData("stamps_com", CarrierCode.USPS)]
        [InlineData("endicia", CarrierCode.USPS)]
        [InlineData("UPS ", CarrierCode.UPS)]
        [InlineData("dhl_global_mail", CarrierCode.DHLGlobalMail)]
        [InlineData("express_worldwide", CarrierCode.DHL)]
        [InlineData("dhl_express_canada", CarrierCode.DHL)]
        [InlineData("canada_post", CarrierCode.CanadaPost)]
        [InlineData("ontrac", CarrierCode.None)]
        public void SstCarrierMapping(string carrier, CarrierCode expected)
        {
            f.ConnectSst(QbdSstFixture.SstKey, QbdSstFixture.SstSecret);
            f.EditSstData(d => d["shipments"][1]["carrierCode"] = carrier);
            var order = new Invoice() { Source = ServiceType.ShipStation };
            var origin = new XmlDocument();
            origin.LoadXml("<Invoice><Id>940001</Id></Invoice>");
            order.DeserializeFromOrigin(origin.DocumentElement);
            var doc = f.Sst.QueryInvoiceData(order, null).DocumentElement;
            f.EditSstData(d => d["shipments"][1]["carrierCode"] = "fedex");
            var code = XmlUtils.GetElementValue(doc, "CarrierCode", null);
            Assert.Equal(expected == CarrierCode.None ? null : ((int)expected).ToString(), code);
        }

        [Fact]
        public void SstModifyDateStartIsPacificTime()
        {
            f.ConnectSst(QbdSstFixture.SstKey, QbdSstFixture.SstSecret);
            DateTime lastCheck = new DateTime(2026, 12, 10, 20, 0, 0, DateTimeKind.Local);
            f.Context.SetLastCheckInvoicesDateTime(ServiceType.ShipStation, lastCheck);
            DateTime pacific = TimeZoneInfo.ConvertTime(lastCheck, TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles"));
            f.EditSstData(d =>
            {
                d["orders"][0]["modifyDate"] = pacific.AddSeconds(5).ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff");
                d["orders"][1]["modifyDate"] = pacific.AddSeconds(-5).ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff");
            });
            XmlElement changes = f.Sst.QueryChangedInvoices(null);
            Assert.Contains("940001", changes.ChildNodes.OfType<XmlElement>().Select(e => XmlUtils.GetElementValue(e, "Id", null)));
        }

        [Fact]
        public void SstChangedOrdersComeFromEveryPage()
        {
            // 101 changed orders: more than the stand-in's page of 100, as ShipStation's
            f.ConnectSst(QbdSstFixture.SstKey, QbdSstFixture.SstSecret);
            DateTime lastCheck = f.Context.GetLastCheckInvoicesDateTime(ServiceType.ShipStation);
            f.Context.SetLastCheckInvoicesDateTime(ServiceType.ShipStation, DateTime.Now.AddMinutes(-1));
            string pacificNow = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles")).ToString("yyyy-MM-dd'T'HH:mm:ss");
            f.EditSstData(d =>
            {
                for (int i = 0; i < 101; i++)
                {
                    var order = (JObject)d["orders"][0].DeepClone();
                    order["orderId"] = 960000 + i;
                    order["orderNumber"] = "SS-P" + i;
                    order["modifyDate"] = pacificNow;
                    ((JArray)d["orders"]).Add(order);
                }
            });
            try
            {
                XmlElement changes = f.Sst.QueryChangedInvoices(null);
                Assert.Equal(101, changes.ChildNodes.OfType<XmlElement>().Count(e => int.Parse(XmlUtils.GetElementValue(e, "Id", null)) >= 960000));
            }
            finally
            {
                f.EditSstData(d => ((JArray)d["orders"]).Where(o => (int)o["orderId"] >= 960000).ToList().ForEach(o => o.Remove()));
                f.Context.SetLastCheckInvoicesDateTime(ServiceType.ShipStation, lastCheck);
            }
        }

        [Fact]
        public void SstRevokedKeyIsUnauthorized()
        {
            f.ConnectSst(QbdSstFixture.SstKey, QbdSstFixture.SstSecret);
            bool unauthorized = false;
            EventHandler<InvoicesProcessor.ServiceEventArgs> handler = (o, e) => { if (e.Source == ServiceType.ShipStation) unauthorized = true; };
            f.Hub.Unauthorized += handler;
            f.EditSstData(d => d["apiSecret"] = "rotated");
            try
            {
                f.Hub.CheckForInvoices(ServiceType.ShipStation, true);
                Assert.True(unauthorized);
                Assert.False(f.Sst.HasAccessKey());
            }
            finally
            {
                f.Hub.Unauthorized -= handler;
                f.EditSstData(d => d["apiSecret"] = QbdSstFixture.SstSecret);
            }
        }
    }
}
