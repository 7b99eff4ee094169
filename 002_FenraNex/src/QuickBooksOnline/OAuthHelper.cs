/*
 * Sends OAuth-signed GET requests to the accounting service's REST API and turns the XML answers
 * into results: custom field names, the company name, change lists of purchase orders and
 * invoices, and translation documents built from a single purchase order or invoice. Each public
 * operation clears m_Cancelled, sets m_InProgress, makes one or more callAPI requests, checks
 * m_Cancelled after most of them, and clears m_InProgress in its finally block.
 * CancelCurrentRequest only raises a flag, so a request already under way still runs to the end
 * and the operation stops at its next check. callAPI retries transport failures and turns them
 * into UnavailableException. It turns HTTP 401 and 403 answers into UnauthorizedException, and
 * most callers let both exceptions through without logging them. The progress, cancel and
 * connection flags are plain instance fields shared by every method, so they describe one
 * operation at a time per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using System.Web;
using log4net;
using DevDefined.OAuth.Consumer;
using DevDefined.OAuth.Framework;
using Commons;

namespace FenraNex.QuickBooksOnline
{
    public class OAuthHelper
    {
        /// <summary>
        /// Returns the text values of the string-type custom fields defined in the company's sales
        /// form preferences, or null when the operation was cancelled during the request.
        /// </summary>
        public List<string> GetCustomFieldsList(QBOContext context)
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                string url;

                // The query text is URL-encoded on its own and appended to the base URL plus
                // company id. The path part is taken as it stands, so QuickBooksQueryURL must
                // already end with the separator that comes before the company id.
                url = context.QuickBooksQueryURL + context.CompanyId + "/query?query=" + HttpUtility.UrlEncode("select * from Preferences");
                XmlDocument responseDoc = callAPI(context, url, true);
                // When the flag was raised during callAPI, the response is ignored and the method
                // falls through to return null.
                if (!m_Cancelled)
                {
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(responseDoc.NameTable);
                    nsmgr.AddNamespace("x", "http://schema.intuit.com/finance/v3");
                    nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    // The XPath keeps only CustomField definitions whose xsi:type contains the
                    // string custom field type name, then reads the StringValue of each nested
                    // CustomField. Both prefixes must be registered in nsmgr, or SelectNodes
                    // throws.
                    XmlNodeList customFields = responseDoc.DocumentElement.SelectNodes("x:QueryResponse/x:Preferences/x:SalesFormsPrefs/x:CustomField[contains(@xsi:type,'StringTypeCustomFieldDefinition')]/x:CustomField/x:StringValue", nsmgr);
                    // A list that matches nothing gives an empty result list rather than null, so
                    // callers can tell "no fields" apart from "cancelled".
                    if (customFields != null)
                    {
                        List<string> fieldList = new List<string>();
                        foreach (XmlNode customField in customFields)
                        {
                            fieldList.Add(customField.InnerText);
                        }

                        return fieldList;
                    }
                }

                return null;
            }
            catch (UnauthorizedException)
            {
                // Authorization and availability failures are rethrown unlogged so the caller can
                // react to each kind separately. Any other exception is logged below and then
                // rethrown.
                throw;
            }
            catch (UnavailableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                m_Logger.Error("GetCustomFieldsList() failed.", ex);
                throw;
            }
            finally
            {
                // Runs on every exit path, including early returns and exceptions, so IsInProgress
                // never stays true after the method leaves.
                m_InProgress = false;
            }
        }

        /// <summary>
        /// Reads CompanyName from the CompanyInfo query. Returns null when cancelled or when the
        /// answer holds no CompanyInfo element, and an empty string when the element exists but has
        /// no CompanyName.
        /// </summary>
        public string GetCompanyName(QBOContext context)
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                XmlDocument responseDoc;
                string url;

                url = context.QuickBooksQueryURL + context.CompanyId + "/query?query=" + HttpUtility.UrlEncode("select * from CompanyInfo");
                responseDoc = callAPI(context, url, true);
                // Cancellation is checked before the response is parsed, so a cancelled call does
                // no XML work.
                if (m_Cancelled)
                    return null;

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(responseDoc.NameTable);
                nsmgr.AddNamespace("x", "http://schema.intuit.com/finance/v3");
                XmlElement companyInfoNode = (XmlElement)responseDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:CompanyInfo", nsmgr);
                if (companyInfoNode == null)
                {
                    // A missing CompanyInfo is logged with the text content of the whole response
                    // to help diagnose the answer, and is reported as null instead of an
                    // exception.
                    m_Logger.Error("companyInfoNode node not found");
                    m_Logger.Info("Invoice xml " + responseDoc.InnerText);
                    return null;
                }

                return XmlUtils.GetElementValue(companyInfoNode, "CompanyName", "");
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // UnavailableException has no catch of its own here, so unlike in the other
                // methods it is logged by this handler before it is rethrown.
                m_Logger.Error("GetCompanyName() failed.", ex);
                throw;
            }
            finally
            {
                m_InProgress = false;
            }
        }

        /// <summary>
        /// Asks the change-data-capture endpoint for purchase orders changed since the stored
        /// checkpoint, then moves the checkpoint forward to the server time in the answer. Returns
        /// the QueryResponse element only when it reports at least one change, and null in every
        /// other case, including cancellation and most failures.
        /// </summary>
        public XmlElement QueryChangedPurchaseOrders(QBOContext context)
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                // The checkpoint is formatted with its UTC offset, for example "+02:00" from zzz,
                // and URL-encoded so that the colons and a leading "+" reach the server unchanged.
                string url = context.QuickBooksQueryURL + context.CompanyId 
                    + "/cdc?entities=PurchaseOrder&changedSince=" 
                    + HttpUtility.UrlEncode(context.TAppContext.GetLastCheckPurchaseOrdersDateTime(ServiceType.QuickBooksOnline).ToString("yyyy-MM-ddTHH:mm:sszzz"));

                m_Logger.Info("Check QBO purchase orders after " + context.TAppContext.GetLastCheckPurchaseOrdersDateTime(ServiceType.QuickBooksOnline).ToString("yyyy-MM-ddTHH:mm:sszzz")); 
                XmlDocument responseDoc = callAPI(context, url, true);
                if (!m_Cancelled)
                {
                    // The stored checkpoint moves to the server's response time before the body is
                    // examined. The next call therefore asks only for changes after this answer,
                    // whether or not the extraction below succeeds.
                    if (responseDoc.DocumentElement.HasAttribute("time"))
                    {
                        string time = responseDoc.DocumentElement.GetAttribute("time");
                        // The ss.FFF pattern accepts up to three optional fractional-second
                        // digits. A time attribute in any other layout makes ParseExact throw, and
                        // that exception reaches the general handler, which logs it and returns
                        // null.
                        context.TAppContext.SetLastCheckPurchaseOrdersDateTime(ServiceType.QuickBooksOnline, DateTime.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.FFFzzz", System.Globalization.CultureInfo.InvariantCulture));
                    }

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(responseDoc.NameTable);
                    nsmgr.AddNamespace("x", "http://schema.intuit.com/finance/v3");
                    XmlNode queryResponseNode = responseDoc.DocumentElement.SelectSingleNode("x:CDCResponse/x:QueryResponse", nsmgr);
                    if (queryResponseNode != null)
                    {
                        // A missing totalCount, or a value of zero or less, counts as "no
                        // changes". For example, totalCount="0" gives null, while totalCount="3"
                        // returns the element. A value that is not numeric makes Convert.ToInt32
                        // throw.
                        if ((queryResponseNode.Attributes["totalCount"] == null) || (Convert.ToInt32(queryResponseNode.Attributes["totalCount"].InnerText) <= 0))
                            queryResponseNode = null;
                    }

                    // The as-cast returns null both for the cases cleared above and for the case
                    // where no QueryResponse was found.
                    return queryResponseNode as XmlElement;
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
                // Unlike the Get methods, this handler does not rethrow. Unexpected failures are
                // only logged, and the caller receives null, which looks the same as "nothing
                // changed".
                m_Logger.Error("cdc() failed.", ex);
            }
            finally
            {
                m_InProgress = false;
            }

            // Reached after a cancellation, because the if block is skipped, and after a failure
            // that was logged and swallowed.
            return null;
        }

        /// <summary>
        /// Same flow as QueryChangedPurchaseOrders, but for Invoice entities, and it reads and
        /// advances the separate invoice checkpoint. A change to one method usually has to be made
        /// in the other as well.
        /// </summary>
        public XmlElement QueryChangedInvoices(QBOContext context)
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                string url = context.QuickBooksQueryURL + context.CompanyId 
                    + "/cdc?entities=Invoice&changedSince=" 
                    + HttpUtility.UrlEncode(context.TAppContext.GetLastCheckInvoicesDateTime(ServiceType.QuickBooksOnline).ToString("yyyy-MM-ddTHH:mm:sszzz"));

                m_Logger.Info("Check QBO invoices after " + context.TAppContext.GetLastCheckInvoicesDateTime(ServiceType.QuickBooksOnline).ToString("yyyy-MM-ddTHH:mm:sszzz"));
                XmlDocument responseDoc = callAPI(context, url, true);
                if (!m_Cancelled)
                {
                    if (responseDoc.DocumentElement.HasAttribute("time"))
                    {
                        string time = responseDoc.DocumentElement.GetAttribute("time");
                        context.TAppContext.SetLastCheckInvoicesDateTime(ServiceType.QuickBooksOnline, DateTime.ParseExact(time, "yyyy-MM-ddTHH:mm:ss.FFFzzz", System.Globalization.CultureInfo.InvariantCulture));
                    }

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(responseDoc.NameTable);
                    nsmgr.AddNamespace("x", "http://schema.intuit.com/finance/v3");
                    XmlNode queryResponseNode = responseDoc.DocumentElement.SelectSingleNode("x:CDCResponse/x:QueryResponse", nsmgr);
                    if (queryResponseNode != null)
                    {
                        if ((queryResponseNode.Attributes["totalCount"] == null) || (Convert.ToInt32(queryResponseNode.Attributes["totalCount"].InnerText) <= 0))
                            queryResponseNode = null;
                    }

                    return queryResponseNode as XmlElement;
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
                // Swallowed like the purchase order variant, so a failure here returns null.
                m_Logger.Error("cdc() failed.", ex);
            }
            finally
            {
                m_InProgress = false;
            }

            return null;
        }

        /// <summary>
        /// Loads one purchase order and rebuilds it as a new document with an Invoice root element
        /// and DocType purchase_order. It copies in the company info, the vendor data under
        /// Customer, the addresses, and lines enriched with SKU or UPC codes. Each lookup that is
        /// needed (company, vendor, items) is a separate API call. Returns null when cancelled,
        /// when the order is not matched exactly once, or when a required node is missing.
        /// </summary>
        public XmlDocument GetPurchaseOrder(QBOContext context, string orderID)
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                string queryUrl;
                string orderUrl;

                queryUrl = context.QuickBooksQueryURL + context.CompanyId + "/query?query=";

                // The id is placed inside a single-quoted literal, so escapeQueryValue
                // backslash-escapes any quote in it before the whole query text is URL-encoded.
                orderUrl = queryUrl + HttpUtility.UrlEncode("select * from PurchaseOrder where Id='" + escapeQueryValue(orderID) + "'");
                XmlDocument orderDoc = callAPI(context, orderUrl, true);
                if (m_Cancelled)
                    return null;

                XmlDocument tOrderDoc = null;

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(orderDoc.NameTable);
                nsmgr.AddNamespace("x", "http://schema.intuit.com/finance/v3");
                XmlNode queryResponseNode = orderDoc.DocumentElement.SelectSingleNode("x:QueryResponse", nsmgr);
                // Only an answer with totalCount exactly 1 is processed. Zero matches, several
                // matches or a missing count all go to the warning branch and return null.
                if ((queryResponseNode != null) && (queryResponseNode.Attributes["totalCount"] != null) && (Convert.ToInt32(queryResponseNode.Attributes["totalCount"].InnerText) == 1))
                {
                    //First we need data from PurchaseOrder
                    XmlElement orderNode = (XmlElement)queryResponseNode.SelectSingleNode("x:PurchaseOrder", nsmgr);
                    // A positive count with no PurchaseOrder element is treated as a malformed
                    // answer. It is logged together with the response text.
                    if (orderNode == null)
                    {
                        m_Logger.Error("Order node not found");
                        m_Logger.Info("Order xml " + orderDoc.InnerText);
                        return null;
                    }

                    // OwnerDocument is the whole query response, so the saved file holds the
                    // complete answer and not just the order node. Later calls in the same run
                    // overwrite the same fixed file name.
                    if (context.TAppContext.GetSaveDocumentsSrcData())
                        orderNode.OwnerDocument.Save(context.TAppContext.GetLogFolder() + @"\qbo_purchaseOrder_in.xml");

                    //Create new document for translation
                    tOrderDoc = new XmlDocument();
                    // The Id, DocNumber, TotalAmt and TxnDate values are copied into the new
                    // document as plain child elements of Invoice.
                    XmlElement invoiceNode = (XmlElement)tOrderDoc.AppendChild(tOrderDoc.CreateElement("Invoice"));
                    XmlUtils.SetElementValue(invoiceNode, "Id", XmlUtils.GetElementValue(orderNode, "Id"));
                    XmlUtils.SetElementValue(invoiceNode, "DocType", "purchase_order");
                    XmlUtils.SetElementValue(invoiceNode, "DocNumber", XmlUtils.GetElementValue(orderNode, "DocNumber"));
                    XmlUtils.SetElementValue(invoiceNode, "TotalAmt", XmlUtils.GetElementValue(orderNode, "TotalAmt"));
                    XmlUtils.SetElementValue(invoiceNode, "TxnDate", XmlUtils.GetElementValue(orderNode, "TxnDate"));

                    // ImportNode with deep set to true copies MetaData into tOrderDoc. A node from
                    // another document cannot be appended directly.
                    XmlElement metaDataNode = XmlUtils.GetFirstElement( orderNode, "MetaData" );
                    if ( metaDataNode != null )
                        invoiceNode.AppendChild( tOrderDoc.ImportNode( metaDataNode, true ) );

                    string companyInfoUrl = queryUrl + HttpUtility.UrlEncode("select * from CompanyInfo");
                    // The company info is fetched again for every order instead of being cached,
                    // and cancellation is checked right after the call.
                    XmlDocument companyInfoDoc = callAPI(context, companyInfoUrl, true);
                    if (m_Cancelled)
                        return null;

                    XmlElement companyInfoNode = (XmlElement)companyInfoDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:CompanyInfo", nsmgr);
                    if (companyInfoNode == null)
                    {
                        m_Logger.Error("CompanyInfo node not found");
                        m_Logger.Info("companyInfoDoc xml " + companyInfoDoc.InnerText);
                        return null;
                    }

                    if (context.TAppContext.GetSaveDocumentsSrcData())
                        companyInfoNode.OwnerDocument.Save(context.TAppContext.GetLogFolder() + @"\qbo_companyInfo.xml");

                    string companyName = XmlUtils.GetElementValue(companyInfoNode, "CompanyName", "");
                    // The company name stored in the application context is refreshed only when it
                    // differs, which keeps it in step with the connected company.
                    if (context.TAppContext.GetCompanyName(ServiceType.QuickBooksOnline) != companyName)
                    {
                        context.TAppContext.SetCompanyName(ServiceType.QuickBooksOnline, companyName);
                    }

                    // A vendor reference is required. Without it no Customer data can be built, so
                    // the whole order is abandoned.
                    XmlElement vendorRefNode = (XmlElement)orderNode.SelectSingleNode("x:VendorRef", nsmgr);
                    if (vendorRefNode == null)
                    {
                        m_Logger.Error("vendorRef node not found");
                        m_Logger.Info("Invoice xml " + orderDoc.InnerText);
                        return null;
                    }

                    string vendorUrl = queryUrl + HttpUtility.UrlEncode("select * from Vendor where Id='" + escapeQueryValue(vendorRefNode.InnerText) + "'");
                    XmlDocument vendorInfoDoc = callAPI(context, vendorUrl, true);
                    if (m_Cancelled)
                        return null;

                    XmlElement vendorInfoNode = (XmlElement)vendorInfoDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:Vendor", nsmgr);
                    if (vendorInfoNode == null)
                    {
                        m_Logger.Error("vendorInfo node not found");
                        m_Logger.Info("vendorInfoDoc xml " + vendorInfoDoc.InnerText);
                        return null;
                    }

                    if (context.TAppContext.GetSaveDocumentsSrcData())
                        vendorInfoNode.OwnerDocument.Save(context.TAppContext.GetLogFolder() + @"\qbo_vendor.xml");

                    // The vendor is presented as the customer: CustomerRef gets the fixed value
                    // "1" and carries the vendor's display name from VendorRef as its name
                    // attribute.
                    XmlUtils.SetElementValue(invoiceNode, "CustomerRef", "1").SetAttribute("name", vendorRefNode.GetAttribute("name"));
                    XmlNode customerNode = invoiceNode.AppendChild(tOrderDoc.CreateElement("Customer"));
                    // Every child of the vendor record is copied under Customer, including any
                    // that are also copied separately below.
                    foreach (XmlNode childNode_ in vendorInfoNode.ChildNodes)
                    {
                        customerNode.AppendChild(tOrderDoc.ImportNode(childNode_, true));
                    }

                    XmlElement emailNode = XmlUtils.GetFirstElement(vendorInfoNode, "PrimaryEmailAddr");
                    if (emailNode != null)
                    {
                        // Only the Address value of PrimaryEmailAddr is kept, wrapped in a new
                        // BillEmail element.
                        XmlUtils.SetElementValue((XmlElement)invoiceNode.AppendChild(tOrderDoc.CreateElement("BillEmail")), "Address", XmlUtils.GetElementValue(emailNode, "Address"));
                    }

                    XmlElement billAddrNode = XmlUtils.GetFirstElement(vendorInfoNode, "BillAddr");
                    if (billAddrNode != null)
                        invoiceNode.AppendChild(tOrderDoc.ImportNode(billAddrNode, true));

                    // DocumentElement is invoiceNode itself, so CompanyInfo and ShipAddr become
                    // siblings of the fields added above.
                    tOrderDoc.DocumentElement.AppendChild(tOrderDoc.ImportNode(companyInfoNode, true));

                    XmlElement shipToAddrNode = XmlUtils.GetFirstElement(orderNode, "ShipAddr");
                    if (shipToAddrNode != null)
                        tOrderDoc.DocumentElement.AppendChild(tOrderDoc.ImportNode(shipToAddrNode, true));

                    //Then we add line information
                    foreach (XmlElement lineNode in orderNode.GetElementsByTagName("Line"))
                    {
                        // GetElementsByTagName searches all descendants of the order, so every
                        // Line element is visited in document order. Each one gets an output Line
                        // with Id, Amount and, when present, Description.
                        XmlElement lineDataNode = (XmlElement)invoiceNode.AppendChild(tOrderDoc.CreateElement("Line"));
                        XmlUtils.SetElementValue(lineDataNode, "Id", XmlUtils.GetElementValue(lineNode, "Id", ""));
                        XmlUtils.SetElementValue(lineDataNode, "Amount", XmlUtils.GetElementValue(lineNode, "Amount", ""));
                        string desc = XmlUtils.GetElementValue(lineNode, "Description", "");
                        if (!string.IsNullOrEmpty(desc))
                            XmlUtils.SetElementValue(lineDataNode, "Description", desc);

                        // Expense lines that refer to an item are changed into the
                        // SalesItemLineDetail shape, with ItemRef, UnitPrice and Qty. Lines
                        // without this detail keep only Id, Amount and Description.
                        XmlElement itemBasedExpenseLineDetailNode2 = XmlUtils.GetFirstElement(lineNode, "ItemBasedExpenseLineDetail");
                        if (itemBasedExpenseLineDetailNode2 != null)
                        {
                            XmlElement salesItemLineDetailNode = (XmlElement)lineDataNode.AppendChild(tOrderDoc.CreateElement("SalesItemLineDetail"));
                            string itemId = null;
                            XmlElement itemRefNode = XmlUtils.GetFirstElement(itemBasedExpenseLineDetailNode2, "ItemRef");
                            if (itemRefNode != null)
                            {
                                itemId = itemRefNode.InnerText;
                                salesItemLineDetailNode.AppendChild(tOrderDoc.ImportNode(itemRefNode, true));

                                // When the line has no description of its own, the item's display
                                // name from the ItemRef name attribute is used in its place.
                                if (string.IsNullOrEmpty(desc))
                                    XmlUtils.SetElementValue(lineDataNode, "Description", itemRefNode.GetAttribute("name"));
                            }

                            XmlUtils.SetElementValue(salesItemLineDetailNode, "UnitPrice", XmlUtils.GetElementValue(itemBasedExpenseLineDetailNode2, "UnitPrice"));
                            XmlUtils.SetElementValue(salesItemLineDetailNode, "Qty", XmlUtils.GetElementValue(itemBasedExpenseLineDetailNode2, "Qty"));

                            if (itemId != null)
                            {
                                // minorversion=4 is appended after the encoded query as a separate
                                // URL parameter. Each line with an item makes its own lookup, even
                                // when items repeat.
                                string itemUrl = queryUrl + HttpUtility.UrlEncode(string.Format("select * from Item where id='{0}'", escapeQueryValue(itemId))) + "&minorversion=4";
                                XmlDocument itemDoc = callAPI(context, itemUrl, true);
                                XmlElement itemInfoNode = (XmlElement)itemDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:Item", nsmgr);
                                if (itemInfoNode != null)
                                {
                                    string sku = XmlUtils.GetElementValue(itemInfoNode, "Sku", "");
                                    if (!string.IsNullOrEmpty(sku))
                                    {
                                        // StringUtils.IsUpcString decides whether the item's Sku
                                        // field goes into the output as Upc or as Sku. An empty
                                        // Sku adds neither.
                                        if (StringUtils.IsUpcString(sku))
                                            XmlUtils.SetElementValue(salesItemLineDetailNode, "Upc", sku);
                                        else
                                            XmlUtils.SetElementValue(salesItemLineDetailNode, "Sku", sku);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The warning covers both a missing count and a count other than 1. tOrderDoc
                    // stays null, and the method returns null.
                    m_Logger.Warn("Null or zero total count in answer");
                }

                // The translated output is saved only when one was built and saving of source data
                // is turned on.
                if (tOrderDoc != null && context.TAppContext.GetSaveDocumentsSrcData())
                    tOrderDoc.Save(context.TAppContext.GetLogFolder() + @"\qbo_purchaseOrder_out.xml");

                return tOrderDoc;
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
                m_Logger.Error("GetPurchaseOrder() failed.", ex);
                throw;
            }
            finally
            {
                m_InProgress = false;
            }
        }

        /// <summary>
        /// Loads one invoice, requires its sales term, company info and customer records, and adds
        /// SKU or UPC codes to its item lines. It then returns a new document whose root is a copy
        /// of the invoice, with Term, CompanyInfo and Customer appended as children. Any missing
        /// required node, a count other than 1 or a cancellation gives null.
        /// </summary>
        public XmlDocument GetInvoice( QBOContext context, string invoiceID )
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                string queryUrl;
                string invoiceUrl;

                queryUrl = context.QuickBooksQueryURL + context.CompanyId + "/query?query=";

                invoiceUrl = queryUrl + HttpUtility.UrlEncode( "select * from Invoice where Id='" + escapeQueryValue( invoiceID ) + "'" );
                XmlDocument invoiceDoc = callAPI( context, invoiceUrl, true );
                if (m_Cancelled)
                    return null;

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(invoiceDoc.NameTable);
                nsmgr.AddNamespace("x", "http://schema.intuit.com/finance/v3");
                XmlNode queryResponseNode = invoiceDoc.DocumentElement.SelectSingleNode("x:QueryResponse", nsmgr);
                // As with purchase orders, exactly one matching invoice is required. Any other
                // count falls through to the warning at the end.
                if ((queryResponseNode != null) && (queryResponseNode.Attributes["totalCount"] != null) && (Convert.ToInt32(queryResponseNode.Attributes["totalCount"].InnerText) == 1))
                {
                    XmlNode invoiceNode = queryResponseNode.SelectSingleNode("x:Invoice", nsmgr);
                    if (invoiceNode == null)
                    {
                        m_Logger.Error("Invoice node not found");
                        m_Logger.Info("Invoice xml " + invoiceDoc.InnerText);
                        return null;
                    }

                    if (context.TAppContext.GetSaveDocumentsSrcData())
                        invoiceNode.OwnerDocument.Save(context.TAppContext.GetLogFolder() + @"\qbo_invoice_in.xml");

                    XmlNode salesTermRefNode = invoiceNode.SelectSingleNode( "x:SalesTermRef", nsmgr );
                    // An invoice without SalesTermRef is rejected and null is returned, because
                    // the term record is part of the output.
                    if ( salesTermRefNode == null )
                    {
                        m_Logger.Error( "SalesTermRef node not found" );
                        m_Logger.Info( "Invoice xml " + invoiceDoc.InnerText );
                        return null;
                    }
           
                    // The term is found by the id held in SalesTermRef, with quotes escaped the
                    // same way as other ids.
                    string termUrl = queryUrl + HttpUtility.UrlEncode("select * from Term where Id='" + escapeQueryValue(salesTermRefNode.InnerText) + "'");
                    XmlDocument termsResDoc = callAPI(context, termUrl, true);
                    if (m_Cancelled)
                        return null;

                    XmlNode termsResNode = termsResDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:Term", nsmgr);
                    if ( termsResNode == null )
                    {
                        m_Logger.Error("Term node not found");
                        m_Logger.Info("termsResDoc xml " + termsResDoc.InnerText);
                        return null;
                    }

                    string companyInfoUrl = queryUrl + HttpUtility.UrlEncode("select * from CompanyInfo");
                    XmlDocument companyInfoDoc = callAPI(context, companyInfoUrl, true);
                    if (m_Cancelled)
                        return null;

                    XmlElement companyInfoNode = (XmlElement)companyInfoDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:CompanyInfo", nsmgr);
                    if (companyInfoNode == null)
                    {
                        m_Logger.Error("CompanyInfo node not found");
                        m_Logger.Info("companyInfoDoc xml " + companyInfoDoc.InnerText);
                        return null;
                    }

                    if (context.TAppContext.GetSaveDocumentsSrcData())
                        companyInfoNode.OwnerDocument.Save(context.TAppContext.GetLogFolder() + @"\qbo_companyInfo.xml");

                    string companyName = XmlUtils.GetElementValue(companyInfoNode, "CompanyName", "");
                    // Refreshes the stored company name only when it has changed, the same as in
                    // GetPurchaseOrder.
                    if (context.TAppContext.GetCompanyName(ServiceType.QuickBooksOnline) != companyName)
                    {
                        context.TAppContext.SetCompanyName(ServiceType.QuickBooksOnline, companyName);
                    }

                    XmlNode customerRefNode = invoiceNode.SelectSingleNode("x:CustomerRef", nsmgr);
                    if ( customerRefNode == null )
                    {
                        m_Logger.Error( "CustomerRef node not found" );
                        m_Logger.Info( "Invoice xml " + invoiceDoc.InnerText );
                        return null;
                    }

                    string customerUrl = queryUrl + HttpUtility.UrlEncode("select * from Customer where Id='" + escapeQueryValue(customerRefNode.InnerText) + "'");
                    XmlDocument customerInfoDoc = callAPI(context, customerUrl, true);
                    if (m_Cancelled)
                        return null;

                    XmlElement customerInfoNode = (XmlElement)customerInfoDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:Customer", nsmgr);
                    if (customerInfoNode == null)
                    {
                        m_Logger.Error("CustomerInfo node not found");
                        m_Logger.Info("customerInfoDoc xml " + customerInfoDoc.InnerText);
                        return null;
                    }

                    if (context.TAppContext.GetSaveDocumentsSrcData())
                        customerInfoNode.OwnerDocument.Save(context.TAppContext.GetLogFolder() + @"\qbo_customer.xml");

                    // The line items are enriched in place in invoiceDoc before the invoice is
                    // copied at the end. ImportNode takes a snapshot, so enrichment done after the
                    // copy would not appear in the output.
                    foreach ( XmlElement lineNode in invoiceDoc.DocumentElement.GetElementsByTagName( "Line" ) )
                    {
                        // Lines with a blank Id are skipped, so only lines that have an Id lead to
                        // item lookups.
                        if ( !string.IsNullOrWhiteSpace( XmlUtils.GetElementValue( lineNode, "Id", "" ) ) )
                        {
                            XmlElement itemDetail = XmlUtils.GetFirstElement( lineNode, "SalesItemLineDetail" );
                            if ( itemDetail != null )
                            {
                                // The item id is the text of ItemRef. An empty value still leads
                                // to a lookup with id=''.
                                string itemId = XmlUtils.GetElementValue( itemDetail, "ItemRef", "" );
                                m_Logger.Info( "Query info by item " + itemId );
                                string itemUrl = queryUrl + HttpUtility.UrlEncode( string.Format( "select * from Item where id='{0}'", escapeQueryValue( itemId ) ) ) + "&minorversion=4";
                                XmlDocument itemInfoDoc = callAPI( context, itemUrl, true );
                                XmlElement itemInfoNode = (XmlElement)itemInfoDoc.DocumentElement.SelectSingleNode("x:QueryResponse/x:Item", nsmgr);
                                if ( itemInfoNode != null )
                                {
                                    string sku = XmlUtils.GetElementValue( itemInfoNode, "Sku", "" );
                                    if ( !string.IsNullOrEmpty( sku ) )
                                    {
                                        if ( StringUtils.IsUpcString( sku ) )
                                            XmlUtils.SetElementValue( itemDetail, "Upc", sku );
                                        else
                                            XmlUtils.SetElementValue( itemDetail, "Sku", sku );
                                    }
                                }
                            }
                        }
                    }

                    // Builds a new document whose root is a deep copy of the invoice element, with
                    // the term, company info and customer records appended after the invoice's own
                    // children.
                    XmlDocument tInvoiceDoc = new XmlDocument();
                    tInvoiceDoc.AppendChild( tInvoiceDoc.ImportNode( invoiceNode, true ) );
                    tInvoiceDoc.DocumentElement.AppendChild( tInvoiceDoc.ImportNode( termsResNode, true ) );
                    tInvoiceDoc.DocumentElement.AppendChild( tInvoiceDoc.ImportNode( companyInfoNode, true ) );
                    tInvoiceDoc.DocumentElement.AppendChild( tInvoiceDoc.ImportNode( customerInfoNode, true ) );

                    if (context.TAppContext.GetSaveDocumentsSrcData())
                        tInvoiceDoc.Save(context.TAppContext.GetLogFolder() + @"\qbo_invoice_out.xml");

                    return tInvoiceDoc;
                }

                m_Logger.Warn("Null or zero total count in answer");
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
            catch ( Exception ex )
            {
                m_Logger.Error( "getInvoice() failed.", ex );
                throw;
            }
            finally
            {
                m_InProgress = false;
            }
        }

        /// <summary>
        /// Asks the service for a renewed access token and stores the new token and secret in the
        /// context. Returns true only when ErrorCode is zero or less and both OAuthToken and
        /// OAuthTokenSecret are present. A positive code, a cancellation or any other failure gives
        /// false.
        /// </summary>
        public bool RenewToken(QBOContext context)
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                // false turns off namespace processing in the reader, which lets the prefix-free
                // XPath paths below match the reconnect answer.
                XmlDocument responseDoc = callAPI(context, context.ReconnectUrl, false);
                XmlNode node = responseDoc.DocumentElement.SelectSingleNode("/ReconnectResponse/ErrorCode");
                if (!m_Cancelled && node != null)
                {
                    // A positive ErrorCode leaves the method without storing anything, so it
                    // reaches the final return false.
                    if (Convert.ToInt32(node.InnerText) > 0)
                    {
                        node = responseDoc.DocumentElement.SelectSingleNode("/ReconnectResponse/ErrorMessage");
                        if (node != null)
                        {
                        }
                    }
                    else
                    {
                        node = responseDoc.DocumentElement.SelectSingleNode("/ReconnectResponse/OAuthToken");
                        if (node != null)
                        {
                            string token = node.InnerText;
                            node = responseDoc.DocumentElement.SelectSingleNode("/ReconnectResponse/OAuthTokenSecret");
                            if (node != null)
                            {
                                // The context is updated only after both values have been read, so
                                // a partial answer never replaces the current token.
                                context.SetAccessToken(token, node.InnerText);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedException)
            {
                // Both exceptions are logged here before being rethrown, unlike the data queries.
                m_Logger.Error("renewToken() unauthorized.");
                throw;
            }
            catch (UnavailableException)
            {
                m_Logger.Error("renewToken() unavailable.");
                throw;
            }
            catch (Exception ex)
            {
                // Other failures, such as a non-numeric ErrorCode, are logged and reported as
                // false.
                m_Logger.Error("renewToken() failed.", ex);
            }
            finally
            {
                m_InProgress = false;
            }

            return false;
        }

        /// <summary>
        /// Calls the disconnect URL and reads the platform answer without namespaces. Returns false
        /// only when ErrorCode is positive and an ErrorMessage is present, or when an unexpected
        /// exception was logged.
        /// </summary>
        public bool DisconnectToken(QBOContext context)
        {
            try
            {
                m_Cancelled = false;
                m_InProgress = true;

                XmlDocument responseDoc = callAPI(context, context.DisconnectUrl, false);
                XmlNode node = responseDoc.DocumentElement.SelectSingleNode("/PlatformResponse/ErrorCode");
                if (!m_Cancelled && node != null)
                {
                    if (Convert.ToInt32(node.InnerText) > 0)
                    {
                        node = responseDoc.DocumentElement.SelectSingleNode("/PlatformResponse/ErrorMessage");
                        if (node != null)
                        {
                            return false;
                        }
                    }
                }

                // Reached when there is no ErrorCode, the code is zero or less, the call was
                // cancelled, or a positive code came without an ErrorMessage. Each of these counts
                // as success.
                return true;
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
                m_Logger.Error("disconnectToken() failed.", ex);
            }
            finally
            {
                m_InProgress = false;
            }

            return false;
        }

        /// <summary>
        /// Has effect only while an operation is running. Each operation clears m_Cancelled when it
        /// starts, so a cancel raised between operations is discarded.
        /// </summary>
        public void CancelCurrentRequest()
        {
            if (m_InProgress)
            {
                m_Cancelled = true;
            }
        }

        public bool IsInProgress()
        {
            return m_InProgress;
        }

        /// <summary>
        /// Lets outside code override the flag, which callAPI otherwise sets to true when a request
        /// is prepared and to false when its retries run out.
        /// </summary>
        public void SetConnectionAvailable(bool value)
        {
            m_IsConnectionAvailable = value;
        }

        public bool IsConnectionAvailable()
        {
            return m_IsConnectionAvailable;
        }

        /// <summary>
        /// Puts a backslash before each single quote so the value stays inside the quoted query
        /// literal, for example O'Neil becomes O\'Neil. Null is returned unchanged.
        /// </summary>
        private static string escapeQueryValue(string value)
        {
            return value == null ? null : value.Replace("'", "\\'");
        }

        /// <summary>
        /// Performs one signed GET and parses the body into an XmlDocument. saveNameSpace chooses
        /// whether namespace processing is on, which decides if prefixed XPath with a namespace
        /// manager or plain paths will match. Transport failures are retried, while HTTP and parse
        /// errors are not.
        /// </summary>
        private XmlDocument callAPI(QBOContext context, string url, bool saveNameSpace)
        {
            int retryCnt = 0;
            for (; ; )
            {
                try
                {
                    // A new consumer context and session are built on every attempt. Credentials
                    // or tokens changed in the context, for example by RenewToken, are therefore
                    // used on the next attempt.
                    var consumerContext = new OAuthConsumerContext
                    {
                        ConsumerKey = context.ConsumerKey,
                        ConsumerSecret = context.ConsumerSecret,
                        SignatureMethod = "HMAC-SHA1"
                    };

                    var session = new OAuthSession(consumerContext, context.RequestUrl,
                        context.UserAuthorizeUrl, context.AccessUrl, context.CallBackUrl);
                    // OAuth parameters travel in the Authorization header instead of the query
                    // string, so the URL built by the caller is sent as it is.
                    session.ConsumerContext.UseHeaderForOAuthParameters = true;
                    session.AccessToken = new TokenBase
                    {
                        Token = context.AccessKey,
                        ConsumerKey = context.ConsumerKey,
                        TokenSecret = context.AccessSecret
                    };
                    var request = session.Request().Get().ForUrl(url).SignWithToken();

                    // The flag is set back to true before the body is read. One successful
                    // preparation after earlier failures restores IsConnectionAvailable.
                    m_IsConnectionAvailable = true;

                    XmlTextReader reader = new XmlTextReader(new StringReader(request.ReadBody()));
                    // Must be set before doc.Load, because the reader applies the setting while
                    // parsing.
                    reader.Namespaces = saveNameSpace;
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);
                    return doc;
                }
                catch (WebException exc)
                {
                    m_Logger.Error("callAPI() failed.", exc);
                    // An HTTP error status is never retried. 401 and 403 become
                    // UnauthorizedException, and any other status rethrows the original
                    // WebException to the caller.
                    if (exc.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse response_ = exc.Response as HttpWebResponse;
                        if (response_ != null)
                        {
                            if ((response_.StatusCode == HttpStatusCode.Unauthorized) ||
                                (response_.StatusCode == HttpStatusCode.Forbidden))
                            {
                                m_Logger.Error("callAPI() failed. Unauthorized.");
                                throw new UnauthorizedException(ServiceType.QuickBooksOnline);
                            }
                        }

                        throw;
                    }

                    // The check uses the count before it is incremented, so the first failure sees
                    // 0 and the sixth sees 5 and throws. That allows six attempts in total, with
                    // five pauses between them.
                    if (retryCnt++ >= MaxRetryCnt)
                    {
                        m_IsConnectionAvailable = false;
                        throw new UnavailableException(ServiceType.QuickBooksOnline, false);
                    }

                    // A fixed 200 ms pause between attempts, so the retries add about one second
                    // before UnavailableException is thrown.
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    // Parse errors and any other non-web failures are logged and rethrown at once,
                    // with no retry.
                    m_Logger.Error("callAPI() failed.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The logger is named after this class.
        /// </summary>
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger( typeof( OAuthHelper ) );
        /// <summary>
        /// True from the start of a public operation until its finally block runs. It is read by
        /// CancelCurrentRequest and IsInProgress.
        /// </summary>
        private bool m_InProgress;
        /// <summary>
        /// Raised by CancelCurrentRequest and checked after API calls. It is cleared at the start
        /// of each public operation.
        /// </summary>
        private bool m_Cancelled;
        /// <summary>
        /// Starts as true. callAPI clears it only after its retries run out.
        /// </summary>
        private bool m_IsConnectionAvailable = true;

        /// <summary>
        /// The number of retries after the first failed attempt, which gives six attempts at most
        /// for transport failures.
        /// </summary>
        private const int MaxRetryCnt = 5;
    }
}
