using System.Collections.Generic;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.Internal
{
    internal interface IHintService
    {
        IEnumerable<IHintProviderDocumentObserver> HintProviderDocumentObservers { get; }
    }

    internal enum ResetType
    {
        ClearAndNotify,
        ClearAndNotifyOnlySelf,
        NotifyOnly
    }

    internal interface IHintProviderDocumentObserver
    {
        /// <summary>
        /// Called when person is being deleted from the Family Tree.
        /// </summary>
        /// <param name="person">Person being deleted.</param>
        void OnPersonDeleting(IPerson person);

        /// <summary>
        /// Called when person was added to the Model.
        /// </summary>
        /// <param name="person">Added person.</param>
        void OnPersonAdded(IPerson person);

        /// <summary>
        /// Called when person has been changed somehow. Should not be called during normal work.
        /// The only case is the change of person outside of the model.
        /// Forces hints to update person list.
        /// </summary>
        void OnPersonsChangedOutsideModel(IPerson person);

        /// <summary>
        /// Called when facts has been changed somehow.
        /// </summary>
        /// <param name="person">Person with changed fact.</param>
        /// <param name="factTypeId">Changed fact type.</param>
        /// <param name="isPreferred">Is changed fact preferrable.</param>
        void OnPersonFactChanged(IPerson person, FactTypeID factTypeId, bool isPreferred);

        /// <summary>
        /// Called when person has beed selected in hint provider (they are controlled by ResearchService for now)
        /// </summary>
        /// <param name="person">Selected person.</param>
        /// <param name="isForceUpdate">If true hint is loaded anyway.</param>
        void OnPersonSelected(IPerson person, bool isForceUpdate);

        /// <summary>
        /// Methids is called when loading of hints for the given researched person is complete.
        /// </summary>
        /// <param name="provider">Name of the source, hints were loaded from.</param>
        /// <param name="person">Reseached person for the hints were loaded.</param>
        void OnHintLoadedForResearch(HintProvider provider, IPerson person);

        /// <summary>
        /// Method is called when status of hints and confirmations of the given researched person is complete.
        /// </summary>
        /// <param name="provider">Name of the source hint status were loaded from.</param>
        /// <param name="person">Researched person for what the hint status were loaded.</param>
        void OnHintStatusChanged(HintProvider provider, IPerson person);
    }
}
