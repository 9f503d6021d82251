/*
 * View model for a panel tied to one person and a FamilySearch ID. It exposes three commands: one
 * opens the FamilySearch site, one opens a support page, and one hands the person's ID back to the
 * caller's link action. The commands are built in the constructor and only call out to the browser
 * or to the supplied delegate.
 */
using TaldaTor.Shared.Interfaces;
using System;
using System.Windows.Input;
using FTM.Shared;
using FTM.Shared.ViewModels;
using InstallerLib.Registration;
using WebServiceProxies.FamilySearch;

namespace FTM.Research.Views.MergeFSHistoricalRecords
{
    public class MergeFSHistoricalRecordsVM : ViewModelBase
    {
        public MergeFSHistoricalRecordsVM(PersonID personId, string fsPersonId, Action<PersonID> fsIdLinkAction)
        {
            PersonID = personId;
            FamilySearchID = fsPersonId;
            FsIdLinkAction = fsIdLinkAction;
            _fsLinkCommand = new RelayCommand(() => Utils.OpenUrlInBrowser(FamilySearchServices.FSLink));
            _fsIdLinkCommand = new RelayCommand(PersonLinkAction);
            // The support URL carries the product version and the build, joined by a dot and
            // URL-encoded. It is resolved once, when the view model is constructed.
            var hereLinkUrl = TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetFamilySearchOnlineTechSupportURL(System.Web.HttpUtility.UrlEncode(RegistrationTools.FTMProductVersion + "." + RegistrationTools.FTMBuild));
            _hereLinkCommand = new RelayCommand(() => Utils.OpenUrlInBrowser(hereLinkUrl.AbsoluteUri));
        }

        public PersonID PersonID { get; set; }
        private string _familySearchID;
        public string FamilySearchID
        {
            get { return _familySearchID; }
            set
            {
                // PropertyChanged is raised only for a real change, so setting the same ID again
                // does not refresh bindings.
                if (_familySearchID == value)
                    return;
                _familySearchID = value;
                RaisePropertyChanged(nameof(FamilySearchID));
            }
        }
        private static RelayCommand _fsLinkCommand;
        public ICommand FSLinkCommand
        {
            get { return _fsLinkCommand; }
        }
        private RelayCommand _fsIdLinkCommand;
        public ICommand FsIdLinkCommand
        {
            get { return _fsIdLinkCommand; }
        }
        private static RelayCommand _hereLinkCommand;
        public ICommand HereLinkCommand
        {
            get { return _hereLinkCommand; }
        }

        public Action<PersonID> FsIdLinkAction { get; set; }

        public void PersonLinkAction()
        {
            // A null link action makes the command do nothing. The callback receives the current
            // PersonID, which is set at construction and may be changed later.
            FsIdLinkAction?.Invoke(PersonID);
        }
    }
}
