using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Commons;
using Microsoft.Win32;
using PrintProcessor;
using PrintProcessor.Templates;
using Xunit;

namespace PrintProcessor.Tests
{
    /// <summary>
    /// The shipped templates in a folder of their own (BarcodeTemplatesDir), the label templates
    /// served on a loopback port (PrinterApiUrl), the PDF queue as label printer and no signed-in
    /// user; every value of the product key comes back afterwards.
    /// </summary>
    public class BarcodeTemplatesFixture : IDisposable
    {
        private const string cKey = @"SOFTWARE\ZenvoRio\CloudPrinter";
        private readonly Dictionary<string, object> m_Saved = new Dictionary<string, object>();
        private readonly HttpListener m_Listener = new HttpListener();
        public readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
        public readonly string TemplatesDir = Path.Combine(Path.GetTempPath(), "templatetests-" + Guid.NewGuid().ToString("N")) + "/";
        public string Reply;

        public BarcodeTemplatesFixture()
        {
            Directory.CreateDirectory(TemplatesDir);
            foreach (string file in Directory.GetFiles(Path.Combine(Repo, "004_PrintProcessor", "templates")))
                File.Copy(file, TemplatesDir + Path.GetFileName(file));

            string templates = File.ReadAllText(Path.Combine(Repo, "stubs", "VendorServer", "data", "barCodeTemplates.xml"));
            Reply = "<barCodeTemplates resultCode=\"0\" isUpToDate=\"0\" latestUpdateDate=\"1\">" + templates.Substring(templates.IndexOf("<templates>")) + "</barCodeTemplates>";

            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/api/");
            m_Listener.Start();
            new Thread(serve) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cKey))
            {
                foreach (string name in key.GetValueNames())
                    m_Saved[name] = key.GetValue(name);
                key.SetValue("BarcodeTemplatesDir", TemplatesDir);
                key.SetValue("PrinterApiUrl", "http://127.0.0.1:" + port + "/api/");
                key.SetValue("BarcodePrinterName", "PDF");
                key.SetValue("DoPrintToBarcodePrinter", "1");
                key.SetValue("SharedLabelPrinterName", "PDF");
                key.SetValue("DepartmentID", "100");
                key.DeleteValue("BarCodeTemplatesLatestUpdate", false);
                // signed out: the window resolves only when the test asks
                key.DeleteValue("UserID", false);
            }
        }

        private void serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                // closed: Mono's IsListening stays true after Close
                try { ctx = m_Listener.GetContext(); } catch (Exception) { return; }
                try
                {
                    byte[] body = Encoding.UTF8.GetBytes(Reply);
                    ctx.Response.ContentType = "text/xml";
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cKey))
            {
                foreach (string name in key.GetValueNames())
                    if (!m_Saved.ContainsKey(name))
                        key.DeleteValue(name, false);
                foreach (KeyValuePair<string, object> value in m_Saved)
                    key.SetValue(value.Key, value.Value);
            }
            Directory.Delete(TemplatesDir, true);
        }
    }

    /// <summary>
    /// The barcode and label template jobs through the window's own builders and templates: placing the document
    /// barcodes and the QR code, the label template lists, the stamped output pages and labels.
    /// </summary>
    public class BarcodeTemplatesTests : IClassFixture<BarcodeTemplatesFixture>, IDisposable
    {
        private readonly BarcodeTemplatesFixture m_Fixture;
        private readonly TAppContext m_Context = new TAppContext("PrintProcessor", null);
        private readonly List<ResizableForm> m_Forms = new List<ResizableForm>();
        private string m_Folder;

        public BarcodeTemplatesTests(BarcodeTemplatesFixture fixture)
        {
            m_Fixture = fixture;
        }

        public void Dispose()
        {
            foreach (ResizableForm form in m_Forms.Where(f => !f.IsDisposed))
                form.Dispose();
            Application.DoEvents();
            if (m_Folder != null && Directory.Exists(m_Folder))
                Directory.Delete(m_Folder, true);
        }

        private static T get<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
        }

        private static object call(object obj, string name, params object[] args)
        {
            return obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(obj, args);
        }

        /// <summary>An invoice task (texts and a blank 100 dpi page), opened and resolved.</summary>
        private ResizableForm openInvoice(string number)
        {
            string id = Guid.NewGuid().ToString();
            m_Folder = Path.Combine(m_Context.GetTempFolder(), id);
            Directory.CreateDirectory(m_Folder);
            string[] texts = { "20,20,INVOICE", "500,100,Invoice #:", "600,100," + number, "500,300,Total:", "600,300,120.50" };
            string xml = "<Document appName=\"BarcodeTests\"><Page xdpi=\"100\" ydpi=\"100\">";
            foreach (string[] t in texts.Select(t => t.Split(',')))
                xml += "<Text left=\"" + t[0] + "\" top=\"" + t[1] + "\" right=\"" + (int.Parse(t[0]) + t[2].Length * 7) + "\" bottom=\"" + (int.Parse(t[1]) + 12) + "\">" + t[2] + "</Text>";
            File.WriteAllText(Path.Combine(m_Folder, "texts.xml"), xml + "</Page></Document>");
            using (Bitmap page = new Bitmap(850, 1100))
            using (FileStream file = File.Create(Path.Combine(m_Folder, "page0.png")))
            {
                using (Graphics g = Graphics.FromImage(page))
                    g.Clear(Color.White);
                page.SetResolution(100, 100);
                page.Save(file, ImageFormat.Png);
            }

            ResizableForm form = new ResizableForm(m_Context, id, false);
            m_Forms.Add(form);
            form.Show();
            Application.DoEvents();
            call(form, "doResoveDocument");
            call(form, "showDocumentBarcodes", true);
            call(form, "buildDocumentBarcodePreview");
            return form;
        }

        private static void loadTemplates(ResizableForm form)
        {
            EventWaitHandle loaded = get<EventWaitHandle>(form, "mTemplatesLoadedEvent");
            call(form, "checkForLatestBarcodeTemplate");
            for (int i = 0; i < 200 && !loaded.WaitOne(0); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Application.DoEvents();
        }

        private static void setPrinterApiUrl(string url)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ZenvoRio\CloudPrinter"))
                key.SetValue("PrinterApiUrl", url);
        }

        private static string decode(Bitmap bitmap, ZXing.BarcodeFormat format)
        {
            ZXing.BarcodeReader reader = new ZXing.BarcodeReader();
            reader.Options.PossibleFormats = new List<ZXing.BarcodeFormat> { format };
            reader.Options.TryHarder = true;
            ZXing.Result result = reader.Decode(bitmap);
            return result == null ? null : result.Text;
        }

        [Fact]
        public void PlacingMovesTheCodesAndTheChoicesComeBack()
        {
            ResizableForm form = openInvoice("INV-4711");
            PictureBox firstBarcode = get<PictureBox>(form, "m_BarcodePictureBox");
            PictureBox qrCode = get<PictureBox>(form, "m_QRCodePictureBox");
            float previewDpi = get<float>(form, "m_PreviewDpi");
            Assert.True(firstBarcode.Visible && qrCode.Visible && firstBarcode.Image != null && qrCode.Image != null);

            // the right arrow turns the first barcode and puts it on the right edge
            call(form, "BarcodeSideButton_Click", get<Button>(form, "mBarcodeSideRightButton"), EventArgs.Empty);
            Assert.Equal(RotateFlipType.Rotate90FlipNone, m_Context.GetLastBarcodeOrientation());
            Assert.True(firstBarcode.Height > firstBarcode.Width);
            Assert.InRange(firstBarcode.Right, get<PictureBox>(form, "m_PreviewPictureBox").Width - 2, get<PictureBox>(form, "m_PreviewPictureBox").Width + 2);

            // dragging the QR code by (40, 20) pixels of the preview
            PointF before = m_Context.GetQRCodePosition();
            MethodInfo raise = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            raise.Invoke(qrCode, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(qrCode, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 45, 25, 0) });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(qrCode, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 45, 25, 0) });
            PointF after = new TAppContext("PrintProcessor", null).GetQRCodePosition();
            Assert.InRange(after.X - before.X, 39 / previewDpi, 41 / previewDpi);
            Assert.InRange(after.Y - before.Y, 19 / previewDpi, 21 / previewDpi);

            // text position, QR size, disable the first barcode
            call(form, "onBarcodeLabelPlacementChanged", get<RadioButton>(form, "mBarcodeLabelNoneRadioButton"), EventArgs.Empty);
            get<RadioButton>(form, "m_MediumQRCodeRadioButton").Checked = true;
            get<CheckBox>(form, "mDisableFirstBarcodeCheckBox").Checked = true;
            Assert.Equal((int)SidePosition.None, m_Context.GetFirstDocumentBarcodeSidePosition());
            Assert.Equal("medium", m_Context.GetQRCodeTemplateId());
            Assert.False(firstBarcode.Visible);

            ResizableForm again = openInvoice("INV-4712");
            Assert.True(get<RadioButton>(again, "mBarcodeLabelNoneRadioButton").Checked);
            Assert.True(get<RadioButton>(again, "m_MediumQRCodeRadioButton").Checked);
            Assert.True(get<CheckBox>(again, "mDisableFirstBarcodeCheckBox").Checked);
            Assert.False(get<PictureBox>(again, "m_BarcodePictureBox").Visible);
            Assert.Equal(after.X, get<PointF>(again, "mQRCodePosition").X, 4);
        }

        [Fact]
        public void LabelTemplateListsFillFromTheServerKeepTheChoiceAndThePreviewFollowsTheFields()
        {
            ResizableForm form = openInvoice("INV-5001");
            loadTemplates(form);
            ComboBox barcodeTemplates = get<ComboBox>(form, "mBarcodeTemplateSelector");
            Assert.Equal(2, barcodeTemplates.Items.Count);
            Assert.Equal(2, get<ComboBox>(form, "mSharedLabelTemplateSelector").Items.Count);
            Assert.True(File.Exists(m_Fixture.TemplatesDir + "cachedBarcodeTemplates.xml"));

            barcodeTemplates.SelectedIndex = 1 - barcodeTemplates.SelectedIndex;
            string chosen = m_Context.GetSelectedBarCodeTemplateID();
            call(form, "updateBarcodeTemplateSelector");
            Assert.Equal(chosen, barcodeTemplates.SelectedItem.GetType().GetProperty("Id").GetValue(barcodeTemplates.SelectedItem));

            // the barcode label carries the invoice field as it is edited
            DataGridViewCell invoice = get<DataGridView>(form, "mExtractedDataFields").Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Tag == "invoice").Cells[1];
            foreach (string number in new[] { "INV-5001", "INV-5002" })
            {
                invoice.Value = number;
                call(form, "buildBarcodePrinterPreview");
                Assert.Equal(number.Replace("-", ""), decode(get<Bitmap>(form, "mBarcodePrinterBitmap"), ZXing.BarcodeFormat.CODE_39));
            }

            // the label's text around its style tags, a plain "<" and a short tail included, is kept whole
            object template = barcodeTemplates.SelectedItem.GetType().GetField("Template").GetValue(barcodeTemplates.SelectedItem);
            var spans = (System.Collections.IEnumerable)call(template, "splitLineForSpans", "PRICE < 5 <H1>INVOICE</H1> 12");
            Assert.Equal("PRICE < 5 INVOICE 12", string.Concat(spans.Cast<object>().Select(span => span.GetType().GetField("Text").GetValue(span))));

            // the stand-in down: the lists loaded so far stay
            string url = m_Context.GetPrinterApiUrl();
            setPrinterApiUrl("http://127.0.0.1:1/api/");
            try
            {
                loadTemplates(form);
                Assert.Equal(2, barcodeTemplates.Items.Count);
            }
            finally
            {
                setPrinterApiUrl(url);
            }
        }

        [Fact]
        public void OutputPageCarriesTheQRCodeAndTheBarcodesAtTheirPlaces()
        {
            m_Context.SetQRCodeTemplateId("small");
            m_Context.SetQRCodePosition(new PointF(1, 1));
            m_Context.SetLastBarcodePosition(new PointF(1, 4));
            m_Context.SetLastBarcodeOrientation(RotateFlipType.RotateNoneFlipNone);
            m_Context.SetFirstDocumentBarcodeSidePosition((int)SidePosition.Bottom);
            m_Context.SetDisableFirstDocumentBarcode(false);
            ResizableForm form = openInvoice("INV-6001");

            call(form, "prepareFiles");

            using (FileStream file = File.OpenRead(Path.Combine(m_Folder, "output_page0.png")))
            using (Bitmap page = new Bitmap(file))
            {
                Assert.Equal(new Size(850, 1100), page.Size);
                using (Bitmap qr = page.Clone(new Rectangle(90, 90, 120, 120), page.PixelFormat))
                    Assert.Equal("$EZT100$INVINV-6001", decode(qr, ZXing.BarcodeFormat.QR_CODE));
                using (Bitmap barcode = page.Clone(new Rectangle(90, 390, 300, 120), page.PixelFormat))
                    Assert.Equal("INV6001", decode(barcode, ZXing.BarcodeFormat.CODE_39));
                Assert.Equal(Color.White.ToArgb(), page.GetPixel(700, 700).ToArgb());
            }
        }

        [Fact]
        public void SharedLabelCarriesTheCommentEMail()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(m_Fixture.Reply);
            XmlElement shared = doc.DocumentElement.GetElementsByTagName("template").Cast<XmlElement>().First(t => XmlUtils.GetElementValue(t, "type", "") == "sharedLabel");
            PrinterSharedLabelTemplate template = new PrinterSharedLabelTemplate(m_Context);
            template.Deserialize(shared);

            Dictionary<string, string> fields = new Dictionary<string, string> { { "invoice", "INV-7001" }, { "comment_email", "c7001@comments.example" } };
            using (Bitmap label = template.BuildBitmap(fields, new SizeF(288, 144), 203))
                Assert.Equal("mailto:c7001@comments.example", decode(label, ZXing.BarcodeFormat.QR_CODE));
        }

        [Fact]
        public void TextTooTallForTheLabelIsScaledAndTheBarcodeKeepsItsMinimumHeight()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<template><width>51</width><height>25</height><style id=\"1\" font-size=\"8\" font-family=\"DejaVu Sans\" font-style=\"bold\"/>"
                + "<text min-font-size=\"1\">" + string.Join("<br/>", Enumerable.Repeat("<h1>INVOICE $invoice$</h1>", 8)) + "</text>"
                + "<upper-barcode min-height=\"20\">$invoice$</upper-barcode></template>");
            PrinterLabelTemplate template = new PrinterLabelTemplate(m_Context);
            template.Deserialize(doc.DocumentElement);

            Dictionary<string, string> fields = new Dictionary<string, string> { { "invoice", "INV-7002" } };
            using (Bitmap label = template.BuildBitmap(fields, new SizeF(144, 72), 203))
                Assert.Equal("INV7002", decode(label, ZXing.BarcodeFormat.CODE_39));
        }

        [Theory]
        [InlineData("<template><text>a</text><text>b</text><upper-barcode>x</upper-barcode></template>", "Invalid text elements count")]
        [InlineData("<template><width>-1</width><text>a</text><upper-barcode>x</upper-barcode></template>", "Invalid width attribute value")]
        [InlineData("<template><style id=\"1\" font-style=\"thin\"/><text>a</text><upper-barcode>x</upper-barcode></template>", "Invalid font-style attribute value")]
        [InlineData("<template><text>a</text></template>", "Invalid upper-barcode elements count")]
        [InlineData("<template><text>a</text><upper-barcode height-to-width-coef=\"0\">x</upper-barcode></template>", "Invalid height-to-width-coef attribute value")]
        public void DocumentTemplateParsingRules(string xml, string error)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Exception ex = Assert.ThrowsAny<Exception>(() => new DocumentLabelTemplate().Deserialize(doc.DocumentElement));
            Assert.Equal(error, ex.Message);
        }

        [Fact]
        public void ServerTemplatesGoToTheirListsByTypeAndAFailedReplyIsReported()
        {
            DocumentTemplatesManager manager = new DocumentTemplatesManager(m_Context);
            AutoResetEvent done = new AutoResetEvent(false);
            string failure = null;
            manager.TemplatesLoadingCompleted += (s, e) => done.Set();
            manager.TemplatesLoadingFailed += (s, e) => { failure = e.ErrorMessage; done.Set(); };

            string reply = m_Fixture.Reply;
            m_Fixture.Reply = "<r resultCode=\"0\" isUpToDate=\"0\" latestUpdateDate=\"2\"><template type=\"SHAREDLABEL\" name=\"s\"><text>a</text></template>"
                + "<template name=\"b\"><text>a</text><upper-barcode>x</upper-barcode></template></r>";
            try
            {
                manager.LoadServerTemplates();
                Assert.True(done.WaitOne(10000));
                Assert.Null(failure);
                Assert.Equal("s", manager.GetPrinterSharedLabelTemplates().Single().Name);
                Assert.Equal("b", manager.GetPrinterLabelTemplates().Single().Name);
                Assert.Equal("2", m_Context.GetBarCodeTemplatesLatestUpdate());

                m_Fixture.Reply = "<r isUpToDate=\"0\"/>";
                manager.LoadServerTemplates();
                Assert.True(done.WaitOne(10000));
                Assert.Equal("Templates loading failed: Server Error.", failure);

                // Each reply is closed once read: a third request to the host does not wait for a free connection.
                manager.LoadServerTemplates();
                Assert.True(done.WaitOne(10000));
            }
            finally
            {
                m_Fixture.Reply = reply;
            }
        }
    }
}
