/*
 * Scores how likely two person records describe the same individual. CreateQuickScore loads the
 * first ID from the primary data service and the second from the merge service, or from the
 * primary one when no merge service was given. It then passes both people to scoreForPerson.
 * scoreForPerson rates names, birth and death dates, birth and death places, the first listed
 * parents and the spouse, each on a 0 to 1000 scale, and combines them with fixed weights. A
 * missing person or a total of zero yields kComparisonScoreMin.
 */
using System;
using System.Collections.Generic;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    /// <summary>
    /// Pairs the two compared people with their combined score; higher means a more likely match.
    /// </summary>
    public struct MatchScore: IScore
    {
        public IPerson FTMPerson;
        public IPerson MergePerson;

        public int Score { get; set; }

        public MatchScore(IPerson mergePerson, IPerson ftmPerson, int score)
        {
            MergePerson = mergePerson;
            FTMPerson = ftmPerson;
            Score = score;
        }
    }

    /// <summary>
    /// Scores (high is better) each potential match based on all key 
    /// facts associated with each person.
    /// 
    /// </summary>
    public class QuickSearchDuplicatesComparisonScore
    {
        private TaldaTor.Shared.Interfaces.IDataService _dataManager;
        private TaldaTor.Shared.Interfaces.IDataService _mergeManager;
        /// <summary>
        /// Returned instead of a computed score when either person is missing or the weighted total
        /// is not positive.
        /// </summary>
        const int kComparisonScoreMin = 50;

        public QuickSearchDuplicatesComparisonScore(TaldaTor.Shared.Interfaces.IDataService dataManager, TaldaTor.Shared.Interfaces.IDataService mergeManager = null)
        {
            _dataManager = dataManager;
            _mergeManager = mergeManager;
        }
        /// <summary>
        /// returns the score based on the potential match
        /// </summary>
        /// <param name="Person1ID"></param>
        /// <param name="Person2ID"></param>
        /// <returns></returns>
        internal MatchScore CreateQuickScore(long Person1ID, long Person2ID)
        {
            MatchScore matchScore = new MatchScore();
            // IDs are narrowed to int, so they must fit in int range to reach the intended record.
            matchScore.FTMPerson = _dataManager.People.Get((int)Person1ID);
            // Without a merge service both people come from the same data set, as when searching
            // one tree for duplicates.
            if (_mergeManager == null)
            {
                matchScore.MergePerson = _dataManager.People.Get((int)Person2ID);
            }
            else
            {
                matchScore.MergePerson = _mergeManager.People.Get((int)Person2ID);
            }
            matchScore.Score = scoreForPerson(matchScore.FTMPerson, matchScore.MergePerson);
            return matchScore;
        }


        private int scoreForPerson(IPerson person1, IPerson person2)
        {
            if (person1 == null || person2 == null)
            {
                return kComparisonScoreMin;
            }
            // Each component below is 0, 250, 500 or 1000, so the weighted total stays between 0
            // and 1000.
            int nameScore, birthScore, deathScore, birthPlaceScore, deathPlaceScore, spouseScore;
            nameScore = scoreForNames(person1, person2);
            birthScore = scoreForDate(person1.Birth, person2.Birth);
            deathScore = scoreForDate(person1.Death, person2.Death);
            birthPlaceScore = scoreForPlaceNames(person1.Birth, person2.Birth);
            deathPlaceScore = scoreForPlaceNames(person1.Death, person2.Death);


            // Only the first parent relationship counts; its Primary is taken as father and its
            // Secondary as mother.
            IList<IRelationship> parents1 = person1.GetParents();
            IPerson father1 = null;
            IPerson mother1 = null;
            if (parents1 != null && parents1.Count > 0)
            {
                father1 = parents1[0].Primary;
                mother1 = parents1[0].Secondary;
            }
            IList<IRelationship> parents2 = person2.GetParents();
            IPerson father2 = null;
            IPerson mother2 = null;
            if (parents2 != null && parents2.Count > 0)
            {
                father2 = parents2[0].Primary;
                mother2 = parents2[0].Secondary;
            }
            int fatherScore = scoreForNames(father1, father2);
            int motherScore = scoreForNames(mother1, mother2);
            IPerson spouse1 = person1.Spouse;
            IPerson spouse2 = person2.Spouse;
            spouseScore = scoreForNames(spouse1, spouse2);
            // The weights add up to 1.0 and the 0.5 rounds to the nearest integer. Example: name
            // 1000, birth 1000, death 500, birth place 1000, death place 0, father 500, mother 0,
            // spouse 0 gives 300 + 125 + 62.5 + 75 + 50 = 612.5, plus 0.5, truncated to 613.
            int totalScore = (int)((nameScore * 0.3) + (birthScore * 0.125) + (deathScore * 0.125) +
                                   (birthPlaceScore * 0.075) + (deathPlaceScore * 0.075) +
                                   (fatherScore * 0.1) + (motherScore * 0.1) + (spouseScore * 0.1) + 0.5);

            // The total is zero only when every component scored zero, and that case is reported
            // as the minimum of 50.
            if (0 >= totalScore)
            {
                return kComparisonScoreMin;
            }

            return totalScore;
        }


      

        /// <summary>
        /// gives a "score" based on how well the places match
        /// </summary>
        /// <param name="fact1"></param>
        /// <param name="fact2"></param>
        /// <returns></returns>
        private int scoreForPlaceNames(IFact fact1, IFact fact2)
        {
            int score = 0;
            IPlace place1 = fact1 == null ? null : fact1.Place;
            IPlace place2 = fact2 == null ? null : fact2.Place;

            IPlaceName place1Name = place1 == null ? null : place1.Name;
            IPlaceName place2Name = place2 == null ? null : place2.Name;
            // Two facts with no place name at all count as a full match, so records missing both
            // places still score 1000 here.
            if ((place1Name == null && place2Name == null) || (place1Name != null && place1Name.Equals(place2Name)))
            {
                score += 1000;
            }
            return score;
        }


        /// <summary>
        /// gives a "score" based on how well the dates match
        /// </summary>
        /// <param name="fact1"></param>
        /// <param name="fact2"></param>
        /// <returns></returns>
        private int scoreForDate(IFact fact1, IFact fact2)
        {
            int score = 0;
            IDate date1 = fact1 == null ? null : fact1.Date;
            IDate date2 = fact2 == null ? null : fact2.Date;
            // A missing fact or date turns every part into 0, and a present date with a null Year
            // gets a year of 0.
            int? year1 = date1 == null ? 0 : (date1.Year ?? 0);
            int? year2 = date2 == null ? 0 : (date2.Year ?? 0);
            int? month1 = date1 == null ? 0 : date1.Month;
            int? month2 = date2 == null ? 0 : date2.Month;
            int? day1 = date1 == null ? 0 : date1.Day;
            int? day2 = date2 == null ? 0 : date2.Day;
            
            // The result depends on the first date: 1000 when it has a year and year, month and
            // day all equal the second date's; 500 when it has a year but differs, including when
            // the second date is missing; 0 when it has no year, whatever the second holds.
            // Example: 2 Mar 1850 against 5 Mar 1850 gives 500.
            if (year1 != 0 && year1 == year2 && month1 == month2 && day1 == day2)
            {
                score = 1000;
            }
            else if (year1 != 0)
            {
                score = 500;
            }
            return score;
        }

        /// <summary>
        /// gives a "score" based on how well the names match
        /// </summary>
        /// <param name="person1"></param>
        /// <param name="person2"></param>
        /// <returns></returns>
        private int scoreForNames(IPerson person1, IPerson person2)
        {
            int score = 0;
            IPersonName p1Name = person1 == null ? null : person1.Name;
            IPersonName p2Name = person2 == null ? null : person2.Name;
            int len1 = p1Name == null || string.IsNullOrEmpty(p1Name.FamilyName) ? 0 : p1Name.FamilyName.Length;
            // A first family name shorter than two characters adds nothing. Otherwise the same
            // name, ignoring case, adds 500 and a different one adds 250; for example, "Smith"
            // against "Jones" gives 250.
            if (1 < len1)
            {
                if (string.Equals(p1Name.FamilyName, p2Name?.FamilyName, StringComparison.CurrentCultureIgnoreCase))
                {
                    score += 500;
                }
                else
                {
                    score += 250;
                }
            }
            int gNameLen1 = p1Name == null || string.IsNullOrEmpty(p1Name.GivenName) ? 0 : p1Name.GivenName.Length;
            // Given names follow the same rule, so the most a pair of names can score is 1000. A
            // null person or name scores 0.
            if (1 < gNameLen1)
            {
                if (string.Equals(p1Name.GivenName, p2Name?.GivenName, StringComparison.CurrentCultureIgnoreCase))
                {
                    score += 500;
                }
                else
                {
                    score += 250;
                }
            }
            return score;
        }

    }


}
