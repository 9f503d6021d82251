using System.Collections.Generic;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Extension;
using TaldaTor.Shared.Interfaces;
using IPerson = TaldaTor.Shared.Interfaces.IPerson;
using PersonID = TaldaTor.Shared.Interfaces.PersonID;

namespace FTM.Research.BusinessEntities
{
    public class SearchCriteria : FTM.Services.Research.SearchCriteria
    {
        private TaldaTor.Shared.Interfaces.PersonID _focusPerson;
        private readonly List< TaldaTor.Shared.Interfaces.IPerson > _people = new List<TaldaTor.Shared.Interfaces.IPerson >();
        private Clan _clan;
        private ICitation[] _citations;

        /// <summary>
        /// Gets and sets the focus person's ID.
        /// </summary>
        public PersonID FocusPerson
        {
            get { return _focusPerson; }
            set{ _focusPerson = value; }
        }

        internal Clan Clan
        {
            get { return _clan; }
            set
            {
                _clan = value;
            }
        }

        /// <summary>
        /// Gets the people contained in this criteria.
        /// </summary>
        public IPerson[] People
        {
            get { return _people.ToArray(); }
        }

        /// <summary>
        /// Gets a list of <see cref="ICitation"/>s associated 
        /// </summary>
        public ICitation[] Citations
        {
            get { return _citations; }
            set { _citations = value; }
        }

        /// <summary>
        /// Adds <see cref="IPerson"/> instance to this criteria.
        /// </summary>
        public void AddPerson(IPerson person)
        {
            if (!_people.Contains(person))
            {
                _people.Add(person);
            }
        }
    }
}
