/*
 * Declares the string command identifiers for the research module. The class extends the shared
 * command-name class, so the shared names and these research names are reached through one type.
 * Each value is the same text as its field name.
 */
using System;

namespace FTM.Research.Constants
{
	/// <summary>
	/// Callers that use FTM.Research.Constants.CommandNames also get every inherited shared name
	/// without a second import.
	/// </summary>
	public class CommandNames : UI.Common.Constants.CommandNames
	{
// ReSharper disable InconsistentNaming
		public const String Research_All = "Research_All";
// ReSharper restore InconsistentNaming
		public const String GetSearchProviders = "GetSearchProviders";
		public const String GetSearchTemplate = "GetSearchTemplate";
		public const String ViewHint = "ViewHint";
	    public const String ViewFamilySearchHint = "ViewFamilySearchHint";
		public const String ViewPageArchive = "ViewPageArchive";
		public const String ToggleScreenScrape = "ToggleScreenScrape";
	    public const String WebMerge = "WebMerge";
	    public const String ViewIgnoredRecords = "ViewIgnoredRecords";
	    public const String ToggleIgnoreRecord = "ToggleIgnoreRecord";

        #region Debug Commands
	    public const String DEBUG_RandomizeDateModifier = "DEBUG_RandomizeDateModifier";
        #endregion Debug Commands
    }
}
