using TaldaTor.Shared.Interfaces;
using RecordLinkingFramework;
using System;

namespace FTM.Research
{
	/// <summary>
	/// Manager to translate records from the FTM to the record linking framework
	/// </summary>
	/// <seealso cref="RecordLinkingFramework.PersonManager" />
	public interface IFtmPersonManager : PersonManager, RecordLinkingComponent, IDisposable
	{
		IPerson GetFtmPerson(long personId);
		IDataService DataService { set; }
	}
}
