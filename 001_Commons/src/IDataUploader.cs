namespace Commons
{
    /// <summary>The tray's printed-data upload queue, published over IPC as "DataUploader".</summary>
    public interface IDataUploader : IRemoteService
    {
        bool EnqueueTask(string taskId);
        int GetProcessingTasksCount();
        void CancelAllTasks();
    }
}
