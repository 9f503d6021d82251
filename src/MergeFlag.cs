/*
 * Bit flags saying how a merge is resolved, and a struct that pairs a host note and an import note
 * with the chosen flag.
 */
using System;
using FTM.Shared;
using FTM.Shared.Interfaces;

namespace FTM.Research
{
	[Flags]
	public enum MergeFlag
	{
		Invalid = 0,
		KeepNotes			= 1 << 0,
		KeepMedia			= 1 << 1,
		KeepSources			= 1 << 2,
		KeepAll = (KeepNotes | KeepMedia | KeepSources),
		/// <summary>
		/// Discard and Replace each combine with KeepAll, as the two composite values show.
		/// </summary>
		Discard				= 1 << 4,
		DiscardButKeepAll	= Discard | KeepAll,
		Replace				= 1 << 5,
		ReplaceButKeepAll	= Replace | KeepAll,
		Alternate			= 1 << 6,
		Preferred			= 1 << 7,
	}

	public struct MergeNote
	{
		public INote HostNote;
		public INote ImportNote;
		public MergeFlag Flag;
		public bool ShowToUser;
	}
}
