using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Commons
{
    public static class Win32Utils
    {
        /// <summary>winmm's mciSendString: plays the .mp3 notification sounds.</summary>
        [DllImport("winmm.dll", EntryPoint = "mciSendString", CharSet = CharSet.Auto)]
        public static extern int MciSendString(string command, StringBuilder returnValue, int returnLength, IntPtr hwndCallback);
    }
}
