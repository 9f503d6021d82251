/*
 * Keeps one hint provider for each of Ancestry, FamilySearch and Findmypast, and routes hint
 * requests, provider lookups and enabled-state changes through them. WorkItem is injected as a
 * service dependency and must be set before Initialize, because providers are built from the work
 * item current at that moment together with one shared HintPublisher. The WorkItem setter also
 * passes the work item to the publisher and the document observer. Before Initialize the provider
 * map is empty, so lookups return null. Dispose unhooks and disposes every provider and then drops
 * the map.
 */
using FTM.Research.Services.DocumentObservers;
using FTM.Research.Services.Internal;
using FTM.Services.Research;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FTM.Research.Services
{
    /// <summary>
    /// This service centrally handles different HintProviders
    /// </summary>
    public class HintService : Shared.Services.IHintService, Internal.IHintService, IDisposable
    {
        #region Fields

        private WorkItem _workItem;
        /// <summary>
        /// Starts empty so that lookups made before Initialize find nothing and return null instead
        /// of failing.
        /// </summary>
        private IDictionary<HintProvider, IHintProvider> _providers = new Dictionary<HintProvider, IHintProvider>();
        /// <summary>
        /// One publisher is shared by every provider that InitProviders creates.
        /// </summary>
        private readonly HintPublisher _hintPublisher;
        private readonly HintDocumentObserver _hintDocumentObserver;

        #endregion

        #region Constructors

        [InjectionConstructor]
        public HintService()
        {
            _hintPublisher = new HintPublisher();
            // The observer receives this service, which exposes the providers' document observers
            // through Internal.IHintService.
            _hintDocumentObserver = new HintDocumentObserver(this);
        }

        #endregion

        #region Eventhandling

        /// <summary>
        /// Event, which is raised when a HintProvider reports a change of its enabled state
        /// </summary>
        public event EventHandler<HintProvider> IsEnabledChanged;

        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes the HintService by creating service instances of HintProviders
        /// </summary>
        public void Initialize()
        {
            // ToDictionary enumerates the lazy iterator to the end, so the providers are actually
            // constructed and subscribed here. Each call builds a fresh set of providers, and the
            // three distinct keys keep ToDictionary from throwing on duplicates.
            _providers = InitProviders().ToDictionary(x => x.Key, x => x.Value);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the root work item, which is passed on to the document observer and the publisher
        /// </summary>
        [ServiceDependency]
        public WorkItem WorkItem
        {
            get => _workItem;
            // Providers that already exist are not updated by this setter; they keep the work item
            // they were given at Initialize.
            set
            {
                _workItem = value;
                _hintDocumentObserver.WorkItem = _workItem;
                _hintPublisher.WorkItem = _workItem;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// As an iterator, this body runs only while its result is enumerated. Each provider is
        /// created and subscribed just before it is yielded.
        /// </summary>
        private IEnumerable<KeyValuePair<HintProvider, IHintProvider>> InitProviders()
        {
            var ancHintProvider = new AncestryHintProvider(WorkItem, _hintPublisher);
            ancHintProvider.IsEnabledChanged += HintProvider_IsEnabledChanged;
            yield return new KeyValuePair<HintProvider, IHintProvider>(HintProvider.Ancestry, ancHintProvider);

            var fsHintProvider = new FamilySearchHintProvider(WorkItem, _hintPublisher);
            fsHintProvider.IsEnabledChanged += HintProvider_IsEnabledChanged;
            yield return new KeyValuePair<HintProvider, IHintProvider>(HintProvider.FamilySearch, fsHintProvider);

            var fmpHintProvider = new FindmypastProvider(WorkItem, _hintPublisher);
            fmpHintProvider.IsEnabledChanged += HintProvider_IsEnabledChanged;
            yield return new KeyValuePair<HintProvider, IHintProvider>(HintProvider.Findmypast, fmpHintProvider);
        }

        /// <summary>
        /// Re-raises with the provider as sender and its HintProvider value, so subscribers can
        /// tell which provider changed.
        /// </summary>
        private void HintProvider_IsEnabledChanged(object sender, HintProvider e)
        {
            IsEnabledChanged?.Invoke(sender, e);
        }

        #endregion

        #region Interface implementations

        public Task<Hint> GetHintAsync(HintProvider provider, IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool countOnly = false)
        {
            // An unknown provider, or any request made before Initialize, yields a completed task
            // holding null rather than an exception.
            if (!_providers.TryGetValue(provider, out var hintProvider))
            {
                return Task.FromResult(null as Hint);
            }

            // The fourth argument is always false on this path; countOnly is passed through
            // unchanged.
            return hintProvider.GetHintAsync(person, hintPriority, hintRequestSource, false, countOnly);
        }

        /// <summary>
        /// OfType skips providers that don't derive from BaseHintProvider, and the observers of the
        /// remaining providers are flattened into one sequence.
        /// </summary>
        IEnumerable<Internal.IHintProviderDocumentObserver> Internal.IHintService.HintProviderDocumentObservers => _providers.Values.OfType<BaseHintProvider>().SelectMany(x => x.DocumentObservers);

        /// <summary>
        /// Returns the requested provider
        /// </summary>
        /// <param name="provider">HintProvider</param>
        /// <returns></returns>
        public IHintProvider GetHintProvider(HintProvider provider)
        {
            // The null check covers calls made after Dispose, when the map is gone.
            if (_providers == null || !_providers.TryGetValue(provider, out var hintProvider)) return null;
            else return hintProvider;
        }

        public IHintResearchProvider GetHintResearchProvider(HintProvider provider)
        {
            // Returns null when the provider is missing or doesn't implement
            // IHintResearchProvider.
            return GetHintProvider(provider) as IHintResearchProvider;
        }

        /// <summary>
        /// Checks every enum value; a value without a provider counts as disabled. The query is
        /// re-evaluated each time it is enumerated.
        /// </summary>
        public IEnumerable<HintProvider> EnabledHintProviders => Enum.GetValues(typeof(HintProvider)).Cast<HintProvider>().Where(hintProvider => GetHintProvider(hintProvider)?.IsEnabled() ?? false);

        #endregion

        #region Explizite IDisposable-Methodenimplementierung

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _providers != null)
            {
                foreach (var provider in _providers.Values.ToList()) // copy to a list to avoid 'Collection was modified'-exceptions while disposing
                {
                    // Unhooking comes first, so an enabled-state change raised while the provider
                    // is disposed is not forwarded.
                    provider.IsEnabledChanged -= HintProvider_IsEnabledChanged;
                    ((IDisposable)provider).Dispose();
                }
                _hintDocumentObserver.Dispose();
                _providers?.Clear();
                // Afterwards GetHintProvider returns null, and a repeated Dispose skips this
                // block.
                _providers = null;
            }
        }

        #endregion
    }
}
