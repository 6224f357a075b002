/*
 * Posts a text body over HTTP and keeps the reply text for later reads through GetText. GetText
 * returns null until the first post completes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Raldatro.Framework.Http.Web
{
    /// <summary>
    /// HTTP 访问，保留应答内容
    /// </summary>
    public class Visitor : IDisposable
    {
        private string text;

        /// <summary>毫秒</summary>
        public int Timeout { get; set; } = 100000;

        public string ContentType { get; set; }

        public void PostContent(string url, string content, Encoding encoding)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // Timeout is in milliseconds, so the default of 100000 is 100 seconds.
            request.Timeout = Timeout;
            request.ContentType = ContentType;
            // The same encoding encodes the body and decodes the reply.
            var bytes = encoding.GetBytes(content);
            using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            // An error status raises WebException from GetResponse, and the text from the previous
            // call stays in place.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                text = reader.ReadToEnd();
            }
        }

        public string GetText()
        {
            return text;
        }

        public void Dispose()
        {
        }
    }
}
