/*
 * Contract for the web search view, extending IBrowserView with searches, page-text selection,
 * image scraping, printing, messages, help popups and reactions to preference changes. ComVisible
 * together with InterfaceIsIDispatch exposes it to COM as a dispatch-only interface, so its
 * members are reached by late binding, by name.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FTM.Shared;
using FTM.Shared.Interfaces;
using FTM.UI.Common;

namespace FTM.Research
{
	/// <summary>
	/// ISearchView interface.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISearchView : IBrowserView
    {
		bool NeedsToRefreshWebBrowser { get; set; }
        void NewSearch();
        void SelectWebPageText( string text );
        void DeselectWebPageText();
        bool AddressBarVisible { get; set; }
        void EnableImageScrape( bool p );
        void Error( bool enabled );

        /// <summary>
        /// Tell the view to PopupInstructions
        /// </summary>
        void PopupInstructions( WebSearchHelpDialog.HelpPageEnum helpPage );

        /// <summary>
        /// Tell the view setup and give it focus
        /// </summary>
        void ReceiveFocus();

        /// <summary>
        /// Tells the view to print
        /// </summary>
        void PrintSearchResults();

        void ShowMessage(string title, string msg);

        void Register();

        void CheckUsageAvailabilityOfUsingBrowserType();

        void PreferencesChanged(ProgramSettingsInfoChanged.SettingsChanged info);

        /// <summary>
        /// Set the checked text size menu item
        /// </summary>
        /// <param name="currItem">a zero based index of the currently selcted TextSizeToolStrip menu item</param>
        void SetTextSizeToolStripMenuItem(Int32 currItem);
        void OnPrepareData();
        /// <summary>
        /// Nullable, so a view can answer with no ready state at all instead of one of the
        /// WebBrowserReadyState values.
        /// </summary>
        WebBrowserReadyState? WebReadyState{ get; }
	}
}
