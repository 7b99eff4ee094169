// Stands in for the QuickBooks Desktop SDK interop types (qbXML request processor and event callback)
// that QBDInvoicesProcessor and QBDEventHandler use.
// TODO #7: declarations only, so that FenraNex compiles; the QuickBooks Desktop stand-in is issue 7's.
namespace QBXMLRP2Lib
{
    public enum QBXMLRPConnectionType
    {
        localQBD
    }

    public enum QBFileMode
    {
        qbFileOpenDoNotCare
    }

    public interface RequestProcessor2
    {
        void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connPref);
        string BeginSession(string qbFileName, QBFileMode reqFileMode);
        string ProcessRequest(string ticket, string inputRequest);
        string ProcessSubscription(string inputRequest);
        void EndSession(string ticket);
        void CloseConnection();
    }
}

namespace QBSDKEVENTLib
{
    public interface IQBEventCallback
    {
        void inform(string eventXML);
    }
}
