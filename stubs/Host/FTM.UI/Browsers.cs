// Stand-in for the host's WebView2 browser controls (FTM.UI.Common) and FTM.UI.Common.Properties resources. The browsers are
// plain renderers: they record where they were sent (with a back history) and the script calls they get, read the title of
// local pages, and run nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace FTM.UI.Common
{
    /// <summary>The WebView2 browser control (WinForms host).</summary>
    public class WebView2WinForm : UserControl, IWebView2Browser
    {
        readonly Stack<Uri> _back = new Stack<Uri>();
        string _title;

        public Uri Url { get; private set; } = new Uri("about:blank");
        public Uri Url2 => Url;
        /// <summary>The shown page's document (its HTML) as a caller gives it, the stand-in fetching nothing; kept in the browser's cache under the page's address.</summary>
        public string PageDocument { set => WebServiceProxies.API3.ServiceProvider.WinInetAPI.Cache(Url?.AbsoluteUri, value); }
        public bool IsWebBrowserContextMenuEnabled { get; set; } = true;
        public bool WebBrowserShortcutsEnabled { get; set; } = true;
        public bool ScrollBarsEnabled { get; set; } = true;
        public HtmlDocument Document => null;
        public object ObjectForScripting { get; set; }

        public void Navigate(string url)
        {
            var uri = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u : new Uri(Path.GetFullPath(url));
            if (Url != null && Url.ToString() != "about:blank") _back.Push(Url);
            Show(uri);
        }

        void Show(Uri uri)
        {
            Url = uri;
            _title = null;
            if (uri.IsFile && File.Exists(uri.LocalPath))
            {
                var m = Regex.Match(File.ReadAllText(uri.LocalPath), @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (m.Success) _title = System.Net.WebUtility.HtmlDecode(m.Groups[1].Value.Trim());
            }
        }

        public bool GoBack()
        {
            if (_back.Count == 0) return false;
            Show(_back.Pop());
            return true;
        }

        public void Refresh(WebBrowserRefreshOption option) => Show(Url);
        public void ClearHistory() => _back.Clear();
        /// <summary>The script calls the browser got (name, arguments), oldest first; the page's scripts don't run here.</summary>
        public List<KeyValuePair<string, object[]>> ScriptCalls { get; } = new List<KeyValuePair<string, object[]>>();

        public object InvokeScript(string scriptName, params object[] args)
        {
            lock (ScriptCalls) ScriptCalls.Add(new KeyValuePair<string, object[]>(scriptName, args));
            return null;
        }

        public string GetDocumentTitle() => _title;

        public void ShowContextMenu(int x, int y) => ContextMenuStrip?.Show(this, PointToClient(new Point(x, y)));
    }

    /// <summary>The WebView2 browser control as hosted in WPF; the same renderer.</summary>
    public class WebView2WPF : WebView2WinForm { }
}

namespace FTM.UI.Common.Properties
{
    /// <summary>The common UI images; blank placeholders of the right size.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>();

        static Bitmap Get(string name)
        {
            lock (_images)
            {
                if (!_images.TryGetValue(name, out var image)) _images[name] = image = new Bitmap(16, 16);
                return image;
            }
        }

        public static Bitmap Leaf_hint_small => Get(nameof(Leaf_hint_small));
        public static Bitmap Leaf_hint_small_offline => Get(nameof(Leaf_hint_small_offline));
        public static Bitmap FS_icon_small => Get(nameof(FS_icon_small));
        public static Bitmap FS_icon_small_offline => Get(nameof(FS_icon_small_offline));
        public static Bitmap FindmypastHintImageLeaf => Get(nameof(FindmypastHintImageLeaf));
        public static Bitmap FindmypastHintImageLeafOffline => Get(nameof(FindmypastHintImageLeafOffline));
    }
}
