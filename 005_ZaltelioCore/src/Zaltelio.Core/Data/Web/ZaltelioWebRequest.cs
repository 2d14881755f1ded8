/*
 * Runs one HTTP exchange and turns its outcome into at most one ZaltelioWebResponse for the
 * handler. Process calls the subclass's CreateHttpRequest, which builds the request through
 * CreateGetRequest or CreatePostRequest so that iRequest, and for POST iRequestBody, is set.
 * Process then sends any body, waits for the response and passes it to ProcessResponse. Abort may
 * come from another thread: it sets the volatile iStopped flag and aborts any existing request,
 * and each path that reports a result checks that flag first.
 */
using System;
using System.IO;
using System.Net;
using Zaltelio.Debug;

namespace Zaltelio.Data.Web
{
    /// <summary>
    /// One HTTP request, run by ZaltelioWebRequestProcessor on its own thread. A subclass creates the
    /// request (CreateGetRequest or CreatePostRequest); the response reaches the handler given to the
    /// constructor, with TemporaryFailure set when no response came (no network, timeout).
    /// An aborted request gets no response.
    /// </summary>
    public abstract class ZaltelioWebRequest : IDisposable
    {
        public delegate void ResponseDelegate(ZaltelioWebResponse aResponse);

        private ResponseDelegate iResponseHandler;
        private bool iForeground;
        private HttpWebRequest iRequest;
        private byte[] iRequestBody;
        private volatile bool iStopped;

        protected ZaltelioWebRequest(ResponseDelegate aResponseHandler, bool aForeground)
        {
            iResponseHandler = aResponseHandler;
            iForeground = aForeground;
        }

        public bool Foreground
        {
            get { return iForeground; }
        }

        public static string BuildUrl(bool aHttps, string aHost, int aPort, string aPage)
        {
            return string.Format("{0}://{1}:{2}/{3}", aHttps ? "https" : "http", aHost, aPort, aPage);
        }

        public void Abort()
        {
            iStopped = true;
            // The request is read once into a local so Abort acts on a single value. An Abort that
            // comes before the request exists still stops Process at its IsStopped check.
            HttpWebRequest request = iRequest;
            if (request != null)
            {
                request.Abort();
            }
        }

        public void Process(DebugLogger aLogger)
        {
            // Only WebException and IOException are handled here; any other exception passes to
            // the caller of Process.
            try
            {
                CreateHttpRequest();
                if (IsStopped())
                {
                    return;
                }
                aLogger.Log("{0} {1}", iRequest.Method, iRequest.RequestUri);

                if (iRequestBody != null)
                {
                    // The body is written after the request is created, and its length matches the
                    // ContentLength set by CreatePostRequest.
                    using (Stream stream = iRequest.GetRequestStream())
                    {
                        stream.Write(iRequestBody, 0, iRequestBody.Length);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)iRequest.GetResponse())
                {
                    ProcessResponse(response, aLogger);
                }
            }
            catch (WebException e)
            {
                aLogger.Log("{0} {1}", e.Status, e.Message);
                if (!IsStopped())
                {
                    // A server that answered with an error status, such as 404, still reaches the
                    // handler with that status and its headers, not marked as a temporary failure.
                    // With no response at all, the handler gets status 0 marked as a temporary
                    // failure.
                    HttpWebResponse response = e.Response as HttpWebResponse;
                    if (response != null)
                    {
                        OnResponse(new ZaltelioWebResponse(response.StatusCode, response.Headers, false));
                    }
                    else
                    {
                        OnResponse(new ZaltelioWebResponse((HttpStatusCode)0, null, true));
                    }
                }
                // The error response is closed whether or not it was reported, including after
                // Abort.
                if (e.Response != null)
                {
                    e.Response.Close();
                }
            }
            catch (IOException e)
            {
                aLogger.Log(e.Message);
                if (!IsStopped())
                {
                    OnResponse(new ZaltelioWebResponse((HttpStatusCode)0, null, true));
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract void CreateHttpRequest();

        /// <summary>
        /// Reads the whole body and hands it to the response handler.
        /// </summary>
        protected virtual void ProcessResponse(HttpWebResponse aResponse, DebugLogger aLogger)
        {
            MemoryStream body = new MemoryStream();
            using (Stream stream = aResponse.GetResponseStream())
            {
                stream.CopyTo(body);
            }
            // The copy leaves the stream at its end, so rewinding lets the handler read the body
            // from its first byte.
            body.Position = 0;

            aLogger.Log("{0}, {1} bytes", aResponse.StatusCode, body.Length);
            OnResponse(new ZaltelioWebResponse(aResponse.StatusCode, aResponse.Headers, body));
        }

        protected HttpWebRequest CreateGetRequest(string aUrl)
        {
            iRequest = (HttpWebRequest)WebRequest.Create(aUrl);
            iRequest.Method = "GET";
            return iRequest;
        }

        protected HttpWebRequest CreatePostRequest(string aUrl, string aContentType, byte[] aBody)
        {
            iRequest = (HttpWebRequest)WebRequest.Create(aUrl);
            iRequest.Method = "POST";
            iRequest.ContentType = aContentType;
            iRequest.ContentLength = aBody.Length;
            iRequestBody = aBody;
            return iRequest;
        }

        protected bool IsStopped()
        {
            return iStopped;
        }

        protected void OnResponse(ZaltelioWebResponse aResponse)
        {
            if (iResponseHandler != null)
            {
                iResponseHandler(aResponse);
            }
        }

        /// <summary>
        /// Does nothing here. Dispose() passes true, so a subclass can release its own resources by
        /// overriding this.
        /// </summary>
        protected virtual void Dispose(bool aDisposing)
        {
        }
    }
}
