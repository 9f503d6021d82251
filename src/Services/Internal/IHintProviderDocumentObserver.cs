/*
 * Internal callback contract through which observers hear about people being added, deleted,
 * selected or changed in the document, and about hints loading or changing status for a provider.
 * Each observer also reports its own HintProvideFlag.
 */
using FTM.Research.Views.SearchView;
using FTM.Shared.Services;
using FTM.Search.SearchData;
using TaldaTor.Shared.Interfaces;
using FTM.UI.Common;

namespace FTM.Research.Services.Internal
{
	internal interface IHintProviderDocumentObserver
	{
		void OnPersonDeleting(IPerson person);
		void OnPersonAdded(IPerson person);
		void OnPersonsChangedOutsideModel(IPerson person, HintProvideFlag provideFlag);
		void OnPersonFactChanged(IPerson person, FactTypeID factTypeId, bool isPreferred);
		void OnPersonSelected(IPerson person, bool isForceUpdate);
		void OnHintLoadedForResearch(HintProvider provider, IPerson person);
		void OnHintStatusChanged(HintProvider provider, IPerson person);
		HintProvideFlag Flag { get; }
	}
}
