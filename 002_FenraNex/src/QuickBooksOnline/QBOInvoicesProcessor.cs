/*
 * Connects the generic ServiceProcessor contract to an OAuth helper, passing a QBOContext built
 * from the service context into every remote call. QueryChangedInvoices merges changed invoices
 * and purchase orders into one Invoices element. It reshapes each purchase order into an
 * invoice-like element marked with DocType purchase_order. QueryInvoiceData later uses that
 * DocType to choose which document to fetch. LoadCustomFields pulls a PO number out of a fetched
 * document's custom fields.
 */
using Commons;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace FenraNex.QuickBooksOnline
{
    public class QBOInvoicesProcessor : ServiceProcessor
    {
        /// <summary>
        /// Each remote operation below goes through this helper, always with ServiceContext as the
        /// settings and token source.
        /// </summary>
        private OAuthHelper m_OAuthHelper = new OAuthHelper();
        private ILog m_Logger = LogManager.GetLogger(typeof(QBOInvoicesProcessor));

        public QBOInvoicesProcessor(ServiceContext context) : base(ServiceType.QuickBooksOnline , context)
        {
            ServiceContext = new QBOContext(context);
        }

        public QBOContext ServiceContext { get; private set; }

        public override bool IsAvailable()
        {
           // The helper's connection check only runs when the base check passes, because &&
           // short-circuits.
           return base.IsAvailable() && m_OAuthHelper.IsConnectionAvailable() ;
        }

        public override bool RenewToken()
        {
            // Any exception is logged and reported as false, so callers see only success or
            // failure.
            try
            {
                return m_OAuthHelper.RenewToken(ServiceContext);
            }
            catch (Exception ex)
            {
                m_Logger.Error("Renew failed", ex);
            }
            return false;
        }

        public override XmlDocument QueryInvoiceData(Invoice invoice, CancelToken cancelToken)
        {
            // This matches the DocType that QueryChangedInvoices writes for purchase orders. Any
            // other value, including null, is fetched as an invoice.
            if (invoice.DocType == "purchase_order")
            {
                return m_OAuthHelper.GetPurchaseOrder(ServiceContext, invoice.OwnId);
            }
            return m_OAuthHelper.GetInvoice(ServiceContext, invoice.OwnId);
        }


        public override XmlElement QueryChangedInvoices(CancelToken cancelToken)
        {
            // Nodes from the helper's results belong to other documents, so they are imported into
            // this one before being appended.
            var xml = new XmlDocument();
            var xmlInvoices = xml.CreateElement("Invoices");

            var xmlResult = m_OAuthHelper.QueryChangedInvoices(ServiceContext);
            if (xmlResult != null)
            {
                var xmlInvoiceList = xmlResult.GetElementsByTagName("Invoice");

                for (int i = 0; i < xmlInvoiceList.Count; i++)
                {
                    // A deep import copies the whole invoice subtree unchanged.
                    xmlInvoices.AppendChild(xml.ImportNode(xmlInvoiceList.Item(i), true));
                }
            }

            xmlResult = m_OAuthHelper.QueryChangedPurchaseOrders(ServiceContext);
            if (xmlResult != null)
            {
                var purchaseList = xmlResult.GetElementsByTagName("PurchaseOrder");
                int count = purchaseList.Count;

                for (int i = 0; i < count; i++)
                {
                    var order = (XmlElement)purchaseList.Item(i);
                    // A new Invoice element is created per purchase order so consumers can read
                    // both kinds the same way. Only the fields copied below are carried over.
                    var invoice = (XmlElement)xmlInvoices.AppendChild(xml.CreateElement("Invoice"));
                    if (order.HasAttribute("status"))
                    {
                        invoice.SetAttribute("status", order.GetAttribute("status"));
                    }

                    XmlUtils.SetElementValue(invoice, "Id", XmlUtils.GetElementValue(order, "Id"));
                    XmlUtils.SetElementValue(invoice, "DocType", "purchase_order");
                    XmlUtils.SetElementValue(invoice, "DocNumber", XmlUtils.GetElementValue(order, "DocNumber"));
                    XmlUtils.SetElementValue(invoice, "TotalAmt", XmlUtils.GetElementValue(order, "TotalAmt"));
                    XmlUtils.SetElementValue(invoice, "TxnDate", XmlUtils.GetElementValue(order, "TxnDate"));

                    // MetaData is copied whole.
                    var firstElement = XmlUtils.GetFirstElement(order, "MetaData");
                    if (firstElement != null)
                    {
                        invoice.AppendChild(xml.ImportNode(firstElement, true));
                    }

                    firstElement = XmlUtils.GetFirstElement(order, "VendorRef");
                    if (firstElement != null)
                    {
                        // The vendor becomes CustomerRef, with the fixed value "1" and the
                        // vendor's name attribute.
                        XmlUtils.SetElementValue(invoice, "CustomerRef", "1").SetAttribute("name", firstElement.GetAttribute("name"));
                    }

                    // Only the first Line is used. Its Id becomes the Line Id, and its ItemRef
                    // name becomes the Description.
                    firstElement = XmlUtils.GetFirstElement(order, "Line");
                    if (firstElement != null)
                    {
                        var lineElement = (XmlElement)invoice.AppendChild(xml.CreateElement("Line"));

                        XmlUtils.SetElementValue(lineElement, "Id", XmlUtils.GetElementValue(firstElement, "Id"));

                        // firstElement is reused here and now points to the ItemRef inside that
                        // line.
                        firstElement = XmlUtils.GetFirstElement(firstElement, "ItemRef");
                        if (firstElement != null)
                        {
                           XmlUtils.SetElementValue(lineElement, "Description", firstElement.GetAttribute("name"));
                        }

                    }
                }
            }
            // When both queries return null, the result is an empty Invoices element.
            return xmlInvoices;
        }

        public override List<string> QueryCustomFieldsList()
        {
            return m_OAuthHelper.GetCustomFieldsList(ServiceContext);
        }

        public override bool HasAccessKey()
        {
            return ServiceContext.HasAccessKey();
        }

        public override void ClearAccessKey()
        {
            // HasAccessKey treats an expired token as absent, so in that case nothing is cleared.
            if (ServiceContext.HasAccessKey())
            {
                ServiceContext.SetAccessToken(null, null);
            }
        }

        public override Form CreateAuthForm()
        {
            return new QBOAuthForm(ServiceContext);
        }

        public override string QueryCompanyName()
        {
            return m_OAuthHelper.GetCompanyName(ServiceContext);
        }

        public override void Disconnect()
        {
            m_OAuthHelper.DisconnectToken(ServiceContext);
        }

        public override void LoadCustomFields(XmlDocument dataXml, Dictionary<string, string> dict)
        {
            // The prefixes let the XPath queries below match elements in the service's namespace.
            var nsmgr = new XmlNamespaceManager(dataXml.NameTable);
            nsmgr.AddNamespace("x", "http://schema.intuit.com/finance/v3");
            nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            // When no PO field name is configured, nothing is added to dict.
            var poName = ServiceContext.PONumberFieldName;
            if (!string.IsNullOrWhiteSpace(poName))
            {
                XmlNode node = null;
                // Only direct CustomField children of the root are searched. The loop stops at the
                // first field whose Name matches and has a StringValue. A matching field without a
                // StringValue leaves node null, and the search continues.
                foreach (XmlNode field in dataXml.DocumentElement.SelectNodes("x:CustomField", nsmgr))
                {
                    var nameNode = field.SelectSingleNode("x:Name", nsmgr);
                    if (nameNode != null && nameNode.InnerText == poName)
                    {
                        node = field.SelectSingleNode("x:StringValue", nsmgr);
                        if (node != null)
                        {
                            break;
                        }
                    }
                }
                if (node != null)
                {
                    poName = node.InnerText;
                    if (!string.IsNullOrWhiteSpace(poName))
                    {
                        // Dictionary.Add throws ArgumentException if dict already holds a
                        // "purchase_order" key.
                        dict.Add("purchase_order", poName);
                    }
                }
            }
        }
    }
}
