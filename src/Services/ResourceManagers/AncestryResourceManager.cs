/*
 * Chooses the hint icon for one record-service provider. GetImage returns System.Drawing images
 * for WinForms views and GetBitmapSource returns WPF bitmaps, all built once in the constructor
 * and reused on every call. Neither method reads the hint count, so only the connection state and
 * the requesting view pick the icon.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using FTM.Shared.Services;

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
            _image = Shared.GlobalResources.NewLeaf_hint;
            _imageOffline = UI.Common.Properties.Resources.Leaf_hint_small_offline;
            _imageSmall = UI.Common.Properties.Resources.Leaf_hint_small;
            _hintOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/Leaf_hint_offline.png"));

            try
            {
                // If the conversion throws, the exception is swallowed and this field stays null,
                // so GetBitmapSource then returns null whenever the connection is up.
                _newLeafPale = (new UI.Common.FamilyNode.BitmapToImageSourceConverter().Convert(Shared.GlobalResources.NewLeaf_hint, null, null, null)) as BitmapSource;
            }
            catch (System.Exception)
            {
            }
        }

        public Image GetImage(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            // Being offline outranks the requesting view: every view gets the small offline leaf.
            if (!isConnected)
            {
                return _imageOffline;
            }

            // Online, the pedigree view and any unlisted view get the large leaf, and the two
            // listed views get the small one.
            switch (hintRequestSource)
            {
                case HintRequestSource.PedigreeView:
                    return _image;
                case HintRequestSource.FamilyMemberView:
                case HintRequestSource.ConnectionsView:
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
