/*
 * Every request, plugin and plugin-crash callback hands straight back to the base
 * CefRequestHandler. Navigation and resource loading therefore follow the library's default
 * decisions.
 */
using Xilium.CefGlue;

namespace WinPlayer.Browser
{
    internal class WebRequestHandler : CefRequestHandler
    {
        protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool isRedirect)
        {
            request.GetHeaderMap();

            // Returning the base result keeps the default choice on whether this navigation is
            // cancelled.
            return base.OnBeforeBrowse(browser, frame, request, isRedirect);
        }


        protected override bool OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            return base.OnBeforeResourceLoad(browser, frame, request);
        }

        protected override bool OnBeforePluginLoad(CefBrowser browser, string url, string policyUrl, CefWebPluginInfo info)
        {
            return base.OnBeforePluginLoad(browser, url, policyUrl, info);
        }

        protected override void OnPluginCrashed(CefBrowser browser, string pluginPath)
        {
            base.OnPluginCrashed(browser, pluginPath);
        }
    }
}
