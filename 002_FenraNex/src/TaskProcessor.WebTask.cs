/*
 * Gives TaskProcessor a worker for HTTP tasks. wrapApiCall runs a request delegate and retries it
 * on network failures, while getResponse and getResponseXml turn a prepared request into a
 * response or parsed XML. m_Request is shared between the call in progress and cancelTask, so a
 * cancel can abort it.
 */
using System;
using System.Net;
using System.Threading;
using System.Web;
using System.Xml;

using Commons;

namespace FenraNex
{
	public class WebTaskProcessor : TaskProcessor
	{
		public WebTaskProcessor(TAppContext context) : base(context)
		{
		}

		protected class WebWorker : TaskProcessor.Worker
		{
            protected HttpWebRequest m_Request;

			public WebWorker(TaskProcessor processor, Boolean isBackground) : base(processor, isBackground)
			{
			}

            protected override void cancelTask()
            {
                try
                {
                    base.cancelTask();
                    if (m_Request != null) m_Request.Abort();
                }
                catch (Exception ex)
                {
                    if (m_Logger != null)
                        m_Logger.Error("cancelTask() failed", ex);
                }
            }

            /// <summary>
            /// Allows up to 50 retries 500 ms apart, so at most 51 attempts and about 25 seconds of
            /// waiting. A RequestCanceled status, which Abort from cancelTask produces, is never
            /// retried.
            /// </summary>
            protected T wrapApiCall<T>(ApiCall<T> apiRequest)
			{
				int retryLimit = 50;
				T result;

				while (true)
				{
					try
					{
                        result = apiRequest();
                        break;
					}
					catch (WebException ex)
					{
						if (retryLimit > 0 && ex.Status != WebExceptionStatus.RequestCanceled)
						{
							// try again.
							retryLimit--;
							System.Threading.Thread.Sleep(500);
							continue;
						}

						// network error happen, we give up.
                        if (m_Request != null) m_Request.Abort();
                        if (m_Logger != null)
                            m_Logger.Error("wrapApiRequest() failed", ex);
                        // A cancelled task is logged but not reported as Failed.
                        if (!m_Cancelled)
                            emitProgressEvent(TaskState.Failed, 0, null);
						throw;
					}
					catch (Exception ex)
                    {
                        if (m_Request != null) m_Request.Abort();
                        if (m_Logger != null)
                            m_Logger.Error("wrapApiRequest() failed", ex);
                        if (!m_Cancelled)
                            emitProgressEvent(TaskState.Failed, 0, null);
						throw;
					}
                    finally
                    {
                        // This runs after every attempt, including a successful one, so cancelTask
                        // can only abort a request the delegate stored during the current attempt.
                        m_Request = null;
                    }
				}

				return result;
            }

            protected HttpWebResponse getResponse(HttpWebRequest request)
            {
                try
                {
                    return (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex)
                {
                    // HTTP error statuses such as 404 still carry a response, which is returned so
                    // callers can read it. Only failures with no response at all are rethrown.
                    if (ex.Response != null)
                        return (HttpWebResponse)ex.Response;
                    throw;
                }
            }

            protected XmlDocument getResponseXml(HttpWebRequest request)
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                xml.XmlResolver = null;
                try
                {
                    using (HttpWebResponse res = getResponse(request))
                    {
                        xml.Load(res.GetResponseStream());
                        return xml;
                    }
                }
				catch (Exception ex)
				{
					m_Logger.Error("getResponseXml() failed.", ex);
					throw;
				}
			}

			protected delegate T ApiCall<T>();
		}
	}
}
