/*
 * Stand-in for the FreshBooks Classic API 2.1 as 002_FenraNex/src/FreshBooks/FBInvoicesProcessor.cs and
 * FBAuthForm.resx.cs call it: OAuth 1.0 PLAINTEXT (oauth_request.php, oauth_authorize.php, oauth_access.php)
 * and POST /api/2.1/xml-in with invoice.list/get/create/update, client.get, system.current and
 * callback.list/create/verify/delete. callback.create sends FreshBooks' verification notification
 * (name=callback.verify&object_id=..&verifier=..) to the callback uri, and invoice.create/update send
 * name=invoice.create|invoice.update&object_id=<invoice id> to each verified callback of that event,
 * when the uri is on this machine.
 * xml-in needs the Authorization: OAuth header of an issued access token (else 401).
 * Plain HTTP on 127.0.0.1:8705; stubs/tls serves it as https://<shop>.freshbooks.com.
 * All state is the XML data file given as first argument; it is re-read when it changes and written on
 * every change. Dates written "now-2d" / "now-3h" in the file are resolved when it is loaded.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace Stubs.FreshBooks
{
    class Program
    {
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        static string s_File;
        static XmlDocument s_Data;
        static DateTime s_FileTime;
        static readonly object s_Lock = new object();

        static void Main(string[] args)
        {
            s_File = Path.GetFullPath(args.Length > 0 ? args[0] : "data.xml");
            string prefix = "http://127.0.0.1:" + (args.Length > 1 ? args[1] : "8705") + "/";
            load();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("FreshBooks stand-in on " + prefix + " (account " + account() + ", data " + s_File + ")");
            while (true)
            {
                var ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => handle(ctx));
            }
        }

        static void load()
        {
            s_Data = new XmlDocument();
            s_Data.Load(s_File);
            bool changed = false;
            foreach (XmlElement e in s_Data.SelectNodes("//*[not(*)]"))
            {
                var m = Regex.Match(e.InnerText, @"^now(?:([+-][0-9.]+)([dhm]))?$");
                if (m.Success)
                {
                    var t = DateTime.Now;
                    if (m.Groups[1].Success)
                    {
                        double n = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                        t = m.Groups[2].Value == "d" ? t.AddDays(n) : m.Groups[2].Value == "h" ? t.AddHours(n) : t.AddMinutes(n);
                    }
                    e.InnerText = t.ToString(TimeFormat);
                    changed = true;
                }
            }
            if (changed)
                save();
            s_FileTime = File.GetLastWriteTimeUtc(s_File);
        }

        static void save()
        {
            s_Data.Save(s_File);
            s_FileTime = File.GetLastWriteTimeUtc(s_File);
        }

        static XmlElement root { get { return s_Data.DocumentElement; } }
        static string account() { return root.GetAttribute("consumer_key"); }
        static string consumerSecret() { return root.GetAttribute("consumer_secret"); }

        static void handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var reply = new Reply("", "application/xml; charset=utf-8");
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            try
            {
                lock (s_Lock)
                {
                    if (File.GetLastWriteTimeUtc(s_File) != s_FileTime)
                        load();
                    route(req, body, reply);
                }
            }
            catch (Exception e)
            {
                reply.Status = 500;
                reply.Body = fail("Internal error: " + e.Message);
                Console.WriteLine(e);
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + req.HttpMethod + " " + req.Url.PathAndQuery + " " + methodOf(body) + " -> " + reply.Status);
            reply.Send(ctx);
        }

        static string methodOf(string body)
        {
            var m = Regex.Match(body, "<request method=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : "";
        }

        static string response(string status, string inner)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<response xmlns=\"http://www.freshbooks.com/api/\" status=\"" + status + "\">" + inner + "</response>";
        }

        static string ok(string inner) { return response("ok", inner); }

        static string fail(string error) { return response("fail", "<error>" + SecurityElementEscape(error) + "</error>"); }

        static string SecurityElementEscape(string s) { return System.Security.SecurityElement.Escape(s); }

        static string newSecret(int bytes)
        {
            var b = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        static void route(HttpListenerRequest req, string body, Reply r)
        {
            string host = (req.Headers["X-Forwarded-Host"] ?? req.Headers["Host"] ?? "").Split(':')[0];
            if (host.EndsWith(".freshbooks.com", StringComparison.OrdinalIgnoreCase) && !host.Equals(account() + ".freshbooks.com", StringComparison.OrdinalIgnoreCase))
            {
                r.Status = 404;
                r.Body = fail("Account not found.");
                return;
            }
            string path = req.Url.AbsolutePath;
            r.Type = "text/plain; charset=utf-8";
            if (path == "/oauth/oauth_request.php" && req.HttpMethod == "POST")
            {
                oauthRequest(HttpUtility.ParseQueryString(body), r);
                return;
            }
            if (path == "/oauth/oauth_authorize.php" && req.HttpMethod == "GET")
            {
                oauthAuthorize(HttpUtility.ParseQueryString(req.Url.Query), r);
                return;
            }
            if (path == "/oauth/oauth_access.php" && req.HttpMethod == "POST")
            {
                oauthAccess(HttpUtility.ParseQueryString(body), r);
                return;
            }
            r.Type = "application/xml; charset=utf-8";
            if (path == "/api/2.1/xml-in" && req.HttpMethod == "POST")
            {
                if (!authorized(req.Headers["Authorization"]))
                {
                    r.Status = 401;
                    r.Body = fail("Authentication failed.");
                    return;
                }
                var doc = new XmlDocument();
                doc.LoadXml(body);
                api(doc.DocumentElement, r);
                return;
            }
            r.Status = 404;
            r.Body = fail("Not found.");
        }

        // ---- OAuth 1.0 PLAINTEXT ----

        static bool consumerOk(NameValueCollection f, string tokenSecret)
        {
            string sig = f["oauth_signature"] ?? "";
            return f["oauth_consumer_key"] == account() && f["oauth_signature_method"] == "PLAINTEXT"
                && (sig == consumerSecret() + "&" || (tokenSecret != null && sig == consumerSecret() + "&" + tokenSecret));
        }

        static void oauthRequest(NameValueCollection f, Reply r)
        {
            if (!consumerOk(f, null) || string.IsNullOrEmpty(f["oauth_callback"]))
            {
                r.Status = 401;
                r.Body = "oauth_problem=signature_invalid";
                return;
            }
            var t = (XmlElement)root["request_tokens"].AppendChild(s_Data.CreateElement("token"));
            t.SetAttribute("oauth_token", newSecret(10));
            t.SetAttribute("oauth_token_secret", newSecret(10));
            t.SetAttribute("oauth_callback", f["oauth_callback"]);
            save();
            r.Body = "oauth_token=" + t.GetAttribute("oauth_token") + "&oauth_token_secret=" + t.GetAttribute("oauth_token_secret") + "&oauth_callback_confirmed=true";
        }

        static XmlElement requestToken(string token)
        {
            return root["request_tokens"].ChildNodes.OfType<XmlElement>().FirstOrDefault(t => t.GetAttribute("oauth_token") == token);
        }

        // The user signs in and allows access; FreshBooks sends the browser back to the callback with a verifier.
        static void oauthAuthorize(NameValueCollection q, Reply r)
        {
            var t = requestToken(q["oauth_token"]);
            if (t == null)
            {
                r.Status = 400;
                r.Body = "oauth_problem=token_rejected";
                return;
            }
            t.SetAttribute("oauth_verifier", newSecret(8));
            save();
            string cb = t.GetAttribute("oauth_callback");
            r.Status = 302;
            r.Location = cb + (cb.Contains("?") ? "&" : "?") + "oauth_token=" + t.GetAttribute("oauth_token") + "&oauth_verifier=" + t.GetAttribute("oauth_verifier");
        }

        static void oauthAccess(NameValueCollection f, Reply r)
        {
            var t = requestToken(f["oauth_token"]);
            if (t == null || !consumerOk(f, t.GetAttribute("oauth_token_secret")) || f["oauth_verifier"] != t.GetAttribute("oauth_verifier") || !t.HasAttribute("oauth_verifier"))
            {
                r.Status = 401;
                r.Body = "oauth_problem=token_rejected";
                return;
            }
            t.ParentNode.RemoveChild(t);
            var a = (XmlElement)root["access_tokens"].AppendChild(s_Data.CreateElement("token"));
            a.SetAttribute("oauth_token", newSecret(16));
            a.SetAttribute("oauth_token_secret", newSecret(16));
            save();
            r.Body = "oauth_token=" + a.GetAttribute("oauth_token") + "&oauth_token_secret=" + a.GetAttribute("oauth_token_secret");
        }

        static bool authorized(string header)
        {
            if (header == null || !header.StartsWith("OAuth "))
                return false;
            var f = new NameValueCollection();
            foreach (Match m in Regex.Matches(header.Substring(6), "([a-z_]+)=\"([^\"]*)\""))
                f[m.Groups[1].Value] = HttpUtility.UrlDecode(m.Groups[2].Value);
            var a = root["access_tokens"].ChildNodes.OfType<XmlElement>().FirstOrDefault(t => t.GetAttribute("oauth_token") == f["oauth_token"]);
            return a != null && f["oauth_consumer_key"] == account() && f["oauth_signature_method"] == "PLAINTEXT"
                && f["oauth_signature"] == consumerSecret() + "&" + a.GetAttribute("oauth_token_secret");
        }

        // ---- xml-in ----

        static string val(XmlElement e, string name)
        {
            var c = e == null ? null : e.GetElementsByTagName(name).OfType<XmlElement>().FirstOrDefault();
            return c == null ? null : c.InnerText;
        }

        static XmlElement byId(string list, string idName, string id)
        {
            return root[list].ChildNodes.OfType<XmlElement>().FirstOrDefault(e => val(e, idName) == id);
        }

        static int nextId(string list, string idName)
        {
            // Ids are never given twice, also after a delete.
            string key = "last_" + idName;
            int last = root[list].ChildNodes.OfType<XmlElement>().Select(e => int.Parse(val(e, idName))).DefaultIfEmpty(100000).Max();
            last = Math.Max(last, root.HasAttribute(key) ? int.Parse(root.GetAttribute(key)) : 0) + 1;
            root.SetAttribute(key, last.ToString());
            return last;
        }

        static void api(XmlElement req, Reply r)
        {
            string method = req.GetAttribute("method");
            switch (method)
            {
                case "system.current":
                    r.Body = ok(root["system"].OuterXml);
                    return;
                case "client.get":
                    {
                        var c = byId("clients", "client_id", val(req, "client_id"));
                        r.Body = c == null ? fail("Client not found.") : ok(c.OuterXml);
                        return;
                    }
                case "invoice.get":
                    {
                        var inv = byId("invoices", "invoice_id", val(req, "invoice_id"));
                        if (inv == null)
                            r.Body = fail("Invoice not found.");
                        else if (val(inv, "folder") == "deleted")
                            r.Body = fail("Invoice " + val(inv, "invoice_id") + " is deleted.");
                        else
                            r.Body = ok(inv.OuterXml);
                        return;
                    }
                case "invoice.list":
                    invoiceList(req, r);
                    return;
                case "invoice.create":
                    invoiceCreate(req, r);
                    return;
                case "invoice.update":
                    invoiceUpdate(req, r);
                    return;
                case "callback.list":
                    {
                        var items = root["callbacks"].ChildNodes.OfType<XmlElement>().ToList();
                        var sb = new StringBuilder("<callbacks page=\"1\" per_page=\"" + Math.Max(25, items.Count) + "\" pages=\"1\" total=\"" + items.Count + "\">");
                        foreach (var c in items)
                            sb.Append("<callback><callback_id>" + val(c, "callback_id") + "</callback_id><event>" + val(c, "event") + "</event><uri>"
                                + SecurityElementEscape(val(c, "uri")) + "</uri><verified>" + val(c, "verified") + "</verified></callback>");
                        r.Body = ok(sb.Append("</callbacks>").ToString());
                        return;
                    }
                case "callback.create":
                    callbackCreate(req, r);
                    return;
                case "callback.verify":
                    {
                        var c = byId("callbacks", "callback_id", val(req, "callback_id"));
                        if (c == null)
                            r.Body = fail("Callback not found.");
                        else if (val(req, "verifier") != val(c, "verifier"))
                            r.Body = fail("Verifier does not match.");
                        else
                        {
                            c["verified"].InnerText = "1";
                            save();
                            r.Body = ok("");
                        }
                        return;
                    }
                case "callback.delete":
                    {
                        var c = byId("callbacks", "callback_id", val(req, "callback_id"));
                        if (c == null)
                            r.Body = fail("Callback not found.");
                        else
                        {
                            c.ParentNode.RemoveChild(c);
                            save();
                            r.Body = ok("");
                        }
                        return;
                    }
            }
            r.Body = fail("Method '" + method + "' not found.");
        }

        static void invoiceList(XmlElement req, Reply r)
        {
            var items = root["invoices"].ChildNodes.OfType<XmlElement>();
            string folder = val(req, "folder");
            if (!string.IsNullOrEmpty(folder))
                items = items.Where(i => val(i, "folder") == folder);
            else
                items = items.Where(i => val(i, "folder") != "deleted");
            string from = val(req, "updated_from");
            if (!string.IsNullOrEmpty(from))
            {
                var d = DateTime.ParseExact(from.Trim(), from.Trim().Length > 10 ? TimeFormat : "yyyy-MM-dd", CultureInfo.InvariantCulture);
                items = items.Where(i => DateTime.ParseExact(val(i, "updated"), TimeFormat, CultureInfo.InvariantCulture) >= d);
            }
            var list = items.ToList();
            int perPage = Math.Min(100, int.Parse(val(req, "per_page") ?? "25"));
            int page = Math.Max(1, int.Parse(val(req, "page") ?? "1"));
            int pages = Math.Max(1, (list.Count + perPage - 1) / perPage);
            var sb = new StringBuilder("<invoices page=\"" + page + "\" per_page=\"" + perPage + "\" pages=\"" + pages + "\" total=\"" + list.Count + "\">");
            foreach (var i in list.Skip((page - 1) * perPage).Take(perPage))
                sb.Append(i.OuterXml);
            r.Body = ok(sb.Append("</invoices>").ToString());
        }

        static void set(XmlElement e, string name, string value)
        {
            var c = e[name] ?? (XmlElement)e.AppendChild(e.OwnerDocument.CreateElement(name));
            c.InnerText = value ?? "";
        }

        static string money(decimal d) { return d.ToString("0.00", CultureInfo.InvariantCulture); }

        static decimal dec(string s) { return string.IsNullOrWhiteSpace(s) ? 0 : decimal.Parse(s, CultureInfo.InvariantCulture); }

        // Lines get ids and amounts; the invoice amount is lines less discount plus line taxes.
        static void computeAmounts(XmlElement inv)
        {
            decimal subtotal = 0, tax = 0;
            int lineId = 0;
            foreach (XmlElement line in inv["lines"].ChildNodes.OfType<XmlElement>())
            {
                set(line, "line_id", (++lineId).ToString());
                decimal amount = dec(val(line, "unit_cost")) * dec(val(line, "quantity"));
                set(line, "amount", money(amount));
                subtotal += amount;
                tax += amount * dec(val(line, "tax1_percent")) / 100;
            }
            decimal discount = dec(val(inv, "discount"));
            decimal total = subtotal * (1 - discount / 100) + tax * (1 - discount / 100);
            set(inv, "amount", money(total));
            set(inv, "amount_outstanding", money(total - dec(val(inv, "paid"))));
        }

        static void invoiceCreate(XmlElement req, Reply r)
        {
            var given = req["invoice"];
            var client = given == null ? null : byId("clients", "client_id", val(given, "client_id"));
            if (client == null)
            {
                r.Body = fail("Client not found.");
                return;
            }
            int id = nextId("invoices", "invoice_id");
            string now = DateTime.Now.ToString(TimeFormat);
            var inv = (XmlElement)root["invoices"].AppendChild(s_Data.CreateElement("invoice"));
            set(inv, "invoice_id", id.ToString());
            set(inv, "number", (root["invoices"].ChildNodes.Count + 1000).ToString("0000000"));
            set(inv, "client_id", val(client, "client_id"));
            foreach (var name in new[] { "organization", "first_name", "last_name", "p_street1", "p_street2", "p_city", "p_state", "p_country", "p_code" })
                set(inv, name, val(client, name));
            set(inv, "po_number", val(given, "po_number"));
            set(inv, "status", "draft");
            set(inv, "date", DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00");
            set(inv, "created_at", now);
            set(inv, "updated", now);
            set(inv, "folder", "active");
            set(inv, "discount", val(given, "discount") ?? "0");
            set(inv, "notes", val(given, "notes"));
            set(inv, "terms", val(given, "terms"));
            set(inv, "amount", "0");
            set(inv, "amount_outstanding", "0");
            set(inv, "paid", "0.00");
            inv.AppendChild(s_Data.ImportNode(given["lines"] ?? s_Data.CreateElement("lines"), true));
            computeAmounts(inv);
            save();
            r.Body = ok("<invoice_id>" + id + "</invoice_id>");
            sendEvent("invoice.create", id.ToString());
        }

        static void invoiceUpdate(XmlElement req, Reply r)
        {
            var given = req["invoice"];
            var inv = given == null ? null : byId("invoices", "invoice_id", val(given, "invoice_id"));
            if (inv == null)
            {
                r.Body = fail("Invoice not found.");
                return;
            }
            foreach (XmlElement c in given.ChildNodes.OfType<XmlElement>())
            {
                if (c.Name == "invoice_id")
                    continue;
                var old = inv[c.Name];
                var copy = s_Data.ImportNode(c, true);
                if (old != null)
                    inv.ReplaceChild(copy, old);
                else
                    inv.AppendChild(copy);
            }
            set(inv, "updated", DateTime.Now.ToString(TimeFormat));
            computeAmounts(inv);
            save();
            r.Body = ok("");
            sendEvent("invoice.update", val(inv, "invoice_id"));
        }

        static void callbackCreate(XmlElement req, Reply r)
        {
            string ev = val(req, "event");
            string uri = val(req, "uri");
            Uri u;
            if (string.IsNullOrEmpty(ev) || string.IsNullOrEmpty(uri) || !Uri.TryCreate(uri, UriKind.Absolute, out u))
            {
                r.Body = fail("Invalid callback.");
                return;
            }
            if (root["callbacks"].ChildNodes.OfType<XmlElement>().Any(c => val(c, "event") == ev && val(c, "uri") == uri))
            {
                r.Body = fail("Callback already exists.");
                return;
            }
            int id = nextId("callbacks", "callback_id");
            string verifier = newSecret(12);
            var cb = (XmlElement)root["callbacks"].AppendChild(s_Data.CreateElement("callback"));
            set(cb, "callback_id", id.ToString());
            set(cb, "event", ev);
            set(cb, "uri", uri);
            set(cb, "verified", "0");
            set(cb, "verifier", verifier);
            save();
            r.Body = ok("<callback_id>" + id + "</callback_id>");
            post(uri, "callback.verify", id.ToString(), "&verifier=" + verifier);
        }

        // FreshBooks sends an event to each verified callback of that event.
        static void sendEvent(string ev, string objectId)
        {
            foreach (var c in root["callbacks"].ChildNodes.OfType<XmlElement>().Where(c => val(c, "event") == ev && val(c, "verified") == "1"))
                post(val(c, "uri"), ev, objectId, "");
        }

        // What FreshBooks posts to a callback's uri.
        static void post(string uri, string name, string objectId, string more)
        {
            Reply.PostHook(uri, "application/x-www-form-urlencoded", "name=" + name + "&object_id=" + objectId + more
                + "&system=" + HttpUtility.UrlEncode("https://" + account() + ".freshbooks.com") + "&user_id=1", name + " " + objectId);
        }
    }
}
