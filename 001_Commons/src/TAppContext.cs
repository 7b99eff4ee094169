/*
 * Stores the settings and session state of a desktop printing client in the Windows registry and
 * exposes them as typed getters and setters, plus LoggedIn and LoggedOut events that callers raise
 * around authentication. Every read goes through readRegValue, which tries the current user's hive
 * first and then the local machine hive, and converts the raw object with ObjUtils.Cast. Every
 * write goes through writeRegValue into the current user's hive only, so once a per-user value is
 * written it hides the machine-wide one. Many per-document settings first look for a key prefixed
 * with the document type and otherwise use an unprefixed shared key.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Commons
{
    public class TAppContext
    {
        private const string cCompany = "ZenvoRio";
        private const string cProduct = "CloudPrinter";

        /// <summary>
        /// Global values live directly under this key. Product values live under its child key, and
        /// per-app or per-group values live under children of that. Both paths are opened in the
        /// 32-bit registry view.
        /// </summary>
        private const string cMainKeyName = @"SOFTWARE\ZenvoRio";
        private const string cProductKeyName = @"SOFTWARE\ZenvoRio\CloudPrinter";

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> LoggedIn = delegate { };
        public event EventHandler<EventArgs> LoggedOut = delegate { };

        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(TAppContext));
        private string m_AppName;
        private Form m_MainForm;

        private string[] m_RasterExts = new string[]{ ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

        /// <summary>
        /// mainForm may be null and can be set later through SetMainForm. appName selects the
        /// subkey that readAppValue and writeAppValue use.
        /// </summary>
        public TAppContext(string appName, Form mainForm = null)
        {
            m_AppName = appName;
            m_MainForm = mainForm;
        }

        public void EmitLoggedIn()
        {
            // Nothing in this class raises LoggedIn except this method. Handlers that call
            // IsLoggedIn see true only if the caller stored the token before calling it.
            LoggedIn(this, null);
        }

        public void EmitLoggedOut()
        {
            LoggedOut(this, null);
        }

        public void LogOut()
        {
            // Values are overwritten with empty strings rather than deleted. The per-user entries
            // therefore stay and keep hiding any machine-wide value, and IsLoggedIn treats the
            // empty token as logged out. Department, group, own-account and all other settings are
            // left untouched.
            SetAuthToken("");
            SetUserID("");
            SetUserName("");
            SetUserFirstName("");
            SetUserLastName("");
            SetUserSessionID("");
            // The event is raised last, so handlers see the session already cleared.
            EmitLoggedOut();
        }

        public Form GetMainForm()
        {
            return m_MainForm;
        }

        public void SetMainForm(Form value)
        {
            m_MainForm = value;
        }

        public string GetSystemUserName()
        {
            // Returns the Windows account name of the process identity, not the name stored under
            // the UserName setting.
            return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        }

        public string GetCompany()
        {
            return cCompany;
        }

        public string GetProduct()
        {
            return cProduct;
        }

        public string GetAppName()
        {
            return m_AppName;
        }

        public string GetApiUrl()
        {
            return readCommonValue<string>("ApiUrl");
        }

        public string GetPrinterApiUrl()
        {
            return readCommonValue<string>("PrinterApiUrl");
        }

        public string GetHelpUrl()
        {
            // A missing or whitespace-only setting falls back to a built-in URL. The other API URL
            // getters below use the same pattern.
            string url = readCommonValue<string>("HelpUrl");
            if (!string.IsNullOrWhiteSpace(url))
                return url;
            return "http://vendor.example/printer/help/";
        }

        public string GetCompanyUrl()
        {
            // Reads the company-level key rather than the product key, with no built-in fallback,
            // so an absent value yields default(string) after conversion.
            return readGlobalValue<string>("CompanyUrl");
        }

        public string GetProductVersion()
        {
            return readCommonValue<string>("AppVersion");
        }

        public string GetLastProductVersion()
        {
            // Only a missing value falls back to the current version. An empty string written by
            // SetLastProductVersion is returned as it is.
            string ret = readCommonValue<string>("LastAppVersion");
            if (ret != null)
                return ret;
            return GetProductVersion();
        }

        public void SetLastProductVersion(string value)
        {
            writeCommonValue("LastAppVersion", value);
        }

        public string GetAppFolder()
        {
            return readCommonValue<string>("InstallDir");
        }

        public string GetLogFolder()
        {
            return readCommonValue<string>("LogDir");
        }

        public string GetTempFolder()
        {
            return readCommonValue<string>("TmpDir");
        }

        public string CreateTempFileName(string ext = "tmp")
        {
            // ext is appended after a dot, so it must be passed without one. For example, ext
            // "pdf" gives the TmpDir value, a backslash, a fresh GUID and ".pdf", while ".pdf"
            // would give "..pdf". Only the name is built; neither the folder nor the file is
            // created here.
            return GetTempFolder() + @"\" + Guid.NewGuid().ToString() + "." + ext;
        }

        public int GetSelectedAccessMode(string documentType)
        {
            try
            {
                // The override key is first read as a string only to test whether it exists, then
                // read again as an int. For example, documentType "Invoice" reads
                // InvoiceSelectedAccessMode when that key is present and SelectedAccessMode
                // otherwise. A null documentType goes straight to the shared key.
                if (documentType != null && readCommonValue<string>(documentType + "SelectedAccessMode") != null)
                    return readCommonValue<int>(documentType + "SelectedAccessMode");
                return readCommonValue<int>("SelectedAccessMode");
            }
            catch (Exception e)
            {
                // Conversion or registry failures are logged and then rethrown unchanged to the
                // caller.
                m_Logger.Error("GetSelectedAccessMode() failed", e);
                throw;
            }
        }

        public void SetSelectedAccessMode(string documentType, int value)
        {
            // Uses the same key choice as the getter. When a document type is given, only the
            // prefixed key is written and the shared value stays as it was.
            if (documentType != null)
                writeCommonValue(documentType + "SelectedAccessMode", value);
            else
                writeCommonValue("SelectedAccessMode", value);
        }

        public bool GetAccessModeAuto(string documentType)
        {
            // Same presence test as GetSelectedAccessMode. The stored 1 or 0 is turned into a bool
            // by comparing it with zero.
            if (documentType != null && readCommonValue<string>(documentType + "AccessModeAuto") != null)
                return readCommonValue<int>(documentType + "AccessModeAuto") != 0;
            return readCommonValue<int>("AccessModeAuto") != 0;
        }

        public bool GetServiceIntegrationEnabled(ServiceType serviceType)
        {
            string key = serviceType.RegId + "IntegrationEnabled";
            // For this one service type, a fixed alternate key is consulted when its own key is
            // absent. Every other type reads only its RegId-based key.
            if (serviceType == ServiceType.QuickBooksOnline && readCommonValue<string>(key) == null)
                return readCommonValue<int>("QuickBooksIntegrationEnabled") != 0;
            return readCommonValue<int>(key) != 0;
        }

        public void SetAccessModeAuto(string documentType, bool value)
        {
            if (documentType != null)
                writeCommonValue(documentType + "AccessModeAuto", value ? 1 : 0);
            else
                writeCommonValue("AccessModeAuto", value ? 1 : 0);
        }

        public bool GetAutoPrintNewDocuments(string documentSource, string documentType)
        {
            // documentSource and documentType are joined around the literal. For example, source
            // "Mail" and type "Orders" give MailAutoPrintNewOrders, and a null argument joins as
            // empty text. When that key is absent, the fallback is always the AutoPrintNewInvoices
            // key, whatever the type.
            if (readCommonValue<string>(documentSource + "AutoPrintNew" + documentType) != null)
                return readCommonValue<int>(documentSource + "AutoPrintNew" + documentType) != 0;
            return readCommonValue<int>("AutoPrintNewInvoices") != 0;
        }

        public void SetAutoPrintNewDocuments(string documentSource, string documentType, bool value)
        {
            // Always writes the combined key, so the shared AutoPrintNewInvoices fallback is never
            // changed by this setter.
            writeCommonValue(documentSource + "AutoPrintNew" + documentType, value ? 1 : 0);
        }

        public bool GetAutoPrintUpdatedDocuments(string documentSource, string documentType)
        {
            // Same key building and fixed fallback as GetAutoPrintNewDocuments, using the
            // AutoPrintUpdated literal and the AutoPrintUpdatedInvoices key.
            if (readCommonValue<string>(documentSource + "AutoPrintUpdated" + documentType) != null)
                return readCommonValue<int>(documentSource + "AutoPrintUpdated" + documentType) != 0;
            return readCommonValue<int>("AutoPrintUpdatedInvoices") != 0;
        }

        public void SetAutoPrintUpdatedDocuments(string documentSource, string documentType, bool value)
        {
            writeCommonValue(documentSource + "AutoPrintUpdated" + documentType, value ? 1 : 0);
        }

        public bool GetFitImageToPrinter()
        {
            return readCommonValue<int>("FitImageToPrinter") != 0;
        }

        public void SetFitImageToPrinter(bool value)
        {
            writeCommonValue("FitImageToPrinter", value ? 1 : 0);
        }

        public int GetOldFoldersRemovingPeriod()
        {
            // An absent value comes back as default(int), which is 0. Anything below 1, including
            // that, is replaced by 30.
            int ret = readCommonValue<int>("OldFoldersRemovingPeriodInDays");
            if (ret < 1)
                ret = 30;
            return ret;
        }

        public void SetOldFoldersRemovingPeriod(int value)
        {
            writeCommonValue("OldFoldersRemovingPeriodInDays", value);
        }

        public string GetPrinterName()
        {
            return readCommonValue<string>("PrinterName");
        }

        public string GetUserName()
        {
            return readCommonValue<string>("UserName");
        }

        public void SetUserName(string value)
        {
            writeCommonValue("UserName", value);
        }

        public string GetUserFirstName()
        {
            // Defaults to an empty string instead of null, unlike GetUserName and GetUserID.
            return readCommonValue<string>("UserFirstName", "");
        }

        public void SetUserFirstName(string value)
        {
            writeCommonValue("UserFirstName", value);
        }

        public string GetUserLastName()
        {
            return readCommonValue<string>("UserLastName", "");
        }

        public void SetUserLastName(string value)
        {
            writeCommonValue("UserLastName", value);
        }

        public string GetUserID()
        {
            return readCommonValue<string>("UserID");
        }

        public void SetUserID(string value)
        {
            writeCommonValue("UserID", value);
        }

        public string GetAuthToken()
        {
            return readCommonValue<string>("AuthToken");
        }

        public bool IsLoggedIn()
        {
            // Any non-empty token counts as logged in; LogOut stores an empty one.
            return !string.IsNullOrEmpty(GetAuthToken());
        }

        public void SetLoggedWithOwnAccount(bool value)
        {
            // This flag is stored as 1 or 0 and read back as an int, while the barcode and send
            // flags further down are written and read as bool. Each setter and getter pair must
            // use the same type, or the stored string will not convert back.
            writeCommonValue("LoggedWithOwnAccount", value ? 1 : 0);
        }

        public bool GetLoggedWithOwnAccount()
        {
            return readCommonValue<int>("LoggedWithOwnAccount") != 0;
        }

        public void SetAuthToken(string value)
        {
            writeCommonValue("AuthToken", value);
        }

        public int GetFormWidth()
        {
            return readCommonValue<int>("FormWidth");
        }

        public void SetFormWidth(int value)
        {
            writeCommonValue("FormWidth", value);
        }

        public int GetFormHeight()
        {
            return readCommonValue<int>("FormHeight");
        }

        public void SetFormHeight(int value)
        {
            writeCommonValue("FormHeight", value);
        }

        public string GetUserSessionID()
        {
            return readCommonValue<string>("UserSessionID");
        }

        public void SetUserSessionID(string value)
        {
            writeCommonValue("UserSessionID", value);
        }

        public string GetDepartmentID()
        {
            return readCommonValue<string>("DepartmentID");
        }

        public void SetDepartmentID(string value)
        {
            writeCommonValue("DepartmentID", value);
        }

        public string GetGroupID()
        {
            return readCommonValue<string>("GroupID");
        }

        public void SetGroupID(string value)
        {
            writeCommonValue("GroupID", value);
        }

        public string GetDepartmentUserID()
        {
            return readCommonValue<string>("DepartmentUserID");
        }

        public void SetDepartmentUserID(string value)
        {
            writeCommonValue("DepartmentUserID", value);
        }

        public string GetBarCodeTemplatesLatestUpdate()
        {
            return readCommonValue<string>("BarCodeTemplatesLatestUpdate");
        }

        public void SetBarCodeTemplatesLatestUpdate(string value)
        {
            writeCommonValue("BarCodeTemplatesLatestUpdate", value);
        }

        public string GetSelectedBarCodeTemplateID()
        {
            return readCommonValue<string>("SelectedBarCodeTemplateID");
        }

        public void SetSelectedBarCodeTemplateID(string value)
        {
            writeCommonValue("SelectedBarCodeTemplateID", value);
        }

        public bool GetSelectedBarCodeDrawSecondBarcode()
        {
            return readCommonValue<bool>("SelectedBarCodeDrawSecondBarcode");
        }

        public void SetSelectedBarCodeDrawSecondBarcode(bool value)
        {
            writeCommonValue("SelectedBarCodeDrawSecondBarcode", value);
        }

        public bool GetSelectedBarCodeRotate()
        {
            return readCommonValue<bool>("SelectedBarCodeRotate");
        }

        public void SetSelectedBarCodeRotate(bool value)
        {
            writeCommonValue("SelectedBarCodeRotate", value);
        }

        public string GetSelectedBarCodeTemplateName()
        {
            return readCommonValue<string>("SelectedBarCodeTemplateName");
        }

        public void SetSelectedBarCodeTemplateName(string value)
        {
            writeCommonValue("SelectedBarCodeTemplateName", value);
        }

        public string GetSelectedSharedLabelTemplateID()
        {
            return readCommonValue<string>("SelectedSharedLabelTemplateID");
        }

        public void SetSelectedSharedLabelTemplateID(string value)
        {
            writeCommonValue("SelectedSharedLabelTemplateID", value);
        }

        public string GetSelectedSharedLabelTemplateName()
        {
            return readCommonValue<string>("SelectedSharedLabelTemplateName");
        }

        public void SetSelectedSharedLabelTemplateName(string value)
        {
            writeCommonValue("SelectedSharedLabelTemplateName", value);
        }

        public int GetQRCodeSidePosition()
        {
            return readCommonValue<int>("QRCodeSidePosition");
        }

        public void SetQRCodeSidePosition(int value)
        {
            writeCommonValue("QRCodeSidePosition", value);
        }

        public int GetFirstDocumentBarcodeSidePosition()
        {
            return readCommonValue<int>("FirstDocumentBarcodeSidePosition");
        }

        public void SetFirstDocumentBarcodeSidePosition(int value)
        {
            writeCommonValue("FirstDocumentBarcodeSidePosition", value);
        }

        public int GetSecondDocumentBarcodeSidePosition()
        {
            return readCommonValue<int>("SecondDocumentBarcodeSidePosition");
        }

        public void SetSecondDocumentBarcodeSidePosition(int value)
        {
            writeCommonValue("SecondDocumentBarcodeSidePosition", value);
        }

        public bool GetDisableFirstDocumentBarcode()
        {
            return readCommonValue<bool>("DisableFirstDocumentBarcode");
        }

        public void SetDisableFirstDocumentBarcode(bool value)
        {
            writeCommonValue("DisableFirstDocumentBarcode", value);
        }

        public bool GetDisableSecondDocumentBarcode()
        {
            return readCommonValue<bool>("DisableSecondDocumentBarcode");
        }

        public void SetDisableSecondDocumentBarcode(bool value)
        {
            writeCommonValue("DisableSecondDocumentBarcode", value);
        }

        public bool GetPrintFirstPageOnly()
        {
            return readCommonValue<bool>("PrintFirstPageOnly");
        }

        public void SetPrintFirstPageOnly(bool value)
        {
            writeCommonValue("PrintFirstPageOnly", value);
        }

        public bool GetSendPrintedImageData()
        {
            // When the value is absent, image data defaults to true, whereas the PDF and combined
            // flags default to false.
            return readCommonValue<bool>("SendPrintedImageData", true);
        }

        public void SetSendPrintedImageData(bool value)
        {
            writeCommonValue("SendPrintedImageData", value);
        }

        public bool GetSendPrintedPdfData()
        {
            return readCommonValue<bool>("SendPrintedPdfData", false);
        }

        public void SetSendPrintedPdfData(bool value)
        {
            writeCommonValue("SendPrintedPdfData", value);
        }

        public bool GetSendPrintedBothData()
        {
            return readCommonValue<bool>("SendPrintedBothData", false);
        }

        public void SetSendPrintedBothData(bool value)
        {
            writeCommonValue("SendPrintedBothData", value);
        }

        public string GetBarcodeTemplatesFolder()
        {
            string path = null;
            // The fallback removes the last four characters of the log folder path. For example,
            // C:\App\Log\ becomes C:\App\, so the log folder must end in such a four-character
            // segment. Unlike the data and sent folders, this result is not created on disk.
            path = readCommonValue<string>("BarcodeTemplatesDir");
            if (string.IsNullOrWhiteSpace(path))
            {
                path = GetLogFolder();
                return path.Substring(0, path.Length - 4);
            }
            return path;
        }

        public string GetSoftwareUpdatesApiUrl()
        {
            string url = readCommonValue<string>("SoftwareUpdatesApiUrl");
            if (!string.IsNullOrWhiteSpace(url))
                return url;
            return "http://printer.vendor.example:8080/api/checkVersion";
        }

        public int GetSoftwareUpdatesPeriodSecs()
        {
            // Returned as stored, with no minimum applied. An absent value yields default(int).
            return readCommonValue<int>("SoftwareUpdatesPeriodSecs");
        }

        public string GetNotificationsApiUrl()
        {
            string url = readCommonValue<string>("NotificationsApiUrl");
            if (!string.IsNullOrWhiteSpace(url))
                return url;
            return "https://dev.vendor.example/api/1/notify/";
        }

        public int GetNotificationsPeriodSecs()
        {
            return readCommonValue<int>("NotificationsPeriodSecs");
        }

        public string GetPrintedImageDataUploadApiUrl()
        {
            string url = readCommonValue<string>("PrintedImageDataUploadApiUrl");
            if (!string.IsNullOrWhiteSpace(url))
                return url;
            return "https://dev.vendor.example/api/1/multipart_picture/?format=json";
        }

        public string GetPrintedPdfDataUploadApiUrl()
        {
            string url = readCommonValue<string>("PrintedPdfDataUploadApiUrl");
            if (!string.IsNullOrWhiteSpace(url))
                return url;
            return "https://dev.vendor.example/api/1/pdf/?format=json";
        }

        public string GetPdfUploadApiUrl()
        {
            string url = readCommonValue<string>("PdfUploadApiUrl");
            if (!string.IsNullOrWhiteSpace(url))
                return url;
            return "http://printer.vendor.example:8080/api/uploadedPDFProcessor";
        }

        public string GetDataFolder()
        {
            string path = null;
            path = readCommonValue<string>("DataDir");
            if (string.IsNullOrWhiteSpace(path))
            {
                path = GetLogFolder();
                // Uses the same four-character trim as the template folder, then appends a
                // toUpload subfolder, so C:\App\Log\ becomes C:\App\toUpload\. CreateDirectory
                // does nothing when the folder already exists, so repeating it on every call is
                // harmless.
                path = path.Substring(0, path.Length - 4) + @"toUpload\";
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        public string GetSentFolder()
        {
            string path = null;
            path = readCommonValue<string>("SentDir");
            if (string.IsNullOrWhiteSpace(path))
            {
                path = GetLogFolder();
                // Same trim-and-create rule as the data folder, giving a sent subfolder beside it.
                path = path.Substring(0, path.Length - 4) + @"sent\";
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        public SizeF GetLastPrintedSize()
        {
            float w = readCommonValue<float>("LastPrintedWidth");
            float h = readCommonValue<float>("LastPrintedHeight");
            // Both dimensions must be positive. If either is absent or not positive, the fixed
            // fallback is returned for both, not just for the bad one.
            if (w > 0.0 && h > 0)
                return new SizeF(w, h);
            return new SizeF((float)8.27, (float)11.69);
        }

        public void SetLastPrintedSize(SizeF size)
        {
            // Width and height are written as two separate values and are read back independently
            // by the getter.
            writeCommonValue("LastPrintedWidth", size.Width);
            writeCommonValue("LastPrintedHeight", size.Height);
        }

        public float GetLastPrintedDpi()
        {
            float dpi = readCommonValue("LastPrintedDpi", (float)0.0);
            // An absent, zero or negative value yields 300.
            if (dpi <= 0.0)
                dpi = (float)300.0;
            return dpi;
        }

        public void SetLastPrintedDpi(float dpi)
        {
            writeCommonValue("LastPrintedDpi", dpi);
        }

        public string GetQRCodeTemplateId()
        {
            return readCommonValue<string>("QRCodeTemplateId");
        }

        public void SetQRCodeTemplateId(string value)
        {
            writeCommonValue("QRCodeTemplateId", value);
        }

        public PointF GetQRCodePosition()
        {
            // No fallback here: absent coordinates read as default(float), which gives the origin.
            float x = readCommonValue<float>("QRCodeX");
            float y = readCommonValue<float>("QRCodeY");
            return new PointF(x, y);
        }

        public void SetQRCodePosition(PointF pos)
        {
            writeCommonValue("QRCodeX", pos.X);
            writeCommonValue("QRCodeY", pos.Y);
        }

        public PointF GetLastBarcodePosition()
        {
            float x = readCommonValue<float>("LastBarcodeX");
            float y = readCommonValue<float>("LastBarcodeY");
            return new PointF(x, y);
        }

        public void SetLastBarcodePosition(PointF pos)
        {
            writeCommonValue("LastBarcodeX", pos.X);
            writeCommonValue("LastBarcodeY", pos.Y);
        }

        public PointF GetSecondDocumentBarcodePosition()
        {
            // -11 marks an absent value, and only X is tested. A stored X with an absent Y
            // therefore yields the point (X, -11), while an absent X yields the default (0, 10).
            float x = readCommonValue("SecondDocumentBarcodePositionX", (float)-11.0);
            float y = readCommonValue("SecondDocumentBarcodePositionY", (float)-11.0);
            if (x != -11)
                return new PointF(x, y);
            return new PointF(0, 10);
        }

        public void SetSecondDocumentBarcodePosition(PointF pos)
        {
            writeCommonValue("SecondDocumentBarcodePositionX", pos.X);
            writeCommonValue("SecondDocumentBarcodePositionY", pos.Y);
        }

        public System.Drawing.RotateFlipType GetQRCodeOrientation()
        {
            System.Drawing.RotateFlipType ret = RotateFlipType.RotateNoneFlipNone;
            // A negative value keeps RotateNoneFlipNone, and any non-negative integer is cast to
            // the enum as stored. The setter writes the enum's integer value, so a round trip
            // preserves it.
            int value = readCommonValue<int>("QRCodeOrientation");
            if (value >= 0)
                ret = (System.Drawing.RotateFlipType)value;
            return ret;
        }

        public void SetQRCodeOrientation(System.Drawing.RotateFlipType value)
        {
            writeCommonValue("QRCodeOrientation", (int)value);
        }

        public System.Drawing.RotateFlipType GetLastBarcodeOrientation()
        {
            System.Drawing.RotateFlipType ret = RotateFlipType.RotateNoneFlipNone;
            int value = readCommonValue<int>("LastBarcodeOrientation");
            if (value >= 0)
                ret = (System.Drawing.RotateFlipType)value;
            return ret;
        }

        public void SetLastBarcodeOrientation(System.Drawing.RotateFlipType value)
        {
            writeCommonValue("LastBarcodeOrientation", (int)value);
        }

        public System.Drawing.RotateFlipType GetSecondDocumentBarcodeOrientation()
        {
            System.Drawing.RotateFlipType ret = RotateFlipType.RotateNoneFlipNone;
            int value = readCommonValue<int>("SecondDocumentBarcodeOrientation");
            if (value >= 0)
                ret = (System.Drawing.RotateFlipType)value;
            return ret;
        }

        public void SetSecondDocumentBarcodeOrientation(System.Drawing.RotateFlipType value)
        {
            writeCommonValue("SecondDocumentBarcodeOrientation", (int)value);
        }

        public bool GetDoPrintToFilePrinter(string documentType)
        {
            // Per-document override with the shared key as fallback, using the same pattern as
            // GetSelectedAccessMode.
            if (documentType != null && readCommonValue<string>(documentType + "DoPrintToFilePrinter") != null)
                return readCommonValue<int>(documentType + "DoPrintToFilePrinter") != 0;
            return readCommonValue<int>("DoPrintToFilePrinter") != 0;
        }

        public void SetDoPrintToFilePrinter(string documentType, bool value)
        {
            if (documentType != null)
                writeCommonValue(documentType + "DoPrintToFilePrinter", value ? 1 : 0);
            else
                writeCommonValue("DoPrintToFilePrinter", value ? 1 : 0);
        }

        public bool GetUseFilePrinterMargins()
        {
            return readCommonValue<int>("UseFilePrinterMargins") != 0;
        }

        public void SetUseFilePrinterMargins(bool value)
        {
            writeCommonValue("UseFilePrinterMargins", value ? 1 : 0);
        }

        public string GetFilePrinterName()
        {
            return readCommonValue<string>("FilePrinterName");
        }

        public void SetFilePrinterName(string printerName)
        {
            writeCommonValue("FilePrinterName", printerName);
        }

        public int GetFilePrinterCopiesCount(string documentType)
        {
            // Math.Max raises both the override and the shared count to at least 1, so a zero,
            // negative or absent count means one copy.
            if (documentType != null && readCommonValue<string>(documentType + "FilePrinterCopiesCount") != null)
                return Math.Max(1, readCommonValue<int>(documentType + "FilePrinterCopiesCount"));
            return Math.Max(1, readCommonValue<int>("FilePrinterCopiesCount"));
        }

        public void SetFilePrinterCopiesCount(string documentType, int value)
        {
            if (documentType != null)
                writeCommonValue(documentType + "FilePrinterCopiesCount", value);
            else
                writeCommonValue("FilePrinterCopiesCount", value);
        }

        public bool GetDoPrintToBarcodePrinter()
        {
            return readCommonValue<int>("DoPrintToBarcodePrinter") != 0;
        }

        public void SetDoPrintToBarcodePrinter(bool value)
        {
            writeCommonValue("DoPrintToBarcodePrinter", value ? 1 : 0);
        }

        public bool GetDoPrintToSharedLabelPrinter()
        {
            return readCommonValue<int>("DoPrintToSharedLabelPrinter") != 0;
        }

        public void SetDoPrintToSharedLabelPrinter(bool value)
        {
            writeCommonValue("DoPrintToSharedLabelPrinter", value ? 1 : 0);
        }

        public string GetBarcodePrinterName()
        {
            return readCommonValue<string>("BarcodePrinterName");
        }

        public void SetBarcodePrinterName(string printerName)
        {
            writeCommonValue("BarcodePrinterName", printerName);
        }

        public int GetBarcodeCopiesCount()
        {
            // An absent or non-positive count becomes 1. The setter stores whatever it is given.
            int ret = readCommonValue<int>("BarcodeCopiesCount");
            if (ret < 1)
                ret = 1;
            return ret;
        }

        public void SetBarcodeCopiesCount(int value)
        {
            writeCommonValue("BarcodeCopiesCount", value);
        }

        public string GetSharedLabelPrinterName()
        {
            return readCommonValue<string>("SharedLabelPrinterName");
        }

        public void SetSharedLabelPrinterName(string printerName)
        {
            writeCommonValue("SharedLabelPrinterName", printerName);
        }

        public int GetSharedLabelCopiesCount()
        {
            int ret = readCommonValue<int>("SharedLabelCopiesCount");
            if (ret < 1)
                ret = 1;
            return ret;
        }

        public void SetSharedLabelCopiesCount(int value)
        {
            writeCommonValue("SharedLabelCopiesCount", value);
        }

        public bool GetHotFolderEnabled()
        {
            return readCommonValue<int>("HotFolderEnabled") != 0;
        }

        public void SetHotFolderEnabled(bool value)
        {
            writeCommonValue("HotFolderEnabled", value ? 1 : 0);
        }

        public string GetHotFolder()
        {
            return readCommonValue<string>("HotFolder");
        }

        public void SetHotFolder(string value)
        {
            writeCommonValue("HotFolder", value);
        }

        public int GetHotFolderDelay()
        {
            // An absent value means 2. The setter's parameter names the unit as seconds.
            return readCommonValue<int>("HotFolderDelay", 2);
        }

        public void SetHotFolderDelay(int secs)
        {
            writeCommonValue("HotFolderDelay", secs);
        }

        public string[] GetSupportedRasterImageExtensions()
        {
            // The returned array is the field itself, not a copy.
            return m_RasterExts;
        }

        public T ReadValue<T>(string name, T defaultValue = default(T))
        {
            // Gives public access to the product key for names that have no dedicated accessor,
            // with the same hive fallback and conversion as every typed getter.
            return readCommonValue<T>(name, defaultValue);
        }

        public void WriteValue(string name, object value)
        {
            writeCommonValue(name, value);
        }

        protected T readAppConfigValue<T>(String name, T defaultValue = default(T))
        {
            // Reads the application's .config appSettings instead of the registry. A missing entry
            // returns defaultValue without passing it through Cast.
            object value = ConfigurationManager.AppSettings[name];
            if (value == null)
                return defaultValue;
            return ObjUtils.Cast<T>(value);
        }

        protected T readGlobalValue<T>(String name, T defaultValue = default(T))
        {
            object value = null;
            // Tries the current user and then the local machine under the company key. The &&
            // chain stops at the first hive that holds the value.
            if (!this.readRegValue(RegistryHive.CurrentUser, cMainKeyName, name, out value, defaultValue) &&
                !this.readRegValue(RegistryHive.LocalMachine, cMainKeyName, name, out value, defaultValue))
                value = defaultValue;
            return ObjUtils.Cast<T>(value);
        }

        protected void writeGlobalValue(String name, object value)
        {
            // Like every write helper, this writes only to the current user's hive.
            this.writeRegValue(cMainKeyName, name, value);
        }

        protected T readCommonValue<T>(String name, T defaultValue = default(T))
        {
            object value = null;
            // If neither hive holds the value, defaultValue is converted and returned, so a stored
            // value equal to the default looks the same as an absent one. The presence checks
            // elsewhere read as string with a null default so they can tell the two apart.
            if (!this.readRegValue(RegistryHive.CurrentUser, cProductKeyName, name, out value, defaultValue) &&
                !this.readRegValue(RegistryHive.LocalMachine, cProductKeyName, name, out value, defaultValue))
                value = defaultValue;
            return ObjUtils.Cast<T>(value);
        }

        protected void writeCommonValue(String name, object value)
        {
            this.writeRegValue(cProductKeyName, name, value);
        }

        protected T readAppValue<T>(String name, T defaultValue = default(T))
        {
            object value = null;
            // Per-app values sit in a subkey named after the appName given to the constructor.
            if (!this.readRegValue(RegistryHive.CurrentUser, cProductKeyName + @"\" + m_AppName, name, out value, defaultValue) &&
                !this.readRegValue(RegistryHive.LocalMachine, cProductKeyName + @"\" + m_AppName, name, out value, defaultValue))
                value = defaultValue;
            return ObjUtils.Cast<T>(value);
        }

        protected void writeAppValue(String name, object value)
        {
            this.writeRegValue(cProductKeyName + @"\" + m_AppName, name, value);
        }

        protected T readGrpValue<T>(String grpName, String name, T defaultValue = default(T))
        {
            object value = null;
            // grpName names a subkey of the product key; for example, grpName "Printers" reads
            // from the product key's Printers child.
            if (!this.readRegValue(RegistryHive.CurrentUser, cProductKeyName + @"\" + grpName, name, out value, defaultValue) &&
                !this.readRegValue(RegistryHive.LocalMachine, cProductKeyName + @"\" + grpName, name, out value, defaultValue))
                value = defaultValue;
            return ObjUtils.Cast<T>(value);
        }

        protected void writeGrpValue(String grpName, String name, object value)
        {
            this.writeRegValue(cProductKeyName + @"\" + grpName, name, value);
        }

        /// <summary>
        /// Synchronized locks on this instance, so registry calls through the same context do not
        /// interleave. Separate instances or processes are not serialised by this lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool readRegValue(RegistryHive hive, String keyName, String name, out object value, object defaultValue)
        {
            // Registry32 opens the 32-bit view, so on 64-bit Windows the data lives under the
            // WOW6432Node branch whatever the process bitness.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                // The key is opened read-only. A missing key and a missing value both set value to
                // the default and return false.
                using (RegistryKey key = baseKey.OpenSubKey(keyName))
                {
                    if (key == null)
                    {
                        value = defaultValue;
                        return false;
                    }
                    // GetValue returns null for an absent name, and that is the only presence
                    // test. An existing empty string counts as present.
                    value = key.GetValue(name);
                    if (value == null)
                    {
                        value = defaultValue;
                        return false;
                    }
                    return true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void writeRegValue(String keyName, String name, object value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                // A null value deletes the entry instead of storing it, so a later read falls back
                // to the machine hive or the default. An empty string, by contrast, stays present.
                if (value != null)
                {
                    // CreateSubKey opens the key for writing and creates any missing part of the
                    // path.
                    using (RegistryKey key = baseKey.CreateSubKey(keyName))
                    {
                        // Every value is converted to a string before it is stored, so ints,
                        // floats and bools all become registry string values. They are converted
                        // back through ObjUtils.Cast on read.
                        key.SetValue(name, ObjUtils.Cast<String>(value));
                    }
                }
                else
                {
                    // The key is opened writable only if it already exists. Passing false to
                    // DeleteValue means an absent name does not throw.
                    using (RegistryKey key = baseKey.OpenSubKey(keyName, true))
                    {
                        if (key != null)
                            key.DeleteValue(name, false);
                    }
                }
            }
        }
    }
}
