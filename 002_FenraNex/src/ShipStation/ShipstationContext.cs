/*
 * Keeps ShipStation connection settings in the shared ServiceContext value store rather than in
 * fields, so instances over the same context share them. CreateAccessToken derives the token from
 * the stored key and secret, and Connected depends only on whether a token is stored.
 */
using System;

namespace FenraNex.ShipStation
{
    public class ShipstationContext
    {
        /// <summary>
        /// ctor
        /// </summary>
        public ShipstationContext(ServiceContext context)
        {
            TAppContext = context;
            // Read once here, so a later change to the stored URL is not seen by this instance.
            ApiUrl = TAppContext.ReadValue<string>("ShipstationApiUrl", null);
        }

        public ServiceContext TAppContext { get; private set; }

        public string ApiUrl { get; private set; }

        public bool Connected
        {
            // Only checks that a token is stored; it is not validated against the service.
            get { return !string.IsNullOrEmpty(AccessToken); }
        }

        public void ClearAccessToken()
        {
            AccessToken = null;
        }

        public void CreateAccessToken()
        {
            // Joins key and secret as "key:secret" in UTF-8, then Base64-encodes it, the HTTP
            // Basic credential form; changing the key or secret later requires calling this again.
            AccessToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ApiKey + ":" + ApiSecret));
        }

        public string AccessToken
        {
            get { return TAppContext.ReadValue<string>("ShipstationAccessToken", null); }
            set { TAppContext.WriteValue("ShipstationAccessToken", value); }
        }

        public string ApiKey
        {
            get { return TAppContext.ReadValue<string>("ShipstationApiKey", null); }
            set { TAppContext.WriteValue("ShipstationApiKey", value); }
        }

        public string ApiSecret
        {
            get { return TAppContext.ReadValue<string>("ShipstationApiSecret", null); }
            set { TAppContext.WriteValue("ShipstationApiSecret", value); }
        }
    }
}
