/*
 * Research command names, added to those inherited from the common command-name class. Each value
 * equals its constant's name, so a command registered or looked up by either string matches.
 */
namespace FTM.Research.Constants
{
    public class CommandNames : FTM.UI.Common.Constants.CommandNames
    {
        /// <summary>
        /// A constant here with the same name as an inherited one hides that one rather than adding
        /// a second entry.
        /// </summary>
        public const string Research_All = "Research_All";
        public const string GetSearchProviders = "GetSearchProviders";
        public const string RemoveSearchProviders = "RemoveSearchProviders";
        public const string GetSearchTemplate = "GetSearchTemplate";
        public const string ViewPrepareData = "ViewPrepareData";
        public const string ViewHint = "ViewHint";
        public const string ViewFamilySearchHint = "ViewFamilySearchHint";
        public const string ViewFindmypastHint = "ViewFindmypastHint";
        public const string ViewFamilySearchHistoricalRecords = "ViewFamilySearchHistoricalRecords";
        public const string ViewPageArchive = "ViewPageArchive";
        public const string ToggleScreenScrape = "ToggleScreenScrape";
        public const string WebMerge = "WebMerge";
        public const string WebMatch = "WebMatch";
        public const string ViewIgnoredRecords = "ViewIgnoredRecords";
        public const string ToggleIgnoreRecord = "ToggleIgnoreRecord";
        public const string DEBUG_RandomizeDateModifier = "DEBUG_RandomizeDateModifier";
    }
}
