/*
 * Sets up log4net for the application, writes a startup report of the OS, user, product, runtime
 * and installed .NET versions, and deletes log files older than three days, both at startup and at
 * every midnight after that. Init must run first, because it stores the log folder in static state
 * that the cleanup timer reads; Destroy stops that timer. A failure while configuring logging is
 * shown in a message box rather than thrown, so startup carries on even without a log.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.IO;
using System.Management;
using System.Timers;
using System.Windows.Forms;

namespace Commons
{
	public class Logger
	{
		private static System.Timers.Timer _cleanTimer;
		private static string _logPath;

		public static void Init(TAppContext context)
		{
			try
			{
				Environment.SetEnvironmentVariable("appLogFolder", context.GetLogFolder());
				Environment.SetEnvironmentVariable("appLogFileName", context.GetAppName());
				Environment.SetEnvironmentVariable("appUserName", context.GetSystemUserName().Replace('\\', '_'));

				_logPath = context.GetLogFolder();

				// Old files are removed before log4net opens the current log file.
				cleanLogFolder();

				log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(context.GetAppFolder() + "\\log4net.xml"));

				ILog logger = LogManager.GetLogger("Main");

				if (logger == null)
					throw new Exception("Can't create log");
        
				logger.Info("System : " + getOSFriendlyName() + (Environment.Is64BitOperatingSystem ? "x64" : "x32"));
				logger.Info("User   : " + Environment.GetEnvironmentVariable("appUserName"));
				logger.Info("Product: " + context.GetCompany() + " " + context.GetProduct() + " " + context.GetAppName());
				logger.Info("Version: " + context.GetProductVersion());
                logger.Info(".Net rt: " + Environment.Version + " v." + System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(System.Int32).Assembly.Location).ProductVersion);
				logger.Info("Installed .Net versions:");
				// Each subkey name under NDP is logged; for v4 the Release value is also read from
				// the Client\1033 subkey when that subkey exists.
				using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
				{
					foreach (var key in ndpKey.GetSubKeyNames())
					{
						logger.Info(key);

						if (key == "v4")
						{
							using (RegistryKey ndpKey2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client\1033"))
							{
								if (ndpKey2 != null)
									logger.Info("v4 release " + ndpKey2.GetValue("Release"));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Log creation failed: " + ex.Message + " - " + ex.StackTrace);
			}

			try
			{
				// The first interval is the time left until the next midnight, e.g. 7,200,000 ms
				// when started at 22:00.
				_cleanTimer = new System.Timers.Timer();
				_cleanTimer.Elapsed += new ElapsedEventHandler(onCleanTimerElapsed);
				_cleanTimer.Interval = (DateTime.Today.AddDays(1).Date - DateTime.Now).TotalMilliseconds;
				_cleanTimer.Start();
			}
			catch (Exception e)
			{
				LogManager.GetLogger("Main").Error("Can'r initialize cleanup timer.", e);
			}
		}

		public static void Destroy()
		{
			if (_cleanTimer != null)
			{
				_cleanTimer.Stop();
				_cleanTimer.Dispose();
				_cleanTimer = null;
			}
		}

		private static void onCleanTimerElapsed(object sender, ElapsedEventArgs e)
		{
			LogManager.GetLogger("Main").Info("Cleanup logs");
			cleanLogFolder();
			System.Timers.Timer timer = sender as System.Timers.Timer;
			// Resetting the interval aims the next run at the following midnight; this handler
			// runs on a thread-pool thread, not the UI thread.
			timer.Interval = (DateTime.Today.AddDays(1).Date - DateTime.Now).TotalMilliseconds;
		}

		private static void cleanLogFolder()
		{
			try
			{
				foreach (string name in Directory.GetFiles(_logPath))
				{
					FileInfo fi = new FileInfo(name);
					// Files last written more than three days ago are deleted. A file that can't
					// be deleted, such as one still open, is skipped silently, and a missing
					// folder ends the pass without error.
					if (fi.LastWriteTime < DateTime.Now.AddDays(-3))
					{
						try
						{
							fi.Delete();
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}

		private static string getOSFriendlyName()
		{
			string result = string.Empty;

			try
			{
				// Takes the Caption of the first operating system object reported by WMI, falling
				// back to Environment.OSVersion when the query fails.
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
				foreach (ManagementObject os in searcher.Get())
				{
					result = os["Caption"].ToString();
					break;
				}
			}
			catch
			{
				try
				{
					result = Environment.OSVersion.ToString();
				}
				catch
				{
					result = "";
				}
			}
			return result;
		}
	}
}
