/*
 * Carries the chosen people together with their match scores as one argument.
 */
using System.Collections.Generic;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    class GetMatchedListArgs
    {
		public List<IPerson> SelectedPeople;
		public List<MatchScore> MatchScores;
    }
}
