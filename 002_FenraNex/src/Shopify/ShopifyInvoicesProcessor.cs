/*
 * Connects the invoice service to a Shopify store through its Admin API. It gets an access token
 * through the OAuth code exchange, keeps two order webhooks (create and updated) registered, and
 * converts orders into invoice-shaped XML for the rest of the program. Most requests build an
 * HttpWebRequest that carries the token header and pass it to getResponseString. That method
 * retries transport failures and converts a 401 into UnauthorizedException and repeated connection
 * failure into UnavailableException; other failures become a null result. Shared state lives in
 * ServiceContext: shop name, key, secret, token and the two hook ids. Connect must succeed before
 * the query methods can work, and Initialize later re-verifies the stored hooks and drops the
 * token if it cannot confirm them.
 */
using Commons;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;


namespace FenraNex.Shopify
{
    /// <summary>
    /// Service processor for Shopify. Public query methods fetch orders and enrich them with
    /// customer, product and shop lookups, and webhook bookkeeping keeps the stored ids in line
    /// with what the store reports.
    /// </summary>
    public class ShopifyInvoicesProcessor : ServiceProcessor
    {
        /// <summary>
        /// Wraps the generic context in a ShopifyContext so credentials and hook ids are read
        /// through one object. It also subscribes to LoggedOut, so a logout immediately empties the
        /// token and HasAccessKey turns false until Connect runs again.
        /// </summary>
        public ShopifyInvoicesProcessor(ServiceContext context)
        : base(ServiceType.Shopify, context)
        {
            ServiceContext = new ShopifyContext(context);

            Context.LoggedOut += (o, ev) => {
                ClearAccessKey();
            };
        }

        /// <summary>
        /// Holds the shop name, API key and secret, token, hook address and hook ids read by every
        /// request builder here. The setter is private, so only the constructor assigns it.
        /// </summary>
        public ShopifyContext ServiceContext
        {
            get;
            private set;
        }


        /// <summary>
        /// Retry budget for getResponseString. Because that loop tests i++ &gt;= MaxRetryCnt after
        /// each transport failure, the value 5 allows six attempts in total: failures one to five
        /// sleep and retry, and the sixth throws UnavailableException.
        /// </summary>
        private static int MaxRetryCnt = 5;

        /// <summary>
        /// Re-validates a stored connection at startup. It does nothing without a token. Otherwise
        /// it confirms both stored webhook ids against the store, recovering ids from the hook list
        /// when possible, and throws UnauthorizedException after clearing the token when a hook
        /// cannot be confirmed.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                if (HasAccessKey())
                {
                    // A token kept from an earlier session is discarded when the user is not
                    // logged in, and Initialize returns quietly without contacting the store.
                    if (!Context.IsLoggedIn())
                    {
                        m_Logger.Warn("Not logged in. Clear access key");
                        ClearAccessKey();
                        return;
                    }

                    bool bFailed = false;

                    try
                    {
                        // The hook list is fetched lazily and at most once, then shared by the
                        // create and updated checks, so a second HTTP call is avoided when both
                        // stored ids fail.
                        Dictionary<string, WebHookInfo> webHooks = null;

                        // CheckWebHook returns false when the stored id is unknown, for example a
                        // 404 that getResponseString turns into null. The fallback adopts the
                        // listed create hook's id only when its address equals the address this
                        // client would register.
                        if (!CheckWebHook("create", ServiceContext.CreateWebHookId))
                        {
                            webHooks = queryWebHooks();
                            if (webHooks != null && webHooks.ContainsKey("create") && webHooks["create"].Url == createWebHookUrl("create"))
                                ServiceContext.CreateWebHookId = webHooks["create"].Id;
                            else
                            {
                                // A create hook pointing at another address is logged and counted
                                // as a failure rather than adopted, because events sent there
                                // would not reach this client.
                                if (webHooks != null && webHooks.ContainsKey("create"))
                                    m_Logger.Warn("Invalid existing create hook: " + webHooks["create"].Url + " != " + createWebHookUrl("create"));
                                // Setting bFailed here also short-circuits the updated check
                                // below, so one missing hook is enough to force a reconnect.
                                bFailed = true;
                            }
                        }

                        if (!bFailed && !CheckWebHook("updated", ServiceContext.UpdatedWebHookId))
                        {
                            // Reuses the list already fetched during the create check when there
                            // was one.
                            if (webHooks == null)
                                webHooks = queryWebHooks();
                            if (webHooks != null && webHooks.ContainsKey("updated") && webHooks["updated"].Url == createWebHookUrl("updated"))
                                ServiceContext.UpdatedWebHookId = webHooks["updated"].Id;
                            else
                            {
                                if (webHooks != null && webHooks.ContainsKey("updated"))
                                    m_Logger.Warn("Invalid existing updated hook: " + webHooks["updated"].Url + " != " + createWebHookUrl("updated"));
                                bFailed = true;
                            }
                        }
                    }
                    catch (UnauthorizedException)
                    {
                        bFailed = true;
                    }

                    // Clearing before throwing means the caller sees UnauthorizedException and
                    // HasAccessKey is already false, so the user has to run Connect again.
                    if (bFailed)
                    {
                        ClearAccessKey();
                        throw new UnauthorizedException(ServiceType.Shopify);
                    }
                }
            }
            catch (UnauthorizedException)
            {
                // Lets the authorization failure reach the caller, including the one thrown just
                // above.
                throw;
            }
            catch (Exception e)
            {
                // Any other error, such as UnavailableException during a network outage or a parse
                // error, is only logged. The token and hook ids stay as they were, so a later
                // Initialize can try again.
                m_Logger.Error("Initialize() failed.", e);
            }
        }

        /// <summary>
        /// Fetches one order in the order XML format by inv.OwnId and builds a new Invoice
        /// document. It copies number, totals, dates, email, customer, addresses, item lines,
        /// subtotal and discount lines, tax detail, shipping cost, and imported Customer and
        /// CompanyInfo elements. It returns null when the order request yields no body.
        /// Authorization and availability failures pass through unchanged, and any other error is
        /// logged and rethrown.
        /// </summary>
        public override XmlDocument QueryInvoiceData(Invoice inv, CancelToken cancelToken)
        {
            try
            {
                // Uses the XML form of the order endpoint, so the fields read below have
                // hyphenated tag names such as total-price, unlike the JSON lookups further down.
                string url = requestUrl + "/orders/" + inv.OwnId + ".xml";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                XmlDocument xmlDocument = null;

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    XmlTextReader xmlReader = new XmlTextReader(new StringReader(responseString));
                    // With no resolver the reader will not fetch DTDs or external entities
                    // referenced in the response body.
                    xmlReader.XmlResolver = null;
                    XmlDocument hooksSrc = new XmlDocument();
                    hooksSrc.Load(xmlReader);
                    // When source saving is enabled, the raw order XML is written to a fixed file
                    // name in the log folder, and each call overwrites the file.
                    if (Context.GetSaveDocumentsSrcData())
                        hooksSrc.Save(Context.GetLogFolder() + "\\shopify_invoice_in.xml");

                    XmlElement rootElement = hooksSrc.DocumentElement;

                    xmlDocument = new XmlDocument();

                    XmlElement invElement = xmlDocument.CreateElement("Invoice");
                    xmlDocument.AppendChild(invElement);

                    XmlUtils.SetElementValue(invElement, "Id", XmlUtils.GetElementValue(rootElement, "id"));

                    // getElementValue trims the value and maps blank to null, so DocNumber is left
                    // out for a blank name. A leading '#' is stripped: "#1001" becomes "1001".
                    string docNum = getElementValue(rootElement, "name");
                    if (docNum != null) {
                        if (docNum.StartsWith("#"))
                            docNum = docNum.Substring(1);

                        XmlUtils.SetElementValue(invElement, "DocNumber", docNum);
                    }

                    string val = XmlUtils.GetElementValue(rootElement, "total-price");
                    // total-price must be present and written with a '.' decimal point, or
                    // decimal.Parse throws and the whole call fails through the general catch. The
                    // parsed value is kept for the tax-rate fallback further down.
                    decimal totalPrice = decimal.Parse(val, CultureInfo.InvariantCulture);

                    XmlUtils.SetElementValue(invElement, "TotalAmt", val);
                    // Balance is set to the full total, so the whole order amount is reported as
                    // outstanding.
                    XmlUtils.SetElementValue(invElement, "Balance", val);

                    val = XmlUtils.GetElementValue(rootElement, "created-at");
                    if (!String.IsNullOrEmpty(val))
                    {
                        // TxnDate is the text before the first 'T' of the timestamp, which is the
                        // date part of an ISO 8601 value. A timestamp with no 'T' produces no
                        // TxnDate.
                        int p = val.IndexOf('T');
                        if (p != -1)
                        {
                            XmlUtils.SetElementValue(invElement, "TxnDate", val.Substring(0, p));
                        }
                    }
                    val = XmlUtils.GetElementValue(rootElement, "created-at");
                    XmlElement metaData = (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("MetaData"));
                    // CreateTime and LastUpdatedTime carry the store's full timestamps unchanged,
                    // time and offset included.
                    XmlUtils.SetElementValue(metaData, "CreateTime", val);
                    XmlUtils.SetElementValue(metaData, "LastUpdatedTime", XmlUtils.GetElementValue(rootElement, "updated-at"));

                    // The order email is added as BillEmail/Address only when it is not blank.
                    val = getElementValue(rootElement, "email");
                    if (val != null)
                    {
                        XmlElement billEmail= (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("BillEmail"));
                        XmlUtils.SetElementValue(billEmail, "Address", val);
                    }

                    // The customer name is taken from the first non-empty source. The default
                    // address company comes first. Otherwise first and last name are joined with
                    // one space ("A" and "B" give "A B"), and when one of them is empty the other
                    // is used alone.
                    XmlElement customerElement = XmlUtils.GetFirstElement(rootElement, "customer");
                    if (customerElement != null)
                    {
                        string customerId = XmlUtils.GetElementValue(customerElement, "id", "").Trim();

                        string customerName = "";

                        var addressElement = XmlUtils.GetFirstElement(customerElement, "default-address");
                        if (addressElement != null)
                            customerName = XmlUtils.GetElementValue(addressElement, "company", "").Trim();

                        if (customerName == "")
                        {
                            customerName = XmlUtils.GetElementValue(customerElement, "first-name", "").Trim();
                            string lastName = XmlUtils.GetElementValue(customerElement, "last-name", "").Trim();

                            if (customerName == "")
                                customerName = lastName;
                            else if (lastName != "")
                                customerName += " " + lastName;
                        }

                        if (!String.IsNullOrEmpty(customerName))
                        {
                            // CustomerRef always holds the constant "1". The readable name travels
                            // in its name attribute.
                            XmlUtils.SetElementValue(invElement, "CustomerRef", "1")
                                .SetAttribute("name", customerName);
                        }

                        // A non-blank customer id triggers a separate customer lookup. The result
                        // belongs to another XmlDocument, so it must go through ImportNode,
                        // because XmlNode.AppendChild rejects nodes created by a different
                        // document.
                        if (customerId != "")
                        {
                            XmlElement customerInfo = queryCustomerInfo(customerId);
                            if (customerInfo != null)
                            {
                                invElement.AppendChild(xmlDocument.ImportNode(customerInfo, true));
                            }
                        }
                    }

                    XmlElement addr = XmlUtils.GetFirstElement(rootElement, "billing-address");
                    if (addr != null)
                    {
                        // Billing and shipping addresses below use the same five fields. Each
                        // source value passes through getElementValue, so blank fields arrive
                        // trimmed or as null.
                        XmlElement billAddr = (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("BillAddr"));
                        XmlUtils.SetElementValue(billAddr, "Line1", getElementValue(addr, "address1"));
                        XmlUtils.SetElementValue(billAddr, "City", getElementValue(addr, "city"));
                        XmlUtils.SetElementValue(billAddr, "Country", getElementValue(addr, "country"));
                        XmlUtils.SetElementValue(billAddr, "CountrySubDivisionCode", getElementValue(addr, "province-code"));
                        XmlUtils.SetElementValue(billAddr, "PostalCode", getElementValue(addr, "zip"));
                    }

                    addr = XmlUtils.GetFirstElement(rootElement, "shipping-address");
                    if (addr != null)
                    {
                        XmlElement billAddr = (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("ShipAddr"));
                        XmlUtils.SetElementValue(billAddr, "Line1", getElementValue(addr, "address1"));
                        XmlUtils.SetElementValue(billAddr, "City", getElementValue(addr, "city"));
                        XmlUtils.SetElementValue(billAddr, "Country", getElementValue(addr, "country"));
                        XmlUtils.SetElementValue(billAddr, "CountrySubDivisionCode", getElementValue(addr, "province-code"));
                        XmlUtils.SetElementValue(billAddr, "PostalCode", getElementValue(addr, "zip"));
                    }

                    XmlElement lineItemsElement = XmlUtils.GetFirstElement(rootElement, "line-items");
                    if (lineItemsElement != null)
                    {
                        // GetElementsByTagName searches all descendants of line-items, not only
                        // direct children, and returns the matches in document order.
                        XmlNodeList children = lineItemsElement.GetElementsByTagName("line-item");

                        for (int i = 0; i < children.Count; i++)
                        {
                            XmlElement lineItemElement = (XmlElement)children[i];
                            XmlElement lineElement = (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("Line"));

                            XmlUtils.SetElementValue(lineElement, "Id", XmlUtils.GetElementValue(lineItemElement, "id"));

                            XmlUtils.SetElementValue(lineElement, "Description", XmlUtils.GetElementValue(lineItemElement, "name"));

                            // bQty and bPrice are true when the field is missing or blank. The
                            // parses below fall back to "0" so they do not throw on a missing
                            // field, but those flags keep the zero out of the output.
                            bool bQty = String.IsNullOrWhiteSpace(XmlUtils.GetElementValue(lineItemElement, "quantity"));
                            bool bPrice = String.IsNullOrWhiteSpace(XmlUtils.GetElementValue(lineItemElement, "price"));

                            decimal price = decimal.Parse(XmlUtils.GetElementValue(lineItemElement, "price", "0"), CultureInfo.InvariantCulture);
                            decimal qty = decimal.Parse(XmlUtils.GetElementValue(lineItemElement, "quantity", "0"), CultureInfo.InvariantCulture);

                            // Amount is written only when both values are present and equals unit
                            // price times quantity. For example, price 2.50 and quantity 3 give
                            // "7.50", because decimal keeps the larger scale.
                            if (!bQty && !bPrice)
                                XmlUtils.SetElementValue(lineElement, "Amount", (price * qty).ToString(CultureInfo.InvariantCulture));
                            // Every item line gets DetailType SalesItemLineDetail and a
                            // SalesItemLineDetail element, even when quantity and price are both
                            // missing.
                            XmlUtils.SetElementValue(lineElement, "DetailType", "SalesItemLineDetail");

                            XmlElement salesItemLineDetail = (XmlElement)lineElement.AppendChild(xmlDocument.CreateElement("SalesItemLineDetail"));
                            if (!bQty)
                                XmlUtils.SetElementValue(salesItemLineDetail, "Qty", qty.ToString(CultureInfo.InvariantCulture));
                            if (!bPrice)
                                XmlUtils.SetElementValue(salesItemLineDetail, "UnitPrice", price.ToString(CultureInfo.InvariantCulture));

                            string productId = XmlUtils.GetElementValue(lineItemElement, "product-id");
                            string variantId = XmlUtils.GetElementValue(lineItemElement, "variant-id");
                            // Each item with a product id costs one extra product request. The
                            // variant id picks which variant's SKU and barcode are used, and
                            // queryProductInfo falls back to the first variant.
                            if (!String.IsNullOrWhiteSpace(productId))
                            {
                                ProductInfo productInfo = queryProductInfo(productId, variantId);
                                if (productInfo != null)
                                {
                                    XmlUtils.SetElementValue(salesItemLineDetail, "Sku", productInfo.Sku);
                                    XmlUtils.SetElementValue(salesItemLineDetail, "Upc", productInfo.Upc);
                                    XmlUtils.SetElementValue(salesItemLineDetail, "Logo", productInfo.Logo);
                                }
                            }
                        }
                    }

                    // Subtotal and total discounts each become a separate Line, appended after all
                    // item lines and distinguished only by their DetailType.
                    val = XmlUtils.GetElementValue(rootElement, "subtotal-price");
                    if (!string.IsNullOrEmpty(val))
                    {
                        XmlElement lineElement = (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("Line"));
                        XmlUtils.SetElementValue(lineElement, "Amount", val);
                        XmlUtils.SetElementValue(lineElement, "DetailType", "SubTotalLineDetail");
                    }

                    val = XmlUtils.GetElementValue(rootElement, "total-discounts");
                    if (!string.IsNullOrEmpty(val))
                    {
                        XmlElement lineElement = (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("Line"));
                        XmlUtils.SetElementValue(lineElement, "Amount", val);
                        XmlUtils.SetElementValue(lineElement, "DetailType", "DiscountLineDetail");
                    }

                    val = XmlUtils.GetElementValue(rootElement, "total-tax");
                    if (!string.IsNullOrEmpty(val))
                    {
                        // total-tax is parsed before the TxnTaxDetail element is built, so a
                        // malformed value fails the call before any tax elements are added.
                        decimal taxVal = decimal.Parse(val, CultureInfo.InvariantCulture);

                        XmlElement txnTaxDetail = (XmlElement)invElement.AppendChild(xmlDocument.CreateElement("TxnTaxDetail"));

                        XmlUtils.SetElementValue(txnTaxDetail, "TotalTax", val);

                        XmlElement taxLine = (XmlElement)(txnTaxDetail.AppendChild(xmlDocument.CreateElement("TaxLine")));
                        XmlElement taxLineDetail = (XmlElement)(taxLine.AppendChild(xmlDocument.CreateElement("TaxLineDetail")));

                        // The tax line is always marked percent based, even when no TaxPercent can
                        // be derived below.
                        XmlUtils.SetElementValue(taxLineDetail, "PercentBased", "true");

                        bool bDone = false;

                        XmlElement taxLinesElement = XmlUtils.GetFirstElement(rootElement, "tax-lines");
                        if (taxLinesElement != null)
                        {
                            // Only the first tax-line is read, and the same local variable is
                            // reused to hold it. Its rate is a fraction: 0.08 times 100 formats as
                            // "8.00", and stripping ".00" leaves "8", while 0.0825 gives "8.25".
                            lineItemsElement = XmlUtils.GetFirstElement(taxLinesElement, "tax-line");
                            if (lineItemsElement != null)
                            {
                                val = XmlUtils.GetElementValue(lineItemsElement, "rate");
                                if (val != null)
                                {
                                    decimal rate = decimal.Parse(val, CultureInfo.InvariantCulture);
                                    XmlUtils.SetElementValue(taxLineDetail, "TaxPercent", (rate * 100).ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                                    bDone = true;
                                }
                            }
                        }

                        // Without a listed rate, the percent is derived on the assumption that
                        // total-price includes the tax. Total 108 and tax 8 give 8 * 100 / (108 -
                        // 8) = 8, written as "8". No TaxPercent is written when the tax is greater
                        // than or equal to the total, which also keeps the divisor from being zero
                        // or negative.
                        if(!bDone && totalPrice > taxVal)
                        {
                            decimal rate = taxVal * 100 / (totalPrice - taxVal);
                            XmlUtils.SetElementValue(taxLineDetail, "TaxPercent", rate.ToString("0.00", CultureInfo.InvariantCulture).Replace(".00", ""));
                        }
                    }

                    XmlElement shippingLinesElement = XmlUtils.GetFirstElement(rootElement, "shipping-lines");
                    if (shippingLinesElement != null)
                    {
                        // ShippingCost takes the price of the first shipping-line only. Further
                        // shipping lines are not added.
                        lineItemsElement = XmlUtils.GetFirstElement(shippingLinesElement, "shipping-line");
                        if (lineItemsElement != null)
                        {
                            val = XmlUtils.GetElementValue(lineItemsElement, "price");
                            if (val != null)
                            {
                                XmlUtils.SetElementValue(invElement, "ShippingCost", val);
                            }
                        }
                    }

                    // Shop details are fetched again for every invoice, and a failed lookup simply
                    // leaves CompanyInfo out.
                    var companyInfo = queryCompanyInfo();
                    if (companyInfo != null)
                    {
                        invElement.AppendChild(xmlDocument.ImportNode(companyInfo, true));
                    }

                    // The converted document is saved beside the raw input when source saving is
                    // enabled.
                    if (Context.GetSaveDocumentsSrcData())
                        xmlDocument.Save(Context.GetLogFolder() + "\\shopify_invoice_out.xml");
                }

                // Null here means the order request returned no body; for example a 404 is turned
                // into null by getResponseString.
                return xmlDocument;
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Unlike QueryChangedInvoices, this method rethrows after logging, so callers see
                // parse and other errors from a single invoice.
                m_Logger.Error("QueryChangedInvoices() failed.", e);
                throw;
            }
        }

        /// <summary>
        /// Lists orders updated since the last stored check time, up to 250 per page, following
        /// pages while they come back full. It returns an Invoices element whose summary Invoice
        /// children hold id, number, total, dates, customer name and at most one line. Errors other
        /// than authorization or availability are logged and give null, as does an empty first
        /// response.
        /// </summary>
        public override XmlElement QueryChangedInvoices(CancelToken cancelToken)
        {
            try
            {
                // The last check time is written with its UTC offset (zzz), for example "+02:00".
                // UrlEncode escapes the '+' and ':' so the offset survives in the query string.
                string strDate = HttpUtility.UrlEncode(Context.GetLastCheckInvoicesDateTime(ServiceType.Shopify).ToString("yyyy-MM-ddTHH:mm:sszzz"));
                // The fields parameter limits each order to the listed attributes. Shipping, tax
                // and address data are therefore not available here and are not read below.
                string url = requestUrl + "/orders.xml?status=all&updated_at_min=" + strDate
                    + "&limit=250&fields=created_at,updated_at,id,name,total_price,customer,line_items";
                m_Logger.Info("QueryChangedInvoices url: " + hideSecret(url));

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    // The new check time is stored as soon as the first page arrives, before any
                    // paging or conversion. The next call asks only for orders updated after this
                    // local moment. When the first request fails, the old time is kept.
                    Context.SetLastCheckInvoicesDateTime(ServiceType.Shopify, DateTime.Now);

                    XmlTextReader xmlReader = new XmlTextReader(new StringReader(responseString));
                    xmlReader.XmlResolver = null;
                    XmlDocument hooksSrc = new XmlDocument();
                    // All pages are merged into this one document, so a single tag search below
                    // sees every fetched order.
                    hooksSrc.Load(xmlReader);

                    // A full page (250 orders) is followed by the next ones, so the new check time skips none.
                    for (int page = 2; hooksSrc.GetElementsByTagName("order").Count == 250 * (page - 1); page++)
                    {
                        // The loop continues only while the merged count is exactly 250 times the
                        // number of pages already fetched. With 250 orders after page 1 it asks
                        // for page 2. If page 2 brings 250 more the count is 500 and page 3
                        // follows, and a page with fewer orders ends the loop. These page requests
                        // set only the user agent and token and rely on the default GET method.
                        request = (HttpWebRequest)WebRequest.Create(url + "&page=" + page);
                        request.UserAgent = "Darwin";
                        request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);
                        XmlDocument nextPage = new XmlDocument();
                        nextPage.Load(new XmlTextReader(new StringReader(getResponseString(request))) { XmlResolver = null });
                        // Each node from the next page is imported into the first document before
                        // appending, since nodes cannot move between XmlDocument instances
                        // directly.
                        foreach (XmlNode order in nextPage.DocumentElement.ChildNodes)
                            hooksSrc.DocumentElement.AppendChild(hooksSrc.ImportNode(order, true));
                    }

                    XmlDocument hooksDoc = new XmlDocument();

                    XmlElement invoicesElement = hooksDoc.CreateElement("Invoices");
                    hooksDoc.AppendChild(invoicesElement);

                    // Every order element in the merged document becomes one Invoice child, in
                    // document order.
                    var invElems = hooksSrc.GetElementsByTagName("order");

                    for (int k=0; k< invElems.Count; k++)
                    {
                        XmlElement rootElement = (XmlElement)invElems[k];

                        XmlElement invElement = (XmlElement)invoicesElement.AppendChild(hooksDoc.CreateElement("Invoice"));

                        XmlUtils.SetElementValue(invElement, "Id", XmlUtils.GetElementValue(rootElement, "id"));

                        string docNum = getElementValue(rootElement, "name");
                        if (docNum != null)
                        {
                            if (docNum.StartsWith("#"))
                                docNum = docNum.Substring(1);

                            XmlUtils.SetElementValue(invElement, "DocNumber", docNum);
                        }

                        // TotalAmt copies the raw total-price text without parsing, so a malformed
                        // value cannot fail this listing.
                        XmlUtils.SetElementValue(invElement, "TotalAmt", XmlUtils.GetElementValue(rootElement, "total-price"));

                        string val = XmlUtils.GetElementValue(rootElement, "created-at");
                        if (!String.IsNullOrEmpty(val))
                        {
                            int p = val.IndexOf('T');
                            if (p != -1)
                            {
                                XmlUtils.SetElementValue(invElement, "TxnDate", val.Substring(0, p));
                            }
                        }

                        XmlElement metaData = (XmlElement)invElement.AppendChild(hooksDoc.CreateElement("MetaData"));
                        // val still holds created-at here. It is null or empty when the order
                        // lacks the field, and in that case TxnDate was also skipped.
                        XmlUtils.SetElementValue(metaData, "CreateTime", val);
                        XmlUtils.SetElementValue(metaData, "LastUpdatedTime", XmlUtils.GetElementValue(rootElement, "updated-at"));

                        XmlElement customerElement = XmlUtils.GetFirstElement(rootElement, "customer");
                        if (customerElement != null)
                        {
                            string customerName = "";

                            var addressElement = XmlUtils.GetFirstElement(customerElement, "default-address");
                            if (addressElement != null)
                                customerName = XmlUtils.GetElementValue(addressElement, "company", "").Trim();

                            // Uses the same name rule as QueryInvoiceData: the default address
                            // company, else first and last name joined with one space, else the
                            // single non-empty part.
                            if (customerName == "")
                            {
                                customerName = XmlUtils.GetElementValue(customerElement, "first-name", "").Trim();
                                string lastName = XmlUtils.GetElementValue(customerElement, "last-name", "").Trim();

                                if (customerName == "")
                                    customerName = lastName;
                                else if (lastName != "")
                                    customerName += " " + lastName;
                            }

                            if (!String.IsNullOrEmpty(customerName))
                            {
                                XmlUtils.SetElementValue(invElement, "CustomerRef", "1")
                                    .SetAttribute("name", customerName);
                            }
                        }

                        // Only the first line item is summarized. Its Description comes from
                        // title, whereas QueryInvoiceData uses the item's name field.
                        var lineItemElement = XmlUtils.GetFirstElement(rootElement, "line-item");
                        if (lineItemElement != null)
                        {
                            XmlElement lineElement = (XmlElement)invElement.AppendChild(hooksDoc.CreateElement("Line"));

                            XmlUtils.SetElementValue(lineElement, "Description", XmlUtils.GetElementValue(lineItemElement, "title"));
                            XmlUtils.SetElementValue(lineElement, "Id", XmlUtils.GetElementValue(lineItemElement, "id"));
                        }
                    }

                    // The returned element is owned by hooksDoc, so a caller placing it in another
                    // document has to import it first.
                    return invoicesElement;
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
            catch (Exception e)
            {
                m_Logger.Error("QueryChangedInvoices() failed.", e);
            }
            // Reached after a swallowed error or when the first request returned no body.
            return null;
        }

        /// <summary>
        /// Returns the shop name from the shop lookup, trimmed, or null when it is blank or the
        /// lookup fails. Only UnauthorizedException propagates; an UnavailableException falls into
        /// the general catch and is logged.
        /// </summary>
        public override string QueryCompanyName()
        {
            try
            {
                XmlElement companyInfo = queryCompanyInfo();
                if (companyInfo != null)
                    return getElementValue(companyInfo, "CompanyName");
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (Exception e)
            {
                m_Logger.Error("QueryCompanyName() failed.", e);
            }
            return null;
        }

        /// <summary>
        /// Always returns null; this service exposes no custom field list.
        /// </summary>
        public override List<string> QueryCustomFieldsList()
        {
            return null;
        }

        /// <summary>
        /// A token counts as present only when it is neither null nor empty. Webhook ids and shop
        /// name are not checked.
        /// </summary>
        public override bool HasAccessKey()
        {
            return !string.IsNullOrEmpty(ServiceContext.AccessToken);
        }

        /// <summary>
        /// Only the token is cleared. The shop name, credentials and stored hook ids stay in
        /// ServiceContext, and Initialize and Connect reconcile those ids later.
        /// </summary>
        public override void ClearAccessKey()
        {
            ServiceContext.AccessToken = null;
        }

        /// <summary>
        /// Returns the Shopify authorization form only for a logged-in user. Otherwise it shows a
        /// blocking warning box and returns null, which callers must handle.
        /// </summary>
        public override Form CreateAuthForm()
        {
            if (Context.IsLoggedIn())
                return new ShopifyAuthForm(this);

            m_Logger.Warn("Not logged in! Stop form creation");
            MessageBox.Show("Please log in to ZenvoRio Cloud Printer Service !", "ZenvoRio: Shopify Connect",
                             MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return null;
        }

        /// <summary>
        /// Deletes both stored webhooks, then revokes the token at the store. Any failure,
        /// including a failed hook deletion, skips the remaining steps and is only logged. The
        /// finally block clears the local token in every case, so the processor always ends up
        /// disconnected locally.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                deleteWebHook(ServiceContext.CreateWebHookId);
                deleteWebHook(ServiceContext.UpdatedWebHookId);

                // The revoke call goes to the plain shop host without key and secret in the URL
                // and is authorized by the token header alone.
                string url = "https://" + ServiceContext.UserShop + ".myshopify.com/admin/oauth/revoke";
                m_Logger.Info("Disconnect url: " + url);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "DELETE";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                // HttpUtils.GetHttpResponse is called directly here, so there is no retry and no
                // mapping of 401 to UnauthorizedException. A non-200 status logs the body and
                // raises an exception, which the catch below logs.
                using (var response = HttpUtils.GetHttpResponse(request))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                        m_Logger.Info("Disconnected");
                    else
                    {
                        string responseString = null;
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            responseString = streamReader.ReadToEnd();
                        }
                        m_Logger.Error("StatusCode: " + response.StatusCode + " Response: " + responseString);
                        throw new Exception("Disconnect failed.");
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("Disconnect() failed", e);
            }
            finally
            {
                ClearAccessKey();
            }
        }

        /// <summary>
        /// Exchanges the OAuth code for an access token, stores it, and then makes sure exactly one
        /// create and one updated hook point at this client's address. It returns true on success
        /// and never returns false: every failure is logged and rethrown to the caller.
        /// </summary>
        public bool Connect(string code)
        {
            try
            {
                string url = "https://" + ServiceContext.UserShop + ".myshopify.com/admin/oauth/access_token" +
                                    "?client_id=" + ServiceContext.ApiKey +
                                    "&client_secret=" + ServiceContext.ApiSecret +
                                    "&code=" + code;

                // hideSecret masks the API secret in the logged URL before the request is created.
                m_Logger.Info("Query access token url: " + hideSecret(url));

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;

                HttpStatusCode statusCode;
                string responseString = null;

                // The body is read whatever the status, so a failed exchange can log the store's
                // error text below.
                using (var response = HttpUtils.GetHttpResponse(request))
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        responseString = streamReader.ReadToEnd();
                    }
                    statusCode = response.StatusCode;
                }

                if (statusCode == HttpStatusCode.OK)
                {
                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);
                    // The token is stored before any webhook call, because queryWebHooks,
                    // deleteWebHook and CreateWebHook all send it in their headers.
                    ServiceContext.AccessToken = (string)data.access_token;

                    bool bNeedClear = false;
                    bool bCreate = false;
                    bool bUpdated = false;

                    // A listed hook whose address matches is reused. A hook for either topic at a
                    // different address sets bNeedClear. If create matches but updated points
                    // elsewhere, both listed hooks are deleted below and both are created fresh.
                    // When the list cannot be read, both hooks are simply created.
                    var webHooks = queryWebHooks();
                    if (webHooks != null)
                    {
                        if (webHooks.ContainsKey("create"))
                        {
                            if (webHooks["create"].Url == createWebHookUrl("create"))
                            {
                                ServiceContext.CreateWebHookId = webHooks["create"].Id;
                                bCreate = true;
                            }
                            else
                            {
                                m_Logger.Warn("Another create hook found: " + webHooks["create"].Url + " != " + createWebHookUrl("create"));
                                bNeedClear = true;
                            }
                        }

                        if (webHooks.ContainsKey("updated"))
                        {
                            if (webHooks["updated"].Url == createWebHookUrl("updated"))
                            {
                                ServiceContext.UpdatedWebHookId = webHooks["updated"].Id;
                                bUpdated = true;
                            }
                            else
                            {
                                m_Logger.Warn("Another updated hook found: " + webHooks["updated"].Url + " != " + createWebHookUrl("updated"));
                                bNeedClear = true;
                            }
                        }
                    }

                    if (bNeedClear)
                    {
                        // Every listed hook is deleted, including a matching one, so the two hooks
                        // are always recreated together.
                        foreach (var wh in webHooks.Values)
                            deleteWebHook(wh.Id);

                        bCreate = false;
                        bUpdated = false;
                    }

                    if (!bCreate)
                        ServiceContext.CreateWebHookId = CreateWebHook("create");

                    if (!bUpdated)
                        ServiceContext.UpdatedWebHookId = CreateWebHook("updated");


                    return true;
                }

                m_Logger.Error("StatusCode: " + statusCode + " Response: " + responseString);
                throw new Exception("Query access token failed.");
            }
            catch (Exception e)
            {
                // A failure after the token was stored leaves it set, unless CreateWebHook's
                // Disconnect already cleared it.
                m_Logger.Error("Connect() failed", e);
                throw;
            }
        }

        /// <summary>
        /// Registers a JSON-format webhook for topic "orders/" + topic at this client's address and
        /// returns the new hook id as text. On any failure it logs, disconnects when a token is
        /// present, and rethrows.
        /// </summary>
        public string CreateWebHook(string topic)
        {
            try
            {
                string url = requestUrl + "/webhooks.json";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                m_Logger.Info("Create web hook url=" + hideSecret(url) + " method=" + request.Method);
                // The address's slashes are written as "\/", a valid JSON escape. The request body
                // is assembled by string concatenation rather than by a serializer.
                string hookUrl = createWebHookUrl(topic).Replace("/", "\\/");
                string postData = "{ \"webhook\": {\"topic\": \"orders\\/" + topic + "\"," +
                                                  "\"address\": \"" + hookUrl + "\"," +
                                                  "\"format\": \"json\"}}";

                m_Logger.Info("Data: " + postData);
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(postData);

                // ContentLength is set from the encoded bytes before the request stream is opened
                // and written.
                request.ContentLength = bytes.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);

                    // The JSON id is numeric, and the string cast turns it into its decimal text,
                    // which is the form later compared in CheckWebHook.
                    return (string)data.webhook.id;
                }

                // When there was no response body, the existing hooks are listed into the log
                // before the failure is raised.
                queryWebHooks();

                throw new Exception("Hook creation failed.");
            }
            catch (Exception e)
            {
                m_Logger.Error("CreateWebHook(" + topic + ") failed", e);
                // Failure here tears the connection down: Disconnect deletes the stored hooks,
                // revokes the token and clears it locally. It runs before the exception is
                // rethrown, so Connect fails with the processor already disconnected.
                if (HasAccessKey())
                    Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Returns true only when the store returns a hook for this id and its id text equals the
        /// given one. A missing hook or any other non-OK status gives false. Every exception is
        /// rethrown, and the general ones are logged first.
        /// </summary>
        public bool CheckWebHook(string topic, string id)
        {
            try
            {
                string url = requestUrl + "/webhooks/" + id + ".json";
                m_Logger.Info("Check web hook url=" + hideSecret(url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);

                    // Both sides are compared as plain strings, so the stored id must match the
                    // decimal text form produced by the JSON cast.
                    bool res = id == (string)data.webhook.id;

                    m_Logger.Info("Check webhook " + topic + " result: " + res.ToString());

                    return res;
                }
                return false;
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception e)
            {
                m_Logger.Error("CheckWebHook(" + topic + ") failed", e);
                throw;
            }
        }

        /// <summary>
        /// Every admin request except Connect and Disconnect is built on this base, which puts the
        /// API key and secret in the URL's user-info part before the shop host.
        /// </summary>
        private string requestUrl
        {
            get
            {
                return "https://" + ServiceContext.ApiKey + ":" + ServiceContext.ApiSecret + "@" + ServiceContext.UserShop + ".myshopify.com/admin";
            }
        }

        /// <summary>
        /// Replaces every occurrence of the API secret with "***" before a URL is logged. Null or
        /// empty input, or an empty secret, returns the input unchanged.
        /// </summary>
        private string hideSecret(string url)
        {
            string secret = ServiceContext.ApiSecret;
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(secret))
                return url;
            return url.Replace(secret, "***");
        }

        /// <summary>
        /// Sends DELETE for one hook id. A non-OK reply, such as 404 for a hook that is already
        /// gone, becomes null in getResponseString and is ignored here. Only exceptions reach the
        /// caller, where they stop Disconnect before the token is revoked.
        /// </summary>
        private void deleteWebHook(string id)
        {
            try
            {
                string url = requestUrl + "/webhooks/" + id + ".json";
                m_Logger.Info("Delete web hook url=" + hideSecret(url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "DELETE";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                getResponseString(request);
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception e)
            {
                m_Logger.Error("deleteWebHook() failed", e);
                throw;
            }
        }

        private string createWebHookUrl(string topic)
        {
            // Connect and Initialize compare listed hook addresses with this exact string, which
            // is HookUrl with the current user id appended as clientid.
            return ServiceContext.HookUrl + "?clientid=" + Context.GetUserID();
        }

        /// <summary>
        /// Trimmed element text, or null when it is missing, empty or only whitespace. Callers test
        /// for null instead of empty strings.
        /// </summary>
        private string getElementValue(XmlElement elem, string name)
        {
            string val = XmlUtils.GetElementValue(elem, name);
            if (!string.IsNullOrWhiteSpace(val))
                val = val.Trim();
            else
                val = null;

            return val;
        }

        /// <summary>
        /// Id and address of one listed hook, used to decide whether an existing hook can be
        /// reused.
        /// </summary>
        private class WebHookInfo
        {
            public string Id;
            public string Url;
        }

        /// <summary>
        /// Lists the store's webhooks into a map keyed "create" or "updated". Hooks for other
        /// topics are skipped, and when two hooks share a topic the later one in the list replaces
        /// the earlier. An empty array gives an empty map. A missing array, no response body or an
        /// ordinary error gives null, while authorization and availability failures are rethrown.
        /// </summary>
        private Dictionary<string, WebHookInfo> queryWebHooks()
        {
            try
            {
                string url = requestUrl + "/webhooks.json";
                m_Logger.Info("Query web hooks url=" + hideSecret(url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.UserAgent = "Darwin";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    m_Logger.Info(responseString);
                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);

                    if (data.webhooks != null && data.webhooks is Newtonsoft.Json.Linq.JArray)
                    {
                        var jA = data.webhooks as Newtonsoft.Json.Linq.JArray;

                        Dictionary<string, WebHookInfo> hooksData = new Dictionary<string, WebHookInfo>();

                        foreach (var jt in jA)
                        {
                            var jO = (Newtonsoft.Json.Linq.JObject)jt;
                            // Casting a JProperty to string yields its value. A hook lacking the
                            // property produces null rather than throwing.
                            var topic = (string)jO.Property("topic");
                            if (topic == "orders/create")
                            {
                                m_Logger.Info("Found create hook: " + (string)jO.Property("id"));
                                hooksData["create"] = new WebHookInfo() { Id = (string)jO.Property("id"), Url = (string)jO.Property("address") };
                            }
                            else if (topic == "orders/updated")
                            {
                                m_Logger.Info("Found updated hook: " + (string)jO.Property("id"));
                                hooksData["updated"] = new WebHookInfo() { Id = (string)jO.Property("id"), Url = (string)jO.Property("address") };
                            }
                        }

                        return hooksData;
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
            catch (Exception e)
            {
                m_Logger.Error("queryWebHooks() failed", e);
            }
            return null;
        }

        /// <summary>
        /// Fetches a customer as JSON and builds a detached Customer element with GivenName,
        /// FamilyName, PrimaryPhone and a BillAddr built from the default address. BillAddr is
        /// added, possibly empty, whenever a default address exists. Ordinary errors give null, so
        /// the invoice is built without customer details.
        /// </summary>
        private XmlElement queryCustomerInfo(string id)
        {
            try
            {
                string url = requestUrl + "/customers/" + id + ".json";
                m_Logger.Info("queryCustomerInfo url: " + hideSecret(url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    m_Logger.Info("Customer info: " + responseString);
                    if (Context.GetSaveDocumentsSrcData())
                        File.WriteAllText(Context.GetLogFolder() + "\\shopify_customer_in.json", responseString);

                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);

                    XmlDocument xmlDocument = new XmlDocument();

                    XmlElement rootElement = xmlDocument.CreateElement("Customer");
                    xmlDocument.AppendChild(rootElement);

                    // If the response has no customer object, the dynamic member access on null
                    // throws a RuntimeBinderException. The general catch logs it and the method
                    // returns null.
                    string value = (string)data.customer.first_name;
                    if (!String.IsNullOrWhiteSpace(value))
                        XmlUtils.SetElementValue(rootElement, "GivenName", value.Trim());

                    value = (string)data.customer.last_name;
                    if (!String.IsNullOrWhiteSpace(value))
                        XmlUtils.SetElementValue(rootElement, "FamilyName", value.Trim());

                    if (data.customer.default_address != null)
                    {
                        value = (string)data.customer.default_address.phone;
                        if (!String.IsNullOrWhiteSpace(value))
                        {
                            XmlElement primaryPhone = (XmlElement)rootElement.AppendChild(xmlDocument.CreateElement("PrimaryPhone"));
                            XmlUtils.SetElementValue(primaryPhone, "FreeFormNumber", value.Trim());
                        }

                        XmlElement addr = (XmlElement)rootElement.AppendChild(xmlDocument.CreateElement("BillAddr"));

                        value = (string)data.customer.default_address.address1;
                        if (!String.IsNullOrWhiteSpace(value))
                            XmlUtils.SetElementValue(addr, "Line1", value.Trim());

                        value = (string)data.customer.default_address.address2;
                        if (!String.IsNullOrWhiteSpace(value))
                            XmlUtils.SetElementValue(addr, "Line2", value.Trim());

                        value = (string)data.customer.default_address.city;
                        if (!String.IsNullOrWhiteSpace(value))
                            XmlUtils.SetElementValue(addr, "City", value.Trim());

                        value = (string)data.customer.default_address.province_code;
                        if (!String.IsNullOrWhiteSpace(value))
                            XmlUtils.SetElementValue(addr, "CountrySubDivisionCode", value.Trim());

                        value = (string)data.customer.default_address.country;
                        if (!String.IsNullOrWhiteSpace(value))
                            XmlUtils.SetElementValue(addr, "Country", value.Trim());

                        value = (string)data.customer.default_address.zip;
                        if (!String.IsNullOrWhiteSpace(value))
                            XmlUtils.SetElementValue(addr, "PostalCode", value.Trim());
                    }

                    if (Context.GetSaveDocumentsSrcData())
                        rootElement.OwnerDocument.Save(Context.GetLogFolder() + "\\shopify_customer_out.xml");

                    return rootElement;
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
            catch (Exception e)
            {
                m_Logger.Error("queryCustomerInfo() failed", e);
            }
            return null;
        }

        /// <summary>
        /// Fetches shop details as JSON and builds a detached CompanyInfo element. CompanyName is
        /// always written, while address, email and phone parts are added only when not blank.
        /// There is no caching: QueryInvoiceData and QueryCompanyName each trigger a fresh request.
        /// </summary>
        private XmlElement queryCompanyInfo()
        {
            try
            {
                string url = requestUrl + "/shop.json";
                m_Logger.Info("queryCompanyInfo url: " + hideSecret(url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    m_Logger.Info("Company info: " + responseString);
                    if (Context.GetSaveDocumentsSrcData())
                        File.WriteAllText(Context.GetLogFolder() + "\\shopify_companyInfo_in.json", responseString);

                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);

                    XmlDocument xmlDocument = new XmlDocument();

                    XmlElement rootElement = xmlDocument.CreateElement("CompanyInfo");
                    xmlDocument.AppendChild(rootElement);

                    XmlUtils.SetElementValue(rootElement, "CompanyName", (string)data.shop.name);

                    XmlElement companyAddr = (XmlElement)rootElement.AppendChild(xmlDocument.CreateElement("CompanyAddr"));

                    string value = (string)data.shop.address1;
                    if (value != null && !string.IsNullOrWhiteSpace(value))
                        XmlUtils.SetElementValue(companyAddr, "Line1", value.Trim());

                    value = (string)data.shop.city;
                    if (value != null && !string.IsNullOrWhiteSpace(value))
                        XmlUtils.SetElementValue(companyAddr, "City", value.Trim());

                    value = (string)data.shop.province_code;
                    if (value != null && !string.IsNullOrWhiteSpace(value))
                        XmlUtils.SetElementValue(companyAddr, "CountrySubDivisionCode", value.Trim());

                    value = (string)data.shop.zip;
                    if (value != null && !string.IsNullOrWhiteSpace(value))
                        XmlUtils.SetElementValue(companyAddr, "PostalCode", value.Trim());

                    value = (string)data.shop.email;
                    if (value != null && !string.IsNullOrWhiteSpace(value))
                    {
                        XmlElement primaryEmailAddr = (XmlElement)rootElement.AppendChild(xmlDocument.CreateElement("Email"));
                        XmlUtils.SetElementValue(primaryEmailAddr, "Address", value.Trim());
                    }

                    value = (string)data.shop.phone;
                    if (value != null && !string.IsNullOrWhiteSpace(value))
                    {
                        XmlElement primaryPhone = (XmlElement)rootElement.AppendChild(xmlDocument.CreateElement("PrimaryPhone"));
                        XmlUtils.SetElementValue(primaryPhone, "FreeFormNumber", value.Trim());
                    }

                    if (Context.GetSaveDocumentsSrcData())
                        rootElement.OwnerDocument.Save(Context.GetLogFolder() + "\\shopify_companyInfo_out.xml");

                    return rootElement;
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
            catch (Exception e)
            {
                m_Logger.Error("queryCompanyInfo() failed", e);
            }
            return null;
        }

        /// <summary>
        /// Per-product lookup result. Any field may stay null when the store has no usable value.
        /// </summary>
        private class ProductInfo
        {
            public string Sku;
            public string Upc;
            public string Logo;
        }

        /// <summary>
        /// Picks the product variant whose id equals variantId, compared case-insensitively, or
        /// else the first variant. The barcode becomes Upc when StringUtils.IsUpcString accepts it.
        /// Otherwise it serves as the Sku only when the variant's own sku is blank. Logo is the
        /// first image's src. For example, a blank sku and barcode "ABC-1" that the check rejects
        /// give Sku "ABC-1" and no Upc.
        /// </summary>
        private ProductInfo queryProductInfo(string id, string variantId)
        {
            try
            {
                string url = requestUrl + "/products/" + id + ".json";
                m_Logger.Info("queryProductInfo url: " + hideSecret(url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "GET";
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                request.Headers.Set("X-Shopify-Access-Token", ServiceContext.AccessToken);

                string responseString = getResponseString(request);

                if (responseString != null)
                {
                    m_Logger.Info("Product info: " + responseString);
                    ProductInfo productInfo = new ProductInfo();

                    dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);

                    if (data.product.variants != null && data.product.variants is Newtonsoft.Json.Linq.JArray)
                    {
                        var jarray = data.product.variants as Newtonsoft.Json.Linq.JArray;
                        if (jarray.Count > 0)
                        {
                            Newtonsoft.Json.Linq.JObject jObj = null;
                            if (variantId != null)
                            {
                                foreach (var jt in jarray)
                                {
                                    var variant = (Newtonsoft.Json.Linq.JObject)jt;
                                    // The numeric JSON id is cast to its decimal text so it can be
                                    // compared with the line item's variant-id text.
                                    string val = (string)variant.Property("id");
                                    if (val != null && val.Equals(variantId, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        jObj = variant;
                                        break;
                                    }
                                }
                            }

                            if (jObj == null)
                                jObj = jarray[0] as Newtonsoft.Json.Linq.JObject;

                            if (jObj != null)
                            {
                                var upc = (string)jObj.Property("barcode");
                                bool isUpc = false;

                                if (upc != null)
                                {
                                    upc = upc.Trim();
                                    isUpc = StringUtils.IsUpcString(upc);
                                }

                                productInfo.Sku = (string)jObj.Property("sku");
                                if (!String.IsNullOrWhiteSpace(productInfo.Sku))
                                    productInfo.Sku = productInfo.Sku.Trim();
                                else if (!isUpc && !String.IsNullOrEmpty(upc))
                                    productInfo.Sku = upc;

                                if (isUpc && !String.IsNullOrEmpty(upc))
                                    productInfo.Upc = upc;
                            }
                        }
                    }

                    // Images are read independently of variants, so a product without variants can
                    // still supply a Logo.
                    if (data.product.images != null && data.product.images is Newtonsoft.Json.Linq.JArray)
                    {
                        var images = data.product.images as Newtonsoft.Json.Linq.JArray;
                        if (images.Count > 0)
                        {
                            var image = images[0] as Newtonsoft.Json.Linq.JObject;
                            if (image != null)
                            {
                                var val = (string)image.Property("src");
                                if (!String.IsNullOrWhiteSpace(val))
                                    productInfo.Logo = val.Trim();
                            }
                        }
                    }

                    return productInfo;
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
            catch (Exception e)
            {
                m_Logger.Error("queryProductInfo() failed", e);
            }
            return null;
        }

        /// <summary>
        /// Runs the request and returns its body for status 200 or 201. A 401 raises
        /// UnauthorizedException. Any other status, a WebException with ProtocolError status, or an
        /// unexpected error is logged and gives null. Other WebException statuses, such as connect
        /// failures or timeouts, are retried after a 200 ms pause. Once MaxRetryCnt is used up it
        /// sets mIsConnectionAvaliable to false and throws UnavailableException.
        /// </summary>
        private string getResponseString(HttpWebRequest request)
        {
            int i = 0;

            for (; ; )
            {
                try
                {
                    using (var response = HttpUtils.GetHttpResponse(request))
                    {
                        // Any response, even an error status, shows the host is reachable, so the
                        // flag is set before the status is examined.
                        mIsConnectionAvaliable = true;

                        string responseString = null;

                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            responseString = streamReader.ReadToEnd();
                        }

                        if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                            return responseString;

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            m_Logger.Warn("Unauthorized");
                            throw new UnauthorizedException(ServiceType.Shopify);
                        }
                        else
                            m_Logger.Error("StatusCode: " + response.StatusCode + " Response: " + responseString);
                        // Statuses other than 200, 201 and 401 leave the loop without retrying and
                        // end in the null return below.
                        break;
                    }
                }
                catch (WebException we)
                {
                    if (we.Status == WebExceptionStatus.ProtocolError)
                    {
                        m_Logger.Error("getResponseString() failed", we);
                        // A protocol error carries an HTTP status from the server, so retrying
                        // would not help and null is returned instead.
                        break;
                    }

                    if (i++ >= MaxRetryCnt)
                    {
                        mIsConnectionAvaliable = false;
                        throw new UnavailableException(ServiceType.Shopify, false);
                    }

                    // Five pauses of 200 ms add at most one second of waiting across the six
                    // attempts, on top of each request's own timeout.
                    Thread.Sleep(200);
                }
                catch (UnauthorizedException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    m_Logger.Error("getResponseString() failed", e);
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// One log4net logger per instance, named after this class, shared by every method here.
        /// </summary>
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(ShopifyInvoicesProcessor));
    }
}
