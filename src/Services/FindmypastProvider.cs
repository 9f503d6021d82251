/*
 * Supplies Findmypast record hints through a two-step web exchange. A person search returns a
 * request id, which is stored on the IFindmypastPerson and reused; the hints list for that id is
 * then fetched and reduced to record matches whose status is "New". The enabled state depends on a
 * settings flag, cache readiness and a data service, and changes to that flag raise
 * IsEnabledChanged. Profile-style requests are wrapped in a HintCount, and ResetHint can also drop
 * the stored id so the next fetch searches again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AugmentationFramework;
using FTM.Data;
using FTM.Research.BusinessEntities;
using FTM.Research.Services.DocumentObservers;
using FTM.Research.Services.Internal;
using FTM.Research.Services.ResourceManagers;
using FTM.Shared;
using FTM.Shared.Extensions; 
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;
using Sync.ATM3.FMP.Model;
using WebServiceProxies.SearchAsyncService.Findmypast;
using Hint = FTM.Research.BusinessEntities.Hint;
using Match = FTM.Research.BusinessEntities.Match;

namespace FTM.Research.Services {
	/// <summary>
	/// Hint provider handler based on Findmypast match person service
	/// </summary>
	public class FindmypastProvider : BaseHintProvider {
		#region Readonly Variables
		private readonly IHintProviderDocumentObserver _documentObserver;
		private readonly IAsyncServiceProxy _hintAsyncProxy = new AsyncServiceProxy();
		#endregion
		#region Variables

		#endregion

		#region Functions

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FindmypastProvider"/> class.
		/// </summary>
		/// <param name="workItem">The work item.</param>
		/// <param name="hintPublisher"> </param>
		public FindmypastProvider(Microsoft.Practices.CompositeUI.WorkItem workItem, IHintPublisher hintPublisher) : base (workItem, new FindmypastResourceManager(), hintPublisher, false) {
			HintProvider = HintProvider.Findmypast;
			WorkItem = workItem;

		    _documentObserver = new FindmypastDocumentObserver(this);

			Settings.Default.PropertyChanged += Default_PropertyChanged;

		}

		public override event EventHandler<HintProvider> IsEnabledChanged;

		void Default_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "ShowFindmypastPossibleMatches") {
				if (IsEnabledChanged != null) {
					IsEnabledChanged(this, HintProvider);
				}
			}
		}

		#endregion

		#region Operations

		/// <summary>
		/// The cached entry is the JSON-serialized content string, so it is unwrapped to the JSON
		/// text before Convert parses it.
		/// </summary>
		protected override FTM.Services.Research.Hint ConvertResponse(string response, PersonID personId, bool ignoredOnly = false) {
			return Convert(JsonConvert.DeserializeObject<string>(response));
		}
		public override bool IsEnabled() {
			return Settings.Default.ShowFindmypastPossibleMatches && Cache.IsCacheReady && DataService != null;
		}
	    public override Task<FTM.Services.Research.Hint> GetHintAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly = false, bool countOnly = false) {
	        switch (hintRequestSource) {
		        case HintRequestSource.OpenProfile:
		        case HintRequestSource.OpenPersonAsRoot:
		        case HintRequestSource.OpenPerson:
		        case HintRequestSource.SiblingsMenu:
		        case HintRequestSource.OpenMatchEvidencePopup:
			        return GetHintCount(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
		        default:
			        return base.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
	        }
        }

		/// <summary>
		/// Builds a HintCount with the record count first and the tree count second, each 0 when
		/// the base returns no hint.
		/// </summary>
		private async Task<FTM.Services.Research.Hint> GetHintCount(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly, bool countOnly) {
			var hint = await base.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
			return new HintCount(hint?.RecordCount ?? 0, hint?.TreeCount ?? 0);
		}

		/// <summary>
		/// Makes actual online request for hint
		/// </summary>
	    protected override async Task<WebResult> GetHintFromWeb(bool isUrgent, IPerson person, CancellationToken requestCancellationToken) {
			// A person that does not implement IFindmypastPerson gets an error result without any
			// web call.
			if (!(person is IFindmypastPerson findmypastPerson)) {
				return ErrorWebResult();
			}
			
			try {
				requestCancellationToken.ThrowIfCancellationRequested();
				// A stored Id skips the search step. A newly found id is saved on the person
				// before the hints are fetched, so later calls reuse it.
				var requestId = findmypastPerson.Id ?? await GetRequestId(requestCancellationToken, person);
				if (requestId == null) {
					return ErrorWebResult();
				}

				findmypastPerson.Id = requestId;
				var response = await _hintAsyncProxy.GetHintsResponseAsync(Timeout, requestId, requestCancellationToken);
				return ParseResult(response);
			}
			catch (OperationCanceledException) { //If we cancel the request in second part it's OperationException, which is the expected way to cancel
				return ErrorWebResult();
			}
			catch (AggregateException) {
                findmypastPerson.Id = null;
				return ErrorWebResult();
			}
		}

		/// <summary>
		/// Returns null when the search call fails, the status is not 200, or the content is blank;
		/// a null query is sent as null JSON.
		/// </summary>
		private async Task<string> GetRequestId(CancellationToken requestCancellationToken, IPerson person) {
			var query = FindMyPastSearchAdaptor.BuildQueryTermsSearch(person);
			var response = await _hintAsyncProxy.GetMatchPersonResponseAsync(Timeout, new Tuple<string, string>(null, query?.ToJson()), requestCancellationToken);

			requestCancellationToken.ThrowIfCancellationRequested();

			return (response.Item1 && (response.Item2 != null && response.Item2.StatusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(response.Item2.Content)))
				? FindMyPastSearchAdaptor.ParseHintsListRequestId(response.Item2.Content)
				: null;
		}

		/// <summary>
		/// Success is cached for 30 days, and a Convert exception becomes an error result. A
		/// failure is cached for one minute, with an empty Hint when Item1 is true and null
		/// otherwise.
		/// </summary>
		private WebResult ParseResult(Tuple<bool, global::Sync.ATM3.RestResponse> restResult) {
			var response = restResult.Item2;
			if (restResult.Item1 && response != null && response.StatusCode == System.Net.HttpStatusCode.OK && !string.IsNullOrWhiteSpace(response.Content)) {
				try {
					var hint = Convert(response.Content);
					return new WebResult {
						HasError = false,
						Response = JsonConvert.SerializeObject(response.Content),
						TimeToCache = TimeSpan.FromDays(30),
						Result = hint
					};
				}
				catch (Exception) {
					return ErrorWebResult();
				}
			}
			else {
				return new WebResult {
					HasError = true,
					Response = response == null ? string.Empty : JsonConvert.SerializeObject(response.Content), //Added null check for FMP.Pipelines
					TimeToCache = TimeSpan.FromMinutes(1), //Try again in a minute - in case of offline response - we won't run - to limit number of requests
					Result = restResult.Item1 ? new Hint(null) : null
				};
			}
		}

		/// <summary>
		/// Keeps hints whose Status equals "New" ignoring case, each becoming a record Match keyed
		/// by UppId; statuses New, Rejected and new give two matches.
		/// </summary>
		private Hint Convert(string content) { 
			var newHint = JsonConvert.DeserializeObject<FMPListHintResponse>(content);
			return new Hint(
				newHint.Hints
					.Where(x => String.Equals( x.Status, "New", StringComparison.OrdinalIgnoreCase))
					.Select(x => new Match(x.UppId, Match.MatchType.Record, ProviderId, 0, 0, MatchStatus.None, null)).ToArray());
		}

		/// <summary>
		/// Fully parses the cached entry and reports hints only when record and tree counts sum
		/// above zero.
		/// </summary>
		protected override bool HasHintsInSerialized(string hintEntry) {
			var hint = Convert(JsonConvert.DeserializeObject<string>(hintEntry));
			return (hint != null && (hint.RecordCount + hint.TreeCount > 0));
		}

		protected override void RaiseIsEnabledChanged() {
			if (IsEnabledChanged != null) {
				IsEnabledChanged(this, HintProvider);
			}
		}

		protected override string GetProviderName() {
			return "Findmypast";
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				// Pending hints are flushed before the settings handler is removed.
				FlushHints();
				Settings.Default.PropertyChanged -= Default_PropertyChanged;
				WorkItem = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Always clears the cached hint and notifies. When resetLocalOnly is false it also drops
		/// the stored Findmypast Id, so the next web request repeats the search.
		/// </summary>
		public void ResetHint(IPerson person, bool resetLocalOnly) {
			base.ResetHint(person, ResetType.ClearAndNotify);
			if (!resetLocalOnly) {
				var fmPerson = person as IFindmypastPerson;
				if (fmPerson != null) {
					fmPerson.Id = null;
				}
			}
		}

		/// <summary>
		/// After the base flush, also flushes the external-person manager when the data service
		/// exposes one.
		/// </summary>
		public override void FlushHints() {
			base.FlushHints();
			(DataService as IManagersProvider)?.NextDB?.DbPersonExternalManager.Flush(5);
		}

		#endregion
		#region Supporting Methods

		/// <summary>
		/// Only this provider's own observer is yielded.
		/// </summary>
		internal override IEnumerable<IHintProviderDocumentObserver> DocumentObservers {
			get {
				if (_documentObserver != null) {
					yield return _documentObserver;
				}
			}
		}

		#endregion

		#endregion
	}
}
