/*
 * Sign-in dialog. The user signs in with the e-mail and password of an own account against the
 * vendor service (POST <ApiUrl>api/1/user/login/ with a JSON {username, password}; the reply is
 * the user resource with api_key and session_id), or through Google with AuthForm. On success the
 * user is stored in the context, LoggedIn turns true and the context raises LoggedIn.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Commons
{
    public class LoginForm : Form
    {
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(LoginForm));

        private TAppContext m_Context;
        private TextBox m_UserNameTextBox;
        private TextBox m_PasswordTextBox;
        private Label m_MessageLabel;
        private Button m_SignInButton;
        private Button m_CancelButton;
        private LinkLabel m_GoogleLink;

        public LoginForm(TAppContext context)
        {
            m_Context = context;
            InitializeComponent();
        }

        public bool LoggedIn { get; private set; }

        private void onSignInButtonClick(object sender, EventArgs e)
        {
            try
            {
                m_MessageLabel.Text = "";
                Cursor = Cursors.WaitCursor;
                m_Logger.Info("Sign in " + m_UserNameTextBox.Text);

                var request = (HttpWebRequest)WebRequest.Create(m_Context.GetApiUrl() + "api/1/user/login/?format=json");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = 30000;
                byte[] body = Encoding.UTF8.GetBytes(new JObject { ["username"] = m_UserNameTextBox.Text.Trim(), ["password"] = m_PasswordTextBox.Text }.ToString());
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (HttpWebResponse response = HttpUtils.GetHttpResponse(request))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        m_Logger.Info("Sign in refused");
                        m_MessageLabel.Text = "Wrong e-mail or password.";
                        return;
                    }
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Server error " + (int)response.StatusCode);
                    }

                    JObject user;
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        user = JObject.Parse(reader.ReadToEnd());
                    }
                    storeUser((string)user["id"], (string)user["username"], (string)user["api_key"], (string)user["first_name"], (string)user["last_name"], (string)user["session_id"], true);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Sign in failed.", ex);
                m_MessageLabel.Text = "Sign in failed: " + ex.Message;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void onGoogleLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                using (var authForm = new AuthForm())
                {
                    authForm.ShowDialog(this);
                    if (authForm.mIsLoggedOn)
                    {
                        storeUser(authForm.mUserID, authForm.mUserName, authForm.mAuthToken, "", "", authForm.mSessionID, false);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Google sign in failed.", ex);
                m_MessageLabel.Text = "Sign in failed: " + ex.Message;
            }
        }

        private void storeUser(string id, string userName, string authToken, string firstName, string lastName, string sessionId, bool ownAccount)
        {
            m_Context.SetUserID(id);
            m_Context.SetUserName(userName);
            m_Context.SetUserFirstName(firstName ?? "");
            m_Context.SetUserLastName(lastName ?? "");
            m_Context.SetUserSessionID(sessionId ?? "");
            m_Context.SetLoggedWithOwnAccount(ownAccount);
            m_Context.SetAuthToken(authToken);
            m_Logger.Info("Logged in as " + userName);
            LoggedIn = true;
            m_Context.EmitLoggedIn();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            var userNameLabel = new Label { Text = "E-mail:", Location = new Point(12, 15), AutoSize = true };
            var passwordLabel = new Label { Text = "Password:", Location = new Point(12, 45), AutoSize = true };
            m_UserNameTextBox = new TextBox { Name = "m_UserNameTextBox", Location = new Point(90, 12), Width = 220 };
            m_PasswordTextBox = new TextBox { Name = "m_PasswordTextBox", Location = new Point(90, 42), Width = 220, UseSystemPasswordChar = true };
            m_MessageLabel = new Label { Name = "m_MessageLabel", Location = new Point(12, 72), Size = new Size(298, 30), ForeColor = Color.Firebrick };
            m_GoogleLink = new LinkLabel { Name = "m_GoogleLink", Text = "Sign in with Google", Location = new Point(12, 112), AutoSize = true };
            m_GoogleLink.LinkClicked += onGoogleLinkClicked;
            m_SignInButton = new Button { Name = "m_SignInButton", Text = "Sign in", Location = new Point(154, 107), Width = 75 };
            m_SignInButton.Click += onSignInButtonClick;
            m_CancelButton = new Button { Name = "m_CancelButton", Text = "Cancel", Location = new Point(235, 107), Width = 75, DialogResult = DialogResult.Cancel };

            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(322, 142);
            Controls.AddRange(new Control[] { userNameLabel, m_UserNameTextBox, passwordLabel, m_PasswordTextBox, m_MessageLabel, m_GoogleLink, m_SignInButton, m_CancelButton });
            AcceptButton = m_SignInButton;
            CancelButton = m_CancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            Name = "LoginForm";
            Text = "ZenvoRio - Sign in";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
