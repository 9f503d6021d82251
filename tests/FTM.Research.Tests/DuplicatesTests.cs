/*
 * Drives the shell end to end through ShellRun: each test opens the sample tree, starts a
 * duplicate search or merge from the Tools menu or an event topic, and checks the tree and the
 * topics heard. Dialogs that a click will open are answered by handlers registered with run.Answer
 * before the click, because they are modal and would otherwise block the call. Heard, once added
 * to the root work item, records topic order. Some tests call MergeMatch, ContactMatcher and
 * MergeManager directly. The constructor and Dispose turn the backup prompt off and back on around
 * each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FTM.Data;
using FTM.Research.BusinessEntities.ContactMatch;
using FTM.Shared;
using FTM.UI.Common;
using FTM.UI.ExDuplicates;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared.Contacts;
using TaldaTor.Shared.Interfaces;
using Xunit;

namespace FTM.Research.Tests
{
    /// <summary>Duplicates and individual merge on the sample tree, whose people 29 and 37 are both Thomas Harlow.</summary>
    public class DuplicatesTests : IDisposable
    {
        /// <summary>
        /// Person IDs in the sample tree, cast from their numbers; AssertMerged picks whichever of
        /// the two was not kept.
        /// </summary>
        static readonly PersonID Thomas = (PersonID)29, OtherThomas = (PersonID)37;
        /// <summary>
        /// A field initializer runs before the constructor body, so this holds the user's setting
        /// from before the constructor turns it off.
        /// </summary>
        readonly bool _backupWarning = Settings.Default.ShowBackupWarningDialog;

        // The user has turned the backup prompt off.
        public DuplicatesTests() { Settings.Default.ShowBackupWarningDialog = false; }
        /// <summary>
        /// Restores the saved value so later tests and runs see the setting as it was.
        /// </summary>
        public void Dispose() { Settings.Default.ShowBackupWarningDialog = _backupWarning; }

        /// <summary>Records the topics a merge raises, in order.</summary>
        public class Heard
        {
            /// <summary>
            /// Filled by the handlers below; it stays empty until an instance is added to a work
            /// item, as the tests do with Items.AddNew.
            /// </summary>
            public List<string> Topics { get; } = new List<string>();
            /// <summary>
            /// ThreadOption.Publisher runs each handler on the thread that fires the topic, so
            /// Topics keeps the order in which the topics were fired.
            /// </summary>
            [EventSubscription("PreviewPersonDeleted", ThreadOption.Publisher)] public void OnPreview(object s, EventArgs<PersonData> e) => Topics.Add("PreviewPersonDeleted");
            [EventSubscription("PersonDeleted", ThreadOption.Publisher)] public void OnDeleted(object s, EventArgs<PersonData> e) => Topics.Add("PersonDeleted");
            [EventSubscription("PersonSelected", ThreadOption.Publisher)] public void OnSelected(object s, EventArgs<Tuple<IPerson, bool>> e) => Topics.Add("PersonSelected");
            [EventSubscription("HomePersonChanged", ThreadOption.Publisher)] public void OnHome(object s, EventArgs<IPerson> e) => Topics.Add("HomePersonChanged");
        }

        /// <summary>
        /// A plain contact with settable members, so tests can give the contact matchers exactly
        /// the name, birthday and sex they need.
        /// </summary>
        sealed class Contact : IContactWithGender
        {
            public ContactName Name { get; set; }
            public DateTime? PersonBirthday { get; set; }
            public Sex Gender { get; set; }
        }

        /// <summary>
        /// Single fails unless exactly one child work item is the module's ControlledWorkItem, so a
        /// missing or repeated module shows up at once.
        /// </summary>
        static WorkItem Module(ShellRun run) => run.Root.WorkItems.Select(p => p.Value).OfType<ControlledWorkItem<ModuleController>>().Single();

        /// <summary>Opens the duplicate list from the shell's Tools menu (the full or the quick search).</summary>
        static FindDuplicatePeople OpenFindDuplicates(ShellRun run, string item = "FindDuplicatePeople")
        {
            // The click runs the menu command; the form it opens is then looked up among the open
            // forms, and Single requires exactly one.
            run.Form.ToolsMenu.DropDownItems[item].PerformClick();
            return Application.OpenForms.OfType<FindDuplicatePeople>().Single();
        }

        /// <summary>
        /// ShellRun.Find searches the form's controls for the grid.
        /// </summary>
        static DataGridView Grid(Form form) => ShellRun.Find<DataGridView>(form);
        /// <summary>
        /// A name the form lacks gives null here, and the click then fails with a null reference.
        /// </summary>
        static void Click(Form form, string button) => ((Button)form.Controls[button]).PerformClick();

        /// <summary>Answers the save prompt of the closing duplicates form with the named button.</summary>
        static void AnswerSavePrompt(ShellRun run, string button) =>
            run.Answer<Form>(f => ShellRun.Find<FlowLayoutPanel>(f).Controls.OfType<Button>().Single(b => b.Text == button).PerformClick(),
                f => f.Text == GlobalStrings.WindowTitleBlank && !(f is FindDuplicatePeople));

        /// <summary>
        /// Registered before the action that opens the merge dialog; pressing its AcceptButton
        /// confirms the merge with the choices the dialog offers.
        /// </summary>
        static void AcceptMerge(ShellRun run) => run.Answer<IndividualMerge>(f => ((Button)f.AcceptButton).PerformClick());

        /// <summary>The one Thomas Harlow left has both people's births and the occupation of the merged one.</summary>
        static void AssertMerged(DataManager tree, PersonID kept)
        {
            // Whichever ID was not kept must be gone from the tree.
            Assert.Null(tree.People.Get(kept == Thomas ? OtherThomas : Thomas));
            // Exactly one person may still show that name, and it must carry the kept ID.
            var person = Assert.Single(tree.People.GetAll(), p => p.ToString() == "Thomas Harlow");
            Assert.Equal(kept, person.ID);
            var facts = person.Facts.GetAll().ToList();
            // Two births means both people's birth facts survived; the occupation fact comes from
            // the person merged away.
            Assert.Equal(2, facts.Count(f => f.Type.ID == FactTypeID.Birth));
            Assert.Contains(facts, f => f.Type.ID == FactTypeID.Occupation && f.ToString().Contains("Clerk"));
        }

        [Fact]
        public void FindDuplicatePeopleListsTheSamplePairAndMergesIt()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                // Added before any action so that every topic of the merge is recorded.
                var heard = run.Root.Items.AddNew<Heard>();
                var form = OpenFindDuplicates(run);
                // The sample tree yields exactly one duplicate pair, so the grid has exactly one
                // row; its Tag carries the MatchScore.
                var row = Assert.Single(Grid(form).Rows.Cast<DataGridViewRow>());
                var match = (MatchScore)row.Tag;
                // Sorting the two IDs makes the check hold whichever of the pair the search lists
                // as the tree person.
                Assert.Equal(new[] { Thomas, OtherThomas }, new[] { match.FTMPerson.ID, match.MergePerson.ID }.OrderBy(id => (int)id));
                // The pair must score at least 400.
                Assert.True(match.Score > 399);

                // Making a cell of the row current selects the pair the Merge button acts on.
                Grid(form).CurrentCell = row.Cells[0];
                AcceptMerge(run);
                Click(form, "buttonMerge");

                // The row's FTMPerson is the one kept.
                AssertMerged(tree, match.FTMPerson.ID);
                // Take(3) checks only the first topics in order; topics raised after them are not
                // checked.
                Assert.Equal(new[] { "PreviewPersonDeleted", "PersonSelected", "PersonDeleted" }, heard.Topics.Take(3));
                Assert.True(form.IsDisposed); // the last pair merged closes the form
            }
        }

        [Fact]
        public void QuickFindDuplicatesListsTheSamplePairWithItsQuickScore()
        {
            // Each search runs in its own shell on a freshly opened sample tree, so neither search
            // sees state left by the other.
            int full;
            using (var run = new ShellRun())
            {
                run.OpenSampleTree();
                full = ((MatchScore)Assert.Single(Grid(OpenFindDuplicates(run)).Rows.Cast<DataGridViewRow>()).Tag).Score;
            }
            using (var run = new ShellRun())
            {
                run.OpenSampleTree();
                var quick = (MatchScore)Assert.Single(Grid(OpenFindDuplicates(run, "QuickFindDuplicatePeople")).Rows.Cast<DataGridViewRow>()).Tag;
                Assert.Equal(new[] { Thomas, OtherThomas }, new[] { quick.FTMPerson.ID, quick.MergePerson.ID }.OrderBy(id => (int)id));
                // Both searches find the same pair, but the quick search scores it differently
                // from the full one.
                Assert.NotEqual(full, quick.Score);
            }
        }

        [Fact]
        public void QuickFindDuplicatesScoresWivesOfOtherNamesBelowWivesOfOneName()
        {
            // Builds a fresh sample tree for each call, gives person 29 a wife named Jane Smith
            // and person 37 the given wife, then returns the quick score of the row whose tree
            // person is 29.
            int Quick(string otherWife)
            {
                using (var run = new ShellRun())
                {
                    var tree = run.OpenSampleTree();
                    foreach (var (id, wife) in new[] { (Thomas, "Jane Smith"), (OtherThomas, otherWife) })
                    {
                        // The name is split on one space: the first word is the given name, the
                        // second the surname.
                        var name = wife.Split(' ');
                        var person = tree.People.Create(new PersonData { Name = new TaldaTor.Shared.PersonName(name[0], name[1], ""), Sex = Sex.Female });
                        // The husband is Primary and the new woman Secondary in each relationship.
                        tree.Relationships.Create(new RelationshipData { Primary = tree.People.Get(id), Secondary = person });
                    }
                    var rows = Grid(OpenFindDuplicates(run, "QuickFindDuplicatePeople")).Rows.Cast<DataGridViewRow>().Select(r => (MatchScore)r.Tag);
                    return rows.Single(m => m.FTMPerson.ID == Thomas).Score;
                }
            }
            // Rose Jones has as many letters as Jane Smith in each name, but not the same ones.
            Assert.True(Quick("Rose Jones") < Quick("Jane Smith"));
        }

        [Fact]
        public void RemovingARowAndGoingToAPersonWork()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                int peopleViews = 0;
                // Counts runs of the People_View command, which going to a person must trigger
                // exactly once.
                run.Root.Commands["People_View"].ExecuteAction += (s, e) => peopleViews++;
                var form = OpenFindDuplicates(run);
                var grid = Grid(form);
                var match = (MatchScore)grid.Rows[0].Tag;

                // The cell in the second column (index 1) belongs to the row's MergePerson, as the
                // selected-person check below confirms.
                grid.CurrentCell = grid.Rows[0].Cells[1];
                Click(form, "button1");
                Assert.Equal(1, peopleViews);
                Assert.Equal(match.MergePerson.ID, ((IPerson)run.Root.State["SelectedPerson"]).ID);

                // Removing the row takes it off the list and sets the total label to zero, yet the
                // tree keeps all 8 people: only the list changes.
                Click(form, "buttonRemove");
                Assert.Equal(0, grid.Rows.Count);
                Assert.Equal("0", form.Controls["labelTotalMatches"].Text);
                Assert.Equal(8, tree.People.GetAll().Count());
            }
        }

        [Fact]
        public void ClosingSavesTheListAndReopeningOffersLoadOrRematch()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                var form = OpenFindDuplicates(run);
                // The save prompt appears while the form closes, so its answer is registered
                // first.
                AnswerSavePrompt(run, GlobalStrings.SaveButton);
                Click(form, "buttonClose");
                // The saved list is stored in the tree's settings as pairs of two person IDs and a
                // score, joined by colons.
                Assert.Matches("^(29:37|37:29):[0-9]+$", tree.NextDB.DbSettingsManager.DuplicatePeopleList);

                // Accepting the load prompt reuses the saved list, so the title ends with the
                // from-saved-list text.
                run.Answer<LoadSavedListMessage>(f => ((Button)f.AcceptButton).PerformClick());
                form = OpenFindDuplicates(run);
                Assert.EndsWith(GlobalStrings.FromSavedList, form.Text);
                Assert.Equal(1, Grid(form).Rows.Count);
                AnswerSavePrompt(run, GlobalStrings.SaveButton);
                form.Close();

                // Cancelling the load prompt runs a new search instead, so the title lacks that
                // text but the same single pair is found.
                run.Answer<LoadSavedListMessage>(f => ((Button)f.CancelButton).PerformClick());
                form = OpenFindDuplicates(run);
                Assert.DoesNotContain(GlobalStrings.FromSavedList, form.Text);
                Assert.Equal(1, Grid(form).Rows.Count);
                // Cancel on the save prompt leaves no saved list; the ?? "" lets a null setting
                // pass as empty too.
                AnswerSavePrompt(run, "Cancel");
                form.Close();
                Assert.Empty(tree.NextDB.DbSettingsManager.DuplicatePeopleList ?? "");
            }
        }

        [Fact]
        public void FindExactDuplicatePeopleOpensTheWindowWithTheModuleServicesAndClosesWithTheTree()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                run.Form.ToolsMenu.DropDownItems["FindExactDuplicatePeople"].PerformClick();
                // The window is held in the module work item's Items under this key; the cast
                // checks that it is the ExactDuplicates view.
                var window = (ExactDuplicates)Module(run).Items.Get("PeopleFindExactDuplicates");
                Assert.True(window.IsVisible);
                var model = (ExactDuplicatesViewModel)window.DataContext;
                // The view model must use the open tree as its data service.
                Assert.Same(tree, model.DataService);

                // Going to a person from the view model sets the shell's selected person.
                model.Navigator.NavigateToPerson(tree.People.Get(OtherThomas));
                Assert.Equal(OtherThomas, ((IPerson)run.Root.State["SelectedPerson"]).ID);

                // Closing the tree must hide the window and remove it from the module's items.
                Shell.Program.CloseTree(run.Root);
                Assert.False(window.IsVisible);
                Assert.Null(Module(run).Items.Get("PeopleFindExactDuplicates"));
            }
        }

        [Fact]
        public void MergeIndividualsMergesTheChosenPersonIntoTheSelectedOne()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                var heard = run.Root.Items.AddNew<Heard>();
                run.Root.State["SelectedPerson"] = tree.People.Get(Thomas);
                // NextResult supplies the person the find-person step returns, so no search dialog
                // has to be answered.
                FindPersonDialogController.NextResult = c => tree.People.Get(OtherThomas);
                AcceptMerge(run);
                run.Form.ToolsMenu.DropDownItems["MergeIndividuals"].PerformClick();

                AssertMerged(tree, Thomas);
                // This path raises person-deleted before person-selected, the reverse of the
                // duplicate-list merge.
                Assert.Equal(new[] { "PreviewPersonDeleted", "PersonDeleted", "PersonSelected" }, heard.Topics);
            }
        }

        [Fact]
        public void MergeTwoPeopleMergesTheSecondIntoTheFirst()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                AcceptMerge(run);
                // The tuple is (37, 29); the second person is merged into the first, so 29
                // disappears and 37 is kept.
                run.Root.EventTopics["MergeTwoPeople"].Fire(this, new EventArgs<Tuple<IPerson, IPerson>>(Tuple.Create(tree.People.Get(OtherThomas), tree.People.Get(Thomas))), null, PublicationScope.Global);
                // No assertion runs until PumpUntil sees person 29 gone.
                ShellRun.PumpUntil(() => tree.People.Get(Thomas) == null);
                AssertMerged(tree, OtherThomas);
            }
        }

        [Fact]
        public void MergingAPersonWithThemselfIsRefused()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                var heard = run.Root.Items.AddNew<Heard>();
                run.Root.State["SelectedPerson"] = tree.People.Get(Thomas);
                // Returning the controller's own person makes the chosen and selected people the
                // same.
                FindPersonDialogController.NextResult = c => c.Person;
                bool refused = false;
                // The refusal is a form titled with the cannot-merge text; the handler notes it
                // and closes it.
                run.Answer<Form>(f => { refused = true; f.Close(); }, f => f.Text == GlobalStrings.CannotMergeDirectRelatives);
                run.Form.ToolsMenu.DropDownItems["MergeIndividuals"].PerformClick();

                Assert.True(refused);
                // A refused merge fires none of the topics and deletes no one: the tree keeps its
                // 8 people.
                Assert.Empty(heard.Topics);
                Assert.Equal(8, tree.People.GetAll().Count());
            }
        }

        [Fact]
        public void MergingAwayTheHomePersonMovesItToTheKeptPerson()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                // Person 37, who will be merged away, is made the home person first.
                tree.SetHomePerson(OtherThomas);
                var heard = run.Root.Items.AddNew<Heard>();
                run.Root.State["SelectedPerson"] = tree.People.Get(Thomas);
                FindPersonDialogController.NextResult = c => tree.People.Get(OtherThomas);
                AcceptMerge(run);
                run.Form.ToolsMenu.DropDownItems["MergeIndividuals"].PerformClick();

                // The home person moves to the kept person 29, and HomePersonChanged is the last
                // topic raised.
                Assert.Equal(Thomas, tree.HomePerson);
                Assert.Equal("HomePersonChanged", heard.Topics.Last());
            }
        }

        [Fact]
        public void DuplicateScoresRankTheSamePersonAboveRelativesAndStrangers()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                // The same tree serves as both sides; PeopleToMatch limits the candidates to its
                // people, and the matcher is disposed after use.
                using (var matcher = new MergeMatch(tree, tree) { PeopleToMatch = tree.People.GetAll() })
                {
                    // ComparePeople returns an integer score; the pair must beat a sister, a
                    // father and an unrelated woman.
                    int pair = matcher.ComparePeople(Thomas, OtherThomas);
                    Assert.True(pair > matcher.ComparePeople(Thomas, (PersonID)33)); // his sister Anna
                    Assert.True(pair > matcher.ComparePeople(Thomas, (PersonID)14)); // his father James
                    Assert.True(pair > matcher.ComparePeople(Thomas, (PersonID)9));  // Mary Kent
                }
            }
        }

        [Fact]
        public void ContactMatcherPairsTreePeopleWithContactsOfTheSameName()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                var thomas = new Contact { Name = new ContactName { GivenName = "Thomas", FamilyName = "Harlow" }, PersonBirthday = new DateTime(1872, 4, 17), Gender = Sex.Male };
                var mary = new Contact { Name = new ContactName { GivenName = "Mary", FamilyName = "Kent" }, PersonBirthday = new DateTime(1825, 6, 3), Gender = Sex.Female };
                var matcher = new ContactMatcher();
                // Matches maps each tree person to the contacts that fit; the last argument is
                // passed as null.
                matcher.FindMatches(tree, tree.People.GetAll().Select(p => p.ID).ToList(), new List<IContactWithGender> { thomas, mary }, null);

                Assert.Same(thomas, Assert.Single(matcher.Matches[Thomas]).Contact);
                Assert.Same(mary, Assert.Single(matcher.Matches[(PersonID)9]).Contact);
                // Person 33 shares the surname but got no entry, since no contact has her given
                // name.
                Assert.False(matcher.Matches.ContainsKey((PersonID)33));
            }
        }

        [Fact]
        public void MergeManagerMergeSurvivesSavingAndReopeningTheTree()
        {
            // A unique temp path with the .ftmj extension, deleted in the finally block even when
            // an assertion fails.
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "merge-" + Guid.NewGuid().ToString("N") + ".ftmj");
            try
            {
                var dm = new DataManager(file);
                var kept = dm.People.Create(new PersonData { Name = new TaldaTor.Shared.PersonName("Thomas", "Harlow", ""), Sex = Sex.Male });
                kept.Facts.Create(new FactData(new FactTypeData(FactTypeID.Birth), null, TaldaTor.Shared.Date.CreateInstance("17 Apr 1872"), null));
                var merged = dm.People.Create(new PersonData { Name = new TaldaTor.Shared.PersonName("Thomas", "Harlow", ""), Sex = Sex.Male });
                merged.Facts.Create(new FactData(new FactTypeData(FactTypeID.Occupation), new TaldaTor.Shared.Text("Clerk")));
                var manager = new MergeManager(dm);
                var choices = merged.Facts.GetAll().Where(f => f.Type.ID == FactTypeID.Occupation)
                    .Select(f => new MergeFact { fact = f, flag = MergeFlag.KeepAll | MergeFlag.Preferred }).ToList();
                manager.AddMergePerson(merged, kept, choices, new List<MergeNote>());
                // The merge moves the chosen facts onto the kept person and removes the merged
                // one.
                manager.PerformMerge(merged, kept);
                // The DataManager is disposed before the file is opened again, so the reopened
                // tree reads what was written.
                dm.Dispose();

                using (var reopened = new DataManager(file))
                {
                    var person = Assert.Single(reopened.People.GetAll());
                    Assert.Contains(person.Facts.GetAll(), f => f.Type.ID == FactTypeID.Birth);
                    Assert.Contains(person.Facts.GetAll(), f => f.Type.ID == FactTypeID.Occupation);
                }
            }
            finally { System.IO.File.Delete(file); }
        }

        [Fact]
        public void ContactNamesMatchOnlyThePeopleTheyFit()
        {
            using (var run = new ShellRun())
            {
                var tree = run.OpenSampleTree();
                var people = tree.People.GetAll().Select(p => p.ID).ToList();
                var matcher = new ContactMatcher();
                // A display name alone is enough for the contact matcher, and it matches only
                // person 9.
                matcher.FindMatches(tree, people, new Contact { Name = new ContactName { DisplayName = "Mary Kent" } }, null, System.Threading.CancellationToken.None);
                Assert.Equal(new[] { (PersonID)9 }, matcher.Matches.Keys);

                var exact = new ExactContactMatcher();
                // The exact matcher ignores letter case; it yields a single entry, for person 29
                // only, with a score of 1.
                exact.FindMatches(tree, people, new Contact { Name = new ContactName { GivenName = "thomas", FamilyName = "HARLOW" } }, null, System.Threading.CancellationToken.None);
                var match = Assert.Single(Assert.Single(exact.Matches).Value);
                Assert.Equal(Thomas, match.Person.ID);
                Assert.Equal(1, match.Score);
            }
        }
    }
}
