/*
 * The pop-up list that a left click on the tray icon opens above the icon. Signed out it shows
 * NonLoggedControl; signed in, one ServiceControl per enabled service and then either a row per
 * unprocessed notification (the notification's ControlType) or NoNotificationsLoggedControl.
 * It opens above the cursor (below it when the tray is at the top of the screen), hides when it
 * loses focus and raises Hidden then; RefreshList rebuilds the rows.
 */
using Commons;
using FenraNex.Services;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FenraNex
{
    public class NotificationsListForm : Form
    {
        public event EventHandler Hidden = delegate { };

        private const int cContentWidth = 330;

        private ServiceContext m_Context;
        private FlowLayoutPanel m_Panel;
        private Point m_CursorPos;
        private ILog m_Logger = LogManager.GetLogger(typeof(NotificationsListForm));

        public NotificationsListForm(ServiceContext context, List<EventNotifier.EventNotification> notifications, Point cursorPos)
        {
            m_Context = context;

            m_Panel = new FlowLayoutPanel();
            m_Panel.FlowDirection = FlowDirection.TopDown;
            m_Panel.WrapContents = false;
            m_Panel.AutoScroll = true;
            m_Panel.Dock = DockStyle.Fill;
            m_Panel.BackColor = Color.White;
            Controls.Add(m_Panel);

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.White;
            Text = context.GetProduct();

            fillList(notifications);
            m_CursorPos = cursorPos;
            Location = getLocation(cursorPos);
        }

        public bool IsVisible()
        {
            return !IsDisposed && Visible;
        }

        public void RefreshList(List<EventNotifier.EventNotification> notifications)
        {
            try
            {
                var list = new List<EventNotifier.EventNotification>();
                foreach (var n in notifications)
                {
                    if (n is EventNotifier.MoreNotificationsNotification)
                        list.AddRange((n as EventNotifier.MoreNotificationsNotification).Notifications.FindAll(n1 => !n1.IsProcessed));
                    else if (!n.IsProcessed)
                        list.Add(n);
                }
                fillList(list.Count > 0 && m_Context.IsLoggedIn() ? list : null);
                Location = getLocation(m_CursorPos);
            }
            catch (Exception ex)
            {
                m_Logger.Error("RefreshList() failed", ex);
            }
        }

        public void ShowForm(Point cursorPos)
        {
            m_CursorPos = cursorPos;
            Location = getLocation(cursorPos);
            Show();
            Activate();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Hide();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible)
                Hidden(this, EventArgs.Empty);
        }

        private void fillList(List<EventNotifier.EventNotification> notifications)
        {
            m_Panel.SuspendLayout();
            foreach (Control c in m_Panel.Controls)
            {
                if (c is NotificationControlBase)
                    (c as NotificationControlBase).Terminate();
            }
            var serviceControls = new List<ServiceControl>(m_Panel.Controls.OfType<ServiceControl>());
            m_Panel.Controls.Clear();
            serviceControls.ForEach(c => c.Dispose());

            if (!m_Context.IsLoggedIn())
            {
                m_Panel.Controls.Add(new NonLoggedControl(m_Context));
            }
            else
            {
                foreach (var serviceType in ServiceType.GetList())
                {
                    if (m_Context.GetServiceIntegrationEnabled(serviceType))
                    {
                        var serviceControl = new ServiceControl();
                        m_Panel.Controls.Add(serviceControl);
                        serviceControl.Initialize(m_Context, serviceType);
                        serviceControl.SetWidth(cContentWidth);
                        serviceControl.UpdateInfo();
                    }
                }

                if (notifications == null || notifications.Count == 0)
                {
                    m_Panel.Controls.Add(new NoNotificationsLoggedControl(m_Context));
                }
                else
                {
                    foreach (var notification in notifications)
                    {
                        var control = (NotificationControlBase)Activator.CreateInstance(notification.ControlType);
                        control.Width = cContentWidth;
                        m_Panel.Controls.Add(control);
                        control.Initialize(m_Context, notification, false);
                        control.Close += (s, e) =>
                        {
                            notification.IsProcessed = true;
                            control.Terminate();
                            m_Panel.Controls.Remove(control);
                            fitSize();
                        };
                    }

                    // "Remove all" deletes the listed vendor notifications on the server.
                    Notification last = null;
                    foreach (var notification in notifications)
                    {
                        if (notification is Notification && (last == null || (notification as Notification).Id > last.Id))
                            last = notification as Notification;
                    }
                    if (last != null)
                    {
                        var removeAllLink = new LinkLabel();
                        removeAllLink.Name = "m_RemoveAllLink";
                        removeAllLink.Text = "Remove all";
                        removeAllLink.Width = cContentWidth;
                        removeAllLink.LinkClicked += (s, e) =>
                        {
                            m_Context.EmitDismissAllNotifications(last);
                            Hide();
                        };
                        m_Panel.Controls.Add(removeAllLink);
                    }
                }
            }
            m_Panel.ResumeLayout();
            fitSize();
        }

        private void fitSize()
        {
            int height = 0, width = cContentWidth;
            foreach (Control c in m_Panel.Controls)
            {
                height += c.Height + c.Margin.Vertical;
                width = Math.Max(width, c.Width + c.Margin.Horizontal);
            }
            var area = Screen.FromPoint(Location).WorkingArea;
            if (height > area.Height)
                width += SystemInformation.VerticalScrollBarWidth;
            ClientSize = new Size(width, Math.Min(height, area.Height));
        }

        private Point getLocation(Point cursorPos)
        {
            var area = Screen.FromPoint(cursorPos).WorkingArea;
            int x = Math.Max(area.Left, Math.Min(cursorPos.X, area.Right) - Width);
            int y = Math.Min(cursorPos.Y, area.Bottom) - Height;
            if (y < area.Top)
                y = cursorPos.Y + SystemInformation.CursorSize.Height / 2;
            return new Point(x, y);
        }
    }
}
