/*
 * Pairs a merge-side and an FTM-side MatchPersonData with a score, and keeps two lookup delegates
 * so that full IPerson objects are fetched only when ToMatchScore runs, whether it is called
 * directly or through the implicit conversion.
 */
using FTM.Data;
using TaldaTor.Shared.Interfaces;
using System;

namespace FTM.Research
{
    public class MatchScoreLight : IScore
    {
        public int Score { get; set; }

        public MatchPersonData FTMPersonData;
        public MatchPersonData MergePersonData;

        readonly Func<PersonID, IPerson> _getMergePerson;
        readonly Func<PersonID, IPerson> _getFtmPerson;

		public MatchScoreLight(MatchPersonData mergePerson, MatchPersonData ftmPerson,
            int score, Func<PersonID, IPerson> getMergePerson, Func<PersonID, IPerson> getFtmPerson)
        {
            FTMPersonData = ftmPerson;
            MergePersonData = mergePerson;
            Score = score;

            _getMergePerson = getMergePerson;
            _getFtmPerson = getFtmPerson;
        }

        public MatchScore ToMatchScore()
        {
            // The FTM lookup runs before the merge lookup. A null delegate gives a null person
            // instead of throwing.
            var ftmPerson = _getFtmPerson?.Invoke(FTMPersonData.PersonID);

            return new MatchScore(_getMergePerson?.Invoke(MergePersonData.PersonID), ftmPerson, Score);
        }

        /// <summary>
        /// Each conversion calls both lookups again, because the results are not cached.
        /// </summary>
        public static implicit operator MatchScore(MatchScoreLight matchScoreLight) => matchScoreLight.ToMatchScore();
    }
}
