/*
 * Event topic names for research, added to the inherited common ones. Each value repeats its
 * constant's name, so a publisher and a subscriber match when both use the constant or the
 * identical string. The topics cover provider changes, favorites, text selection in web pages,
 * record fetching, document and image events, merge items, page archiving, query-term requests,
 * and hint merging and status.
 */
namespace FTM.Research.Constants
{
    public class EventTopicNames : FTM.UI.Common.Constants.EventTopicNames
    {
        /// <summary>
        /// The provider topics are distinct strings, so a subscriber to SearchProviderChanged does
        /// not receive SearchProviderForceChanged or SearchProviderSync.
        /// </summary>
        public const string SearchProvidersUpdated = "SearchProvidersUpdated";
        public const string SearchProviderChanged = "SearchProviderChanged";
        public const string SearchProviderForceChanged = "SearchProviderForceChanged";
        public const string SearchProviderSync = "SearchProviderSync";
        public const string CurrentPageSearchProviderChanged = "CurrentPageSearchProviderChanged";
        public const string FavoriteSelected = "FavoriteSelected";
        public const string UpdateFavoriteList = "UpdateFavoriteList";
        public const string WebPageTextSelected = "WebPageTextSelected";
        public const string WebPageTextDeselected = "WebPageTextDeselected";
        /// <summary>
        /// FetchingRecord, RecordFetched and FetchFailed are separate topics, so a handler that
        /// needs both outcomes subscribes to the last two.
        /// </summary>
        public const string FetchingRecord = "FetchingRecord";
        public const string RecordFetched = "RecordFetched";
        public const string FetchFailed = "FetchFailed";
        public const string DocumentCompleted = "DocumentCompleted";
        public const string WV2DocumentCompleted = "WV2DocumentCompleted";
        public const string ImageClick = "ImageClick";
        public const string CefImageClick = "CefImageClick";
        public const string MergeItemAdded = "MergeItemAdded";
        public const string MergeItemRemoved = "MergeItemRemoved";
        public const string SearchViewCanNavigate = "SearchViewCanNavigate";
        public const string PageArchiveCompleted = "PageArchiveCompleted";
        public const string RecordStatusFetched = "RecordStatusFetched";
        public const string MediaCountChanging = "MediaCountChanging";
        public const string QueryTermsResponseGotten = "QueryTermsResponseGotten";
        public const string QueryTermsRequestFailed = "QueryTermsRequestFailed";
        public const string GetCategoryInfoRequestFailed = "GetCategoryInfoRequestFailed";
        public const string HintMerged = "HintMerged";
        public const string ResearchViewRefreshView = "ResearchViewRefreshView";
        public const string HintStatusChanged = "HintStatusChanged";
    }
}
