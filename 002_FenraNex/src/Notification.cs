/*
 * Notification holds one server event (id, description, verb, timestamp) and names the form and
 * HTML control the notifier uses to display it. ParseVerb decodes a verb of the form "code,fields"
 * into a VerbInfo whose filled fields depend on the code. NotificationsProcessor handles a
 * new-notifications event in two steps: PreProcess collects "##id" tokens from the verbs and
 * batch-loads user pictures not yet available, and Process syncs the notifier with the incoming
 * list. It closes displayed notifications missing from that list, drops ones it has already added
 * or whose verb is "10", and adds the rest. m_Notifications remembers every notification it has
 * added, so repeat deliveries are not shown twice.
 */
using log4net;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace FenraNex
{
    public class Notification : EventNotifier.EventNotification
    {
        private ILog m_Logger = LogManager.GetLogger(typeof(Notification));

        public Notification(int id, string descr, string verb, DateTime timestamp)
        {
            Id = id;
            Description = descr;
            Verb = verb;
            Timestamp = timestamp;
            FormType = typeof(NotificationForm);
            ControlType = typeof(NotificationHtmlControl);
        }

        public int Id { get; set; }
        public string Description { get; set; }
        public string Verb { get; set; }

        /// <summary>
        /// Returns null for an empty verb or one starting with a letter. Otherwise the number
        /// before the first comma selects the layout of the rest. A missing comma, a non-numeric
        /// code or an unknown code throws, is logged, and also yields null.
        /// </summary>
        public VerbInfo ParseVerb()
        {
            try
            {
                if( string.IsNullOrEmpty(Verb) || char.IsLetter(Verb[0]) )
                    return null;

                int i = Verb.IndexOf(',');
                if( i == -1 )
                    throw new Exception("Invalid verb format. Missig code in " + Verb);

                int code = int.Parse(Verb.Substring(0,i));
                string args = Verb.Substring(i+1);
                string[] sargs= null;
                VerbInfo vinfo = new VerbInfo() { Code = code };

                switch( code )
                {
                    case 0: // 0, DepartmentId, ShipmentId, Status (optional)
                            // A limit of 3 keeps commas in the last field: "0,12,345,Shipped,
                            // late" gives DepartmentId "12", ShipmentId "345", Status "Shipped,
                            // late".
                            sargs = args.Split(new Char [] {','},3);
                            vinfo.DepartmentId = sargs[0].Trim();
                            if( sargs.Length > 1 )
                                vinfo.ShipmentId = sargs[1].Trim();
                            if( sargs.Length > 2 )
                                vinfo.Status = sargs[2].Trim();
                            break;
                    case 1:
                    case 2: // 1, DepartmentId - new shipment created
                            // 2, DepartmentId - shipment updated
                            vinfo.DepartmentId = args.Trim();
                            break;
                    case 3: // 3,DepartmentId,ShipmentId,UserId,CommentId,Comment - discussion added
                    case 4: // 4,DepartmentId,ShipmentId,UserId,CommentId,Comment - new comment added
                    case 6: // 6,DepartmentId,ShipmentId,UserId,CommentId,Comment - comment updated
                    case 7: // 7,DepartmentId,ShipmentId,UserId,CommentId,Comment - discussion updated
                            // A limit of 5 lets the comment text contain commas; its line breaks
                            // are turned into spaces so it stays on one line.
                            sargs = args.Split(new Char [] {','},5);
                            vinfo.DepartmentId = sargs[0].Trim();
                            if( sargs.Length > 1 )
                                vinfo.ShipmentId = sargs[1].Trim();
                            if( sargs.Length > 2 )
                                vinfo.UserId = sargs[2].Trim();
                            if( sargs.Length > 3 )
                                vinfo.CommentId = sargs[3].Trim();
                            if( sargs.Length > 4 )
                                vinfo.Comment = sargs[4].Replace('\r',' ').Replace('\n',' ').Trim();
                            break;
                    case 5: // 5,DepartmentId,ShipmentId,UserId - discussion deleted
                    case 8: // 8,DepartmentId,ShipmentId,UserId - comment deleted
                    case 13: // 13,DepartmentId,ShipmentId,UserId - comment resolved
                            // With a limit of 4, any text after the user id ends up in a fourth
                            // part that is not stored.
                            sargs = args.Split(new Char [] {','},4);
                            vinfo.DepartmentId = sargs[0].Trim();
                            if( sargs.Length > 1 )
                                vinfo.ShipmentId = sargs[1].Trim();
                            if( sargs.Length > 2 )
                                vinfo.UserId = sargs[2].Trim();
                            break;
                    case 9: // 9,DepartmentId,ShipmentId,UserId,ReminderId,Reminder - new reminder added
                            sargs = args.Split(new Char [] {','},5);
                            vinfo.DepartmentId = sargs[0].Trim();
                            if( sargs.Length > 1 )
                                vinfo.ShipmentId = sargs[1].Trim();
                            if( sargs.Length > 2 )
                                vinfo.UserId = sargs[2].Trim();
                            if( sargs.Length > 3 )
                                vinfo.ReminderId = sargs[3].Trim();
                            if( sargs.Length > 4 )
                            {
                                vinfo.Reminder = sargs[4].Replace('\r',' ').Replace('\n',' ').Trim();
                                // Comment also carries the reminder text.
                                vinfo.Comment = vinfo.Reminder;
                            }
                            break;
                    default:
                        // Codes 10, 11, 12 and anything above 13 are rejected here.
                        throw new Exception("Invalid verb format. Unknown code in " + Verb);
                }

                return vinfo;
            }
            catch(Exception ex)
            {
                m_Logger.Error("ParseVerb() failed.",ex);
                return null;
            }
        }

        public static class NotificationCode
        {
            public const int ShipmentStatusChange = 0;
            public const int ShipmentOrder = 1;
            public const int EndOfDaySystemCheck = 2;
            public const int ShipmentComment = 3;
            public const int CounterManualDecrement = 14;
            public const int CounterManualIncrement = 15;
            public const int CounterAutomaticDecrement = 16;
            public const int LowInventoryAlert = 17;
        }

        /// <summary>
        /// Fields not set for a given Code stay null.
        /// </summary>
        public class VerbInfo
        {
            public int Code;
            public string UserId;
            public string DepartmentId;
            public string ShipmentId;
            public string CommentId;
            public string Status;
            public string Comment;
            public string ReminderId;
            public string Reminder;
        }
    }

    public class NotificationsProcessor : EventProcessor
    {
        /// <summary>
        /// Every notification this processor has passed to the notifier; entries are matched by Id
        /// to skip redeliveries.
        /// </summary>
        List<Notification> m_Notifications = new List<Notification>();

        public NotificationsProcessor(ServiceContext context, EventNotifier notifier) : base(context,notifier)
        {
            m_Logger = LogManager.GetLogger(typeof(NotificationsProcessor));
        }

        /// <summary>
        /// Expects NewNotificationsEventArgs; any other type makes the cast null, and the resulting
        /// exception is caught and logged.
        /// </summary>
        public void PreProcess(EventArgs eventArgs)
        {
            try
            {
                var newNotificationArgs = eventArgs as NotificationsListener.NewNotificationsEventArgs;

                if( newNotificationArgs.Notifications != null && newNotificationArgs.Notifications.Count > 0 )
                {
                    // Captures digits plus any trailing '+' after "##": a verb containing "##42"
                    // and "##7++" yields ids "42" and "7++".
                    var regex = new Regex(@"##(?<id>\d+[+]*)");
                    List<string> ids = null;

                    foreach( var notification in newNotificationArgs.Notifications )
                    {
                        if( !string.IsNullOrWhiteSpace(notification.Verb) )
                        {
                            var match = regex.Match(notification.Verb);
                            while( match != null && match.Success )
                            {
                                var id = match.Groups["id"].ToString();

                                // The list is created lazily, so a batch with no ids makes no
                                // picture-provider calls.
                                if( ids == null )
                                    ids = new List<string>();

                                ids.Add(id);

                                match = match.NextMatch();
                            }
                        }
                    }

                    if( ids != null )
                    {
                        // Keeps only ids with no picture yet, so the single LoadPictures call
                        // fetches just the missing ones.
                        ids.RemoveAll(id => Context.GetUserImagesProvider().GetPicture(id) != null);

                        if( ids.Count > 0 )
                        {
                            Context.GetUserImagesProvider().LoadPictures(ids);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                m_Logger.Error("Notification preprocessing failed.",ex);
            }
        }

        public override void Process(EventArgs eventArgs)
        {
            try
            {
                var newNotificationArgs = eventArgs as NotificationsListener.NewNotificationsEventArgs;

                // Copy sorted by Timestamp so new notifications are added in chronological order.
                var notifications = newNotificationArgs.Notifications.OrderBy(n => n.Timestamp).ToList();

                // close notifications that are not in the incoming notification list
                Notifier.CloseNotifications(
                    n =>
                    {
                        // Items of other types are never closed here.
                        if( !(n is Notification) )
                            return false;

                        // The incoming list is treated as the current set: if 5 and 6 are shown
                        // and 6 and 7 arrive, 5 is closed.
                        return !notifications.Exists(n1 => n1.Id == ((Notification)n).Id);
                    }
                );

                // remove all notifications already present in list.
                notifications.RemoveAll(n => m_Notifications.Exists(en => en.Id == n.Id) || n.Verb=="10");

                // Continuing the example, 6 is already known, so only 7 remains to be added and
                // remembered.
                if( notifications.Count > 0 )
                {
                    m_Notifications.AddRange(notifications);
                    m_Logger.Info("show notifications "+((!newNotificationArgs.OnStart || Context.ShowNotificationsOnStart)));
                    // Batches after startup are shown at once; a startup batch is shown only if
                    // ShowNotificationsOnStart is set. The list is converted to the notifier's
                    // base type.
                    Notifier.AddNotifications(notifications.ToList<EventNotifier.EventNotification>(),!newNotificationArgs.OnStart || Context.ShowNotificationsOnStart);
                }
                else
                {
                    m_Logger.Info("nothing to show");
                }
            }
            catch(Exception ex)
            {
                m_Logger.Error("Process() failed.",ex);
            }
        }
    }
}
