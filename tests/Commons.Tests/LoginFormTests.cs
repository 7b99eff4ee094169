using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Commons.Tests
{
    /// <summary>Sign-in through LoginForm against an in-test HTTP listener on 127.0.0.1 (ApiUrl pointed at it, settings restored after).</summary>
    public class LoginFormTests : IDisposable
    {
        private static readonly string[] cNames = { "ApiUrl", "AuthToken", "UserID", "UserName", "UserFirstName", "UserLastName", "UserSessionID", "LoggedWithOwnAccount" };
        private readonly TAppContext m_Context = new TAppContext("Tests");
        private readonly object[] m_Saved;
        private readonly int m_Port;
        private string m_RequestLine, m_RequestBody;

        public LoginFormTests()
        {
            m_Saved = Array.ConvertAll(cNames, n => m_Context.ReadValue<object>(n));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Context.WriteValue("ApiUrl", "http://127.0.0.1:" + m_Port + "/");
            m_Context.LogOut();
        }

        public void Dispose()
        {
            for (int i = 0; i < cNames.Length; i++)
                m_Context.WriteValue(cNames[i], m_Saved[i]);
        }

        /// <summary>Answers one request with the given status and body.</summary>
        private Thread serveOnce(int status, string body)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + m_Port + "/");
            listener.Start();
            var thread = new Thread(() =>
            {
                var ctx = listener.GetContext();
                m_RequestLine = ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery;
                using (var reader = new StreamReader(ctx.Request.InputStream))
                    m_RequestBody = reader.ReadToEnd();
                byte[] data = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
                listener.Close();
            });
            thread.Start();
            return thread;
        }

        private LoginForm signIn(string user, string password)
        {
            var form = new LoginForm(m_Context);
            form.Show();
            ((TextBox)form.Controls.Find("m_UserNameTextBox", true)[0]).Text = user;
            ((TextBox)form.Controls.Find("m_PasswordTextBox", true)[0]).Text = password;
            ((Button)form.Controls.Find("m_SignInButton", true)[0]).PerformClick();
            return form;
        }

        private static string message(LoginForm form)
        {
            return form.IsDisposed ? null : form.Controls.Find("m_MessageLabel", true)[0].Text;
        }

        [Fact]
        public void RightPasswordStoresUserAndRaisesLoggedIn()
        {
            bool raised = false;
            m_Context.LoggedIn += (s, e) => raised = true;
            Thread server = serveOnce(200, "{\"id\":1,\"username\":\"anna@example.com\",\"first_name\":\"Anna\",\"last_name\":\"Lindqvist\",\"api_key\":\"k1\",\"session_id\":\"s1\",\"groups\":[]}");

            LoginForm form = signIn("anna@example.com", "anna-pass");
            server.Join(5000);

            Assert.Equal("POST /api/1/user/login/?format=json", m_RequestLine);
            Assert.Contains("\"password\": \"anna-pass\"", m_RequestBody);
            Assert.Null(message(form));
            Assert.True(form.LoggedIn);
            Assert.True(raised);
            Assert.True(m_Context.IsLoggedIn());
            Assert.Equal("k1", m_Context.GetAuthToken());
            Assert.Equal("1", m_Context.GetUserID());
            Assert.Equal("anna@example.com", m_Context.GetUserName());
            Assert.Equal("Anna", m_Context.GetUserFirstName());
            Assert.Equal("Lindqvist", m_Context.GetUserLastName());
            Assert.Equal("s1", m_Context.GetUserSessionID());
            Assert.True(m_Context.GetLoggedWithOwnAccount());
        }

        [Theory]
        [InlineData(401, "{\"error\":\"Invalid user name or password.\"}", "Wrong e-mail or password.")]
        [InlineData(200, "<html>not json</html>", "Sign in failed")]
        [InlineData(500, "{}", "Sign in failed: Server error 500")]
        public void RefusedOrBadReplyLeavesUserSignedOut(int status, string body, string shown)
        {
            Thread server = serveOnce(status, body);

            LoginForm form = signIn("anna@example.com", "wrong");
            server.Join(5000);

            Assert.False(form.LoggedIn);
            Assert.False(m_Context.IsLoggedIn());
            Assert.StartsWith(shown, message(form));
            form.Close();
        }

        [Fact]
        public void ServerDownIsReported()
        {
            LoginForm form = signIn("anna@example.com", "anna-pass");

            Assert.False(form.LoggedIn);
            Assert.False(m_Context.IsLoggedIn());
            Assert.StartsWith("Sign in failed", message(form));
            form.Close();
        }
    }
}
