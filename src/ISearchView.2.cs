/*
 * Contract for the web search view, built on the browser view interface. Because it is COM-visible
 * as an IDispatch interface, its members can be called late-bound by name through COM automation.
 * It covers searching, page text selection, the address bar, image scraping, errors, help popups,
 * printing and messages.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FTM.UI.Common.CEF;

namespace FTM.Research
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISearchView : IBrowserView
    {
        bool NeedsToRefreshWebBrowser { get; set; }
        void NewSearch();
        void SelectWebPageText(string text);
        void DeselectWebPageText();

        bool AddressBarVisible { get; set; }
        void EnableImageScrape(bool p);
        void Error(bool enabled);
        void PopupInstructions(WebSearchHelpDialog.HelpPageEnum helpPage);
        void ReceiveFocus();
        void PrintSearchResults();
        void ShowMessage(string title, string msg);
        void Register();
        void CheckUsageAvailabilityOfUsingBrowserType();
        
    }
}
