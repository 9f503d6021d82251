/*
 * Names of shared state entries for research: the current search provider, the current hint of
 * each kind, and whether screen scraping is enabled. Each value equals its name.
 */
namespace FTM.Research.Constants
{
    public class StateMemberNames : FTM.UI.Common.Constants.StateMemberNames 
    {
        public const string SearchProvider = "SearchProvider";
        public const string CurrentHint = "CurrentHint";
        public const string CurrentFamilySearchHint = "CurrentFamilySearchHint";
        public const string CurrentFindmypastHint = "CurrentFindmypastHint";
        public const string ScreenScrapeEnabled = "ScreenScrapeEnabled";
    }
}
