/*
 * Drives the research button panel. It pushes the connection state into the view when the view is
 * set and again on each ConnectivityChanged event, and forwards colour-preference changes to the
 * view. Print and upload requests are carried out only while the WorkItem is active.
 */
using System;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using FTM.Connectivity;
using FTM.Shared;
using Microsoft.Practices.SmartClient.Library;
using FTM.UI.Common;
using Microsoft.Practices.CompositeUI.Commands;


namespace FTM.Research
{
    public class ResearchButtonPanelPresenter : Presenter<IResearchButtonPanel>
    {
        /// <summary>
        /// PrintSearchResults
        /// </summary>
        [EventPublication("Publish_PrintSearchResults", PublicationScope.Global)]
        public event EventHandler<EventArgs> Publish_PrintSearchResults;

        /// <summary>
        /// Raises the event only while the WorkItem is active and at least one subscriber is
        /// attached; the null check avoids a NullReferenceException when nobody has subscribed.
        /// Global scope lets subscribers in other work items receive it.
        /// </summary>
        internal void PrintSearchResults()
        {
            if ((WorkItemStatus.Active == this.WorkItem.Status) && ( this.Publish_PrintSearchResults != null))
                 this.Publish_PrintSearchResults(this, new EventArgs());
        }

        protected override void OnViewSet()
        {
            base.OnViewSet();
            // The true argument requires the connection manager service to be registered.
            View.ConnectionState = WorkItem.Services.Get<IConnectionManager>(true).ConnectionState;            
        }

        #region EventSubscriptions

        /// <summary>
        /// UserInterface threading marshals the call onto the UI thread, so the view may touch its
        /// controls directly.
        /// </summary>
        [EventSubscription("ProgramSettingsChanged", ThreadOption.UserInterface)]
        public void OnProgramSettingsChanged(object sender, EventArgs<ProgramSettingsInfoChanged.SettingsChanged> e)
        {
            View.PreferencesChanged(e.Data);
        }

        [EventSubscription("ConnectivityChanged", ThreadOption.UserInterface)]
        public void OnConnectivityChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            View.ConnectionState = e.CurrentState;
        }

        #endregion

        /// <summary>
        /// Does nothing while the WorkItem is not active; otherwise runs the command registered
        /// under this name.
        /// </summary>
        internal void UploadToAncestry()
        {
            if (this.WorkItem.Status == WorkItemStatus.Active)
            {
                this.WorkItem.Commands["UploadToAncestry"].Execute();
            }
        }

        #region Command Handlers


        /// <summary>
        /// Command Handler for ShowPrintOptions.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommandHandler("ShowPrintOptions")]
        public void ShowPrintOptions(object sender, EventArgs e)
        {
            // Round trip: the view's ShowPrintOptions calls back into PrintSearchResults, which
            // applies its own active check again.
            if (WorkItemStatus.Active == this.WorkItem.Status)
                this.View.ShowPrintOptions();
        }

        #endregion
    }
}
