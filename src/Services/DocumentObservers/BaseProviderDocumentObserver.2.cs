using System.Runtime.CompilerServices;
using FTM.Research.Services.Internal;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers
{
	/// <summary>
	/// The hint provider document observer base class.
	/// </summary>
	internal class BaseProviderDocumentObserver : IHintProviderDocumentObserver
	{
		/// <summary>
		/// Init a new instance of <see cref="BaseProviderDocumentObserver"/>.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		protected BaseProviderDocumentObserver(BaseHintProvider provider)
		{
			Provider = provider;
		}

		/// <summary>
		/// Gets a hint provider.
		/// </summary>
		protected BaseHintProvider Provider { get; }

		/// <summary>
		/// The event occured when a person is deleting.
		/// </summary>
		/// <param name="person">The person data.</param>
		public virtual void OnPersonDeleting(IPerson person)
		{
			Provider.ResetHint(person, ResetType.ClearAndNotify);
		}

		/// <summary>
		/// The event occured when a person is added.
		/// </summary>
		/// <param name="person">The person data.</param>
		public virtual void OnPersonAdded(IPerson person)
		{
		}

		/// <summary>
		/// The event occured when a person's changed outside model.
		/// </summary>
		/// <param name="person">The person data.</param>
		public virtual void OnPersonsChangedOutsideModel(IPerson person)
		{
			Provider.ResetHint(person, ResetType.ClearAndNotify);
		}

		/// <summary>
		/// The event occured when a <see cref="IPerson"/> fact changed.
		/// </summary>
		/// <param name="person">The person data.</param>
		/// <param name="factTypeId">Fact Type id.</param>
		/// <param name="isPreferred">Preferred Fact.</param>
		public virtual void OnPersonFactChanged(IPerson person, FactTypeID factTypeId, bool isPreferred)
		{
		}

		/// <summary>
		/// The event occured when a <see cref="IPerson"/> selected.
		/// </summary>
		/// <param name="person">The person data.</param>
		/// <param name="isForceUpdate">Update view only.</param>
		public void OnPersonSelected(IPerson person, bool isForceUpdate)
		{
			if (isForceUpdate)
			{
				Provider.ResetHint(person, ResetType.NotifyOnly);
			}
		}

		/// <summary>
		/// The event occured when a hint's loaded for model.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		/// <param name="person">The person data.</param>
		public virtual void OnHintLoadedForResearch(HintProvider provider, IPerson person)
		{
		}

		/// <summary>
		/// The event occured when hint status has been changed.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		/// <param name="person">The person data.</param>
		public virtual void OnHintStatusChanged(HintProvider provider, IPerson person)
		{
			if (IsMyProvider(provider))
			{
				Provider.ResetHint(person, ResetType.NotifyOnly);
			}
		}

		/// <summary>
		/// Indicates that the <paramref name="provider"/> is my provider.
		/// </summary>
		/// <param name="provider">The hint provider.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected bool IsMyProvider(HintProvider provider)
		{
			return provider == Provider.HintProvider;
		}
	}
}
