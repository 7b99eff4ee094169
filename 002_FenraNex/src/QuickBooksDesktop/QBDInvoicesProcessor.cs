/*
 * Connects a local QuickBooks Desktop company file to the invoice service. It exchanges qbXML over
 * COM sessions, turns invoice and purchase-order records into a common Invoice XML shape, and
 * manages a data-event subscription so QuickBooks can call back when invoices change. Each query
 * opens its own QBDSession, builds a request with createDataRequestXml, sends it, and checks the
 * reply with parseResult before mapping fields. Change polling keeps two high-water marks in the
 * context, one for invoices and one for purchase orders. Connection loss is tracked through the
 * shared availability flag and mUnavailableTime, which decide when UnavailableException is thrown.
 */
using Commons;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace FenraNex.QuickBooksDesktop
{
    /// <summary>
    /// Service processor for QuickBooks Desktop that is also the COM event listener handed to
    /// QBDEventCOMManager, so one instance both answers polling queries and receives change
    /// callbacks. Its availability state is shared by every query method, so a failure in one query
    /// changes how the next one reports.
    /// </summary>
    public class QBDInvoicesProcessor : ServiceProcessor, IQBDEventListener
    {
        /// <summary>
        /// Moment the connection was last seen going down, or last re-reported as still down.
        /// processServiceUnavailable compares it with now to re-raise the outage every five
        /// minutes. It starts at DateTime.MinValue, so the first five-minute check made without a
        /// recorded outage passes at once.
        /// </summary>
        private DateTime mUnavailableTime = DateTime.MinValue;
        private ILog m_Logger = LogManager.GetLogger(typeof(QBDInvoicesProcessor));
        /// <summary>
        /// Wraps the shared service context in a QBDContext. QuickBooks settings such as AppId,
        /// AppName, AppGuid, EventListenerGuid and the Connected flag are read through
        /// ServiceContext, while the base Context still supplies the log folder, debug-capture
        /// switch and last check times.
        /// </summary>
        public QBDInvoicesProcessor(ServiceContext context)
            : base(ServiceType.QuickBooksDesktop, context)
        {
            ServiceContext = new QBDContext(context);
        }

        public QBDContext ServiceContext { get; private set; }

        /// <summary>
        /// Callback from the COM event listener when QuickBooks reports a data event. It forwards a
        /// notification with no payload, and only while the integration is marked valid; events
        /// that arrive at other times are not forwarded.
        /// </summary>
        public void ProcessQBDEvent()
        {
            if (ServiceContext.TAppContext.GetServiceIntegrationValid(ServiceType.QuickBooksDesktop))
            {
                ServiceContext.TAppContext.EmitServiceNotificationEvent(ServiceType.QuickBooksDesktop, null);
            }
        }

        /// <summary>
        /// Starts the COM listener before subscribing, so the callback target exists before
        /// QuickBooks is told to use it, and subscribes only if the context was already connected.
        /// Any failure is logged and clears the connected flag, so the processor reads as
        /// disconnected until Connect runs again.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                QBDEventCOMManager.StartCOM(this);
                if (HasAccessKey())
                    subscribe();
                m_Logger.Info("QBDEventCOMManager Started");
            }
            catch (Exception ex)
            {
                m_Logger.Error("Initialize() failed", ex);
                ClearAccessKey();
            }
        }

        /// <summary>
        /// Reverse order of Initialize: the subscription is removed while the COM manager is still
        /// running, then the manager is stopped. Errors are logged and swallowed, so Terminate
        /// itself does not throw.
        /// </summary>
        public override void Terminate()
        {
            try
            {
                if (HasAccessKey())
                    unsubscribe();
                QBDEventCOMManager.StopCOM();
                m_Logger.Info("QBDEventCOMManager Stopped");
            }
            catch (Exception ex)
            {
                m_Logger.Error("Terminate() failed", ex);
            }
        }

        /// <summary>
        /// Routes a single-document fetch by DocType. Rows tagged "purchase_order" by
        /// queryChangedPurchaseOrders go to the purchase-order query; everything else, including
        /// invoice rows that carry no DocType, goes to the invoice query. OwnId is sent as the
        /// QuickBooks TxnID.
        /// </summary>
        public override XmlDocument QueryInvoiceData(Invoice invoice, CancelToken cancelToken)
        {
            if (invoice.DocType == "purchase_order")
                return queryPurchaseOrderData(invoice.OwnId, cancelToken);
            return queryInvoiceData(invoice.OwnId, cancelToken);
        }

        /// <summary>
        /// Reads a child element as a decimal in invariant culture, so "1,234.50" parses as 1234.50
        /// whatever the machine locale. A blank value yields 0 and any parse failure is swallowed
        /// as 0, so a missing or malformed value looks like a real zero; the line mappers check the
        /// raw text separately where that matters.
        /// </summary>
        decimal getDecimalValue(XmlElement elem, string name)
        {
            try
            {
                var s = XmlUtils.GetElementValue(elem, name, "0").Trim();
                if (s == "")
                    return 0;
                return decimal.Parse(s, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Fetches one purchase order by TxnID with its line items and maps it to the common
        /// Invoice shape, pulling vendor, ship-to and company details through the same session.
        /// Returns null when QuickBooks reports no match or the reply lacks a PurchaseOrderRet.
        /// Connection problems surface as UnavailableException; other failures are logged and
        /// rethrown.
        /// </summary>
        private XmlDocument queryPurchaseOrderData(string ownId, CancelToken cancelToken)
        {
            try
            {
                // The request ends up as QBXML/QBXMLMsgsRq/PurchaseOrderQueryRq; the whole owning
                // document, not just this element, is what gets sent below.
                XmlElement rqFields = createDataRequestXml("PurchaseOrderQueryRq");
                XmlUtils.SetElementValue(rqFields, "TxnID", ownId);
                XmlUtils.SetElementValue(rqFields, "IncludeLineItems", "1");
                XmlUtils.SetElementValue(rqFields, "OwnerID", "0");
                string strResponse;
                // Disposing the session at the end of the using block ends the ticket and closes
                // the connection even when mapping throws, so every nested lookup below has to run
                // inside this block.
                using (QBDSession session = new QBDSession(this.ServiceContext))
                {
                    if (!session.Open())
                    {
                        m_Logger.Warn("Can't open QBD session");
                        // The flag is cleared before throwing, so when the catch below hands this
                        // exception to processServiceUnavailable it skips the first-failure branch
                        // and only the five-minute re-report can fire there.
                        mIsConnectionAvaliable = false;
                        throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
                    }
                    strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
                    var fields = parseResult(strResponse, "PurchaseOrderQueryRs");
                    // Reaching this point means QuickBooks answered, so availability is restored
                    // even if the reply turns out to hold no order.
                    mIsConnectionAvaliable = true;
                    if (fields != null)
                    {
                        var po = XmlUtils.GetFirstElement(fields, "PurchaseOrderRet");
                        if (po != null)
                        {
                            var inv = new XmlDocument();
                            var inp = inv.CreateElement("Invoice");
                            inv.AppendChild(inp);
                            // Debug capture: saves the entire raw response document, overwriting
                            // the same file name on every call.
                            if (Context.GetSaveDocumentsSrcData())
                                po.OwnerDocument.Save(Context.GetLogFolder() + @"\qbd_purchaseOrder_in.xml");
                            // Id, DocNumber, TotalAmt and the dates are copied as raw qbXML text
                            // without reformatting.
                            XmlUtils.SetElementValue(inp, "Id", XmlUtils.GetElementValue(po, "TxnID", null));
                            XmlUtils.SetElementValue(inp, "DocType", "purchase_order");
                            XmlUtils.SetElementValue(inp, "DocNumber", XmlUtils.GetElementValue(po, "RefNumber", null));
                            XmlUtils.SetElementValue(inp, "TotalAmt", XmlUtils.GetElementValue(po, "TotalAmount", null));
                            XmlUtils.SetElementValue(inp, "TxnDate", XmlUtils.GetElementValue(po, "TxnDate", null));
                            XmlUtils.SetElementValue(inp, "DueDate", XmlUtils.GetElementValue(po, "DueDate", null));
                            XmlUtils.SetElementValue(inp, "CustomerMemo", XmlUtils.GetElementValue(po, "Memo", null));
                            // MetaData carries the QuickBooks creation and modification times
                            // under the common CreateTime and LastUpdatedTime names.
                            var metaData = (XmlElement)inp.AppendChild(inv.CreateElement("MetaData"));
                            XmlUtils.SetElementValue(metaData, "CreateTime", XmlUtils.GetElementValue(po, "TimeCreated", null));
                            XmlUtils.SetElementValue(metaData, "LastUpdatedTime", XmlUtils.GetElementValue(po, "TimeModified", null));
                            string sPhone = null;
                            fields = XmlUtils.GetFirstElement(po, "VendorAddress");
                            if (fields != null)
                            {
                                var add = (XmlElement)inp.AppendChild(inv.CreateElement("BillAddr"));
                                // i walks the source Addr1, Addr2 and so on, while j numbers only
                                // the lines actually written, so telephone lines leave no gap.
                                // Example: Addr1 "Main Office", Addr2 "Tel. 555 0100", Addr3 "12
                                // High St" gives Line1 "Main Office", Line2 "12 High St" and
                                // sPhone "555 0100".
                                int i = 1, j = 1;
                                // Stops at the first absent AddrN, so an address with Addr1 and
                                // Addr3 but no Addr2 keeps only its first line.
                                while (true)
                                {
                                    var field = XmlUtils.GetFirstElement(fields, "Addr" + i);
                                    if (field == null)
                                        break;
                                    if (field.InnerText.StartsWith("Tel. "))
                                    {
                                        // Drops the five-character "Tel. " prefix; the number is
                                        // kept as a fallback phone for the vendor further down.
                                        sPhone = field.InnerText.Substring(5).Trim();
                                    }
                                    else
                                    {
                                        XmlUtils.SetElementValue(add, "Line" + j, field.InnerText.Trim());
                                        j++;
                                    }
                                    i++;
                                }
                                XmlUtils.SetElementValue(add, "City", XmlUtils.GetElementValue(fields, "City", null));
                                XmlUtils.SetElementValue(add, "PostalCode", XmlUtils.GetElementValue(fields, "PostalCode", null));
                                // State maps to CountrySubDivisionCode in the common address
                                // shape.
                                XmlUtils.SetElementValue(add, "CountrySubDivisionCode", XmlUtils.GetElementValue(fields, "State", null));
                                XmlUtils.SetElementValue(add, "Country", XmlUtils.GetElementValue(fields, "Country", null));
                            }
                            bool hasShipAddr = false;
                            fields = XmlUtils.GetFirstElement(po, "ShipAddress");
                            if (fields != null)
                            {
                                var add = (XmlElement)inp.AppendChild(inv.CreateElement("ShipAddr"));
                                // Ship-to lines keep their source numbering exactly and are
                                // written even when blank, unlike the vendor address above.
                                int i = 1;
                                while (true)
                                {
                                    var field = XmlUtils.GetFirstElement(fields, "Addr" + i);
                                    if (field == null)
                                        break;
                                    XmlUtils.SetElementValue(add, "Line" + i, field.InnerText.Trim());
                                    i++;
                                }
                                XmlUtils.SetElementValue(add, "City", XmlUtils.GetElementValue(fields, "City", null));
                                XmlUtils.SetElementValue(add, "PostalCode", XmlUtils.GetElementValue(fields, "PostalCode", null));
                                XmlUtils.SetElementValue(add, "CountrySubDivisionCode", XmlUtils.GetElementValue(fields, "State", null));
                                XmlUtils.SetElementValue(add, "Country", XmlUtils.GetElementValue(fields, "Country", null));
                            }

                            fields = XmlUtils.GetFirstElement(po, "ShipToEntityRef");
                            if (fields != null)
                                queryShipToEntityInfo(XmlUtils.GetElementValue(fields, "ListID", ""), session);

                            fields = XmlUtils.GetFirstElement(po, "VendorRef");
                            if (fields != null)
                            {
                                // CustomerRef gets a fixed text of "1" and carries the vendor's
                                // full name in its name attribute; in the common shape the vendor
                                // takes the customer role.
                                XmlUtils.SetElementValue(inp, "CustomerRef", "1").SetAttribute("name", XmlUtils.GetElementValue(fields, "FullName", ""));
                                // Runs in the same open session; an error status in the vendor
                                // reply makes parseResult throw, which lands in this method's
                                // generic catch.
                                var customer = queryVendorInfo(XmlUtils.GetElementValue(fields, "ListID", ""), session);
                                if (customer != null)
                                {
                                    var field = XmlUtils.GetFirstElement(customer, "Email");
                                    if (field != null)
                                    {
                                        var email = XmlUtils.GetElementValue(field, "Address", "");
                                        if (!string.IsNullOrWhiteSpace(email))
                                        {
                                            XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("BillEmail")), "Address", email.Trim());
                                            if (hasShipAddr)
                                                XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("ShipEmail")), "Address", email.Trim());
                                        }
                                    }
                                    field = XmlUtils.GetFirstElement(customer, "PrimaryPhone");
                                    // The phone taken from the vendor address is only a fallback:
                                    // it is added when queryVendorInfo produced no PrimaryPhone
                                    // from Phone, AltPhone or Fax.
                                    if ((field == null) && (!string.IsNullOrWhiteSpace(sPhone)))
                                    {
                                        field = (XmlElement)customer.AppendChild(customer.OwnerDocument.CreateElement("PrimaryPhone"));
                                        XmlUtils.SetElementValue(field, "FreeFormNumber", sPhone);
                                    }
                                    // ImportNode is needed because the vendor element belongs to
                                    // another XmlDocument; the deep copy brings its phone, email
                                    // and BillAddr children along.
                                    inp.AppendChild(inv.ImportNode(customer, true));
                                }
                            }

                            fields = XmlUtils.GetFirstElement(po, "TermsRef");
                            if (fields != null)
                                XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("Term")), "Name", XmlUtils.GetElementValue(fields, "FullName", null));

                            // Company details are fetched on every document query;
                            // queryCompanyInfo swallows its own errors and returns null, in which
                            // case the document has no CompanyInfo.
                            fields = queryCompanyInfo(session);
                            if (fields != null)
                                inp.AppendChild(inv.ImportNode(fields, true));

                            // GetElementsByTagName searches all descendants, not only direct
                            // children, so every PurchaseOrderLineRet under the order is mapped,
                            // in document order.
                            var ln = po.GetElementsByTagName("PurchaseOrderLineRet");
                            if (ln.Count > 0)
                            {
                                for (int i = 0; i < ln.Count; i++)
                                {
                                    var transLine = ln.Item(i) as XmlElement;
                                    var line = (XmlElement)inp.AppendChild(inv.CreateElement("Line"));
                                    XmlUtils.SetElementValue(line, "Id", XmlUtils.GetElementValue(transLine, "TxnLineID", null));
                                    XmlUtils.SetElementValue(line, "Description", XmlUtils.GetElementValue(transLine, "Desc", null));
                                    // Blank checks are taken from the raw text before conversion,
                                    // because getDecimalValue turns a missing value into 0 and the
                                    // output must omit fields QuickBooks did not send.
                                    bool amountMissing = string.IsNullOrWhiteSpace(XmlUtils.GetElementValue(transLine, "Amount", null));
                                    bool quantityMissing = string.IsNullOrWhiteSpace(XmlUtils.GetElementValue(transLine, "Quantity", null));
                                    bool rateMissing = string.IsNullOrWhiteSpace(XmlUtils.GetElementValue(transLine, "Rate", null));
                                    decimal amount = getDecimalValue(transLine, "Amount");
                                    decimal quantity = getDecimalValue(transLine, "Quantity");
                                    decimal rate = getDecimalValue(transLine, "Rate");
                                    // A zero amount is rebuilt from rate times quantity, e.g. Rate
                                    // 2.50 and Quantity 4 give 10.00. The rebuilt value is only
                                    // written when Amount had text in the source, for instance
                                    // "0.00".
                                    if (amount == 0)
                                        amount = rate * quantity;
                                    if (!amountMissing)
                                        XmlUtils.SetElementValue(line, "Amount", amount.ToString(CultureInfo.InvariantCulture));
                                    var detail = (XmlElement)line.AppendChild(inv.CreateElement("SalesItemLineDetail"));
                                    if (!quantityMissing)
                                        XmlUtils.SetElementValue(detail, "Qty", quantity.ToString(CultureInfo.InvariantCulture));
                                    if (!rateMissing)
                                        XmlUtils.SetElementValue(detail, "UnitPrice", rate.ToString(CultureInfo.InvariantCulture));
                                    fields = XmlUtils.GetFirstElement(transLine, "ItemRef");
                                    // ItemRef text is the item's ListID and its name attribute the
                                    // item's full name.
                                    if (fields != null)
                                        XmlUtils.SetElementValue(detail, "ItemRef", XmlUtils.GetElementValue(fields, "ListID", "")).SetAttribute("name", XmlUtils.GetElementValue(fields, "FullName", ""));
                                }
                            }
                            // Saves the mapped output under a fixed name when debug capture is on,
                            // alongside the raw input saved above.
                            if (Context.GetSaveDocumentsSrcData())
                                inv.Save(Context.GetLogFolder() + @"\qbd_purchaseOrder_out.xml");
                            return inv;
                        }
                        m_Logger.Warn("No PurchaseOrderRet in server response");
                    }
                    else
                        m_Logger.Warn("No response from server");
                }
                return null;
            }
            catch (UnavailableException ex)
            {
                processServiceUnavailable(ex);
                throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                m_Logger.Warn("queryPurchaseOrderData() failed", ex);
                processServiceUnavailable(ex);
                throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("queryPurchaseOrderData() failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Invoice counterpart of queryPurchaseOrderData with the same session, availability and
        /// exception handling. It also maps PONumber, a subtotal line, sales-tax detail and
        /// Balance, and it derives TotalAmt from subtotal plus tax instead of copying a total
        /// field.
        /// </summary>
        private XmlDocument queryInvoiceData(string ownId, CancelToken cancelToken)
        {
            try
            {
                XmlElement rqFields = createDataRequestXml("InvoiceQueryRq");
                XmlUtils.SetElementValue(rqFields, "TxnID", ownId);
                XmlUtils.SetElementValue(rqFields, "IncludeLineItems", "1");
                XmlUtils.SetElementValue(rqFields, "OwnerID", "0");
                string strResponse;
                using (QBDSession session = new QBDSession(this.ServiceContext))
                {
                    if (!session.Open())
                    {
                        m_Logger.Warn("Can't open QBD session");
                        mIsConnectionAvaliable = false;
                        throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
                    }
                    strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
                    var fields = parseResult(strResponse, "InvoiceQueryRs");
                    mIsConnectionAvaliable = true;
                    if (fields != null)
                    {
                        var po = XmlUtils.GetFirstElement(fields, "InvoiceRet");
                        if (po != null)
                        {
                            var inv = new XmlDocument();
                            var inp = inv.CreateElement("Invoice");
                            inv.AppendChild(inp);
                            if (Context.GetSaveDocumentsSrcData())
                                po.OwnerDocument.Save(Context.GetLogFolder() + @"\qbd_invoice_in.xml");
                            XmlUtils.SetElementValue(inp, "Id", XmlUtils.GetElementValue(po, "TxnID", null));
                            XmlUtils.SetElementValue(inp, "DocNumber", XmlUtils.GetElementValue(po, "RefNumber", null));
                            // Totals are read once up front with getDecimalValue, so missing or
                            // unparsable values become 0 and the sections gated on them below are
                            // skipped.
                            decimal subTotal = getDecimalValue(po, "Subtotal");
                            decimal balance = getDecimalValue(po, "BalanceRemaining");
                            decimal taxPercent = getDecimalValue(po, "SalesTaxPercentage");
                            decimal taxTotal = getDecimalValue(po, "SalesTaxTotal");

                            XmlUtils.SetElementValue(inp, "TxnDate", XmlUtils.GetElementValue(po, "TxnDate", null));
                            XmlUtils.SetElementValue(inp, "DueDate", XmlUtils.GetElementValue(po, "DueDate", null));
                            XmlUtils.SetElementValue(inp, "PONumber", XmlUtils.GetElementValue(po, "PONumber", null));
                            XmlUtils.SetElementValue(inp, "CustomerMemo", XmlUtils.GetElementValue(po, "Memo", null));
                            var metaData = (XmlElement)inp.AppendChild(inv.CreateElement("MetaData"));
                            XmlUtils.SetElementValue(metaData, "CreateTime", XmlUtils.GetElementValue(po, "TimeCreated", null));
                            XmlUtils.SetElementValue(metaData, "LastUpdatedTime", XmlUtils.GetElementValue(po, "TimeModified", null));
                            // bill1 stays null when there is no BillAddress, which keeps
                            // hasShipAddr false below.
                            fields = XmlUtils.GetFirstElement(po, "BillAddress");
                            string bill1 = null;
                            if (fields != null)
                            {
                                var add = (XmlElement)inp.AppendChild(inv.CreateElement("BillAddr"));
                                // Line1 is always written from Addr1, even when empty. Later lines
                                // skip blank values but keep their source number, so Addr2 blank
                                // and Addr3 "Suite 4" gives Line1 and Line3 with no Line2.
                                bill1 = XmlUtils.GetElementValue(fields, "Addr1", "");
                                XmlUtils.SetElementValue(add, "Line1", bill1);
                                int i = 2;
                                while (true)
                                {
                                    var field = XmlUtils.GetFirstElement(fields, "Addr" + i);
                                    if (field == null)
                                        break;
                                    if (!string.IsNullOrWhiteSpace(field.InnerText))
                                    {
                                        XmlUtils.SetElementValue(add, "Line" + i, field.InnerText.Trim());
                                    }
                                    i++;
                                }
                                XmlUtils.SetElementValue(add, "City", XmlUtils.GetElementValue(fields, "City", null));
                                XmlUtils.SetElementValue(add, "PostalCode", XmlUtils.GetElementValue(fields, "PostalCode", null));
                                XmlUtils.SetElementValue(add, "CountrySubDivisionCode", XmlUtils.GetElementValue(fields, "State", null));
                                XmlUtils.SetElementValue(add, "Country", XmlUtils.GetElementValue(fields, "Country", null));
                            }
                            bool hasShipAddr = false;
                            fields = XmlUtils.GetFirstElement(po, "ShipAddress");
                            if (fields != null)
                            {
                                var add = (XmlElement)inp.AppendChild(inv.CreateElement("ShipAddr"));
                                var ship1 = XmlUtils.GetElementValue(fields, "Addr1", "");
                                // True only when both first lines exist and match ignoring case,
                                // e.g. "1 Main St" and "1 MAIN ST"; it decides whether the
                                // customer email is also written as ShipEmail.
                                hasShipAddr = (ship1 != null) && (bill1 != null) && ship1.Equals(bill1, StringComparison.InvariantCultureIgnoreCase);
                                XmlUtils.SetElementValue(add, "Line1", ship1);
                                int i = 2;
                                while (true)
                                {
                                    var field = XmlUtils.GetFirstElement(fields, "Addr" + i);
                                    if (field == null)
                                        break;
                                    if (!string.IsNullOrWhiteSpace(field.InnerText))
                                    {
                                        XmlUtils.SetElementValue(add, "Line" + i, field.InnerText.Trim());
                                    }
                                    i++;
                                }
                                XmlUtils.SetElementValue(add, "City", XmlUtils.GetElementValue(fields, "City", null));
                                XmlUtils.SetElementValue(add, "PostalCode", XmlUtils.GetElementValue(fields, "PostalCode", null));
                                XmlUtils.SetElementValue(add, "CountrySubDivisionCode", XmlUtils.GetElementValue(fields, "State", null));
                                XmlUtils.SetElementValue(add, "Country", XmlUtils.GetElementValue(fields, "Country", null));
                            }

                            // Same handling as the vendor in the purchase-order path, but looked
                            // up with CustomerQueryRq and without the address-phone fallback.
                            fields = XmlUtils.GetFirstElement(po, "CustomerRef");
                            if (fields != null)
                            {
                                XmlUtils.SetElementValue(inp, "CustomerRef", "1").SetAttribute("name", XmlUtils.GetElementValue(fields, "FullName", ""));
                                var customer = queryCustomerInfo(XmlUtils.GetElementValue(fields, "ListID", ""), session);
                                if (customer != null)
                                {
                                    var field = XmlUtils.GetFirstElement(customer, "Email");
                                    if (field != null)
                                    {
                                        var email = XmlUtils.GetElementValue(field, "Address", "");
                                        if (!string.IsNullOrWhiteSpace(email))
                                        {
                                            XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("BillEmail")), "Address", email.Trim());
                                            if (hasShipAddr)
                                                XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("ShipEmail")), "Address", email.Trim());
                                        }
                                    }
                                    // The customer element comes from its own XmlDocument, so it
                                    // is imported before being appended.
                                    inp.AppendChild(inv.ImportNode(customer, true));
                                }
                            }
                            fields = XmlUtils.GetFirstElement(po, "TermsRef");
                            if (fields != null)
                                XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("Term")), "Name", XmlUtils.GetElementValue(fields, "FullName", ""));

                            fields = queryCompanyInfo(session);
                            if (fields != null)
                                inp.AppendChild(inv.ImportNode(fields, true));

                            var ln = po.GetElementsByTagName("InvoiceLineRet");
                            if (ln.Count > 0)
                            {
                                for (int i = 0; i < ln.Count; i++)
                                {
                                    var transLine = ln.Item(i) as XmlElement;
                                    var line = (XmlElement)inp.AppendChild(inv.CreateElement("Line"));
                                    XmlUtils.SetElementValue(line, "Id", XmlUtils.GetElementValue(transLine, "TxnLineID", null));
                                    XmlUtils.SetElementValue(line, "Description", XmlUtils.GetElementValue(transLine, "Desc", null));
                                    // Here the blank checks also guard conversion: a missing value
                                    // is forced to 0 without calling getDecimalValue, and only
                                    // present values are parsed.
                                    var rateText = XmlUtils.GetElementValue(transLine, "Rate", null);
                                    var amountText = XmlUtils.GetElementValue(transLine, "Amount", null);
                                    var quantityText = XmlUtils.GetElementValue(transLine, "Quantity", null);
                                    bool rateMissing = string.IsNullOrWhiteSpace(rateText);
                                    bool amountMissing = string.IsNullOrWhiteSpace(amountText);
                                    bool quantityMissing = string.IsNullOrWhiteSpace(quantityText);
                                    decimal amount = amountMissing ? 0 : getDecimalValue(transLine, "Amount");
                                    decimal quantity = quantityMissing ? 0 : getDecimalValue(transLine, "Quantity");
                                    decimal rate = rateMissing ? 0 : getDecimalValue(transLine, "Rate");
                                    // Same rebuild rule as for purchase orders: Amount 0 with Rate
                                    // 15 and Quantity 3 yields 45, written only when the Amount
                                    // element had text.
                                    if (amount == 0)
                                        amount = rate * quantity;
                                    if (!amountMissing)
                                        XmlUtils.SetElementValue(line, "Amount", amount.ToString(CultureInfo.InvariantCulture));
                                    var detail = (XmlElement)line.AppendChild(inv.CreateElement("SalesItemLineDetail"));
                                    if (!quantityMissing)
                                        XmlUtils.SetElementValue(detail, "Qty", quantity.ToString(CultureInfo.InvariantCulture));
                                    if (!rateMissing)
                                        XmlUtils.SetElementValue(detail, "UnitPrice", rate.ToString(CultureInfo.InvariantCulture));
                                    fields = XmlUtils.GetFirstElement(transLine, "ItemRef");
                                    if (fields != null)
                                        XmlUtils.SetElementValue(detail, "ItemRef", XmlUtils.GetElementValue(fields, "ListID", "")).SetAttribute("name", XmlUtils.GetElementValue(fields, "FullName", ""));
                                }
                            }
                            // A positive Subtotal adds one more Line with DetailType
                            // SubTotalLineDetail after the item lines; a zero or negative subtotal
                            // adds none.
                            if (subTotal > 0)
                            {
                                var line = (XmlElement)inp.AppendChild(inv.CreateElement("Line"));
                                XmlUtils.SetElementValue(line, "Amount", subTotal.ToString(CultureInfo.InvariantCulture));
                                XmlUtils.SetElementValue(line, "DetailType", "SubTotalLineDetail");
                            }
                            // Tax detail is only emitted for a positive percentage. The percent is
                            // formatted with two decimals and ".00" removed, so 8 becomes "8",
                            // 8.25 stays "8.25" and 8.5 becomes "8.50".
                            if (taxPercent > 0)
                            {
                                var taxes = (XmlElement)inp.AppendChild(inv.CreateElement("TxnTaxDetail"));
                                XmlUtils.SetElementValue(taxes, "TotalTax", taxTotal.ToString(CultureInfo.InvariantCulture));


                                var txLine = (XmlElement)taxes.AppendChild(inv.CreateElement("TaxLine"));

                                var txInfo = (XmlElement)txLine.AppendChild(inv.CreateElement("TaxLineDetail"));
                                XmlUtils.SetElementValue(txInfo, "PercentBased", "true");
                                XmlUtils.SetElementValue(txInfo, "TaxPercent", taxPercent.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                            }
                            // Derived rather than read: Subtotal 100.00 plus SalesTaxTotal 8.25
                            // gives TotalAmt 108.25. Balance comes from BalanceRemaining.
                            XmlUtils.SetElementValue(inp, "TotalAmt", (subTotal + taxTotal).ToString(CultureInfo.InvariantCulture));
                            XmlUtils.SetElementValue(inp, "Balance", balance.ToString(CultureInfo.InvariantCulture));

                            if (Context.GetSaveDocumentsSrcData())
                                inv.Save(Context.GetLogFolder() + @"\qbd_invoice_out.xml");
                            return inv;
                        }
                        m_Logger.Warn("No PurchaseOrderRet in server response");
                    }
                    else
                        m_Logger.Warn("No response from server");
                }
                return null;
            }
            catch (UnavailableException ex)
            {
                processServiceUnavailable(ex);
                throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                m_Logger.Warn("QueryInvoiceData() failed", ex);
                processServiceUnavailable(ex);
                throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("QueryInvoiceData() failed", ex);
                throw;
            }
        }

        /// <summary>
        /// No custom fields are loaded for QuickBooks Desktop; the dictionary is left as passed in.
        /// </summary>
        public override void LoadCustomFields(XmlDocument dataXml, Dictionary<string, string> dict)
        {
        }

        /// <summary>
        /// Collects changed invoices and then changed purchase orders into one Invoices element,
        /// invoices first. A null from either helper adds no rows. An exception either helper lets
        /// through, such as UnauthorizedException, ends the whole call, and if it comes from the
        /// invoice poll the purchase orders are not checked.
        /// </summary>
        public override XmlElement QueryChangedInvoices(CancelToken cancelToken)
        {
            XmlDocument res = new XmlDocument();
            XmlElement appRes = res.CreateElement("Invoices");

            XmlElement fields = queryChangedInvoices(cancelToken);
            if (fields != null)
            {
                // Each Invoice row is deep-imported because it belongs to the helper's own
                // XmlDocument.
                XmlNodeList nl = fields.GetElementsByTagName("Invoice");
                for (int i = 0; i < nl.Count; i++)
                    appRes.AppendChild(res.ImportNode(nl.Item(i), true));
            }
            XmlElement fields2 = queryChangedPurchaseOrders(cancelToken);
            if (fields2 != null)
            {
                XmlNodeList nl = fields2.GetElementsByTagName("Invoice");
                for (int i = 0; i < nl.Count; i++)
                    appRes.AppendChild(res.ImportNode(nl.Item(i), true));
            }
            return appRes;
        }

        /// <summary>
        /// Outage bookkeeping shared by the queries. On the first failure after a working
        /// connection it records the time, clears the flag and throws, rethrowing an
        /// UnavailableException as is or throwing a new one with false. While already down it
        /// returns quietly, unless more than five minutes have passed since the recorded time; then
        /// it resets the time and throws UnavailableException with true. Example: down at minute 0
        /// throws false, a failure at minute 3 returns, one at minute 6 throws true and restarts
        /// the window.
        /// </summary>
        private void processServiceUnavailable(Exception ex)
        {
            if (mIsConnectionAvaliable)
            {
                mUnavailableTime = DateTime.Now;
                mIsConnectionAvaliable = false;
                if (ex is UnavailableException)
                    throw ex;
                else
                    throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
            }
            if ((DateTime.Now - mUnavailableTime).TotalMinutes > 5)
            {
                mUnavailableTime = DateTime.Now;
                throw new UnavailableException(ServiceType.QuickBooksDesktop, true);
            }
        }

        /// <summary>
        /// Polls for purchase orders modified after the stored purchase-order check time and
        /// returns summary rows (id, number, total, date, vendor name, first line) under an
        /// Invoices element. The stored time only moves when at least one order comes back. Errors
        /// return null, except UnauthorizedException and exceptions thrown by
        /// processServiceUnavailable, which escape.
        /// </summary>
        private XmlElement queryChangedPurchaseOrders(CancelToken cancelToken)
        {
            try
            {
                XmlElement rqFields = createDataRequestXml("PurchaseOrderQueryRq");
                XmlElement range = rqFields.AppendChild(rqFields.OwnerDocument.CreateElement("ModifiedDateRangeFilter")) as XmlElement;
                // The one-second step moves past the last recorded modification time, e.g. a
                // stored time ending in :05 is queried from :06.
                DateTime checkDate = Context.GetLastCheckPurchaseOrdersDateTime(ServiceType.QuickBooksDesktop).AddSeconds(1);
                // The zzz offset keeps the local time zone in the filter, matching the pattern
                // used to parse TimeModified below.
                XmlUtils.SetElementValue(range, "FromModifiedDate", checkDate.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                m_Logger.Info("Check QBD purchase orders after " + checkDate.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                XmlUtils.SetElementValue(rqFields, "IncludeLineItems", "1");
                using (QBDSession session = new QBDSession(this.ServiceContext))
                {
                    if (!session.Open())
                        throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
                    m_Logger.Info("Session opened");
                    string strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
                    XmlElement fields = parseResult(strResponse, "PurchaseOrderQueryRs");
                    mIsConnectionAvaliable = true;
                    m_Logger.Info("Request processed");
                    if (fields != null)
                    {
                        XmlNodeList pos = fields.GetElementsByTagName("PurchaseOrderRet");
                        if (pos.Count > 0)
                        {
                            var res = new XmlDocument();
                            var appRes = res.CreateElement("Invoices");
                            res.AppendChild(appRes);
                            // checkDate becomes the newest TimeModified among the returned rows.
                            // Example: stored mark T, rows modified at T+5s and T+9s, so T+9s is
                            // saved and the next poll starts at T+10s.
                            for (int i = 0; i < pos.Count; i++)
                            {
                                var po = pos.Item(i) as XmlElement;
                                var row = (XmlElement)appRes.AppendChild(res.CreateElement("Invoice"));
                                XmlUtils.SetElementValue(row, "Id", XmlUtils.GetElementValue(po, "TxnID", null));
                                // This DocType is what QueryInvoiceData later uses to route a
                                // fetch of this row to queryPurchaseOrderData.
                                XmlUtils.SetElementValue(row, "DocType", "purchase_order");
                                XmlUtils.SetElementValue(row, "DocNumber", XmlUtils.GetElementValue(po, "RefNumber", null));
                                XmlUtils.SetElementValue(row, "TotalAmt", XmlUtils.GetElementValue(po, "TotalAmount", null));
                                XmlUtils.SetElementValue(row, "TxnDate", XmlUtils.GetElementValue(po, "TxnDate", null));
                                var metaData = (XmlElement)row.AppendChild(res.CreateElement("MetaData"));
                                string s = XmlUtils.GetElementValue(po, "TimeCreated", null);
                                if (s != null)
                                    XmlUtils.SetElementValue(metaData, "CreateTime", s);
                                s = XmlUtils.GetElementValue(po, "TimeModified", null);
                                if (s != null)
                                {
                                    // ParseExact needs exactly the zzz form; a differently
                                    // formatted timestamp throws into the generic catch, so the
                                    // poll returns null without moving the mark.
                                    var dt = DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
                                    if (dt > checkDate)
                                        checkDate = dt;
                                    XmlUtils.SetElementValue(metaData, "LastUpdatedTime", s);
                                }
                                fields = XmlUtils.GetFirstElement(po, "VendorRef");
                                if (fields != null)
                                    XmlUtils.SetElementValue(row, "CustomerRef", "1").SetAttribute("name", XmlUtils.GetElementValue(fields, "FullName", ""));
                                // Only the first line goes into the summary; when its Desc is
                                // blank the item's full name stands in as the description.
                                fields = XmlUtils.GetFirstElement(po, "PurchaseOrderLineRet");
                                if (fields != null)
                                {
                                    var line = (XmlElement)row.AppendChild(res.CreateElement("Line"));
                                    XmlUtils.SetElementValue(line, "Id", XmlUtils.GetElementValue(fields, "TxnLineID", null));
                                    var s2 = XmlUtils.GetElementValue(fields, "Desc", null);
                                    if (string.IsNullOrWhiteSpace(s2))
                                    {
                                        fields = XmlUtils.GetFirstElement(fields, "ItemRef");
                                        if (fields != null)
                                            s2 = XmlUtils.GetElementValue(fields, "FullName", "");
                                    }
                                    XmlUtils.SetElementValue(line, "Description", s2);
                                }
                            }
                            // Saved only after every row is mapped, so a failure mid-loop leaves
                            // the mark unchanged and the same orders are fetched again on the next
                            // poll.
                            Context.SetLastCheckPurchaseOrdersDateTime(ServiceType.QuickBooksDesktop, checkDate);
                            return appRes;
                        }
                    }
                    // Reached only when the reply held no orders or QuickBooks reported none
                    // found; the method then returns null and the mark stays put.
                    m_Logger.Info("Data loaded");
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // A COM failure goes through processServiceUnavailable; if that does not throw,
                // the poll returns null.
                m_Logger.Warn("queryChangedPurchaseOrders() failed", ex);
                processServiceUnavailable(ex);
            }
            catch (UnavailableException ex)
            {
                processServiceUnavailable(ex);
            }
            catch (UnauthorizedException)
            {
                // Permission failures from QBDSession.Open pass up unchanged instead of being
                // logged and turned into null.
                throw;
            }
            catch (Exception ex)
            {
                m_Logger.Error("queryChangedPurchaseOrders() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Invoice counterpart of queryChangedPurchaseOrders with its own check time. It reports
        /// TotalAmt as Subtotal plus SalesTaxTotal, sets no DocType, and handles
        /// UnavailableException inline instead of through processServiceUnavailable.
        /// </summary>
        private XmlElement queryChangedInvoices(CancelToken cancelToken)
        {
            try
            {
                XmlElement rqFields = createDataRequestXml("InvoiceQueryRq");
                XmlElement range = rqFields.AppendChild(rqFields.OwnerDocument.CreateElement("ModifiedDateRangeFilter")) as XmlElement;
                DateTime checkDate = Context.GetLastCheckInvoicesDateTime(ServiceType.QuickBooksDesktop).AddSeconds(1);
                XmlUtils.SetElementValue(range, "FromModifiedDate", checkDate.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                m_Logger.Info("Check QBD invoices after " + checkDate.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                XmlUtils.SetElementValue(rqFields, "IncludeLineItems", "1");
                using (QBDSession session = new QBDSession(this.ServiceContext))
                {
                    if (!session.Open())
                        throw new UnavailableException(ServiceType.QuickBooksDesktop, false);
                    m_Logger.Info("Session opened");
                    string strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
                    XmlElement fields = parseResult(strResponse, "InvoiceQueryRs");
                    mIsConnectionAvaliable = true;
                    m_Logger.Info("Request processed");
                    if (fields != null)
                    {
                        XmlNodeList pos = fields.GetElementsByTagName("InvoiceRet");
                        if (pos.Count > 0)
                        {
                            var res = new XmlDocument();
                            var appRes = res.CreateElement("Invoices");
                            res.AppendChild(appRes);
                            for (int i = 0; i < pos.Count; i++)
                            {
                                var po = pos.Item(i) as XmlElement;
                                var row = (XmlElement)appRes.AppendChild(res.CreateElement("Invoice"));
                                XmlUtils.SetElementValue(row, "Id", XmlUtils.GetElementValue(po, "TxnID", null));
                                XmlUtils.SetElementValue(row, "DocNumber", XmlUtils.GetElementValue(po, "RefNumber", null));
                                XmlUtils.SetElementValue(row, "TxnDate", XmlUtils.GetElementValue(po, "TxnDate", null));
                                // Parsed with decimal.Parse directly, unlike getDecimalValue, so a
                                // malformed amount throws into the generic catch and the whole
                                // poll returns null with the mark unchanged. Example: Subtotal 40
                                // and SalesTaxTotal 3.20 give TotalAmt 43.20.
                                decimal subTotal = decimal.Parse(XmlUtils.GetElementValue(po, "Subtotal", "0"), CultureInfo.InvariantCulture);
                                decimal taxTotal = decimal.Parse(XmlUtils.GetElementValue(po, "SalesTaxTotal", "0"), CultureInfo.InvariantCulture);
                                XmlUtils.SetElementValue(row, "TotalAmt", (subTotal + taxTotal).ToString(CultureInfo.InvariantCulture));
                                var metaData = (XmlElement)row.AppendChild(res.CreateElement("MetaData"));
                                string s = XmlUtils.GetElementValue(po, "TimeCreated", null);
                                if (s != null)
                                    XmlUtils.SetElementValue(metaData, "CreateTime", s);
                                s = XmlUtils.GetElementValue(po, "TimeModified", null);
                                if (s != null)
                                {
                                    var dt = DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
                                    if (dt > checkDate)
                                        checkDate = dt;
                                    XmlUtils.SetElementValue(metaData, "LastUpdatedTime", s);
                                }
                                fields = XmlUtils.GetFirstElement(po, "CustomerRef");
                                if (fields != null)
                                    XmlUtils.SetElementValue(row, "CustomerRef", "1").SetAttribute("name", XmlUtils.GetElementValue(fields, "FullName", ""));
                                fields = XmlUtils.GetFirstElement(po, "InvoiceLineRet");
                                if (fields != null)
                                {
                                    var line = (XmlElement)row.AppendChild(res.CreateElement("Line"));
                                    XmlUtils.SetElementValue(line, "Id", XmlUtils.GetElementValue(fields, "TxnLineID", null));
                                    var s2 = XmlUtils.GetElementValue(fields, "Desc", null);
                                    if (string.IsNullOrWhiteSpace(s2))
                                    {
                                        fields = XmlUtils.GetFirstElement(fields, "ItemRef");
                                        if (fields != null)
                                            s2 = XmlUtils.GetElementValue(fields, "FullName", "");
                                    }
                                    XmlUtils.SetElementValue(line, "Description", s2);
                                }
                            }
                            // Stored only after all rows are mapped, as in the purchase-order
                            // poll.
                            Context.SetLastCheckInvoicesDateTime(ServiceType.QuickBooksDesktop, checkDate);
                            return appRes;
                        }
                    }
                    m_Logger.Info("Data loaded");
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                m_Logger.Warn("queryChangedInvoices() failed", ex);
                processServiceUnavailable(ex);
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                // Only the first outage after a working connection is rethrown, after recording
                // the time and clearing the flag; later outages are swallowed and the poll returns
                // null, with no five-minute re-report on this path.
                if (mIsConnectionAvaliable)
                {
                    mUnavailableTime = DateTime.Now;
                    mIsConnectionAvaliable = false;
                    throw;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("queryChangedInvoices() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Asks only for CompanyName through IncludeRetElement. Returns null when the session
        /// cannot be opened, which also marks the connection down, or when no CompanyRet comes
        /// back. COM errors go through processServiceUnavailable and otherwise return null; other
        /// errors are logged and rethrown.
        /// </summary>
        public override string QueryCompanyName()
        {
            try
            {
                string res = null;
                XmlElement rqFields = createDataRequestXml("CompanyQueryRq");
                XmlUtils.SetElementValue(rqFields, "IncludeRetElement", "CompanyName");
                using (QBDSession session = new QBDSession(this.ServiceContext))
                {
                    if (session.Open())
                    {
                        var strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
                        var fields = parseResult(strResponse, "CompanyQueryRs");

                        var nodeCompany = fields.SelectSingleNode("CompanyRet") as XmlElement;
                        if (nodeCompany != null)
                        {
                            // Availability is only marked restored once a CompanyRet actually came
                            // back.
                            mIsConnectionAvaliable = true;
                            res = XmlUtils.GetElementValue(nodeCompany, "CompanyName", "");
                        }
                    }
                    else
                        mIsConnectionAvaliable = false;
                }
                return res;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                m_Logger.Warn("QueryCompanyName() failed", ex);
                processServiceUnavailable(ex);
                return null;
            }
            catch (Exception ex)
            {
                m_Logger.Error("QueryCompanyName() failed", ex);
                throw;
            }
        }

        public override List<string> QueryCustomFieldsList()
        {
            return null;
        }

        /// <summary>
        /// The Connected flag in QBDContext stands in for an access key.
        /// </summary>
        public override bool HasAccessKey()
        {
            return ServiceContext.Connected;
        }

        public override void ClearAccessKey()
        {
            ServiceContext.Connected = false;
        }

        public override Form CreateAuthForm()
        {
            return null;
        }

        /// <summary>
        /// Subscribes first and marks the context connected only if that succeeds; a failure is
        /// logged and swallowed, leaving the previous connected state in place.
        /// </summary>
        public override void Connect()
        {
            try
            {
                m_Logger.Info("QBD Connect");
                subscribe();
                ServiceContext.Connected = true;
                m_Logger.Info("QBD Connected");
            }
            catch (Exception ex)
            {
                m_Logger.Error("Connect() failed", ex);
            }
        }

        /// <summary>
        /// The connected flag is cleared in finally, so the processor reads as disconnected even
        /// when removing the subscription fails and the error is rethrown.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                m_Logger.Info("QBD Disonnect");
                unsubscribe();
                m_Logger.Info("QBD Disonnected");
            }
            catch (Exception ex)
            {
                m_Logger.Error("Disconnect() failed", ex);
                throw;
            }
            finally
            {
                ClearAccessKey();
            }
        }

        /// <summary>
        /// Removes this app's data-event subscription, identified by AppGuid, only when
        /// checkSubscribed finds one. Subscription requests go through ProcessSubscription without
        /// a session ticket, so QBDSession.Open is not called here.
        /// </summary>
        void unsubscribe()
        {
            if (checkSubscribed())
            {
                XmlElement rqStore = createRequestXml("QBXMLSubscriptionMsgsRq");
                var deleteRq = rqStore.AppendChild(rqStore.OwnerDocument.CreateElement("SubscriptionDelRq")) as XmlElement;
                XmlUtils.SetElementValue(deleteRq, "SubscriberID", ServiceContext.AppGuid);
                XmlUtils.SetElementValue(deleteRq, "SubscriptionType", "Data");
                using (QBDSession session = new QBDSession(this.ServiceContext))
                {
                    string strResponse = session.RequestProcessor.ProcessSubscription(rqStore.OwnerDocument.OuterXml);
                    parseResult(strResponse, "SubscriptionDelRs");
                }
            }
        }

        /// <summary>
        /// Registers a data-event subscription for invoice add and modify events, asking QuickBooks
        /// to call the COM class named by EventListenerGuid under AppName. It is skipped when
        /// checkSubscribed already finds one for AppGuid, so repeated Connect or Initialize calls
        /// do not add duplicates; a non-success status makes parseResult throw.
        /// </summary>
        void subscribe()
        {
            if (!checkSubscribed())
            {
                XmlElement rqStore = createRequestXml("QBXMLSubscriptionMsgsRq");
                var subscribeRq = rqStore.AppendChild(rqStore.OwnerDocument.CreateElement("DataEventSubscriptionAddRq")) as XmlElement;
                var subscribeAdd = subscribeRq.AppendChild(rqStore.OwnerDocument.CreateElement("DataEventSubscriptionAdd")) as XmlElement;
                XmlUtils.SetElementValue(subscribeAdd, "SubscriberID", ServiceContext.AppGuid);
                var callbackInfo = subscribeAdd.AppendChild(rqStore.OwnerDocument.CreateElement("COMCallbackInfo")) as XmlElement;
                XmlUtils.SetElementValue(callbackInfo, "AppName", ServiceContext.AppName);
                XmlUtils.SetElementValue(callbackInfo, "CLSID", ServiceContext.EventListenerGuid);
                XmlUtils.SetElementValue(subscribeAdd, "DeliveryPolicy", "DeliverAlways");
                XmlUtils.SetElementValue(subscribeAdd, "TrackLostEvents", "None");
                var subscript = subscribeAdd.AppendChild(rqStore.OwnerDocument.CreateElement("TxnEventSubscription")) as XmlElement;
                XmlUtils.SetElementValue(subscript, "TxnEventType", "Invoice");
                XmlUtils.SetElementValue(subscript, "TxnEventOperation", "Add");
                XmlUtils.SetElementValue(subscript, "TxnEventOperation", "Modify");
                using (QBDSession session = new QBDSession(this.ServiceContext))
                {
                    string strResponse = session.RequestProcessor.ProcessSubscription(rqStore.OwnerDocument.OuterXml);
                    parseResult(strResponse, "DataEventSubscriptionAddRs");
                }
            }
        }


        /// <summary>
        /// Sends an ItemQueryRq for one ListID through an already open session; an error status
        /// makes parseResult throw to the caller.
        /// </summary>
        void queryItemInfo(string id, QBDSession session)
        {
            XmlElement rqFields = createDataRequestXml("ItemQueryRq");
            XmlUtils.SetElementValue(rqFields, "ListID", id);
            XmlUtils.SetElementValue(rqFields, "OwnerID", "0");
            string strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
            var fields = parseResult(strResponse, "ItemQueryRs");
        }

        /// <summary>
        /// Loads the full company record in the caller's session and maps it to a CompanyInfo
        /// element with name, phone, email, CompanyAddr and a top-level Country. Any failure,
        /// including a not-found reply that leaves fields null, is logged and returns null so the
        /// document query can continue without company data.
        /// </summary>
        XmlElement queryCompanyInfo(QBDSession session)
        {
            try
            {
                XmlElement rqFields = createDataRequestXml("CompanyQueryRq");
                string strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
                var fields = parseResult(strResponse, "CompanyQueryRs");
                var po = fields.SelectSingleNode("CompanyRet") as XmlElement;
                if (po != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                        po.OwnerDocument.Save(Context.GetLogFolder() + @"\qbd_companyInfo_in.xml");
                    var inv = new XmlDocument();
                    var inp = inv.CreateElement("CompanyInfo");
                    inv.AppendChild(inp);
                    XmlUtils.SetElementValue(inp, "CompanyName", XmlUtils.GetElementValue(po, "CompanyName", null));
                    var s = XmlUtils.GetElementValue(po, "Phone", "");
                    if (!string.IsNullOrWhiteSpace(s))
                        XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("PrimaryPhone")), "FreeFormNumber", s.Trim());
                    s = XmlUtils.GetElementValue(po, "Email", "");
                    if (!string.IsNullOrWhiteSpace(s))
                        XmlUtils.SetElementValue((XmlElement)inp.AppendChild(inv.CreateElement("Email")), "Address", s.Trim());
                    string country = null;
                    fields = XmlUtils.GetFirstElement(po, "Address");
                    if (fields != null)
                    {
                        var add = (XmlElement)inp.AppendChild(inv.CreateElement("CompanyAddr"));
                        int i = 1;
                        while (true)
                        {
                            var field = XmlUtils.GetFirstElement(fields, "Addr" + i);
                            if (field == null)
                                break;
                            if (!string.IsNullOrWhiteSpace(field.InnerText))
                            {
                                XmlUtils.SetElementValue(add, "Line" + i, field.InnerText.Trim());
                            }
                            i++;
                        }
                        XmlUtils.SetElementValue(add, "City", XmlUtils.GetElementValue(fields, "City", null));
                        XmlUtils.SetElementValue(add, "PostalCode", XmlUtils.GetElementValue(fields, "PostalCode", null));
                        XmlUtils.SetElementValue(add, "CountrySubDivisionCode", XmlUtils.GetElementValue(fields, "State", null));
                        // Country goes directly under CompanyInfo, not inside CompanyAddr, and
                        // only when it is non-blank.
                        country = XmlUtils.GetElementValue(fields, "Country", "");
                    }
                    if (!string.IsNullOrWhiteSpace(country))
                        XmlUtils.SetElementValue(inp, "Country", country);
                    if (Context.GetSaveDocumentsSrcData())
                        inv.Save(Context.GetLogFolder() + @"\qbd_companyInfo_out.xml");
                    // Returns the root of a fresh document, so callers import it before appending.
                    return inp;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("queryCompanyInfo() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Queries the entity behind a ship-to reference and, when debug capture is on, saves the
        /// reply: parsed replies as XML and replies that fail to parse as raw text in a .json file.
        /// The request text is always logged at info level.
        /// </summary>
        XmlElement queryShipToEntityInfo(string id, QBDSession session)
        {
            XmlElement rqFields = createDataRequestXml("EntityQueryRq");
            XmlUtils.SetElementValue(rqFields, "ListID", id);
            m_Logger.Info("req=[" + rqFields.OwnerDocument.OuterXml + "]");
            try
            {
                string strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
                XmlElement resXml = null;
                // The inner try keeps a parse failure or error status from skipping the raw-text
                // capture below.
                try
                {
                    resXml = parseResult(strResponse, "EntityQueryRs");
                }
                catch
                {
                    resXml = null;
                }
                if (resXml != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                        resXml.OwnerDocument.Save(Context.GetLogFolder() + @"\qbd_shipto_in.xml");
                }
                else
                {
                    if (Context.GetSaveDocumentsSrcData())
                        System.IO.File.WriteAllText(Context.GetLogFolder() + @"\qbd_shipto_in.json", strResponse);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("queryShipToEntityInfo() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Maps one customer by ListID into a Customer element: names, company, one phone, email
        /// and BillAddr. Returns null when not found; an error status throws from parseResult to
        /// the caller.
        /// </summary>
        XmlElement queryCustomerInfo(string id, QBDSession session)
        {
            XmlElement rqFields = createDataRequestXml("CustomerQueryRq");
            XmlUtils.SetElementValue(rqFields, "ListID", id);
            XmlUtils.SetElementValue(rqFields, "OwnerID", "0");
            string strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
            var fields = parseResult(strResponse, "CustomerQueryRs");
            if (fields != null)
            {
                fields = XmlUtils.GetFirstElement(fields, "CustomerRet");
                if (fields != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                        fields.OwnerDocument.Save(Context.GetLogFolder() + @"\qbd_customer_in.xml");
                    var doc = new XmlDocument();
                    var res = doc.CreateElement("Customer");
                    doc.AppendChild(res);
                    XmlUtils.SetElementValue(res, "GivenName", XmlUtils.GetElementValue(fields, "FirstName", null));
                    XmlUtils.SetElementValue(res, "FamilyName", XmlUtils.GetElementValue(fields, "LastName", null));
                    XmlUtils.SetElementValue(res, "MiddleName", XmlUtils.GetElementValue(fields, "MiddleName", null));
                    XmlUtils.SetElementValue(res, "CompanyName", XmlUtils.GetElementValue(fields, "CompanyName", null));
                    // First non-blank value wins: Phone blank and AltPhone "555 0101" gives
                    // PrimaryPhone "555 0101" even when Fax is set.
                    var s = XmlUtils.GetElementValue(fields, "Phone", "");
                    if (string.IsNullOrWhiteSpace(s))
                        s = XmlUtils.GetElementValue(fields, "AltPhone", "");
                    if (string.IsNullOrWhiteSpace(s))
                        s = XmlUtils.GetElementValue(fields, "Fax", "");
                    if (!string.IsNullOrWhiteSpace(s))
                        XmlUtils.SetElementValue((XmlElement)res.AppendChild(doc.CreateElement("PrimaryPhone")), "FreeFormNumber", s.Trim());
                    s = XmlUtils.GetElementValue(fields, "Email", "");
                    if (!string.IsNullOrWhiteSpace(s))
                        XmlUtils.SetElementValue((XmlElement)res.AppendChild(doc.CreateElement("Email")), "Address", s.Trim());
                    fields = XmlUtils.GetFirstElement(fields, "BillAddress");
                    if (fields != null)
                    {
                        var add = (XmlElement)res.AppendChild(doc.CreateElement("BillAddr"));
                        // Blank AddrN lines are skipped but numbering follows the source, and the
                        // loop ends at the first absent AddrN.
                        int i = 1;
                        while (true)
                        {
                            var field = XmlUtils.GetFirstElement(fields, "Addr" + i);
                            if (field == null)
                                break;
                            if (!string.IsNullOrWhiteSpace(field.InnerText))
                            {
                                XmlUtils.SetElementValue(add, "Line" + i, field.InnerText.Trim());
                            }
                            i++;
                        }
                        XmlUtils.SetElementValue(add, "City", XmlUtils.GetElementValue(fields, "City", null));
                        XmlUtils.SetElementValue(add, "PostalCode", XmlUtils.GetElementValue(fields, "PostalCode", null));
                        XmlUtils.SetElementValue(add, "CountrySubDivisionCode", XmlUtils.GetElementValue(fields, "State", null));
                        XmlUtils.SetElementValue(add, "Country", XmlUtils.GetElementValue(fields, "Country", null));
                    }
                    if (Context.GetSaveDocumentsSrcData())
                        doc.Save(Context.GetLogFolder() + @"\qbd_customer_out.xml");
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Same mapping as queryCustomerInfo, read from VendorQueryRq and VendorRet; the result is
        /// still a Customer element, the same shape the invoice path embeds.
        /// </summary>
        XmlElement queryVendorInfo(string id, QBDSession session)
        {
            XmlElement rqFields = createDataRequestXml("VendorQueryRq");
            XmlUtils.SetElementValue(rqFields, "ListID", id);
            XmlUtils.SetElementValue(rqFields, "OwnerID", "0");
            string strResponse = session.RequestProcessor.ProcessRequest(session.SessionTicket, rqFields.OwnerDocument.OuterXml);
            var fields = parseResult(strResponse, "VendorQueryRs");
            if (fields != null)
            {
                fields = XmlUtils.GetFirstElement(fields, "VendorRet");
                if (fields != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                        fields.OwnerDocument.Save(Context.GetLogFolder() + @"\qbd_vendor_in.xml");
                    var doc = new XmlDocument();
                    var res = doc.CreateElement("Customer");
                    doc.AppendChild(res);
                    XmlUtils.SetElementValue(res, "GivenName", XmlUtils.GetElementValue(fields, "FirstName", null));
                    XmlUtils.SetElementValue(res, "FamilyName", XmlUtils.GetElementValue(fields, "LastName", null));
                    XmlUtils.SetElementValue(res, "MiddleName", XmlUtils.GetElementValue(fields, "MiddleName", null));
                    XmlUtils.SetElementValue(res, "CompanyName", XmlUtils.GetElementValue(fields, "CompanyName", null));
                    var s = XmlUtils.GetElementValue(fields, "Phone", "");
                    if (string.IsNullOrWhiteSpace(s))
                        s = XmlUtils.GetElementValue(fields, "AltPhone", "");
                    if (string.IsNullOrWhiteSpace(s))
                        s = XmlUtils.GetElementValue(fields, "Fax", "");
                    if (!string.IsNullOrWhiteSpace(s))
                        XmlUtils.SetElementValue((XmlElement)res.AppendChild(doc.CreateElement("PrimaryPhone")), "FreeFormNumber", s.Trim());
                    s = XmlUtils.GetElementValue(fields, "Email", "");
                    if (!string.IsNullOrWhiteSpace(s))
                        XmlUtils.SetElementValue((XmlElement)res.AppendChild(doc.CreateElement("Email")), "Address", s.Trim());
                    fields = XmlUtils.GetFirstElement(fields, "BillAddress");
                    if (fields != null)
                    {
                        var add = (XmlElement)res.AppendChild(doc.CreateElement("BillAddr"));
                        int i = 1;
                        while (true)
                        {
                            var field = XmlUtils.GetFirstElement(fields, "Addr" + i);
                            if (field == null)
                                break;
                            if (!string.IsNullOrWhiteSpace(field.InnerText))
                            {
                                XmlUtils.SetElementValue(add, "Line" + i, field.InnerText.Trim());
                            }
                            i++;
                        }
                        XmlUtils.SetElementValue(add, "City", XmlUtils.GetElementValue(fields, "City", null));
                        XmlUtils.SetElementValue(add, "PostalCode", XmlUtils.GetElementValue(fields, "PostalCode", null));
                        XmlUtils.SetElementValue(add, "CountrySubDivisionCode", XmlUtils.GetElementValue(fields, "State", null));
                        XmlUtils.SetElementValue(add, "Country", XmlUtils.GetElementValue(fields, "Country", null));
                    }
                    if (Context.GetSaveDocumentsSrcData())
                        doc.Save(Context.GetLogFolder() + @"\qbd_vendor_out.xml");
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when QuickBooks lists a data-event subscription for AppGuid. Any failure
        /// counts as not subscribed, including a not-found status, where parseResult returns null
        /// and the dereference below throws into the catch.
        /// </summary>
        bool checkSubscribed()
        {
            XmlElement rqStore = createRequestXml("QBXMLSubscriptionMsgsRq");
            var subscribeRq = rqStore.AppendChild(rqStore.OwnerDocument.CreateElement("DataEventSubscriptionQueryRq")) as XmlElement;
            XmlUtils.SetElementValue(subscribeRq, "SubscriberID", ServiceContext.AppGuid);
            using (QBDSession session = new QBDSession(this.ServiceContext))
            {
                try
                {
                    string strResponse = session.RequestProcessor.ProcessSubscription(rqStore.OwnerDocument.OuterXml);
                    var fields = parseResult(strResponse, "DataEventSubscriptionQueryRs");
                    return fields.SelectSingleNode("DataEventSubscriptionRet") != null;
                }
                catch (Exception ex)
                {
                    m_Logger.Error("checkSubscribed() failed", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a new qbXML document: XML declaration, a qbxml processing instruction for version
        /// 5.0, a QBXML root, and a child named rootName, which is returned. Callers send the owner
        /// document's OuterXml, so anything added to the returned element is sent with it.
        /// </summary>
        XmlElement createRequestXml(string rootName)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"5.0\""));
            return doc.AppendChild(doc.CreateElement("QBXML")).AppendChild(doc.CreateElement(rootName)) as XmlElement;
        }

        /// <summary>
        /// Nests a message request inside QBXMLMsgsRq with onError set to stopOnError, giving
        /// QBXML/QBXMLMsgsRq/rootName, and returns the innermost element for the caller to fill.
        /// </summary>
        XmlElement createDataRequestXml(string rootName)
        {
            var res = createRequestXml("QBXMLMsgsRq");
            res.SetAttribute("onError", "stopOnError");
            return res.AppendChild(res.OwnerDocument.CreateElement(rootName)) as XmlElement;
        }

        /// <summary>
        /// Loads the reply and expects exactly one element named resultElementName. statusCode 0
        /// returns that element, 1 is logged as not found and returns null, and any other code is
        /// logged and thrown with its severity and message. Zero or several matching elements throw
        /// as a bad response, so callers must handle both null and exceptions.
        /// </summary>
        XmlElement parseResult(string strResponse, string resultElementName)
        {
            var doc = new XmlDocument();
            doc.LoadXml(strResponse);
            XmlNodeList resultNodeList = doc.GetElementsByTagName(resultElementName);
            if (resultNodeList.Count == 1)
            {
                XmlAttributeCollection resAttributes = resultNodeList.Item(0).Attributes;
                string statusCode = resAttributes.GetNamedItem("statusCode").Value;
                if (statusCode != "0")
                {
                    if (statusCode == "1")
                    {
                        m_Logger.Warn("QBD Data Not Found - " + resultElementName);
                        return null;
                    }
                    else
                    {
                        m_Logger.Error("parseResult [" + resultElementName + "] error Code - {" + resAttributes.GetNamedItem("statusCode").Value + "} Severity - {" + resAttributes.GetNamedItem("statusSeverity").Value + "} Error Message - {" + resAttributes.GetNamedItem("statusMessage").Value + "}");
                        throw new Exception("parseResult [" + resultElementName + "] error Code - {" + resAttributes.GetNamedItem("statusCode").Value + "} Severity - {" + resAttributes.GetNamedItem("statusSeverity").Value + "} Error Message - {" + resAttributes.GetNamedItem("statusMessage").Value + "}");
                    }
                }
                return resultNodeList.Item(0) as XmlElement;
            }
            else
            {
                throw new Exception("parseResult [" + resultElementName + "] Bad response");
            }
        }


        /// <summary>
        /// Owns one COM request-processor connection to the local QuickBooks and, after Open, one
        /// session ticket. The constructor already opens the connection, so every instance must be
        /// disposed, normally through using, to end the session and close the connection.
        /// </summary>
        class QBDSession : IDisposable
        {
            const uint CannnotStartQB = 0x80040408;
            const uint NoQBPermission = 0x8004041A;
            public QBDSession(QBDContext context)
            {
                RequestProcessor = new QBXMLRP2Lib.RequestProcessor2();
                // localQBD targets the QuickBooks installation on this machine; the app id and
                // name come from QBDContext.
                RequestProcessor.OpenConnection2(context.AppId, context.AppName, QBXMLRP2Lib.QBXMLRPConnectionType.localQBD);
                SessionTicket = null;
            }

            /// <summary>
            /// Begins a session on whatever company file QuickBooks has open, using
            /// qbFileOpenDoNotCare. Returns false only for CannnotStartQB, turns NoQBPermission
            /// into UnauthorizedException, and rethrows every other COM error.
            /// </summary>
            public bool Open()
            {
                try
                {
                    SessionTicket = RequestProcessor.BeginSession(null, QBXMLRP2Lib.QBFileMode.qbFileOpenDoNotCare);
                    return true;
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    // ErrorCode is a signed int; the uint cast lets it be compared with the
                    // unsigned constants.
                    uint num = (uint)ex.ErrorCode;
                    if (num != CannnotStartQB)
                    {
                        if (num == NoQBPermission)
                        {
                            throw new UnauthorizedException(Commons.ServiceType.QuickBooksDesktop);
                        }
                        throw;
                    }
                    // A null ticket makes Close skip EndSession for this failed attempt.
                    SessionTicket = null;
                    return false;
                }
            }

            /// <summary>
            /// Ends the session only if Open set a ticket, then clears it so a second Close does
            /// nothing.
            /// </summary>
            public void Close()
            {
                if (SessionTicket != null)
                {
                    RequestProcessor.EndSession(SessionTicket);
                    SessionTicket = null;
                }
            }

            /// <summary>
            /// Ends any open session first, then closes the connection opened in the constructor.
            /// </summary>
            public void Dispose()
            {
                Close();
                if (RequestProcessor != null)
                    RequestProcessor.CloseConnection();
            }

            public QBXMLRP2Lib.RequestProcessor2 RequestProcessor { get; private set; }
            public string SessionTicket { get; private set; }
        }
    }
}
