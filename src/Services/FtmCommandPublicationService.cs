/*
 * Publishes application-wide notifications through the CompositeUI event broker. Each Raise method
 * packs its arguments into an EventArgs payload and fires the matching event. Each event is
 * registered under a topic string with global scope, so subscribers in any work item can receive
 * it. Payloads with several values are carried as tuples, read by position. When a root work item
 * was supplied, disposal removes the object navigator service from it.
 */
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;

namespace FTM.Research.Services
{
    internal class FtmCommandPublicationService : ICommandPublicationService, IDisposable
    {
        /// <summary>
        /// Set only by the two-argument constructor and null otherwise; Dispose relies on it to
        /// reach the work item's services.
        /// </summary>
        private WorkItem _rootWorkItem;
        private FactManager _factManager;

        public FtmCommandPublicationService(WorkItem rootWorkItem, FactManager factManager)
        {
            _rootWorkItem = rootWorkItem;
            _factManager = factManager;
        }

        /// <summary>
        /// With this constructor the root work item stays null, so Dispose has no service to
        /// remove.
        /// </summary>
        public FtmCommandPublicationService(FactManager factManager)
        {
            _factManager = factManager;
        }

        #region IDisposable implementation

        /// <summary>
        /// Guards the cleanup so that a second Dispose call does nothing.
        /// </summary>
        private bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // The public Dispose in this class always passes true, so the work item cleanup
                // below runs on the first explicit disposal.
                if (disposing)
                {
                    // Remove the object navigator service from the root work item.
                    _rootWorkItem?.Services.Remove<FtmObjectNavigator>();
                    _rootWorkItem = null;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in "Dispose(bool disposing)" method
            Dispose(true);
        }

        #endregion

        #region Event - PreviewPersonDeleted

        /// <summary>
        /// The broker matches publishers and subscribers by this topic string, not by the event
        /// member's name. Global scope delivers the event across the whole work item hierarchy, not
        /// only the publishing work item.
        /// </summary>
        [EventPublication("PreviewPersonDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonData>> PreviewPersonDeleted;

        public void RaisePreviewPersonDeleted(object sender, PersonData personData)
        {
            PreviewPersonDeleted.Raise(sender, new EventArgs<PersonData>(personData));
        }

        #endregion

        #region Event - PersonDeleted

        [EventPublication("PersonDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonData>> PersonDeleted;

        public void RaisePersonDeleted(object sender, PersonData personData)
        {
            PersonDeleted.Raise(sender, new EventArgs<PersonData>(personData));
        }

        #endregion

        #region Event - PersonSelected

        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

        public void RaisePersonSelected(object sender, IPerson selectedPerson, bool forceUpdates)
        {
            // Subscribers read the person from Item1 and the forceUpdates flag from Item2;
            // FtmObjectNavigator raises this with forceUpdates set to false.
            PersonSelected.Raise(sender, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(selectedPerson, forceUpdates)));
        }

        #endregion

        #region Event - PersonFactSelected

        [EventPublication("PersonFactSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<IFact>> PersonFactSelected;

        public void RaisePersonFactSelected(object sender, IFact fact)
        {
            PersonFactSelected.Raise(sender, new EventArgs<IFact>(fact));
        }

        #endregion

        #region Event - SourceCitationSelected

        [EventPublication("SourceCitationSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<ICitation>> SourceCitationSelected;

        public void RaiseSourceCitationSelected(object sender, ICitation citation)
        {
            SourceCitationSelected.Raise(sender, new EventArgs<ICitation>(citation));
        }

        #endregion

        #region Event - PersonFactDeleted

        [EventPublication("PersonFactDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<FactData, IFactContainer, bool>>> PersonFactDeleted;

        public void RaisePersonFactDeleted(object sender, FactData factData, IFactContainer factContainer, bool isPreferred)
        {
            // Subscribers receive the deleted fact's data as Item1, its container as Item2 and the
            // isPreferred flag as Item3.
            PersonFactDeleted.Raise(sender, new EventArgs<Tuple<FactData, IFactContainer, bool>>(new Tuple<FactData, IFactContainer, bool>(factData, factContainer, isPreferred)));
        }

        #endregion

        #region Event - SourceDeleted

        /// <summary>
        /// The topic is "SourceCitationDeleted" while the event member is SourceDeleted.
        /// Subscribers bind to the topic string, so renaming the member is harmless but changing
        /// the string disconnects them.
        /// </summary>
        [EventPublication("SourceCitationDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<CitationData[]>> SourceDeleted;

        public void RaiseSourceCitationDeleted(object sender, CitationData citationData)
        {
            // A single citation is wrapped in a one-element array because the payload type is
            // CitationData[], so subscribers always handle an array.
            SourceDeleted.Raise(sender, new EventArgs<CitationData[]>(new CitationData[] { citationData }));
        }

        #endregion

        #region Event - ContainerMediaChanged

        /// <summary>
        /// The three media events share MediaEventArgs, which carries the container and its media
        /// list; only the topic string tells them apart.
        /// </summary>
        [EventPublication("ContainerMediaChanged", PublicationScope.Global)]
        public event EventHandler<MediaEventArgs> ContainerMediaChanged;

        public void RaiseContainerMediaChanged(object sender, IMediaContainer mediaContainer, IList<IMedia> mediaList)
        {
            ContainerMediaChanged.Raise(sender, new MediaEventArgs(mediaContainer, mediaList));
        }

        #endregion

        #region Event - MediaLinkDeleted

        [EventPublication("MediaLinkDeleted", PublicationScope.Global)]
        public event EventHandler<MediaEventArgs> MediaLinkDeleted;

        public void RaiseMediaLinkDeleted(object sender, IMediaContainer mediaContainer, IList<IMedia> mediaList)
        {
            MediaLinkDeleted.Raise(sender, new MediaEventArgs(mediaContainer, mediaList));
        }

        #endregion

        #region Event - MediaLinkAdded

        [EventPublication("MediaLinkAdded", PublicationScope.Global)]
        public event EventHandler<MediaEventArgs> MediaLinkAdded;

        public void RaiseMediaLinkAdded(object sender, IMediaContainer mediaContainer, IList<IMedia> mediaList)
        {
            MediaLinkAdded.Raise(sender, new MediaEventArgs(mediaContainer, mediaList));
        }

        #endregion

    }
}
