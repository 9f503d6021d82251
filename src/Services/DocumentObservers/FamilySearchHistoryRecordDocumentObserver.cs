/*
 * Observer that keeps all base reactions except outside-model changes, which it ignores, so those
 * changes never reset it whatever flag they carry.
 */
using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers;

class FamilySearchHistoryRecordDocumentObserver : BaseProviderDocumentObserver
{
    public FamilySearchHistoryRecordDocumentObserver(BaseHintProvider provider) : base(provider)
    {
    }

    public override void OnPersonsChangedOutsideModel(IPerson person, HintProvideFlag providerFlag)
    {
    }

    public override HintProvideFlag Flag => HintProvideFlag.BirthDate;
}
