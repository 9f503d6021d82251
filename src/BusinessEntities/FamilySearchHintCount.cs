using FTM.Shared.Services;

namespace FTM.Research.BusinessEntities
{
	/// <summary>
	/// The FamilySearch hint count.
	/// </summary>
	public class FamilySearchHintCount : HintCount
	{
		/// <summary>
		/// Init a new instance of <see cref="FamilySearchHintCount"/>.
		/// </summary>
		/// <param name="count">The count.</param>
		/// <param name="historicalRecordCount">The historical records count.</param>
		public FamilySearchHintCount(int count, int? historicalRecordCount) : base(0, 0)
		{
			Count = count;
			HistoricalRecordCount = historicalRecordCount;
		}

		/// <summary>
		/// The person tree count.
		/// </summary>
		public int Count { get; }

		/// <summary>
		/// The person records count.
		/// </summary>
		public int? HistoricalRecordCount { get; }

		/// <summary>
		/// The person record hints count.
		/// </summary>
		public override int RecordCount => HistoricalRecordCount ?? 0;

		/// <summary>
		/// The person tree count.
		/// </summary>
		public override int TreeCount => Count;
	}
}
