using System.Collections.Generic;

using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using FTM.Research.BusinessEntities;
using System.Web;

namespace FTM.Research
{
    public static class SearchManager
    {
        /// <summary>
        /// person must not be null. When includeSources is true, person must also be an
        /// ICitationContainer, or the cast yields null and reading Citations throws.
        /// </summary>
        public static SearchCriteria BuildSearchCriteria(IPerson person, bool includeSources)
        {
            SearchCriteria criteria = new SearchCriteria();
            criteria.FocusPerson = person.ID;

            Clan clan = new Clan();
            criteria.AddPerson(person);
            clan.AddMember(new ClanMember("I", person.ID));

            // father
            if (person.Father != null)
            {
                criteria.AddPerson(person.Father);
                clan.AddMember(new ClanMember("F", person.Father.ID));
            }

            // mother
            if (person.Mother != null)
            {
                criteria.AddPerson(person.Mother);
                clan.AddMember(new ClanMember("M", person.Mother.ID));
            }

            // spouse
            if (person.Spouse != null)
            {
                IPerson spouse = person.Spouse;
                string type;
                // The spouse's role code comes from their sex: H for male, W for female, and E for
                // any other value.
                if (spouse.Sex == Sex.Male)
                {
                    type = "H";
                }
                else if (spouse.Sex == Sex.Female)
                {
                    type = "W";
                }
                else
                {
                    type = "E";
                }
                criteria.AddPerson(spouse);
                clan.AddMember(new ClanMember(type, spouse.ID));
            }

            criteria.Clan = clan;

            if (includeSources)
            {
                ICitationContainer pWC = person as ICitationContainer;
                // Citations whose PID is not valid are left out; the rest are copied into an
                // array.
                criteria.Citations = new List<ICitation>( pWC.Citations.FindAll((ICitation c) => { return c.PID.IsValid; }
                    ) ).ToArray();
            }

            return criteria;

        }

    }
}
