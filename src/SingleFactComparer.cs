/*
 * Orders single facts only by fact type, using the merge-view fact type order. A null fact sorts
 * as the default fact type ID.
 */
using System.Collections.Generic;
using FTM.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared;
namespace FTM.Research
{
    public class SingleFactComparer : IComparer<SingleFact>
    {
        private readonly IComparer<FactTypeID> _factTypeComparer = new MergeViewFactTypeComparer();

        public int Compare(SingleFact x, SingleFact y)
        {
            return _factTypeComparer.Compare(x?.FactTypeID ?? default(FactTypeID), y?.FactTypeID ?? default(FactTypeID));
        }

    }
}
