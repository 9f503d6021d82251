/*
 * Turns a list of contacts into record-linking Person objects, using each contact's position in
 * the list as its record id. SetContacts or SetContact must run before Count, GetContact or
 * GetPerson, because all three read the list it builds. Each person gets a name attribute from the
 * contact's structured given and family names. When either of those is blank, the person also gets
 * a second name attribute parsed from the display name. Family queries return a relation holding
 * only the given id, and statistics and disposal do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TaldaTor.Shared;
using TaldaTor.Shared.Contacts;
using TaldaTor.Shared.Interfaces;
using RecordLinkingFramework;

namespace FTM.Research
{
    public class MergeContactManager : IContactPersonManager
    {
        /// <summary>
        /// Replaced wholesale on every SetContacts call and null until the first call.
        /// </summary>
        private IList<IContactWrapper> _contacts;
        private readonly ComponentManager _cm;
        /// <summary>
        /// Created on first use, so no name parser is built unless some contact needs the
        /// display-name fallback.
        /// </summary>
        private readonly Lazy<NameAuthority> _nameAuthority = new Lazy<NameAuthority>();

        public MergeContactManager(XmlElement configElement, ComponentManager componentManager)
        {
            _cm = componentManager;
        }

        #region PersonManager Implementation

        #region ContactManager Implementation

        public void SetContacts(IEnumerable<IContact> contacts)
        {
            // The Select index becomes the wrapper id, so the third contact gets id 2, and
            // GetContact(2) returns it because list index and id coincide.
            _contacts = new List<IContactWrapper>(contacts.Select((x, i) => new ContactWrapper(i, x)));
        }

        public void SetContact(IContact contact) => SetContacts(new[] { contact });

        public int Count => _contacts.Count;

        public IContactWrapper GetContact(int id)
        {
            return _contacts[id];
        }
        #endregion

        private Person GetPerson(SourceRecord source)
        {
            // The source's Pid is narrowed to int and used directly as a list index, so it must be
            // an id produced by SetContacts.
            IContact contact = GetContact((int)source.Pid).Contact;
            Person p = new Person(source);

            NameAttribute attName = new NameAttribute {GivenName = contact.Name.GivenName, Surname = contact.Name.FamilyName };
            p.Attributes.Add(attName);

            // Example: a blank given name, family name "Smith" and display name "Ann Smith" yield
            // two name attributes: the first has an empty given name, and the second holds
            // whatever ParseName extracts from "Ann Smith".
            if (string.IsNullOrWhiteSpace(contact.Name.GivenName) || string.IsNullOrWhiteSpace(contact.Name.FamilyName))
            {
                if (!string.IsNullOrWhiteSpace(contact.Name.DisplayName))
                {
                    IPersonName fullname = _nameAuthority.Value.ParseName(contact.Name.DisplayName);
                    attName = new NameAttribute { GivenName = fullname.GivenName, Surname = fullname.FamilyName };
                    p.Attributes.Add(attName);
                }
            }

            return p;
        }

        public FamilyRelation GetFamily(FamilyId familyId)
        {
            return new FamilyRelation(familyId);
        }

        public Person GetPerson(ConsolidationTable consolidationTable, SourceRecord source)
        {
            return source != null ? GetPerson(source) : null;
        }

        #endregion

        #region RecordLinkingComponent

        public void GetStatistics(List<ComponentStatistic> statistics)
        {
        }

        public void Dispose()
        {
        }

        #endregion

    }
}
