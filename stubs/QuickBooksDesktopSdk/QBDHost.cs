/*
 * Stands in for the QuickBooks Desktop program behind the SDK: holds a company data file (qbXML 5.0 "...Ret"
 * records under one root; path from QBD_COMPANY_FILE, default ~/.qbd-stub/QBDCompany.xml, seeded on first use from
 * the QBDCompany.xml next to this assembly) and answers
 * the qbXML query requests (InvoiceQueryRq, PurchaseOrderQueryRq, CustomerQueryRq, VendorQueryRq, EntityQueryRq,
 * ItemQueryRq, TermsQueryRq, CompanyQueryRq; filters TxnID, ListID, FullName, RefNumber, ModifiedDateRangeFilter,
 * IncludeLineItems, IncludeRetElement) and the data-event subscription requests (DataEventSubscriptionAddRq,
 * DataEventSubscriptionQueryRq, SubscriptionDelRq; kept in <company file>.subscriptions.xml).
 * QuickBooks is "not running" while the company file is missing: BeginSession then fails with 0x80040408.
 * A timer watches the company file; each transaction added or modified there is told to the subscribers of its
 * type and operation through their COM callback (CoCreateInstance of the subscribed CLSID, IQBEventCallback.inform).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using QBSDKEVENTLib;

namespace QuickBooksDesktopSdk
{
    public class QBDHost
    {
        public const int E_CONNECTION = unchecked((int)0x80040400);
        public const int E_CANNOT_START_QB = unchecked((int)0x80040408);
        public const int E_BAD_TICKET = unchecked((int)0x80040416);
        const uint CLSCTX_LOCAL_SERVER = 4;

        public static readonly QBDHost Instance = new QBDHost();

        private readonly object mLock = new object();
        private readonly HashSet<string> mTickets = new HashSet<string>();
        private Dictionary<string, string> mKnownTxns;
        private DateTime mFileTime;
        private Timer mWatcher;

        private QBDHost()
        {
            CompanyFile = Environment.GetEnvironmentVariable("QBD_COMPANY_FILE");
            if (string.IsNullOrEmpty(CompanyFile))
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".qbd-stub");
                CompanyFile = Path.Combine(dir, "QBDCompany.xml");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    File.Copy(Path.Combine(Path.GetDirectoryName(typeof(QBDHost).Assembly.Location), "QBDCompany.xml"), CompanyFile);
                }
            }
            mKnownTxns = File.Exists(CompanyFile) ? readTxns(loadCompany()) : null;
            mFileTime = fileTime();
            mWatcher = new Timer(o => CheckForChanges(), null, 1000, 1000);
        }

        public string CompanyFile { get; private set; }

        public string SubscriptionsFile { get { return CompanyFile + ".subscriptions.xml"; } }

        public string BeginSession(string appName)
        {
            lock (mLock)
            {
                if (!File.Exists(CompanyFile))
                    throw new COMException("Could not start QuickBooks.", E_CANNOT_START_QB);
                string ticket = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
                mTickets.Add(ticket);
                return ticket;
            }
        }

        public void EndSession(string ticket)
        {
            lock (mLock)
                mTickets.Remove(ticket);
        }

        public string ProcessRequest(string ticket, string inputRequest)
        {
            lock (mLock)
            {
                if (ticket == null || !mTickets.Contains(ticket))
                    throw new COMException("The ticket parameter is invalid.", E_BAD_TICKET);
                if (!File.Exists(CompanyFile))
                    throw new COMException("Could not start QuickBooks.", E_CANNOT_START_QB);
                var request = loadRequest(inputRequest, "QBXMLMsgsRq");
                var company = loadCompany();
                var response = createResponse("QBXMLMsgsRs");
                foreach (XmlElement rq in request.ChildNodes.OfType<XmlElement>())
                    response.AppendChild(answerQuery(response.OwnerDocument, company, rq));
                return response.OwnerDocument.OuterXml;
            }
        }

        public string ProcessSubscription(string inputRequest)
        {
            lock (mLock)
            {
                var request = loadRequest(inputRequest, "QBXMLSubscriptionMsgsRq");
                var subscriptions = loadSubscriptions();
                var response = createResponse("QBXMLSubscriptionMsgsRs");
                var doc = response.OwnerDocument;
                foreach (XmlElement rq in request.ChildNodes.OfType<XmlElement>())
                {
                    string rsName = rq.Name.Substring(0, rq.Name.Length - 2) + "Rs";
                    if (rq.Name == "DataEventSubscriptionAddRq")
                    {
                        var add = child(rq, "DataEventSubscriptionAdd");
                        string id = text(add, "SubscriberID");
                        if (findSubscription(subscriptions, id) != null)
                        {
                            response.AppendChild(status(doc, rsName, 3100, "Error", "The subscriber ID \"" + id + "\" is already in use."));
                            continue;
                        }
                        var ret = subscriptions.OwnerDocument.CreateElement("DataEventSubscriptionRet");
                        appendText(ret, "SubscriberID", id);
                        appendText(ret, "TimeCreated", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                        foreach (XmlElement e in add.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "SubscriberID"))
                            ret.AppendChild(subscriptions.OwnerDocument.ImportNode(e, true));
                        subscriptions.AppendChild(ret);
                        subscriptions.OwnerDocument.Save(SubscriptionsFile);
                        response.AppendChild(status(doc, rsName, 0, "Info", "Status OK")).AppendChild(doc.ImportNode(ret, true));
                    }
                    else if (rq.Name == "DataEventSubscriptionQueryRq")
                    {
                        string id = text(rq, "SubscriberID");
                        var found = subscriptions.ChildNodes.OfType<XmlElement>().Where(e => id == null || text(e, "SubscriberID") == id).ToList();
                        if (found.Count == 0)
                        {
                            response.AppendChild(status(doc, rsName, 1, "Info", "A query request did not find a matching object in QuickBooks"));
                            continue;
                        }
                        var rs = response.AppendChild(status(doc, rsName, 0, "Info", "Status OK"));
                        foreach (var e in found)
                            rs.AppendChild(doc.ImportNode(e, true));
                    }
                    else if (rq.Name == "SubscriptionDelRq")
                    {
                        var found = findSubscription(subscriptions, text(rq, "SubscriberID"));
                        if (found == null || text(rq, "SubscriptionType") != "Data")
                        {
                            response.AppendChild(status(doc, rsName, 1, "Info", "No subscription of this type for this subscriber."));
                            continue;
                        }
                        subscriptions.RemoveChild(found);
                        subscriptions.OwnerDocument.Save(SubscriptionsFile);
                        var rs = response.AppendChild(status(doc, rsName, 0, "Info", "Status OK"));
                        appendText((XmlElement)rs, "SubscriptionType", "Data");
                    }
                    else
                        throw new COMException("QuickBooks found an error when parsing the provided XML text stream.", E_CONNECTION);
                }
                return doc.OuterXml;
            }
        }

        /// <summary>Looks for added or modified transactions in the company file and informs their subscribers.</summary>
        public void CheckForChanges()
        {
            List<KeyValuePair<XmlElement, string>> events = new List<KeyValuePair<XmlElement, string>>();
            List<XmlElement> subscribers;
            lock (mLock)
            {
                var time = fileTime();
                if (time == mFileTime)
                    return;
                mFileTime = time;
                if (!File.Exists(CompanyFile))
                    return;
                Dictionary<string, string> txns;
                XmlElement company;
                try
                {
                    company = loadCompany();
                    txns = readTxns(company);
                }
                catch (XmlException)
                {
                    mFileTime = DateTime.MinValue; // written half-way: read again on the next tick
                    return;
                }
                var known = mKnownTxns ?? new Dictionary<string, string>();
                foreach (XmlElement ret in company.ChildNodes.OfType<XmlElement>())
                {
                    string id = text(ret, "TxnID");
                    if (id == null)
                        continue;
                    string old;
                    if (!known.TryGetValue(id, out old))
                        events.Add(new KeyValuePair<XmlElement, string>(ret, "Add"));
                    else if (old != text(ret, "TimeModified"))
                        events.Add(new KeyValuePair<XmlElement, string>(ret, "Modify"));
                }
                mKnownTxns = txns;
                subscribers = events.Count == 0 ? new List<XmlElement>() : loadSubscriptions().ChildNodes.OfType<XmlElement>().ToList();
            }
            foreach (var sub in subscribers)
            {
                var wanted = sub.GetElementsByTagName("TxnEventSubscription").OfType<XmlElement>().ToList();
                foreach (var ev in events)
                {
                    string type = ev.Key.Name.Substring(0, ev.Key.Name.Length - 3);
                    if (!wanted.Any(w => w.GetElementsByTagName("TxnEventType").OfType<XmlElement>().Any(t => t.InnerText == type)
                        && w.GetElementsByTagName("TxnEventOperation").OfType<XmlElement>().Any(o => o.InnerText == ev.Value)))
                        continue;
                    inform(text(child(sub, "COMCallbackInfo"), "CLSID"), eventMessage(type, ev.Value, text(ev.Key, "TxnID")));
                }
            }
        }

        private static void inform(string clsid, string message)
        {
            Guid cls = new Guid(clsid);
            Guid iid = typeof(IQBEventCallback).GUID;
            IntPtr unk;
            int hr = CoCreateInstance(ref cls, IntPtr.Zero, CLSCTX_LOCAL_SERVER, ref iid, out unk);
            if (hr != 0)
            {
                Console.Error.WriteLine("QuickBooks Desktop stand-in: callback " + clsid + " not reachable (0x" + hr.ToString("X8") + ")");
                return;
            }
            var callback = (IQBEventCallback)Marshal.GetObjectForIUnknown(unk);
            Marshal.Release(unk);
            callback.inform(message);
        }

        private static string eventMessage(string type, string operation, string txnId)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"5.0\""));
            var ev = doc.AppendChild(doc.CreateElement("QBXML")).AppendChild(doc.CreateElement("QBXMLEvents")).AppendChild(doc.CreateElement("TxnEvent")) as XmlElement;
            appendText(ev, "TxnEventType", type);
            appendText(ev, "TxnEventOperation", operation);
            appendText(ev, "TxnID", txnId);
            return doc.OuterXml;
        }

        private XmlElement answerQuery(XmlDocument doc, XmlElement company, XmlElement rq)
        {
            if (!rq.Name.EndsWith("QueryRq"))
                throw new COMException("QuickBooks found an error when parsing the provided XML text stream.", E_CONNECTION);
            string type = rq.Name.Substring(0, rq.Name.Length - "QueryRq".Length);
            string rsName = type + "QueryRs";
            var found = company.ChildNodes.OfType<XmlElement>().Where(e => isRetOf(type, e.Name) && matches(rq, e)).ToList();
            if (found.Count == 0)
                return status(doc, rsName, 1, "Info", "A query request did not find a matching object in QuickBooks");
            var rs = status(doc, rsName, 0, "Info", "Status OK");
            string includeLines = text(rq, "IncludeLineItems");
            var retElements = rq.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "IncludeRetElement").Select(e => e.InnerText).ToList();
            foreach (var e in found)
            {
                var ret = (XmlElement)doc.ImportNode(e, true);
                if (includeLines != "1" && includeLines != "true")
                    foreach (var line in ret.ChildNodes.OfType<XmlElement>().Where(c => c.Name.EndsWith("LineRet")).ToList())
                        ret.RemoveChild(line);
                if (retElements.Count > 0)
                    foreach (var c in ret.ChildNodes.OfType<XmlElement>().Where(c => !retElements.Contains(c.Name)).ToList())
                        ret.RemoveChild(c);
                rs.AppendChild(ret);
            }
            return rs;
        }

        private static bool isRetOf(string type, string name)
        {
            if (type == "Item")
                return name.StartsWith("Item") && name.EndsWith("Ret");
            if (type == "Entity")
                return name == "CustomerRet" || name == "VendorRet" || name == "EmployeeRet" || name == "OtherNameRet";
            if (type == "Terms")
                return name == "StandardTermsRet" || name == "DateDrivenTermsRet";
            return name == type + "Ret";
        }

        private static bool matches(XmlElement rq, XmlElement ret)
        {
            foreach (var key in new[] { "TxnID", "ListID", "FullName", "RefNumber" })
            {
                var wanted = rq.ChildNodes.OfType<XmlElement>().Where(e => e.Name == key).Select(e => e.InnerText).ToList();
                if (wanted.Count > 0 && !wanted.Contains(text(ret, key)))
                    return false;
            }
            var range = child(rq, "ModifiedDateRangeFilter");
            if (range != null)
            {
                var modified = parseTime(text(ret, "TimeModified"));
                string from = text(range, "FromModifiedDate"), to = text(range, "ToModifiedDate");
                if (from != null && modified < parseTime(from))
                    return false;
                if (to != null && modified > parseTime(to))
                    return false;
            }
            return true;
        }

        private static DateTimeOffset parseTime(string s)
        {
            return DateTimeOffset.Parse(s, CultureInfo.InvariantCulture);
        }

        private static XmlElement loadRequest(string xml, string msgsName)
        {
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                throw new COMException("QuickBooks found an error when parsing the provided XML text stream.", E_CONNECTION);
            }
            var msgs = doc.DocumentElement == null ? null : child(doc.DocumentElement, msgsName);
            if (doc.DocumentElement.Name != "QBXML" || msgs == null)
                throw new COMException("QuickBooks found an error when parsing the provided XML text stream.", E_CONNECTION);
            return msgs;
        }

        private static XmlElement createResponse(string msgsName)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            return doc.AppendChild(doc.CreateElement("QBXML")).AppendChild(doc.CreateElement(msgsName)) as XmlElement;
        }

        private static XmlElement status(XmlDocument doc, string name, int code, string severity, string message)
        {
            var rs = doc.CreateElement(name);
            rs.SetAttribute("statusCode", code.ToString());
            rs.SetAttribute("statusSeverity", severity);
            rs.SetAttribute("statusMessage", message);
            return rs;
        }

        private XmlElement loadCompany()
        {
            var doc = new XmlDocument();
            doc.Load(CompanyFile);
            return doc.DocumentElement;
        }

        private XmlElement loadSubscriptions()
        {
            var doc = new XmlDocument();
            if (File.Exists(SubscriptionsFile))
                doc.Load(SubscriptionsFile);
            else
                doc.AppendChild(doc.CreateElement("QBDSubscriptions"));
            return doc.DocumentElement;
        }

        private static XmlElement findSubscription(XmlElement subscriptions, string id)
        {
            return subscriptions.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => text(e, "SubscriberID") == id);
        }

        private static Dictionary<string, string> readTxns(XmlElement company)
        {
            return company.ChildNodes.OfType<XmlElement>().Where(e => text(e, "TxnID") != null)
                .ToDictionary(e => text(e, "TxnID"), e => text(e, "TimeModified"));
        }

        private DateTime fileTime()
        {
            return File.Exists(CompanyFile) ? File.GetLastWriteTimeUtc(CompanyFile) : DateTime.MinValue;
        }

        private static XmlElement child(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name);
        }

        private static string text(XmlElement parent, string name)
        {
            var e = child(parent, name);
            return e == null ? null : e.InnerText;
        }

        private static void appendText(XmlElement parent, string name, string value)
        {
            parent.AppendChild(parent.OwnerDocument.CreateElement(name)).InnerText = value;
        }

        [DllImport("ole32.dll")]
        private static extern int CoCreateInstance(ref Guid rclsid, IntPtr pUnkOuter, uint dwClsContext, ref Guid riid, out IntPtr ppv);
    }
}
