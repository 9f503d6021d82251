/*
 * Checks merging another family file into the open tree, both through the File menu and by calling
 * MergeMatch, MergeFact.SetMergeFlag and MergeManager directly on two loaded trees. Menu tests
 * queue steps on a User, whose timer answers each modal window in turn while the menu click's
 * modal loops run; the windows seen and the review rows are written to the test output even when
 * an assertion fails. Sample trees are copied to temp files first, so the files in stubs/data are
 * never changed, and Dispose deletes every temp path the test asked for. Heard records the topics
 * the module raises after a merge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using FTM.Data;
using TaldaTor.Shared.Interfaces;
using Xunit;
using Xunit.Abstractions;

namespace FTM.Research.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so each test gets its
    /// own temp-file list.
    /// </summary>
    public class FileMergeTests : IDisposable
    {
        /// <summary>
        /// xUnit's per-test output, where the windows seen and the rows read are printed.
        /// </summary>
        readonly ITestOutputHelper _out;
        /// <summary>
        /// Every path TempFile hands out, whether or not a file was ever written there.
        /// </summary>
        readonly List<string> _files = new List<string>();
        public FileMergeTests(ITestOutputHelper output) { _out = output; }

        /// <summary>A temp file for the test (deleted afterwards), holding a copy of the sample tree of stubs/data when one is named.</summary>
        string TempFile(string extension, string sample = null)
        {
            // The N format gives 32 hex digits with no dashes, so each path is new and the copy
            // below never meets an existing file.
            var file = Path.Combine(Path.GetTempPath(), "merge-test-" + Guid.NewGuid().ToString("N") + extension);
            _files.Add(file);
            // Without a sample only the path is returned; the caller writes the file.
            if (sample == null) return file;
            // If FTM_RECORDS is set, its folder is tried first for the sample.
            var records = Environment.GetEnvironmentVariable("FTM_RECORDS");
            var dir = records != null ? Path.GetDirectoryName(records) : null;
            // While no folder holding the sample has been found, each ancestor of the program's
            // folder is tried in turn, starting with that folder itself, by looking in its
            // stubs/data subfolder. If FTM_RECORDS already points at a folder with the sample, the
            // loop body never runs. If no folder has it, dir ends at the last tried path and
            // File.Copy throws.
            for (var up = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); (dir == null || !File.Exists(Path.Combine(dir, sample))) && up != null; up = up.Parent)
                dir = Path.Combine(up.FullName, "stubs", "data");
            File.Copy(Path.Combine(dir, sample), file);
            return file;
        }

        /// <summary>
        /// Sample trees are copied with the .ftm extension.
        /// </summary>
        string Sample(string name) => TempFile(".ftm", name);

        /// <summary>
        /// File.Delete does nothing for a path with no file, so paths that were never written cause
        /// no error.
        /// </summary>
        public void Dispose() => _files.ForEach(File.Delete);

        [Fact]
        public void FileMergeMatchesTheSharedPeopleAndMergesTheBranchIntoTheSavedTree()
        {
            var branch = Sample("harlow-family-branch.ftm");
            // The branch text is read before the merge, to prove afterwards that the merge did not
            // rewrite the file.
            var branchText = File.ReadAllText(branch);
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                var heard = run.Root.Items.AddNew<Heard>();
                var rows = new List<string>();
                // Steps are answered in order: the first message box gets No, the file dialog is
                // given the branch, the wizard's first page gets Next, and the review page's rows
                // are read before Merge is pressed.
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, branch))
                    .Then(f => f is Views.MergeWizard, f => User.Press(f, "btnNext"))
                    .Then(Reviewing, f => { rows.AddRange(Rows(f)); User.Press(f, "btnMerge"); });
                // The click returns only after the modal windows close, and the timer answers them
                // meanwhile; finally prints the log even when a step fails.
                try { run.Form.FileMenu.DropDownItems["FileMerge"].PerformClick(); }
                finally { foreach (var s in user.Seen.Concat(rows)) _out.WriteLine(s); }

                // Matched people are listed first and the two new ones last, each shown with the
                // tree person it was matched to.
                Assert.Equal(new[] { "Mary Kent -> Mary Kent", "Sarah Harlow -> Sarah Harlow", "William Harlow -> William Harlow", "George Mills -> new", "Henry Mills -> new" }, rows);
                Assert.Contains("GlobalRefresh", heard.Topics);
                Assert.Contains("DatabaseHasChanged", heard.Topics);
                // Closing and reopening the tree from its file shows the merge was saved: the 8
                // sample people plus 2 new ones make 10.
                Shell.Program.CloseTree(run.Root);
                var tree = Shell.Program.OpenTree(run.Root, run.TreeFile);
                Assert.Equal(10, tree.People.Count);
                var sarah = tree.People.GetAll().Single(p => p.Name.ToString() == "Sarah Harlow");
                Assert.Equal("3 Mar 1920", sarah.Death?.Date?.ToString());
                Assert.Equal("George Mills", sarah.Spouse?.Name.ToString());
                Assert.Equal("Henry Mills", sarah.GetChildren().Single().Person.Name.ToString());
                // The merge must leave the branch file writable and byte for byte as it was.
                Assert.False(File.GetAttributes(branch).HasFlag(FileAttributes.ReadOnly));
                Assert.Equal(branchText, File.ReadAllText(branch));
            }
        }

        [Fact]
        public void FileMergeIntoAnEmptyTreeAddsEveryPersonOfTheFileAsNew()
        {
            var branch = Sample("harlow-family-branch.ftm");
            using (var run = new ShellRun())
            using (var user = new User())
            {
                // Opening a path that has no file yet gives a new, empty tree.
                Shell.Program.OpenTree(run.Root, run.TreeFile);   // no file yet: a new, empty tree
                var rows = new List<string>();
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, branch))
                    .Then(f => f is Views.MergeWizard, f => User.Press(f, "btnNext"))
                    .Then(Reviewing, f => { rows.AddRange(Rows(f)); User.Press(f, "btnMerge"); });
                try { run.Form.FileMenu.DropDownItems["FileMerge"].PerformClick(); }
                finally { foreach (var s in user.Seen.Concat(rows)) _out.WriteLine(s); }

                // The rows are sorted before comparing, because this check does not fix their
                // order.
                Assert.Equal(new[] { "George Mills -> new", "Henry Mills -> new", "Mary Kent -> new", "Sarah Harlow -> new", "William Harlow -> new" }, rows.OrderBy(r => r));
                Assert.Equal(5, run.Root.Services.Get<IDataService>().People.Count);
            }
        }

        [Fact]
        public void QuickFileMergeMatchesByQuickSearchAndMerges()
        {
            var branch = Sample("harlow-family-branch.ftm");
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                var heard = run.Root.Items.AddNew<Heard>();
                var rows = new List<string>();
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, branch))
                    .Then(f => f is Views.MergeWizard w && w.UseQuickSearchDuplicates, f => User.Press(f, "btnNext"))
                    .Then(Reviewing, f => { rows.AddRange(Rows(f)); User.Press(f, "btnMerge"); });
                try { run.Form.FileMenu.DropDownItems["QuickFileMerge"].PerformClick(); }
                finally { foreach (var s in user.Seen.Concat(rows)) _out.WriteLine(s); }

                Assert.Equal(new[] { "Mary Kent -> Mary Kent", "Sarah Harlow -> Sarah Harlow", "William Harlow -> William Harlow", "George Mills -> new", "Henry Mills -> new" }, rows);
                // The quick merge raises only GlobalRefresh, not DatabaseHasChanged as the full
                // merge does.
                Assert.Equal(new[] { "GlobalRefresh" }, heard.Topics);
                Assert.Equal(10, run.Root.Services.Get<IDataService>().People.Count);
            }
        }

        [Theory]
        [InlineData("FileMerge")]
        [InlineData("QuickFileMerge")]
        public void MergingAGedcomFileImportsItShowsTheSummaryThenMatches(string item)
        {
            var ged = TempFile(".ged");
            // The GEDCOM has three individuals and one family, which is what the import summary
            // must report.
            File.WriteAllLines(ged, new[] { "0 HEAD", "0 @I1@ INDI", "1 NAME William /Harlow/", "1 SEX M", "1 BIRT", "2 DATE 14 Mar 1820", "2 PLAC Boston, Suffolk, Massachusetts, USA",
                "0 @I2@ INDI", "1 NAME Ruth /Harlow/", "1 SEX F", "1 BIRT", "2 DATE 1851", "0 @F1@ FAM", "1 CHIL @I2@",
                "0 @I3@ INDI", "1 NAME Thomas /Harlow/", "1 SEX M", "0 TRLR" });   // the tree holds two Thomas Harlows
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                var rows = new List<string>();
                string[] counts = null;
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, ged))
                    .Then(f => f is ImportSummary, f => { counts = new[] { "indsLabel", "familiesLabel" }.Select(n => f.Controls.Find(n, true).Single().Text).ToArray(); User.Press(f, "okButton"); })
                    .Then(f => f is Views.MergeWizard w && w.UseQuickSearchDuplicates == (item == "QuickFileMerge"), f => User.Press(f, "btnNext"))
                    .Then(Reviewing, f => { rows.AddRange(Rows(f)); User.Press(f, "btnMerge"); });
                try { run.Form.FileMenu.DropDownItems[item].PerformClick(); }
                finally { foreach (var s in user.Seen.Concat(rows)) _out.WriteLine(s); }

                Assert.Equal(new[] { "3", "1" }, counts);
                Assert.Equal(new[] { "Thomas Harlow -> Thomas Harlow", "William Harlow -> William Harlow", "Ruth Harlow -> new" }, rows);
                Shell.Program.CloseTree(run.Root);
                // Only the one unmatched person is added: 8 plus 1 makes 9.
                Assert.Equal(9, Shell.Program.OpenTree(run.Root, run.TreeFile).People.Count);
            }
        }

        [Fact]
        public void FileMergeOfSelectedPeopleMergesOnlyThoseChosenInThePeopleFilter()
        {
            var branch = Sample("harlow-family-branch.ftm");
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                var rows = new List<string>();
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, branch))
                    .Then(f => f is Views.MergeWizard, f => ((RadioButton)f.Controls.Find("rbIncludeSelectedPeople", true).Single()).PerformClick())
                    .Then(f => f is PeopleFilterDialog && ShellRun.Find<CheckedListBox>(f).Items.Count == 5, f =>
                    {
                        var list = ShellRun.Find<CheckedListBox>(f);
                        // Only one person is checked, so the review lists only that person, as
                        // new, and the tree grows from 8 to 9.
                        list.SetItemChecked(list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Henry Mills"), true);
                        User.Click(f, "OK");
                    })
                    .Then(f => f is Views.MergeWizard, f => User.Press(f, "btnNext"))
                    .Then(Reviewing, f => { rows.AddRange(Rows(f)); User.Press(f, "btnMerge"); });
                try { run.Form.FileMenu.DropDownItems["FileMerge"].PerformClick(); }
                finally { foreach (var s in user.Seen.Concat(rows)) _out.WriteLine(s); }

                Assert.Equal(new[] { "Henry Mills -> new" }, rows);
                Assert.Equal(9, run.Root.Services.Get<IDataService>().People.Count);
            }
        }

        [Fact]
        public void APersonRemovedFromAFileMergeLeavesTheReviewListAndTheOthersStay()
        {
            var branch = Sample("harlow-family-branch.ftm");
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                var rows = new List<string>();
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, branch))
                    .Then(f => f is Views.MergeWizard, f => User.Press(f, "btnNext"))
                    .Then(Reviewing, f =>
                    {
                        var list = (ListView)f.Controls.Find("listViewMergePeople", true).Single();
                        // The review list is virtual: VirtualListSize gives the row count and
                        // Items[i] builds each row, whose Tag holds its MatchScore.
                        list.SelectedIndices.Add(Enumerable.Range(0, list.VirtualListSize).First(i => list.Items[i].Tag is MatchScore m && m.MergePerson.Name.ToString() == "Mary Kent"));
                        // The remove command acts on the selected row; the rows are read only
                        // after it, so the removed person must be missing from them.
                        list.ContextMenuStrip.Items["removePersonFromMergeToolStripMenuItem"].PerformClick();
                        rows.AddRange(Rows(f));
                        User.Press(f, "btnMerge");
                    });
                try { run.Form.FileMenu.DropDownItems["FileMerge"].PerformClick(); }
                finally { foreach (var s in user.Seen.Concat(rows)) _out.WriteLine(s); }

                Assert.Equal(new[] { "Sarah Harlow -> Sarah Harlow", "William Harlow -> William Harlow", "George Mills -> new", "Henry Mills -> new" }, rows);
                // The removed person was a matched one, so the count is still 8 plus the 2 new
                // people.
                Assert.Equal(10, run.Root.Services.Get<IDataService>().People.Count);
            }
        }

        [Fact]
        public void FileMergeInAppendModeAddsEveryPersonOfTheFileUnmatched()
        {
            var branch = Sample("harlow-family-branch.ftm");
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, branch))
                    .Then(f => f is Views.MergeWizard, f => ((RadioButton)f.Controls.Find("rbAppend", true).Single()).PerformClick())
                    .Then(Reviewing, f => User.Press(f, "btnMerge"));
                try { run.Form.FileMenu.DropDownItems["FileMerge"].PerformClick(); }
                finally { foreach (var s in user.Seen) _out.WriteLine(s); }

                var tree = run.Root.Services.Get<IDataService>();
                // All 5 branch people are added unmatched, 8 plus 5 makes 13, so a person the two
                // files share now appears twice.
                Assert.Equal(13, tree.People.Count);
                Assert.Equal(2, tree.People.GetAll().Count(p => p.Name.ToString() == "Sarah Harlow"));
            }
        }

        [Fact]
        public void FileMergeOfAnUnreadableFileShowsTheErrorAndLeavesTheTree()
        {
            var broken = TempFile(".ftm");
            File.WriteAllText(broken, "this is no family tree");
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                var heard = run.Root.Items.AddNew<Heard>();
                string error = null;
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(FileDialogForm, f => User.ChooseFile(f, broken))
                    .Then(User.IsMessage, f => { error = f.Text + ": " + User.MessageText(f); User.Click(f, "OK"); });
                try { run.Form.FileMenu.DropDownItems["FileMerge"].PerformClick(); }
                finally { foreach (var s in user.Seen) _out.WriteLine(s); }

                Assert.StartsWith(FTM.Shared.GlobalStrings.ErrorCaption + ": " + string.Format(FTM.Shared.GlobalStrings.FailedToOpenFile, broken), error);
                // A failed open raises no topics, and reopening the tree shows its 8 people
                // untouched.
                Assert.Empty(heard.Topics);
                Shell.Program.CloseTree(run.Root);
                Assert.Equal(8, Shell.Program.OpenTree(run.Root, run.TreeFile).People.Count);
            }
        }

        [Fact]
        public void MergeFileFromTreeDownloadMergesThePathAndReportsCompletion()
        {
            var branch = Sample("harlow-family-branch.ftm");
            using (var run = new ShellRun())
            using (var user = new User())
            {
                run.OpenSampleTree();
                var heard = run.Root.Items.AddNew<Heard>();
                // No file-dialog step is queued, since the topic carries the file path itself.
                user.Then(User.IsMessage, f => User.Click(f, "No"))
                    .Then(f => f is Views.MergeWizard, f => User.Press(f, "btnNext"))
                    .Then(Reviewing, f => User.Press(f, "btnMerge"));
                try
                {
                    run.Root.EventTopics["MergeFileFromTreeDownload"].Fire(this, new FTM.Shared.EventArgs<string>(branch), null, PublicationScope.Global);
                    // Waits until both topics have arrived before checking them.
                    ShellRun.PumpUntil(() => heard.Topics.Count >= 2);
                }
                finally { foreach (var s in user.Seen) _out.WriteLine(s); }

                // The reopen topic comes first, then completion with the merged path appended.
                Assert.Equal(new[] { "ReopenFtmFile", "MergeFileFromTreeDownloadCompleted " + branch }, heard.Topics);
                Assert.Equal(10, run.Root.Services.Get<IDataService>().People.Count);
            }
        }

        [Fact]
        public void MatchScoresRankTheSamePersonAboveRelativesAndRuleOutTheOtherSex()
        {
            using (var host = new DataManager(Sample("harlow-family.ftm")))
            using (var branch = new DataManager(Sample("harlow-family-branch.ftm")))
            using (var match = new MergeMatch(host, branch))
            {
                // Scores a host person against a branch person, each looked up by name in its own
                // tree.
                int Score(string hostName, string branchName) => match.ComparePeople(Get(host, hostName).ID, Get(branch, branchName).ID);
                var william = Score("William Harlow", "William Harlow");
                var sarah = Score("Sarah Harlow", "Sarah Harlow");
                // Both genuine pairs must reach 400.
                Assert.True(william >= 400 && sarah >= 400);   // the wizard's default match threshold
                Assert.True(william > Score("James Harlow", "William Harlow"));
                Assert.True(sarah > Score("Anna Harlow", "Sarah Harlow"));
                // A man and a woman score 0.
                Assert.Equal(0, Score("Mary Kent", "William Harlow"));
            }
        }

        [Fact]
        public void MergeFlagsSkipDuplicatesTakeTheFullerFactAndFlagConflicts()
        {
            using (var host = new DataManager(Sample("harlow-family.ftm")))
            using (var branch = new DataManager(Sample("harlow-family-branch.ftm")))
            {
                IFact Birth(DataManager tree, string name) => Get(tree, name).Birth;
                var sarahsDeath = Get(branch, "Sarah Harlow").Death;
                // Birth facts that agree give discard-but-keep-all; the out value of this first
                // call is checked at the end and must be false.
                Assert.Equal(MergeFlag.DiscardButKeepAll, MergeFact.SetMergeFlag(Birth(branch, "Sarah Harlow"), Birth(host, "Sarah Harlow"), false, out var same));
                Assert.Equal(MergeFlag.DiscardButKeepAll, MergeFact.SetMergeFlag(Birth(branch, "Mary Kent"), Birth(host, "Mary Kent"), false, out _));   // Jun 1825 is in 3 Jun 1825
                // With the sides swapped, the fuller host date replaces the vaguer one.
                Assert.Equal(MergeFlag.ReplaceButKeepAll, MergeFact.SetMergeFlag(Birth(host, "Mary Kent"), Birth(branch, "Mary Kent"), false, out _));
                // With no host fact to compare, the branch death is simply kept and preferred.
                Assert.Equal(MergeFlag.Preferred | MergeFlag.KeepAll, MergeFact.SetMergeFlag(sarahsDeath, null, false, out _));
                var otherDeath = Get(host, "Elizabeth Price").Death;
                // Against a different death, true gives alternate-but-keep-all and reports a
                // conflict; false instead prefers the new fact and keeps its media and notes while
                // dropping its sources.
                Assert.Equal(MergeFlag.AlternateButKeepAll, MergeFact.SetMergeFlag(sarahsDeath, otherDeath, true, out var conflict));
                Assert.Equal(MergeFlag.Preferred | MergeFlag.DiscardSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes, MergeFact.SetMergeFlag(sarahsDeath, otherDeath, false, out _));
                Assert.False(same);
                Assert.True(conflict);
            }
        }

        [Fact]
        public void MergeKeepsNewFactsSkipsDuplicatesAndJoinsRelationships()
        {
            using (var host = new DataManager(Sample("harlow-family.ftm")))
            using (var branch = new DataManager(Sample("harlow-family-branch.ftm")))
            {
                var manager = new MergeManager(host);
                // Queues one branch person with its preferred facts, each flagged by SetMergeFlag
                // against the host person's preferred fact of the same type, or against null when
                // the person is unmatched.
                void Add(string name, bool matched)
                {
                    var person = Get(branch, name);
                    var hostPerson = matched ? Get(host, name) : null;
                    var facts = person.Facts.GetAll().Where(f => f.IsPreferred)
                        .Select(f => new MergeFact { fact = f, flag = MergeFact.SetMergeFlag(f, hostPerson?.Facts.GetPreferred(f.Type.ID), false, out _) }).ToList();
                    manager.AddMergePerson(person, hostPerson, facts, new List<MergeNote>());
                }
                Add("William Harlow", true);
                Add("Mary Kent", true);
                Add("Sarah Harlow", true);
                Add("George Mills", false);
                Add("Henry Mills", false);
                // This overload takes the branch tree and the host's database.
                manager.PerformMerge(branch, host.NextDB);

                Assert.True(manager.MergeResult);
                // Three matched people plus two new ones give 10 people.
                Assert.Equal(10, host.People.Count);
                var sarah = Get(host, "Sarah Harlow");
                // The duplicate birth was skipped, so exactly one birth remains.
                Assert.Single(sarah.Facts.GetAll(), f => f.Type.ID == FactTypeID.Birth);
                Assert.Equal("3 Mar 1920", sarah.Death?.Date?.ToString());
                var george = Get(host, "George Mills");
                Assert.Equal("Printer", george.Facts.GetPreferred(FactTypeID.Occupation)?.Text);
                Assert.Equal("George Mills ran a print shop on Weybosset Street.", george.Notes.GetAll().Single().Text);
                var citation = ((ICitationContainer)Get(host, "Henry Mills").Birth).Citations.GetAll().Single();
                Assert.Equal("Rhode Island Births, 1636-1930", citation.Master.Title);
                // The new people's relationships join the kept person: a spouse, one child, still
                // one set of parents.
                Assert.Equal("George Mills", sarah.Spouse?.Name.ToString());
                Assert.Equal("Henry Mills", sarah.GetChildren().Single().Person.Name.ToString());
                Assert.Single(sarah.GetParents());
                Assert.Single(Get(host, "William Harlow").GetRelationships());
            }
        }

        [Fact]
        public void MergeWithAPreferredChoiceAddsNoSecondCopyOfAnAlternateFactTheTreeHolds()
        {
            using (var host = new DataManager(Sample("harlow-family.ftm")))
            using (var branch = new DataManager(Sample("harlow-family-branch.ftm")))
            {
                foreach (var tree in new[] { host, branch })
                {
                    var william = Get(tree, "William Harlow");
                    // Copying the birth with ID 0 adds a second, 1821 birth to this person in both
                    // trees, so the host already holds the alternate.
                    william.Facts.Create(new FactData(william.Birth) { ID = (FactID)0, Date = new TaldaTor.Shared.Date(1821, null, null) });
                }
                var manager = new MergeManager(host);
                var birth = new MergeFact { fact = Get(branch, "William Harlow").Birth, flag = MergeFlag.Preferred | MergeFlag.KeepAll };
                manager.AddMergePerson(Get(branch, "William Harlow"), Get(host, "William Harlow"), new List<MergeFact> { birth }, new List<MergeNote>());
                manager.PerformMerge(branch, host.NextDB);

                Assert.True(manager.MergeResult);
                // The host ends with two births, not three: the alternate it already held is not
                // copied again.
                Assert.Equal(2, Get(host, "William Harlow").Facts.FindAll(FactTypeID.Birth).Count);
            }
        }

        /// <summary>
        /// Answers the modal windows as a user would: each step waits until its window is the top one, then acts on it.
        /// A window that no step answers within ten seconds is closed (and noted), so a test never hangs.
        /// </summary>
        sealed class User : IDisposable
        {
            /// <summary>
            /// A WinForms timer ticks on the UI thread, so it keeps ticking while a modal window
            /// runs its own message loop.
            /// </summary>
            readonly Timer _timer = new Timer { Interval = 50 };
            /// <summary>
            /// Steps run strictly in queue order; only the head is tried against the top window.
            /// </summary>
            readonly Queue<(Func<Form, bool> ready, Action<Form> act)> _steps = new Queue<(Func<Form, bool>, Action<Form>)>();
            /// <summary>
            /// The window being timed and when it became the top one; together they drive the
            /// ten-second limit.
            /// </summary>
            Form _waiting; DateTime _since;
            public List<string> Seen { get; } = new List<string>();

            /// <summary>
            /// Returns this so steps can be chained.
            /// </summary>
            public User Then(Func<Form, bool> ready, Action<Form> act) { _steps.Enqueue((ready, act)); return this; }

            // The toolkit's file dialog opens on the Desktop folder and stops on a message when it is missing.
            public User() { System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)); _timer.Tick += Tick; _timer.Start(); }

            void Tick(object sender, EventArgs e)
            {
                // Later-opened forms come later in OpenForms, so the last visible modal form is
                // the one on top.
                var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (top == null) return;
                // Each new top window is logged once with its type, title and any message text,
                // and its timer restarts.
                if (top != _waiting) { _waiting = top; _since = DateTime.Now; Seen.Add(top.GetType().Name + ": " + top.Text + " " + MessageText(top)); }
                // A head step whose test fails stays queued; the window then waits and may reach
                // the time limit.
                if (_steps.Count > 0 && _steps.Peek().ready(top))
                {
                    var step = _steps.Dequeue();
                    // Clearing the window makes it count as new if it is still on top at the next
                    // tick, so it is logged again and its clock restarts.
                    _waiting = null;
                    // Acts from the message loop, not inside the tick: a window the action opens gets its own ticks.
                    top.BeginInvoke(new Action(() => step.act(top)));
                }
                else if (DateTime.Now - _since > TimeSpan.FromSeconds(10))
                {
                    // The window is noted and closed so the test can go on and fail on its
                    // assertions instead of hanging.
                    Seen.Add("unanswered: " + top.Text);
                    _waiting = null;
                    top.Close();
                }
            }

            /// <summary>The text a message box shows.</summary>
            public static string MessageText(Form box) =>
                box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(box) as string;

            /// <summary>
            /// Message boxes are recognized by their runtime type name.
            /// </summary>
            public static bool IsMessage(Form f) => f.GetType().Name == "MessageBoxForm";

            /// <summary>Clicks the button whose caption is text (mnemonic ampersands ignored).</summary>
            public static void Click(Control form, string text) =>
                ShellRun.All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();

            /// <summary>Clicks the form's button of that name.</summary>
            public static void Press(Form form, string name) => ((Button)form.Controls.Find(name, true).Single()).PerformClick();

            /// <summary>Types the path into the open-file dialog's file name box and presses Open.</summary>
            public static void ChooseFile(Form dialog, string path)
            {
                // The file name box is the first plain ComboBox, not a subclass, that can be typed
                // into; drop-down-only lists are skipped.
                ShellRun.All(dialog).OfType<ComboBox>().First(b => b.GetType() == typeof(ComboBox) && b.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                Click(dialog, "Open");
            }

            /// <summary>
            /// Stopping the timer ends the ticks, so no later window is answered once the test is
            /// over.
            /// </summary>
            public void Dispose() { _timer.Stop(); _timer.Dispose(); }
        }

        /// <summary>Records the topics the module raises after a merge.</summary>
        public class Heard
        {
            public List<string> Topics { get; } = new List<string>();
            /// <summary>
            /// Unlike the duplicates tests' Heard, these subscriptions name no thread option.
            /// </summary>
            [EventSubscription("GlobalRefresh")] public void OnGlobalRefresh(object s, EventArgs e) => Topics.Add("GlobalRefresh");
            [EventSubscription("DatabaseHasChanged")] public void OnDatabaseHasChanged(object s, EventArgs e) => Topics.Add("DatabaseHasChanged");
            [EventSubscription("ReopenFtmFile")] public void OnReopen(object s, FTM.Shared.EventArgs<string> e) => Topics.Add("ReopenFtmFile");
            /// <summary>
            /// The completed topic's data is appended, so the check can see which path was
            /// reported.
            /// </summary>
            [EventSubscription("MergeFileFromTreeDownloadCompleted")] public void OnCompleted(object s, FTM.Shared.EventArgs<string> e) => Topics.Add("MergeFileFromTreeDownloadCompleted " + e.Data);
        }

        /// <summary>
        /// Single requires exactly one person of that name in the given tree.
        /// </summary>
        static IPerson Get(DataManager tree, string name) => tree.People.GetAll().Single(p => p.Name.ToString() == name);

        /// <summary>The review list as the user sees it: each person row with the tree person it was matched to.</summary>
        static IEnumerable<string> Rows(Form wizard)
        {
            // Rows whose Tag is not a MatchScore are skipped; a row with no matched tree person
            // shows "new".
            var list = (ListView)wizard.Controls.Find("listViewMergePeople", true).Single();
            for (int i = 0; i < list.VirtualListSize; i++)
                if (list.Items[i].Tag is MatchScore m)
                    yield return m.MergePerson.Name + " -> " + (m.FTMPerson?.Name.ToString() ?? "new");
        }

        /// <summary>The wizard on its review page (Merge shown).</summary>
        static bool Reviewing(Form f) => f is Views.MergeWizard && f.Controls.Find("btnMerge", true).Single().Visible;

        /// <summary>
        /// Recognizes the file dialog by its runtime type name containing DialogForm.
        /// </summary>
        static bool FileDialogForm(Form f) => f.GetType().Name.Contains("DialogForm");
    }
}
