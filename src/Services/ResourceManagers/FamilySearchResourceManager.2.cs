/*
 * Chooses hint icons for one provider by request source, connection state and whether the hint
 * count reports historical records. The large plain icons are decoded from application pack
 * resources, the historical ones come from shared resource classes, and the WPF BitmapSources load
 * from pack URIs. A hint count that is not a FamilySearchHintCount, including null, falls back to
 * the plain icon for the same size and connection state.
 */
using System.Windows;
using System.Windows.Resources;
using FTM.Research.BusinessEntities;
using FTM.Shared;
using FTM.Shared.Services;
using System.Drawing;
using System.Windows.Media.Imaging;
using Properties = FTM.UI.Common.Properties;

namespace FTM.Research.Services.ResourceManagers
{
    public class FamilySearchResourceManager : IHintResourceManager
    {
        private readonly Image _image;
        private readonly Image _imageHistorical;
        private readonly Image _imageHistoricalOffline;
        private readonly Image _imageOffline;
        private readonly Image _imageSmall;
        private readonly Image _imageSmallOffline;
        private readonly Image _imageSmallHistorical;
        private readonly Image _imageSmallHistoricalOffline;

        private readonly BitmapSource _familySearch;
        private readonly BitmapSource _familySearchHistorical;
        private readonly BitmapSource _familySearchOffline;
        private readonly BitmapSource _familySearchHistoricalOffline;

        public FamilySearchResourceManager()
        {
            StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_icon.png"));
            StreamResourceInfo streamResourceInfoOffline = Application.GetResourceStream(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_offline_icon.png"));

            // A null resource stream leaves the large image null, and GetImage then returns null
            // for that case.
            _image = streamResourceInfo != null ? Image.FromStream(streamResourceInfo.Stream) : null;
            _imageHistorical = GlobalResources.FamilySearchHistorical_Large;
            _imageOffline = streamResourceInfoOffline != null ? Image.FromStream(streamResourceInfoOffline.Stream) : null;
            _imageHistoricalOffline = GlobalResources.FamilySearchHistoricalOffline_Large;

            _imageSmall = Properties.Resources.FS_icon_small;
            _imageSmallOffline = Properties.Resources.FS_icon_small_offline;
            _imageSmallHistorical = GlobalResources.FamilySearchHistorical_Medium;
            _imageSmallHistoricalOffline = GlobalResources.FamilySearchHistoricalOffline_Medium;

            _familySearch = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_icon.png"));
            _familySearchHistorical = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FamilySearchHistorical_Small.png"));
            _familySearchOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_offline_icon.png"));
            _familySearchHistoricalOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FamilySearchHistoricalOffline_Small.png"));
        }

        /// <summary>
        /// The pedigree node uses large icons, meters and the hints tool window use small ones, and
        /// any other source gets the large plain icon with no historical check.
        /// </summary>
        public Image GetImage(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            switch (hintRequestSource)
            {
                case HintRequestSource.PedigreeNodeControl:
                    FamilySearchHintCount pedigreeHintCount = hintCount as FamilySearchHintCount;
                    if (pedigreeHintCount == null)
                    {
                        return isConnected ? _image : _imageOffline;
                    }

                    // Connected with HistoricalRecordCount 3 gives _imageHistorical; offline with
                    // 0 gives _imageOffline.
                    return isConnected ? 
                        (pedigreeHintCount.HistoricalRecordCount > 0 ? _imageHistorical : _image) : 
                        (pedigreeHintCount.HistoricalRecordCount > 0 ? _imageHistoricalOffline : _imageOffline);
                case HintRequestSource.Meters:
                case HintRequestSource.HintsToolWindow:
                    FamilySearchHintCount metersHintCount = hintCount as FamilySearchHintCount;
                    if (metersHintCount == null)
                    {
                        return isConnected ? _imageSmall : _imageSmallOffline;
                    }

                    // Same rule at the small size: connected with 0 historical records gives
                    // _imageSmall, offline with 1 gives _imageSmallHistoricalOffline.
                    return isConnected ? 
                        (metersHintCount.HistoricalRecordCount > 0 ? _imageSmallHistorical : _imageSmall) : 
                        (metersHintCount.HistoricalRecordCount > 0 ? _imageSmallHistoricalOffline : _imageSmallOffline);
                default:
                    return isConnected ? _image : _imageOffline;
            }
        }

        /// <summary>
        /// Only meters and the hints tool window distinguish historical hints; the pedigree node
        /// and every other source fall through to the plain icon below.
        /// </summary>
        public object GetBitmapSource(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            switch (hintRequestSource)
            {
                case HintRequestSource.Meters:
                case HintRequestSource.HintsToolWindow:
                    FamilySearchHintCount count = hintCount as FamilySearchHintCount;
                    if (count == null)
                    {
                        return isConnected ? _familySearch : _familySearchOffline;
                    }

                    // A positive HistoricalRecordCount picks the historical bitmap, e.g. 2 while
                    // connected gives _familySearchHistorical and 2 offline gives
                    // _familySearchHistoricalOffline.
                    return isConnected ?
                        (count.HistoricalRecordCount > 0 ? _familySearchHistorical : _familySearch) :
                        (count.HistoricalRecordCount > 0 ? _familySearchHistoricalOffline : _familySearchOffline);
            }

            // Also reached for the pedigree node, so that source never gets the historical bitmap
            // from this method.
            return isConnected ? _familySearch : _familySearchOffline;
        }
    }
}
