/*
 * Uploads a single file as a multipart/form-data POST and returns the server's XML reply.
 * FileUploader builds the boundary header and footer, computes the exact content length, and
 * streams the file through an XmlRequest, which wraps an unbuffered HttpWebRequest and accepts
 * only replies whose root element carries resultCode 0. UnavailableException carries a service
 * together with a flag for asking to restart it.
 */
using Commons;
using log4net;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace FenraNex
{
  internal class UnavailableException : Exception
  {
    public UnavailableException(ServiceType src, bool askToRestertService = false)
    {
      Service = src;
      AskToRestartService = askToRestertService;
    }

    public ServiceType Service { get; private set; }
    public bool AskToRestartService { get; private set; }
  }

  public class FileUploader
  {
    private XmlRequest m_Request;
    private byte[] m_DataBuffer;

    public event EventHandler<UploadProgressEventArgs> Progress = delegate { };

    public class UploadProgressEventArgs : EventArgs
    {
      public int Percentage;
    }

    public FileUploader()
    {
      ContentName = "";
      Timeout = 100000;
    }

    public string Url { get; set; }
    public string ContentName { get; set; }
    public int Timeout { get; set; }
    /// <summary>
    /// True only while UploadFile runs; the finally block clears m_Request whether the upload
    /// succeeds or fails.
    /// </summary>
    public Boolean InProgress { get { return m_Request != null; } }

    public void Cancel()
    {
      // Copies the field first, because UploadFile's finally block may set it to null at the same
      // moment.
      var req = m_Request;
      if (req != null)
      {
        m_Logger.Info("Abort upload request");
        // Aborting makes the pending write or response read in UploadFile throw; that exception is
        // logged and rethrown there.
        req.HttpRequest.Abort();
      }
    }

    public XmlDocument UploadFile(string filePath)
    {
      try
      {
        m_Logger.Info("Upload file " + filePath);
        if (!File.Exists(filePath))
        {
          throw new Exception("Missing file: " + filePath);
        }
        using (var dataStream = File.OpenRead(filePath))
        {
          // A fresh GUID per upload serves as the multipart boundary, so it is very unlikely to
          // appear inside the file data.
          var boundary = Guid.NewGuid();

          // generate header data
          StringBuilder preData = new StringBuilder();
          preData.AppendLine("--" + boundary);
          preData.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\";", ContentName, Path.GetFileName(filePath));
          preData.AppendLine();
          preData.AppendLine("Content-Type: application/octet-stream");
          preData.AppendLine();

          byte[] preDataBytes = Encoding.UTF8.GetBytes(preData.ToString());

          // generate footer data
          preData.Clear();
          preData.AppendLine();
          preData.AppendLine("--" + boundary + "--");
          byte[] postDataBytes = Encoding.UTF8.GetBytes(preData.ToString());

          // length based on header, footer and data stream
          var length = preDataBytes.Length + dataStream.Length + postDataBytes.Length;
          m_Logger.Info("Upload content length " + length);
          // create request
          m_Request = new XmlRequest(Url);
          var request = m_Request.HttpRequest;
          request.Method = "POST";
          request.ContentType = "multipart/form-data; boundary=" + boundary;
          request.ContentLength = length;
          request.Timeout = Timeout;

          m_Logger.Info("Begin uploading");
          long totalBytesWriten = 0;
          // The 4096-byte buffer is allocated on first use and reused by later uploads on the same
          // instance.
          if (m_DataBuffer == null)
          {
            m_DataBuffer = new byte[4096];
          }
          using (var requestStream = request.GetRequestStream())
          {
            try
            {
              // write the headers
              requestStream.Write(preDataBytes, 0, preDataBytes.Length);
              totalBytesWriten += preDataBytes.Length;

              int bytesRead;
              while ((bytesRead = dataStream.Read(m_DataBuffer, 0, m_DataBuffer.Length)) > 0)
              {
                requestStream.Write(m_DataBuffer, 0, bytesRead);
                totalBytesWriten += bytesRead;

                // The percentage counts the header bytes too. Example: a header of 200, a file of
                // 10000 and a footer of 50 give 10250; after the first 4096-byte chunk the total
                // is 4296, and 4296/10250*100+0.5 = 42.4, reported as 42.
                int progress = (int)(totalBytesWriten / (float)length * 100 + 0.5);
                Progress(this, new UploadProgressEventArgs() { Percentage = progress });
              }

              // write the footers
              requestStream.Write(postDataBytes, 0, postDataBytes.Length);
              totalBytesWriten += postDataBytes.Length;
              m_Logger.Info("Uploaded " + totalBytesWriten);
              requestStream.Flush();
              requestStream.Close();
            }
            catch (Exception ex)
            {
              m_Logger.Error("Uploading data failed.", ex);
              throw;
            }
          }

          m_Logger.Info("End uploading");
          // The body is fully written at this point; the response read also runs the resultCode
          // check.
          return m_Request.GetXmlResponse();
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("UploadFile() failed.", ex);
        throw;
      }
      finally
      {
        m_Request = null;
      }
    }

    private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(FileUploader));
  }

  public class XmlRequest
  {
    public XmlRequest(string url)
    {
      Url = url;
      m_Request = (HttpWebRequest)WebRequest.Create(Url);
      // Turns off the 100-continue handshake, so the body goes out without waiting for the server
      // to say it may.
      m_Request.ServicePoint.Expect100Continue = false;
      m_Request.AllowWriteStreamBuffering = false;
    }

    public string Url { get; private set; }
    public HttpWebRequest HttpRequest { get { return m_Request; } }
    public XmlDocument GetXmlResponse()
    {
      try
      {
        var xml = getResponseXml(m_Request);
        m_Logger.Info("response got");
        // A missing resultCode attribute reads as -1; any value other than 0 throws.
        int resultCode = XmlUtils.GetAttributeValue<int>(xml.DocumentElement, "resultCode", -1);
        if (resultCode != 0)
        {
          m_Logger.Error("result not found");
          throw new Exception("File uploading failed. Result=" + resultCode);
        }

        return xml;
      }
      catch (Exception ex)
      {
        m_Logger.Error("GetXmlResponse() failed.", ex);
        throw;
      }
    }

    // private
    private HttpWebResponse getResponse(HttpWebRequest request)
    {
      try
      {
        return (HttpWebResponse)request.GetResponse();
      }
      catch (WebException ex)
      {
        // An HTTP error status still comes back as a response, so its XML body can be parsed; only
        // failures with no response are rethrown.
        if (ex.Response != null)
        {
          return (HttpWebResponse)ex.Response;
        }
        throw;
      }
    }

    private XmlDocument getResponseXml(HttpWebRequest request)
    {
      try
      {
        using (HttpWebResponse response = getResponse(request))
        {
          // With XmlResolver set to null, the parser does not fetch external DTDs or entities
          // named in the reply.
          XmlDocument doc = new XmlDocument() { XmlResolver = null };
          doc.Load(response.GetResponseStream());
          return doc;
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("getResponseXml() failed.", ex);
        throw;
      }
    }

    private HttpWebRequest m_Request;
    private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(FileUploader));
  }
}
