/*
 * Tests of the research module's hints that drive a running shell and check what reaches the hint
 * pages, the hint service, the SQLite hint cache and the hint queue. Most tests start from
 * OpenSample, which copies the sample tree, signs in, links local people to online ids through the
 * sync service, waits for the hint providers and flushes their hints. They then fire event topics
 * as the host does and pump the message loop until the browser, the collection work item's state
 * or a PersonHintChanged subscription shows the effect. The queue tests reach non-public members
 * by reflection and replace the web call with a delegate that a TaskCompletionSource can hold
 * open. The expiry test runs in an AppDomain of its own with XDG_DATA_HOME pointed at a temporary
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FTM.Research.Services;
using FTM.Research.Services.HintStorage;
using FTM.Data;
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared.Interfaces;
using WebServiceProxies;
using Xunit;

namespace FTM.Research.Tests
{
    public class HintTests
    {
        /// <summary>Opens a copy of the sample tree, signed in and linked to its online tree as the host's sync leaves it
        /// (William Harlow, person 1, is person 5001 of the online tree).</summary>
        private static DataManager OpenSample(ShellRun run)
        {
            // These settings are written before the form is shown and the tree is opened, so the
            // shell starts with them in place.
            Settings.Default.UseChromium = true;
            Settings.Default.ShowSearchHelp = false; // the user turned the search help pop-up off
            run.Form.Show();
            // FTM_RECORDS names a path whose parent folder holds the sample file. Without it,
            // FindUp gives for example "/src/stubs", which is combined to "/src/stubs/data/x";
            // GetDirectoryName then cuts "x" off, leaving "/src/stubs/data".
            var data = Path.GetDirectoryName(Environment.GetEnvironmentVariable("FTM_RECORDS") ?? Path.Combine(FindUp("stubs"), "data", "x"));
            // The sample file is overwritten on each run, so every test opens an unchanged copy
            // and the sample itself is never modified.
            File.Copy(Path.Combine(data, "harlow-family.ftm"), run.TreeFile, true);
            // Both services are signed in before the tree opens, since the hint providers of both
            // are awaited below.
            FTMSecurity.Login(true);
            WebServiceProxies.FamilySearch.FamilySearchSecurity.Login();
            Settings.Default.SyncValidateState = SyncValidateState.ReadAmt;
            var sync = (SyncService)run.Root.Services.Get<ISyncService>();
            // Tree id 77 and online person 5001 reappear in the hint key that the ignored-records
            // test restores in its finally block.
            sync.CurrentState = new FtmSyncState { TreeId = 77 };
            // Person 1 is linked to online person 5001 and person 9 to 5009. Other people, such as
            // person 19, get no link here.
            sync.PersonAmtIds[(PersonID)1] = (PersonID)5001;
            sync.PersonAmtIds[(PersonID)9] = (PersonID)5009; // Mary Kent: in the online tree, no record fits her
            // The tree must be open before the FamilySearch id is set on person 1 and before any
            // hint is asked for.
            var tree = Shell.Program.OpenTree(run.Root, run.TreeFile);
            ((IFamilySearchPerson)tree.People.Get((PersonID)1)).Id = "KW1H-001";
            var hints = run.Root.Services.Get<IHintService>();
            // Both providers must be enabled before FlushHints, so the flush reaches caches that
            // are already open.
            ShellRun.PumpUntil(() => hints.GetHintProvider(HintProvider.Ancestry).IsEnabled() && hints.GetHintProvider(HintProvider.FamilySearch).IsEnabled()); // the hint caches open in the background
            foreach (var provider in new[] { HintProvider.Ancestry, HintProvider.FamilySearch })
                hints.GetHintProvider(provider).FlushHints(); // no hints kept from earlier runs
            return tree;
        }

        /// <summary>
        /// Walks up from the test assembly's folder to the file-system root and returns the first
        /// folder that has a child of that name. If none is found, the bare name comes back, which
        /// resolves against the current directory.
        /// </summary>
        private static string FindUp(string name)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, name)))
                    return Path.Combine(dir.FullName, name);
            return name;
        }

        /// <summary>Raises a topic as the host does.</summary>
        private static void Fire<T>(ShellRun run, string topic, T data) =>
            run.Root.EventTopics[topic].Fire(run, new EventArgs<T>(data), null, PublicationScope.Global);

        /// <summary>
        /// Waits until the research view exists, has a browser, and that browser's
        /// ObjectForScripting is of type T. The null-conditional steps keep the wait going while
        /// the view or browser is still missing.
        /// </summary>
        private static T Adaptor<T>(ShellRun run) where T : class
        {
            T adaptor = null;
            // The assignment inside the condition stores the adaptor the moment the cast succeeds,
            // so the method returns the same object the wait saw.
            ShellRun.PumpUntil(() => (adaptor = ShellRun.Find<SearchView>(run.Form)?.Browser?.ObjectForScripting as T) != null);
            return adaptor;
        }

        /// <summary>The pages the research browser finished loading (its DocumentCompleted topic).</summary>
        public class Pages
        {
            /// <summary>
            /// A concurrent queue is used because the subscription below runs OnLoaded on whichever
            /// thread fires the topic, while the test thread reads the queue.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Loaded = new System.Collections.Concurrent.ConcurrentQueue<string>();

            /// <summary>
            /// Subscribes to the collection work item's topic, not the root's. Loads finished
            /// before Watch is called are not recorded.
            /// </summary>
            public static Pages Watch(ShellRun run)
            {
                var pages = new Pages();
                // The event broker finds the handler by method name, so OnLoaded has to stay
                // public and keep this signature.
                Coll(run).EventTopics["WV2DocumentCompleted"].AddSubscription(pages, nameof(OnLoaded), Coll(run), ThreadOption.Publisher);
                return pages;
            }

            /// <summary>
            /// A page without a URL is queued as null.
            /// </summary>
            public void OnLoaded(object sender, EventArgs<FTM.UI.Common.IWebView2Browser> e) => Loaded.Enqueue(e.Data.Url2?.ToString());
        }

        /// <summary>
        /// Single throws unless exactly one ControlledWorkItem of ModuleController sits among the
        /// root's work items. Its child "CollectionWorkItem" holds the research topics and state
        /// such as CurrentFindmypastHint.
        /// </summary>
        private static Microsoft.Practices.CompositeUI.WorkItem Coll(ShellRun run) =>
            run.Root.WorkItems.Select(p => p.Value).OfType<Microsoft.Practices.SmartClient.Library.ControlledWorkItem<ModuleController>>().Single().WorkItems.Get("CollectionWorkItem");

        /// <summary>
        /// Opening the Ancestry hint page for person 1 must list records 90011 and 90012 but not
        /// 90014.
        /// </summary>
        [Fact]
        public void HintSelectedShowsTheRecordsThatFitThePersonOnTheHintPage()
        {
            using (var run = new ShellRun())
            {
                OpenSample(run);
                Fire(run, "HintSelected", (PersonID)1);
                var adaptor = Adaptor<AncestrySearchAdaptor>(run);
                var pages = Pages.Watch(run);
                // A loaded URL containing "xq=" marks the hint page, as opposed to any earlier
                // page in the browser.
                ShellRun.PumpUntil(() => pages.Loaded.Any(u => u.Contains("xq=")));
                // The test waits for the load first, so the adaptor is inited for the hint page.
                adaptor.ControlWasInited(); // the hint page's script, once loaded
                // The page is read only once 90011 shows, so the assertions below see the finished
                // results rather than an earlier state.
                ShellRun.PumpUntil(() => adaptor.GetHintsResults().Contains("90011"));
                var page = adaptor.GetHintsResults();
                Assert.Contains("90012", page);
                Assert.DoesNotContain("90014", page); // Mary Harlow's census entry
            }
        }

        /// <summary>
        /// Ignoring record 90011 lists it among the ignored records and checks the Ignore button; a
        /// second click takes it out of that list again.
        /// </summary>
        [Fact]
        public void IgnoredRecordsListWhatWasIgnoredUntilItIsRestored()
        {
            using (var run = new ShellRun())
            {
                var tree = OpenSample(run);
                tree.SetCurrentPerson((PersonID)1);
                Fire(run, "HintSelected", (PersonID)1);
                var adaptor = Adaptor<AncestrySearchAdaptor>(run);
                var pages = Pages.Watch(run);
                // Show returns the hint page's results once they differ from what was shown
                // before. When a page is to be opened, earlier loads are drained first, so an old
                // "xq=" URL cannot end the wait. With null, nothing is drained and the load that
                // HintSelected caused counts.
                string Show(Action open)
                {
                    var before = adaptor.GetHintsResults();
                    if (open != null)
                        while (pages.Loaded.TryDequeue(out _)) { }
                    open?.Invoke();
                    ShellRun.PumpUntil(() => pages.Loaded.Any(u => u.Contains("xq=")));
                    adaptor.ControlWasInited(); // the hint page's script
                    // String != compares text, so the wait lasts until the results' content
                    // changes, not merely until they are set again.
                    ShellRun.PumpUntil(() => adaptor.GetHintsResults() != before);
                    return adaptor.GetHintsResults();
                }
                // The button is found by its text anywhere in the form's control tree, by a
                // depth-first search.
                var ignore = Button(run.Form, GlobalStrings.IgnoredRecords); // the record screen's Ignore button
                var changed = new System.Collections.Generic.List<PersonID>();
                run.Root.EventTopics["PersonHintChanged"].AddSubscription(new Listener(changed), nameof(Listener.OnChanged), run.Root, ThreadOption.Publisher);
                // Click waits for the button to be enabled, clears the list under the same lock
                // the Listener adds under, clicks, and waits for a PersonHintChanged event to
                // confirm the status was taken.
                void Click()
                {
                    ShellRun.PumpUntil(() => ignore.Enabled);
                    lock (changed) changed.Clear();
                    ignore.PerformClick();
                    ShellRun.PumpUntil(() => changed.Count > 0); // the hint server took the status
                }
                // The first call passes null, so it uses the page HintSelected already opened.
                Assert.Contains("90011", Show(null)); // the hint page HintSelected opened
                // Selecting the record is what lets the Ignore button act on 90011.
                adaptor.SendGidForResultsDetail("90011:1850", "", true, "", false); // the user opens the record beside William
                try
                {
                    // The first click ignores the record, so the ignored-records page lists it and
                    // the button shows as checked.
                    Click();
                    Assert.Contains("90011", Show(() => run.Root.Commands["ViewIgnoredRecords"].Execute()));
                    Assert.True(ignore.Checked);
                    // The second click on the checked button restores the record, so the next
                    // ignored-records page no longer lists 90011.
                    Click();
                    Assert.DoesNotContain("90011", Show(() => run.Root.Commands["ViewIgnoredRecords"].Execute()));
                }
                finally // the hint server's statuses outlive the run
                {
                    // The key is built from online person 5001, tree id 77 and the record id
                    // "90011:1850" sent above. Setting the status back to Unknown leaves the
                    // server as the test found it, even when an assertion failed.
                    var restore = run.Root.Services.Get<IHintService>().GetHintResearchProvider(HintProvider.Ancestry).UpdateHintStatusAsync("5001:1030:77|90011:1850", "5001:1030:77", MatchStatus.Unknown, CancellationToken.None);
                    // The update is awaited by pumping, so it finishes before the run is disposed.
                    ShellRun.PumpUntil(() => restore.IsCompleted);
                }
            }
        }

        /// <summary>The toolbar button of that text inside the given control.</summary>
        private static System.Windows.Forms.ToolStripButton Button(System.Windows.Forms.Control control, string text) =>
            control.Controls.OfType<System.Windows.Forms.ToolStrip>().SelectMany(s => s.Items.OfType<System.Windows.Forms.ToolStripButton>()).FirstOrDefault(b => b.Text == text)
            ?? control.Controls.Cast<System.Windows.Forms.Control>().Select(c => Button(c, text)).FirstOrDefault(b => b != null);

        /// <summary>
        /// Each topic must open a FamilySearch page whose URL is built from person 1: his
        /// FamilySearch id and, for the ordinance request, his names and death date.
        /// </summary>
        [Theory]
        [InlineData("FamilySearchHistoricalRecordSelected", "https://www.familysearch.org/search/record/results?q.treePersonId=KW1H-001")]
        [InlineData("ViewFamilySearchOrdinanceRequestSelected", "https://familysearch.org/ask/OrdinanceRequest?pid=KW1H-001&fn=William&ln=Harlow&dd=2 Nov 1890")]
        public void FamilySearchRecordTopicsOpenThePagesBuiltFromThePerson(string topic, string url)
        {
            using (var run = new ShellRun())
            {
                OpenSample(run);
                Fire(run, topic, (PersonID)1);
                // Waits for the host to change rather than for any URL, so the assertion never
                // reads a page that was showing before the topic fired.
                ShellRun.PumpUntil(() => ShellRun.Find<SearchView>(run.Form)?.Browser?.Url?.Host.Contains("familysearch") == true);
                // Unescaping lets the expected URL be written with plain spaces, as in "2 Nov
                // 1890".
                Assert.Equal(url, Uri.UnescapeDataString(ShellRun.Find<SearchView>(run.Form).Browser.Url.ToString()));
            }
        }

        /// <summary>
        /// The hint service, as other modules call it, must give person 1 two Ancestry records and
        /// person 9 neither records nor trees.
        /// </summary>
        [Fact]
        public void HintServiceGivesOtherModulesTheFittingRecordsAndNoneToAPersonWithout()
        {
            using (var run = new ShellRun())
            {
                var tree = OpenSample(run);
                var hints = run.Root.Services.Get<IHintService>();
                var william = hints.GetHintAsync(HintProvider.Ancestry, tree.People.Get((PersonID)1), HintPriority.Normal, HintRequestSource.ResearchPane);
                var mary = hints.GetHintAsync(HintProvider.Ancestry, tree.People.Get((PersonID)9), HintPriority.Normal, HintRequestSource.ResearchPane);
                Assert.Equal(2, ShellRun.Result(william).RecordCount);
                // Records and trees of person 9 are summed, so the test fails if either count is
                // non-zero, unless the two cancel out.
                Assert.Equal(0, ShellRun.Result(mary).RecordCount + ShellRun.Result(mary).TreeCount);
            }
        }
    
        /// <summary>
        /// A fetched Ancestry hint is written to the SQLite cache, and a HintStatusChanged for that
        /// person removes both the in-memory hint and the cached row.
        /// </summary>
        [Fact]
        public void FetchedHintsStayInTheSqliteCacheUntilTheirStatusChanges()
        {
            using (var run = new ShellRun())
            {
                var tree = OpenSample(run);
                var provider = (BaseHintProvider)run.Root.Services.Get<IHintService>().GetHintProvider(HintProvider.Ancestry);
                var william = tree.People.Get((PersonID)1);
                // The provider opens its SQLite cache in the background: a hint fetched before that is not cached.
                var providerCache = typeof(BaseHintProvider).GetProperty("Cache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
                ShellRun.PumpUntil(() => typeof(HintSqliteCache).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(providerCache) != null);
                var fetch = provider.GetHintAsync(william, HintPriority.Normal, HintRequestSource.ResearchPane);
                ShellRun.PumpUntil(() => fetch.IsCompleted);
                // HasHints returns a nullable value: true here, and null once the hints are reset
                // below.
                Assert.True(provider.HasHints(william));
                var cache = new HintSqliteCache("Ancestry", false); // reads the row the provider wrote (shares its cache manager: not disposed)
                // The stored duration must be between 29 and 30 days.
                Assert.InRange(cache.GetCacheDuration(william.PID.ToString()).Value.TotalDays, 29, 30);
                var changed = new System.Collections.Generic.List<PersonID>();
                run.Root.EventTopics["PersonHintChanged"].AddSubscription(new Listener(changed), nameof(Listener.OnChanged), run.Root, ThreadOption.Publisher);
                // The topic's data is a (provider, person) tuple, so only Ancestry's hints of this
                // person are reset.
                Fire(run, "HintStatusChanged", (HintProvider.Ancestry, william));
                // PersonHintChanged is the signal that the reset is complete, so the checks below
                // run only after it has fired.
                ShellRun.PumpUntil(() => changed.Count > 0);
                Assert.Contains(william.ID, changed);
                Assert.Null(provider.HasHints(william));
                // Null means no row is left for the person's key.
                Assert.Null(cache.GetCacheDuration(william.PID.ToString()));
            }
        }

        /// <summary>
        /// Records the person of each PersonHintChanged event into a list the test reads. The class
        /// and OnChanged are public because the event broker subscribes by method name.
        /// </summary>
        public class Listener
        {
            private readonly System.Collections.Generic.List<PersonID> _changed;
            public Listener(System.Collections.Generic.List<PersonID> changed) { _changed = changed; }
            /// <summary>
            /// The lock matters because the handler runs on the publisher's thread while the test
            /// checks the list.
            /// </summary>
            public void OnChanged(object sender, EventArgs<(HintProvider provider, PersonID personId)> e) { lock (_changed) _changed.Add(e.Data.personId); }
        }

        /// <summary>
        /// With one task at a time and no wait before each, requests that queue up behind a busy
        /// one must run urgent first, then normal, then invisible, whatever order they were added
        /// in.
        /// </summary>
        [Fact]
        public void HintQueueServesTheMostPressingRequestFirst()
        {
            var order = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The gate holds the first request open, so the next three can only queue up behind
            // it.
            var gate = new TaskCompletionSource<bool>();
            using (var run = new ShellRun())
            using (var queue = new HintQueue(10000) { OneTaskPreDelay = TimeSpan.Zero, MaxRunningTasks = 1 })
            {
                var tree = run.OpenTree();
                // The person comes from the tree opened by run.OpenTree, not the sample tree.
                var person = tree.People.Get(tree.CurrentPerson); // requests of people no longer alive are dropped
                var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                // HintWebRequest is a non-public type nested in BaseHintProvider, so every request
                // is built and read through reflection.
                var request = typeof(BaseHintProvider).GetNestedType("HintWebRequest", BindingFlags.NonPublic);
                var web = typeof(HintQueue).GetField("GetHintFromWebFuncAsync", flags);
                Func<object, Task> answer = r => { var key = (string)request.GetProperty("Key").GetValue(r); order.Enqueue(key); return key == "first" ? gate.Task : Task.CompletedTask; };
                // CreateDelegate binds the answer lambda as the first argument of Answer, closed
                // over HintWebRequest. The queue's calls with (request, token) therefore reach the
                // lambda, which records the key and, for "first", awaits the gate.
                web.SetValue(queue, Delegate.CreateDelegate(web.FieldType, answer, typeof(HintTests).GetMethod(nameof(Answer), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(request)));
                Task Add(string key, HintPriority priority)
                {
                    // The second argument, true, allows the non-public constructor.
                    var r = Activator.CreateInstance(request, true);
                    request.GetProperty("Key").SetValue(r, key);
                    request.GetProperty("Priority").SetValue(r, priority);
                    request.GetProperty("Person").SetValue(r, new WeakReference<IPerson>(person));
                    // AddRequest is non-public. The Task it returns is kept, so the test can wait
                    // for every request to finish.
                    return (Task)typeof(HintQueue).GetMethod("AddRequest", flags).Invoke(queue, new[] { r });
                }
                var all = new[] { Add("first", HintPriority.Normal) };
                // The queue has taken "first" once its key is recorded, so the three adds below
                // all find it busy.
                ShellRun.PumpUntil(() => order.Count == 1); // the queue is busy with the first request
                all = all.Concat(new[] { Add("hidden", HintPriority.Invisible), Add("normal", HintPriority.Normal), Add("urgent", HintPriority.Urgent) }).ToArray();
                // The 200 ms pause lets the three adds settle in the queue before the gate opens
                // and the queue picks its next request.
                Thread.Sleep(200);
                gate.SetResult(true);
                ShellRun.PumpUntil(() => all.All(t => t.IsCompleted));
                // "first" leads only because it was taken before the others arrived.
                Assert.Equal(new[] { "first", "urgent", "normal", "hidden" }, order.ToArray());
            }
        }

        /// <summary>
        /// A request whose asker has been collected must not keep a later request with the same
        /// key, from a live person, from completing normally.
        /// </summary>
        [Fact]
        public void HintQueueAnswersAPersonAskedForAgainAfterTheEarlierAskersAreGone()
        {
            var gate = new TaskCompletionSource<bool>();
            using (var run = new ShellRun())
            using (var queue = new HintQueue(10000) { OneTaskPreDelay = TimeSpan.Zero, MaxRunningTasks = 1 })
            {
                var tree = run.OpenTree();
                var person = tree.People.Get(tree.CurrentPerson);
                var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                var request = typeof(BaseHintProvider).GetNestedType("HintWebRequest", BindingFlags.NonPublic);
                var web = typeof(HintQueue).GetField("GetHintFromWebFuncAsync", flags);
                // Only "first" waits on the gate; every other key is answered at once.
                Func<object, Task> answer = r => (string)request.GetProperty("Key").GetValue(r) == "first" ? gate.Task : Task.CompletedTask;
                web.SetValue(queue, Delegate.CreateDelegate(web.FieldType, answer, typeof(HintTests).GetMethod(nameof(Answer), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(request)));
                Task Add(string key, IPerson asker)
                {
                    var r = Activator.CreateInstance(request, true);
                    request.GetProperty("Key").SetValue(r, key);
                    request.GetProperty("Priority").SetValue(r, HintPriority.Normal);
                    request.GetProperty("Person").SetValue(r, new WeakReference<IPerson>(asker));
                    return (Task)typeof(HintQueue).GetMethod("AddRequest", flags).Invoke(queue, new[] { r });
                }
                // The returned tasks of the first two adds are ignored; only the live asker's task
                // is checked.
                Add("first", person); // keeps the queue busy
                // A WeakReference to null stands for an asker that was garbage-collected.
                Add("1", null); // asked for by a person object since collected (the tree was closed and opened again)
                // The key "1" is the same as the dead asker's request.
                var again = Add("1", person);
                gate.SetResult(true);
                ShellRun.PumpUntil(() => again.IsCompleted);
                // RanToCompletion excludes both a faulted task and a cancelled one.
                Assert.Equal(TaskStatus.RanToCompletion, again.Status);
            }
        }

        /// <summary>
        /// The parameter order matters: the first parameter is bound by CreateDelegate, and the
        /// rest must match the queue field's delegate. TRequest lets the method be closed over the
        /// non-public request type. The result holds an empty JSON array.
        /// </summary>
        private static async Task<BaseHintProvider.WebResult> Answer<TRequest>(Func<object, Task> answer, TRequest request, CancellationToken token)
        {
            await answer(request);
            return new BaseHintProvider.WebResult { Response = "[]" };
        }

        /// <summary>
        /// A Findmypast hint for person 1 forces the Findmypast provider, opens its hint page, and
        /// the server's hint list for that page holds his record but not his son's. Person 9 gets
        /// no records.
        /// </summary>
        [Fact]
        public void FindmypastHintSelectedShowsTheHintListOfTheRecordsThatFitThePerson()
        {
            using (var run = new ShellRun())
            {
                var tree = OpenSample(run);
                // The option is set after OpenSample, and the Findmypast provider is awaited and
                // flushed here because OpenSample only flushes Ancestry and FamilySearch.
                Settings.Default.ShowFindmypastPossibleMatches = true; // the user's option: show Findmypast's possible matches
                var hints = run.Root.Services.Get<IHintService>();
                ShellRun.PumpUntil(() => hints.GetHintProvider(HintProvider.Findmypast).IsEnabled());
                hints.GetHintProvider(HintProvider.Findmypast).FlushHints();
                Fire(run, "FindmypastHintSelected", (PersonID)1);
                // The hint fetched through the hint service is stored in the collection work
                // item's state before the page opens.
                ShellRun.PumpUntil(() => Coll(run)?.State["CurrentFindmypastHint"] != null); // fetched through the hint service
                ShellRun.PumpUntil(() => ShellRun.Find<SearchView>(run.Form)?.Browser?.Url?.Host == "www.findmypast.com");
                var view = ShellRun.Find<SearchView>(run.Form);
                // The selected entry of the search locations list shows which provider the view
                // switched to.
                var providers = ShellRun.Find<System.Windows.Forms.ListView>(ShellRun.Find<SearchLocationsView>(run.Form));
                Assert.Equal("Findmypast", ((BusinessEntities.SearchProvider)providers.SelectedItems[0].Tag).Name); // the provider was forced
                Assert.Equal(1, ((FTM.Services.Research.Hint)Coll(run).State["CurrentFindmypastHint"]).RecordCount);
                // The hint id is the last "/" segment of the URL fragment. The list is asked from
                // the server directly, so the assertions check the records that page would show.
                var list = new WebServiceProxies.SearchAsyncService.Findmypast.AsyncServiceProxy() // the server's hint list that the hint page shows
                    .GetHintsResponseAsync(0, view.Browser.Url.Fragment.Split('/').Last(), CancellationToken.None);
                Assert.Contains("FMP-US-1850-2207", ShellRun.Result(list).Item2.Content);
                Assert.DoesNotContain("FMP-US-1880-4471", ShellRun.Result(list).Item2.Content); // his son James's census entry
                var mary = hints.GetHintAsync(HintProvider.Findmypast, tree.People.Get((PersonID)9), HintPriority.Normal, HintRequestSource.ResearchPane);
                Assert.Equal(0, ShellRun.Result(mary).RecordCount);
            }
        }

        /// <summary>The FamilySearch provider's queue, its wait before each query (five minutes: the provider spaces its queries) taken away.</summary>
        private static HintQueue UnhurriedFamilySearchQueue(ShellRun run)
        {
            var provider = run.Root.Services.Get<IHintService>().GetHintProvider(HintProvider.FamilySearch);
            // HintQueue is the provider's own non-public field, so the delay set here applies to
            // the provider's later queries in this run.
            var queue = (HintQueue)typeof(BaseHintProvider).GetField("HintQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
            queue.OneTaskPreDelay = TimeSpan.Zero;
            return queue;
        }

        /// <summary>
        /// The FamilySearch hint page for person 1 receives a feed of two possible matches, and
        /// showing it again comes from the cache.
        /// </summary>
        [Fact]
        public void FamilySearchHintSelectedShowsThePossibleMatchesOnTheHintPage()
        {
            using (var run = new ShellRun())
            {
                var tree = OpenSample(run);
                var hints = run.Root.Services.Get<IHintService>();
                var queue = UnhurriedFamilySearchQueue(run);
                // Person 19 has no online link in OpenSample and gets no tree matches.
                var sarah = hints.GetHintAsync(HintProvider.FamilySearch, tree.People.Get((PersonID)19), HintPriority.Normal, HintRequestSource.ResearchPane);
                Assert.Equal(0, ShellRun.Result(sarah).TreeCount);
                // Calls reads the browser's recorded script calls to setHintsResults and gives an
                // empty list while the view or browser is missing.
                System.Collections.Generic.List<object[]> Calls() => (ShellRun.Find<SearchView>(run.Form)?.Browser as FTM.UI.Common.WebView2WinForm)?.ScriptCalls
                    .Where(c => c.Key == "setHintsResults").Select(c => c.Value).ToList() ?? new System.Collections.Generic.List<object[]>();
                string Show()
                {
                    // Counting the calls first makes the wait below end only on a call made after
                    // this fire.
                    var shown = Calls().Count;
                    Fire(run, "FamilySearchHintSelected", (PersonID)1);
                    Adaptor<FamilySearchSearchAdaptor>(run);
                    ShellRun.PumpUntil(() => Calls().Count > shown);
                    return (string)Calls().Last()[0]; // the matches feed the hint page gets
                }
                var page = Show();
                // The page argument is an Atom feed in XML, read with XmlSerializer to list the
                // entry ids in order.
                var matches = ((Gx.Atom.Feed)new System.Xml.Serialization.XmlSerializer(typeof(Gx.Atom.Feed)).Deserialize(new StringReader(page))).Entries;
                Assert.Equal(new[] { "KW1H-001", "LZ3M-7P2" }, matches.Select(e => e.Id)); // and another William Harlow born 1821 in Boston, not his son James
                Assert.Equal(1, ((FTM.Services.Research.Hint)Coll(run).State["CurrentFamilySearchHint"]).TreeCount); // KW1H-001 is William himself
                // With a five-minute wait before each query, a second page that arrives and equals
                // the first cannot have come from a new query.
                queue.OneTaskPreDelay = TimeSpan.FromMinutes(5); // a query now would wait: the page comes from the cache
                Assert.Equal(page, Show());
            }
        }

        /// <summary>
        /// Adding a birth name to person 1 resets his FamilySearch hints and signals a change for
        /// him and for his wife, person 9.
        /// </summary>
        [Fact]
        public void AFactAddedToAPersonResetsTheFamilySearchHintsOfHisFamily()
        {
            using (var run = new ShellRun())
            {
                var tree = OpenSample(run);
                var provider = (BaseHintProvider)run.Root.Services.Get<IHintService>().GetHintProvider(HintProvider.FamilySearch);
                UnhurriedFamilySearchQueue(run);
                var william = tree.People.Get((PersonID)1);
                // The fact is created in the tree before the fetch; the topic fired later is what
                // triggers the reset.
                var name = william.Facts.Create(new FactData(new FactTypeData(FactTypeID.BirthName), new TaldaTor.Shared.PersonName("William", "Harlowe", "")));
                // The hints are fetched first, so there is something to reset.
                var fetch = provider.GetHintAsync(william, HintPriority.Normal, HintRequestSource.ResearchPane);
                ShellRun.PumpUntil(() => fetch.IsCompleted);
                Assert.NotNull(provider.HasHints(william));
                var changed = new System.Collections.Generic.List<PersonID>();
                run.Root.EventTopics["PersonHintChanged"].AddSubscription(new Listener(changed), nameof(Listener.OnChanged), run.Root, ThreadOption.Publisher);
                Fire(run, "PersonFactAdded", name); // as the host does once the user has added the birth name
                ShellRun.PumpUntil(() => changed.Count > 0);
                Assert.Null(provider.HasHints(william));
                Assert.Contains(william.ID, changed);
                Assert.Contains((PersonID)9, changed); // his wife: her matches are told apart by his name
            }
        }

        /// <summary>
        /// Once person 1's FamilySearch matches are fetched, person 9's hint is built from them
        /// with no new query: one tree match, with her match's feed holding both KW1H-002 and
        /// KW1H-001.
        /// </summary>
        [Fact]
        public void AWifesPossibleMatchesComeFromHerHusbandsFetchedMatchesWithoutAQuery()
        {
            using (var run = new ShellRun())
            {
                var tree = OpenSample(run);
                var hints = run.Root.Services.Get<IHintService>();
                var queue = UnhurriedFamilySearchQueue(run);
                var william = hints.GetHintAsync(HintProvider.FamilySearch, tree.People.Get((PersonID)1), HintPriority.Normal, HintRequestSource.ResearchPane);
                // The result is only awaited; it fills the cache person 9's hint is built from.
                ShellRun.Result(william);
                // From here, a new query would wait five minutes, so a prompt answer for person 9
                // must come from the fetched data.
                queue.OneTaskPreDelay = TimeSpan.FromMinutes(5); // a query now would wait
                var mary = hints.GetHintAsync(HintProvider.FamilySearch, tree.People.Get((PersonID)9), HintPriority.Normal, HintRequestSource.ResearchPane);
                var hint = (FTM.Research.BusinessEntities.FamilySearchHint)ShellRun.Result(mary);
                Assert.Equal(1, hint.TreeCount);
                Assert.Contains("KW1H-002", hint.MatchesFeed); // the wife of his match KW1H-001, fetched with her relatives
                Assert.Contains("KW1H-001", hint.MatchesFeed);
            }
        }

        [Fact]
        public void CachedHintsAreServedUntilTheyExpireAndThenDroppedFromTheSqliteStore()
        {
            // A domain of its own (its own cache managers and hint database) on a hint file of its own: the providers' shared
            // file and their background caches play no part. Mono takes the local application data folder from XDG_DATA_HOME.
            var root = Path.Combine(Path.GetTempPath(), "hint-expiry-" + Guid.NewGuid().ToString("N"));
            // The old value is kept so the finally block can put it back for the rest of the test
            // process.
            var home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            // The new domain copies the current domain's setup, so it loads the same test
            // assemblies and reads the redirected XDG_DATA_HOME.
            var domain = AppDomain.CreateDomain("hint expiry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // StoreAndExpire runs inside the new domain and passes its results back as a
                // string array through the domain's data slots.
                domain.DoCallBack(StoreAndExpire);
                // The expected values are: the hint served at once, a duration present, and
                // nothing after expiry.
                Assert.Equal(new[] { "hint", "stored", null }, (string[])domain.GetData("served"));
                // The database path is the redirected data folder plus "FTM" and the hint storage
                // path, so only the domain's own file is read.
                using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(root, "FTM", GlobalStrings.HintStoragePath)))
                using (var rows = new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM CacheItem", db))
                {
                    db.Open();
                    // ExecuteScalar returns COUNT(*) as a long. Zero rows means the expired entry
                    // was removed from the file, not merely left unserved.
                    Assert.Equal(0L, rows.ExecuteScalar());
                }
            }
            finally
            {
                // The domain is unloaded first, ending its cache objects before the environment
                // variable is restored and the folder deleted.
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Runs inside the separate domain. It stores key "1" with a one-second life, records the
        /// immediate read and whether a duration exists, then sleeps 1.1 s, past that second, and
        /// reads again.
        /// </summary>
        private static void StoreAndExpire()
        {
            using (var cache = new HintSqliteCache("Ancestry", false)) // as a provider opens its cache
            {
                cache.AddToCache("1", "hint", TimeSpan.FromSeconds(1));
                // The third slot starts as null and is filled after the sleep.
                var served = new[] { cache.GetFromCache("1"), cache.GetCacheDuration("1") != null ? "stored" : null, null };
                Thread.Sleep(1100);
                served[2] = cache.GetFromCache("1");
                // The result is published before the using block disposes the cache.
                AppDomain.CurrentDomain.SetData("served", served);
            }
        }
    }
}
