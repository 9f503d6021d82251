/*
 * Observer for a provider whose hints depend on a person's names, living status and birth date.
 * Beyond the base reactions, it clears hints for newly added people and for preferred changes to
 * those facts. A birth date change uses the narrower ClearAndNotifyOnlySelf reset, while name and
 * living changes use ClearAndNotify. Its BirthDate flag selects which outside-model changes reset
 * it.
 */
using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers;

class FamilySearchDocumentObserver : BaseProviderDocumentObserver
{
    public FamilySearchDocumentObserver(BaseHintProvider provider) : base(provider)
    {
    }

    public override void OnPersonAdded(TaldaTor.Shared.Interfaces.IPerson person)
    {
        Provider.ResetHint(person, ResetType.ClearAndNotify);
    }

    public override void OnPersonFactChanged(TaldaTor.Shared.Interfaces.IPerson person, TaldaTor.Shared.Interfaces.FactTypeID factTypeId, bool isPreferred)
    {
        // Facts that are not preferred never cause a reset here.
        if (!isPreferred)
            return;

        switch (factTypeId)
        {
            case FactTypeID.BirthName:
            case FactTypeID.GivenName:
            case FactTypeID.SurName:
            case FactTypeID.Living:
                Provider.ResetHint(person, ResetType.ClearAndNotify);
                break;
            case FactTypeID.BirthDate:
                Provider.ResetHint(person, ResetType.ClearAndNotifyOnlySelf);
                break;
            default:
                break;
        }
    }

    public override void OnHintStatusChanged(HintProvider provider, IPerson person)
    {
        if (IsMyProvider(provider))
            Provider.ResetHint(person, ResetType.NotifyOnly);
    }

    public override HintProvideFlag Flag => HintProvideFlag.BirthDate;
}
