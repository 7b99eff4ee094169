/*
 * Runs an OAuth 1.0a sign-in inside an embedded browser. OnLoad builds an HMAC-SHA1 session from
 * the context's keys and URLs and fetches a request token on a worker task. It then hands
 * navigation to the authorization page back through TAppContext.submitAction. When the browser
 * reaches a page whose address begins with the callback URL, the verifier in the query is
 * exchanged for an access token. That token is stored on the shared QBOContext along with the
 * realm identifier, and the form closes.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using DevDefined.OAuth.Consumer;
using DevDefined.OAuth.Framework;
using log4net;

namespace FenraNex.QuickBooksOnline
{
    public partial class QBOAuthForm : Form
    {
        const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        /// <summary>
        /// Called with a zero handle and an empty buffer to end the browser session before
        /// navigating, so that session cookies from an earlier sign-in are discarded.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(
            System.IntPtr hInternet,
            int dwOption,
            System.IntPtr lpBuffer,
            int lpdwBufferLength
        );

        private ILog m_Logger = LogManager.GetLogger(typeof(QBOAuthForm));

        /// <summary>
        /// Shared with the caller: it supplies the keys and URLs, and it receives CompanyId and the
        /// access token.
        /// </summary>
        private QBOContext mOAuthContext;
        /// <summary>
        /// Written by the worker task before navigation is submitted, so it is already set when the
        /// callback page loads and reads it.
        /// </summary>
        private IToken requestToken;
        private OAuthSession mSession;

        public QBOAuthForm(QBOContext context)
        {
            mOAuthContext = context;
            this.InitializeComponent();
        }

        /// <summary>
        /// Restoring and activating the window brings it to the front so the user sees the sign-in
        /// page.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // Exceptions from building the session land in the outer catch and are only
                // logged, leaving the form open and blank.
                base.OnLoad(e);
                IOAuthConsumerContext consumerContext = new OAuthConsumerContext()
                {
                    ConsumerKey = mOAuthContext.ConsumerKey,
                    ConsumerSecret = mOAuthContext.ConsumerSecret,
                    SignatureMethod = "HMAC-SHA1"
                };
                mSession = new OAuthSession(consumerContext, mOAuthContext.RequestUrl, mOAuthContext.UserAuthorizeUrl, mOAuthContext.AccessUrl, mOAuthContext.CallBackUrl);
                // Fetching the token is a blocking network call, so it runs on a long-running
                // task. It has its own catch because exceptions thrown there never reach the outer
                // one.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        requestToken = mSession.GetRequestToken();
                        string url = mSession.GetUserAuthorizationUrlForToken(requestToken);
                        mOAuthContext.TAppContext.submitAction(() =>
                        {
                            m_Logger.Info("auth url = [" + url + "]");
                            // A false return is only logged; navigation still goes ahead.
                            if (!InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0))
                            {
                                m_Logger.Error("InternetSetOption() failed");
                            }

                            m_Logger.Info("Navigate to url");
                            mWebBrowser.Navigate(url);
                        });
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Error("connection failed.", ex);
                        mOAuthContext.TAppContext.submitAction(() =>
                        {
                            MessageBox.Show("Can't connect to QuickBooks. Please try again later.", "ZenvoRio: Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            this.Close();
                        });
                    }
                }, TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                m_Logger.Error("OnLoad() failed.", ex);
            }
        }

        private void onWebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // This is a prefix match, so the callback page matches whatever query follows it.
                // Every other page, such as the provider's sign-in steps, is only logged.
                if (mWebBrowser.Url.AbsoluteUri.StartsWith(mOAuthContext.CallBackUrl))
                {
                    // ParseQueryString drops the leading '?': for example,
                    // "?oauth_verifier=v1&realmId=42" gives a verifier of "v1" and a CompanyId of
                    // "42".
                    NameValueCollection response = HttpUtility.ParseQueryString(mWebBrowser.Url.Query);
                    string oauthVerifier = response.Get("oauth_verifier");
                    // CompanyId is stored only once an access token has been obtained.

                    if (!string.IsNullOrEmpty(oauthVerifier))
                    {
                        // Uses the request token fetched by the worker task in OnLoad.
                        IToken accessToken = mSession.ExchangeRequestTokenForAccessToken(requestToken, oauthVerifier);
                        if (accessToken != null && !string.IsNullOrEmpty(accessToken.Token))
                        {
                            mOAuthContext.CompanyId = response.Get("realmId");
                            mOAuthContext.SetAccessToken(accessToken.Token, accessToken.TokenSecret);
                            // The form closes only on success. A missing verifier or token leaves
                            // it open, and only the log records why.
                            this.Close();
                        }
                        else
                        {
                            this.m_Logger.Warn("accessToken null or empty");
                        }
                    }
                    else
                    {
                        this.m_Logger.Warn("oauthVerifier is null or empty");
                        this.m_Logger.Info(response);
                    }
                }
                else
                {
                    this.m_Logger.Warn("mWebBrowser.Url.AbsoluteUri.StartsWith(mOAuthContext.CallBackUrl) failed");
                    this.m_Logger.Info("mWebBrowser.Url.AbsoluteUri=" + mWebBrowser.Url.AbsoluteUri);
                    this.m_Logger.Info("mOAuthContext.CallBackUrl=" + mOAuthContext.CallBackUrl);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("mWebBrowser_DocumentCompleted() failed.", ex);
                MessageBox.Show("Can't connect to QuickBooks. Please try again later.", "ZenvoRio: Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        private void onWebBrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // This is an exact comparison of the whole address, so the authorization page loaded
            // with any query string does not close the form.
            if (mWebBrowser.Url.AbsoluteUri.CompareTo("https://appcenter.intuit.com/Connect/Authorize") == 0)
            {
                this.m_Logger.Info("Close in onWebBrowserNavigated");
                this.Close();
            }
        }
    }
}
