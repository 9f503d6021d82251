/*
 * Match data that is fixed at construction, except Status, which can be updated later. Expiry is
 * stored as whole seconds and exposed as a TimeSpan.
 */
using System;

namespace FTM.Research.BusinessEntities
{
    /// <summary>
    /// An entity side representation of a match. This records the reason (score), the match provider,
    /// the type of match (tree or record) and expiry
    /// </summary>
    public class Match : FTM.Shared.Services.Match
    {
        private readonly int _expiry;

        public Match(string moniker, MatchType type, int provider, int score, int expiry, FTM.Shared.Services.MatchStatus status, string hid)
        {
            _expiry = expiry;
            Moniker = moniker;
            Type = type;
            Provider = provider;
            Score = score;
            Status = status;
            Hid = hid;
        }

        public FTM.Shared.Services.MatchStatus Status { get; set; }
        public string Hid { get; }
        public MatchType Type { get; }
        public string Moniker { get; }
        public int Provider { get; }
        public TimeSpan Expiry
        {
            // For example, an expiry of 3600 yields a one-hour span.
            get { return TimeSpan.FromSeconds(_expiry); }
        }
        public int Score { get; }

        /// <summary>
        /// The values are explicit, so stored or compared numbers keep their meaning if members are
        /// reordered.
        /// </summary>
        public enum MatchType
        {
            Record = 0,
            Tree = 1,
        }
    }
}
