/*
 * Publishes the event handler's class factory as a COM local server, so another process can create
 * handlers, and withdraws it again. StartCOM registers the factory suspended and then resumes
 * class objects; if resuming fails, it revokes the registration. StopCOM revokes the registration
 * using the saved cookie. The static counters track live handler objects and LockServer calls
 * across all instances, using Interlocked for thread safety.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace FenraNex.QuickBooksDesktop
{
    class QBDEventCOMManager
    {
        static int m_iObjsInUse;    //Tracks number of live objects for server lock
        /// <summary>
        /// Net count of LockServer(true) calls minus LockServer(false) calls.
        /// </summary>
        static int m_iServerLocks;
        /// <summary>
        /// This stays zero until a registration succeeds, and StopCOM skips revoking while it is
        /// zero.
        /// </summary>
        static UInt32 _cookieSimpleObj;//token used to unregister class object

        public static void StartCOM(IQBDEventListener listener)
        {

            // The CLSID comes from the same constant as the Guid attribute on QBDEventHandler, so
            // activation requests for that class reach this factory.
            Guid clsid4SimpleObject = new Guid(QBDEventHandler.ClassId);
            int hResult;

            //
            //Register(Publish) our class factory to enable creation of SimpleObject
            // class objects via calls to CoCreateInstance() or new.
            hResult = COMNative.CoRegisterClassObject(
               ref clsid4SimpleObject,            //CLSID of object to register
               new QBDEventHandlerClassFactory(listener),           //class object to register
               CLSCTX.LOCAL_SERVER,       //context in which created from
               REGCLS.MULTIPLEUSE |       //other can request same instance
               REGCLS.SUSPENDED,    //mark it down but don't allow CoCI calls to this class yet
               out _cookieSimpleObj);           //token used to unregister our class object

            // A nonzero HRESULT is shown in hex; for example, -2147221164 formats as 80040154.
            if (hResult != 0)
                throw new System.ApplicationException(
                   "CoRegisterClassObject failed w/err 0x" + hResult.ToString("X"));

            //
            //Now that we've registered our class, we allow other processes to 
            // create instances of it.
            hResult = COMNative.CoResumeClassObjects();
            if (hResult != 0)
            {
                //
                //Unregister our COM class object if CoResume fails
                if (_cookieSimpleObj != 0)
                    COMNative.CoRevokeClassObject(_cookieSimpleObj);

                throw new System.ApplicationException(
                   "CoResumeClassObjects failed w/err 0x" + hResult.ToString("X"));
            }
        }

        public static void StopCOM()
        {
            if (_cookieSimpleObj != 0)
            {
                COMNative.CoRevokeClassObject(_cookieSimpleObj);
            }
        }
        // Note that we use static methods here since they relate to a resource
        // that is used across all instances of SimpleObject

        public static int InterlockedIncrementServerLockCount()
        {

            // Interlocked keeps the count exact when COM calls in from several threads at once,
            // and the new value is returned.
            return Interlocked.Increment(ref m_iServerLocks);

        }

        public static int InterlockedDecrementServerLockCount()
        {

            return Interlocked.Decrement(ref m_iServerLocks);

        }

        public static Int32 InterlockedIncrementObjectsCount()
        {

            return Interlocked.Increment(ref m_iObjsInUse);

        }

        public static Int32 InterlockedDecrementObjectsCount()
        {

            return Interlocked.Decrement(ref m_iObjsInUse);

        }
    }
}
