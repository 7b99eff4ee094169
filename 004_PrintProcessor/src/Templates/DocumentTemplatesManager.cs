/*
 * Loads and holds print templates. LoadLocalTemplates reads two document label layouts and a list
 * of QR-code document templates from fixed file names in the templates folder, and leaves each one
 * null when its file is missing. LoadServerTemplates starts an asynchronous GET. Its callback runs
 * on a thread-pool thread: it checks the result, replaces the cache file when the server reports
 * changes, rebuilds the printer label lists from that file when needed, and then raises
 * TemplatesLoadingCompleted or TemplatesLoadingFailed. The getters return the current fields
 * directly, and any of them can be null before loading.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using log4net;
using System.IO;

namespace PrintProcessor.Templates
{
	public class DocumentTemplatesManager
	{
		public class TemplatesLoadingCompletedEventArgs : EventArgs
		{
			public bool IsUpToDate {get; set;}
		}
		public class TemplatesLoadingFailedEventArgs : EventArgs
		{
			public string ErrorMessage { get; set; }
		}

		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check.
		/// </summary>
		public event EventHandler<TemplatesLoadingCompletedEventArgs> TemplatesLoadingCompleted = (a, b) => { };
		public event EventHandler<TemplatesLoadingFailedEventArgs> TemplatesLoadingFailed = (a, b) => { };
		private DocumentLabelTemplate m_FirstDocumentLabelTemplate;
		private DocumentLabelTemplate m_SecondDocumentLabelTemplate;
		/// <summary>
		/// Stays null, rather than becoming an empty list, when the QR file is missing or contains
		/// no template elements.
		/// </summary>
		private List<QRCodeDocumentTemplate> m_DocumentQRCodeTemplates;
		private List<PrinterLabelTemplate> m_PrinterLabelTemplates;
		private List<PrinterSharedLabelTemplate> m_PrinterSharedLabelTemplates;
		private Commons.TAppContext m_Context;

		ILog m_Logger = LogManager.GetLogger(typeof(DocumentTemplatesManager));

		public DocumentTemplatesManager(Commons.TAppContext context)
		{
			m_Context = context;
		}


		public DocumentLabelTemplate GetFirstDocumentLabelTemplate()
		{
			return m_FirstDocumentLabelTemplate;
		}

		public DocumentLabelTemplate GetSecondDocumentLabelTemplate()
		{
			return m_SecondDocumentLabelTemplate;
		}

		public List<PrinterLabelTemplate> GetPrinterLabelTemplates()
		{
			return m_PrinterLabelTemplates;
		}

		public List<PrinterSharedLabelTemplate> GetPrinterSharedLabelTemplates()
		{
			return m_PrinterSharedLabelTemplates;
		}

		public List<QRCodeDocumentTemplate> GetQRCodeDocumentTemplates()
		{
			return m_DocumentQRCodeTemplates;
		}

		public void LoadLocalTemplates()
		{
			try
			{
				// Clearing the fields first means that a missing file, or an exception partway
				// through, leaves the later templates null instead of keeping earlier copies.
				m_FirstDocumentLabelTemplate = null;
				m_SecondDocumentLabelTemplate = null;
				m_DocumentQRCodeTemplates = null;

				// One XmlDocument is reused for all three files, and each Load replaces its
				// previous content.
				XmlDocument doc = new XmlDocument();
				// The folder path is joined by plain string concatenation, so it must already end
				// with a directory separator.
				if (File.Exists(m_Context.GetBarcodeTemplatesFolder() + "firstDocumentBarcodeTemplate.xml"))
				{
					doc.Load(m_Context.GetBarcodeTemplatesFolder() + "firstDocumentBarcodeTemplate.xml");
					m_FirstDocumentLabelTemplate = new DocumentLabelTemplate();
					m_FirstDocumentLabelTemplate.Deserialize(doc.DocumentElement);
				}

				if (File.Exists(m_Context.GetBarcodeTemplatesFolder() + "secondDocumentBarcodeTemplate.xml"))
				{
					doc.Load(m_Context.GetBarcodeTemplatesFolder() + "secondDocumentBarcodeTemplate.xml");
					m_SecondDocumentLabelTemplate = new DocumentLabelTemplate();
					m_SecondDocumentLabelTemplate.Deserialize(doc.DocumentElement);
				}

				if (File.Exists(m_Context.GetBarcodeTemplatesFolder() + "qrcodeTemplates.xml"))
				{
					doc.Load(m_Context.GetBarcodeTemplatesFolder() + "qrcodeTemplates.xml");

					// GetElementsByTagName matches template elements at any depth under the root.
					XmlNodeList	templates = doc.DocumentElement.GetElementsByTagName("template");

					if (templates.Count > 0)
					{
						m_DocumentQRCodeTemplates = new List<QRCodeDocumentTemplate>();

						foreach (XmlNode templateNode in templates)
						{
							QRCodeDocumentTemplate template = new QRCodeDocumentTemplate(m_Context);
							template.Deserialize((XmlElement)templateNode);

							m_DocumentQRCodeTemplates.Add(template);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Local loading failures are only logged; no event is raised for them.
				m_Logger.Error("LoadServerTemplates() failed.", ex);
			}
		}

		public void LoadServerTemplates()
		{
			try
			{
				string url = m_Context.GetPrinterApiUrl() + "barCodeTemplates?latestUpdateDate=";
				// The stored latest-update date is appended only when templates are already in
				// memory or a cache file exists; otherwise the parameter is sent empty.
				if (m_PrinterLabelTemplates != null || m_PrinterSharedLabelTemplates != null || File.Exists(m_Context.GetBarcodeTemplatesFolder() + "cachedBarcodeTemplates.xml"))
					url += m_Context.GetBarCodeTemplatesLatestUpdate();

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				request.UserAgent = "Darwin";
				// This call returns at once, and the response is handled in
				// getBarCodeTemplatesResponseCallback, which receives the request as its state
				// object.
				request.BeginGetResponse(new AsyncCallback(getBarCodeTemplatesResponseCallback), request);
			}
			catch (Exception ex)
			{
				m_Logger.Error("LoadServerTemplates() failed.", ex);
				// A failure while starting the request raises TemplatesLoadingFailed at once, on
				// the caller's thread.
				TemplatesLoadingFailed(this, new TemplatesLoadingFailedEventArgs() { ErrorMessage = ex.Message });
			}
		}

		private void getBarCodeTemplatesResponseCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				m_Logger.Info("GetBarCodeTemplatesResponseCallback()");

				if (!asynchronousResult.IsCompleted)
				{
					throw new Exception("Templates loading failed.");
				}

				HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
				XmlDocument doc = new XmlDocument();
				using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
					doc.Load(response.GetResponseStream());
				// resultCode falls back to 1, so a response without it is treated as a failure.
				int resultCode = Commons.XmlUtils.GetElementValue<int>(doc.DocumentElement, "resultCode", 1);

				if (resultCode != 0)
				{
					throw new Exception("Templates loading failed: Server Error.");
				}

				bool isUpToDate = Commons.XmlUtils.GetElementValue<int>(doc.DocumentElement, "isUpToDate", 0) != 0;
				m_Logger.Info("GetBarCodeTemplatesResponseCallback() isUpToDate=" + isUpToDate.ToString());
				// A changed response replaces the cache file and the stored update date, and it
				// clears the in-memory lists so they are rebuilt below.
				if (!isUpToDate)
				{
					File.Delete(m_Context.GetBarcodeTemplatesFolder() + "cachedBarcodeTemplates.xml");
					doc.Save(m_Context.GetBarcodeTemplatesFolder() + "cachedBarcodeTemplates.xml");

					m_Context.SetBarCodeTemplatesLatestUpdate(Commons.XmlUtils.GetElementValue(doc.DocumentElement, "latestUpdateDate", ""));

					m_PrinterLabelTemplates = null;
					m_PrinterSharedLabelTemplates = null;
				}

				// The lists are rebuilt from the cache file when new data arrived or when nothing
				// was loaded yet, for example on a first run with an up-to-date cache. In that
				// case isUpToDate is reported as false, because the lists are new objects.
				if (m_PrinterLabelTemplates == null && m_PrinterSharedLabelTemplates == null)
				{
					isUpToDate = false;

					m_PrinterLabelTemplates = new List<PrinterLabelTemplate>();
					m_PrinterSharedLabelTemplates = new List<PrinterSharedLabelTemplate>();

					// The parsed response is not used directly here; the templates are always read
					// back from the cache file.
					doc.Load(m_Context.GetBarcodeTemplatesFolder() + "cachedBarcodeTemplates.xml");
					XmlNodeList nodes = doc.DocumentElement.GetElementsByTagName("template");

					foreach (XmlElement elem in nodes)
					{
						// A type of "sharedLabel", in any letter case, goes to the shared list;
						// any other or missing type becomes a PrinterLabelTemplate.
						if (Commons.XmlUtils.GetElementValue(elem, "type", "").Equals("sharedLabel", StringComparison.InvariantCultureIgnoreCase))
						{
							PrinterSharedLabelTemplate template = new PrinterSharedLabelTemplate(m_Context);
							template.Deserialize(elem);
							m_PrinterSharedLabelTemplates.Add(template);
						}
						else
						{
							PrinterLabelTemplate template = new PrinterLabelTemplate(m_Context);
							template.Deserialize(elem);
							m_PrinterLabelTemplates.Add(template);
						}
					}
					m_Logger.Info("GetBarCodeTemplatesResponseCallback(): loaded " + m_PrinterLabelTemplates.Count + " barcode templates, " + m_PrinterSharedLabelTemplates.Count + " label templates");
				}
				// This event is raised on the callback's thread, not on the thread that called
				// LoadServerTemplates.
				TemplatesLoadingCompleted(this, new TemplatesLoadingCompletedEventArgs() { IsUpToDate = isUpToDate });
			}
			catch (Exception ex)
			{
				m_Logger.Error("getBarCodeTemplatesResponseCallback() failed.", ex);
				// Any failure in the callback is reported through TemplatesLoadingFailed with the
				// exception message, including a network error from EndGetResponse, a nonzero
				// resultCode, or a missing cache file.
				TemplatesLoadingFailed(this, new TemplatesLoadingFailedEventArgs() { ErrorMessage = ex.Message });
			}
		}
	}
}
