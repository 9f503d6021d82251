// Stand-in for the host's TaldaTor.Shared.Contacts library: address-book contacts matched against tree people.
using System;
using System.Collections.Generic;
using System.Threading;
using TaldaTor.Shared.Interfaces;

namespace TaldaTor.Shared.Contacts {
	/// <summary>The name of a contact as the address book holds it.</summary>
	public class ContactName {
		public string GivenName { get; set; }
		public string FamilyName { get; set; }
		public string Suffix { get; set; }
		public string DisplayName { get; set; }
	}

	public interface IContact {
		ContactName Name { get; }
		DateTime? PersonBirthday { get; }
	}

	public interface IContactWithGender : IContact { Sex Gender { get; } }

	/// <summary>A tree person scored against a contact.</summary>
	public interface IPersonContactsMatchScore {
		IPerson Person { get; }
		IContact Contact { get; }
		int Score { get; set; }
	}

	/// <summary>The progress display of a matching run (two bars, cancel button).</summary>
	public interface IMatchProgress {
		bool IsCancelled { get; }
		void BottomSetText(string text);
		void BottomSetRange(int min, int max);
		void BottomSetPosition(int position);
		void TopSetPosition(int position);
	}

	public class PersonContactMatchesEventArgs : EventArgs {
		public PersonContactMatchesEventArgs(PersonID person, IList<IPersonContactsMatchScore> matches) { Person = person; Matches = matches; }
		public PersonID Person { get; }
		public IList<IPersonContactsMatchScore> Matches { get; }
	}

	public interface IContactMatcher {
		event EventHandler<PersonContactMatchesEventArgs> PersonMatchCompleted;
		IDictionary<PersonID, IList<IPersonContactsMatchScore>> Matches { get; }
		void FindMatches(IDataService dataService, IList<PersonID> peopleToMatch, IList<IContactWithGender> contactToMatch, IMatchProgress progressDlg);
		void FindMatches(IDataService dataService, IList<PersonID> peopleToMatch, IContactWithGender contactToMatch, IMatchProgress progressDlg, CancellationToken token);
	}
}
