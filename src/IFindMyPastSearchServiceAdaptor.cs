/*
 * Contract of the Findmypast search adaptor: the calls its local search pages make by name through
 * the browser's scripting object, and ViewHint, which the search presenter calls.
 */
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFindMyPastSearchServiceAdaptor : ISearchServiceAdaptor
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
