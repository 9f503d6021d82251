/*
 * Converts the app's person, date and relationship model into the search service's Person, Spouse,
 * Parent and FMPSearchRequest shapes. ToFmpPerson is the building block reused for fathers,
 * mothers, children and siblings. ToFmpFormat and ToFmpGender flatten dates and sex into the
 * service's encodings. Each entry point returns null for a null person, and empty child or sibling
 * lists are sent as null rather than as empty lists.
 */
using TaldaTor.Shared.Interfaces;
using Sync.ATM3.FMP.Model;
using System.Collections.Generic;
using System.Linq;


namespace FTM.Research.Views.SearchView
{
    public static class FMPPersonExtensions
    {
        /// <summary>
        /// Builds the year, then a two-digit month, then a two-digit day, padding single digits
        /// with a leading zero and using 00 for a missing part. For example, year 1850, month 3 and
        /// no day give 18500300. The year is written with its plain ToString and gets no padding.
        /// </summary>
        public static string ToFmpFormat(this IDate dateTime)
        {
            if (dateTime == null)
            {
                return null;
            }

            string year = dateTime.Year.ToString();
            string month = dateTime.Month != null ? dateTime.Month.Value > 9 ? dateTime.Month.Value.ToString() : dateTime.Month.Value.ToString().Insert(0, "0") : "00";
            string day = dateTime.Day != null ? dateTime.Day.Value > 9 ? dateTime.Day.Value.ToString() : dateTime.Day.Value.ToString().Insert(0, "0") : "00";
            return year + month + day;
        }

        public static Person ToFmpPerson(this IPerson person)
        {
            if (person == null)
            {
                return null;
            }
            Person fmpPerson = new Person
            {
                GivenNames = person.Name?.GivenName,
                Surnames = person.Name?.FamilyName,
                BirthDate = person.Birth?.Date.ToFmpFormat(),
                BirthPlace = person.Birth?.Place?.Name?.ToString(),
                DeathDate = person.Death?.Date.ToFmpFormat(),
                DeathPlace = person.Death?.Place?.Name?.ToString()
            };
            fmpPerson.Gender = person.Sex.ToFmpGender();
            return fmpPerson;
        }

        public static Spouse ToFmpSpouse(this IPerson person, IRelationship relationship)
        {
            if (person == null)
            {
                return null;
            }
            // relationship is read without a null check, so callers must pass one. Only the first
            // marriage fact is used.
            IFact marriageFact = relationship.Facts.FindAll(FactTypeCatalog.MarriageFactTypeId).FirstOrDefault();
            List<Person> childs = relationship.GetChildren()?.Select(child => child.Person.ToFmpPerson()).ToList();
            var spouse = new Spouse(givenNames: person.Name?.GivenName,
                surnames: person.Name?.FamilyName,
                childs: childs){
                BirthDate = person.Birth?.Date.ToFmpFormat(),
                BirthPlace = person.Birth?.Place?.Name?.ToString(),
                DeathDate = person.Death?.Date.ToFmpFormat(),
                DeathPlace = person.Death?.Place?.Name?.ToString(),
                Gender = person.Sex.ToFmpGender(),
                MarriageDate = marriageFact?.Date.ToFmpFormat(),
                MarriagePlace = marriageFact?.Place?.Name?.ToString(),
                Childs = childs?.Any() == true ? childs : null
            };
            return spouse;
        }

        public static Parent ToFmpParent(this IPerson person)
        {
            if (person == null)
            {
                return null;
            }
            var parent = new Parent
            {
                Father = person.Father?.ToFmpPerson(),
                Mother = person.Mother?.ToFmpPerson()
            };

            // Finds the parents' marriage through the father's first relationship whose secondary
            // partner has the mother's ID.
            IRelationship marriageRelationship = person.Father?.GetRelationships()?.FirstOrDefault(r => r.Secondary?.ID == person.Mother?.ID);
            IFact marriageFact = marriageRelationship?.Facts.FindAll(FactTypeCatalog.MarriageFactTypeId).FirstOrDefault();
            parent.MarriageDate = marriageFact?.Date.ToFmpFormat();
            parent.MarriagePlace = marriageFact?.Place?.Name?.ToString();
            System.Collections.Generic.List<Person> siblings = person.GetParents()?.SelectMany(p => p.GetChildren())?.Where(child => child.Person.ID != person.ID).Select(child => child.Person.ToFmpPerson()).ToList();
            parent.Siblings = siblings?.Any() == true ? siblings : null;
            // A Parent with neither a father nor a mother is discarded; siblings or marriage data
            // alone do not keep it.
            return parent.Father == null && parent.Mother == null ? null : parent;
        }

            /// <summary>
            /// Encodes sex as 1 for male, 2 for female and 0 for any other value.
            /// </summary>
            public static int ToFmpGender(this Sex personSex)
        {
            switch (personSex)
            {
                case Sex.Male:
                    return 1;
                case Sex.Female:
                    return 2;
                default:
                    return 0;
            }
        }

        public static FMPSearchRequest ToFMPSearchRequest(this IPerson person)
        {
            if (person == null)
            {
                return null;
            }

            // Only years go into the birth and death ranges, and the location is the birth place;
            // exact dates and the death place are not sent.
            FMPSearchRequest request = new FMPSearchRequest
            {
                FirstName = person.Name?.GivenName,
                LastName = person.Name?.FamilyName,
                Birth = person.Birth == null ? null : new FMPYearRange { Year = person.Birth.Date?.Year },
                Death = person.Death == null ? null : new FMPYearRange { Year = person.Death.Date?.Year },
                Where = person.Birth?.Place?.Name?.ToString()
            };
            return request;
        }
    }
}
