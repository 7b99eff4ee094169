using Commons;
using FenraNex.FreshBooks;
using FenraNex.QuickBooksDesktop;
using FenraNex.QuickBooksOnline;
using FenraNex.Services;
using FenraNex.ShipStation;
using FenraNex.Shopify;
using log4net;
using ReportRenderer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using TestReport.QuickBooks.Reports;

namespace FenraNex
{
    public class InvoicesProcessorBase : TaskProcessor
    {
        public InvoicesProcessorBase(TAppContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// The invoices hub: creates and drives the per-service processors, keeps the documents they report
    /// (one list per service, saved under InvoicesBaseFolder), tells what changed and maps the services'
    /// failures to the Unauthorized/Unavailable events. Published over IPC for PrintProcessor.
    /// </summary>
    public class InvoicesProcessor : InvoicesProcessorBase, IInvoicesProcessor
    {
        public delegate void CheckServiceConnectedCallback(bool ok);

        public class ServiceEventArgs : EventArgs
        {
            public ServiceType Source;
        }

        public class ServiceUnavailableEventArgs : ServiceEventArgs
        {
            public bool AskToRestartService;
        }

        public class PrintInvoiceEventArgs : EventArgs
        {
            public Invoice Invoice;
        }

        public class InvoicesProcessedEventArgs : EventArgs
        {
            public List<Invoice> Invoices;
        }

        public class InvoiceProcessingNotificationEventArgs : EventArgs
        {
            public Invoice Invoice;
            public string Message;
        }

        public class InvoicesListChangedEventArgs : ServiceEventArgs
        {
            public List<Invoice> Invoices;
            public bool Missed;
            public int NewInvoicesCount;
            public int UpdatedInvoicesCount;
            public int NewPurchaseOrdersCount;
            public int UpdatedPurchaseOrdersCount;
        }

        public event EventHandler<ServiceEventArgs> Unavailable = delegate { };
        public event EventHandler<ServiceEventArgs> Available = delegate { };
        public event EventHandler<ServiceEventArgs> Unauthorized = delegate { };
        public event EventHandler<ServiceEventArgs> Authorized = delegate { };
        public event EventHandler<ServiceEventArgs> Disconnected = delegate { };
        public event EventHandler<ServiceEventArgs> WantEditSettings = delegate { };
        public event EventHandler<InvoicesListChangedEventArgs> InvoicesListChanged = delegate { };
        public event EventHandler<InvoicesProcessedEventArgs> InvoicesProcessed = delegate { };
        public event EventHandler<InvoiceProcessingNotificationEventArgs> InvoiceBackgroundProcessingNotification = delegate { };
        public event EventHandler<EventArgs> WantViewInvoices = delegate { };
        public event EventHandler<PrintInvoiceEventArgs> WantPrintInvoice = delegate { };

        private ServiceContext m_ServiceContext;
        // every processor created so far (HasAccessKey needs one before the service is enabled)
        private Dictionary<ServiceType, ServiceProcessor> m_Processors = new Dictionary<ServiceType, ServiceProcessor>();
        // the enabled (initialized) ones
        private HashSet<ServiceType> m_Enabled = new HashSet<ServiceType>();
        private HashSet<ServiceType> m_ConnectionInProgress = new HashSet<ServiceType>();
        private HashSet<ServiceType> m_Unavailable = new HashSet<ServiceType>();
        // services checked once since start: changes found by the first check happened while we were away
        private HashSet<ServiceType> m_Checked = new HashSet<ServiceType>();
        private Dictionary<ServiceType, List<Invoice>> m_Invoices = new Dictionary<ServiceType, List<Invoice>>();
        private CancelToken m_CancelToken = new CancelToken();
        private InvoiceAutoPrintProcessor m_AutoPrintProcessor;
        private ReportsManager m_ReportsManager;
        // resolution of the rendered pages
        private const float cPageDpi = 150;

        public InvoicesProcessor(ServiceContext context) : base(context)
        {
            m_ServiceContext = context;
            m_Logger = LogManager.GetLogger(typeof(InvoicesProcessor));
            m_AutoPrintProcessor = new InvoiceAutoPrintProcessor(this);
            m_ReportsManager = new ReportsManager(context);
        }

        public override void StartUp()
        {
            m_Logger.Info("StartUp");
            m_ServiceContext.ServiceNotificationEvent += onServiceNotification;
            foreach (ServiceType serviceType in ServiceType.GetList())
            {
                if (m_ServiceContext.GetServiceIntegrationEnabled(serviceType))
                {
                    EnableServiceProcessor(serviceType);
                }
            }
        }

        public override void ShutDown()
        {
            m_Logger.Info("ShutDown");
            m_ServiceContext.ServiceNotificationEvent -= onServiceNotification;
            foreach (ServiceType serviceType in ServiceType.GetList())
            {
                DisableServiceProcessor(serviceType);
            }
            m_AutoPrintProcessor.ShutDown();
            base.ShutDown();
        }

        #region Service processors

        public bool HasServiceProcessor(ServiceType serviceType)
        {
            lock (m_Processors)
            {
                return m_Enabled.Contains(serviceType);
            }
        }

        public ServiceProcessor GetServiceProcessor(ServiceType serviceType)
        {
            lock (m_Processors)
            {
                return m_Enabled.Contains(serviceType) ? m_Processors[serviceType] : null;
            }
        }

        public void EnableServiceProcessor(ServiceType serviceType)
        {
            ServiceProcessor processor = getProcessor(serviceType);
            lock (m_Processors)
            {
                if (!m_Enabled.Add(serviceType))
                    return;
            }
            m_Logger.Info("Enable " + serviceType.Id);
            try
            {
                processor.Initialize();
            }
            catch (Exception ex)
            {
                processException(serviceType, ex);
            }
        }

        public void DisableServiceProcessor(ServiceType serviceType)
        {
            ServiceProcessor processor;
            lock (m_Processors)
            {
                if (!m_Enabled.Remove(serviceType))
                    return;
                processor = m_Processors[serviceType];
                m_Checked.Remove(serviceType);
            }
            m_Logger.Info("Disable " + serviceType.Id);
            try
            {
                processor.Terminate();
            }
            catch (Exception ex)
            {
                m_Logger.Error("Terminate() failed", ex);
            }
        }

        public bool IsServiceProcessorAvailable(ServiceType serviceType)
        {
            ServiceProcessor processor = GetServiceProcessor(serviceType);
            return processor != null && processor.IsAvailable();
        }

        #endregion

        #region Access key

        public bool HasAccessKey(ServiceType serviceType)
        {
            return getProcessor(serviceType).HasAccessKey();
        }

        public void ClearAccessKey(ServiceType serviceType)
        {
            getProcessor(serviceType).ClearAccessKey();
        }

        public bool RenewToken(ServiceType serviceType)
        {
            return getProcessor(serviceType).RenewToken();
        }

        public bool GetConnectionIsInProgress(ServiceType serviceType)
        {
            lock (m_ConnectionInProgress)
            {
                return m_ConnectionInProgress.Contains(serviceType);
            }
        }

        /// <summary>
        /// Without a key: the service's sign-in form, modal over owner on the UI thread (or Connect() where the
        /// service has none), and Authorized once it is got. Then the company name is read to prove the key; callback
        /// gets the result on the UI thread.
        /// </summary>
        public void AsyncCheckAccessKey(ServiceType serviceType, Form owner, CheckServiceConnectedCallback callback)
        {
            lock (m_ConnectionInProgress)
            {
                m_ConnectionInProgress.Add(serviceType);
            }
            ServiceProcessor processor = getProcessor(serviceType);
            bool hadKey = processor.HasAccessKey();
            m_ServiceContext.submitAction(() =>
            {
                bool hasForm = false;
                try
                {
                    if (!hadKey)
                    {
                        using (Form authForm = processor.CreateAuthForm())
                        {
                            if (authForm != null)
                            {
                                hasForm = true;
                                m_Logger.Info("Show auth form of " + serviceType.Id);
                                authForm.ShowDialog(owner);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("Auth form failed", ex);
                }

                Task.Factory.StartNew(() =>
                {
                    bool ok = false;
                    try
                    {
                        if (!hasForm && !processor.HasAccessKey())
                        {
                            processor.Connect();
                        }
                        if (processor.HasAccessKey())
                        {
                            string companyName = processor.QueryCompanyName();
                            if (companyName != null)
                            {
                                m_ServiceContext.SetCompanyName(serviceType, companyName);
                            }
                            ok = true;
                            setAvailable(serviceType);
                        }
                    }
                    catch (Exception ex)
                    {
                        processException(serviceType, ex);
                    }
                    finally
                    {
                        lock (m_ConnectionInProgress)
                        {
                            m_ConnectionInProgress.Remove(serviceType);
                        }
                    }
                    m_Logger.Info("Access key of " + serviceType.Id + " checked: " + ok);
                    if (ok && !hadKey)
                    {
                        Authorized(this, new ServiceEventArgs() { Source = serviceType });
                    }
                    if (callback != null)
                    {
                        m_ServiceContext.submitAction(() => callback(ok));
                    }
                }, TaskCreationOptions.LongRunning);
            });
        }

        public void Disconnect(ServiceType serviceType)
        {
            try
            {
                getProcessor(serviceType).Disconnect();
            }
            catch (Exception ex)
            {
                m_Logger.Error("Disconnect() failed", ex);
            }
            Disconnected(this, new ServiceEventArgs() { Source = serviceType });
        }

        public List<string> GetCustomFieldsList(ServiceType serviceType)
        {
            try
            {
                return getProcessor(serviceType).QueryCustomFieldsList();
            }
            catch (Exception ex)
            {
                processException(serviceType, ex);
                return null;
            }
        }

        #endregion

        #region Documents

        public void CheckAllServicesForInvoices(bool notify)
        {
            foreach (ServiceType serviceType in ServiceType.GetList())
            {
                if (HasServiceProcessor(serviceType) && HasAccessKey(serviceType))
                {
                    CheckForInvoices(serviceType, notify);
                }
            }
        }

        /// <summary>
        /// Asks the service for its changed documents and merges them into the service's list: unknown ones are
        /// new (unseen), ones with another LastUpdatedTime are updated, deleted/voided ones leave the list. The very
        /// first list of a service is taken as it is (seen). With notify, InvoicesListChanged tells the counts.
        /// </summary>
        public void CheckForInvoices(ServiceType serviceType, bool notify)
        {
            ServiceProcessor processor = GetServiceProcessor(serviceType);
            if (processor == null)
                return;

            lock (processor)
            {
                CancelToken cancelToken = new CancelToken();
                m_CancelToken = cancelToken;
                XmlElement changes;
                try
                {
                    m_Logger.Info("Check " + serviceType.Id + " for documents");
                    QBOInvoicesProcessor qboProcessor = processor as QBOInvoicesProcessor;
                    if (qboProcessor != null && qboProcessor.ServiceContext.ShouldRenewAccessToken())
                    {
                        m_Logger.Info("Renew the " + serviceType.Id + " access token: " + RenewToken(serviceType));
                    }
                    changes = processor.QueryChangedInvoices(cancelToken);
                    setAvailable(serviceType);
                }
                catch (Exception ex)
                {
                    processException(serviceType, ex);
                    return;
                }
                if (changes == null || cancelToken.IsCancelled)
                    return;

                InvoicesListChangedEventArgs args = new InvoicesListChangedEventArgs() { Source = serviceType, Invoices = new List<Invoice>() };
                List<Invoice> removed = new List<Invoice>();
                lock (m_Invoices)
                {
                    bool firstList = !File.Exists(getListFileName(serviceType));
                    List<Invoice> invoices = getInvoices(serviceType);
                    foreach (XmlElement elem in changes.ChildNodes.OfType<XmlElement>())
                    {
                        Invoice invoice = new Invoice() { Source = serviceType };
                        invoice.DeserializeFromOrigin(elem);
                        Invoice known = invoices.Find(i => i.Id == invoice.Id);
                        if (invoice.IsDeleted || invoice.IsVoided)
                        {
                            if (known != null)
                            {
                                invoices.Remove(known);
                                removed.Add(known);
                            }
                        }
                        else if (known == null)
                        {
                            invoice.IsSeen = firstList;
                            invoices.Add(invoice);
                            if (!firstList)
                            {
                                args.Invoices.Add(invoice);
                                if (invoice.OfType("purchase_order"))
                                    args.NewPurchaseOrdersCount++;
                                else
                                    args.NewInvoicesCount++;
                            }
                        }
                        else if (known.LastUpdateDate != invoice.LastUpdateDate)
                        {
                            invoice.IsSeen = false;
                            invoice.IsUpdated = true;
                            invoice.PrintDate = known.PrintDate;
                            invoice.SendDate = known.SendDate;
                            invoices[invoices.IndexOf(known)] = invoice;
                            args.Invoices.Add(invoice);
                            if (invoice.OfType("purchase_order"))
                                args.UpdatedPurchaseOrdersCount++;
                            else
                                args.UpdatedInvoicesCount++;
                        }
                    }
                    if (firstList || args.Invoices.Count > 0 || removed.Count > 0)
                    {
                        saveInvoices(serviceType);
                    }
                }

                lock (m_Processors)
                {
                    args.Missed = m_Checked.Add(serviceType);
                }
                m_Logger.Info(string.Format("{0}: {1} new, {2} updated invoice(s), {3} new, {4} updated PO(s), {5} removed",
                    serviceType.Id, args.NewInvoicesCount, args.UpdatedInvoicesCount, args.NewPurchaseOrdersCount, args.UpdatedPurchaseOrdersCount, removed.Count));
                if (removed.Count > 0)
                {
                    InvoicesProcessed(this, new InvoicesProcessedEventArgs() { Invoices = removed });
                }
                if (notify && (args.Invoices.Count > 0 || removed.Count > 0))
                {
                    InvoicesListChanged(this, args);
                }
            }
        }

        public void CancelCurrentOperation()
        {
            m_CancelToken.Cancel();
        }

        public List<Invoice> GetInvoices(ServiceType serviceType)
        {
            lock (m_Invoices)
            {
                return new List<Invoice>(getInvoices(serviceType));
            }
        }

        public Invoice GetInvoice(string id)
        {
            lock (m_Invoices)
            {
                foreach (ServiceType serviceType in ServiceType.GetList())
                {
                    Invoice invoice = getInvoices(serviceType).Find(i => i.Id == id);
                    if (invoice != null)
                        return invoice;
                }
            }
            return null;
        }

        public void GetAllUnseenDocumentsCounts(ServiceType serviceType, out int newInvoices, out int updatedInvoices, out int newPurchaseOrders, out int updatedPurchaseOrders)
        {
            newInvoices = updatedInvoices = newPurchaseOrders = updatedPurchaseOrders = 0;
            foreach (Invoice invoice in GetInvoices(serviceType).Where(i => !i.IsSeen))
            {
                if (invoice.OfType("purchase_order"))
                {
                    if (invoice.IsUpdated) updatedPurchaseOrders++; else newPurchaseOrders++;
                }
                else
                {
                    if (invoice.IsUpdated) updatedInvoices++; else newInvoices++;
                }
            }
        }

        public void SetInvoiceSeen(Invoice invoice)
        {
            updateInvoice(invoice.Id, i => i.IsSeen = true);
        }

        public void SetInvoiceSent(string id, bool fromPdf)
        {
            Invoice invoice = updateInvoice(id, i => { i.SendDate = DateTime.Now; i.SendingFailed = false; i.IsSeen = true; });
            if (invoice != null)
            {
                InvoicesProcessed(this, new InvoicesProcessedEventArgs() { Invoices = new List<Invoice>() { invoice } });
            }
        }

        public void SetInvoicePrinted(string id)
        {
            Invoice invoice = updateInvoice(id, i => { i.PrintDate = DateTime.Now; i.PrintingFailed = false; i.IsSeen = true; });
            if (invoice != null)
            {
                InvoicesProcessed(this, new InvoicesProcessedEventArgs() { Invoices = new List<Invoice>() { invoice } });
            }
        }

        public void SetInvoiceSendingError(string id, string message)
        {
            Invoice invoice = updateInvoice(id, i => i.SendingFailed = true);
            InvoiceBackgroundProcessingNotification(this, new InvoiceProcessingNotificationEventArgs() { Invoice = invoice, Message = message });
        }

        public void SetInvoiceSendingWarning(string id, string message)
        {
            InvoiceBackgroundProcessingNotification(this, new InvoiceProcessingNotificationEventArgs() { Invoice = GetInvoice(id), Message = message });
        }

        public void AutoPrintInvoices(List<Invoice> invoices)
        {
            foreach (Invoice invoice in invoices)
            {
                m_AutoPrintProcessor.EnqueueTask(invoice.Id);
            }
        }

        public ReportsManager GetReportsManager()
        {
            return m_ReportsManager;
        }

        /// <summary>
        /// Gets the document from its service, renders it with the report into the task folder TmpDir\&lt;id&gt;
        /// (page&lt;N&gt;.png and a texts.xml that carries the fields the service knows) and starts PrintProcessor on it,
        /// in background mode for auto-print. The service's errors (UnauthorizedException, ObjectDeletedException
        /// when it has no such document, ...) reach the caller after PrintingFailed is recorded.
        /// </summary>
        public bool PrintInvoice(string id, Report report, IOperationProgressUI ui, bool isAuto)
        {
            Invoice invoice = GetInvoice(id);
            string docType = invoice.OfType("purchase_order") ? "purchase_order" : "invoice";
            string docTypeName = invoice.OfType("purchase_order") ? "Purchase Order" : "Invoice";
            m_Logger.Info("Print " + id + " with report " + report.FileName + (isAuto ? " (auto)" : ""));
            try
            {
                ServiceProcessor processor = getProcessor(invoice.Source);
                CancelToken cancelToken = new CancelToken();
                m_CancelToken = cancelToken;
                XmlDocument data = processor.QueryInvoiceData(invoice, cancelToken);
                if (cancelToken.IsCancelled)
                    return false;
                if (data == null)
                    throw new ObjectDeletedException(invoice.Source, invoice.OwnId, docType);

                Dictionary<string, string> customFields = new Dictionary<string, string>();
                processor.LoadCustomFields(data, customFields);
                string poNumber;
                if (customFields.TryGetValue("purchase_order", out poNumber))
                    XmlUtils.SetElementValue(data.DocumentElement, "PONumber", poNumber);
                XmlUtils.SetElementValue(data.DocumentElement, "ShowSecondItemLine", m_ServiceContext.GetServicePrintSecondItemLine(invoice.Source.RegId, docType) ? "true" : "false");
                XmlUtils.SetElementValue(data.DocumentElement, "ShowLineNumbers", m_ServiceContext.GetServicePrintLineNumbers(invoice.Source.RegId, docType) ? "true" : "false");
                InvoiceDS ds = new InvoiceDS();
                ds.Deserialize(data.DocumentElement);

                if (ui != null)
                    ui.ShowState("Preparing the " + docTypeName + " pages ...", false);
                string folder = m_ServiceContext.GetTempFolder() + "\\" + id;
                Directory.CreateDirectory(folder);
                XmlDocument texts = new XmlDocument();
                XmlElement root = (XmlElement)texts.AppendChild(texts.CreateElement("Document"));
                root.SetAttribute("documentId", id);
                root.SetAttribute("documentType", docType);
                List<Bitmap> pages = new ReportDocument(report.FilePath).Render(ds, cPageDpi);
                for (int i = 0; i < pages.Count; i++)
                {
                    XmlElement pageElem = (XmlElement)root.AppendChild(texts.CreateElement("Page"));
                    pageElem.SetAttribute("width", pages[i].Width.ToString());
                    pageElem.SetAttribute("height", pages[i].Height.ToString());
                    pageElem.SetAttribute("xdpi", ((int)cPageDpi).ToString());
                    pageElem.SetAttribute("ydpi", ((int)cPageDpi).ToString());
                    using (FileStream pageStream = File.Create(folder + "\\page" + i + ".png"))
                        pages[i].Save(pageStream, ImageFormat.Png);
                    pages[i].Dispose();
                }

                // the fields as PrintProcessor's resolver names them; an empty one is left out
                XmlElement fields = (XmlElement)root.AppendChild(texts.CreateElement("Fields"));
                setField(fields, "invoice", docType == "invoice" ? ds.Number : null);
                setField(fields, "purchase_order", docType == "invoice" ? ds.PONumber : ds.Number);
                setField(fields, "value", ds.Total.ToString("0.00", CultureInfo.InvariantCulture));
                setField(fields, "freight", ds.ShippingCost != 0 ? ds.ShippingCost.ToString("0.00", CultureInfo.InvariantCulture) : null);
                setField(fields, "email", ds.CustomerEMail);
                setField(fields, "company", ds.CustomerName);
                setField(fields, "item_name", invoice.ItemName);

                XmlElement products = (XmlElement)root.AppendChild(texts.CreateElement("Products"));
                foreach (InvoiceDS.Line line in ds.Lines.Where(l => l.No > 0))
                {
                    Product product = new Product() { Pos = line.No, Qty = line.Qty };
                    product.ParseDescription(line.Description);
                    if (!string.IsNullOrEmpty(line.Name))
                        product.Name = line.Name;
                    if (!string.IsNullOrEmpty(line.Sku))
                        product.Sku = line.Sku;
                    if (!string.IsNullOrEmpty(line.Upc))
                        product.Upc = line.Upc;
                    product.Serialize((XmlElement)products.AppendChild(texts.CreateElement("Product")));
                }

                XmlElement customerElem = XmlUtils.GetFirstElement(data.DocumentElement, "Customer");
                if (customerElem != null)
                {
                    Customer customer = new Customer();
                    customer.Deserialize(customerElem);
                    customer.Serialize((XmlElement)root.AppendChild(texts.CreateElement("Customer")));
                }
                setField(root, "TrackingNumber", XmlUtils.GetElementValue(data.DocumentElement, "TrackingNum", ""));
                setField(root, "CarrierCode", XmlUtils.GetElementValue(data.DocumentElement, "CarrierCode", (int)CarrierCode.None).ToString());
                texts.Save(folder + "\\texts.xml");

                if (ui != null)
                    ui.ShowState("Opening the " + docTypeName + " ...", false);
                using (Process printProcess = new Process())
                {
                    printProcess.StartInfo.FileName = m_ServiceContext.GetAppFolder() + "\\PrintProcessor.exe";
                    printProcess.StartInfo.UseShellExecute = false;
                    printProcess.StartInfo.Arguments = "\"" + id + "\"" + (isAuto ? " auto" : "");
                    printProcess.Start();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("PrintInvoice() failed.", ex);
                updateInvoice(id, i => i.PrintingFailed = true);
                throw;
            }

            invoice = updateInvoice(id, i => { i.PrintDate = DateTime.Now; i.PrintingFailed = false; i.IsSeen = true; });
            InvoicesProcessed(this, new InvoicesProcessedEventArgs() { Invoices = new List<Invoice>() { invoice } });
            return true;
        }

        #endregion

        #region Emit

        public void EmitUnauthorized(ServiceType serviceType)
        {
            getProcessor(serviceType).ClearAccessKey();
            Unauthorized(this, new ServiceEventArgs() { Source = serviceType });
        }

        public void EmitWantViewInvoices(object sender)
        {
            WantViewInvoices(sender, EventArgs.Empty);
        }

        public void EmitWantPrintInvoice(object sender, Invoice invoice)
        {
            WantPrintInvoice(sender, new PrintInvoiceEventArgs() { Invoice = invoice });
        }

        public void EmitWantEditSettings(object sender, ServiceType serviceType)
        {
            WantEditSettings(sender, new ServiceEventArgs() { Source = serviceType });
        }

        #endregion

        #region Implementation

        private ServiceProcessor getProcessor(ServiceType serviceType)
        {
            lock (m_Processors)
            {
                ServiceProcessor processor;
                if (!m_Processors.TryGetValue(serviceType, out processor))
                {
                    if (serviceType == ServiceType.QuickBooksOnline)
                        processor = new QBOInvoicesProcessor(m_ServiceContext);
                    else if (serviceType == ServiceType.QuickBooksDesktop)
                        processor = new QBDInvoicesProcessor(m_ServiceContext);
                    else if (serviceType == ServiceType.Shopify)
                        processor = new ShopifyInvoicesProcessor(m_ServiceContext);
                    else if (serviceType == ServiceType.FreshBooks)
                        processor = new FBInvoicesProcessor(m_ServiceContext);
                    else
                        processor = new ShipstationOrdersProcessor(m_ServiceContext);
                    m_Processors.Add(serviceType, processor);
                }
                return processor;
            }
        }

        private static void setField(XmlElement parent, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                XmlUtils.SetElementValue(parent, name, value);
        }

        private void onServiceNotification(object sender, ServiceContext.ServiceNotificationEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ServiceProcessor processor = GetServiceProcessor(e.Source);
                    if (processor != null && processor.ProcessNotification(e.Data))
                    {
                        CheckForInvoices(e.Source, true);
                    }
                }
                catch (Exception ex)
                {
                    processException(e.Source, ex);
                }
            }, TaskCreationOptions.LongRunning);
        }

        // A refused key is dropped (so the service reads as not connected) before Unauthorized is raised.
        private void processException(ServiceType serviceType, Exception ex)
        {
            if (ex is UnauthorizedException)
            {
                m_Logger.Warn(serviceType.Id + " unauthorized");
                getProcessor(serviceType).ClearAccessKey();
                Unauthorized(this, new ServiceEventArgs() { Source = serviceType });
            }
            else if (ex is UnavailableException)
            {
                m_Logger.Warn(serviceType.Id + " unavailable");
                lock (m_Unavailable)
                {
                    m_Unavailable.Add(serviceType);
                }
                Unavailable(this, new ServiceUnavailableEventArgs() { Source = serviceType, AskToRestartService = (ex as UnavailableException).AskToRestartService });
            }
            else
            {
                m_Logger.Error(serviceType.Id + " failed", ex);
            }
        }

        private void setAvailable(ServiceType serviceType)
        {
            bool wasUnavailable;
            lock (m_Unavailable)
            {
                wasUnavailable = m_Unavailable.Remove(serviceType);
            }
            if (wasUnavailable)
            {
                m_Logger.Info(serviceType.Id + " available");
                Available(this, new ServiceEventArgs() { Source = serviceType });
            }
        }

        private string getListFileName(ServiceType serviceType)
        {
            return m_ServiceContext.InvoicesBaseFolder + serviceType.Id + "Documents.xml";
        }

        // Callers hold m_Invoices.
        private List<Invoice> getInvoices(ServiceType serviceType)
        {
            List<Invoice> invoices;
            if (!m_Invoices.TryGetValue(serviceType, out invoices))
            {
                invoices = new List<Invoice>();
                string fileName = getListFileName(serviceType);
                if (File.Exists(fileName))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileName);
                    foreach (XmlElement elem in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    {
                        Invoice invoice = new Invoice();
                        invoice.Deserialize(elem);
                        invoices.Add(invoice);
                    }
                }
                m_Invoices.Add(serviceType, invoices);
            }
            return invoices;
        }

        // Callers hold m_Invoices.
        private void saveInvoices(ServiceType serviceType)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("Documents"));
            foreach (Invoice invoice in getInvoices(serviceType))
            {
                invoice.Serialize((XmlElement)root.AppendChild(doc.CreateElement("Document")));
            }
            doc.Save(getListFileName(serviceType));
        }

        private Invoice updateInvoice(string id, Action<Invoice> update)
        {
            lock (m_Invoices)
            {
                Invoice invoice = GetInvoice(id);
                if (invoice != null)
                {
                    update(invoice);
                    saveInvoices(invoice.Source);
                }
                return invoice;
            }
        }

        #endregion
    }
}
