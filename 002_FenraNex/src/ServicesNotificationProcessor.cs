/*
 * Turns invoice-processor events into user notifications and closes notifications that no longer
 * apply. Process takes either a list-changed event or a service event. A list-changed event clears
 * stale unauthorized and per-invoice notices, then posts one notice for a single document or a
 * summary for several. A service event posts at most one unavailable or unauthorized notice per
 * service. Auto-print settings, keyed by service registration and document type, decide what a
 * notice offers to print and whether it stays flagged as missed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Commons;
using FenraNex.Services;

namespace FenraNex
{
    public class ServicesNotificationProcessor : EventProcessor
    {
        public ServicesNotificationProcessor(ServiceContext context, EventNotifier notifier) : base(context, notifier)
        {
            m_Logger = log4net.LogManager.GetLogger(typeof(ServicesNotificationProcessor));
        }

        /// <summary>
        /// Matches by type alone, so notices for every service and invoice are closed.
        /// </summary>
        public void HideAllNotifications()
        {
            Notifier.CloseNotifications(n => n is ServiceNotification);
        }

        /// <summary>
        /// A null or empty list does nothing. Otherwise a notice closes when it carries an invoice
        /// whose Id equals one in the list; notices without an invoice stay open.
        /// </summary>
        public void HideNotificationsForInvoices(List<Invoice> invoices)
        {
            if (invoices != null && invoices.Count > 0)
            {
                Notifier.CloseNotifications(n => n is ServiceNotification &&
                    (n as ServiceNotification).Invoice != null &&
                    invoices.Find(inv => inv.Id == (n as ServiceNotification).Invoice.Id) != null);
            }
        }

        /// <summary>
        /// Matches ServiceNotification by Source only, so both single-document and summary notices
        /// of that service are closed.
        /// </summary>
        public void HideNotificationsForService(ServiceType serviceType)
        {
            Notifier.CloseNotifications(n => n is ServiceNotification &&
                    (n as ServiceNotification).Source == serviceType);
        }

        public void HideUnauthorizedNotification(ServiceType serviceType)
        {
            Notifier.CloseNotifications(n => n is UnauthorizedNotification &&
                    (n as UnauthorizedNotification).Source == serviceType);
        }

        public void HideUnavailableNotification(ServiceType serviceType)
        {
            Notifier.CloseNotifications(n => n is UnavailableNotification &&
                    (n as UnavailableNotification).Source == serviceType);
        }

        /// <summary>
        /// Posts a notice with no invoice, no print list and the missed flag off. A failure to add
        /// it is logged, not thrown.
        /// </summary>
        public void NotifyBackgroundProcessingNotification(ServiceType serviceType, String message)
        {
            try
            {
                Notifier.AddNotification(new ServiceNotification(serviceType, message, null, null, false), true);
            }
            catch (Exception ex)
            {
                m_Logger.Error("NotifyBackgroundProcessingNotification() failed.", ex);
            }
        }

        public override void Process(EventArgs eventArgs)
        {
            try
            {
                if (eventArgs == null)
                {
                    return;
                }

                // Used only in the service-event branch, to ask whether the service's processor is
                // available.
                var invProcessor = Context.GetInvoicesProcessor() as InvoicesProcessor;

                if (eventArgs is InvoicesProcessor.InvoicesListChangedEventArgs)
                {
                    var iceArg = eventArgs as InvoicesProcessor.InvoicesListChangedEventArgs;
                    var invoices = iceArg.Invoices;
                    if (invoices != null && invoices.Count > 0)
                    {
                        // Collects the distinct services of the changed invoices. Each such
                        // service that has just delivered invoices has its unauthorized notice
                        // closed.
                        var services = new HashSet<ServiceType>();
                        invoices.ForEach(i => services.Add(i.Source));

                        Notifier.CloseNotifications(n => n is UnauthorizedNotification &&
                            services.Contains((n as UnauthorizedNotification).Source));

                        // Earlier notices for the same invoice Ids are closed before a new notice
                        // is posted, so one document never shows two notices from this path.
                        Notifier.CloseNotifications(n => n is ServiceNotification &&
                            invoices.Exists(i => (n as ServiceNotification).Invoice != null &&
                                (n as ServiceNotification).Invoice.Id == i.Id));

                        // The counts come from the event, not from invoices.Count. Example: 1 new
                        // invoice and 0 of every other kind gives 1, which takes the
                        // single-document path. A total of 0 posts nothing.
                        int totalCount = iceArg.NewInvoicesCount + iceArg.UpdatedInvoicesCount +
                                         iceArg.NewPurchaseOrdersCount + iceArg.UpdatedPurchaseOrdersCount;

                        List<Invoice> invoicesToPrint = null;

                        if (totalCount == 1)
                        {
                            // With exactly one document counted, the most recently updated entry
                            // in the list stands for it. The list is non-empty here, so inv is
                            // never null.
                            var inv = invoices.OrderByDescending(i => i.LastUpdateDate).FirstOrDefault();
                            // Any DocType other than purchase_order, compared without regard to
                            // case, is treated as an invoice for both the settings key and the
                            // caption.
                            var docType = "purchase_order".Equals(inv.DocType, StringComparison.InvariantCultureIgnoreCase) ? "purchase_order" : "invoice";
                            var docCaption = "purchase_order".Equals(inv.DocType, StringComparison.InvariantCultureIgnoreCase) ? "PO" : "Invoice";

                            String message = null;
                            // A new count of 1 selects the new-document wording and setting;
                            // otherwise the single change is treated as an update.
                            if (iceArg.NewInvoicesCount == 1 || iceArg.NewPurchaseOrdersCount == 1)
                            {
                                if (Context.GetAutoPrintNewDocuments(inv.Source.RegId, docType))
                                {
                                    // With auto-print on, a missed document gets a question
                                    // offering to print it, and the notice carries that document
                                    // in its print list.
                                    if (iceArg.Missed)
                                    {
                                        message = string.Format("Do you want to print {0} #{1} for {2} to {3} for ${4} created since last connection?",
                                        docCaption, inv.No, inv.ItemName, inv.CompanyName, inv.Value);
                                    }
                                    else
                                    {
                                        // The format indices are out of order: {5} is the service
                                        // id, {4} the caption, {3} the number, {0} the item, {1}
                                        // the company and {2} the value.
                                        message = string.Format("New {5} {4} #{3} for {0} to {1} for ${2}",
                                            inv.ItemName, inv.CompanyName, inv.Value, inv.No, docCaption, inv.Source.Id);
                                    }
                                    invoicesToPrint = new List<Invoice>() { inv };
                                }
                                else
                                {
                                    // With auto-print off, nothing is offered for printing, so
                                    // Missed is cleared. This writes back into the event object
                                    // itself, so the notice below is built with false.
                                    iceArg.Missed = false;
                                    message = string.Format("New {5} {4} #{3} for {0} to {1} for ${2}",
                                        inv.ItemName, inv.CompanyName, inv.Value, inv.No, docCaption, inv.Source.Id);
                                }
                            }
                            else
                            {
                                if (Context.GetAutoPrintUpdatedDocuments(inv.Source.RegId, docType))
                                {
                                    if (iceArg.Missed)
                                    {
                                        message = string.Format("Do you want to print {0} #{1} for {2} to {3} for ${4} updated since last connection?",
                                        docCaption, inv.No, inv.ItemName, inv.CompanyName, inv.Value);
                                    }
                                    else
                                    {
                                        // Same argument order as the new-document message above,
                                        // with "has been updated" appended.
                                        message = string.Format("{5} {4} #{3} for {0} to {1} for ${2} has been updated",
                                            inv.ItemName, inv.CompanyName, inv.Value, inv.No, docCaption, inv.Source.Id);
                                    }
                                    invoicesToPrint = new List<Invoice>() { inv };
                                }
                                else
                                {
                                    iceArg.Missed = false;
                                    message = string.Format("{5} {4} #{3} for {0} to {1} for ${2} has been updated",
                                            inv.ItemName, inv.CompanyName, inv.Value, inv.No, docCaption, inv.Source.Id);
                                }
                            }
                            // invoicesToPrint stays null when auto-print is off for this document
                            // type.
                            var singleNotification = new ServiceNotification(iceArg.Source, message, inv, invoicesToPrint, iceArg.Missed);
                            m_Logger.Info("Set single notification missed=" + iceArg.Missed);
                            Notifier.AddNotification(singleNotification, true);
                        }
                        else if (totalCount > 1)
                        {
                            // Example summaries: 2 new and 1 updated invoice with no POs give "2
                            // new, 1 updated Invoice(s)" and an empty PO summary.
                            string invoicesSummary = "";
                            string purchaseOrdersSummary = "";
                            if (iceArg.NewInvoicesCount > 0)
                            {
                                invoicesSummary += iceArg.NewInvoicesCount + " new";
                            }
                            if (iceArg.UpdatedInvoicesCount > 0)
                            {
                                if (invoicesSummary.Length > 0)
                                {
                                    invoicesSummary += ", ";
                                }
                                invoicesSummary += iceArg.UpdatedInvoicesCount + " updated";
                            }
                            if (invoicesSummary.Length > 0)
                            {
                                invoicesSummary += " Invoice(s)";
                            }

                            if (iceArg.NewPurchaseOrdersCount > 0)
                            {
                                purchaseOrdersSummary += iceArg.NewPurchaseOrdersCount + " new";
                            }
                            if (iceArg.UpdatedPurchaseOrdersCount > 0)
                            {
                                if (purchaseOrdersSummary.Length > 0)
                                {
                                    purchaseOrdersSummary += ", ";
                                }
                                purchaseOrdersSummary += iceArg.UpdatedPurchaseOrdersCount + " updated";
                            }
                            if (purchaseOrdersSummary.Length > 0)
                            {
                                purchaseOrdersSummary += " PO(s)";
                            }

                            invoicesToPrint = new List<Invoice>();
                            // New documents are those neither updated nor already seen. Each one
                            // is added only if auto-print of new documents is on for its service
                            // and type.
                            if (iceArg.NewInvoicesCount > 0 || iceArg.NewPurchaseOrdersCount > 0)
                            {
                                foreach (var inv in iceArg.Invoices)
                                {
                                    if (!inv.IsUpdated && !inv.IsSeen)
                                    {
                                        var docType = "purchase_order".Equals(inv.DocType, StringComparison.InvariantCultureIgnoreCase) ? "purchase_order" : "invoice";
                                        if (Context.GetAutoPrintNewDocuments(inv.Source.RegId, docType))
                                        {
                                            invoicesToPrint.Add(inv);
                                        }
                                    }
                                }
                            }
                            // Updated documents are added only if auto-print of updated documents
                            // is on. A document cannot land in both loops, because the first loop
                            // requires !IsUpdated.
                            if (iceArg.UpdatedInvoicesCount > 0 || iceArg.UpdatedPurchaseOrdersCount > 0)
                            {
                                foreach (var inv in iceArg.Invoices)
                                {
                                    if (inv.IsUpdated)
                                    {
                                        var docType = "purchase_order".Equals(inv.DocType, StringComparison.InvariantCultureIgnoreCase) ? "purchase_order" : "invoice";
                                        if (Context.GetAutoPrintUpdatedDocuments(inv.Source.RegId, docType))
                                        {
                                            invoicesToPrint.Add(inv);
                                        }
                                    }
                                }
                            }
                            // An empty list becomes null, so the notice carries no print list and
                            // the print question below is not asked.
                            if (invoicesToPrint.Count == 0)
                            {
                                invoicesToPrint = null;
                            }

                            String missedMessage = null;
                            // The print question is appended only for a missed batch that has
                            // something to print, for example "You have 2 new Invoice(s) and 1 new
                            // PO(s) in <service name>. Do you want to print them?".
                            if (invoicesToPrint != null && invoicesToPrint.Count > 0 && iceArg.Missed)
                            {
                                missedMessage = "You have " + invoicesSummary;
                                if (purchaseOrdersSummary.Length > 0)
                                {
                                    if (invoicesSummary.Length > 0)
                                    {
                                        missedMessage += " and ";
                                    }
                                    missedMessage += purchaseOrdersSummary;
                                }
                                missedMessage += " in " + iceArg.Source.Name + ". Do you want to print them?";
                            }
                            else
                            {
                                missedMessage = "You have " + invoicesSummary;
                                if (purchaseOrdersSummary.Length > 0)
                                {
                                    if (invoicesSummary.Length > 0)
                                    {
                                        missedMessage += " and ";
                                    }
                                    missedMessage += purchaseOrdersSummary;
                                }
                                missedMessage += " in " + iceArg.Source.Name;
                                // With nothing to print, the missed flag is cleared, as in the
                                // single-document path.
                                iceArg.Missed = false;
                            }
                            var groupNotification = new ServiceNotification(iceArg.Source, missedMessage, null, invoicesToPrint, iceArg.Missed);
                            m_Logger.Info("Set group notification");
                            Notifier.AddNotification(groupNotification, true);
                        }
                    }
                }
                else if (eventArgs is InvoicesProcessor.ServiceEventArgs)
                {
                    var evarg = eventArgs as InvoicesProcessor.ServiceEventArgs;

                    // An invalid integration always takes the unauthorized branch, whatever the
                    // event subtype.
                    if (Context.GetServiceIntegrationValid(evarg.Source))
                    {
                        m_Logger.Info("Service integration valid");
                        // An unavailable notice is posted only for ServiceUnavailableEventArgs,
                        // and only while the service's processor still reports itself unavailable.
                        if ((eventArgs is InvoicesProcessor.ServiceUnavailableEventArgs) &&
                            !invProcessor.IsServiceProcessorAvailable(evarg.Source))
                        {
                            m_Logger.Info("Try to Set Unavailable notification");
                            // FindNotification keeps unavailable notices to one per service.
                            if (Notifier.FindNotification(n => n is UnavailableNotification &&
                                (n as UnavailableNotification).Source == evarg.Source) == null)
                            {
                                m_Logger.Info("Set Unavailable notification");
                                Notifier.AddNotification(new UnavailableNotification(evarg.Source,
                                    (eventArgs as InvoicesProcessor.ServiceUnavailableEventArgs).AskToRestartService), true);
                            }
                        }
                    }
                    else
                    {
                        m_Logger.Info("Try to Set Unauthorized notification");
                        // The same one-per-service rule applies to unauthorized notices. They are
                        // closed again when that service next delivers invoices through the
                        // list-changed branch.
                        if (Notifier.FindNotification(n => n is UnauthorizedNotification &&
                            (n as UnauthorizedNotification).Source == evarg.Source) == null)
                        {
                            m_Logger.Info("Set Unauthorized notification");
                            Notifier.AddNotification(new UnauthorizedNotification(evarg.Source), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so they never reach the caller of Process.
                m_Logger.Error("Process() failed.", ex);
            }
        }
    }
}
