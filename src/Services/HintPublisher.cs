/*
 * Tells the rest of the application that a person's hints changed. It fires the global
 * "PersonHintChanged" topic of the assigned work item with the provider and person id as a tuple.
 */
using System;
using FTM.Services.Data;
using FTM.Services.Research;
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
            // Without a WorkItem, or without that topic, nothing is fired.
            var eventTopic = WorkItem?.EventTopics["PersonHintChanged"];
            if (eventTopic is MyEventTopic topic)
                topic.SkipFiringChainWarning = true;
            eventTopic?.Fire(this, new EventArgs<(HintProvider provider, PersonID personId)>((provider, personId)), WorkItem, PublicationScope.Global);
        }
    }
}
