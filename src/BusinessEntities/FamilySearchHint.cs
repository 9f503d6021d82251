/*
 * A serializable hint that holds only a tree-match count and a matches feed string; it reports
 * that count as TreeCount, always zero records, and no match monikers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using FTM.Services.Research;

namespace FTM.Research.BusinessEntities
{
    [DataContract]
    public class FamilySearchHint : FTM.Services.Research.Hint
    {
        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public string MatchesFeed { get; set; }

        public FamilySearchHint()
        {}

        public FamilySearchHint(int count, string matchesFeed)
        {
            Count = count;
            MatchesFeed = matchesFeed;
        }

        public override int RecordCount
        {
            get { return 0; }
        }

        public override int TreeCount
        {
            get { return Count; }
        }

        /// <summary>
        /// Returns null rather than an empty list, as Hint in this namespace does when it has no
        /// matches.
        /// </summary>
        public override IList<string> GetMatchMonikerList()
        {
            return null;
        }
    }
}
