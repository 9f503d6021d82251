/*
 * Unlike the base class, clears and re-notifies a person's hints when its own provider reports a
 * hint status change.
 */
using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers
{
	internal class AncestryHintCountDocumentObserver : BaseProviderDocumentObserver
	{
		public AncestryHintCountDocumentObserver(BaseHintProvider provider)
			: base(provider)
		{
		}

		public override void OnHintStatusChanged(HintProvider provider, IPerson person)
		{
			// Status changes from other providers are ignored.
			if (IsMyProvider(provider))
			{
				Provider.ResetHint(person, ResetType.ClearAndNotify);
			}
		}
	}
}
