/*
 * Observer that also clears and notifies a person's hints when its own provider's hint for that
 * person is loaded for research. Its HuntApi flag picks the outside-model changes that reset it.
 */
using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers;
class FindmypastDocumentObserver : BaseProviderDocumentObserver
{
    public FindmypastDocumentObserver(BaseHintProvider provider) : base(provider)
    {
    }

    public override void OnHintLoadedForResearch(HintProvider provider, IPerson person)
    {
        if (IsMyProvider(provider))
            Provider.ResetHint(person, ResetType.ClearAndNotify);
    }

    public override HintProvideFlag Flag => HintProvideFlag.HuntApi;
}
