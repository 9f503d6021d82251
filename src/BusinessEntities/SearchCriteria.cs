/*
 * Holds the focus person, a clan, a list of people without duplicates and optional citations.
 * People returns a copy, so people can only be added through AddPerson. Citations may be null,
 * which the translator checks before reading it.
 */
using System.Collections.Generic;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.BusinessEntities
{
    /// <summary>
    /// A representation of the user supplied data that will be used to constrain the search query.
    /// This may consist of a primary person as a focus, a set of other people (relatives). A clan is
    /// supplied as a copy of the clan that is data parsed out of the tree. A citation is supplied for
    /// various parts of criteria, such as the family composition.
    /// </summary>
    public class SearchCriteria : FTM.Shared.Controls.ResearchService.SearchCriteria
    {
        private PersonID _focusPerson;
        private Clan _clan;
        /// <summary>
        /// Starts empty, so People never returns null.
        /// </summary>
        private List<IPerson> _people = new List<IPerson>();
        private ICitation[] _citations;

        public PersonID FocusPerson
        {
            get { return _focusPerson; }
            set { _focusPerson = value; }
        }

        internal Clan Clan
        {
            get { return _clan; }
            set { _clan = value; }
        }

        public IPerson[] People
        {
            get { return _people.ToArray(); }
        }

        public ICitation[] Citations
        {
            get { return _citations; }
            set { _citations = value; }
        }

        public void AddPerson(IPerson person)
        {
            // Contains compares with Equals, so a person equal to one already held is not added
            // again.
            if (!(_people.Contains(person)))
            {
                _people.Add(person);
            }
        }
    }

    /// <summary>
    /// A plain holder for a name split into first-and-middle and last parts.
    /// </summary>
    public class AncestryClan
    {
        public AncestryClan() { }

        public string FirstMiddleName { get; set; }
        public string LastName { get; set; }
    }
}
