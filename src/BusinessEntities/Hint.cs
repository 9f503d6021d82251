/*
 * A hint whose record and tree counts are counted from its list of matches, by match type, on
 * every read. The constructor copies the input and treats null as empty. Matches returns a fresh
 * array, so the list cannot change after construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace FTM.Research.BusinessEntities
{
    /// <summary>
    /// Generic (non reasoned) hint
    /// </summary>
    public class Hint : FTM.Services.Research.Hint
    {
        private readonly List<Match> _matches;

        public Hint(IEnumerable<Match> matches = null)
        {
            _matches = new List<Match>(matches ?? Enumerable.Empty<Match>());
        }

        public SearchCriteria Criteria { get; set; }

        public override int RecordCount
        {
            get { return _matches.Count(m => m.Type == Match.MatchType.Record); }
        }

        public override int TreeCount
        {
            get { return _matches.Count(m => m.Type == Match.MatchType.Tree); }
        }

        public Match[] Matches
        {
            get { return _matches.ToArray(); }
        }
    }
}
