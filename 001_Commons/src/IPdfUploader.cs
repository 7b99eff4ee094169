namespace Commons
{
    /// <summary>The tray's PDF/raster processing queue, published over IPC as "PdfUploader".</summary>
    public interface IPdfUploader : IRemoteService
    {
        bool EnqueueTask(string taskId);
    }
}
