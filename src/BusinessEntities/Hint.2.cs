/*
 * Groups the search matches of one hint and splits them by type: Records and Trees filter the
 * private list, and the count properties read those filtered arrays. Every array property builds a
 * fresh copy on each call, so callers cannot change the stored list, and reading RecordCount or
 * TreeCount filters the whole list each time.
 */
using System;
using System.Collections.Generic;
using FTM.Research;
using FTM.Services.Research;

namespace FTM.Research.BusinessEntities
{
    public class Hint : FTM.Services.Research.Hint
    {
        private List<Match> _matches;
        private SearchCriteria _criteria;

        public Hint()
        {
            _matches = new List<Match>();
        }

        /// <summary>
        /// The list copies the given array; passing null throws ArgumentNullException from the List
        /// constructor.
        /// </summary>
        public Hint(Match[] matches)
        {
            _matches = new List<Match>(matches);
        }

        public SearchCriteria Criteria
        {
            get { return _criteria; }
            set { _criteria = value; }
        }

        public override int RecordCount
        {
            get
            {
                return Records.Length;
            }
        }

        public override int TreeCount
        {
            get
            {
                return Trees.Length;
            }
        }

        public override IList<string> GetMatchMonikerList()
        {
            // An empty hint yields null, not an empty list, so callers must check for null.
            if (Matches == null || Matches.Length == 0)
            {
                return null;
            }

            List<string> monikerList = new List<string>(Matches.Length);
            foreach (Match m in Matches)
            {
                monikerList.Add(m.Moniker);
            }
            return monikerList;
        }

        public Match[] Records
        {
            get { return _matches.FindAll(m => m.Type == Match.MatchType.Record).ToArray(); }
        }

        public Match[] Trees
        {
            get { return _matches.FindAll(m => m.Type == Match.MatchType.Tree).ToArray(); }
        }

        public Match[] Matches
        {
            get { return _matches.ToArray(); }
        }
    }
}
