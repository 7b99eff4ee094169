/*
 * Caches user avatars and picture thumbnails fetched from a web API, and raises an event each time
 * an avatar arrives. A GetAvatar cache miss sends the user id to a nested task processor that
 * queries the avatar endpoint. Its AvatarInfoReady event turns each result into a download task in
 * a shared queue. A small pool of WebClients drains that queue asynchronously; each completion
 * stores the image, raises UserImageReady, returns its client to the free stack and dispatches the
 * next task. Picture thumbnails are loaded synchronously by LoadPictures and stored under
 * "##"-prefixed keys in the same dictionary, so they never clash with user ids. StartListening
 * must run first, because dispatching needs the clients it creates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;
using log4net;
using Newtonsoft.Json;
namespace FenraNex
{
    public class UserImagesProvider
    {
        /// <summary>
        /// Payload for UserImageReady; UserId is the key under which the new avatar now sits in
        /// m_Images, so a handler can fetch it with GetAvatar.
        /// </summary>
        public class UserImageReadyEventArgs : EventArgs
        {
            public string UserId;
        }

        /// <summary>
        /// Starting with an empty handler lets the class raise the event without a null check; it
        /// fires after each successful avatar download.
        /// </summary>
        public event EventHandler<UserImageReadyEventArgs> UserImageReady = (b, e) => { };
        public event EventHandler<EventArgs> ImageReady = (b, e) => { };

        /// <summary>
        /// Holds avatars keyed by user id and picture thumbnails keyed by "##" plus the picture id;
        /// the prefix keeps the two id spaces apart and lets onTimer skip pictures.
        /// </summary>
        private ConcurrentDictionary<string, Image> m_Images = new ConcurrentDictionary<string, Image>();
        /// <summary>
        /// Full-size image URLs keyed by the bare picture id, filled by LoadPictures and
        /// ReloadPictureUrl.
        /// </summary>
        private ConcurrentDictionary<string, string> m_PictureUrls = new ConcurrentDictionary<string, string>();

        
        /// <summary>
        /// Every client created, kept so StopListening can cancel them all; m_FreeDownloaders holds
        /// the idle ones. A client is popped before an async download and pushed back in the
        /// completion handler, so each client runs one download at a time.
        /// </summary>
        private List<WebClient> m_Downloaders = new List<WebClient>();
        private ConcurrentStack<WebClient> m_FreeDownloaders = new ConcurrentStack<WebClient>();

        /// <summary>
        /// One avatar download; AttemptsCnt rises on each dispatch and decides whether a failed
        /// task may be queued again.
        /// </summary>
        private class DownloadTask
        {
            public string Url;
            public string UserId;
            public int AttemptsCnt = 0;
        }
        /// <summary>
        /// Pending downloads, written by both query paths and by the completion handler and read by
        /// dispatchDownloadTasks.
        /// </summary>
        private ConcurrentQueue<DownloadTask> m_DownloadTasksQueue = new ConcurrentQueue<DownloadTask>();

        private QuetyAvatarInfoTaskProcessor m_QAITaskProcessor = null;
        private System.Timers.Timer m_Timer = null;
        private ServiceContext m_Context = null;
        /// <summary>
        /// Set and cleared only by queryAvatarsInfo, so a timer tick that arrives while a batch
        /// query is still running returns at once.
        /// </summary>
        private bool m_InProgress = false;
        private ILog m_Logger = LogManager.GetLogger(typeof(UserImagesProvider));
        /// <summary>
        /// Set by StopListening and never cleared here; it ends the retry loops in getPictureInfo
        /// and queryAvatarsInfo and stops LoadPictures between ids.
        /// </summary>
        private bool m_Cancelled = false;

        private const int cDownloadersCount = 2;
        /// <summary>
        /// After a failure, a task already dispatched this many times is dropped instead of queued
        /// again.
        /// </summary>
        private const int cMaxDownloadAttemptsCount = 10;

        public UserImagesProvider(ServiceContext context)
        {
            m_Context = context;
        }

        /// <summary>
        /// Fills the client pool, then starts, retunes or removes the refresh timer according to
        /// UpdateAvatarsPeriodSecs.
        /// </summary>
        public void StartListening()
        {
            for (int i = 0; i < cDownloadersCount; i++)
            {
                var webClient = new WebClient();
                webClient.DownloadDataCompleted += onDownloadDataCompleted;
                m_Downloaders.Add(webClient);
                m_FreeDownloaders.Push(webClient);
            }

            double period = m_Context.UpdateAvatarsPeriodSecs;
            if (period > 0)
            {
                // Seconds become milliseconds for the timer; for example 300 gives 300000. A
                // period of zero or less takes the else branch, which stops and disposes any
                // existing timer and so turns refresh off.
                period *= 1000;
                // On a repeat call the existing timer is kept, and its interval changes only if
                // the period changed.
                if (m_Timer == null)
                {
                    m_Timer = new System.Timers.Timer(period);
                    m_Timer.Elapsed += onTimer;
                }
                else if (period != m_Timer.Interval)
                {
                    m_Timer.Interval = period;
                }
                m_Timer.Start();
            }
            else if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread. Collects every cached avatar key, skipping "##" picture
        /// keys, and asks for all of them in one batched query, so cached avatars are downloaded
        /// again and replaced.
        /// </summary>
        private void onTimer(object sender, ElapsedEventArgs e)
        {
            if (m_Images.Count > 0 )
            {
                var ids = new List<string>();
                foreach(var id in m_Images.Keys)
                {
                    if (!id.StartsWith("##"))
                    {
                        ids.Add(id);
                    }
                }
                queryAvatarsInfo( ids );
            }
        }


        /// <summary>
        /// Cancelled downloads complete with e.Cancelled set, which onDownloadDataCompleted
        /// ignores. Shutting down the processor and nulling it means a later GetAvatar would build
        /// a new one.
        /// </summary>
        public void StopListening()
        {
            m_Cancelled = true;
            foreach (var webClient in m_Downloaders)
            {
                webClient.CancelAsync();
            }

            if (m_QAITaskProcessor != null)
            {
                m_QAITaskProcessor.ShutDown();
                m_QAITaskProcessor = null;
            }
        }

        /// <summary>
        /// Fetches the picture info synchronously and overwrites any cached URL with its
        /// image_data. It returns null if the URL is blank or any step throws, including reading a
        /// field when no info came back.
        /// </summary>
        public string ReloadPictureUrl(string pictureId)
        {
            try
            {
                var info = getPictureInfo(pictureId);
                string url = info.image_data;
                if (!string.IsNullOrWhiteSpace(url))
                {
                    m_PictureUrls.AddOrUpdate(pictureId, url, (k, v) => { return url; });
                    return url;
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("ReloadPictureUrl() failed.", e);
            }

            return null;
        }

        /// <summary>
        /// Blocks for each id: an info request, then a thumbnail download, each retried up to 50
        /// times 500 ms apart. An exception that escapes the loop body skips every remaining id.
        /// </summary>
        public void LoadPictures(List<string> ids)
        {
            try
            {
                m_Logger.Info("LoadPictures() begin");
                if (ids != null)
                {
                    foreach (var id in ids)
                    {
                        if (m_Cancelled)
                        {
                            break;
                        }

                        var info = getPictureInfo(id);
                        if (info != null)
                        {
                            var url = (string)info.thumbnail_image_data;
                            if (!string.IsNullOrWhiteSpace(url))
                            {
                                var picture = loadPicture(url);
                                if (picture != null)
                                {
                                    // The "##" key keeps the thumbnail apart from any avatar
                                    // cached under the same id string.
                                    m_Images.AddOrUpdate("##" + id, picture, (k, v) => { return picture; });

                                    // The full-size URL is cached, not the thumbnail URL, and only
                                    // when the thumbnail loaded; a null or blank value is stored
                                    // as it is.
                                    url = (string)info.image_data;
                                    m_PictureUrls.AddOrUpdate(id, url, (k, v) => { return url; });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("LoadPictures() failed.", e);
            }
            finally
            {
                m_Logger.Info("LoadPictures() end");
            }
        }

        /// <summary>
        /// Reads the cache only and makes no network call; returns null for an id that was never
        /// loaded.
        /// </summary>
        public string GetPictureUrl(string pictureId)
        {
            try
            {
                string url = null;
                if (!m_PictureUrls.TryGetValue(pictureId, out url))
                {
                    url = null;
                }

                return url;
            }
            catch (Exception e)
            {
                m_Logger.Error("GetPictureUrl() failed.", e);
            }

            return null;
        }

        /// <summary>
        /// Adds the same "##" prefix that LoadPictures used when storing the thumbnail.
        /// </summary>
        public Image GetPicture(string pictureId)
        {
            try
            {
                Image picture = null;
                if (!m_Images.TryGetValue("##" + pictureId, out picture))
                {
                    picture = null;
                }

                return picture;
            }
            catch (Exception e)
            {
                m_Logger.Error("GetPicture() failed.", e);
            }

            return null;
        }

        /// <summary>
        /// Returns at once. On a miss it returns null and queues a background query, so the caller
        /// must wait for UserImageReady and call again. A hit makes no query.
        /// </summary>
        public Image GetAvatar(string userId)
        {
            try
            {
                m_Logger.Info("GetAvatar(" + userId + ") begin");
                Image image = null;
                if (!m_Images.TryGetValue(userId, out image))
                {
                    queryAvatarInfo( userId );
                }

                return image;
            }
            catch (Exception e)
            {
                m_Logger.Error("GetAvatar() failed.", e);
            }
            finally
            {
                m_Logger.Info("GetAvatar(" + userId + ") end");
            }

            return null;
        }
        /// <summary>
        /// Does not dispatch by itself; the completion handler's finally block does. For example,
        /// after a tenth failed attempt AttemptsCnt is 10 and the task is dropped.
        /// </summary>
        private void enqueueDownloadTask(DownloadTask task)
        {
            try
            {
                if (task.AttemptsCnt < cMaxDownloadAttemptsCount)
                {
                    m_DownloadTasksQueue.Enqueue(task);
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("enqueueDownloadTask() failed.", e);
            }
        }

        /// <summary>
        /// Starts at most one task per call. If no client is free, the task goes to the back of the
        /// queue. A batch of queued tasks therefore drains one completion at a time, because each
        /// completion calls this again.
        /// </summary>
        private void dispatchDownloadTasks()
        {
            try
            {
                DownloadTask task = null;
                if (m_DownloadTasksQueue.TryDequeue(out task))
                {
                    WebClient webClient = null;
                    if (m_FreeDownloaders.TryPop(out webClient))
                    {
                        // The attempt is counted before starting, so a download that throws
                        // immediately still uses one up.
                        task.AttemptsCnt++;
                        try
                        {
                            webClient.DownloadDataAsync(new Uri(task.Url), task);
                        }
                        catch
                        {
                            // Returns the client so that a bad URL, such as one that fails Uri
                            // parsing, does not shrink the pool. The task is not queued again, and
                            // the outer catch logs the error.
                            m_FreeDownloaders.Push(webClient);
                            throw;
                        }
                    }
                    else
                    {
                        m_DownloadTasksQueue.Enqueue(task);
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("dispatchDownloadTasks() failed.", e);
            }
        }

        /// <summary>
        /// Ids ending in "+" go to the pdf endpoint with the "+" removed; for example "42+"
        /// requests api/1/pdf/42/. The result is the parsed JSON as dynamic, or null on an empty
        /// body, cancellation or failure.
        /// </summary>
        private dynamic getPictureInfo(string pictureId)
        {
            int retriesCount = 50;
            while (!m_Cancelled)
            {
                try
                {
                    String url = null;
                    if (pictureId.EndsWith("+"))
                    {
                        url = m_Context.GetApiUrl() + "api/1/pdf/" + pictureId.Substring(0, pictureId.Length - 1) + "/?format=json";
                    }
                    else
                    {
                        url = m_Context.GetApiUrl() + "api/1/picture/" + pictureId + "/?format=json";
                    }

                    var wrq = (HttpWebRequest)WebRequest.Create(url);
                    wrq.Method = "GET";
                    wrq.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                    wrq.UserAgent = "Darwin";

                    String dataJSON = null;
                    // getResponse also returns the response behind an HTTP error, so an error
                    // status is read and parsed here instead of retried.
                    using (var response = getResponse(wrq))
                    {
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            dataJSON = streamReader.ReadToEnd();
                        }
                    }

                    dynamic resultJSON = string.IsNullOrWhiteSpace(dataJSON) ? null : JsonConvert.DeserializeObject(dataJSON);
                    return resultJSON;
                }
                catch (WebException e)
                {
                    // Only WebExceptions that carry no response arrive here. The loop retries up
                    // to 50 times, 500 ms apart (about 25 seconds), then logs and returns null.
                    // Other exceptions end the loop at once.
                    if (retriesCount > 0)
                    {
                        --retriesCount;
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    m_Logger.Error("getPictureInfo failed.", e);
                }
                catch (Exception e)
                {
                    m_Logger.Error("getPictureInfo failed.", e);
                }
                break;
            }

            return null;
        }

        /// <summary>
        /// Uses a fresh WebClient per call rather than the pool, and blocks the caller while it
        /// retries WebExceptions up to 50 times, 500 ms apart.
        /// </summary>
        private Image loadPicture(string url)
        {
            int retriesCount = 50;
            while (true)
            {
                try
                {
                    byte[] data;
                    using (WebClient webClient = new WebClient())
                    {
                        data = webClient.DownloadData(url);
                    }
                    m_Logger.Info("Picture url: " + url);
                    if (data != null)
                    {
                        Image image = null;
                        // The MemoryStream stays open because a GDI+ Image needs its source stream
                        // for as long as the image lives.
                        image = Image.FromStream(new MemoryStream(data));
                        return image;
                    }
                }
                catch (WebException e)
                {
                    if (retriesCount > 0)
                    {
                        --retriesCount;
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    m_Logger.Error("loadPictrure failed.", e);
                }
                catch (Exception e)
                {
                    m_Logger.Error("loadPictrure failed.", e);
                }
                break;
            }
            return null;
        }

        /// <summary>
        /// Creates the processor on the first miss and wires its results into the download queue.
        /// The IsTaskEnqueued check keeps repeated GetAvatar calls for one user from queuing
        /// duplicate queries.
        /// </summary>
        private void queryAvatarInfo(string userId)
        {
            if (m_QAITaskProcessor == null)
            {
                m_QAITaskProcessor = new QuetyAvatarInfoTaskProcessor(m_Context);
                m_QAITaskProcessor.AvatarInfoReady += (o, ev) =>
                {
                    try
                    {
                        m_DownloadTasksQueue.Enqueue(new DownloadTask { Url = ev.Url, UserId = ev.UserId });
                        dispatchDownloadTasks();
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error("AvatarInfoReady() failed.", e);
                    }
                };

                m_QAITaskProcessor.StartUp();
            }

            if (!m_QAITaskProcessor.IsTaskEnqueued( userId))
            {
                m_QAITaskProcessor.EnqueueTask( userId );
            }
        }

        /// <summary>
        /// Sends one request for the whole list, adding one user_id__in parameter per id; for
        /// example ids a and b give
        /// "...?format=json&amp;user_id__in=a&amp;user_id__in=b&amp;limit=75&amp;offset=0". A
        /// transport failure retries the whole batch.
        /// </summary>
        private void queryAvatarsInfo(List<string> userIds)
        {
            if (m_InProgress)
            {
                return;
            }

            int retriesCount = 50;
            m_InProgress = true;

            while (!m_Cancelled)
            {
                try
                {
                    if (userIds != null && userIds.Count > 0)
                    {
                        String url = m_Context.GetApiUrl() + "api/1/user_avatar/?format=json";
                        foreach( string userId in userIds ) 
                        {
                            url += "&user_id__in=" + userId;
                        }

                        url += "&limit=75&offset=0";
                        var wrq = (HttpWebRequest)WebRequest.Create(url);
                        wrq.Method = "GET";
                        wrq.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                        wrq.UserAgent = "Darwin";

                        String dataJSON = null;
                        using (var response = getResponse(wrq))
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                dataJSON = streamReader.ReadToEnd();
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(dataJSON))
                        {
                            dynamic resultJSON = JsonConvert.DeserializeObject(dataJSON);
                            m_Logger.Info("json=" + resultJSON);
                            // Every returned object becomes a download task, whether or not the
                            // cache already holds an image for that user.
                            if ( resultJSON.meta.total_count > 0 ) 
                            {
                                foreach (dynamic obj in resultJSON.objects)
                                {
                                    m_DownloadTasksQueue.Enqueue(new DownloadTask { Url = obj.avatar, UserId = obj.user_id });
                                }
                            }
                            // Called once for the whole batch, so only one download starts here;
                            // completion handlers start the rest.
                            dispatchDownloadTasks();
                        }
                    }
                }
                catch (WebException e)
                {
                    if (retriesCount > 0)
                    {
                        --retriesCount;
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    m_Logger.Error("queryAvatarsInfo failed.", e);
                }
                catch (Exception e)
                {
                    m_Logger.Error("queryAvatarsInfo failed.", e);
                }
                break;
            }
            m_InProgress = false;
        }


        /// <summary>
        /// Runs when a pooled client finishes. On success it decodes the bytes, replaces the cached
        /// image and raises UserImageReady. On error it queues the task again, subject to the
        /// attempt limit. The finally block frees the client and starts the next task on both
        /// paths, but a cancelled completion skips the whole body.
        /// </summary>
        private void onDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                try
                {
                    var task = (DownloadTask)e.UserState;
                    if (e.Error == null)
                    {
                        Image image = null;
                        image = Image.FromStream(new MemoryStream(e.Result));

                        // Replacing any existing entry is what lets a timer refresh swap in a
                        // newer avatar.
                        m_Images.AddOrUpdate(task.UserId, image, (k, v) => image);
                        UserImageReady(this, new UserImageReadyEventArgs { UserId = task.UserId });                        
                    }
                    else
                    {
                        m_Logger.Warn("Avatar downloading failed.", e.Error);
                        enqueueDownloadTask(task);
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("onDownloadDataCompleted() failed.", ex);
                }
                finally
                {
                    m_FreeDownloaders.Push((WebClient)sender);
                    dispatchDownloadTasks();
                }
            }
            
        }


        /// <summary>
        /// Returns the response attached to a WebException instead of throwing, so only failures
        /// with no response, such as connection or name resolution errors, reach the callers' retry
        /// loops.
        /// </summary>
        private HttpWebResponse getResponse(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    return (HttpWebResponse)e.Response;
                }

                throw;
            }
        }

        /// <summary>
        /// Handles one task per user id. Each worker reports a result through AvatarInfoReady,
        /// which the handler wired in queryAvatarInfo turns into a download task.
        /// </summary>
        private class QuetyAvatarInfoTaskProcessor : WebTaskProcessor
        {
            public event EventHandler<AvatarInfoReadyEventArgs> AvatarInfoReady = (b, e) => { };

            public class AvatarInfoReadyEventArgs : EventArgs
            {
                public string Url;
                public string UserId;
            }

            public QuetyAvatarInfoTaskProcessor(ServiceContext context)
                : base(context)
            {
                m_Logger = LogManager.GetLogger(typeof(QuetyAvatarInfoTaskProcessor));
                m_MaxWorkersCount = 2;
            }

            /// <summary>
            /// Lets workers raise the processor's event from their own thread; handlers run
            /// synchronously on that thread.
            /// </summary>
            public void EmitAvatarInfoReady(string url, string userId)
            {
                AvatarInfoReady(this, new AvatarInfoReadyEventArgs { Url = url, UserId = userId });
            }

            protected override Worker createWorker(bool isBackground)
            {
                return new QuetyAvatarInfoWorker(this, isBackground);
            }

            private class QuetyAvatarInfoWorker : WebWorker
            {
                public QuetyAvatarInfoWorker(TaskProcessor processor, bool isBackground)
                    : base(processor, isBackground)
                {
                    m_Logger = LogManager.GetLogger(typeof(QuetyAvatarInfoWorker));
                }

                /// <summary>
                /// Queries the avatar endpoint for the single user id in m_TaskId. It emits only
                /// the first returned object and then returns, and emits nothing when the count is
                /// zero. Errors are logged and rethrown.
                /// </summary>
                protected override void processTask()
                {
                    try
                    {
                        var wrq = (HttpWebRequest)WebRequest.Create(Context.GetApiUrl() + "api/1/user_avatar/?format=json&user_id__in=" + m_TaskId + "&limit=75&offset=0");
                        wrq.Method = "GET";
                        wrq.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + Context.GetUserName() + ":" + Context.GetAuthToken());
                        wrq.UserAgent = "Darwin";

                        String dataJSON = null;
                        using (var response = getResponse(wrq))
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                dataJSON = streamReader.ReadToEnd();
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(dataJSON))
                        {
                            dynamic resultJSON = JsonConvert.DeserializeObject(dataJSON);
                            m_Logger.Info("json=" + resultJSON);
                            if (resultJSON.meta.total_count > 0)
                            {
                                foreach (dynamic obj in resultJSON.objects)
                                {
                                    var processor = Processor as QuetyAvatarInfoTaskProcessor;
                                    // The user id comes from the task id rather than from the
                                    // response, so the cache key matches the id GetAvatar was
                                    // asked for.
                                    processor.EmitAvatarInfoReady((string)obj.avatar, m_TaskId);
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error("processTask() failed.", e);
                        throw;
                    }
                }
            }
        }
    }
}
