/*
 * Collects a shop name, checks it, then loads the service's authorization page in an embedded
 * browser and watches each loaded page for the redirect that carries the OAuth token and verifier.
 * The processor passed to the constructor owns the shared state. It supplies the saved shop name,
 * the authorization URL and the redirect prefix, and it receives the token pair through Connect.
 * The URL is fetched on a background task and the browser work is handed to submitAction. A
 * refused Connect disconnects and restarts navigation, and any failure on the redirect path closes
 * the form.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using log4net;
using System.Web;

namespace FenraNex.FreshBooks
{
    public class FBAuthForm : Form
    {
        /// <summary>
        /// Option passed to InternetSetOption in navigate before each navigation.
        /// </summary>
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        private ILog m_Logger = LogManager.GetLogger(typeof(FBAuthForm));

        /// <summary>
        /// Holds the service context and does the token exchange; this form never creates or
        /// disposes it.
        /// </summary>
        private FBInvoicesProcessor m_Processor;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser m_WebBrowser;
        private System.Windows.Forms.Label m_Label;
        private System.Windows.Forms.TextBox m_ShopAddressTextBox;
        private System.Windows.Forms.Button m_LoginButton;
        private System.Windows.Forms.Label m_AddrLabel;

        public FBAuthForm(FBInvoicesProcessor processor)
        {
            m_Processor = processor;

            InitializeComponent();

            // Prefills the box with the stored shop name, which beginAuthentication overwrites
            // with the cleaned name on every accepted entry.
            m_ShopAddressTextBox.Text = m_Processor.ServiceContext.UserShop;
   
            // Enter in the box and the Log in button both start the same flow, so the input checks
            // live in one place.
            m_ShopAddressTextBox.KeyDown += (object o, KeyEventArgs ev) =>
                                            {
                                                if (ev.KeyCode == Keys.Return)
                                                    beginAuthentication();
                                            };
            m_LoginButton.Click += (object o, EventArgs ev) => beginAuthentication();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Centres the label horizontally; a Width of 920 and a label width of 147 give Left =
            // (920 - 147) / 2 = 386.
            m_Label.Left = (Width - m_Label.Width) / 2;

            // Treats the box and the suffix label as one group. With the designer values this is
            // 619 - 184 = 435, and a Width of 920 gives delta = (920 - 435) / 2 - 184 = 58. Both
            // controls move by the same amount, so they stay side by side.
            int wAddrAndBox = m_AddrLabel.Right - m_ShopAddressTextBox.Left;
            int delta = (Width - wAddrAndBox) / 2 - m_ShopAddressTextBox.Left;

            m_ShopAddressTextBox.Left += delta;
            m_AddrLabel.Left += delta;

            m_LoginButton.Left = (Width - m_LoginButton.Width) / 2;

            // Forces a normal window state and gives the form focus each time it is shown.
            WindowState = FormWindowState.Normal;
            Activate();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Exceptions from Load handlers are logged and swallowed so the form still opens.
            try
            {
                base.OnLoad(e);
            }
            catch (Exception ee)
            {
                m_Logger.Error("OnLoad() failed.", ee);
            }
        }

        /// <summary>
        /// WinINet call used only to end the browser session before navigating; its result is
        /// checked only as true or false.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet,
                                                     int dwOption,
                                                     IntPtr lpBuffer,
                                                     int lpdwBufferLength);

        private void beginAuthentication()
        {
            try
            {
                string inputAdr = m_ShopAddressTextBox.Text.Trim();
                // Empty or whitespace input stops here with the form unchanged, so the user can
                // retype.
                if (inputAdr == "")
                {
                    MessageBox.Show("Please enter Shop Name !",
                                    "ZenvoRio: FreshBooks Authentication Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The name must form a valid DNS host once the suffix shown beside the box is
                // appended. Anything giving Unknown, such as a name with spaces, is refused before
                // any control is hidden.
                if (Uri.CheckHostName(inputAdr + ".freshbooks.com") == UriHostNameType.Unknown)
                {
                    MessageBox.Show("Invalid Shop Name !",
                                    "ZenvoRio: FreshBooks Authentication Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Hiding the input controls reveals the docked browser, which was added last and
                // so sits beneath them in z-order.
                m_Label.Visible = false;
                m_ShopAddressTextBox.Visible = false;
                m_LoginButton.Visible = false;
                m_AddrLabel.Visible = false;

                // Keeps only the text after a scheme separator and before the first slash, so
                // a//b/c becomes b.
                int startPos = inputAdr.IndexOf("//");
                if (startPos != -1)
                    inputAdr = inputAdr.Substring(startPos + 2);

                int endPos = inputAdr.IndexOf('/');
                if (endPos != -1)
                    inputAdr = inputAdr.Substring(0, endPos);

                // Stored on the shared context before navigate runs, so the processor holds the
                // new value when the URL is requested.
                m_Processor.ServiceContext.UserShop = inputAdr;
                navigate();
            }
            catch (Exception ee)
            {
                m_ShopAddressTextBox.Enabled = true;
                m_Logger.Error("beginAuthentication() failed", ee);
            }
        }

        private void navigate()
        {
            try
            {
                // The authorization URL is fetched on a long-running task so the form stays
                // responsive during the request; all browser and dialog work goes through
                // submitAction.
                System.Threading.Tasks.Task.Factory.StartNew(()=>
                {
                    try
                    {
                        string url = m_Processor.GetAuthorizeUrl();
                        m_Processor.ServiceContext.TAppContext.submitAction(
                            () =>
                            {
                                m_Logger.Info("auth url = [" + url + "]");
                                // Ends the WinINet browser session that the embedded browser uses,
                                // so an earlier sign-in is not carried over; a failure is only
                                // logged and navigation continues.
                                if (!InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION,
                                    IntPtr.Zero, 0))
                                {
                                    m_Logger.Error("InternetSetOption() failed");
                                }

                                m_Logger.Info("Navigate to url");
                                m_WebBrowser.Navigate(url);
                            });
                    }
                    catch (Exception ee)
                    {
                        // A failure getting the URL shows a message and closes the form rather
                        // than leaving an empty browser.
                        m_Logger.Error("connection failed.", ee);
                        m_Processor.ServiceContext.TAppContext.submitAction(
                            () =>
                            {
                                MessageBox.Show("Can't connect to FreshBooks. Please try again later.",
                                                "ZenvoRio: Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                Close();
                            });
                    }
                }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
            }
            catch (Exception ee)
            {
                // Only errors from starting the task reach here; errors inside the task are
                // handled by the inner catch.
                m_Logger.Error("navigate() failed", ee);
                throw;
            }
        }

        /// <summary>
        /// Runs for every document the browser finishes loading; only a URL beginning with the
        /// context's redirect prefix is acted on.
        /// </summary>
        private void onWebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                m_Logger.Info("onWebBrowserDocumentCompleted " + m_WebBrowser.Url.AbsoluteUri);

                if (m_WebBrowser.Url.AbsoluteUri.StartsWith(m_Processor.ServiceContext.RedirectUrl))
                {
                    // Reads oauth_token and oauth_verifier from the redirect query; Get yields
                    // null for a missing key, and that null goes to Connect as is.
                    NameValueCollection qscoll =  HttpUtility.ParseQueryString(m_WebBrowser.Url.Query);
                    if (m_Processor.Connect(qscoll.Get("oauth_token"), qscoll.Get("oauth_verifier")))
                        Close();
                    else
                    {
                        MessageBox.Show("FreshBooks can be connected to one ZenvoRio user at a time.\r" +
                                        "You will need to log in again, because another user\r" +
                                        "has been connected to FreshBooks last time.", "ZenvoRio: FreshBooks Error", 
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // A refused connection clears the stored connection and restarts the flow
                        // from a fresh authorization URL, leaving the form open.
                        m_Processor.Disconnect();
                        navigate();
                    }
                }
            }
            catch (Exception ee)
            {
                // Any exception here, including one from Connect, is logged and the form closes.
                m_Logger.Error("onWebBrowserDocumentCompleted() failed", ee);
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Refuses to build the controls on a named thread other than MainGUI; an unnamed thread
        /// passes this check.
        /// </summary>
        private void InitializeComponent()
        {
            if (!String.IsNullOrEmpty(Thread.CurrentThread.Name) && Thread.CurrentThread.Name != "MainGUI")
                throw new Exception("Not a GUI thread !");

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FBAuthForm));
            this.m_WebBrowser = new System.Windows.Forms.WebBrowser();
            this.m_Label = new System.Windows.Forms.Label();
            this.m_ShopAddressTextBox = new System.Windows.Forms.TextBox();
            this.m_LoginButton = new System.Windows.Forms.Button();
            this.m_AddrLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_WebBrowser
            // 
            this.m_WebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_WebBrowser.Location = new System.Drawing.Point(0, 0);
            this.m_WebBrowser.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.m_WebBrowser.MinimumSize = new System.Drawing.Size(15, 16);
            this.m_WebBrowser.Name = "m_WebBrowser";
            this.m_WebBrowser.ScrollBarsEnabled = false;
            this.m_WebBrowser.Size = new System.Drawing.Size(902, 425);
            this.m_WebBrowser.TabIndex = 0;
            this.m_WebBrowser.DocumentCompleted +=
                new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.onWebBrowserDocumentCompleted);
            // 
            // m_Label
            // 
            this.m_Label.AutoSize = true;
            this.m_Label.BackColor = System.Drawing.SystemColors.Window;
            this.m_Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular,
                                                        System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.m_Label.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_Label.Location = new System.Drawing.Point(254, 141);
            this.m_Label.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_Label.Name = "m_Label";
            this.m_Label.Size = new System.Drawing.Size(147, 29);
            this.m_Label.TabIndex = 1;
            this.m_Label.Text = "Shop Name:";
            // 
            // m_ShopAddressTextBox
            // 
            this.m_ShopAddressTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_ShopAddressTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F,
                                                                     System.Drawing.FontStyle.Regular,
                                                                     System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.m_ShopAddressTextBox.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.m_ShopAddressTextBox.Location = new System.Drawing.Point(184, 187);
            this.m_ShopAddressTextBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.m_ShopAddressTextBox.Name = "m_ShopAddressTextBox";
            this.m_ShopAddressTextBox.Size = new System.Drawing.Size(286, 26);
            this.m_ShopAddressTextBox.TabIndex = 2;
            // 
            // m_LoginButton
            // 
            this.m_LoginButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_LoginButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F,
                                                              System.Drawing.FontStyle.Regular,
                                                              System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.m_LoginButton.Location = new System.Drawing.Point(290, 233);
            this.m_LoginButton.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.m_LoginButton.Name = "m_LoginButton";
            this.m_LoginButton.Size = new System.Drawing.Size(88, 39);
            this.m_LoginButton.TabIndex = 3;
            this.m_LoginButton.Text = "Log in";
            this.m_LoginButton.UseVisualStyleBackColor = true;
            // 
            // m_AddrLabel
            // 
            this.m_AddrLabel.AutoSize = true;
            this.m_AddrLabel.BackColor = System.Drawing.SystemColors.Window;
            this.m_AddrLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F,
                                                            System.Drawing.FontStyle.Regular,
                                                            System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.m_AddrLabel.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_AddrLabel.Location = new System.Drawing.Point(470, 187);
            this.m_AddrLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_AddrLabel.Name = "m_AddrLabel";
            this.m_AddrLabel.Size = new System.Drawing.Size(149, 24);
            this.m_AddrLabel.TabIndex = 5;
            this.m_AddrLabel.Text = ".freshbooks.com";
            // 
            // FBAuthForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(902, 425);
            this.Controls.Add(this.m_AddrLabel);
            this.Controls.Add(this.m_ShopAddressTextBox);
            this.Controls.Add(this.m_LoginButton);
            this.Controls.Add(this.m_Label);
            this.Controls.Add(this.m_WebBrowser);
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "FBAuthForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZenvoRio: FreshBooks Authentication";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
