/*
 * Declares the event topic strings that the research module publishes or subscribes to, extending
 * the shared topic-name class. Each value is the same text as its field name. Topics match only on
 * the exact string, so a subscriber hears only the names it registers for.
 */
using System;

namespace FTM.Research.Constants
{
	public class EventTopicNames : UI.Common.Constants.EventTopicNames
	{
		public const String SearchProvidersUpdated = "SearchProvidersUpdated";
		public const String SearchProviderChanged = "SearchProviderChanged";
        public const String SearchProviderForceChanged = "SearchProviderForceChanged";
        public const String SearchProviderSync = "SearchProviderSync";
		public const String FavoriteSelected = "FavoriteSelected";
		public const String UpdateFavoriteList = "UpdateFavoriteList";
		public const String WebPageTextSelected = "WebPageTextSelected";
		public const String WebPageTextDeselected = "WebPageTextDeselected";
		/// <summary>
		/// Fetch progress, success and failure are three separate topics, so a listener that needs
		/// all three outcomes must subscribe to each one.
		/// </summary>
		public const String FetchingRecord = "FetchingRecord";
		public const String RecordFetched = "RecordFetched";
		public const String FetchFailed = "FetchFailed";
		public const String DocumentCompleted = "DocumentCompleted";
		/// <summary>
		/// CEFDocumentCompleted and DocumentCompleted are different strings, so a handler on one
		/// topic never receives events raised on the other. CefImageClick and ImageClick follow the
		/// same rule.
		/// </summary>
		public const String CEFDocumentCompleted = "CEFDocumentCompleted";
		public const String ImageClick = "ImageClick";
		public const String CefImageClick = "CefImageClick";
		public const String MergeItemAdded = "MergeItemAdded";
		public const String MergeItemRemoved = "MergeItemRemoved";
		public const String SearchViewCanNavigate = "SearchViewCanNavigate";
		public const String PageArchiveCompleted = "PageArchiveCompleted";
		public const String RecordStatusFetched = "RecordStatusFetched";
		public const String MediaCountChanging = "MediaCountChanging";
		public const String ResetHint = "ResetHint";
	    /// <summary>
	    /// The query-term response and its failure are separate topics, so a handler that listens
	    /// only for the response never learns that the request failed.
	    /// </summary>
	    public const String QueryTermsResponseGotten = "QueryTermsResponseGotten";
	    public const String QueryTermsRequestFailed = "QueryTermsRequestFailed";
	    public const String GetCategoryInfoRequestFailed = "GetCategoryInfoRequestFailed";
	    public const String HintMerged = "HintMerged";
	}
}
