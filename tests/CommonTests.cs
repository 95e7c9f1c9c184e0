/*
 * Exercises Common.UploadFiles over real HTTP on loopback. One test stands up an HttpListener,
 * captures the raw multipart request and checks both the fields and the returned reply bytes. The
 * other points at a port nobody listens on and expects the empty array UploadFiles returns on
 * failure.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Talrerex.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Binding to port 0 makes the system choose an unused loopback port; stopping the probe
        /// releases it for the listener or the refused request.
        /// </summary>
        private static int FreePort()
        {
            TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            return Port;
        }

        [Fact]
        public async Task UploadFilesSendsFieldsAndFileAndReturnsReply()
        {
            string Url = "http://127.0.0.1:" + FreePort() + "/";
            using (HttpListener Listener = new HttpListener())
            {
                Listener.Prefixes.Add(Url);
                Listener.Start();
                // The server side runs on a worker thread because GetContext blocks until the
                // request arrives, while UploadFiles blocks the test thread waiting for the reply.
                Task<string> Received = Task.Run(() =>
                {
                    HttpListenerContext Context = Listener.GetContext();
                    string Body = new StreamReader(Context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    byte[] Reply = Encoding.UTF8.GetBytes("7/42");
                    Context.Response.OutputStream.Write(Reply, 0, Reply.Length);
                    Context.Response.Close();
                    // Returning the content type with the body lets the boundary header and the
                    // parts be checked after the upload finishes.
                    return Context.Request.ContentType + "\n" + Body;
                });

                NameValueCollection Values = new NameValueCollection();
                Values.Add("Message", "Here is a pic");
                UploadFile Image = new UploadFile();
                Image.Name = "source";
                Image.Filename = "upload.jpg";
                Image.ContentType = "image/jpeg";
                Image.Stream = new MemoryStream(Encoding.UTF8.GetBytes("JPEG-BYTES"));

                // The prefix ends in a slash, so the listener accepts this path and query too.
                byte[] Result = Common.UploadFiles(Url + "fb.ashx?a=post", new[] { Image }, Values);

                Assert.Equal("7/42", Encoding.UTF8.GetString(Result));
                string Request = await Received;
                Assert.StartsWith("multipart/form-data; boundary=", Request);
                Assert.Contains("name=\"Message\"\r\n\r\nHere is a pic\r\n", Request);
                // The file's bytes must appear verbatim between the part header and the closing
                // CRLF.
                Assert.Contains("name=\"source\"; filename=\"upload.jpg\"\r\nContent-Type: image/jpeg\r\n\r\nJPEG-BYTES\r\n", Request);
            }
        }

        [Fact]
        public void UploadFilesReturnsEmptyWhenNothingAnswers()
        {
            // With nothing bound to the freed port the connection is refused, and UploadFiles
            // catches that and returns an empty array.
            byte[] Result = Common.UploadFiles("http://127.0.0.1:" + FreePort() + "/fb.ashx", new UploadFile[0], new NameValueCollection());

            Assert.Empty(Result);
        }
    }
}
