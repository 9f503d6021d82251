/*
 * FamilySearchHint is a data-contract hint whose tree count is Count and whose record count is
 * HistoricalRecords, or 0 while that is null. Only Count and MatchesFeed are data members, so
 * HistoricalRecords and Resolved are not carried through data-contract serialization.
 * FamilySearchHintCount holds the same two counts: it passes zeros to its base and overrides both
 * counts.
 */
using FTM.Shared.Services;
using System.Runtime.Serialization;

namespace FTM.Research.BusinessEntities
{
    [DataContract]
    public class FamilySearchHint : FTM.Services.Research.Hint
    {
        [DataMember]
        public int Count { get; set; }
        [DataMember]
        public string MatchesFeed { get; set; }
        
        public int? HistoricalRecords { get; set; }

        public FamilySearchHint()
            : this(false)
        {
        }

        public FamilySearchHint(bool resolved)
        {
            Resolved = resolved;
        }

        /// <summary>
        /// This constructor leaves Resolved false and HistoricalRecords null.
        /// </summary>
        public FamilySearchHint(int count, string matchesFeed)
        {
            Count = count;
            MatchesFeed = matchesFeed;
        }

        public override int RecordCount
        {
            get { return HistoricalRecords ?? 0; }
        }

        public override int TreeCount
        {
            get { return Count; }
        }

        public bool Resolved { get; private set; }
    }

    public class FamilySearchHintCount : HintCount
    {
        /// <summary>
        /// The base receives zeros; the overrides below supply the counts instead.
        /// </summary>
        public FamilySearchHintCount(int count, int? historicalRecordCount) : base(0, 0)
        {
            Count = count;
            HistoricalRecordCount = historicalRecordCount;
        }

        public int Count { get; }
        public int? HistoricalRecordCount { get; }

        public override int RecordCount
        {
            get { return HistoricalRecordCount ?? 0; }
        }

        public override int TreeCount
        {
            get { return Count; }
        }
    }
}
