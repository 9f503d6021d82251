/*
 * Converts tree people, dates and sexes into FMP model objects and search requests. ToFmpPerson is
 * the building block: ToFmpSpouse and ToFmpParent call it for children, parents and siblings.
 * ToFmpFormat and ToFmpGender supply each person's dates and gender code. Null input people yield
 * null rather than empty objects.
 */
using System.Linq;
using TaldaTor.Shared.Interfaces;
using Sync.ATM3.FMP.Model;

namespace FTM.Research.Views.SearchView
{
    public static class FMPPersonExtensions
    {
        /// <summary>
        /// Because this is an extension method, a null date reaches here and returns null. That is
        /// why callers can write Birth?.Date.ToFmpFormat() without checking Date.
        /// </summary>
        public static string ToFmpFormat(this IDate dateTime)
        {
            if (dateTime == null)
                return null;

            var year = dateTime.Year.ToString();
            // Month and day are padded to two digits, and a missing part becomes "00". For
            // example, year 1875, month 3 and no day give "18750300".
            var month = dateTime.Month.HasValue
                ? dateTime.Month.Value > 9
                    ? dateTime.Month.Value.ToString()
                    : dateTime.Month.Value.ToString().Insert(0, "0")
                : "00";
            var day = dateTime.Day.HasValue
                ? dateTime.Day.Value > 9
                    ? dateTime.Day.Value.ToString()
                    : dateTime.Day.Value.ToString().Insert(0, "0")
                : "00";

            return year + month + day;
        }

        public static Person ToFmpPerson(this IPerson person)
        {
            if (person == null)
                return null;

            var personFmp = new Person() {
                GivenNames = person.Name?.GivenName,
                Surnames = person.Name?.FamilyName,
                BirthDate = person.Birth?.Date.ToFmpFormat(),
                BirthPlace = person.Birth?.Place?.Name?.ToString(),
                DeathDate = person.Death?.Date.ToFmpFormat(),
                DeathPlace = person.Death?.Place?.Name?.ToString(),
                Gender = person.Sex.ToFmpGender()
            };
            return personFmp;
        }

        /// <summary>
        /// The spouse's own fields come from person. Marriage data and children come from
        /// relationship, which is used without a null check.
        /// </summary>
        public static Spouse ToFmpSpouse(this IPerson person, IRelationship relationship)
        {
            if (person == null)
                return null;

            // Only the first marriage fact is used, if there are several.
            var marriageFact = relationship.Facts.FindAll(FactTypeID.Marriage).FirstOrDefault();
            var childrenList = relationship.GetChildren()?.Select(child => ToFmpPerson(child.Person)).ToList();

            var spouse = new Spouse() {
                GivenNames = person.Name?.GivenName,
                Surnames = person.Name?.FamilyName,
                BirthDate = person.Birth?.Date.ToFmpFormat(),
                BirthPlace = person.Birth?.Place?.Name?.ToString(),
                DeathDate = person.Death?.Date.ToFmpFormat(),
                DeathPlace = person.Death?.Place?.Name?.ToString(),
                Gender = person.Sex.ToFmpGender(),
                MarriageDate = marriageFact?.Date.ToFmpFormat(),
                MarriagePlace = marriageFact?.Place?.Name?.ToString(),
                Childs = childrenList != null && childrenList.Any() ? childrenList : null,
            };

            return spouse;
        }

        public static Parent ToFmpParent(this IPerson person)
        {
            if (person == null)
                return null;

            var parent = new Parent() {
                Father = person.Father?.ToFmpPerson(),
                Mother = person.Mother?.ToFmpPerson(),
            };

            // The parents' marriage is taken from the first of the father's relationships whose
            // Secondary ID equals the mother's ID. If there is no father, or no such relationship,
            // both marriage fields stay null.
            var marriageFact = person.Father?.GetRelationships()?.FirstOrDefault(r => r.Secondary?.ID == person.Mother?.ID)?.Facts.FindAll(FactTypeID.Marriage).FirstOrDefault();

            parent.MarriageDate = marriageFact?.Date.ToFmpFormat();
            parent.MarriagePlace = marriageFact?.Place?.Name?.ToString();

            // Siblings are gathered from every parent's children, leaving out the person by ID.
            var siblingsList = person.GetParents()?.SelectMany(p => p.GetChildren()?.Where(child => child.Person.ID != person.ID)).Select(child => ToFmpPerson(child.Person)).ToList();
            parent.Siblings = siblingsList != null && siblingsList.Any() ? siblingsList : null;

            // With no father and no mother, the method returns null, and the marriage and sibling
            // data gathered above are dropped.
            if (parent.Father == null && parent.Mother == null)
                return null;

            return parent;
        }

        /// <summary>
        /// Male maps to 1 and Female to 2; every other Sex value maps to 0.
        /// </summary>
        public static int ToFmpGender(this Sex personSex)
        {
            switch (personSex)
            {
                case Sex.Male:
                    return 1;
                case Sex.Female:
                    return 2;
            }
            return 0;
        }

        public static FMPSearchRequest ToFMPSearchRequest(this IPerson person)
        {
            if (person == null)
                return null;

            var request = new FMPSearchRequest
            {
                FirstName = person.Name?.GivenName,
                LastName = person.Name?.FamilyName,
                Birth = person.Birth != null ? new FMPYearRange() { Year = person.Birth?.Date?.Year } : null,
                Death = person.Death != null ? new FMPYearRange { Year = person.Death?.Date?.Year } : null,
                Where = person.Birth?.Place?.Name?.ToString()
            };

            return request;
        }
    }
}
