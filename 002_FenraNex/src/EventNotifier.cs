/*
 * Shows notifications as popup forms stacked upward from the bottom of the primary screen, with at
 * most ten on screen, and drives the tray icon, its click events and a separate notification list
 * form. Every notification is kept in one master list, whether or not it is shown. Showing,
 * closing and sliding forms down are animated one at a time: while an animation runs, or while the
 * notifier is suspended, requests are queued as operations. When each animation completes, it
 * clears the running transition and starts the next queued operation, so the queue drains one step
 * at a time. Locking the session suspends popups, and unlocking resumes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Timers;
using System.IO;
using System.Windows.Forms;
using log4net;
using Commons;

namespace FenraNex
{
    public class EventNotifier
    {
        public event EventHandler ContextMenuPopup;
        public event EventHandler IconClicked;

        /// <summary>
        /// Base type for a notification. Subclasses choose the form type, icon and sound, and can
        /// replace the timestamp, priority and auto-close defaults set here.
        /// </summary>
        public class EventNotification
        {
            private static int _nextId;

            /// <summary>
            /// Each new instance takes the next number from a static counter shared by all
            /// notifications, so ids grow in creation order. Timestamp starts equal to
            /// CreationTime.
            /// </summary>
            public EventNotification()
            {
                UniqueId = _nextId++;
                PriorityLevel = 0;
                CreationTime = DateTime.Now;
                IsProcessed = false;
                IsShown = false;
                MoreNotificationsNotificationType = null;
                ControlType = null;
                Timestamp = CreationTime;
                AutoClose = true;
            }

            public int UniqueId { get; private set; }
            public DateTime Timestamp { get; protected set; }
            public DateTime CreationTime { get; private set; }
            /// <summary>
            /// Set once the notification has been dealt with. Closed forms of processed
            /// notifications are dropped from the master list, and processed entries are left out
            /// of the list form.
            /// </summary>
            public bool IsProcessed { get; set; }
            /// <summary>
            /// Set after the notification has been popped up once, so that showing it again plays
            /// no sound.
            /// </summary>
            public bool IsShown { get; set; }
            public bool AutoClose { get; protected set; }
            public int PriorityLevel { get; protected set; }
            public NotificationFormBase Form { get; protected set; }
            public string IconName { get; protected set; }
            public Type MoreNotificationsNotificationType { get; protected set; }
            public Type ControlType { get; protected set; }

            /// <summary>
            /// Creates the form lazily and caches it in Form. FormType must be set by the subclass,
            /// and that form type needs a constructor that takes the context and the notification,
            /// in that order. openPopUp calls ReleaseForm first, so each popup gets a new form
            /// instance.
            /// </summary>
            public virtual NotificationFormBase CreateForm(TAppContext context)
            {
                if (Form == null)
                {
                    Form = (NotificationFormBase)Activator.CreateInstance(FormType, new Object[] { context, this });
                }
                return Form;
            }

            /// <summary>
            /// Returning null or whitespace means no sound. openPopUp plays only .wav or .mp3
            /// paths.
            /// </summary>
            public virtual string GetSoundFilePath(TAppContext context)
            {
                return null;
            }

            /// <summary>
            /// Only drops the cached reference. The form itself is closed elsewhere.
            /// </summary>
            public virtual void ReleaseForm()
            {
                Form = null;
            }

            protected Type FormType { get; set; }
        }

        /// <summary>
        /// Groups several notifications into one. When the list form is built, this entry is
        /// replaced by those of its notifications that are not yet processed.
        /// </summary>
        public class MoreNotificationsNotification : EventNotification
        {
            public MoreNotificationsNotification(List<EventNotification> notifications)
            {
                Notifications = notifications;
            }

            /// <summary>
            /// The base class returns false for every notification.
            /// </summary>
            public virtual bool NeedToCloseBeforeShowMore(EventNotification notification)
            {
	            return false;
            }

            public List<EventNotification> Notifications { get; private set; }
        }

        /// <summary>
        /// The limit counts only forms whose show animation has finished (m_OpenedForms), not forms
        /// that are still animating.
        /// </summary>
        private const int cMaxNotificationsOnScreen = 10;

        /// <summary>
        /// Guards ProcessIconClicked against being re-entered while the list form is being built.
        /// </summary>
        private bool m_formIsCreating = false;

        private ServiceContext m_Context;

        private Form m_MainForm;
        private Icon m_MainIcon;
        private Dictionary<string, Icon> m_Icons = new Dictionary<string, Icon>();

        private NotifyIcon m_NotifyIcon;

        /// <summary>
        /// Because the gap is negative, each form sits Height - 1 pixels above the previous one, so
        /// neighbouring forms overlap by one pixel.
        /// </summary>
        private const int cNotificationsGap = -1;
        private const int cBlinkngPeriod = 300;

        private const int cFadeTransitionTime = 700;
        private const int cSlideTransitionTime = 700;
        private const int cCloseTimeout = 700;

        /// <summary>
        /// Master list of all notifications. Items stay here after they are shown, and are removed
        /// only by CloseNotifications, by a finished close of a processed notification, or when the
        /// list form hides.
        /// </summary>
        private List<EventNotification> m_Notifications = new List<EventNotification>();
        /// <summary>
        /// Forms fully shown on screen, used for the free-place count and for stacking positions.
        /// </summary>
        private List<NotificationFormBase> m_OpenedForms = new List<NotificationFormBase>();
        /// <summary>
        /// Forms taking part in the transition now running. They move to m_OpenedForms, or leave
        /// it, when that transition completes.
        /// </summary>
        private List<NotificationFormBase> m_ProcessingForms = new List<NotificationFormBase>();
        /// <summary>
        /// Forms that asked to close and are waiting to be batched into one close operation.
        /// </summary>
        private List<NotificationFormBase> m_ClosingForms = new List<NotificationFormBase>();

        private int screenBottom { get { return Screen.PrimaryScreen.WorkingArea.Bottom; } }

        /// <summary>
        /// Not null while an animation is running. AddNotifications and the close paths check it to
        /// decide whether to queue or to act at once.
        /// </summary>
        private LinearTransition m_Transition;

        /// <summary>
        /// One pending step of the popup queue: open, close or slide down a group of notifications.
        /// The lists held here are changed in place when notifications are taken from them.
        /// </summary>
        private class PopUpOperation
        {
	        public PopUpOperation(Type type, List<EventNotification> notifications)
            {
                Id = _nextId++;
                m_Type = type;
                m_Notifications = notifications;
            }
            public enum Type
            {
                Open,
                Slide,
                Close
            }

            public int Id;
            public Type m_Type;
            public List<EventNotification> m_Notifications;
            private static int _nextId;    
        };

        private List<PopUpOperation> m_PopUpQueue = new List<PopUpOperation>();

        private NotificationsListForm m_NotificationsListForm;

        ILog m_Logger = LogManager.GetLogger(typeof(EventNotifier));

        private bool m_IsSuspended = false;

        /// <summary>
        /// Also takes the tray icon image from the running assembly's file and wires the session
        /// lock and unlock events and the popup mouse-in and mouse-out events.
        /// </summary>
        public EventNotifier(ServiceContext context, Form mainForm, NotifyIcon notifyIcon)
        {
            m_Context = context;

            m_MainForm = mainForm;

            m_NotifyIcon = notifyIcon;

            m_MainIcon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);

            m_NotifyIcon.MouseClick += onIconClicked;

            // On lock, the tray context menu items are cleared and popups are suspended. New
            // popups are queued until unlock.
            m_Context.SessionLocked += (s, ev) =>
            {
                m_Logger.Info("Get session locked");

                if (m_NotifyIcon.ContextMenuStrip != null && m_NotifyIcon.ContextMenuStrip.Items != null)
                {
                    m_NotifyIcon.ContextMenuStrip.Items.Clear();
                }

                Suspend();
            };
            m_Context.SessionUnlocked += (s, ev) =>
            {
                m_Logger.Info("Get session unlocked");

                Resume();
            };

            m_Context.MouseIn += onNotificationFormMouseIn;
            m_Context.MouseOut += onNotificationFormMouseOut;

            m_NotifyIcon.Icon = m_MainIcon;
        }

        public void ChangeMainIcon(Icon icon)
        {
            m_MainIcon = icon;
            m_NotifyIcon.Icon = m_MainIcon;
        }

        /// <summary>
        /// Works only when no popup is open. It moves every stored notification out of the master
        /// list and hands them back to AddNotifications, which adds them again, so nothing is
        /// stored twice. Sounds do not play again, because IsShown is already set.
        /// </summary>
        public void ShowLastNotificationsAgain()
        {
            try
            {
                if (m_OpenedForms.Count == 0)
                {
                    List<EventNotification> notifications = new List<EventNotification>();

                    if (m_Notifications.Count > 0)
                    {
                        notifications.AddRange(m_Notifications);
                        m_Notifications.Clear();
                    }

                    AddNotifications(notifications, true);
                }
            }
            catch (Exception e) { m_Logger.Error("ShowLastNotificationsAgain() failed", e); }
        }

        /// <summary>
        /// Only sets the flag. Open operations then stay queued until Resume.
        /// </summary>
        public void Suspend()
        {
	        m_IsSuspended = true;
        }

        public bool IsSuspended()
        {
	        return m_IsSuspended;
        }

        /// <summary>
        /// Does nothing unless suspended. It schedules the next queued operation through the
        /// context instead of running it inline.
        /// </summary>
        public void Resume()
        {
            try
            {
                if (m_IsSuspended)
                {
                    m_IsSuspended = false;

                    m_Context.submitAction(() =>
                    {
                        performNextEnqueuedPopUpOperation();
                    });
                }
            }
            catch (Exception e) { m_Logger.Error("Resume() failed", e); }
        }

        /// <summary>
        /// Wraps the single notification in a new list, because AddNotifications may cut items out
        /// of the list it is given.
        /// </summary>
        public void AddNotification(EventNotification notification, bool doShow)
        {
            try
            {
                AddNotifications(new List<EventNotification> { notification }, doShow);
            }
            catch (Exception e) { m_Logger.Error("AddNotification() failed", e); }
        }

        /// <summary>
        /// Always stores the notifications first. Showing them then depends, in order, on doShow,
        /// on the list form not being visible (otherwise that form is refreshed), on the context's
        /// show setting, and on whether anything is animating, queued or suspended.
        /// </summary>
        public void AddNotifications(List<EventNotification> notifications, bool doShow)
        {
            try
            {
                m_Notifications.AddRange(notifications);

                if (doShow)
                {
	                if (m_NotificationsListForm == null || !m_NotificationsListForm.IsVisible())
	                {
		                if (m_Context.GetShowNotifications())
		                {
			                // Once any operation is pending, new notifications join the queue
			                // behind it instead of jumping ahead, so popups keep their arrival
			                // order.
			                if (m_Transition != null || m_PopUpQueue.Count > 0 || m_IsSuspended)
			                {
				                m_Logger.Info("Queue notifications. Suspended or is shownig: (m_Transition != null)="
				                              + (m_Transition != null) + " m_PopUpQueue.Count=" + m_PopUpQueue.Count
				                              + " m_IsSuspended=" + m_IsSuspended);
				                if (m_PopUpQueue.Count > 0)
				                {
					                foreach (var popUpOperation in m_PopUpQueue)
					                {
						                m_Logger.Info("Queued operation: " + popUpOperation);
						                if (popUpOperation.m_Notifications != null)
						                {
							                popUpOperation.m_Notifications.ForEach(n => m_Logger.Info("Notification: "+n));
						                }
					                }
				                }

				                queueNotifications(notifications, PopUpOperation.Type.Open);

				                if (m_IsSuspended)
				                {
					                m_Logger.Info("Notifier suspended, add to queue: " + m_PopUpQueue.Count);
				                }
			                }
			                else
			                {
				                // Example: with 7 forms open and 5 new notifications, freePlaces
				                // is 3. The first 3 open now and the other 2 are queued as Open
				                // operations.
				                int freePlaces = Math.Max(0, cMaxNotificationsOnScreen - m_OpenedForms.Count);
				                if (freePlaces > 0)
				                {
					                if (notifications.Count <= freePlaces)
					                {
						                m_Logger.Info("Show notifications");

						                openPopUp(notifications);
					                }
					                else
					                {
						                m_Logger.Info("Queue/show notifications. Too many notifications");

						                // This removes items from the caller's list. The master
						                // list is not affected, because it copied the elements
						                // above.
						                List<EventNotification> ns = notifications.GetRange(0, freePlaces);
						                notifications.RemoveRange(0, freePlaces);

						                // The overflow is queued before openPopUp runs, so the
						                // queue is already non-empty and later calls queue behind
						                // it.
						                queueNotifications(notifications, PopUpOperation.Type.Open);

						                openPopUp(ns);
					                }
				                }
				                else
				                {
					                m_Logger.Info("Queue notifications. Too many notifications");

					                queueNotifications(notifications, PopUpOperation.Type.Open);
				                }
			                }
		                }
		                else
		                {
			                m_Logger.Info("Notifications are disabled to show");
		                }
	                }
	                else
	                {
                        m_Logger.Info("List form is on screen. Skip notifications");
                        m_NotificationsListForm.RefreshList(m_Notifications);
                    }
                }
                else
                {
                    m_Logger.Info("Skip start notification showing");
                }
            }
            catch (Exception e) { m_Logger.Error("AddNotifications() failed", e); }
        }

        /// <summary>
        /// Searches the master list, so it can find notifications that are stored but not shown.
        /// </summary>
        public EventNotification FindNotification(Predicate<EventNotification> match)
        {
            try
            {
                return m_Notifications.Find(match);
            }
            catch (Exception e) { m_Logger.Error("FindNotification() failed", e); }

            return null;
        }

        /// <summary>
        /// Removes the matching notifications from the master list and marks them processed. It
        /// then takes them out of queued operations, deleting any operation left empty, and
        /// animates the close of any that are on screen. If the list form is visible, that form is
        /// refreshed instead.
        /// </summary>
        public void CloseNotifications(Predicate<EventNotification> match)
        {
            try
            {
                List<EventNotification> nots = null;

                nots = m_Notifications.FindAll(match);
                m_Logger.Info(nots.Count + " nots to clear");

                m_Notifications.RemoveAll(match);

                if (nots != null && nots.Count > 0)
                {
                    if (m_NotificationsListForm == null || !m_NotificationsListForm.IsVisible())
                    {
	                    foreach (var n in nots)
	                    {
                            n.IsProcessed = true;
		                    // Only the first queued operation that holds the notification is
		                    // edited.
		                    PopUpOperation operation = m_PopUpQueue.FirstOrDefault(op => op.m_Notifications.Contains(n));
		                    if (operation != null)
		                    {
			                    operation.m_Notifications.Remove(n);
			                    if (operation.m_Notifications.Count == 0
			                        && !m_PopUpQueue.Remove(operation))
			                    {
				                    m_Logger.Warn("Can't delete notification");
			                    }
		                    }
	                    }

	                    // The match is applied to open forms. Their notifications are still marked
	                    // processed, so the close-completion handler releases their forms.
	                    HideNotifications(match);
                    }
                    else
                    {
	                    m_NotificationsListForm.RefreshList(m_Notifications);
                    }
                }
            }
            catch (Exception e) { m_Logger.Error("CloseNotifications() failed", e); }
        }

        /// <summary>
        /// Closes every open form at once, with no animation, then continues the queue. Forms still
        /// animating in m_ProcessingForms are not touched.
        /// </summary>
        public void HideNotifications()
        {
            try
            {
                if (m_OpenedForms.Count > 0)
                {
                    m_OpenedForms.ForEach(f =>
                    {
                        f.PrepareToClose();
                        f.Close();
                    });

                    m_OpenedForms.Clear();

                    performNextEnqueuedPopUpOperation();
                }
            }
            catch(Exception e) { m_Logger.Error("HideNotifications() failed", e); }
        }

        /// <summary>
        /// Closes, with animation, only the open forms whose notification matches. If another
        /// animation is running, the close is queued as a Close operation instead.
        /// </summary>
        public void HideNotifications(Predicate<EventNotification> match)
        {
            try
            {
                if (m_OpenedForms.Count > 0)
                {
                    List<NotificationFormBase> forms = m_OpenedForms.FindAll(f => match(f.Notification));

                    if (forms.Count > 0)
                    {
                        List<EventNotification> notifications = new List<EventNotification>();

                        forms.ForEach(f => notifications.Add(f.Notification));

                        if (m_Transition != null)
                        {
                            queueNotifications(notifications, PopUpOperation.Type.Close);
                        }
                        else
                        {
                            closePopUp(notifications);
                        }
                    }
                }
            }
            catch (Exception e) { m_Logger.Error("HideNotifications(match) failed", e); }
        }

        /// <summary>
        /// Left-click handling. It builds the notification list form on first use, or after that
        /// form was disposed, and otherwise shows or refreshes the existing one. In every branch
        /// the pending popup queue is dropped; those notifications remain in the master list.
        /// </summary>
        public void ProcessIconClicked()
        {
	        if (m_formIsCreating)
	        {
		        m_Logger.Info("Form is now creating.");
		        return;
	        }

            try
            {
                if (m_NotificationsListForm == null || m_NotificationsListForm.IsDisposed)
                {
                    m_Logger.Info("Creating form...");

	                m_formIsCreating = true;

	                try
	                {
		                // Popups are closed at once, without animation, so they do not overlap the
		                // list form.
		                if (m_OpenedForms.Count > 0)
		                {
			                m_OpenedForms.ForEach(f =>
			                {
				                f.PrepareToClose();
				                f.Close();
			                });

			                m_OpenedForms.Clear();
		                }

		                List<EventNotification> notifications = new List<EventNotification>();

		                // Flattens grouped notifications. Example: an unprocessed group holding A
		                // (processed) and B, followed by C, gives [B, C].
		                foreach (var n in m_Notifications)
		                {
			                if (!n.IsProcessed)
			                {
				                if (n is MoreNotificationsNotification)
				                {
					                notifications.AddRange((n as MoreNotificationsNotification).Notifications.FindAll(n1 => !n1.IsProcessed));
				                }
				                else
				                {
					                notifications.Add(n);
				                }
			                }
		                }

		                // An empty result, or a user who is not logged in, is passed to the list
		                // form as null.
		                if (notifications.Count == 0 || !m_Context.IsLoggedIn())
		                {
			                notifications = null;
		                }

		                m_PopUpQueue.Clear();

		                m_NotificationsListForm = new NotificationsListForm(m_Context, notifications, Cursor.Position);
		                m_NotificationsListForm.Hidden += onNotificationsListFormHidden;
		                m_NotificationsListForm.ShowForm(Cursor.Position);
	                }
	                finally
	                {
		                m_formIsCreating = false;
	                }
                }
                else
                {
                    if (!m_NotificationsListForm.IsVisible())
                    {
                        m_Logger.Info("Showing and refreshing form...");
                        m_PopUpQueue.Clear();
                        m_NotificationsListForm.ShowForm(Cursor.Position);
                        m_NotificationsListForm.RefreshList(m_Notifications);
                    }
                    else
                    {
                        m_Logger.Info("Form is visible. refresh");
                        m_PopUpQueue.Clear();
                        m_NotificationsListForm.RefreshList(m_Notifications);
                    }
                }
            }
            catch (Exception e) { m_Logger.Error("ProcessIconClicked() failed", e); }
        }

        /// <summary>
        /// Makes one operation per runtime notification type, ordered by where each type first
        /// appears. Example: [A1, B1, A2] becomes [A1, A2] then [B1].
        /// </summary>
        private void queueNotifications(List<EventNotification> notifications, PopUpOperation.Type type)
        {
            try
            {
                var notificationGroups = notifications.GroupBy(n => n.GetType());
                foreach (var g in notificationGroups)
                {
                    m_PopUpQueue.Add(new PopUpOperation(type, g.ToList()));
                }
            }
            catch (Exception e) { m_Logger.Error("queueNotifications() failed", e); }
        }

        /// <summary>
        /// Picks the next step by priority: the first non-empty Close, then Slide, then Open. An
        /// empty operation is used only when none has items. Callers run it only when no animation
        /// is in progress, and the step it starts calls this method again when it ends.
        /// </summary>
        private void performNextEnqueuedPopUpOperation()
        {
            try
            {
                if (m_PopUpQueue.Count > 0)
                {
	                // find close op
	                PopUpOperation operation = m_PopUpQueue.FirstOrDefault(op => op.m_Type == PopUpOperation.Type.Close && op.m_Notifications.Count > 0);
		            if (operation == null)
		            {
			            operation = m_PopUpQueue.FirstOrDefault(op => op.m_Type == PopUpOperation.Type.Slide && op.m_Notifications.Count > 0);
		            }
		            if (operation == null)
		            {
			            operation = m_PopUpQueue.FirstOrDefault(op => op.m_Type == PopUpOperation.Type.Open && op.m_Notifications.Count > 0);
		            }
		            if (operation == null)
		            {
			            operation = m_PopUpQueue[0];
		            }

		            switch (operation.m_Type)
                    {
                        case PopUpOperation.Type.Open:
                            // open popup forms
                            int freePlaces = Math.Max(0, cMaxNotificationsOnScreen - m_OpenedForms.Count);
                            // When the screen is full or the notifier is suspended, the Open stays
                            // queued and nothing starts. The next close completion or Resume picks
                            // it up.
                            if (freePlaces > 0 && !m_IsSuspended)
                            {
                                if (operation.m_Notifications.Count <= freePlaces)
                                {
                                    m_PopUpQueue.Remove(operation);

                                    openPopUp(operation.m_Notifications);
                                }
                                else
                                {
                                    // Part of the operation is shown, and the rest stays queued in
                                    // the same operation. Example: 6 queued with 2 free places
                                    // opens 2 and leaves 4.
                                    List<EventNotification> notifications = operation.m_Notifications.GetRange(0, freePlaces);
                                    operation.m_Notifications.RemoveRange(0, freePlaces);

                                    openPopUp(notifications);
                                }
                            }
                            break;

                        case PopUpOperation.Type.Close:
                            m_PopUpQueue.Remove(operation);

                            closePopUp(operation.m_Notifications);
                            break;

                        case PopUpOperation.Type.Slide:
                            m_PopUpQueue.Remove(operation);

                            slideDownPopUp();
                            break;
                    }
                }
            }
            catch (Exception e) { m_Logger.Error("performNextEnqueuedPopUpOperation() failed", e); }
        }

        /// <summary>
        /// Returns the coordinate for the next form, taken from the highest top edge of the open
        /// forms. Example: with the work area bottom at 1040 and no forms open, pos is 1035 and the
        /// result is 1036. With forms topped at 900 and 800, the result is 801.
        /// </summary>
        private int getNewFormPosition()
        {
            try
            {
                int pos = screenBottom - 5;

                foreach (NotificationFormBase f in m_OpenedForms)
                {
                    pos = Math.Min(pos, f.Top);
                }

                return pos - cNotificationsGap;
            }
            catch (Exception e) { m_Logger.Error("getNewFormPosition() failed", e); }

            return screenBottom - 5;
        }

        /// <summary>
        /// Runs through the context's submitAction. EnterGUIProcessing here is matched by
        /// LeaveGUIProcessing in onOpenTransitionCompleted.
        /// </summary>
        private void openPopUp(List<EventNotification> notifications)
        {
            m_Context.submitAction(() =>
            {
                try
                {
                    m_Context.EnterGUIProcessing();

                    m_Transition = new LinearTransition(cFadeTransitionTime);

                    int pos = getNewFormPosition();

                    foreach (EventNotification notification in notifications)
                    {
                        // Drops any cached form, which may already have been closed, so that a
                        // fresh form is built.
                        notification.ReleaseForm();
                        NotificationFormBase form = notification.CreateForm(m_Context);

                        form.WantsToClose += onFormWantsToClose;

                        m_ProcessingForms.Add(form);

                        form.ShowUp(m_Transition, pos);

                        // Each further form in the batch is placed Height - 1 pixels higher,
                        // stacking upward.
                        pos -= form.Height + cNotificationsGap;
                    }

                    // The handler is attached only after every form has joined the transition, and
                    // before run starts it.
                    m_Transition.TransitionCompletedEvent += onOpenTransitionCompleted;

                    m_Transition.run();

                    // At most one sound per batch: that of the first notification not shown before
                    // that has a non-blank sound path.
                    EventNotification notificationToPlaySound = notifications.Find(n => !n.IsShown && !string.IsNullOrWhiteSpace(n.GetSoundFilePath(m_Context)));
                    if (notificationToPlaySound != null)
                    {
                        playSound(notificationToPlaySound.GetSoundFilePath(m_Context));
                    }

                    if (notifications.Exists(n => !n.IsShown))
                    {
                        notifications.ForEach(n => n.IsShown = true);
                    }
                }
                catch (Exception e) { m_Logger.Error("openPopUp() failed", e); }
            });
        }

        /// <summary>
        /// The shown forms become open forms, the transition is cleared so the next step can start,
        /// and the GUI processing section entered in openPopUp is left even if continuing fails.
        /// </summary>
        private void onOpenTransitionCompleted(object sender, EventArgs e)
        {
            try
            {
                m_OpenedForms.AddRange(m_ProcessingForms);
                m_ProcessingForms.Clear();

                m_Transition = null;

                performNextEnqueuedPopUpOperation();
            }
            catch (Exception e2) { m_Logger.Error("onOpenTransitionCompleted() failed", e2); }
            finally
            {
                m_Context.LeaveGUIProcessing();
            }
        }

        /// <summary>
        /// A Slide operation is queued before the close starts, so the gap the closed forms leave
        /// is filled afterwards. Any queued Close still runs before that Slide.
        /// </summary>
        private void closePopUp(List<EventNotification> notifications)
        {
            try
            {
                m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Slide, notifications));

                m_Context.submitAction(() =>
                {
                    m_Context.EnterGUIProcessing();

                    m_Transition = new LinearTransition(cFadeTransitionTime);

                    int count = 0;
                    foreach (var notification in notifications)
                    {
                        // Notifications without a form cannot animate. If none of them has one, no
                        // transition runs: the queue moves on at once and the GUI section is left
                        // here instead of in the completion handler.
                        if (notification.Form != null)
                        {
                            notification.Form.CloseDown(m_Transition);
                            m_ProcessingForms.Add(notification.Form);
                            count++;
                        }
                    }

                    if (count > 0)
                    {
                        m_Transition.TransitionCompletedEvent += onCloseTransitionCompleted;
                        m_Transition.run();
                    }
                    else
                    {
                        m_Transition = null;

                        performNextEnqueuedPopUpOperation();

                        m_Context.LeaveGUIProcessing();
                    }
                });
            }
            catch (Exception e) { m_Logger.Error("closePopUp() failed", e); }
        }

        /// <summary>
        /// Each closing form is closed later through submitAction and leaves the open list at once.
        /// Only processed notifications release their form and leave the master list. Others, such
        /// as popups the user closed, stay available for the list form and for showing again.
        /// </summary>
        private void onCloseTransitionCompleted(object sender, EventArgs e)
        {
            try
            {
                foreach (NotificationFormBase form in m_ProcessingForms)
                {
                    // Each lambda captures its own form.
                    NotificationFormBase f = form;

                    m_Context.submitAction(() => {
                        f.Close();
                    });

                    m_OpenedForms.Remove(f);

                    if (f.Notification.IsProcessed)
                    {
	                    EventNotification n = f.Notification;
						n.ReleaseForm();
                        m_Notifications.Remove(n);
                    }
                }

                m_ProcessingForms.Clear();

                m_Transition = null;

                performNextEnqueuedPopUpOperation();
            }
            catch (Exception e2) { m_Logger.Error("onCloseTransitionCompleted() failed", e2); }
            finally
            {
                m_Context.LeaveGUIProcessing();
            }
        }

        /// <summary>
        /// Sorts the open forms from lowest to highest and walks upward from the work area bottom.
        /// Each form is slid down to close any gap, and the running bottom moves up by Height - 1.
        /// Example: with bottom 1040, a form whose bottom is 941 and height 100 slides 99 pixels,
        /// and the running bottom becomes 941.
        /// </summary>
        private void slideDownPopUp()
        {
            try
            {
                if (m_OpenedForms.Count > 0)
                {
                    // The order is fixed before the scheduled action runs. Forms opened in between
                    // are not slid.
                    List<NotificationFormBase> forms = m_OpenedForms.OrderByDescending(f => f.Top).ToList();

                    int bottom = screenBottom;

                    m_Context.submitAction(() =>
                    {
                        m_Context.EnterGUIProcessing();

                        m_Transition = new LinearTransition(cSlideTransitionTime);

                        foreach (NotificationFormBase form in forms)
                        {
	                        // A form whose bottom is already below the running bottom overlaps the
	                        // stack. It is skipped and does not advance the running bottom.
	                        if (form.Bottom <= bottom)
	                        {
		                        if (bottom > form.Bottom)
		                        {
			                        form.Slide(m_Transition, bottom - form.Bottom);
		                        }

		                        bottom -= form.Height + cNotificationsGap;
	                        }
                        }

                        m_Transition.TransitionCompletedEvent += onSlideTransitionCompleted;

                        m_Transition.run();
                    });
                }
                else
                {
                    // Nothing to slide, so the queue continues at once. No GUI section was entered
                    // on this path.
                    m_Transition = null;

                    performNextEnqueuedPopUpOperation();
                }
            }
            catch (Exception e) { m_Logger.Error("slideDownPopUp() failed", e); }
        }

        /// <summary>
        /// Ends the slide started by slideDownPopUp, leaving the GUI section entered there.
        /// </summary>
        private void onSlideTransitionCompleted(object sender, EventArgs e)
        {
            try
            {
                m_Transition = null;

                performNextEnqueuedPopUpOperation();
            }
            catch (Exception e2) { m_Logger.Error("onSlideTransitionCompleted() failed", e2); }
            finally
            {
                m_Context.LeaveGUIProcessing();
            }
        }

        /// <summary>
        /// Turns all pending close requests into one close batch. It closes at once when nothing is
        /// animating, and otherwise queues the batch as a Close operation.
        /// </summary>
        private void onCloseFormTimer(object state)
        {
            try
            {
                List<EventNotification> notifications = m_ClosingForms.Select(form => form.Notification).ToList();

                m_ClosingForms.Clear();

                if (m_Transition != null)
                {
                    m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Close, notifications));
                }
                else
                {
                    closePopUp(notifications);
                }
            }
            catch (Exception e) { m_Logger.Error("onCloseFormTimer() failed", e); }
        }

        /// <summary>
        /// The handler unsubscribes itself, so a form can only ask to close once. The close-event
        /// arguments are not read.
        /// </summary>
        private void onFormWantsToClose(object sender, NotificationFormBase.CloseEventArgs e)
        {
            try
            {
                NotificationFormBase form = (NotificationFormBase)sender;

                form.WantsToClose -= onFormWantsToClose;

                m_ClosingForms.Add(form);

                onCloseFormTimer(null);   // close forms imidiately
            }
            catch (Exception e2) { m_Logger.Error("onFormWantsToClose() failed", e2); }
        }

        /// <summary>
        /// Counter for MCI aliases. Each mp3 gets a new alias, and the one before it is closed
        /// first.
        /// </summary>
        private int m_Mp3AliasNo = 0;
        private void playSound(string soundFilePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(soundFilePath))
                {
	                // The extension is compared in lower case, so ".WAV" and ".Mp3" are accepted
	                // too.
	                string soundFileExt = Path.GetExtension(soundFilePath).ToLower();
	                if (soundFileExt == ".wav")
	                {
		                using (SoundPlayer sp = new SoundPlayer(soundFilePath))
		                {
			                sp.Play();
		                }
	                }
	                else if (soundFileExt == ".mp3")
	                {
		                m_Context.submitAction(() =>
		                {
			                try
			                {
				                // Example: the first mp3 opens as MediaFile0. The next one closes
				                // MediaFile0, then opens and plays MediaFile1.
				                if (m_Mp3AliasNo > 0)
				                {
					                Win32Utils.MciSendString("close MediaFile" + (m_Mp3AliasNo - 1), null, 0, IntPtr.Zero);
				                }
				                string alias = "MediaFile" + m_Mp3AliasNo++;
				                int state = Win32Utils.MciSendString(
					                "open \"" + soundFilePath + "\" type mpegvideo alias " + alias, null, 0, IntPtr.Zero);
				                // mciSendString returns zero on success. Any other value is an MCI
				                // error code and is only logged.
				                if (state != 0)
				                {
					                m_Logger.Error("mciSendString open failed. Error " + state);
				                }
				                else
				                {
					                state = Win32Utils.MciSendString("play " + alias, null, 0, IntPtr.Zero);
					                if (state != 0)
					                {
						                m_Logger.Error("mciSendString play failed. Error " + state);
					                }
				                }
			                }
			                catch (Exception e)
			                {
				                m_Logger.Error("mp3 error", e);
			                }
		                });
	                }
	                else
	                {
		                m_Logger.Warn("Unsupported sound file format " + soundFilePath);
	                }
                }
            }
            catch (Exception e) { m_Logger.Error("playSound(" + soundFilePath + ") failed.", e); }
        }
        
        /// <summary>
        /// Forwards the context menu popup only while the session is unlocked.
        /// </summary>
        private void onContextMenuPopup(object sender, EventArgs e)
        {
            try
            {
                if (!m_Context.SessionIsLocked)
                {
                    ContextMenuPopup?.Invoke(this, null);
                }
            }
            catch (Exception e2) { m_Logger.Error("onContextMenuPopup() failed", e2); }
        }

        /// <summary>
        /// Only a left click on the tray icon, with the session unlocked, raises IconClicked. Other
        /// buttons are logged only.
        /// </summary>
        private void onIconClicked(object sender, MouseEventArgs e)
        {
            try
            {
                m_Logger.Info("onIconClicked " + m_Context.SessionIsLocked);

                if (!m_Context.SessionIsLocked)
                {
	                if (e.Button == MouseButtons.Left)
	                {
                        IconClicked?.Invoke(this, null);
	                }
	                else
	                {
		                m_Logger.Info("Right button clicked");
	                }
                }
                else
                {
	                m_Logger.Info("Session is locked");
                }
            }
            catch (Exception e2) { m_Logger.Error("onIconClicked() failed", e2); }
            finally
            {
	            m_Logger.Info("onIconClicked end");
            }
        }

        /// <summary>
        /// When the mouse leaves, every popup hides its close cross.
        /// </summary>
        private void onNotificationFormMouseOut(object sender, EventArgs e)
        {
            try
            {
                if (m_OpenedForms.Count > 0)
                {
                    m_OpenedForms.ForEach(f => f.HideCross());
                }
            }
            catch (Exception e2) { m_Logger.Error("onNotificationFormMouseOut() failed", e2); }
        }

        /// <summary>
        /// Only the topmost popup, the one with the smallest Top, shows its close cross. All others
        /// hide it.
        /// </summary>
        private void onNotificationFormMouseIn(object sender, EventArgs e)
        {
            try
            {
                if (m_OpenedForms.Count > 0)
                {
                    List<NotificationFormBase> orderedForms = m_OpenedForms.OrderBy(f => f.Top).ToList();

                    orderedForms[0].ShowCross();

                    for (int i = 1; i < orderedForms.Count; ++i)
                    {
                        orderedForms[i].HideCross();
                    }
                }
            }
            catch (Exception e2) { m_Logger.Error("onNotificationFormMouseIn() failed", e2); }
        }

        /// <summary>
        /// When the list form hides, processed notifications are purged from the master list, so
        /// they are not shown again.
        /// </summary>
        private void onNotificationsListFormHidden(object sender, EventArgs e)
        {
            try
            {
                m_Notifications.RemoveAll(n => n.IsProcessed);
            }
            catch (Exception e2) { m_Logger.Error("onNotificationsListFormHidden() failed", e2); }
        }
    }
}
