namespace FenraNex
{
    /// <summary>Where an operation such as printing a service document reports its progress (PrintInvoiceForm shows it).</summary>
    public interface IOperationProgressUI
    {
        void ShowState(string msg, bool isError);
    }
}
