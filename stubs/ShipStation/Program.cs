/*
 * Stands in for the ShipStation web API (REST/JSON, Basic auth) that FenraNex's ShipstationOrdersProcessor calls.
 * Serves, from its data file (re-read on every request), the GET endpoints the processor uses:
 *   /accounts/listtags, /orders?modifyDateStart=&modifyDateEnd=, /orders/{id}, /customers/{id}, /warehouses,
 *   /warehouses/{id}, /shipments?orderId= (lists a page at a time: page, pageSize, default 100)
 * Every request needs "Authorization: Basic base64(apiKey:apiSecret)" with the key and secret of the data file,
 * else 401. Times are Pacific time without offset, as ShipStation gives them; an order added or changed in the data
 * file gets modifyDate = now when the stand-in next reads it.
 * Usage: mono ShipStationStandIn.exe <data.json> [prefix, default http://127.0.0.1:8703/]
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ShipStationStandIn
{
    class Program
    {
        static string sDataFile;
        static readonly TimeZoneInfo sPacific = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
        static readonly Dictionary<string, string> sOrderContents = new Dictionary<string, string>();
        static readonly Dictionary<string, string> sModifyDates = new Dictionary<string, string>();
        static bool sFirstLoad = true;

        static void Main(string[] args)
        {
            sDataFile = args[0];
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8703/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("ShipStation stand-in listening on " + prefix + " data " + sDataFile);
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    try { reply(ctx, 500, new JObject { ["Message"] = "An error has occurred.", ["ExceptionMessage"] = ex.Message }); } catch { }
                }
            }
        }

        static void handle(HttpListenerContext ctx)
        {
            var data = load();
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            var query = ctx.Request.QueryString;
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);

            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((string)data["apiKey"] + ":" + (string)data["apiSecret"]));
            if (ctx.Request.Headers["Authorization"] != expected)
            {
                reply(ctx, 401, "401 Unauthorized");
                return;
            }
            if (ctx.Request.HttpMethod != "GET")
            {
                reply(ctx, 405, new JObject { ["Message"] = "The requested resource does not support http method '" + ctx.Request.HttpMethod + "'." });
                return;
            }

            string[] parts = path.Trim('/').Split('/');
            var orders = (JArray)data["orders"];
            if (path == "/accounts/listtags")
                reply(ctx, 200, data["tags"] ?? new JArray());
            else if (path == "/orders")
            {
                IEnumerable<JToken> found = orders;
                if (query["modifyDateStart"] != null)
                {
                    var start = parseTime(query["modifyDateStart"]);
                    found = found.Where(o => parseTime((string)o["modifyDate"]) >= start);
                }
                if (query["modifyDateEnd"] != null)
                {
                    var end = parseTime(query["modifyDateEnd"]);
                    found = found.Where(o => parseTime((string)o["modifyDate"]) <= end);
                }
                reply(ctx, 200, page("orders", found.ToList(), query));
            }
            else if (parts.Length == 2 && parts[0] == "orders")
                replyOne(ctx, orders, "orderId", parts[1], "Order");
            else if (parts.Length == 2 && parts[0] == "customers")
                replyOne(ctx, (JArray)data["customers"], "customerId", parts[1], "Customer");
            else if (path == "/warehouses")
                reply(ctx, 200, data["warehouses"]);
            else if (parts.Length == 2 && parts[0] == "warehouses")
                replyOne(ctx, (JArray)data["warehouses"], "warehouseId", parts[1], "Warehouse");
            else if (path == "/shipments")
            {
                IEnumerable<JToken> found = (JArray)data["shipments"];
                if (query["orderId"] != null)
                    found = found.Where(s => (string)s["orderId"] == query["orderId"]);
                reply(ctx, 200, page("shipments", found.ToList(), query));
            }
            else
                reply(ctx, 404, new JObject { ["Message"] = "No HTTP resource was found that matches the request URI '" + ctx.Request.Url + "'." });
        }

        static JObject page(string name, List<JToken> items, NameValueCollection query)
        {
            int size = int.Parse(query["pageSize"] ?? "100"), number = int.Parse(query["page"] ?? "1");
            return new JObject { [name] = new JArray(items.Skip((number - 1) * size).Take(size)), ["total"] = items.Count, ["page"] = number, ["pages"] = (items.Count + size - 1) / size };
        }

        static void replyOne(HttpListenerContext ctx, JArray list, string idName, string id, string what)
        {
            var item = list.FirstOrDefault(o => (string)o[idName] == id);
            if (item == null)
                reply(ctx, 404, new JObject { ["Message"] = what + " not found" });
            else
                reply(ctx, 200, item);
        }

        /// <summary>Reads the data file; orders new or changed since the last read get modifyDate = now (Pacific).</summary>
        static JObject load()
        {
            JObject data;
            using (var reader = new JsonTextReader(new StreamReader(sDataFile)) { DateParseHandling = DateParseHandling.None })
                data = JObject.Load(reader);
            string now = TimeZoneInfo.ConvertTime(DateTime.Now, sPacific).ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff");
            foreach (JObject order in (JArray)data["orders"])
            {
                string id = (string)order["orderId"];
                var copy = (JObject)order.DeepClone();
                copy.Remove("modifyDate");
                string content = copy.ToString(Formatting.None);
                string known;
                if (!sFirstLoad && (!sOrderContents.TryGetValue(id, out known) || known != content))
                    sModifyDates[id] = now;
                sOrderContents[id] = content;
                string modified;
                if (sModifyDates.TryGetValue(id, out modified))
                    order["modifyDate"] = modified;
            }
            sFirstLoad = false;
            return data;
        }

        static DateTime parseTime(string s)
        {
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        static void reply(HttpListenerContext ctx, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body is JToken ? ((JToken)body).ToString(Formatting.None) : body.ToString());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = body is JToken ? "application/json; charset=utf-8" : "text/plain";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
