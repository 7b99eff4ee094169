/*
 * Serves as the application-wide hub for the service. It reads startup settings and per-service
 * options through the base class's readCommonValue and writeCommonValue, raises UI events such as
 * notification clicks, session lock changes, logo changes and idle, and moves work onto the UI
 * thread. submitAction runs a delegate inline when it is called on the stored
 * SynchronizationContext and posts it there otherwise, so SetSynchronizationContext must be called
 * from the UI thread before work arrives from other threads. A pair of ping counters and an idle
 * counter track whether the UI responds and whether it is busy. The picture preview shows a stored
 * thumbnail at once, downloads the full image in the background (retrying once with a refreshed
 * URL on HTTP 403), then fades the full image in and swaps it for the thumbnail.
 */
using Commons;
using static FenraNex.EventNotifier;
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace FenraNex
{
  public class ServiceContext : TAppContext
  {
    /// <summary>
    /// Win32 SendMessage, imported with a string lParam so that testHanging can pass a section
    /// name; the call blocks until the target window procedures return.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd,
                    Int32 wMsg, int wParam, string lParam);
    /// <summary>
    /// Window handle of the main form, refreshed by updateHandle.
    /// </summary>
    private IntPtr mHandle;
    public const int WM_ACTIONREADY = 2457;
    public const int WM_PINGUI = 2456;
    public const int WM_SETTINGCHANGE = 0x001A;
    // ping/pong counters, if they differs on more than 1 iteration, UI is hanged
    private long mCurrentPing;
    /// <summary>
    /// processPingUI copies mCurrentPing here; pingUI compares the two values to spot a ping that
    /// was never processed.
    /// </summary>
    private long mLastPing;
    //
    private SynchronizationContext m_SyncContext;
    //
    private readonly Object mActionLock = new Object();
    /// <summary>
    /// FIFO queue read by getAction; every access goes through mActionLock.
    /// </summary>
    private List<Action> mActions = new List<Action>();
    /// <summary>
    /// Several settings fall back to an older key name when the new key is absent, so installs that
    /// only have the old key keep working.
    /// </summary>
    public ServiceContext(System.Windows.Forms.Form mainForm, bool checkNotificationsOnStart) : base("Service", mainForm)
    {
      ShowNotificationsOnStart = checkNotificationsOnStart;
      SessionIsLocked = false;
      InvoicesBaseFolder = readCommonValue<String>("InvoicesBaseFolder", null);
      if (InvoicesBaseFolder == null)
        InvoicesBaseFolder = readCommonValue<String>("QuickBooksBaseFolder", null); // compatibility
      //
      SocketIOServerUrl = readCommonValue<String>("SocketIOUrl", null);
      UpdateAvatarsPeriodSecs = readCommonValue<int>("UpdateAvatarsPeriodSecs", 0);
      //
      ReportsURL = readCommonValue<String>("ReportsUrl", null);
      if (ReportsURL == null)
        ReportsURL = readCommonValue<String>("QuickBooksReportsURL", null); // compatibility
      //
      m_InvoicesProcessor = new InvoicesProcessor(this);
    }

    /// <summary>
    /// Each event starts with an empty delegate, so raising it never needs a null check, even with
    /// no subscribers.
    /// </summary>
    public event EventHandler<NotificationEventArgs> NotificationClick = delegate { };
    public event EventHandler<EventArgs> RefreshNotifications = delegate { };
    public event EventHandler<EventArgs> ShowMenu = delegate { };
    public event EventHandler<EventArgs> HideNotifications = delegate { };
    public event EventHandler<EventArgs> MouseIn = delegate { };
    public event EventHandler<EventArgs> MouseOut = delegate { };
    public event EventHandler<EventArgs> SessionLocked = delegate { };
    public event EventHandler<EventArgs> SessionUnlocked = delegate { };
    public event EventHandler<NotificationEventArgs> DismissAllNotifications = delegate { };
    public event EventHandler<LogoChangedEventArgs> LogoChanged = delegate { };
    public event EventHandler<LogoChangedEventArgs> NotificationLogoChanged = delegate { };
    public event EventHandler<EventArgs> Idle = delegate { };
    public event EventHandler<ServiceNotificationEventArgs> ServiceNotificationEvent = delegate { };

    /// <summary>
    /// Payload for NotificationClick and DismissAllNotifications.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
      public EventNotification Notification;
    }

    /// <summary>
    /// Source is the service whose logo changed; it is null when the logo was set with no service,
    /// which uses the unprefixed key.
    /// </summary>
    public class LogoChangedEventArgs : EventArgs
    {
      public ServiceType Source;
    }

    /// <summary>
    /// Source names the originating service; Data is an optional free-form string and defaults to
    /// null in EmitServiceNotificationEvent.
    /// </summary>
    public class ServiceNotificationEventArgs : EventArgs
    {
      public ServiceType Source;
      public string Data;
    }

    public String InvoicesBaseFolder { get; private set; }
    public bool SessionIsLocked { get; private set; }
    public string SocketIOServerUrl { get; private set; }
    public string ReportsURL { get; private set; }
    public int UpdateAvatarsPeriodSecs { get; private set; }
    public bool ShowNotificationsOnStart { get; private set; }

    //
    public void updateHandle()
    {
      // Reads the handle on the calling thread; GetMainForm's handle should be read from the
      // thread that owns the form.
      mHandle = GetMainForm().Handle;
    }
    //
    public void testHanging()
    {
      // 0xffff is the Win32 broadcast handle, so every top-level window must handle the
      // WM_SETTINGCHANGE "Environment" message before SendMessage returns; a hung window makes
      // this call wait, which is what the log line records.
      int result = SendMessage(new IntPtr(0xffff), WM_SETTINGCHANGE, 0, "Environment");
      m_Logger.Info("Send msg result " + result);
    }
    //
    public void pingUI()
    {
      try
      {
        m_Logger.Info("PING");
        // Example: after processPingUI both counters are 3; pingUI raises current to 4; if no
        // processPingUI follows, the next pingUI sees 4 > 3, logs the hang warning and raises
        // current to 5.
        if (mCurrentPing > mLastPing)
        {
          m_Logger.Warn("!!! UI THREAD IS SEEMS TO BE HUNG !!!");
        }
        mCurrentPing++;
      }
      catch (Exception ex)
      {
        m_Logger.Error("pingUI() failed", ex);
      }
    }
    //
    public void processPingUI()
    {
      try
      {
        // Catches the last-processed mark up to the latest ping, which clears the hang condition
        // for the next pingUI.
        mLastPing = mCurrentPing;
        m_Logger.Info("PING PROCESSED");
      }
      catch (Exception ex)
      {
        m_Logger.Error("processPingUI() failed", ex);
      }
    }
    //
    public void SetSynchronizationContext(SynchronizationContext ctx)
    {
      m_SyncContext = ctx;
    }
    //
    public void submitAction(Action action)
    {
      try
      {
        if (action != null)
        {
          // Runs inline when already on the stored context, so UI-thread callers get synchronous
          // execution. If SetSynchronizationContext was never called, a caller on a thread with no
          // context also matches (null == null) and runs inline, while a caller on a thread that
          // has one reaches Post on null; that exception is caught and logged below.
          if (SynchronizationContext.Current == m_SyncContext)
          {
            action();
          }
          else m_SyncContext.Post(o =>
          {
            // Posted actions run later on the UI thread, so their exceptions are caught here; the
            // outer try cannot see them.
            try
            {
              action();
            }
            catch (Exception ex)
            {
              m_Logger.Error("post action failed", ex);
            }
          }, null);
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("submitAction() failed", ex);
      }
    }

    public Action getAction()
    {
      try
      {
        lock (mActionLock)
        {
          // Takes the oldest queued action, or falls through to return null when the queue is
          // empty.
          if (mActions.Count > 0)
          {
            Action a = mActions[0];
            mActions.RemoveAt(0);
            return a;
          }
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("getAction() failed", ex);
      }
      return null;
    }

    /// <summary>
    /// Nesting depth of GUI processing; Idle fires when LeaveGUIProcessing brings it back to zero.
    /// </summary>
    private int m_IdleCounter;
    private readonly object m_IdleLock = new object();
    private ILog m_Logger = LogManager.GetLogger(typeof(ServiceContext));

    public void EnterGUIProcessing()
    {
      // Increments without taking m_IdleLock, unlike LeaveGUIProcessing.
      m_IdleCounter++;
    }

    public void LeaveGUIProcessing()
    {
      try
      {
        lock (m_IdleLock)
        {
          // The guard keeps the counter from going negative. Example: two Enter calls give 2, the
          // first Leave gives 1, the second gives 0 and raises Idle, and a third Leave changes
          // nothing.
          if (m_IdleCounter > 0)
          {
            m_IdleCounter--;
            if (m_IdleCounter == 0)
            {
              // Idle handlers run while m_IdleLock is held and receive null event args.
              Idle(this, null);
            }
          }
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("LeaveGUIProcessing() failed", ex);
      }
    }

    public bool IsIdle()
    {
      // Also true before any EnterGUIProcessing call, since the counter starts at 0.
      return m_IdleCounter <= 0;
    }

    public void EmitServiceNotificationEvent(ServiceType service, string data = null)
    {
      ServiceNotificationEvent(this, new ServiceNotificationEventArgs() { Source = service, Data = data });
    }

    public void EmitSessionLocked()
    {
      // The flag is set before the event is raised, so handlers that read SessionIsLocked already
      // see the new state.
      SessionIsLocked = true;
      SessionLocked(this, null);
    }

    public void EmitSessionUnlocked()
    {
      SessionIsLocked = false;
      SessionUnlocked(this, null);
    }

    public void EmitNotificationClick(EventNotification notification)
    {
      NotificationClick(this, new NotificationEventArgs() { Notification = notification });
    }

    public void EmitMouseIn(object sender)
    {
      // Only the mouse-in event shields its caller from handler exceptions; the other Emit methods
      // let them propagate.
      try
      {
        MouseIn(sender, null);
      }
      catch (Exception ex)
      {
        m_Logger.Error("EmitMouseIn() failed.", ex);
      }
    }

    public void EmitMouseOut(object sender)
    {
      MouseOut(sender, null);
    }

    public void EmitHideNotifications()
    {
      HideNotifications(this, null);
    }

    public void EmitRefreshNotifications()
    {
      RefreshNotifications(this, null);
    }

    public void EmitShowMenu(object sender)
    {
      ShowMenu(sender, null);
    }

    public void EmitDismissAllNotifications(EventNotification notification)
    {
      DismissAllNotifications(this, new NotificationEventArgs() { Notification = notification });
    }

    public Boolean GetSaveDocumentsSrcData()
    {
      // Boolean options are stored as int 1 or 0 and read back as value != 0.
      return readCommonValue<int>("SaveDocumentsSrcData", 0) != 0;
    }

    public void SetSaveDocumentsSrcData(Boolean value)
    {
      writeCommonValue("SaveDocumentsSrcData", value ? 1 : 0);
    }

    public Boolean GetServicePrintLineNumbers(string serviceType, string docType)
    {
      // The key joins the service string, a fixed word and the document type, giving one flag per
      // service and document type pair; this flag defaults to off.
      return readCommonValue<int>(serviceType + "PrintLineNumbers" + docType, 0) != 0;
    }

    public void SetServicePrintLineNumbers(string serviceType, string docType, Boolean value)
    {
      writeCommonValue(serviceType + "PrintLineNumbers" + docType, value ? 1 : 0);
    }

    public Boolean GetServicePrintSecondItemLine(string serviceType, string docType)
    {
      // Unlike PrintLineNumbers, this option defaults to 1, so the second item line prints until
      // it is turned off.
      return readCommonValue<int>(serviceType + "PrintSecondItemLine" + docType, 1) != 0;
    }

    public void SetServicePrintSecondItemLine(string serviceType, string docType, Boolean value)
    {
      writeCommonValue(serviceType + "PrintSecondItemLine" + docType, value ? 1 : 0);
    }

    public bool GetServiceIntegrationShown(ServiceType serviceType)
    {
      return readCommonValue<int>(serviceType.RegId + "IntegrationShown", 0) != 0;
    }

    public void SetServiceIntegrationShown(ServiceType serviceType, Boolean value)
    {
      writeCommonValue(serviceType.RegId + "IntegrationShown", value ? 1 : 0);
    }

    public void SetServiceIntegrationEnabled(ServiceType serviceType, Boolean value)
    {
      writeCommonValue(serviceType.RegId + "IntegrationEnabled", value ? 1 : 0);
    }

    public bool GetServiceIntegrationValid(ServiceType serviceType)
    {
      // Integration counts as valid only when the stored enabled flag is set and the invoices
      // processor holds an access key for that service.
      return GetServiceIntegrationEnabled(serviceType) && m_InvoicesProcessor.HasAccessKey(serviceType);
    }

    public string GetCompanyName(ServiceType serviceType)
    {
      string regName = serviceType.RegId + "CompanyName";
      string regValue = readCommonValue<string>(regName, null);
      // Only QuickBooksOnline falls back to the unprefixed "CompanyName" key, and only when its
      // prefixed key is missing.
      if (serviceType == ServiceType.QuickBooksOnline && regValue == null)
      { // compatibility
        return readCommonValue<string>("CompanyName", null);
      }
      return regValue;
    }

    public void SetCompanyName(ServiceType serviceType, string value)
    {
      writeCommonValue(serviceType.RegId + "CompanyName", value);
    }

    public DateTime GetLastCheckInvoicesDateTime(ServiceType serviceType)
    {
      string regName = serviceType.RegId + "CheckInvoicesDateTime";
      string regValue = readCommonValue<string>(regName, null);
      if (serviceType == ServiceType.QuickBooksOnline && regValue == null)
      { // compatibility
        regValue = readCommonValue<string>("CheckInvoicesDateTime", null);
      }
      // A missing or blank value is seeded with now minus 14 days and written back, so later calls
      // return that same start point rather than drifting. The seed goes under the prefixed key
      // even when the QuickBooksOnline fallback was tried.
      if (String.IsNullOrWhiteSpace(regValue))
      {
        DateTime dt = DateTime.Now.AddDays(-14);
        writeCommonValue(regName, dt.ToString());
        return dt;
      }
      else
      {
        // The value is stored with DateTime.ToString and read with DateTime.Parse, both using the
        // current culture, so a stored value has to be parsed under the culture that wrote it.
        return DateTime.Parse(regValue);
      }
    }

    public void SetLastCheckPurchaseOrdersDateTime(ServiceType serviceType, DateTime value)
    {
      string regName = serviceType.RegId + "CheckPurchaseOrdersDateTime";
      writeCommonValue(regName, value.ToString());
    }

    public void ClearLastCheckPurchaseOrdersDateTime(ServiceType serviceType)
    {
      string regName = serviceType.RegId + "CheckPurchaseOrdersDateTime";
      // Writing null clears the stored value, so the next Get call seeds it again with now minus
      // 14 days.
      writeCommonValue(regName, null);
    }

    public DateTime GetLastCheckPurchaseOrdersDateTime(ServiceType serviceType)
    {
      string regName = serviceType.RegId + "CheckPurchaseOrdersDateTime";
      string regValue = readCommonValue<string>(regName, null);
      if (String.IsNullOrWhiteSpace(regValue))
      {
        // Same seeding as invoices: with no stored value, the check window starts 14 days back and
        // is written back at once.
        DateTime dt = DateTime.Now.AddDays(-14);
        writeCommonValue(regName, dt.ToString());
        return dt;
      }
      else
      {
        return DateTime.Parse(regValue);
      }
    }

    public void SetLastCheckInvoicesDateTime(ServiceType serviceType, DateTime value)
    {
      string regName = serviceType.RegId + "CheckInvoicesDateTime";
      writeCommonValue(regName, value.ToString());
    }

    public void ClearLastCheckInvoicesDateTime(ServiceType serviceType)
    {
      string regName = serviceType.RegId + "CheckInvoicesDateTime";
      writeCommonValue(regName, null);
    }

    public int GetCheckInvoicesPeriodSecs(ServiceType serviceType)
    {
      string regName = serviceType.RegId + "CheckInvoicesPeriodSecs";
      // The presence test reads the key as a string, because an int read cannot tell a missing key
      // from a stored 0. With neither key present the result is 0.
      if (serviceType == ServiceType.QuickBooksOnline && readCommonValue<string>(regName, null) == null)
      {
        return readCommonValue<int>("CheckInvoicesPeriodSecs", 0);
      }
      return readCommonValue<int>(regName, 0);
    }

    public void SetCheckInvoicesPeriodSecs(ServiceType serviceType, int value)
    {
      string regName = serviceType.RegId + "CheckInvoicesPeriodSecs";
      writeCommonValue(regName, value);
    }

    public bool GetShowServiceDocuments(ServiceType serviceType)
    {
      // Per-service and per-document-type visibility both default to shown (1).
      return readCommonValue<int>("ShowDocs" + serviceType.RegId, 1) != 0;
    }

    public void SetShowServiceDocuments(ServiceType serviceType, bool value)
    {
      writeCommonValue("ShowDocs" + serviceType.RegId, value ? 1 : 0);
    }

    public bool GetShowDocumentType(String docType)
    {
      return readCommonValue<int>("Show" + docType, 1) != 0;
    }

    public void SetShowDocumentType(String docType, bool value)
    {
      writeCommonValue("Show" + docType, value ? 1 : 0);
    }

    public bool GetShowNotifications()
    {
      return readCommonValue<int>("ShowNotifications", 0) != 0;
    }

    public void SetShowNotifications(bool value)
    {
      writeCommonValue("ShowNotifications", value ? 1 : 0);
    }

    public bool GetShowNotificationsUntilClicked()
    {
      return readCommonValue<int>("ShowNotificationsUntilClicked", 0) != 0;
    }

    public void SetShowNotificationsUntilClicked(bool value)
    {
      writeCommonValue("ShowNotificationsUntilClicked", value ? 1 : 0);
    }

    public int GetShowNotificationPeriod()
    {
      return readCommonValue<int>("ShowNotificationPeriod", 0);
    }

    public void SetShowNotificationPeriod(int value)
    {
      writeCommonValue("ShowNotificationPeriod", value);
    }

    public string GetCompanyLogoFileName(ServiceType serviceType)
    {
      // A null service type uses the bare key "CompanyLogoFileName", which serves as the shared
      // logo setting.
      var serviceTypeId = serviceType != null ? serviceType.RegId : "";
      return readCommonValue<string>(serviceTypeId + "CompanyLogoFileName", null);
    }

    public void SetCompanyLogoFileName(ServiceType serviceType, string value)
    {
      var serviceTypeId = serviceType != null ? serviceType.RegId : "";
      writeCommonValue(serviceTypeId + "CompanyLogoFileName", value);
      // Raised after the write, so handlers that call GetCompanyLogoFileName see the new value.
      LogoChanged(this, new LogoChangedEventArgs() { Source = serviceType});
    }

    public string GetCompanyNotificationLogoFileName(ServiceType serviceType)
    {
      var serviceTypeId = serviceType != null ? serviceType.RegId : "";
      return readCommonValue<string>(serviceTypeId + "CompanyNotificationLogoFileName", null);
    }

    public void SetCompanyNotificationLogoFileName(ServiceType serviceType, string value)
    {
      var serviceTypeId = serviceType != null ? serviceType.RegId : "";
      writeCommonValue(serviceTypeId + "CompanyNotificationLogoFileName", value);
      NotificationLogoChanged(this, new LogoChangedEventArgs() { Source = serviceType });
    }

    public string GetLastReportFileName(string docType)
    {
      string value = readCommonValue<string>(docType + "LastReportFileName", null);
      // Only the "invoice" document type falls back to the unprefixed key.
      if (value == null && docType == "invoice")
      { // compatibility
        value = readCommonValue<string>("LastReportFileName", null);
      }
      return value;
    }

    public void SetLastReportFileName(string docType, string value)
    {
      writeCommonValue(docType + "LastReportFileName", value);
    }

    // user images provider
    public void SetUserImagesProvider(UserImagesProvider provider)
    {
      m_UserImagesProvider = provider;
    }

    public UserImagesProvider GetUserImagesProvider()
    {
      return m_UserImagesProvider;
    }
    //

    private UserImagesProvider m_UserImagesProvider;

    //

    public void ShowPicture(int x, int y, String pictureId, Control pictureOwner)
    {
      try
      {
        // The owner is recorded first; IsPictureShowing needs both the owner and the form to be
        // set.
        m_PictureOwner = pictureOwner;
        if (m_PictureForm == null)
        {
          // The form is created once and reused until HidePicture clears it.
          m_PictureForm = new PictureForm();
          m_PictureForm.PictureClicked += onPictureClicked;
        }
        //
        m_CurrentPictureId = pictureId;
        // The stored thumbnail is shown right away; the full image, if it has a URL, replaces it
        // once downloaded.
        m_PictureForm.SetPicture(m_UserImagesProvider.GetPicture(pictureId), x, y, false);
        string url = m_UserImagesProvider.GetPictureUrl(pictureId);
        if (!String.IsNullOrEmpty(url))
        {
          if (m_Client != null)
          {
            // The previous download is unhooked before it is cancelled, so its late completion
            // cannot affect the new picture.
            m_Client.DownloadDataCompleted -= onOriginalPictureDownloadCompleted;
            m_Client.CancelAsync();
            m_Client.Dispose();
          }
          m_Client = new WebClient();
          // Resets the one-time retry allowance for this picture's download.
          m_OrigianPictureUrlReloaded = false;
          m_Client.DownloadDataCompleted += onOriginalPictureDownloadCompleted;
          m_Client.DownloadDataAsync(new Uri(url));
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("ShowPicture() failed", ex);
      }
    }

    public void HidePicture()
    {
      // Cancels any running download; its completion handler still runs and cleans up the client.
      if (m_Client != null)
      {
        m_Client.CancelAsync();
      }
      if (m_PictureFormTransition != null)
      {
        // Unhooks the fade, so a completion still pending cannot swap in the full-image form after
        // hiding.
        m_PictureFormTransition.TransitionCompletedEvent -= onPictureFormTransitionCompleted;
        m_PictureFormTransition = null;
      }
      if (m_OriginalPictureForm != null)
      {
        m_OriginalPictureForm.Close();
        m_OriginalPictureForm = null;
      }
      // After onPictureClicked the owner is already null, so this branch is skipped and the hidden
      // form object is kept for the next ShowPicture.
      if (IsPictureShowing())
      {
        m_PictureForm.ClearPicture();
        m_PictureForm = null;
        m_PictureOwner = null;
        m_CurrentPictureId = null;
      }
    }

    public bool IsPictureShowing()
    {
      return m_PictureForm != null && m_PictureOwner != null;
    }

    public Control GetPictureOwner()
    {
      return m_PictureOwner;
    }

    public InvoicesProcessor GetInvoicesProcessor()
    {
      return m_InvoicesProcessor;
    }

    // private
    private InvoicesProcessor m_InvoicesProcessor;
    /// <summary>
    /// Set once the URL has been refreshed after a 403, so a second 403 is logged as a failure
    /// rather than retried again.
    /// </summary>
    private bool m_OrigianPictureUrlReloaded;
    /// <summary>
    /// Hides the form but keeps the instance; clearing the owner makes IsPictureShowing false.
    /// </summary>
    private void onPictureClicked(object sender, EventArgs e)
    {
      if (m_PictureForm != null)
      {
        m_PictureForm.Hide();
        m_PictureOwner = null;
        m_CurrentPictureId = null;
      }
    }
    private void onOriginalPictureDownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
    {
      try
      {
        if (e.Error != null)
        {
          // The WebException may be the error itself or wrapped as its inner exception, so both
          // places are checked.
          WebException webException = (e.Error as WebException) ?? (e.Error.InnerException as WebException);
          if (!m_OrigianPictureUrlReloaded && webException != null && webException.Status == WebExceptionStatus.ProtocolError)
          {
            HttpWebResponse response = webException.Response as HttpWebResponse;
            if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
            {
              m_Logger.Warn("onOriginalPictureDownloadCompleted(): Original picture url is forbidden. Trying to refresh.");
              // Asks the provider for a fresh URL and, if one comes back, restarts the download
              // once on a new client; the return skips the error cleanup below.
              string url = m_UserImagesProvider.ReloadPictureUrl(m_CurrentPictureId);
              if (!String.IsNullOrEmpty(url))
              {
                m_Client.Dispose();
                m_OrigianPictureUrlReloaded = true;
                m_Client = new WebClient();
                m_Client.DownloadDataCompleted += onOriginalPictureDownloadCompleted;
                m_Client.DownloadDataAsync(new Uri(url));
                return;
              }
            }
          }
          m_Logger.Error("onOriginalPictureDownloadCompleted() failed.", e.Error);
          // Resets the retry allowance and drops the client, so HidePicture and ShowPicture find
          // nothing to cancel.
          m_OrigianPictureUrlReloaded = false;
          m_Client.Dispose();
          m_Client = null;
        }
        else
        {
          Image picture = null;
          // A cancelled download with no error leaves picture null, so only the client is cleaned
          // up.
          if (!e.Cancelled)
          {
            picture = Image.FromStream(new MemoryStream(e.Result));
          }
          m_Client.Dispose();
          m_Client = null;
          if (picture != null)
          {
            // This handler may run off the UI thread, so the form work is moved to the UI context
            // through submitAction.
            submitAction(() =>
            {
              try
              {
                // Skips display if HidePicture ran while the download finished.
                if (m_PictureForm != null)
                {
                  m_OriginalPictureForm = new PictureForm();
                  m_OriginalPictureForm.PictureClicked += onPictureClicked;
                  m_OriginalPictureForm.Opacity = 0.0;
                  // Places the full image at the thumbnail form's bottom-right corner (Location
                  // plus Width and Height), starting fully transparent.
                  m_OriginalPictureForm.SetPicture(picture, m_PictureForm.Location.X + m_PictureForm.Width, m_PictureForm.Location.Y + m_PictureForm.Height, true);
                  // Fades Opacity from 0 to 1 with a duration of 150;
                  // onPictureFormTransitionCompleted then replaces the thumbnail.
                  m_PictureFormTransition = new LinearTransition(150);
                  m_PictureFormTransition.add(m_OriginalPictureForm, "Opacity", 1.0);
                  m_PictureFormTransition.TransitionCompletedEvent += onPictureFormTransitionCompleted;
                  m_PictureFormTransition.run();
                }
              }
              catch (Exception ex)
              {
                m_Logger.Error("onOriginalPictureDownloadCompleted() failed", ex);
              }
            });
          }
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("onOriginalPictureDownloadCompleted() failed", ex);
      }
    }

    private void onPictureFormTransitionCompleted(object sender, EventArgs e)
    {
      // Clears the reference first, so HidePicture no longer tries to unhook this finished
      // transition.
      m_PictureFormTransition = null;
      if (m_OriginalPictureForm != null)
      {
        submitAction(() =>
        {
          // Closes the thumbnail form and makes the full-image form the current picture form, so
          // later hide and click logic works on it.
          m_PictureForm.Close();
          m_PictureForm = m_OriginalPictureForm;
          m_OriginalPictureForm = null;
        });
      }
    }

    private PictureForm m_PictureForm;
    private PictureForm m_OriginalPictureForm;
    private Control m_PictureOwner;
    private String m_CurrentPictureId;
    private WebClient m_Client;
    private LinearTransition m_PictureFormTransition;
  }
}
