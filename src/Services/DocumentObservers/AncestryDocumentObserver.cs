/*
 * Two observers for the same provider that clear cached hints and notify when that provider's hint
 * status changes for a person, where the base only notifies. Their Name flag means outside-model
 * changes carrying Name also reset them.
 */
using FTM.Research.Services.Internal;
using FTM.Shared.Services;

namespace FTM.Research.Services.DocumentObservers;

class AncestryDocumentObserver : BaseProviderDocumentObserver
{
    public AncestryDocumentObserver(BaseHintProvider provider) : base(provider)
    {
    }

    public override void OnHintStatusChanged(HintProvider provider, TaldaTor.Shared.Interfaces.IPerson person)
    {
        if (IsMyProvider(provider))
            Provider.ResetHint(person, ResetType.ClearAndNotify);
    }

    public override HintProvideFlag Flag => HintProvideFlag.Name;
}

class AncestryHintCountDocumentObserver : BaseProviderDocumentObserver
{
    public AncestryHintCountDocumentObserver(BaseHintProvider provider) : base(provider)
    {
    }

    public override void OnHintStatusChanged(HintProvider provider, TaldaTor.Shared.Interfaces.IPerson person)
    {
        if (IsMyProvider(provider))
            Provider.ResetHint(person, ResetType.ClearAndNotify);
    }

    public override HintProvideFlag Flag => HintProvideFlag.Name;
}
