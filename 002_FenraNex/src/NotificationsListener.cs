/*
 * Polls the vendor service for the signed-in user's notifications (GET NotificationsApiUrl,
 * Tastypie-style list with ApiKey auth) every NotificationsPeriodSecs and on demand, and raises
 * NewNotifications with the whole current list (OnStart for the first batch). Removing one
 * notification (DELETE NotificationsApiUrl<id>/) or all up to one (DELETE NotificationsApiUrl?id__lte=<id>)
 * deletes them on the server. A verb 10 notification is a service's hook relayed by the vendor service
 * ("<service id>,<body>"): handed once to ServiceContext.EmitServiceNotificationEvent, then deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Commons;
using log4net;
using Newtonsoft.Json.Linq;

namespace FenraNex
{
    public class NotificationsListener
    {
        public class NewNotificationsEventArgs : EventArgs
        {
            public List<Notification> Notifications;
            public bool OnStart;
        }

        public event EventHandler<NewNotificationsEventArgs> NewNotifications = delegate { };

        public NotificationsListener(ServiceContext context)
        {
            m_Context = context;
        }

        public void StartListening()
        {
            int secs = m_Context.GetNotificationsPeriodSecs();
            if (secs > 0)
            {
                m_Timer = new System.Timers.Timer(secs * 1000.0);
                m_Timer.Elapsed += (s, e) => CheckForNotifications();
                m_Timer.Start();
            }
            Task.Factory.StartNew(CheckForNotifications, TaskCreationOptions.LongRunning);
        }

        public void StopListening()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        public void CheckForNotifications()
        {
            lock (m_Lock)
            {
                bool onStart = m_OnStart;
                m_OnStart = false;
                try
                {
                    if (!m_Context.IsLoggedIn())
                    {
                        return;
                    }
                    JObject result = JObject.Parse(request("GET", m_Context.GetNotificationsApiUrl() + "?format=json&limit=0"));
                    var notifications = new List<Notification>();
                    foreach (var obj in result["objects"])
                    {
                        if ((string)obj["verb"] == "10")
                        {
                            string[] hook = ((string)obj["description"]).Split(new[] { ',' }, 2);
                            m_Logger.Info("Service notification " + obj["id"] + " of " + hook[0]);
                            request("DELETE", m_Context.GetNotificationsApiUrl() + obj["id"] + "/?format=json");
                            m_Context.EmitServiceNotificationEvent(ServiceType.FromId(hook[0]), hook.Length > 1 ? hook[1] : null);
                            continue;
                        }
                        notifications.Add(new Notification((int)obj["id"], (string)obj["description"], (string)obj["verb"], (DateTime)obj["timestamp"]));
                    }
                    m_Logger.Info("Notifications: " + notifications.Count);
                    NewNotifications(this, new NewNotificationsEventArgs() { Notifications = notifications, OnStart = onStart });
                }
                catch (Exception ex)
                {
                    m_Logger.Error("CheckForNotifications() failed.", ex);
                }
            }
        }

        public void RemoveNotification(Notification notification)
        {
            try
            {
                request("DELETE", m_Context.GetNotificationsApiUrl() + notification.Id + "/?format=json");
            }
            catch (Exception ex)
            {
                m_Logger.Error("RemoveNotification() failed.", ex);
            }
        }

        public void RemoveAllNotifications(Notification notification)
        {
            try
            {
                request("DELETE", m_Context.GetNotificationsApiUrl() + "?format=json&id__lte=" + notification.Id);
            }
            catch (Exception ex)
            {
                m_Logger.Error("RemoveAllNotifications() failed.", ex);
            }
        }

        private string request(string method, string url)
        {
            var wrq = (HttpWebRequest)WebRequest.Create(url);
            wrq.Method = method;
            wrq.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
            wrq.UserAgent = "Darwin";
            using (var response = HttpUtils.GetHttpResponse(wrq))
            {
                if ((int)response.StatusCode / 100 != 2)
                {
                    throw new WebException(method + " " + url + " failed: " + (int)response.StatusCode + " " + response.StatusDescription);
                }
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private ServiceContext m_Context;
        private System.Timers.Timer m_Timer;
        private bool m_OnStart = true;
        private readonly object m_Lock = new object();
        private ILog m_Logger = LogManager.GetLogger(typeof(NotificationsListener));
    }
}
