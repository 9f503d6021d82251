/*
 * Supplies FamilySearch possible-match hints for a person. It builds a match query, sends it
 * through an async web proxy, and turns the returned XML Atom feed into a FamilySearchHint whose
 * count leaves out matches already stored for that person. The enabled state depends on login, a
 * settings flag, cache readiness and a data service, and changes to the login or that flag raise
 * IsEnabledChanged. ResetHint sets _lastRequestedPersonId and _doNotRequestTill, which briefly
 * hold back repeated urgent requests for the same person. Profile-style requests are answered by a
 * companion historical-record provider, whose document observers run after this provider's own
 * observer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using FTM.Data;
using FTM.Research.BusinessEntities;
using FTM.Research.Services.DataObservers;
using FTM.Research.Services.DocumentObservers;
using FTM.Research.Services.Internal;
using FTM.Research.Services.ResourceManagers;
using FTM.Shared;
using FTM.Shared.Services;
using Gx.Atom;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;
using Sync.ATM3;
using WebServiceProxies.FamilySearch;
using WebServiceProxies.SearchAsyncService.FamilySearch;

namespace FTM.Research.Services {
	/// <summary>
	/// Hint provider handler based on FamilySearch match person service
	/// </summary>
	public class FamilySearchHintProvider : BaseHintProvider, IHistoricalRecordProvider {
		#region Subclasses

		#endregion

		#region Variables

		#region Publicly Accessible

		#endregion

		#region Privately Accessible		
		#endregion

		#region Readonly Variables

		/// <summary>
		/// Companion provider for historical-record hints. It is disposed and set to null in
		/// Dispose, which is why DocumentObservers reaches it through a null-conditional.
		/// </summary>
		private FamilySearchHistoryRecordHintProvider _familySearchHistoryRecordHintProvider;
		private readonly IHintProviderDocumentObserver _documentObserver;
	    private readonly IAsyncServiceProxy _familyProxyAsync = new AsyncServiceProxy();

        #endregion

	    #endregion

		#region Events

		public override event EventHandler<HintProvider> IsEnabledChanged;

		/// <summary>
		/// Person of the most recent urgent request; ResetHint opens the delay window only when the
		/// reset person matches it.
		/// </summary>
		private PersonID _lastRequestedPersonId = PersonID.None;

		/// <summary>
		/// UTC instant before which a repeated urgent request for _lastRequestedPersonId waits;
		/// MinValue means no wait.
		/// </summary>
		private DateTime _doNotRequestTill = DateTime.MinValue;
		//Time after reset when we are not supposed to issue background calls
		private readonly TimeSpan _delayTimeAfterReset = TimeSpan.FromSeconds(5);

		#endregion

		#region Functions

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FamilySearchHintProvider"/> class.
		/// </summary>
		/// <param name="workItem">The work item.</param>
		/// <param name="hintPublisher"> </param>
		public FamilySearchHintProvider(Microsoft.Practices.CompositeUI.WorkItem workItem, IHintPublisher hintPublisher) : base(workItem, new FamilySearchResourceManager(), hintPublisher, true) {
			HintProvider = HintProvider.FamilySearch;
			WorkItem = workItem;

            // Both subscriptions are removed in Dispose(true), and both handlers only raise
            // IsEnabledChanged.
            Settings.Default.PropertyChanged += Default_PropertyChanged;
            FamilySearchSecurity.LoginChanged += FamilySearchSecurityOnLoginChanged;

		    _documentObserver = new FamilySearchDocumentObserver(this);
		    _familySearchHistoryRecordHintProvider = new FamilySearchHistoryRecordHintProvider(WorkItem, ResourceManager, hintPublisher, false);
		}

	    private void FamilySearchSecurityOnLoginChanged(object sender, EventArgs eventArgs) {
	        if (IsEnabledChanged != null) {
	            IsEnabledChanged(this, HintProvider);
	        }
	    }

	    void Default_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "ShowFamilySearchPossibleMatches") {
                if (IsEnabledChanged != null) {
                    IsEnabledChanged(this, HintProvider);
                }
			}
		}

		#endregion

		#region Operations
		/// <summary>
		/// Thirty minutes, or 1,800,000 milliseconds, is passed to the proxy as the request
		/// timeout.
		/// </summary>
		protected override int Timeout => (int)TimeSpan.FromMinutes(30).TotalMilliseconds;
		protected override string GetProviderName() {
			return "FamilySearch";
		}

		/// <summary>
		/// Any non-blank cached entry counts as having hints; the feed is not parsed here.
		/// </summary>
		protected override bool HasHintsInSerialized(string hintEntry) {
            return !string.IsNullOrWhiteSpace(hintEntry);
        }

        public override bool IsEnabled() {
            return FamilySearchSecurity.IsLoggedIn && Settings.Default.ShowFamilySearchPossibleMatches && Cache.IsCacheReady && DataService != null;
        }

        protected override void RaiseIsEnabledChanged() {
            if (IsEnabledChanged != null) {
                IsEnabledChanged(this, HintProvider);
            }
        }

        /// <summary>
        /// ParseResult caches the feed text as a JSON-serialized string, so it is deserialized back
        /// to the raw XML before conversion.
        /// </summary>
        protected override FTM.Services.Research.Hint ConvertResponse(string response, PersonID personId, bool ignoredOnly = false) { 
			return Convert(personId, JsonConvert.DeserializeObject<string>(response));
		}
        /// <summary>
        /// Waits out any post-reset window for a repeated urgent request, queries the match
        /// service, and maps the outcome through ParseResult; every exception becomes an error
        /// result.
        /// </summary>
        protected override async Task<WebResult> GetHintFromWeb(bool isUrgent, IPerson person, CancellationToken requestToken) {
			try {
                //Limit number of requests we handle in background only once for the person
                if (isUrgent) {
                    // A different person clears the window so their first urgent call runs at
                    // once. A repeat for the same person waits out what remains: a reset at time t
                    // sets the window to t+5 s, so a request at t+2 s waits about 3 s.
                    if (_lastRequestedPersonId != person.ID) {
                        _doNotRequestTill = DateTime.MinValue;
                        _lastRequestedPersonId = person.ID;
                    }
                    else {
                        var delay = _doNotRequestTill - DateTime.UtcNow;
                        if (delay.TotalMilliseconds > 0) {
                            //We are not supposed to be running
                            requestToken.ThrowIfCancellationRequested(); //If the request was canceled in meantime
                            //But the request is not canceled - we will grab the cache so as not to make many calls
                            await Task.Delay(delay, requestToken);
                        }
                    }
                }


                requestToken.ThrowIfCancellationRequested(); 
				// An empty query skips the web call; the (false, null) tuple then gives an error
				// result with a null Result.
				var query = FamilySearchSearchAdaptor.BuildQueryTermsMatchV2(person); 
				var restResult = string.IsNullOrEmpty(query) ? new Tuple<bool, RestResponse>(false, null) :
				    await _familyProxyAsync.GetMatchPersonResponseAsync2(Timeout, query, requestToken, isUrgent);

                requestToken.ThrowIfCancellationRequested();

				return ParseResult(person, restResult);
			}
			catch (OperationCanceledException) { //If we cancel the request in second part it's OperationException, which is the expected way to cancel
				var errorResult = ErrorWebResult();
				errorResult.TimeToCache = TimeSpan.FromSeconds(1); //Retry again in one second
				return errorResult;
			}
			catch (Exception) {
			    return ErrorWebResult();
			}
		}

		/// <summary>
		/// Success requires Item1 true, HTTP 200 and non-blank content. The content is cached for
		/// 30 days as a JSON-serialized string so ConvertResponse can reverse it, and a feed that
		/// Convert cannot read becomes an error result.
		/// </summary>
		private WebResult ParseResult(IPerson person, Tuple<bool, RestResponse> restResult) {
			var response = restResult?.Item2;
			if (restResult?.Item1 == true && response != null && response.StatusCode == System.Net.HttpStatusCode.OK && !string.IsNullOrWhiteSpace(response.Content)) {
				try {
					var feed = Convert(person.ID, response.Content);
					if (feed == null) {
						return ErrorWebResult();
					}
					return new WebResult {
						HasError = false,
						Response = JsonConvert.SerializeObject(response.Content),
						TimeToCache = TimeSpan.FromDays(30), Result =  feed
					};
				}
				catch (Exception) {
				    return ErrorWebResult();
                }
			}
			else {
				// Failures are cached for one minute; Result is an empty FamilySearchHint when a
				// response arrived and null when none did.
				return new WebResult {
					HasError = true,
					Response = response == null ? string.Empty : JsonConvert.SerializeObject(response.Content), //Added null check for FMP.Pipelines
					TimeToCache = TimeSpan.FromMinutes(1), //Try again in a minute - in case of offline response - we won't run - to limit number of requests
                    Result = response != null ? new FamilySearchHint() : null
				};
			}
		}

	    /// <summary>
	    /// Starts the 5-second hold-off when the reset person was the last urgent request.
	    /// ClearAndNotify clears each person returned by GetFamilySearchLinkedPersons,
	    /// ClearAndNotifyOnlySelf clears just this person through the base ClearAndNotify, and any
	    /// other value throws.
	    /// </summary>
	    internal override void ResetHint(IPerson person, ResetType resetType) {

            if (_lastRequestedPersonId == person.ID) {
                _doNotRequestTill = DateTime.UtcNow + _delayTimeAfterReset;
            }
			switch (resetType) {
				case ResetType.ClearAndNotify:
					foreach (IPerson linkedPerson in person.GetFamilySearchLinkedPersons()) {
						base.ResetHint(linkedPerson, ResetType.ClearAndNotify);
					}
                    break;
				case ResetType.ClearAndNotifyOnlySelf:
					base.ResetHint(person, ResetType.ClearAndNotify);
					break;
                case ResetType.NotifyOnly:
                    base.ResetHint(person, ResetType.NotifyOnly);
                    break;
				default:
					throw new ArgumentOutOfRangeException("resetType", resetType, null);
			}
		}

		/// <summary>
		/// Returns null for null content or for XML that fails to deserialize. Otherwise Count is
		/// feed.Results minus the entries already matched, so a feed with 5 results and 2 stored
		/// matches gives a Count of 3, while MatchesFeed keeps the raw XML.
		/// </summary>
		private FamilySearchHint Convert(PersonID personId, string content) {

			Feed feed = null;
			if (content == null) {
				return null;
			}
			try {
				feed = DeserializeFeed(content);
			}
			catch (Exception) {
			}
			if (feed == null) {
				return null;
			}

			var familySearchHint = new FamilySearchHint() {
				Count = feed.Results - GetMatchedHintCount(feed, personId),
				MatchesFeed = content
			};
		    return familySearchHint;
		}

	    /// <summary>
	    /// Get match count for all matches containing current person
	    /// </summary>
	    private int GetMatchedHintCount(Feed feed, PersonID personId) {
		    // Returns 0 when the data service is not a live DataManager, which leaves Count equal
		    // to feed.Results.
		    var ftmDataService = DataService as DataManager; 
		    if (ftmDataService == null || ftmDataService.IsDisposed) {
				return 0; //Configuration error
		    }
		    var fsPerson = ftmDataService.People.Get(personId) as IFamilySearchPerson;
		    var matchList = ftmDataService.NextDB.DbFamilySearchHintManager.GetAllMatchesForPerson((int) personId);
		    // Counts an entry if its Id is in the stored match list for the person or equals the
		    // person's own FamilySearch Id, when the person has one.
		    return feed.Entries.Count(entry => matchList.Contains(entry.Id) || (entry.Id == fsPerson?.Id));
	    }

        /// <summary>
        /// A new XmlSerializer is built on each call, and exceptions pass up to Convert, which
        /// turns them into null.
        /// </summary>
        private static Feed DeserializeFeed(string content) {
		    var xmlSerializer = new XmlSerializer(typeof (Feed));
		    using (TextReader reader = new StringReader(content)) {
			    return (Feed) xmlSerializer.Deserialize(reader);
		    }
	    }

        /// <summary>
        /// Unsubscribes the handlers added in the constructor, then disposes the companion provider
        /// and sets it to null before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                Settings.Default.PropertyChanged -= Default_PropertyChanged;
                FamilySearchSecurity.LoginChanged -= FamilySearchSecurityOnLoginChanged;

                WorkItem = null;
                _familySearchHistoryRecordHintProvider?.Dispose();
                _familySearchHistoryRecordHintProvider = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Profile, person-open, siblings-menu and match-evidence requests go through the
        /// historical-record path; all others use the base lookup.
        /// </summary>
        public override async Task<FTM.Services.Research.Hint> GetHintAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly = false, bool countOnly = false) {
	        switch (hintRequestSource) {
		        case HintRequestSource.OpenProfile:
		        case HintRequestSource.OpenPersonAsRoot:
		        case HintRequestSource.OpenPerson:
		        case HintRequestSource.SiblingsMenu:
		        case HintRequestSource.OpenMatchEvidencePopup:
			        return await GetHintWithHistoricalRecords(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
		        default:
			        return await base.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
	        }
        }

        //For FamilySearchProvider it's count with historical records
        private async Task<FTM.Services.Research.Hint> GetHintWithHistoricalRecords(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly, bool countOnly) {
	        // If historical records are not enabled for the person, only the base tree count is
	        // returned, with the record count set to 0. Otherwise only the companion's record
	        // count is returned, with the tree count set to 0.
	        if (!_familySearchHistoryRecordHintProvider.IsEnabledForPerson(person)) {
		        return new FamilySearchHintCount((await base.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly))?.TreeCount ?? 0, 0);
	        }
	        
			var hint = await _familySearchHistoryRecordHintProvider.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
	        return new FamilySearchHintCount(0, hint?.RecordCount ?? 0);
        }

		/// <summary>
		/// Null means historical records are not enabled for this person, which differs from 0,
		/// meaning enabled but with no hint or no records.
		/// </summary>
		public async Task<int?> GetHistoricalRecordCountAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource) {
			if (!_familySearchHistoryRecordHintProvider.IsEnabledForPerson(person)) {
				return null;
			}

			return (await _familySearchHistoryRecordHintProvider.GetHintAsync(person, hintPriority, hintRequestSource, false, false))?.RecordCount ?? 0;
		}

		#endregion

		#region Supporting Methods

		/// <summary>
		/// Has to be here, because we need this observer to run first
		/// then should work with base observers
		/// </summary>
		internal override IEnumerable<IHintProviderDocumentObserver> DocumentObservers {
			// Yields this provider's observer first, then the companion's observers, or none once
			// the companion has been disposed.
			get {
				if (_documentObserver != null) {
					yield return _documentObserver;
				}

			    foreach (var documentObserver in _familySearchHistoryRecordHintProvider?.DocumentObservers ?? Enumerable.Empty<IHintProviderDocumentObserver>()) {
			        yield return documentObserver;
			    }
			}
		}

		#endregion

		#endregion
	}
}
