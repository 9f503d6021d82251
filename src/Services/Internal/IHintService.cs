using System.Collections.Generic;
using FTM.Research.Services.HintStorage;
using FTM.Research.Views.SearchView;
using FTM.Shared.Interfaces.Models;
using TaldaTor.Shared.Interfaces;
using FTM.UI.Common;

namespace FTM.Research.Services.Internal
{
	/// <summary>
	/// Internal hint-service contract that only exposes its document observers, as an enumerable
	/// that callers can walk but cannot change.
	/// </summary>
	internal interface IHintService
	{
		IEnumerable<IHintProviderDocumentObserver> HintProviderDocumentObservers { get; }
    }
}
