/*
 * Describes one image pairing in a merge: host and import media, a merge flag, and a crop
 * rectangle for each side.
 */
using System.Drawing;

namespace FTM.Research
{
    using TaldaTor.Shared.Interfaces;

    public interface IMergeImage
    {
        IMedia HostMedia { get; }
        IMedia ImportMedia { get; }

        MergeFlag Flag { get; }
        Rectangle HostCropRect { get; }
        Rectangle ImportCropRect { get; }
    }
}
