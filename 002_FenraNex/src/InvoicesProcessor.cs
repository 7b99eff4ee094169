using Commons;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FenraNex
{
    public class InvoicesProcessorBase : TaskProcessor
    {
        public InvoicesProcessorBase(TAppContext context) : base(context)
        {
        }
    }

    public class InvoicesProcessor : InvoicesProcessorBase, IInvoicesProcessor
    {
        public delegate void CheckServiceConnectedCallback(bool ok);

        public class ServiceEventArgs : EventArgs
        {
            public ServiceType Source;
        }

        public class ServiceUnavailableEventArgs : ServiceEventArgs
        {
            public bool AskToRestartService;
        }

        public class PrintInvoiceEventArgs : EventArgs
        {
            public Invoice Invoice;
        }

        public class InvoicesProcessedEventArgs : EventArgs
        {
            public List<Invoice> Invoices;
        }

        public class InvoiceProcessingNotificationEventArgs : EventArgs
        {
            public Invoice Invoice;
            public string Message;
        }

        public class InvoicesListChangedEventArgs : ServiceEventArgs
        {
            public List<Invoice> Invoices;
            public bool Missed;
            public int NewInvoicesCount;
            public int UpdatedInvoicesCount;
            public int NewPurchaseOrdersCount;
            public int UpdatedPurchaseOrdersCount;
        }

        // TODO #5: the events are raised by the coordinator's logic.
        public event EventHandler<ServiceEventArgs> Unavailable = delegate { };
        public event EventHandler<ServiceEventArgs> Available = delegate { };
        public event EventHandler<ServiceEventArgs> Unauthorized = delegate { };
        public event EventHandler<ServiceEventArgs> Authorized = delegate { };
        public event EventHandler<ServiceEventArgs> Disconnected = delegate { };
        public event EventHandler<ServiceEventArgs> WantEditSettings = delegate { };
        public event EventHandler<InvoicesListChangedEventArgs> InvoicesListChanged = delegate { };
        public event EventHandler<InvoicesProcessedEventArgs> InvoicesProcessed = delegate { };
        public event EventHandler<InvoiceProcessingNotificationEventArgs> InvoiceBackgroundProcessingNotification = delegate { };
        public event EventHandler<EventArgs> WantViewInvoices = delegate { };
        public event EventHandler<PrintInvoiceEventArgs> WantPrintInvoice = delegate { };

        public InvoicesProcessor(ServiceContext context) : base(context)
        {
        }

        public override void StartUp()
        {
            // TODO #5
        }

        public override void ShutDown()
        {
            // TODO #5
        }

        public bool HasAccessKey(ServiceType serviceType)
        {
            return false; // TODO #5
        }

        public bool GetConnectionIsInProgress(ServiceType serviceType)
        {
            return false; // TODO #5
        }

        public bool IsServiceProcessorAvailable(ServiceType serviceType)
        {
            return false; // TODO #5
        }

        public void GetAllUnseenDocumentsCounts(ServiceType serviceType, out int newInvoices, out int updatedInvoices, out int newPurchaseOrders, out int updatedPurchaseOrders)
        {
            newInvoices = updatedInvoices = newPurchaseOrders = updatedPurchaseOrders = 0; // TODO #5
        }

        public void CheckAllServicesForInvoices(bool missed)
        {
            // TODO #5
        }

        public void CancelCurrentOperation()
        {
            // TODO #5
        }

        public void ClearAccessKey(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public void Disconnect(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public bool RenewToken(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public bool HasServiceProcessor(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public void EnableServiceProcessor(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public void DisableServiceProcessor(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public ServiceProcessor GetServiceProcessor(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public void AsyncCheckAccessKey(ServiceType serviceType, Form owner, CheckServiceConnectedCallback callback) { throw new NotImplementedException(); } // TODO #5
        public List<string> GetCustomFieldsList(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public void CheckForInvoices(ServiceType serviceType, bool missed) { throw new NotImplementedException(); } // TODO #5
        public Invoice GetInvoice(string id) { throw new NotImplementedException(); } // TODO #5
        public void SetInvoiceSeen(Invoice invoice) { throw new NotImplementedException(); } // TODO #5
        public void SetInvoiceSendingWarning(string id, string message) { throw new NotImplementedException(); } // TODO #5
        public void SetInvoiceSendingError(string id, string message) { throw new NotImplementedException(); } // TODO #5
        public void SetInvoiceSent(string id, bool fromPdf) { throw new NotImplementedException(); } // TODO #5
        public void SetInvoicePrinted(string id) { throw new NotImplementedException(); } // TODO #5
        public ReportsManager GetReportsManager() { throw new NotImplementedException(); } // TODO #6
        public bool PrintInvoice(string id, Report report, IOperationProgressUI ui, bool isAuto) { throw new NotImplementedException(); } // TODO #6
        public void AutoPrintInvoices(List<Invoice> invoices) { throw new NotImplementedException(); } // TODO #5
        public void EmitUnauthorized(ServiceType serviceType) { throw new NotImplementedException(); } // TODO #5
        public void EmitWantViewInvoices(object sender) { throw new NotImplementedException(); } // TODO #5
        public void EmitWantPrintInvoice(object sender, Invoice invoice) { throw new NotImplementedException(); } // TODO #5
    }
}
