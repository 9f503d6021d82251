using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers
{
	/// <summary>
	/// The fs history records document observer.
	/// </summary>
	internal class FamilySearchHistoryRecordDocumentObserver : BaseProviderDocumentObserver
	{
		/// <summary>
		/// Init a new instance of <see cref="FamilySearchHistoryRecordDocumentObserver"/>.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		public FamilySearchHistoryRecordDocumentObserver(BaseHintProvider provider)
			: base(provider)
		{
		}

		/// <summary>
		/// The event occured when a person's changed outside model.
		/// </summary>
		/// <param name="person">The person data.</param>
		public override void OnPersonsChangedOutsideModel(IPerson person)
		{
		}
	}
}
