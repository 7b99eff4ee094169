/*
 * Builds an HTTP request that sends a product as a multipart/form-data body and writes that whole
 * body before returning the request. The body has three pieces written in order: a UTF-8 block of
 * text fields (name, optional group id, code and sku, plus the image part's headers), the raw
 * image bytes if a logo was downloaded, and a closing boundary. ContentLength is set to the sum of
 * the three pieces because write buffering is turned off.
 */
using Commons;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrintProcessor.Document;
using static PrintProcessor.Document.Resolver;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;
using Timer = System.Windows.Forms.Timer;

namespace PrintProcessor
{
    public partial class ResizableForm : Form
    {
        #region private functions

        private HttpWebRequest createProductRequest(Product product, string url, string method, bool addGroup)
        {
            // A fresh GUID makes it very unlikely that the boundary appears inside a field value
            // or the image bytes.
            string boundary = Guid.NewGuid().ToString();

            byte[] logo = null;

            // The logo is downloaded only when Logo has non-whitespace text; otherwise logo stays
            // null and no image part is written.
            if (!string.IsNullOrWhiteSpace(product.Logo)) logo = downloadLogo(product.Logo);

            string rnl = "--" + boundary;

            string data;
            string end;

            using (var writer = new StringWriter())
            {
                writer.WriteLine(rnl);
                writer.WriteLine("Content-Disposition: form-data; name=\"name\"");
                writer.WriteLine();
                writer.WriteLine(product.Name);

                if (addGroup)
                {
                    writer.WriteLine(rnl);
                    writer.WriteLine("Content-Disposition: form-data; name=\"group_id\"");
                    writer.WriteLine();
                    writer.WriteLine(m_Context.GetGroupID());
                }

                if (!string.IsNullOrEmpty(product.Upc))
                {
                    writer.WriteLine(rnl);
                    writer.WriteLine("Content-Disposition: form-data; name=\"code\"");
                    writer.WriteLine();
                    writer.WriteLine(product.Upc);
                }
                if (!string.IsNullOrEmpty(product.Sku))
                {
                    writer.WriteLine(rnl);
                    writer.WriteLine("Content-Disposition: form-data; name=\"sku\"");
                    writer.WriteLine();
                    writer.WriteLine(product.Sku);
                }
                // These headers end with a blank line, so the raw logo bytes written later to the
                // stream become this part's content.
                if (logo != null && logo.Length != 0)
                {
                    writer.WriteLine(rnl);
                    writer.WriteLine("Content-Disposition: form-data; name=\"image\"; filename=\"blob\"");
                    writer.WriteLine("Content-Type: binary");
                    writer.WriteLine();
                }

                writer.Flush();
                data = writer.ToString();
            }
            byte[] dta = Encoding.UTF8.GetBytes(data);

            using (var writer = new StringWriter())
            {
                // The image bytes end without a line break, so one is added before the closing
                // delimiter. Text fields already end with a break from WriteLine.
                if (logo != null && logo.Length != 0)
                {
                    writer.WriteLine();
                }
                writer.WriteLine(rnl + "--");
                writer.Flush();
                end = writer.ToString();
            }

            byte[] endb = Encoding.UTF8.GetBytes(end);

            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.Headers.Set(HttpRequestHeader.Authorization,
                $"ApiKey {m_Context.GetUserName()}:{m_Context.GetAuthToken()}");
            req.UserAgent = "Darwin";
            req.ContentType = $"multipart/form-data; boundary={boundary}";
            // This must equal the bytes written below. For example, a 300-byte header, a 1000-byte
            // logo and a 44-byte end give 1344.
            req.ContentLength = dta.Length + endb.Length + (logo != null ? logo.Length : 0);
            req.AllowWriteStreamBuffering = false;
            // The body is sent at once rather than after waiting for a 100 Continue reply.
            req.ServicePoint.Expect100Continue = false;

            m_Logger.Info($"Product url: {url}");
            m_Logger.Info($"Data Begin: {data}");

            // The write order (fields, logo, end) must match the order used to build the body and
            // the length summed above.
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(dta, 0, dta.Length);
                if (logo != null) stream.Write(logo, 0, logo.Length);
                stream.Write(endb, 0, endb.Length);
            }

            return req;
        }
        #endregion
    }
}
