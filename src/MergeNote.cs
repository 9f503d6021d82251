/*
 * Pairs a host note with an imported note, its MergeFlag and whether it is shown to the user.
 */
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public struct MergeNote
    {
        public INote HostNote;
        public INote ImportNote;
        public MergeFlag Flag;
        public bool ShowToUser;
    }
}
