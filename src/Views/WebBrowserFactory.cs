/*
 * Creates an embedded browser control for a requested engine type. When the requested control is
 * not available or cannot be built, it falls back to the IE-based MyWebBrowser.
 * LastCreatedBrowserType records the type of the most recent creation that did not throw.
 */
using System;
using FTM.Shared;
using FTM.UI.Common;
using FTM.Research.Views.SearchView;

namespace FTM.Research.Views
{
    public class WebBrowserFactory
    {
        public static WebBrowserType LastCreatedBrowserType { get; set; }

        public static IMyWebBrowser CreateWebBrowser(WebBrowserType type)
        {
            IMyWebBrowser webBrowser = null;
            try
            {
                switch (type)
                {
                    case WebBrowserType.IE:
                        webBrowser = new MyWebBrowser();
                        break;
                    // The Cef types and NONE build nothing, so the result for them is null.
                    case WebBrowserType.CefWinForm:
                    case WebBrowserType.CefWpf:
                    case WebBrowserType.NONE:
                        break;
                    case WebBrowserType.EdgeWinForm:
                        webBrowser = new WebView2WinForm();
                        break;
                    case WebBrowserType.EdgeWPF:
                        webBrowser = new WebView2WPF();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
                // This line is reached only when nothing threw, so an unknown type leaves the last
                // type unchanged. A type that built nothing is still recorded.
                LastCreatedBrowserType = type;
            }
            catch
            {
                //we still want to return something
            }
            return webBrowser;
        }

        public static IMyWebBrowser CreateWebBrowserOrDefault(WebBrowserType type)
        {
            IMyWebBrowser webBrowser;

            // default(WebBrowserType) is the enum's zero value. CreateWebBrowser returns null for
            // the Cef types, so those branches also end at the IE fallback. EdgeWPF is never
            // attempted here.
            if ((type == WebBrowserType.CefWpf && Utils.IsCEFInstalled() )
                || (type == default(WebBrowserType) && Utils.IsCefWinFormInstalled())
                || type == WebBrowserType.EdgeWinForm)
            {
                webBrowser = CreateWebBrowser(type);
                if (webBrowser != null)
                {
                    if (type == WebBrowserType.EdgeWinForm)
                    {
                        // A new Edge control is loaded with a blank page and has its history
                        // cleared before it is returned.
                        webBrowser.Navigate("about:blank");
                        webBrowser.ClearHistory();
                    }

                    return webBrowser;
                }
            }

            webBrowser = CreateWebBrowser(WebBrowserType.IE);
            return webBrowser;
        }
    }
}
