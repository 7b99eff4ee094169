/*
 * Takes file paths from a drop, the clipboard or an open-file dialog, and routes each one by type.
 * A file whose lower-cased extension is in the context's raster list goes through processRaster,
 * which writes one PNG per page and a texts.xml page description into a fresh GUID-named temp
 * folder, then runs PrintProcessor.exe with that GUID and waits for it to exit. A file whose first
 * 100 characters contain a PDF header is queued on the shared PdfUploadProcessor instead. Screen
 * captures also go through processRaster. When removal is requested, raster files are deleted
 * right after a successful run, while PDF paths are remembered and deleted later from the upload
 * processor's progress event.
 */
using System;

using System.Xml;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using Commons;
using System.Windows.Forms;
using System.Drawing;

using log4net;


namespace FenraNex
{
	public class DroppedFilesProcessor
	{
		private string[] m_RasterExts;
		private PdfUploadProcessor m_PdfUploadProcessor;
		/// <summary>
		/// PDF paths waiting for deletion. processPdfFile adds to this list and
		/// onPdfUploadProcessorProgress removes from it, so a match relies on e.TaskId equalling
		/// the path passed to EnqueueTask.
		/// </summary>
		private List<string> m_FilesToRemove = new List<string>();

		private ILog m_Logger = LogManager.GetLogger( typeof(DroppedFilesProcessor) );

		public DroppedFilesProcessor( TAppContext context )
		{
			Context = context;
			m_PdfUploadProcessor = new PdfUploadProcessor( context );
			m_PdfUploadProcessor.Progress += new EventHandler<TaskProcessor.TaskProgressEventArgs>(onPdfUploadProcessorProgress);
			// May be null; Process and SelectAndProcessFiles both check for that. Entries are
			// compared with Path.GetExtension output, so they need the leading dot and must be
			// lower case.
			m_RasterExts = context.GetSupportedRasterImageExtensions();
		}

		public TAppContext Context { get; private set; }

		public PdfUploadProcessor PdfUploadProcessor
		{
			get { return m_PdfUploadProcessor; }
		}

		public void StartUp()
		{
			m_PdfUploadProcessor.StartUp();
		}

		public void ShutDown()
		{
			m_PdfUploadProcessor.ShutDown();
		}

		public void Process( string[] fileNames, bool removeAfterProcessing = false )
		{
			foreach (string fileName in fileNames)
			{
				// "Scan.PNG" gives ".png". A file that matches neither branch below is skipped
				// without logging.
				string ext = Path.GetExtension( fileName ).ToLower();
				if (m_RasterExts != null && m_RasterExts.Contains( ext ))
				{
					processRasterFile( fileName, removeAfterProcessing );
				}
				else if (checkIfPdfFile( fileName ))
				{
					processPdfFile( fileName, removeAfterProcessing );
				}
			}
		}

		public bool ThereAreCopiedFilesForProcessing()
		{
			return Clipboard.ContainsFileDropList() && Clipboard.GetFileDropList().Count > 0;
		}

		public void ProcessClipboard()
		{
			// The paths are copied into an array and passed without the removal flag, so files
			// copied to the clipboard are never deleted.
			string[] list = new string[ Clipboard.GetFileDropList().Count ];
			Clipboard.GetFileDropList().CopyTo(list, 0);
			Process(list);
			try{
				// Any failure to clear the clipboard is swallowed; the files have already been
				// processed.
				Clipboard.Clear();
			} catch{}
		}

		public void ProcessScreenShot( Rectangle selection )
		{
			try
			{
				// A selection with zero width or height makes the Bitmap constructor throw, which
				// the outer catch logs.
				using (Bitmap raster = new Bitmap( selection.Width, selection.Height ))
				{
					using (Graphics gr = Graphics.FromImage( raster ))
					{
						gr.CopyFromScreen( selection.X, selection.Y, 0, 0, raster.Size, CopyPixelOperation.SourceCopy );
					}

					try 
					{
						// Overwrites a single screenshot.png in the log folder. Errors here are
						// ignored so the capture is still processed.
						using (FileStream shotStream = File.Create( Context.GetLogFolder() + "\\screenshot.png" ))
							raster.Save( shotStream, System.Drawing.Imaging.ImageFormat.Png );
					}catch(Exception)
					{
						// Ignore Exception
					}
                    // This call runs inside the using, so the bitmap is still undisposed when it
                    // is used.
                    processRaster( raster );
				}
			}
			catch( Exception ex )
			{
				m_Logger.Error( "ProcessScreenShot() failed.", ex );
			}
		}

		public void SelectAndProcessFiles()
		{
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				// All extensions join one filter entry, such as "Supported
				// Files|*.pdf;*.png;*.jpg".
				ofd.Filter = "Supported Files|*.pdf";
				if (m_RasterExts != null)
				{
					foreach (string ext in m_RasterExts)
						ofd.Filter += ";*" + ext;
				}
				ofd.Title = "Select File(s) to Upload";
				ofd.AutoUpgradeEnabled = false;
				ofd.Multiselect = true;
				if (ofd.ShowDialog() == DialogResult.OK)
				{
					Process(ofd.FileNames);
				}
			}
		}

		/// <summary>
		/// Logs and rethrows, so each caller decides whether one failure stops its work.
		/// </summary>
		private void processRaster( Image raster )
		{
			try 
			{
                XmlDocument inDoc = new XmlDocument();
				XmlElement rootElem = (XmlElement)inDoc.AppendChild( inDoc.CreateElement("Document") );

				Guid tempId = Guid.NewGuid();
				// PrintProcessor.exe receives only this GUID as its argument, not the folder path.
				string tempFolder = Context.GetTempFolder() + "\\" + tempId;
				Directory.CreateDirectory( tempFolder );

                string tempFile = tempFolder + "\\page{0}.png";
                

				int frames;
				try
				{
					// A multi-page image such as a TIFF reports several pages. Formats without a
					// page dimension throw, and are then treated as one page.
					frames = raster.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
				}catch(System.Runtime.InteropServices.ExternalException)
				{
					// Image format cannot respond to page count, assume 1 page
					frames = 1;
				}
				for (int i = 0; i < frames; ++ i)
				{
					// Save page
                    
					if (frames > 1)
						raster.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, i);
                    
                    XmlElement pageElem = (XmlElement)rootElem.AppendChild( inDoc.CreateElement("Page") );
					// Write bounds info
					pageElem.SetAttribute( "width", raster.Width.ToString() );
					pageElem.SetAttribute( "height", raster.Height.ToString() );
					// DPI is rounded to the nearest integer: 299.7 + 0.5 = 300.2, which truncates
					// to 300.
					pageElem.SetAttribute( "xdpi", ((int)(raster.HorizontalResolution + 0.5)).ToString() );
					pageElem.SetAttribute( "ydpi", ((int)(raster.VerticalResolution + 0.5)).ToString() );

                    	// Pages are written as page0.png, page1.png and so on, through the "{0}"
                    	// slot in tempFile.
                    	using (FileStream pageStream = File.Create( string.Format(tempFile, i) ))
                    		raster.Save( pageStream, System.Drawing.Imaging.ImageFormat.Png );
				}

				inDoc.Save( tempFolder + "\\texts.xml" );

                using (Process printProcess = new Process())
                {
                    printProcess.StartInfo.FileName = Context.GetAppFolder() + "\\PrintProcessor.exe";
                    printProcess.StartInfo.UseShellExecute = false;
                    printProcess.StartInfo.Arguments = tempId.ToString();
                    printProcess.Start();
                    // The caller's thread blocks until the external process exits. Its exit code
                    // is not checked.
                    printProcess.WaitForExit();
                }
            }
            catch( Exception ex )
			{
				m_Logger.Error( "processRaster failed.", ex );

                throw;
			}

		}

		private void processRasterFile( string fileName, bool removeAfterProcessing )
		{
			try
			{
				// Disposing the image releases the file lock that Image.FromFile holds, which the
				// File.Delete below needs.
				using( Image raster = Image.FromFile( fileName ) )
				{
					processRaster( raster );
				}

				// Runs only if processRaster did not throw, so a failed file is kept.
				if (removeAfterProcessing)
					File.Delete( fileName );
			}
			catch( Exception ex )
			{
				m_Logger.Error( "processRasterFile(" + fileName + ") failed.", ex );
			}
		}

		private void processPdfFile( string fileName, bool removeAfterProcessing )
		{
			// A PDF is uploaded asynchronously, so it cannot be deleted here.
			if( removeAfterProcessing )
			{
				m_FilesToRemove.Add( fileName );
			}

			m_PdfUploadProcessor.EnqueueTask( fileName );
		}

		private void onPdfUploadProcessorProgress(object sender, TaskProcessor.TaskProgressEventArgs e)
		{
			// Events for tasks still in progress are ignored. Once a tracked task finishes, the
			// file is deleted only if the task completed; otherwise the path is simply dropped
			// from the list and the file is kept.
			if((!e.InProcess()) && m_FilesToRemove.Contains( e.TaskId ) )
			{
				if( e.Completed() )
				{
					try
					{
						File.Delete( e.TaskId );
					}
					catch( Exception ex )
					{
						m_Logger.Error( "Can't delete file " + e.TaskId, ex );
					}
				}
				m_FilesToRemove.Remove( e.TaskId );
			}
		}

		private bool checkIfPdfFile( string fileName )
		{
			try
			{
				// Only the first 100 characters are read. Fewer than 7 characters read, a missing
				// header, or any read error all give false.
				using (StreamReader sr = new StreamReader( fileName ))
				{
					char[] buf = new char[100];
					if (sr.Read( buf, 0, 100 ) >= 7)
					{
						string header = new String(buf);
						if (header.IndexOf( "%PDF-1." ) >= 0)
							return true;
					}
				}
			}
			catch( Exception ex )
			{
				m_Logger.Error( "checkIfPdfFile(" + fileName + ") failed.", ex );
			}
			return false;
		}

	}

}
