namespace Commons
{
    /// <summary>Liveness probe of an object the tray publishes over IPC.</summary>
    public interface IRemoteService
    {
        void Ping();
    }
}
