/*
 * Declares the base contract that the adaptor interfaces extend: browser document-complete and
 * navigating callbacks, plus queries about an initial state and the current page's external
 * location.
 */
using System;
using System.Windows.Forms;

namespace FTM.Research
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISearchServiceAdaptor
    {
        void DocumentComplete(FTM.Shared.IMyWebBrowser browser, bool navigated);
        void Navigating(Uri uri);
        void NavigateToInitialState();
        bool CurrentStateIsInitialState();
        Uri GetCurrentPageExternalLocation();
    }
}
