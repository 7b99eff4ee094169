namespace Commons
{
    /// <summary>The tray's invoices hub, published over IPC as "InvoicesProcessor"; PrintProcessor reports the fate of a service document through it.</summary>
    public interface IInvoicesProcessor
    {
        void SetInvoiceSent(string invoiceId, bool fromPdf);
        void SetInvoicePrinted(string invoiceId);
        void SetInvoiceSendingError(string invoiceId, string message);
    }
}
