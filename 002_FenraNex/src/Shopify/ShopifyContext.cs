/*
 * Holds a store's Shopify settings, backed by a ServiceContext key-value store. The constructor
 * reads the API key, secret, redirect URL and hook URL once, so later changes to those keys are
 * not picked up. The shop name, access token and two webhook ids are read from and written to the
 * context on every access, so they always reflect the stored values.
 */
using System;

namespace FenraNex.Shopify
{
    public class ShopifyContext
    {
        public ShopifyContext(ServiceContext context)
        {
            // A missing key falls back to the null default, so any of these four properties can be
            // null.
            this.TAppContext = context;
            this.ApiKey = this.TAppContext.ReadValue<string>("ShopifyApiKey", null);
            this.ApiSecret = this.TAppContext.ReadValue<string>("ShopifyApiSecret", null);
            this.RedirectUrl = this.TAppContext.ReadValue<string>("ShopifyAuthRedirectUrl", null);
            this.HookUrl = this.TAppContext.ReadValue<string>("ShopifyHookUrl", null);
        }

        public ServiceContext TAppContext { get; private set; }

        public string ApiKey { get; private set; }
        public string ApiSecret { get; private set; }
        public string RedirectUrl { get; private set; }
        public string HookUrl { get; private set; }
        public string UserShop
        {
            get
            {
                // Trims the stored name and cuts it at the first ".myshopify.com", or failing that
                // the first ".com", ignoring case. For example, " Acme.myshopify.com " gives
                // "Acme", "acme.com" gives "acme", and "acme" stays as it is; null or empty is
                // returned unchanged.
                var shop = this.TAppContext.ReadValue<string>("ShopifyUserShop", null);
                if (!string.IsNullOrEmpty(shop))
                {
                    shop = shop.Trim();
                    var index = shop.IndexOf(".myshopify.com", StringComparison.InvariantCultureIgnoreCase);
                    if (index == -1)
                    {
                        index = shop.IndexOf(".com", StringComparison.InvariantCultureIgnoreCase);
                    }
                    if (index != -1)
                    {
                        shop = shop.Substring(0, index);
                    }
                }
                return shop;
            }
            set
            {
                // The value is stored as given; the domain is stripped only when the property is
                // read.
                this.TAppContext.WriteValue("ShopifyUserShop", value);
            }
        }
        public string AccessToken
        {
            get
            {
                return this.TAppContext.ReadValue<string>("ShopifyAccessToken", null);
            }
            set
            {
                this.TAppContext.WriteValue("ShopifyAccessToken", value);
            }
        }

        public string CreateWebHookId
        {
            get
            {
                return this.TAppContext.ReadValue<string>("ShopifyCreateHookId", null);
            }
            set
            {
                this.TAppContext.WriteValue("ShopifyCreateHookId", value);
            }
        }

        public string UpdatedWebHookId
        {
            get
            {
                return this.TAppContext.ReadValue<string>("ShopifyUpdatedHookId", null);
            }
            set
            {
                this.TAppContext.WriteValue("ShopifyUpdatedHookId", value);
            }
        }
    }
}
