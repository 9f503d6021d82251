/*
 * Exposes the person's FamilySearch ID and three link commands to a view. The constructor stores
 * the IDs and the callback, then builds the commands. One opens the FamilySearch link, one passes
 * the person to the callback, and one opens the tech-support URL.
 */
using System;
using System.Windows.Input;
using FTM.Shared.ViewModels;
using System.Windows;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.LocationConfiguration;
using Media;
using FTM.Shared;
using FTM.Shared.Controls.WPFUtils;
using InstallerLib.Registration;
using WebServiceProxies.FamilySearch;
using System.Web;

namespace FTM.Research.Views.MergeFSHistoricalRecords
{
    public class MergeFSHistoricalRecordsVM : ViewModelBase
    {
        private string _familySearchID;
        private static RelayCommand _fsLinkCommand;
        private RelayCommand _fsIdLinkCommand;
        private static RelayCommand _hereLinkCommand;

        public PersonID PersonID { get; set; }

        public string FamilySearchID
        {
            get { return _familySearchID; }
            set
            {
                // Returning early on an equal value means bindings are told of real changes only.
                if (_familySearchID == value)
                    return;
                _familySearchID = value;
                RaisePropertyChanged("FamilySearchID");
            }
        }

        public ICommand FSLinkCommand
        {
            get { return _fsLinkCommand; }
        }
        
        public ICommand FsIdLinkCommand
        {
            get { return _fsIdLinkCommand; }
        }

        public ICommand HereLinkCommand
        {
            get { return _hereLinkCommand; }
        }

        public Action<PersonID> FsIdLinkAction { get; set; }

        public MergeFSHistoricalRecordsVM(PersonID personId, string fsPersonId, Action<PersonID> fsIdLinkAction)
        {
            PersonID = personId;
            FamilySearchID = fsPersonId;
            FsIdLinkAction = fsIdLinkAction;

            // The lambda reads FamilySearchService.FSLink when the command runs, not when the
            // constructor builds it.
            _fsLinkCommand = new RelayCommand(() => Utils.OpenUrlInBrowser(FamilySearchService.FSLink));
            _fsIdLinkCommand = new RelayCommand(PersonLinkAction);
            // The support URL is resolved once, here, from the product version and build joined
            // with a dot and URL-encoded. For example, version "12.0" and build "345" become
            // "12.0.345".
            var hereLinkUrl = LocationProvider.Current.GetFamilySearchOnlineTechSupportURL(HttpUtility.UrlEncode(RegistrationTools.FTMProductVersion + "." + RegistrationTools.FTMBuild));
            _hereLinkCommand = new RelayCommand(() => Utils.OpenUrlInBrowser(hereLinkUrl.AbsoluteUri));
        }

        /// <summary>
        /// PersonLinkAction reads PersonID when it runs, so a later assignment to PersonID is what
        /// the callback receives. A null FsIdLinkAction makes the call a no-op.
        /// </summary>
        public void PersonLinkAction()
        {
            FsIdLinkAction?.Invoke(PersonID);
        }
    }
}
