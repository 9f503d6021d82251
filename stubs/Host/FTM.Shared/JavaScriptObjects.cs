// Stand-in for the host's FTM.Shared.JavaScriptObjects: script-facing interfaces of the search page adaptors.
using TaldaTor.Shared.Interfaces;

namespace FTM.Shared.JavaScriptObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFindMyPastSearchServiceAdaptor
    {
        string FmpGetInitialSearchData();
        string FmpGetInitialSearchRequest();
        void FmpSendSearchRequest(string request);
        string FmpGetResults();
        void FmpSendIdForResultsDetail(string request);
        void FmpSendHintsSearchRequest(string request);
        string FmpGetHintsResults();
        void ViewHint(IPerson person, bool ignoredHints = false);
    }
}
