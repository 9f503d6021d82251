using System;
using System.Collections.Generic;
using FTM.Research.Services.Internal;
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services.DocumentObservers
{
	/// <summary>
	/// The hint document observer.
	/// </summary>
	internal class HintDocumentObserver : IDisposable
	{
		/// <summary>
		/// Init a new instance of <see cref="HintDocumentObserver"/>.
		/// </summary>
		/// <param name="hintService">The hint service.</param>
		internal HintDocumentObserver(IHintService hintService)
		{
			_hintService = hintService;
		}

		/// <summary>
		/// Changes the current working document.
		/// </summary>
		/// <remarks>This resubscribes all the research doc's events.</remarks>
		public WorkItem WorkItem
		{
			set
			{
				Unsubscribe(_workItem);

				_workItem = value;

				Subscribe(_workItem);
			}
		}

		/// <summary>
		/// Attaches the event when a person is deleting.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnPersonDeleting(object sender, EventArgs<IPerson> e)
		{
			foreach (var observer in _hintService.HintProviderDocumentObservers)
			{
				observer.OnPersonDeleting(e.Data);
			}
		}

		/// <summary>
		/// Attaches the event when a person is added.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnPersonAdded(object sender, EventArgs<IPerson> e)
		{
			foreach (var observer in _hintService.HintProviderDocumentObservers)
			{
				observer.OnPersonAdded(e.Data);
			}
		}

		/// <summary>
		/// Attaches the event when a <see cref="IPerson"/> or <see cref="IRelationship"/> fact change deleted.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnPersonFactDeleted(object sender, EventArgs<Tuple<FactData, IFactContainer, bool>> e)
		{
			var (data, factContainer, isPreferred) = e.Data;
			var factType = data.Type.ID;
			if (factContainer is IPerson person)
			{
				foreach (var observer in _hintService.HintProviderDocumentObservers)
				{
					observer.OnPersonFactChanged(person, factType, isPreferred);
				}
			}
			else if (factContainer is IRelationship relationship)
			{
				foreach (var observer in _hintService.HintProviderDocumentObservers)
				{
					if (relationship.Primary != null)
						observer.OnPersonFactChanged(relationship.Primary, factType, isPreferred);
					if (relationship.Secondary != null)
						observer.OnPersonFactChanged(relationship.Secondary, factType, isPreferred);
				}
			}
		}

		/// <summary>
		/// Attaches the event when a <see cref="IPerson"/> or <see cref="IRelationship"/> fact change added.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnPersonFactChanged(object sender, EventArgs<IFact> e)
		{
			if (!(e.Data is IOwned owned)) return;

			var factType = e.Data.Type.ID;
			var owner = owned.Owner;
			if (owner is IPerson person)
			{
				foreach (var observer in _hintService.HintProviderDocumentObservers)
				{
					observer.OnPersonFactChanged(person, factType, e.Data.IsPreferred);
				}
			}
			else if (owner is IRelationship relationship)
			{
				foreach (var observer in _hintService.HintProviderDocumentObservers)
				{
					if (relationship.Primary != null)
						observer.OnPersonFactChanged(relationship.Primary, factType, e.Data.IsPreferred);
					if (relationship.Secondary != null)
						observer.OnPersonFactChanged(relationship.Secondary, factType, e.Data.IsPreferred);
				}
			}
		}

		/// <summary>
		/// Attaches the event when a <see cref="IPerson"/> name changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnPersonNameChanged(object sender, EventArgs<IPerson> e)
		{
			foreach (var observer in _hintService.HintProviderDocumentObservers)
			{
				observer.OnPersonFactChanged(e.Data, FactTypeID.Name, true);
			}
		}

		/// <summary>
		/// Attaches the event when a hint is completely loaded.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnHintLoadedForResearch(object sender, EventArgs<(HintProvider, IPerson)> e)
		{
			var (provider, person) = e.Data;
			foreach (var observer in _hintService.HintProviderDocumentObservers)
			{
				observer.OnHintLoadedForResearch(provider, person);
			}
		}

		/// <summary>
		/// Attaches the event when a <see cref="IPerson"/> selected.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnPersonSelected(object sender, EventArgs<Tuple<IPerson, bool>> e)
		{
			var (person, isForceUpdate) = e.Data;
			foreach (var observer in _hintService.HintProviderDocumentObservers)
			{
				observer.OnPersonSelected(person, isForceUpdate);
			}
		}

		/// <summary>
		/// Attaches the event when a hint status changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnHintStatusChanged(object sender, EventArgs<(HintProvider, IPerson)> e)
		{
			var (provider, person) = e.Data;
			foreach (var observer in _hintService.HintProviderDocumentObservers)
			{
				observer.OnHintStatusChanged(provider, person);
			}
		}

		/// <summary>
		/// Attaches the event when a <see cref="IPerson"/> changed outside model.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		public void OnPersonsChangedOutsideModel(object sender, EventArgs<IEnumerable<IPerson>> e)
		{
			foreach (var observer in _hintService.HintProviderDocumentObservers)
			{
				foreach (var person in e.Data)
				{
					observer.OnPersonsChangedOutsideModel(person);
				}
			}
		}

		private void Subscribe(WorkItem workItem)
		{
			if (workItem is null)
			{
				return;
			}

			_workItem.EventTopics["PersonDeleting"].AddSubscription(this, nameof(OnPersonDeleting), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["PersonAdded"].AddSubscription(this, nameof(OnPersonAdded), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["PersonFactDeleted"].AddSubscription(this, nameof(OnPersonFactDeleted), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["PersonFactAdded"].AddSubscription(this, nameof(OnPersonFactChanged), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["FactChanged"].AddSubscription(this, nameof(OnPersonFactChanged), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["PersonNameChanged"].AddSubscription(this, nameof(OnPersonNameChanged), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["PersonSelected"].AddSubscription(this, nameof(OnPersonSelected), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["HintLoadedForResearch"].AddSubscription(this, nameof(OnHintLoadedForResearch), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["HintStatusChanged"].AddSubscription(this, nameof(OnHintStatusChanged), _workItem, ThreadOption.UserInterface);
			_workItem.EventTopics["PersonsChangedOutsideModel"].AddSubscription(this, nameof(OnPersonsChangedOutsideModel), _workItem, ThreadOption.UserInterface);
		}

		private void Unsubscribe(WorkItem workItem)
		{
			if (workItem is null)
			{
				return;
			}

			_workItem.EventTopics["PersonDeleting"].RemoveSubscription(this, nameof(OnPersonDeleting));
			_workItem.EventTopics["PersonAdded"].RemoveSubscription(this, nameof(OnPersonAdded));
			_workItem.EventTopics["PersonFactDeleted"].RemoveSubscription(this, nameof(OnPersonFactDeleted));
			_workItem.EventTopics["PersonFactAdded"].RemoveSubscription(this, nameof(OnPersonFactChanged));
			_workItem.EventTopics["FactChanged"].RemoveSubscription(this, nameof(OnPersonFactChanged));
			_workItem.EventTopics["PersonNameChanged"].RemoveSubscription(this, nameof(OnPersonNameChanged));
			_workItem.EventTopics["PersonSelected"].RemoveSubscription(this, nameof(OnPersonSelected));
			_workItem.EventTopics["HintLoadedForResearch"].RemoveSubscription(this, nameof(OnHintLoadedForResearch));
			_workItem.EventTopics["HintStatusChanged"].RemoveSubscription(this, nameof(OnHintStatusChanged));
			_workItem.EventTopics["PersonsChangedOutsideModel"].RemoveSubscription(this, nameof(OnPersonsChangedOutsideModel));
		}

		public void Dispose()
		{
			WorkItem = null;
		}

		private readonly IHintService _hintService;

		private WorkItem _workItem;
	}
}
