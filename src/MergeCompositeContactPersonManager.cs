/*
 * Routes record-linking person requests across two data sources by loading a family-tree person
 * manager and a contact manager from child configuration elements, then dispatching on each source
 * record's database id. Family lookups go to the family-tree manager alone. Statistics collection
 * and disposal go to both managers, family-tree first.
 */
using System.Collections.Generic;
using System.Xml;
using RecordLinkingFramework;

namespace FTM.Research
{
    public class MergeCompositeContactPersonManager : ICompositeContactPersonManager
    {
        public MergeCompositeContactPersonManager(XmlElement configElement, ComponentManager componentManager)
        {
            // Each child element is passed to ComponentManager.LoadComponent and the result is
            // cast to the expected interface, so a loaded component of another type fails here
            // with an invalid cast.
            XmlElement pmConfig = (XmlElement)configElement.SelectSingleNode("./personManager");
            XmlElement cmConfig = (XmlElement)configElement.SelectSingleNode("./contactManager");

            PersonManager = (IFtmPersonManager)ComponentManager.LoadComponent(pmConfig, componentManager);
            ContactManager = (IContactPersonManager)ComponentManager.LoadComponent(cmConfig, componentManager);
        }

        public IFtmPersonManager PersonManager { get; }
        public IContactPersonManager ContactManager { get; }

        public void GetStatistics(List<ComponentStatistic> statistics)
        {
            PersonManager.GetStatistics(statistics);
            ContactManager.GetStatistics(statistics);
        }

        public Person GetPerson(ConsolidationTable consolidationTable, SourceRecord source)
        {
            // Database id 1 selects family-tree people and 2 selects contacts; any other id
            // returns null instead of throwing.
            switch (source.DbId)
            {
                    case 1: return PersonManager.GetPerson(consolidationTable, source);
                    case 2: return ContactManager.GetPerson(consolidationTable, source);
                    default: return null;
            }
        }

        public FamilyRelation GetFamily(FamilyId familyId)
        {
            // Contacts carry no family structure here, so only the family-tree side answers family
            // queries.
            return PersonManager.GetFamily(familyId);
        }

        public void Dispose()
        {
            PersonManager.Dispose();
            ContactManager.Dispose();
        }
    }
}
