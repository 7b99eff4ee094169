/*
 * Turns a queued file path into a folder under the temp folder that holds page images plus a
 * texts.xml page description, then launches PrintProcessor.exe with that folder's name. A task
 * ending in .pdf is uploaded as a multipart POST to the PDF API, whose XML reply gives a task id,
 * base URL and page count. The worker then downloads texts.xml and pageN.png from that URL and
 * copies the source PDF in as output.pdf. Any other file is rasterized locally with System.Drawing
 * into the same layout, under a fresh GUID. Each finished task is recorded with its state in
 * ProcessedTasks.
 */
using Commons;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FenraNex
{
    public class PdfUploadProcessor : WebTaskProcessor, IPdfUploader, IRemoteService
    {
        /// <summary>
        /// Appended to by each worker's postProcessTask, read through ProcessedTasks, and replaced
        /// rather than cleared by ClearProcessedTasksList.
        /// </summary>
        List<ProcessedTask> m_ProcessedTask = new List<ProcessedTask>();

        public PdfUploadProcessor(TAppContext context)
            : base(context)
        {
            m_Logger = log4net.LogManager.GetLogger(typeof(PdfUploadProcessor));
        }

        public void Ping()
        {

        }

        /// <summary>
        /// Delegates unchanged to the base queue.
        /// </summary>
        public override bool EnqueueTask(string taskId)
        {
            return base.EnqueueTask(taskId);
        }
       

        public class ProcessedTask
        {
            public string TaskId;
            public TaskState State;
            /// <summary>
            /// Stamped when the record is constructed, which happens in postProcessTask, not when
            /// the task was queued.
            /// </summary>
            public DateTime Date = DateTime.Now;
        }

        public List<ProcessedTask> ProcessedTasks
        {
            get { return m_ProcessedTask; }
        }

        public void ClearProcessedTasksList()
        {
            // A new list is assigned, so a reference obtained earlier from ProcessedTasks keeps
            // the old entries and no longer receives new ones.
            m_ProcessedTask = new List<ProcessedTask>();
        }

        protected override Worker createWorker(bool isBackground)
        {
            // Each worker the base class creates is an UploadWorker tied to this processor.
            // postProcessTask casts Processor back to this type to reach addProcessedTask.
            return new UploadWorker(this, isBackground);
        }

        private void addProcessedTask(ProcessedTask processedTask)
        {
            m_ProcessedTask.Add(processedTask);
        }

        class UploadWorker : WebWorker
        {
            /// <summary>
            /// Allocated lazily at 4096 bytes and reused by both the upload loop and the download
            /// loop of this worker.
            /// </summary>
            private byte[] m_DataBuffer;

            public UploadWorker(TaskProcessor processor, bool isBackground)
            : base(processor, isBackground)
            {
                m_Logger = log4net.LogManager.GetLogger(typeof(UploadWorker));
            }


            protected override void processTask()
            {
                try
                {
                    // An empty or whitespace auth token fails the task as LoggedOut before any
                    // file or network work starts.
                    if (string.IsNullOrWhiteSpace(Context.GetAuthToken()))
                    {
                        throw new TaskException(TaskState.LoggedOut);
                    }

                    String resultID = null;
                    // The extension check ignores case, so file.PDF takes the upload path. Every
                    // other file is handed to the image decoder.
                    if (m_TaskId.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        resultID = processPdf();
                    }
                    else
                    {
                        resultID =  processRaster();
                    }

                    // Only processPdf returns null, and only after cancellation; in that case the
                    // print step is skipped.
                    if (resultID == null)
                    {
                        m_Logger.Info("Cancelled");
                        return;
                    }


                    // PrintProcessor.exe is looked up in the app folder and gets the result folder
                    // name as its single quoted argument. The worker does not wait for it.
                    // Disposing the Process object only releases its handle; the started program
                    // keeps running.
                    using (var p = new Process())
                    {
                        p.StartInfo.FileName = Context.GetAppFolder() + "\\PrintProcessor.exe";
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.Arguments = "\"" + resultID + "\"";
                        p.Start();
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("processTask() failed.", ex);
                    // The exception is rethrown after logging, so the failure still reaches
                    // whoever called processTask.
                    throw;
                }
            }

            // Обработка растразирования страниц
            private string processRaster()
            {
                // Builds the same layout that the PDF path downloads: one Page element per frame
                // with pixel size and rounded DPI, a page{n}.png per frame, and texts.xml.
                // Everything goes into a new GUID folder whose name is returned. No output.pdf is
                // written on this path.
                XmlDocument pdfInfo = new XmlDocument();
                XmlElement rootElem = (XmlElement)pdfInfo.AppendChild(pdfInfo.CreateElement("Document"));
                Guid uploadTaskID = Guid.NewGuid();

                string tempFolderName = Context.GetTempFolder() + "\\" + uploadTaskID + "\\";
                Directory.CreateDirectory(tempFolderName);

                string pageName = tempFolderName + "page{0}.png";
                m_Logger.Info("Process file: " + m_TaskId);

                using (System.Drawing.Image imgSource = System.Drawing.Image.FromFile(m_TaskId))
                {
                    int frameCount;
                    try
                    {
                        frameCount = imgSource.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
                    }
                    catch (ExternalException) // not multi-page image
                    {
                        frameCount = 1;
                    }
                    for (int frame = 0; frame < frameCount; frame++)
                    {
                        if (frameCount > 1)
                        {
                            // Frames are switched only for multi-frame images; for a single image,
                            // frame 0 is already the active frame.
                            imgSource.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, frame);
                        }
                        XmlElement pageElem = (XmlElement)rootElem.AppendChild(pdfInfo.CreateElement("Page"));
                        pageElem.SetAttribute("width", imgSource.Width.ToString());
                        pageElem.SetAttribute("height", imgSource.Height.ToString());
                        // Rounds to the nearest whole number by adding 0.5 before truncating:
                        // 299.7 dpi becomes 300, and 96.2 becomes 96.
                        pageElem.SetAttribute("xdpi", ((int)(imgSource.HorizontalResolution + 0.5f)).ToString());
                        pageElem.SetAttribute("ydpi", ((int)(imgSource.VerticalResolution + 0.5f)).ToString());
                        // The frame index names each file, so a three-page TIFF yields page0.png,
                        // page1.png and page2.png.
                        using (FileStream pageStream = File.Create(string.Format(pageName, frame)))
                            imgSource.Save(pageStream, ImageFormat.Png);
                    }
                }

                pdfInfo.Save(tempFolderName + "texts.xml");

                return uploadTaskID.ToString();
            }


            private string processPdf()
            {
                m_Logger.Info("Begin pdf processing");
                // uploadPdf handles the upload, the wait for the server's reply and its
                // validation. An invalid reply surfaces there as an exception.
                UploadedPdfInfo uploadedPdfInfo = wrapApiCall(() => uploadPdf(m_TaskId));

                // Cancellation is checked after each stage so that a cancelled task returns null
                // and no print step runs. Files already downloaded stay in the temp folder.
                if(m_Cancelled)
                {
                    m_Logger.Info("Cancelled 1");
                    return null;
                }

                m_Logger.Info("Pdf uploaded and processed");

                // The folder is named after the server's taskID. uploadPdf has already passed that
                // id through isPlainFolderName, so it resolves to a single child of the temp
                // folder.
                string tempFolderName = Context.GetTempFolder() + "\\" + uploadedPdfInfo.TaskId + "\\";
                Directory.CreateDirectory(tempFolderName);
                float currentProgress = 0;
                // The 0–100 range is split into PagesCount + 1 equal slices: one for texts.xml and
                // one per page. With 4 pages each slice is 20, so texts.xml reports 0–20 and page0
                // reports 20–40. PagesCount is at least 1 here, so the divisor is never zero.
                float progressStep = (100 - currentProgress) / (uploadedPdfInfo.PagesCount + 1);
                m_Logger.Info("Try to download file " + uploadedPdfInfo.BaseUrl + "texts.xml");
                wrapApiCall(() => downloadFile(uploadedPdfInfo.BaseUrl + "texts.xml", tempFolderName + "texts.xml", currentProgress, progressStep));
                currentProgress += progressStep;
                if (m_Cancelled)
                {
                    m_Logger.Info("Cancelled 2");
                    return null;
                }
                m_Logger.Info("Xml downloaded");

                // The loop stops early on cancellation, and the check below turns that into a null
                // result.
                for (int i = 0; i < uploadedPdfInfo.PagesCount && !m_Cancelled; i++)
                {
                    string pageName = "page" + i + ".png";
                    // pageName is declared inside the loop body, so each lambda captures its own
                    // page's name.
                    wrapApiCall(() => downloadFile(uploadedPdfInfo.BaseUrl + pageName, tempFolderName + pageName, currentProgress, progressStep));
                    currentProgress += progressStep;
                }
                
                m_Logger.Info("Previews downloaded");

                if (m_Cancelled)
                {
                    return null;
                }
                // Overwrite is allowed, so copying into an existing folder for the same taskID
                // does not fail.
                File.Copy(m_TaskId, tempFolderName + "output.pdf", true);

                return uploadedPdfInfo.TaskId;
            }
	

            protected override void postProcessTask()
            {
                // Records the task's source path together with the worker's State at this moment
                // in the owning processor's list.
                m_Logger.Info("Add processed task");
                ((PdfUploadProcessor)Processor).addProcessedTask(new ProcessedTask() { TaskId = m_TaskId, State = State});
            }

            /// <summary>
            /// Filled from the upload reply: taskID, baseURL and pageNumber.
            /// </summary>
            class UploadedPdfInfo
            {
                public string TaskId;
                public string BaseUrl;
                public int PagesCount;
            }


            private UploadedPdfInfo uploadPdf(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    throw new Exception("Missing file: " + filePath);
                }
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    // A fresh GUID is the multipart boundary. It appears in the Content-Type
                    // header and brackets the single pdfFile part.
                    Guid bCode = Guid.NewGuid();

                    StringBuilder hbuf = new StringBuilder();
                    hbuf.AppendLine("--" + bCode);
                    hbuf.AppendFormat("Content-Disposition: form-data; name=\"pdfFile\"; filename=\"{0}\";",
                        Path.GetFileName(filePath));
                    hbuf.AppendLine();
                    hbuf.AppendLine("Content-Type: application/octet-stream");
                    hbuf.AppendLine();
                    hbuf.AppendLine();
                    // The header ends with a blank line before the file bytes. The footer starts
                    // with a line break and closes the boundary with a trailing "--".
                    byte[] headerBytes = Encoding.UTF8.GetBytes(hbuf.ToString());

                    hbuf.Clear();

                    hbuf.AppendLine();
                    hbuf.AppendLine("--" + bCode + "--");
                    byte[] footerBytes = Encoding.UTF8.GetBytes(hbuf.ToString());
                    

                    // The total length is known up front from the header, file and footer sizes.
                    // It must be, because write buffering is turned off below and the body is
                    // streamed straight out.
                    long fullStreamLength = headerBytes.Length + fileStream.Length + footerBytes.Length;

                    m_Request = (HttpWebRequest)WebRequest.Create(Context.GetPdfUploadApiUrl());
                    m_Request.Method = "POST";
                    m_Request.ContentType = "multipart/form-data; boundary=" + bCode;
                    // With Expect100Continue off, the body is sent without first waiting for a
                    // 100-continue reply.
                    m_Request.ServicePoint.Expect100Continue = false;
                    m_Request.AllowWriteStreamBuffering = false;
                    m_Request.ContentLength = fullStreamLength;

                    m_Logger.Info("Begin uploading");

                    // Write request body
                    long uploaded = 0;
                    if (m_DataBuffer == null)
                    {
                        m_DataBuffer = new byte[4096];
                    }
                    using (Stream strm = m_Request.GetRequestStream())
                    {
                        strm.Write(headerBytes, 0, headerBytes.Length);
                        uploaded += headerBytes.Length;

                        int bytesRead;
                        while ((bytesRead = fileStream.Read(m_DataBuffer, 0, m_DataBuffer.Length))
                            > 0)
                        {
                            strm.Write(m_DataBuffer, 0, bytesRead);
                            uploaded += bytesRead;
                            // Example: a 200-byte header, a 10,000-byte file and a 50-byte footer
                            // give 10,250 bytes in total. After the first 4,096-byte chunk,
                            // uploaded is 4,296, so 41.9% rounds to 42. The footer is written
                            // after the last progress report.
                            int progress = (int)(((float)uploaded / fullStreamLength) * 100 + 0.5f);
                            emitProgressEvent(TaskState.Processing, progress, "Uploading");
                        }

                        strm.Write(footerBytes, 0, footerBytes.Length);
                        strm.Flush();
                        strm.Close();
                    }

                    // A progress value of -1 is sent after the body has been written, while the
                    // reply is still pending.
                    emitProgressEvent(TaskState.Processing, -1, "Processing ...");

                    m_Logger.Info("End uploading");


                    XmlDocument responseXml = getResponseXml(m_Request);
                    m_Logger.Info("response got ");

                    const int okResultCode = 0;
                    // A missing resultCode attribute reads as -1, so only an explicit 0 counts as
                    // success.
                    int resultCode = Commons.XmlUtils.GetAttributeValue(responseXml.DocumentElement, "resultCode", -1);
                    if (resultCode != okResultCode)
                    {
                        m_Logger.Error("result not found");

                        throw new Exception("Pdf uploading failed. Result=" + resultCode);
                    }

                    UploadedPdfInfo info = new UploadedPdfInfo()
                    {
                        TaskId = Commons.XmlUtils.GetElementValue(responseXml.DocumentElement, "taskID", "")
                    };
                    if (string.IsNullOrWhiteSpace(info.TaskId))
                    {
                        m_Logger.Info("Pdf uploading failed. Empty taskId.");
                        throw new Exception("Pdf uploading failed. Empty taskId.");
                    }
                    // Rejects ids that would not form a single folder name, such as ".." or an id
                    // containing a slash.
                    if (!isPlainFolderName(info.TaskId))
                    {
                        m_Logger.Info("Pdf uploading failed. Invalid taskId.");
                        throw new Exception("Pdf uploading failed. Invalid taskId.");
                    }
                    info.BaseUrl = Commons.XmlUtils.GetElementValue(responseXml.DocumentElement, "baseURL", "");
                    if (string.IsNullOrWhiteSpace(info.BaseUrl))
                    {
                        m_Logger.Info("Pdf uploading failed. Empty baseUrl.");
                        throw new Exception("Pdf uploading failed. Empty baseUrl.");
                    }
                    // A missing or non-positive pageNumber fails the upload. This also keeps the
                    // progress divisor in processPdf at 2 or more.
                    info.PagesCount = Commons.XmlUtils.GetElementValue(responseXml.DocumentElement, "pageNumber", 0);
                    if (info.PagesCount <= 0)
                    {
                        m_Logger.Info("Pdf uploading failed. Invalid pages number.");
                        throw new Exception("Pdf uploading failed. Invalid pages number.");
                    }
                    m_Logger.Info("Done");
                    return info;
                }
            }

            private static bool isPlainFolderName(string name)
            {
                // Fails on any invalid file-name character, including path separators. It also
                // fails on names made only of dots and spaces, such as ".", ".." or "  ".
                return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                    name.Trim('.', ' ').Length > 0;
            }

            private bool downloadFile(string sourceUrl, string destinationPath, float startProgress, float progressSpan)
            {
                m_Request = (HttpWebRequest)WebRequest.Create(sourceUrl);
                m_Request.Method = "GET";

                using (HttpWebResponse response = getResponse(m_Request))
                {
                    // A null response from getResponse becomes an exception, so the method returns
                    // only after a response body has been written to disk.
                    if (response == null)
                    {
                        throw new Exception("Can't download file "+ sourceUrl);
                    }

                    long responseLength = response.ContentLength;
                    m_Logger.Info(sourceUrl + " length = " + responseLength);

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (FileStream fileStream = File.Create(destinationPath))
                        {
                            if (m_DataBuffer == null)
                            {
                                m_DataBuffer = new byte[4096];
                            }

                            long downloaded = 0;

                            while (true)
                            {
                                int bytesRead = responseStream.Read(m_DataBuffer, 0, m_DataBuffer.Length);
                                if (bytesRead <= 0)
                                {
                                    break;
                                }
                                fileStream.Write(m_DataBuffer, 0, bytesRead);
                                downloaded += bytesRead;
                                // Maps the bytes read onto this file's slice, truncating: with
                                // start 20, span 20 and 512 of 1024 bytes read, progress is 20 +
                                // 0.5*20 = 30.
                                int progress = (int)(startProgress + ((float)downloaded / responseLength) * progressSpan );
                                emitProgressEvent(TaskState.Processing, progress, "Downloading");
                            }
                            fileStream.Flush();
                        }
                        responseStream.Close();
                    }

                    response.Close();
                }

                m_Logger.Info("Downloaded");

                // Always true on return; every failure surfaces as an exception instead.
                return true;
            }
        }
    }
}
