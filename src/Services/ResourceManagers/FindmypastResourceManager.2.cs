/*
 * Supplies this provider's hint icons, choosing only between online and offline variants and, for
 * GDI images, between a large and a small size; the hint count is never read.
 */
using FTM.Shared;
using FTM.Shared.Services;
using System.Drawing;
using System.Windows.Media.Imaging;
using Properties = FTM.UI.Common.Properties;

namespace FTM.Research.Services.ResourceManagers
{
    public class FindmypastResourceManager : IHintResourceManager
    {
        private readonly Image _image;
        private readonly Image _imageOffline;
        private readonly Image _imageSmall;
        private readonly Image _imageSmallOffline;

        private readonly BitmapSource _findmypast;
        private readonly BitmapSource _findmypastOffline;

        /// <summary>
        /// Large images come from the shared resources class and small ones from the UI common
        /// resources, under the same resource names.
        /// </summary>
        public FindmypastResourceManager()
        {
            _image = GlobalResources.FindmypastHintImageLeaf;
            _imageOffline = GlobalResources.FindmypastHintImageLeafOffline;
            _imageSmall = Properties.Resources.FindmypastHintImageLeaf;
            _imageSmallOffline = Properties.Resources.FindmypastHintImageLeafOffline;
            _findmypast = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FindmypastHintImageLeaf.png"));
            _findmypastOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FindmypastHintImageLeafOffline.png"));
        }
        
        public Image GetImage(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            // The pedigree node and any unlisted source get the large image; meters and the hints
            // tool window get the small one.
            switch (hintRequestSource)
            {
                case HintRequestSource.PedigreeNodeControl:
                    return isConnected ? _image : _imageOffline;
                case HintRequestSource.Meters:
                case HintRequestSource.HintsToolWindow:
                    return isConnected ? _imageSmall : _imageSmallOffline;
                default:
                    return isConnected ? _image : _imageOffline;
            }
        }

        public object GetBitmapSource(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            // The WPF bitmap depends only on connection state, whatever the request source.
            return isConnected ? _findmypast : _findmypastOffline;
        }
    }
}
