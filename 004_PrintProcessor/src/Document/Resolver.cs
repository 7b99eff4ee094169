using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Commons;
using log4net;
using Tesseract;

namespace PrintProcessor.Document
{
    /// <summary>
    /// Loads the resolver definition (resolver.xml in the install folder: one DocumentTypeItem and
    /// the DocumentItem fields) and runs it over a document's printed texts, or over the page
    /// image through OCR. Custom values (rectangles the user picked) are kept per application name
    /// in resolverCustomValues.xml in the program's data folder.
    /// </summary>
    public class Resolver
    {
        public class Product
        {
            public int Pos { get; set; }
            public string Name { get; set; }
            public string Sku { get; set; }
            public string Upc { get; set; }
            public decimal Qty { get; set; }
            [System.ComponentModel.Browsable(false)]
            public string Logo { get; set; }
            [System.ComponentModel.Browsable(false)]
            public bool IsVerified { get; set; }
            [System.ComponentModel.Browsable(false)]
            public int Id { get; set; }
            [System.ComponentModel.Browsable(false)]
            public int InShipmentId { get; set; }
        }

        public class Customer
        {
            public string StreetAddress1 { get; set; }
            public string StreetAddress2 { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string PostalCode { get; set; }
            public string CountryCode { get; set; }
            public string Phone { get; set; }
            public string ContactPerson { get; set; }
        }

        private const float cMaxNameValueDistance = 216f; // points (3 inches)

        private TAppContext m_Context;
        private DocumentTypeItem m_DocumentTypeItem = new DocumentTypeItem();
        private List<DocumentItem> m_Items = new List<DocumentItem>();
        private DocumentType m_DocumentType;
        private string m_AppName;
        private float m_Dpi = 72f;
        private bool m_HasPrintedTexts;
        private Image m_OcrImage;
        private List<PrintedText> m_OcrTexts;

        private bool m_HasPredefinedValues;
        private string m_PredefinedDocumentId;
        private string m_TrackingNumber;
        private int m_CarrierCode = -1;
        private List<Product> m_Products;
        private Customer m_Customer;

        private ILog m_Logger = LogManager.GetLogger(typeof(Resolver));

        public Resolver(TAppContext context)
        {
            m_Context = context;
        }

        public void Load()
        {
            string fileName = Path.Combine(m_Context.GetAppFolder(), "resolver.xml");
            m_Logger.Info("Load resolver file " + fileName);

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);

            XmlElement typeElement = XmlUtils.GetFirstElement(doc.DocumentElement, "DocumentTypeItem");
            if (typeElement != null)
            {
                m_DocumentTypeItem.Deserialize(typeElement);
            }

            m_Items.Clear();
            foreach (XmlElement itemElement in doc.DocumentElement.GetElementsByTagName("DocumentItem"))
            {
                DocumentItem item = new DocumentItem(m_Context);
                item.Deserialize(itemElement);
                m_Items.Add(item);
            }
            m_Logger.Info(m_Items.Count + " document items loaded");
        }

        private string getCustomValuesFileName()
        {
            string path = m_Context.GetLogFolder();
            return Path.Combine(path.Substring(0, path.Length - 4), "resolverCustomValues.xml");
        }

        /// <summary>
        /// resolverCustomValues.xml: &lt;CustomValues&gt;&lt;App name="APPNAME"&gt; with the
        /// &lt;DocumentItem&gt; elements the items serialize (Id, DocType, CustomTextRect, Pattern).
        /// </summary>
        public void LoadCustomValues(string appName)
        {
            m_AppName = appName;

            string fileName = getCustomValuesFileName();
            if (!File.Exists(fileName))
            {
                m_Logger.Info("No custom values file " + fileName);
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);

            XmlElement appElement = findAppElement(doc, appName);
            if (appElement == null)
            {
                m_Logger.Info("No custom values for " + appName);
                return;
            }

            foreach (XmlElement element in appElement.GetElementsByTagName("DocumentItem"))
            {
                IDocumentItem item = GetDocumentItemByKey(XmlUtils.GetElementValue(element, "Id", ""));
                if (item != null && DocumentType.FromId(XmlUtils.GetElementValue(element, "DocType", "")) != null)
                {
                    item.DeserializeCustomValue(element);
                }
            }
            m_Logger.Info("Custom values loaded for " + appName);
        }

        public void SaveCustomValues()
        {
            string fileName = getCustomValuesFileName();

            XmlDocument doc = new XmlDocument();
            if (File.Exists(fileName))
            {
                doc.Load(fileName);
            }
            else
            {
                doc.AppendChild(doc.CreateElement("CustomValues"));
            }

            XmlElement appElement = findAppElement(doc, m_AppName);
            if (appElement != null)
            {
                doc.DocumentElement.RemoveChild(appElement);
            }
            appElement = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("App"));
            appElement.SetAttribute("name", m_AppName);

            m_DocumentTypeItem.SerializeCusomValues(appElement);
            foreach (DocumentItem item in m_Items)
            {
                item.SerializeCusomValues(appElement);
            }

            doc.Save(fileName);
            m_Logger.Info("Custom values saved for " + m_AppName + " to " + fileName);
        }

        private XmlElement findAppElement(XmlDocument doc, string appName)
        {
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("App"))
            {
                if (element.GetAttribute("name") == appName)
                {
                    return element;
                }
            }
            return null;
        }

        public void ClearCustomValues()
        {
            foreach (DocumentType docType in DocumentType.GetList())
            {
                if (m_DocumentTypeItem.HasCustomValueDefined(docType) || m_DocumentTypeItem.HasCustomValueOcrDefined(docType))
                {
                    m_DocumentTypeItem.SetCustomValue(null, m_Dpi, docType);
                }
            }
            foreach (DocumentItem item in m_Items)
            {
                item.ClearCustomValues();
            }
        }

        public bool HasCustomValuesDefined()
        {
            return m_DocumentType != null && (m_DocumentTypeItem.HasCustomValueDefined(m_DocumentType) || GetDocumentItems().Any(i => i.HasCustomValueDefined(m_DocumentType)));
        }

        public bool HasCustomValuesOcrDefined()
        {
            return m_DocumentType != null && (m_DocumentTypeItem.HasCustomValueOcrDefined(m_DocumentType) || GetDocumentItems().Any(i => i.HasCustomValueOcrDefined(m_DocumentType)));
        }

        // A document made by the tray from a service: texts.xml holds a Fields element (any depth;
        // the form then skips recognition). The format, shared with FenraNex's PrintInvoice:
        //
        //   <Document appName="QUICKBOOKS ONLINE" documentId="qbo-1042" documentType="invoice">
        //     <Page width="1275" height="1650" xdpi="150" ydpi="150"/>     one per page image
        //     <TrackingNumber>1Z999AA10123456784</TrackingNumber>          optional ("" when absent)
        //     <CarrierCode>2</CarrierCode>                                 optional int (-1 when absent)
        //     <Fields>                     one child per field, named by its Id in resolver.xml:
        //       <invoice>1042</invoice>    invoice, purchase_order, value, freight, email, company,
        //       <value>1500.25</value>     item_name; a field left out stays empty. Each value goes
        //     </Fields>                    through the field's value patterns and rules (value and
        //                                  freight keep digits and one '.', invoice is upper-cased).
        //     <Products>                   optional; a Product each, as FenraNex's Product.Serialize
        //       <Product><Pos>1</Pos><Qty>2</Qty><Name>..</Name><Sku>..</Sku><Upc>..</Upc><Logo>url</Logo></Product>
        //     </Products>                  writes it (Qty with '.' as decimal separator; 0 = not shown)
        //     <Customer>                   optional; as FenraNex's Customer.Serialize writes it:
        //       <StreetAddr1/><StreetAddr2/><City/><State/><PostalCode/><Country>US</Country><Phone/><ContactPerson/>
        //     </Customer>
        //   </Document>
        //
        // documentId is handed back to the tray (SetInvoiceSent/Printed/SendingError); documentType is
        // "invoice" or "purchase_order" (anything else: invoice). The document type and the fields are
        // then fixed (HasPredefinedValues).
        public void LoadResolvedFields(string documentId, string documentType, string trackingNumber, int carrierCode, XmlElement fields, XmlElement products, XmlElement customer)
        {
            m_HasPredefinedValues = true;
            m_PredefinedDocumentId = documentId;
            m_TrackingNumber = trackingNumber;
            m_CarrierCode = carrierCode;

            m_DocumentType = DocumentType.FromId(documentType) ?? GetDefaultDocumentType();

            foreach (DocumentItem item in m_Items)
            {
                XmlElement fieldElement = null;
                foreach (XmlNode node in fields.ChildNodes)
                {
                    if (node is XmlElement && node.Name == item.Id)
                    {
                        fieldElement = (XmlElement)node;
                        break;
                    }
                }
                if (fieldElement != null)
                {
                    item.SetPredefinedValue(fieldElement.InnerText);
                }
            }

            m_Products = null;
            if (products != null)
            {
                m_Products = new List<Product>();
                foreach (XmlElement element in products.GetElementsByTagName("Product"))
                {
                    Product product = new Product();
                    product.Pos = XmlUtils.GetElementValue<int>(element, "Pos", 0);
                    product.Qty = XmlUtils.GetElementValue<decimal>(element, "Qty", 0);
                    product.Name = XmlUtils.GetElementValue(element, "Name", null);
                    product.Sku = XmlUtils.GetElementValue(element, "Sku", null);
                    product.Upc = XmlUtils.GetElementValue(element, "Upc", null);
                    product.Logo = XmlUtils.GetElementValue(element, "Logo", null);
                    m_Products.Add(product);
                }
            }

            m_Customer = null;
            if (customer != null)
            {
                m_Customer = new Customer();
                m_Customer.StreetAddress1 = XmlUtils.GetElementValue(customer, "StreetAddr1", null);
                m_Customer.StreetAddress2 = XmlUtils.GetElementValue(customer, "StreetAddr2", null);
                m_Customer.City = XmlUtils.GetElementValue(customer, "City", null);
                m_Customer.State = XmlUtils.GetElementValue(customer, "State", null);
                m_Customer.PostalCode = XmlUtils.GetElementValue(customer, "PostalCode", null);
                m_Customer.CountryCode = XmlUtils.GetElementValue(customer, "Country", null);
                m_Customer.Phone = XmlUtils.GetElementValue(customer, "Phone", null);
                m_Customer.ContactPerson = XmlUtils.GetElementValue(customer, "ContactPerson", null);
            }

            m_Logger.Info("Resolved fields loaded: document " + documentId + " type " + m_DocumentType.Id + ", " + (m_Products == null ? 0 : m_Products.Count) + " products");
        }

        public DocumentType GetDocumentType()
        {
            return m_DocumentType;
        }

        public void SetDocumentType(DocumentType docType)
        {
            m_DocumentType = docType;
        }

        public DocumentType GetDefaultDocumentType()
        {
            return DocumentType.Invoice;
        }

        public void ProcessDocumentType(List<PrintedText> texts, float dpi)
        {
            m_Dpi = dpi;
            m_DocumentType = m_DocumentTypeItem.ResolveType(texts, dpi);
            m_Logger.Info("Document type from texts: " + (m_DocumentType == null ? "not found" : m_DocumentType.Id));
        }

        /// <summary>
        /// A saved OCR rectangle for the type wins when its text is the saved one; otherwise the
        /// type selectors run over the lines OCR finds on the page.
        /// </summary>
        public void ProcessDocumentTypeOcr(Image image)
        {
            foreach (DocumentType docType in DocumentType.GetList())
            {
                if (m_DocumentTypeItem.HasCustomValueOcrDefined(docType))
                {
                    string text = recognize(image, m_DocumentTypeItem.GetCustomValueOcrRect(docType));
                    if (m_DocumentTypeItem.CheckCustomValueOcrResult(text, docType))
                    {
                        m_DocumentTypeItem.SetOcrResult(text, docType);
                        m_DocumentType = docType;
                        m_Logger.Info("Document type from custom OCR rectangle: " + docType.Id);
                        return;
                    }
                }
            }

            m_DocumentType = m_DocumentTypeItem.ResolveType(getOcrTexts(image), getDpi(image));
            m_Logger.Info("Document type from OCR: " + (m_DocumentType == null ? "not found" : m_DocumentType.Id));
        }

        public void Process(List<PrintedText> texts, int pagesCount, float dpi)
        {
            m_HasPrintedTexts = true;
            processTexts(texts, pagesCount, dpi);
        }

        /// <summary>
        /// Pass 1: every text is offered to every field as a name (exact patterns resolve at once;
        /// otherwise the next text may be the value). Pass 2: fields with names only take the
        /// nearest matching value within their zones.
        /// </summary>
        private void processTexts(List<PrintedText> texts, int pagesCount, float dpi)
        {
            m_Dpi = dpi;
            List<DocumentItem> items = GetDocumentItems();
            HashSet<DocumentItem> resolved = new HashSet<DocumentItem>();

            foreach (DocumentItem item in items)
            {
                item.Reset();
            }

            for (int i = 0; i < texts.Count; i++)
            {
                PrintedText text = texts[i];
                foreach (DocumentItem item in items)
                {
                    if ((text.pageNo > 0 && !item.SearchInAllPages) || (resolved.Contains(item) && !item.HasCustomValueDefined(m_DocumentType)))
                    {
                        continue;
                    }
                    if (item.ProcessName(text, pagesCount, dpi, m_DocumentType) && !resolved.Contains(item))
                    {
                        if (item.GetState() == DocumentItem.State.Resolved)
                        {
                            resolved.Add(item);
                        }
                        else if (item.CheckNextTextAsValue && i + 1 < texts.Count && texts[i + 1].pageNo == text.pageNo && item.CheckAsValue(texts[i + 1]))
                        {
                            resolved.Add(item);
                        }
                    }
                }
            }

            float maxD = cMaxNameValueDistance * dpi / 72f;
            foreach (DocumentItem item in items)
            {
                if (resolved.Contains(item) || item.GetState() != DocumentItem.State.NameFound)
                {
                    continue;
                }
                item.SortNames();
                foreach (PrintedText text in texts)
                {
                    if (text.pageNo == 0 || item.SearchInAllPages)
                    {
                        item.ProcessValue(text, maxD, dpi);
                    }
                }
            }
        }

        /// <summary>
        /// Without printed texts the fields are looked for in the lines OCR finds on the page;
        /// then every field with a saved OCR rectangle gets the text recognised in it.
        /// </summary>
        public void ProcessOcr(Image image)
        {
            if (!m_HasPrintedTexts)
            {
                processTexts(getOcrTexts(image), 1, getDpi(image));
            }

            foreach (DocumentItem item in GetDocumentItems())
            {
                if (item.HasCustomValueOcrDefined(m_DocumentType))
                {
                    string text = recognize(image, item.GetCustomValueOcrRect(m_DocumentType));
                    item.SetOcrResult(text, m_DocumentType);
                    m_Logger.Info("OCR [" + item.Id + "] = [" + text + "]");
                }
            }
        }

        public bool ProcessOcrItem(Image image, RectangleF rectIn72dpi, string key, out string text)
        {
            try
            {
                text = recognize(image, rectIn72dpi);
                m_Logger.Info("OCR item [" + key + "] = [" + text + "]");
                return true;
            }
            catch (Exception ex)
            {
                m_Logger.Error("ProcessOcrItem() failed", ex);
            }
            text = null;
            return false;
        }

        private float getDpi(Image image)
        {
            return Math.Max(image.HorizontalResolution, image.VerticalResolution);
        }

        private string recognize(Image image, RectangleF rectIn72dpi)
        {
            float dpi = getDpi(image);
            Rectangle rect = Rectangle.Round(new RectangleF(rectIn72dpi.X * dpi / 72f, rectIn72dpi.Y * dpi / 72f, rectIn72dpi.Width * dpi / 72f, rectIn72dpi.Height * dpi / 72f));
            rect.Intersect(new Rectangle(0, 0, image.Width, image.Height));

            using (TesseractEngine engine = new TesseractEngine("", "eng"))
            using (Page page = engine.Process((Bitmap)image, new Rect(rect.X, rect.Y, rect.Width, rect.Height), PageSegMode.SingleBlock))
            {
                return page.GetText().Trim();
            }
        }

        private List<PrintedText> getOcrTexts(Image image)
        {
            if (m_OcrImage != image)
            {
                m_OcrTexts = new List<PrintedText>();
                using (TesseractEngine engine = new TesseractEngine("", "eng"))
                using (Page page = engine.Process((Bitmap)image))
                using (ResultIterator iterator = page.GetIterator())
                {
                    iterator.Begin();
                    do
                    {
                        Rect box;
                        string text = iterator.GetText(PageIteratorLevel.TextLine);
                        if (text != null && iterator.TryGetBoundingBox(PageIteratorLevel.TextLine, out box))
                        {
                            m_OcrTexts.Add(new PrintedText(0, text.Trim(), box.X1, box.Y1, box.X2, box.Y2));
                        }
                    }
                    while (iterator.Next(PageIteratorLevel.TextLine));
                }
                m_OcrImage = image;
                m_Logger.Info("OCR found " + m_OcrTexts.Count + " lines");
            }
            return m_OcrTexts;
        }

        public List<DocumentItem> GetDocumentItems()
        {
            return m_Items.FindAll(i => i.AvailableFor(m_DocumentType));
        }

        public int GetDocumentItemsCount()
        {
            return GetDocumentItems().Count;
        }

        public IDocumentItem GetDocumentItemByKey(string key)
        {
            if (key == m_DocumentTypeItem.Id)
            {
                return m_DocumentTypeItem;
            }
            return m_Items.Find(i => i.Id == key);
        }

        public bool CheckTextAndGetValue(string key, string text, out string value)
        {
            return GetDocumentItemByKey(key).CheckTextAndGetValue(text, out value);
        }

        public bool CheckTextAndGetValue(string key, PrintedText text, out string value)
        {
            return CheckTextAndGetValue(key, text.text, out value);
        }

        public string ValidateValue(string key, string value)
        {
            return GetDocumentItemByKey(key).ValidateValue(value);
        }

        public void SetCustomValue(string key, PrintedText text)
        {
            GetDocumentItemByKey(key).SetCustomValue(text, m_Dpi, m_DocumentType);
        }

        public void SetCustomValueOcr(string key, string value, RectangleF rect)
        {
            GetDocumentItemByKey(key).SetCustomValueOcr(rect, value, m_DocumentType);
        }

        public PrintedText GetResolvedPrintedText(string key)
        {
            return GetDocumentItemByKey(key).GetValuePrintedText(m_DocumentType);
        }

        public string GetResolvedValue(string key)
        {
            return GetDocumentItemByKey(key).GetValue(m_DocumentType);
        }

        public bool HasPredefinedValues()
        {
            return m_HasPredefinedValues;
        }

        public string GetPredefinedDocumentId()
        {
            return m_PredefinedDocumentId;
        }

        public string GetTrackingNumber()
        {
            return m_TrackingNumber;
        }

        public int GetCarrierCode()
        {
            return m_CarrierCode;
        }

        public Customer GetCustomer()
        {
            return m_Customer;
        }

        public List<Product> GetProducts()
        {
            return m_Products;
        }

        public void View()
        {
            m_Logger.Info("Document type: " + (m_DocumentType == null ? "none" : m_DocumentType.Id) + (m_HasPredefinedValues ? " (predefined)" : ""));
            foreach (DocumentItem item in GetDocumentItems())
            {
                item.View(m_Logger);
            }
        }
    }
}
