using System;
using System.Collections.Generic;
using System.Linq;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
	public struct MergeFact
	{
		public IFact fact;         // the overlaid fact
		public MergeFlag flag;

		/// <summary>
		/// For small merge processes like read/update a profile person, use this after a merge
		/// </summary>
		/// <param name="mergeFlag"></param>
		/// <returns></returns>
		static public MergeFlag GetMergeAction(MergeFlag mergeFlag)
		{
			MergeFlag action = MergeFlag.Invalid;
			for (int action_ = 16; action_ <= 128; action_ *= 2)
			{
				action = (MergeFlag)((int)mergeFlag & action_);
				if (action != MergeFlag.Invalid && (int)action == action_)
					break;
			}
			return action;
		}

		static private readonly List<FactTypeID> singleFactTypes = new List<FactTypeID>() {
				FactTypeID.Name,			// 1
				FactTypeID.Sex,             // 48
				FactTypeID.Occupation,      // 2
				FactTypeID.Association,      // 8
				FactTypeID.Birth,			// 9
				FactTypeID.Christening,     // 11
				FactTypeID.Baptism,         // 13
				FactTypeID.Adoption,		// 17
				FactTypeID.Death,           // 19
				FactTypeID.Burial,          // 20
				FactTypeID.Religion,		// 3
				FactTypeID.BarMitzvah,      // 59
				FactTypeID.CensusEvent,     // 27
				FactTypeID.Individual,		// 30
				FactTypeID.FamilyEvent,		// 31
				FactTypeID.Immigration,		// 88
				FactTypeID.Soldier,			// 54
				FactTypeID.Graduation,		// 40
				FactTypeID.Nationality		// 43
			};

		/// <summary>
		/// Merges flags are used extensively, but not in all interfaces that effect transfer person actions.
		/// </summary>
		/// <param name="importFact"></param>
		/// <param name="ftmFact"></param>
		/// <param name="defaultAlternates"></param>
		/// <returns></returns>
		static public MergeFlag SetMergeFlag(IFact importFact, IFact ftmFact, bool defaultAlternates, out bool hasConflicts)
		{
			hasConflicts = false;
			if (importFact == null)
			{
				return MergeFlag.Discard;
			}

			if (ftmFact == null)    // add new 
				return MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;

			var mergeFlags = MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;

			// now determine where the conflict matches or if they are mergeable
			var score = "";

			score += GetFieldScore(importFact.Date == null ? "" : importFact.Date.ToString(), ftmFact.Date == null ? "" : ftmFact.Date.ToString()).ToString();
			score += GetFieldScore(importFact.Place == null ? "" : importFact.Place.ToString(), ftmFact.Place == null ? "" : ftmFact.Place.ToString()).ToString();
			score += GetFieldScore(importFact.Text ?? "", ftmFact.Text ?? "").ToString();

			if (score.Contains("d") || score.Contains("i") && score.Contains("h"))
			{
				var factType = ftmFact.Type.ID;

				if (!singleFactTypes.Contains(factType))
				{
					mergeFlags = MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
				}
				else
				{
					mergeFlags = defaultAlternates ? (MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes) : (MergeFlag.DiscardSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes | (MergeFlag.Preferred));
				}

				hasConflicts = true;
			}
			else if (!score.Contains("i")) 
			{
				mergeFlags = MergeFlag.DiscardButKeepAll;
			}
			else if (!score.Contains("h")) 
			{
				mergeFlags = MergeFlag.ReplaceButKeepAll;
			}

			return mergeFlags;
		}

		// same       s | same value
		// import	  i | import contains part of ftm
		// ftm		  h | ftm contains part of import
		// different  d | they're different
		private static char GetFieldScore(string importField, string ftmField)
		{
			// they're the same: either strings are the same, or both were blank
			if (String.Compare(importField, ftmField, true) == 0)
				return 's';

			if (importField.Contains(ftmField))
				return 'i';

			if (ftmField.Contains(importField))
				return 'h';

			return 'd';
		} //getFieldScore()
	}

	public class MergeFactComparer : IComparer<MergeFact>
	{
		//comparison 
		public int Compare(MergeFact x, MergeFact y)
		{
			if (x.fact.Type.ID < y.fact.Type.ID)
			{
				return -1;
			}
			else if (x.fact.Type.ID == y.fact.Type.ID)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}
	}
}
