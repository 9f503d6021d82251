/*
 * Refreshes the search service's provider list and returns its task, letting hint handlers await
 * it before forcing a provider.
 */
using FTM.Shared.Controls.ResearchService;
using Microsoft.Practices.SmartClient.Library;
using System.Threading.Tasks;

namespace FTM.Research
{
    public partial class ModuleController : WorkItemController
    {

        #region Update Search Providers
        private Task UpdateSearchProviders()
        {
            return WorkItem.Services.Get<ISearchService>(true).GetProvidersAsync();
        }
        #endregion

    }
}
