/*
 * A notice that a service type is unavailable, shown in the shared notification form with its own
 * control; the flag tells that control whether to offer a restart of the service.
 */
using Commons;

namespace FenraNex.Services
{
    internal class UnavailableNotification : EventNotifier.EventNotification
    {
        public UnavailableNotification(ServiceType src, bool askToRestartService)
        {
            Source = src;
            AskToRestartServide = askToRestartService;            
            FormType = typeof(ServiceNotificationForm);
            ControlType = typeof(UnauthorizedNotificationControl);
        }

        public ServiceType Source { get; private set; }
        public bool AskToRestartServide { get; private set; }
    }
}
