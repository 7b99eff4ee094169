using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Commons;
using Microsoft.CSharp;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrintProcessor.Tests
{
    /// <summary>
    /// The vendor stand-in (stubs/VendorServer) on a free port with a store of its own, a recording
    /// tray in another process (Mono serves an IPC port and its client in two processes only) that
    /// publishes DataUploader, InvoicesProcessor and PdfUploader on the tray's port, the shipped
    /// document templates, and Anna (stand-in data) signed in with her Shipping department. The old
    /// settings come back at the end.
    /// </summary>
    public class UploadFixture : IDisposable
    {
        private const string cKey = @"SOFTWARE\ZenvoRio\CloudPrinter";
        public const string ApiKey = "a1b2c3d4e5f60718293a4b5c6d7e8f90";
        public readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
        public readonly string Temp = Path.Combine(Path.GetTempPath(), "uploadtests-" + Guid.NewGuid().ToString("N"));
        public readonly string TrayLog;
        public readonly string ApiUrl;
        private readonly Dictionary<string, object> m_Saved = new Dictionary<string, object>();
        private readonly Process m_Vendor;
        private Process m_Tray;

        public UploadFixture()
        {
            Directory.CreateDirectory(Path.Combine(Temp, "templates"));
            foreach (string file in Directory.GetFiles(Path.Combine(Repo, "004_PrintProcessor", "templates")))
                File.Copy(file, Path.Combine(Temp, "templates", Path.GetFileName(file)));
            TrayLog = Path.Combine(Temp, "tray.log");

            int port = FreePort();
            ApiUrl = "http://127.0.0.1:" + port + "/";
            // its request log goes nowhere: no pipe stays open into the test process
            var info = new ProcessStartInfo("sh", "-c 'exec mono \"" + Path.Combine(Repo, "stubs", "VendorServer", "bin", "VendorServer.exe") + "\" \"" +
                Path.Combine(Repo, "stubs", "VendorServer", "data") + "\" \"" + Path.Combine(Temp, "store") + "\" " + port + " >/dev/null'");
            info.UseShellExecute = false;
            m_Vendor = Process.Start(info);
            Assert.True(wait(() => Get("printer/help") != null, 20000), "vendor stand-in did not start");

            var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(
                new[] { "System.dll", "System.Runtime.Remoting.dll", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Commons.dll") })
                { GenerateExecutable = true, OutputAssembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecordingTray.exe") }, cTraySource);
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));

            Set("ApiUrl", ApiUrl);
            Set("PrinterApiUrl", ApiUrl + "api/");
            Set("BarcodeTemplatesDir", Path.Combine(Temp, "templates") + "/");
            Set("UploadToServer", "1");
            SignIn(ApiKey);
        }

        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public void SignIn(string authToken)
        {
            Set("UserID", "1");
            Set("UserName", "anna@example.com");
            Set("AuthToken", authToken);
            Set("DepartmentID", "101");
            Set("DepartmentUserID", "1002");
            Set("GroupID", "10");
        }

        public void Set(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cKey))
            {
                if (!m_Saved.ContainsKey(name))
                    m_Saved[name] = key.GetValue(name);
                key.SetValue(name, value);
            }
        }

        public string Read(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cKey))
                return key.GetValue(name) as string;
        }

        /// <summary>An ApiKey GET on the stand-in; null when it does not answer.</summary>
        public JToken Get(string path)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.Authorization] = "ApiKey anna@example.com:" + ApiKey;
                    string text = client.DownloadString(ApiUrl + path);
                    return text.TrimStart().StartsWith("{") ? JToken.Parse(text) : new JValue(text);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        public void StartTray()
        {
            if (File.Exists(TrayLog))
                File.Delete(TrayLog);
            string port = "zenvorio_" + new TAppContext("Tests").GetSystemUserName().Replace('\\', '_') + ":9092";
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecordingTray.exe") + "\" \"" + port + "\" \"" + TrayLog + "\"");
            info.UseShellExecute = false;
            m_Tray = Process.Start(info);
            Assert.True(wait(() => TrayCalls.Contains("ready"), 20000), "recording tray did not start");
        }

        public void StopTray()
        {
            if (m_Tray != null)
            {
                m_Tray.Kill();
                m_Tray.WaitForExit(5000);
                m_Tray.Dispose();
                m_Tray = null;
            }
        }

        public List<string> TrayCalls
        {
            get
            {
                try { return File.Exists(TrayLog) ? File.ReadAllLines(TrayLog).ToList() : new List<string>(); }
                catch (IOException) { return new List<string>(); }
            }
        }

        private static bool wait(Func<bool> done, int ms)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < ms)
                Thread.Sleep(100);
            return done();
        }

        public void Dispose()
        {
            StopTray();
            if (!m_Vendor.HasExited)
                m_Vendor.Kill();
            m_Vendor.WaitForExit(5000);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cKey))
            {
                foreach (var saved in m_Saved)
                {
                    if (saved.Value == null)
                        key.DeleteValue(saved.Key, false);
                    else
                        key.SetValue(saved.Key, saved.Value);
                }
            }
            Directory.Delete(Temp, true);
        }

        private const string cTraySource = @"
using System; using System.Collections; using System.IO;
using System.Runtime.Remoting; using System.Runtime.Remoting.Channels; using System.Runtime.Remoting.Channels.Ipc;
using Commons;
class Rec : MarshalByRefObject {
    public static string Log;
    protected void rec(string s) { lock (typeof(Rec)) File.AppendAllText(Log, s + ""\n""); }
    public override object InitializeLifetimeService() { return null; }
    public void Ping() { }
}
class Uploader : Rec, IDataUploader {
    public bool EnqueueTask(string id) { rec(""EnqueueTask "" + id); return true; }
    public int GetProcessingTasksCount() { rec(""GetProcessingTasksCount""); return 0; }
    public void CancelAllTasks() { rec(""CancelAllTasks""); }
}
class Invoices : Rec, IInvoicesProcessor {
    public void SetInvoiceSent(string id, bool fromPdf) { rec(""SetInvoiceSent "" + id + "" "" + fromPdf); }
    public void SetInvoicePrinted(string id) { rec(""SetInvoicePrinted "" + id); }
    public void SetInvoiceSendingError(string id, string message) { rec(""SetInvoiceSendingError "" + id + "" "" + message); }
}
class PdfUploader : Rec, IRemoteService { }
class Program {
    static void Main(string[] a) {
        Rec.Log = a[1];
        IDictionary p = new Hashtable(); p[""portName""] = a[0]; p[""exclusiveAddressUse""] = false;
        ChannelServices.RegisterChannel(new IpcServerChannel(p, new BinaryServerFormatterSinkProvider()), false);
        RemotingServices.Marshal(new Uploader(), ""DataUploader"", typeof(IDataUploader));
        RemotingServices.Marshal(new Invoices(), ""InvoicesProcessor"", typeof(IInvoicesProcessor));
        RemotingServices.Marshal(new PdfUploader(), ""PdfUploader"", typeof(IRemoteService));
        File.AppendAllText(Rec.Log, ""ready\n"");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }
}";
    }

    /// <summary>
    /// The upload jobs through ResizableForm as Program creates it, against the vendor stand-in and
    /// a tray in another process: the signed-in user's departments, product verification, Apply's
    /// upload chain and the payload queued to the tray, the service document's marks, background
    /// mode, log-out, and the error paths the code checks (401, an inv_analyze reply without "ok",
    /// an empty invoice number, the tray not running). Message boxes are closed and recorded.
    /// </summary>
    public class UploadTests : IClassFixture<UploadFixture>, IDisposable
    {
        private readonly UploadFixture m_Fixture;
        private readonly TAppContext m_Context = new TAppContext("PrintProcessor", null);
        private readonly List<string> m_Folders = new List<string>();
        private readonly List<string> m_Dialogs = new List<string>();
        private ResizableForm m_Form;
        private System.Windows.Forms.Timer m_DialogCloser;

        public UploadTests(UploadFixture fixture)
        {
            m_Fixture = fixture;
            m_Fixture.SignIn(UploadFixture.ApiKey);
            m_Fixture.Set("ApiUrl", m_Fixture.ApiUrl);
            m_Fixture.StartTray();
        }

        public void Dispose()
        {
            // the window's pending replies and hops to the UI thread end before it goes
            if (m_Form != null && !m_Form.IsDisposed)
                pump(() => false, 500);
            if (m_DialogCloser != null)
                m_DialogCloser.Dispose();
            if (m_Form != null && !m_Form.IsDisposed)
                m_Form.Dispose();
            m_Fixture.StopTray();
            foreach (string folder in m_Folders.Where(Directory.Exists))
                Directory.Delete(folder, true);
        }

        private static T get<T>(object form, string name)
        {
            return (T)typeof(ResizableForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>A task folder as a service makes it: fields, products, customer, tracking number in texts.xml.</summary>
        private string makeTask(string documentId, string fields, bool withShipmentData = true)
        {
            string id = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(m_Context.GetTempFolder(), id);
            Directory.CreateDirectory(folder);
            m_Folders.Add(folder);
            m_Folders.Add(Path.Combine(m_Context.GetDataFolder(), id));
            m_Folders.Add(Path.Combine(m_Context.GetSentFolder(), id));
            using (Bitmap page = new Bitmap(850, 1100))
            using (FileStream file = File.Create(Path.Combine(folder, "page0.png")))
            {
                page.SetResolution(100, 100);
                using (Graphics g = Graphics.FromImage(page))
                    g.Clear(Color.White);
                page.Save(file, ImageFormat.Png);
            }
            File.WriteAllText(Path.Combine(folder, "texts.xml"),
                "<Document appName=\"QBO\" documentId=\"" + documentId + "\" documentType=\"invoice\"><Page width=\"850\" height=\"1100\" xdpi=\"100\" ydpi=\"100\"/>" +
                "<Fields>" + fields + "</Fields>" + (!withShipmentData ? "" : "<TrackingNumber>1Z999AA10123456784</TrackingNumber><CarrierCode>1</CarrierCode>" +
                "<Products><Product><Pos>1</Pos><Qty>4</Qty><Name>Hex bolt M10</Name><Sku>HS-BOLT-10</Sku><Upc>012345678905</Upc></Product>" +
                "<Product><Pos>2</Pos><Qty>2</Qty><Name>Blue widget " + id + "</Name><Sku>BW-" + id + "</Sku><Logo>" + m_Fixture.ApiUrl + "media/product/502.png</Logo></Product></Products>" +
                "<Customer><StreetAddr1>1 Main St</StreetAddr1><City>Austin</City><Country>US</Country></Customer>") + "</Document>");
            return id;
        }

        private string makeInvoiceTask(string documentId)
        {
            return makeTask(documentId, "<invoice>" + documentId.Replace("QBO", "INV-") + "</invoice><value>120.50</value><email>billing@globex.example</email>");
        }

        /// <summary>Pumps the window's messages until done.</summary>
        private bool pump(Func<bool> done, int ms = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        private string progress()
        {
            Label label = get<Label>(m_Form, "mProgressLogLabel");
            return label.Visible ? label.Text : "";
        }

        private ResizableForm open(string task, bool background = false)
        {
            // an open message box is recorded ("title: text") and closed, also inside a click's modal loop
            m_DialogCloser = new System.Windows.Forms.Timer { Interval = 100 };
            m_DialogCloser.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != m_Form && (f.Modal || f.GetType().Name.Contains("MessageBox"))).ToList())
                {
                    string text = dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string))
                        .Select(f => (string)f.GetValue(dialog)).FirstOrDefault(v => !string.IsNullOrEmpty(v) && v != dialog.Text);
                    m_Dialogs.Add(dialog.Text + ": " + text);
                    dialog.Close();
                }
            };
            m_DialogCloser.Start();
            m_Form = new ResizableForm(m_Context, task, background);
            m_Form.Show();
            return m_Form;
        }

        /// <summary>Opens the task and waits until the department is chosen, the products checked and the fields resolved.</summary>
        private ResizableForm openResolved(string task)
        {
            open(task);
            get<CheckBox>(m_Form, "m_PrintFileToCheckBox").Checked = false;
            Assert.True(pump(() => get<Button>(m_Form, "m_ApplyButton").Enabled && get<DataGridView>(m_Form, "mExtractedDataFields").Rows.Count > 1), "document not resolved");
            return m_Form;
        }

        private bool applied()
        {
            return m_Form.IsDisposed || progress() == "Upload data was successfully queued" || progress() == "Data upload failed";
        }

        [Fact]
        public void SignedInUserGetsTheDepartmentsSheMayUseAndTheSavedOneIsChosen()
        {
            ResizableForm form = openResolved(makeInvoiceTask("QBO1042"));

            ComboBox departments = get<ComboBox>(form, "mDepartmentsSelector");
            // Carrier Desk has a carrier_rep_code: its department is left out
            Assert.Equal(new[] { "Harbor Supplies - Receiving", "Harbor Supplies - Shipping" }, departments.Items.Cast<object>().Select(departments.GetItemText));
            Assert.Equal("Harbor Supplies - Shipping", departments.Text);
            Assert.Contains("Anna Lindqvist", get<Label>(form, "mLoggedUser").Text);

            departments.SelectedIndex = 0;
            Assert.Equal("100", m_Fixture.Read("DepartmentID"));
            Assert.Equal("1001", m_Fixture.Read("DepartmentUserID"));
        }

        [Fact]
        public void ProductsAreFoundByCodeOrCreatedWithTheirLogo()
        {
            string task = makeInvoiceTask("QBO1042");
            ResizableForm form = openResolved(task);

            List<Document.Resolver.Product> products = get<Document.Resolver>(form, "m_Resolver").GetProducts();
            Assert.Equal(501, products[0].Id);
            Assert.True(products.All(p => p.IsVerified));
            JToken created = m_Fixture.Get("api/1/product/?format=json&q_name=BW-" + task)["objects"][0];
            Assert.Equal(products[1].Id, (int)created["id"]);
            Assert.Equal("10", (string)created["group_id"]);
            Assert.EndsWith("media/product/" + products[1].Id + ".png", (string)created["image"]);
        }

        [Fact]
        public void ApplyCreatesTheShipmentAndQueuesThePayloadToTheTray()
        {
            string task = makeInvoiceTask("QBO1042");
            ResizableForm form = openResolved(task);

            get<Button>(form, "m_ApplyButton").PerformClick();
            Assert.True(pump(applied), "apply did not finish");
            Assert.Equal("Upload data was successfully queued", progress());
            Assert.Empty(m_Dialogs);

            JToken shipment = m_Fixture.Get("api/1/shipment/?format=json&limit=0")["objects"].Last();
            Assert.Equal("INV-1042", (string)shipment["fields"]["invoice"]);
            Assert.Equal("120.50", (string)shipment["fields"]["value"]);
            Assert.Equal("billing@globex.example", (string)shipment["email"]);
            Assert.Equal("Austin", (string)shipment["city"]);
            Assert.Equal(2, shipment["products"].Count());
            JToken reference = m_Fixture.Get("api/1/reference/?format=json&limit=0")["objects"].Last();
            Assert.Equal((string)shipment["id"], (string)reference["shipment_id"]);
            Assert.Equal("1Z999AA10123456784", (string)reference["number"]);

            string payload = File.ReadAllText(Path.Combine(m_Context.GetDataFolder(), task, "output.txt"));
            Assert.Contains("name=\"shipment_id\"", payload);
            Assert.Contains("filename=\"" + task + ".png\"", payload);
            Assert.True(File.Exists(Path.Combine(m_Context.GetDataFolder(), task, "task.xml")));
            Assert.Contains("EnqueueTask " + task, m_Fixture.TrayCalls);
            Assert.Contains("SetInvoiceSent QBO1042 False", m_Fixture.TrayCalls);
        }

        [Fact]
        public void ApplyRefusesAnEmptyInvoiceNumber()
        {
            ResizableForm form = openResolved(makeTask("QBO1043", "<value>120.50</value>"));

            get<Button>(form, "m_ApplyButton").PerformClick();
            Assert.True(pump(() => m_Dialogs.Count > 0, 5000));
            Assert.StartsWith("Data uploading failed", m_Dialogs[0]);
            Assert.DoesNotContain(m_Fixture.TrayCalls, c => c.StartsWith("EnqueueTask") || c.StartsWith("SetInvoice"));
        }

        [Fact]
        public void WithTheTrayNotRunningTheUploadIsRefused()
        {
            // with and without the shipment data sent before the files (e-mail, address, products, tracking number)
            foreach (string task in new[] { makeInvoiceTask("QBO1042"), makeTask("QBO1047", "<invoice>INV-1047</invoice><value>12.00</value>", false) })
            {
                ResizableForm form = openResolved(task);
                m_Fixture.StopTray();
                m_Dialogs.Clear();

                get<Button>(form, "m_ApplyButton").PerformClick();
                Assert.True(pump(applied), "apply did not finish");
                Assert.Equal("Data upload failed", progress());
                Assert.Equal(new[] { "ZenvoRio: Error: Upload to ZenvoRio server has failed." }, m_Dialogs);
                Assert.False(get<bool>(form, "mWasUploadSuccessfullyCompleted"));
                m_DialogCloser.Dispose();
                form.Dispose();
            }
        }

        [Fact]
        public void BackgroundModeAppliesAndClosesByItself()
        {
            string task = makeInvoiceTask("QBO1044");
            string exe = Path.Combine(m_Context.GetAppFolder(), "PrintProcessor.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + task + " auto");
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                bool exited = process.WaitForExit(90000);
                if (!exited)
                    process.Kill();
                Assert.True(exited, "the window stayed open");
            }
            Assert.Contains("EnqueueTask " + task, m_Fixture.TrayCalls);
            Assert.Contains("SetInvoiceSent QBO1044 False", m_Fixture.TrayCalls);
            Assert.Equal("INV-1044", (string)m_Fixture.Get("api/1/shipment/?format=json&limit=0")["objects"].Last()["fields"]["invoice"]);
        }

        [Fact]
        public void InBackgroundModeAFailureGoesToTheTrayInsteadOfAMessageBox()
        {
            open(makeTask("QBO1045", "<value>120.50</value>"), true);

            Assert.True(pump(() => m_Fixture.TrayCalls.Any(c => c.StartsWith("SetInvoiceSendingError"))), "no error reached the tray");
            Assert.Contains("SetInvoiceSendingError QBO1045 Data fields [Invoice #] cannot be empty", m_Fixture.TrayCalls);
            Assert.Empty(m_Dialogs);
        }

        [Fact]
        public void AnInvAnalyzeReplyWithoutOkFailsTheUpload()
        {
            // the stand-in answers "ok"; this listener serves the user and refuses the shipment
            var listener = new HttpListener();
            string url = "http://127.0.0.1:" + UploadFixture.FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    string body = ctx.Request.Url.AbsolutePath.StartsWith("/api/1/user/")
                        ? "{\"username\":\"anna@example.com\",\"first_name\":\"Anna\",\"last_name\":\"Lindqvist\",\"groups\":[{\"group_id\":\"10\",\"group_name\":\"Harbor Supplies\"," +
                          "\"perm_read_only\":false,\"perm_notify\":true,\"perm_values\":true,\"carrier_rep_code\":null,\"departments\":[[\"Shipping\",\"101\",\"1002\"]]}]}"
                        : ctx.Request.Url.AbsolutePath == "/api/inv_analyze" ? "{\"status\":\"duplicate invoice\"}" : "{\"meta\":{\"total_count\":0},\"objects\":[]}";
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                m_Fixture.Set("ApiUrl", url);
                ResizableForm form = openResolved(makeTask("QBO1046", "<invoice>INV-1046</invoice>"));

                get<Button>(form, "m_ApplyButton").PerformClick();
                Assert.True(pump(applied), "apply did not finish");
                Assert.Equal("Data upload failed", progress());
                Assert.Contains("Data uploading failed: Response [duplicate invoice]", m_Dialogs);
                Assert.DoesNotContain(m_Fixture.TrayCalls, c => c.StartsWith("EnqueueTask") || c.StartsWith("SetInvoiceSent"));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void UnauthorizedReplySignsOut()
        {
            m_Fixture.SignIn("revoked");
            ResizableForm form = open(makeInvoiceTask("QBO1042"));

            Assert.True(pump(() => progress() == "Unauthorized access. Please Sign In again."), "no sign-out: " + progress());
            Assert.True(get<Button>(form, "mLoginButton").Visible);
            Assert.Empty(get<ComboBox>(form, "mDepartmentsSelector").Items);
            Assert.True(string.IsNullOrEmpty(m_Fixture.Read("AuthToken")));
            Assert.Contains("CancelAllTasks", m_Fixture.TrayCalls);
        }

        [Fact]
        public void LogOutEmptiesTheTraysQueueAndSignsOut()
        {
            ResizableForm form = openResolved(makeInvoiceTask("QBO1042"));

            get<Button>(form, "mLogOutButton").PerformClick();
            Assert.True(pump(() => get<Button>(form, "mLoginButton").Visible, 5000));
            Assert.Equal(new[] { "ready", "GetProcessingTasksCount", "CancelAllTasks" }, m_Fixture.TrayCalls.Where(c => !c.StartsWith("Set")));
            Assert.True(string.IsNullOrEmpty(m_Fixture.Read("AuthToken")));
            Assert.False(get<Button>(form, "m_ApplyButton").Enabled);
        }
    }
}
