/*
 * Pairs a tree-person manager with a contact manager, so contact matching reaches both record
 * sources through one object.
 */
using System;
using FTM.Shared.Services;
using TaldaTor.Shared;
using RecordLinkingFramework;

namespace FTM.Research
{
	/// <summary>
	/// Compisite contact person manager
	/// </summary>
	/// <seealso cref="RecordLinkingFramework.PersonManager" />
	public interface ICompositeContactPersonManager  : PersonManager, RecordLinkingComponent, IDisposable
	{
		/// <summary>
		/// ContactMatcher sets DataService here before matching.
		/// </summary>
		IFtmPersonManager PersonManager { get;  }
		IContactPersonManager ContactManager { get; }
	}
}
