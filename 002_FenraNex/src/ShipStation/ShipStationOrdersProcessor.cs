/*
 * Pulls orders from the ShipStation REST API and turns them into invoice XML documents for the
 * rest of the program. QueryChangedInvoices lists the orders modified since the stored last check
 * time as short Invoice summaries. QueryInvoiceData builds one full Invoice and adds customer,
 * warehouse and shipment tracking data through further GET calls. Every call goes through
 * createRequest, which sets the Authorization header from the cached mAccessToken (rebuilt lazily
 * from ServiceContext.AccessToken), and then getResponseString, which retries network failures and
 * turns the HTTP status into a body, a null or an exception. UnauthorizedException and
 * UnavailableException pass through the query methods to their callers; TestConnection turns them
 * into false, and most other failures are logged and become null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Commons;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenraNex.ShipStation
{
    /// <summary>
    /// Service processor for ShipStation whose only state is the cached header value, the Pacific
    /// time zone and the ServiceContext, so each request is built fresh from them.
    /// </summary>
    public class ShipstationOrdersProcessor : ServiceProcessor
    {
        private ILog m_Logger = LogManager.GetLogger(typeof(ShipstationOrdersProcessor));

        /// <summary>
        /// Full Authorization header value, "Basic " plus the stored token. When it is null,
        /// checkAccessToken must rebuild it from ServiceContext before the next request, or that
        /// request fails as unauthorized.
        /// </summary>
        private string mAccessToken;
        /// <summary>
        /// Pacific time zone used to express the last check time in the changed-orders query; it is
        /// looked up once by its Windows id, and the constructor throws if the system lacks that
        /// zone.
        /// </summary>
        private readonly TimeZoneInfo mPstTimeZoneInfo;

        public ShipstationOrdersProcessor(ServiceContext context)
            : base(ServiceType.ShipStation, context)
        {
            // This ShipstationContext, built from the shared context, supplies the token, the API
            // URL and the Connected flag used throughout the class.
            ServiceContext = new ShipstationContext(context);

            // When the shared context logs out, the stored token is dropped so checkAccessToken
            // can no longer rebuild the header from it; a header already cached in mAccessToken is
            // left as it is.
            Context.LoggedOut += (o, ev) => ClearAccessKey();

            mPstTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time");
        }

        public ShipstationContext ServiceContext { get; private set; }

        /// <summary>
        /// Reports whether a simple authorized GET succeeds: true only when /accounts/listtags
        /// comes back with status 200 or 201 and a body. Any exception, including a missing token
        /// or exhausted retries, gives false instead of propagating.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                string info = getResponseString(createRequest("/accounts/listtags"));
                return info != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Only calls Connect, so it loads the header when a token is already stored and otherwise
        /// does nothing.
        /// </summary>
        public override void Initialize()
        {
            Connect();
        }

        public override void Terminate()
        {
        }

        public override Form CreateAuthForm()
        {
            return new ShipStationAuthForm(this);
        }

        /// <summary>
        /// Caches the header from the stored token; with no token, mAccessToken keeps whatever
        /// value it had before.
        /// </summary>
        public override void Connect()
        {
            if (ServiceContext.AccessToken != null)
            {
                mAccessToken = "Basic " + ServiceContext.AccessToken;
            }
        }

        /// <summary>
        /// Clears only the cached header; the next request rebuilds it from
        /// ServiceContext.AccessToken if a token is still stored there.
        /// </summary>
        public override void Disconnect()
        {
            mAccessToken = null;
        }

        /// <summary>
        /// Builds a full Invoice document for one order from GET /orders/{OwnId}, then adds parts
        /// from the customer, warehouse and shipments lookups. Returns null when the order request
        /// gives no body. Every other failure is rethrown, and only exceptions other than the two
        /// service ones are logged first.
        /// </summary>
        public override XmlDocument QueryInvoiceData(Invoice inv, CancelToken cancelToken)
        {
            try
            {
                // OwnId is used directly as the ShipStation order id in the path.
                string path = "/orders/" + inv.OwnId;
                HttpWebRequest request = createRequest(path);

                string responseString = getResponseString(request);

                XmlDocument doc = null;
                if (responseString != null)
                {
                    // With source saving on, the raw JSON is written to the log folder and
                    // replaces the file from the previous call; the mapped XML is saved at the end
                    // in the same way.
                    if (Context.GetSaveDocumentsSrcData())
                    {
                        File.WriteAllText(Context.GetLogFolder() + "\\shipstation_invoice_in.json", responseString);
                    }
                    JObject obj = JObject.Parse(responseString);

                    doc = new XmlDocument();
                    XmlElement invElement = doc.CreateElement("Invoice");
                    doc.AppendChild(invElement);

                    // Id and DocNumber come from orderId and orderNumber; orderId is also kept for
                    // the tracking lookup at the end.
                    int orderId = (int)obj["orderId"];
                    XmlUtils.SetElementValue(invElement, "Id", orderId.ToString());
                    XmlUtils.SetElementValue(invElement, "DocNumber", (string)obj["orderNumber"]);
                    // Balance repeats the order total because no payment data is read. The
                    // invariant culture writes a dot as decimal separator whatever the culture of
                    // the machine.
                    decimal totalAmt = (decimal)obj["orderTotal"];
                    XmlUtils.SetElementValue(invElement, "TotalAmt", totalAmt.ToString(CultureInfo.InvariantCulture));
                    XmlUtils.SetElementValue(invElement, "Balance", totalAmt.ToString(CultureInfo.InvariantCulture));

                    // Property() returns the JProperty, and its explicit conversion reads that
                    // property's value as a DateTime.
                    DateTime orderDate = (DateTime)obj.Property("orderDate");
                    DateTime createDate = (DateTime)obj.Property("createDate");
                    DateTime modifyDate = (DateTime)obj.Property("modifyDate");

                    // TxnDate keeps only the date part of orderDate.
                    XmlUtils.SetElementValue(invElement, "TxnDate", orderDate.ToString("yyyy-MM-dd"));

                    XmlElement metaData = (XmlElement)invElement.AppendChild(doc.CreateElement("MetaData"));
                    // The zzz specifier appends the offset of the formatted DateTime, so both
                    // times carry an offset suffix.
                    XmlUtils.SetElementValue(metaData, "CreateTime", createDate.ToString("yyyy-MM-dd'T'HH:mm:sszzz"));
                    XmlUtils.SetElementValue(metaData, "LastUpdatedTime", modifyDate.ToString("yyyy-MM-dd'T'HH:mm:sszzz"));

                    // The order's customer email becomes ShipEmail; blank or whitespace-only
                    // values are left out.
                    string customerEmail = (string)obj["customerEmail"];
                    if (!string.IsNullOrWhiteSpace(customerEmail))
                    {
                        XmlElement email = (XmlElement)invElement.AppendChild(doc.CreateElement("ShipEmail"));
                        XmlUtils.SetElementValue(email, "Address", customerEmail);
                    }

                    // The display name is the first non-empty value among shipTo.company,
                    // shipTo.name, billTo.company and billTo.name. For example, with an empty
                    // shipTo.company and a set shipTo.name, the ship-to name wins even when billTo
                    // has a company. A missing or JSON-null shipTo or billTo is skipped.
                    string name = null;
                    if (obj["shipTo"] != null && obj["shipTo"].Type != JTokenType.Null)
                    {
                        name = (string)obj["shipTo"]["company"];
                        if (string.IsNullOrEmpty(name)) name = (string)obj["shipTo"]["name"];
                    }
                    if (string.IsNullOrEmpty(name) && obj["billTo"] != null && obj["billTo"].Type != JTokenType.Null)
                    {
                        name = (string)obj["billTo"]["company"];
                        if (string.IsNullOrEmpty(name)) name = (string)obj["billTo"]["name"];
                    }

                    // CustomerRef gets the fixed value "1" with the chosen name as an attribute,
                    // and is left out when no name was found.
                    if (!string.IsNullOrEmpty(name))
                    {
                        XmlElement customerRef = XmlUtils.SetElementValue(invElement, "CustomerRef", "1");
                        customerRef.SetAttribute("name", name);
                    }

                    // Remembers whether shipTo exists, so that BillAddr can fall back to it
                    // further down.
                    bool hasShipAddress = false;

                    // In ShipAddr, the street lines are written only when non-blank, but City,
                    // Country, state and PostalCode are written as given, even when null. Nothing
                    // is trimmed here.
                    if (obj["shipTo"] != null && obj["shipTo"].Type != JTokenType.Null)
                    {
                        hasShipAddress = true;
                        XmlElement shipToEl = (XmlElement)invElement.AppendChild(doc.CreateElement("ShipAddr"));
                        string trimStr;

                        trimStr = (string)obj["shipTo"]["street1"];
                        if (!string.IsNullOrWhiteSpace(trimStr))
                            XmlUtils.SetElementValue(shipToEl, "Line1", trimStr);

                        trimStr = (string)obj["shipTo"]["street2"];
                        if (!string.IsNullOrWhiteSpace(trimStr))
                            XmlUtils.SetElementValue(shipToEl, "Line2", trimStr);

                        trimStr = (string)obj["shipTo"]["street3"];
                        if (!string.IsNullOrWhiteSpace(trimStr))
                            XmlUtils.SetElementValue(shipToEl, "Line3", trimStr);

                        XmlUtils.SetElementValue(shipToEl, "City", (string)obj["shipTo"]["city"]);
                        XmlUtils.SetElementValue(shipToEl, "Country", (string)obj["shipTo"]["country"]);
                        XmlUtils.SetElementValue(shipToEl, "CountrySubDivisionCode", (string)obj["shipTo"]["state"]);
                        XmlUtils.SetElementValue(shipToEl, "PostalCode", (string)obj["shipTo"]["postalCode"]);

                        // PrimaryPhone is added for any phone that is not null, including an empty
                        // string.
                        string phone = (string)obj["shipTo"]["phone"];
                        if (phone != null)
                        {
                            XmlElement primEl = (XmlElement)shipToEl.AppendChild(doc.CreateElement("PrimaryPhone"));
                            XmlUtils.SetElementValue(primEl, "FreeFormNumber", phone);
                        }
                    }

                    // Each item becomes a Line with a SalesItemLineDetail child; a missing or
                    // empty items array gives no lines.
                    JArray items = obj["items"] as JArray;
                    if (items != null && items.Count > 0)
                    {
                        foreach (JToken item in items)
                        {
                            XmlElement line = (XmlElement)invElement.AppendChild(doc.CreateElement("Line"));
                            XmlUtils.SetElementValue(line, "Description", (string)item["name"]);
                            XmlUtils.SetElementValue(line, "Id", ((int)item["orderItemId"]).ToString());

                            // A missing or JSON-null quantity or unitPrice counts as 0 for the
                            // math, but its element is left out of the detail.
                            bool qtyIsNull = item["quantity"] == null || item["quantity"].Type == JTokenType.Null;
                            bool priceIsNull = item["unitPrice"] == null || item["unitPrice"].Type == JTokenType.Null;
                            decimal qty = qtyIsNull ? 0 : (decimal)item["quantity"];
                            decimal price = priceIsNull ? 0 : (decimal)item["unitPrice"];

                            // Amount needs both values: a quantity of 3 at a unitPrice of 4.50
                            // gives 13.50. If either value is missing, no Amount is written.
                            if (!qtyIsNull && !priceIsNull)
                            {
                                XmlUtils.SetElementValue(line, "Amount", (price * qty).ToString(CultureInfo.InvariantCulture));
                            }
                            XmlUtils.SetElementValue(line, "DetailType", "SalesItemLineDetail");

                            XmlElement salesItemLineDetEl = (XmlElement)line.AppendChild(doc.CreateElement("SalesItemLineDetail"));

                            if (!qtyIsNull)
                            {
                                XmlUtils.SetElementValue(salesItemLineDetEl, "Qty", qty.ToString(CultureInfo.InvariantCulture));
                            }
                            if (!priceIsNull)
                            {
                                XmlUtils.SetElementValue(salesItemLineDetEl, "UnitPrice", price.ToString(CultureInfo.InvariantCulture));
                            }

                            // Sku, Upc and the item's imageUrl, written as Logo, are taken as
                            // given.
                            XmlUtils.SetElementValue(salesItemLineDetEl, "Sku", (string)item["sku"]);
                            XmlUtils.SetElementValue(salesItemLineDetEl, "Upc", (string)item["upc"]);
                            XmlUtils.SetElementValue(salesItemLineDetEl, "Logo", (string)item["imageUrl"]);
                        }
                    }

                    // Tax becomes TxnTaxDetail/TotalTax, and shipping becomes ShippingCost just
                    // below; each is written only when present and not JSON null.
                    if (obj["taxAmount"] != null && obj["taxAmount"].Type != JTokenType.Null)
                    {
                        decimal taxAmount = (decimal)obj["taxAmount"];
                        XmlElement txnTaxDetailEl = (XmlElement)invElement.AppendChild(doc.CreateElement("TxnTaxDetail"));
                        XmlUtils.SetElementValue(txnTaxDetailEl, "TotalTax", taxAmount.ToString(CultureInfo.InvariantCulture));
                    }

                    if (obj["shippingAmount"] != null && obj["shippingAmount"].Type != JTokenType.Null)
                    {
                        decimal shippingAmount = (decimal)obj["shippingAmount"];
                        XmlUtils.SetElementValue(invElement, "ShippingCost", shippingAmount.ToString(CultureInfo.InvariantCulture));
                    }

                    // If customerId is present and the customer lookup returns an element, its
                    // BillEmail address is copied onto the invoice and the whole Customer element
                    // is imported as a child. The billTo-based BillAddr below is then skipped.
                    bool isCustomer = false;
                    if (obj["customerId"] != null && obj["customerId"].Type != JTokenType.Null)
                    {
                        XmlElement customerRoot = queryCustomerInfo((int)obj["customerId"]);
                        if (customerRoot != null)
                        {
                            XmlElement customerEmailEl = XmlUtils.GetFirstElement(customerRoot, "BillEmail");
                            if (customerEmailEl != null)
                            {
                                XmlElement email = (XmlElement)invElement.AppendChild(doc.CreateElement("BillEmail"));
                                XmlUtils.SetElementValue(email, "Address", XmlUtils.GetElementValue(customerEmailEl, "Address", ""));
                            }
                            // ImportNode is needed because customerRoot belongs to a different
                            // XmlDocument; appending it directly would throw.
                            invElement.AppendChild(doc.ImportNode(customerRoot, true));
                            isCustomer = true;
                        }
                    }

                    // Without a looked-up customer, BillAddr is built from billTo. Only non-blank
                    // fields are written, untrimmed, and isEmptyAddress stays true when none of
                    // them is written.
                    if (!isCustomer)
                    {
                        bool isEmptyAddress = true;
                        // BillAddr is appended before any of its fields is known, so it stays in
                        // the invoice, possibly empty, when neither billTo nor shipTo has data.
                        XmlElement billToEl = (XmlElement)invElement.AppendChild(doc.CreateElement("BillAddr"));
                        if (obj["billTo"] != null && obj["billTo"].Type != JTokenType.Null)
                        {
                            string trimStr;

                            trimStr = (string)obj["billTo"]["street1"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                            {
                                XmlUtils.SetElementValue(billToEl, "Line1", trimStr);
                                isEmptyAddress = false;
                            }
                            trimStr = (string)obj["billTo"]["street2"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                            {
                                XmlUtils.SetElementValue(billToEl, "Line2", trimStr);
                                isEmptyAddress = false;
                            }
                            trimStr = (string)obj["billTo"]["street3"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                            {
                                XmlUtils.SetElementValue(billToEl, "Line3", trimStr);
                                isEmptyAddress = false;
                            }

                            trimStr = (string)obj["billTo"]["city"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                            {
                                XmlUtils.SetElementValue(billToEl, "City", trimStr);
                                isEmptyAddress = false;
                            }
                            trimStr = (string)obj["billTo"]["country"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                            {
                                XmlUtils.SetElementValue(billToEl, "Country", trimStr);
                                isEmptyAddress = false;
                            }
                            trimStr = (string)obj["billTo"]["state"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                            {
                                XmlUtils.SetElementValue(billToEl, "CountrySubDivisionCode", trimStr);
                                isEmptyAddress = false;
                            }
                            trimStr = (string)obj["billTo"]["postalCode"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                            {
                                XmlUtils.SetElementValue(billToEl, "PostalCode", trimStr);
                                isEmptyAddress = false;
                            }
                        }
                        // When billTo gave no field, the ship-to address is copied instead under
                        // the same rules as ShipAddr: street lines only when non-blank, the rest
                        // as given. hasShipAddress guarantees here that obj["shipTo"] is present
                        // and not null.
                        if (isEmptyAddress && hasShipAddress)
                        {
                            string trimStr;
                            trimStr = (string)obj["shipTo"]["street1"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                                XmlUtils.SetElementValue(billToEl, "Line1", trimStr);

                            trimStr = (string)obj["shipTo"]["street2"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                                XmlUtils.SetElementValue(billToEl, "Line2", trimStr);

                            trimStr = (string)obj["shipTo"]["street3"];
                            if (!string.IsNullOrWhiteSpace(trimStr))
                                XmlUtils.SetElementValue(billToEl, "Line3", trimStr);


                            XmlUtils.SetElementValue(billToEl, "City", (string)obj["shipTo"]["city"]);
                            XmlUtils.SetElementValue(billToEl, "Country", (string)obj["shipTo"]["country"]);
                            XmlUtils.SetElementValue(billToEl, "CountrySubDivisionCode", (string)obj["shipTo"]["state"]);
                            XmlUtils.SetElementValue(billToEl, "PostalCode", (string)obj["shipTo"]["postalCode"]);

                            string phone = (string)obj["shipTo"]["phone"];
                            if (phone != null)
                            {
                                XmlElement primEl = (XmlElement)billToEl.AppendChild(doc.CreateElement("PrimaryPhone"));
                                XmlUtils.SetElementValue(primEl, "FreeFormNumber", phone);
                            }
                        }
                    }

                    // A warehouseId under advancedOptions pulls that warehouse's CompanyInfo
                    // element into the invoice; a lookup that returns null just leaves it out.
                    if (obj["advancedOptions"] != null
                        && obj["advancedOptions"]["warehouseId"] != null
                        && obj["advancedOptions"]["warehouseId"].Type != JTokenType.Null)
                    {
                        XmlElement companyRoot = queryWarehouseInfo((int)obj["advancedOptions"]["warehouseId"]);
                        if (companyRoot != null)
                        {
                            invElement.AppendChild(doc.ImportNode(companyRoot, true));
                        }
                    }

                    // Tracking comes from the first usable shipment; CarrierCode is written as the
                    // enum's integer value, not its name.
                    TrackingInfo trackingInfo = getTrackingInfo(orderId);
                    if (trackingInfo != null)
                    {
                        XmlUtils.SetElementValue(invElement, "TrackingNum", trackingInfo.trackingNumber);
                        XmlUtils.SetElementValue(invElement, "CarrierCode", ((int)trackingInfo.carrierCode).ToString());
                    }
                }

                // doc is null only when the order request gave no body, so nothing is saved then.
                if (doc != null && Context.GetSaveDocumentsSrcData())
                {
                    doc.Save(Context.GetLogFolder() + "\\shipstation_invoice_out.xml");
                }

                return doc;
            }
            catch (UnauthorizedException)
            {
                // The service exceptions are rethrown ahead of the general handler so they are not
                // logged as failures.
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are logged and still rethrown, unlike the helper queries below,
                // which return null.
                m_Logger.Error("QueryInvoiceData() failed.", ex);
                throw;
            }
        }

        /// <summary>
        /// Lists the orders modified since the stored last check time as short Invoice elements
        /// under an Invoices root, and on success stores a new check time. Returns null when the
        /// response holds no orders array or on any error other than the two service exceptions;
        /// the stored time is left unchanged in those cases.
        /// </summary>
        public override XmlElement QueryChangedInvoices(CancelToken cancelToken)
        {
            try
            {
                // One second is added so that the query starts just after the previous check, and
                // the result is then converted to Pacific time. For example, a stored 10:00:00
                // becomes 10:00:01 before the conversion.
                DateTime lastCheckLocal = Context.GetLastCheckInvoicesDateTime(ServiceType.ShipStation).AddSeconds(1);
                DateTime lastCheckPST = TimeZoneInfo.ConvertTime(lastCheckLocal, mPstTimeZoneInfo);

                // The formatted time carries no offset, and it is URL-encoded so its colons are
                // escaped in the query string.
                string path = "/orders?modifyDateStart=" + HttpUtility.UrlEncode(lastCheckPST.ToString("yyyy-MM-dd'T'HH:mm:ss"));

                HttpWebRequest request = createRequest(path);
                // Deserializing to object yields a JObject, whose pages and orders members are
                // read here through dynamic.
                dynamic result = JsonConvert.DeserializeObject<object>(getResponseString(request));

                // Pages 2 up to the reported page count are fetched using the same path plus
                // &page=N. When pages is missing, comparing against a null int? is false, so only
                // the first page is used. Merge appends each page's orders to the first array.
                if (result != null)
                {
                    // The orders come a page at a time: the next pages are added, so the new check time skips none.
                    for (int page = 2; page <= (int?)result.pages; page++)
                        ((JArray)result.orders).Merge(JObject.Parse(getResponseString(createRequest(path + "&page=" + page)))["orders"]);

                    // The check time is the local time taken after all pages are fetched, and the
                    // next run reads it back and converts it.
                    DateTime checkTime = DateTime.Now;

                    if (result.orders != null && result.orders is JArray)
                    {
                        XmlDocument doc = new XmlDocument();
                        XmlElement invoices1 = doc.CreateElement("Invoices");
                        doc.AppendChild(invoices1);

                        // Each order gets Id, DocNumber, TotalAmt, TxnDate, MetaData and
                        // CustomerRef as in QueryInvoiceData, but no Balance, addresses, tax or
                        // extra lookups.
                        foreach (JToken orderObj_ in (result.orders as JArray))
                        {
                            JObject orderObj = (JObject)orderObj_;
                            XmlElement invoice = (XmlElement)invoices1.AppendChild(doc.CreateElement("Invoice"));

                            XmlUtils.SetElementValue(invoice, "Id", ((int)orderObj.Property("orderId")).ToString());
                            XmlUtils.SetElementValue(invoice, "DocNumber", (string)orderObj.Property("orderNumber"));
                            XmlUtils.SetElementValue(invoice, "TotalAmt", ((decimal)orderObj.Property("orderTotal")).ToString(CultureInfo.InvariantCulture));


                            DateTime orderDate = (DateTime)orderObj.Property("orderDate");
                            DateTime createDate = (DateTime)orderObj.Property("createDate");
                            DateTime modifyDate = (DateTime)orderObj.Property("modifyDate");

                            XmlUtils.SetElementValue(invoice, "TxnDate", orderDate.ToString("yyyy-MM-dd"));

                            XmlElement metaData = (XmlElement)invoice.AppendChild(doc.CreateElement("MetaData"));
                            XmlUtils.SetElementValue(metaData, "CreateTime", createDate.ToString("yyyy-MM-dd'T'HH:mm:sszzz"));//2013-02-10T09:26:41-08:00
                            XmlUtils.SetElementValue(metaData, "LastUpdatedTime", modifyDate.ToString("yyyy-MM-dd'T'HH:mm:sszzz"));


                            // Same name precedence as QueryInvoiceData: ship-to company, ship-to
                            // name, bill-to company, then bill-to name.
                            string name = null;
                            if (orderObj["shipTo"] != null && orderObj["shipTo"].Type != JTokenType.Null)
                            {
                                name = (string)orderObj["shipTo"]["company"];
                                if (string.IsNullOrEmpty(name)) name = (string)orderObj["shipTo"]["name"];
                            }
                            if (string.IsNullOrEmpty(name) && orderObj["billTo"] != null && orderObj["billTo"].Type != JTokenType.Null)
                            {
                                name = (string)orderObj["billTo"]["company"];
                                if (string.IsNullOrEmpty(name)) name = (string)orderObj["billTo"]["name"];
                            }

                            if (!string.IsNullOrEmpty(name))
                            {
                                XmlElement customerRef = XmlUtils.SetElementValue(invoice, "CustomerRef", "1");
                                customerRef.SetAttribute("name", name);
                            }

                            // Only the first item becomes a Line, holding just Description and Id.
                            JArray items = orderObj["items"] as JArray;
                            if (items != null && items.Count > 0)
                            {
                                JToken item = items[0];
                                XmlElement line = (XmlElement)invoice.AppendChild(doc.CreateElement("Line"));
                                XmlUtils.SetElementValue(line, "Description", (string)item["name"]);
                                XmlUtils.SetElementValue(line, "Id", ((int)item["orderItemId"]).ToString());
                            }
                        }
                        // The new check time is stored only here, after every order has been
                        // mapped, so a failure partway through leaves the old time for the next
                        // run.
                        Context.SetLastCheckInvoicesDateTime(ServiceType.ShipStation, checkTime);
                        return invoices1;
                    }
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
                m_Logger.Error("QueryChangedInvoices() failed.", ex);
            }
            // Reached after a logged error, or when the response had no orders array.
            return null;
        }

        /// <summary>
        /// The company name comes from the default warehouse's origin address.
        /// </summary>
        public override string QueryCompanyName()
        {
            return queryCompanyName();
        }

        /// <summary>
        /// No custom fields are offered; callers get null rather than an empty list.
        /// </summary>
        public override System.Collections.Generic.List<string> QueryCustomFieldsList()
        {
            return null;
        }

        /// <summary>
        /// Defers to the ServiceContext's Connected flag rather than checking the token itself.
        /// </summary>
        public override bool HasAccessKey()
        {
            return ServiceContext.Connected;
        }

        /// <summary>
        /// Removes the stored token; a header already cached in mAccessToken keeps working until
        /// Disconnect clears it.
        /// </summary>
        public override void ClearAccessKey()
        {
            ServiceContext.AccessToken = null;
        }

        /// <summary>
        /// Reads /warehouses and returns the origin-address company of the first warehouse marked
        /// isDefault, or that address's name when the company is empty. A default warehouse with
        /// neither value is skipped and the search goes on. Returns null when nothing matches or
        /// after a logged error.
        /// </summary>
        private string queryCompanyName()
        {
            try
            {
                HttpWebRequest request = createRequest("/warehouses");
                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    // JArray.Parse throws on a body that is not an array; the general catch logs
                    // that and the method returns null.
                    JArray array = JArray.Parse(responseString);
                    if (array != null)
                    {
                        foreach (JToken item in array)
                        {
                            JObject obj = (JObject)item;

                            if (obj["isDefault"] != null && (bool)obj["isDefault"]
                                && obj["originAddress"] != null)
                            {
                                string name = (string)obj["originAddress"]["company"];
                                if (string.IsNullOrEmpty(name))
                                    name = (string)obj["originAddress"]["name"];
                                if (!string.IsNullOrEmpty(name))
                                    return name;
                            }
                        }
                    }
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
                m_Logger.Error("queryCompanyName() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Maps /warehouses/{id} into a separate CompanyInfo document and returns its root element,
        /// which the caller must import.
        /// </summary>
        private XmlElement queryWarehouseInfo(int id)
        {
            try
            {
                HttpWebRequest request = createRequest("/warehouses/" + id);
                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                    {
                        File.WriteAllText(Context.GetLogFolder() + "\\shipstation_warehouse_in.json", responseString);
                    }

                    dynamic obj = JsonConvert.DeserializeObject<object>(responseString);

                    XmlDocument doc = new XmlDocument();
                    XmlElement root = doc.CreateElement("CompanyInfo");
                    doc.AppendChild(root);

                    // Without originAddress, an empty CompanyInfo root is returned and the XML
                    // copy is not saved.
                    if (obj.originAddress != null)
                    {
                        // Name and CompanyName are written as given. The phone and address parts
                        // are included only when non-empty, and the address parts are trimmed.
                        XmlUtils.SetElementValue(root, "Name", (string)obj.originAddress.name);
                        XmlUtils.SetElementValue(root, "CompanyName", (string)obj.originAddress.company);

                        string phone = (string)obj.originAddress.phone;
                        if (!string.IsNullOrEmpty(phone))
                        {
                            XmlElement primEl = (XmlElement)root.AppendChild(doc.CreateElement("PrimaryPhone"));
                            XmlUtils.SetElementValue(primEl, "FreeFormNumber", phone);
                        }

                        XmlElement addr = (XmlElement)root.AppendChild(doc.CreateElement("CompanyAddr"));
                        string trimStr;
                        trimStr = (string)obj.originAddress.street1;
                        if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(addr, "Line1", trimStr.Trim());
                        trimStr = (string)obj.originAddress.street2;
                        if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(addr, "Line2", trimStr.Trim());
                        trimStr = (string)obj.originAddress.street3;
                        if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(addr, "Line3", trimStr.Trim());

                        trimStr = (string)obj.originAddress.city;
                        if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(addr, "City", trimStr.Trim());
                        trimStr = (string)obj.originAddress.state;
                        if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(addr, "CountrySubDivisionCode", trimStr.Trim());
                        // The country is read from countryCode.
                        trimStr = (string)obj.originAddress.countryCode;
                        if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(addr, "Country", trimStr.Trim());
                        trimStr = (string)obj.originAddress.postalCode;
                        if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(addr, "PostalCode", trimStr.Trim());

                        if (Context.GetSaveDocumentsSrcData())
                        {
                            root.OwnerDocument.Save(Context.GetLogFolder() + "\\shipstation_warehouse_out.xml");
                        }
                    }
                    // The root still belongs to this local document, which is why QueryInvoiceData
                    // imports it.
                    return doc.DocumentElement;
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
                m_Logger.Error("queryWarehouseInfo() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Maps /customers/{id} into a separate Customer document holding names, phone, BillEmail
        /// and BillAddr. Returns null when the request gives no body or after a logged error.
        /// </summary>
        private XmlElement queryCustomerInfo(int id)
        {
            try
            {
                HttpWebRequest request = createRequest("/customers/" + id);
                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                    {
                        File.WriteAllText(Context.GetLogFolder() + "\\shipstation_customer_in.json", responseString);
                    }

                    dynamic obj = JsonConvert.DeserializeObject<object>(responseString);

                    XmlDocument doc = new XmlDocument();
                    XmlElement root = doc.CreateElement("Customer");
                    doc.AppendChild(root);

                    // CompanyName falls back to the personal name when the company is empty.
                    string companyName = (string)obj.company;

                    string name = (string)obj.name;
                    if (string.IsNullOrEmpty(companyName)) companyName = name;

                    if (!string.IsNullOrEmpty(companyName)) XmlUtils.SetElementValue(root, "CompanyName", companyName);

                    if (!string.IsNullOrEmpty(name))
                    {
                        XmlUtils.SetElementValue(root, "Name", name);
                        // The name is split at its first space: "given middle family" gives
                        // GivenName "given" and FamilyName "middle family". With no space, or a
                        // space at index 0, the whole trimmed name becomes GivenName.
                        int idx = name.IndexOf(' ');
                        if (idx > 0)
                        {
                            XmlUtils.SetElementValue(root, "GivenName", name.Substring(0, idx).Trim());
                            XmlUtils.SetElementValue(root, "FamilyName", name.Substring(idx + 1).Trim());
                        }
                        else
                        {
                            XmlUtils.SetElementValue(root, "GivenName", name.Trim());
                        }
                    }

                    string primaryNumber = (string)obj.phone;
                    if (!string.IsNullOrEmpty(primaryNumber))
                    {
                        XmlElement primEl = (XmlElement)root.AppendChild(doc.CreateElement("PrimaryPhone"));
                        XmlUtils.SetElementValue(primEl, "FreeFormNumber", primaryNumber);
                    }

                    // BillEmail is added in every case, even when the email is null;
                    // QueryInvoiceData copies its Address onto the invoice.
                    string email = (string)obj.email;
                    XmlElement emailEl = (XmlElement)root.AppendChild(doc.CreateElement("BillEmail"));
                    XmlUtils.SetElementValue(emailEl, "Address", email);


                    // BillAddr keeps only the non-blank parts, trimmed, and countryCode fills
                    // Country.
                    XmlElement billAddr = (XmlElement)root.AppendChild(doc.CreateElement("BillAddr"));
                    string trimStr;

                    trimStr = (string)obj.street1;
                    if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(billAddr, "Line1", trimStr.Trim());
                    trimStr = (string)obj.street2;
                    if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(billAddr, "Line2", trimStr.Trim());
                    trimStr = (string)obj.street3;
                    if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(billAddr, "Line3", trimStr.Trim());

                    trimStr = (string)obj.city;
                    if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(billAddr, "City", trimStr.Trim());
                    trimStr = (string)obj.state;
                    if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(billAddr, "CountrySubDivisionCode", trimStr.Trim());
                    trimStr = (string)obj.countryCode;
                    if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(billAddr, "Country", trimStr.Trim());
                    trimStr = (string)obj.postalCode;
                    if (!string.IsNullOrWhiteSpace(trimStr)) XmlUtils.SetElementValue(billAddr, "PostalCode", trimStr.Trim());

                    if (Context.GetSaveDocumentsSrcData())
                    {
                        root.OwnerDocument.Save(Context.GetLogFolder() + "\\shipstation_customer_out.xml");
                    }

                    return doc.DocumentElement;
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
                m_Logger.Error("queryCustomerInfo() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Reads /shipments?orderId= and returns the tracking number and carrier of the first
        /// shipment that is not voided, has a tracking number and has a carrier code in the mapping
        /// below. Returns null otherwise, or after a logged error.
        /// </summary>
        private TrackingInfo getTrackingInfo(int orderId)
        {
            try
            {
                HttpWebRequest request = createRequest("/shipments?orderId=" + orderId);
                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    if (Context.GetSaveDocumentsSrcData())
                    {
                        File.WriteAllText(Context.GetLogFolder() + "\\shipstation_shipments_in.json", responseString);
                    }
                    dynamic obj = JsonConvert.DeserializeObject<object>(responseString);

                    // Shipments are checked in response order, so an earlier qualifying shipment
                    // wins over later ones.
                    foreach (JToken item in obj.shipments as JArray)
                    {
                        JObject shipment = (JObject)item;
                        // A missing voided flag counts as not voided.
                        if (shipment["voided"] == null || !(bool)shipment["voided"])
                        {
                            string code = (string)shipment["carrierCode"];
                            CarrierCode carrierCode = CarrierCode.None;
                            if (!string.IsNullOrEmpty(code))
                            {
                                // Codes are trimmed and lower-cased before matching. Two codes map
                                // to USPS and two to DHL; any other code stays None, which rules
                                // the shipment out.
                                code = code.Trim().ToLower();
                                if (code == "stamps_com" || code == "endicia")
                                {
                                    carrierCode = CarrierCode.USPS;
                                }
                                else if (code == "fedex")
                                {
                                    carrierCode = CarrierCode.FedEx;
                                }
                                else if (code == "ups")
                                {
                                    carrierCode = CarrierCode.UPS;
                                }
                                else if (code == "dhl_global_mail")
                                {
                                    carrierCode = CarrierCode.DHLGlobalMail;
                                }
                                else if (code == "express_worldwide" || code == "dhl_express_canada")
                                {
                                    carrierCode = CarrierCode.DHL;
                                }
                                else if (code == "canada_post")
                                {
                                    carrierCode = CarrierCode.CanadaPost;
                                }
                            }

                            string trackingNumber = (string)shipment["trackingNumber"];
                            // Both a tracking number and a known carrier are needed; otherwise the
                            // loop moves on to the next shipment.
                            if (!string.IsNullOrEmpty(trackingNumber) && carrierCode != CarrierCode.None)
                            {
                                return new TrackingInfo { trackingNumber = trackingNumber, carrierCode = carrierCode };
                            }
                        }
                    }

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
                m_Logger.Error("getTrackingInfo() failed", ex);
            }
            return null;
        }

        /// <summary>
        /// Makes sure mAccessToken is set before a request, rebuilding it from
        /// ServiceContext.AccessToken when needed. With no stored token it throws
        /// UnauthorizedException, which reaches every caller of createRequest.
        /// </summary>
        private void checkAccessToken()
        {
            if (mAccessToken == null)
            {
                if (ServiceContext.AccessToken != null)
                {
                    mAccessToken = "Basic " + ServiceContext.AccessToken;
                }
                else
                {
                    throw new UnauthorizedException(ServiceType.ShipStation);
                }
            }
        }

        /// <summary>
        /// Builds a GET request for ServiceContext.ApiUrl plus the given path and query, carrying
        /// the cached Authorization header. Because checkAccessToken runs first, every request made
        /// here either has a header or is never created.
        /// </summary>
        private HttpWebRequest createRequest(string pathAndQuery)
        {
            checkAccessToken();

            string url = ServiceContext.ApiUrl + pathAndQuery;

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "GET";
            request.Headers.Set("Authorization", mAccessToken);
            // The URL is logged; the header is not.
            m_Logger.Info("Url: " + url);

            return request;
        }

        /// <summary>
        /// Number of retries after the first attempt. retryCnt runs from 0 to 4 on the retries, so
        /// there are at most six attempts and five 200 ms pauses, about one second of waiting,
        /// before UnavailableException.
        /// </summary>
        private static int MaxRetryCnt = 5;
        /// <summary>
        /// Sends the request and returns the body for status 200 or 201, throws
        /// UnauthorizedException for 401, and returns null for other statuses, protocol errors and
        /// unexpected exceptions. Only connection-level WebExceptions are retried.
        /// </summary>
        private string getResponseString(HttpWebRequest request)
        {
            int retryCnt = 0;
            while (true)
            {
                try
                {
                    using (HttpWebResponse response = HttpUtils.GetHttpResponse(request))
                    {
                        // Any response marks the connection as available, whatever its status.
                        mIsConnectionAvaliable = true;
                        string responseString = null;
                        // The body is read before the status check so that it can be logged for
                        // error statuses.
                        using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            responseString = streamReader.ReadToEnd();
                        }
                        if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                        {
                            return responseString;
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            m_Logger.Warn("Unauthorized: " + responseString);
                            throw new UnauthorizedException(ServiceType.ShipStation);
                        }
                        else
                        {
                            m_Logger.Error("StatusCode: " + response.StatusCode + " Response: " + responseString);
                            return null;
                        }
                    }
                }
                catch (WebException ex)
                {
                    // ProtocolError means the server answered with an error status; that case is
                    // not retried and gives null.
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        m_Logger.Error("getResponseString() failed", ex);
                        return null;
                    }
                    else
                    {
                        if (retryCnt++ < MaxRetryCnt)
                        {
                            System.Threading.Thread.Sleep(200);
                            // A new request is built with the same URI, method and Authorization
                            // header, because a request object that has already been sent cannot
                            // be sent again.
                            HttpWebRequest retryRequest = (HttpWebRequest)HttpWebRequest.Create(request.RequestUri);
                            retryRequest.Method = request.Method;
                            retryRequest.Headers.Set("Authorization", request.Headers["Authorization"]);
                            request = retryRequest;
                        }
                        else
                        {
                            // After the last retry the connection is marked unavailable. The
                            // exception thrown from this catch block leaves the loop, because the
                            // sibling catch clauses do not handle it.
                            mIsConnectionAvaliable = false;
                            throw new UnavailableException(ServiceType.ShipStation, false);
                        }
                    }
                }
                catch (UnauthorizedException)
                {
                    // This clause keeps the UnauthorizedException thrown for a 401 above from
                    // being swallowed by the general handler below.
                    throw;
                }
                catch (Exception ex)
                {
                    m_Logger.Error("getResponseString() failed", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Carries the result of getTrackingInfo; carrierCode starts as None.
        /// </summary>
        private class TrackingInfo
        {
            public string trackingNumber;
            public CarrierCode carrierCode = CarrierCode.None;
        }
    }
}
