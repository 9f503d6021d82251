/*
 * Describes one search match. Its moniker, record-or-tree type, provider id, score, expiry and hid
 * are fixed at construction, while Status can be changed later.
 */
using System;
using FTM.Research;
using FTM.Services.Research;

namespace FTM.Research.BusinessEntities
{
    public class Match : FTM.Services.Research.Match
    {
        private MatchType _type;
        private string _moniker;
        private int _provider;
        private int _expiry;
        private int _score;
        private MatchStatus _status;
        private string _hid;

        public Match(string moniker, MatchType type, int provider, int score, int expiry, MatchStatus status, string hid)
        {
            _expiry = expiry;
            _moniker = moniker;
            _type = type;
            _provider = provider;
            _score = score;
            _status = status;
            _hid = hid;
        }

        public MatchStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string Hid
        {
            get { return _hid; }
        }

        public MatchType Type
        {
            get { return _type; }
        }

        public string Moniker
        {
            get { return _moniker; }
        }

        public int Provider
        {
            get { return _provider; }
        }
       
        /// <summary>
        /// Expiry is stored as whole seconds; for example 3600 becomes a one-hour TimeSpan.
        /// </summary>
        public TimeSpan Expiry
        {
            get { return TimeSpan.FromSeconds(_expiry); }
        }

        public int Score
        {
            get { return _score; }
        }

        /// <summary>
        /// Each status takes its value from RecordStatus, so casting between the two keeps -1, 0, 2
        /// and 8 in step.
        /// </summary>
        public enum MatchStatus
        {
            Unknown = RecordStatus.UNKNOWN,
            None = RecordStatus.NONE,
            Ignore = RecordStatus.IGNORE,
            Merged = RecordStatus.MERGED
        }

        public enum MatchType { Record, Tree }
    }
}
