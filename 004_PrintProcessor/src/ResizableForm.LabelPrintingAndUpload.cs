/*
 * Prints two kinds of label bitmap through System.Drawing.Printing and runs a chain of
 * asynchronous HTTP uploads for the extracted document data. Each print method configures a
 * PrintDocument for the chosen printer and copy count, and its PrintPage handler draws one page,
 * rotating a clone of the shared bitmap when needed. The upload begins in doSendData. Its
 * callbacks send the grid fields as JSON to the analyze endpoint, write task.xml into the data
 * folder and keep the returned shipment id. sendVerifiedProduct and its callbacks then upload
 * verified products one at a time, with m_CurrentUploadingProductIdx, m_ProductToUpload and
 * m_ProductsUploadingFailed as shared cursor state, before handing off to the tracking, e-mail or
 * file stage.
 */
using Commons;
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using BarcodeLib;
using System.Drawing.Imaging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using PrintProcessor.Document;
using System.Drawing.Printing;

namespace PrintProcessor
{
    public partial class ResizableForm : Form
    {
        /// <summary>
        /// Sends the barcode bitmap to the printer named in m_BarcodePrinterName, and
        /// onPrintBarcode draws the page. Everything sits inside the try, so a failure in printer
        /// lookup, settings or drawing setup is logged and shown through emitPrintingError instead
        /// of reaching the caller.
        /// </summary>
        private void printBarcode()
        {
            try
            {
                // The preview builder is what produces the print bitmap, so the bitmap is built on
                // demand and checked again afterwards; if building yields nothing, the method
                // stops after writing one log line and nothing is printed.
                if (mBarcodePrinterBitmap == null)
                {
                    buildBarcodePrinterPreview();
                    if (mBarcodePrinterBitmap == null)
                    {
                        m_Logger.Info("Null barcode printer bitmap");
                        return;
                    }
                }

                // Print returns only after the page handler has run, so the using block can
                // dispose the document straight after it.
                using (System.Drawing.Printing.PrintDocument printBarocode = new System.Drawing.Printing.PrintDocument())
                {
                    printBarocode.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(onPrintBarcode);

                    // Reading Items[SelectedIndex] throws when nothing is selected (index -1), and
                    // that lands in the catch; the log pairs the stored printer name with the one
                    // the combo shows.
                    m_Logger.Info("printBarcode m_BarcodePrinterName [" + m_BarcodePrinterName + "] selected in combo " + ((String)m_BarcodePrintersComboBox.Items[m_BarcodePrintersComboBox.SelectedIndex]));

                    System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
                    settings.PrinterName = m_BarcodePrinterName;
                    // PrinterSettings.Copies is a short, hence the cast from the up-down control's
                    // decimal value.
                    settings.Copies = (short)m_BarcodesCountNumericUpDown.Value;
                    printBarocode.PrinterSettings = settings;
                    // Page settings are taken from the new settings object, so the paper size and
                    // resolution the handler sees belong to the chosen printer, not to the system
                    // default printer.
                    printBarocode.DefaultPageSettings = settings.DefaultPageSettings;

                    // GetTotalMemory(true) forces a full garbage collection before the job starts;
                    // only that side effect matters, because the returned byte count is discarded.
                    GC.GetTotalMemory(true);
                    printBarocode.Print();
                }
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("printBarcode failed", ex);
                string message = null;
                // A Win32Exception with code 0x80004005 is recognised by its text in the full
                // exception string and replaced with a message about a removed printer; any other
                // exception is shown with its complete ToString text, stack trace included.
                if (ex.ToString().Contains("System.ComponentModel.Win32Exception (0x80004005)"))
                {
                    message = "The printer you are trying to print to has been deleted from the system.";
                }
                else
                {
                    message = ex.ToString();
                }
                emitPrintingError(message, "ZenvoRio: Print Barcode Error");
            }
        }

        /// <summary>
        /// PrintPage handler for the barcode job. It draws the bitmap at the page origin, turned
        /// when the template is marked as rotated, and then logs the page geometry for diagnosis.
        /// </summary>
        private void onPrintBarcode(object sender, PrintPageEventArgs ev)
        {
            try
            {
                m_Logger.Info("onPrintBarcode mIsBarcodeTemplateRotated " + mIsBarcodeTemplateRotated.ToString());
                if (mIsBarcodeTemplateRotated)
                {
                    m_Logger.Info("onPrintBarcode mBarcodePrinterBitmap before Rotate90FlipXY Width " + mBarcodePrinterBitmap.Width + " Height " + mBarcodePrinterBitmap.Height);
                    // Rotation is done on a clone so mBarcodePrinterBitmap keeps its orientation
                    // for later prints and previews; the clone is disposed once it has been drawn.
                    using (Bitmap bitmap = (Bitmap)mBarcodePrinterBitmap.Clone())
                    {
                        // Rotate270FlipNone turns the image 270 degrees clockwise, which is a
                        // quarter turn counterclockwise, so width and height swap: a 300x600
                        // bitmap becomes 600x300.
                        bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        m_Logger.Info("onPrintBarcode mBarcodePrinterBitmap after Rotate90FlipXY Width " + bitmap.Width + " Height " + bitmap.Height);

                        printImage(bitmap, ev.Graphics, 0, 0);
                    }
                }
                else
                {
                    printImage(mBarcodePrinterBitmap, ev.Graphics, 0, 0);
                }

                // The logged DPI is the larger of the two resolution axes, so 203x406 logs 406; it
                // is only logged and plays no part in drawing.
                int dpi = Math.Max(ev.PageSettings.PrinterResolution.X, ev.PageSettings.PrinterResolution.Y);
                m_Logger.Info("Barcode printer info: e.PageSettings.PrinterSettings.PrinterName " + ev.PageSettings.PrinterSettings.PrinterName);
                m_Logger.Info("Dpi = " + dpi);
                m_Logger.Info("PrintableArea   = " + ev.PageSettings.PrintableArea);
                m_Logger.Info("Page size = " + ev.PageSettings.PaperSize);
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("onPrintBarcode failed", ex);
                emitPrintingError(ex.ToString(), "onPrintBarcode failed");
            }

            // Set outside the try, so a page that failed to draw still ends the job instead of
            // leaving HasMorePages to decide whether another page is requested.
            ev.HasMorePages = false;
        }

        /// <summary>
        /// Same flow as printBarcode, but for the shared-label printer and copy count. The bitmap
        /// is neither built nor null-checked here, so mSharedLabelPrinterBitmap must already exist;
        /// if it doesn't, the page handler's exception is what gets reported.
        /// </summary>
        private void printSharedLabel()
        {
            try
            {
                using (PrintDocument printSharedLabel = new PrintDocument())
                {
                    printSharedLabel.PrintPage += new PrintPageEventHandler(onPrintSharedLabel);

                    m_Logger.Info("printSharedLabel m_SharedLabelPrinterName [" + m_SharedLabelPrinterName + "] selected in combo " + ((String)m_SharedLabelPrintersComboBox.Items[m_SharedLabelPrintersComboBox.SelectedIndex]));

                    System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
                    settings.PrinterName = m_SharedLabelPrinterName;
                    settings.Copies = (short)m_SharedLabelsCountNumericUpDown.Value;
                    printSharedLabel.PrinterSettings = settings;
                    printSharedLabel.DefaultPageSettings = settings.DefaultPageSettings;

                    GC.GetTotalMemory(true);
                    printSharedLabel.Print();
                }
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("printSharedLabel failed", ex);
                string message = null;
                if (ex.ToString().Contains("System.ComponentModel.Win32Exception (0x80004005)"))
                {
                    message = "The printer you are trying to print to has been deleted from the system.";
                }
                else
                {
                    message = ex.ToString();
                }
                emitPrintingError(message, "ZenvoRio: Print Shared Label Error");
            }
        }

        /// <summary>
        /// PrintPage handler for the shared label. It picks the orientation by comparing shapes:
        /// only a landscape bitmap on a portrait page is rotated. An 800x400 bitmap on 400x800
        /// bounds is turned to 400x800. A portrait bitmap on a landscape page, or any square bitmap
        /// or page, is drawn as is.
        /// </summary>
        private void onPrintSharedLabel(object sender, PrintPageEventArgs ev)
        {
            try
            {
                m_Logger.Info("onPrintSharedLabel");

                if ((mSharedLabelPrinterBitmap.Width > mSharedLabelPrinterBitmap.Height) &&
                    (ev.PageSettings.Bounds.Width < ev.PageSettings.Bounds.Height))
                {
                    // A clone is rotated so the shared bitmap keeps its orientation for the next
                    // call.
                    using (Bitmap bitmap = (Bitmap)mSharedLabelPrinterBitmap.Clone())
                    {
                        bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        printImage(bitmap, ev.Graphics, 0, 0);
                    }
                }
                else
                {
                    printImage(mSharedLabelPrinterBitmap, ev.Graphics, 0, 0);
                }

                int dpi = Math.Max(ev.PageSettings.PrinterResolution.X, ev.PageSettings.PrinterResolution.Y);
                m_Logger.Info("SharedLabel printer info: e.PageSettings.PrinterSettings.PrinterName " + ev.PageSettings.PrinterSettings.PrinterName);
                m_Logger.Info("Dpi = " + dpi);
                m_Logger.Info("PrintableArea   = " + ev.PageSettings.PrintableArea);
                m_Logger.Info("Page size = " + ev.PageSettings.PaperSize);
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("onPrintSharedLabel failed", ex);
                emitPrintingError(ex.ToString(), "onPrintSharedLabel failed");
            }

            // As in the barcode handler, the job is limited to one page even after a drawing
            // failure.
            ev.HasMorePages = false;
        }

        /// <summary>
        /// Shared handler of the three upload-format radio buttons. Each call sets all three
        /// context flags from the sender alone, so at most one flag ends up true, and a sender that
        /// is none of the three clears all of them.
        /// </summary>
        private void onUploadDataFormatChanged(object sender, EventArgs ev)
        {
            m_Context.SetSendPrintedImageData(sender == mUploadAsImageRadioButton);
            m_Context.SetSendPrintedPdfData(sender == mUploadAsPdfRadioButton);
            m_Context.SetSendPrintedBothData(sender == mUploadBothRadioButton);
        }

        /// <returns>true if no empty field was detected</returns>
        protected bool checkForEmptyCustomFields()
        {
            // Despite its name, this collects a comma-separated list of the column-0 names of
            // invoice rows whose value is blank: blank rows named A and B give "A,B".
            String nonEmptyFields = "";
            // Starts at row 0, unlike the upload loops below that start at row 1, so every row is
            // checked.
            for(int r = 0; r < mExtractedDataFields.Rows.Count; ++r)
            {
                DataGridViewCell cell = mExtractedDataFields.Rows[r].Cells[1];
                // Only text-box value cells whose name cell carries the tag "invoice" must be
                // filled; whitespace counts as blank, and other tags may stay empty. The string ==
                // comparison handles a null Tag without throwing.
                if ( (cell is DataGridViewTextBoxCell) && 
                    ((string)mExtractedDataFields.Rows[r].Cells[0].Tag == "invoice") && 
                    string.IsNullOrWhiteSpace((string)cell.Value) 
                   )
                {
                    // A comma goes in only once the list already holds a name, so there is no
                    // leading separator.
                    if ( ! string.IsNullOrWhiteSpace(nonEmptyFields))
                    {
                        nonEmptyFields += ",";
                    }
                    nonEmptyFields += (string)mExtractedDataFields.Rows[r].Cells[0].Value;
                }
            }
            // All blank invoice fields are reported together in one error, and false is returned.
            if ( ! String.IsNullOrWhiteSpace(nonEmptyFields))
            {
                emitError("Data fields [" + nonEmptyFields + "] cannot be empty", "Data uploading failed");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Starts the upload chain. It locks the form, stores the callback and begins an
        /// asynchronous POST to GetApiUrl() + "api/inv_analyze"; the body is written later in
        /// getUploadSelectedStringsRequestStreamCallback. Only setup failures are caught here, and
        /// later failures are handled in the callbacks. The path is appended directly, so the API
        /// URL must end with a slash.
        /// </summary>
        protected void doSendData(OnDataSuccessfullySent callback)
        {
            try
            {
                // Cleared first so a previous upload's result does not carry into this one.
                mWasUploadSuccessfullyCompleted = false;
                unlockForm(false);
                unlockOKButtons(false);

                // Kept in a field, since the callbacks below receive only the request as their
                // state.
                m_OnDataSuccessfullySent = callback;
                showProgressLabel("Uploading fields...");

                m_Logger.Info("doSendData url [" + m_Context.GetApiUrl() + "api/inv_analyze]");

                // mCurrentRequest is shared with the product uploads, which overwrite it, so it
                // always refers to the latest request in the chain.
                mCurrentRequest = (HttpWebRequest)WebRequest.Create(m_Context.GetApiUrl() + "api/inv_analyze");
                mCurrentRequest.Method = "POST";

                // Every request in this chain authenticates with the header form "ApiKey
                // user:token".
                mCurrentRequest.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                mCurrentRequest.UserAgent = "Darwin";
                mCurrentRequest.ContentType = "application/json";
                // Disabling Expect: 100-continue sends the body at once instead of waiting for an
                // interim reply first.
                mCurrentRequest.ServicePoint.Expect100Continue = false;
                // The request is passed as the async state, so the callback gets this exact
                // request even if mCurrentRequest changes.
                mCurrentRequest.BeginGetRequestStream(new AsyncCallback(getUploadSelectedStringsRequestStreamCallback), mCurrentRequest);
            }
            catch (System.Exception e)
            {
                m_Logger.Error("Data uploading failed", e);
                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        /// <summary>
        /// Runs when the request stream is ready, possibly on a thread-pool thread. It prepares
        /// task.xml, builds and sends the JSON body, saves task.xml with the label text and then
        /// starts reading the response. task.xml is saved only after the body has been fully
        /// written, so a failure before that leaves the data folder without it.
        /// </summary>
        private void getUploadSelectedStringsRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

            try
            {
                //create a directory for the data
                Directory.CreateDirectory(m_Context.GetDataFolder() + "\\" + m_FolderName);

                //create task.xml in the data folder
                XmlDocument xmlDocument2 = new XmlDocument();
                // The null encoding and standalone arguments make the declaration carry only the
                // version.
                xmlDocument2.AppendChild(xmlDocument2.CreateXmlDeclaration("1.0", null, null));
                XmlElement xmlElementTask = xmlDocument2.CreateElement("task");
                xmlDocument2.AppendChild(xmlElementTask);
                xmlElementTask.SetAttribute("PagesNumber", m_FilePagesCount.ToString());
                // DateTime.Now.ToString() uses the current culture's format, so the Date text
                // depends on the machine's regional settings.
                xmlElementTask.SetAttribute("Date", DateTime.Now.ToString());

                m_Logger.Info("GetUploadSelectedStringsRequestStreamCallback started:");

                // Connection problems surface here as WebException, before any JSON is written.
                Stream requestStream = request.EndGetRequestStream(asynchronousResult);
                // The JSON is built in memory first, so the exact text sent can be logged and
                // encoded in one step.
                StringWriter sw = new StringWriter(new StringBuilder());
                JsonWriter jsonWriter = new JsonTextWriter(sw);
                jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;

                jsonWriter.WriteStartObject();
                // software_id comes from the root "name" attribute, falling back to "appName";
                // with neither present, the property is left out.
                if (mXmlDocument.DocumentElement.Attributes["name"] != null)
                {
                    jsonWriter.WritePropertyName("software_id");
                    jsonWriter.WriteValue(mXmlDocument.DocumentElement.Attributes["name"].Value);
                    m_Logger.Info("software_id [" + mXmlDocument.DocumentElement.Attributes["name"].Value + "]");
                }
                else if (mXmlDocument.DocumentElement.Attributes["appName"] != null)
                {
                    jsonWriter.WritePropertyName("software_id");
                    jsonWriter.WriteValue(mXmlDocument.DocumentElement.Attributes["appName"].Value);
                    m_Logger.Info("software_id [" + mXmlDocument.DocumentElement.Attributes["appName"].Value + "]");
                }

                jsonWriter.WritePropertyName("department_user_id");
                jsonWriter.WriteValue(m_Context.GetDepartmentUserID());
                m_Logger.Info("department_user_id [" + m_Context.GetDepartmentUserID() + "]");

                // Requires at least one Page element; width comes from the first page only and is
                // sent as the attribute's string value.
                XmlNodeList nodeListPages = mXmlDocument.DocumentElement.GetElementsByTagName("Page");
                if (((XmlElement)nodeListPages[0]).Attributes["width"] != null)
                {
                    jsonWriter.WritePropertyName("width");
                    jsonWriter.WriteValue(((XmlElement)nodeListPages[0]).Attributes["width"].Value);
                    m_Logger.Info("width [" + ((XmlElement)nodeListPages[0]).Attributes["width"].Value + "]");
                }


                // Purchase orders also get a top-level "po" property from the first row tagged
                // purchase_order, matched without regard to case; if there is no such row, no "po"
                // is written. Tags must be non-null here, because Equals is called on them.
                if (m_Resolver.GetDocumentType() == DocumentType.PurchaseOrder)
                {
                    for (int r = 1; r < mExtractedDataFields.Rows.Count; ++r)
                    {
                        string dataFieldTag = (string)mExtractedDataFields.Rows[r].Cells[0].Tag;
                        if ((dataFieldTag.Equals("purchase_order", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            string dataFieldValue = (string)mExtractedDataFields.Rows[r].Cells[1].Value;
                            jsonWriter.WritePropertyName("po");
                            jsonWriter.WriteValue(dataFieldValue);
                            m_Logger.Info("po [" + dataFieldValue + "]");

                            break;
                        }
                    }
                }

                // Builds the task.xml label. The parts are joined with no separator and in row
                // order, so PO "123" followed by invoice "456" gives "Purchase Order # 123Invoice
                // # 456".
                string labelStringAttr = string.Empty;
                for (int r = 1; r < mExtractedDataFields.Rows.Count; ++r)
                {
                    DataGridViewCell cell = mExtractedDataFields.Rows[r].Cells[1];

                    string dataFieldTag = (string)mExtractedDataFields.Rows[r].Cells[0].Tag;
                    string dataFieldValue = (string)cell.Value;
                   
                    // E-mail rows are never sent as fields; the address is read from the grid in
                    // the response callback.
                    if ( dataFieldTag.Equals("email", StringComparison.InvariantCultureIgnoreCase) )
                    {
                        continue;
                    }

                    // For purchase orders the PO row only feeds the label, because its value
                    // already went out as "po"; for other document types it is sent like any other
                    // field.
                    if (dataFieldTag.Equals("purchase_order", StringComparison.InvariantCultureIgnoreCase) &&
                        (m_Resolver.GetDocumentType() == DocumentType.PurchaseOrder))
                    {
                        labelStringAttr = labelStringAttr + "Purchase Order # " + dataFieldValue;
                        continue;
                    }

                    // Blank values are left out. Each other field is written as a property named
                    // by its tag, holding the array [0, 0, value], with "&" replaced by "and", so
                    // "Smith & Co" is sent as "Smith and Co". Rows sharing a tag produce repeated
                    // property names.
                    if (!string.IsNullOrWhiteSpace(dataFieldValue))
                    {
                        // The second argument asks the writer to escape the tag text as a JSON
                        // property name.
                        jsonWriter.WritePropertyName(dataFieldTag, true);
                        jsonWriter.WriteStartArray();
                        jsonWriter.WriteValue(0);
                        jsonWriter.WriteValue(0);
                        jsonWriter.WriteValue(dataFieldValue.Replace("&", "and"));
                        jsonWriter.WriteEnd();
                    }

                    // Unlike the checks above, this comparison is exact and case-sensitive, and an
                    // invoice row adds to the label even when its value is blank ("Invoice # ").
                    if (dataFieldTag == "invoice")
                    {
                        labelStringAttr = labelStringAttr + "Invoice # " + dataFieldValue;
                    }
                }
                // Closing the JSON writer flushes everything into the StringWriter before ToString
                // reads it.
                jsonWriter.WriteEndObject();
                jsonWriter.Close();
                String contentStr = sw.ToString();

                // Encoding.UTF8.GetBytes adds no byte-order mark, so the body starts directly with
                // the JSON text.
                byte[] content = Encoding.UTF8.GetBytes(contentStr);
                requestStream.Write(content, 0, content.Length);
            
                // Closing the request stream completes the body, which has to happen before the
                // response is requested.
                requestStream.Close();

                m_Logger.Info("Sent data: " + contentStr);
                m_Logger.Info("GetUploadSelectedStringsRequestStreamCallback completed");

                xmlElementTask.SetAttribute("Label", labelStringAttr);
                xmlDocument2.Save(m_Context.GetDataFolder() + "\\" + m_FolderName + "\\task.xml");

                m_Logger.Info("before GetUploadSelectedStringsResponseCallback");

                // The chain continues in the response callback, which gets the same request as its
                // state.
                request.BeginGetResponse(new AsyncCallback(getUploadSelectedStringsResponseCallback), request);
            }
            catch (WebException webException)
            {
                m_Logger.Error("Data uploading failed", webException);

                // A cancelled request produces no message; other failures show the HTTP status
                // when the server answered. Every path here still marks the upload as not
                // completed.
                if (webException.Status != WebExceptionStatus.RequestCanceled)
                {
                    string message = null;
                    HttpWebResponse errorResponse = webException.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        message = string.Format("Upload to ZenvoRio server has failed (Error {0}).", errorResponse.StatusCode);
                    }
                    else
                    {
                        message = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(message, "ZenvoRio: Error");
                }

                SetUploadCompleted(false);
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("Data uploading failed", ex);
                // Aborting releases the pending request, since no response will be read for it.
                request.Abort();
                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        /// <summary>
        /// Reads the analyze response. The status must be exactly "ok": a body without "status"
        /// gives null and the error text "Response []". On success it stores the shipment id and
        /// e-mail, resets the product-upload state and passes control to requestCommentEMail.
        /// </summary>
        private void getUploadSelectedStringsResponseCallback(IAsyncResult asynchronousResult)
        {
            m_Logger.Info("GetUploadSelectedStringsResponseCallback");

            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult);

                StreamReader streamReader1 = new StreamReader(response.GetResponseStream());

                string responseText = streamReader1.ReadToEnd();

                streamReader1.Close();
                response.Close();

                // A body that isn't a JSON object makes Parse throw, and the general catch reports
                // it.
                JObject jsonResult = JObject.Parse(responseText);

                if ((string)jsonResult["status"] != "ok")
                {
                    emitError("Response [" + (string)jsonResult["status"] + "]", "Data uploading failed");
                    SetUploadCompleted(false);

                    return;
                }

                // Kept as a string and later parsed with int.Parse for new product rows, so the
                // server must return integer text here.
                m_ShipmentId = (string)jsonResult["shipment_id"];
                m_Logger.Info("GetUploadSelectedStringsResponseCallback shipment_id " + m_ShipmentId);
           
                // Scans from row 0 and the first row tagged email wins; if no row has that tag,
                // m_EMail keeps whatever value it had before.
                for (int r = 0; r < mExtractedDataFields.Rows.Count; ++r)
                {
                    if ((((string)mExtractedDataFields.Rows[r].Cells[0].Tag).Equals("email", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        m_EMail = (string)mExtractedDataFields.Rows[r].Cells[1].Value;
                        m_Logger.Info("GetUploadSelectedStringsResponseCallback email " + m_EMail);

                        break;
                    }
                }

                // A cursor of -1 makes the product search start at index 0, and both flags are
                // reset so an earlier run's failures or sends don't affect this shipment.
                m_CurrentUploadingProductIdx = -1;
                m_ProductsUploadingFailed = false;
                m_HaveVerifiedProductsSent = false;

                requestCommentEMail();
            }
            catch (WebException webException)
            {
                m_Logger.Error("Strings uploading failed", webException);

                if (webException.Status != WebExceptionStatus.RequestCanceled)
                {
                    string message = null;
                    HttpWebResponse errorResponse = webException.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        // The server's error body is read only to log it; the user sees just the
                        // status code.
                        using (StreamReader streamReader1 = new StreamReader(errorResponse.GetResponseStream()))
                        {
                            string serverStringError = streamReader1.ReadToEnd();
                            m_Logger.Info("Server error:" + serverStringError);
                        }

                        message = string.Format("Upload to ZenvoRio server has failed (Error {0}).", errorResponse.StatusCode);
                    }
                    else
                    {
                        message = "Upload to ZenvoRio server has failed.";
                    }
                    emitError(message, "ZenvoRio: Error");
                }

                SetUploadCompleted(false);
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("Strings uploading failed", ex);
                emitError("Upload to ZenvoRio server has failed.", "ZenvoRio: Error");
                SetUploadCompleted(false);
            }
        }

        /// <summary>
        /// Walks m_Resolver.GetProducts() one product per request. The request callbacks call back
        /// into this method, so m_CurrentUploadingProductIdx carries the position across the
        /// asynchronous hops. When nothing eligible is left, or a failure is already flagged on
        /// entry, it moves to the final stage: tracking number, e-mail or files.
        /// </summary>
        private void sendVerifiedProduct()
        {
            try
            {
                m_Logger.Info("sendVerifiedProduct() m_CurrentUploadingProductIdx=" + m_CurrentUploadingProductIdx);
                m_ProductToUpload = null;
                // A flagged failure skips the search completely, so after one failed product the
                // remaining ones are not tried and the chain goes straight to the final stage.
                if ( ! m_ProductsUploadingFailed )
                {
                    List<Resolver.Product> products = m_Resolver.GetProducts();
                    if ((products != null) && (products.Count > 0))
                    {
                        // The search resumes just after the cursor and accepts only verified
                        // products that have a SKU or a UPC. With the cursor at 1, product 2
                        // unverified and product 3 verified with a UPC, product 3 is picked and
                        // the cursor becomes 3.
                        for (int p = m_CurrentUploadingProductIdx + 1; p < products.Count; ++p)
                        {
                            if (products[p].IsVerified)
                            {
                                if (( ! string.IsNullOrWhiteSpace(products[p].Sku) ||
                                    ( ! string.IsNullOrWhiteSpace(products[p].Upc))
                                   ))
                                {
                                    m_CurrentUploadingProductIdx = p;
                                    m_ProductToUpload = products[p];
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        m_Logger.Info("No products to upload");
                    }
                }
                
                if (m_ProductToUpload != null)
                {
                    m_Logger.Info("Upload product: " + m_ProductToUpload.Name + " sku=[" + m_ProductToUpload.Sku + "] upc=[" + m_ProductToUpload.Upc + "]");

                    string url = m_Context.GetApiUrl() + "api/1/shipment_product/";
                    string method = "POST";
                    // A positive InShipmentId marks a row that already exists on the server, so it
                    // is PATCHed at its own URL (id 57 gives
                    // "api/1/shipment_product/57/?format=json"); otherwise a new row is POSTed to
                    // the collection.
                    if (m_ProductToUpload.InShipmentId > 0)
                    {
                        url += m_ProductToUpload.InShipmentId + "/";
                        method = "PATCH";
                    }
                    url += "?format=json";

                    m_Logger.Info("Upload product url: " + url);
                    m_Logger.Info("Upload product method: " + method);

                    mCurrentRequest = (HttpWebRequest)WebRequest.Create(url);
                    mCurrentRequest.Method = method;
                    mCurrentRequest.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());
                    mCurrentRequest.UserAgent = "Darwin";
                    mCurrentRequest.ContentType = "application/json";
                    mCurrentRequest.ServicePoint.Expect100Continue = false;

                    // The two callbacks write different bodies: an update sends only id and
                    // quantity, while a new row also names the product and shipment.
                    if (m_ProductToUpload.InShipmentId > 0)
                    {
                        mCurrentRequest.BeginGetRequestStream(new AsyncCallback(getUploadExistingProductRequestStreamCallback), mCurrentRequest);
                    }
                    else
                    {
                        mCurrentRequest.BeginGetRequestStream(new AsyncCallback(getUploadProductRequestStreamCallback), mCurrentRequest);
                    }
                }
                else
                {
                    m_Logger.Info("No products to upload left");

                    // Cleared so the final stage starts with no failure flagged. The stages are
                    // tried in order: a tracking number with a carrier code of 0 or more, then
                    // e-mail when there is an address, a product was sent or a customer exists,
                    // and otherwise files alone.
                    m_ProductsUploadingFailed = false;
                    if ((!string.IsNullOrEmpty(m_Resolver.GetTrackingNumber())) && (m_Resolver.GetCarrierCode() >= 0))
                    {
                        sendTrackingNumber();
                    }
                    else if (  ( ! String.IsNullOrEmpty(m_EMail) ) || m_HaveVerifiedProductsSent || (m_Resolver.GetCustomer() != null))
                    {
                        sendEMail();
                    }
                    else
                    {
                        m_Logger.Info("No email to upload");
                        sendFiles();
                    }
                }
            }
            catch (WebException webException)
            {
                m_Logger.Error("Product uploading failed", webException);

                if (webException.Status != WebExceptionStatus.RequestCanceled)
                {
                    string message = null;
                    HttpWebResponse errorResponse = webException.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        message = string.Format("Failed to upload products to server (Error {0}).", errorResponse.StatusCode);
                    }
                    else
                    {
                        message = "Failed to upload products to server.";
                    }
                    emitWarning(message, "ZenvoRio: Warning");
                }

                m_ProductsUploadingFailed = true;
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("Product uploading failed", ex);
                emitWarning("Failed to upload products to server.", "ZenvoRio: Warning");
                m_ProductsUploadingFailed = true;
            }

            // On failure the cursor is advanced and the method entered again; because the flag is
            // still set, that call skips the search and goes to the final stage, which clears the
            // flag. A product failure therefore ends the product stage but does not stop the
            // chain.
            if (m_ProductsUploadingFailed)
            {
                ++m_CurrentUploadingProductIdx;
                sendVerifiedProduct();
            }
        }

        /// <summary>
        /// Writes the update body for an existing shipment product and then waits for the response.
        /// On error it flags a failure and re-enters sendVerifiedProduct itself; on success
        /// getSendProductResponseCallback continues the chain.
        /// </summary>
        private void getUploadExistingProductRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                // End the operation
                using (Stream requestStream = request.EndGetRequestStream(asynchronousResult))
                {
                    // Closing the JsonTextWriter also closes the StreamWriter beneath it, which
                    // flushes the body into the request stream before the using block disposes
                    // that stream.
                    JsonWriter jsonWriter = new JsonTextWriter(new StreamWriter(requestStream));
                    jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("id");
                    jsonWriter.WriteValue(m_ProductToUpload.InShipmentId);
                    jsonWriter.WritePropertyName("quantity_ordered");
                    jsonWriter.WriteValue(m_ProductToUpload.Qty);
                    jsonWriter.WriteEndObject();
                    jsonWriter.Close();
                }

                // Rebuilds the same JSON in memory only for the log, so any change to the body
                // above needs the same change here.
                StringBuilder sb = new StringBuilder();
                JsonWriter jsonWriter2 = new JsonTextWriter(new StringWriter(sb));
                jsonWriter2.Formatting = Newtonsoft.Json.Formatting.Indented;
                jsonWriter2.WriteStartObject();
                jsonWriter2.WritePropertyName("id");
                jsonWriter2.WriteValue(m_ProductToUpload.InShipmentId);
                jsonWriter2.WritePropertyName("quantity_ordered");
                jsonWriter2.WriteValue(m_ProductToUpload.Qty);
                jsonWriter2.WriteEndObject();
                jsonWriter2.Close();

                m_Logger.Info("Content: " + sb.ToString());

                // Start the asynchronous operation to get the response
                request.BeginGetResponse(new AsyncCallback(getSendProductResponseCallback), request);
            }
            catch (WebException webException)
            {
                m_Logger.Error("Product uploading failed", webException);

                if (webException.Status != WebExceptionStatus.RequestCanceled)
                {
                    string message = null;
                    HttpWebResponse errorResponse = webException.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        message = string.Format("Failed to upload products to server (Error {0}).", errorResponse.StatusCode);
                    }
                    else
                    {
                        message = "Failed to upload products to server.";
                    }
                    emitWarning(message, "ZenvoRio: Warning");
                }

                m_ProductsUploadingFailed = true;
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("Product uploading failed", ex);
                emitWarning("Failed to upload products to server.", "ZenvoRio: Warning");
                m_ProductsUploadingFailed = true;
            }

            if (m_ProductsUploadingFailed)
            {
                ++m_CurrentUploadingProductIdx;
                sendVerifiedProduct();
            }
        }

        /// <summary>
        /// Writes the body that creates a shipment product row. shipment_id is parsed from
        /// m_ShipmentId, so a null or non-numeric id throws and is handled as a general failure.
        /// archived is always false.
        /// </summary>
        private void getUploadProductRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                using (Stream requestStream = request.EndGetRequestStream(asynchronousResult))
                {
                    JsonWriter jsonWriter = new JsonTextWriter(new StreamWriter(requestStream));
                    jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("product_id");
                    jsonWriter.WriteValue(m_ProductToUpload.Id);
                    jsonWriter.WritePropertyName("shipment_id");
                    jsonWriter.WriteValue(int.Parse(m_ShipmentId));
                    jsonWriter.WritePropertyName("quantity_ordered");
                    jsonWriter.WriteValue(m_ProductToUpload.Qty);
                    jsonWriter.WritePropertyName("archived");
                    jsonWriter.WriteValue(false);
                    jsonWriter.WriteEndObject();
                    jsonWriter.Close();
                }

                // Log-only copy of the body above; keep the two in step.
                StringBuilder sb = new StringBuilder();
                JsonWriter jsonWriter2 = new JsonTextWriter(new StringWriter(sb));
                jsonWriter2.Formatting = Newtonsoft.Json.Formatting.Indented;
                jsonWriter2.WriteStartObject();
                jsonWriter2.WritePropertyName("product_id");
                jsonWriter2.WriteValue(m_ProductToUpload.Id);
                jsonWriter2.WritePropertyName("shipment_id");
                jsonWriter2.WriteValue(int.Parse(m_ShipmentId));
                jsonWriter2.WritePropertyName("quantity_ordered");
                jsonWriter2.WriteValue(m_ProductToUpload.Qty);
                jsonWriter2.WritePropertyName("archived");
                jsonWriter2.WriteValue(false);
                jsonWriter2.WriteEndObject();
                jsonWriter2.Close();

                m_Logger.Info("Content: " + sb.ToString());

                // Start the asynchronous operation to get the response
                request.BeginGetResponse(new AsyncCallback(getSendProductResponseCallback), request);
            }
            catch (WebException webException)
            {
                m_Logger.Error("Product uploading failed", webException);

                if (webException.Status != WebExceptionStatus.RequestCanceled)
                {
                    string message = null;
                    HttpWebResponse errorResponse = webException.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        message = string.Format("Failed to upload products to server (Error {0}).", errorResponse.StatusCode);
                    }
                    else
                    {
                        message = "Failed to upload products to server.";
                    }
                    emitWarning(message, "ZenvoRio: Warning");
                }

                m_ProductsUploadingFailed = true;
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("Product uploading failed", ex);
                emitWarning("Failed to upload products to server.", "ZenvoRio: Warning");
                m_ProductsUploadingFailed = true;
            }

            if (m_ProductsUploadingFailed)
            {
                ++m_CurrentUploadingProductIdx;
                sendVerifiedProduct();
            }
        }

        /// <summary>
        /// Handles the response to a product request and always ends by re-entering
        /// sendVerifiedProduct. Success marks that at least one product was sent. A 400 response is
        /// neither warned about nor flagged, so the next product is tried. A cancelled request
        /// shows no message but is flagged, which sends the chain to the final stage.
        /// </summary>
        private void getSendProductResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult))
                {
                    using (StreamReader streamReader3 = new StreamReader(response.GetResponseStream()))
                    {
                        // The body is read only to drain the response; its content is not used.
                        string result = streamReader3.ReadToEnd();

                        m_HaveVerifiedProductsSent = true;
                    }
                }
            }
            catch (WebException webException)
            {
                m_Logger.Error("Product uploading failed", webException);
                bool ignore = false;
                if (webException.Status != WebExceptionStatus.RequestCanceled)
                {
                    string message = null;
                    HttpWebResponse errorResponse = webException.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        using (StreamReader streamReader3 = new StreamReader(errorResponse.GetResponseStream()))
                        {
                            string serverStringError = streamReader3.ReadToEnd();
                            m_Logger.Info("Server error:" + serverStringError);
                        }

                        if (errorResponse.StatusCode != HttpStatusCode.BadRequest)  // if we try to upload an existing product
                        {
                            message = string.Format("Failed to upload products to server (Error {0}).", errorResponse.StatusCode);
                        }
                        else
                        {
                            // Leaving the failure flag clear lets the search continue after this
                            // product's index.
                            ignore = true;
                        }
                    }
                    else
                    {
                        message = "Failed to upload products to server.";
                    }

                    if (message != null)
                    {
                        emitWarning(message, "ZenvoRio: Warning");
                    }
                }

                if ( ! ignore )
                {
                    m_ProductsUploadingFailed = true;
                }
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("Product uploading failed", ex);
                emitWarning("Failed to upload products to server.", "ZenvoRio: Warning");
                m_ProductsUploadingFailed = true;
                // The cursor is advanced here, but because the flag is set, the next call skips
                // the search regardless.
                ++m_CurrentUploadingProductIdx;
            }

            // The single exit of this callback: it moves on to the next eligible product or to the
            // final stage.
            sendVerifiedProduct();
        }
    }
}
