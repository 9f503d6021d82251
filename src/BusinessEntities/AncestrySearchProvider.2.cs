/*
 * Customizes an embedded MSHTML browser for a search provider by implementing the
 * IDocHostUIHandler callbacks. The browser calls these with COM HRESULT returns: S_OK means the
 * host handled the request, S_FALSE lets the browser's default behaviour run, and E_NOTIMPL leaves
 * the callback to the browser. Context menus, host info, accelerators and script access all read
 * settings from the inherited host field, so Host must be assigned before the browser calls in.
 * TranslateUrl rewrites outgoing addresses to carry an ftm=1 query parameter, skipping script,
 * about: and download-style links.
 */
using System;
using System.Windows.Forms;
using FTM.NativeMethods;
using FTM.Shared;
using FTM.UnsafeNativeMethods;

namespace FTM.Research.BusinessEntities
{
    internal class AncestrySearchProvider : SearchProvider, IDocHostUIHandler
    {
        private const int WM_CHAR = 0x0102;

        public AncestrySearchProvider(int id, string name, string label, ProviderType type)
            : base(id, name, label, type)
        {
        }

        /// <summary>
        /// S_FALSE lets the browser show its own context menu when the host allows it; otherwise
        /// the host's menu is shown at the click point and S_OK suppresses the browser's menu.
        /// </summary>
        int IDocHostUIHandler.ShowContextMenu(int dwID, POINT pt, object pcmdtReserved, object pdispReserved)
        {
            if (host.IsWebBrowserContextMenuEnabled)
            {
                return HResult.S_FALSE;
            }

            host.ShowContextMenu(pt.x, pt.y);
            return HResult.S_OK;
        }

        int IDocHostUIHandler.GetHostInfo(DOCHOSTUIINFO info)
        {
            info.dwDoubleClick = 0;
            // The base flags are assigned rather than ORed, so any flags passed in are replaced;
            // the scrollbar and visual-style bits below are then added on top.
            info.dwFlags = 2097152 | 16;

            const int docflagScrollbarsEnable = 0x80;
            const int docflagScrollbarsDisable = 0x8;

            // Exactly one of each enable/disable pair is set, for scrollbars from the host setting
            // and for visual styles from whether the application renders with them.
            if (host.ScrollBarsEnabled)
            {
                info.dwFlags |= docflagScrollbarsEnable;
            }
            else
            {
                info.dwFlags |= docflagScrollbarsDisable;
            }

            const int docflagVisualStyleEnable = 0x00040000;
            const int docflagVisualStyleDisable = 0x00080000;

            if (Application.RenderWithVisualStyles)
            {
                info.dwFlags |= docflagVisualStyleEnable;
            }
            else
            {
                info.dwFlags |= docflagVisualStyleDisable;
            }

            return HResult.S_OK;
        }

        /// <summary>
        /// Returning S_FALSE tells the browser the host shows no menus or toolbars of its own, so
        /// the browser keeps its default UI.
        /// </summary>
        int IDocHostUIHandler.ShowUI(
            int dwID,
            IOleInPlaceActiveObject activeObject,
            IOleCommandTarget commandTarget,
            IOleInPlaceFrame frame,
            IOleInPlaceUIWindow doc)
        {
            return HResult.S_FALSE;
        }

        int IDocHostUIHandler.HideUI()
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.UpdateUI()
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.EnableModeless(bool fEnable) { return HResult.E_NOTIMPL; }
        int IDocHostUIHandler.OnDocWindowActivate(bool fActivate) { return HResult.E_NOTIMPL; }
        int IDocHostUIHandler.OnFrameWindowActivate(bool fActivate) { return HResult.E_NOTIMPL; }

        int IDocHostUIHandler.ResizeBorder(
            COMRECT rect,
            IOleInPlaceUIWindow doc,
            bool fFrameWindow)
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.TranslateAccelerator(
            ref MSG msg,
            ref Guid group,
            int nCmdID)
        {
            if (!host.WebBrowserShortcutsEnabled)
            {
                // The key code from wParam is ORed with the current modifier state to give a Keys
                // value; for example P (0x50) with Control (0x20000) gives 0x20050, which equals
                // Shortcut.CtrlP and is swallowed.
                int keyData = ((IntPtr) msg.wParam).ToInt32() | (int) Control.ModifierKeys;

                // WM_CHAR messages carry characters rather than key codes, so they always pass
                // through; S_OK here stops the browser from acting on a defined shortcut.
                if (msg.message != WM_CHAR &&
                    Enum.IsDefined(typeof(Shortcut), keyData))
                {
                    return HResult.S_OK;
                }
            }

            // When shortcuts are enabled, or the keys match no Shortcut value, the browser handles
            // them as usual.
            return HResult.S_FALSE;
        }

        int IDocHostUIHandler.GetOptionKeyPath(string[] pbstrKey, int dw)
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.GetDropTarget(IOleDropTarget pDropTarget, out IOleDropTarget ppDropTarget)
        {
            ppDropTarget = null;
            return HResult.E_NOTIMPL;
        }

        /// <summary>
        /// Exposes the host's ObjectForScripting to page script as window.external, returning S_OK
        /// whatever that object holds.
        /// </summary>
        int IDocHostUIHandler.GetExternal(out object ppDispatch)
        {
            ppDispatch = host.ObjectForScripting;
            return HResult.S_OK;
        }

        int IDocHostUIHandler.TranslateUrl(int dwTranslate, string strURLIn, out string pstrURLOut)
        {
            // This hook is called
            // a) When navigating to a link from within a browser - Behaviour is that of the actual TranslateURL
            // b) When navigating to urls via the Navigate() function
            try
            {
                // Relative or malformed addresses make the Uri constructor throw; the catch below
                // then falls through to S_FALSE, leaving the address unchanged.
                var uri = new Uri(strURLIn);
                if (UnderstandsQueryParams(uri))
                {
                    string delimiter = string.Empty;
                    // The parameter is joined with ? when there is no query yet and with &
                    // otherwise.
                    if (uri.Query == string.Empty)
                    {
                        delimiter = "?";
                    }
                    else
                    {
                        delimiter = "&";
                    }

                    // This is a plain substring test on the query, so any query already containing
                    // the text ftm=1 is passed through untouched and the parameter is never added
                    // twice.
                    if (!uri.Query.Contains("ftm=1"))
                    {
                        // The parameter goes before any #fragment: x/a#top has no query, so it
                        // becomes x/a?ftm=1#top.
                        int hashIndex = strURLIn.IndexOf('#');
                        string baseUrl = hashIndex >= 0 ? strURLIn.Substring(0, hashIndex) : strURLIn;
                        string fragment = hashIndex >= 0 ? strURLIn.Substring(hashIndex) : string.Empty;
                        pstrURLOut = string.Format("{0}{1}ftm=1{2}", baseUrl, delimiter, fragment);
                        return HResult.S_OK;
                    }
                }
            }
            catch (Exception)
            {
                //Should not happen but then it's okay because we pass our 
                //default behavior down to our parent WebBrowser.
            }

            // A null output with S_FALSE tells the browser to navigate to the original address.
            pstrURLOut = null;
            return HResult.S_FALSE;
        }

        /// <summary>
        /// Make sure we don't add arguments to things that do not accept it
        /// as it can ruin our ability to see the site.
        /// </summary>
        private bool UnderstandsQueryParams(Uri uri)
        {
            string uriString = uri.ToString();
            if (uri.Scheme == "javascript")
            {
                return false;
            }

            if (uriString.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // The test runs on the full string form of the address, so a listed extension followed
            // by a query or fragment is not recognised and the parameter is still added.
            if (IsFileUrl(uriString))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches by case-insensitive suffix only: an address ending in .PDF counts, while one
        /// ending in .pdf?id=1 does not.
        /// </summary>
        private static bool IsFileUrl(string url)
        {
            string[] noAdd = new string[] { ".exe", ".zip", ".pdf", ".doc", ".xls", ".ppt", ".ocx", ".cab"};
            foreach (string ext in noAdd)
            {
                if (url.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        int IDocHostUIHandler.FilterDataObject(
            System.Runtime.InteropServices.ComTypes.IDataObject pDO,
            out System.Runtime.InteropServices.ComTypes.IDataObject ppDORet)
        {
            // S_FALSE with a null result leaves the data object the browser offers for clipboard
            // or drag unchanged.
            ppDORet = null;
            return HResult.S_FALSE;
        }
    }
}
