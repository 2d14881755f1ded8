/*
 * Tests that a SaveFileWebRequest queued on the shared request processor resumes from a leftover
 * ".part" file, yields content readable through VerifiedFileStream, and reports a temporary
 * failure when nothing listens. Each test picks a free loopback port, optionally answers one
 * request from an HttpListener on a background thread, and waits for the request's callback.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Zaltelio.Data.Web;
using Zaltelio.Storage;
using Xunit;

namespace Zaltelio.Tests
{
    public class WebRequestTests
    {
        public WebRequestTests()
        {
            TestAndroid.Start();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port; stopping the listener frees it for
        /// the test server, or leaves nothing listening there for the no-server test.
        /// </summary>
        private static int FreePort()
        {
            TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return lPort;
        }

        private static ZaltelioWebResponse Download(string aUrl, string aPath)
        {
            ZaltelioWebResponse lResponse = null;
            ManualResetEventSlim lDone = new ManualResetEventSlim();
            // The callback stores the response and sets the event, so the test can block until the
            // processor reports back.
            ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new SaveFileWebRequest(r => { lResponse = r; lDone.Set(); }, aUrl, aPath));
            // Fails the test if no response arrives within ten seconds.
            Assert.True(lDone.Wait(10000));
            return lResponse;
        }

        // A server that ignores the range sends the whole file, which replaces the partial one.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DownloadResumesFromThePartialFileAndReachesItsDelegate(bool aServerTakesTheRange)
        {
            byte[] lFile = StorageTests.WithTrailer(Encoding.ASCII.GetBytes("Prefix:Zaltelio\n1:Mdt\n"));
            string lPath = Path.Combine(PersistentStorage.StorageDir(), "Download", "Manifest.txt.gvc");
            Directory.CreateDirectory(Path.GetDirectoryName(lPath));
            // Only the first five bytes exist beside the target, so a resuming request would send
            // a Range of "bytes=5-".
            File.WriteAllBytes(lPath + ".part", lFile[..5]);   // a download cut short

            string lUrl = "http://127.0.0.1:" + FreePort() + "/";
            using (HttpListener lListener = new HttpListener())
            {
                lListener.Prefixes.Add(lUrl);
                lListener.Start();
                Thread lServer = new Thread(() =>
                {
                    HttpListenerContext lContext = lListener.GetContext();
                    // With "bytes=5-" the header parses to 5; when the range is ignored, sending
                    // starts at byte 0.
                    int lFrom = aServerTakesTheRange ? int.Parse(lContext.Request.Headers["Range"].Substring("bytes=".Length).TrimEnd('-')) : 0;
                    lContext.Response.StatusCode = (int)(aServerTakesTheRange ? HttpStatusCode.PartialContent : HttpStatusCode.OK);
                    // The length is the remaining byte count, so a 206 reply carries only the tail
                    // after the partial file.
                    lContext.Response.ContentLength64 = lFile.Length - lFrom;
                    lContext.Response.OutputStream.Write(lFile, lFrom, lFile.Length - lFrom);
                    lContext.Response.Close();
                });
                lServer.Start();

                ZaltelioWebResponse lResponse = Download(lUrl + "Manifest.txt", lPath);
                Assert.Equal(aServerTakesTheRange ? HttpStatusCode.PartialContent : HttpStatusCode.OK, lResponse.StatusCode);
                Assert.False(lResponse.TemporaryFailure);
            }

            // The file was built with StorageTests.WithTrailer, and reading it through
            // VerifiedFileStream must give just the original text in both cases.
            using (StreamReader lReader = new StreamReader(new VerifiedFileStream(lPath)))
            {
                Assert.Equal("Prefix:Zaltelio\n1:Mdt\n", lReader.ReadToEnd());
            }
        }

        [Fact]
        public void NoServerIsATemporaryFailure()
        {
            string lPath = Path.Combine(PersistentStorage.StorageDir(), "Download", "Releases.txt.gvc");
            ZaltelioWebResponse lResponse = Download("http://127.0.0.1:" + FreePort() + "/Releases.txt", lPath);
            Assert.True(lResponse.TemporaryFailure);
            // A failed download must leave no file at the target path.
            Assert.False(File.Exists(lPath));
        }
    }
}
