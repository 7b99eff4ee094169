/*
 * Wraps a ServiceContext as the settings store for an OAuth connection to the accounting service.
 * Endpoint URLs, consumer credentials, the query URL and the two token periods are read once in
 * the constructor. Token, secret, company id, dates and the PO field name are read from or written
 * to the store on every access. AccessKey hides a token older than the expiration period, and
 * ShouldRenewAccessToken uses the renew period to decide when to refresh. SetAccessToken writes or
 * clears date, token and secret together.
 */
using log4net;
using System;

namespace FenraNex.QuickBooksOnline
{
    public class QBOContext
    {
        private ILog m_Logger = LogManager.GetLogger(typeof(QBOContext));

        /// <summary>
        /// Values read here are cached, so a later change in the store is not seen by these
        /// properties.
        /// </summary>
        public QBOContext(ServiceContext context)
        {
            TAppContext = context;

            RequestUrl = TAppContext.ReadValue<string>("QBAuthRequestUrl", null);
            AccessUrl = TAppContext.ReadValue<string>("QBAuthAccessUrl", null);
            ReconnectUrl = TAppContext.ReadValue<string>("QBAuthReconnectUrl", null);
            DisconnectUrl = TAppContext.ReadValue<string>("QBAuthDisconnectUrl", null);

            CallBackUrl = TAppContext.ReadValue<string>("QBAuthCallBackUrl", null);
            UserAuthorizeUrl = TAppContext.ReadValue<string>("QBAuthUserAuthorizeUrl", null);

            ApplicationToken = TAppContext.ReadValue<string>("QBApplicationToken", null);
            ConsumerKey = TAppContext.ReadValue<string>("QBConsumerKey", null);
            ConsumerSecret = TAppContext.ReadValue<string>("QBConsumerSecret", null);

            // Both periods are counted in days, because they are passed to AddDays below. The
            // defaults are 180 for expiry and 151 for renewal.
            AccessKeyExpirationPeriod = TAppContext.ReadValue<int>("QBAuthTokenExpirationPeriod", 180);
            AccessKeyRenewPeriod = TAppContext.ReadValue<int>("QBAuthTokenRenewPeriod", 151);

            QuickBooksQueryURL = TAppContext.ReadValue<string>("QBQueryURL", null);
        }

        public ServiceContext TAppContext { get; private set; }

        public string RequestUrl { get; private set; }
        public string AccessUrl { get; private set; }
        public string ReconnectUrl { get; private set; }
        public string DisconnectUrl { get; private set; }


        public string CallBackUrl { get; private set; }

        public string UserAuthorizeUrl { get; private set; }

        public int AccessKeyExpirationPeriod { get; private set; }
        public int AccessKeyRenewPeriod { get; private set; }

        public string ApplicationToken { get; private set; }
        public string ConsumerKey { get; private set; }
        public string ConsumerSecret { get; private set; }
        public string QuickBooksQueryURL { get; private set; }

        /// <summary>
        /// Reads the token on each call and returns null once it has expired, so callers treat an
        /// expired token as missing.
        /// </summary>
        public string AccessKey
        {
            get
            {
                string token = TAppContext.ReadValue<string>("QBAccessToken", null);
                if (!string.IsNullOrWhiteSpace(token))
                {
                    // Example with the default 180 days: for a token dated 200 days ago, the
                    // comparison date (now minus 180 days) is later than the token date, so
                    // CompareTo is positive and null is returned. For a token dated 10 days ago
                    // the token is returned.
                    DateTime compaireDate = DateTime.Now.AddDays(-AccessKeyExpirationPeriod);
                    if (compaireDate.CompareTo(AccessTokenDate) > 0)
                    {
                        token = null;
                    }
                }
                return token;
            }
        }

        public string AccessSecret
        {
            get { return TAppContext.ReadValue<string>("QBAccessSecret", null); }
        }
        public string CompanyId
        {
            get { return TAppContext.ReadValue<string>("QBCompanyId", null); }
            set { TAppContext.WriteValue("QBCompanyId", value); }
        }

        /// <summary>
        /// The date is stored as current-culture text with ToString and read back with
        /// DateTime.Parse. AccessKey reads it only when a token is present, and SetAccessToken
        /// writes the date together with the token.
        /// </summary>
        public DateTime AccessTokenDate
        {
            get { return DateTime.Parse(TAppContext.ReadValue<string>("QBAccessTokenDate", null)); }
            set { TAppContext.WriteValue("QBAccessTokenDate", value.ToString()); }
        }

        public DateTime LatestUpdateQBDate
        {
            // When no value is stored yet, one year before now is persisted and returned, so later
            // reads return the same saved date.
            get
            {
                var latestTimeString = TAppContext.ReadValue<string>("QBLatestUpdateDate", null);
                if (string.IsNullOrWhiteSpace(latestTimeString))
                {
                    DateTime dt = DateTime.Now.AddYears(-1);
                    TAppContext.WriteValue("QBLatestUpdateDate", dt.ToString());
                    return dt;
                }
                return DateTime.Parse(latestTimeString);
            }
        }

        public string PONumberFieldName
        {
            get { return TAppContext.ReadValue<string>("QBPONumberFieldName", null); }
            set { TAppContext.WriteValue("QBPONumberFieldName", value); }
        }

        public bool HasAccessKey()
        {
            return !string.IsNullOrWhiteSpace(AccessKey);
        }

        /// <summary>
        /// Example with the default 151 days: a token dated 160 days ago gives true, and one dated
        /// 100 days ago gives false.
        /// </summary>
        public bool ShouldRenewAccessToken()
        {
            DateTime dt = DateTime.Now;
            dt = dt.AddDays(-AccessKeyRenewPeriod);
            return dt.CompareTo(AccessTokenDate) > 0;
        }


        /// <summary>
        /// A null or empty token clears all three keys. Otherwise the date is set to now, so the
        /// expiry and renewal periods start counting again.
        /// </summary>
        public void SetAccessToken(string token, string tokenSecret)
        {
            if (!string.IsNullOrEmpty(token))
            {
                TAppContext.WriteValue("QBAccessTokenDate", DateTime.Now.ToString());
                TAppContext.WriteValue("QBAccessToken", token);
                TAppContext.WriteValue("QBAccessSecret", tokenSecret);
            }
            else
            {
                TAppContext.WriteValue("QBAccessTokenDate", null);
                TAppContext.WriteValue("QBAccessToken", null);
                TAppContext.WriteValue("QBAccessSecret", null);
            }

        }


    }
}
