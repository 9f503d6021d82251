using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers
{
	/// <summary>
	/// The findmypast document observer.
	/// </summary>
	internal class FindmypastDocumentObserver : BaseProviderDocumentObserver
	{
		/// <summary>
		/// Init a new instance of <see cref="FindmypastDocumentObserver"/>.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		public FindmypastDocumentObserver(BaseHintProvider provider)
			: base(provider)
		{
		}

		/// <summary>
		/// The event occured when a hint's loaded for model.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		/// <param name="person">The person data.</param>
		public override void OnHintLoadedForResearch(HintProvider provider, IPerson person)
		{
			if (IsMyProvider(provider))
			{
				Provider.ResetHint(person, ResetType.ClearAndNotify);
			}
		}
	}
}
