/*
 * Lets the user pick a store and signs it in through the store's OAuth page, shown in an embedded
 * browser. The Log in button or the Enter key checks and trims the shop name, then hands it to
 * navigate(). navigate() resets the WinINet cookie session and loads the authorize URL. It also
 * keeps a random state value in m_State. When a page loads at the redirect address and carries
 * that same state, the returned code goes to the processor's Connect. If Connect refuses, the form
 * disconnects and starts sign-in again.
 */
using System;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace FenraNex.Shopify {
    public partial class ShopifyAuthForm : System.Windows.Forms.Form {
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(ShopifyAuthForm));

        private ShopifyInvoicesProcessor m_Processor;

        /// <summary>
        /// Holds the value expected back from the current authorization request. It is null before
        /// the first navigation and again once a redirect has been accepted.
        /// </summary>
        private string m_State;

        /// <summary>
        /// These three constants are only passed to InternetSetOption in navigate().
        /// </summary>
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(
        IntPtr hInternet,
        int dwOption,
        IntPtr lpBuffer,
        int lpdwBufferLength);

        /// <summary>
        /// The text box starts with the last shop stored in ServiceContext. The Enter key and the
        /// button both lead to beginAuthentication.
        /// </summary>
        public ShopifyAuthForm(ShopifyInvoicesProcessor processor) {
            m_Processor = processor;
            InitializeComponent();
            m_ShopAddressTextBox.Text = m_Processor.ServiceContext.UserShop;

            m_ShopAddressTextBox.KeyDown += (o, ev) => {
                if (ev.KeyCode == System.Windows.Forms.Keys.Enter) {
                    beginAuthentication();
                    return;
                }
            };

            m_LoginButton.Click += (o, ev) => {
                beginAuthentication();
            };
        }

        /// <summary>
        /// Centring waits until OnShown because Width is only final then. The text box and its
        /// ".myshopify.com" label move by the same shift, so they stay side by side. From the
        /// designer values, panelWidth = 485 - 184 = 301. If Width were 684, shift would be (684 -
        /// 301) / 2 - 184 = 7.
        /// </summary>
        protected override void OnShown(EventArgs e) {
            base.OnShown(e);

            // Center the label
            m_Label.Left = (Width - m_Label.Width) / 2;

            // Center ShopAddressTextBox panel
            int panelWidth = m_AddrLabel.Right - m_ShopAddressTextBox.Left;
            int width = Width;
            int shift = (width - panelWidth) / 2 - m_ShopAddressTextBox.Left;
            m_ShopAddressTextBox.Left += shift;
            m_AddrLabel.Left += shift;

            // Center the login button
            m_LoginButton.Left = (Width - m_LoginButton.Width) / 2;

            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Errors thrown by base.OnLoad, including from Load handlers, are logged and do not
        /// escape.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            try {
                base.OnLoad(e);
            }
            catch (Exception x) {
                m_Logger.Error("OnLoad() failed.", x);
            }
        }
        void beginAuthentication() {
            try {
                string Shop = m_ShopAddressTextBox.Text.Trim();

                // Trim runs first, so input made only of spaces also ends here.
                if (Shop == "") {
                    MessageBox.Show(
                            "Please enter Shop Address !",
                            "ZenvoRio: Shopify Authentication Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    return;
                }

                int idx = Shop.IndexOf("//");
                if (idx != -1) {
                    Shop = Shop.Substring(idx + 2);
                }
                idx = Shop.IndexOf('/');
                if (idx != -1) {
                    Shop = Shop.Substring(0, idx);
                }

                // The domain suffix is added before the check. For example, "my shop" gives
                // Unknown and is rejected, while "myshop" gives a Dns name.
                if (Uri.CheckHostName(Shop + ".myshopify.com") == UriHostNameType.Unknown) {
                    MessageBox.Show(
                            "Invalid Shop Name !",
                            "ZenvoRio: Shopify Authentication Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    return;
                }

                m_Label.Visible = false;
                m_ShopAddressTextBox.Visible = false;
                m_AddrLabel.Visible = false;
                m_LoginButton.Visible = false;

                // The shop name is stored before navigating because navigate() reads it back from
                // ServiceContext.
                m_Processor.ServiceContext.UserShop = Shop;
                navigate();
            }
            catch (Exception x) {
                m_ShopAddressTextBox.Enabled = true;
                m_Label.Visible = true;
                m_ShopAddressTextBox.Visible = true;
                m_AddrLabel.Visible = true;
                m_LoginButton.Visible = true;
                m_Logger.Error("beginAuthentication() failed", x);
            }
        }

        /// <summary>
        /// Each call makes a new state value, so an earlier state can no longer match. The call is
        /// repeated when Connect is refused.
        /// </summary>
        unsafe void navigate() {
            try {
                string shopHost = m_Processor.ServiceContext.UserShop;
                m_State = createState();
                string uri =
                    "https://" + shopHost + ".myshopify.com/admin/oauth/authorize" +
                    "?client_id=" + m_Processor.ServiceContext.ApiKey +
                    "&scope=read_products,read_customers,read_orders" +
                    "&redirect_uri=" + m_Processor.ServiceContext.RedirectUrl +
                    "&state=" + m_State;

                m_Logger.Info("IE version: " + m_WebBrowser.Version);
                m_Logger.Info("User shop: " + shopHost);

                // A zero handle applies the option to the whole process's WinINet session.
                // Failures are only logged, and navigation still goes ahead.
                if (!InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0)) {
                    m_Logger.Error("InternetSetOption() failed");
                }

                // The option value is passed by the address of a local int. It only has to live
                // until the native call returns.
                int set = INTERNET_SUPPRESS_COOKIE_PERSIST;
                int* optionPointer = &set;
                IntPtr optionPointerPtr = new IntPtr(optionPointer);

                if (!InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, optionPointerPtr, sizeof(int))) {
                    m_Logger.Error("InternetSetOption() failed");
                }
                m_Logger.Info("Navigate to url: " + uri);
                m_WebBrowser.ScriptErrorsSuppressed = true;
                m_WebBrowser.AllowNavigation = true;
                m_WebBrowser.Navigate(uri);
            }
            catch (Exception x) {
                m_Logger.Error("navigate() failed", x);
                // The error is rethrown so the caller's catch also sees it.
                throw;
            }
        }

        /// <summary>
        /// Fills 32 random bytes from the cryptographic generator and writes each as two lowercase
        /// hex digits, giving a 64-character string.
        /// </summary>
        private static string createState() {
            byte[] bytes = new byte[32];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) {
                rng.GetBytes(bytes);
            }
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// This runs for every document the browser finishes loading. It acts only when the address
        /// begins with RedirectUrl.
        /// </summary>
        void onWebBrowserDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e) {
            try {
                m_Logger.Info("onWebBrowserDocumentCompleted " + m_WebBrowser.Url.AbsoluteUri);
                if (m_WebBrowser.Url.AbsoluteUri.StartsWith(m_Processor.ServiceContext.RedirectUrl)) {

                    NameValueCollection args = HttpUtility.ParseQueryString(m_WebBrowser.Url.Query);

                    string state = args.Get("state");
                    // A redirect is accepted only if its state exactly equals the pending m_State.
                    // A missing state or an already-cleared m_State is refused.
                    if (m_State == null || !string.Equals(state, m_State, StringComparison.Ordinal)) {
                        m_Logger.Error("onWebBrowserDocumentCompleted(): state parameter does not match");
                        return;
                    }
                    // m_State is cleared, so another completion event for the same redirect cannot
                    // pass the check again.
                    m_State = null;

                    if (m_Processor.Connect(args.Get("code"))) {
                        Close();
                    }
                    else {

                        MessageBox.Show(
                            "Shopify can be connected to one ZenvoRio user at a time.\rYou will need to log in again, because another user\rhas been connected to Shopify last time.",
                            "ZenvoRio: Shopify Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        // The old connection is dropped and sign-in starts again with a new state.
                        m_Processor.Disconnect();
                        navigate();
                    }
                }
            }
            catch (Exception x) {
                m_Logger.Error("onWebBrowserDocumentCompleted() failed", x);
                // Any error while handling a page closes the form.
                Close();
            }
        }
    }
}
