// Stands in for the QuickBooks Online cloud: OAuth 1.0a request/authorize/access token endpoints,
// reconnect/disconnect, and the v3 `query` and `cdc` calls over a company data file, answering the v3 XML
// FenraNex reads. Every request is checked against its OAuth HMAC-SHA1 signature.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using DevDefined.OAuth.Framework;

namespace QuickBooksOnlineStub
{
    public class Program
    {
        const string V3 = "http://schema.intuit.com/finance/v3";

        static string s_DataFile;
        static DateTime s_LoadedStamp;
        static XmlDocument s_Data;
        static bool s_Unauthorized;
        // request token -> secret, verifier
        static Dictionary<string, string[]> s_RequestTokens = new Dictionary<string, string[]>();

        public static void Main(string[] args)
        {
            s_DataFile = Path.GetFullPath(args[0]);
            string prefix = "http://127.0.0.1:" + (args.Length > 1 ? args[1] : "8702") + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("QuickBooks Online stand-in on " + prefix + ", data " + s_DataFile);
            for (;;)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    lock (s_RequestTokens)
                        handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    answer(ctx, 500, "text/plain", ex.Message);
                }
            }
        }

        static void handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string path = req.Url.AbsolutePath.ToLowerInvariant();
            NameValueCollection query = HttpUtility.ParseQueryString(req.Url.Query);
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + req.HttpMethod + " " + req.RawUrl);
            load();
            XmlElement root = s_Data.DocumentElement;

            if (path == "/stub/unauthorized")
            {
                s_Unauthorized = query["on"] == "1";
                answer(ctx, 200, "text/plain", "unauthorized=" + s_Unauthorized);
                return;
            }
            if (path == "/oauth/authorize")
            {
                // The user's consent page: approves at once and sends the browser to the callback.
                string[] rt;
                if (!s_RequestTokens.TryGetValue(query["oauth_token"] ?? "", out rt))
                {
                    answer(ctx, 400, "text/plain", "oauth_problem=token_rejected");
                    return;
                }
                rt[1] = newSecret();
                string cb = rt[2];
                ctx.Response.Redirect(cb + (cb.Contains("?") ? "&" : "?") + "oauth_token=" + query["oauth_token"]
                    + "&oauth_verifier=" + rt[1] + "&realmId=" + root.GetAttribute("realmId") + "&dataSource=QBO");
                ctx.Response.Close();
                return;
            }
            if (path == "/oauth/callback")
            {
                answer(ctx, 200, "text/html", "<html><body>Connected to QuickBooks Online.</body></html>");
                return;
            }

            NameValueCollection oauth = OAuthSigner.ParseHeader(req.Headers["Authorization"]);
            if (oauth.Count == 0)
                foreach (string key in query.AllKeys.Where(k => k != null && k.StartsWith("oauth_")))
                    oauth[key] = query[key];

            if (path == "/oauth/v1/get_request_token")
            {
                if (!verify(req, oauth, ""))
                    return401(ctx, "signature_invalid");
                else
                {
                    string token = newSecret(), secret = newSecret();
                    s_RequestTokens[token] = new string[] { secret, null, oauth["oauth_callback"] };
                    answer(ctx, 200, "text/plain", "oauth_token=" + token + "&oauth_token_secret=" + secret + "&oauth_callback_confirmed=true");
                }
                return;
            }
            if (path == "/oauth/v1/get_access_token")
            {
                string[] rt;
                if (!s_RequestTokens.TryGetValue(oauth["oauth_token"] ?? "", out rt) || !verify(req, oauth, rt[0])
                    || rt[1] == null || rt[1] != oauth["oauth_verifier"])
                    return401(ctx, "token_rejected");
                else
                {
                    s_RequestTokens.Remove(oauth["oauth_token"]);
                    string[] at = issueToken();
                    answer(ctx, 200, "text/plain", "oauth_token=" + at[0] + "&oauth_token_secret=" + at[1]);
                }
                return;
            }

            // Everything below is signed with an access token.
            XmlElement tokenElem = (XmlElement)root.SelectSingleNode("Tokens/Token[@token='" + (oauth["oauth_token"] ?? "").Replace("'", "") + "']");
            if (s_Unauthorized || tokenElem == null || !verify(req, oauth, tokenElem.GetAttribute("secret")))
            {
                return401(ctx, s_Unauthorized ? "token_expired" : "signature_invalid");
                return;
            }

            if (path == "/api/v1/connection/reconnect")
            {
                tokenElem.ParentNode.RemoveChild(tokenElem);
                string[] at = issueToken();
                answer(ctx, 200, "text/xml", "<ReconnectResponse><ErrorMessage/><ErrorCode>0</ErrorCode><ServerTime>" + DateTime.UtcNow.ToString("s")
                    + "</ServerTime><OAuthToken>" + at[0] + "</OAuthToken><OAuthTokenSecret>" + at[1] + "</OAuthTokenSecret></ReconnectResponse>");
                return;
            }
            if (path == "/api/v1/connection/disconnect")
            {
                tokenElem.ParentNode.RemoveChild(tokenElem);
                save();
                answer(ctx, 200, "text/xml", "<PlatformResponse><ErrorMessage/><ErrorCode>0</ErrorCode><ServerTime>" + DateTime.UtcNow.ToString("s") + "</ServerTime></PlatformResponse>");
                return;
            }

            Match m = Regex.Match(path, "^/v3/company/([^/]+)/(query|cdc)$");
            if (!m.Success || m.Groups[1].Value != root.GetAttribute("realmId"))
            {
                answer(ctx, 404, "text/plain", "not found");
                return;
            }

            XmlDocument resp = new XmlDocument();
            XmlElement ir = (XmlElement)resp.AppendChild(resp.CreateElement("IntuitResponse", V3));
            ir.SetAttribute("time", DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture));
            if (m.Groups[2].Value == "query")
            {
                Match q = Regex.Match(query["query"] ?? "", @"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'((?:\\'|[^'])*)')?\s*$", RegexOptions.IgnoreCase);
                if (!q.Success)
                {
                    answer(ctx, 400, "text/plain", "QueryParserError");
                    return;
                }
                List<XmlElement> found = new List<XmlElement>();
                foreach (XmlElement e in root.SelectNodes("Entities/*"))
                {
                    if (!e.LocalName.Equals(q.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (q.Groups[2].Success)
                    {
                        XmlElement f = e.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName.Equals(q.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
                        if (f == null || f.InnerText != q.Groups[3].Value.Replace("\\'", "'"))
                            continue;
                    }
                    found.Add(e);
                }
                ir.AppendChild(queryResponse(resp, found));
            }
            else
            {
                DateTimeOffset since = DateTimeOffset.Parse(query["changedSince"], CultureInfo.InvariantCulture);
                XmlElement cdc = (XmlElement)ir.AppendChild(resp.CreateElement("CDCResponse", V3));
                foreach (string entity in (query["entities"] ?? "").Split(','))
                {
                    List<XmlElement> found = new List<XmlElement>();
                    foreach (XmlElement e in root.SelectNodes("Entities/" + entity + "|Deleted/" + entity))
                    {
                        XmlNode t = e.SelectSingleNode("MetaData/LastUpdatedTime");
                        if (t != null && DateTimeOffset.Parse(t.InnerText, CultureInfo.InvariantCulture) >= since)
                            found.Add(e);
                    }
                    cdc.AppendChild(queryResponse(resp, found));
                }
            }
            answer(ctx, 200, "application/xml", resp.OuterXml);
        }

        static XmlElement queryResponse(XmlDocument resp, List<XmlElement> found)
        {
            XmlElement qr = resp.CreateElement("QueryResponse", V3);
            qr.SetAttribute("startPosition", "1");
            qr.SetAttribute("maxResults", found.Count.ToString());
            qr.SetAttribute("totalCount", found.Count.ToString());
            foreach (XmlElement e in found)
                qr.AppendChild(toV3(resp, e));
            return qr;
        }

        // The data file holds entities without a namespace (easy to edit by hand); answers carry them in the v3 namespace.
        static XmlElement toV3(XmlDocument resp, XmlElement e)
        {
            XmlElement copy = resp.CreateElement(e.LocalName, V3);
            foreach (XmlAttribute a in e.Attributes)
                if (a.Prefix != "xmlns" && a.Name != "xmlns")
                    copy.Attributes.Append(resp.CreateAttribute(a.Prefix, a.LocalName, a.NamespaceURI)).Value = a.Value;
            foreach (XmlNode c in e.ChildNodes)
                copy.AppendChild(c is XmlElement ? toV3(resp, (XmlElement)c) : resp.ImportNode(c, true));
            return copy;
        }

        static bool verify(HttpListenerRequest req, NameValueCollection oauth, string tokenSecret)
        {
            XmlElement root = s_Data.DocumentElement;
            if (oauth["oauth_consumer_key"] != root.GetAttribute("consumerKey") || oauth["oauth_signature"] == null)
                return false;
            Uri uri = new Uri(req.Url.GetLeftPart(UriPartial.Authority) + req.RawUrl);
            string expected = OAuthSigner.Sign(oauth["oauth_signature_method"], OAuthSigner.BaseString(req.HttpMethod, uri, oauth), root.GetAttribute("consumerSecret"), tokenSecret);
            if (expected != oauth["oauth_signature"])
                Console.WriteLine("  signature mismatch");
            return expected == oauth["oauth_signature"];
        }

        static string[] issueToken()
        {
            XmlElement tokens = (XmlElement)s_Data.DocumentElement.SelectSingleNode("Tokens");
            XmlElement t = (XmlElement)tokens.AppendChild(s_Data.CreateElement("Token"));
            t.SetAttribute("token", newSecret());
            t.SetAttribute("secret", newSecret());
            save();
            return new string[] { t.GetAttribute("token"), t.GetAttribute("secret") };
        }

        static string newSecret()
        {
            return Guid.NewGuid().ToString("N");
        }

        static void return401(HttpListenerContext ctx, string problem)
        {
            answer(ctx, 401, "application/xml", "<IntuitResponse xmlns=\"" + V3 + "\"><Fault type=\"AUTHENTICATION\"><Error code=\"3200\"><Message>message=AuthenticationFailed; errorCode=003200; statusCode=401</Message><Detail>" + problem + "</Detail></Error></Fault></IntuitResponse>");
        }

        static void answer(HttpListenerContext ctx, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
            Console.WriteLine("  -> " + status);
        }

        // (Re)reads the data file when it changed on disk. Entities added or changed since the last read get
        // MetaData/LastUpdatedTime = now, entities gone from it move to <Deleted> (status="Deleted"), as the service would record them.
        static void load()
        {
            DateTime stamp = File.GetLastWriteTimeUtc(s_DataFile);
            if (s_Data != null && stamp == s_LoadedStamp)
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(s_DataFile);
            if (s_Data != null)
            {
                Dictionary<string, XmlElement> before = entities(s_Data);
                Dictionary<string, XmlElement> after = entities(doc);
                string now = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
                XmlElement deleted = (XmlElement)doc.DocumentElement.SelectSingleNode("Deleted") ?? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("Deleted"));
                foreach (KeyValuePair<string, XmlElement> p in after)
                {
                    XmlElement old;
                    if (before.TryGetValue(p.Key, out old) && withoutTimes(old) == withoutTimes(p.Value))
                        continue;
                    setTime(p.Value, "LastUpdatedTime", now);
                    if (old == null)
                        setTime(p.Value, "CreateTime", now);
                    XmlNode gone = deleted.SelectSingleNode(p.Value.LocalName + "[Id='" + p.Key.Split(':')[1] + "']");
                    if (gone != null)
                        deleted.RemoveChild(gone);
                }
                foreach (KeyValuePair<string, XmlElement> p in before.Where(b => !after.ContainsKey(b.Key)))
                {
                    XmlElement d = (XmlElement)deleted.AppendChild(doc.CreateElement(p.Value.LocalName));
                    d.SetAttribute("status", "Deleted");
                    d.AppendChild(doc.CreateElement("Id")).InnerText = p.Key.Split(':')[1];
                    setTime(d, "LastUpdatedTime", now);
                }
                s_Data = doc;
                save();
                return;
            }
            s_Data = doc;
            s_LoadedStamp = stamp;
        }

        static Dictionary<string, XmlElement> entities(XmlDocument doc)
        {
            Dictionary<string, XmlElement> result = new Dictionary<string, XmlElement>();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("Entities/*"))
            {
                XmlElement id = e.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == "Id");
                if (id != null)
                    result[e.LocalName + ":" + id.InnerText] = e;
            }
            return result;
        }

        static string withoutTimes(XmlElement e)
        {
            XmlElement copy = (XmlElement)e.CloneNode(true);
            foreach (XmlElement md in copy.ChildNodes.OfType<XmlElement>().Where(c => c.LocalName == "MetaData").ToList())
                copy.RemoveChild(md);
            return copy.OuterXml;
        }

        static void setTime(XmlElement e, string name, string value)
        {
            XmlElement md = e.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == "MetaData")
                ?? (XmlElement)e.AppendChild(e.OwnerDocument.CreateElement("MetaData"));
            XmlElement t = md.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == name)
                ?? (XmlElement)md.AppendChild(e.OwnerDocument.CreateElement(name));
            t.InnerText = value;
        }

        static void save()
        {
            s_Data.Save(s_DataFile);
            s_LoadedStamp = File.GetLastWriteTimeUtc(s_DataFile);
        }
    }
}
