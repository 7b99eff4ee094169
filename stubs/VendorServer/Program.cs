// Stand-in for the vendor's cloud service, which can't be had here: the web API at ApiUrl
// (api/1/... Tastypie-style JSON with "ApiKey <user>:<key>" auth, api/inv_analyze, the sign-in
// endpoint api/1/user/login/), the printer API (api/uploadedPDFProcessor, api/barCodeTemplates,
// api/checkVersion) and the files those replies point to (media, PDF task folders, the update,
// report definitions, the help page, the shipments page a notification click opens) and the relay of the
// services' hooks (hooks/<service id>?clientid=<user id>: queued for that user as a verb 10 notification).
// It listens on 127.0.0.1 only (default port 8701), starts from the small data folder
// (data/vendor.json: users with password and API key, groups, departments, products, shipments,
// pictures, notifications, offered software version; data/barCodeTemplates.xml (label templates); data/media;
// data/reports), keeps what is posted in memory and writes posted files to its store folder.
// PDF rendering is handed on to poppler-utils (pdftoppm, pdftotext -bbox-layout).
// Usage: mono VendorServer.exe [dataDir] [storeDir] [port]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VendorServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string projectDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
            if (!Directory.Exists(Path.Combine(projectDir, "data")))
                projectDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            string dataDir = args.Length > 0 ? args[0] : Path.Combine(projectDir, "data");
            string storeDir = args.Length > 1 ? args[1] : Path.Combine(projectDir, "store");
            int port = args.Length > 2 ? int.Parse(args[2]) : 8701;
            new Server(dataDir, storeDir, port).Run();
        }
    }

    class HttpError : Exception
    {
        public int Status;
        public HttpError(int status, string message) : base(message) { Status = status; }
    }

    class Server
    {
        private readonly string m_DataDir;
        private readonly string m_StoreDir;
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly object m_Lock = new object();
        private readonly JObject m_Db;
        private readonly Dictionary<string, string> m_Sessions = new Dictionary<string, string>();
        // The last id given per table (from the data at start): a removed record's id is never given again.
        private readonly Dictionary<string, int> m_LastIds = new Dictionary<string, int>();

        public Server(string dataDir, string storeDir, int port)
        {
            m_DataDir = dataDir;
            m_StoreDir = storeDir;
            Directory.CreateDirectory(m_StoreDir);
            m_Db = JObject.Parse(File.ReadAllText(Path.Combine(m_DataDir, "vendor.json")));
            foreach (JProperty table in m_Db.Properties().Where(p => p.Value is JArray))
                m_LastIds[table.Name] = table.Value.OfType<JObject>().Select(x => (int?)x["id"] ?? 0).DefaultIfEmpty(0).Max();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Run()
        {
            m_Listener.Start();
            Console.WriteLine("Vendor stand-in listening on " + m_Listener.Prefixes.First() + " (data " + m_DataDir + ", store " + m_StoreDir + ")");
            while (true)
            {
                HttpListenerContext ctx = m_Listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => handle(ctx));
            }
        }

        private void handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status = 500;
            try
            {
                status = dispatch(ctx);
            }
            catch (HttpError e)
            {
                status = e.Status;
                sendJson(ctx, status, new JObject { ["error"] = e.Message });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try { sendJson(ctx, 500, new JObject { ["error"] = e.Message }); } catch { }
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + req.HttpMethod + " " + req.Url.PathAndQuery + " -> " + status);
            try { ctx.Response.Close(); } catch { }
        }

        private int dispatch(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string method = req.HttpMethod;
            string[] seg = req.Url.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string path = string.Join("/", seg);

            if (seg.Length >= 3 && seg[0] == "api" && seg[1] == "1")
            {
                string resource = seg[2];
                string id = seg.Length > 3 ? seg[3] : null;
                if (resource == "user" && id == "login" && method == "POST")
                    return login(ctx);
                JObject user = authenticate(req);
                return api1(ctx, user, method, resource, id);
            }
            if (path == "api/inv_analyze" && method == "POST")
                return invAnalyze(ctx, authenticate(req));
            if (path == "api/uploadedPDFProcessor" && method == "POST")
                return processPdf(ctx);
            if (path == "api/barCodeTemplates" && method == "GET")
                return barCodeTemplates(ctx);
            if (path == "api/checkVersion" && method == "GET")
                return checkVersion(ctx);
            if (method == "GET" && seg.Length > 1 && (seg[0] == "media" || seg[0] == "pdftasks"))
                return sendFile(ctx, path, m_StoreDir, m_DataDir);
            if (method == "GET" && seg.Length == 2 && seg[0] == "updates")
                return sendFile(ctx, seg[1], AppDomain.CurrentDomain.BaseDirectory);
            if (method == "GET" && seg.Length >= 1 && seg[0] == "reports")
                return reports(ctx, seg);
            if (method == "GET" && path == "printer/help")
                return sendFile(ctx, "help.html", m_DataDir);
            if (method == "GET" && path == "shipments")
                return shipmentsPage(ctx);
            if (method == "POST" && seg.Length == 2 && seg[0] == "hooks")
                return hook(ctx, seg[1]);
            throw new HttpError(404, "No such endpoint: " + method + " " + path);
        }

        #region api/1

        private int api1(HttpListenerContext ctx, JObject user, string method, string resource, string id)
        {
            var q = ctx.Request.QueryString;
            switch (resource + ":" + method + ":" + (id == null ? "list" : "detail"))
            {
                case "user:GET:detail":
                    return sendJson(ctx, 200, userResource(find("users", id)));
                case "user_avatar:GET:list":
                    lock (m_Lock)
                    {
                        string[] ids = q.GetValues("user_id__in") ?? new string[0];
                        var avatars = ((JArray)m_Db["users"]).Where(u => ids.Length == 0 || ids.Contains((string)u["id"]))
                            .Select(u => new JObject { ["user_id"] = (string)u["id"], ["avatar"] = absolute(ctx, (string)u["avatar"]) });
                        return sendList(ctx, avatars);
                    }
                case "picture:GET:detail":
                    return sendJson(ctx, 200, withUrls(ctx, find("pictures", id)));
                case "picture:GET:list":
                    return sendList(ctx, list("pictures").Select(p => withUrls(ctx, p)));
                case "pdf:GET:detail":
                    return sendJson(ctx, 200, withUrls(ctx, find("pdfs", id)));
                case "pdf:GET:list":
                    return sendList(ctx, list("pdfs").Select(p => withUrls(ctx, p)));
                case "multipart_picture:POST:list":
                    return sendJson(ctx, 201, withUrls(ctx, storeUpload(ctx, "pictures", "picture", new[] { "image_data", "thumbnail_image_data" })));
                case "pdf:POST:list":
                    return sendJson(ctx, 201, withUrls(ctx, storeUpload(ctx, "pdfs", "pdf", new[] { "file_data", "thumbnail_image_data" })));
                case "notify:GET:list":
                    return sendList(ctx, list("notifications").Where(n => (string)n["user_id"] == (string)user["id"]).OrderBy(n => (DateTime)n["timestamp"]));
                case "notify:POST:list":
                {
                    JObject n = readJson(ctx.Request);
                    if (n["user_id"] == null) n["user_id"] = user["id"];
                    if (n["timestamp"] == null) n["timestamp"] = DateTime.Now.ToString("s");
                    return sendJson(ctx, 201, add("notifications", n));
                }
                case "notify:DELETE:detail":
                    lock (m_Lock)
                    {
                        JObject n = find("notifications", id);
                        if ((string)n["user_id"] != (string)user["id"]) throw new HttpError(404, "No such notification");
                        n.Remove();
                    }
                    return send(ctx, 204, null, null);
                case "notify:DELETE:list":
                    lock (m_Lock)
                    {
                        int upTo = q["id__lte"] != null ? int.Parse(q["id__lte"]) : int.MaxValue;
                        foreach (var n in list("notifications").Where(n => (string)n["user_id"] == (string)user["id"] && (int)n["id"] <= upTo).ToList())
                            n.Remove();
                    }
                    return send(ctx, 204, null, null);
                case "product:GET:list":
                    return sendList(ctx, findProducts(ctx));
                case "product:POST:list":
                case "product:PUT:detail":
                    return saveProduct(ctx, id);
                case "shipment:GET:list":
                    return sendList(ctx, list("shipments"));
                case "shipment:GET:detail":
                    return sendJson(ctx, 200, find("shipments", id));
                case "shipment:PUT:detail":
                case "shipment:PATCH:detail":
                    lock (m_Lock)
                    {
                        JObject s = find("shipments", id);
                        foreach (var p in readJson(ctx.Request).Properties())
                            if (p.Name != "id" && p.Name != "products") s[p.Name] = p.Value;
                        return sendJson(ctx, 200, s);
                    }
                case "shipment_product:POST:list":
                    lock (m_Lock)
                    {
                        JObject sp = readJson(ctx.Request);
                        JObject s = find("shipments", (string)sp["shipment_id"], 400);
                        find("products", (string)sp["product_id"], 400);
                        if (((JArray)s["products"]).Any(p => (string)p["product_id"] == (string)sp["product_id"]))
                            throw new HttpError(400, "The product is already in the shipment");
                        add("shipment_products", sp);
                        ((JArray)s["products"]).Add(new JObject { ["id"] = sp["id"], ["product_id"] = sp["product_id"], ["quantity_ordered"] = sp["quantity_ordered"] });
                        return sendJson(ctx, 201, sp);
                    }
                case "shipment_product:PATCH:detail":
                    lock (m_Lock)
                    {
                        JObject sp = find("shipment_products", id);
                        JObject body = readJson(ctx.Request);
                        sp["quantity_ordered"] = body["quantity_ordered"];
                        foreach (var p in list("shipments").SelectMany(s => s["products"]).Where(p => (string)p["id"] == id))
                            p["quantity_ordered"] = body["quantity_ordered"];
                        return sendJson(ctx, 202, sp);
                    }
                case "reference:POST:list":
                    lock (m_Lock)
                    {
                        JObject r = readJson(ctx.Request);
                        find("shipments", (string)r["shipment_id"], 400);
                        return sendJson(ctx, 201, add("references", r));
                    }
                case "reference:GET:list":
                    return sendList(ctx, list("references"));
            }
            throw new HttpError(404, "No such endpoint: " + method + " api/1/" + resource + "/" + id);
        }

        private int login(HttpListenerContext ctx)
        {
            JObject body = readJson(ctx.Request);
            JObject user;
            lock (m_Lock)
            {
                user = list("users").FirstOrDefault(u => string.Equals((string)u["username"], (string)body["username"], StringComparison.OrdinalIgnoreCase)
                    && (string)u["password"] == (string)body["password"]);
            }
            if (user == null)
                throw new HttpError(401, "Invalid user name or password.");
            string session = Guid.NewGuid().ToString("N");
            lock (m_Lock) m_Sessions[session] = (string)user["id"];
            JObject reply = userResource(user);
            reply["api_key"] = user["api_key"];
            reply["session_id"] = session;
            ctx.Response.AppendHeader("Set-Cookie", "sessionid=" + session + "; Path=/");
            return sendJson(ctx, 200, reply);
        }

        private JObject authenticate(HttpListenerRequest req)
        {
            string auth = req.Headers["Authorization"] ?? "";
            if (auth.StartsWith("ApiKey ", StringComparison.Ordinal))
            {
                string[] parts = auth.Substring(7).Split(new[] { ':' }, 2);
                if (parts.Length == 2)
                {
                    lock (m_Lock)
                    {
                        JObject user = list("users").FirstOrDefault(u => (string)u["username"] == parts[0] && (string)u["api_key"] == parts[1]);
                        if (user != null)
                            return user;
                    }
                }
            }
            throw new HttpError(401, "Unauthorized");
        }

        private JObject userResource(JObject user)
        {
            lock (m_Lock)
            {
                var groups = new JArray();
                foreach (JObject m in user["memberships"])
                {
                    JObject g = list("groups").First(x => (string)x["group_id"] == (string)m["group_id"]);
                    var departments = new JArray();
                    foreach (var d in m["departments"])
                    {
                        JObject dep = list("departments").First(x => (string)x["id"] == (string)d["department_id"]);
                        departments.Add(new JArray((string)dep["name"], (string)dep["id"], (string)d["department_user_id"]));
                    }
                    groups.Add(new JObject
                    {
                        ["group_id"] = (string)g["group_id"], ["group_name"] = g["group_name"],
                        ["perm_read_only"] = m["perm_read_only"], ["perm_notify"] = m["perm_notify"], ["perm_values"] = m["perm_values"],
                        ["carrier_rep_code"] = g["carrier_rep_code"] ?? JValue.CreateNull(), ["departments"] = departments
                    });
                }
                return new JObject
                {
                    ["id"] = user["id"], ["username"] = user["username"], ["first_name"] = user["first_name"],
                    ["last_name"] = user["last_name"], ["groups"] = groups
                };
            }
        }

        private IEnumerable<JObject> findProducts(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string[] groupIds = q.GetValues("group_id__in");
            string code = q["code"], name = q["q_name"];
            lock (m_Lock)
            {
                return list("products").Where(p =>
                    (groupIds == null || groupIds.Contains((string)p["group_id"])) &&
                    (code == null || (string)p["code"] == code) &&
                    (name == null || ((string)p["name"]).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                                  || ((string)p["sku"]).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(p => withUrls(ctx, p, "image")).ToList();
            }
        }

        private int saveProduct(HttpListenerContext ctx, string id)
        {
            List<Multipart.Part> parts = Multipart.Parse(ctx.Request);
            lock (m_Lock)
            {
                JObject p = id == null ? add("products", new JObject { ["code"] = "", ["sku"] = "", ["image"] = "" }) : find("products", id);
                foreach (var part in parts)
                {
                    if (part.Name == "image")
                    {
                        string rel = "media/product/" + (string)p["id"] + ".png";
                        saveFile(rel, part.Data);
                        p["image"] = rel;
                    }
                    else if (part.Name == "group_id")
                        p["group_id"] = int.Parse(part.Text);
                    else
                        p[part.Name] = part.Text;
                }
                if (p["group_id"] == null) p["group_id"] = 0;
                return sendJson(ctx, id == null ? 201 : 200, withUrls(ctx, p, "image"));
            }
        }

        /// <summary>Stores a printed-data upload (multipart body as PrintProcessor writes it) as a picture or pdf object.</summary>
        private JObject storeUpload(HttpListenerContext ctx, string table, string kind, string[] fileFields)
        {
            byte[] body = readBody(ctx.Request);
            string boundary = Multipart.Boundary(ctx.Request.ContentType);
            List<Multipart.Part> parts = Multipart.Parse(body, boundary);
            if (parts.Count == 0) throw new HttpError(400, "Empty multipart body");
            lock (m_Lock)
            {
                JObject obj = add(table, new JObject { ["upload"] = boundary, ["uploaded_on"] = DateTime.Now.ToString("s") });
                string dir = "media/" + kind + "/" + (string)obj["id"] + "/";
                saveFile("uploads/" + boundary + "/" + kind + ".txt", body);
                foreach (var part in parts)
                {
                    if (fileFields.Contains(part.Name))
                    {
                        saveFile(dir + part.FileName, part.Data);
                        obj[part.Name] = dir + part.FileName;
                    }
                    else
                        obj[part.Name] = part.Text;
                }
                foreach (string f in fileFields)
                    if (obj[f] == null) throw new HttpError(400, "Missing " + f);
                if (obj["image_data"] == null) obj["image_data"] = obj["thumbnail_image_data"];
                return obj;
            }
        }

        #endregion

        private int invAnalyze(HttpListenerContext ctx, JObject user)
        {
            JObject body = readJson(ctx.Request);
            string departmentUserId = (string)body["department_user_id"];
            JToken membership = null;
            lock (m_Lock)
            {
                membership = user["memberships"].SelectMany(m => m["departments"]).FirstOrDefault(d => (string)d["department_user_id"] == departmentUserId);
                if (membership == null)
                    return sendJson(ctx, 200, new JObject { ["status"] = "unknown department_user_id " + departmentUserId });
                var fields = new JObject();
                foreach (var p in body.Properties().Where(p => p.Value is JArray))
                    fields[p.Name] = p.Value[2];
                JObject s = add("shipments", new JObject
                {
                    ["department_id"] = membership["department_id"], ["creator_id"] = user["id"], ["software_id"] = body["software_id"],
                    ["width"] = body["width"], ["po"] = body["po"], ["fields"] = fields, ["email"] = "", ["products"] = new JArray()
                });
                s["comment_email"] = "shipment-" + (string)s["id"] + "@" + (string)m_Db["comment_email_domain"];
                return sendJson(ctx, 200, new JObject { ["status"] = "ok", ["shipment_id"] = (string)s["id"] });
            }
        }

        /// <summary>uploadedPDFProcessor: renders the posted PDF's pages and writes texts.xml from its lines as printed.</summary>
        private int processPdf(HttpListenerContext ctx)
        {
            Multipart.Part pdf = Multipart.Parse(ctx.Request).FirstOrDefault(p => p.Name == "pdfFile");
            if (pdf == null)
                return sendXml(ctx, "<uploadedPDFProcessor resultCode=\"2\"><message>No pdfFile part</message></uploadedPDFProcessor>");
            string taskId = Guid.NewGuid().ToString("N");
            string dir = Path.Combine(m_StoreDir, "pdftasks", taskId);
            Directory.CreateDirectory(dir);
            // The client puts an extra line break before the file bytes: the PDF starts at "%PDF".
            int start = Multipart.IndexOf(pdf.Data, Encoding.ASCII.GetBytes("%PDF"), 0);
            File.WriteAllBytes(Path.Combine(dir, "input.pdf"), pdf.Data.Skip(Math.Max(start, 0)).ToArray());
            const int dpi = 150;
            string error = run("pdftoppm", "-r " + dpi + " -png input.pdf page", dir) ?? run("pdftotext", "-bbox-layout input.pdf words.html", dir);
            var pages = Directory.GetFiles(dir, "page-*.png")
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(5))).ToList();
            if (error != null || pages.Count == 0)
                return sendXml(ctx, "<uploadedPDFProcessor resultCode=\"1\"><message>" + System.Security.SecurityElement.Escape(error ?? "no pages") + "</message></uploadedPDFProcessor>");
            for (int i = 0; i < pages.Count; i++)
                File.Move(pages[i], Path.Combine(dir, "page" + i + ".png"));
            writeTextsXml(Path.Combine(dir, "words.html"), Path.Combine(dir, "texts.xml"), dpi);
            string baseUrl = "http://" + ctx.Request.Url.Authority + "/pdftasks/" + taskId + "/";
            return sendXml(ctx, "<uploadedPDFProcessor resultCode=\"0\"><taskID>" + taskId + "</taskID><baseURL>" + baseUrl +
                "</baseURL><pageNumber>" + pages.Count + "</pageNumber></uploadedPDFProcessor>");
        }

        private static void writeTextsXml(string wordsFile, string textsFile, int dpi)
        {
            var src = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(wordsFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                src.Load(reader);
            float k = dpi / 72f;
            Func<XmlElement, string, string> px = (e, a) => ((int)Math.Round(float.Parse(e.GetAttribute(a), CultureInfo.InvariantCulture) * k)).ToString();
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Document");
            doc.AppendChild(root);
            foreach (XmlElement page in src.GetElementsByTagName("page"))
            {
                XmlElement p = doc.CreateElement("Page");
                p.SetAttribute("width", px(page, "width"));
                p.SetAttribute("height", px(page, "height"));
                p.SetAttribute("xdpi", dpi.ToString());
                p.SetAttribute("ydpi", dpi.ToString());
                foreach (XmlElement line in page.GetElementsByTagName("line"))
                {
                    XmlElement t = doc.CreateElement("Text");
                    t.SetAttribute("left", px(line, "xMin"));
                    t.SetAttribute("top", px(line, "yMin"));
                    t.SetAttribute("right", px(line, "xMax"));
                    t.SetAttribute("bottom", px(line, "yMax"));
                    t.InnerText = string.Join(" ", line.GetElementsByTagName("word").Cast<XmlElement>().Select(w => w.InnerText));
                    p.AppendChild(t);
                }
                root.AppendChild(p);
            }
            doc.Save(textsFile);
        }

        private static string run(string program, string args, string dir)
        {
            var psi = new ProcessStartInfo(program, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode == 0 ? null : program + ": " + err.Trim();
            }
        }

        private int barCodeTemplates(HttpListenerContext ctx)
        {
            string file = Path.Combine(m_DataDir, "barCodeTemplates.xml");
            string latest = File.GetLastWriteTimeUtc(file).ToString("yyyyMMddHHmmss");
            bool upToDate = ctx.Request.QueryString["latestUpdateDate"] == latest;
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("barCodeTemplates");
            doc.AppendChild(root);
            root.SetAttribute("resultCode", "0");
            root.SetAttribute("isUpToDate", upToDate ? "1" : "0");
            root.SetAttribute("latestUpdateDate", latest);
            if (!upToDate)
            {
                var src = new XmlDocument();
                src.Load(file);
                foreach (XmlElement t in src.DocumentElement.GetElementsByTagName("template"))
                    root.AppendChild(doc.ImportNode(t, true));
            }
            return sendXml(ctx, doc.OuterXml);
        }

        private int checkVersion(HttpListenerContext ctx)
        {
            JToken sw = m_Db["software"];
            string url = "http://" + ctx.Request.Url.Authority + "/updates/" + (string)sw["file"];
            return sendXml(ctx, "<checkVersion resultCode=\"0\"><version>" + (string)sw["version"] + "</version><url>" + url + "</url></checkVersion>");
        }

        private int reports(HttpListenerContext ctx, string[] seg)
        {
            string dir = Path.Combine(m_DataDir, "reports");
            if (seg.Length == 1)
            {
                var files = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f) : Enumerable.Empty<string>();
                return sendList(ctx, files.Select(f => new JObject { ["name"] = f, ["url"] = absolute(ctx, "reports/" + f),
                    ["updated"] = File.GetLastWriteTimeUtc(Path.Combine(dir, f)).ToString("s") }));
            }
            return sendFile(ctx, string.Join("/", seg.Skip(1)), dir);
        }

        private int shipmentsPage(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            JObject s = null;
            lock (m_Lock)
                s = q["s"] == null ? null : list("shipments").FirstOrDefault(x => (string)x["id"] == q["s"]);
            string html = "<html><body><h1>Shipment " + System.Web.HttpUtility.HtmlEncode(q["s"]) + "</h1><p>department " +
                System.Web.HttpUtility.HtmlEncode(q["d"]) + ", user " + System.Web.HttpUtility.HtmlEncode(q["u"]) + ", code " +
                System.Web.HttpUtility.HtmlEncode(q["t"]) + "</p><pre>" + System.Web.HttpUtility.HtmlEncode(s == null ? "unknown shipment" : s.ToString()) + "</pre></body></html>";
            return send(ctx, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }

        /// <summary>A service's hook for a user: the tray hears it as a verb 10 notification "<service id>,<body>".</summary>
        private int hook(HttpListenerContext ctx, string service)
        {
            JToken userId = find("users", ctx.Request.QueryString["clientid"], 400)["id"];
            string body = Encoding.UTF8.GetString(readBody(ctx.Request));
            add("notifications", new JObject { ["user_id"] = userId, ["verb"] = "10", ["description"] = service + "," + body, ["timestamp"] = DateTime.Now.ToString("s") });
            return send(ctx, 200, null, null);
        }

        #region helpers

        private IEnumerable<JObject> list(string table)
        {
            return ((JArray)m_Db[table]).Cast<JObject>();
        }

        private JObject find(string table, string id, int status = 404)
        {
            lock (m_Lock)
            {
                JObject o = list(table).FirstOrDefault(x => (string)x["id"] == id);
                if (o == null) throw new HttpError(status, "No " + table + " with id " + id);
                return o;
            }
        }

        private JObject add(string table, JObject obj)
        {
            lock (m_Lock)
            {
                var arr = (JArray)m_Db[table];
                int id = ++m_LastIds[table];
                obj["id"] = id;
                arr.Add(obj);
                return obj;
            }
        }

        private void saveFile(string rel, byte[] data)
        {
            string path = Path.Combine(m_StoreDir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        private static string absolute(HttpListenerContext ctx, string rel)
        {
            return string.IsNullOrEmpty(rel) || rel.Contains("://") ? rel : "http://" + ctx.Request.Url.Authority + "/" + rel;
        }

        private static JObject withUrls(HttpListenerContext ctx, JObject o, params string[] fields)
        {
            var copy = (JObject)o.DeepClone();
            foreach (string f in fields.Length > 0 ? fields : new[] { "image_data", "thumbnail_image_data", "file_data" })
                if (copy[f] != null) copy[f] = absolute(ctx, (string)copy[f]);
            return copy;
        }

        private static byte[] readBody(HttpListenerRequest req)
        {
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static JObject readJson(HttpListenerRequest req)
        {
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(readBody(req)));
            }
            catch (JsonException e)
            {
                throw new HttpError(400, "Bad JSON: " + e.Message);
            }
        }

        private int sendList(HttpListenerContext ctx, IEnumerable<JObject> items)
        {
            var q = ctx.Request.QueryString;
            List<JObject> all;
            lock (m_Lock) all = items.ToList();
            int offset = q["offset"] != null ? int.Parse(q["offset"]) : 0;
            int limit = q["limit"] != null ? int.Parse(q["limit"]) : 20;
            var page = all.Skip(offset).Take(limit == 0 ? int.MaxValue : limit);
            return sendJson(ctx, 200, new JObject
            {
                ["meta"] = new JObject { ["limit"] = limit, ["offset"] = offset, ["total_count"] = all.Count, ["next"] = null, ["previous"] = null },
                ["objects"] = new JArray(page)
            });
        }

        private int sendJson(HttpListenerContext ctx, int status, JToken json)
        {
            string text;
            lock (m_Lock) text = json.ToString(Newtonsoft.Json.Formatting.None);
            return send(ctx, status, "application/json", Encoding.UTF8.GetBytes(text));
        }

        private static int sendXml(HttpListenerContext ctx, string xml)
        {
            return send(ctx, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml));
        }

        private static int sendFile(HttpListenerContext ctx, string rel, params string[] roots)
        {
            if (rel.Contains("..")) throw new HttpError(404, "Not found");
            foreach (string root in roots)
            {
                string path = Path.Combine(root, rel);
                if (File.Exists(path))
                {
                    string ext = Path.GetExtension(path).ToLowerInvariant();
                    string type = ext == ".png" ? "image/png" : ext == ".xml" ? "text/xml" : ext == ".pdf" ? "application/pdf"
                        : ext == ".html" ? "text/html; charset=utf-8" : "application/octet-stream";
                    return send(ctx, 200, type, File.ReadAllBytes(path));
                }
            }
            throw new HttpError(404, "Not found: " + rel);
        }

        private static int send(HttpListenerContext ctx, int status, string contentType, byte[] data)
        {
            var resp = ctx.Response;
            resp.StatusCode = status;
            if (contentType != null) resp.ContentType = contentType;
            resp.ContentLength64 = data == null ? 0 : data.Length;
            if (data != null) resp.OutputStream.Write(data, 0, data.Length);
            return status;
        }

        #endregion
    }

    /// <summary>multipart/form-data reader; lines may end in CRLF or LF (the clients use Environment.NewLine).</summary>
    static class Multipart
    {
        public class Part
        {
            public string Name;
            public string FileName;
            public byte[] Data;
            public string Text { get { return Encoding.UTF8.GetString(Data); } }
        }

        public static string Boundary(string contentType)
        {
            int i = (contentType ?? "").IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (i < 0) throw new HttpError(400, "No multipart boundary");
            return contentType.Substring(i + 9).Trim().Trim('"');
        }

        public static List<Part> Parse(HttpListenerRequest req)
        {
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                return Parse(ms.ToArray(), Boundary(req.ContentType));
            }
        }

        public static List<Part> Parse(byte[] body, string boundary)
        {
            var parts = new List<Part>();
            byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, delim, 0);
            while (pos >= 0)
            {
                int start = pos + delim.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                    break;
                start = skipLineEnd(body, start);
                int next = IndexOf(body, delim, start);
                if (next < 0) break;
                int end = next;
                if (end > start && body[end - 1] == '\n') end--;
                if (end > start && body[end - 1] == '\r') end--;
                // headers end at the first empty line
                int i = start;
                string name = null, fileName = null;
                while (i < end)
                {
                    int eol = Array.IndexOf(body, (byte)'\n', i);
                    if (eol < 0 || eol > end) eol = end;
                    string line = Encoding.UTF8.GetString(body, i, eol - i).TrimEnd('\r');
                    i = Math.Min(eol + 1, end);
                    if (line.Length == 0) break;
                    if (line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                    {
                        name = attr(line, "name");
                        fileName = attr(line, "filename");
                    }
                }
                var data = new byte[Math.Max(0, end - i)];
                Buffer.BlockCopy(body, i, data, 0, data.Length);
                parts.Add(new Part { Name = name, FileName = fileName == null ? null : Path.GetFileName(fileName), Data = data });
                pos = next;
            }
            return parts;
        }

        private static string attr(string line, string key)
        {
            foreach (string item in line.Split(';'))
            {
                string t = item.Trim();
                if (t.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                    return t.Substring(key.Length + 1).Trim('"');
            }
            return null;
        }

        private static int skipLineEnd(byte[] b, int i)
        {
            if (i < b.Length && b[i] == '\r') i++;
            if (i < b.Length && b[i] == '\n') i++;
            return i;
        }

        public static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
