// Part of the Shopify and FreshBooks stand-ins (linked into both): one HTTP reply and its sending, and a hook's posting.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    class Reply
    {
        public int Status = 200;
        public string Body;
        public string Type;
        public string Location;

        public Reply(string body, string type)
        {
            Body = body;
            Type = type;
        }

        public void Send(HttpListenerContext ctx)
        {
            try
            {
                var resp = ctx.Response;
                resp.StatusCode = Status;
                resp.ContentType = Type;
                if (Location != null)
                    resp.RedirectLocation = Location;
                var bytes = Encoding.UTF8.GetBytes(Body);
                resp.ContentLength64 = bytes.Length;
                resp.OutputStream.Write(bytes, 0, bytes.Length);
                resp.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        // The service posts a hook to its address after the reply that caused it; only addresses on this machine are called here.
        public static void PostHook(string address, string type, string body, string what, params string[] headers)
        {
            Task.Run(() =>
            {
                Thread.Sleep(200);
                Uri uri;
                if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || !uri.IsLoopback)
                {
                    Console.WriteLine(what + " not sent: " + address + " is not on this machine");
                    return;
                }
                try
                {
                    using (var wc = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        wc.Headers[HttpRequestHeader.ContentType] = type;
                        for (int i = 0; i + 1 < headers.Length; i += 2)
                            wc.Headers[headers[i]] = headers[i + 1];
                        wc.UploadString(uri, body);
                    }
                    Console.WriteLine(what + " sent to " + address);
                }
                catch (Exception e)
                {
                    Console.WriteLine(what + " to " + address + " failed: " + e.Message);
                }
            });
        }
    }
}
