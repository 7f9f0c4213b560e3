/*
 * Stand-in for Chromium's remote-debugging HTTP server on 127.0.0.1. It answers /json/version, and
 * /page/<path>, which makes the main browser's page's own request for
 * <origin of the main browser's address>/<path> through that browser's handlers (method, body and
 * headers kept) and answers what they answered.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CefSharp.WinForms;

namespace CefSharp
{
    internal class DevToolsServer
    {
        private const string PagePrefix = "/page/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly int _port;
        private readonly string _userAgent;
        private readonly Guid _browserId = Guid.NewGuid();

        public DevToolsServer(int port, string userAgent)
        {
            _port = port;
            _userAgent = userAgent ?? "";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            var thread = new Thread(Listen)
            {
                IsBackground = true,
                Name = "DevTools server"
            };
            thread.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path == "/json/version" && context.Request.HttpMethod == "GET")
                {
                    string json = "{" + JsonPair("Browser", "Chrome/129.0.0.0") + ","
                        + JsonPair("Protocol-Version", "1.3") + ","
                        + JsonPair("User-Agent", _userAgent) + ","
                        + JsonPair("webSocketDebuggerUrl", "ws://127.0.0.1:" + _port + "/devtools/browser/" + _browserId) + "}";
                    Write(context.Response, 200, "application/json; charset=UTF-8", Encoding.UTF8.GetBytes(json));
                }
                else if (path == "/load")
                {
                    // The main browser loads the address the query holds, as a navigation asked
                    // for on the DevTools protocol would.
                    var browser = ChromiumWebBrowser.MainBrowser;
                    string url = context.Request.Url.Query.TrimStart('?');
                    if (browser != null)
                    {
                        browser.Load(url);
                    }
                    Write(context.Response, browser != null ? 200 : 404, "text/plain; charset=UTF-8", Encoding.UTF8.GetBytes(url));
                }
                else if (path.StartsWith(PagePrefix))
                {
                    AnswerPage(context);
                }
                else
                {
                    Write(context.Response, 404, "text/plain; charset=UTF-8", Encoding.UTF8.GetBytes("Not found: " + path));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DevTools server: " + ex);
                context.Response.Abort();
            }
        }

        private void AnswerPage(HttpListenerContext context)
        {
            var browser = ChromiumWebBrowser.MainBrowser;
            if (browser == null)
            {
                Write(context.Response, 404, "text/plain; charset=UTF-8", Encoding.UTF8.GetBytes("No browser is open"));
                return;
            }

            var incoming = context.Request;
            string pathAndQuery = incoming.RawUrl.Substring(incoming.RawUrl.IndexOf(PagePrefix, StringComparison.Ordinal) + PagePrefix.Length);
            string url = new Uri(browser.Address).GetLeftPart(UriPartial.Authority) + "/" + pathAndQuery;

            byte[] body;
            using (var bodyStream = new MemoryStream())
            {
                incoming.InputStream.CopyTo(bodyStream);
                body = bodyStream.ToArray();
            }

            var result = browser.RequestFromPage(url, incoming.HttpMethod, body, incoming.Headers);
            if (result.Failed)
            {
                Write(context.Response, 404, "text/plain; charset=UTF-8", Encoding.UTF8.GetBytes(url + ": " + result.ErrorText));
                return;
            }
            string contentType = result.MimeType;
            if (!string.IsNullOrEmpty(contentType) && !string.IsNullOrEmpty(result.Charset))
            {
                contentType += "; charset=" + result.Charset;
            }
            Write(context.Response, result.StatusCode, contentType, result.Body);
        }

        private static void Write(HttpListenerResponse response, int statusCode, string contentType, byte[] body)
        {
            response.StatusCode = statusCode;
            if (!string.IsNullOrEmpty(contentType))
            {
                response.ContentType = contentType;
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static string JsonPair(string name, string value)
        {
            var text = new StringBuilder("\"" + name + "\":\"");
            foreach (char c in value)
            {
                if (c == '"' || c == '\\')
                {
                    text.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    text.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('"').ToString();
        }
    }
}
