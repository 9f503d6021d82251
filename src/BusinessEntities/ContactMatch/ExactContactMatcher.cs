/*
 * Looks for one family tree person whose name matches a single contact. A first pass walks the
 * people in list order, returns the first whose given, family and suffix names all equal the
 * contact's ignoring case, and records every other person's result. The later passes walk the list
 * again and take the first person whose result is not NoMatch. Results come from a word-level
 * comparison in which every word of the shorter name must prefix, or be prefixed by, a word of the
 * longer name. The contact sits in a field only for the duration of one FindMatches call, and
 * Matches holds at most one entry afterwards.
 */
using RecordLinkingFramework;
using RecordLinkingFramework.Cache;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using FTM.Shared;
using FTM.Shared.GlobalCachingProvider;
using FTM.Research.Properties;

namespace FTM.Research.BusinessEntities.ContactMatch
{
    using TaldaTor.Shared.Contacts;
    using TaldaTor.Shared.Interfaces;

    public class ExactContactMatcher : IContactMatcher
    {
        private readonly ComponentManager _cm;
        private readonly ICompositeContactPersonManager _compositeContactPersonManager;
        /// <summary>
        /// Set by LoadContacts and cleared by DropInternals within one FindMatches call; ExactMatch
        /// returns at once when it is null.
        /// </summary>
        private IContactWithGender _contact;

        public event EventHandler<PersonContactMatchesEventArgs> PersonMatchCompleted;

        public IDictionary<PersonID, IList<IPersonContactsMatchScore>> Matches { get; private set; }

        /// <summary>
        /// These values become MatchScore.Score, so unlike the engine scores in ContactMatcher, a
        /// smaller non-zero value means a stronger match: 1 for a full match, 3 for a single word.
        /// </summary>
        private enum MatchScoreType
        {
            NoMatch = 0,
            FullMatch = 1,
            ContainsMatch = 2,
            OneComponentMatch = 3
        }

        public ExactContactMatcher()
        {
            string config = string.Format(Resources.ContactMatchConfig, typeof(MatchNormalizer).AssemblyQualifiedName, typeof(MergeCompositeContactPersonManager).AssemblyQualifiedName, typeof(MergePersonManagerForContacts).AssemblyQualifiedName, typeof(MergeContactManager).AssemblyQualifiedName, typeof(ContactsComparisonEngine).AssemblyQualifiedName);
            _cm = new ComponentManager(new WeightsCachingProvider(), new StringReader(config));

            // Unlike ContactMatcher, the constructor throws InvalidDataException when the
            // configured person manager is not the composite, so FindMatches uses the field
            // without a check.
            if (_cm.PersonManager is ICompositeContactPersonManager)
            {
                _compositeContactPersonManager = (ICompositeContactPersonManager)_cm.PersonManager;
            }
            else
            {
                throw new InvalidDataException();
            }
        }

        public void FindMatches(IDataService dataService, IList<PersonID> peopleToMatch, IList<IContactWithGender> contactToMatch, IMatchProgress progressDlg)
        {
        }

        /// <summary>
        /// Replaced on every run. Any source left by an earlier run is cancelled and disposed
        /// first, and the finally block cancels, disposes and clears it, so none outlives a call.
        /// </summary>
        CancellationTokenSource _ctsInternal;
        public void FindMatches(IDataService dataService, IList<PersonID> peopleToMatch, IContactWithGender contactToMatch, IMatchProgress progressDlg, CancellationToken ct)
        {
            // With no people or no contact, Matches keeps its previous value.
            if (peopleToMatch == null || !peopleToMatch.Any() || contactToMatch == null)
            {
                return;
            }

            _compositeContactPersonManager.PersonManager.DataService = dataService;
            try
            {
                if (_ctsInternal != null)
                {
                    _ctsInternal.Cancel();
                    _ctsInternal.Dispose();
                }
                _ctsInternal = CancellationTokenSource.CreateLinkedTokenSource(ct);

                LoadContacts(contactToMatch);

                // A fresh dictionary for each run; ExactMatch adds at most one entry and returns
                // right after adding it.
                Matches = new Dictionary<PersonID, IList<IPersonContactsMatchScore>>();

                ExactMatch(peopleToMatch, progressDlg, _ctsInternal.Token);
                DropInternals();
            }
            finally
            {
                if (_ctsInternal != null)
                {
                    _ctsInternal.Cancel();
                    _ctsInternal.Dispose();
                    _ctsInternal = null;
                }                
            }
        }

        private void LoadContacts(IContactWithGender contactToMatch)
        {
            _contact = contactToMatch;
        }

        private void DropInternals()
        {
            _contact = null;
        }

        private void ExactMatch(IList<PersonID> peopleToMatch, IMatchProgress progressDlg, CancellationToken ct)
        {
            if (_contact == null)
            {
                return;
            }

            progressDlg?.BottomSetText(GlobalStrings.MatchingPeople);

            progressDlg?.BottomSetRange(0, peopleToMatch.Count);

            try
            {
                // Results recorded here let the later passes reuse each person's result instead of
                // comparing the names again.
                Dictionary<PersonID, MatchScoreType> scores = new Dictionary<PersonID, MatchScoreType>();

                foreach (PersonID id in peopleToMatch)
                {
                    ct.ThrowIfCancellationRequested();

                    IPerson person = _compositeContactPersonManager.PersonManager.GetFtmPerson((int)id);
                    var score = MatchContact2(person, _contact);

                    // A full match wins immediately, even if a later person also matches in full,
                    // so list order decides between equals.
                    if (score == MatchScoreType.FullMatch)
                    {
                        Matches[person.ID] = new List<IPersonContactsMatchScore>() {new MatchScore(_contact, person, (int)score) };
                        return;
                    }

                    scores[person.ID] = score;
                }

                foreach (PersonID id in peopleToMatch)
                {
                    ct.ThrowIfCancellationRequested();

                    IPerson person = _compositeContactPersonManager.PersonManager.GetFtmPerson((int)id);
                    // Reuses the result recorded in the first pass: NoMatch people are skipped and
                    // the first person with any other result is taken.
                    if (scores.TryGetValue(person.ID, out var score))
                    {
                        if (score == MatchScoreType.NoMatch) continue;

                        Matches[person.ID] = new List<IPersonContactsMatchScore>() { new MatchScore(_contact, person, (int)score) };
                        return;
                    }

                    score = MatchContact2(person, _contact);
                    if (score == MatchScoreType.ContainsMatch)
                    {
                        Matches[person.ID] = new List<IPersonContactsMatchScore>() { new MatchScore(_contact, person, (int)score) };
                        return;
                    }
                    else
                    {
                        scores[person.ID] = score;
                    }
                }

                foreach (PersonID id in peopleToMatch)
                {
                    ct.ThrowIfCancellationRequested();

                    IPerson person = _compositeContactPersonManager.PersonManager.GetFtmPerson((int)id);

                    if (scores.TryGetValue(person.ID, out var score))
                    {
                        if (score == MatchScoreType.NoMatch) continue;

                        Matches[person.ID] = new List<IPersonContactsMatchScore>() { new MatchScore(_contact, person, (int)score) };
                        return;
                    }

                    score = MatchContact2(person, _contact);
                    if (score == MatchScoreType.OneComponentMatch)
                    {
                        Matches[person.ID] = new List<IPersonContactsMatchScore>() { new MatchScore(_contact, person, (int)score) };
                        return;
                    }
                    else
                    {
                        scores[person.ID] = score;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool MatchStrings(string personStr, string contactStr, bool useExtendedSearch = false)
        {
            if (!string.IsNullOrWhiteSpace(personStr) && !string.IsNullOrWhiteSpace(contactStr))
            {                
                return useExtendedSearch ? personStr.Trim().ToLowerInvariant().Contains(contactStr.Trim().ToLowerInvariant()) : string.Compare(personStr.Trim(), contactStr.Trim(), true) == 0;
            }

            return string.IsNullOrWhiteSpace(contactStr);
        }

        private bool MatchSex(Sex personSex, Sex contactSex)
        {
            if (contactSex == Sex.Unknown)
            {
                return true;
            }

            return personSex == contactSex;
        }

        private bool MatchDates(IDate personDate, DateTime? contactDate)
        {
            if (personDate == null && contactDate != null)
            {
                return false;
            }

            if (personDate == null || contactDate == null)
            {
                return true;
            }

            if (personDate.Year == null && personDate.Month == null && personDate.Day == null)
            {
                return false;
            }

            var dateTime = contactDate.Value;
            if (personDate.Year.HasValue && dateTime.Year != personDate.Year)
            {
                return false;
            }

            if (personDate.Month.HasValue && dateTime.Month != personDate.Month)
            {
                return false;
            }

            if (personDate.Day.HasValue && dateTime.Day != personDate.Day)
            {
                return false;
            }

            return true;
        }

        private bool MatchDates(IDate personDate, IDate contactDate)
        {
            if (contactDate == null && personDate != null)
            {
                return false;
            }

            if (personDate == null && contactDate != null)
            {
                return false;
            }

            if (personDate.Year == null && personDate.Month == null && personDate.Day == null)
            {
                return false;
            }

            if (contactDate.Year == null && contactDate.Month == null && contactDate.Day == null)
            {
                return false;
            }

            if (contactDate.Year != null && personDate.Year != null && contactDate.Year != personDate.Year)
            {
                return false;
            }

            if (contactDate.Month != null && personDate.Month != null && contactDate.Month != personDate.Month)
            {
                return false;
            }

            if (contactDate.Day != null && personDate.Day != null && contactDate.Day != personDate.Day)
            {
                return false;
            }

            return true;
        }

        private int MatchContact(IPerson person, IContactWithGender contact, bool useExtendedSearch = false)
        {
            if (contact == null)
            {
                return 0;
            }

            if (!MatchStrings(person.Name.FamilyName, contact.Name?.FamilyName, useExtendedSearch))
            {
                return 0;
            }

            if (!MatchStrings(person.Name.GivenName, contact.Name?.GivenName, useExtendedSearch))
            {
                return 0;
            }

            if (!MatchStrings(person.Name.NameSuffix, contact.Name?.Suffix, useExtendedSearch))
            {
                return 0;
            }

            if (!MatchSex(person.Sex, contact.Gender))
            {
                return 0;
            }

            if (contact.PersonBirthday != null)
            {
                if (!MatchDates(person.Birth?.Date, contact.PersonBirthday))
                {
                    return 0;
                }
            }

            return 1000;
        }

        /// <summary>
        /// The full-match test compares the three name parts with invariant case-insensitive
        /// equality, so a null part equals only null and never an empty string.
        /// </summary>
        private MatchScoreType MatchContact2(IPerson person, IContactWithGender contact)
        {
            if (contact == null)
            {
                return MatchScoreType.NoMatch;
            }

            if (string.Equals(person.Name.GivenName, contact.Name?.GivenName, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(person.Name.FamilyName, contact.Name?.FamilyName, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(person.Name.NameSuffix, contact.Name?.Suffix, StringComparison.InvariantCultureIgnoreCase))
            {
                return MatchScoreType.FullMatch;
            }

            // Words come from the given name and then the family name, each lowercased and split
            // on spaces. The suffix counts only in the full-match test above.
            string[] personGivenNameComponents = GetNameComponents(person.Name.GivenName);
            string[] personFamilyNameComponents = GetNameComponents(person.Name.FamilyName);

            string[] contactGivenNameComponents = GetNameComponents(contact.Name?.GivenName);
            string[] contactFamilyNameComponents = GetNameComponents(contact.Name?.FamilyName);

            string[] personNameComponents = personGivenNameComponents.Concat(personFamilyNameComponents).ToArray();
            string[] contactNameComponents = contactGivenNameComponents.Concat(contactFamilyNameComponents).ToArray();

            // The shorter word list is always matched into the longer one, and every word of it
            // must find a partner; when the lengths tie, the tree person's words are matched into
            // the contact's. Example: John Paul Smith gives [john, paul, smith] and contact J
            // Smith gives [j, smith]. Here j pairs with john and smith with smith, so 2 of 2 words
            // match and the result is ContainsMatch.
            if (personNameComponents.Length <= contactNameComponents.Length)
            {
                int matchedCount = GetMatchedNameComponentsCount(personNameComponents, contactNameComponents);
                if (matchedCount == personNameComponents.Length && matchedCount > 1)
                {
                    return MatchScoreType.ContainsMatch;
                }
                else if (matchedCount == personNameComponents.Length && matchedCount == 1)
                {
                    return MatchScoreType.OneComponentMatch;
                }
            }
            else
            {
                int matchedCount = GetMatchedNameComponentsCount(contactNameComponents, personNameComponents);
                if (matchedCount == contactNameComponents.Length && matchedCount > 1)
                {
                    return MatchScoreType.ContainsMatch;
                }
                else if (matchedCount == contactNameComponents.Length && matchedCount == 1)
                {
                    return MatchScoreType.OneComponentMatch;
                }
            }

            return MatchScoreType.NoMatch;
        }

        /// <summary>
        /// Greedy first-fit pairing: each word of the first list takes the first unused word of the
        /// second list where either word starts with the other, so each word of the second list is
        /// used at most once. StartsWith without a comparison argument uses the current culture.
        /// Example: [al, alan] against [alan, x] gives 1, because al takes alan and alan then finds
        /// nothing left.
        /// </summary>
        private int GetMatchedNameComponentsCount(string[] nameComponents1, string[] nameComponents2)
        {
            List<int> m = new List<int>();
            foreach (string s1 in nameComponents1)
            {
                for (int i = 0; i < nameComponents2.Length; i++)
                {
                    if (!m.Contains(i))
                    {
                        string s2 = nameComponents2[i];
                        if (s2.StartsWith(s1) || s1.StartsWith(s2))
                        {
                            m.Add(i);
                            break;
                        }
                    }
                }
            }

            return m.Count;
        }

        /// <summary>
        /// Null gives an empty array. Only the space character separates words, and runs of spaces
        /// leave no empty words because blank entries are filtered out.
        /// </summary>
        private string[] GetNameComponents(string name)
        {
            return name?.Trim().ToLowerInvariant().Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray() ?? Array.Empty<string>();
        } 
    }
}
