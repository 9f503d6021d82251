// Stand-in for the host's FTM.Shared library: event args, the browser contract, settings, strings, images, help and utilities.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TaldaTor.Shared.Interfaces;

namespace FTM.Shared
{
    /// <summary>Event data carrying one value.</summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data) { Data = data; }
        public T Data { get; }
    }

    public static class EventExtensions
    {
        /// <summary>Raises the event when it has subscribers.</summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            handler?.Invoke(sender, e);
        }

        /// <summary>Raises a plain event with empty event data.</summary>
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }
    }

    public static class ExceptionExtensions
    {
        private const int ErrorDiskFull = 0x70, ErrorHandleDiskFull = 0x27;

        /// <summary>True when the exception (or an inner one) reports a full disk.</summary>
        public static bool IsDiskFullError(this Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                int code = e.HResult & 0xFFFF;
                if (e is IOException && (code == ErrorDiskFull || code == ErrorHandleDiskFull)) return true;
            }
            return false;
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>The items with distinct keys, keeping the first item of each key, in order.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
                if (seen.Add(keySelector(item)))
                    yield return item;
        }
    }

    /// <summary>The embedded browser the research views show pages in.</summary>
    public interface IMyWebBrowser
    {
        Uri Url { get; }
        /// <summary>The address of the page shown, as the page itself reports it.</summary>
        Uri Url2 { get; }
        bool IsWebBrowserContextMenuEnabled { get; set; }
        bool WebBrowserShortcutsEnabled { get; set; }
        bool ScrollBarsEnabled { get; set; }
        void ShowContextMenu(int x, int y);
        HtmlDocument Document { get; }
        object ObjectForScripting { get; set; }
        bool InvokeRequired { get; }
        object Invoke(Delegate method, params object[] args);
        void Navigate(string url);
        bool GoBack();
        void Refresh(WebBrowserRefreshOption option);
        void ClearHistory();
        object InvokeScript(string scriptName, params object[] args);
    }

    /// <summary>Event ids of the usage trace.</summary>
    public static class EventId
    {
        public const int Research = 6;
        public const int WebSearch = 7;
        public const int WebSearchFamilySearchHintsRequested = 8;
    }

    /// <summary>The workspaces edits are counted for in the usage trace.</summary>
    public enum EditTypes { None = 0, PeopleList = 1, Search = 2 }

    /// <summary>The host's main window.</summary>
    public class FTMApplicationContext
    {
        public static FTMApplicationContext Instance { get; } = new FTMApplicationContext();
        public static bool IsUsingWorkspaceEnabled { get; set; }
        public Form MainForm { get; set; }
    }

    /// <summary>Usage tracing: writes to the trace listeners.</summary>
    public class InstrumentationTracer
    {
        public static void TraceEvent(TraceEventType eventType, int id, string message, object data = null)
        {
            Trace.WriteLine(string.Format("{0} {1}: {2} {3}", eventType, id, message, data));
        }
    }

    /// <summary>Help file access.</summary>
    public static class HelpUtility
    {
        public static void ShowHelp(string helpFile, HelpNavigator navigator, object keyword)
        {
            if (!string.IsNullOrEmpty(helpFile) && File.Exists(helpFile))
                Help.ShowHelp(null, helpFile, navigator, keyword);
        }

        public static void ShowHelpStarter()
        {
            ShowHelp(Utils.GetHelpFilePath(), HelpNavigator.TableOfContents, null);
        }

        public static void SetHelpKeyword(Control control, string keyword)
        {
            control.Tag = keyword;
        }

        public static void HandleHelpRequested(object sender, HelpEventArgs e)
        {
            ShowHelp(Utils.GetHelpFilePath(), HelpNavigator.Topic, (sender as Control)?.Tag as string);
            e.Handled = true;
        }
    }

    /// <summary>General helpers of the host program.</summary>
    public static class Utils
    {
        public sealed class InstrumentationTracer : Shared.InstrumentationTracer { }

        public static string GetHelpFilePath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help.chm");
        }

        public static string GetAppUserSettingsRootPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FTM");
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenUrlInBrowser(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            try { Process.Start(url); } catch (Exception e) { Trace.WriteLine(e.Message); }
        }

        public static bool IsValidUrl(string url, out Uri uri)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsValidUrlFromUser(string url)
        {
            Uri uri;
            return IsValidUrl(url, out uri) || IsValidUrl("http://" + url, out uri);
        }

        /// <summary>Sex from its one-letter or word form ("M", "Male", "F", "Female").</summary>
        public static Sex TranslateSex(string sex)
        {
            if (string.IsNullOrEmpty(sex)) return Sex.Unknown;
            switch (char.ToUpperInvariant(sex[0]))
            {
                case 'M': return Sex.Male;
                case 'F': return Sex.Female;
                default: return Sex.Unknown;
            }
        }

        /// <summary>Language id the search pages are localized for.</summary>
        public static int GetSearchPriorityID() => System.Globalization.CultureInfo.CurrentUICulture.LCID;

        public static string GetCEFLocationFolder() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CEF");

        public static bool IsCEFInstalled() => File.Exists(Path.Combine(GetCEFLocationFolder(), "CefSharp.Wpf.dll"));

        public static bool IsCefWinFormInstalled() => File.Exists(Path.Combine(GetCEFLocationFolder(), "CefSharp.WinForms.dll"));

        /// <summary>Free space on the drive holding the file, or null when it cannot be found out.</summary>
        public static ulong? AvailableDiskSpace(string fileName)
        {
            try { return (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(fileName))).AvailableFreeSpace; }
            catch (Exception) { return null; }
        }

        /// <summary>Replaces characters not allowed in file names and shortens the path to maxLength.</summary>
        public static string CleanFileName2(string path, int maxLength, out string fileName, bool keepDirectory)
        {
            string directory = keepDirectory ? Path.GetDirectoryName(path) ?? string.Empty : string.Empty;
            string name = Path.GetFileName(path) ?? string.Empty;
            foreach (char c in Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*")) name = name.Replace(c, '_');
            string extension = Path.GetExtension(name);
            string result = Path.Combine(directory, name);
            if (result.Length > maxLength)
            {
                int keep = Math.Max(1, Path.GetFileNameWithoutExtension(name).Length - (result.Length - maxLength));
                name = Path.GetFileNameWithoutExtension(name).Substring(0, keep) + extension;
                result = Path.Combine(directory, name);
            }
            fileName = name;
            return result;
        }

        /// <summary>The first free path "directory/name[separator n]extension" (n counting from 1), skipping names in reserved.</summary>
        public static string FindNextAvailableFileName(string directory, string name, string extension, string separator, string prefix, bool alwaysNumber, ICollection<string> reserved)
        {
            string baseName = (prefix ?? string.Empty) + name;
            for (int n = alwaysNumber ? 1 : 0; ; n++)
            {
                string candidate = Path.Combine(directory ?? string.Empty, n == 0 ? baseName + extension : baseName + separator + n + extension);
                if (!File.Exists(candidate) && !Directory.Exists(candidate) && (reserved == null || !reserved.Contains(candidate)))
                    return candidate;
            }
        }

        /// <summary>The path itself when free, else the path with " (n)" before the extension.</summary>
        public static string GetUniqueFilename(string path)
        {
            if (!File.Exists(path)) return path;
            return FindNextAvailableFileName(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path), Path.GetExtension(path), " ", null, true, null);
        }

        /// <summary>Plain text of an RTF text (text that is not RTF is returned as it is).</summary>
        public static string FastRtfToText(string rtf)
        {
            if (string.IsNullOrEmpty(rtf) || !rtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal)) return rtf;
            var text = new System.Text.StringBuilder();
            int depth = 0, skipDepth = -1;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{') { depth++; if (i + 2 < rtf.Length && rtf[i + 1] == '\\' && rtf[i + 2] == '*' && skipDepth < 0) skipDepth = depth; continue; }
                if (c == '}') { if (depth == skipDepth) skipDepth = -1; depth--; continue; }
                if (c == '\\')
                {
                    int start = ++i;
                    if (i >= rtf.Length) break;
                    if (!char.IsLetter(rtf[i]))
                    {
                        if (rtf[i] == '\'' && i + 2 < rtf.Length)
                        {
                            if (skipDepth < 0) text.Append((char)Convert.ToInt32(rtf.Substring(i + 1, 2), 16));
                            i += 2;
                        }
                        else if (skipDepth < 0 && (rtf[i] == '\\' || rtf[i] == '{' || rtf[i] == '}')) text.Append(rtf[i]);
                        continue;
                    }
                    while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                    string word = rtf.Substring(start, i - start);
                    while (i < rtf.Length && (char.IsDigit(rtf[i]) || rtf[i] == '-')) i++;
                    if (i < rtf.Length && rtf[i] != ' ') i--;
                    if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info" || word == "pict") skipDepth = depth;
                    else if (skipDepth < 0 && (word == "par" || word == "line")) text.Append(Environment.NewLine);
                    else if (skipDepth < 0 && word == "tab") text.Append('\t');
                    continue;
                }
                if (skipDepth < 0 && c != '\r' && c != '\n') text.Append(c);
            }
            return text.ToString().TrimEnd();
        }

        /// <summary>Joins two (RTF or plain) texts into one RTF text, on a new paragraph when newParagraph is set.</summary>
        public static string RtfAppend(string first, string second, bool newParagraph)
        {
            if (string.IsNullOrEmpty(second)) return first;
            if (string.IsNullOrEmpty(first)) return second;
            Func<string, string> escape = t => FastRtfToText(t).Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}").Replace(Environment.NewLine, @"\par ").Replace("\n", @"\par ");
            return @"{\rtf1\ansi " + escape(first) + (newParagraph ? @"\par " : " ") + escape(second) + "}";
        }
    }

    /// <summary>Strings of the host program.</summary>
    public static class GlobalStrings
    {
        public static string AcceptingAllDataWillCauseSomeOfYourPreviousChoicesToBeDiscarded => "Accepting all data will cause some of your previous choices to be discarded: {0}, {1}";
        public static string Add => "Add";
        public static string AllGenealogyFiles => "All genealogy files";
        public static string Alternate => "Alternate";
        public static string AlternateInParenthesis => "Alternate in parenthesis";
        public static string AlternateInformation => "Alternate information";
        public static string AreYouSureYouWantToDiscardTheInformation => "Are you sure you want to discard the information: {0}";
        public static string AreYouSureYouWantToDiscardTheInformationTitle => "Are you sure you want to discard the information title: {0}";
        public static string AreYouSureYouWantToMergeBeforeReviewingAllOfTheRecordsMarkedForReview => "Are you sure you want to merge before reviewing all of the records marked for review";
        public static string Birth => "Birth";
        public static string Cancel => "Cancel";
        public static string CannotCreateAFileInBecauseYouDoNotHaveRightsInThatDirectory => "Cannot create a file there because you do not have rights in that directory: {0}";
        public static string CannotMergeDirectRelatives => "Cannot merge direct relatives";
        public static string CannotMergeTrees => "Cannot merge trees";
        public static string CannotOpenOldFtmFiles => "Cannot open old ftm files";
        public static string Children => "Children";
        public static string ChildrenLabel => "Children: {0}";
        public static string ComboOptionNone => "(none)";
        public static string CtrlPlus => "Ctrl+";
        public static string Date => "Date";
        public static string Death => "Death";
        public static string Delete => "Delete";
        public static string DiscardDifferences => "Discard differences: {0}";
        public static string DoNotMatch => "Do not match";
        public static string DownloadingImage => "Downloading image";
        public static string EditSearchFavorite => "Edit search favorite";
        public static string Error => "Error";
        public static string ErrorCaption => "Error";
        public static string ErrorImportingFTW4OrOlder => "Error importing ftw4 or older";
        public static string ExistingFamilyLabel => "Existing family";
        public static string FSDownloadSourceAuthor => "FamilySearch";
        public static string FSDownloadSourceTitle => "FamilySearch Family Tree";
        public static string FSWebMergeDefaultCitationPageFormat => "Entry for {0}";
        public static string FactTypeDesc => "Description";
        public static string FailedToOpenFile => "Failed to open file: {0}";
        public static string FamilyToAddPersonTo => "Family to add person to";
        public static string FatherLabel => "Father: {0}";
        public static string FileAccessError => "File access error";
        public static string FileAlreadyOpen1 => "The file is already open.";
        public static string FileAlreadyOpen2 => "Close it before merging: {0}";
        public static string FileExtensionNotSupportedForImportFormat => "File extension not supported for import format: {0}";
        public static string Finish => "Finish";
        public static string FromSavedList => " (from saved list)";
        public static string HeSheIsNotInTheDisplayedList => "He or she is not in the displayed list";
        public static string HidePEdigree => "Hide pedigree";
        public static string HintStoragePath => "Hint storage path";
        public static string Host => "Host";
        public static string IgnoredRecords => "Ignored records";
        public static string IllegalFactsCount => "Illegal facts count";
        public static string IllegalPersonsCount => "Illegal persons count";
        public static string Import => "Import";
        public static string ImportErrorWhileImportingFile => "Import error while importing file";
        public static string Individual => "Individual";
        public static string Introduction => "Introduction";
        public static string LoadingPeople => "Loading people";
        public static string MatchToFamilySearch => "Match to family search";
        public static string MatchToFamilySearchPerson => "Match to family search person";
        public static string MatchedWithFamilySearchPerson => "Matched with family search person";
        public static string Matching => "Matching";
        public static string MatchingPeople => "Matching people";
        public static string MatchingRelationships => "Matching relationships";
        public static string MediaItemsHeading => "Media items";
        public static string MediaMergeLabel => "Media merge";
        public static string Merge => "Merge";
        public static string MergeComplete => "Merge complete";
        public static string MergeComplete2 => "The merge is complete.";
        public static string MergeTreeIntegrityProblem => "Merge tree integrity problem: {0}";
        public static string MergingFiles => "Merging files";
        public static string MotherLabel => "Mother: {0}";
        public static string Name => "Name";
        public static string NameHasErrors => "Name has errors";
        public static string New => "New";
        public static string NewAlternate => "New alternate";
        public static string NewFamilyLabel => "New family";
        public static string NewMediaItems => "New media items";
        public static string NewSearchFavorite => "New search favorite";
        public static string NoChildrenLabel => "No children";
        public static string NoFatherLabel => "No father";
        public static string NoMotherLabel => "No mother";
        public static string NotEnoughSpaceToMerge => "Not enough space to merge: {0}";
        public static string NoteArtifactGeneralNoteLabel => "Note artifact general note";
        public static string NoteColon => "Note:";
        public static string Notes => "Notes";
        public static string NotesSourcesMedia => "Notes sources media: {0}, {1}, {2}";
        public static string Other => "Other";
        public static string PageArchiveAlreadyAdded => "Page archive already added";
        public static string Parents => "Parents";
        public static string PeopleMatchCanceled => "People match canceled";
        public static string PersonFromMyTree => "Person from my tree";
        public static string PersonNameUnknown => "Person name unknown";
        public static string Personal => "Personal";
        public static string Place => "Place";
        public static string PossibleMatches => "Possible matches";
        public static string PreferredInformation => "Preferred information";
        public static string Print => "Print";
        public static string ProductName => "Genealogy";
        public static string RematchToFamilySearchPerson => "Rematch to family search person";
        public static string RepositoryNone => "(none)";
        public static string SaveButton => "Save";
        public static string SaveDifferencesAsAlternateFacts => "Save differences as alternate facts: {0}";
        public static string SavedList => "Saved list";
        public static string Share => "Share";
        public static string SkippedIndividualsFoundInWebSearch => "Skipped individuals found in web search";
        public static string SourceWillBeLinkedTo => "Source will be linked to";
        public static string SourcesMergeLabel => "Sources merge";
        public static string Spouse_S => "Spouse(s)";
        public static string Spouses => "Spouses";
        public static string Summary => "Summary";
        public static string TT_OpenCloseBottomPanel => "Open or close the bottom panel";
        public static string TT_OpenCloseLeftPanel => "Open or close the left panel";
        public static string TT_SizeBottomPanel => "Drag to size the bottom panel";
        public static string TheTwoPeopleBeingMergedCannotBeDirectRelatives => "The two people being merged cannot be direct relatives";
        public static string ThisIsAPersonInYourHostFile => "This is a person in your host file";
        public static string TotalMatchProgress => "Total match progress";
        public static string TotalProgress => "Total progress";
        public static string UnableToCreatePageArchiveMakeSureThisIsAValidHtmlPage => "Unable to create the page archive. Make sure this is a valid HTML page.";
        public static string UnknownSpouseLabel => "Unknown spouse";
        public static string ViewPEdigree => "View pedigree";
        public static string Warning => "Warning";
        public static string WebSearchFavoriteSites => "Web search favorite sites";
        public static string WebSearchOtherSites => "Web search other sites";
        public static string WebSearchSOLMEROSites => "Web search partner sites";
        public static string Welcome => "Welcome";
        public static string WindowTitleBlank => "";
    }

    /// <summary>Images of the host program (blank placeholders of icon size).</summary>
    public static class GlobalResources
    {
        private static readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>();

        private static Bitmap Get(string name)
        {
            lock (_images)
            {
                Bitmap image;
                if (!_images.TryGetValue(name, out image))
                    _images[name] = image = new Bitmap(16, 16);
                return image;
            }
        }

        public static Bitmap EditFactErrorIcon => Get(nameof(EditFactErrorIcon));
        public static Bitmap FamilySearchHistoricalOffline_Large => Get(nameof(FamilySearchHistoricalOffline_Large));
        public static Bitmap FamilySearchHistoricalOffline_Medium => Get(nameof(FamilySearchHistoricalOffline_Medium));
        public static Bitmap FamilySearchHistorical_Large => Get(nameof(FamilySearchHistorical_Large));
        public static Bitmap FamilySearchHistorical_Medium => Get(nameof(FamilySearchHistorical_Medium));
        public static Bitmap FindmypastHintImageLeaf => Get(nameof(FindmypastHintImageLeaf));
        public static Bitmap FindmypastHintImageLeafOffline => Get(nameof(FindmypastHintImageLeafOffline));
        public static Bitmap NewLeaf_hint => Get(nameof(NewLeaf_hint));
        public static Bitmap ToolStripResearch => Get(nameof(ToolStripResearch));
        public static Bitmap Web_clipping => Get(nameof(Web_clipping));
        public static Bitmap advanced_down => Get(nameof(advanced_down));
        public static Bitmap advanced_up => Get(nameof(advanced_up));
        public static Bitmap artifact_add => Get(nameof(artifact_add));
        public static Bitmap artifact_delete => Get(nameof(artifact_delete));
        public static Bitmap horizontal_splitter_hide => Get(nameof(horizontal_splitter_hide));
        public static Bitmap horizontal_splitter_show => Get(nameof(horizontal_splitter_show));
        public static Bitmap individual_generic => Get(nameof(individual_generic));
        public static Bitmap lpane_index => Get(nameof(lpane_index));
        public static Bitmap merge => Get(nameof(merge));
        public static Bitmap merge_resolved => Get(nameof(merge_resolved));
        public static Bitmap place_unknown => Get(nameof(place_unknown));
        public static Bitmap rpane_weblinks => Get(nameof(rpane_weblinks));
        public static Bitmap split_grip => Get(nameof(split_grip));
        public static Bitmap tb_print => Get(nameof(tb_print));
        public static Bitmap tb_print_disabled => Get(nameof(tb_print_disabled));
        public static Bitmap tb_share => Get(nameof(tb_share));
        public static Bitmap tb_share_disabled => Get(nameof(tb_share_disabled));
        public static Bitmap vertical_split_grip => Get(nameof(vertical_split_grip));
        public static Bitmap vertical_splitter_hide => Get(nameof(vertical_splitter_hide));
        public static Bitmap vertical_splitter_show => Get(nameof(vertical_splitter_show));
        public static Bitmap warning => Get(nameof(warning));
    }
}

namespace FTM.Shared
{
    /// <summary>
    /// The classic (IE) browser control behind IMyWebBrowser, as a renderer stand-in (its engine is absent here): Navigate
    /// shows the address at once, raising Navigating (which may cancel), Navigated and DocumentCompleted as a loaded page
    /// does, and keeps a back history; script calls are recorded in ScriptCalls (the page's scripts don't run).
    /// </summary>
    public class MyWebBrowser : System.Windows.Forms.WebBrowser, IMyWebBrowser
    {
        // Mono's WebBrowser reads the shown address and the ready state from these fields, which its engine fills.
        static readonly System.Reflection.FieldInfo UrlField = typeof(WebBrowser).GetField("url", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        static readonly System.Reflection.FieldInfo StateField = typeof(WebBrowser).GetField("readyState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        readonly Stack<Uri> _back = new Stack<Uri>();

        /// <summary>The script calls the browser got (name, arguments), oldest first.</summary>
        public List<KeyValuePair<string, object[]>> ScriptCalls { get; } = new List<KeyValuePair<string, object[]>>();

        public Uri Url2 => Url;
        /// <summary>The shown page's document (its HTML) as a caller gives it, the stand-in fetching nothing; kept in the browser's cache under the page's address.</summary>
        public string PageDocument { set => WebServiceProxies.API3.ServiceProvider.WinInetAPI.Cache(Url?.AbsoluteUri, value); }
        public void ShowContextMenu(int x, int y) { }
        public void ClearHistory() => _back.Clear();

        /// <summary>
        /// Runs no page script and always gives null. In the WinForms control,
        /// HtmlDocument.InvokeScript calls the page's function and returns its result.
        /// </summary>
        public object InvokeScript(string scriptName, params object[] args)
        {
            lock (ScriptCalls) ScriptCalls.Add(new KeyValuePair<string, object[]>(scriptName, args));
            return null;
        }

        /// <summary>
        /// Unlike the WinForms WebBrowser, whose engine loads the page and raises Navigated and
        /// DocumentCompleted later as it arrives, this loads nothing and raises Navigating,
        /// Navigated and DocumentCompleted before it returns. Text that is not an absolute URI is
        /// taken as a local file path. Because the method is declared with new, a call made through
        /// a reference typed as WebBrowser still goes to the base control's Navigate.
        /// </summary>
        public new void Navigate(string url)
        {
            var from = Url;
            // The page being left goes on the back stack only when the new navigation was not
            // cancelled and that page was neither null nor about:blank.
            if (Show(Uri.TryCreate(url, UriKind.Absolute, out var u) ? u : new Uri(Path.GetFullPath(url))) && from != null && from.ToString() != "about:blank")
                _back.Push(from);
        }

        /// <summary>
        /// The WinForms control goes back through its engine's own history. Here only the addresses
        /// pushed by this class's Navigate are replayed. The page left by going back is not kept,
        /// so there is no forward history.
        /// </summary>
        public new bool GoBack() => _back.Count > 0 && Show(_back.Pop());

        /// <summary>
        /// A cancelled Navigating returns false before the address or the ready state changes, so
        /// the shown page stays as it was. Otherwise handlers see the new address in Navigated with
        /// the state Interactive, and see Complete in DocumentCompleted.
        /// </summary>
        bool Show(Uri uri)
        {
            var navigating = new WebBrowserNavigatingEventArgs(uri, null);
            OnNavigating(navigating);
            if (navigating.Cancel) return false;
            UrlField?.SetValue(this, uri.ToString());
            StateField?.SetValue(this, WebBrowserReadyState.Interactive);
            OnNavigated(new WebBrowserNavigatedEventArgs(uri));
            StateField?.SetValue(this, WebBrowserReadyState.Complete);
            OnDocumentCompleted(new WebBrowserDocumentCompletedEventArgs(uri));
            return true;
        }
    }
}
