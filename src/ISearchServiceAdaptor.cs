using System;
using System.Windows.Forms;

namespace FTM.Research
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISearchServiceAdaptor
    {
        void DocumentComplete(WebBrowser browser, bool navigated);
        void NavigateToInitialState();
        bool CurrentStateIsInitialState();
        Uri GetCurrentPageExternalLocation();
    }
}
