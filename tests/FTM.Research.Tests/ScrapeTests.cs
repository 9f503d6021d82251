/*
 * UI tests that drive a shown shell through the research pane's clipping and web-archive paths,
 * then check what ends up in the tree record. Every test starts from OnProviderPage, which opens
 * the sample tree, opens research and waits until the Town Records page has loaded. Later steps
 * act through the items of the last main-menu entry, through the search view and through modal
 * forms answered with ShellRun.Answer. Clip drives the scrape popup from selection to close.
 * Record reads the presenter found by walking the work-item tree. WebMerge reports whether the
 * merge menu item is enabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FTM.Shared;
using Microsoft.Practices.CompositeUI;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using Xunit;

namespace FTM.Research.Tests
{
    /// <summary>Jobs 8 and 9: clipping web text into facts, archiving a web page as media.</summary>
    public class ScrapeTests
    {
        /// <summary>The shell shown with the sample tree, research open on the Town Records provider page.</summary>
        static ShellRun OnProviderPage()
        {
            // Set before the shell is built, so the research pane starts with the search help
            // setting off.
            Settings.Default.ShowSearchHelp = false;
            var run = new ShellRun();
            run.Form.Show();
            run.OpenSampleTree();
            // Single() fails the setup unless the main toolbar holds exactly one ToolStripButton;
            // clicking it opens the research pane.
            run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().PerformClick();
            var list = ShellRun.Find<ListView>(ShellRun.Find<SearchLocationsView>(run.Form));
            // The provider list fills after the click returns, so the test waits for its first
            // item before selecting from it.
            ShellRun.PumpUntil(() => list.Items.Count > 0);
            // Providers are matched by the Name on their SearchProvider tag; items with another
            // kind of tag give null and are passed over. Selecting the item is what starts the
            // browser's navigation.
            list.Items.Cast<ListViewItem>().First(i => (i.Tag as BusinessEntities.SearchProvider)?.Name == "Town Records").Selected = true;
            // Url is null until a navigation has happened, hence the null-conditional host check.
            ShellRun.PumpUntil(() => Browser(run).Url?.Host == "records.example.org");
            return run;
        }

        /// <summary>
        /// Both helpers look the view up afresh on each call, so they follow whatever SearchView
        /// and browser the form holds at that moment.
        /// </summary>
        static SearchView Search(ShellRun run) => ShellRun.Find<SearchView>(run.Form);
        static IMyWebBrowser Browser(ShellRun run) => Search(run).Browser;

        /// <summary>Gives the shown page its document, as the browser stand-in in use takes it.</summary>
        static void SetDocument(ShellRun run, string html)
        {
            // The browser is one of two classes and both take the HTML through a PageDocument
            // property; any other type makes the cast throw.
            if (Browser(run) is MyWebBrowser ie) ie.PageDocument = html;
            else ((FTM.UI.Common.WebView2WinForm)Browser(run)).PageDocument = html;
        }

        /// <summary>
        /// The research menu is taken to be the main menu's last top-level item, and its entries
        /// are found by control name, such as menuMerge or menuEnableClipping.
        /// </summary>
        static ToolStripMenuItem ResearchMenu(ShellRun run, string name) =>
            (ToolStripMenuItem)((ToolStripMenuItem)run.Form.MainMenu.Items[run.Form.MainMenu.Items.Count - 1]).DropDownItems[name];

        /// <summary>
        /// Depth-first search of the CompositeUI work-item tree. The first item of type T in this
        /// work item wins; otherwise the first non-null result from its child work items, taken in
        /// order; otherwise null.
        /// </summary>
        static T Item<T>(WorkItem workItem) where T : class =>
            workItem.Items.Select(i => i.Value).OfType<T>().FirstOrDefault() ?? workItem.WorkItems.Select(w => Item<T>(w.Value)).FirstOrDefault(i => i != null);

        /// <summary>
        /// Throws if no ResearchFactsViewPresenter exists anywhere under the root work item,
        /// because Item then returns null.
        /// </summary>
        static TaldaTor.Shared.Data.Record Record(ShellRun run) => Item<ResearchFactsViewPresenter>(run.Root).Record;

        /// <summary>
        /// The enabled state of the merge item is the tests' signal that something has been
        /// gathered that can be merged.
        /// </summary>
        static bool WebMerge(ShellRun run) => ResearchMenu(run, "menuMerge").Enabled;

        /// <summary>Selects the text in the page, as the page's mouse-up hands it to the search view, and files it through the popup.</summary>
        static void Clip(ShellRun run, string text, string item, string subItem = null)
        {
            // The popup opens after this call returns, so the loop waits until a ScrapePopup is
            // visible.
            Search(run).SelectWebPageText(text);
            ShellRun.PumpUntil(() => Application.OpenForms.OfType<ScrapePopup>().Any(p => p.Visible));
            // Items are named from the fact and part plus a _toolStripMenuItem suffix. Name gives
            // Name_toolStripMenuItem; Birth with Date gives BirthDate_toolStripMenuItem, the
            // sub-item under the Birth entry.
            var entry = (ToolStripMenuItem)Application.OpenForms.OfType<ScrapePopup>().Single().ContextMenuStrip.Items[item + "_toolStripMenuItem"];
            (subItem == null ? entry : entry.DropDownItems[item + subItem + "_toolStripMenuItem"]).PerformClick();
            // Waiting until every ScrapePopup has closed keeps the next Clip from finding this
            // popup as well and failing Single.
            ShellRun.PumpUntil(() => !Application.OpenForms.OfType<ScrapePopup>().Any());
        }

        [Fact]
        public void ToggleScreenScrapeSwitchesClippingOffAndOn()
        {
            using (var run = OnProviderPage())
            {
                var clipping = ResearchMenu(run, "menuEnableClipping");
                Assert.True(clipping.Checked); // a provider page other than Ancestry and FamilySearch starts clipping
                // Each click flips the checked state, so two clicks bring it back to where it
                // started.
                clipping.PerformClick();
                Assert.False(clipping.Checked);
                clipping.PerformClick();
                Assert.True(clipping.Checked);
            }
        }

        [Fact]
        public void ClippedTextBecomesNameBirthDateAndPlaceWithACitationToThePage()
        {
            using (var run = OnProviderPage())
            {
                // Nothing has been clipped yet, so merge starts out disabled.
                Assert.False(WebMerge(run));
                // The doubled space and trailing CRLF are checked below against a single-spaced,
                // trimmed name, so clipping has to normalise whitespace.
                Clip(run, "Edward  Harlow\r\n", "Name");
                Clip(run, "14 Mar 1820", "Birth", "Date");
                Clip(run, "Boston, Massachusetts", "Birth", "Place");

                var person = Record(run).FocusPerson;
                Assert.Equal("Edward Harlow", person.Name.ToString());
                Assert.Equal("Boston, Massachusetts", person.Birth.Place.ToString());
                Assert.Equal(1820, person.Birth.Date.Year);
                // Single requires the date and place clips together to leave exactly one citation
                // on the birth: the page's URL, with the host as its location.
                var citation = ((ICitationContainer)person.Birth).Citations.GetAll().Single();
                Assert.Equal(Browser(run).Url.AbsoluteUri, citation.Url);
                Assert.Equal("records.example.org", citation.Location);
                Assert.True(WebMerge(run));
            }
        }

        [Fact]
        public void EachClipRebuildsTheFactRowsAndDisposesEveryOldOne()
        {
            using (var run = OnProviderPage())
            {
                Clip(run, "Edward Harlow", "Name");
                // Snapshot of the scraped-data table's child controls after the first clip, so
                // they can be checked once the second clip has run.
                var table = ShellRun.Find<ResearchFactsView>(run.Form).Controls.Find("tlpScrapedData", true).Single();
                var rows = table.Controls.Cast<Control>().ToList();
                Clip(run, "14 Mar 1820", "Birth", "Date");

                // Guards against Assert.All passing trivially on an empty list.
                Assert.True(rows.Count > 1);
                // Every control from before the second clip is disposed, so the table is rebuilt
                // rather than added to.
                Assert.All(rows, row => Assert.True(row.IsDisposed));
            }
        }

        [Fact]
        public void AClippedFactTheTreePersonLacksOffersItsSourceToKeepInTheMergeWizard()
        {
            using (var run = OnProviderPage())
            {
                // Sarah Harlow has no death in the tree: the clipped death reaches the wizard without a tree fact beside it.
                var sarah = run.Root.Services.Get<IDataService>().People.Get(19);
                // Raises the same PersonSelected topic the host raises (with a false flag), making
                // this person the focus before clipping.
                run.Root.EventTopics["PersonSelected"].Fire(run, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(sarah, false)), null, Microsoft.Practices.CompositeUI.EventBroker.PublicationScope.Global);
                Clip(run, "1 Jan 1900", "Death", "Date");
                CheckBox keepSources = null;
                bool? kept = null;
                // Registered before the merge click because the wizard is modal. The handler steps
                // past the first page and reads the keep-sources box on the first null-host fact
                // control. Its finally always cancels, so the modal call returns even if a lookup
                // throws.
                run.Answer<Form>(f =>
                {
                    try
                    {
                        ((Button)f.Controls.Find("btnNext", true)[0]).PerformClick();
                        // FirstOrDefault and the null-conditionals leave keepSources null rather
                        // than throwing, so a missing control shows up in the Assert.NotNull
                        // below.
                        var death = ShellRun.All(f).OfType<Views.FileMergeNullHostFactCtrl>().FirstOrDefault();
                        keepSources = death?.Controls.Find("checkBoxSources", true).OfType<CheckBox>().FirstOrDefault();
                        kept = keepSources?.Checked;
                    }
                    finally { ((Button)f.Controls.Find("btnCancel", true)[0]).PerformClick(); }
                }, f => f is WebMergeWizard);
                ResearchMenu(run, "menuMerge").PerformClick();

                Assert.NotNull(keepSources); // the keep check box for the page's citation is shown...
                Assert.True(kept);           // ...and starts checked
            }
        }

        [Fact]
        public void AnEmptySelectionOrOneWithClippingOffOpensNoPopup()
        {
            using (var run = OnProviderPage())
            {
                // An empty selection must open nothing, even with clipping still on.
                Search(run).SelectWebPageText("");
                // Clipping starts checked on this page, so this single click turns it off before
                // the second selection.
                ResearchMenu(run, "menuEnableClipping").PerformClick();
                Search(run).SelectWebPageText("Edward Harlow");
                // One pass of the message loop gives any popup its chance to appear before the
                // check that none did.
                Application.DoEvents();
                Assert.Empty(Application.OpenForms.OfType<ScrapePopup>());
            }
        }

        [Fact]
        public void CreateArchiveWritesThePageDocumentAsAnArchiveMediaItem()
        {
            using (var run = OnProviderPage())
            {
                // Gives the page a known body so the archive's contents can be checked after
                // decoding.
                SetDocument(run, "<html><body>Edward Harlow, born 1820</body></html>");
                ResearchMenu(run, "menuCreateArchive").PerformClick();

                var media = Record(run).Media.GetAll().Single();
                // The media item's ID is the page URL, and its file is named after the host with
                // an .mht extension.
                Assert.Equal(Browser(run).Url.AbsoluteUri, media.ID.ToString());
                Assert.EndsWith("records.example.org.mht", media.Filename);
                // Reads the MHT as MIME text. It skips to the first Content-Transfer-Encoding
                // header, then past that header and the line after it, and joins lines up to the
                // next line starting with --. The result is the base64 body of the first part.
                var body = string.Concat(File.ReadAllLines(media.Filename).SkipWhile(l => !l.StartsWith("Content-Transfer-Encoding")).Skip(2).TakeWhile(l => !l.StartsWith("--")));
                Assert.Contains("born 1820", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body)));
                // An archive on its own is enough to enable merge.
                Assert.True(WebMerge(run));
            }
        }

        [Fact]
        public void APageWithoutADocumentOrAlreadyArchivedGivesTheCodesMessage()
        {
            using (var run = OnProviderPage())
            {
                // A random query string makes a new page that has no PageDocument set.
                Search(run).Navigate("https://records.example.org/search?unknown=" + Guid.NewGuid().ToString("N"));
                string caption = null;
                // Armed before the click because the message box is modal; the handler records the
                // box's caption and closes it.
                run.Answer<Form>(f => { caption = f.Text; f.Close(); }, f => f.Text == GlobalStrings.ProductName);
                ResearchMenu(run, "menuCreateArchive").PerformClick();
                Assert.Equal(GlobalStrings.ProductName, caption);
                // The failed archive adds no media.
                Assert.Empty(Record(run).Media.GetAll());

                // With a document set, the first click archives the page. A second click on the
                // same page is refused with an error box and adds nothing, so exactly one media
                // item is left.
                SetDocument(run, "<html></html>");
                ResearchMenu(run, "menuCreateArchive").PerformClick();
                // Armed only after the successful archive, so it catches the box raised by the
                // repeated click.
                run.Answer<Form>(f => { caption = f.Text; f.Close(); }, f => f.Text == GlobalStrings.Error);
                ResearchMenu(run, "menuCreateArchive").PerformClick();
                Assert.Equal(GlobalStrings.Error, caption);
                Assert.Single(Record(run).Media.GetAll());
            }
        }

        [Fact]
        public void AnArchivedPageMergedAloneBecomesMediaOfTheTreePerson()
        {
            using (var run = OnProviderPage())
            {
                SetDocument(run, "<html><body>Edward Harlow, born 1820</body></html>");
                ResearchMenu(run, "menuCreateArchive").PerformClick();
                // Captured before the merge so the same person can be looked up again in the
                // reopened file.
                var person = run.Root.Services.Get<IDataService>().CurrentPerson;
                // Two answers are armed in order before merging: first OK on the progress dialog
                // once that button becomes enabled, then closing any other modal form, which is
                // the completion message.
                run.Answer<Form>(f => ((Button)f.Controls.Find("buttonOK", true)[0]).PerformClick(), f => f is Views.WebMergeProgressDialog && f.Controls.Find("buttonOK", true)[0].Enabled);
                run.Answer<Form>(f => f.Close(), f => f.Modal && !(f is Views.WebMergeProgressDialog)); // "The merge is complete."
                ResearchMenu(run, "menuMerge").PerformClick();

                // The tree is closed and the file reopened with its own DataManager, so the check
                // reads what the merge left in the file.
                Shell.Program.CloseTree(run.Root);
                using (var tree = new FTM.Data.DataManager(run.TreeFile))
                {
                    // The person's media must include an .mht entry whose file exists on disk.
                    Assert.Contains(tree.People.Get(person).Media.GetAll(), m => m.Filename.EndsWith(".mht") && File.Exists(m.Filename));
                    // Deletes the tree's media directory, archive included, so later runs start
                    // without it.
                    Directory.Delete(tree.MediaDirectory, true);
                }
            }
        }

        [Fact]
        public void UnignoringARecordEnablesMergeAndMatchAgain()
        {
            // The provider page's script object is reached through MyWebBrowser below, so the
            // other browser is turned off before the shell starts.
            Settings.Default.UseChromium = false;
            using (var run = OnProviderPage())
            {
                // Signs in to FamilySearch before that provider is chosen from the list.
                WebServiceProxies.FamilySearch.FamilySearchSecurity.Login();
                var list = ShellRun.Find<ListView>(ShellRun.Find<SearchLocationsView>(run.Form));
                list.Items.Cast<ListViewItem>().First(i => (i.Tag as BusinessEntities.SearchProvider)?.Name == "FamilySearch").Selected = true;
                ShellRun.PumpUntil(() => Browser(run).Url?.LocalPath.EndsWith("FamilySearch_Find.html") == true);
                ((FamilySearchSearchAdaptor)((MyWebBrowser)Browser(run)).ObjectForScripting).FsSendIdForResultsDetail("KW1H-001");
                // Toolbar buttons are found by their text; Single fails if a text matches no
                // button or several.
                ToolStripButton Button(string text) => ShellRun.ToolButtons(run.Form).Single(b => b.Text == text);
                var (merge, match, ignore) = (Button(GlobalStrings.Merge), Button("Match Record"), Button(GlobalStrings.IgnoredRecords));
                // The record detail loads after the call returns, so the test waits for merge and
                // ignore to become enabled.
                ShellRun.PumpUntil(() => merge.Enabled && ignore.Enabled);
                ignore.PerformClick();
                // Ignoring the record disables both merge and match.
                Assert.False(merge.Enabled || match.Enabled);
                // A second click un-ignores the record; both buttons come back once the message
                // loop has run.
                ignore.PerformClick();
                ShellRun.PumpUntil(() => merge.Enabled && match.Enabled);
                Assert.True(merge.Enabled && match.Enabled);
            }
        }
    }
}
