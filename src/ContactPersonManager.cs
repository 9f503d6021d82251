using TaldaTor.Shared;
using TaldaTor.Shared.Contacts;
using RecordLinkingFramework;
using System;
using System.Collections.Generic;

namespace FTM.Research
{
	/// <summary>
	/// Contact person mananger. The method is matching fucntionality
	/// </summary>
	/// <seealso cref="RecordLinkingFramework.PersonManager" />
	public interface IContactPersonManager : PersonManager, RecordLinkingComponent, IDisposable
	{
		void SetContacts(IEnumerable<IContact> contacts);

		int Count { get; }

		IContactWrapper GetContact(int id);
	}

	/// <summary>
	/// Contact wrapper
	/// </summary>
	public interface IContactWrapper
	{ 
		long Id { get; }
		IContact Contact { get; }
	}
}
