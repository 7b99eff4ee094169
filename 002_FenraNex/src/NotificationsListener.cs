using System;
using System.Collections.Generic;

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
            // TODO #4
        }

        public void StopListening()
        {
            // TODO #4
        }

        public void CheckForNotifications()
        {
            // TODO #4
        }

        public void RemoveNotification(Notification notification) { throw new NotImplementedException(); } // TODO #4
        public void RemoveAllNotifications(Notification notification) { throw new NotImplementedException(); } // TODO #4

        private ServiceContext m_Context;
    }
}
