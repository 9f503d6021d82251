/*
 * Fans program events out to every provider observer held by the hint service, so each provider
 * can reset its hints. Assigning WorkItem moves the event-topic subscriptions to the new work
 * item. Opening a database also hooks the fact manager's Saved event, which catches fact edits
 * that arrive as database saves. Facts owned by a relationship are reported for both partners.
 * SuspendChangesObserving and ResumeChangesObserving must be called in pairs to detach and
 * reattach the Saved handler, and closing the database resets that nesting.
 */
using FTM.Data.DB;
using FTM.Data.NextDB.Managers;
using FTM.Shared;
using FTM.Research.Services.Internal;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace FTM.Research.Services.DocumentObservers;
class HintDocumentObserver : IDisposable
{
    #region Private members

    /// <summary>
    /// Source of the observer list, read again on every event, so observers added later still
    /// receive events.
    /// </summary>
    private readonly IHintService _hintService;
    private WorkItem _workItem;
    /// <summary>
    /// Set when a database opens and cleared on close; while it is null, Saved notifications are
    /// ignored and suspend and resume have no handler to move.
    /// </summary>
    private FTM.Data.DataManager _dataManager;
    /// <summary>
    /// Nesting depth of suspend calls; only the step from 0 to 1 and the step back to 0 touch the
    /// Saved handler.
    /// </summary>
    private volatile int _suspendCounter;

    #endregion
    #region Internal to FTM.Services

    internal HintDocumentObserver(FTM.Research.Services.Internal.IHintService hintService)
    {
        _hintService = hintService;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Write-only. Setting it removes every subscription from the previous work item before adding
    /// them to the new one; null only removes.
    /// </summary>
    public WorkItem WorkItem
    {
        set
        {
            Unsubscribe(_workItem);
            _workItem = value;
            Subscribe(_workItem);
        }
    }

    #endregion

    #region Methods
    #region Private Methods

    #region Subscriptions


    /// <summary>
    /// Each topic is delivered on the user-interface thread and handlers are passed by method name.
    /// The "PersonFactAdded" topic goes to OnPersonFactChanged, which also serves facts changed
    /// through database saves.
    /// </summary>
    private void Subscribe(WorkItem workItem)
    {
        if (workItem == null)
            return;

        _workItem.EventTopics["FtmDatabaseOpened"].AddSubscription(this, nameof(this.OnFtmDatabaseOpened), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["FtmDatabaseClosed"].AddSubscription(this, nameof(this.OnFtmDatabaseClosed), _workItem, ThreadOption.UserInterface);

        _workItem.EventTopics["PersonDeleting"].AddSubscription(this, nameof(this.OnPersonDeleting), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["PersonAdded"].AddSubscription(this, nameof(this.OnPersonAdded), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["PersonFactDeleted"].AddSubscription(this, nameof(this.OnPersonFactDeleted), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["PersonFactAdded"].AddSubscription(this, nameof(this.OnPersonFactChanged), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["PersonNameChanged"].AddSubscription(this, nameof(this.OnPersonNameChanged), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["PersonSelected"].AddSubscription(this, nameof(this.OnPersonSelected), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["HintLoadedForResearch"].AddSubscription(this, nameof(this.OnHintLoadedForResearch), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["HintStatusChanged"].AddSubscription(this, nameof(this.OnHintStatusChanged), _workItem, ThreadOption.UserInterface);
        _workItem.EventTopics["PersonsChangedOutsideModel"].AddSubscription(this, nameof(this.OnPersonsChangedOutsideModel), _workItem, ThreadOption.UserInterface);
    }

    /// <summary>
    /// Must remove exactly the set Subscribe added, with the same method names, or old handlers
    /// keep firing after WorkItem changes.
    /// </summary>
    private void Unsubscribe(WorkItem workItem)
    {
        if (workItem == null)
            return;

        _workItem.EventTopics["FtmDatabaseOpened"].RemoveSubscription(this, nameof(this.OnFtmDatabaseOpened));
        _workItem.EventTopics["FtmDatabaseClosed"].RemoveSubscription(this, nameof(this.OnFtmDatabaseClosed));

        _workItem.EventTopics["PersonDeleting"].RemoveSubscription(this, nameof(this.OnPersonDeleting));
        _workItem.EventTopics["PersonAdded"].RemoveSubscription(this, nameof(this.OnPersonAdded));
        _workItem.EventTopics["PersonFactDeleted"].RemoveSubscription(this, nameof(this.OnPersonFactDeleted));
        _workItem.EventTopics["PersonFactAdded"].RemoveSubscription(this, nameof(this.OnPersonFactChanged));
        _workItem.EventTopics["PersonNameChanged"].RemoveSubscription(this, nameof(this.OnPersonNameChanged));
        _workItem.EventTopics["PersonSelected"].RemoveSubscription(this, nameof(this.OnPersonSelected));
        _workItem.EventTopics["HintLoadedForResearch"].RemoveSubscription(this, nameof(this.OnHintLoadedForResearch));
        _workItem.EventTopics["HintStatusChanged"].RemoveSubscription(this, nameof(this.OnHintStatusChanged));
        _workItem.EventTopics["PersonsChangedOutsideModel"].RemoveSubscription(this, nameof(this.OnPersonsChangedOutsideModel));
    }

    #endregion

    /// <summary>
    /// Turns a database save of a fact into the same path as an added fact, but only when fact
    /// type, date, place or text changed. A missing value dictionary, a payload that is not a fact,
    /// or no open database ends it early.
    /// </summary>
    private void DbFactManager_Saved(object sender, DataEventArgs e)
    {
        if (e.OldValuesDictionary is null || e.NewValuesDictionary is null)
            return;

        if (e.Data is not IDbFact dbFact || _dataManager is null)
            return;

        // A key counts as changed when it is absent from the old values or its new non-null value
        // differs; a new null value is never counted. Example: old Date 1900 and Text "a", new
        // Date 1901 and Text "a" gives the set {Date}, which passes the check below.
        var changedPropertiesNames = e.NewValuesDictionary
            .Where(kvp => !e.OldValuesDictionary.ContainsKey(kvp.Key) || kvp.Value?.Equals(e.OldValuesDictionary[kvp.Key]) == false)
            .Select(kvp => kvp.Key)
            .ToHashSet();

        if (changedPropertiesNames.Contains(nameof(IDbFact.FactTypeID)) ||
            changedPropertiesNames.Contains(nameof(IDbFact.Date)) ||
            changedPropertiesNames.Contains(nameof(IDbFact.PlaceID)) ||
            changedPropertiesNames.Contains(nameof(IDbFact.Text)))
        {
            // The fact is reloaded by ID to get an IFact with its owner, which OnPersonFactChanged
            // needs; a fact that can no longer be found is skipped.
            var fact = _dataManager.Facts.Get(dbFact.ID);

            if (fact != null)
            {
                this.OnPersonFactChanged(this, new FTM.Shared.EventArgs<IFact>(fact));
            }
        }
    }

    #endregion

    #region Event Handlers

    #region Workitem Subscriptions DB reset

    public void OnFtmDatabaseOpened(object sender, EventArgs args)
    {
        // The data service is cast to DataManager; any other implementation, or one without a fact
        // manager, leaves Saved unhooked.
        _dataManager = _workItem.Services.Get<IDataService>() as Data.DataManager;
        var dbFactManager = _dataManager?.NextDB?.DbFactManager;

        if (dbFactManager is null)
            return;

        dbFactManager.Saved += DbFactManager_Saved;
    }

    public void OnFtmDatabaseClosed(object sender, EventArgs args)
    {
        var dbFactManager = _dataManager?.NextDB?.DbFactManager;

        if (dbFactManager is not null)
        {
            dbFactManager.Saved -= DbFactManager_Saved;
        }

        _dataManager = null;

        // Clearing the nesting means the next opened database starts with changes observed, even
        // if suspend calls were left unbalanced.
        if (_suspendCounter > 0)
            _suspendCounter = 0;
    }

    #endregion

    #region Person changes

    public void OnPersonDeleting(object sender, FTM.Shared.EventArgs<IPerson> e)
    {
        foreach (var o in _hintService.HintProviderDocumentObservers)
            o.OnPersonDeleting(e.Data);
    }

    public void OnPersonAdded(object sender, FTM.Shared.EventArgs<IPerson> e)
    {
        foreach (var o in _hintService.HintProviderDocumentObservers)
            o.OnPersonAdded(e.Data);
    }

    /// <summary>
    /// The payload holds the deleted fact's data, its former owner and whether it was preferred;
    /// owners that are neither a person nor a relationship are ignored.
    /// </summary>
    public void OnPersonFactDeleted(object sender, FTM.Shared.EventArgs<Tuple<FactData, IFactContainer, bool>> e)
    {
        var (factData, owner, isPreferred) = e.Data;
        var factTypeId = factData.Type.ID;

        switch (owner)
        {
            case IPerson relOwner:
                foreach (var o in _hintService.HintProviderDocumentObservers)
                    o.OnPersonFactChanged(relOwner, factTypeId, isPreferred);
                break;

            // A relationship fact counts as a fact of each partner, skipping a missing side, so
            // both partners' hints can reset.
            case IRelationship rel:
                foreach (var o in _hintService.HintProviderDocumentObservers)
                {
                    if (rel.Primary != null)
                        o.OnPersonFactChanged(rel.Primary, factTypeId, isPreferred);
                    if (rel.Secondary != null)
                        o.OnPersonFactChanged(rel.Secondary, factTypeId, isPreferred);
                }
                break;
        }
    }

    public void OnPersonFactChanged(object sender, FTM.Shared.EventArgs<IFact> e)
    {
        // Facts that do not implement IOwned have no owner to reset, so they are ignored.
        if (e.Data is not IOwned owned)
            return;

        var factTypeId = e.Data.Type.ID;

        switch (owned.Owner)
        {
            case IPerson person:
                foreach (var o in _hintService.HintProviderDocumentObservers)
                    o.OnPersonFactChanged(person, factTypeId, e.Data.IsPreferred);
                break;

            // For relationship owners each observer sees the primary partner before the secondary
            // one.
            case IRelationship relationship:
                foreach (var o in _hintService.HintProviderDocumentObservers)
                {
                    if (relationship.Primary != null)
                        o.OnPersonFactChanged(relationship.Primary, factTypeId, e.Data.IsPreferred);
                    if (relationship.Secondary != null)
                        o.OnPersonFactChanged(relationship.Secondary, factTypeId, e.Data.IsPreferred);
                }
                break;
        }
    }

    public void OnPersonNameChanged(object sender, FTM.Shared.EventArgs<IPerson> e)
    {
        // A name change is reported as a preferred BirthName change, so observers that react to
        // name facts reset without a separate handler.
        foreach (var o in _hintService.HintProviderDocumentObservers)
            o.OnPersonFactChanged(e.Data, FactTypeID.BirthName, true);
    }

    #endregion

    public void OnHintLoadedForResearch(object sender, FTM.Shared.EventArgs<(FTM.Shared.Services.HintProvider hintProvider, IPerson person)> e)
    {
        var (hintProvider, person) = e.Data;

        foreach (var o in _hintService.HintProviderDocumentObservers)
            o.OnHintLoadedForResearch(hintProvider, person);
    }

    public void OnPersonSelected(object sender, FTM.Shared.EventArgs<Tuple<IPerson, bool>> e)
    {
        var (person, isForceUpdate) = e.Data;

        foreach (var o in _hintService.HintProviderDocumentObservers)
            o.OnPersonSelected(person, isForceUpdate);
    }

    public void OnHintStatusChanged(object sender, FTM.Shared.EventArgs<(FTM.Shared.Services.HintProvider provider, IPerson person)> e)
    {
        var (provider, person) = e.Data;

        foreach (var o in _hintService.HintProviderDocumentObservers)
            o.OnHintStatusChanged(provider, person);
    }

    public void OnPersonsChangedOutsideModel(object sender, FTM.Shared.EventArgs<IEnumerable<(IPerson person, FTM.Shared.Services.HintProvideFlag providerFlag)>> e)
    {
        // Loops over observers first, then pairs, so one observer handles every changed person
        // before the next starts.
        foreach (var o in _hintService.HintProviderDocumentObservers)
            foreach (var (person, providerFlag) in e.Data)
                o.OnPersonsChangedOutsideModel(person, providerFlag);
    }

    #endregion
    #region Implementation of IDisposable

    public void Dispose()
    {
        // Null unsubscribes from the current work item and subscribes to nothing.
        WorkItem = null;
        OnFtmDatabaseClosed(this, EventArgs.Empty);
    }

    #endregion

    /// <summary>
    /// Calls nest: Suspend, Suspend, Resume, Resume detaches Saved on the first call and reattaches
    /// it only on the last. With no database open the count still moves, but no handler changes.
    /// </summary>
    public void SuspendChangesObserving()
    {
        System.Threading.Interlocked.Increment(ref _suspendCounter);
        if (_suspendCounter == 1)
        {
            var dbFactManager = _dataManager?.NextDB?.DbFactManager;
            if (dbFactManager is not null)
            {
                dbFactManager.Saved -= DbFactManager_Saved;
            }
        }
    }
    public void ResumeChangesObserving()
    {
        System.Threading.Interlocked.Decrement(ref _suspendCounter);
        if (_suspendCounter == 0)
        {
            var dbFactManager = _dataManager?.NextDB?.DbFactManager;
            if (dbFactManager is not null)
            {
                dbFactManager.Saved += DbFactManager_Saved;
            }
        }
    }
    #endregion
}
