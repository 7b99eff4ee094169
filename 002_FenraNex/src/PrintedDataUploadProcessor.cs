/*
 * Uploads printed-data folders from the data folder to web APIs as queued tasks, where each task
 * id is a subfolder name. StartUp queues every subfolder that already exists, and CancelAllTasks
 * empties the data folder after cancelling. Each UploadWorker needs a logged-in context. It sums
 * the sizes of output.txt and output_pdf.txt and POSTs whichever files exist to their separate
 * URLs. A running byte count spans both files, so progress covers the whole task. When both sends
 * succeed, the folder moves to the sent folder.
 */
using System;
using System.IO;
using System.Net;

using log4net;

using Commons;
using System.Xml.Serialization;


namespace FenraNex
{
	public class PrintedDataUploadProcessor: WebTaskProcessor, IDataUploader, IRemoteService
	{
		public PrintedDataUploadProcessor( TAppContext context )
			: base( context )
		{
			m_Logger = LogManager.GetLogger(typeof(PrintedDataUploadProcessor));
		}

		public override object InitializeLifetimeService()
		{ 
			// With a null lease this .NET remoting object never expires.
			return null;
		}

		/// <summary>
		/// Has an empty body, so a remote call succeeds only if the object can be reached.
		/// </summary>
		public void Ping()
		{
		}

		public override void StartUp()
		{
			try
			{
				base.StartUp();

				DirectoryInfo di = new DirectoryInfo( Context.GetDataFolder() );
				foreach( DirectoryInfo subDi in di.GetDirectories() )
				{
					// Only the folder name is queued; processTask rebuilds the full path from the
					// data folder.
					EnqueueTask( subDi.Name );
				}
			}
			catch( Exception ex )
			{
				m_Logger.Error( "StartUp() failed", ex );
			}
		}

		public override void CancelAllTasks()
		{
			base.CancelAllTasks();
			// Removes pending data after the base cancellation, so a later StartUp has nothing
			// left to queue.
			SystemUtils.Clear( new DirectoryInfo( Context.GetDataFolder() ));
		}

		protected override TaskProcessor.Worker createWorker( bool isBackground )
		{
			return new UploadWorker(this, isBackground);
		}


		private class UploadWorker: WebWorker
		{
			byte[] m_DataBuffer = null;

			public UploadWorker( TaskProcessor processor, bool isBackground )
				: base( processor, isBackground )
			{
				m_Logger = LogManager.GetLogger(typeof(UploadWorker));
			}

			protected override void processTask()
			{
				try
				{
					// The LoggedOut exception passes through the catch below, which rethrows it.
					if (!Context.IsLoggedIn())
						throw new TaskException(TaskState.LoggedOut);

					m_Logger.Info( m_TaskId + " begin" );

					string dataFolder = Context.GetDataFolder() + "\\" + m_TaskId;
					bool haveImageData = false;
					bool havePdfData = false;
					// For example, 3000 bytes of image data plus 1000 bytes of PDF data give
					// totalLength 4000.
					long totalLength = 0;
					long totalSent = 0;

					string imageDataFile = dataFolder + "\\output.txt";
					if (File.Exists( imageDataFile ))
					{
						totalLength += new FileInfo( imageDataFile ).Length;
						haveImageData = true;
					}

					string pdfDataFile = dataFolder + "\\output_pdf.txt";
					if (File.Exists( pdfDataFile ))
					{
						totalLength += new FileInfo( pdfDataFile ).Length;
						havePdfData = true;
					}

					if (haveImageData)
					{
						m_Logger.Info( m_TaskId + " send image" );
						sendData( imageDataFile, Context.GetPrintedImageDataUploadApiUrl(), ref totalSent, totalLength );
					}

					if (havePdfData)
					{
						m_Logger.Info( m_TaskId + " send pdf" );
						sendData( pdfDataFile, Context.GetPrintedPdfDataUploadApiUrl(), ref totalSent, totalLength );
					}

					// Directory.Move throws if the destination already exists, so an earlier copy
					// is removed first.
					string destFolder = Context.GetSentFolder() + "\\" + m_TaskId;
					if (Directory.Exists(destFolder))
					{
						Directory.Delete( destFolder, true );
					}
					// The results of the sendData calls are ignored, so an empty file, which
					// returns false, still lets the folder move.
					Directory.Move( dataFolder, destFolder );
					m_Logger.Info( m_TaskId + " completed" );
				}
				catch( Exception ex )
				{
					m_Logger.Error( "processTask() failed", ex );
					throw;
				}
			}

			/// <summary>
			/// A lambda cannot capture a ref parameter, so the count is copied to totalWritten and
			/// written back after wrapApiCall returns.
			/// </summary>
			private bool sendData( string dataFilePath, string url, ref long totalSent, long totalLength )
			{
				long totalWritten = totalSent;
				bool result = wrapApiCall( ()=>
					{
						try 
						{
							using (FileStream dataStream = File.OpenRead( dataFilePath ))
							{
								long dataLength = dataStream.Length;
								// An empty file sends no request and returns false.
								if (dataLength <= 0)
								{
									m_Logger.Info( m_TaskId + " is empty" );
									return false;
								}
								m_Logger.Info( m_TaskId + " will send " + dataLength + " bytes" );

								m_Request  = (HttpWebRequest)HttpWebRequest.Create( url );

								m_Request.Method = "POST";
								// Produces "ApiKey user:token".
								m_Request.Headers.Set( HttpRequestHeader.Authorization, "ApiKey " + Context.GetUserName() + ":" + Context.GetAuthToken() );
								m_Request.UserAgent = "Darwin";
								// The file bytes are sent unchanged as the body, so any multipart
								// parts in the file must already use the task id as their
								// boundary.
								m_Request.ContentType = "multipart/form-data; boundary="+m_TaskId;
								m_Request.ServicePoint.Expect100Continue = false;
								// The body is streamed without buffering, so the bytes written
								// must match ContentLength, which is the file length.
								m_Request.AllowWriteStreamBuffering = false;
								m_Request.ContentLength = dataLength;
								m_Logger.Info( m_TaskId + " request created" );
						
						
								// The buffer is allocated once per worker and reused for every
								// later send.
								if (m_DataBuffer == null)
									m_DataBuffer = new byte[4096];

								bool sentBegin = false;	// separate boolean var for debugging
								bool writeBegin = false;
								bool reportBegin = false;

								HttpStatusCode statusCode;
								using (Stream requestStream = m_Request.GetRequestStream())
								{
									m_Logger.Info( m_TaskId + " request stream obtained" );
									while(true)
									{
										int count = dataStream.Read( m_DataBuffer, 0, m_DataBuffer.Length );
										if (count <= 0) break;
										if (!sentBegin)
										{
											m_Logger.Info( m_TaskId + " begin data reading" );
											sentBegin = true;
										}
										requestStream.Write( m_DataBuffer, 0, count );
										if (!writeBegin)
										{
											m_Logger.Info( m_TaskId + " begin data sending" );
											writeBegin = true;
										}
										totalWritten += count;
										// With a total of 3000, 2000 bytes written gives 66.67 +
										// 0.5, which truncates to 67 percent.
										emitProgressEvent( TaskState.Processing, (int)(((float)totalWritten / (float)totalLength *100)+0.5f), "Uploading" );
										if (!reportBegin)
										{
											m_Logger.Info( m_TaskId + " begin state reporting" );
											reportBegin = true;
										}
									}
									m_Logger.Info( m_TaskId + " end data reading. total sent " + totalWritten );
									requestStream.Flush();
									requestStream.Close();
									m_Logger.Info( m_TaskId + " data flushed" );
								}
								m_Logger.Info( m_TaskId + " transfered" );

								statusCode = 0;
								using (HttpWebResponse resp = getResponse( m_Request ))
								{
									statusCode = resp.StatusCode;
									resp.Close();
								}
								m_Logger.Info( m_TaskId + " response got " + statusCode );

								// Only 200 and 201 count as success. Any other code throws, is
								// logged, and is rethrown out of the lambda.
								if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Created)
								{
									m_Logger.Warn( "Bad response code. Emit WebException" );
									throw new WebException();
								}
							}
							return true;
						}
						catch( Exception ex )
						{
							m_Logger.Error( "Fail", ex );
							throw;
						}
					});
				totalSent = totalWritten;
				return result;
			}

		}
	}
}
