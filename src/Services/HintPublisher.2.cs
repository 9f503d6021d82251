/*
 * Announces that a person's hint from a given provider has changed by firing the global
 * "PersonHintChanged" event topic of the work item, passing a tuple of provider and person id.
 * When no work item is set, nothing is fired.
 */
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services
{
    internal class HintPublisher : IHintPublisher
    {
        public WorkItem WorkItem { private get; set; }

        public void OnHintChanged(HintProvider provider, PersonID personId)
        {
            var eventTopic = WorkItem?.EventTopics["PersonHintChanged"];

            if (eventTopic is MyEventTopic myEventTopic)
            {
                myEventTopic.SkipFiringChainWarning = true;
            }

            eventTopic?.Fire(this, new EventArgs<(HintProvider provider, PersonID personId)>((provider, personId)), WorkItem,
                PublicationScope.Global);
        }
    }
}
