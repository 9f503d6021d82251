/*
 * Chooses this provider's hint icon from three inputs: the connection state, the requesting view,
 * and whether the hint count reports historical records. All twelve images are loaded once in the
 * constructor. GetImage uses large and small System.Drawing variants and GetBitmapSource uses WPF
 * bitmaps, each in online, offline, historical and historical-offline forms. Both methods apply
 * the same rule: a count that is not a FamilySearchHintCount, or whose HistoricalRecordCount is
 * null or zero, gets the plain icon, and a positive count gets the historical one.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using FTM.Research.BusinessEntities;
using FTM.Shared.Services;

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
            // The large plain icons come from WPF resource streams that are never disposed here.
            // GDI+ requires the stream behind Image.FromStream to stay open for as long as the
            // image is used.
            StreamResourceInfo fsIcon = Application.GetResourceStream(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_icon.png"));
            StreamResourceInfo fsOfflineIcon = Application.GetResourceStream(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_offline_icon.png"));

            // When no resource info is returned the field is left null, and GetImage then returns
            // null for that case.
            _image = fsIcon != null ? Image.FromStream(fsIcon.Stream) : null;
            _imageHistorical = Shared.GlobalResources.FamilySearchHistorical_Large;
            _imageOffline = fsOfflineIcon != null ? Image.FromStream(fsOfflineIcon.Stream) : null;
            _imageHistoricalOffline = Shared.GlobalResources.FamilySearchHistoricalOffline_Large;

            _imageSmall = UI.Common.Properties.Resources.FS_icon_small;
            _imageSmallOffline = UI.Common.Properties.Resources.FS_icon_small_offline;
            _imageSmallHistorical = Shared.GlobalResources.FamilySearchHistorical_Medium;
            _imageSmallHistoricalOffline = Shared.GlobalResources.FamilySearchHistoricalOffline_Medium;

            _familySearch = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_icon.png"));
            _familySearchHistorical = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FamilySearchHistorical_Small.png"));
            _familySearchOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FS_offline_icon.png"));
            _familySearchHistoricalOffline = new BitmapImage(new System.Uri("pack://application:,,,/PeM;component/Collection/Views/PeopleCollectionPedigreeView/PedigreeControl/Image/FamilySearchHistoricalOffline_Small.png"));
        }

        public Image GetImage(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            switch (hintRequestSource)
            {
                case HintRequestSource.PedigreeView:
                    {
                        // The as-cast yields null for any other HintCount subtype as well as for a
                        // null argument, so both fall back to the plain icon.
                        FamilySearchHintCount fsHintCount = hintCount as FamilySearchHintCount;
                        if (fsHintCount == null)
                        {
                            return isConnected ? _image : _imageOffline;
                        }

                        if (isConnected)
                        {
                            // HistoricalRecordCount is nullable and null counts as zero; for
                            // example, 3 selects _imageHistorical, while null or 0 selects _image.
                            return (fsHintCount.HistoricalRecordCount ?? 0) > 0 ? _imageHistorical : _image;
                        }

                        return (fsHintCount.HistoricalRecordCount ?? 0) > 0 ? _imageHistoricalOffline : _imageOffline;
                    }
                // These views use the medium-sized variants under the same historical rule as the
                // pedigree branch.
                case HintRequestSource.FamilyMemberView:
                case HintRequestSource.ConnectionsView:
                    {
                        FamilySearchHintCount fsHintCount = hintCount as FamilySearchHintCount;
                        if (fsHintCount == null)
                        {
                            return isConnected ? _imageSmall : _imageSmallOffline;
                        }

                        if (isConnected)
                        {
                            return (fsHintCount.HistoricalRecordCount ?? 0) > 0 ? _imageSmallHistorical : _imageSmall;
                        }

                        return (fsHintCount.HistoricalRecordCount ?? 0) > 0 ? _imageSmallHistoricalOffline : _imageSmallOffline;
                    }
                // Any other view skips the historical check and gets the large plain icon.
                default:
                    return isConnected ? _image : _imageOffline;
            }
        }

        public object GetBitmapSource(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource)
        {
            switch (hintRequestSource)
            {
                // Only the two card sources tell historical hints apart; for example, an offline
                // card with HistoricalRecordCount 2 gets _familySearchHistoricalOffline.
                case HintRequestSource.FamilyMemberCard:
                case HintRequestSource.PedigreeCard:
                    {
                        FamilySearchHintCount fsHintCount = hintCount as FamilySearchHintCount;
                        if (fsHintCount == null)
                        {
                            return isConnected ? _familySearch : _familySearchOffline;
                        }

                        if (isConnected)
                        {
                            return (fsHintCount.HistoricalRecordCount ?? 0) > 0 ? _familySearchHistorical : _familySearch;
                        }

                        return (fsHintCount.HistoricalRecordCount ?? 0) > 0 ? _familySearchHistoricalOffline : _familySearchOffline;
                    }
                default:
                    // Every other source gets the plain online or offline bitmap, whatever the
                    // hint count says.
                    return isConnected ? _familySearch : _familySearchOffline;
            }
        }
    }
}
