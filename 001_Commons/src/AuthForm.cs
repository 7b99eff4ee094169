/*
 * Runs a sign-in window that loads Google's sign-in page in an embedded browser and waits for the
 * browser to reach the callback host. On Load, the form shows a waiting label, hides the browser
 * and starts navigation. Each finished page raises DocumentCompleted. On any other host, the
 * handler reveals the browser so the user can sign in. On the callback host, it reads hidden
 * elements and the session cookie into public fields and closes the form once the id, token and
 * name are all present.
 */
using System;
using log4net;
using System.ComponentModel;
using System.Windows.Forms;

namespace Commons
{
    public class AuthForm : System.Windows.Forms.Form
    {
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(AuthForm));

        private System.Windows.Forms.WebBrowser mWebBrowser;
        /// <summary>
        /// Results filled by the callback handling; a field keeps its earlier value when a later
        /// callback page lacks its element, except mSessionID, which is reset to empty when no
        /// cookie matches.
        /// </summary>
        public bool mIsLoggedOn;
        public string mUserID;
        public string mUserName;
        public string mAuthToken;
        public string mSessionID;
        private System.Windows.Forms.Label mWaitingLabel;
        private System.ComponentModel.IContainer components;

        public AuthForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception is logged and swallowed, so a failed page leaves the form open with
        /// whatever fields were already set.
        /// </summary>
        void mWebBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                m_Logger.Info("mWebBrowser_DocumentCompleted " + mWebBrowser.Url.Host);
                if (mWebBrowser.Url.Host.ToLower() == "auth.tagservice.example")
                {
                    m_Logger.Info("mWebBrowser.Document=" + mWebBrowser.Document.ToString());
                    System.Windows.Forms.HtmlElement h = mWebBrowser.Document.GetElementById("_id");
                    // If the plain id is not found, a second lookup tries the same id wrapped in
                    // quote characters; the same pair of lookups is repeated for each field below.
                    if (h == null) h = mWebBrowser.Document.GetElementById("”_id”");
                    if (h != null)
                        mUserID = h.InnerText.Trim();
                    m_Logger.Info("id=" + mUserID);

                    h = mWebBrowser.Document.GetElementById("_at");
                    if (h == null) h = mWebBrowser.Document.GetElementById("”_at”");
                    if (h != null)
                        mAuthToken = h.InnerText.Trim();
                    m_Logger.Info("mAuthToken=" + (string.IsNullOrEmpty(mAuthToken) ? "<none>" : "<set>"));

                    h = mWebBrowser.Document.GetElementById("_un");
                    if (h == null) h = mWebBrowser.Document.GetElementById("”_un”");
                    if (h != null)
                        mUserName = h.InnerText.Trim();
                    m_Logger.Info("mUserName=" + mUserName);

                    // The search runs on a lowercased copy of the cookie, but the value is cut
                    // from the original string; for example, in "a=1; SessionID=abc; b=2",
                    // "sessionid=" is found at 5, so the value starts at 15, the next ";" is at
                    // 18, and the length is 18-5-10=3, giving "abc".
                    int indexStart = (mWebBrowser.Document.Cookie ?? "").ToLower().IndexOf("sessionid=");
                    if (indexStart > -1)
                    {
                        int indexEnd = mWebBrowser.Document.Cookie.IndexOf(";",(indexStart+11));
                        if (indexEnd == -1)
                            mSessionID = mWebBrowser.Document.Cookie.Substring(indexStart+10);
                        else
                            mSessionID = mWebBrowser.Document.Cookie.Substring(indexStart+10, (indexEnd-indexStart-10));
                    }
                    else
                        mSessionID = "";
                    m_Logger.Info("mSessionID=" + (string.IsNullOrEmpty(mSessionID) ? "<none>" : "<set>"));

                    // Success needs all three values non-null and non-empty; the session id is not
                    // checked, so sign-in can succeed without it.
                    if (mUserID == null || mAuthToken == null || mUserName == null || mUserName.Length == 0 || mUserID.Length == 0 || mAuthToken.Length == 0)
                    {
                        m_Logger.Info("Not logged");
                        this.mIsLoggedOn = false;
                    }
                    else
                    {
                        m_Logger.Info("Logged");
                        this.mIsLoggedOn = true;
                        this.Close();
                    }
                }
                else
                {
                    // Any page not on the callback host is shown to the user, and a minimized
                    // window is restored so the sign-in page can be seen.
                    this.mWaitingLabel.Visible = false;
                    this.mWebBrowser.Visible = true;
                    if (this.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                    {
                        this.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("mWebBrowser_DocumentCompleted() failed.", ex);
            }
        }

        void AuthForm_Load(object sender, EventArgs e)
        {
            try
            {
                // The browser stays hidden behind the waiting label until the first non-callback
                // page finishes loading.
                this.mWaitingLabel.Visible = true;
                this.mWebBrowser.Visible = false;
                m_Logger.Info("Redirect to Google");
                this.mWebBrowser.Navigate("https://accounts.google.com/o/oauth2/auth?"
                    + "client_id=YOUR_CLIENT_ID.apps.googleusercontent.com"
                    + "&response_type=code&scope=openid%20email%20profile"
                    + "&redirect_uri=https://auth.tagservice.example/oauth2callback"
                    + "&state=security_token%3DYOUR_STATE_TOKEN");

                m_Logger.Info("Redirected to Google");
                // The designer sets TopMost to true, and it is turned off here once navigation has
                // started.
                this.TopMost = false;
            }
            catch (Exception ex)
            {
                m_Logger.Error("AuthForm_Load failed.", ex);
            }
        }

        #region "Windows Form Designer generated code"
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((components != null))
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthForm));
            this.mWebBrowser = new System.Windows.Forms.WebBrowser();
            this.mWaitingLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            //mWebBrowser
            //
            this.mWebBrowser.AllowWebBrowserDrop = false;
            this.mWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mWebBrowser.Location = new System.Drawing.Point(0, 0);
            this.mWebBrowser.Margin = new System.Windows.Forms.Padding(2);
            this.mWebBrowser.MinimumSize = new System.Drawing.Size(13, 13);
            this.mWebBrowser.Name = "mWebBrowser";
            this.mWebBrowser.ScriptErrorsSuppressed = true;
            this.mWebBrowser.Size = new System.Drawing.Size(519, 517);
            this.mWebBrowser.TabIndex = 0;
            this.mWebBrowser.Visible = false;
            this.mWebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.mWebBrowser_DocumentCompleted);
            //
            //mWaitingLabel
            //
            this.mWaitingLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mWaitingLabel.Location = new System.Drawing.Point(0, 0);
            this.mWaitingLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.mWaitingLabel.Name = "mWaitingLabel";
            this.mWaitingLabel.Size = new System.Drawing.Size(519, 517);
            this.mWaitingLabel.TabIndex = 1;
            this.mWaitingLabel.Text = "Authentication is in progress. Please wait....";
            this.mWaitingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.mWaitingLabel.UseWaitCursor = true;
            //
            //AuthForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(519, 517);
            this.Controls.Add(this.mWaitingLabel);
            this.Controls.Add(this.mWebBrowser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "AuthForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZenvoRio - Authentication";
            this.TopMost = true;
            this.UseWaitCursor = true;
            this.Load += new System.EventHandler(this.AuthForm_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
