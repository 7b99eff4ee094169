/*
 * Uploads a shipment document to a REST API through a chain of asynchronous HttpWebRequest steps,
 * and also writes the multipart payload files for the document itself. The chain begins by POSTing
 * the tracking number. That step's response callback either PUTs extra shipment fields (email,
 * completion, customer address) or goes straight to sendFiles, and the PUT's response callback
 * also calls sendFiles. Each method that starts a request stores it in the shared mCurrentRequest
 * field and also passes it as the async state, and the callbacks read it from the IAsyncResult. A
 * failure while starting or writing a request shows an error and ends the upload through
 * SetUploadCompleted(false), but a failed response is only logged or warned about and the chain
 * goes on. sendPdf and sendImage build multipart/form-data bodies into files in the data folder:
 * sendPdf stamps QR and barcode images onto the PDF, and sendImage produces a resized page image,
 * a thumbnail and copies of the page files.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using System.Text;
using Commons;
using System.Drawing.Printing;
using System.Security.Cryptography;
using ZXing;
using PrintProcessor.Document;

namespace PrintProcessor
{
    /// <summary>
    /// The form with resizing support based at the memory of previous size
    /// </summary>
    public partial class ResizableForm : Form
    {
        // ----------------------------------------------------------------------------------------
        private void sendTrackingNumber()
        {
            // Starts the chain by setting up a POST to the reference endpoint, then returns at
            // once. The JSON body is written later, in
            // getUploadTrackingNumberRequestStreamCallback, once the request stream is available.
            // Any exception thrown while creating or configuring the request is handled here and
            // ends the upload.
            try
            {
                // The API base URL must end with a slash because the path is appended directly: a
                // base of "X/" gives "X/api/1/reference/?format=json".
                String url = m_Context.GetApiUrl() + "api/1/reference/?format=json";

                m_Logger.Info("Send tracking number Url=" + url);
                // mCurrentRequest is shared by every step of the chain and is overwritten here.
                // The same object is also passed to BeginGetRequestStream as state, and that is
                // the copy the callback uses.
                mCurrentRequest = (HttpWebRequest)WebRequest.Create(url);

                mCurrentRequest.Method = "POST";
                // The Authorization value has the form "ApiKey <user>:<token>". headersForLog
                // leaves this header out, so the token does not reach the log.
                mCurrentRequest.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                mCurrentRequest.UserAgent = "Darwin";
                mCurrentRequest.ContentType = "application/json";
                // With Expect: 100-continue disabled, the client sends the body at once instead of
                // first waiting for the server's interim 100 response.
                mCurrentRequest.ServicePoint.Expect100Continue = false;

                // This only asks for the request stream. The body is written and the response
                // requested in the callback, which may run on a thread other than the one that
                // called this method.
                mCurrentRequest.BeginGetRequestStream(new AsyncCallback(getUploadTrackingNumberRequestStreamCallback), mCurrentRequest);
            }
            catch (WebException we)
            {
                m_Logger.Error("TrackingNumber uploading failed", we);

                // A cancelled request counts as a deliberate stop: the user sees no message, but
                // the upload is still marked as failed below.
                if (we.Status != WebExceptionStatus.RequestCanceled)
                {
                    string errorText = null;
                    HttpWebResponse response = we.Response as HttpWebResponse;
                    if (response != null)
                    {
                        // StatusCode is formatted by its enum name, so a 404 response gives
                        // "(Error NotFound)".
                        errorText = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                    }
                    else
                    {
                        errorText = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(errorText, "ZenvoRio: Error");
                }
                // Reached for every WebException, cancelled or not, so this path always leaves the
                // upload in the failed state.
                SetUploadCompleted(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("TrackingNumber uploading failed", ex);

                // Any other failure, such as a UriFormatException from a malformed base URL, gets
                // the generic message without a status code.
                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }
        // ----------------------------------------------------------------------------------------
        private static string headersForLog(WebHeaderCollection headers)
        {
            // Builds one "Name: value" line per header, each ended with CRLF. The Authorization
            // header is skipped whatever its letter case, so the API key and token stay out of the
            // log. An empty collection gives an empty string.
            StringBuilder sb = new StringBuilder();
            foreach (string key in headers.AllKeys)
            {
                if (String.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                sb.Append(key).Append(": ").Append(headers[key]).Append("\r\n");
            }
            return sb.ToString();
        }
        // ----------------------------------------------------------------------------------------
        private void getUploadTrackingNumberRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // The request is taken from the async state rather than from mCurrentRequest, so
                // this callback always works on the request it was started for, even if the field
                // has since been replaced.
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                m_Logger.Info("Header: " + headersForLog(webRequest.Headers));

                // EndGetRequestStream throws a WebException if the connection could not be made.
                // That exception is caught below and ends the upload before any response is
                // requested.
                using (Stream postStream = webRequest.EndGetRequestStream(asynchronousResult))
                {
                    // Create the post data
                    JsonWriter writer = new JsonTextWriter(new StreamWriter(postStream));
                    writer.Formatting = Formatting.Indented;

                    // The body has this shape: {"number": <tracking number>, "ref_type": 1,
                    // "creator_id": 12, "department_id": 3, "shipment_id": 456, "carrier":
                    // <carrier code>}. ref_type is always 1 here.
                    writer.WriteStartObject();
                    {
                        writer.WritePropertyName("number");
                        writer.WriteValue(m_Resolver.GetTrackingNumber());

                        writer.WritePropertyName("ref_type");
                        writer.WriteValue(1);

                        writer.WritePropertyName("creator_id");
                        // The three ids are stored as strings and parsed here. A non-numeric or
                        // empty value throws FormatException, and null throws
                        // ArgumentNullException. Either one falls to the generic catch and ends
                        // the upload.
                        writer.WriteValue(int.Parse(m_Context.GetDepartmentUserID()));

                        writer.WritePropertyName("department_id");
                        writer.WriteValue(int.Parse(m_Context.GetDepartmentID()));

                        writer.WritePropertyName("shipment_id");
                        writer.WriteValue(int.Parse(m_ShipmentId));

                        writer.WritePropertyName("carrier");
                        writer.WriteValue(m_Resolver.GetCarrierCode());
                    }

                    writer.WriteEndObject();
                    // Close flushes the writer's buffered text into the request stream. Without
                    // it, the buffered JSON would be lost when the stream is disposed, and the
                    // server would receive a truncated body.
                    writer.Close();
                }

                // Builds the same object a second time, into a string, only for logging, because
                // the request stream cannot be read back. Any change to the body above has to be
                // repeated here to keep the log accurate.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb)))
                {
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartObject();
                    {
                        writer.WritePropertyName("number");
                        writer.WriteValue(m_Resolver.GetTrackingNumber());

                        writer.WritePropertyName("ref_type");
                        writer.WriteValue(1);

                        writer.WritePropertyName("creator_id");
                        writer.WriteValue(int.Parse(m_Context.GetDepartmentUserID()));

                        writer.WritePropertyName("department_id");
                        writer.WriteValue(int.Parse(m_Context.GetDepartmentID()));

                        writer.WritePropertyName("shipment_id");
                        writer.WriteValue(int.Parse(m_ShipmentId));

                        writer.WritePropertyName("carrier");
                        writer.WriteValue(m_Resolver.GetCarrierCode());
                    }

                    writer.WriteEndObject();
                    writer.Close();
                }

                // The body is logged before the response is requested, so the log shows what was
                // sent even if the request then fails.
                m_Logger.Info("Content: " + sb.ToString());

                // Start the asynchronous operation to get the response
                webRequest.BeginGetResponse(new AsyncCallback(getSendTrackingNumberResponseCallback), webRequest);
            }
            catch (WebException we)
            {
                m_Logger.Error("TrackingNumber uploading failed", we);

                // Same handling as when the request was started: a cancelled request is silent,
                // any other failure shows the status code if a response exists, and both paths end
                // the upload.
                if (we.Status != WebExceptionStatus.RequestCanceled)
                {
                    string errorText = null;
                    HttpWebResponse response = we.Response as HttpWebResponse;
                    if (response != null)
                    {
                        errorText = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                    }
                    else
                    {
                        errorText = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(errorText, "ZenvoRio: Error");
                }
                SetUploadCompleted(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("TrackingNumber uploading failed", ex);

                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }
        // ----------------------------------------------------------------------------------------
        private void getSendTrackingNumberResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // Third step of the tracking-number upload: reads the server's answer and then
                // moves the chain on to the next request.
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                // End the operation
                string sRequestData = null;
                // The inner try separates reading the answer from deciding what to do next. A
                // failure here only logs and nulls sRequestData, and the chain still continues
                // below.
                try
                {
                    // EndGetResponse throws WebException for HTTP error statuses such as 400 or
                    // 500. Non-success answers therefore arrive in the catch below, not here.
                    using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult))
                    {
                        // Read the content
                        using (StreamReader responseStream = new StreamReader(response.GetResponseStream()))
                        {
                            sRequestData = responseStream.ReadToEnd();
                        }
                    }
                }
                catch (WebException we)
                {
                    m_Logger.Error("getSendTrackingNumberResponseCallback() failed", we);

                    if (we.Status != WebExceptionStatus.RequestCanceled)
                    {
                        // For an HTTP error status, the error body is read only so that it can be
                        // logged. No message is shown to the user for this step.
                        HttpWebResponse response = we.Response as HttpWebResponse;
                        if (response != null)
                        {
                            // Read the content
                            using (StreamReader responseStream = new StreamReader(response.GetResponseStream()))
                            {
                                sRequestData = responseStream.ReadToEnd();
                                m_Logger.Info("Server error:" + sRequestData);
                            }
                        }
                    }
                    // Cleared after logging so that, for any error, the success messages below are
                    // skipped, whatever body was read.
                    sRequestData = null;
                }
                catch (Exception ex)
                {
                    m_Logger.Error("getSendTrackingNumberResponseCallback() failed", ex);
                    sRequestData = null;
                }

                // This check only controls logging. Success and failure both go on to the next
                // request.
                if (sRequestData != null)
                {
                    m_Logger.Info("TrackingNumber successfully uploaded");
                    m_Logger.Info("response:" + sRequestData);
                }

                //Если задан е-мейл, непустой комментарии, непустой адрес, спускаем новый запрос на отправку доп. полей, и только после запроса загружать файлы
                if (!String.IsNullOrEmpty(m_EMail) || m_HaveVerifiedProductsSent || m_Resolver.GetCustomer() != null)
                {
                    // The extra shipment fields are sent if any one of these is present: a
                    // non-empty email, the verified-products flag, or a customer from the
                    // resolver. With an empty email, the flag false and a null customer, the chain
                    // goes straight to sendFiles.
                    sendEMail();
                }
                else
                {
                    m_Logger.Info("No email to upload");
                    // sendFiles is called directly from this network callback, so it runs on the
                    // callback's thread.
                    sendFiles();
                }
            }
            catch (Exception ex)
            {
                // Only an exception that escapes sendEMail or sendFiles, or one from the cast or
                // the logging above, reaches this handler and ends the upload.
                m_Logger.Error("TrackingNumber uploading failed", ex);

                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        // ----------------------------------------------------------------------------------------
        private void sendEMail()
        {
            // Second step of the chain: a PUT to the shipment's own resource, with the id placed
            // in the path, so a shipment id of "456" gives "api/1/shipment/456/?format=json". The
            // request is configured like the tracking-number POST, and the body is again written
            // in its request stream callback.
            try
            {
                // The URL is built once for the log and once for the request, so the two
                // expressions have to stay identical for the log to be accurate.
                m_Logger.Info("Send mail Url=" + m_Context.GetApiUrl() + "api/1/shipment/" + m_ShipmentId + "/?format=json");
                mCurrentRequest = (HttpWebRequest)WebRequest.Create(m_Context.GetApiUrl() + "api/1/shipment/" + m_ShipmentId + "/?format=json");

                mCurrentRequest.Method = "PUT";
                mCurrentRequest.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                mCurrentRequest.UserAgent = "Darwin";
                mCurrentRequest.ContentType = "application/json";
                mCurrentRequest.ServicePoint.Expect100Continue = false;

                mCurrentRequest.BeginGetRequestStream(new AsyncCallback(getUploadEMailRequestStreamCallback), mCurrentRequest);
            }
            catch (WebException we)
            {
                // A failure to start the PUT ends the whole upload, unlike a failed PUT response,
                // which is handled later and only produces a warning.
                m_Logger.Error("EMail uploading failed", we);

                if (we.Status != WebExceptionStatus.RequestCanceled)
                {
                    string errorText = null;
                    HttpWebResponse response = we.Response as HttpWebResponse;
                    if (response != null)
                    {
                        errorText = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                    }
                    else
                    {
                        errorText = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(errorText, "ZenvoRio: Error");
                }
                SetUploadCompleted(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("EMail uploading failed", ex);

                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        /// <summary>
        /// Sends a GET for the same shipment resource. It has no body, so it goes straight to
        /// BeginGetResponse and sets no content type.
        /// </summary>
        private void requestCommentEMail()
        {
            try
            {
                m_Logger.Info("Request comment email Url=" + m_Context.GetApiUrl() + "api/1/shipment/" + m_ShipmentId + "/?format=json");
                mCurrentRequest = (HttpWebRequest)WebRequest.Create(m_Context.GetApiUrl() + "api/1/shipment/" + m_ShipmentId + "/?format=json");

                mCurrentRequest.Method = "GET";
                mCurrentRequest.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                mCurrentRequest.UserAgent = "Darwin";
                mCurrentRequest.ServicePoint.Expect100Continue = false;

                mCurrentRequest.BeginGetResponse(new AsyncCallback(getRequestCommentEMailResponseCallback), mCurrentRequest);

                // The attempt counter is raised only after BeginGetResponse has been accepted. If
                // creating or starting the request throws, the catch runs and the count stays
                // unchanged.
                m_RequestCommentEMailAttemptsCount++;
            }
            catch (WebException we)
            {
                m_Logger.Error("requestCommentEMail() failed", we);

                if (we.Status != WebExceptionStatus.RequestCanceled)
                {
                    string errorText = null;
                    HttpWebResponse response = we.Response as HttpWebResponse;
                    if (response != null)
                    {
                        errorText = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                    }
                    else
                    {
                        errorText = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(errorText, "ZenvoRio: Error");
                }
                // A failure to start this GET ends the whole upload with the same error handling
                // as the other steps.
                SetUploadCompleted(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("requestCommentEMail() failed", ex);

                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        // ----------------------------------------------------------------------------------------
        private void getUploadEMailRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                m_Logger.Info("Header: " + headersForLog(webRequest.Headers));
                // The customer is fetched once, so the sent body and the logged copy are both
                // built from the same object.
                Resolver.Customer customer = m_Resolver.GetCustomer();

                using (Stream postStream = webRequest.EndGetRequestStream(asynchronousResult))
                {
                    // Create the post data
                    JsonWriter writer = new JsonTextWriter(new StreamWriter(postStream));
                    writer.Formatting = Formatting.Indented;

                    // The body starts with the shipment id and then adds only the fields that have
                    // a value. For example, with an email, the flag false and a customer with only
                    // City set, the body is {"id": 456, "email": ..., "city": ...}.
                    writer.WriteStartObject();
                    {
                        writer.WritePropertyName("id");
                        writer.WriteValue(int.Parse(m_ShipmentId));

                        // Отправляем имейл только если он есть
                        if (!String.IsNullOrEmpty(m_EMail))
                        {
                            writer.WritePropertyName("email");
                            writer.WriteValue(m_EMail);
                        }

                        // если сбор закончен, то обновляем завершенность
                        if (m_HaveVerifiedProductsSent)
                        {
                            writer.WritePropertyName("completion");
                            writer.WriteValue(1);            // как только пришли комментарии их пришлют выполненными
                        }

                        // Each customer field is written only when it is not null. An empty string
                        // is still sent, whereas the email is skipped when it is empty.
                        if (customer != null)
                        {
                            if (customer.StreetAddress1 != null)
                            {
                                writer.WritePropertyName("street_address1");
                                writer.WriteValue(customer.StreetAddress1);
                            }
                            if (customer.StreetAddress2 != null)
                            {
                                writer.WritePropertyName("street_address2");
                                writer.WriteValue(customer.StreetAddress2);
                            }
                            if (customer.City != null)
                            {
                                writer.WritePropertyName("city");
                                writer.WriteValue(customer.City);
                            }
                            if (customer.State != null)
                            {
                                writer.WritePropertyName("state");
                                writer.WriteValue(customer.State);
                            }
                            if (customer.PostalCode != null)
                            {
                                writer.WritePropertyName("postal_code");
                                writer.WriteValue(customer.PostalCode);
                            }
                            if (customer.CountryCode != null)
                            {
                                writer.WritePropertyName("country");
                                // The value comes from CountryCode but is sent under the key
                                // "country".
                                writer.WriteValue(customer.CountryCode);
                            }
                            if (customer.Phone != null)
                            {
                                writer.WritePropertyName("phone");
                                writer.WriteValue(customer.Phone);
                            }
                            if (customer.ContactPerson != null)
                            {
                                writer.WritePropertyName("contact_person");
                                writer.WriteValue(customer.ContactPerson);
                            }
                        }
                    }

                    writer.WriteEndObject();
                    // Close flushes the buffered JSON into the request stream before the using
                    // block disposes it. Without it, the PUT body would arrive incomplete.
                    writer.Close();
                }

                // Log copy of the same body. It must mirror the conditions above field by field,
                // or the log will differ from what was sent.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb)))
                {
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartObject();
                    {
                        writer.WritePropertyName("id");
                        writer.WriteValue(int.Parse(m_ShipmentId));

                        // Отправляем имейл только если он есть
                        if (!String.IsNullOrEmpty(m_EMail))
                        {
                            writer.WritePropertyName("email");
                            writer.WriteValue(m_EMail);
                        }

                        // если сбор закончен, то обновляем завершенность
                        if (m_HaveVerifiedProductsSent)
                        {
                            writer.WritePropertyName("completion");
                            writer.WriteValue(1);
                        }

                        if (customer != null)
                        {
                            if (customer.StreetAddress1 != null)
                            {
                                writer.WritePropertyName("street_address1");
                                writer.WriteValue(customer.StreetAddress1);
                            }
                            if (customer.StreetAddress2 != null)
                            {
                                writer.WritePropertyName("street_address2");
                                writer.WriteValue(customer.StreetAddress2);
                            }
                            if (customer.City != null)
                            {
                                writer.WritePropertyName("city");
                                writer.WriteValue(customer.City);
                            }
                            if (customer.State != null)
                            {
                                writer.WritePropertyName("state");
                                writer.WriteValue(customer.State);
                            }
                            if (customer.PostalCode != null)
                            {
                                writer.WritePropertyName("postal_code");
                                writer.WriteValue(customer.PostalCode);
                            }
                            if (customer.CountryCode != null)
                            {
                                writer.WritePropertyName("country");
                                writer.WriteValue(customer.CountryCode);
                            }
                            if (customer.Phone != null)
                            {
                                writer.WritePropertyName("phone");
                                writer.WriteValue(customer.Phone);
                            }
                            if (customer.ContactPerson != null)
                            {
                                writer.WritePropertyName("contact_person");
                                writer.WriteValue(customer.ContactPerson);
                            }
                        }

                    }

                    writer.WriteEndObject();
                    writer.Close();
                }

                m_Logger.Info("Content: " + sb.ToString());

                // Обнуляем, чтоб при последующих загрузках не писалось тоже самое
                m_EMail = null;
                // Both values are cleared after the body is written but before the response
                // arrives, so a failed PUT is not resent on a later upload. The next
                // tracking-number response then skips this step unless the resolver still returns
                // a customer.
                m_HaveVerifiedProductsSent = false;

                // Start the asynchronous operation to get the response
                webRequest.BeginGetResponse(new AsyncCallback(getSendEMailResponseCallback), webRequest);
            }
            catch (WebException we)
            {
                // Same handling as when the PUT was started: a cancelled request is silent, any
                // other failure reports an error, and both end the upload.
                m_Logger.Error("EMail uploading failed", we);

                if (we.Status != WebExceptionStatus.RequestCanceled)
                {
                    string errorText = null;
                    HttpWebResponse response = we.Response as HttpWebResponse;
                    if (response != null)
                    {
                        errorText = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                    }
                    else
                    {
                        errorText = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(errorText, "ZenvoRio: Error");
                }
                SetUploadCompleted(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("EMail uploading failed", ex);

                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        /// <summary>
        /// Prepares the PDF upload body in a file rather than sending it. It stamps codes onto page
        /// 1 of output.pdf to produce output_stamped.pdf, and makes a 600x600 thumbnail from the
        /// first page image. It then writes both, together with the form fields, as
        /// multipart/form-data to output_pdf.txt in the data folder. Errors are logged and rethrown
        /// to the caller, and the finally block closes what was opened.
        /// </summary>
        private void sendPdf()
        {
            iTextSharp.text.pdf.PdfReader originalData = null;
            FileStream stampedStream = null;
            StreamWriter requestStreamData = null;
            try 
            { 
                originalData = new iTextSharp.text.pdf.PdfReader(m_BasePath + "output.pdf");
                // FileMode.CreateNew throws IOException if output_stamped.pdf already exists, so
                // that file must not be present in the base path when this method runs.
                stampedStream = new FileStream(m_BasePath + "output_stamped.pdf", FileMode.CreateNew);
                var stampedData = new iTextSharp.text.pdf.PdfStamper(originalData, stampedStream);

                // The version is set both through the property and through SetPdfVersion, before
                // stamping and again before closing, so both settings stay at PDF 1.4.
                stampedData.Writer.PdfVersion = iTextSharp.text.pdf.PdfWriter.VERSION_1_4;
                stampedData.Writer.SetPdfVersion(iTextSharp.text.pdf.PdfWriter.PDF_VERSION_1_4);

                // Stamps go onto the over-content layer of page 1 only, so they are drawn above
                // the existing page content, and the other pages are carried over as they are.
                var stampingCanvas = stampedData.GetOverContent(1);

                //получили словарь пар ключ-значение
                Dictionary<string, string> at = getExtractedFieldValues();

                // Page 1's height in points is used to convert top-left based positions into PDF
                // coordinates, whose origin is the bottom-left corner.
                iTextSharp.text.Rectangle originalDataSize = originalData.GetPageSize(1);
                float origHeight = originalDataSize.Height;

                // эта штука отвечает за ориентирование QRCode
                float width = 0;
                float height = 0;
                float origWidth = originalDataSize.Width;
                iTextSharp.text.Image img = null;

                // Purchase orders get no codes at all. Every other document type gets the QR code
                // when one can be built, plus each barcode whose flag is enabled.
                if (m_Resolver.GetDocumentType() != DocumentType.PurchaseOrder)
                {
                    stampingCanvas.SaveState();
                    // createDocumentQRCodeBitmap can return null, in which case no QR code is
                    // stamped and only the barcode blocks below may add images.
                    Bitmap bitmapQRCode = createDocumentQRCodeBitmap(at, m_FileDpi, false);
                    if (bitmapQRCode != null)
                    {
                        img = iTextSharp.text.Image.GetInstance(bitmapQRCode, (iTextSharp.text.Color)null);
                        // Pixel size is converted to points at 72 per inch: a 300 px bitmap at 300
                        // dpi becomes 72 pt, which is one inch on the page.
                        width = bitmapQRCode.Width * 72 / m_FileDpi;
                        height = bitmapQRCode.Height * 72 / m_FileDpi;

                        img.ScaleAbsolute(width, height);
                        // Positions are multiplied by 72, so they are in inches measured from the
                        // top-left. On a 792 pt high page, a 72 pt tall image at Y = 0.5 gets y =
                        // 792 - 72 - 36 = 684, which puts its top edge half an inch below the top
                        // of the page.
                        img.SetAbsolutePosition(mQRCodePosition.X * 72, origHeight - height - (mQRCodePosition.Y * 72));
                        m_Logger.Info("QRCode position " + mQRCodePosition);

                        stampingCanvas.AddImage(img);
                        bitmapQRCode.Dispose();
                    }

                    if (mFirstDocumentBarcodeEnabled)
                    {
                        // The boolean argument picks the first barcode here and the second one in
                        // the next block. Both use the same extracted fields and file dpi, and
                        // both are placed with the same inch-to-point conversion.
                        Bitmap bitmapBarcode = createDocumentBarcodeBitmap(true, at, m_FileDpi);
                        img = iTextSharp.text.Image.GetInstance(bitmapBarcode, (iTextSharp.text.Color)null);
                        width = bitmapBarcode.Width * 72 / m_FileDpi;
                        height = bitmapBarcode.Height * 72 / m_FileDpi;

                        img.ScaleAbsolute(width, height);
                        img.SetAbsolutePosition(mFirstDocumentBarcodePosition.X * 72, origHeight - height - (mFirstDocumentBarcodePosition.Y * 72));

                        stampingCanvas.AddImage(img);
                        bitmapBarcode.Dispose();
                    }

                    if (mSecondDocumentBarcodeEnabled)
                    {
                        Bitmap bitmapBarcode = createDocumentBarcodeBitmap(false, at, m_FileDpi);
                        img = iTextSharp.text.Image.GetInstance(bitmapBarcode, (iTextSharp.text.Color)null);
                        width = bitmapBarcode.Width * 72 / m_FileDpi;
                        height = bitmapBarcode.Height * 72 / m_FileDpi;

                        img.ScaleAbsolute(width, height);
                        img.SetAbsolutePosition(mSecondDocumentBarcodePosition.X * 72, origHeight - height - (mSecondDocumentBarcodePosition.Y * 72));

                        stampingCanvas.AddImage(img);
                        bitmapBarcode.Dispose();
                    }
                    // Restores the graphics state saved before the QR code, so whatever is drawn
                    // on the canvas later is not affected by the stamping.
                    stampingCanvas.RestoreState();
                }

                stampedData.Writer.SetPdfVersion(iTextSharp.text.pdf.PdfWriter.PDF_VERSION_1_4);
                stampedData.Writer.PdfVersion = iTextSharp.text.pdf.PdfWriter.VERSION_1_4;
                // Closing the stamper writes output_stamped.pdf. This must happen before that file
                // is reopened below for the payload.
                stampedData.Close();

                Bitmap bitmap = null;

                // The thumbnail is taken from the first page image, whose path is
                // m_PagePrintFilePattern formatted with 0.
                using (Image image = Image.FromStream(System.IO.File.OpenRead(string.Format(m_PagePrintFilePattern, 0))))
                {
                    Rectangle dest = new Rectangle(0, 0, 600, 600); // The size we want to resize
                    Rectangle source; // Source file

                    // Crops a centred square whose side is the shorter edge. A 2550x3300 page
                    // gives the source square (0, 375, 2550, 2550), which is then scaled to
                    // 600x600.
                    if (image.Width >= image.Height)
                    {
                        source = new Rectangle((image.Width - image.Height) / 2, 0, image.Height, image.Height);
                    }
                    else
                    {
                        source = new Rectangle(0, (image.Height - image.Width) / 2, image.Width, image.Width);
                    }

                    // The bitmap keeps the page image's pixel format. Graphics.FromImage throws
                    // for indexed pixel formats, so the page image must use a non-indexed format.
                    bitmap = new Bitmap(dest.Width, dest.Height, image.PixelFormat);

                    using (Graphics graphicStage = Graphics.FromImage(bitmap))
                    {
                        graphicStage.DrawImage(image, dest, source, GraphicsUnit.Pixel);

                        using (Image image2 = Image.FromStream(System.IO.File.OpenRead(m_Context.GetAppFolder() + "\\pdf_logo.png")))
                        {
                            // Draws pdf_logo.png from the application folder, scaled into a
                            // 100x100 box set ten pixels in from the bottom-right corner, that is,
                            // from (490, 490) to (590, 590).
                            graphicStage.DrawImage(image2, new Rectangle(dest.Width - 110, dest.Height - 110, 100, 100), new Rectangle(0, 0, image2.Width, image2.Height), GraphicsUnit.Pixel);
                        }
                    }
                }

                // The PDF file name uses the extracted "invoice" value, or "#" when there is none.
                // A document type named X with the value 1001 gives "X 1001.pdf".
                string id = at.ContainsKey("invoice") ? at["invoice"] : "#";

                DocumentType documentType = m_Resolver.GetDocumentType();
                string folderName = m_FolderName;

                requestStreamData = new StreamWriter(m_Context.GetDataFolder() + "\\" + m_FolderName + "\\output_pdf.txt");
                // The folder name serves as the multipart boundary token. Each part starts with
                // "--" plus that name, and the body ends with the same line followed by "--".
                // Whatever sends this file has to announce the same boundary.
                string mimeBoundary = "--" + folderName;

                m_Logger.Info("Begin payload creating");
                requestStreamData.WriteLine(mimeBoundary);

                requestStreamData.WriteLine("Content-Disposition: form-data; name=\"created_on\"");
                requestStreamData.WriteLine();
                // created_on is the local time in the fixed yyyy-MM-dd HH:mm:ss form.
                requestStreamData.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                requestStreamData.WriteLine(mimeBoundary); // same here
                requestStreamData.WriteLine("Content-Disposition: form-data; name=\"creator_email\"");
                requestStreamData.WriteLine();
                requestStreamData.WriteLine(m_UserEMail);

                requestStreamData.WriteLine(mimeBoundary);
                requestStreamData.WriteLine("Content-Disposition: form-data; name=\"creator_name\"");
                requestStreamData.WriteLine();
                requestStreamData.WriteLine(m_UserFirstName);

                requestStreamData.WriteLine(mimeBoundary);
                requestStreamData.WriteLine("Content-Disposition: form-data; name=\"creator_surname\"");
                requestStreamData.WriteLine();
                requestStreamData.WriteLine(m_UserLastName);

                requestStreamData.WriteLine(mimeBoundary);  // same here
                requestStreamData.WriteLine("Content-Disposition: form-data; name=\"shipment_id\"");
                requestStreamData.WriteLine();
                requestStreamData.WriteLine(m_ShipmentId);

                requestStreamData.WriteLine(mimeBoundary); // same here
                requestStreamData.WriteLine("Content-Disposition: form-data; name=\"department_id\"");
                requestStreamData.WriteLine();
                requestStreamData.WriteLine(m_Context.GetDepartmentID());

                requestStreamData.WriteLine(mimeBoundary); // same here
                requestStreamData.WriteLine("Content-Disposition: form-data; name=\"access\"");
                requestStreamData.WriteLine();
                // access is the selected index of the access-mode combo box, written as a number.
                // With nothing selected it is -1.
                requestStreamData.WriteLine(m_AccessModeComboBox.SelectedIndex);

                requestStreamData.WriteLine(mimeBoundary);
                // The embedded CRLF puts the Content-Type header on its own line after
                // Content-Disposition.
                requestStreamData.WriteLine(String.Format("Content-Disposition: form-data; name=\"file_data\"; filename=\"{0}\";\r\nContent-Type: application/pdf", documentType.Name + " " + id + ".pdf"));

                requestStreamData.WriteLine();
                // This flush is needed before raw bytes are written to BaseStream. Without it, the
                // buffered part headers would land in the file after the PDF bytes.
                requestStreamData.Flush();
                using (var inputStream = new FileStream(m_BasePath + "output_stamped.pdf", FileMode.Open))
                {
                    // Copies the stamped PDF bytes unchanged. The WriteLine after it ends the part
                    // with a line break before the next boundary.
                    inputStream.CopyTo(requestStreamData.BaseStream);
                }

                m_Logger.Info("Pdf added");
                requestStreamData.WriteLine();

                requestStreamData.WriteLine(mimeBoundary);
                requestStreamData.WriteLine(String.Format("Content-Disposition: form-data; name=\"thumbnail_image_data\"; filename=\"{0}\";\r\nContent-Type: application/octet-stream", folderName + "_thumbnail.png"));

                requestStreamData.WriteLine();
                requestStreamData.Flush();

                // The PNG is written straight to the underlying file stream after the flush above,
                // for the same ordering reason as the PDF bytes.
                bitmap.Save(requestStreamData.BaseStream, ImageFormat.Png);
                m_Logger.Info("Thumbnail added");
                requestStreamData.WriteLine();

                requestStreamData.WriteLine(mimeBoundary + "--");
                requestStreamData.Flush();    // Flush it - or else you may miss the last few writes to the buffer
                requestStreamData.Close();

                m_Logger.Info("payload created");
                
                bitmap.Dispose();

                m_Logger.Info("payload flushed");
            }
            catch (WebException we)
            {
                m_Logger.Error("sendPdf failed", we);
                // The exception is rethrown after logging, so the caller decides how the upload
                // ends.
                throw;
            }
            catch (Exception ex)
            {
                m_Logger.Error("sendPdf failed", ex);
                throw;
            }
            finally
            {
                // requestStreamData is already closed on the success path. Closing a StreamWriter
                // a second time has no effect.
                if (requestStreamData != null)
                {
                    requestStreamData.Close();
                }
                if (stampedStream != null)
                {
                    stampedStream.Close();
                }
                if (originalData != null)
                {
                    originalData.Close();
                }
            }
        }

        // ----------------------------------------------------------------------------------------
        private void sendImage()
        {
            // Prepares the image upload body in output.txt in the data folder: three form fields,
            // a 200 dpi version of the first page and a 300x300 thumbnail. It then copies every
            // page PNG from the temp folder to the data folder. Errors are logged and rethrown.
            StreamWriter requestStreamData = null;
            Bitmap bitmapResized = null;
            Bitmap bitmapThumbnail = null;
            try
            {

                m_Logger.Info("Begin sending image");

                // Target resolution: the page is rescaled from its own dpi to this one, which
                // keeps its physical size.
                int resizeDpi = 200;
                string folderName = m_FolderName;

                using (Image image = Image.FromStream(System.IO.File.OpenRead(string.Format(m_PagePrintFilePattern, 0))))
                {
                    m_Logger.Info("Image file loaded");

                    Rectangle source = new Rectangle(0, 0, image.Width, image.Height); // source file
                    // The pixel size at 200 dpi comes from the physical size. A 2550x3300 px image
                    // at 300 dpi gives 1700x2200 px, and the int cast drops any fraction.
                    Rectangle dest = new Rectangle(0, 0, (int)(resizeDpi * image.Width / image.HorizontalResolution), (int)(resizeDpi * image.Height / image.VerticalResolution)); // dest file

                    bitmapResized = buildGrayBitmap(image, source, dest, resizeDpi);
                    Rectangle thumbnailDest = new Rectangle(0, 0, 300, 300); // thumbnail

                    m_Logger.Info("Image resized");
                    Rectangle thumbnailSource;

                    // The same centred-square crop as the PDF thumbnail, but scaled here to
                    // 300x300 at 72 dpi.
                    if (image.Width >= image.Height)
                    {
                        thumbnailSource = new Rectangle((image.Width - image.Height) / 2, 0, image.Height, image.Height);
                    }
                    else
                    {
                        thumbnailSource = new Rectangle(0, (image.Height - image.Width) / 2, image.Width, image.Width);
                    }

                    bitmapThumbnail = buildGrayBitmap(image, thumbnailSource, thumbnailDest, 72);
                    m_Logger.Info("Thumbnail created");

                    // The boundary is again "--" plus the folder name. This payload has only
                    // shipment_id, department_id and access as form fields, fewer than the PDF
                    // payload.
                    requestStreamData = new StreamWriter(m_Context.GetDataFolder() + "\\" + m_FolderName + "\\output.txt");
                    string mimeBoundary = "--" + folderName;
                    m_Logger.Info("Begin payload creating");
                    requestStreamData.WriteLine(mimeBoundary);
                    requestStreamData.WriteLine("Content-Disposition: form-data; name=\"shipment_id\"");
                    requestStreamData.WriteLine();
                    requestStreamData.WriteLine(m_ShipmentId);

                    requestStreamData.WriteLine(mimeBoundary);
                    requestStreamData.WriteLine("Content-Disposition: form-data; name=\"department_id\"");
                    requestStreamData.WriteLine();
                    requestStreamData.WriteLine(m_Context.GetDepartmentID());

                    requestStreamData.WriteLine(mimeBoundary);
                    requestStreamData.WriteLine("Content-Disposition: form-data; name=\"access\"");
                    requestStreamData.WriteLine();
                    requestStreamData.WriteLine(m_AccessModeComboBox.SelectedIndex);

                    requestStreamData.WriteLine(mimeBoundary);
                    requestStreamData.WriteLine(String.Format("Content-Disposition: form-data; name=\"image_data\"; filename=\"{0}\";\r\nContent-Type: application/octet-stream", folderName + ".png"));      
                    requestStreamData.WriteLine();
                    // Flushed so the part headers are in the file before the PNG bytes are written
                    // to BaseStream.
                    requestStreamData.Flush();

                    bitmapResized.Save(requestStreamData.BaseStream, ImageFormat.Png);
                    m_Logger.Info("Bitmap added");
                    requestStreamData.WriteLine();

                    requestStreamData.WriteLine(mimeBoundary);
                    requestStreamData.WriteLine(String.Format("Content-Disposition: form-data; name=\"thumbnail_image_data\"; filename=\"{0}\";\r\nContent-Type: application/octet-stream", folderName + "_thumbnail.png"));
                    requestStreamData.WriteLine();
                    requestStreamData.Flush();

                    // Written after a flush of the thumbnail headers, for the same ordering reason
                    // as the full image.
                    bitmapThumbnail.Save(requestStreamData.BaseStream, ImageFormat.Png);
                    m_Logger.Info("Thumbnail added");
                    requestStreamData.WriteLine();

                    requestStreamData.WriteLine(mimeBoundary + "--");
                    requestStreamData.Flush();    // Flush it - or else you may miss the last few writes to the buffer
                    requestStreamData.Close();

                    m_Logger.Info("payload created");

                    // Disposed here and again in finally. A second Dispose on a Bitmap has no
                    // effect.
                    bitmapResized.Dispose();
                    bitmapThumbnail.Dispose();

                    m_Logger.Info("payload flushed"); 

                }

                m_Logger.Info("Image data composed");

                // copy page files
                for (int i = 0; i < m_FilePagesCount; ++i)
                {
                    // Copies page0.png through page{n-1}.png, where n is m_FilePagesCount,
                    // overwriting existing copies. With 3 pages it copies page0.png, page1.png and
                    // page2.png. A missing file throws and aborts with a rethrow.
                    string localFileShortName = string.Format("page{0}.png", i);

                    System.IO.File.Copy(m_Context.GetTempFolder() + "\\" + m_FolderName + "\\" + localFileShortName, m_Context.GetDataFolder() + "\\" + m_FolderName + "\\" + localFileShortName, true);
                }

                m_Logger.Info("Image files copied");
            }
            catch (WebException we)
            {
                m_Logger.Error("sendImage failed", we);
                // Rethrown after logging, as in sendPdf, so the caller handles the failure.
                throw;
            }
            catch (Exception ex)
            {
                m_Logger.Error("sendImage failed", ex);
                throw;
            }
            finally
            {
                if (requestStreamData != null)
                {
                    requestStreamData.Close();
                }
                if (bitmapResized != null)
                {
                    bitmapResized.Dispose();
                }
                if (bitmapThumbnail != null)
                {
                    bitmapThumbnail.Dispose();
                }
            }
        }

        private void getSendEMailResponseCallback(IAsyncResult asynchronousResult)
        {
            // Handles the PUT response. Unlike the tracking-number step, a failure here is shown
            // to the user as a warning rather than an error, and the chain still goes on to
            // sendFiles.
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                // End the operation
                string sRequestData = null;
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult))
                    {
                        // Read the content
                        using (StreamReader responseStream = new StreamReader(response.GetResponseStream()))
                        {
                            sRequestData = responseStream.ReadToEnd();
                        }
                    }
                }
                catch (WebException we)
                {
                    m_Logger.Error("getSendEMailResponseCallback() failed", we);

                    if (we.Status != WebExceptionStatus.RequestCanceled)
                    {
                        string errorText = null;
                        HttpWebResponse response = we.Response as HttpWebResponse;
                        // For an HTTP error status, the error body is read only for the log. The
                        // message shown to the user uses the status code name.
                        if (response != null)
                        {
                            // Read the content
                            using (StreamReader responseStream = new StreamReader(response.GetResponseStream()))
                            {
                                sRequestData = responseStream.ReadToEnd();
                                m_Logger.Info("Server error:" + sRequestData);
                            }

                            errorText = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                        }
                        else
                        {
                            errorText = "Upload to ZenvoRio server has failed.";
                        }
                        // A cancelled request gets no warning, but it still falls through and
                        // continues to sendFiles.
                        emitWarning(errorText, "ZenvoRio: Warning");
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("getSendEMailResponseCallback() failed", ex);

                    emitWarning("Upload to ZenvoRio server has failed.", "ZenvoRio: Warning");
                }

                m_Logger.Info("E-Mail successfully uploaded");
                m_Logger.Info("response:" + sRequestData);

                // Reached in every case that gets this far, so the files are uploaded even when
                // the extra fields were rejected.
                sendFiles();
            }
            catch (WebException we)
            {
                // Only exceptions that escape sendFiles, the cast or the logging reach these
                // handlers, and they end the upload with an error.
                m_Logger.Error("EMail uploading failed", we);

                if (we.Status != WebExceptionStatus.RequestCanceled)
                {
                    string errorText = null;
                    HttpWebResponse response = we.Response as HttpWebResponse;
                    if (response != null)
                    {
                        errorText = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                    }
                    else
                    {
                        errorText = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(errorText, "ZenvoRio: Error");
                }
                SetUploadCompleted(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("EMail uploading failed", ex);

                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }
    }
}
