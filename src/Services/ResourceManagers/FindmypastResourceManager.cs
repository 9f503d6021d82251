/*
 * Picks this provider's hint icon from the connection state and the requesting view alone; the
 * hint count is never read, so there is no historical variant. GetImage returns the large leaf for
 * the pedigree view and any unlisted view, and the small leaf for the family-member and
 * connections views, each swapped for its offline twin when disconnected. GetBitmapSource ignores
 * the view and returns one WPF bitmap per connection state.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using FTM.Shared.Services;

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

        public FindmypastResourceManager()
        {
            _image = Shared.GlobalResources.FindmypastHintImageLeaf;
            _imageOffline = Shared.GlobalResources.FindmypastHintImageLeafOffline;
            // These use the same resource names as the large images above, but from the UI
            // resource set, which these fields use as the small variants.
            _imageSmall = UI.Common.Properties.Resources.FindmypastHintImageLeaf;
            _imageSmallOffline = UI.Common.Properties.Resources.FindmypastHintImageLeafOffline;
            _findmypast = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FindmypastHintImageLeaf.png"));
            _findmypastOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FindmypastHintImageLeafOffline.png"));
        }

        public Image GetImage(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            switch (hintRequestSource)
            {
                case HintRequestSource.PedigreeView:
                    {
                        return isConnected ? _image : _imageOffline;
                    }
                case HintRequestSource.FamilyMemberView:
                case HintRequestSource.ConnectionsView:
                    {
                        return isConnected ? _imageSmall : _imageSmallOffline;
                    }
                default:
                    return isConnected ? _image : _imageOffline;
            }
        }

        public object GetBitmapSource(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            // Cards and every other source receive the same bitmap, so only the connection flag
            // matters here.
            return isConnected ? _findmypast : _findmypastOffline;
        }
    }
}
