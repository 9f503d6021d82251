/*
 * Scores every given family tree person against every loaded contact with a record-linking
 * comparison engine and keeps pairs that score above 270. A component manager built from a
 * formatted configuration supplies the engine and a composite person manager. Before
 * BruteForceMatch runs, the composite's tree side gets the data service and its contact side gets
 * the contacts. Each person's kept scores are raised in an event as soon as that person is done.
 * When all people are done, every kept score ends up in Matches, grouped by person with the
 * strongest first. The consolidation table is shared across runs and cleared after each one.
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

    /// <summary>
    /// Matcher which uses brute force to find the best matches of contacts to person records.
    /// </summary>
    public class ContactMatcher : IContactMatcher
    {
        private readonly ComponentManager _cm;
        private readonly ConsolidationTable _ct;
        private readonly ICompositeContactPersonManager _compositeContactPersonManager;

        public event EventHandler<PersonContactMatchesEventArgs> PersonMatchCompleted;

        public IDictionary<PersonID, IList<IPersonContactsMatchScore>> Matches { get; private set; }


        public ContactMatcher()
        {
            // The resource is a format string whose five placeholders take the assembly-qualified
            // names of the normalizer, the three managers and the comparison engine, so the
            // configuration refers to exactly these types.
            string config = string.Format(Resources.ContactMatchConfig, typeof(MatchNormalizer).AssemblyQualifiedName, typeof(MergeCompositeContactPersonManager).AssemblyQualifiedName, typeof(MergePersonManagerForContacts).AssemblyQualifiedName, typeof(MergeContactManager).AssemblyQualifiedName, typeof(ContactsComparisonEngine).AssemblyQualifiedName);

            _cm = new ComponentManager(new WeightsCachingProvider(), new StringReader(config));
            _ct = new ConsolidationTable(_cm);
            // The composite is the route by which FindMatches hands the data service and the
            // contacts to the engine's person manager.
            if (_cm.PersonManager is ICompositeContactPersonManager)
            {
                _compositeContactPersonManager = (ICompositeContactPersonManager)_cm.PersonManager;
            }
        }

        /// <summary>
        /// Find matches for each contact versus the passed set of people.
        /// </summary>
        /// <param name="peopleToMatch">People to compare against the contacts.</param>
        /// <param name="contactToMatch">Contacts to be matched.</param>
        public void FindMatches(IDataService dataService, IList<PersonID> peopleToMatch, IList<IContactWithGender> contactToMatch, IMatchProgress progressDlg)
        {
            // When either list is null or empty, nothing is matched and Matches keeps whatever the
            // previous run left.
            if (peopleToMatch == null || !peopleToMatch.Any() || contactToMatch == null || !contactToMatch.Any())
            {
                return;
            }

            try
            {
                _compositeContactPersonManager.PersonManager.DataService = dataService;

                _compositeContactPersonManager.ContactManager.SetContacts(contactToMatch);

                BruteForceMatch(peopleToMatch, progressDlg, CancellationToken.None);
            }
            finally
            {
                // Clearing after the run means the next run starts from an empty table, even if it
                // brings another data service or other contacts.
                _ct.Clear();
            }
        }

        public void FindMatches(IDataService dataService, IList<PersonID> peopleToMatch, IContactWithGender contactToMatch, IMatchProgress progressDlg, CancellationToken token)
        {
            if (peopleToMatch == null || !peopleToMatch.Any() || contactToMatch == null)
            {
                return;
            }

            // The finally block clears the table even when a cancelled token throws
            // OperationCanceledException out of BruteForceMatch.
            try
            {
                _compositeContactPersonManager.PersonManager.DataService = dataService;

                _compositeContactPersonManager.ContactManager.SetContact(contactToMatch);

                BruteForceMatch(peopleToMatch, progressDlg, token);
            }
            finally
            {
                _ct.Clear();
            }
        }

        private void BruteForceMatch(IList<PersonID> peopleToMatch, IMatchProgress progress, CancellationToken ct)
        {
            int numContactsToMatch = peopleToMatch.Count;
            // Matches is reset up front, so a run stopped through the progress dialog leaves it
            // empty rather than holding the previous run's results.
            Matches = new Dictionary<PersonID, IList<IPersonContactsMatchScore>>(numContactsToMatch);
            var bestScoreList = new List<IPersonContactsMatchScore>(numContactsToMatch);

            progress?.BottomSetText(GlobalStrings.MatchingPeople);

            progress?.BottomSetRange(0, peopleToMatch.Count);
            int peopleMatched = 0;
            foreach (PersonID id in peopleToMatch)
            {
                progress?.BottomSetPosition(++peopleMatched);
                // The top bar advances from 25 to 50 across the loop. With 4 people it reads 31
                // after the first person (31.25) and 38 after the second (37.5 rounds to even).
                progress?.TopSetPosition(Convert.ToInt32(25 + Convert.ToDecimal(peopleMatched) / Convert.ToDecimal(peopleToMatch.Count) * 25));

                var scores = new List<IPersonContactsMatchScore>(numContactsToMatch);

                IPerson person = _compositeContactPersonManager.PersonManager.GetFtmPerson((int)id);

                for (int i = 0; i < _compositeContactPersonManager.ContactManager.Count; i++)
                {
                    // A cancelled token throws out to the caller, while a cancelled progress
                    // dialog returns quietly without raising the event for the current person.
                    ct.ThrowIfCancellationRequested();
                    if (progress != null && progress.IsCancelled)
                    {
                        return;
                    }

                    var contact = _compositeContactPersonManager.ContactManager.GetContact(i);

                    int score = ComparePeople(person.ID, contact);
                    // Value chosen after messing around with results of matching contacts to records.
                    if (score > 270)
                    {
                        scores.Add(new MatchScore(contact.Contact, person, score));
                    }
                }

                scores.Sort(new ScoreComparer());

                // Listeners get this person's kept scores in descending order, possibly as an
                // empty list, before the next person is compared.
                PersonMatchCompleted?.Invoke(this, new PersonContactMatchesEventArgs(person.ID, scores));

                bestScoreList.AddRange(scores);
            }

            bestScoreList.Sort(new ScoreComparer());

            ct.ThrowIfCancellationRequested();
            if (progress != null && progress.IsCancelled)
            {
                return;
            }
            // GroupBy keeps element order, so each person's list stays strongest first; people
            // with no kept score get no entry.
            Matches = bestScoreList
                .GroupBy((IPersonContactsMatchScore x) => x.Person.ID)
                .ToDictionary((IGrouping<PersonID, IPersonContactsMatchScore> x) => x.Key, scores => (IList<IPersonContactsMatchScore>)scores.ToList());
        }

        /// <summary>
        /// Both sides are fetched from the consolidation table by source record, the tree person
        /// with second argument 1 and the contact with 2. A tree person with no attributes
        /// short-circuits to 0 without calling the engine.
        /// </summary>
        private int ComparePeople(PersonID personId, IContactWrapper contact)
        {
            SourceRecord family = new SourceRecord((int)personId, 1);
            SourceRecord parent = new SourceRecord(contact.Id, 2);

            Person personFamily = _ct.GetPerson(family);
            if (personFamily.Attributes.Count == 0)
            {
                return 0;
            }

            Person personParent = _ct.GetPerson(parent);

            return _cm.ComparisonEngine.ComparePeople(_ct, personFamily, personParent);
        }

        private class ScoreComparer : IComparer<IPersonContactsMatchScore>
        {
            /// <summary>
            /// Orders by descending Score. List.Sort is not stable, so equal scores may come out in
            /// any order.
            /// </summary>
            public int Compare(IPersonContactsMatchScore x, IPersonContactsMatchScore y)
            {
                return x.Score > y.Score ? -1 : x.Score == y.Score ? 0 : 1;
            }
        }
    }
}
