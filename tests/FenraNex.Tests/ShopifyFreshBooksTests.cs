using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Commons;
using FenraNex;
using FenraNex.FreshBooks;
using FenraNex.Services;
using FenraNex.Shopify;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>
    /// The Shopify and FreshBooks stand-ins (stubs/Shopify, stubs/FreshBooks) and their TLS front (stubs/tls,
    /// set up by scripts/setup.sh): started here when not already running, stopped again afterwards.
    /// </summary>
    public class ServiceStandIns : IDisposable
    {
        private readonly List<Process> m_Started = new List<Process>();

        /// <summary>Working folder of this run: the stand-ins' data when started here, and the hub's document lists.</summary>
        public string Folder { get; private set; }

        public ServiceStandIns()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string tmp = Path.Combine(Path.GetTempPath(), "zr-shop-tests-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(tmp);
            Folder = tmp + "/";
            ensure(dir, 8704, "Shopify", "SHOPIFY_STUB_DATA=" + Path.Combine(tmp, "shopify.json"), tmp);
            ensure(dir, 8705, "FreshBooks", "FRESHBOOKS_STUB_DATA=" + Path.Combine(tmp, "freshbooks.xml"), tmp);
            ensure(dir, 443, "tls", "", tmp);
        }

        private static bool listening(int port)
        {
            try
            {
                using (var c = new TcpClient())
                {
                    c.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private void ensure(string repo, int port, string name, string env, string tmp)
        {
            if (listening(port))
                return;
            string run = Path.Combine(repo, "stubs", name, "run.sh");
            var p = Process.Start(new ProcessStartInfo("bash", "-c \"" + env + " exec bash '" + run + "' > '" + Path.Combine(tmp, name + ".log") + "' 2>&1\"")
            {
                UseShellExecute = false
            });
            m_Started.Add(p);
            for (int i = 0; i < 600 && !listening(port); i++)
                Thread.Sleep(100);
            Assert.True(listening(port), name + " stand-in did not start");
        }

        public void Dispose()
        {
            foreach (var p in m_Started)
                Process.Start("kill", "-TERM " + p.Id).WaitForExit();
        }
    }

    // One collection with the other tests that write the user's settings (sign-in state), so they never run at once.
    [Collection("Tray")]
    public class ShopifyFreshBooksTests : IClassFixture<ServiceStandIns>, IDisposable
    {
        private const string ShopifyShop = "demo-shop";
        private const string FBShop = "demo-books";

        private readonly ServiceContext m_Context;
        private readonly string m_UserId = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string m_BaseFolder;

        public ShopifyFreshBooksTests(ServiceStandIns standIns)
        {
            // The hub keeps its document lists beside this run's stand-in data.
            var setup = new ServiceContext(null, false);
            m_BaseFolder = setup.ReadValue<string>("InvoicesBaseFolder", null);
            setup.WriteValue("InvoicesBaseFolder", standIns.Folder);
            m_Context = new ServiceContext(null, false);
            m_Context.SetAuthToken("session-" + m_UserId);
            m_Context.SetUserID(m_UserId);
            m_Context.WriteValue("ShopifyUserShop", ShopifyShop);
            m_Context.WriteValue("FBUserShop", FBShop);
        }

        public void Dispose()
        {
            m_Context.WriteValue("InvoicesBaseFolder", m_BaseFolder);
        }

        // ---------- HTTP to the stand-ins: calls of the services' own API, outside the code under test ----------

        private static string call(string method, string url, string body, NameValueCollection headers, out int status, out string location)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.AllowAutoRedirect = false;
            if (headers != null)
                foreach (string k in headers)
                    if (k == "Content-Type")
                        request.ContentType = headers[k];
                    else
                        request.Headers.Set(k, headers[k]);
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (var s = request.GetRequestStream())
                    s.Write(bytes, 0, bytes.Length);
            }
            using (var response = HttpUtils.GetHttpResponse(request))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                status = (int)response.StatusCode;
                location = response.Headers["Location"];
                return reader.ReadToEnd();
            }
        }

        private static string shopify(string method, string path, string token, string body, out int status)
        {
            string location;
            return call(method, "https://" + ShopifyShop + ".myshopify.com/admin" + path, body,
                new NameValueCollection { { "X-Shopify-Access-Token", token }, { "Content-Type", "application/json" } }, out status, out location);
        }

        private static string newShopifyOrder(string token, string title)
        {
            int status;
            var order = JObject.Parse(shopify("POST", "/orders.json", token,
                "{\"order\":{\"email\":\"ben.okafor@example.com\",\"customer\":{\"id\":7002},\"line_items\":[{\"title\":\"" + title
                + "\",\"quantity\":2,\"price\":\"20.00\",\"product_id\":8002,\"variant_id\":9003}]}}", out status));
            Assert.Equal(201, status);
            return (string)order["order"]["id"];
        }

        private static JArray shopifyWebhooks(string token)
        {
            int status;
            var hooks = (JArray)JObject.Parse(shopify("GET", "/webhooks.json", token, null, out status))["webhooks"];
            Assert.Equal(200, status);
            return hooks;
        }

        private XmlElement fb(string method, string inner)
        {
            int status;
            string location;
            string auth = "OAuth realm=\"\",oauth_version=\"1.0\",oauth_signature_method=\"PLAINTEXT\",oauth_consumer_key=\"" + FBShop
                + "\",oauth_signature=\"" + HttpUtility.UrlEncode(m_Context.ReadValue<string>("FBApiSecret", null) + "&" + m_Context.ReadValue<string>("FBAccessSecret", null))
                + "\",oauth_timestamp=\"1\",oauth_nonce=\"1\",oauth_token=\"" + m_Context.ReadValue<string>("FBAccessToken", null) + "\"";
            string xml = call("POST", "https://" + FBShop + ".freshbooks.com/api/2.1/xml-in",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><request method=\"" + method + "\">" + inner + "</request>",
                new NameValueCollection { { "Authorization", auth }, { "Content-Type", "application/xml" } }, out status, out location);
            Assert.Equal(200, status);
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            Assert.Equal("ok", doc.DocumentElement.GetAttribute("status"));
            return doc.DocumentElement;
        }

        private string newFBInvoice(string name)
        {
            return XmlUtils.GetElementValue(fb("invoice.create",
                "<invoice><client_id>301</client_id><lines><line><name>" + name + "</name><description>" + name
                + " work</description><unit_cost>50</unit_cost><quantity>2</quantity><tax1_percent>0</tax1_percent></line></lines></invoice>"), "invoice_id");
        }

        private List<XmlElement> fbCallbacks()
        {
            return fb("callback.list", "").GetElementsByTagName("callback").OfType<XmlElement>().ToList();
        }

        /// <summary>A listed document as the hub keeps it.</summary>
        private static Invoice invoice(ServiceType source, string id)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Invoice><Id>" + id + "</Id></Invoice>");
            var inv = new Invoice { Source = source };
            inv.DeserializeFromOrigin(doc.DocumentElement);
            return inv;
        }

        /// <summary>Creates a form (then disposes it) on a thread of its own, as the tray's unnamed UI thread does.</summary>
        private static Type onFormThread(Func<Form> create)
        {
            Type type = null;
            Exception error = null;
            var t = new Thread(() =>
            {
                try
                {
                    using (var form = create())
                        type = form == null ? null : form.GetType();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(60000), "form thread hangs");
            if (error != null)
                throw new Exception("form creation failed", error);
            return type;
        }

        /// <summary>Runs f while closing (and recording) every message box it shows.</summary>
        private static T closingMessageBoxes<T>(Func<T> f, List<string> texts)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (o, e) =>
            {
                foreach (var form in Application.OpenForms.OfType<Form>().Where(x => x.GetType().Name.Contains("MessageBox")).ToList())
                {
                    texts.Add(form.Text);
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                return f();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        // ---------- Connect, as the auth forms do once their page comes back ----------

        private ShopifyInvoicesProcessor connectShopify(ShopifyInvoicesProcessor processor = null)
        {
            processor = processor ?? new ShopifyInvoicesProcessor(m_Context);
            var ctx = processor.ServiceContext;
            string state = Guid.NewGuid().ToString("N");
            int status;
            string location;
            // The address ShopifyAuthForm.navigate() loads; the stand-in answers as the shop does after sign-in.
            call("GET", "https://" + ctx.UserShop + ".myshopify.com/admin/oauth/authorize?client_id=" + ctx.ApiKey
                + "&scope=read_products,read_customers,read_orders&redirect_uri=" + ctx.RedirectUrl + "&state=" + state,
                null, null, out status, out location);
            Assert.Equal(302, status);
            Assert.StartsWith(ctx.RedirectUrl, location);
            var args = HttpUtility.ParseQueryString(new Uri(location).Query);
            Assert.Equal(state, args.Get("state"));
            Assert.True(processor.Connect(args.Get("code")));
            return processor;
        }

        private FBInvoicesProcessor connectFreshBooks(FBInvoicesProcessor processor = null)
        {
            processor = processor ?? new FBInvoicesProcessor(m_Context);
            string url = processor.GetAuthorizeUrl();
            Assert.StartsWith("https://" + FBShop + ".freshbooks.com/oauth/oauth_authorize.php?oauth_token=", url);
            int status;
            string location;
            call("GET", url, null, null, out status, out location);
            Assert.Equal(302, status);
            // The query FBAuthForm reads from the redirect page.
            Assert.StartsWith(processor.ServiceContext.RedirectUrl, location);
            var args = HttpUtility.ParseQueryString(new Uri(location).Query);
            Assert.True(processor.Connect(args.Get("oauth_token"), args.Get("oauth_verifier")));
            return processor;
        }

        // ---------- Shopify ----------

        [Fact]
        public void Shopify_Connect_StoresTokenAndRegistersBothWebhooks()
        {
            Assert.Equal(typeof(ShopifyAuthForm), onFormThread(() => new ShopifyInvoicesProcessor(m_Context).CreateAuthForm()));

            var processor = connectShopify();

            Assert.True(processor.HasAccessKey());
            string token = processor.ServiceContext.AccessToken;
            var hooks = shopifyWebhooks(token);
            string address = processor.ServiceContext.HookUrl + "?clientid=" + m_UserId;
            Assert.Equal(address, (string)hooks.Single(h => (string)h["id"] == processor.ServiceContext.CreateWebHookId)["address"]);
            Assert.Equal("orders/create", (string)hooks.Single(h => (string)h["id"] == processor.ServiceContext.CreateWebHookId)["topic"]);
            Assert.Equal("orders/updated", (string)hooks.Single(h => (string)h["id"] == processor.ServiceContext.UpdatedWebHookId)["topic"]);
        }

        [Fact]
        public void CreateAuthForm_NotSignedIn_RefusesForBothServices()
        {
            m_Context.SetAuthToken("");
            var messages = new List<string>();

            Assert.Null(closingMessageBoxes(() => new ShopifyInvoicesProcessor(m_Context).CreateAuthForm(), messages));
            Assert.Null(closingMessageBoxes(() => new FBInvoicesProcessor(m_Context).CreateAuthForm(), messages));

            Assert.Equal(new[] { "ZenvoRio: Shopify Connect", "ZenvoRio: FreshBooks Connect" }, messages.ToArray());
        }

        [Fact]
        public void Shopify_Initialize_WebhookRules()
        {
            string token = connectShopify().ServiceContext.AccessToken;
            int status;

            // Stored hooks exist on the shop: the key stays.
            var processor = new ShopifyInvoicesProcessor(m_Context);
            processor.Initialize();
            Assert.True(processor.HasAccessKey());

            // The stored create hook is gone but an equal one is listed: its id is taken over.
            string address = processor.ServiceContext.HookUrl + "?clientid=" + m_UserId;
            shopify("DELETE", "/webhooks/" + processor.ServiceContext.CreateWebHookId + ".json", token, null, out status);
            var created = JObject.Parse(shopify("POST", "/webhooks.json", token,
                new JObject(new JProperty("webhook", new JObject(new JProperty("topic", "orders/create"), new JProperty("address", address)))).ToString(), out status));
            processor.Initialize();
            Assert.True(processor.HasAccessKey());
            Assert.Equal((string)created["webhook"]["id"], processor.ServiceContext.CreateWebHookId);

            // A create hook of another address: the key is cleared and the user is asked to connect again.
            shopify("DELETE", "/webhooks/" + processor.ServiceContext.CreateWebHookId + ".json", token, null, out status);
            shopify("POST", "/webhooks.json", token,
                new JObject(new JProperty("webhook", new JObject(new JProperty("topic", "orders/create"), new JProperty("address", address + "x")))).ToString(), out status);
            Assert.Throws<UnauthorizedException>(() => processor.Initialize());
            Assert.False(processor.HasAccessKey());

            // A token kept while signed out of the vendor service is dropped.
            m_Context.WriteValue("ShopifyAccessToken", token);
            m_Context.SetAuthToken("");
            processor.Initialize();
            Assert.False(processor.HasAccessKey());
        }

        [Fact]
        public void Shopify_OrderMapping_NormalizedInvoiceAndPrintData()
        {
            var processor = connectShopify();

            var doc = processor.QueryInvoiceData(invoice(ServiceType.Shopify, "450001"), null);
            var root = doc.DocumentElement;

            Assert.Equal("1001", XmlUtils.GetElementValue(root, "DocNumber"));
            Assert.Equal("Ruiz Trail Co", XmlUtils.GetFirstElement(root, "CustomerRef").GetAttribute("name"));
            Assert.Equal("Ana", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "Customer"), "GivenName"));
            Assert.Equal("+1 555 0142", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "Customer"), "FreeFormNumber"));
            Assert.Equal("Tacoma", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "ShipAddr"), "City"));
            Assert.Equal("9.60", XmlUtils.GetElementValue(root, "TaxPercent"));
            var lines = root.GetElementsByTagName("SalesItemLineDetail").OfType<XmlElement>().ToList();
            Assert.Equal("036000291452", XmlUtils.GetElementValue(lines[0], "Upc"));
            Assert.Equal("BP30-GRN", XmlUtils.GetElementValue(lines[0], "Sku"));
            Assert.Equal("BOTTLE-750", XmlUtils.GetElementValue(lines[1], "Sku"));
            Assert.Null(XmlUtils.GetFirstElement(lines[1], "Upc"));

            var ds = new TestReport.QuickBooks.Reports.InvoiceDS();
            ds.Deserialize(root);
            Assert.Equal(142.50m, ds.Total);
            Assert.Equal("Demo Outdoor Supply", ds.CompanyName);
            Assert.Equal("400 Pine Street", ds.CustomerAddr.Split('\n')[0].Trim());
            Assert.Equal(new[] { "Trail Backpack 30L - Green", "Steel Water Bottle" }, ds.Lines.Select(l => l.Description).ToArray());
            Assert.Equal(110m, ds.Lines[0].Amount);
        }

        [Fact]
        public void Shopify_ChangedInvoices_EveryPageAndNamesWithoutAnAddress()
        {
            var processor = connectShopify();
            string token = processor.ServiceContext.AccessToken;
            processor.QueryChangedInvoices(null);
            Thread.Sleep(1100);

            // More orders than the query's page of 250, the last for a customer with no default address.
            for (int i = 0; i < 250; i++)
                newShopifyOrder(token, "Page item " + i);
            int status;
            string id = (string)JObject.Parse(shopify("POST", "/orders.json", token, "{\"order\":{\"customer\":{\"first_name\":\"Cleo\",\"last_name\":\"Park\"},"
                + "\"line_items\":[{\"title\":\"Lamp\",\"quantity\":1,\"price\":\"12.00\"}]}}", out status))["order"]["id"];
            Assert.Equal(201, status);

            var changed = processor.QueryChangedInvoices(null).GetElementsByTagName("Invoice").OfType<XmlElement>().ToList();
            Assert.Equal(251, changed.Count);
            var last = changed.Single(e => XmlUtils.GetElementValue(e, "Id") == id);
            Assert.Equal("Cleo Park", XmlUtils.GetFirstElement(last, "CustomerRef").GetAttribute("name"));
            Assert.Equal("12.00", XmlUtils.GetElementValue(last, "TotalAmt"));
            Assert.Equal("Lamp", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(last, "Line"), "Description"));
            var printed = processor.QueryInvoiceData(invoice(ServiceType.Shopify, id), null).DocumentElement;
            Assert.Equal("Cleo Park", XmlUtils.GetFirstElement(printed, "CustomerRef").GetAttribute("name"));
        }

        [Fact]
        public void SignOut_ClearsBothKeys()
        {
            var shop = connectShopify();
            var books = connectFreshBooks();

            m_Context.LogOut();

            Assert.False(shop.HasAccessKey());
            Assert.False(books.HasAccessKey());
        }

        // ---------- FreshBooks ----------

        [Fact]
        public void FreshBooks_Connect_StoresTokensAndCreatesThreeCallbacks()
        {
            Assert.Equal(typeof(FBAuthForm), onFormThread(() => new FBInvoicesProcessor(m_Context).CreateAuthForm()));

            var processor = connectFreshBooks();

            Assert.True(processor.HasAccessKey());
            var callbacks = fbCallbacks();
            string uri = processor.ServiceContext.HookUrl + "?clientid=" + m_UserId;
            foreach (var id in new[] { processor.ServiceContext.CreateWebHookId, processor.ServiceContext.UpdatedWebHookId, processor.ServiceContext.DeleteWebHookId })
                Assert.Equal(uri, XmlUtils.GetElementValue(callbacks.Single(c => XmlUtils.GetElementValue(c, "callback_id") == id), "uri"));
            Assert.Equal(new[] { "invoice.create", "invoice.delete", "invoice.update" },
                callbacks.Select(c => XmlUtils.GetElementValue(c, "event")).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void FreshBooks_Hub_CallbackVerifyAndInvoiceNotification_ThenInitializeRules()
        {
            // The relay's part: receive what FreshBooks posts to the callback address.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var deliveries = new List<string>();
            var receiving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        using (var r = new StreamReader(c.Request.InputStream))
                            lock (deliveries)
                                deliveries.Add(r.ReadToEnd());
                        c.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            });
            receiving.IsBackground = true;
            receiving.Start();
            string oldHook = m_Context.ReadValue<string>("FBHookUrl", null);
            var hub = m_Context.GetInvoicesProcessor();
            try
            {
                m_Context.WriteValue("FBHookUrl", "http://127.0.0.1:" + port + "/hooks/freshbooks");
                hub.StartUp();
                hub.EnableServiceProcessor(ServiceType.FreshBooks);
                connectFreshBooks((FBInvoicesProcessor)hub.GetServiceProcessor(ServiceType.FreshBooks));

                for (int i = 0; i < 100 && deliveries.Count < 3; i++)
                    Thread.Sleep(100);
                Assert.Equal(3, deliveries.Count);
                Assert.All(fbCallbacks(), c => Assert.Equal("0", XmlUtils.GetElementValue(c, "verified")));

                // Each delivery, handed on as the relay's notification, is verified with FreshBooks.
                foreach (var data in deliveries)
                    m_Context.EmitServiceNotificationEvent(ServiceType.FreshBooks, data);
                for (int i = 0; i < 100 && fbCallbacks().Any(c => XmlUtils.GetElementValue(c, "verified") != "1"); i++)
                    Thread.Sleep(100);
                Assert.All(fbCallbacks(), c => Assert.Equal("1", XmlUtils.GetElementValue(c, "verified")));

                // Any other notification makes the hub check for invoices: the new one is listed and notified.
                hub.CheckForInvoices(ServiceType.FreshBooks, true);
                var changed = new List<InvoicesProcessor.InvoicesListChangedEventArgs>();
                hub.InvoicesListChanged += (o, e) => { lock (changed) changed.Add(e); };
                Thread.Sleep(1100);
                string id = newFBInvoice("Review");
                m_Context.EmitServiceNotificationEvent(ServiceType.FreshBooks, "name=invoice.create&object_id=" + id + "&system=x&user_id=1");
                for (int i = 0; i < 100 && changed.Count == 0; i++)
                    Thread.Sleep(100);
                Assert.Equal(ServiceType.FreshBooks, changed.Single().Source);
                Assert.Equal(1, changed.Single().NewInvoicesCount);
                Assert.Equal("FB" + id, changed.Single().Invoices.Single().Id);
                Assert.False(hub.GetInvoice("FB" + id).IsSeen);

                // Verified hooks at this address: enabling again keeps the key.
                hub.DisableServiceProcessor(ServiceType.FreshBooks);
                hub.EnableServiceProcessor(ServiceType.FreshBooks);
                Assert.True(hub.HasAccessKey(ServiceType.FreshBooks));

                // An unverified update hook: the key is cleared and Unauthorized asks the user to connect again.
                var processor = (FBInvoicesProcessor)hub.GetServiceProcessor(ServiceType.FreshBooks);
                fb("callback.delete", "<callback_id>" + processor.ServiceContext.UpdatedWebHookId + "</callback_id>");
                fb("callback.create", "<callback><event>invoice.update</event><uri>" + SecurityEscape(processor.ServiceContext.HookUrl + "?clientid=" + m_UserId) + "</uri></callback>");
                var unauthorized = new List<ServiceType>();
                hub.Unauthorized += (o, e) => unauthorized.Add(e.Source);
                hub.DisableServiceProcessor(ServiceType.FreshBooks);
                hub.EnableServiceProcessor(ServiceType.FreshBooks);
                Assert.Equal(new[] { ServiceType.FreshBooks }, unauthorized.ToArray());
                Assert.False(hub.HasAccessKey(ServiceType.FreshBooks));
            }
            finally
            {
                hub.ShutDown();
                m_Context.WriteValue("FBHookUrl", oldHook);
                listener.Close();
            }
        }

        [Fact]
        public void Shopify_Hub_InitializeCheckNotifyDisconnect()
        {
            var hub = m_Context.GetInvoicesProcessor();
            hub.EnableServiceProcessor(ServiceType.Shopify);
            var processor = connectShopify((ShopifyInvoicesProcessor)hub.GetServiceProcessor(ServiceType.Shopify));
            string token = processor.ServiceContext.AccessToken;

            // Start: webhooks verified, then the single check at start.
            hub.DisableServiceProcessor(ServiceType.Shopify);
            hub.EnableServiceProcessor(ServiceType.Shopify);
            Assert.True(hub.HasAccessKey(ServiceType.Shopify));
            hub.CheckForInvoices(ServiceType.Shopify, true);

            // Refresh: the new order is listed, unseen, and notified.
            var changed = new List<InvoicesProcessor.InvoicesListChangedEventArgs>();
            hub.InvoicesListChanged += (o, e) => changed.Add(e);
            Thread.Sleep(1100);
            string id = newShopifyOrder(token, "Bottle C");
            hub.CheckForInvoices(ServiceType.Shopify, true);
            Assert.Equal(1, changed.Single().NewInvoicesCount);
            var listed = changed.Single().Invoices.Single();
            Assert.Equal("Shopify" + id, listed.Id);
            Assert.Equal("Ben Okafor", listed.CompanyName);
            Assert.Equal("Bottle C", listed.ItemName);
            Assert.Equal("40.00", listed.Value);
            Assert.Equal(DateTime.Today, listed.Date);
            int newInvoices, updatedInvoices, newPOs, updatedPOs;
            hub.GetAllUnseenDocumentsCounts(ServiceType.Shopify, out newInvoices, out updatedInvoices, out newPOs, out updatedPOs);
            Assert.True(newInvoices >= 1);

            // Changed in the shop after a later check: the same order comes back updated, with its new total.
            Thread.Sleep(1100);
            hub.CheckForInvoices(ServiceType.Shopify, true);
            changed.Clear();
            int status;
            shopify("PUT", "/orders/" + id + ".json", token, "{\"order\":{\"total_price\":\"55.00\"}}", out status);
            Assert.Equal(200, status);
            hub.CheckForInvoices(ServiceType.Shopify, true);
            Assert.Equal(1, changed.Single().UpdatedInvoicesCount);
            Assert.Equal("55.00", changed.Single().Invoices.Single().Value);

            // Disconnect: webhooks deleted and the token revoked on the shop, the key cleared.
            var hookIds = new[] { processor.ServiceContext.CreateWebHookId, processor.ServiceContext.UpdatedWebHookId };
            bool disconnected = false;
            hub.Disconnected += (o, e) => disconnected = e.Source == ServiceType.Shopify;
            hub.Disconnect(ServiceType.Shopify);
            Assert.True(disconnected);
            Assert.False(hub.HasAccessKey(ServiceType.Shopify));
            shopify("GET", "/shop.json", token, null, out status);
            Assert.Equal(401, status);
            Assert.DoesNotContain(shopifyWebhooks("shpat_demo0000000000000000000000001"), h => hookIds.Contains((string)h["id"]));
        }

        private static string SecurityEscape(string s)
        {
            return System.Security.SecurityElement.Escape(s);
        }

        [Fact]
        public void FreshBooks_ChangedInvoices_FoundAtStartAndOnRefresh()
        {
            var processor = connectFreshBooks();
            Func<string, string> newInvoice = newFBInvoice;

            string first = newInvoice("Survey");
            var atStart = processor.QueryChangedInvoices(null).GetElementsByTagName("Invoice").OfType<XmlElement>().ToList();
            Thread.Sleep(1100);
            string second = newInvoice("Plans");
            var onRefresh = processor.QueryChangedInvoices(null).GetElementsByTagName("Invoice").OfType<XmlElement>().ToList();

            Assert.Contains(atStart, e => XmlUtils.GetElementValue(e, "Id") == first);
            Assert.DoesNotContain(onRefresh, e => XmlUtils.GetElementValue(e, "Id") == first);
            var inv = new Invoice { Source = ServiceType.FreshBooks };
            inv.DeserializeFromOrigin(onRefresh.Single(e => XmlUtils.GetElementValue(e, "Id") == second));
            Assert.Equal("FB" + second, inv.Id);
            Assert.Equal("Nguyen Architects", inv.CompanyName);
            Assert.Equal("Plans work", inv.ItemName);
            Assert.Equal("100.00", inv.Value);
        }

        [Fact]
        public void FreshBooks_InvoiceMapping_NormalizedInvoice_AndDeletedInvoice()
        {
            var processor = connectFreshBooks();

            var root = processor.QueryInvoiceData(invoice(ServiceType.FreshBooks, "100001"), null).DocumentElement;

            Assert.Equal("0001001", XmlUtils.GetElementValue(root, "DocNumber"));
            Assert.Equal("PO-7731", XmlUtils.GetElementValue(root, "PONumber"));
            Assert.Equal("2026-12-14", XmlUtils.GetElementValue(root, "TxnDate"));
            Assert.Equal("Net 30", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "Term"), "Name"));
            Assert.Equal("clara@nguyen-arch.example", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "BillEmail"), "Address"));
            Assert.Equal("Clara", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "Customer"), "GivenName"));
            Assert.Equal("Demo Design Studio", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "CompanyInfo"), "CompanyName"));
            var byType = root.GetElementsByTagName("Line").OfType<XmlElement>().ToLookup(l => XmlUtils.GetElementValue(l, "DetailType"));
            Assert.Equal(new[] { "800", "100" }, byType["SalesItemLineDetail"].Select(l => XmlUtils.GetElementValue(l, "Amount")).ToArray());
            Assert.Equal("Design", XmlUtils.GetFirstElement(byType["SalesItemLineDetail"].First(), "ItemRef").GetAttribute("name"));
            Assert.Equal("90", XmlUtils.GetElementValue(byType["DiscountLineDetail"].Single(), "Amount"));
            Assert.Equal("900", XmlUtils.GetElementValue(byType["SubTotalLineDetail"].Single(), "Amount"));
            Assert.Equal("105.30", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(root, "TxnTaxDetail"), "TotalTax"));
            Assert.Equal("13", XmlUtils.GetElementValue(root, "TaxPercent"));

            // a machine whose culture writes a comma for the decimal point maps the service's dot decimals alike
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var commaRoot = processor.QueryInvoiceData(invoice(ServiceType.FreshBooks, "100001"), null).DocumentElement;
                Assert.Equal("105.30", XmlUtils.GetElementValue(XmlUtils.GetFirstElement(commaRoot, "TxnTaxDetail"), "TotalTax"));
                Assert.Equal("900", commaRoot.GetElementsByTagName("Line").OfType<XmlElement>().Select(l => XmlUtils.GetElementValue(l, "Amount")).Last());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Throws<ObjectDeletedException>(() => processor.QueryInvoiceData(invoice(ServiceType.FreshBooks, "100003"), null));
        }

        [Fact]
        public void FreshBooks_Disconnect_DeletesCallbacksAndClearsKey()
        {
            var processor = connectFreshBooks();
            var ids = new[] { processor.ServiceContext.CreateWebHookId, processor.ServiceContext.UpdatedWebHookId, processor.ServiceContext.DeleteWebHookId };
            string token = m_Context.ReadValue<string>("FBAccessToken", null), secret = m_Context.ReadValue<string>("FBAccessSecret", null);

            processor.Disconnect();

            Assert.False(processor.HasAccessKey());
            m_Context.WriteValue("FBAccessToken", token);
            m_Context.WriteValue("FBAccessSecret", secret);
            Assert.DoesNotContain(fbCallbacks(), c => ids.Contains(XmlUtils.GetElementValue(c, "callback_id")));
        }
    }
}
