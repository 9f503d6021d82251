/*
 * Declares the names under which research state values are stored, extending the shared
 * state-member names.
 */
using System;

namespace FTM.Research.Constants
{
	public class StateMemberNames : UI.Common.Constants.StateMemberNames
	{
		public const String SearchProvider = "SearchProvider";
		public const String CurrentHint = "CurrentHint";
	    public const String CurrentFamilySearchHint = "CurrentFamilySearchHint";

	    public const String ScreenScrapeEnabled = "ScreenScrapeEnabled";
	}
}
