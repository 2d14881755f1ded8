/*
 * An immutable result of a web request: the status code and headers, plus either a body stream or
 * a flag marking a temporary failure. The first constructor leaves the stream null, and the second
 * one always clears the failure flag.
 */
using System.Net;
using System.IO;

namespace Zaltelio.Data.Web
{
    public class ZaltelioWebResponse
    {
        private HttpStatusCode iStatusCode;
        private WebHeaderCollection iHeaders;
        private Stream iStream;
        private bool iTemporaryFailure;

        public ZaltelioWebResponse(HttpStatusCode aStatusCode, WebHeaderCollection aHeaders, bool aTemporaryFailure)
        {
            iStatusCode = aStatusCode;
            iHeaders = aHeaders;
            // Responses built this way carry no body, so Stream returns null.
            iStream = null;
            iTemporaryFailure = aTemporaryFailure;
        }

        public ZaltelioWebResponse(HttpStatusCode aStatusCode, WebHeaderCollection aHeaders, Stream aStream)
        {
            iStatusCode = aStatusCode;
            iHeaders = aHeaders;
            iStream = aStream;
            // A response that carries a body is never marked as a temporary failure.
            iTemporaryFailure = false;
        }

        public HttpStatusCode StatusCode
        {
            get { return iStatusCode; }
        }

        public WebHeaderCollection Headers
        {
            get { return iHeaders; }
        }

        public Stream Stream
        {
            get { return iStream; }
        }

        /// <summary>
        /// Only the first constructor can set this to true.
        /// </summary>
        public bool TemporaryFailure
        {
            get { return iTemporaryFailure; }
        }
    }
}
