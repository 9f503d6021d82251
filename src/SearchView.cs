/*
 * Web pane of the research screen. It holds the embedded browser, made by WebBrowserFactory for
 * the engine the program settings ask for, and an address bar with back, refresh, new search,
 * open-outside, print and text-size buttons. Navigation steps go to the presenter: navigation
 * start, navigated and document completed (which drive the provider adaptors and the load-wait
 * indicator), text selected with the mouse while clipping, and clicked images while image
 * clipping is on. A WebBrowser reports the steps through its events; for a browser without such
 * events, which loads a page as it is sent there, the view reports them itself around each call.
 * Calls from other threads are moved onto the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using FTM.Connectivity;
using FTM.Research.Properties;
using FTM.Research.Views;
using FTM.Research.Views.SearchView;
using FTM.Shared;
using static FTM.UI.Common.ProgramSettingsInfoChanged;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace FTM.Research
{
    [ToolboxItem(false)]
    [SmartPart]
    public partial class SearchView : UserControl, ISearchView
    {
        private SearchViewPresenter _presenter;
        private IMyWebBrowser _browser;
        private bool _imageScrapeEnabled;
        /// <summary>Made once: closing it only hides it while it has its owner.</summary>
        private WebSearchHelpWindow _helpWindow;

        public SearchView()
        {
            InitializeComponent();
            _printButton.Text = GlobalStrings.Print;

            CheckUsageAvailabilityOfUsingBrowserType();
            SetTextSizeToolStripMenuItem(Properties.Settings.Default.BrowserFontSize);
        }

        [CreateNew]
        public SearchViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        #region IBrowserView

        public IMyWebBrowser Browser => _browser;

        /// <summary>
        /// Navigation typed by the user needs a connection, so the address bar follows it.
        /// </summary>
        public ConnectionState ConnectionState
        {
            set { RunOnUi(() => _addressBar.Enabled = _address.Enabled = value != ConnectionState.Disconnected); }
        }

        public void Navigate(string url)
        {
            RunOnUi(() =>
            {
                _errorLabel.Visible = false;
                _address.Text = url;
                Uri target;
                Drive(Uri.TryCreate(url, UriKind.Absolute, out target) ? target : null, b => b.Navigate(url));
            });
        }

        /// <summary>
        /// Shows or hides the loading indicator.
        /// </summary>
        public void Wait(bool wait)
        {
            RunOnUi(() =>
            {
                _waitLabel.Visible = wait;
                UseWaitCursor = wait;
            });
        }

        #endregion

        #region ISearchView

        public bool NeedsToRefreshWebBrowser { get; set; }

        public bool AddressBarVisible
        {
            get { return _addressBar.Visible; }
            set { _addressBar.Visible = _address.Visible = value; }
        }

        /// <summary>Other browsers report their navigation through Drive: loading from its start until the document completed.</summary>
        public WebBrowserReadyState? WebReadyState => _browser is WebBrowser webBrowser ? webBrowser.ReadyState : _browser == null ? (WebBrowserReadyState?)null : _loading ? WebBrowserReadyState.Loading : WebBrowserReadyState.Complete;

        private bool _loading;

        public void NewSearch()
        {
            _presenter.OnNewSearch();
        }

        public void SelectWebPageText(string text)
        {
            _presenter.SelectWebPageText(text);
        }

        public void DeselectWebPageText()
        {
            _presenter.DeselectWebPageText();
        }

        public void EnableImageScrape(bool p)
        {
            _imageScrapeEnabled = p;
        }

        public void Error(bool enabled)
        {
            RunOnUi(() =>
            {
                _errorLabel.Text = string.Format(Resources.CannotNavigateTo, _address.Text);
                _errorLabel.Visible = enabled;
                if (enabled)
                    Wait(false);
            });
        }

        public void PopupInstructions(WebSearchHelpDialog.HelpPageEnum helpPage)
        {
            RunOnUi(() =>
            {
                if (_helpWindow == null)
                    _helpWindow = WebSearchHelpWindow.CreateWithOwnerHandle(FTMApplicationContext.Instance.MainForm.Handle);
                _helpWindow.HelpPage = helpPage;
                _helpWindow.HideSearchHelp = !FTM.Shared.Settings.Default.ShowSearchHelp;
                _helpWindow.ShowDialog();
            });
        }

        public void ReceiveFocus()
        {
            if (NeedsToRefreshWebBrowser && _browser?.Url != null)
            {
                NeedsToRefreshWebBrowser = false;
                _browser.Refresh(WebBrowserRefreshOption.Completely);
            }
            (_browser as Control)?.Focus();
        }

        public void PrintSearchResults()
        {
            RunOnUi(() =>
            {
                if (_browser is WebBrowser webBrowser && webBrowser.Document != null)
                    webBrowser.ShowPrintDialog();
                else
                    _browser?.InvokeScript("print");
            });
        }

        public void ShowMessage(string title, string msg)
        {
            RunOnUi(() => MessageBox.Show(this, msg, title));
        }

        public void Register()
        {
            _presenter.Register();
        }

        /// <summary>
        /// Makes a new browser when the engine chosen in the settings is not the one in use. The
        /// new browser takes over the scripting object and the page of the old one.
        /// </summary>
        public void CheckUsageAvailabilityOfUsingBrowserType()
        {
            var wanted = FTM.Shared.Settings.Default.UseChromium ? WebBrowserType.EdgeWinForm : WebBrowserType.IE;
            if (_browser != null && WebBrowserFactory.LastCreatedBrowserType == wanted)
                return;

            var old = _browser;
            var browser = WebBrowserFactory.CreateWebBrowserOrDefault(wanted);
            if (browser == null || ReferenceEquals(browser, old))
                return;

            if (old != null)
            {
                browser.ObjectForScripting = old.ObjectForScripting;
                Unhook(old);
                var oldControl = old as Control;
                if (oldControl != null)
                {
                    _browserPanel.Controls.Remove(oldControl);
                    oldControl.Dispose();
                }
            }

            _browser = browser;
            Hook(browser);
            if (browser is Control control)
            {
                control.Dock = DockStyle.Fill;
                _browserPanel.Controls.Add(control);
            }

            if (old?.Url != null)
                Drive(old.Url, b => b.Navigate(old.Url.AbsoluteUri));
        }

        public void PreferencesChanged(SettingsChanged info)
        {
            SetTextSizeToolStripMenuItem(Properties.Settings.Default.BrowserFontSize);
        }

        public void SetTextSizeToolStripMenuItem(int currItem)
        {
            for (int i = 0; i < _textSize.DropDownItems.Count; i++)
                ((ToolStripMenuItem)_textSize.DropDownItems[i]).Checked = i == currItem;
        }

        /// <summary>
        /// Data for the page is about to be prepared: any old error goes and the wait shows.
        /// </summary>
        public void OnPrepareData()
        {
            Error(false);
            Wait(true);
        }

        #endregion

        #region Browser events

        private void Hook(IMyWebBrowser browser)
        {
            if (browser is WebBrowser webBrowser)
            {
                webBrowser.Navigating += WebBrowser_Navigating;
                webBrowser.Navigated += WebBrowser_Navigated;
                webBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;
            }
        }

        private void Unhook(IMyWebBrowser browser)
        {
            if (browser is WebBrowser webBrowser)
            {
                webBrowser.Navigating -= WebBrowser_Navigating;
                webBrowser.Navigated -= WebBrowser_Navigated;
                webBrowser.DocumentCompleted -= WebBrowser_DocumentCompleted;
            }
        }

        private void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            e.Cancel = !BrowserNavigating(e.Url);
        }

        private void WebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            BrowserNavigated(e.Url);
        }

        /// <summary>
        /// After the page has loaded, mouse-up and click on the page are watched for clipping.
        /// </summary>
        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            var document = (sender as WebBrowser)?.Document;
            if (document != null)
            {
                document.MouseUp -= Document_MouseUp;
                document.MouseUp += Document_MouseUp;
                document.Click -= Document_Click;
                document.Click += Document_Click;
            }

            BrowserDocumentCompleted();
        }

        /// <summary>
        /// Runs a browser call. A WebBrowser reports the navigation through its events; for any
        /// other browser the steps are reported here, before and after the call.
        /// </summary>
        private void Drive(Uri target, Action<IMyWebBrowser> call)
        {
            var browser = _browser;
            if (browser == null)
                return;

            if (browser is WebBrowser)
            {
                call(browser);
                return;
            }

            if (!BrowserNavigating(target))
                return;

            call(browser);
            if (browser.Url != null)
                BrowserNavigated(browser.Url);
            BrowserDocumentCompleted();
        }

        /// <summary>
        /// Returns false when the presenter does not allow navigating now.
        /// </summary>
        private bool BrowserNavigating(Uri url)
        {
            if (_presenter == null)
                return true;

            if (!_presenter.CanNavigate)
                return false;

            _loading = !(_browser is WebBrowser);
            _presenter.BrowserStartNavigating();
            if (url != null)
                _presenter.Navigating(url);
            if (_presenter.ShowMainWait)
                Wait(true);
            return true;
        }

        private void BrowserNavigated(Uri url)
        {
            if (_presenter == null)
                return;

            _address.Text = url?.ToString();
            if (url != null)
                _presenter.WebBrowserNavigatedToUrl(url);
            _presenter.DocumentComplete(_browser, true);
        }

        /// <summary>
        /// Unless the provider's adaptor ends the wait itself, it ends here.
        /// </summary>
        private void BrowserDocumentCompleted()
        {
            _loading = false;
            if (_presenter == null)
                return;

            _presenter.DocumentComplete(_browser);
            if (!_presenter.ServiceAdaptorWillCompletePageLoad())
                _presenter.CompletePageLoad();
        }

        private void Document_MouseUp(object sender, HtmlElementEventArgs e)
        {
            var selected = (sender as HtmlDocument)?.InvokeScript("eval",
                new object[] { "document.selection ? document.selection.createRange().text : window.getSelection().toString()" }) as string;
            if (string.IsNullOrEmpty(selected))
                DeselectWebPageText();
            else
                SelectWebPageText(selected);
        }

        private void Document_Click(object sender, HtmlElementEventArgs e)
        {
            if (!_imageScrapeEnabled)
                return;

            var element = (sender as HtmlDocument)?.GetElementFromPoint(e.ClientMousePosition);
            if (element != null && string.Equals(element.TagName, "IMG", StringComparison.OrdinalIgnoreCase))
            {
                e.ReturnValue = false;
                _presenter.OnImageClick(element);
            }
        }

        #endregion

        private void _address_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                _goButton_Click(sender, e);
        }

        private void _backButton_Click(object sender, EventArgs e)
        {
            Drive(null, b => b.GoBack());
        }

        private void _refreshButton_Click(object sender, EventArgs e)
        {
            Drive(_browser?.Url, b => b.Refresh(WebBrowserRefreshOption.Normal));
        }

        private void _newSearchButton_Click(object sender, EventArgs e)
        {
            NewSearch();
        }

        private void _goButton_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_address.Text))
                _presenter.Navigate(ToAbsoluteUri(_address.Text));
        }

        private void _openInBrowserButton_Click(object sender, EventArgs e)
        {
            _presenter.OpenExternalLocationInBrowser();
        }

        private void _printButton_Click(object sender, EventArgs e)
        {
            PrintSearchResults();
        }

        private void textSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = _textSize.DropDownItems.IndexOf((ToolStripItem)sender);
            Properties.Settings.Default.BrowserFontSize = index;
            SetTextSizeToolStripMenuItem(index);
        }

        private static string ToAbsoluteUri(string text)
        {
            Uri uri;
            return Uri.TryCreate(text, UriKind.Absolute, out uri) ? uri.AbsoluteUri : "http://" + text.Trim();
        }

        private void RunOnUi(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }
    }
}
