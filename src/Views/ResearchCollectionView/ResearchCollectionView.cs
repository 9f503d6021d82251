/*
 * Collection view that gives the top-right deck workspace a relative size of 0.2.
 */
using FTM.Shared;
using FTM.UI.Common;

namespace FTM.Research.Views.ResearchCollectionView
{
    public class ResearchCollectionView : CollectionView
    {

        protected override double TopRightDeckWorkspaceRelativeSize => .2;

    }
}
