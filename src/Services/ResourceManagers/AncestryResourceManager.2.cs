/*
 * Supplies leaf hint icons for one hint provider: GDI images for drawing and a WPF BitmapSource,
 * with an offline variant whenever the caller reports no connection. The hint count is never read,
 * so only connection state and request source pick the icon.
 */
using FTM.Shared;
using FTM.Shared.Services;
using FTM.UI.Common.FamilyNode;
using System.Drawing;
using System.Windows.Media.Imaging;
using Properties = FTM.UI.Common.Properties;


namespace FTM.Research.Services.ResourceManagers
{
    public class AncestryResourceManager : IHintResourceManager
    {
        private readonly Image _image;
        private readonly Image _imageOffline;
        private readonly Image _imageSmall;
        private readonly BitmapSource _newLeafPale;
        private readonly BitmapSource _hintOffline;

        public AncestryResourceManager()
        {
            _image = GlobalResources.NewLeaf_hint;
            _imageOffline = Properties.Resources.Leaf_hint_small_offline;
            _imageSmall = Properties.Resources.Leaf_hint_small;

            _hintOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/Leaf_hint_offline.png"));
            // If the conversion throws, _newLeafPale stays null and GetBitmapSource returns null
            // while connected.
            try
            {
                _newLeafPale = new BitmapToImageSourceConverter().Convert(GlobalResources.NewLeaf_hint, null, null, null) as BitmapSource;
            }
            catch (System.Exception)
            {
            }


        }
        
        public Image GetImage(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            // Offline takes priority over request source: every source gets the small offline
            // image.
            if (!isConnected)
            {
                return _imageOffline;
            }

            switch (hintRequestSource)
            {
                case HintRequestSource.PedigreeNodeControl:
                    return _image;
                // Meters and the hints tool window share the small icon; the pedigree node and
                // unlisted sources get the large one.
                case HintRequestSource.Meters:
                case HintRequestSource.HintsToolWindow:
                    return _imageSmall;
                default:
                    return _image;
            }
        }

        public object GetBitmapSource(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            if (!isConnected)
            {
                return _hintOffline;
            }

            return _newLeafPale;
        }
    }
}
