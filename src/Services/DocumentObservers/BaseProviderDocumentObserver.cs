/*
 * Default reactions of a per-provider observer, each turning a tree event into a
 * Provider.ResetHint call with a reset kind; subclasses override only the events their provider
 * cares about. Deleting a person always clears and notifies, a forced selection only notifies, and
 * hint status changes notify only for the observer's own provider.
 */
using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;
using System.Runtime.CompilerServices;

namespace FTM.Research.Services.DocumentObservers;

abstract class BaseProviderDocumentObserver : IHintProviderDocumentObserver
{
    protected BaseProviderDocumentObserver(BaseHintProvider provider)
    {
        this.Provider = provider;
    }

    protected BaseHintProvider Provider { get; }

    public abstract HintProvideFlag Flag { get; }

    public virtual void OnPersonDeleting(TaldaTor.Shared.Interfaces.IPerson person)
    {
        this.Provider.ResetHint(person, ResetType.ClearAndNotify);
    }

    public virtual void OnPersonAdded(TaldaTor.Shared.Interfaces.IPerson person)
    {
    }

    public virtual void OnPersonsChangedOutsideModel(TaldaTor.Shared.Interfaces.IPerson person, FTM.Shared.Services.HintProvideFlag providerFlag)
    {
        // HasFlag is true only when every bit set in Flag is also set in providerFlag.
        if (providerFlag.HasFlag(Flag))
            this.Provider.ResetHint(person, ResetType.ClearAndNotify);
    }

    public virtual void OnPersonFactChanged(TaldaTor.Shared.Interfaces.IPerson person, TaldaTor.Shared.Interfaces.FactTypeID factTypeId, bool isPreferred)
    {
    }

    /// <summary>
    /// Not virtual, so every provider reacts to a forced selection the same way.
    /// </summary>
    public void OnPersonSelected(TaldaTor.Shared.Interfaces.IPerson person, bool isForceUpdate)
    {
        if (isForceUpdate)
        {
            Provider.ResetHint(person, ResetType.NotifyOnly);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected bool IsMyProvider(HintProvider provider)
    {
        return provider == this.Provider.HintProvider;
    }

    public virtual void OnHintLoadedForResearch(HintProvider provider, TaldaTor.Shared.Interfaces.IPerson person)
    {
    }

    public virtual void OnHintStatusChanged(HintProvider provider, IPerson person)
    {
        if (IsMyProvider(provider))
            Provider.ResetHint(person, ResetType.NotifyOnly);
    }
}
