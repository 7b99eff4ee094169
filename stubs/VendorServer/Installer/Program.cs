// Stand-in for the product's software-update installer, which can't be had here. The vendor
// stand-in (VendorServer) serves this program as the update named by its checkVersion reply;
// FenraNex downloads it into TmpDir and starts it. It installs nothing: it only records that it
// ran, appending a line to "<its own path>.ran".
using System;
using System.IO;

namespace StandInInstaller
{
    class Program
    {
        static int Main(string[] args)
        {
            string exe = typeof(Program).Assembly.Location;
            File.AppendAllText(exe + ".ran", DateTime.Now.ToString("s") + " ran " + string.Join(" ", args) + Environment.NewLine);
            Console.WriteLine("Stand-in installer ran: " + exe);
            return 0;
        }
    }
}
