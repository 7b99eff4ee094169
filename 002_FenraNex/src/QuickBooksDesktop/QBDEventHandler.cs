/*
 * Implements the COM callback that the accounting application calls when a subscribed event
 * occurs, and the class factory that COM uses to create it. The factory is registered by
 * QBDEventCOMManager.StartCOM and gives every new handler the same listener. Each inform call
 * forwards to that listener's ProcessQBDEvent. Register and Unregister let Regasm write or remove
 * the local-server entries. The constructor and finalizer keep the shared object count.
 */
using log4net;
using QBSDKEVENTLib;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FenraNex.QuickBooksDesktop
{
    //provide GUID for SimpleObject class
    [ClassInterface(ClassInterfaceType.None)]
    [Guid(ClassId)]
    [ComVisible(true)]
    class QBDEventHandler : IQBEventCallback
    {
        internal const string ClassId = "CEC0670A-4307-4A57-A409-2BE3BE1849CB";
        int counter = 0;
        private IQBDEventListener m_Listener;

        /// <summary>
        /// The ComRegisterFunctionAttribute marks this method so that it is automatically called when
        /// Regasm.exe registers the assembly's COM-visible classes.
        /// </summary>
        /// <param name="t">The class to be registered.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            COMHelper.RegasmRegisterLocalServer(t);
        }

        /// <summary>
        /// The ComUnregisterFunctionAttribute marks this method so that it is automatically called when
        /// Regasm.exe /unregister removes the assembly's COM-visible classes.
        /// </summary>
        /// <param name="t">The class to be unregistered.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            COMHelper.RegasmUnregisterLocalServer(t);
        }

        private ILog mLogger = LogManager.GetLogger(typeof(QBDEventHandler));

        public QBDEventHandler(IQBDEventListener listener)
        {
            QBDEventCOMManager.InterlockedIncrementObjectsCount();
            m_Listener = listener;
            mLogger.Info("QBEventHandler::Constructor");            
        }

        /// <summary>
        /// The finalizer runs only when the garbage collector collects the handler, so the object
        /// count drops some time after COM releases it.
        /// </summary>
        ~QBDEventHandler()
        {
            mLogger.Info("QBEventHandler::Destructor");
            QBDEventCOMManager.InterlockedDecrementObjectsCount();
        }

        /// <summary>
        /// The message text is not read: every callback only triggers ProcessQBDEvent, and
        /// exceptions are logged instead of reaching the COM caller.
        /// </summary>
        public void inform(string strMessage)
        {
            try
            {
                mLogger.Info($"Event #{System.Threading.Interlocked.Increment(ref counter)}");
                if (m_Listener != null)
                {
                    m_Listener.ProcessQBDEvent();
                }
            }
            catch (Exception ex)
            {
                mLogger.Error($"inform() failed", ex);
            }
        }
    }

    //
    //Provide class factory so client can create instance of our class
    //
    class QBDEventHandlerClassFactory : IClassFactory
    {
        private IQBDEventListener m_Listener;

        public QBDEventHandlerClassFactory(IQBDEventListener listener)
        {
            m_Listener = listener;
        }

        public int CreateInstance(IntPtr pUnkOuter,
                                  ref Guid riid,
                                  out IntPtr ppvObject)
        {
            // ppvObject is set to zero first so it has a defined value when an error HRESULT is
            // thrown.
            ppvObject = IntPtr.Zero;

            // Aggregation is refused: a nonzero outer unknown fails with CLASS_E_NOAGGREGATION.
            if (pUnkOuter != IntPtr.Zero)
                Marshal.ThrowExceptionForHR(COMNative.CLASS_E_NOAGGREGATION);

            // A request for the callback interface, IDispatch or IUnknown is answered with the
            // IQBEventCallback pointer of a new handler; any other interface id fails with
            // E_NOINTERFACE.
            if (riid == Marshal.GenerateGuidForType(typeof(IQBEventCallback)) || 
                riid == new Guid("00020400-0000-0000-C000-000000000046") || // Dispatch
                riid == new Guid("00000000-0000-0000-C000-000000000046"))   // IUnknown
                ppvObject = Marshal.GetComInterfaceForObject(new QBDEventHandler(m_Listener), typeof(IQBEventCallback));
            else
                Marshal.ThrowExceptionForHR(COMNative.E_NOINTERFACE);

            // Errors leave through ThrowExceptionForHR, so reaching this line always returns S_OK.
            return 0;
        }

        /// <summary>
        /// This only adjusts the shared lock count and always reports success.
        /// </summary>
        public int LockServer(bool fLock)
        {
            if (fLock)
                QBDEventCOMManager.InterlockedIncrementServerLockCount();
            else
                QBDEventCOMManager.InterlockedDecrementServerLockCount();

            return 0;
        }
    }
}
