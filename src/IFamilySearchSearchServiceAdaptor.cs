/*
 * Declares the second adaptor's script-callable contract over the shared base; every member
 * exchanges only strings, and all names except NewSearch carry the Fs prefix.
 */
namespace FTM.Research
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFamilySearchSearchServiceAdaptor : ISearchServiceAdaptor
    {
        string FsGetInitialData();
        void FsSendSearchData(string searchRequestData, string searchType);
        string FsGetResultsRequest();
        void FsSendIdForResultsDetail(string gid);
        /// <summary>
        /// NewSearch is declared here and in the other derived interface rather than in the base,
        /// so a caller holding only the base type cannot reach it.
        /// </summary>
        void NewSearch();
        string FsGetPlaceSuggestions(string uncompletedString);
        string FsGetHintsRequest();
        string FsGetHintsTitle();
        string FsGetSearchNameHints();
        string FsGetSessionStorageItem(string key);
        void FsSetSessionStorageItem(string key, string value);
    }
}
