// Part of the Shopify and FreshBooks stand-ins (linked into both): one HTTP reply and its sending.
using System;
using System.Net;
using System.Text;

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
    }
}
