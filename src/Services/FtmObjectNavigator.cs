using FTM.UI.ExDuplicates;
using Microsoft.Practices.CompositeUI;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services
{
    /// <summary>
    /// Navigates to the specified people or sources in the FTM UI
    /// </summary>
    public class FtmObjectNavigator : IFtmObjectNavigator
    {
        private WorkItem _rootWorkItem;
        private FTM.Shared.Services.ICommandPublicationService _cmdPublicationSrv;

        public FtmObjectNavigator(WorkItem rootWorkItem, FTM.Shared.Services.ICommandPublicationService cmdPublicationSrv)
        {
            _rootWorkItem = rootWorkItem;
            _cmdPublicationSrv = cmdPublicationSrv;
        }

        /// <summary>
        /// Navigates to the specified people in the FTM UI
        /// </summary>
        /// <param name="person">The person to navigate</param>
        public void NavigateToPerson(IPerson person)
        {
            _rootWorkItem.Commands["People_View"].Execute();
            _cmdPublicationSrv.RaisePersonSelected(this, person, forceUpdates: false);
        }

        public void NavigateToFact(IFact fact)
        {
            _rootWorkItem.Commands["People_ViewPerson_SwitchToFacts"].Execute();
            _cmdPublicationSrv.RaisePersonFactSelected(this, fact);
        }

        public void NavigateToCitation(ICitation citation)
        {
            _rootWorkItem.State["SelectedCitation"] = citation;
            _rootWorkItem.Commands["Sources_View_AllSourceCitations"].Execute();
            _cmdPublicationSrv.RaiseSourceCitationSelected(this, citation);
        }
    }
}
