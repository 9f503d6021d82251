/*
 * Clears a person's hints when the person is added or a preferred name, birth, spouse, death or
 * sex fact changes; status changes from its own provider only re-notify.
 */
using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers
{
	internal class FamilySearchDocumentObserver : BaseProviderDocumentObserver
	{
		public FamilySearchDocumentObserver(BaseHintProvider provider)
			: base(provider)
		{
		}

		public override void OnPersonAdded(IPerson person)
		{
			Provider.ResetHint(person, ResetType.ClearAndNotify);
		}

		public override void OnPersonFactChanged(IPerson person, FactTypeID factTypeId, bool isPreferred)
		{
			// Edits to non-preferred facts leave hints untouched.
			if (!isPreferred)
			{
				return;
			}

			// Fact types not listed here cause no reset.
			switch (factTypeId)
			{
				case FactTypeID.Name:
				case FactTypeID.Birth:
				case FactTypeID.Spouse:
				case FactTypeID.Death:
					Provider.ResetHint(person, ResetType.ClearAndNotify);
					break;
				case FactTypeID.Sex:
					Provider.ResetHint(person, ResetType.ClearAndNotifyOnlySelf);
					break;
			}
		}

		/// <summary>
		/// Same NotifyOnly reset as the base class, applied for its own provider.
		/// </summary>
		public override void OnHintStatusChanged(HintProvider provider, IPerson person)
		{
			if (IsMyProvider(provider))
			{
				Provider.ResetHint(person, ResetType.NotifyOnly);
			}
		}
	}
}
