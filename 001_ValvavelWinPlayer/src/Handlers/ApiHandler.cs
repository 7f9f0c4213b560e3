/*
 * Serves and filters browser responses for the player. ApiHandler passes its constructor arguments
 * to the CefSharp ResourceHandler and leaves request processing to the base. FilterRequestHandler
 * injects a CSS resource into the head of HTML responses.
 */
using CefSharp;
using CefSharp.Handler;
using System.IO;

namespace Valvavel.WinPlayer.Handlers
{
    class ApiHandler : ResourceHandler
    {
        public ApiHandler(string mimeType = "text/html", Stream stream = null, bool autoDisposeStream = false, string charset = null) : base (mimeType, stream, autoDisposeStream, charset)
        {

        }

        public override CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {

            return base.ProcessRequestAsync(request, callback);
        }
    }


    class FilterRequestHandler : ResourceRequestHandler
    {
        protected override IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // The comparison is exact and case-sensitive, so any other MIME type, or a differently
            // cased one, gets the base filter.
            if (response.MimeType == "text/html")
            {
                return new ValvavelAPIInjectionFilter(Properties.Resources.cssFilter, ValvavelAPIInjectionFilter.Locations.head);
            }
            return base.GetResourceResponseFilter(chromiumWebBrowser, browser, frame, request, response);
        }
    }

}
