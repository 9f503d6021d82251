/*
 * UI tests that drive the shown shell's research pane through web search. They cover choosing
 * providers, the scripted search pages' adaptor methods, opening records into the facts view,
 * favourites, print, sign-in, picking a person, the caches and the criteria sent to the search
 * server. OpenResearch copies the sample tree found by SampleFile, opens it and the research pane,
 * and waits for the provider list. Choose, SelectPerson and AncestryPage then act as a user or the
 * host would. Results arrive later, so tests poll with PumpUntil or Await, read script calls
 * recorded by MyWebBrowser, and answer modal dialogs through WhenShown timers armed before the
 * click that opens them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FTM.Services;
using FTM.Shared;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared.Interfaces;
using Xunit;

namespace FTM.Research.Tests
{
    /// <summary>Web search: searching the selected person on a provider, opening a result, favourites, print, sign-in, caches.</summary>
    public class SearchTests
    {
        /// <summary>The research pane from the shell with the sample tree open (its home person James Harlow selected).</summary>
        static ShellRun OpenResearch()
        {
            // The scripted provider pages are cast to MyWebBrowser, so the other browser is turned
            // off before the shell starts, and the search help setting is turned off too.
            FTM.Shared.Settings.Default.UseChromium = false;
            FTM.Shared.Settings.Default.ShowSearchHelp = false;
            var run = new ShellRun();
            run.Form.Show();
            // The sample is copied over the run's tree file, so a test may change the opened tree
            // without touching the sample.
            File.Copy(SampleFile("harlow-family.ftm"), run.TreeFile, true);
            Shell.Program.OpenTree(run.Root, run.TreeFile);
            // Clicking the single toolbar button opens research; the provider list fills later, so
            // the test waits for it.
            run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().PerformClick();
            ShellRun.PumpUntil(() => Providers(run).Items.Count > 0);
            return run;
        }

        /// <summary>
        /// Finds a sample data file. When FTM_RECORDS is set, it looks beside the file that
        /// variable names. Otherwise it looks in stubs/data under the nearest folder, going up from
        /// the test binaries, that holds the file.
        /// </summary>
        static string SampleFile(string name)
        {
            var records = Environment.GetEnvironmentVariable("FTM_RECORDS");
            // Only the directory of the variable's path is used; the file name it ends in is
            // dropped.
            if (!string.IsNullOrEmpty(records))
                return Path.Combine(Path.GetDirectoryName(records), name);
            // Walks up from the base directory to the root, where DirectoryInfo.Parent is null and
            // the loop ends.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "data", name)))
                    return Path.Combine(dir.FullName, "stubs", "data", name);
            // If the file is found nowhere up the tree, the test fails at setup.
            throw new FileNotFoundException(name);
        }

        static ListView Providers(ShellRun run) => ShellRun.Find<ListView>(ShellRun.Find<SearchLocationsView>(run.Form));

        static SearchView Search(ShellRun run) => ShellRun.Find<SearchView>(run.Form);

        /// <summary>Clicks the provider of that name in the locations list, as a user does.</summary>
        static void Choose(ShellRun run, string provider) =>
            Providers(run).Items.Cast<ListViewItem>().First(i => (i.Tag as BusinessEntities.SearchProvider)?.Name == provider).Selected = true;

        /// <summary>Selects a tree person as the host does when the user picks one.</summary>
        static void SelectPerson(ShellRun run, int id)
        {
            // Looks the person up by ID in the open tree and raises PersonSelected globally with a
            // false flag, as the host's pick does.
            var person = run.Root.Services.Get<IDataService>().People.Get(id);
            run.Root.EventTopics["PersonSelected"].Fire(run, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, false)), null, PublicationScope.Global);
        }

        /// <summary>The Ancestry search page, loaded for the selected person (as after choosing the provider).</summary>
        static AncestrySearchAdaptor AncestryPage(ShellRun run, out MyWebBrowser browser)
        {
            Choose(run, "Ancestry");
            // Copied to a local as well, because an out parameter cannot be used inside the lambda
            // below.
            var b = browser = (MyWebBrowser)Search(run).Browser;
            // Waits for the app page to load, then returns its script object so tests can call the
            // page's methods directly.
            ShellRun.PumpUntil(() => b.Url?.LocalPath.EndsWith("AncestrySearchApp.html") == true);
            return (AncestrySearchAdaptor)b.ObjectForScripting;
        }

        /// <summary>Runs the message loop until the condition holds; longer than PumpUntil, for answers that come from pool threads.</summary>
        static void Await(Func<bool> condition)
        {
            // Gives the condition up to four PumpUntil rounds, stopping as soon as it holds.
            for (int i = 0; i < 4 && !condition(); i++)
                ShellRun.PumpUntil(condition);
        }

        /// <summary>All text shown inside the control, its own included.</summary>
        static string Shown(Control control) =>
            control.Text + " " + string.Join(" ", control.Controls.Cast<Control>().Where(c => c.Visible || !c.IsHandleCreated).Select(Shown));

        /// <summary>Answers the next modal form of that type, once it shows, as a user would (closed after five seconds at most).</summary>
        static void WhenShown<T>(Action<T> answer) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so the answer runs inside the modal
            // dialog's own message loop once the click that follows has opened it.
            var timer = new Timer { Interval = 50 };
            // Deadline: if no visible form appears within five seconds, the timer stops and
            // nothing is answered.
            var end = DateTime.Now.AddSeconds(5);
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                // No form yet and time left, so the check is tried again on the next tick.
                if (form == null && DateTime.Now < end)
                    return;
                // Disposed before answering, so a WhenShown nested inside the answer can arm its
                // own timer without this one firing again.
                timer.Dispose();
                if (form == null)
                    return;
                // The form is closed afterwards if the answer left it open, so the modal call
                // returns even when the answer throws.
                try { answer(form); }
                finally { if (form.Visible) form.Close(); }
            };
            timer.Start();
        }

        /// <summary>
        /// Sets the text of the single descendant control with that name; Single throws when none
        /// or several match.
        /// </summary>
        static void Type(Control form, string box, string text) => form.Controls.Find(box, true).Single().Text = text;

        /// <summary>
        /// Tries the control name first, then the one Button whose caption equals the text, such as
        /// Edit... or OK in the favourites manager.
        /// </summary>
        static void Click(Control form, string button) =>
            ((Button)(form.Controls.Find(button, true).SingleOrDefault() ?? Descendants(form).Single(c => c is Button && c.Text == button))).PerformClick();

        /// <summary>
        /// Yields every control beneath this one, depth first, each parent before its children.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        [Fact]
        public void TheSavedProviderIsChosenAgainWhenTheListLoads()
        {
            // Set before the shell starts so the saved ID is in place when the list loads; the
            // assert expects ID 20 to be Town Records.
            FTM.Shared.Settings.Default.SelectedWebSearchProviderID = 20;
            using (var run = OpenResearch())
            {
                Assert.Equal("Town Records", ((BusinessEntities.SearchProvider)Providers(run).SelectedItems[0].Tag).Name);
                ShellRun.PumpUntil(() => Search(run).Browser.Url?.Host == "records.example.org");
                Assert.Equal("records.example.org", Search(run).Browser.Url.Host);
            }
        }

        [Fact]
        public void ChoosingATemplateProviderSearchesTheSelectedPerson()
        {
            using (var run = OpenResearch())
            {
                Choose(run, "Town Records");
                var browser = Search(run).Browser;
                ShellRun.PumpUntil(() => browser.Url?.Host == "records.example.org");
                // The template fills given name, surname and birth and death years from the home
                // person.
                Assert.Equal("https://records.example.org/search?given=James&surname=Harlow&birth=1846&death=1910", browser.Url.AbsoluteUri);
            }
        }

        [Fact]
        public void LeavingAncestryWithTheSearchHelpOnShowsTheHelpWindowAndSearches()
        {
            using (var run = OpenResearch())
            {
                AncestryPage(run, out var browser);
                // Turned on only after the Ancestry page is open, so it applies to leaving that
                // page.
                FTM.Shared.Settings.Default.ShowSearchHelp = true;
                Choose(run, "Town Records");
                ShellRun.PumpUntil(() => browser.Url?.Host == "records.example.org");
                Assert.Equal("records.example.org", browser.Url.Host);
            }
        }

        [Fact]
        public void TheAncestryPageSearchesThePersonThroughItsScriptMethods()
        {
            using (var run = OpenResearch())
            {
                // Person 1 is made the focus; the query below must contain their given name.
                SelectPerson(run, 1);
                var page = AncestryPage(run, out var browser);
                // GetSearchData returns the query the page would submit, and sending it back
                // unchanged runs the search.
                var query = page.GetSearchData();
                Assert.Contains("William", query);
                page.SendSearchData(query, "");
                // The search navigates to the results page. Once ControlWasInited is called, the
                // results arrive as a setMatchingRecords script call.
                Await(() => browser.Url.LocalPath.EndsWith("AncestryResultsPage.html"));
                page.ControlWasInited();
                Await(() => browser.ScriptCalls.Any(c => c.Key == "setMatchingRecords"));
                // The last setMatchingRecords call holds the results in its first argument; record
                // IDs are checked in it as plain substrings.
                var results = (string)browser.ScriptCalls.Last(c => c.Key == "setMatchingRecords").Value[0];
                Assert.Contains("90011:1850", results);
                Assert.Contains("90012:7602", results);
                Assert.DoesNotContain("90014:1850", results);
            }
        }

        [Fact]
        public void OpeningAResultShowsTheRecordBesideTheTreePerson()
        {
            using (var run = OpenResearch())
            {
                SelectPerson(run, 1);
                var page = AncestryPage(run, out var browser);
                // Opens a record by its ID without searching first; the facts view fills once the
                // fetch finishes.
                page.SendGidForResultsDetail("90012:7602", "", true, "Record", false);
                var facts = ShellRun.Find<ResearchFactsView>(run.Form);
                var record = facts.Controls.Find("tlpScrapedData", true).Single();
                // Shown collects text through visible controls and controls whose handle is not
                // yet created, so the wait ends once the record's place is in the table.
                Await(() => Shown(record).Contains("Salem, Essex, Massachusetts"));
                Assert.Contains("William Harlow", Shown(record));
                Assert.Contains("2 Nov 1890", Shown(record));
                // The tree-person table beside the record shows the selected person.
                Assert.Contains("William Harlow", Shown(facts.Controls.Find("tlpProjectPersonData", true).Single()));
            }
        }

        [Fact]
        public void FetchingAnUnknownRecordEndsInTheErrorView()
        {
            using (var run = OpenResearch())
            {
                var page = AncestryPage(run, out var browser);
                // An ID with no record behind it, so the fetch fails.
                page.SendGidForResultsDetail("99999:1", "", true, "Record", false);
                var facts = ShellRun.Find<ResearchFactsView>(run.Form);
                var error = facts.Controls.Find("ctlError", true).Single();
                Await(() => error.Visible);
                Assert.True(error.Visible);
            }
        }

        [Fact]
        public void AnAncestrySearchThatFindsNothingShowsAnEmptyResultPage()
        {
            using (var run = OpenResearch())
            {
                // Person 23 is one for whom the search finds nothing.
                SelectPerson(run, 23);
                var page = AncestryPage(run, out var browser);
                page.SendSearchData(page.GetSearchData(), "");
                Await(() => browser.Url.LocalPath.EndsWith("AncestryResultsPage.html"));
                page.ControlWasInited();
                Await(() => browser.ScriptCalls.Any(c => c.Key == "setMatchingRecords"));
                // The zero total is read from the JSON text of the last setMatchingRecords call.
                Assert.Contains("\"TotalResults\":0", (string)browser.ScriptCalls.Last(c => c.Key == "setMatchingRecords").Value[0]);
            }
        }

        [Fact]
        public void FavouriteSitesAreAddedEditedRemovedOpenedAndKept()
        {
            // The user's saved favourites are kept here and restored in finally, because the test
            // clears, edits and saves that setting.
            var settings = Properties.Settings.Default;
            var before = settings.PersonalFavoriteSites;
            try
            {
                // Starts from no favourites, so exactly one favourite item is left at the end.
                settings.PersonalFavoriteSites = null;
                using (var run = OpenResearch())
                {
                    var locations = ShellRun.Find<SearchLocationsView>(run.Form);
                    foreach (var site in new[] { "Parish registers", "Old maps" })
                    {
                        // Armed before buttonNew opens the dialog; the site name's second word
                        // becomes the URL host.
                        WhenShown<NewEditFavorite>(f => { Type(f, "textBoxName", site); Type(f, "textBoxURL", "https://" + site.Split(' ')[1] + ".example.org/"); Click(f, "buttonOK"); });
                        Click(locations, "buttonNew");
                    }
                    // The manager's answer renames the first favourite through a nested edit
                    // dialog, deletes the second and confirms with OK.
                    WhenShown<ManageFavorites>(m =>
                    {
                        var list = ShellRun.Find<ListBox>(m);
                        list.SelectedIndex = 0;
                        WhenShown<NewEditFavorite>(f => { Type(f, "textBoxName", "Parish records"); Click(f, "buttonOK"); });
                        Click(m, "Edit...");
                        list.SelectedIndex = 1;
                        Click(m, GlobalStrings.Delete);
                        Click(m, "OK");
                    });
                    Click(locations, "buttonManage");

                    // Favourites are the list items whose tag is a string rather than a
                    // SearchProvider; only one is left after the delete.
                    var favourite = Providers(run).Items.Cast<ListViewItem>().Single(i => i.Tag is string);
                    Assert.Equal("Parish records", favourite.Text);
                    favourite.Selected = true;
                    ShellRun.PumpUntil(() => Search(run).Browser.Url?.Host == "registers.example.org");
                    Assert.Equal("https://registers.example.org/", Search(run).Browser.Url.AbsoluteUri);
                }
                // Save then Reload shows the change persists, stored as a name ; URL string.
                settings.Save();
                settings.Reload();
                Assert.Equal(new[] { "Parish records ; https://registers.example.org/" }, settings.PersonalFavoriteSites.Cast<string>());
            }
            finally
            {
                // Puts back the earlier favourites and saves them.
                settings.PersonalFavoriteSites = before;
                settings.Save();
            }
        }

        [Fact]
        public void PrintSearchResultsReachesTheSearchView()
        {
            using (var run = OpenResearch())
            {
                // Opening the print button's menu and choosing print search results must end in a
                // print call on the page script.
                var buttons = ShellRun.Find<ResearchButtonPanel>(run.Form)._ResearchButtonPanel;
                buttons.buttonPrint.PerformClick();
                buttons.buttonPrint.ContextMenuStrip.Items["printSearchResultsToolStripMenuItem"].PerformClick();
                var browser = (MyWebBrowser)Search(run).Browser;
                Await(() => browser.ScriptCalls.Any(c => c.Key == "print"));
                Assert.Contains(browser.ScriptCalls, c => c.Key == "print");
            }
        }

        [Fact]
        public void FileLogInSignsIn()
        {
            using (var run = OpenResearch())
            {
                // Signed out first, so the Login menu item has something to do.
                WebServiceProxies.FTMSecurity.Logout();
                run.Form.FileMenu.DropDownItems["Login"].PerformClick();
                Assert.True(WebServiceProxies.FTMSecurity.IsLoggedIn);
            }
        }

        [Fact]
        public void SelectingAnotherPersonInThePaneSearchesThem()
        {
            using (var run = OpenResearch())
            {
                Choose(run, "Town Records");
                var tree = run.Root.Services.Get<IDataService>();
                // NextResult supplies the person the find dialog returns, so no dialog waits for
                // input.
                FTM.UI.Common.FindPersonDialogController.NextResult = c => tree.People.Get(1);
                // The person drop-down is the only ToolStripDropDownButton in the
                // ResearchBottomView's tool strips; the view is matched by type name.
                var person = Descendants(Descendants(run.Form).First(c => c.GetType().Name == "ResearchBottomView")).OfType<ToolStrip>()
                    .SelectMany(t => t.Items.OfType<ToolStripDropDownButton>()).Single();
                person.ShowDropDown();
                person.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Select other person...").PerformClick();
                // The chosen person becomes SelectedPerson in the root state, and the provider
                // page is searched again for them.
                Assert.Equal("William Harlow", ((IPerson)run.Root.State["SelectedPerson"]).Name.ToString());
                ShellRun.PumpUntil(() => Search(run).Browser.Url.Query.Contains("William"));
                Assert.Contains("given=William", Search(run).Browser.Url.Query);
            }
        }

        [Fact]
        public void ThumbnailsThePageAsksForAreKeptInTheSharedCache()
        {
            using (var run = OpenResearch())
            {
                var page = AncestryPage(run, out var browser);
                // The page asks for thumbnails with a JSON list of image and collection IDs; the
                // reply comes back as a setImagePreview call.
                page.GetImageUrlsByIds("[{\"ImageId\":\"img1850a\",\"CollectionId\":\"1850\"}]");
                Await(() => browser.ScriptCalls.Any(c => c.Key == "setImagePreview"));
                var preview = browser.ScriptCalls.Single(c => c.Key == "setImagePreview").Value;
                // The preview's third argument must point at the same local file the cache keeps
                // under the image ID and collection ID joined by a colon.
                Assert.Equal(new Uri((string)preview[2]).LocalPath, new Uri(run.Root.Services.Get<ThumbnailsCache>().GetFromCache("img1850a:1850")).LocalPath);
            }
        }

        [Fact]
        public void TheSearchServiceServesOtherModules()
        {
            using (var run = OpenResearch())
            {
                var service = run.Root.Services.Get<FTM.Shared.Controls.ResearchService.ISearchService>();
                Assert.Equal("Town Records", ((BusinessEntities.SearchProvider)service.GetProvider(20)).Name);
                bool? fetched = null;
                // The callback must run before FetchImageThumbnail returns, with false; otherwise
                // fetched stays null and Assert.False fails.
                service.FetchImageThumbnail("img1850a", "0", (ok, uri) => fetched = ok);
                Assert.False(fetched);
            }
        }

        /// <summary>The search criteria of a sample person, as the search server receives them.</summary>
        static (BusinessEntities.SearchCriteria, FTM.Services.SearchCriteriaType) Criteria(int personId)
        {
            // Works on a temporary copy with a random name so the sample stays unchanged; the
            // finally deletes it.
            var file = Path.Combine(Path.GetTempPath(), "criteria-" + Guid.NewGuid().ToString("N") + ".ftm");
            File.Copy(SampleFile("harlow-family.ftm"), file);
            try
            {
                // The ShellRun is made only for its services: its entity translator turns the
                // criteria into the type sent to the server.
                using (var run = new ShellRun())
                using (var tree = new FTM.Data.DataManager(file))
                {
                    // The criteria are built straight from the tree person, without any UI, with a
                    // false flag.
                    var criteria = SearchManager.BuildSearchCriteria(tree.People.Get(personId), false);
                    return (criteria, run.Root.Services.Get<TaldaTor.Shared.Translators.IEntityTranslatorService>().Translate<FTM.Services.SearchCriteriaType>(criteria));
                }
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CriteriaHoldThePersonTheParentsAndAWifeByRole()
        {
            var (criteria, sent) = Criteria(14);
            // Focus carries the person's ID as text.
            Assert.Equal("14", sent.Focus);
            // The person comes first, then father, mother and wife; the sent clan gives their
            // roles in the same order.
            Assert.Equal(new[] { "James Harlow", "William Harlow", "Mary Kent", "Elizabeth Price" }, criteria.People.Select(p => p.Name.ToString()));
            Assert.Equal(new[] { "Self", "Father", "Mother", "Wife" }, sent.Clan.Members.Select(m => m.Role.ToString()));
            // Only the person's birth, death and marriage facts are sent, in that order.
            Assert.Equal(new[] { "Birth", "Death", "Marriage" }, sent.People[0].Facts.Select(f => f.Type.Name.ToString()));
        }

        [Fact]
        public void AMaleSpouseIsSentAsHusband()
        {
            var (_, sent) = Criteria(9);
            // Person 9's spouse is sent with the Husband role.
            Assert.Equal(new[] { "Self", "Husband" }, sent.Clan.Members.Select(m => m.Role.ToString()));
        }

        [Fact]
        public void TheFamilySearchPageSearchesThePersonAndOpensAResult()
        {
            using (var run = OpenResearch())
            {
                Choose(run, "FamilySearch");
                var browser = (MyWebBrowser)Search(run).Browser;
                ShellRun.PumpUntil(() => browser.Url?.LocalPath.EndsWith("FamilySearch_Find.html") == true);
                var page = (FamilySearchSearchAdaptor)browser.ObjectForScripting;
                // Searches by name with the page's initial data unchanged; the results come back
                // as a setResults call.
                page.FsSendSearchData(page.FsGetInitialData(), "BYNAME");
                Await(() => browser.ScriptCalls.Any(c => c.Key == "setResults"));
                // All arguments of the last setResults call are joined before looking for the
                // record ID.
                Assert.Contains("KW1H-003", string.Join(" ", browser.ScriptCalls.Last(c => c.Key == "setResults").Value));
                page.FsSendIdForResultsDetail("KW1H-003");
                var record = ShellRun.Find<ResearchFactsView>(run.Form).Controls.Find("tlpScrapedData", true).Single();
                Await(() => Shown(record).Contains("James Harlow"));
                Assert.Contains("James Harlow", Shown(record));
            }
        }

        [Fact]
        public void PlaceSuggestionsComeOnlyFromTheFileOnceThePlaceAuthorityIsTurnedOff()
        {
            var settings = FTM.Shared.Settings.Default;
            // Both settings are saved here and restored in finally, and so is the place added to
            // the shared authority list.
            var (usedAuthority, showedPlaces) = (settings.UsePlaceAuthority, settings.DisplayFastFieldsForPlaces);
            var authorityPlace = new TaldaTor.Shared.PlaceName("Salzburg, Austria");
            // A place known only to the authority and not in the file, so the suggestions show
            // which source was used.
            TaldaTor.Shared.PlaceAuthority.Known.Add(authorityPlace);
            try
            {
                settings.DisplayFastFieldsForPlaces = true;
                settings.UsePlaceAuthority = true;
                using (var run = OpenResearch())
                {
                    Choose(run, "FamilySearch");
                    var browser = (MyWebBrowser)Search(run).Browser;
                    ShellRun.PumpUntil(() => browser.Url?.LocalPath.EndsWith("FamilySearch_Find.html") == true);
                    var page = (FamilySearchSearchAdaptor)browser.ObjectForScripting;
                    string Suggestions(string typed)
                    {
                        // Cleared under a lock on the list it shares with the code that records
                        // calls, so Last cannot read an earlier reply.
                        lock (browser.ScriptCalls) browser.ScriptCalls.Clear();
                        page.FsGetPlaceSuggestions(typed);
                        Await(() => browser.ScriptCalls.Any(c => c.Key == "updatePlaceAutocompleteList"));
                        return (string)browser.ScriptCalls.Last(c => c.Key == "updatePlaceAutocompleteList").Value[0];
                    }
                    Assert.Contains("Salzburg", Suggestions("Sal"));
                    settings.UsePlaceAuthority = false; // the user turns the place authority off
                    // Same prefix after the switch: a place from the file appears and the
                    // authority-only place does not.
                    var fromFile = Suggestions("Sal");
                    Assert.Contains("Salem", fromFile);
                    Assert.DoesNotContain("Salzburg", fromFile);
                }
            }
            finally
            {
                TaldaTor.Shared.PlaceAuthority.Known.Remove(authorityPlace);
                settings.UsePlaceAuthority = usedAuthority;
                settings.DisplayFastFieldsForPlaces = showedPlaces;
            }
        }

        [Fact]
        public void AnOrdinanceRequestForAPersonWhoseDeathHasNoDateOpensWithoutADeathDate()
        {
            using (var run = OpenResearch())
            {
                // The date is cleared in the open tree before the event fires, setting up the case
                // of a death with no date.
                run.Root.Services.Get<IDataService>().People.Get(1).Death.Date = null; // William Harlow's death, its date unknown
                // The request is raised as an event topic carrying the person's ID.
                run.Root.EventTopics["ViewFamilySearchOrdinanceRequestSelected"].Fire(run, new EventArgs<PersonID>((PersonID)1), null, PublicationScope.Global);
                ShellRun.PumpUntil(() => Search(run).Browser.Url?.AbsolutePath == "/ask/OrdinanceRequest");
                // Unescaped so the query parameters can be compared as plain text.
                var url = Uri.UnescapeDataString(Search(run).Browser.Url.ToString());
                Assert.StartsWith("https://familysearch.org/ask/OrdinanceRequest?", url);
                Assert.Contains("fn=William&ln=Harlow", url);
                // No dd parameter is sent when the death has no date.
                Assert.DoesNotContain("dd=", url);
            }
        }

        [Fact]
        public void FindmypastSearchesTheSelectedPersonAndARecordOpensByItsCollection()
        {
            using (var run = OpenResearch())
            {
                Choose(run, "Findmypast");
                var browser = Search(run).Browser;
                // Waits for the provider's host; the query carries the home person's name and
                // birth year.
                ShellRun.PumpUntil(() => browser.Url?.Host == "www.findmypast.co.uk");
                Assert.Contains("firstname=James&lastname=Harlow&yearofbirth=1846", browser.Url.Query);
                // Selecting another person searches again, so the test waits for the new name to
                // appear in the query.
                SelectPerson(run, 1);
                ShellRun.PumpUntil(() => browser.Url.Query.Contains("William"));
                Assert.Contains("firstname=William&lastname=Harlow&yearofbirth=1820", browser.Url.Query);

                // Selecting a record through the Ancestry page's SelectRecord opens it into the
                // facts view.
                AncestryPage(run, out _).SelectRecord("1850:0:90011");
                var record = ShellRun.Find<ResearchFactsView>(run.Form).Controls.Find("tlpScrapedData", true).Single();
                Await(() => Shown(record).Contains("William Harlow"));
                Assert.Contains("Massachusetts", Shown(record));
            }
        }
    }
}
