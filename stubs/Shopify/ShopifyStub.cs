/*
 * Stand-in for the Shopify Admin API (legacy: XML order endpoints, JSON for the rest) as
 * 002_FenraNex/src/Shopify/ShopifyInvoicesProcessor.cs and ShopifyAuthForm.cs call it:
 * oauth authorize / access_token / revoke, shop.json, orders.xml (created_at_min, updated_at_min,
 * processed_at_min, limit, page, fields), orders/<id>.xml, customers/<id>.json, products/<id>.json,
 * webhooks.json (list, create), webhooks/<id>.json (check, delete), orders.json (create an order) and
 * orders/<id>.json (update one). A created or updated order is posted, as Shopify does, to the address of
 * each orders/create or orders/updated webhook on this machine.
 * Every /admin call but oauth needs a valid X-Shopify-Access-Token (else 401).
 * Plain HTTP on 127.0.0.1:8704; stubs/tls serves it as https://<shop>.myshopify.com.
 * All state (app key/secret, codes, tokens, webhooks, shop, orders, customers, products) is the
 * JSON data file given as first argument; it is re-read when it changes and written on every change.
 * Dates written "now-2d" / "now-3h" in the file are resolved when it is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Shopify
{
    class Program
    {
        static string s_File;
        static JObject s_Data;
        static DateTime s_FileTime;
        static readonly object s_Lock = new object();

        static void Main(string[] args)
        {
            s_File = Path.GetFullPath(args.Length > 0 ? args[0] : "data.json");
            string prefix = "http://127.0.0.1:" + (args.Length > 1 ? args[1] : "8704") + "/";
            load();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Shopify stand-in on " + prefix + " (shop " + shopName() + ", data " + s_File + ")");
            while (true)
            {
                var ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => handle(ctx));
            }
        }

        static void load()
        {
            s_Data = parse(File.ReadAllText(s_File));
            bool changed = false;
            foreach (var v in s_Data.Descendants().OfType<JValue>().ToList())
            {
                var s = v.Value as string;
                if (s != null && System.Text.RegularExpressions.Regex.IsMatch(s, @"^now([+-][0-9.]+[dhm])?$"))
                {
                    v.Value = resolveNow(s).ToString("yyyy-MM-ddTHH:mm:sszzz");
                    changed = true;
                }
            }
            if (changed)
                save();
            s_FileTime = File.GetLastWriteTimeUtc(s_File);
        }

        static JObject parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        static DateTimeOffset resolveNow(string s)
        {
            var t = DateTimeOffset.Now;
            if (s.Length > 4)
            {
                double n = double.Parse(s.Substring(3, s.Length - 4), CultureInfo.InvariantCulture);
                t = s.EndsWith("d") ? t.AddDays(n) : s.EndsWith("h") ? t.AddHours(n) : t.AddMinutes(n);
            }
            return new DateTimeOffset(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, t.Offset);
        }

        static void save()
        {
            File.WriteAllText(s_File, s_Data.ToString(Newtonsoft.Json.Formatting.Indented));
            s_FileTime = File.GetLastWriteTimeUtc(s_File);
        }

        static string shopName()
        {
            return (string)s_Data["shop"]["myshopify_domain"];
        }

        static void handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var reply = new Reply("{}", "application/json; charset=utf-8");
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
                reply.Body = new JObject(new JProperty("errors", e.Message)).ToString();
                Console.WriteLine(e);
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + req.HttpMethod + " " + req.Url.PathAndQuery + " -> " + reply.Status);
            reply.Send(ctx);
        }

        static void error(Reply r, int status, string message)
        {
            r.Status = status;
            r.Body = new JObject(new JProperty("errors", message)).ToString();
        }

        static void route(HttpListenerRequest req, string body, Reply r)
        {
            string host = (req.Headers["X-Forwarded-Host"] ?? req.Headers["Host"] ?? "").Split(':')[0];
            if (host.EndsWith(".myshopify.com", StringComparison.OrdinalIgnoreCase) && !host.Equals(shopName(), StringComparison.OrdinalIgnoreCase))
            {
                error(r, 404, "Not Found");
                return;
            }
            string path = req.Url.AbsolutePath.TrimEnd('/');
            var query = HttpUtility.ParseQueryString(req.Url.Query);
            string method = req.HttpMethod;

            if (path == "/admin/oauth/authorize" && method == "GET")
            {
                authorize(query, r);
                return;
            }
            if (path == "/admin/oauth/access_token" && method == "POST")
            {
                var form = HttpUtility.ParseQueryString(body);
                foreach (string k in query)
                    form[k] = query[k];
                accessToken(form, r);
                return;
            }

            string token = req.Headers["X-Shopify-Access-Token"];
            var tokens = (JArray)s_Data["access_tokens"];
            if (string.IsNullOrEmpty(token) || !tokens.Any(t => (string)t == token))
            {
                error(r, 401, "[API] Invalid API key or access token (unrecognized login or wrong password)");
                return;
            }

            if (path == "/admin/oauth/revoke" && method == "DELETE")
            {
                tokens.Where(t => (string)t == token).ToList().ForEach(t => t.Remove());
                save();
                return;
            }
            if (path == "/admin/shop.json" && method == "GET")
            {
                r.Body = new JObject(new JProperty("shop", s_Data["shop"])).ToString();
                return;
            }
            if (path == "/admin/orders.xml" && method == "GET")
            {
                listOrders(query, r);
                return;
            }
            if (path == "/admin/orders.json" && method == "POST")
            {
                createOrder(parse(body)["order"] as JObject, r);
                return;
            }
            if (path == "/admin/webhooks.json")
            {
                if (method == "GET")
                {
                    r.Body = new JObject(new JProperty("webhooks", s_Data["webhooks"])).ToString();
                    return;
                }
                if (method == "POST")
                {
                    createWebhook(parse(body)["webhook"] as JObject, r);
                    return;
                }
            }

            string id;
            if (match(path, "/admin/orders/", ".xml", out id) && method == "GET")
            {
                var order = findById("orders", id);
                if (order == null)
                    error(r, 404, "Not Found");
                else
                {
                    r.Type = "application/xml; charset=utf-8";
                    r.Body = toXml("order", order, null);
                }
                return;
            }
            if (match(path, "/admin/orders/", ".json", out id) && method == "PUT")
            {
                var order = findById("orders", id);
                var given = parse(body)["order"] as JObject;
                if (order == null || given == null)
                    error(r, 404, "Not Found");
                else
                {
                    foreach (var p in given.Properties().Where(p => p.Name != "id"))
                        order[p.Name] = p.Value;
                    order["updated_at"] = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    save();
                    single("order", order, r);
                    sendHooks("orders/updated", order);
                }
                return;
            }
            if (match(path, "/admin/customers/", ".json", out id) && method == "GET")
            {
                single("customer", findById("customers", id), r);
                return;
            }
            if (match(path, "/admin/products/", ".json", out id) && method == "GET")
            {
                single("product", findById("products", id), r);
                return;
            }
            if (match(path, "/admin/webhooks/", ".json", out id))
            {
                var hook = findById("webhooks", id);
                if (method == "GET")
                {
                    single("webhook", hook, r);
                    return;
                }
                if (method == "DELETE")
                {
                    if (hook == null)
                        error(r, 404, "Not Found");
                    else
                    {
                        hook.Remove();
                        save();
                    }
                    return;
                }
            }
            error(r, 404, "Not Found");
        }

        static bool match(string path, string start, string end, out string id)
        {
            id = null;
            if (!path.StartsWith(start) || !path.EndsWith(end))
                return false;
            id = path.Substring(start.Length, path.Length - start.Length - end.Length);
            return id.Length > 0 && id.IndexOf('/') < 0;
        }

        static JObject findById(string list, string id)
        {
            return ((JArray)s_Data[list]).OfType<JObject>().FirstOrDefault(o => (string)o["id"] == id);
        }

        static void single(string name, JObject obj, Reply r)
        {
            if (obj == null)
                error(r, 404, "Not Found");
            else
                r.Body = new JObject(new JProperty(name, obj)).ToString();
        }

        static long nextId(string list)
        {
            // Ids are never given twice, also after a delete.
            string key = "last_" + list + "_id";
            long last = ((JArray)s_Data[list]).Select(o => (long)o["id"]).DefaultIfEmpty(1000000).Max();
            last = Math.Max(last, (long?)s_Data[key] ?? 0) + 1;
            s_Data[key] = last;
            return last;
        }

        static string newSecret(int bytes)
        {
            var b = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        static void authorize(NameValueCollection q, Reply r)
        {
            if (q["client_id"] != (string)s_Data["api_key"] || string.IsNullOrEmpty(q["redirect_uri"]))
            {
                error(r, 400, "Oauth error invalid_request: The client_id or redirect_uri is not valid");
                return;
            }
            string code = newSecret(16);
            ((JArray)s_Data["codes"]).Add(code);
            save();
            string redirect = q["redirect_uri"];
            r.Status = 302;
            r.Location = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code + "&shop=" + shopName()
                + "&state=" + HttpUtility.UrlEncode(q["state"] ?? "") + "&timestamp=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            r.Body = "";
        }

        static void accessToken(NameValueCollection f, Reply r)
        {
            var codes = (JArray)s_Data["codes"];
            var code = codes.FirstOrDefault(c => (string)c == f["code"]);
            if (f["client_id"] != (string)s_Data["api_key"] || f["client_secret"] != (string)s_Data["api_secret"] || code == null)
            {
                r.Status = 400;
                r.Body = "{\"error\":\"invalid_request\",\"error_description\":\"The authorization code was not found or was already used\"}";
                return;
            }
            code.Remove();
            string token = "shpat_" + newSecret(16);
            ((JArray)s_Data["access_tokens"]).Add(token);
            save();
            r.Body = new JObject(new JProperty("access_token", token), new JProperty("scope", "read_products,read_customers,read_orders")).ToString();
        }

        static DateTimeOffset date(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null)
                return DateTimeOffset.MinValue;
            if (t.Type == JTokenType.Date)
                return t.ToObject<DateTimeOffset>();
            return DateTimeOffset.Parse((string)t, CultureInfo.InvariantCulture);
        }

        static void listOrders(NameValueCollection q, Reply r)
        {
            var orders = ((JArray)s_Data["orders"]).OfType<JObject>();
            foreach (var f in new[] { "created_at", "updated_at", "processed_at" })
            {
                string min = q[f + "_min"];
                if (!string.IsNullOrEmpty(min))
                {
                    var d = DateTimeOffset.Parse(min, CultureInfo.InvariantCulture);
                    orders = orders.Where(o => date(o[f] ?? o["created_at"]) >= d);
                }
            }
            int limit = string.IsNullOrEmpty(q["limit"]) ? 50 : int.Parse(q["limit"]);
            HashSet<string> fields = null;
            if (!string.IsNullOrEmpty(q["fields"]))
                fields = new HashSet<string>(q["fields"].Split(',').Select(s => s.Trim()));
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("orders")) as XmlElement;
            root.SetAttribute("type", "array");
            int page = string.IsNullOrEmpty(q["page"]) ? 1 : int.Parse(q["page"]);
            foreach (var o in orders.Skip((page - 1) * limit).Take(limit))
                appendValue(root, "order", o, fields);
            r.Type = "application/xml; charset=utf-8";
            r.Body = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + root.OuterXml;
        }

        static void createOrder(JObject order, Reply r)
        {
            if (order == null || !(order["line_items"] is JArray) || !((JArray)order["line_items"]).Any())
            {
                r.Status = 422;
                r.Body = "{\"errors\":{\"line_items\":[\"must have at least one line item\"]}}";
                return;
            }
            var orders = (JArray)s_Data["orders"];
            long id = nextId("orders");
            string now = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            var o = new JObject(new JProperty("id", id));
            int number = 1001 + orders.Count;
            o["name"] = "#" + number;
            o["order_number"] = number;
            o["created_at"] = now;
            o["updated_at"] = now;
            o["processed_at"] = now;
            foreach (var p in order.Properties())
                if (o[p.Name] == null)
                    o[p.Name] = p.Value;
            decimal subtotal = 0;
            long lineId = orders.SelectMany(x => x["line_items"] ?? new JArray()).Select(l => (long?)l["id"] ?? 0).DefaultIfEmpty(0).Max();
            foreach (JObject line in (JArray)o["line_items"])
            {
                if (line["id"] == null)
                    line.AddFirst(new JProperty("id", ++lineId));
                if (line["name"] == null)
                    line["name"] = line["title"];
                subtotal += decimal.Parse((string)line["price"] ?? "0", CultureInfo.InvariantCulture) * (decimal)(line["quantity"] ?? 1);
            }
            var customer = o["customer"] as JObject;
            if (customer != null && customer["id"] != null)
            {
                var known = findById("customers", (string)customer["id"]);
                if (known != null)
                    o["customer"] = known.DeepClone();
            }
            if (o["subtotal_price"] == null)
                o["subtotal_price"] = subtotal.ToString("0.00", CultureInfo.InvariantCulture);
            if (o["total_price"] == null)
            {
                decimal total = decimal.Parse((string)o["subtotal_price"], CultureInfo.InvariantCulture)
                    + decimal.Parse((string)o["total_tax"] ?? "0", CultureInfo.InvariantCulture)
                    - decimal.Parse((string)o["total_discounts"] ?? "0", CultureInfo.InvariantCulture)
                    + (o["shipping_lines"] ?? new JArray()).Sum(s => decimal.Parse((string)s["price"] ?? "0", CultureInfo.InvariantCulture));
                o["total_price"] = total.ToString("0.00", CultureInfo.InvariantCulture);
            }
            orders.Add(o);
            save();
            r.Status = 201;
            r.Body = new JObject(new JProperty("order", o)).ToString();
            sendHooks("orders/create", o);
        }

        static void sendHooks(string topic, JObject order)
        {
            foreach (var h in ((JArray)s_Data["webhooks"]).Where(h => (string)h["topic"] == topic))
                Reply.PostHook((string)h["address"], "application/json", order.ToString(), topic + " " + order["id"],
                    "X-Shopify-Topic", topic, "X-Shopify-Shop-Domain", shopName());
        }

        static void createWebhook(JObject hook, Reply r)
        {
            string topic = hook == null ? null : (string)hook["topic"];
            string address = hook == null ? null : (string)hook["address"];
            if (topic != "orders/create" && topic != "orders/updated")
            {
                r.Status = 422;
                r.Body = "{\"errors\":{\"topic\":[\"Invalid topic specified.\"]}}";
                return;
            }
            Uri uri;
            if (string.IsNullOrEmpty(address) || !Uri.TryCreate(address, UriKind.Absolute, out uri))
            {
                r.Status = 422;
                r.Body = "{\"errors\":{\"address\":[\"is invalid\"]}}";
                return;
            }
            var hooks = (JArray)s_Data["webhooks"];
            if (hooks.Any(h => (string)h["topic"] == topic && (string)h["address"] == address))
            {
                r.Status = 422;
                r.Body = "{\"errors\":{\"address\":[\"for this topic has already been taken\"]}}";
                return;
            }
            string now = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            var h2 = new JObject(new JProperty("id", nextId("webhooks")), new JProperty("address", address), new JProperty("topic", topic),
                new JProperty("created_at", now), new JProperty("updated_at", now), new JProperty("format", (string)hook["format"] ?? "json"));
            hooks.Add(h2);
            save();
            r.Status = 201;
            r.Body = new JObject(new JProperty("webhook", h2)).ToString();
        }

        // Shopify's legacy XML: dashed names, typed values, arrays as <x type="array"> of singular elements.
        static string toXml(string name, JObject obj, HashSet<string> fields)
        {
            var doc = new XmlDocument();
            appendValue(doc, name, obj, fields);
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + doc.DocumentElement.OuterXml;
        }

        static void appendValue(XmlNode parent, string name, JToken value, HashSet<string> fields)
        {
            var doc = parent as XmlDocument ?? parent.OwnerDocument;
            var e = (XmlElement)parent.AppendChild(doc.CreateElement(name.Replace('_', '-')));
            switch (value.Type)
            {
                case JTokenType.Object:
                    foreach (var p in ((JObject)value).Properties())
                        if (fields == null || fields.Contains(p.Name))
                            appendValue(e, p.Name, p.Value, null);
                    break;
                case JTokenType.Array:
                    e.SetAttribute("type", "array");
                    string item = name.EndsWith("sses") ? name.Substring(0, name.Length - 2) : name.TrimEnd('s');
                    foreach (var v in (JArray)value)
                        appendValue(e, item, v, null);
                    break;
                case JTokenType.Null:
                    e.SetAttribute("nil", "true");
                    break;
                case JTokenType.Integer:
                    e.SetAttribute("type", "integer");
                    e.InnerText = value.ToString();
                    break;
                case JTokenType.Float:
                    e.SetAttribute("type", "decimal");
                    e.InnerText = ((double)value).ToString(CultureInfo.InvariantCulture);
                    break;
                case JTokenType.Boolean:
                    e.SetAttribute("type", "boolean");
                    e.InnerText = (bool)value ? "true" : "false";
                    break;
                case JTokenType.Date:
                    e.SetAttribute("type", "datetime");
                    e.InnerText = value.ToObject<DateTimeOffset>().ToString("yyyy-MM-ddTHH:mm:sszzz");
                    break;
                default:
                    e.InnerText = (string)value;
                    break;
            }
        }
    }
}
