/*
 * Pairs a host media item with an imported one and the MergeFlag chosen for them.
 */
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public struct MergeImage
    {
        public IMedia HostMedia;
        public IMedia ImportMedia;
        public MergeFlag Flag;
    }
}
