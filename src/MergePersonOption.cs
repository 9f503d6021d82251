/*
 * Person merge choices and integer record-status codes.
 */
namespace FTM.Research
{
	public enum MergePersonOption
	{
		/// <summary>
		/// Ignore is -1, so New is 0, Merge 1 and None 2.
		/// </summary>
		Ignore = -1,
		New,
		Merge,
		None
	}

	public static class RecordStatus
	{
		public const int UNKNOWN = -1;
		public const int NONE = 0;
		public const int IGNORE = 2;
		public const int MERGED = 8;
	}
}
