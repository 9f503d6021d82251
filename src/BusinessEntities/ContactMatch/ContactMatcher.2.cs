using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FTM.Shared;
using FTM.Shared.GlobalCachingProvider;
using FTM.Shared.Services;
using TaldaTor.Shared;
using TaldaTor.Shared.Contacts;
using TaldaTor.Shared.Interfaces;
using RecordLinkingFramework;
using RecordLinkingFramework.Cache;

namespace FTM.Research.BusinessEntities.ContactMatch
{
	/// <summary>
	/// Provides methods for matching people to contacts.
	/// </summary>
	public class ContactMatcher : IContactMatcher
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ContactMatcher" /> class.
		/// </summary>
		public ContactMatcher()
		{
			var config = string.Format(global::FTM.Research.Properties.Resources.ContactMatchConfig,
				typeof(MatchNormalizer).AssemblyQualifiedName,
				typeof(MergeCompositeContactPersonManager).AssemblyQualifiedName,
				typeof(MergePersonManagerForContacts).AssemblyQualifiedName,
				typeof(MergeContactManager).AssemblyQualifiedName,
				typeof(ContactsComparisonEngine).AssemblyQualifiedName);
			_cm = new ComponentManager(new WeightsCachingProvider(), new StringReader(config));
			_ct = new ConsolidationTable(_cm);
			if (_cm.PersonManager is ICompositeContactPersonManager compositeManager)
			{
				_compositeContactPersonManager = compositeManager;
			}
		}

		/// <summary>
		/// Occurs when the matching of a single person is completed.
		/// </summary>
		public event EventHandler<PersonContactMatchesEventArgs> PersonMatchCompleted;

		/// <summary>
		/// Gets the result of the matched people.
		/// </summary>
		public IDictionary<PersonID, IList<IPersonContactsMatchScore>> Matches { get; private set; }

		/// <summary>
		/// Finds the matches between list of people and list of contacts.
		/// </summary>
		/// <param name="dataService">The data service.</param>
		/// <param name="peopleToMatch">Peoples to match.</param>
		/// <param name="contactToMatch">Contacts to match.</param>
		/// <param name="progressDlg">Progress dialog box.</param>
		public void FindMatches(IDataService dataService, IList<PersonID> peopleToMatch, IList<IContact> contactToMatch, IMatchProgress progressDlg )
		{
			if (peopleToMatch?.Any() != true || contactToMatch?.Any() != true)
			{
				return;
			}

			try
			{
				_compositeContactPersonManager.PersonManager.DataService = dataService;
				_compositeContactPersonManager.ContactManager.SetContacts(contactToMatch);
				BruteForceMatch(peopleToMatch, progressDlg);
			}
			finally
			{
				_ct.Clear();
			}
		}

		private void BruteForceMatch(IList<PersonID> peopleToMatch, IMatchProgress progress)
		{
			int personCount = peopleToMatch.Count;
			Matches = new Dictionary<PersonID, IList<IPersonContactsMatchScore>>(personCount);
			var matchScores = new List<IPersonContactsMatchScore>(personCount);
			if (progress != null)
			{
				progress.BottomSetText(GlobalStrings.MatchingPeople);
			}

			if (progress != null)
			{
				progress.BottomSetRange(0, peopleToMatch.Count);
			}

			var i = 0;
			foreach (var personId in peopleToMatch)
			{
				if (progress != null)
				{
					progress.BottomSetPosition(++i);
				}

				if (progress != null)
				{
					progress.TopSetPosition(Convert.ToInt32(new decimal(0.25 * 100) + (Convert.ToDecimal(i) / Convert.ToDecimal(peopleToMatch.Count) * (new decimal(0.25 * 100)))));
				}

				var tempScores = new List<IPersonContactsMatchScore>(personCount);
				var person = _compositeContactPersonManager.PersonManager.GetFtmPerson((int)personId);
				for (var i2 = 0; i2 < _compositeContactPersonManager.ContactManager.Count; i2++)
				{
					if (progress != null && progress.IsCancelled)
					{
						return;
					}

					var contactWrapper = _compositeContactPersonManager.ContactManager.GetContact(i2);
					var score = ComparePeople((PersonID)person.ID, contactWrapper);
					if (score > 270)
					{
						tempScores.Add(new MatchScore(contactWrapper.Contact, person, score));
					}
				}

				tempScores.Sort(new ScoreComparer());
				PersonMatchCompleted?.Invoke(this, new PersonContactMatchesEventArgs(person.ID, tempScores));
				matchScores.AddRange(tempScores);
			}

			matchScores.Sort(new ScoreComparer());
			if (progress != null && progress.IsCancelled)
			{
				return;
			}

			Matches = matchScores.GroupBy(x => x.Person.ID).ToDictionary(x => x.Key, scores => scores.ToList() as IList<IPersonContactsMatchScore>);
		}

		private int ComparePeople(PersonID personId, IContactWrapper contact)
		{
			var ftmSourceRecord = new SourceRecord((long)(int)personId, FtmSourceId);
			var contactSourceRecord = new SourceRecord(contact.Id, ContactSourceId);
			var ftmPerson = _ct.GetPerson(ftmSourceRecord);
			if (ftmPerson.Attributes.Count == 0)
			{
				return 0;
			}

			var contactPerson = _ct.GetPerson(contactSourceRecord);
			return _cm.ComparisonEngine.ComparePeople(_ct, ftmPerson, contactPerson);
		}

		private class ScoreComparer : Comparer<IPersonContactsMatchScore>
		{
			public override int Compare(IPersonContactsMatchScore x, IPersonContactsMatchScore y)
			{
				if (x.Score > y.Score)
				{
					return -1;
				}
				if (x.Score == y.Score)
				{
					return 0;
				}

				return 1;
			}
		}

		private const int FtmSourceId = 1;
		private const int ContactSourceId = 2;

		private readonly ComponentManager _cm;
		private readonly ConsolidationTable _ct;
		private readonly ICompositeContactPersonManager _compositeContactPersonManager;
	}

	/// <summary>
	/// Represents the match score between a contact and a person
	/// </summary>
	public struct MatchScore : IScore, IPersonContactsMatchScore
	{
		/// <summary>Gets the person.</summary>
		/// <value>The person.</value>
		public TaldaTor.Shared.Interfaces.IPerson Person { get; }

		/// <summary>Gets the contact.</summary>
		/// <value>The contact.</value>
		public IContact Contact { get; }

		/// <summary>
		/// Gets or sets the score.
		/// </summary>
		/// <value>The score.</value>
		public int Score { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MatchScore" /> struct.
		/// </summary>
		/// <param name="contact">The contact.</param>
		/// <param name="person">The person.</param>
		/// <param name="score">The score.</param>
		public MatchScore(IContact contact, TaldaTor.Shared.Interfaces.IPerson person, int score)
		{
			Person = person;
			Contact = contact;
			Score = score;
		}
	}
}
