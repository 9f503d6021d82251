using System.Drawing;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public class MergeCroppingImage : IMergeImage
    {
        public Rectangle HostCropRect { get; set; }
        public Rectangle ImportCropRect { get; set; }

        /// <summary>
        /// Gets/Sets Host Media Object to be Cropped
        /// </summary>
        public IMedia HostMedia { get; set; }

        /// <summary>
        /// Gets/Sets Import Media Object to be Cropped
        /// </summary>
        public IMedia ImportMedia { get; set; }

        /// <summary>
        ///Gets/Sets Flag that identifies if the medialink is associated with Host/Import/Common media
        /// </summary>
        public MergeFlag Flag { get; set; }
    }
}
