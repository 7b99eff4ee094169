/*
 * Gathers the fixed identifiers the desktop accounting integration needs, and builds the
 * application name from the context's company and product joined by one space.
 */
namespace FenraNex.QuickBooksDesktop
{
    public class QBDContext
    {
        private string mAppName;
        
        public QBDContext(ServiceContext context)
        {
            TAppContext = context;
            mAppName = TAppContext.GetCompany() + " " + TAppContext.GetProduct();
        }
        public ServiceContext TAppContext { get; private set; }
        public string AppId { get { return "YOUR_QBD_APP_ID"; } }
        public string AppName { get { return mAppName; } }
        public string AppGuid { get { return "{F087A082-A603-4F79-BE3A-B29A4FB9E628}"; } }
        /// <summary>
        /// This has the same value as QBDEventHandler.ClassId, wrapped in braces.
        /// </summary>
        public string EventListenerGuid { get { return "{CEC0670A-4307-4A57-A409-2BE3BE1849CB}"; } }
        /// <summary>
        /// Connected is not held in memory; every get and set goes through the context's ReadValue
        /// and WriteValue under the key QBDConnected.
        /// </summary>
        public bool Connected { get { return TAppContext.ReadValue("QBDConnected", false); } set { TAppContext.WriteValue("QBDConnected", value); } }
    }
}
