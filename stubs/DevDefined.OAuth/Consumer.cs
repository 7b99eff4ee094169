// Stands in for DevDefined.OAuth (OAuth 1.0a consumer library): consumer context, session and signed
// GET requests (oauth_* parameters in an "Authorization: OAuth" header or in the query), as the callers use them.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using DevDefined.OAuth.Framework;

namespace DevDefined.OAuth.Consumer
{
    public interface IOAuthConsumerContext
    {
        string ConsumerKey { get; set; }
        string ConsumerSecret { get; set; }
        string SignatureMethod { get; set; }
        bool UseHeaderForOAuthParameters { get; set; }
    }

    public class OAuthConsumerContext : IOAuthConsumerContext
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string SignatureMethod { get; set; }
        public bool UseHeaderForOAuthParameters { get; set; }
    }

    public interface IConsumerRequest
    {
        IConsumerRequest Get();
        IConsumerRequest ForUrl(string url);
        IConsumerRequest SignWithToken();
        IConsumerRequest SignWithToken(IToken token);
        string ReadBody();
    }

    public class OAuthSession
    {
        public OAuthSession(IOAuthConsumerContext consumerContext, string requestTokenUrl, string userAuthorizeUrl, string accessTokenUrl, string callBackUrl)
        {
            ConsumerContext = consumerContext;
            RequestTokenUri = requestTokenUrl;
            UserAuthorizeUri = userAuthorizeUrl;
            AccessTokenUri = accessTokenUrl;
            CallbackUri = callBackUrl;
        }

        public IOAuthConsumerContext ConsumerContext { get; set; }
        public string RequestTokenUri { get; set; }
        public string UserAuthorizeUri { get; set; }
        public string AccessTokenUri { get; set; }
        public string CallbackUri { get; set; }
        public IToken AccessToken { get; set; }

        public IConsumerRequest Request()
        {
            return new ConsumerRequest(this);
        }

        public IToken GetRequestToken()
        {
            ConsumerRequest request = new ConsumerRequest(this);
            request.ForUrl(RequestTokenUri);
            request.Extra["oauth_callback"] = CallbackUri;
            return readToken(request.SignWithToken(null).ReadBody());
        }

        public string GetUserAuthorizationUrlForToken(IToken token)
        {
            string url = UserAuthorizeUri + (UserAuthorizeUri.Contains("?") ? "&" : "?") + "oauth_token=" + OAuthSigner.Encode(token.Token);
            if (CallbackUri != null)
                url += "&oauth_callback=" + OAuthSigner.Encode(CallbackUri);
            return url;
        }

        public IToken ExchangeRequestTokenForAccessToken(IToken requestToken, string verificationCode)
        {
            ConsumerRequest request = new ConsumerRequest(this);
            request.ForUrl(AccessTokenUri);
            request.Extra["oauth_verifier"] = verificationCode;
            IToken token = readToken(request.SignWithToken(requestToken).ReadBody());
            AccessToken = token;
            return token;
        }

        private IToken readToken(string body)
        {
            NameValueCollection values = HttpUtility.ParseQueryString(body);
            return new TokenBase { ConsumerKey = ConsumerContext.ConsumerKey, Token = values["oauth_token"], TokenSecret = values["oauth_token_secret"] };
        }
    }

    public class ConsumerRequest : IConsumerRequest
    {
        private readonly OAuthSession m_Session;
        private string m_Method = "GET";
        private string m_Url;
        private IToken m_Token;
        internal readonly NameValueCollection Extra = new NameValueCollection();

        public ConsumerRequest(OAuthSession session)
        {
            m_Session = session;
        }

        public IConsumerRequest Get()
        {
            m_Method = "GET";
            return this;
        }

        public IConsumerRequest ForUrl(string url)
        {
            m_Url = url;
            return this;
        }

        public IConsumerRequest SignWithToken()
        {
            return SignWithToken(m_Session.AccessToken);
        }

        public IConsumerRequest SignWithToken(IToken token)
        {
            m_Token = token;
            return this;
        }

        public string ReadBody()
        {
            IOAuthConsumerContext consumer = m_Session.ConsumerContext;
            NameValueCollection oauth = new NameValueCollection();
            oauth["oauth_consumer_key"] = consumer.ConsumerKey;
            oauth["oauth_nonce"] = Guid.NewGuid().ToString("N");
            oauth["oauth_signature_method"] = consumer.SignatureMethod;
            oauth["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            oauth["oauth_version"] = "1.0";
            if (m_Token != null)
                oauth["oauth_token"] = m_Token.Token;
            oauth.Add(Extra);

            Uri uri = new Uri(m_Url);
            string baseString = OAuthSigner.BaseString(m_Method, uri, oauth);
            oauth["oauth_signature"] = OAuthSigner.Sign(consumer.SignatureMethod, baseString, consumer.ConsumerSecret, m_Token == null ? "" : m_Token.TokenSecret);

            string url = m_Url;
            if (!consumer.UseHeaderForOAuthParameters)
            {
                StringBuilder sb = new StringBuilder(url).Append(uri.Query.Length > 0 ? "&" : "?");
                foreach (string key in oauth.AllKeys)
                    sb.Append(key).Append('=').Append(OAuthSigner.Encode(oauth[key])).Append('&');
                url = sb.ToString(0, sb.Length - 1);
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = m_Method;
            if (consumer.UseHeaderForOAuthParameters)
                request.Headers[HttpRequestHeader.Authorization] = OAuthSigner.ToHeader(oauth);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
