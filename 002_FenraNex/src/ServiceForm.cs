/*
 * Hosts the tray application's hidden main window, which wires every background processor,
 * listener and pop-up form to one UI thread and one shared ServiceContext. The constructor sets up
 * logging, the Windows Forms synchronization context and the browser emulation registry value. It
 * then calls initialize() to build processors and subscribe to their events, and queues startup()
 * through the context so the processors start only once the message loop runs. Worker-thread
 * events come back as lambdas passed to m_Context.submitAction, which touch forms and
 * notifications on the UI thread. The tray menu is rebuilt on every opening, and its string tags
 * drive onMenuItemClick. OnClosed shuts the processors down and unregisters the IPC remoting
 * channel.
 */
using Commons;
using FenraNex.Forms;
using FenraNex.Services;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using static FenraNex.EventNotifier;
using static FenraNex.ServiceContext;

namespace FenraNex
{
    /// <summary>
    /// Invisible, borderless, minimized form that never stays shown; it exists to own the message
    /// loop, the tray icon and the single instances of each secondary window.
    /// </summary>
    public class ServiceForm : Form
    {
        #region variables

        [DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool enable);

        /// <summary>
        /// Have we already scheduled restarting the service
        /// </summary>
        private bool m_RestartScheduled = false;

        /// <summary>
        /// Indicates whether the GUI thread is working.
        /// </summary>
        private bool m_IsGUIHanging = false;

        /// <summary>
        /// Shared context created in the constructor; it carries settings, the invoices processor
        /// and the submitAction queue that every handler uses to get back onto the UI thread.
        /// </summary>
        private ServiceContext m_Context;

        /// <summary>
        /// Watchdog timer created in startup(); it fires every 10 seconds on a thread-pool thread
        /// and checks m_IsGUIHanging.
        /// </summary>
        private System.Timers.Timer m_RestartTimer;

        private EventNotifier m_Notifier;

        private UserImagesProvider m_UserImagesProvider;

        private NotificationsListener m_NotificationsListener;

        private SoftwareUpdatesListener m_SoftwareUpdatesListener;

        private PrintedDataUploadProcessor m_PrintedDataUploadProcessor;

        private DroppedFilesProcessor m_DroppedFilesProcessor;

        private HotFolderProcessor m_HotFolderProcessor;

        private OldFoldersRemovingProcessor m_OldFoldersRemovingProcessor;

        private NotificationsProcessor m_NotificationsProcessor;

        private ServicesNotificationProcessor m_ServicesNotificationProcessor;

        /// <summary>
        /// One invoices listener per supported service type, filled in initialize() for five types;
        /// resetServiceIntegration looks listeners up here by type, and startup() starts all of
        /// them.
        /// </summary>
        private Dictionary<ServiceType, InvoicesListener> m_InvoicesListeners = new Dictionary<ServiceType, InvoicesListener>();

        /// <summary>
        /// Holds the remoting channel only while it is registered; it is null before
        /// registerRemoteProcessors succeeds, after a failed registration and after unregistration,
        /// and unregisterRemoteProcessors does nothing while it is null.
        /// </summary>
        private IpcServerChannel m_IpcChannel;

        /// <summary>
        /// Each of the following form fields holds at most one open instance; a FormClosed handler
        /// resets it to null, so a non-null value means the window is currently open and is
        /// reactivated instead of being created again.
        /// </summary>
        private PrintedDataProgressUploadForm m_PrintedDataProgressUploadForm;

        private PdfProgressUploadForm m_PdfProgressUploadForm;

        private DropTargetForm m_DropTargetForm;

        private AboutForm m_AboutForm;

        private SoftwareUpdatesForm m_UpdatesForm;

        private InvoicesListForm m_InvoicesListForm;

        private PrintInvoiceForm m_PrintInvoiceForm;

        private ScreenShotForm m_ScreenShotForm;

        /// <summary>
        /// active settings form
        /// </summary>
        private SettingsForm m_SettingsForm;

        /// <summary>
        /// Lock for method onPdfUploadProgress(). It launches and quits PDF progress form.
        /// </summary>
        private readonly object pdfUploadProgressLock = new object();

        /// <summary>
        /// Is there real PDF uploads right now?
        /// </summary>
        private bool m_PdfFilesUploadInProgress = false;

        /// <summary>
        /// Assigned partway through the constructor, after the exception handlers are hooked; the
        /// handlers read this field when they run, not when they are registered.
        /// </summary>
        private log4net.ILog m_Logger;

        #endregion variables

        #region windows

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Created by InitializeComponent inside the components container, so disposing components
        /// also disposes the tray icon.
        /// </summary>
        private NotifyIcon m_NotifyIcon;

        #endregion windows

        /// <summary>
        /// showNotificationsOnStart is passed straight into the ServiceContext. Any exception is
        /// caught here, so a failed construction still returns a form, and the failure is only
        /// logged or shown in a message box.
        /// </summary>
        public ServiceForm(bool showNotificationsOnStart)
        {
            try
            {
                // The context comes first because Logger.Init and every later step depend on it.
                m_Context = new ServiceContext(this, showNotificationsOnStart);
                Commons.Logger.Init(m_Context);

                // Exceptions on the UI thread are routed here and logged, because the unhandled
                // exception mode below is set to CatchException.
                Application.ThreadException += (object o, ThreadExceptionEventArgs ev) =>
                {
                    m_Logger.Error("Thread exception", ev.Exception);
                };

                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                // Logs exceptions from any thread that escape all handlers; the lambda reads
                // m_Logger at run time, so it works once the logger below is assigned.
                AppDomain.CurrentDomain.UnhandledException += (object o, UnhandledExceptionEventArgs ev) =>
                {
                    m_Logger.Error("Unhandled exception " + ev.ExceptionObject);
                };

                m_Logger = LogManager.GetLogger(typeof(ServiceForm));

                m_Logger.Info("Ctor begin " + showNotificationsOnStart + " System: " + Environment.OSVersion.Version.Major);

                // Creates the tray icon and form properties; it must run before initialize(),
                // which attaches the context menu to m_NotifyIcon.
                InitializeComponent();

                // The same Windows Forms context is handed to ServiceContext and set as the
                // current thread's context, so work posted through either lands on this UI thread.
                var ctxt = new WindowsFormsSynchronizationContext();
                m_Context.SetSynchronizationContext(ctxt);
                SynchronizationContext.SetSynchronizationContext(ctxt);

                // Read-only lookup of the machine-wide browser emulation value for this
                // executable; it is used only for logging and may be absent.
                var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", false);
                if (rk != null)
                {
                    var cfgIeVersion = Convert.ToString(rk.GetValue("FenraNex.exe"));
                    rk.Close();
                    m_Logger.Info("Configured IE version: " + cfgIeVersion);
                }
                // A temporary WebBrowser is created only to log the installed browser's major
                // version, and it is disposed immediately.
                using (WebBrowser browser = new WebBrowser())
                {
                    m_Logger.Info("System IE version: " + browser.Version.Major);
                }
                // The per-user browser emulation key is opened for writing; if it does not exist,
                // nothing is written and only a warning is logged.
                rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (rk != null)
                {
                    // The DWORD written depends only on the OS major version: 10 or higher gets
                    // 12001, and anything lower gets 11000.
                    if (Environment.OSVersion.Version.Major >= 10)
                    {
                        m_Logger.Info("Set required IE version: 12001");
                        rk.SetValue("FenraNex.exe", 12001, RegistryValueKind.DWord);
                    }
                    else
                    {
                        m_Logger.Info("Set required IE version: 11000");
                        rk.SetValue("FenraNex.exe", 11000, RegistryValueKind.DWord);
                    }
                    rk.Close();
                }
                else
                {
                    m_Logger.Warn("Can't set IE version");
                }

                // initialize() creates the processors and subscribes to their events; startup() is
                // queued rather than called, so it runs later on the message loop, after the
                // handle exists.
                initialize();
                m_Context.updateHandle();
                m_Context.submitAction(() =>
                {
                    startup();
                });
            }
            catch (Exception ex)
            {
                // If the failure happened before m_Logger was assigned, a message box is the only
                // report left.
                if (m_Logger != null)
                {
                    m_Logger.Error("Ctor failed", ex);
                }
                else
                {
                    MessageBox.Show("ServiceForm creation failed: " + ex.Message + " - " + ex.StackTrace);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    // Reading Handle forces the window handle to be created if it was not already,
                    // so IsHandleCreated is logged as true and posted actions have a window to run
                    // on.
                    var h = Handle;
                    m_Logger.Info("Ctor end " + IsHandleCreated);
                }
            }
        }

        /// <summary>
        /// Start all processors which use window handle for thread synchronization
        /// </summary>
        private void startup()
        {
            try
            {
                m_Logger.Info("Startup");
                m_DroppedFilesProcessor.StartUp();
                m_UserImagesProvider.StartListening();
                m_SoftwareUpdatesListener.StartListening();
                m_NotificationsListener.StartListening();
                m_OldFoldersRemovingProcessor.StartUp();
                // The hot folder is started only if the stored setting enables it; ResetHotFolders
                // and the menu toggle can start it later.
                if (m_Context.GetHotFolderEnabled())
                {
                    m_HotFolderProcessor.Start();
                }

                // The invoices processor must start before its listeners, and both upload
                // processors must exist before registerRemoteProcessors publishes them, so these
                // four steps stay in this order on the background task.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        m_Context.GetInvoicesProcessor().StartUp();
                        foreach (var invoicesListener in m_InvoicesListeners)
                        {
                            invoicesListener.Value.StartListening();
                        }
                        m_PrintedDataUploadProcessor.StartUp();
                        registerRemoteProcessors();
                    }
                    catch (Exception ex)
                    {
                        // Failures on the background task are logged here and never reach the UI
                        // thread; a throw part-way leaves the later steps, such as remoting
                        // registration, undone.
                        m_Logger.Error("OnHandleCreated failed", ex);
                    }
                }, TaskCreationOptions.LongRunning);

                // AutoReset is true, so onRestartTimerElapsed repeats every 10000 ms until the
                // form is torn down.
                m_RestartTimer = new System.Timers.Timer();
                m_RestartTimer.AutoReset = true;
                m_RestartTimer.Elapsed += new ElapsedEventHandler(onRestartTimerElapsed);
                m_RestartTimer.Interval = 10000;
                m_RestartTimer.Start();
            }
            catch (Exception ex)
            {
                m_Logger.Error("startup() failed", ex);
            }
        }

        /// <summary>
        /// Initialize GUI
        /// </summary>
        private void initialize()
        {
            try
            {
                m_Context.updateHandle();
                // Only the "v4" subkey is examined; its Full\Release DWORD is compared with
                // 394200, and a smaller value brings up the error naming version 4.6.1.
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                {
                    foreach (var subKey in baseKey.GetSubKeyNames())
                    {
                        if (subKey == "v4")
                        {
                            using (var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + subKey + @"\Full"))
                            {
                                var version = (int)rk.GetValue("Release");
                                if (version < 394200)
                                {
                                    m_Logger.Error("No required .Net framework version (4.6.1) found: " + version);
                                    // After the message box, the application folder opens in
                                    // Explorer and Close is queued, so the rest of initialize
                                    // still runs before the form closes.
                                    MessageBox.Show("No required .Net framework version (4.6.1) found!\rTo install the required .Net framework version please go to the folder\r'"
                                        + m_Context.GetAppFolder() + "'\rand run 'NDP461-KB3102438-Web.exe'.",
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Process.Start(m_Context.GetAppFolder());
                                    m_Context.submitAction(() =>
                                    {
                                        Close();
                                    });
                                }
                            }
                        }
                    }
                }

                // Session lock and unlock events are forwarded to the context from
                // onSessionSwitch.
                Microsoft.Win32.SystemEvents.SessionSwitch += onSessionSwitch;

                // Allows up to 100 concurrent HTTP connections per endpoint, and sends request
                // bodies without waiting for a 100-Continue reply.
                System.Net.ServicePointManager.DefaultConnectionLimit = 100;
                System.Net.ServicePointManager.Expect100Continue = false;

                m_Context.NotificationClick += onNotificationClicked;
                m_Context.RefreshNotifications += onRefreshNotifications;
                m_Context.ShowMenu += onShowContextMenu;
                m_Context.DismissAllNotifications += onDismissAllNotifications;
                m_Context.HideNotifications += onHideNotifications;
                m_Context.Idle += onIdle;

                // The notifier needs the tray icon and this form; NotificationsProcessor and
                // ServicesNotificationProcessor both show their notifications through it.
                m_Notifier = new EventNotifier(m_Context, this, m_NotifyIcon);
                m_Notifier.IconClicked += onNotifierIconClicked;
                m_NotificationsProcessor = new NotificationsProcessor(m_Context, m_Notifier);

                // This menu starts empty; onContextMenuPopup clears and refills it each time it
                // opens, so the items always reflect the current state.
                var menu = new ContextMenuStrip();
                menu.Opening += onContextMenuPopup;
                m_NotifyIcon.ContextMenuStrip = menu;

                m_UserImagesProvider = new UserImagesProvider(m_Context);
                // Registered on the context so other components can reach the same provider.
                m_Context.SetUserImagesProvider(m_UserImagesProvider);

                m_SoftwareUpdatesListener = new SoftwareUpdatesListener(m_Context);
                m_SoftwareUpdatesListener.SoftwareUpdatesAvailable += onSoftwareUpdatesAvailable;

                m_NotificationsListener = new NotificationsListener(m_Context);
                m_NotificationsListener.NewNotifications += onNewNotifications;

                m_PrintedDataUploadProcessor = new PrintedDataUploadProcessor(m_Context);

                m_DroppedFilesProcessor = new DroppedFilesProcessor(m_Context);
                // PDF progress drives the automatic opening and closing of the PDF upload window
                // in onPdfUploadProgress.
                m_DroppedFilesProcessor.PdfUploadProcessor.Progress += onPdfUploadProgress;

                m_OldFoldersRemovingProcessor = new OldFoldersRemovingProcessor(m_Context);

                // The hot folder processor reuses the dropped-files processor, so it must be
                // created after m_DroppedFilesProcessor.
                m_HotFolderProcessor = new HotFolderProcessor(m_DroppedFilesProcessor);

                // The invoices processor belongs to the context, not this form; its availability,
                // authorization and invoice events are turned into UI-thread notification updates
                // by the handlers below.
                var invoicesProcessor = m_Context.GetInvoicesProcessor();
                invoicesProcessor.Unavailable += onServiceUnavailable;
                invoicesProcessor.Available += onServiceAvailable;
                invoicesProcessor.Unauthorized += onServiceUnauthorized;
                invoicesProcessor.Authorized += onServiceAuthorized;
                invoicesProcessor.InvoicesListChanged += onNewServiceNotifications;
                invoicesProcessor.InvoicesProcessed += onInvoiceProcessed;
                invoicesProcessor.Disconnected += onServiceDisconnected;
                invoicesProcessor.InvoiceBackgroundProcessingNotification += onInvoiceBackgroundProcessingNotification;

                // These three requests let the invoices processor open the invoices list, the
                // print window or a service settings tab in this form.
                invoicesProcessor.WantViewInvoices += (object o, EventArgs ev) =>
                {
                    viewInvoicesList();
                };

                invoicesProcessor.WantPrintInvoice += (object o, InvoicesProcessor.PrintInvoiceEventArgs ev) =>
                {
                    printInvoice(ev.Invoice);
                };

                invoicesProcessor.WantEditSettings += (object o, InvoicesProcessor.ServiceEventArgs ev) =>
                {
                    editServiceSettings(ev.Source);
                };
                m_ServicesNotificationProcessor = new ServicesNotificationProcessor(m_Context, m_Notifier);

                // The third argument differs per service type (false for both QuickBooks types and
                // ShipStation, true for Shopify and FreshBooks); its effect lies inside
                // InvoicesListener.
                m_InvoicesListeners.Add(ServiceType.QuickBooksOnline,
                    new InvoicesListener(m_Context, ServiceType.QuickBooksOnline, false));
                m_InvoicesListeners.Add(ServiceType.QuickBooksDesktop,
                    new InvoicesListener(m_Context, ServiceType.QuickBooksDesktop, false));
                m_InvoicesListeners.Add(ServiceType.Shopify,
                    new InvoicesListener(m_Context, ServiceType.Shopify, true));
                m_InvoicesListeners.Add(ServiceType.FreshBooks,
                    new InvoicesListener(m_Context, ServiceType.FreshBooks, true));
                m_InvoicesListeners.Add(ServiceType.ShipStation,
                    new InvoicesListener(m_Context, ServiceType.ShipStation, false));
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("OnHandleCreated failed", ex);
                }
            }
            finally
            {
                // Runs whether initialize succeeded or failed; it logs at error level even on
                // success.
                m_Logger.Error("OnHandleCreated end");
            }
        }

        /// <summary>
        /// Replace the service with a new one
        /// </summary>
        private void resetService()
        {
            try
            {
                if (m_Context.IsIdle())
                {
                    m_Logger.Info("Restarting");
                    using (var process = new Process())
                    {
                        // The resetter is started with UseShellExecute off, so the path must name
                        // the executable itself.
                        process.StartInfo.FileName = m_Context.GetAppFolder() + @"\ServiceResetter.exe";
                        process.StartInfo.Arguments = Process.GetCurrentProcess().Id.ToString();
                        process.StartInfo.UseShellExecute = false;
                        process.Start();
                    }
                    // Close is queued instead of called, so it runs on the UI thread even when
                    // resetService is entered from another thread.
                    m_Context.submitAction(() =>
                    {
                        Close();
                    });
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("resetService() failed", ex);
            }
        }

        /// <summary>
        /// Checks the GUI thread state. The service must be restarted in situations when there is no GUI response.
        /// </summary>
        private void onRestartTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_IsGUIHanging)
            {
                m_Logger.Warn("!!! GUI THREAD HANGS !!!");
            }
            m_IsGUIHanging = true;
            m_Context.submitAction(() =>
            {
                m_IsGUIHanging = false;
            });
        }

        /// <summary>
        /// An event for case when the service is idle and we can restart immediately
        /// </summary>
        private void onIdle(object sender, EventArgs e)
        {
            // resetService runs only when a restart has been scheduled; otherwise the idle event
            // is ignored.
            if (m_RestartScheduled)
            {
                resetService();
            }
        }

        /// <summary>
        /// Safe to call from other threads: it queues a UI-thread action that closes every
        /// ServiceNotification whose Source equals serviceType. Without a window handle the call is
        /// logged and dropped, because the queued action would have nowhere to run.
        /// </summary>
        public void AsyncClearInvoicesServiceNotifications(ServiceType serviceType)
        {
            try
            {
                if (!IsHandleCreated)
                {
                    m_Logger.Error("AsyncClearInvoicesServiceNotifications() failed (no handle)");
                    return;
                }
                m_Context.submitAction(() =>
                {
                    m_Notifier.CloseNotifications(
                        n => n is ServiceNotification && (n as ServiceNotification).Source == serviceType);
                });
            }
            catch (Exception ex)
            {
                m_Logger.Error("AsyncClearInvoicesServiceNotifications() failed", ex);
            }
        }

        /// <summary>
        /// Public entry point for the settings UI; unlike the menu path, it passes a callback, so a
        /// successful connect does not open the settings tab again.
        /// </summary>
        public void ResetServiceIntegration(ServiceType serviceType, InvoicesProcessor.CheckServiceConnectedCallback callback)
        {
            try
            {
                resetServiceIntegration(serviceType, callback);
            }
            catch (Exception ex)
            {
                m_Logger.Error("ResetServiceIntegration() failed", ex);
            }
        }

        /// <summary>
        /// Brings the hot folder processor in line with the stored setting: if the setting is
        /// enabled but the processor is stopped, it starts; if the setting is disabled but the
        /// processor is running, it stops; when they already match, nothing happens.
        /// </summary>
        public void ResetHotFolders()
        {
            try
            {
                if (m_Context.GetHotFolderEnabled() != m_HotFolderProcessor.IsStarted())
                {
                    if (m_HotFolderProcessor.IsStarted())
                    {
                        m_HotFolderProcessor.Stop();
                    }
                    else
                    {
                        m_HotFolderProcessor.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("ResetHotFolders() failed", ex);
            }
        }

        #region events
        /// <summary>
        /// SystemEvents raises this on its own thread, so all work is queued onto the UI thread;
        /// reasons other than lock and unlock are logged and ignored.
        /// </summary>
        private void onSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            m_Context.submitAction(() =>
            {
                try
                {
                    m_Logger.Info("onSessionSwitch " + e.Reason);
                    switch (e.Reason)
                    {
                        case SessionSwitchReason.SessionLock:
                            m_Logger.Info("Session lock");
                            m_Context.EmitSessionLocked();
                            break;
                        case SessionSwitchReason.SessionUnlock:
                            m_Logger.Info("Session unlock");
                            m_Context.EmitSessionUnlocked();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("onSessionSwitch failed", ex);
                }
            });
        }

        private void onServiceDisconnected(object sender, EventArgs e)
        {
            m_Logger.Info("onServiceDisconnected");
            m_Context.submitAction(() =>
            {
                m_ServicesNotificationProcessor.HideAllNotifications();
            });
        }

        /// <summary>
        /// A null Invoice gives a null source, so the message is not tied to any service.
        /// </summary>
        private void onInvoiceBackgroundProcessingNotification(object sender, InvoicesProcessor.InvoiceProcessingNotificationEventArgs e)
        {
            m_Context.submitAction(() =>
            {
                m_ServicesNotificationProcessor.NotifyBackgroundProcessingNotification(
                    e.Invoice != null ? e.Invoice.Source : null, e.Message);
            });
        }

        /// <summary>
        /// Events that do not carry InvoicesProcessedEventArgs are ignored; otherwise notifications
        /// for exactly those invoices are hidden on the UI thread.
        /// </summary>
        private void onInvoiceProcessed(object sender, EventArgs e)
        {
            var evarg = e as InvoicesProcessor.InvoicesProcessedEventArgs;
            if (evarg != null)
            {
                m_Context.submitAction(() =>
                {
                    m_ServicesNotificationProcessor.HideNotificationsForInvoices(evarg.Invoices);
                });
            }
        }

        private void onHideNotifications(object sender, EventArgs e)
        {
            m_Notifier.HideNotifications();
        }

        /// <summary>
        /// Escape hides the notifications but is still passed to the base handler, so normal key
        /// processing goes on.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                m_Logger.Info("Esc pressed");
                m_Notifier.HideNotifications();
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Dispose main form
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (m_Logger != null)
            {
                m_Logger.Info("Form closed");
            }
            base.OnClosed(e);
            try
            {
                if (m_HotFolderProcessor != null)
                {
                    m_HotFolderProcessor.Stop();
                }
                if (m_DroppedFilesProcessor != null)
                {
                    m_DroppedFilesProcessor.ShutDown();
                }
                // No null check here; GetInvoicesProcessor is also called unguarded in initialize
                // and startup.
                m_Context.GetInvoicesProcessor().ShutDown();
                if (m_PrintedDataUploadProcessor != null)
                {
                    m_PrintedDataUploadProcessor.ShutDown();
                }
                if (m_NotificationsListener != null)
                {
                    m_NotificationsListener.StopListening();
                }
                if (m_UserImagesProvider != null)
                {
                    m_UserImagesProvider.StopListening();
                }
                // Remote objects are disconnected after their processors are shut down;
                // unregisterRemoteProcessors skips the work when no channel was registered.
                unregisterRemoteProcessors();
            }
            catch (Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Remote service unregistraion failed", ex);
                }
            }
            finally
            {
                // The logger is destroyed last, after every shutdown step that may still log.
                m_PrintedDataUploadProcessor = null;
                m_DroppedFilesProcessor = null;
                Commons.Logger.Destroy();
            }
        }

        /// <summary>
        /// Register remoting services on a per-user IPC channel
        /// </summary>
        private void registerRemoteProcessors()
        {
            m_Logger.Info("registerRemoteProcessors() begin");
            try
            {
                string portName = "zenvorio_" + m_Context.GetSystemUserName().Replace('\\', '_') + ":9092";
                IDictionary props = new Hashtable();
                props["portName"] = portName;
                // exclusiveAddressUse false allows the named pipe to be shared, and Low type
                // filtering limits which types the binary formatter will deserialize.
                props["exclusiveAddressUse"] = false;
                props["typeFilterLevel"] = TypeFilterLevel.Low;
                // The authorized group is the account name that the World well-known SID
                // translates to on this machine, so the name matches the OS language.
                NTAccount ntAccount = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount;
                props["authorizedGroup"] = ntAccount.Value;
                BinaryServerFormatterSinkProvider binaryProvider = new BinaryServerFormatterSinkProvider();
                binaryProvider.TypeFilterLevel = TypeFilterLevel.Low;
                m_IpcChannel = new IpcServerChannel(props, binaryProvider);
                // The channel must be registered before the Marshal calls, which expose each
                // object under a fixed URI with its Commons interface type.
                ChannelServices.RegisterChannel(m_IpcChannel, false);
                RemotingServices.Marshal(m_PrintedDataUploadProcessor, "DataUploader", typeof(Commons.IDataUploader));
                RemotingServices.Marshal(m_DroppedFilesProcessor.PdfUploadProcessor, "PdfUploader", typeof(Commons.IPdfUploader));
                RemotingServices.Marshal(m_Context.GetInvoicesProcessor(), "InvoicesProcessor", typeof(Commons.IInvoicesProcessor));
            }
            catch (Exception ex)
            {
                m_Logger.Error("Remote service registraion failed", ex);
                if (m_IpcChannel != null)
                {
                    if (ChannelServices.RegisteredChannels.Contains(m_IpcChannel))
                    {
                        ChannelServices.UnregisterChannel(m_IpcChannel);
                    }
                    m_IpcChannel = null;
                }
            }
            finally
            {
                m_Logger.Info("registerRemoteProcessors() end");
            }
        }

        /// <summary>
        /// The three objects are disconnected before the channel is unregistered; the field is
        /// cleared in finally, so a second call is a no-op even after a failure.
        /// </summary>
        private void unregisterRemoteProcessors()
        {
            if (m_IpcChannel != null)
            {
                try
                {
                    RemotingServices.Disconnect(m_PrintedDataUploadProcessor);
                    RemotingServices.Disconnect(m_DroppedFilesProcessor.PdfUploadProcessor);
                    RemotingServices.Disconnect(m_Context.GetInvoicesProcessor());
                    ChannelServices.UnregisterChannel(m_IpcChannel);
                }
                catch (Exception ex)
                {
                    m_Logger.Error("Remote service unregistraion failed", ex);
                }
                finally
                {
                    m_IpcChannel = null;
                }
            }
        }

        /// <summary>
        /// move the form into the system tray when minimized
        /// </summary>
        private void onFormResize(object sender, EventArgs e)
        {
            try
            {
                if (FormWindowState.Minimized == this.WindowState)
                {
                    m_NotifyIcon.Visible = true;
                    this.Hide();
                }
                else if (FormWindowState.Normal == this.WindowState)
                {
                    m_NotifyIcon.Visible = false;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("onFormResize failed", ex);
            }
        }

        /// <summary>
        /// Any attempt to show this form is reversed at once, so the window stays invisible for its
        /// whole life.
        /// </summary>
        private void onFormVisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// On pdf upload progress trigger.
        /// Method only one time in lock-context shows PDF uploads exactly when the first Progress() is triggered.
        /// Methods hides PDF uploads exactly when the last Progress() is triggered.
        /// </summary>
        private void onPdfUploadProgress(object sender, TaskProcessor.TaskProgressEventArgs e)
        {
            try
            {
                lock (pdfUploadProgressLock)
                {
                    // if PDF files uploading is in progress
                    if (m_PdfFilesUploadInProgress)
                    {
                        // and when it is completed

                        if ((e.Completed() || e.State == TaskProcessor.TaskState.Cancelled)
                            // and PDF processor in assured that uploads are completed
                            && m_DroppedFilesProcessor.PdfUploadProcessor.AllDone())
                        {
                            // Form work is queued to the UI thread; the flag itself changes inside
                            // the lock, so a new upload that starts right after this can open the
                            // window again.
                            m_Context.submitAction(() =>
                            {
                                closePdfFilesUploads();
                            });
                            m_PdfFilesUploadInProgress = false;
                        }
                    }
                    else
                    {
                        m_PdfFilesUploadInProgress = true;
                        m_Context.submitAction(() =>
                        {
                            viewPdfFilesUploads();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("onPdfUploadProgress failed", ex);
            }
        }

        /// <summary>
        /// Builds one service submenu whose item tags have the form "&lt;id&gt;|Reset" and
        /// "&lt;id&gt;|Settings". The out value is true only when the integration is valid and no
        /// connection attempt is running. Example: valid and in progress gives "Disconnect"
        /// disabled, Settings disabled, and enabled false; not valid and idle gives "Connect"
        /// enabled and Settings disabled.
        /// </summary>
        private ToolStripMenuItem createServiceSubmenu(ServiceType type, out bool enabled)
        {
            var invoicesProcessor = m_Context.GetInvoicesProcessor();
            var serviceMenu = new ToolStripMenuItem(type.Name);
            enabled = m_Context.GetServiceIntegrationValid(type);
            var inProgress = invoicesProcessor.GetConnectionIsInProgress(type);
            var item = new ToolStripMenuItem(enabled ? "Disconnect" : "Connect", null, onMenuItemClick);
            item.Tag = type.Id + "|Reset";
            item.Enabled = !inProgress;
            serviceMenu.DropDownItems.Add(item);
            if (inProgress)
            {
                enabled = false;
            }
            item = new ToolStripMenuItem("Connection Settings", null, onMenuItemClick);
            item.Tag = type.Id + "|Settings";
            item.Enabled = enabled;
            serviceMenu.DropDownItems.Add(item);
            return serviceMenu;
        }

        /// <summary>
        /// Rebuilds the whole menu on every opening, so labels such as the hot folder toggle and
        /// the enabled state of each service always reflect current state. Each item's Tag string
        /// is the key that onMenuItemClick switches on.
        /// </summary>
        private void onContextMenuPopup(object sender, CancelEventArgs e)
        {
            m_Logger.Info("onContextMenuPopup() begin sender=" + sender);

            try
            {
                var menu = (ContextMenuStrip)sender;
                menu.Items.Clear();
                ToolStripMenuItem item = null;
                item = new ToolStripMenuItem("View data uploads", null, onMenuItemClick);
                item.Tag = "Uploads";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("Open DragDrop", null, onMenuItemClick);
                item.Tag = "DragDrop";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("Select file for processing", null, onMenuItemClick);
                item.Tag = "selectFileForProcessing";
                menu.Items.Add(item);

                // The paste item appears only while copied files are available, and
                // onMenuItemClick checks this again before processing.
                if (m_DroppedFilesProcessor.ThereAreCopiedFilesForProcessing())
                {
                    item = new ToolStripMenuItem("Paste file for processing", null, onMenuItemClick);
                    item.Tag = "pasteFileForProcessing";
                    menu.Items.Add(item);
                }

                item = new ToolStripMenuItem("Process screenshot", null, onMenuItemClick);
                item.Tag = "processScreenshot";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("View PDF processing", null, onMenuItemClick);
                item.Tag = "pdfProcessing";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("Check For Updates", null, onMenuItemClick);
                item.Tag = "Updates";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("Print Options", null, onMenuItemClick);
                item.Tag = "PrintOptions";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("Settings", null, onMenuItemClick);
                item.Tag = "Settings";
                menu.Items.Add(item);

                menu.Items.Add("-");

                item = new ToolStripMenuItem(m_HotFolderProcessor.IsStarted() ? "Disable Hot Folder" : "Enable Hot Folder", null, onMenuItemClick);
                item.Tag = "ResetHotFolder";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("Hot Folder Settings", null, onMenuItemClick);
                item.Tag = "HotFolderSettings";
                menu.Items.Add(item);

                item = new ToolStripMenuItem("Open Hot Folder", null, onMenuItemClick);
                item.Tag = "OpenHotFolder";
                menu.Items.Add(item);

                menu.Items.Add("-");

                var quickBooksOnlineEnabled = false;
                var quickBooksDesktopEnabled = false;
                var shopifyEnabled = false;
                var freshBooksEnabled = false;
                var shipStationEnabled = false;
                menu.Items.Add(createServiceSubmenu(ServiceType.QuickBooksOnline, out quickBooksOnlineEnabled));
                menu.Items.Add(createServiceSubmenu(ServiceType.QuickBooksDesktop, out quickBooksDesktopEnabled));
                menu.Items.Add(createServiceSubmenu(ServiceType.Shopify, out shopifyEnabled));
                menu.Items.Add(createServiceSubmenu(ServiceType.FreshBooks, out freshBooksEnabled));
                menu.Items.Add(createServiceSubmenu(ServiceType.ShipStation, out shipStationEnabled));

                // View Invoices is enabled when at least one service submenu reported enabled; the
                // non-short-circuit | is harmless here because the values are already computed.
                item = new ToolStripMenuItem("View Invoices", null, onMenuItemClick);
                item.Tag = "ViewInvoices";
                item.Enabled = quickBooksOnlineEnabled | quickBooksDesktopEnabled | shopifyEnabled | freshBooksEnabled
                    | shipStationEnabled;
                menu.Items.Add(item);

                menu.Items.Add("-");

                item = new ToolStripMenuItem("About", null, onMenuItemClick);
                item.Tag = "About";
                menu.Items.Add(item);

                menu.Items.Add("-");
                item = new ToolStripMenuItem("Exit", null, onMenuItemClick);
                item.Tag = "Exit";
                menu.Items.Add(item);
                // Cancel is set to false so the menu opens even though its Items were empty when
                // Opening began.
                e.Cancel = false;
                menu.PerformLayout();
            }
            catch (Exception ex)
            {
                m_Logger.Error("onContextMenuPopup failed", ex);
            }
            finally
            {
                m_Logger.Info("onContextMenuPopup() end");
            }
        }

        private void onNotifierIconClicked(object sender, EventArgs e)
        {
            m_Logger.Info("onNotifierIconClicked begin");

            try
            {
                m_Notifier.ProcessIconClicked();
            }
            catch (Exception ex)
            {
                m_Logger.Error("onNotifierIconClicked failed", ex);
            }
            finally
            {
                m_Logger.Info("onNotifierIconClicked end");
            }
        }

        /// <summary>
        /// Dispatches on the clicked item's Tag string as set in onContextMenuPopup; tags not
        /// listed fall through to default, where "&lt;id&gt;|&lt;action&gt;" tags are split to
        /// reach a service. Exceptions from any action are caught and logged, so a failing action
        /// never reaches the menu.
        /// </summary>
        private void onMenuItemClick(object sender, EventArgs e)
        {
            m_Logger.Info("onMenuItemClick() begin");
            try
            {
                var menuItem = (ToolStripMenuItem)sender;
                m_Logger.Info("onMenuItemClick() clicked " + (string)menuItem.Tag);
                switch ((string)menuItem.Tag)
                {
                    case "selectFileForProcessing":
                        m_DroppedFilesProcessor.SelectAndProcessFiles();
                        break;

                    case "pasteFileForProcessing":
                        if (!m_DroppedFilesProcessor.ThereAreCopiedFilesForProcessing())
                        {
                            break;
                        }
                        m_DroppedFilesProcessor.ProcessClipboard();
                        break;

                    case "pdfProcessing":
                        viewPdfFilesUploads();
                        break;

                    case "Settings":
                        showSettingsForm();
                        break;

                    case "PrintOptions":
                        editPrintOptions();
                        break;

                    case "DragDrop":
                        openDragDropTarget();
                        break;

                    // No item built in onContextMenuPopup uses the "StartUploads" tag.
                    case "StartUploads":
                        m_PrintedDataUploadProcessor.StartUp();
                        break;

                    case "Uploads":
                        viewPrintedDataUploads();
                        break;

                    case "Updates":
                        m_SoftwareUpdatesListener.CheckForUpdates();
                        break;

                    // The stored setting is changed before the processor, so ResetHotFolders and a
                    // restart see the same state the user chose.
                    case "ResetHotFolder":
                        if (m_HotFolderProcessor.IsStarted())
                        {
                            m_Context.SetHotFolderEnabled(false);
                            m_HotFolderProcessor.Stop();
                        }
                        else
                        {
                            m_Context.SetHotFolderEnabled(true);
                            m_HotFolderProcessor.Start();
                        }
                        break;

                    case "HotFolderSettings":
                        editHotFolderSettings();
                        break;

                    case "OpenHotFolder":
                        m_HotFolderProcessor.OpenHotFolder();
                        break;

                    case "ViewInvoices":
                        viewInvoicesList();
                        break;

                    case "About":
                        showAbout();
                        break;

                    case "processScreenshot":
                        processScreenshot();
                        break;
                    // Exit asks for confirmation; Close then triggers the OnClosed shutdown.
                    case "Exit":
                        if (System.Windows.Forms.MessageBox.Show("Are you sure you want to exit Zenvorio CloudPrinter?", "ZenvoRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            Close();
                        }
                        break;
                    default:
                        if ((menuItem.Tag as string).Contains("|"))
                        {
                            // Split on '|': parts[0] is the service id passed to
                            // ServiceType.FromId and parts[1] is the action. Example:
                            // "<id>|Settings" opens that service's settings tab. Reset and Restart
                            // both toggle the integration with no callback.
                            var parts = (menuItem.Tag as string).Split(new[] { '|' });
                            var serviceType = ServiceType.FromId(parts[0]);

                            switch (parts[1])
                            {
                                case "Reset":
                                    resetServiceIntegration(serviceType);
                                    break;
                                case "Restart":
                                    resetServiceIntegration(serviceType);
                                    break;
                                case "Settings":
                                    editServiceSettings(serviceType);
                                    break;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("onMenuItemClick failed", ex);
            }
            finally
            {
                m_Logger.Info("onMenuItemClick() end");
            }
        }

        /// <summary>
        /// Only notifications of type Notification are handled; removing them and fetching new ones
        /// may block on the network, so it runs on a long-running task.
        /// </summary>
        private void onNotificationClicked(object sender, NotificationEventArgs e)
        {
            try
            {
                if (e.Notification is Notification)
                {
                    Task.Factory.StartNew(() =>
                    {
                        m_NotificationsListener.RemoveNotification(e.Notification as Notification);
                        m_NotificationsListener.CheckForNotifications();
                    }, TaskCreationOptions.LongRunning);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("onNotificationClicked failed", ex);
            }
        }

        /// <summary>
        /// Builds a fresh menu that onContextMenuPopup fills as it opens, and shows it at (30, 20)
        /// within the sender control, dropping to the left.
        /// </summary>
        private void onShowContextMenu(object sender, EventArgs e)
        {
            m_Logger.Info("onShowContextMenu() begin");
            try
            {
                var menu = new ContextMenuStrip();
                menu.Opening += onContextMenuPopup;
                menu.Show(sender as Control, new Point(30, 20), ToolStripDropDownDirection.Left);
            }
            catch (Exception ex)
            {
                m_Logger.Error("onShowContextMenu failed", ex);
            }
            finally
            {
                m_Logger.Info("onShowContextMenu() end");
            }
        }

        /// <summary>
        /// Callback for DismissAllNotifications event
        /// </summary>
        private void onDismissAllNotifications(object sender, EventArgs e)
        {
            try
            {
                // The cast expects ServiceContext.NotificationEventArgs; a different EventArgs
                // type makes it null and the dereference throws into the catch below.
                var notification = (e as ServiceContext.NotificationEventArgs).Notification;
                if (notification is Notification)
                {
                    Task.Factory.StartNew(() =>
                    {
                        m_NotificationsListener.RemoveAllNotifications(notification as Notification);
                        m_NotificationsListener.CheckForNotifications();
                    }, TaskCreationOptions.LongRunning);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("m_Context_NotificationClick failed", ex);
            }
        }

        /// <summary>
        /// Polls general notifications and then every service for invoices on a long-running task,
        /// keeping network work off the UI thread.
        /// </summary>
        private void onRefreshNotifications(object sender, EventArgs e)
        {
            m_Logger.Info("onRefreshNotifications()");
            Task.Factory.StartNew(() =>
            {
                m_NotificationsListener.CheckForNotifications();
                m_Context.GetInvoicesProcessor().CheckAllServicesForInvoices(true);
            }, TaskCreationOptions.LongRunning);
        }

        #endregion events

        #region implementation

        /// <summary>
        /// Reuses the single settings form and switches it to the hot folder tab; the null check
        /// covers a failure inside showSettingsForm.
        /// </summary>
        private void editHotFolderSettings()
        {
            showSettingsForm();
            if (m_SettingsForm != null)
            {
                m_SettingsForm.OpenHotFolderTab();
            }
        }

        /// <summary>
        /// Toggles a service integration. If it is enabled and has an access key, it is disabled,
        /// disconnected and its listener stopped, and the callback gets true. Otherwise the service
        /// processor is ensured, the key cleared and an asynchronous key check started; on success
        /// the integration is enabled and its listener started, and on failure the processor is
        /// disabled and an error shown. With a callback, the result goes to it; without one (menu
        /// path) a successful connect opens the settings tab.
        /// </summary>
        private void resetServiceIntegration(ServiceType serviceType,
            InvoicesProcessor.CheckServiceConnectedCallback callback = null)
        {
            m_Logger.Info("resetServiceIntegration() begin");
            try
            {
                var processor = m_Context.GetInvoicesProcessor();
                if (m_Context.GetServiceIntegrationEnabled(serviceType) && processor.HasAccessKey(serviceType))
                {
                    m_Context.SetServiceIntegrationEnabled(serviceType, false);
                    processor.Disconnect(serviceType);
                    processor.DisableServiceProcessor(serviceType);
                    if (m_InvoicesListeners.ContainsKey(serviceType))
                    {
                        m_InvoicesListeners[serviceType].StopListening();
                    }
                    if (callback != null)
                    {
                        callback.Invoke(true);
                    }
                }
                else
                {
                    if (!processor.HasServiceProcessor(serviceType))
                    {
                        processor.EnableServiceProcessor(serviceType);
                    }

                    // Clearing the key first makes AsyncCheckAccessKey obtain a fresh one instead
                    // of reusing a stored one.
                    processor.ClearAccessKey(serviceType);

                    processor.AsyncCheckAccessKey(serviceType, this,
                        ok =>
                        {
                            if (ok)
                            {
                                // If the integration is already enabled, the success path skips
                                // enabling, listening and opening settings, and only the callback
                                // runs.
                                if (!m_Context.GetServiceIntegrationEnabled(serviceType))
                                {
                                    try
                                    {
                                        m_Context.SetServiceIntegrationEnabled(serviceType, true);
                                        if (m_InvoicesListeners.ContainsKey(serviceType))
                                        {
                                            m_InvoicesListeners[serviceType].StartListening();
                                        }

                                        if (callback == null)
                                        {
                                            editServiceSettings(serviceType);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        m_Logger.Error("resetServiceIntegration() failed", ex);
                                    }
                                }
                            }
                            else
                            {
                                processor.DisableServiceProcessor(serviceType);
                                MessageBox.Show(serviceType.Name + " connection failed.\rPlease try again later.",
                                    "ZenvoRio: " + serviceType.Name + " Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            // The callback receives the check result on both the success and the
                            // failure path.
                            if (callback != null)
                            {
                                callback.Invoke(ok);
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("resetServiceIntegration() failed", ex);
            }
            finally
            {
                m_Logger.Info("resetServiceIntegration() end");
            }
        }

        private void editServiceSettings(ServiceType serviceType)
        {
            showSettingsForm();
            if (m_SettingsForm != null)
            {
                m_SettingsForm.OpenServiceTab(serviceType);
            }
        }

        /// <summary>
        /// Single-instance pattern shared by the show methods below: create, hook FormClosed to
        /// clear the field and call LeaveGUIProcessing, and show; otherwise restore, bring to front
        /// and activate. EnterGUIProcessing runs after either branch.
        /// </summary>
        private void viewInvoicesList()
        {
            if (m_InvoicesListForm == null)
            {
                m_InvoicesListForm = new InvoicesListForm(m_Context);
                m_InvoicesListForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                {
                    m_InvoicesListForm = null;
                    m_Context.LeaveGUIProcessing();
                };
                m_InvoicesListForm.Show();
            }
            else
            {
                m_InvoicesListForm.WindowState = FormWindowState.Normal;
                m_InvoicesListForm.BringToFront();
                m_InvoicesListForm.Activate();
            }
            m_Context.EnterGUIProcessing();
        }

        /// <summary>
        /// When a print window is already open, the new invoice is not passed in; the existing
        /// window is only brought forward with its original invoice.
        /// </summary>
        private void printInvoice(Invoice invoice)
        {
            if (m_PrintInvoiceForm == null)
            {
                m_PrintInvoiceForm = new PrintInvoiceForm(m_Context, invoice);
                m_PrintInvoiceForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                {
                    m_PrintInvoiceForm = null;
                    m_Context.LeaveGUIProcessing();
                };
                m_PrintInvoiceForm.Show();
            }
            else
            {
                m_PrintInvoiceForm.WindowState = FormWindowState.Normal;
                m_PrintInvoiceForm.BringToFront();
                m_PrintInvoiceForm.Activate();
            }
            m_Context.EnterGUIProcessing();
        }

        #region private handlers

        /// <summary>
        /// PreProcess runs on the caller's thread before the notifier is touched; only Process,
        /// which shows notifications, is queued to the UI thread.
        /// </summary>
        private void onNewNotifications(object sender, NotificationsListener.NewNotificationsEventArgs e)
        {
            try
            {
                m_Logger.Info("onNewNotifications() begin");
                m_NotificationsProcessor.PreProcess(e);
                m_Context.submitAction(() =>
                {
                    m_NotificationsProcessor.Process(e);
                });
                m_Logger.Info("onNewNotifications() end");
            }
            catch (Exception ex)
            {
                m_Logger.Error("onNewNotifications() failed", ex);
            }
        }

        /// <summary>
        /// Unauthorized and unavailable events are both handled by
        /// ServicesNotificationProcessor.Process; the matching Authorized and Available handlers
        /// below hide those notifications for the same source.
        /// </summary>
        private void onServiceUnauthorized(object sender, InvoicesProcessor.ServiceEventArgs e)
        {
            try
            {
                m_Logger.Info("onServiceUnauthorized " + e.Source.Id);
                m_Context.submitAction(() =>
                {
                    m_ServicesNotificationProcessor.Process(e);
                });
            }
            catch (Exception ex)
            {
                m_Logger.Error("onServiceUnauthorized() failed", ex);
            }
        }

        private void onServiceUnavailable(object sender, InvoicesProcessor.ServiceEventArgs e)
        {
            try
            {
                m_Logger.Info("onServiceUnavailable " + e.Source.Id);
                m_Context.submitAction(() =>
                {
                    m_ServicesNotificationProcessor.Process(e);
                });
            }
            catch (Exception ex)
            {
                m_Logger.Error("onServiceUnavailable() failed", ex);
            }
        }

        private void onServiceAuthorized(object sender, InvoicesProcessor.ServiceEventArgs e)
        {
            try
            {
                m_Logger.Info("onServiceAuthorized " + e.Source.Id);
                m_Context.submitAction(() =>
                {
                    m_ServicesNotificationProcessor.HideUnauthorizedNotification(e.Source);
                });
            }
            catch (Exception ex)
            {
                m_Logger.Error("onServiceAuthorized() failed", ex);
            }
        }

        private void onServiceAvailable(object sender, InvoicesProcessor.ServiceEventArgs e)
        {
            try
            {
                m_Logger.Info("onServiceAvailable " + e.Source.Id);
                m_Context.submitAction(() =>
                {
                    m_ServicesNotificationProcessor.HideUnavailableNotification(e.Source);
                });
            }
            catch (Exception ex)
            {
                m_Logger.Error("onServiceAvailable() failed", ex);
            }
        }

        /// <summary>
        /// Any EventArgs from the InvoicesListChanged event is passed through unchanged, and
        /// Process works out what to show from it.
        /// </summary>
        private void onNewServiceNotifications(object sender, EventArgs e)
        {
            try
            {
                m_Logger.Info("onNewServiceNotifications " + e);
                m_Context.submitAction(() =>
                {
                    m_ServicesNotificationProcessor.Process(e);
                });
            }
            catch (Exception ex)
            {
                m_Logger.Error("onNewServiceNotifications() failed", ex);
            }
        }

        /// <summary>
        /// A non-null UpdatesInfo means an update exists: a modal dialog is posted with
        /// BeginInvoke. OK installs it, while any other result stores that version as the last
        /// product version. A null UpdatesInfo shows a "no updates" message instead.
        /// </summary>
        private void onSoftwareUpdatesAvailable(object sender, SoftwareUpdatesListener.SoftwareUpdatesEventArgs e)
        {
            try
            {
                m_Logger.Info("onSoftwareUpdatesAvailable() begin");
                if (e.UpdatesInfo != null)
                {
                    BeginInvoke(new Action(() =>
                    {
                        m_Logger.Info("onSoftwareUpdatesAvailable() show form");
                        // Any dialog still recorded is closed first, so the field is always null
                        // when the next check runs and one new dialog is always shown.
                        if (m_UpdatesForm != null)
                        {
                            m_UpdatesForm.Close();
                            m_UpdatesForm = null;
                        }
                        if (m_UpdatesForm == null)
                        {
                            m_Logger.Info("onSoftwareUpdatesAvailable() show form real");
                            m_UpdatesForm = new SoftwareUpdatesForm(m_Context, e.UpdatesInfo);
                            m_Logger.Info("onSoftwareUpdatesAvailable() #1");
                            // ShowDialog blocks this posted action until the user answers, so the
                            // field is cleared only after the dialog has closed.
                            if (m_UpdatesForm.ShowDialog(this) == DialogResult.OK)
                            {
                                m_Logger.Info("onSoftwareUpdatesAvailable() #2");
                                m_SoftwareUpdatesListener.InstallUpdates(e.UpdatesInfo);
                            }
                            else
                            {
                                m_Context.SetLastProductVersion(e.UpdatesInfo.Version);
                            }
                            m_UpdatesForm = null;
                        }
                    }));
                }
                else
                {
                    m_Context.submitAction(() =>
                    {
                        MessageBox.Show("There are no updates available at this time. You are using the latest version of Cloud Printer.",
                            "ZenvoRio: Update Cloud Printer",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    });
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("onSoftwareUpdatesAvailable failed", ex);
            }
            finally
            {
                m_Logger.Info("onSoftwareUpdatesAvailable() end");
            }
        }
        #endregion private handlers

        /// <summary>
        /// Shows the single upload progress window bound to the printed data upload processor; it
        /// is opened from the "View data uploads" menu item.
        /// </summary>
        private void viewPrintedDataUploads()
        {
            try
            {
                m_Logger.Info("viewPrintedDataUploads()");
                if (m_PrintedDataProgressUploadForm == null)
                {
                    m_Logger.Info("viewPrintedDataUploads() create new");
                    m_PrintedDataProgressUploadForm = new PrintedDataProgressUploadForm(m_PrintedDataUploadProcessor);
                    m_PrintedDataProgressUploadForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                    {
                        m_PrintedDataProgressUploadForm = null;
                        m_Context.LeaveGUIProcessing();
                    };
                    m_PrintedDataProgressUploadForm.Show();
                }
                else
                {
                    m_Logger.Info("viewPrintedDataUploads() show existing");
                    m_PrintedDataProgressUploadForm.WindowState = FormWindowState.Normal;
                    m_PrintedDataProgressUploadForm.BringToFront();
                    m_PrintedDataProgressUploadForm.Activate();
                }
                m_Context.EnterGUIProcessing();
                m_Logger.Info("viewPrintedDataUploads() shown");
            }
            catch (Exception ex)
            {
                m_Logger.Error("viewPrintedDataUploads failed", ex);
            }
        }

        /// <summary>
        /// Opened from the menu or automatically by onPdfUploadProgress; in both cases it shows the
        /// one window bound to the PDF upload processor.
        /// </summary>
        private void viewPdfFilesUploads()
        {
            try
            {
                m_Logger.Info("viewPdfFilesUploads()");
                if (m_PdfProgressUploadForm == null)
                {
                    m_Logger.Info("viewPdfFilesUploads() create new");
                    m_PdfProgressUploadForm = new PdfProgressUploadForm(m_DroppedFilesProcessor.PdfUploadProcessor);
                    m_PdfProgressUploadForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                    {
                        m_PdfProgressUploadForm = null;
                        m_Context.LeaveGUIProcessing();
                    };
                    m_PdfProgressUploadForm.Show();
                }
                else
                {
                    m_Logger.Info("viewPdfFilesUploads() show existing");
                    m_PdfProgressUploadForm.WindowState = FormWindowState.Normal;
                    m_PdfProgressUploadForm.BringToFront();
                    m_PdfProgressUploadForm.Activate();
                }
                m_Context.EnterGUIProcessing();
                m_Logger.Info("viewPdfFilesUploads() shown");
            }
            catch (Exception ex)
            {
                m_Logger.Error("viewPdfFilesUploads failed", ex);
            }
        }

        /// <summary>
        /// BeforeClosing runs before Close; Close raises FormClosed, which clears the field and
        /// leaves GUI processing. A missing window is ignored.
        /// </summary>
        private void closePdfFilesUploads()
        {
            try
            {
                m_Logger.Info("closePdfFilesUploads()");
                if (m_PdfProgressUploadForm != null)
                {
                    m_PdfProgressUploadForm.BeforeClosing();
                    m_PdfProgressUploadForm.Close();
                }
                m_Logger.Info("closePdfFilesUploads() closed");
            }
            catch (Exception ex)
            {
                m_Logger.Error("closePdfFilesUploads failed", ex);
            }
        }

        /// <summary>
        /// The drop target window hands dropped files to the dropped-files processor.
        /// </summary>
        private void openDragDropTarget()
        {
            try
            {
                m_Logger.Info("openDragDropTarget()");
                if (m_DropTargetForm == null)
                {
                    m_Logger.Info("openDragDropTarget() create new");
                    m_DropTargetForm = new DropTargetForm(m_DroppedFilesProcessor);
                    m_DropTargetForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                    {
                        m_DropTargetForm = null;
                        m_Context.LeaveGUIProcessing();
                    };
                    m_DropTargetForm.Show();
                }
                else
                {
                    m_Logger.Info("openDragDropTarget() show existing");
                    m_DropTargetForm.WindowState = FormWindowState.Normal;
                    m_DropTargetForm.BringToFront();
                    m_DropTargetForm.Activate();
                }
                m_Context.EnterGUIProcessing();
                m_Logger.Info("openDragDropTarget() shown");
            }
            catch (Exception ex)
            {
                m_Logger.Error("openDragDropTarget failed", ex);
            }
        }

        private void showAbout()
        {
            try
            {
                m_Logger.Info("showAbout()");
                if (m_AboutForm == null)
                {
                    m_Logger.Info("showAbout() create new");
                    m_AboutForm = new AboutForm(m_Context);
                    m_AboutForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                    {
                        m_AboutForm = null;
                        m_Context.LeaveGUIProcessing();
                    };
                    m_AboutForm.Show();
                }
                else
                {
                    m_Logger.Info("showAbout() show existing");
                    m_AboutForm.WindowState = FormWindowState.Normal;
                    m_AboutForm.BringToFront();
                    m_AboutForm.Activate();
                }
                m_Context.EnterGUIProcessing();
                m_Logger.Info("showAbout() shown");
            }
            catch (Exception ex)
            {
                m_Logger.Error("showAbout failed", ex);
            }
        }

        /// <summary>
        /// Unlike the other show methods, a second call while the capture form is open does nothing
        /// and does not call EnterGUIProcessing.
        /// </summary>
        private void processScreenshot()
        {
            try
            {
                if (m_ScreenShotForm == null)
                {
                    m_ScreenShotForm = new ScreenShotForm();
                    m_ScreenShotForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                    {
                        try
                        {
                            // The selection is read before the field is cleared, because the
                            // handler reaches the form through the field. An empty selection means
                            // nothing was captured and no processing runs.
                            var sel = m_ScreenShotForm.Selection;
                            m_ScreenShotForm = null;
                            m_Context.LeaveGUIProcessing();
                            if (!sel.IsEmpty)
                            {
                                m_DroppedFilesProcessor.ProcessScreenShot(sel);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_Logger.Error("processScreenshot failed", ex);
                        }
                    };
                    m_ScreenShotForm.Show();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("processScreenshot failed", ex);
            }
        }

        /// <summary>
        /// Shared by Settings, hot folder settings and service settings; callers check
        /// m_SettingsForm afterwards, because an exception here leaves it null.
        /// </summary>
        private void showSettingsForm()
        {
            try
            {
                m_Logger.Info("showSettingsForm()");
                if (m_SettingsForm == null)
                {
                    m_Logger.Info("showSettingsForm() create new");
                    m_SettingsForm = new SettingsForm(m_Context);
                    m_SettingsForm.FormClosed += (object obj, FormClosedEventArgs ev) =>
                    {
                        m_SettingsForm = null;

                        m_Context.LeaveGUIProcessing();
                    };
                    m_SettingsForm.Show();
                }
                else
                {
                    m_Logger.Info("showSettingsForm() show existing");
                    m_SettingsForm.WindowState = FormWindowState.Normal;
                    m_SettingsForm.BringToFront();
                    m_SettingsForm.Activate();
                }
                m_Context.EnterGUIProcessing();
                m_Logger.Info("showSettingsForm() shown");
            }
            catch (Exception ex)
            {
                m_Logger.Error("showSettingsForm failed", ex);
            }
        }

        /// <summary>
        /// Only one PrintProcessor process may run. If one exists, the user either allows it to be
        /// killed (and waits for it to exit) before a new one starts, or declines and the existing
        /// window is brought forward instead.
        /// </summary>
        private void editPrintOptions()
        {
            try
            {
                var otherInstanceProcess = Commons.SystemUtils.GetProcessByName("PrintProcessor");
                if (otherInstanceProcess != null)
                {
                    if (System.Windows.Forms.MessageBox.Show("Only one print options window is allowed at a time. Do you want to proceed?", "Edit Print Options", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        otherInstanceProcess.Kill();
                        otherInstanceProcess.WaitForExit();
                    }
                    else
                    {
                        Commons.SystemUtils.ShowProcessWindow(otherInstanceProcess);
                        return;
                    }
                }
                // The Process object is disposed right after Start; this releases only the handle
                // and does not stop the started program.
                using (var process = new Process())
                {
                    process.StartInfo.FileName = m_Context.GetAppFolder() + @"\PrintProcessor.exe";
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("editSettings failed", ex);
            }
        }
        #endregion implementation

        #region GENERATED CODE

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the tray icon, so disposing it here also removes the icon.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceForm));
            this.m_NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            // 
            // m_NotifyIcon
            // 
            this.SuspendLayout();
            this.m_NotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_NotifyIcon.Icon")));

            this.m_NotifyIcon.Text = "ZenvoRio Service";
            this.m_NotifyIcon.Visible = true;
            // 
            // ServiceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ServiceForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.VisibleChanged += new System.EventHandler(this.onFormVisibleChanged);
            this.Resize += new System.EventHandler(this.onFormResize);
            this.ResumeLayout(false);
        }

        #endregion GENERATED CODE
    }
}
