namespace FenraNex.QuickBooksDesktop
{
    /// <summary>Receives the QuickBooks Desktop event callbacks that QBDEventHandler gets through COM.</summary>
    public interface IQBDEventListener
    {
        void ProcessQBDEvent();
    }
}
