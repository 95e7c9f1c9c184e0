using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Talrerex
{
    /// <summary>
    /// A file part of a multipart upload: its form field name, file name, type and content.
    /// </summary>
    public class UploadFile
    {
        public string Name { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        public Stream Stream { get; set; }
    }

    public static class Common
    {
        /// <summary>
        /// POSTs values and files to url as one multipart/form-data request and returns the
        /// response body, or an empty array when the request failed (no answer or an error
        /// status).
        /// </summary>
        public static byte[] UploadFiles(string url, UploadFile[] files, NameValueCollection values)
        {
            string Boundary = "----Talrerex" + DateTime.Now.Ticks.ToString("x");
            try
            {
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(url);
                Request.Method = "POST";
                Request.ContentType = "multipart/form-data; boundary=" + Boundary;
                using (Stream Body = Request.GetRequestStream())
                {
                    foreach (string Name in values.AllKeys)
                        WriteText(Body, "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + Name + "\"\r\n\r\n" + values[Name] + "\r\n");
                    foreach (UploadFile Upload in files)
                    {
                        WriteText(Body, "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + Upload.Name + "\"; filename=\"" + Upload.Filename + "\"\r\nContent-Type: " + Upload.ContentType + "\r\n\r\n");
                        Upload.Stream.CopyTo(Body);
                        WriteText(Body, "\r\n");
                    }
                    WriteText(Body, "--" + Boundary + "--\r\n");
                }

                using (WebResponse Response = Request.GetResponse())
                using (MemoryStream Result = new MemoryStream())
                {
                    Response.GetResponseStream().CopyTo(Result);
                    return Result.ToArray();
                }
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        private static void WriteText(Stream Body, string Text)
        {
            byte[] Bytes = Encoding.UTF8.GetBytes(Text);
            Body.Write(Bytes, 0, Bytes.Length);
        }
    }
}
