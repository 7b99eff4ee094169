using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Commons;
using Microsoft.Win32;
using PrintProcessor;
using PrintProcessor.Document;
using Xunit;

namespace PrintProcessor.Tests
{
    /// <summary>
    /// Points InstallDir at the test output (which holds resolver.xml) and LogDir at a fresh
    /// folder, so the custom values file is the test's own; the old values come back afterwards.
    /// </summary>
    public class ResolverFolders : IDisposable
    {
        private const string cKey = @"SOFTWARE\ZenvoRio\CloudPrinter";
        private readonly object m_OldInstallDir;
        private readonly object m_OldLogDir;
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "resolvertests-" + Guid.NewGuid().ToString("N"));

        public ResolverFolders()
        {
            Directory.CreateDirectory(Path.Combine(DataDir, "Log"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cKey))
            {
                m_OldInstallDir = key.GetValue("InstallDir");
                m_OldLogDir = key.GetValue("LogDir");
                key.SetValue("InstallDir", AppDomain.CurrentDomain.BaseDirectory);
                key.SetValue("LogDir", Path.Combine(DataDir, "Log") + "/");
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cKey))
            {
                restore(key, "InstallDir", m_OldInstallDir);
                restore(key, "LogDir", m_OldLogDir);
            }
            Directory.Delete(DataDir, true);
        }

        private static void restore(RegistryKey key, string name, object value)
        {
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value);
        }
    }

    public class ResolverTests : IClassFixture<ResolverFolders>
    {
        private const float cDpi = 96f;
        private readonly TAppContext m_Context = new TAppContext("PrintProcessor");

        private static PrintedText text(int x, int y, string s)
        {
            return new PrintedText(0, s, x, y, x + s.Length * 7, y + 12);
        }

        private static List<PrintedText> invoiceTexts(string number, string total)
        {
            return new List<PrintedText>
            {
                text(40, 40, "Acme Supplies Ltd"), text(500, 40, "INVOICE"), text(40, 60, "sales@acme.example"),
                text(400, 100, "Invoice #:"), text(500, 100, number),
                text(400, 120, "P.O. Number:"), text(500, 120, "PO-778"),
                text(40, 140, "Bill To:"), text(40, 160, "Globex Corporation"),
                text(40, 240, "Description"), text(300, 240, "Qty"), text(500, 240, "Total"),
                text(40, 260, "Blue Widget Large"), text(300, 260, "2"), text(500, 260, "100.00"),
                text(400, 340, "Shipping"), text(500, 340, "$20.50"),
                text(400, 360, "Total:"), text(500, 360, total),
            };
        }

        /// <summary>As the form does it: a new resolver per window, loaded, custom values of the app, type, fields.</summary>
        private Resolver resolve(string appName, List<PrintedText> texts)
        {
            Resolver resolver = new Resolver(m_Context);
            resolver.Load();
            resolver.LoadCustomValues(appName);
            resolver.ProcessDocumentType(texts, cDpi);
            if (resolver.GetDocumentType() == null)
                resolver.SetDocumentType(resolver.GetDefaultDocumentType());
            resolver.Process(texts, 1, cDpi);
            return resolver;
        }

        private static string value(Resolver resolver, string key)
        {
            return resolver.GetDocumentItemByKey(key).GetValue(resolver.GetDocumentType());
        }

        [Fact]
        public void InvoiceTypeAndFieldsAreFoundFromItsTexts()
        {
            Resolver resolver = resolve("default", invoiceTexts("INV-1001", "$1,120.50"));

            Assert.Equal(DocumentType.Invoice, resolver.GetDocumentType());
            Dictionary<string, string> fields = resolver.GetDocumentItems().ToDictionary(i => i.Id, i => i.GetValue(resolver.GetDocumentType()));
            Assert.Equal("INV-1001", fields["invoice"]);
            Assert.Equal("PO-778", fields["purchase_order"]);
            Assert.Equal("1120.50", fields["value"]);
            Assert.Equal("20.50", fields["freight"]);
            Assert.Equal("sales@acme.example", fields["email"]);
            Assert.Equal("Globex Corporation", fields["company"]);
            Assert.Equal("Blue Widget Large", fields["item_name"]);
            Assert.False(resolver.HasPredefinedValues());
        }

        [Fact]
        public void PurchaseOrderIsRecognisedAndHasNoInvoiceField()
        {
            List<PrintedText> texts = new List<PrintedText>
            {
                text(450, 30, "PURCHASE ORDER"), text(400, 80, "PO Number:"), text(500, 80, "PO-5150"),
                text(400, 300, "Total"), text(500, 300, "75.00"),
            };
            Resolver resolver = resolve("default", texts);

            Assert.Equal(DocumentType.PurchaseOrder, resolver.GetDocumentType());
            Assert.DoesNotContain(resolver.GetDocumentItems(), i => i.Id == "invoice");
            Assert.Equal(resolver.GetDocumentItems().Count, resolver.GetDocumentItemsCount());
            Assert.Equal("PO-5150", value(resolver, "purchase_order"));
            Assert.Equal("75.00", value(resolver, "value"));
        }

        [Fact]
        public void ServiceMadeTaskCarriesItsFieldsProductsAndCustomer()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Document documentId='QBO42' documentType='purchase_order'><TrackingNumber>1Z999</TrackingNumber><CarrierCode>2</CarrierCode>" +
                "<Fields><purchase_order>PO-7</purchase_order><value>$1,500.25</value><company>Initech</company></Fields>" +
                "<Products><Product><Pos>1</Pos><Qty>2.5</Qty><Name>Stapler</Name><Sku>ST-1</Sku><Upc>036000291452</Upc><Logo>http://127.0.0.1/l.png</Logo></Product>" +
                "<Product><Pos>2</Pos><Qty>0</Qty><Name>Note</Name></Product></Products>" +
                "<Customer><StreetAddr1>1 Main St</StreetAddr1><City>Austin</City><State>TX</State><PostalCode>78701</PostalCode><Country>US</Country><ContactPerson>Bill L</ContactPerson></Customer></Document>");
            XmlElement root = doc.DocumentElement;

            Resolver resolver = new Resolver(m_Context);
            resolver.Load();
            resolver.LoadCustomValues("default");
            resolver.LoadResolvedFields(root.GetAttribute("documentId"), root.GetAttribute("documentType"),
                XmlUtils.GetElementValue(root, "TrackingNumber", ""), XmlUtils.GetElementValue(root, "CarrierCode", -1),
                XmlUtils.GetFirstElement(root, "Fields"), XmlUtils.GetFirstElement(root, "Products"), XmlUtils.GetFirstElement(root, "Customer"));

            Assert.True(resolver.HasPredefinedValues());
            Assert.Equal("QBO42", resolver.GetPredefinedDocumentId());
            Assert.Equal(DocumentType.PurchaseOrder, resolver.GetDocumentType());
            Assert.Equal("PO-7", value(resolver, "purchase_order"));
            Assert.Equal("1500.25", value(resolver, "value"));
            Assert.Equal("Initech", value(resolver, "company"));
            Assert.Equal("", value(resolver, "freight"));
            Assert.Equal("1Z999", resolver.GetTrackingNumber());
            Assert.Equal(2, resolver.GetCarrierCode());

            List<Resolver.Product> products = resolver.GetProducts();
            Assert.Equal(2, products.Count);
            Assert.Equal(2.5m, products[0].Qty);
            Assert.Equal("ST-1", products[0].Sku);
            Assert.Equal("036000291452", products[0].Upc);
            Assert.Equal("http://127.0.0.1/l.png", products[0].Logo);
            // the products grid binds them as the form does
            System.Windows.Forms.BindingSource bindingSource = new System.Windows.Forms.BindingSource();
            bindingSource.DataSource = new SortableBindingList<Resolver.Product>(products.FindAll(p => p.Qty > 0));
            Assert.Equal(1, bindingSource.Count);

            Resolver.Customer customer = resolver.GetCustomer();
            Assert.Equal("1 Main St", customer.StreetAddress1);
            Assert.Equal("US", customer.CountryCode);
            Assert.Equal("Bill L", customer.ContactPerson);
        }

        [Fact]
        public void ClickedTextComesBackForTheNextDocumentOfTheSameApplication()
        {
            // the total is printed twice, the user clicks the second one
            List<PrintedText> texts = invoiceTexts("INV-1", "10.00");
            PrintedText clicked = text(500, 400, "12.00");
            texts.Add(clicked);
            Resolver resolver = resolve("APP1", texts);
            string checkedValue;
            Assert.True(resolver.CheckTextAndGetValue("value", clicked, out checkedValue));
            Assert.Equal("12.00", checkedValue);
            resolver.SetCustomValue("value", clicked);
            Assert.True(resolver.HasCustomValuesDefined());
            Assert.Equal("12.00", resolver.GetResolvedValue("value"));
            resolver.SaveCustomValues();

            List<PrintedText> next = invoiceTexts("INV-2", "30.00");
            next.Add(text(500, 400, "33.00"));
            Assert.Equal("33.00", value(resolve("APP1", next), "value"));
            Assert.Equal("30.00", value(resolve("OTHER", next), "value"));

            // un-ticking Custom goes back to the pattern's value, F8 clears them all
            Resolver again = resolve("APP1", next);
            again.SetCustomValue("value", null);
            Assert.Same(next[next.Count - 2], again.GetResolvedPrintedText("value"));
            Assert.Equal("30.00", again.GetResolvedValue("value"));
            Resolver cleared = resolve("APP1", next);
            Assert.True(cleared.HasCustomValuesDefined());
            cleared.ClearCustomValues();
            Assert.False(cleared.HasCustomValuesDefined());
            Assert.Equal("30.00", cleared.GetResolvedValue("value"));
        }

        [Fact]
        public void DocumentTypeChosenByHandAndByClickedText()
        {
            List<PrintedText> texts = invoiceTexts("INV-9", "5.00");
            Resolver resolver = resolve("APP2", texts);
            Assert.Equal(DocumentType.Invoice, resolver.GetDocumentType());

            // changed by hand: the fields are those of a purchase order
            resolver.SetDocumentType(DocumentType.PurchaseOrder);
            resolver.Process(texts, 1, cDpi);
            Assert.DoesNotContain(resolver.GetDocumentItems(), i => i.Id == "invoice");
            Assert.Equal("PO-778", value(resolver, "purchase_order"));

            // the clicked company name marks this application's documents as purchase orders
            resolver.SetCustomValue("document_type", texts[0]);
            resolver.SaveCustomValues();
            Assert.Equal(DocumentType.PurchaseOrder, resolve("APP2", invoiceTexts("INV-10", "6.00")).GetDocumentType());
        }

        [Fact]
        public void PageWithoutTextsGoesThroughOcrAndAnOcrRectangleIsKept()
        {
            RectangleF poRect;
            using (Bitmap page = new Bitmap(1275, 700))
            {
                page.SetResolution(150, 150);
                using (Graphics g = Graphics.FromImage(page))
                using (Font big = new Font(FontFamily.GenericSansSerif, 28))
                using (Font font = new Font(FontFamily.GenericSansSerif, 14))
                {
                    g.Clear(Color.White);
                    g.DrawString("INVOICE", big, Brushes.Black, 800, 60);
                    g.DrawString("Invoice #: INV-3003", font, Brushes.Black, 700, 220);
                    g.DrawString("Total: 45.10", font, Brushes.Black, 700, 500);
                    g.DrawString("PO-4455", font, Brushes.Black, 100, 360);
                }
                poRect = new RectangleF(80 * 72f / 150, 340 * 72f / 150, 300 * 72f / 150, 80 * 72f / 150);

                Resolver resolver = new Resolver(m_Context);
                resolver.Load();
                resolver.LoadCustomValues("SCANNER");
                resolver.ProcessDocumentTypeOcr(page);
                Assert.Equal(DocumentType.Invoice, resolver.GetDocumentType());
                resolver.ProcessOcr(page);
                Assert.Equal("INV-3003", value(resolver, "invoice"));
                Assert.Equal("45.10", value(resolver, "value"));
                Assert.Equal("", value(resolver, "purchase_order"));

                // the user drags a rectangle round the PO number
                string ocrText;
                Assert.True(resolver.ProcessOcrItem(page, poRect, "purchase_order", out ocrText));
                Assert.Equal("PO-4455", ocrText);
                resolver.SetCustomValueOcr("purchase_order", ocrText, poRect);
                resolver.SaveCustomValues();

                Resolver next = new Resolver(m_Context);
                next.Load();
                next.LoadCustomValues("SCANNER");
                next.SetDocumentType(DocumentType.Invoice);
                Assert.True(next.HasCustomValuesOcrDefined());
                next.ProcessOcr(page);
                Assert.Equal("PO-4455", value(next, "purchase_order"));
            }
        }

        [Fact]
        public void ValueIsTakenNearestItsNameWithinZoneAndDistance()
        {
            List<PrintedText> texts = new List<PrintedText>
            {
                text(500, 30, "INVOICE"),
                // freight: the nearer amount, left of the name, is outside its zones (right, below)
                text(200, 98, "1.00"), text(300, 100, "Freight"), text(300, 130, "Qty"), text(500, 100, "7.00"),
                // value: of two amounts in zone the nearer wins
                text(300, 300, "Total"), text(300, 330, "Note"), text(420, 300, "8.00"), text(600, 300, "9.00"),
                // company: the only name below "Bill To:" is more than 3 inches away
                text(40, 400, "Bill To:"), text(300, 400, "#"), text(40, 801, "Far Away Ltd"),
            };
            Resolver resolver = resolve("default", texts);

            Assert.Equal("7.00", value(resolver, "freight"));
            Assert.Equal("8.00", value(resolver, "value"));
            Assert.Equal("", value(resolver, "company"));
        }

        [Fact]
        public void ValidateValueRules()
        {
            Resolver resolver = new Resolver(m_Context);
            resolver.Load();

            Assert.Equal("1234.56", resolver.ValidateValue("value", " $1,234.56 USD"));
            Assert.Equal("12.345", resolver.ValidateValue("freight", "12.3.45"));
            Assert.Equal("INV-7", resolver.ValidateValue("invoice", " inv-7 "));
            Assert.Equal("ABCDEFGHIJKLMNOPQRST", resolver.ValidateValue("invoice", "abcdefghijklmnopqrstuvwxyz"));
            Assert.Equal("Globex", resolver.ValidateValue("company", " Globex "));

            string checkedValue;
            Assert.True(resolver.CheckTextAndGetValue("invoice", "#INV-1001", out checkedValue));
            Assert.Equal("INV-1001", checkedValue);
            Assert.False(resolver.CheckTextAndGetValue("value", "Total", out checkedValue));
        }
    }
}
