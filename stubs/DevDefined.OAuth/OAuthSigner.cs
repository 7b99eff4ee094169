// Stands in for DevDefined.OAuth (OAuth 1.0a consumer library): RFC 5849 signature base string and
// HMAC-SHA1 / PLAINTEXT signatures. Also compiled into the QuickBooks Online stand-in server to check requests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace DevDefined.OAuth.Framework
{
    internal static class OAuthSigner
    {
        public static string Encode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        // Base string: METHOD & url without query & sorted parameters (query + oauth_*, without oauth_signature).
        public static string BaseString(string method, Uri uri, NameValueCollection oauthParams)
        {
            List<KeyValuePair<string, string>> all = new List<KeyValuePair<string, string>>();
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            foreach (string key in query.AllKeys)
                if (oauthParams[key] == null)
                    foreach (string v in query.GetValues(key))
                    all.Add(new KeyValuePair<string, string>(key, v));
            foreach (string key in oauthParams.AllKeys)
                if (key != "oauth_signature" && key != "realm")
                    all.Add(new KeyValuePair<string, string>(key, oauthParams[key]));
            string normalized = string.Join("&", all.Select(p => Encode(p.Key) + "=" + Encode(p.Value))
                .OrderBy(s => s, StringComparer.Ordinal));
            string url = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant()
                + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            return method.ToUpperInvariant() + "&" + Encode(url) + "&" + Encode(normalized);
        }

        public static string Sign(string signatureMethod, string baseString, string consumerSecret, string tokenSecret)
        {
            string key = Encode(consumerSecret) + "&" + Encode(tokenSecret);
            if (signatureMethod == "PLAINTEXT")
                return key;
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
        }

        public static string ToHeader(NameValueCollection oauthParams)
        {
            return "OAuth realm=\"\", " + string.Join(", ", oauthParams.AllKeys.Select(k => k + "=\"" + Encode(oauthParams[k]) + "\""));
        }

        public static NameValueCollection ParseHeader(string header)
        {
            NameValueCollection result = new NameValueCollection();
            if (header == null || !header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
                return result;
            foreach (string part in header.Substring(6).Split(','))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    result[part.Substring(0, eq).Trim()] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'));
            }
            return result;
        }
    }
}
