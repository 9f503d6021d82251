using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers
{
	/// <summary>
	/// The ancestry document observer.
	/// </summary>
	internal class AncestryDocumentObserver : BaseProviderDocumentObserver
	{
		/// <summary>
		/// Init a new instance of <see cref="AncestryDocumentObserver"/>.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		public AncestryDocumentObserver(BaseHintProvider provider)
			: base(provider)
		{
		}

		/// <summary>
		/// The event occured when hint status has been changed.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		/// <param name="person">The person data.</param>
		public override void OnHintStatusChanged(HintProvider provider, IPerson person)
		{
			if (IsMyProvider(provider))
			{
				Provider.ResetHint(person, ResetType.ClearAndNotify);
			}
		}
	}
}
