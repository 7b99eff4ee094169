/*
 * A notice that a service type needs to be connected (again), shown in the shared notification form
 * with its own control, which offers the Connect action.
 */
using Commons;

namespace FenraNex.Services
{
    internal class UnauthorizedNotification : EventNotifier.EventNotification
    {
        public UnauthorizedNotification(ServiceType src)
        {
            Source = src;
            FormType = typeof(ServiceNotificationForm);
            ControlType = typeof(UnauthorizedNotificationControl);
        }

        public ServiceType Source { get; private set; }
    }
}
