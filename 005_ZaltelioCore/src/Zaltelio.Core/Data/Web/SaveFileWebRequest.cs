/*
 * Downloads a URL into a file and can resume an interrupted download. Data goes into a ".part"
 * file beside the target, and when that file already holds bytes, the request asks for the rest
 * with a Range header. The response body is copied in 16000-byte chunks until the announced length
 * is reached, or until end of stream when no length was given. The target is then replaced by the
 * partial file and the result is reported through OnResponse. CreateHttpRequest opens the partial
 * stream that ProcessResponse writes to, so it must run first, and an abort leaves the partial
 * file on disk for a later resume.
 */
using System.Net;
using System.IO;
using Zaltelio.Debug;
using Zaltelio.Storage;

namespace Zaltelio.Data.Web
{
    public class SaveFileWebRequest : ZaltelioWebRequest
    {
        private string iUrl;
        private string iPath;
        private VerifiedFileStream iPartialFileStream;

        public SaveFileWebRequest(ResponseDelegate aReponseHandler, string aUrl, string aTargetPath, bool aForeground = false)
            : base(aReponseHandler, aForeground)
        {
            iUrl = aUrl;
            iPath = aTargetPath;
        }

        protected override void CreateHttpRequest()
        {
            HttpWebRequest request = CreateGetRequest(iUrl);
            // The directory must exist before the partial file can be opened in it.
            Directory.CreateDirectory(Path.GetDirectoryName(iPath));
            iPartialFileStream = new VerifiedFileStream(PartialFilePath, true);

            // A non-zero position after opening is taken as the number of bytes already saved.
            if (iPartialFileStream.Position > 0)
            {
                // For example, 4096 bytes already saved gives a "Range: bytes=4096-" header,
                // asking for everything from that offset on.
                request.AddRange((int)iPartialFileStream.Position);
            }
        }

        protected override void ProcessResponse(HttpWebResponse aResponse, DebugLogger aLogger)
        {
            using (Stream stream = aResponse.GetResponseStream())
            {
                // ContentLength is -1 when unknown. For a ranged reply it covers only the
                // remaining bytes, which matches totalBytesRead because that count starts at zero
                // for each response.
                int contentLength = (int)aResponse.ContentLength;
                aLogger.Log("ContentLength = {0}", contentLength);

                // A 200 status means the range was ignored and the whole body is coming, so
                // appending it would duplicate the earlier bytes.
                if (aResponse.StatusCode == HttpStatusCode.OK && iPartialFileStream.Position > 0)
                {
                    // Server sent the full body; restart the partial file from the beginning
                    iPartialFileStream.Close();
                    File.Delete(PartialFilePath);
                    iPartialFileStream = new VerifiedFileStream(PartialFilePath, true);
                }
                byte[] data = new byte[16000];
                int totalBytesRead = 0;
                int bytesRead = 0;

                do
                {
                    bytesRead = stream.Read(data, 0, data.Length);

                    // A zero-length read means end of stream.
                    if (bytesRead == 0)
                    {
                        // With no announced length, end of stream is the normal way to finish.
                        if (contentLength < 0)
                        {
                            // Length unknown; end of stream marks completion
                            break;
                        }

                        // The other end has closed the stream; throw exception
                        throw new WebException("Read response timeout", WebExceptionStatus.Timeout);
                    }

                    totalBytesRead += bytesRead;
                    // Logs the running total, not the size of this chunk.
                    aLogger.Log("Read {0} bytes", totalBytesRead);
                    iPartialFileStream.Write(data, 0, bytesRead);

                    // An aborted request returns without renaming the file or calling OnResponse,
                    // and Dispose later closes the stream.
                    if (IsStopped()) // exit if the request has been aborted
                    {
                        aLogger.Log("Abort");
                        return;
                    }
                }
                while (contentLength < 0 || totalBytesRead < contentLength);

                // The stream is closed before the move, and nulling it stops Dispose from closing
                // it again.
                iPartialFileStream.Close();
                iPartialFileStream = null;

                // Rename partial file
                File.Delete(iPath);
                File.Move(PartialFilePath, iPath);

                aLogger.Log("Complete");
                // Reported as a success without a body stream, because the content is now in the
                // target file.
                OnResponse(new ZaltelioWebResponse(aResponse.StatusCode, aResponse.Headers, false));
            }
        }

        protected override void Dispose(bool aDisposing)
        {
            base.Dispose(aDisposing);

            // Closes a stream left open by an abort or by an exception during the copy.
            if (iPartialFileStream != null)
            {
                iPartialFileStream.Close();
                iPartialFileStream = null;
            }
        }

        private string PartialFilePath
        {
            get
            {
                // For example, a target of "data\map.bin" gives "data\map.bin.part".
                return iPath + ".part";
            }
        }
    }
}
