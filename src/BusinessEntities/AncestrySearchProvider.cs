/*
 * A search provider that also implements IDocHostUIHandler, so a web browser control given this
 * object consults it while hosting a page. The context menu and shortcut keys follow the host's
 * settings, and the host info flags follow the scrollbar and visual-style settings.
 * window.external is the host's ObjectForScripting, and TranslateUrl adds ftm=1 to addresses that
 * can take a query. Most other callbacks return E_NOTIMPL or S_FALSE, so MSHTML keeps its own
 * behaviour for them. Every callback that reads the inherited host field needs Host assigned
 * before the browser calls it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using FTM.NativeMethods;
using FTM.UnsafeNativeMethods;

namespace FTM.Research.BusinessEntities
{
    class AncestrySearchProvider : SearchProvider, FTM.UnsafeNativeMethods.IDocHostUIHandler
    {
        public AncestrySearchProvider(int id, string name, string label, ProviderType type) : base(id, name, label, type) { }

        #region IDocHostUIHandler Members

        /// <summary>
        /// S_FALSE lets MSHTML show its default menu; otherwise the host shows its own menu at the
        /// click point and S_OK suppresses the default one.
        /// </summary>
        int IDocHostUIHandler.ShowContextMenu(int dwID, POINT pt, object pcmdtReserved, object pdispReserved)
        {
            // Determine whether we need to enable or disable the WebBrowser's context menu based
            // on its IsWebBrowserContextMenuEnabled property.
            if (host.IsWebBrowserContextMenuEnabled)
            {
                return HResult.S_FALSE;
            }

            // Display our context menu.
            host.ShowContextMenu(pt.x, pt.y);
            return HResult.S_OK;
        }

        int IDocHostUIHandler.GetHostInfo(DOCHOSTUIINFO info)
        {
            info.dwDoubleClick = 0;

            // Configure the viewing flags.
            info.dwFlags = (int)DOCHOSTUIFLAG.DISABLE_SCRIPT_INACTIVE | (int)DOCHOSTUIFLAG.NO3DOUTERBORDER;

            // The flags always include DISABLE_SCRIPT_INACTIVE and NO3DOUTERBORDER, plus exactly
            // one scrollbar flag and exactly one theme flag chosen below.
            if (host.ScrollBarsEnabled)
            {
                info.dwFlags |= (int)DOCHOSTUIFLAG.FLAT_SCROLLBAR;
            }
            else
            {
                info.dwFlags |= (int)DOCHOSTUIFLAG.SCROLL_NO;
            }

            // Apply the currently selected visual theme.
            if (Application.RenderWithVisualStyles)
            {
                info.dwFlags |= (int)DOCHOSTUIFLAG.THEME;
            }
            else
            {
                info.dwFlags |= (int)DOCHOSTUIFLAG.NOTHEME;
            }

            return HResult.S_OK;
        }

        int IDocHostUIHandler.ShowUI(int dwID, IOleInPlaceActiveObject activeObject, IOleCommandTarget commandTarget, IOleInPlaceFrame frame, IOleInPlaceUIWindow doc)
        {
            // Return S_FALSE to let MSHTML display its own UI.
            return HResult.S_FALSE;
        }

        /// <summary>
        /// This and the other callbacks that return E_NOTIMPL leave the matching behaviour to
        /// MSHTML.
        /// </summary>
        int IDocHostUIHandler.HideUI()
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.UpdateUI()
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.EnableModeless(bool fEnable)
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.OnDocWindowActivate(bool fActivate)
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.OnFrameWindowActivate(bool fActivate)
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.ResizeBorder(COMRECT rect, IOleInPlaceUIWindow doc, bool fFrameWindow)
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.TranslateAccelerator(ref MSG msg, ref Guid group, int nCmdID)
        {
            // Determine whether we need to enable or disable the WebBrowser's accelerator keys
            // based on its WebBrowserShortcutsEnabled property.

            if (!host.WebBrowserShortcutsEnabled)
            {
                // Combines the virtual key in wParam with the modifiers held now; for example, N
                // with Control held equals Shortcut.CtrlN, which is defined, so that key is
                // swallowed.
                int keyCombination = (int)msg.wParam | (int)Control.ModifierKeys;
                if (msg.message != (int)Msgs.WM_CHAR &&
                    Enum.IsDefined(typeof(Shortcut), keyCombination))
                {
                    // S_OK tells MSHTML the key was handled, so the browser never acts on it;
                    // WM_CHAR messages are excluded so typed characters still reach the page.
                    return HResult.S_OK;
                }
            }
            // S_FALSE lets MSHTML process the key normally.
            return HResult.S_FALSE;
        }

        int IDocHostUIHandler.GetOptionKeyPath(string[] pbstrKey, int dw)
        {
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.GetDropTarget(IOleDropTarget pDropTarget, out IOleDropTarget ppDropTarget)
        {
            ppDropTarget = null;
            // A null target with E_NOTIMPL leaves MSHTML on its own drop target.
            return HResult.E_NOTIMPL;
        }

        int IDocHostUIHandler.GetExternal(out object ppDispatch)
        {
            // Script in the page reaches the host's ObjectForScripting as window.external.
            ppDispatch = host.ObjectForScripting;
            return HResult.S_OK;
        }

        int IDocHostUIHandler.TranslateUrl(int dwTranslate, string strURLIn, out string pstrURLOut)
        {
            // Any parse failure, such as a relative address, is swallowed and the address is left
            // unchanged.
            try
            {
                var uri = new Uri(strURLIn);
                if (UnderstandsQueryParams(uri))
                {
                    string moreParams = string.Empty;
                    if (uri.Query == string.Empty)
                    {
                        moreParams = "?";
                    }
                    else
                    {
                        moreParams = "&";
                    }

                    if (!uri.Query.Contains("ftm=1"))
                    {
                        int hashIndex = strURLIn.IndexOf('#');
                        string fragment = hashIndex >= 0 ? strURLIn.Substring(hashIndex) : string.Empty;
                        string baseUrl = hashIndex >= 0 ? strURLIn.Substring(0, hashIndex) : strURLIn;
                        pstrURLOut = string.Format("{0}{1}ftm=1{2}", baseUrl, moreParams, fragment);
                        return HResult.S_OK;
                    }
                }
            }
            catch
            {
            }

            // S_FALSE with a null output tells MSHTML to use the original address.
            pstrURLOut = null;
            return HResult.S_FALSE;
        }

        /// <summary>
        /// Rejects javascript: addresses, about: pages and addresses ending in a listed download
        /// extension; every other address gets the parameter.
        /// </summary>
        private bool UnderstandsQueryParams(Uri uri)
        {
            string url = uri.ToString();
            if (uri.Scheme == "javascript")
            {
                return false;
            }

            if (url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (IsFileUrl(url))
            {
                return false;
            }

            return true;
        }

        private bool IsFileUrl(string url)
        {
            string[] extensions = new string[] { ".exe", ".zip", ".pdf", ".doc", ".xls", ".ppt", ".ocx", ".cab" };
            foreach (string extension in extensions)
            {
                // The match is against the end of the whole address and ignores case, so
                // ".../report.PDF" counts.
                if (url.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        int IDocHostUIHandler.FilterDataObject(System.Runtime.InteropServices.ComTypes.IDataObject pDO, out System.Runtime.InteropServices.ComTypes.IDataObject ppDORet)
        {
            ppDORet = null;
            // S_FALSE with a null result leaves the data object as MSHTML supplied it.
            return HResult.S_FALSE;
        }

        #endregion
    }
}
