/*
 * Checks an order product against the remote product API and sets its verified flag and server id
 * from the result. It searches by UPC, SKU or name within the context's group, then picks a match
 * from the returned list. A match with no image gets the order's logo uploaded with a PUT. A
 * product that is not found, and has a SKU or UPC, is created with a POST. The API address and
 * credentials come from m_Context. Failures are logged through m_Logger rather than thrown, so
 * callers read the outcome from product.IsVerified and product.Id.
 */
using Commons;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Web;
using System.Timers;
using log4net.Appender;
using PrintProcessor.Document;

namespace PrintProcessor
{
    public partial class ResizableForm : Form
    {
        #region private methods
        private void checkProduct(PrintProcessor.Document.Resolver.Product product)
        {
            try
            {
                // Resetting first means a product that is skipped, not found or fails before a
                // match is left unverified by this call.
                product.IsVerified = false;
                //Only check product when order requires it
                if (product.Qty <= 0)
                {
                    // A quantity of zero or less returns at once, so the product stays unverified
                    // and no request is sent.
                    return;
                }
                String logo = null;
                // The query covers both the context's group id and group 0. The trailing ampersand
                // lets exactly one search filter be appended next.
                String request_url = m_Context.GetApiUrl() + "api/1/product/?format=json&group_id__in=" + HttpUtility.UrlEncode(m_Context.GetGroupID()) + "&group_id__in=0&";
                bool checkUPC = false;
                // Only one filter is sent, chosen in order UPC, SKU, name. For example, Upc
                // "012345" gives "...&group_id__in=0&code=012345". checkUPC records this case so
                // the exact code match is tried first.
                if (!String.IsNullOrEmpty(product.Upc))
                {
                    request_url = request_url + "code=" + product.Upc;
                    checkUPC = true;
                }
                else if (!String.IsNullOrEmpty(product.Sku))
                {
                    request_url = request_url + "q_name=" + HttpUtility.UrlEncode(product.Sku);   //search with SKU
                }
                else
                {
                    request_url = request_url + "q_name=" + HttpUtility.UrlEncode(product.Name);   //search with product name
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(request_url);
                request.Method = "GET";
                // The header has the form "ApiKey user:token", built from the context's user name
                // and auth token.
                request.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                request.UserAgent = "Darwin";
                request.ContentType = "application/json";
                request.ServicePoint.Expect100Continue = false;
                using (HttpWebResponse response = HttpUtils.GetHttpResponse(request))
                {
                    string responseText = null;
                    // The whole body is read before logging and parsing, so the response stream is
                    // consumed once.
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        responseText = sr.ReadToEnd();
                    }
                    m_Logger.Info("check product url=" + request_url);
                    m_Logger.Info("Answer for product: " + product.Name);
                    m_Logger.Info(responseText);

                    if (!String.IsNullOrEmpty(responseText))
                    {
                        m_Logger.Info("json=" + responseText);
                        dynamic json = JsonConvert.DeserializeObject(responseText);
                        dynamic matchedProduct = null;
                        // A response without "meta", or with total_count zero, leaves
                        // matchedProduct null, and the product goes on to the create branch.
                        if (json["meta"] != null && json.meta.total_count > 0)
                        {
                            // Matching runs up to three passes over the same objects: exact,
                            // case-sensitive code (only after a UPC search), then case-insensitive
                            // SKU, then case-insensitive name. The first hit in a pass wins. For
                            // example, a UPC search whose results hold no equal code falls through
                            // to the SKU and name passes.
                            if (checkUPC)
                            {
                                foreach (dynamic obj in json.objects)
                                {
                                    if ((string)obj.code == product.Upc)
                                    {
                                        matchedProduct = obj;
                                        break;
                                    }
                                }
                            }
                            if (matchedProduct == null && !String.IsNullOrEmpty(product.Sku))
                            {
                                foreach (dynamic obj in json.objects)
                                {
                                    if (obj.sku != null && product.Sku.Equals((string)obj.sku, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        matchedProduct = obj;
                                        break;
                                    }
                                }
                            }
                            if (matchedProduct == null)
                            {
                                foreach (dynamic obj in json.objects)
                                {
                                    if (obj.name != null && product.Name.Equals((string)obj.name, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        matchedProduct = obj;
                                        break;
                                    }
                                }
                            }
                            if (matchedProduct != null)
                            {
                                product.IsVerified = true;
                                // The server's image is kept in logo only to decide below whether
                                // an upload is needed.
                                product.Id = (int)matchedProduct.id;
                                logo = (string)matchedProduct.image;
                            }
                        }
                    }
                }
                if (product.IsVerified)
                {
                    // A logo is uploaded only when the matched record has no image and the order
                    // supplies a logo whose download returns at least one byte.
                    if (String.IsNullOrWhiteSpace(logo) && !String.IsNullOrWhiteSpace(product.Logo))
                    {
                        byte[] fileBytes = downloadLogo(product.Logo);
                        if (fileBytes != null && fileBytes.Length > 0)
                        {
                            // The update goes to the matched product's own URL, which uses the Id
                            // just taken from the search result.
                            HttpWebRequest postReq = createProductRequest(product, m_Context.GetApiUrl() + "api/1/product/" + product.Id + "/?format=json", "PUT", false);
                            using (HttpWebResponse response = HttpUtils.GetHttpResponse(postReq))
                            {
                                // Only 200 OK is treated as success. Any other status is logged
                                // with its body, and the product stays verified.
                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    m_Logger.Info("Product logo successfully updated");
                                }
                                else
                                {
                                    string responseText = null;
                                    using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                                    {
                                        responseText = sr.ReadToEnd();
                                    }
                                    m_Logger.Error("Product logo update failed: StatusCode: " + response.StatusCode + " Response: " + responseText);
                                }
                            }
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(product.Sku) || !String.IsNullOrEmpty(product.Upc))
                {
                    //Create new product
                    HttpWebRequest postReq = createProductRequest(product, m_Context.GetApiUrl() + "api/1/product/?format=json", "POST", true);
                    // Creation is attempted only when a SKU or UPC exists, so a product known by
                    // name alone stays unverified.
                    using (HttpWebResponse response = HttpUtils.GetHttpResponse(postReq))
                    {
                        string responseText = null;
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            responseText = sr.ReadToEnd();
                        }
                        // Only 201 Created counts. The new id is read from the response body
                        // before the product is marked verified.
                        if (response.StatusCode == HttpStatusCode.Created)
                        {
                            m_Logger.Info("Product successfully created");
                            dynamic json = JsonConvert.DeserializeObject(responseText);
                            product.Id = (int)json.id;
                            product.IsVerified = true;
                        }
                        else
                        {
                            m_Logger.Error("Create product failed: StatusCode: " + response.StatusCode + " Response: " + responseText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed. IsVerified keeps the last value set, so
                // a failure during the logo update leaves a matched product verified.
                m_Logger.Error("checkProduct failed.", ex);
            }
        }
        #endregion
    }

}
