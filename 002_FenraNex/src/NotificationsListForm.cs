using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FenraNex
{
    public class NotificationsListForm : Form
    {
        public event EventHandler Hidden = delegate { };

        private ServiceContext m_Context;

        public NotificationsListForm(ServiceContext context, List<EventNotifier.EventNotification> notifications, Point cursorPos)
        {
            m_Context = context;
        }

        public bool IsVisible()
        {
            return Visible;
        }

        public void RefreshList(List<EventNotifier.EventNotification> notifications)
        {
        }

        public void ShowForm(Point cursorPos)
        {
            Show();
        }
    }
}
