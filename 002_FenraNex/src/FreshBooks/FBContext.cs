/*
 * Wraps a ServiceContext as typed FreshBooks settings, reading each value through ReadValue and
 * writing through WriteValue under fixed keys. The secret and the hook and redirect URLs are read
 * once in the constructor. The shop, tokens and webhook ids are read on every get, so a later
 * WriteValue on their key shows up on the next read. BaseApiUrl is built from UserShop on each
 * access.
 */
using FenraNex;
using System;
namespace FenraNex.FreshBooks
{
    public class FBContext
    {
        public FBContext(ServiceContext context)
        {
            // The context is stored before the three reads below, which go through it.
            TAppContext = context;
            ApiSecret = TAppContext.ReadValue<string>("FBApiSecret", null);
            HookUrl = TAppContext.ReadValue<string>("FBHookUrl", null);
            RedirectUrl = TAppContext.ReadValue<string>("FBAuthRedirectUrl", null);
        }

        public ServiceContext TAppContext { get; private set; }
        public string ApiSecret { get; private set; }
        public string RedirectUrl { get; private set; }
        public string HookUrl { get; private set; }

        /// <summary>
        /// The setter stores the text as given; only the getter trims and strips the domain, so the
        /// stored value keeps whatever was written.
        /// </summary>
        public string UserShop
        {
            get
            {
                var shop = TAppContext.ReadValue<string>("FBUserShop", null);
                if (string.IsNullOrEmpty(shop) == false)
                {
                    shop = shop.Trim();
                    // Remove the domain name
                    int dot = shop.IndexOf(".freshbooks.com", System.StringComparison.InvariantCultureIgnoreCase);
                    // The full ".freshbooks.com" suffix is tried first, so "acme.freshbooks.com"
                    // gives "acme" and not "acme.freshbooks".
                    if (dot == -1)
                    {
                        // Otherwise the first ".com" in any letter case cuts the name, so
                        // "Acme.COM" gives "Acme"; "acme" has no match and is kept as it is.
                        dot = shop.IndexOf(".com", System.StringComparison.InvariantCultureIgnoreCase);
                    }
                    if (dot != -1)
                    {
                        shop = shop.Substring(0, dot);
                    }
                }
                return shop;
            }
            set
            {
                TAppContext.WriteValue("FBUserShop", value);
            }
        }

        public string BaseApiUrl
        {
            get
            {
                return "https://" + UserShop + ".freshbooks.com/api/2.1/xml-in";
            }
        }

        public string AccessToken
        {
            get
            {
                return TAppContext.ReadValue<string>("FBAccessToken", null);
            }
            set
            {
                TAppContext.WriteValue("FBAccessToken", value);
            }
        }

        public string AccessSecret
        {
            get
            {
                return TAppContext.ReadValue<string>("FBAccessSecret", null);
            }
            set
            {
                TAppContext.WriteValue("FBAccessSecret", value);
            }
        }

        /// <summary>
        /// The three webhook ids use separate keys, so each can be set or read without touching the
        /// others.
        /// </summary>
        public string CreateWebHookId
        {
            get
            {
                return TAppContext.ReadValue<string>("FBCreateHookId", null);
            }
            set
            {
                TAppContext.WriteValue("FBCreateHookId", value);
            }
        }

        public string UpdatedWebHookId
        {
            get
            {
                return TAppContext.ReadValue<string>("FBUpdatedHookId", null);
            }
            set
            {
                TAppContext.WriteValue("FBUpdatedHookId", value);
            }
        }

        public string DeleteWebHookId
        {
            get
            {
                return TAppContext.ReadValue<string>("FBDeleteHookId", null);
            }
            set
            {
                TAppContext.WriteValue("FBDeleteHookId", value);
            }
        }
    }
}
