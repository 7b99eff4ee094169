/*
 * Stands in for the QuickBooks Desktop SDK request processor interop (QBXMLRP2Lib): RequestProcessor2 with the
 * members FenraNex calls. Requests go to the QuickBooks Desktop stand-in (QBDHost) in this process.
 */
using System;
using System.Runtime.InteropServices;
using QuickBooksDesktopSdk;

namespace QBXMLRP2Lib
{
    public enum QBXMLRPConnectionType
    {
        unknown = 0,
        localQBD = 1
    }

    public enum QBFileMode
    {
        qbFileOpenSingleUser = 0,
        qbFileOpenMultiUser = 1,
        qbFileOpenDoNotCare = 2
    }

    [ComImport]
    [Guid("8F0A3C1E-5B7D-4E2A-9C61-2D4B7E9A0F13")]
    [CoClass(typeof(RequestProcessor2Class))]
    public interface RequestProcessor2
    {
        void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connPref);
        string BeginSession(string qbFileName, QBFileMode reqFileMode);
        string ProcessRequest(string ticket, string inputRequest);
        string ProcessSubscription(string inputRequest);
        void EndSession(string ticket);
        void CloseConnection();
    }

    [Guid("45F5708E-3B43-4FA8-BE7E-A5F1849214CB")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RequestProcessor2Class : RequestProcessor2
    {
        private string mAppName;

        public void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connPref)
        {
            if (connPref != QBXMLRPConnectionType.localQBD)
                throw new COMException("Only a local QuickBooks Desktop connection is available.", QBDHost.E_CONNECTION);
            mAppName = appName;
        }

        public string BeginSession(string qbFileName, QBFileMode reqFileMode)
        {
            CheckConnection();
            return QBDHost.Instance.BeginSession(mAppName);
        }

        public string ProcessRequest(string ticket, string inputRequest)
        {
            CheckConnection();
            return QBDHost.Instance.ProcessRequest(ticket, inputRequest);
        }

        public string ProcessSubscription(string inputRequest)
        {
            CheckConnection();
            return QBDHost.Instance.ProcessSubscription(inputRequest);
        }

        public void EndSession(string ticket)
        {
            QBDHost.Instance.EndSession(ticket);
        }

        public void CloseConnection()
        {
            mAppName = null;
        }

        private void CheckConnection()
        {
            if (mAppName == null)
                throw new COMException("OpenConnection2 has not been called.", QBDHost.E_CONNECTION);
        }
    }
}

namespace QBSDKEVENTLib
{
    /// <summary>The callback QuickBooks Desktop calls with a qbXML event message.</summary>
    [ComImport]
    [Guid("3D6E9B41-7C2F-4A8D-B5E0-91F4C2A7D836")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IQBEventCallback
    {
        [DispId(1)]
        void inform([MarshalAs(UnmanagedType.BStr)] string strMessage);
    }
}
