/*
 * Returns the response for a request even when the server answers with an error status, and
 * rethrows only when no response arrived at all.
 */
using System;
using System.Net;

namespace Commons
{
	public class HttpUtils
	{
		public static HttpWebResponse GetHttpResponse(HttpWebRequest request)
		{
			try
			{
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				if (response != null)
					return response;
				else
					throw new Exception("Null response");
			}
			catch (WebException wex)
			{
				if (wex.Response != null)
					return (HttpWebResponse)wex.Response;
				else
					throw;
			}
		}
	}
}
