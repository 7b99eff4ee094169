/*
 * Translates invoice data from a FreshBooks account into an internal XML shape built from elements
 * such as Invoice, Line, MetaData, Customer and CompanyInfo, and keeps the account's invoice
 * callbacks (webhooks) registered. Connection uses the OAuth 1.0 PLAINTEXT flow: GetAuthorizeUrl
 * requests a token, and Connect exchanges the token and verifier for an access token and secret.
 * The access token, secret and three hook ids live on ServiceContext and are read by every API
 * call. Every API call posts an XML request to the shop's xml-in endpoint and goes through
 * getXmlResult for retries and error mapping. Unauthorized and unavailable errors are rethrown to
 * the caller, while most other failures are logged and turned into null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Commons;
using FenraNex.Services;

namespace FenraNex.FreshBooks {
    /// <summary>
    /// Each public query builds a fresh XmlDocument, so returned elements belong to new documents
    /// and not to the HTTP responses they were read from.
    /// </summary>
    public class FBInvoicesProcessor : ServiceProcessor {
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(FBInvoicesProcessor));

        /// <summary>
        /// The base context is wrapped in an FBContext that holds the FreshBooks credentials and
        /// hook ids, and the logout subscription keeps those credentials from outliving the user's
        /// session.
        /// </summary>
        public FBInvoicesProcessor(ServiceContext context) : base(ServiceType.FreshBooks, context) 
        {
            ServiceContext = new FBContext(context);
            Context.LoggedOut +=
                delegate
                {
                    // After logout HasAccessKey returns false, so Initialize and CreateAuthForm
                    // treat the account as not connected.
                    ClearAccessKey();
                };
        }

        #region Public implementation of InvoicesServices
        /// <summary>
        /// Holds shop name, API secret, access token and secret, redirect and hook URLs, and the
        /// three invoice callback ids; baseApiUrl and buildAuthHeader read it on every request.
        /// </summary>
        public FBContext ServiceContext { get; private set; }

        /// <summary>
        /// Checks a stored connection at startup: with no access key nothing happens, otherwise the
        /// registered callbacks are listed and compared with the URL this client expects.
        /// </summary>
        public override void Initialize()
        {
            try 
            {
                if (HasAccessKey())
                {
                    // A key without a logged-in user is dropped silently instead of being
                    // validated against the API.
                    if (!Context.IsLoggedIn())
                    {
                        m_Logger.Warn("Not logged in. Clear access key");
                        ClearAccessKey();
                        return;
                    }

                    // Set when the hook list cannot be read or any existing invoice hook is
                    // unverified or points elsewhere; a missing hook does not set it.
                    bool clearkey = false;
                    try
                    {
                        // A null result means the list could not be read, and that is treated like
                        // a stale connection.
                        var hooks = queryWebHooks();
                        
                        if (hooks == null)
                            clearkey = true;
                        else
                        {
                            // A matching, verified hook has its id stored so Disconnect can delete
                            // it later; each of the three topics is checked the same way.
                            if (hooks.ContainsKey("invoice.create"))
                            {
                                if (hooks["invoice.create"].Verified &&
                                    (hooks["invoice.create"].Url == createWebHookUrl("invoice.create")))
                                    ServiceContext.CreateWebHookId = hooks["invoice.create"].Id;
                                else
                                {
                                    m_Logger.Warn("Invalid or non-verified existing create hook: existing:" +
                                    hooks["invoice.create"].Url + " required:" + createWebHookUrl("invoice.create") +
                                    " Verified=" + hooks["invoice.create"].Verified);
                                    // One bad hook is enough to force reconnection; the remaining
                                    // topics are still checked and logged.
                                    clearkey = true;
                                }
                            }

                            if (hooks.ContainsKey("invoice.update"))
                            {
                                if (hooks["invoice.update"].Verified &&
                                    (hooks["invoice.update"].Url == createWebHookUrl("invoice.update")))
                                    ServiceContext.UpdatedWebHookId = hooks["invoice.update"].Id;
                                else
                                {
                                    m_Logger.Warn("Invalid or non-verified existing update hook: existing:" +
                                    hooks["invoice.update"].Url + " required:" + createWebHookUrl("invoice.update") +
                                    " Verified=" + hooks["invoice.update"].Verified);
                                    clearkey = true;
                                }
                            }

                            if (hooks.ContainsKey("invoice.delete"))
                            {
                                if (hooks["invoice.delete"].Verified &&
                                    (hooks["invoice.delete"].Url == createWebHookUrl("invoice.delete")))
                                    ServiceContext.DeleteWebHookId = hooks["invoice.delete"].Id;
                                else
                                {
                                    m_Logger.Warn("Invalid or non-verified existing delete hook: existing:" +
                                    hooks["invoice.delete"].Url + " required:" + createWebHookUrl("invoice.delete") +
                                    " Verified=" + hooks["invoice.delete"].Verified);
                                    clearkey = true;
                                }
                            }
                        }
                    }
                    catch (UnauthorizedException)
                    {
                        // A 401 while listing hooks is folded into the same path so the key is
                        // cleared before the exception leaves.
                        clearkey = true;
                    }
                    // Clearing before throwing means the next HasAccessKey call returns false and
                    // the caller can start a new authorization.
                    if (clearkey)
                    {
                        ClearAccessKey();
                        throw new UnauthorizedException(ServiceType.FreshBooks);
                    }
                }
            }
            catch (UnauthorizedException)
            {
                // UnauthorizedException must reach the caller; the general catch below would
                // otherwise log and swallow it.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a network error after retries, leaves the key in
                // place and only logs.
                m_Logger.Error("Initialize() failed.", ex);
            }
        }

        /// <summary>
        /// Fetches one invoice with invoice.get and maps it to an Invoice document with customer,
        /// address, line, discount, tax, subtotal and company sections; returns null when the API
        /// gives no usable response.
        /// </summary>
        public override XmlDocument QueryInvoiceData(Invoice inv, CancelToken cancelToken)
        {
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("query invoice data url: " + url);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"invoice.get\">");
                // OwnId is the FreshBooks invoice id; it is formatted invariantly and escaped so
                // it is valid element text.
                reqb.Append("<invoice_id>" + SecurityElement.Escape(Convert.ToString(inv.OwnId, CultureInfo.InvariantCulture)) + "</invoice_id>");
                reqb.Append("</request>");
                // The body is encoded as ASCII, so any non-ASCII characters in the escaped values
                // cannot be sent intact.
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }
                // Null here covers a non-200 status, a non-ok API status or a protocol error;
                // deleted invoices arrive as ObjectDeletedException instead.
                var invoiceElem = getXmlResult(request);
                if (invoiceElem != null)
                {
                    // With source saving on, the raw response is written to the log folder,
                    // overwriting the previous file of the same name.
                    if (Context.GetSaveDocumentsSrcData())
                        invoiceElem.OwnerDocument.Save(Context.GetLogFolder() + @"\fb_invoice_in.xml");
                    // The response root wraps a single invoice element, and all fields below are
                    // read from it.
                    var invoice = XmlUtils.GetFirstElement(invoiceElem, "invoice");
                    var inDoc = new XmlDocument();
                    var xmlInv = inDoc.CreateElement("Invoice");
                    inDoc.AppendChild(xmlInv);
                    // Id and DocNumber are copied as returned, while getElementValue fields are
                    // trimmed and omitted when blank.
                    XmlUtils.SetElementValue(xmlInv, "Id", XmlUtils.GetElementValue(invoice, "invoice_id", null));
                    XmlUtils.SetElementValue(xmlInv, "DocNumber", XmlUtils.GetElementValue(invoice, "number", null));
                    XmlUtils.SetElementValue(xmlInv, "PONumber", getElementValue(invoice, "po_number"));
                    XmlUtils.SetElementValue(xmlInv, "CustomerMemo", getElementValue(invoice, "notes"));
                    // Only the part before the first space is kept as TxnDate; a value without a
                    // space produces no TxnDate at all.
                    string dateTime = XmlUtils.GetElementValue(invoice, "date", null);
                    if (!string.IsNullOrEmpty(dateTime))
                    {
                        int sep = dateTime.IndexOf(' ');
                        if (sep != -1)
                            XmlUtils.SetElementValue(xmlInv, "TxnDate", dateTime.Substring(0, sep));
                    }

                    // MetaData
                    var meta = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("MetaData"));
                    // Timestamps are rewritten to ISO form by replacing the space with T and
                    // appending a -00:00 offset; a missing value produces no element.
                    dateTime = XmlUtils.GetElementValue(invoice, "created_at", null);
                    if (dateTime != null)
                        XmlUtils.SetElementValue(meta, "CreateTime", dateTime.Replace(' ', 'T') + "-00:00");
                    dateTime = XmlUtils.GetElementValue(invoice, "updated", null);
                    if (dateTime != null)
                        XmlUtils.SetElementValue(meta, "LastUpdatedTime", dateTime.Replace(' ', 'T') + "-00:00");

                    // TotalAmt and Balance are passed through as the strings FreshBooks returns,
                    // without parsing or reformatting.
                    XmlUtils.SetElementValue(xmlInv, "TotalAmt", XmlUtils.GetElementValue(invoice, "amount", null));
                    XmlUtils.SetElementValue(xmlInv, "Balance", XmlUtils.GetElementValue(invoice, "amount_outstanding", null));
                    // The terms text becomes Term/Name only when non-blank.
                    string term = getElementValue(invoice, "terms");
                    if (term != null) {
                        var termElem = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("Term"));
                        XmlUtils.SetElementValue(termElem, "Name", term.Trim());
                    }
                    // The customer name is the organization, or else first and last name joined by
                    // one space; for example first "Ann" and empty last gives "Ann", and both
                    // empty gives "" and no CustomerRef.
                    string company = XmlUtils.GetElementValue(invoice, "organization", null);
                    if (company == null)
                    {
                        company = XmlUtils.GetElementValue(invoice, "first_name", "").Trim();
                        var lastName = XmlUtils.GetElementValue(invoice, "last_name", "").Trim();
                        if (company == "")
                            company = lastName;
                        else if (lastName != "")
                            company += " " + lastName;
                    }
                    if (!string.IsNullOrEmpty(company))
                    {
                        // CustomerRef always gets the placeholder value "1"; the readable name is
                        // carried in the name attribute.
                        XmlUtils.SetElementValue(xmlInv, "CustomerRef", "1").SetAttribute("name", company);
                        string clientId = XmlUtils.GetElementValue(invoice, "client_id", "");
                        if (!string.IsNullOrWhiteSpace(clientId))
                        {
                            // Each invoice with a client triggers a separate client.get call; a
                            // null result just leaves out the email and customer sections.
                            var customerData = queryCustomerInfo(clientId.Trim());
                            if (customerData != null)
                            {
                                // The email is taken from the converted Customer element, not from
                                // the invoice, and is copied into both BillEmail and ShipEmail.
                                var email = XmlUtils.GetFirstElement(customerData, "Email");
                                string emailValue = email != null ? getElementValue(email, "Address") : null;
                                if (emailValue != null)
                                {
                                    XmlUtils.SetElementValue((XmlElement)xmlInv.AppendChild(inDoc.CreateElement("BillEmail")), "Address", emailValue.Trim());
                                    XmlUtils.SetElementValue((XmlElement)xmlInv.AppendChild(inDoc.CreateElement("ShipEmail")), "Address", emailValue.Trim());
                                }
                                // The whole Customer element is imported because it belongs to
                                // another XmlDocument and cannot be appended directly.
                                xmlInv.AppendChild(inDoc.ImportNode(customerData, true));
                            }
                        }
                    }

                    // BillAddr / ShipAddr
                    var billAddr = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("BillAddr"));
                    // BillAddr and ShipAddr both come from the invoice's primary address fields,
                    // so they always hold the same values.
                    XmlUtils.SetElementValue(billAddr, "Line1", getElementValue(invoice, "p_street1"));
                    XmlUtils.SetElementValue(billAddr, "Line2", getElementValue(invoice, "p_street2"));
                    XmlUtils.SetElementValue(billAddr, "City", getElementValue(invoice, "p_city"));
                    XmlUtils.SetElementValue(billAddr, "Country", getElementValue(invoice, "p_country"));
                    XmlUtils.SetElementValue(billAddr, "CountrySubDivisionCode", getElementValue(invoice, "p_state"));
                    XmlUtils.SetElementValue(billAddr, "PostalCode", getElementValue(invoice, "p_code"));

                    var shipAddr = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("ShipAddr"));
                    XmlUtils.SetElementValue(shipAddr, "Line1", getElementValue(invoice, "p_street1"));
                    XmlUtils.SetElementValue(shipAddr, "Line2", getElementValue(invoice, "p_street2"));
                    XmlUtils.SetElementValue(shipAddr, "City", getElementValue(invoice, "p_city"));
                    XmlUtils.SetElementValue(shipAddr, "Country", getElementValue(invoice, "p_country"));
                    XmlUtils.SetElementValue(shipAddr, "CountrySubDivisionCode", getElementValue(invoice, "p_state"));
                    XmlUtils.SetElementValue(shipAddr, "PostalCode", getElementValue(invoice, "p_code"));

                    // Reused for each output Line element: item lines, then the discount line,
                    // then the subtotal line.
                    XmlElement lineItem = null;

                    // Only the first non-zero tax1_percent seen on any line is kept, so mixed tax
                    // rates on one invoice are not represented.
                    decimal taxAmt = 0M; //Subtotal tax value
                    decimal taxPct = 0M; // Subtotal tax percent

                    // subTotal sums every emitted line's amount; discAmtBase sums only the amounts
                    // of lines with a non-zero tax1_percent and is the base for tax.
                    decimal subTotal = 0M; //Subtotal line value
                    decimal discAmtBase = 0M; // Discount amount base
                    var lines = XmlUtils.GetFirstElement(invoice, "lines");
                    if (lines != null)
                    {
                        var lineItems = lines.GetElementsByTagName("line");
                        for (int i = 0; i < lineItems.Count; ++i)
                        {
                            var lineItem1 = (XmlElement)lineItems[i];
                            string itemName = getElementValue(lineItem1, "name");
                            string itemDesc = getElementValue(lineItem1, "description");
                            // Each flag means the named field is missing or blank on this line and
                            // suppresses the matching output field: amount for Amount, quantity
                            // for Qty, unit_cost for UnitPrice.
                            bool isTotalLine = string.IsNullOrWhiteSpace(XmlUtils.GetElementValue(lineItem1, "amount", null));
                            bool isBlankLine = string.IsNullOrWhiteSpace(XmlUtils.GetElementValue(lineItem1, "quantity", null));
                            bool isDiscountLine = string.IsNullOrWhiteSpace(XmlUtils.GetElementValue(lineItem1, "unit_cost", null));
                            // Missing values fall back to "0" so the decimal sums below still
                            // work; parsing is invariant, so a comma decimal separator would throw
                            // and end in the general catch.
                            decimal itemAmount = decimal.Parse(XmlUtils.GetElementValue(lineItem1, "amount", "0"), CultureInfo.InvariantCulture);
                            decimal itemQty = decimal.Parse(XmlUtils.GetElementValue(lineItem1, "quantity", "0"), CultureInfo.InvariantCulture);
                            decimal itemPrice = decimal.Parse(XmlUtils.GetElementValue(lineItem1, "unit_cost", "0"), CultureInfo.InvariantCulture);
                            // A line with no name, no description and all three numbers zero is
                            // skipped entirely and adds nothing to the totals.
                            if (itemName != null || itemDesc != null || !(itemAmount == 0) || !(itemQty == 0) || !(itemPrice == 0))
                            {
                                lineItem = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("Line"));
                                XmlUtils.SetElementValue(lineItem, "Id", XmlUtils.GetElementValue(lineItem1, "line_id", null));
                                XmlUtils.SetElementValue(lineItem, "Description", itemDesc);
                                subTotal += itemAmount;
                                // Amounts are written with two decimals and a trailing ".00"
                                // removed, so 12.50 becomes "12.50" and 12.00 becomes "12".
                                if (!isTotalLine)
                                    XmlUtils.SetElementValue(lineItem, "Amount", itemAmount.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                                // Every item line is typed SalesItemLineDetail even when quantity
                                // or unit cost is blank.
                                XmlUtils.SetElementValue(lineItem, "DetailType", "SalesItemLineDetail");
                                var saleItemLineDetail = (XmlElement)lineItem.AppendChild(inDoc.CreateElement("SalesItemLineDetail"));
                                if (!isBlankLine)
                                    XmlUtils.SetElementValue(saleItemLineDetail, "Qty", itemQty.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                                if (!isDiscountLine)
                                    XmlUtils.SetElementValue(saleItemLineDetail, "UnitPrice", itemPrice.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                                // ItemRef, like CustomerRef, uses the placeholder "1" with the
                                // item name in the attribute.
                                if (itemName != null)
                                    XmlUtils.SetElementValue(saleItemLineDetail, "ItemRef", "1").SetAttribute("name", itemName);

                                var taxPctStr = getElementValue(lineItem1, "tax1_percent");
                                if (taxPctStr != null) {
                                    decimal taxPctVal = decimal.Parse(taxPctStr, CultureInfo.InvariantCulture);
                                    if (taxPctVal != 0) {
                                        // A line counts toward the taxable base only when its
                                        // percent parses to non-zero; the first such percent
                                        // becomes the invoice-wide rate.
                                        discAmtBase += itemAmount;
                                        if (taxPct == 0)
                                            taxPct = taxPctVal;
                                    }
                                }
                            }
                        }
                    }

                    // discount line
                    decimal discountAmt = 0;
                    decimal discountPct = 0; // Discount percent

                    // The invoice-level discount is a percentage of the whole subtotal; zero or
                    // missing adds no discount line.
                    var discountStr = getElementValue(invoice, "discount");
                    if (discountStr != null) {
                        discountPct = decimal.Parse(discountStr, CultureInfo.InvariantCulture);
                        if (discountPct != 0) {
                            // Example: subtotal 150 and discount 20 gives discountAmt 150 * 20 /
                            // 100 = 30, written as Amount "30" with DiscountPercent "20".
                            discountAmt = subTotal * discountPct / 100;
                            lineItem = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("Line"));
                            XmlUtils.SetElementValue(lineItem, "Amount", discountAmt.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                            XmlUtils.SetElementValue(lineItem, "DetailType", "DiscountLineDetail");
                            // lines is reused here as a scratch variable for the
                            // DiscountLineDetail element; the original lines element is no longer
                            // needed.
                            lines = (XmlElement)lineItem.AppendChild(inDoc.CreateElement("DiscountLineDetail"));
                            XmlUtils.SetElementValue(lines, "PercentBased", "true");
                            XmlUtils.SetElementValue(lines, "DiscountPercent", discountPct.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                        }
                    }

                    // tax line
                    if (taxPct != 0)
                        taxAmt = (discAmtBase - discAmtBase * discountPct / 100) * taxPct / 100;
                    // taxAmt is the taxable base reduced by the discount percent, times the tax
                    // rate; example: taxable 100 of a 150 subtotal, discount 20 and rate 10 gives
                    // (100 - 20) * 10 / 100 = 8.
                    if (taxAmt != 0) {
                        // TxnTaxDetail is written only when the computed tax is non-zero, with one
                        // TaxLine carrying the single rate found above.
                        lines = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("TxnTaxDetail"));
                        XmlUtils.SetElementValue(lines, "TotalTax", taxAmt.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                        lines = (XmlElement)lines.AppendChild(inDoc.CreateElement("TaxLine"));
                        lines = (XmlElement)lines.AppendChild(inDoc.CreateElement("TaxLineDetail"));
                        XmlUtils.SetElementValue(lines, "PercentBased", "true");
                        XmlUtils.SetElementValue(lines, "TaxPercent", taxPct.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                    }
                    // subtotal line
                    lineItem = (XmlElement)xmlInv.AppendChild(inDoc.CreateElement("Line"));
                    // The subtotal line is always appended, even when no item lines were emitted,
                    // in which case its Amount is "0".
                    XmlUtils.SetElementValue(lineItem, "Amount", subTotal.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                    XmlUtils.SetElementValue(lineItem, "DetailType", "SubTotalLineDetail");

                    // Company details come from a separate system.current call on every invoice
                    // query; null simply leaves them out.
                    var companyInfo = queryCompanyInfo();
                    if (companyInfo != null)
                        xmlInv.AppendChild(inDoc.ImportNode(companyInfo, true));

                    // With source saving on, the converted document is written next to the raw
                    // response for comparison.
                    if (Context.GetSaveDocumentsSrcData())
                        inDoc.Save(Context.GetLogFolder() + @"\fb_invoice_out.xml");

                    return inDoc;
                }
                //else
                m_Logger.Warn("No response");
            }
            catch (ObjectDeletedException ode)
            {
                // getXmlResult raises this exception with no object details, so the invoice id and
                // type are filled in here before it is rethrown.
                m_Logger.Warn("Invoice " + inv.Id + " is deleted");
                ode.ObjectId = inv.Id;
                ode.ObjectType = inv.DocType;
                throw ode;
            }
            catch (UnauthorizedException)
            {
                // Authorization and availability errors pass through unchanged so callers can
                // react to them.
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Unlike the other queries, this method logs and rethrows other errors instead of
                // returning null.
                m_Logger.Error("QueryChangedInvoices() failed.", ex);
                throw;
            }
            // Reached only when getXmlResult returned null, after the warning above.
            return null;
        }

        /// <summary>
        /// Returns Invoices element or null if error occured
        /// </summary>
        /// <returns></returns>
        public override XmlElement QueryChangedInvoices(CancelToken cancelToken)
        {
            // Lists invoices changed since the stored check time with invoice.list and returns a
            // summary Invoices element, advancing the stored time to the newest update seen.
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("query changed invoices url: " + url);
                // One second is added so an invoice updated exactly at the stored time is not
                // returned again.
                var lastDT = Context.GetLastCheckInvoicesDateTime(ServiceType.FreshBooks).AddSeconds(1);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"invoice.list\">");
                // The stored time is formatted without a zone, in the same layout that is parsed
                // from the updated field below.
                reqb.Append("<updated_from>" + lastDT.ToString("yyyy-MM-dd HH:mm:ss") + "</updated_from>");
                // Only one request is made, so at most 100 active invoices are returned per call.
                reqb.Append("<per_page>100</per_page>");
                reqb.Append("<folder>active</folder>");
                reqb.Append("</request>");
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }
                
                // Null from getXmlResult makes the method return null and leaves the stored check
                // time unchanged.
                var invoicesElem = getXmlResult(request);
                if (invoicesElem != null)
                {
                    var outDoc = new XmlDocument();
                    var outInvoices = outDoc.CreateElement("Invoices");
                    outDoc.AppendChild(outInvoices);
                    var invoices = invoicesElem.GetElementsByTagName("invoice");
                    // _i numbers the saved files, so each non-empty poll writes a new in/out pair
                    // instead of overwriting.
                    if (Context.GetSaveDocumentsSrcData() && invoices.Count > 0)
                        invoicesElem.OwnerDocument.Save(Context.GetLogFolder() + @"\fb_invoices_in" + _i + ".xml");

                    // Each invoice
                    for (int i = 0; i < invoices.Count; ++i)
                    {
                        // Each summary holds only Id, DocNumber, TotalAmt, TxnDate, MetaData,
                        // CustomerRef and the first line, enough for callers to pick invoices for
                        // QueryInvoiceData.
                        var invoice = (XmlElement)invoices[i];
                        var outInvoice = (XmlElement)outInvoices.AppendChild(outDoc.CreateElement("Invoice"));
                        XmlUtils.SetElementValue(outInvoice, "Id", XmlUtils.GetElementValue(invoice, "invoice_id", null));
                        XmlUtils.SetElementValue(outInvoice, "DocNumber", XmlUtils.GetElementValue(invoice, "number", null));
                        XmlUtils.SetElementValue(outInvoice, "TotalAmt", XmlUtils.GetElementValue(invoice, "amount", null));
                        string dateTime = XmlUtils.GetElementValue(invoice, "date", null);
                        if (!string.IsNullOrEmpty(dateTime))
                        {
                            int sep = dateTime.IndexOf(' ');
                            if (sep != -1)
                                XmlUtils.SetElementValue(outInvoice, "TxnDate", dateTime.Substring(0, sep));
                        }

                        // MetaData
                        var meta = (XmlElement)outInvoice.AppendChild(outDoc.CreateElement("MetaData"));
                        dateTime = XmlUtils.GetElementValue(invoice, "created_at", null);
                        if (dateTime != null)
                            XmlUtils.SetElementValue(meta, "CreateTime", dateTime.Replace(' ', 'T') + "-00:00");
                        dateTime = XmlUtils.GetElementValue(invoice, "updated", null);
                        if (dateTime != null) {
                            // The updated value must match the exact layout or ParseExact throws,
                            // and the whole call then returns null through the general catch.
                            var date = DateTime.ParseExact(dateTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                            // lastDT only grows, so the stored time ends at the newest updated
                            // value seen, or stays at the stored time plus one second when nothing
                            // newer came back.
                            if (date > lastDT)
                                lastDT = date;
                            XmlUtils.SetElementValue(meta, "LastUpdatedTime", dateTime.Replace(' ', 'T') + "-00:00");    
                        }

                        // CostomerRef
                        string company = XmlUtils.GetElementValue(invoice, "organization", null);
                        // Same name rule as in QueryInvoiceData: organization, else first and last
                        // name joined by a space.
                        if (company == null)
                        {
                            company = XmlUtils.GetElementValue(invoice, "first_name", "").Trim();
                            var lastName = XmlUtils.GetElementValue(invoice, "last_name", "").Trim();
                            if (company == "")
                                company = lastName;
                            else if (lastName != "")
                                company += " " + lastName;
                        }
                        if (!string.IsNullOrEmpty(company))
                            XmlUtils.SetElementValue(outInvoice, "CustomerRef", "1").SetAttribute("name", company);

                        // Only the first line element of each invoice is used; its description, or
                        // its name when the description is missing, becomes the Line Description.
                        var line = XmlUtils.GetFirstElement(invoice, "line");
                        if (line != null) {
                            var outLine = (XmlElement)outInvoice.AppendChild(outDoc.CreateElement("Line"));
                            string notes = XmlUtils.GetElementValue(line, "description", null);
                            if (notes == null)
                                notes = XmlUtils.GetElementValue(line, "name", null);
                            XmlUtils.SetElementValue(outLine, "Description", notes);
                            XmlUtils.SetElementValue(outLine, "Id", XmlUtils.GetElementValue(line, "line_id", null));
                        }
                    }

                    // The time is saved before the documents are written, so a failure while
                    // saving the log files still leaves the new check time stored.
                    Context.SetLastCheckInvoicesDateTime(ServiceType.FreshBooks, lastDT);

                    // The counter advances only when files were actually written.
                    if (Context.GetSaveDocumentsSrcData() && invoices.Count > 0) {
                        outDoc.Save(Context.GetLogFolder() + @"\fb_invoices_out" + _i + ".xml");
                        _i++;
                    }

                    // The returned element belongs to outDoc; its OwnerDocument is the whole
                    // summary document.
                    return outInvoices;
                }
                //else
                return null;
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are logged, and null is returned with the stored check time
                // unchanged, unless the failure came after it was saved.
                m_Logger.Error("QueryChangedInvoices() failed.", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the CompanyName from queryCompanyInfo, "" when that element is missing, or null
        /// when the company query fails.
        /// </summary>
        public override string QueryCompanyName()
        {
            try
            {
                var compInfo = queryCompanyInfo();
                if (compInfo != null)
                    return XmlUtils.GetElementValue(compInfo, "CompanyName", "");
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                m_Logger.Error("QueryCompanyName() failed.", ex);
            }
            return null;
        }

        /// <summary>
        /// This service reports no custom fields list; callers get null rather than an empty list.
        /// </summary>
        public override List<string> QueryCustomFieldsList()
        {
            return null;
        }
        #endregion Public implementation of InvoicesServices

        #region Other public methods
        /// <summary>
        /// Both token and secret must be non-empty, since buildAuthHeader uses both in every API
        /// request.
        /// </summary>
        public override bool HasAccessKey()
        {
            return !string.IsNullOrEmpty(ServiceContext.AccessToken) && !string.IsNullOrEmpty(ServiceContext.AccessSecret);
        }

        /// <summary>
        /// Clears only the credentials; the stored hook ids are left as they are.
        /// </summary>
        public override void ClearAccessKey()
        {
            ServiceContext.AccessToken = null;
            ServiceContext.AccessSecret = null;
        }
        /// <summary>
        /// The auth form is offered only to a logged-in user; otherwise a warning box is shown and
        /// null returned, so callers must handle null.
        /// </summary>
        public override Form CreateAuthForm()
        {
            if (Context.IsLoggedIn())
                return new FBAuthForm(this);
            //else
            m_Logger.Warn("Not logged in! Stop form creation");
            MessageBox.Show("Please log in to ZenvoRio Cloud Printer Service !", "ZenvoRio: FreshBooks Connect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return null;
        }

        /// <summary>
        /// First OAuth step: requests a temporary token and returns the browser URL where the user
        /// approves access, or null on any failure.
        /// </summary>
        public string GetAuthorizeUrl()
        {
            try
            {
                var shopName = ServiceContext.UserShop;
                // The shop name is used as the subdomain and as the OAuth consumer key, so it must
                // be set before this call.
                var url = "https://" + shopName + ".freshbooks.com/oauth/oauth_request.php";
                m_Logger.Info("Get authorize url: " + url);

                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                var data = HttpUtility.ParseQueryString(string.Empty);
                data["oauth_version"] = "1.0";
                data["oauth_signature_method"] = "PLAINTEXT";
                data["oauth_consumer_key"] = shopName;
                // PLAINTEXT signing sends the consumer secret followed by "&"; the token-secret
                // part is empty because no token exists yet.
                data["oauth_signature"] = ServiceContext.ApiSecret + "&";
                // Timestamp and nonce are both set from DateTime.Now ticks.
                data["oauth_timestamp"] = DateTime.Now.Ticks.ToString();
                data["oauth_nonce"] = DateTime.Now.Ticks.ToString();
                data["oauth_callback"] = ServiceContext.RedirectUrl;

                // ParseQueryString on an empty string yields a collection whose ToString produces
                // a URL-encoded form body.
                byte[] bytedata = System.Text.Encoding.ASCII.GetBytes(data.ToString());
                request.ContentLength = bytedata.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytedata, 0, bytedata.Length);
                }

                string result = null;
                HttpStatusCode statusCode;
                // Status and body are captured before the response is disposed; the body is read
                // first so it can be logged on a non-200 status.
                using (var webResponse = Commons.HttpUtils.GetHttpResponse(request))
                {
                    using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        result = reader.ReadToEnd();
                    }
                    statusCode = webResponse.StatusCode;
                }

                if (statusCode == HttpStatusCode.OK)
                {
                    var res = HttpUtility.ParseQueryString(result);
                    // The form-encoded response supplies the temporary token placed on the
                    // authorize URL; the user's approval then yields the token and verifier passed
                    // to Connect.
                    return "https://" + shopName + ".freshbooks.com/oauth/oauth_authorize.php" + "?oauth_token=" + res.Get("oauth_token");
                }
                //else
                m_Logger.Error("StatusCode: " + statusCode + " Response: " + result);
            }
            catch (Exception ex)
            {
                m_Logger.Error("GetAuthorizeUrl() failed", ex);
            }

            // Reached on a non-200 status or any exception, after logging.
            return null;
        }

        public override void Disconnect()
        {
            try
            {
                // Hooks are deleted one by one; because deleteWebHook rethrows, a failure stops
                // the remaining deletes and is only logged here.
                deleteWebHook(ServiceContext.CreateWebHookId);
                deleteWebHook(ServiceContext.UpdatedWebHookId);
                deleteWebHook(ServiceContext.DeleteWebHookId);
            }
            catch (Exception ex)
            {
                m_Logger.Error("Disconnect() failed", ex);
            }
            finally
            {
                // The credentials are cleared whether or not the deletes succeeded.
                ClearAccessKey();
            }
        }

        /// <summary>
        /// Handles an incoming form-encoded callback: a callback.verify notice starts verification
        /// in the background and returns false, and any other or null data returns true.
        /// </summary>
        public override bool ProcessNotification(string data)
        {
            if (data != null)
            {
                var parsedData = HttpUtility.ParseQueryString(data);
            
                var name = parsedData.Get("name");
                if (name != null)
                {
                    m_Logger.Info("Notification: " + name);
                    if(name == "callback.verify")
                    {
                        var hookId = parsedData.Get("object_id");
                        var verifier = parsedData.Get("verifier");
                        m_Logger.Info("Verify web hook id=" + hookId + " verifier=" + verifier);
                        // Verification needs an authenticated API call, so it runs on a
                        // long-running task and the notification returns without waiting; failures
                        // are logged there and do not reach this caller.
                        Task.Factory.StartNew(()=>verifyWebHook(hookId, verifier), TaskCreationOptions.LongRunning);
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion Other public methods

        #region Connection helpers
        /// <summary>
        /// Second OAuth step: exchanges the temporary token and verifier for the access token and
        /// secret, then makes sure exactly the three invoice hooks exist with this client's URL;
        /// returns false on a non-200 status and rethrows any exception.
        /// </summary>
        public bool Connect(string authToken, string authVerifier)
        {
            try
            {
                var shopName = ServiceContext.UserShop;
                var url = "https://" + shopName + ".freshbooks.com/oauth/oauth_access.php";
                m_Logger.Info("Connect url: " + url);
                m_Logger.Info("authToken received: " + !string.IsNullOrEmpty(authToken));
                m_Logger.Info("authVerifier received: " + !string.IsNullOrEmpty(authVerifier));

                // Create new request for access key
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                var data = HttpUtility.ParseQueryString(string.Empty);
                data["oauth_version"] = "1.0";
                data["oauth_signature_method"] = "PLAINTEXT";
                data["oauth_consumer_key"] = shopName;
                // The token secret is still empty at this step, so the signature is again the
                // consumer secret plus "&".
                data["oauth_signature"] = ServiceContext.ApiSecret + "&";
                data["oauth_timestamp"] = DateTime.Now.Ticks.ToString();
                data["oauth_nonce"] = DateTime.Now.Ticks.ToString();
                data["oauth_token"] = authToken;
                data["oauth_verifier"] = authVerifier;

                byte[] bytedata = System.Text.Encoding.ASCII.GetBytes(data.ToString());
                request.ContentLength = bytedata.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytedata, 0, bytedata.Length);
                }

                string result = null;
                HttpStatusCode statusCode;
                using (var webResponse = Commons.HttpUtils.GetHttpResponse(request))
                {
                    using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        result = reader.ReadToEnd();
                    }
                    statusCode = webResponse.StatusCode;
                }

                if (statusCode == HttpStatusCode.OK)
                {
                    var res = HttpUtility.ParseQueryString(result);
                    // Credentials are stored before hooks are handled because every following API
                    // call signs with them.
                    ServiceContext.AccessToken = res.Get("oauth_token");
                    ServiceContext.AccessSecret = res.Get("oauth_token_secret");

                    // The three valid flags record which topics already have a verified hook at
                    // the right URL and need no new hook.
                    bool webHooksClear = false;
                    bool createValid = false;
                    bool updateValid = false;
                    bool deleteValid = false;
                    // A null hook list is treated as no hooks, so all three are created below.
                    var hooks = queryWebHooks();
                    if(hooks != null)
                    {
                        if(hooks.ContainsKey("invoice.create"))
                        {
                            if(hooks["invoice.create"].Verified && (hooks["invoice.create"].Url == createWebHookUrl("invoice.create")))
                            {
                                ServiceContext.CreateWebHookId = hooks["invoice.create"].Id;
                                createValid = true;
                            }
                            else
                            {
                                // The log tells apart a hook at another URL from one that is only
                                // unverified; both cases lead to full cleanup.
                                if (hooks["invoice.create"].Url != createWebHookUrl("invoice.create"))
                                    m_Logger.Warn("Another create hook found: " + hooks["invoice.create"].Url + " != " + createWebHookUrl("invoice.create"));
                                else
                                    m_Logger.Warn("Create hook is not verified");
                                webHooksClear = true;
                            }
                        }
                        if(hooks.ContainsKey("invoice.update"))
                        {
                            if (hooks["invoice.update"].Verified && (hooks["invoice.update"].Url == createWebHookUrl("invoice.update")))
                            {
                                ServiceContext.UpdatedWebHookId = hooks["invoice.update"].Id;
                                updateValid = true;
                            }
                            else
                            {
                                if (hooks["invoice.update"].Url != createWebHookUrl("invoice.update"))
                                    m_Logger.Warn("Another update hook found: " + hooks["invoice.update"].Url + " != " + createWebHookUrl("invoice.update"));
                                else
                                    m_Logger.Warn("Update hook is not verified");
                                webHooksClear = true;
                            }
                        }
                        if (hooks.ContainsKey("invoice.delete"))
                        {
                            if (hooks["invoice.delete"].Verified && (hooks["invoice.delete"].Url == createWebHookUrl("invoice.delete")))
                            {
                                ServiceContext.DeleteWebHookId = hooks["invoice.delete"].Id;
                                deleteValid = true;
                            }
                            else
                            {
                                if (hooks["invoice.delete"].Url != createWebHookUrl("invoice.delete"))
                                    m_Logger.Warn("Another delete hook found: " + hooks["invoice.delete"].Url + " != " + createWebHookUrl("invoice.delete"));
                                else
                                    m_Logger.Warn("Delete hook is not verified");
                                webHooksClear = true;
                            }
                        }
                    }

                    if(webHooksClear)
                    {
                        // Every listed callback is deleted, not just the invoice ones, and all
                        // three topics are then recreated; webHooksClear can be true only when
                        // hooks is non-null.
                        foreach (var hook in hooks.Values)
                            deleteWebHook(hook.Id);
                        createValid = false;
                        updateValid = false;
                        deleteValid = false;
                    }

                    // Each new id is stored on ServiceContext; CreateWebHook may return null or an
                    // empty id, and that value is stored as is.
                    if (!createValid)
                        ServiceContext.CreateWebHookId = CreateWebHook("invoice.create");

                    if (!updateValid)
                        ServiceContext.UpdatedWebHookId = CreateWebHook("invoice.update");

                    if (!deleteValid)
                        ServiceContext.DeleteWebHookId = CreateWebHook("invoice.delete");

                    // True means credentials were stored and hook creation did not throw; it does
                    // not mean the hooks are verified yet.
                    return true;
                }
                else
                {   //else
                    // A non-200 status leaves the stored credentials unchanged.
                    m_Logger.Error("StatusCode: " + statusCode + " Response: " + result);
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Connect() failed", ex);
                // Errors are rethrown, including failures from hook creation after the new
                // credentials were stored.
                throw;
            }
        }

        /// <summary>
        /// Registers one callback for the given event at this client's hook URL and returns its
        /// callback_id, "" when the response lacks that element, or null when there is no usable
        /// response.
        /// </summary>
        public string CreateWebHook(string topic)
        {
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("create webhook "+ topic +" url: " + url);

                // The same URL is used for every topic because createWebHookUrl depends only on
                // HookUrl and the user id.
                var uri = createWebHookUrl(topic);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"callback.create\">");
                reqb.Append("<callback>");
                reqb.Append("<event>" + SecurityElement.Escape(topic) + "</event>");
                reqb.Append("<uri>" + SecurityElement.Escape(uri) + "</uri>");
                reqb.Append("</callback>");
                reqb.Append("</request>");
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }
                
                var callbackElem = getXmlResult(request);
                if (callbackElem != null)
                {
                    // The new callback starts unverified; FreshBooks then sends a callback.verify
                    // notice that ProcessNotification hands to verifyWebHook.
                    var id = XmlUtils.GetElementValue(callbackElem, "callback_id", "");
                    m_Logger.Info("create webhook " + topic + " id: " + id + " uri:" + uri);
                    return id;
                }
                else //else
                    m_Logger.Warn("No " + topic + " webhook created");
            }
            catch (Exception ex)
            {
                m_Logger.Error("CreateWebHook(" + topic + ") failed", ex);
                // A failed registration disconnects, which deletes the stored hooks and clears the
                // credentials before the exception goes on to the caller.
                if (HasAccessKey())
                    Disconnect();
                throw;
            }
            // Reached when getXmlResult returned null, so the caller stores a null hook id.
            return null;
        }

        /// <summary>
        /// Confirms a callback by sending its id and the verifier from the verify notice back with
        /// callback.verify; the response content is ignored.
        /// </summary>
        private void verifyWebHook(string id, string verifier)
        {
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("verify webhook url: " + url);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"callback.verify\">");
                reqb.Append("<callback>");
                reqb.Append("<callback_id>" + SecurityElement.Escape(id) + "</callback_id>");
                reqb.Append("<verifier>" + SecurityElement.Escape(verifier) + "</verifier>");
                reqb.Append("</callback>");
                reqb.Append("</request>");
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }
                // Only errors matter here: getXmlResult throws for authorization, deletion and
                // exhausted retries, and returns null for other failures without raising.
                getXmlResult(request);
            }
            catch (Exception ex)
            {
                m_Logger.Error("verifyWebHook() failed", ex);
                // Runs on the task started by ProcessNotification, so a rethrown exception ends
                // that task rather than reaching any caller.
                throw;
            }
        }

        /// <summary>
        /// Builds the URL that callbacks must point to; hooks found at any other URL are treated as
        /// foreign by Initialize and Connect.
        /// </summary>
        private string createWebHookUrl(string topic)
        {
            return ServiceContext.HookUrl + "?clientid=" + Context.GetUserID();
        }

        /// <summary>
        /// Removes one callback by id with callback.delete; an API-level error only returns null
        /// from getXmlResult, so only thrown errors reach the caller.
        /// </summary>
        private void deleteWebHook(string id)
        {
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("delete webhook url: " + url);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"callback.delete\">");
                // A null id is passed to SecurityElement.Escape as is; Disconnect calls this with
                // whatever ids are stored.
                reqb.Append("<callback_id>" + SecurityElement.Escape(id) + "</callback_id>");
                reqb.Append("</request>");
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }

                getXmlResult(request);
            }
            catch (Exception ex)
            {
                m_Logger.Error("deleteWebHook() failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads a client with client.get and converts it to a Customer element with name, one
        /// phone, email and billing address; returns null on failure unless the error is an
        /// authorization or availability one.
        /// </summary>
        private XmlElement queryCustomerInfo(string id)
        {
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("query customer info url: " + url);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"client.get\">");
                reqb.Append("<client_id>" + SecurityElement.Escape(id) + "</client_id>");
                reqb.Append("</request>");
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }
                var customerElem = getXmlResult(request);
                if (customerElem != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                        customerElem.OwnerDocument.Save(Context.GetLogFolder() + @"\fb_customer_in.xml");
                    var outDoc = new XmlDocument();
                    var customer = outDoc.CreateElement("Customer");
                    outDoc.AppendChild(customer);
                    XmlElement elm = null;

                    // The client data sits under a client child of the response root; all fields
                    // below are read from it.
                    customerElem = XmlUtils.GetFirstElement(customerElem, "client");
                    string val = XmlUtils.GetElementValue(customerElem, "first_name", "");
                    if (!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(customer, "GivenName", val.Trim());

                    val = XmlUtils.GetElementValue(customerElem, "last_name", "");
                    if(!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(customer, "FamilyName", val.Trim());

                    // One phone is kept, chosen in the order work phone, mobile, home phone,
                    // taking the first non-blank.
                    val = XmlUtils.GetElementValue(customerElem, "work_phone", "");
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        val = XmlUtils.GetElementValue(customerElem, "mobile", "");
                        if (string.IsNullOrWhiteSpace(val))
                            val = XmlUtils.GetElementValue(customerElem, "home_phone", "");
                    }
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        elm = (XmlElement)customer.AppendChild(outDoc.CreateElement("PrimaryPhone"));
                        XmlUtils.SetElementValue(elm, "FreeFormNumber", val.Trim());
                    }

                    val = XmlUtils.GetElementValue(customerElem, "email", "");
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        elm = (XmlElement)customer.AppendChild(outDoc.CreateElement("Email"));
                        XmlUtils.SetElementValue(elm, "Address", val.Trim());
                    }

                    // BillAddr is always appended, even when every address field is blank, so
                    // callers may receive an empty address element.
                    elm = (XmlElement)customer.AppendChild(outDoc.CreateElement("BillAddr"));
                    val = XmlUtils.GetElementValue(customerElem, "p_street1", "");
                    if (!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(elm, "Line1", val.Trim());

                    val = XmlUtils.GetElementValue(customerElem, "p_street2", "");
                    if (!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(elm, "Line2", val.Trim());

                    val = XmlUtils.GetElementValue(customerElem, "p_city", "");
                    if (!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(elm, "City", val.Trim());

                    val = XmlUtils.GetElementValue(customerElem, "p_state", "");
                    if (!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(elm, "CountrySubDivisionCode", val.Trim());

                    val = XmlUtils.GetElementValue(customerElem, "p_country", "");
                    if (!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(elm, "Country", val.Trim());

                    val = XmlUtils.GetElementValue(customerElem, "p_code", "");
                    if (!string.IsNullOrWhiteSpace(val))
                        XmlUtils.SetElementValue(elm, "PostalCode", val.Trim());

                    if (Context.GetSaveDocumentsSrcData())
                        customer.OwnerDocument.Save(Context.GetLogFolder() + @"\fb_customer_out.xml");

                    // Returned element belongs to its own new document; QueryInvoiceData imports
                    // it rather than appending it.
                    return customer;
                }
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other errors yield null, so a failed customer lookup does not stop the invoice
                // conversion.
                m_Logger.Error("queryCustomerInfo() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Reads account details with system.current and returns a CompanyInfo element with
        /// CompanyName and a CompanyAddr built from the nested address; null on failure except
        /// authorization and availability errors.
        /// </summary>
        private XmlElement queryCompanyInfo()
        {
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("query company info url: " + url);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"system.current\">");
                reqb.Append("</request>");
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }
                var outElem = getXmlResult(request);
                if (outElem != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                        outElem.OwnerDocument.Save(Context.GetLogFolder() + @"\fb_companyInfo_in.xml");

                    // The account data is under a system child of the response root.
                    outElem = XmlUtils.GetFirstElement(outElem, "system");
                    var outDoc = new XmlDocument();
                    var compInfo = outDoc.CreateElement("CompanyInfo");
                    outDoc.AppendChild(compInfo);
                    // CompanyName is copied even when missing, as whatever SetElementValue writes
                    // for a null value.
                    XmlUtils.SetElementValue(compInfo, "CompanyName", XmlUtils.GetElementValue(outElem, "company_name", null));

                    // CompanyAddr is always present; it stays empty when the response has no
                    // address element.
                    var address = (XmlElement)compInfo.AppendChild(outDoc.CreateElement("CompanyAddr"));

                    var cmpAddr = XmlUtils.GetFirstElement(outElem, "address");
                    if (cmpAddr != null)
                    {
                        string res = XmlUtils.GetElementValue(cmpAddr, "street1", "");
                        if (!string.IsNullOrWhiteSpace(res))
                            XmlUtils.SetElementValue(address, "Line1", res.Trim());

                        res = XmlUtils.GetElementValue(cmpAddr, "street2", "");
                        if (!string.IsNullOrWhiteSpace(res))
                            XmlUtils.SetElementValue(address, "Line2", res.Trim());

                        res = XmlUtils.GetElementValue(cmpAddr, "city", "");
                        if (!string.IsNullOrWhiteSpace(res))
                            XmlUtils.SetElementValue(address, "City", res.Trim());

                        res = XmlUtils.GetElementValue(cmpAddr, "province", "");
                        if (!string.IsNullOrWhiteSpace(res))
                            XmlUtils.SetElementValue(address, "CountrySubDivisionCode", res.Trim());

                        res = XmlUtils.GetElementValue(cmpAddr, "country", "");
                        if (!string.IsNullOrWhiteSpace(res))
                            XmlUtils.SetElementValue(address, "Country", res.Trim());

                        res = XmlUtils.GetElementValue(cmpAddr, "postal_code", "");
                        if (!string.IsNullOrWhiteSpace(res))
                            XmlUtils.SetElementValue(address, "PostalCode", res.Trim());
                    }

                    if (Context.GetSaveDocumentsSrcData())
                        compInfo.OwnerDocument.Save(Context.GetLogFolder() + @"\fb_companyInfo_out.xml");

                    // QueryInvoiceData imports this element and QueryCompanyName reads its
                    // CompanyName.
                    return compInfo;
                }
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                m_Logger.Error("queryCompanyInfo() failed", ex);
            }
            return null;
        }


        /// <summary>
        /// One registered callback as listed by callback.list: its id, target URL and whether
        /// FreshBooks has verified it.
        /// </summary>
        class WebHookInfo
        {
            public string Id;
            public string Url;
            public bool Verified;
        }

        /// <summary>
        /// Lists all registered callbacks keyed by event name; returns null when the request fails
        /// or the callbacks element is missing, and rethrows authorization and availability errors.
        /// </summary>
        Dictionary<string, WebHookInfo> queryWebHooks()
        {
            try
            {
                var url = baseApiUrl;
                m_Logger.Info("query webhooks url: " + url);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Headers.Add("Authorization", buildAuthHeader());
                var reqb = new StringBuilder();
                reqb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                reqb.Append("<request method=\"callback.list\">");
                reqb.Append("</request>");
                byte[] data = Encoding.ASCII.GetBytes(reqb.ToString());
                request.ContentLength = data.Length;
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }

                var callbacksElem = getXmlResult(request);
                if(callbacksElem != null)
                {
                    // A response without a callbacks element is logged as an error and gives null,
                    // which Initialize treats as a reason to clear the key.
                    callbacksElem = XmlUtils.GetFirstElement(callbacksElem, "callbacks");
                    if(callbacksElem != null)
                    {
                        var result = new Dictionary<string, WebHookInfo>();
                        var hooks = callbacksElem.GetElementsByTagName("callback");
                        for(int i = 0; i < hooks.Count; ++i)
                        {
                            var callback = (XmlElement)hooks.Item(i);
                            var webHook = new WebHookInfo();
                            webHook.Id = XmlUtils.GetElementValue(callback, "callback_id", "");
                            webHook.Url = XmlUtils.GetElementValue(callback, "uri", "");
                            // Verified is true for any non-zero verified value and false when the
                            // element is missing.
                            webHook.Verified = XmlUtils.GetElementValue<int>(callback, "verified", 0) != 0;

                            // Two callbacks for the same event make Add throw; the general catch
                            // then logs it and the method returns null.
                            result.Add(XmlUtils.GetElementValue(callback, "event", ""), webHook);
                        }
                        return result;
                    }
                    //else
                    m_Logger.Error("No callbacks element");
                }
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Null here is treated by Initialize as a stale connection and by Connect as no
                // hooks at all.
                m_Logger.Error("queryWebHooks() failed", ex);
            }
            return null;
        }
        #endregion Connection helpers

        #region Private
        /// <summary>
        /// Every API method posts to this per-shop xml-in endpoint, so UserShop must be set before
        /// any call.
        /// </summary>
        private string baseApiUrl { get { return "https://" + ServiceContext.UserShop + ".freshbooks.com/api/2.1/xml-in"; } }
        /// <summary>
        /// Retry limit for network-level failures in getXmlResult; protocol errors are never
        /// retried.
        /// </summary>
        private const int MaxRetryCnt = 5;

        /// <summary>
        /// Counts saved changed-invoice polls so their log files get distinct names.
        /// </summary>
        int _i = 0; // debug info : nn of request

        // Return first xml element if response status is ok
        private XmlElement getXmlResult(HttpWebRequest request)
        {
            // Sends the prepared request and returns the response root only when HTTP status is
            // 200 and the root's status attribute is "ok"; otherwise returns null or throws
            // Unauthorized, ObjectDeleted or Unavailable exceptions.
            int tryCnt = 0;

            // The loop only repeats for non-protocol WebExceptions; every other path breaks,
            // returns or throws.
            while (true)
            {
                try
                {
                    string result = null;
                    XmlDocument xres = null;

                    HttpWebResponse webResponse = null;
                    try
                    {
                        webResponse = Commons.HttpUtils.GetHttpResponse(request);
                        // Any response, even an error status, counts as the connection being
                        // available.
                        mIsConnectionAvaliable = true; // mark as available connection
                        HttpStatusCode statusCode = webResponse.StatusCode;
                        if (statusCode == HttpStatusCode.OK)
                        {
                            xres = new XmlDocument();
                            xres.Load(webResponse.GetResponseStream());
                        }
                        else
                        {
                            // A 401 response means the stored credentials are rejected; callers
                            // usually clear the key when they see this exception.
                            if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                m_Logger.Warn("Unauthorized");
                                throw new UnauthorizedException(ServiceType.FreshBooks);
                            }
                            //else
                            using (var reader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                            }
                            m_Logger.Error("StatusCode: " + statusCode + " Response: " + result);
                            // Other non-200 statuses are logged with their body and give null
                            // without retrying.
                            break;
                        }
                    }
                    finally
                    {
                        // The response is disposed on every path, including the throw above,
                        // before the loop decides what to do next.
                        if (webResponse != null)
                            webResponse.Dispose();
                    }
                    
                    if (xres != null)
                    {
                        var root = xres.DocumentElement;
                        var status = root.GetAttribute("status");
                        // FreshBooks reports API errors in an HTTP 200 body, so the root's status
                        // attribute must be checked too.
                        if (status == "ok")
                        {
                            return root;
                        }
                        else
                        {
                            string err = XmlUtils.GetElementValue(root, "error", "");
                            m_Logger.Error("FreshBooks error: " + err + " Status: " + status);
                            // Only error text containing "is deleted" becomes
                            // ObjectDeletedException, with no object details; QueryInvoiceData
                            // fills those in.
                            if (err.IndexOf("is deleted", StringComparison.InvariantCulture) >= 0)
                            {
                                m_Logger.Info("Not found error");
                                throw new ObjectDeletedException(ServiceType.FreshBooks, null, null);
                            }
                        }
                        // Any other API error gives null after logging.
                        break;
                    }
                }
                catch (WebException esp)
                {
                    // A protocol error carries an HTTP status the server sent, so it is logged and
                    // not retried.
                    if (esp.Status == WebExceptionStatus.ProtocolError)
                    {
                        m_Logger.Error("getXmlResult() failed", esp);
                        break;
                    }
                    else
                    {
                        // tryCnt is checked before it is increased, so the 6th consecutive network
                        // failure throws after five waits of 200 ms, and the connection is marked
                        // unavailable.
                        if (tryCnt++ >= MaxRetryCnt)
                        {
                            mIsConnectionAvaliable = false; // connection is not avaliable
                            throw new UnavailableException(ServiceType.FreshBooks, false);
                        }
                        //else
                        System.Threading.Thread.Sleep(200);
                    }
                }
                catch (UnauthorizedException)
                {
                    // These two exceptions are rethrown so the general catch below does not turn
                    // them into null.
                    throw;
                }
                catch (ObjectDeletedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other error, such as a body that is not valid XML, is logged and gives
                    // null.
                    m_Logger.Error("getXmlResult() failed", ex);
                    break;
                }
            }
            
            // Reached after each break, meaning no usable response.
            return null;
        }

        /// <summary>
        /// Builds the OAuth 1.0 Authorization header for API calls, signed in PLAINTEXT with the
        /// consumer secret and the access secret joined by "&amp;".
        /// </summary>
        private string buildAuthHeader()
        {
            var data = new NameValueCollection();
            data["oauth_version"] = "1.0";
            data["oauth_signature_method"] = "PLAINTEXT";
            data["oauth_consumer_key"] = ServiceContext.UserShop;
            // This signature is valid only after Connect has stored the access secret; before that
            // it ends in "&" alone.
            data["oauth_signature"] = ServiceContext.ApiSecret + "&" + ServiceContext.AccessSecret;
            // Timestamp and nonce are both set from DateTime.Now ticks.
            data["oauth_timestamp"] = DateTime.Now.Ticks.ToString();
            data["oauth_nonce"] = DateTime.Now.Ticks.ToString();
            data["oauth_token"] = ServiceContext.AccessToken;

            var result = new StringBuilder();
            // The realm is empty, and each parameter is appended as key="value" after a comma.
            result.Append("OAuth realm=\"\"");
            foreach (string key in data)
            {
                result.Append(",");
                result.Append(key);
                result.Append("=\"");
                // Values are URL-encoded, so secrets that contain "&" or quotes do not break the
                // header syntax.
                result.Append(HttpUtility.UrlEncode(data[key]));
                result.Append("\"");
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns the trimmed text of the named child, or null when it is missing, empty or
        /// whitespace, so callers can test a single null case.
        /// </summary>
        private string getElementValue(XmlElement elem, string name)
        {
            string value = XmlUtils.GetElementValue(elem, name, null);
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
            //else
            return null;
        }

        #endregion Private
    }
}
