/*
 * Builds sorted place-name completion lists for partly typed text, merging places read from the
 * file's database with matches from a place authority. GetPlaceSuggestions normalizes the input
 * and starts an authority search on a worker thread when the text no longer extends the previous
 * search prefix. UpdatePlaceCompletionList then waits for that search, filters both sources by
 * prefix and hands the list to a callback. Each source is held as two parallel lists: display
 * text, and the same text with separators collapsed for matching. Each new request cancels the
 * previous one through a shared CancellationTokenSource field, and a request found cancelled is
 * dropped before the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FTM.Data;
using FTM.Data.NextDB;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public class PlaceComplitionProvider
    {
        /// <summary>
        /// Read only when the authority is not used; with the authority on, in-file places are
        /// always merged in.
        /// </summary>
        public bool IncludePlacesInFile = true;

        /// <summary>
        /// Item1 holds the "FN" display text and Item2 the separator-collapsed text of every
        /// in-file place. The database is read on the first access to Value, not when the Lazy is
        /// created.
        /// </summary>
        private Lazy<Tuple<List<string>, List<string>>> _placenameDb;
        /// <summary>
        /// Holds the separator-collapsed authority results and pairs by index with _placenameList,
        /// which holds the "FN" text. Both are replaced together when a search completes
        /// uncancelled.
        /// </summary>
        private List<string> _placenameFindList;
        private List<string> _placenameList;

        /// <summary>
        /// Each points at the source of the request in flight, so the next request can cancel it;
        /// it is reset to null once that request ends.
        /// </summary>
        private CancellationTokenSource _findPlacesTaskCancelSource;
        private CancellationTokenSource _prepareListTaskCancelSource;

        /// <summary>
        /// Trimmed text that started the current authority search; later input that begins with it
        /// reuses those results.
        /// </summary>
        private string _completionPrefix;
        private Task _findPlaces;
        private TaldaTor.Shared.PlaceAuthority _pauth;

        public IDataService DataService { get; set; }

        /// <summary>
        /// An empty string gives null without creating the authority, and so does an authority that
        /// is not yet Initialized. Callers treat null as no matches.
        /// </summary>
        internal List<PlaceName> GetPlaceAuthorityAndFindPlaces(string place)
        {
            if (place == "")
                return null;

            if (_pauth == null)
                _pauth = new PlaceAuthority();

            if (_pauth.Initialized)
                return _pauth.FindPlacesWithFormatPlaceNameOptions(place, Augmentation.Authorities.PlaceAuthority.PlaceLevel.All, Augmentation.Authorities.PlaceAuthority.PlaceLevel.One);

            return null;
        }

        private Task<Tuple<List<string>, List<string>>> FindPlacesTask(string placeNameIn, CancellationToken cancellationToken)
        {
            // Passing the token to StartNew lets a request cancelled before it starts never run.
            // The checks inside stop a running search between places.
            return Task<Tuple<List<string>, List<string>>>.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                List<string> placenameList = new List<string>();
                List<string> placenameFindList = new List<string>();
                List<PlaceName> possiblePlaces = GetPlaceAuthorityAndFindPlaces(placeNameIn);

                if (possiblePlaces != null)
                {
                    // Collapses each run of whitespace, periods and commas to one space, e.g. "St.
                    // Louis,  Missouri" becomes "St Louis Missouri", so it matches input
                    // normalized the same way.
                    Regex spaceRegex = new Regex("[\\s.,]+");
                    foreach (PlaceName placeName in possiblePlaces)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        string placenameSlash = placeName.ToString("FN");
                        string placenameFind = spaceRegex.Replace(placenameSlash, " ");

                        placenameList.Add(placenameFind);
                        placenameFindList.Add(placenameSlash);
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Item1 is the collapsed text and Item2 the "FN" text, the reverse of the in-file
                // tuple; FindPlacesForPlaceName assigns them to match.
                return Tuple.Create(placenameList, placenameFindList);
            }, cancellationToken);
        }

        private async Task FindPlacesForPlaceName(string placeNameIn)
        {
            // Cancels any search still running so its results are never published over the newer
            // ones.
            _findPlacesTaskCancelSource?.Cancel();
            using (CancellationTokenSource cancellationTokenSource = 
                new CancellationTokenSource())
            {
                _findPlacesTaskCancelSource = cancellationTokenSource;
                try
                {
                    Tuple<List<string>, List<string>> res = 
                        await FindPlacesTask(placeNameIn, 
                            cancellationTokenSource.Token);
                    // Re-checks after the await because a newer call may have cancelled this one
                    // while the worker was finishing.
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        _placenameFindList = res.Item1;
                        _placenameList = res.Item2;
                    }
                }
                catch (OperationCanceledException)
                {
                }

                // Clears the field only if no newer call has replaced it, so a later search stays
                // cancellable.
                if (_findPlacesTaskCancelSource == cancellationTokenSource)
                    _findPlacesTaskCancelSource = null;
            }
        }

        public void ResetInFilePlaceList()
        {
            // Replaces the cached in-file list; the file is re-read lazily on the next suggestion
            // request.
            _placenameDb = new Lazy<Tuple<List<string>, List<string>>>(() =>
            {
                return ReadInFilePlaces(DataService);
            });
        }

        internal Tuple<List<string>, List<string>> ReadInFilePlaces(IDataService dataService)
        {
            List<string> placenameList = new List<string>();
            List<string> placenameFindList = new List<string>();
            try
            {
                Regex spaceRegex = new Regex("[\\s.,]+");
                // Requires dataService to be a DataManager whose NextDB implements
                // IDbManagersProvider, or the cast throws.
                IDbManagersProvider managers = (IDbManagersProvider)((DataManager)dataService).NextDB;
                foreach (int rawId in managers.DbPlaceManager.GetAllIDs())
                {
                    PlaceID id = (PlaceID)rawId;
                    PlaceName placename = ((Manager2<PlaceID, IPlace, Place>)dataService.Places).Get(id).Name as PlaceName;
                    // Places whose Name is not a PlaceName are skipped.
                    if (placename != null)
                    {
                        string placenameSlash = placename.ToString("FN");
                        string placenameFind = spaceRegex.Replace(placenameSlash, " ");

                        placenameList.Add(placenameFind);
                        placenameFindList.Add(placenameSlash);
                    }
                }
            }
            catch (AccessViolationException) {}

            return new Tuple<List<string>, List<string>>(placenameFindList, placenameList);
        }

        private List<string> PrepareFindPlaceList(List<string> placeNameDbList, List<string> placeNameFindDbList,
            List<string> placeNameList, List<string> placeNameFindList, string findStringIn,
            CancellationToken ct)
        {
            HashSet<string> placeSet = new HashSet<string>();

            if (placeNameDbList != null && placeNameDbList.Any() && placeNameFindDbList != null)
            {
                // Each enumerator is advanced once before the loop so its Current stays paired by
                // index with the foreach element. The null check skips entries with no paired
                // text.
                var enumFindDb = placeNameFindDbList.GetEnumerator();
                enumFindDb.MoveNext();
                foreach (string placeName in placeNameDbList)
                {
                    ct.ThrowIfCancellationRequested();
                    string placeNameFind = enumFindDb.Current;
                    // Matches on the collapsed text but keeps the display text, e.g. "new york"
                    // matches collapsed "New York USA" ignoring case. The HashSet drops a display
                    // string already added from either source.
                    if (placeNameFind != null &&
                        placeNameFind.StartsWith(findStringIn, StringComparison.CurrentCultureIgnoreCase) &&
                        !placeSet.Contains(placeName))
                    {
                        placeSet.Add(placeName);
                    }
                    enumFindDb.MoveNext();
                }
            }

            if (placeNameList != null && placeNameList.Any() && placeNameFindList != null)
            {
                var enumFind = placeNameFindList.GetEnumerator();
                enumFind.MoveNext();
                foreach (string placeName in placeNameList)
                {
                    ct.ThrowIfCancellationRequested();
                    if (enumFind.Current != null &&
                        enumFind.Current.StartsWith(findStringIn, StringComparison.CurrentCultureIgnoreCase) &&
                        !placeSet.Contains(placeName))
                    {
                        placeSet.Add(placeName);
                    }
                    enumFind.MoveNext();
                }
            }

            List<string> retval = placeSet.ToList();
            // Sorts the merged set with the default string comparer, since the HashSet keeps no
            // useful order.
            retval.Sort();

            return retval;
        }

        /// <summary>
        /// The method is async void, so callers cannot await it, and exceptions other than
        /// cancellation are not caught here. Without ConfigureAwait(false), the completion resumes
        /// on the caller's synchronization context if there was one.
        /// </summary>
        private async void UpdatePlaceCompletionList(string findString, string uncompletedString,
            Action<List<string>, string> completion)
        {
            _prepareListTaskCancelSource?.Cancel();

            using (CancellationTokenSource cancellationTokenSource =
                new CancellationTokenSource())
            {
                _prepareListTaskCancelSource = cancellationTokenSource;

                try
                {
                    if (_findPlaces != null)
                    {
                        try
                        {
                            // Waits for the pending authority search so its results are published
                            // before filtering; its failures are ignored and the in-file places
                            // are still offered.
                            await _findPlaces;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        List<string> placeNameList =
                            await PrepareListAsync(findString,
                                cancellationTokenSource.Token);
                        if (!cancellationTokenSource.IsCancellationRequested)
                        {
                            // Passes back the untrimmed input so the caller can tell which text
                            // this list answers.
                            completion(placeNameList, uncompletedString);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }

                if (_prepareListTaskCancelSource == cancellationTokenSource)
                    _prepareListTaskCancelSource = null;
            }
        }

        private async Task<List<string>> PrepareListAsync(string findString,
            CancellationToken cancellationToken)
        {
            return await Task<List<string>>.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The first Value access reads the whole file database on this worker thread. The
                // authority lists are read as they stand at this moment.
                return PrepareFindPlaceList(_placenameDb.Value.Item1,
                    _placenameDb.Value.Item2,
                    _placenameList, _placenameFindList,
                    findString, cancellationToken);
            }, cancellationToken);
        }

        public void GetPlaceSuggestions(string uncompletedString,
            bool usePlaceAuthority,
            Action<List<string>, string> completion)
        {
            // A null input returns without ever calling completion.
            if (uncompletedString == null)
                return;

            string findString = uncompletedString.Trim();
            string findStringFormated = Regex.Replace(findString, "[\\s.,]+", " ");

            if (_placenameDb == null)
            {
                _placenameDb = new Lazy<Tuple<List<string>, List<string>>>(() =>
                {
                    return ReadInFilePlaces(DataService);
                });
            }

            if (usePlaceAuthority)
            {
                // Authority lookups need at least three normalized characters, e.g. "N.Y" becomes
                // "N Y" and proceeds while "a," becomes "a " and stops. Below that, completion is
                // not called.
                if (findStringFormated.Length < 3)
                    return;

                // A culture-sensitive, case-sensitive prefix check: after "Lon", typing "Lond"
                // keeps the earlier results and only refilters, while "Par" starts a new search.
                if (_completionPrefix == null ||
                    !findString.StartsWith(_completionPrefix))
                {
                    _completionPrefix = findString;
                    _findPlaces = FindPlacesForPlaceName(findString);
                }

                UpdatePlaceCompletionList(findStringFormated,
                    uncompletedString, completion);
            }
            else if (IncludePlacesInFile)
            {
                // Without the authority, stops any running search and drops its results so only
                // in-file places match. If IncludePlacesInFile is also false, nothing is returned
                // at all.
                _findPlacesTaskCancelSource?.Cancel();
                _completionPrefix = null;
                _placenameList = null;
                _placenameFindList = null;
                UpdatePlaceCompletionList(findStringFormated,
                    uncompletedString, completion);
            }
        }
    }
}
