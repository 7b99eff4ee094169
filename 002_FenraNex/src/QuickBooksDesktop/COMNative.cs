using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FenraNex.QuickBooksDesktop
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000001-0000-0000-C000-000000000046")]
    interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }

    [Flags]
    enum CLSCTX : uint
    {
        INPROC_SERVER = 0x1,
        LOCAL_SERVER = 0x4
    }

    [Flags]
    enum REGCLS : uint
    {
        SINGLEUSE = 0,
        MULTIPLEUSE = 1,
        SUSPENDED = 4
    }

    class COMNative
    {
        [DllImport("ole32.dll")]
        public static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.Interface)] IClassFactory pUnk, CLSCTX dwClsContext, REGCLS flags, out uint lpdwRegister);

        [DllImport("ole32.dll")]
        public static extern int CoResumeClassObjects();

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint dwRegister);

        public const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
    }

    class COMHelper
    {
        /// <summary>
        /// Turns the class Regasm registered in process into a local server: HKCR\CLSID\{clsid} loses its
        /// InprocServer32 key and gets LocalServer32 = this program's path.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type t)
        {
            using (RegistryKey keyCLSID = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + t.GUID.ToString("B"), true))
            {
                keyCLSID.DeleteSubKeyTree("InprocServer32", false);
                using (RegistryKey subkey = keyCLSID.CreateSubKey("LocalServer32"))
                {
                    subkey.SetValue("", Assembly.GetExecutingAssembly().Location, RegistryValueKind.String);
                }
            }
        }

        public static void RegasmUnregisterLocalServer(Type t)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"), false);
        }
    }
}
