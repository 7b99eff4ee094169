/*
 * Carries the data for one invoice notice: its source service, its text, an optional single
 * invoice, an optional list of new invoices and whether they were missed. It also names the form
 * and control types that display it.
 */
using Commons;
using System.Collections.Generic;

namespace FenraNex.Services
{
    public class ServiceNotification : EventNotifier.EventNotification
    {
        public ServiceNotification(ServiceType source, string text,
                                   Invoice invoice = null,
                                   List<Invoice> newInvoices = null, bool missed = false)
        {
            Source = source;
            Text = text;
            Invoice = invoice;
            NewInvoices = newInvoices;
            FormType = typeof(ServiceNotificationForm);
            ControlType = typeof(ServiceNotificationControl);
            // Only a non-empty list of new invoices that were not missed starts a counter of 10;
            // missed notices also stay open, because AutoClose is false.
            AutoPrintCounter = (newInvoices != null && newInvoices.Count > 0 && !missed) ? 10 : 0;
            Missed = missed;
            AutoClose = !missed;
        }

        public string Text { get; private set; }
        public ServiceType Source { get; private set; }
        public Invoice Invoice { get; private set; }
        public List<Invoice> NewInvoices { get; private set; }
        public int AutoPrintCounter { get; set; }
        public bool Missed { get; private set; }
    }
}
