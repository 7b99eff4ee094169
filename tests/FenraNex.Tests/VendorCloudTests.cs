using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Commons;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>An HTTP listener on 127.0.0.1 standing for the vendor service: records requests, answers through Respond.</summary>
    public class TestServer : IDisposable
    {
        public class Request
        {
            public string Method, Path, Authorization, UserAgent, ContentType;
            public byte[] Body;
            public string Line { get { return Method + " " + Path; } }
        }

        public readonly string Url;
        public readonly List<Request> Requests = new List<Request>();
        public Func<Request, Tuple<int, byte[]>> Respond = r => Reply(404, "");
        private readonly HttpListener m_Listener = new HttpListener();

        public TestServer()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Polls the condition until it holds or ms pass.</summary>
        public static bool WaitFor(Func<bool> condition, int ms)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms)
                Thread.Sleep(50);
            return condition();
        }

        /// <summary>The forms check that they are built on the thread named "MainGUI", as Program names its thread.</summary>
        public static void OnGuiThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } }) { Name = "MainGUI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "GUI thread hangs");
            if (error != null)
                throw new Exception(error.Message, error);
        }

        public static Tuple<int, byte[]> Reply(int status, string body)
        {
            return Tuple.Create(status, Encoding.UTF8.GetBytes(body));
        }

        public List<string> Lines()
        {
            lock (Requests) return Requests.Select(r => r.Line).ToList();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = m_Listener.GetContext(); } catch { return; }
                var ms = new MemoryStream();
                ctx.Request.InputStream.CopyTo(ms);
                var req = new Request
                {
                    Method = ctx.Request.HttpMethod, Path = ctx.Request.Url.PathAndQuery, Authorization = ctx.Request.Headers["Authorization"],
                    UserAgent = ctx.Request.UserAgent, ContentType = ctx.Request.ContentType, Body = ms.ToArray()
                };
                lock (Requests) Requests.Add(req);
                var reply = Respond(req);
                ctx.Response.StatusCode = reply.Item1;
                ctx.Response.ContentLength64 = reply.Item2.Length;
                ctx.Response.OutputStream.Write(reply.Item2, 0, reply.Item2.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }

    /// <summary>
    /// The vendor-cloud jobs of the tray (notifications, software updates, PDF processing, printed-data uploads, pictures
    /// and avatars) through its own classes against an in-test server. Settings point at it; they are restored after each test.
    /// </summary>
    [Collection("Tray")]
    public class VendorCloudTests : IDisposable
    {
        private static readonly string[] cNames = { "ApiUrl", "NotificationsApiUrl", "SoftwareUpdatesApiUrl", "PdfUploadApiUrl",
            "PrintedImageDataUploadApiUrl", "PrintedPdfDataUploadApiUrl", "UserName", "AuthToken", "UserID", "TmpDir", "DataDir", "SentDir",
            "AppVersion", "LastAppVersion", "UpdateAvatarsPeriodSecs", "NotificationsPeriodSecs", "SoftwareUpdatesPeriodSecs" };
        private readonly TAppContext m_Settings = new TAppContext("Tests");
        private readonly object[] m_Saved;
        private readonly TestServer m_Server = new TestServer();
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "vendor-tests-" + Guid.NewGuid().ToString("N"));
        private readonly TrayFixture m_Tray;

        public VendorCloudTests(TrayFixture tray)
        {
            m_Tray = tray;
            m_Saved = Array.ConvertAll(cNames, n => m_Settings.ReadValue<object>(n));
            foreach (string sub in new[] { "tmp", "data", "sent" })
                Directory.CreateDirectory(Path.Combine(m_Dir, sub));
            set("ApiUrl", m_Server.Url);
            set("NotificationsApiUrl", m_Server.Url + "api/1/notify/");
            set("SoftwareUpdatesApiUrl", m_Server.Url + "api/checkVersion");
            set("PdfUploadApiUrl", m_Server.Url + "api/uploadedPDFProcessor");
            set("PrintedImageDataUploadApiUrl", m_Server.Url + "api/1/multipart_picture/?format=json");
            set("PrintedPdfDataUploadApiUrl", m_Server.Url + "api/1/pdf/?format=json");
            set("UserName", "anna@example.com");
            set("AuthToken", "key1");
            set("UserID", "1");
            set("TmpDir", Path.Combine(m_Dir, "tmp"));
            set("DataDir", Path.Combine(m_Dir, "data") + "/");
            set("SentDir", Path.Combine(m_Dir, "sent") + "/");
            set("AppVersion", "1.0.0.0");
            set("LastAppVersion", null);
            set("UpdateAvatarsPeriodSecs", null);
            set("NotificationsPeriodSecs", null);
            set("SoftwareUpdatesPeriodSecs", null);
        }

        public void Dispose()
        {
            m_Server.Dispose();
            for (int i = 0; i < cNames.Length; i++)
                m_Settings.WriteValue(cNames[i], m_Saved[i]);
            try { Directory.Delete(m_Dir, true); } catch { }
        }

        private void set(string name, object value)
        {
            m_Settings.WriteValue(name, value);
        }

        private static ServiceContext newContext()
        {
            return new ServiceContext(new Form(), false);
        }

        private static bool waitFor(Func<bool> condition, int ms = 10000)
        {
            return TestServer.WaitFor(condition, ms);
        }

        private static byte[] png()
        {
            using (var bmp = new Bitmap(4, 4))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private const string cNotifications = "{\"meta\":{\"total_count\":2},\"objects\":[" +
            "{\"id\":31,\"description\":\"New comment\",\"verb\":\"4,100,7001,2,55,Boxes damaged ##1\",\"timestamp\":\"2026-12-18T09:15:00\"}," +
            "{\"id\":32,\"description\":\"New shipment\",\"verb\":\"1,101\",\"timestamp\":\"2026-12-18T09:40:00\"}]}";

        #region notifications

        [Fact]
        public void ARelayedServiceHookIsHandedOnceToItsServiceAndRemovedFromTheServer()
        {
            string withHook = cNotifications.Replace("]}", ",{\"id\":33,\"description\":\"FB,name=invoice.create&object_id=7\",\"verb\":\"10\",\"timestamp\":\"2026-12-18T10:00:00\"}]}");
            bool removed = false;
            m_Server.Respond = r =>
            {
                if (r.Method != "DELETE")
                    return TestServer.Reply(200, removed ? cNotifications : withHook);
                removed = true;
                return TestServer.Reply(204, "");
            };
            ServiceContext context = newContext();
            var handed = new List<string>();
            context.ServiceNotificationEvent += (s, e) => handed.Add(e.Source.Id + " " + e.Data);
            var listener = new NotificationsListener(context);
            var batches = new List<NotificationsListener.NewNotificationsEventArgs>();
            listener.NewNotifications += (s, e) => batches.Add(e);

            listener.CheckForNotifications();
            listener.CheckForNotifications();

            Assert.Equal(new[] { "FB name=invoice.create&object_id=7" }, handed);
            Assert.Equal("DELETE /api/1/notify/33/?format=json", m_Server.Requests[1].Line);
            Assert.All(batches, b => Assert.Equal(new[] { 31, 32 }, b.Notifications.Select(n => n.Id)));
        }

        [Fact]
        public void CheckForNotificationsRaisesTheServerList()
        {
            m_Server.Respond = r => TestServer.Reply(200, cNotifications);
            var listener = new NotificationsListener(newContext());
            var batches = new List<NotificationsListener.NewNotificationsEventArgs>();
            listener.NewNotifications += (s, e) => batches.Add(e);

            listener.CheckForNotifications();
            listener.CheckForNotifications();

            Assert.Equal("GET /api/1/notify/?format=json&limit=0", m_Server.Requests[0].Line);
            Assert.Equal("ApiKey anna@example.com:key1", m_Server.Requests[0].Authorization);
            Assert.Equal(2, batches.Count);
            Assert.True(batches[0].OnStart);
            Assert.False(batches[1].OnStart);
            Notification n = batches[0].Notifications[0];
            Assert.Equal(31, n.Id);
            Assert.Equal("New comment", n.Description);
            Assert.Equal(7001.ToString(), n.ParseVerb().ShipmentId);
            Assert.Equal(new DateTime(2026, 12, 18, 9, 15, 0), n.Timestamp);
            Assert.Equal(32, batches[0].Notifications[1].Id);
        }

        [Fact]
        public void RemovingNotificationsDeletesThemOnTheServer()
        {
            m_Server.Respond = r => TestServer.Reply(204, "");
            var listener = new NotificationsListener(newContext());

            listener.RemoveNotification(new Notification(31, "a", "1,100", DateTime.Now));
            listener.RemoveAllNotifications(new Notification(32, "b", "1,100", DateTime.Now));

            Assert.Equal(new[] { "DELETE /api/1/notify/31/?format=json", "DELETE /api/1/notify/?format=json&id__lte=32" }, m_Server.Lines());
            Assert.All(m_Server.Requests, r => Assert.Equal("ApiKey anna@example.com:key1", r.Authorization));
        }

        [Fact]
        public void RemoveAllInTheListDismissesUpToTheNewestNotification()
        {
            ServiceContext context = newContext();
            EventNotifier.EventNotification dismissed = null;
            context.DismissAllNotifications += (s, e) => dismissed = e.Notification;
            var newest = new Notification(35, "b", "1,101", DateTime.Now);
            Exception error = null;
            // The controls are built on the thread named "MainGUI", as Program names its thread.
            var gui = new Thread(() =>
            {
                try
                {
                    var list = new NotificationsListForm(context, new List<EventNotifier.EventNotification> { new Notification(31, "a", "1,100", DateTime.Now), newest }, Point.Empty);
                    var link = (LinkLabel)list.Controls.Find("m_RemoveAllLink", true)[0];
                    typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                    list.Dispose();
                }
                catch (Exception ex) { error = ex; }
            }) { Name = "MainGUI" };
            gui.SetApartmentState(ApartmentState.STA);
            gui.Start();
            gui.Join(10000);

            Assert.Null(error);
            Assert.Same(newest, dismissed);
        }

        [Theory]
        [InlineData(401, "{\"error\":\"Unauthorized\"}")]
        [InlineData(200, "<html>maintenance</html>")]
        [InlineData(0, null)]
        public void NotificationsFailureRaisesNothing(int status, string body)
        {
            if (status == 0)
                set("NotificationsApiUrl", "http://127.0.0.1:" + TestServer.FreePort() + "/api/1/notify/");
            m_Server.Respond = r => TestServer.Reply(status, body);
            var listener = new NotificationsListener(newContext());
            bool raised = false;
            listener.NewNotifications += (s, e) => raised = true;

            listener.CheckForNotifications();

            Assert.False(raised);
        }

        [Fact]
        public void SignedOutNothingIsAsked()
        {
            set("AuthToken", "");
            var listener = new NotificationsListener(newContext());

            listener.CheckForNotifications();

            Assert.Empty(m_Server.Requests);
        }

        #endregion

        #region software updates

        private SoftwareUpdatesListener.SoftwareUpdatesEventArgs checkForUpdates(string reply, bool onDemand)
        {
            m_Server.Respond = r => r.Path.StartsWith("/api/checkVersion") ? TestServer.Reply(200, reply) : TestServer.Reply(404, "");
            var listener = new SoftwareUpdatesListener(newContext());
            SoftwareUpdatesListener.SoftwareUpdatesEventArgs args = null;
            listener.SoftwareUpdatesAvailable += (s, e) => args = e;
            if (onDemand)
                listener.CheckForUpdates();
            else
                listener.StartListening();
            waitFor(() => args != null, 3000);
            return args;
        }

        private string versionReply(string version)
        {
            return "<?xml version=\"1.0\"?><checkVersion resultCode=\"0\"><version>" + version + "</version><url>" + m_Server.Url + "updates/Setup.exe</url></checkVersion>";
        }

        [Fact]
        public void NewerVersionIsOffered()
        {
            var args = checkForUpdates(versionReply("1.1.0"), true);

            Assert.Equal("GET /api/checkVersion?version=1.0.0.0", m_Server.Requests[0].Line);
            Assert.Equal("1.1.0", args.UpdatesInfo.Version);
            Assert.Equal(m_Server.Url + "updates/Setup.exe", args.UpdatesInfo.Url);
        }

        [Fact]
        public void NoNewerVersionOnDemandSaysSoAndADeclinedOneIsNotOfferedAgainAtStart()
        {
            set("AppVersion", "1.1.0");
            var args = checkForUpdates(versionReply("1.1.0"), true);
            Assert.NotNull(args);
            Assert.Null(args.UpdatesInfo);

            set("AppVersion", "1.0.0.0");
            set("LastAppVersion", "1.1.0");
            Assert.Null(checkForUpdates(versionReply("1.1.0"), false));
        }

        [Theory]
        [InlineData("<?xml version=\"1.0\"?><checkVersion resultCode=\"1\"/>")]
        [InlineData("not xml")]
        [InlineData(null)]
        public void UpdatesFailureRaisesNothing(string reply)
        {
            if (reply == null)
                set("SoftwareUpdatesApiUrl", "http://127.0.0.1:" + TestServer.FreePort() + "/api/checkVersion");
            Assert.Null(checkForUpdates(reply, true));
        }

        [Fact]
        public void InstallUpdatesFetchesTheUpdateIntoTmpDir()
        {
            byte[] setup = Encoding.ASCII.GetBytes("#!/bin/sh\necho installer\n");
            m_Server.Respond = r => Tuple.Create(200, setup);
            var listener = new SoftwareUpdatesListener(newContext());

            listener.InstallUpdates(new UpdatesInfo { Version = "1.1.0", Url = m_Server.Url + "updates/Setup.exe" });

            Assert.Equal("GET /updates/Setup.exe", m_Server.Requests[0].Line);
            Assert.Equal(setup, File.ReadAllBytes(Path.Combine(m_Dir, "tmp", "Setup.exe")));
        }

        #endregion

        #region PDF processing

        private List<TaskProcessor.TaskProgressEventArgs> runTask(TaskProcessor processor, string taskId, int ms = 15000)
        {
            var events = new List<TaskProcessor.TaskProgressEventArgs>();
            processor.Progress += (s, e) => { lock (events) events.Add(e); };
            processor.EnqueueTask(taskId);
            waitFor(() => { lock (events) return events.Any(e => e.TaskId == taskId && e.State > TaskProcessor.TaskState.Processing); }, ms);
            return events;
        }

        [Fact]
        public void APictureBecomesATaskFolderWithItsOwnPageWithoutTheServer()
        {
            string picture = m_Tray.CreatePng(m_Dir);
            File.Delete(Path.Combine(m_Tray.InstallDir, "PrintProcessor.args"));

            runTask(new PdfUploadProcessor(newContext()), picture);

            Assert.Empty(m_Server.Requests);
            Assert.True(waitFor(() => m_Tray.PrintProcessorArgs != null));
            using (var stream = File.OpenRead(Path.Combine(m_Dir, "tmp", m_Tray.PrintProcessorArgs, "page0.png")))
            using (var page = Image.FromStream(stream))
                Assert.Equal(new Size(40, 20), page.Size);
        }

        [Fact]
        public void PdfIsPostedAndItsPagesAndTextsFetchedIntoTheTaskFolder()
        {
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n% test\n%%EOF\n");
            string pdfPath = Path.Combine(m_Dir, "doc.pdf");
            File.WriteAllBytes(pdfPath, pdf);
            byte[] page = png();
            string texts = "<Document><Page width=\"1275\" height=\"1650\" xdpi=\"150\" ydpi=\"150\"><Text left=\"1\" top=\"2\" right=\"3\" bottom=\"4\">Invoice</Text></Page></Document>";
            m_Server.Respond = r =>
                r.Path == "/api/uploadedPDFProcessor" ? TestServer.Reply(200, "<r resultCode=\"0\"><taskID>t42</taskID><baseURL>" + m_Server.Url + "pdftasks/t42/</baseURL><pageNumber>2</pageNumber></r>")
                : r.Path == "/pdftasks/t42/texts.xml" ? TestServer.Reply(200, texts)
                : r.Path.StartsWith("/pdftasks/t42/page") ? Tuple.Create(200, page)
                : TestServer.Reply(404, "");

            File.Delete(Path.Combine(m_Tray.InstallDir, "PrintProcessor.args"));

            runTask(new PdfUploadProcessor(newContext()), pdfPath);

            Assert.Equal(new[] { "POST /api/uploadedPDFProcessor", "GET /pdftasks/t42/texts.xml", "GET /pdftasks/t42/page0.png", "GET /pdftasks/t42/page1.png" }, m_Server.Lines());
            string body = Encoding.ASCII.GetString(m_Server.Requests[0].Body);
            Assert.Contains("name=\"pdfFile\"; filename=\"doc.pdf\";", body);
            Assert.Contains("%PDF-1.4\n% test", body);
            Assert.StartsWith("multipart/form-data; boundary=", m_Server.Requests[0].ContentType);
            string folder = Path.Combine(m_Dir, "tmp", "t42");
            Assert.Equal(texts, File.ReadAllText(Path.Combine(folder, "texts.xml")));
            Assert.Equal(page, File.ReadAllBytes(Path.Combine(folder, "page1.png")));
            Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(folder, "output.pdf")));
            Assert.True(waitFor(() => m_Tray.PrintProcessorArgs == "t42"));
        }

        [Theory]
        [InlineData("<r resultCode=\"3\"/>", "key1", TaskProcessor.TaskState.Failed)]
        [InlineData("<r resultCode=\"0\"><taskID>..</taskID><baseURL>x/</baseURL><pageNumber>1</pageNumber></r>", "key1", TaskProcessor.TaskState.Failed)]
        [InlineData("", "", TaskProcessor.TaskState.LoggedOut)]
        public void PdfTaskFailsOnABadReplyOrSignedOut(string reply, string token, TaskProcessor.TaskState state)
        {
            set("AuthToken", token);
            string pdfPath = Path.Combine(m_Dir, "doc.pdf");
            File.WriteAllText(pdfPath, "%PDF-1.4\n");
            m_Server.Respond = r => TestServer.Reply(200, reply);

            var events = runTask(new PdfUploadProcessor(newContext()), pdfPath);

            Assert.Contains(events, e => e.TaskId == pdfPath && e.State == state);
            Assert.Empty(Directory.GetDirectories(Path.Combine(m_Dir, "tmp")));
            Assert.True(token != "" || m_Server.Requests.Count == 0);
        }

        #endregion

        #region printed-data uploads

        private string makeUploadTask(string id)
        {
            string folder = Path.Combine(m_Dir, "data", id);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "task.xml"), "<?xml version=\"1.0\"?><task PagesNumber=\"1\" Date=\"12/18/2026 10:45:00\" Label=\"Invoice # 1042\"/>");
            File.WriteAllText(Path.Combine(folder, "output.txt"), "--" + id + "\nContent-Disposition: form-data; name=\"shipment_id\"\n\n7001\n--" + id + "--\n");
            File.WriteAllText(Path.Combine(folder, "output_pdf.txt"), "--" + id + "\nContent-Disposition: form-data; name=\"created_on\"\n\n2026-12-18 10:45:00\n--" + id + "--\n");
            return folder;
        }

        [Fact]
        public void PrintedDataIsPostedAndTheFolderMovesToSentDir()
        {
            string folder = makeUploadTask("task77");
            m_Server.Respond = r => TestServer.Reply(201, "{}");

            var events = runTask(new PrintedDataUploadProcessor(newContext()), "task77");

            Assert.Contains(events, e => e.TaskId == "task77" && e.State == TaskProcessor.TaskState.Finished);
            Assert.Equal(new[] { "POST /api/1/multipart_picture/?format=json", "POST /api/1/pdf/?format=json" }, m_Server.Lines());
            Assert.All(m_Server.Requests, r =>
            {
                Assert.Equal("ApiKey anna@example.com:key1", r.Authorization);
                Assert.Equal("Darwin", r.UserAgent);
                Assert.Equal("multipart/form-data; boundary=task77", r.ContentType);
            });
            Assert.False(Directory.Exists(folder));
            string sent = Path.Combine(m_Dir, "sent", "task77");
            Assert.Equal(File.ReadAllBytes(Path.Combine(sent, "output.txt")), m_Server.Requests[0].Body);
            Assert.Equal(File.ReadAllBytes(Path.Combine(sent, "output_pdf.txt")), m_Server.Requests[1].Body);
        }

        [Fact]
        public void RefusedUploadFailsAfterItsRetriesAndStaysInDataDir()
        {
            string folder = makeUploadTask("task78");
            m_Server.Respond = r => TestServer.Reply(401, "{\"error\":\"Unauthorized\"}");

            var events = runTask(new PrintedDataUploadProcessor(newContext()), "task78", 60000);

            Assert.Contains(events, e => e.TaskId == "task78" && e.State == TaskProcessor.TaskState.Failed);
            Assert.Equal(51, m_Server.Requests.Count);
            Assert.True(Directory.Exists(folder));
        }

        #endregion

        #region pictures and avatars

        [Fact]
        public void NotificationPicturesLoadTheThumbnailAndKeepTheOriginalUrl()
        {
            byte[] thumbnail = png();
            m_Server.Respond = r =>
                r.Path == "/api/1/picture/1/?format=json" ? TestServer.Reply(200, "{\"thumbnail_image_data\":\"" + m_Server.Url + "m/1t.png\",\"image_data\":\"" + m_Server.Url + "m/1.png\"}")
                : r.Path == "/api/1/pdf/5/?format=json" ? TestServer.Reply(200, "{\"thumbnail_image_data\":\"" + m_Server.Url + "m/5t.png\",\"image_data\":\"" + m_Server.Url + "m/5t.png\"}")
                : r.Path.StartsWith("/m/") ? Tuple.Create(200, thumbnail)
                : TestServer.Reply(404, "");
            var provider = new UserImagesProvider(newContext());

            provider.LoadPictures(new List<string> { "1", "5+" });

            Assert.Equal(new[] { "GET /api/1/picture/1/?format=json", "GET /m/1t.png", "GET /api/1/pdf/5/?format=json", "GET /m/5t.png" }, m_Server.Lines());
            Assert.Equal(4, provider.GetPicture("1").Width);
            Assert.NotNull(provider.GetPicture("5+"));
            Assert.Equal(m_Server.Url + "m/1.png", provider.GetPictureUrl("1"));
        }

        [Fact]
        public void AvatarsAreFetchedAndRefreshedEveryPeriod()
        {
            set("UpdateAvatarsPeriodSecs", "1");
            byte[] avatar = png();
            m_Server.Respond = r =>
                r.Path.StartsWith("/api/1/user_avatar/") ? TestServer.Reply(200, "{\"meta\":{\"total_count\":1},\"objects\":[{\"user_id\":\"2\",\"avatar\":\"" + m_Server.Url + "m/2.png\"}]}")
                : Tuple.Create(200, avatar);
            var provider = new UserImagesProvider(newContext());
            bool ready = false;
            provider.UserImageReady += (s, e) => ready = e.UserId == "2";
            provider.StartListening();

            provider.GetAvatar("2");

            Assert.True(waitFor(() => ready));
            Assert.NotNull(provider.GetAvatar("2"));
            Assert.True(waitFor(() => m_Server.Lines().Count(l => l.StartsWith("GET /api/1/user_avatar/")) >= 2, 4000));
            Assert.Equal("GET /api/1/user_avatar/?format=json&user_id__in=2&limit=75&offset=0", m_Server.Lines().Last(l => l.Contains("user_avatar")));
            provider.StopListening();
        }

        #endregion
    }
}
