/*
 * Helpers for the form's upload flow, plus small numeric, text and drawing utilities. A web
 * response callback reads a comment e-mail and shipped-product ids from JSON, then hands control
 * to sendVerifiedProduct, retrying when no e-mail came back. sendFiles writes the chosen image
 * and/or PDF output and queues the folder with the tray's uploader, obtained over IPC.
 * SetUploadCompleted is the single place where an upload attempt ends: it moves to the UI thread,
 * unlocks the form and either closes it or disables further uploads. State is shared through form
 * fields such as m_CommentEMail, m_RequestCommentEMailAttemptsCount, mCurrentRequest and
 * m_ShipmentId.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Web;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Xml;
using System.Threading;

using Commons;
using RemoteQuickBooks = Commons.IInvoicesProcessor;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrintProcessor.Document;

using Barcode = BarcodeLib.Barcode;
using PrintProcessor.Templates;
using System.Security.Cryptography.X509Certificates;
using System.Drawing.Drawing2D;

using System.Collections.Concurrent;


using log4net;
using System.Management;

namespace PrintProcessor
{
	public partial class ResizableForm : Form
	{
        
        /// <summary>
        /// Pairs a label template with the Name and Id strings set alongside it.
        /// </summary>
        private class BarcodeTemplatesListItem
        {
            public PrinterLabelTemplate Template;
            public String Name { get; set; }
            public String Id { get; set; }
        }

        /// <summary>
        /// Same shape as BarcodeTemplatesListItem, for shared label templates.
        /// </summary>
        private class SharedLabelTemplatesListItem
        {
            public PrinterSharedLabelTemplate Template;
            public String Name { get; set; }
            public String Id { get; set; }
        }

        /// <summary>
        /// Callback signatures for marshalling calls onto the UI thread; SetUploadCompleted uses
        /// SetBoolCallback to re-enter itself through Invoke.
        /// </summary>
        private delegate void SetBoolCallback(bool value);
        private delegate void SetFormCallback();
        private delegate void SetStringCallback(String value);
        private delegate void SetIntCallback(int value);
        private delegate void SetXMLCallback(System.Xml.XmlDocument value);
        private delegate void SetJObjectCallback(JObject value);
        private delegate void InvokeSimple();
        protected delegate void OnDataSuccessfullySent();

        public enum DocumentRelation
        {
            Outbound = 1,
            Inbound = 2
        }

        /// <summary>
        /// Shared is 0, so it is also default(DocumentAccessMode).
        /// </summary>
        public enum DocumentAccessMode
        {
            Shared = 0,
            InternalUse = 1,
            Restricted = 2,
        }

        #region Methods
        /// <summary>
        /// Completion callback of an asynchronous HttpWebRequest, which is passed in as AsyncState;
        /// it runs off the UI thread, so form changes go through BeginInvoke.
        /// </summary>
        private void getRequestCommentEMailResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                // A failure of EndGetResponse or of the JSON handling lands in the inner catch,
                // which still continues with sendVerifiedProduct; the outer handlers catch
                // failures of the AsyncState cast or of sendVerifiedProduct itself.
                try
                {
                    string result = null;
                    using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                    {
                        using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                        {
                            result = readStream.ReadToEnd();
                        }

                    }

                    if(string.IsNullOrWhiteSpace(result) == false)
                    {
                        dynamic jresult = JsonConvert.DeserializeObject(result);
                        m_CommentEMail = jresult.comment_email;
                        // Rebuild the shared label preview on the UI thread, since the preview
                        // shows the comment e-mail just stored.
                        BeginInvoke( (System.Action) delegate() { buildSharedLabelPrinterPreview(); } );

                        m_Logger.Info("json=" + jresult);
                        m_Logger.Info("comment_email=" + m_CommentEMail);

                        // Each entry whose product_id matches a resolved product marks that
                        // product as shipped by storing the entry's id in InShipmentId; entries
                        // without product_id are skipped.
                        if(jresult.products != null && jresult.products is JArray)
                        {
                            var products = m_Resolver.GetProducts();
                            if(products != null)
                            {
                                foreach (JObject jproduct in jresult.products)
                                {
                                    if (jproduct.Property("product_id") != null)
                                    {
                                        var product = products.Find(p => p.Id == (int)(JToken)jproduct.Property("product_id"));
                                        if (product != null)
                                        {
                                            m_Logger.Info("Set product " + product.Name + " is already shipped");
                                            product.InShipmentId = (int)(JToken)jproduct.Property("id");
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Retry rule traced by counter value: at 0 or 1 sendVerifiedProduct runs again
                    // at once, at 2 it runs after a one second pause, and above 2 the shared label
                    // is unticked and the flow continues without an e-mail. The counter is only
                    // read and reset here.
                    if (string.IsNullOrWhiteSpace(m_CommentEMail))
                    {
                        if(m_RequestCommentEMailAttemptsCount > 2)
                        {
                            BeginInvoke( (System.Action) delegate() { m_PrintSharedLabelToCheckBox.Checked = false; } );
                            m_Logger.Warn("Can't obtain comment_email");
                            emitWarning("Failed to obtain the Comment Email address.", "ZenvoRio: Warning");
                        }
                        else
                        {
                            if(m_RequestCommentEMailAttemptsCount == 2)
                            {
                                Thread.Sleep(1000);
                            }
                            sendVerifiedProduct();
                            // Return so that sendVerifiedProduct is not called a second time
                            // below.
                            return;
                        }
                    }
                    else
                    {
                        // An e-mail was obtained, so the next request starts counting from zero.
                        m_RequestCommentEMailAttemptsCount = 0;
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Warn("getRequestCommentEMailResponseCallback() failed", ex); 
                    emitWarning("Failed to obtain the Comment Email address.", "ZenvoRio: Warning");
                }

                sendVerifiedProduct();
            }
            catch (WebException ex)
            {
                m_Logger.Error("getRequestCommentEMailResponseCallback() failed", ex);
                // A cancelled request shows no error dialog, but the upload is still marked failed
                // below so the form unlocks.
                if (ex.Status != WebExceptionStatus.RequestCanceled)
                {
                    String message = null;
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        message = String.Format("Upload to ZenvoRio server has failed (Error {0}).", response.StatusCode);
                    }
                    else
                    {
                        message = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(message, "ZenvoRio: Error");
                }

                SetUploadCompleted(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error("getRequestCommentEMailResponseCallback() failed", ex);

                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        /// <summary>
        /// prepareFiles runs first so the senders below have output to write; with the Both option
        /// both senders run.
        /// </summary>
        private void sendFiles()
        {
            prepareFiles();

            if(mUploadAsImageRadioButton.Checked || mUploadBothRadioButton.Checked) {
                sendImage();
            }
            if (mUploadAsPdfRadioButton.Checked || mUploadBothRadioButton.Checked)
            {
                sendPdf();
            }

            // Clears the shipment id before queueing, so the next upload does not reuse it.
            m_ShipmentId = null;

            IDataUploader dataUploader = getRemoteDataUploader();
            if (dataUploader == null)
            {
                // The tray is not running: nothing takes the payload (callers that catch the
                // failure as a product upload failure would otherwise send the files again and again).
                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
                return;
            }
            m_Logger.Info("Enqueue image data " + m_FolderName);
            // Only the folder name is passed; the tray's queue does the sending, so success here
            // means queued, not delivered.
            bool dataEnqueueSuccesfully = dataUploader.EnqueueTask(m_FolderName);
            m_Logger.Info("Image data enqueued to send " + dataEnqueueSuccesfully);
            if (dataEnqueueSuccesfully)
            {
                mWasUploadSuccessfullyCompleted = true;
                SetUploadCompleted(true);
            }
            else
            {
                SetUploadCompleted(false);
            }
        }

        #region External functions in Form

        /// <summary>
        /// Every completion, success or failure, must come through here; it unlocks the form and
        /// clears mCurrentRequest. Invoke is synchronous, so a worker thread waits until the UI
        /// work is done.
        /// </summary>
        public void SetUploadCompleted(bool value)
        {
            m_Logger.Info("SetUploadCompleted " + value);

            if (InvokeRequired)
            {
                SetBoolCallback callback = new SetBoolCallback(SetUploadCompleted);
                Invoke(callback, new object[] { value });
            }
            else
            {
                // The success callback runs before the form can be closed below.
                if(value && m_OnDataSuccessfullySent != null)
                    m_OnDataSuccessfullySent.Invoke();

                mCurrentRequest = null;
                unlockForm(true);
                unlockOKButtons(true);

                if (value)
                {
                    if (mDoCloseOnUploadComplete)
                    {
                        m_Logger.Info("Do close");
                        SafeClose();
                    }
                    else
                    {
                        showProgressLabel("Upload data was successfully queued");
                        // Detach the handler before unticking so that clearing the box does not
                        // run onCheckBoxCheckedChanged; the box and fields are then locked against
                        // a second upload.
                        mUploadToServerCheckBox.CheckedChanged -= onCheckBoxCheckedChanged;
                        mUploadToServerCheckBox.Checked = false;
                        mUploadToServerCheckBox.Enabled = false;
                        mExtractedDataFields.ReadOnly = true;
                    }
                }
                else
                {
                    showProgressLabel("Data upload failed");
                }
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Equality is strict below epsilon: nearlyEqual(1.0, 1.05, 0.1) is true, while a
        /// difference exactly equal to epsilon is false. The a == b check also makes equal
        /// infinities count as equal.
        /// </summary>
        public bool nearlyEqual(double a, double b, double epsilon)
        {
            if (a == b)
            {
                return true;
            }

            double diff = Math.Abs(a - b);

            bool bEqual = false;
            if (diff < epsilon)
            {
                bEqual = true;
            }

            return bEqual;
        }

        /// <summary>
        /// Same rule for integers: nearlyEqual(5, 8, 3) gives a difference of 3, which is not below
        /// 3, so it returns false.
        /// </summary>
        public bool nearlyEqual(int a, int b, int epsilon)
        {
            if (a == b)
            {
                return true;
            }

            double diff = Math.Abs(a - b);

            bool bEqual = false;
            if (diff < epsilon)
            {
                bEqual = true;
            }

            return bEqual;
        }

        /// <summary>
        /// Scales the srcRect region of tmpImage into dstRect on a new white bitmap of dstRect's
        /// size with the source pixel format, using bicubic interpolation. dstRect's position is
        /// measured from the new bitmap's corner. Graphics.FromImage cannot draw on indexed pixel
        /// formats. The caller owns and must dispose the result.
        /// </summary>
        protected System.Drawing.Bitmap buildGrayBitmap(System.Drawing.Image tmpImage, Rectangle srcRect, Rectangle dstRect, int dstDPI)
        {
            System.Drawing.Bitmap grayImage = new System.Drawing.Bitmap(dstRect.Width, dstRect.Height, tmpImage.PixelFormat);

            Graphics gpNew = Graphics.FromImage(grayImage);
            gpNew.Clear(Color.White);
            gpNew.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            gpNew.DrawImage(tmpImage, dstRect, srcRect, GraphicsUnit.Pixel);
            gpNew.Dispose();

            return grayImage;
        }

        /// <summary>
        /// Values of up to 10 characters come back unchanged; longer ones are cut to their first
        /// 10. value must not be null.
        /// </summary>
        protected String trimInvoiceNumber(String value)
        {
            if (value.Length < 11)
                return value;
            else
            {
                return value.Substring(0, 10);
            }
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or GB is reached: 1536 gives "1.5 KB",
        /// 1048576 gives "1 MB". At most two decimals are shown, and negative sizes stay in B.
        /// </summary>
        protected String convertSizeToReadableString(int size)
        {
            String[] sizes = { "B", "KB", "MB", "GB" };
            double dSize = size;
            int order = 0;
            while (dSize >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                dSize /= 1024;
            }

            return String.Format("{0:0.##} {1}", dSize, sizes[order]);
        }
        #endregion

        /// <summary>
        /// Builds a closed path going clockwise from the top-left corner, with a quarter arc in a
        /// 2*radius square at each corner and straight edges between them. Example: x=0, y=0,
        /// width=100, height=50, radius=10 puts the arc squares at (0,0), (80,0), (80,30) and
        /// (0,30).
        /// </summary>
        public GraphicsPath createRoundedRectangle(int x, int y,
                                    int width, int height,
                                    int radius)
        {
            var endX = x + width;
            var endY = y + height;

            var arcRightX = endX - radius;
            var arcBottomY = endY - radius;

            var arcLeft = x + radius;
            var arcTop = y + radius;

            var arcWidth = radius * 2;
            var arcHeight = radius * 2;

            var arcCurveRightX = endX - arcWidth;
            var arcCurveBottomY = endY - arcHeight;

            GraphicsPath roundedRect = new GraphicsPath();
            roundedRect.StartFigure();
            roundedRect.AddArc(x, y, arcWidth, arcHeight, 180, 90);
            roundedRect.AddLine(arcLeft, y, arcRightX, y);
            roundedRect.AddArc(arcCurveRightX, y, arcWidth, arcHeight, 270, 90);
            roundedRect.AddLine(endX, arcTop, endX, arcBottomY);
            roundedRect.AddArc(arcCurveRightX, arcCurveBottomY, arcWidth, arcHeight, 0, 90);
            roundedRect.AddLine(arcRightX, endY, arcLeft, endY);
            roundedRect.AddArc(x, arcCurveBottomY, arcWidth, arcHeight, 90, 90);
            roundedRect.AddLine(x, arcBottomY, x, arcTop);
           roundedRect.CloseFigure();

            return roundedRect;
        }
        #endregion
    
        /// <summary>
        /// The tray's printed-data upload queue over IPC; null when the tray is not running.
        /// </summary>
        private IDataUploader getRemoteDataUploader()
        {
            string portName = "zenvorio_" + m_Context.GetSystemUserName().Replace('\\', '_') + ":9092";
            // Activator.GetObject only builds a proxy without connecting, so whether the channel
            // exists is checked first, letting callers receive null.
            if (!SystemUtils.RemoteServiceExists(portName))
            {
                m_Logger.Warn(portName + " not found");
                return null;
            }
            return (IDataUploader)Activator.GetObject(typeof(IDataUploader), "ipc://" + portName + "/DataUploader");
        }

        /// <summary>
        /// The tray's invoices hub over IPC (a proxy: calls fail when the tray is not running).
        /// </summary>
        private RemoteQuickBooks getRemoteQuickBooks()
        {
            // Same per-user channel name as getRemoteDataUploader, but it is not checked for
            // existence, so an absent tray shows up only when a call is made on the proxy.
            string portName = "zenvorio_" + m_Context.GetSystemUserName().Replace('\\', '_') + ":9092";
            return (RemoteQuickBooks)Activator.GetObject(typeof(RemoteQuickBooks), "ipc://" + portName + "/InvoicesProcessor");
        }
    }
}
