using System;

namespace FenraNex
{
    public class UpdatesInfo
    {
        public string Version { get; set; } // TODO #4
    }

    public class SoftwareUpdatesListener
    {
        public class SoftwareUpdatesEventArgs : EventArgs
        {
            public UpdatesInfo UpdatesInfo;
        }

        public event EventHandler<SoftwareUpdatesEventArgs> SoftwareUpdatesAvailable = delegate { };

        public SoftwareUpdatesListener(ServiceContext context)
        {
            m_Context = context;
        }

        public void StartListening()
        {
            // TODO #4
        }

        public void CheckForUpdates() { throw new NotImplementedException(); } // TODO #4
        public void InstallUpdates(UpdatesInfo info) { throw new NotImplementedException(); } // TODO #4

        private ServiceContext m_Context;
    }
}
