/*
 * These tests drive the module's web merge through the shell, and apart from it they call
 * WebMergeManager directly to test the rules for conflicting facts. A shell test opens a tree in
 * ShellRun and opens the research view. It puts a record beside the person by the FamilySearch
 * search path (FetchBeside) or by firing RecordFetched (ShowRecord), then clicks Research > Merge
 * while a User answers the modal forms on a timer. The answer functions are chained with ??, each
 * returning null for a form it does not handle. Results are read back from the data service, or
 * from the file after closing the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FTM.Data;
using FTM.Research.BusinessEntities;
using FTM.Research.Views;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using Xunit;
using Match = FTM.Research.BusinessEntities.Match;
using Record = TaldaTor.Shared.Data.Record;

namespace FTM.Research.Tests
{
    public class WebMergeTests
    {
        // ---- jobs 10 and 11 through the shell ----

        [Fact]
        public void MergeIntoThisPersonWritesFactsCitationAndNewRelativesThatSurviveReopening()
        {
            using (var run = new ShellRun())
            {
                // William Harlow's FamilySearch person, with his wife Mary Kent and son James, both taken as new people.
                FetchBeside(run, 1, "KW1H-001");
                // Wizard is tried first and Progress only when it returns null; with "rbNew", each
                // relative's page chooses adding that person as new instead of matching a tree
                // person.
                using (var user = new User(form => Wizard(form, relative: "rbNew") ?? Progress(form)))
                {
                    // The merge's modal forms run inside this call and are answered from the
                    // timer, so the assertions after it see the finished merge.
                    ClickMerge(run);
                    // Seen lists each modal form type the timer met, so this shows the merge went
                    // as far as the progress dialog.
                    Assert.Contains(typeof(WebMergeProgressDialog), user.Seen);
                }

                // The shell closes the tree before a fresh DataManager reads the file, so the
                // checks see what was written to disk rather than the open instance.
                Shell.Program.CloseTree(run.Root);
                using (var tree = new DataManager(run.TreeFile))
                {
                    var william = tree.People.Get(1);
                    // The record's other death place comes in as an alternate (the default), cited to the record.
                    var death = william.Facts.FindAll(FactTypeID.Death).Single(f => !f.IsPreferred);
                    Assert.Equal("Salem, Essex, Massachusetts, United States", death.Place.ToString());
                    Assert.Contains("KW1H-001", ((ICitationContainer)death).Citations.GetAll().Single().PID.ToString());
                    // Mary and James come in beside the tree's Mary and James, as William's wife and son.
                    Assert.Equal(2, william.GetRelationships(true).Count(r => r.Secondary?.Name.ToString() == "Mary Kent"));
                    // Two of each: the one already in the sample tree plus the one merged in as
                    // new; merging into the existing relative would have left the count at one.
                    Assert.Equal(2, william.GetChildren().Count(c => c.Person.Name.ToString() == "James Harlow"));
                }
            }
        }

        [Fact]
        public void RecordParentsTakenAsNewPeopleBecomeTheTreePersonsParents()
        {
            using (var run = new ShellRun())
            {
                // James Harlow's FamilySearch person names his father William and mother Mary: both taken as new people.
                FetchBeside(run, 14, "KW1H-003");
                // The same answers as the first test, so both parents on the record are added as
                // new people.
                using (new User(form => Wizard(form, relative: "rbNew") ?? Progress(form)))
                    ClickMerge(run);

                // Read from the open data service instead of reopening the file.
                var james = run.Root.Services.Get<IDataService>().People.Get(14);
                var parents = james.GetParents().Last();
                // Count 2: James keeps his tree parents and gains a second parent family; Last is
                // taken to be the family the merge added.
                Assert.Equal(2, james.GetParents().Count);
                Assert.Equal(("William Harlow", "Mary Kent"), (parents.Primary?.Name.ToString(), parents.Secondary?.Name.ToString()));
            }
        }

        [Fact]
        public void ANoteWrittenBesideThePersonIsAddedToTheirNotesAtOnce()
        {
            using (var run = new ShellRun())
            {
                OpenResearch(run, HarlowTree);
                // The record's note, typed in the Notes tab; with nothing else to merge, Merge adds it without the wizard.
                ShellRun.ToolButtons(run.Form).Single(b => b.Text == FTM.Shared.GlobalStrings.Notes).PerformClick();
                // Single fails if the notes view holds no editable box or more than one.
                ShellRun.All(ShellRun.Find<ResearchNotesView>(run.Form)).OfType<RichTextBox>().Single(b => !b.ReadOnly).Text = "Kept the Salem lighthouse.";
                // Only an OK button is answered; had the wizard appeared, nothing would get past
                // it until User's deadline closed it, and the DoesNotContain check below states it
                // never did.
                using (var user = new User(form => ClickText(form, "OK")))
                {
                    ClickMerge(run);
                    Assert.DoesNotContain(typeof(WebMergeWizard), user.Seen);
                }

                var tree = (DataManager)run.Root.Services.Get<IDataService>();
                // One person with exactly one note, which holds the typed text.
                var note = ((INoteContainer)tree.People.GetAll().Single()).Notes.GetAll().Single();
                Assert.Contains("Kept the Salem lighthouse.", note.Text);
            }
        }

        [Fact]
        public void MergingTheRecordImageDownloadsItIntoTheTreeMedia()
        {
            // The record's image, served by the search stand-in from the "images" folder beside its record file.
            var records = Environment.GetEnvironmentVariable("FTM_RECORDS");
            // The data folder is the folder of FTM_RECORDS when that is set, otherwise the first
            // ancestor of the test binaries that has stubs/data/records.json.
            var data = records != null ? System.IO.Path.GetDirectoryName(records) : null;
            for (var up = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); data == null && up != null; up = up.Parent)
                data = System.IO.File.Exists(System.IO.Path.Combine(up.FullName, "stubs", "data", "records.json")) ? System.IO.Path.Combine(up.FullName, "stubs", "data") : null;
            // A new id each run gives the image a file name no other run uses, and lets the
            // finally block delete just this file.
            var id = "census-" + Guid.NewGuid().ToString("N");
            var image = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "images")).FullName, id + ".png");
            // The copied picture becomes the record image the merge will fetch under this id.
            System.IO.File.Copy(System.IO.Path.Combine(data, "harlow-family Media", "harlow-house.png"), image);
            try
            {
                using (var run = new ShellRun())
                {
                    var collection = OpenResearch(run, HarlowTree);
                    var record = HarlowRecord(withSpouse: false);
                    // The media gets the same ID and file name as the copied image and is attached
                    // to the focus person, so the merge has an image to take in.
                    record.FocusPerson.Media.Attach(record.Media.Create(new MediaData { ID = id, Filename = id + ".png", Caption = "1850 census" }));
                    ShowRecord(collection, record);
                    // The record has no relatives, so no relative option is asked for.
                    using (new User(form => Wizard(form, relative: null) ?? Progress(form)))
                        ClickMerge(run);

                    var open = (DataManager)run.Root.Services.Get<IDataService>();
                    var media = Assert.Single(open.People.GetAll().Single().Media.GetAll());
                    // Equal bytes show the file was fetched into the tree, not only referenced.
                    Assert.Equal(System.IO.File.ReadAllBytes(image), System.IO.File.ReadAllBytes(media.Filename));
                    // The merge saved the image in the tree's media directory; ShellRun.Dispose
                    // deletes only the tree file, so the directory is removed here.
                    System.IO.Directory.Delete(open.MediaDirectory, true);
                }
            }
            finally { System.IO.File.Delete(image); }
        }

        [Fact]
        public void CancellingTheWizardChangesNothing()
        {
            using (var run = new ShellRun())
            {
                var collection = OpenResearch(run, HarlowTree);
                ShowRecord(collection, HarlowRecord(withSpouse: true));
                // Any form with a btnCancel is cancelled, so the wizard is closed on its first
                // page.
                using (var user = new User(form => Click(form, "btnCancel")))
                {
                    ClickMerge(run);
                    Assert.Contains(typeof(WebMergeWizard), user.Seen);
                }

                var tree = (DataManager)run.Root.Services.Get<IDataService>();
                // One person and still no death fact, although the record carries a death date.
                Assert.Single(tree.People.GetAll());
                Assert.Null(tree.People.GetAll().Single().Facts.GetPreferred(FactTypeID.Death));
            }
        }

        [Fact]
        public void MergeWithATreeSpouseMatchesHerInsteadOfAddingAPerson()
        {
            using (var run = new ShellRun())
            {
                // The filler adds Mary Kent to the tree as Thomas's spouse, so the wizard can
                // offer her as a match for the record's Mary.
                var collection = OpenResearch(run, tree =>
                {
                    HarlowTree(tree);
                    var mary = tree.People.Create(new PersonData { Name = new PersonName("Mary", "Kent", ""), Sex = Sex.Female });
                    tree.Relationships.Create(new RelationshipData { Primary = tree.People.GetAll().First(), Secondary = mary });
                });
                ShowRecord(collection, HarlowRecord(withSpouse: true));
                // "rbMerge" picks merging the record's Mary into the tree's Mary.
                using (new User(form => Wizard(form, relative: "rbMerge") ?? Progress(form)))
                    ClickMerge(run);

                var open = (DataManager)run.Root.Services.Get<IDataService>();
                // Still two people: Thomas and the one Mary, with the record's birth date written
                // onto her.
                Assert.Equal(2, open.People.GetAll().Count);
                var wife = open.People.GetAll().Single(p => p.Name.GivenName == "Mary");
                Assert.Equal("3 Jun 1825", wife.Facts.GetPreferred(FactTypeID.Birth).Date.ToString());
            }
        }

        [Fact]
        public void SummaryPageShowsTheFactsThatWillChange()
        {
            using (var run = new ShellRun())
            {
                var collection = OpenResearch(run, HarlowTree);
                ShowRecord(collection, HarlowRecord(withSpouse: false));
                string summary = null;
                using (new User(form =>
                {
                    // Mono's browser control has no engine to render into, so the page's HTML is taken from the
                    // presenter the way the wizard asks for it on entering the summary page.
                    if (form is WebMergeWizard wizard && ((TabControl)form.Controls.Find("tabControl1", true)[0]).SelectedTab.Name == "tabPageSummary")
                    {
                        // The presenter's method is not public, so it is found by reflection with
                        // its exact parameter list of two bools.
                        var get = typeof(WebMergeWizardPresenter).GetMethod("GetMergeSummary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(bool), typeof(bool) }, null);
                        // Result blocks inside the timer tick until the HTML is made; the image
                        // test below passes true for the first flag to get a summary with its
                        // images.
                        summary = ((System.Threading.Tasks.Task<string>)get.Invoke(wizard.Presenter, new object[] { false, false })).Result;
                        // Cancelling once the summary is in hand leaves the tree unchanged.
                        return Click(form, "btnCancel");
                    }
                    // Every other page is stepped through as in a merge.
                    return Wizard(form, relative: null);
                }))
                    ClickMerge(run);

                // The record's person under the name of his role, each fact type by its name, a tree fact as it reads.
                Assert.Contains("<h3>Self</h3>", summary);
                Assert.Contains("<td><b>Death</b></td>", summary);
                Assert.Contains("<td>Male</td>", summary);
                Assert.Contains("<td>2 Nov 1890, Salem, Massachusetts</td>", summary);
                // The record's birth, as it will be written.
                Assert.Contains("<td>14 Mar 1820, Boston, Massachusetts</td>", summary);
            }
        }

        [Fact]
        public void TwoRecordImagesOfOneFileNameGetTwoNamesInTheSummary()
        {
            using (var run = new ShellRun())
            {
                var collection = OpenResearch(run, HarlowTree);
                var record = HarlowRecord(withSpouse: false);
                foreach (var caption in new[] { "1850 census", "1860 census" })
                    record.FocusPerson.Media.Attach(record.Media.Create(new MediaData { Filename = "census.png", Caption = caption }));
                ShowRecord(collection, record);
                System.Threading.Tasks.Task<string> summary = null;
                using (new User(form =>
                {
                    // The summary with the images, taken from the presenter as in SummaryPageShowsTheFactsThatWillChange;
                    // its thumbnails are made on the thread pool, so the wizard stays open until it is done.
                    if (form is WebMergeWizard wizard && ((TabControl)form.Controls.Find("tabControl1", true)[0]).SelectedTab.Name == "tabPageSummary")
                    {
                        var get = typeof(WebMergeWizardPresenter).GetMethod("GetMergeSummary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(bool), typeof(bool) }, null);
                        // The task is started only on the first tick that finds the summary page;
                        // later ticks keep polling that same task instead of starting a new one
                        // every 100 ms.
                        summary = summary ?? (System.Threading.Tasks.Task<string>)get.Invoke(wizard.Presenter, new object[] { true, false });
                        // Returning null keeps the wizard open while the thumbnails are made;
                        // User's 20-second deadline still bounds the wait.
                        return summary.IsCompleted ? Click(form, "btnCancel") : null;
                    }
                    return Wizard(form, relative: null);
                }))
                    ClickMerge(run);

                // The summary names the files the images will be saved as: one name each.
                var names = record.Media.GetAll().Select(m => m.Filename).ToList();
                Assert.Equal(2, names.Distinct().Count());
                Assert.All(names, name => Assert.Contains(name, summary.Result));
            }
        }

        [Fact]
        public void EditingTheSourceCitationChangesWhatIsWritten()
        {
            using (var run = new ShellRun())
            {
                var collection = OpenResearch(run, HarlowTree);
                ShowRecord(collection, HarlowRecord(withSpouse: false));
                // The flag makes Edit Source be clicked only once; back on the summary page
                // afterwards, Wizard clicks Merge.
                bool edited = false;
                using (new User(form =>
                {
                    if (form is EditSourceInfo)
                    {
                        // This box is taken to be the citation's location, which the last check
                        // reads back.
                        form.Controls.Find("textBoxWithLabelInside2", true)[0].Text = "Page 99";
                        edited = true;
                        return Click(form, "buttonOK");
                    }
                    if (form is WebMergeWizard && !edited && ((TabControl)form.Controls.Find("tabControl1", true)[0]).SelectedTab.Name == "tabPageSummary")
                        return Click(form, "btnEditSource");
                    // Every other page or dialog goes through the ordinary merge steps.
                    return Wizard(form, relative: null) ?? Progress(form);
                }))
                    ClickMerge(run);

                var open = (DataManager)run.Root.Services.Get<IDataService>();
                var death = open.People.GetAll().Single().Facts.GetPreferred(FactTypeID.Death);
                // The citation's location was "Page 12" in HarlowRecord; the edit made in the
                // dialog is what the tree receives.
                Assert.Equal("Page 99", ((ICitationContainer)death).Citations.GetAll().Single().Location);
            }
        }

        [Fact]
        public void WebMatchAsksThenTheShellLinksThePersonAndMatchAgainUnlinksIt()
        {
            using (var run = new ShellRun())
            {
                var ran = ClickMatch(run, HarlowTree, out var asked);
                Assert.True(asked);
                // The module only runs the host command; the command name and the moniker it was
                // given are what ClickMatch recorded.
                Assert.Equal(("MatchPerson", "KW1H-001"), ran);
                var person = ((DataManager)run.Root.Services.Get<IDataService>()).People.GetAll().Single();
                // The shell's MatchPerson handler stored the moniker as the person's FamilySearch
                // identifier fact.
                Assert.Equal("KW1H-001", person.Facts.GetPreferred(FactTypeID.FamilySearchIdentifier)?.Text);
                var button = MatchButton(run);
                var matchedText = button.Text;
                // A second click on the now-matched button unlinks the person.
                button.PerformClick();
                Assert.Null(person.Facts.GetPreferred(FactTypeID.FamilySearchIdentifier));
                // The caption differs from the matched caption, yet MatchButton still finds it by
                // its ending.
                Assert.NotEqual(matchedText, button.Text);
            }
        }

        /// <summary>
        /// Both captions the button takes end with "atch Record", so one lookup finds it whether or
        /// not the person is matched.
        /// </summary>
        static ToolStripButton MatchButton(ShellRun run) =>
            ShellRun.ToolButtons(run.Form).Single(b => b.Text.EndsWith("atch Record"));

        [Fact]
        public void WebMatchOnTheMatchedPersonRunsUnMatchPersonWithoutAsking()
        {
            using (var run = new ShellRun())
            {
                var ran = ClickMatch(run, tree =>
                {
                    HarlowTree(tree);
                    // The tree person already carries the record's focus id as identifier, so the
                    // panel opens on a matched person.
                    tree.People.GetAll().Single().Facts.Create(new FactData(new FactTypeData(FactTypeID.FamilySearchIdentifier), new Text("KW1H-001")));
                }, out var asked);
                Assert.False(asked);
                // UnMatchPerson runs with no moniker and without any confirmation form.
                Assert.Equal(("UnMatchPerson", (string)null), ran);
            }
        }

        /// <summary>With FamilySearch chosen and its record KW1H-001 shown, clicks the panel's match button (answering the
        /// confirmation); returns the host command that ran and the moniker it was given.</summary>
        static (string, string) ClickMatch(ShellRun run, Action<DataManager> fill, out bool asked)
        {
            var collection = OpenResearch(run, fill);
            // FamilySearch chosen in the locations list, its record page shown in the search view's browser.
            collection.EventTopics["SearchProviderChanged"].Fire(null, new FTM.Shared.EventArgs<SearchProvider>(new SearchProvider(6, "FamilySearch", "FamilySearch", SearchProvider.ProviderType.Other)), collection, PublicationScope.WorkItem);
            var page = System.IO.Path.GetTempFileName();
            // An empty temporary file gives the search view's browser a loaded page with no
            // network access; the file is deleted once the click is done.
            ShellRun.All(run.Form).OfType<FTM.Shared.IMyWebBrowser>().First().Navigate(new Uri(page).AbsoluteUri);
            // focusId makes the record's person id KW1H-001, the moniker the match should pass on.
            ShowRecord(collection, HarlowRecord(withSpouse: false, focusId: "KW1H-001"));
            (string, string) ran = (null, null);
            // Each handler overwrites ran, so the command run last wins; the moniker is the
            // EventArgs<string> data, or null when the arguments are of another type.
            run.Root.Commands["MatchPerson"].ExecuteAction += (s, e) => ran = ("MatchPerson", (e as FTM.Shared.EventArgs<string>)?.Data);
            run.Root.Commands["UnMatchPerson"].ExecuteAction += (s, e) => ran = ("UnMatchPerson", (e as FTM.Shared.EventArgs<string>)?.Data);
            var match = MatchButton(run);
            Assert.True(match.Enabled, "Match is disabled");
            // Only the confirmation button carrying the MatchToFamilySearch text is answered.
            using (var user = new User(form => ClickText(form, FTM.Shared.GlobalStrings.MatchToFamilySearch)))
            {
                match.PerformClick();
                // Any modal form seen during the click counts as having asked.
                asked = user.Seen.Count > 0;
            }
            System.IO.File.Delete(page);
            return ran;
        }

        // ---- the fact-conflict rules the manager applies when it merges into the tree person ----

        [Theory]
        // A type a person may have many of: the record's value comes in as an alternate.
        [InlineData(FactTypeID.Residence, 0, "Boston")]
        // A single-fact type: by default the record's value becomes preferred and the tree's is kept as alternate...
        [InlineData(FactTypeID.Birth, 0, "Salem")]
        // ...unless the merge default asks for alternates.
        [InlineData(FactTypeID.Birth, 1, "Boston")]
        public void SameFactTypeWithOtherValuesKeepsBothAndPicksThePreferred(FactTypeID type, int mergeDefault, string preferredPlace)
        {
            // MergeDefault is a process-wide setting, so it is saved and restored in finally to
            // keep the other tests on their own value.
            var saved = FTM.Shared.Settings.Default.MergeDefault;
            FTM.Shared.Settings.Default.MergeDefault = mergeDefault;
            try
            {
                // Residence: the tree's Boston stays preferred and Salem comes in as an alternate;
                // Birth with 0: Salem becomes preferred; Birth with 1: Boston stays preferred. In
                // each case two facts of the type remain.
                var person = MergeIntoTree(p => AddFact(p, type, "1850", "Boston"), p => AddFact(p, type, "1850", "Salem"));
                Assert.Equal(2, person.Facts.FindAll(type).Count);
                Assert.Equal(preferredPlace, person.Facts.GetPreferred(type).Place.ToString());
            }
            finally { FTM.Shared.Settings.Default.MergeDefault = saved; }
        }

        [Fact]
        public void ARecordValueThatHoldsTheTreeValueReplacesIt()
        {
            // "14 Mar 1820" in Boston holds the tree's "1820" in Boston, so the single birth left
            // carries the fuller date and the record's citation.
            var person = MergeIntoTree(p => AddFact(p, FactTypeID.Birth, "1820", "Boston"), p => AddFact(p, FactTypeID.Birth, "14 Mar 1820", "Boston"));
            var birth = Assert.Single(person.Facts.FindAll(FactTypeID.Birth));
            Assert.Equal("14 Mar 1820", birth.Date.ToString());
            Assert.Equal("Salem town records", ((ICitationContainer)birth).Citations.GetAll().Single().Master.Title);
        }

        [Fact]
        public void ADuplicateFactIsSkippedButGetsTheRecordCitation()
        {
            // Identical date and place: no second birth is added, yet the existing one is cited to
            // the record's source.
            var person = MergeIntoTree(p => AddFact(p, FactTypeID.Birth, "1820", "Boston"), p => AddFact(p, FactTypeID.Birth, "1820", "Boston"));
            var birth = Assert.Single(person.Facts.FindAll(FactTypeID.Birth));
            Assert.Equal("Salem town records", ((ICitationContainer)birth).Citations.GetAll().Single().Master.Title);
        }

        /// <summary>Merges a record of Thomas Harlow into the tree's Thomas Harlow with the manager's default choices; returns him from the tree.</summary>
        static IPerson MergeIntoTree(Action<IPerson> treeFacts, Action<IPerson> recordFacts)
        {
            // A tree file of its own, outside the shell, deleted in finally.
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "webmerge-" + Guid.NewGuid().ToString("N") + ".ftmj");
            try
            {
                using (var tree = new DataManager(file))
                {
                    var thomas = tree.People.Create(new PersonData { Name = new PersonName("Thomas", "Harlow", ""), Sex = Sex.Male });
                    treeFacts(thomas);
                    // Thomas is made the current person before the manager is built, as
                    // OpenResearch does for the shell tests.
                    tree.SetCurrentPerson(thomas.ID);
                    // With facts: false the record has no facts, so recordFacts alone decides what
                    // it brings.
                    var record = HarlowRecord(withSpouse: false, facts: false);
                    recordFacts(record.FocusPerson);
                    // The facts recordFacts made were created after HarlowRecord cited its facts,
                    // so each is cited here to the record's single citation, the one whose master
                    // title the tests check.
                    foreach (ICitationContainer fact in record.FocusPerson.Facts.GetAll().OfType<ICitationContainer>())
                        fact.Citations.Attach(record.Citations.GetAll().Single());
                    // The merge runs here with no wizard or dialog, using the manager's default
                    // choices.
                    new WebMergeManager(tree, new FTM.Services.LocatorService(), record).PerformMerge();
                    // Fetched again by ID so the checks read the merged person from the tree.
                    return tree.People.Get(thomas.ID);
                }
            }
            finally { System.IO.File.Delete(file); }
        }

        /// <summary>
        /// The fact has no text; its date is parsed from the string and its place named as given.
        /// </summary>
        static void AddFact(IPerson person, FactTypeID type, string date, string place) =>
            person.Facts.Create(new FactData(new FactTypeData(type), null, Date.CreateInstance(date), new Place { Name = new PlaceName(place) }));

        /// <summary>With the sample tree open and its person of that id selected, chooses FamilySearch in the locations list
        /// and opens the FamilySearch person of that id from the search page, as a user does: the record is shown beside him.</summary>
        static void FetchBeside(ShellRun run, int treePerson, string id)
        {
            // These settings are process-wide and are set before the research view is opened.
            FTM.Shared.Settings.Default.UseChromium = false;
            FTM.Shared.Settings.Default.ShowSearchHelp = false;
            run.Form.Show();
            run.OpenSampleTree();
            run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().PerformClick();
            var providers = ShellRun.Find<ListView>(ShellRun.Find<SearchLocationsView>(run.Form));
            ShellRun.PumpUntil(() => providers.Items.Count > 0);
            var person = run.Root.Services.Get<IDataService>().People.Get(treePerson);
            // The selection is published globally, as the shell publishes choosing a person in the
            // tree.
            run.Root.EventTopics["PersonSelected"].Fire(run, new FTM.Shared.EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, false)), null, PublicationScope.Global);
            // Selecting the list item is what makes FamilySearch the current search provider.
            providers.Items.Cast<ListViewItem>().First(i => (i.Tag as SearchProvider)?.Name == "FamilySearch").Selected = true;
            var browser = (FTM.Shared.MyWebBrowser)ShellRun.Find<SearchView>(run.Form).Browser;
            // The FamilySearch search page has loaded in the built-in browser once this holds.
            ShellRun.PumpUntil(() => browser.Url?.LocalPath.EndsWith("FamilySearch_Find.html") == true);
            ((FamilySearchSearchAdaptor)browser.ObjectForScripting).FsSendIdForResultsDetail(id);
            // Merge becomes enabled once the fetched record has reached the research view.
            ShellRun.PumpUntil(() => MergeItem(run).Enabled);
            // The relatives' sources may still be on their way (the adaptor hands the record over before they all arrive).
            Pump();
        }

        // ---- helpers ----

        /// <summary>A tree with Thomas Harlow, born 1820 in Boston.</summary>
        static void HarlowTree(DataManager tree)
        {
            var thomas = tree.People.Create(new PersonData { Name = new PersonName("Thomas", "Harlow", ""), Sex = Sex.Male });
            thomas.Facts.Create(new FactData(new FactTypeData(FactTypeID.Birth), null, Date.CreateInstance("1820"), new Place { Name = new PlaceName("Boston, Massachusetts") }));
        }

        /// <summary>A record as the search adaptors build one: the focus person in the first family group, a citation to the record's source on the person and its facts.</summary>
        static SearchRecord HarlowRecord(bool withSpouse, bool facts = true, string focusId = null)
        {
            var record = new SearchRecord { ID = focusId ?? "5001" }; // a FamilySearch record bears its person's id
            var source = record.Sources.Create(new MasterSourceData { Title = "Salem town records" });
            var citation = record.Citations.Create(new CitationData { PID = "rec-5001", Location = "Page 12", CitationText = "Thomas Harlow, 1820-1890" });
            citation.Master = source;
            // With no focusId the person's ID is left to the Person, and the family group uses
            // whatever ID it ends up with.
            var thomas = record.People.Attach(new Person(new PersonData { ID = focusId, Name = new PersonName("Thomas", "Harlow", ""), Sex = Sex.Male }));
            record.FocusPerson = thomas;
            var clan = record.AddClan();
            clan.AddMember(new ClanMember("I", thomas.ID));
            if (facts)
            {
                AddFact(thomas, FactTypeID.Birth, "14 Mar 1820", "Boston, Massachusetts");
                AddFact(thomas, FactTypeID.Death, "2 Nov 1890", "Salem, Massachusetts");
            }
            // The citation goes on the person and on each fact; with facts: false only the person
            // gets it.
            thomas.Citations.Attach(citation);
            foreach (ICitationContainer fact in thomas.Facts.GetAll().OfType<ICitationContainer>())
                fact.Citations.Attach(citation);
            if (withSpouse)
            {
                var mary = record.People.Attach(new Person(new PersonData { Name = new PersonName("Mary", "Kent", ""), Sex = Sex.Female }));
                clan.AddMember(new ClanMember("E", mary.ID));
                // Mary's birth has a date but no place.
                mary.Facts.Create(new FactData(new FactTypeData(FactTypeID.Birth), null, Date.CreateInstance("3 Jun 1825"), null));
            }
            return record;
        }

        /// <summary>Opens the tree the filler makes, opens the research view and returns its collection work item.</summary>
        static WorkItem OpenResearch(ShellRun run, Action<DataManager> fill)
        {
            // The filler writes through its own DataManager, which is closed before the shell
            // opens the same file.
            using (var tree = new DataManager(run.TreeFile))
                fill(tree);
            var open = Shell.Program.OpenTree(run.Root, run.TreeFile);
            // The current person and the root's SelectedPerson are both set to the first person
            // before the research view opens.
            open.SetCurrentPerson(open.People.GetAll().First().ID);
            run.Root.State["SelectedPerson"] = open.People.GetAll().First();
            run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().PerformClick();
            var module = run.Root.WorkItems.Select(p => p.Value).OfType<ControlledWorkItem<ModuleController>>().Single();
            return module.WorkItems.Get("CollectionWorkItem");
        }

        /// <summary>The record arrives as the search view publishes a fetched record.</summary>
        static void ShowRecord(WorkItem collection, Record record)
        {
            // The record comes with no Match, and is published in the collection's work item
            // scope.
            collection.EventTopics["RecordFetched"].Fire(null, new FTM.Shared.EventArgs<Tuple<Record, Match>>(Tuple.Create(record, (Match)null)), collection, PublicationScope.WorkItem);
            Pump();
        }

        static void Pump()
        {
            // Twenty rounds of DoEvents with 10 ms sleeps give queued work about 200 ms to run.
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        /// <summary>Research > Merge.</summary>
        static ToolStripItem MergeItem(ShellRun run) =>
            ((ToolStripMenuItem)run.Form.MainMenu.Items[run.Form.MainMenu.Items.Count - 1]).DropDownItems["menuMerge"];

        /// <summary>Clicks Research > Merge.</summary>
        static void ClickMerge(ShellRun run)
        {
            var item = MergeItem(run);
            // Fails the test at once with a message instead of clicking a disabled item, which
            // would do nothing.
            Assert.True(item.Enabled, "Merge is disabled");
            item.PerformClick();
        }

        /// <summary>Steps through the merge wizard: Next until the summary, choosing the given option (rbNew, rbMerge) on a
        /// relative's page, then Merge.</summary>
        static Action Wizard(Form form, string relative)
        {
            // Null for any other form lets the next answer in the chain handle it.
            if (!(form is WebMergeWizard))
                return null;
            var tabs = (TabControl)form.Controls.Find("tabControl1", true)[0];
            if (tabs.SelectedTab.Name == "tabPageSummary")
                return Click(form, "btnMerge");
            // Only the first visible option panel is used; on pages without one, panel is null and
            // the wizard moves on.
            var panel = form.Controls.Find("mergeOptions", true).OfType<WebMergeOptionPanel>().FirstOrDefault(p => p.Visible);
            var option = (RadioButton)panel?.Controls.Find(relative, true)[0];
            // Choosing the option is an answer by itself; Next is clicked on the following tick
            // once it is checked.
            if (option != null && !option.Checked)
                return () => option.Checked = true;
            return Click(form, "btnNext");
        }

        /// <summary>
        /// OK is taken to be enabled once the merge is done; until then null keeps the timer
        /// polling.
        /// </summary>
        static Action Progress(Form form) =>
            form is WebMergeProgressDialog && form.Controls.Find("buttonOK", true)[0].Enabled ? Click(form, "buttonOK") : null;

        static Action Click(Form form, string name)
        {
            // Searched by control name through all nested controls; null lets the chain go on when
            // the form has no such button.
            var button = form.Controls.Find(name, true).OfType<Button>().FirstOrDefault();
            return button == null ? (Action)null : () => button.PerformClick();
        }

        static Action ClickText(Form form, string text)
        {
            // Searched by caption, for buttons whose names are not used.
            var button = ShellRun.All(form).OfType<Button>().FirstOrDefault(b => b.Text == text);
            return button == null ? (Action)null : () => button.PerformClick();
        }


        /// <summary>Plays the user at the module's modal forms: every tick, the answer for the topmost modal form runs
        /// (posted, so the tick returns first).</summary>
        sealed class User : IDisposable
        {
            /// <summary>
            /// Answers run at most every 100 ms.
            /// </summary>
            readonly Timer _timer = new Timer { Interval = 100 };
            /// <summary>
            /// The deadline is fixed when the User is created: 20 seconds for the whole using
            /// block, not for each form.
            /// </summary>
            readonly DateTime _giveUp = DateTime.Now.AddSeconds(20);
            /// <summary>
            /// Set while a posted action waits to run, so a tick cannot post a second one for the
            /// same form.
            /// </summary>
            bool _busy;
            public readonly List<Type> Seen = new List<Type>();

            public User(Func<Form, Action> answer)
            {
                _timer.Tick += (s, e) =>
                {
                    if (_busy) return;
                    // The last visible modal form in OpenForms is taken to be the one on top.
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (form != null && !Seen.Contains(form.GetType())) Seen.Add(form.GetType());
                    // A form the answers don't get past is closed, so a test fails instead of waiting for ever.
                    var action = form == null ? null : DateTime.Now > _giveUp ? form.Close : answer(form);
                    if (action == null) return;
                    _busy = true;
                    form.BeginInvoke(new Action(() =>
                    {
                        // Cleared before the action runs, because an action that opens another
                        // modal form blocks until that form closes, and the timer has to keep
                        // answering it in the meantime.
                        _busy = false;
                        try { action(); }
                        catch (Exception ex) { _error = _error ?? ex; }
                    }));
                };
                _timer.Start();
            }

            Exception _error;

            /// <summary>Stops answering; an exception thrown by what the user did fails the test here.</summary>
            public void Dispose()
            {
                // The timer is disposed first, so nothing is answered after the error is raised.
                _timer.Dispose();
                if (_error != null)
                    throw new InvalidOperationException("The module failed on a user action", _error);
            }
        }
    }
}
