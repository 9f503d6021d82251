/*
 * Applies a user's merge choices to genealogy data in two ways. PerformMerge(IDataService,
 * IFtmDatabaseNext) copies people from a separate merge database into an output database inside
 * one transaction, in this order: fact types, then each person (as a new person or into a matched
 * host), then relationships and relationship facts, then unlinked tasks, media, repositories,
 * master sources and citations. PerformMerge(IPerson, IPerson) folds a source person into a host
 * person within the same tree and then deletes the source. Both read the choices from _people and
 * _relationships, which AddMergePerson, AddMergeRelationship and the SetAll* methods fill
 * beforehand. Per-run maps from merge IDs to output IDs make sure each repository, master source,
 * citation and relationship is created only once. Every caught exception is stored in _exceptions,
 * so MergeResult is true only when none occurred.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using FTM.Data;
using FTM.Data.CommandDescription;
using FTM.Data.Commands;
using FTM.Data.Commands.CommandCreators;
using FTM.Data.Commands.Merge;
using FTM.Data.Commands.Person;
using FTM.Data.DB;
using FTM.Data.DF.DataObjectProvider;
using FTM.Data.DF.Utils;
using FTM.Data.Extensions;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Objects;
using FTM.Import;
using FTM.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using Utils = FTM.Shared.Utils;

namespace FTM.Research
{
	public class MergeManager : IDisposable
	{
		/// <summary>
		/// Holds one imported person, the host person it is matched to (null when it is to be added
		/// as a new person), its person-level fact choices and its note choices. Because this is a
		/// struct, a value read from _people is a copy. The facts list inside it is still the
		/// shared list object, so editing list items by index changes what later passes see.
		/// </summary>
		private struct MergePerson
		{
			public IPerson FTMPerson;
			public List<MergeFact> facts;
			public IPerson MrgPerson;
			public List<MergeNote> notes;
		}

		/// <summary>
		/// Links a merge-side relationship to its host relationship. An invalid FTMRelationshipID
		/// means the relationship is unmatched, and both fact-merging passes skip it.
		/// </summary>
		private struct MergeRelationship
		{
			public RelationshipID FTMRelationshipID;
			public RelationshipID MergeRelationshipID;
			public List<MergeFact> facts;
		}

		/// <summary>
		/// When true, MergePersonFacts(IDbPerson) does not scan the merge person's other facts of
		/// the same type. Only the chosen fact itself is copied or matched, and the sex fact is
		/// never picked up for attachment copying.
		/// </summary>
		private bool _appendMode;

		/// <summary>
		/// Created anew by each PerformMerge overload. It copies media between the read, merge and
		/// output databases and adds its failures to _exceptions.
		/// </summary>
		private MergeMediaManager _mergeMediaManager;

		private bool _mergeResult;

		/// <summary>
		/// MergeOtherDbObjects returns at once unless this is set. Only then are unlinked tasks,
		/// unlinked media and the remaining repositories, master sources and citations of the merge
		/// database copied.
		/// </summary>
		private bool _mergingEntireFile;

		/// <summary>
		/// IDs of master sources created in the output during this run. CreateNewDbSource uses them
		/// to skip matching for citations under such a master source, since no host citation can
		/// already point at it.
		/// </summary>
		private readonly List<MasterSourceID> _addedMasterSources = new List<MasterSourceID>();

		/// <summary>
		/// Receives ex.ToString() for every exception caught anywhere in a merge. MergeResult is
		/// computed from its count at the end of the file merge.
		/// </summary>
		private readonly List<string> _exceptions = new List<string>();

		/// <summary>
		/// Keyed by the merge person's ID. The stored MrgPerson always has that same ID, so each
		/// merge person appears at most once.
		/// </summary>
		private readonly Dictionary<PersonID, MergePerson> _people = new Dictionary<PersonID, MergePerson>();

		/// <summary>
		/// Maps a lower-cased place name to a host place ID. The background thread fills it,
		/// CreatePlace extends it, and for duplicate names the first place loaded wins.
		/// </summary>
		private readonly Dictionary<string, PlaceID> _placeLookup = new Dictionary<string, PlaceID>();

		/// <summary>
		/// Keyed by the merge-side relationship ID. Values come from AddMergePerson,
		/// InitRelationships and AddMergeRelationship.
		/// </summary>
		private readonly Dictionary<RelationshipID, MergeRelationship> _relationships = new Dictionary<RelationshipID, MergeRelationship>();

		/// <summary>
		/// Host data service; _dbRead below is the database behind it. In the same-tree merge,
		/// _dbMerge and _dbOutput are both set to _dbRead.
		/// </summary>
		private IDataService _dbManagerRead;

		private IFtmDatabaseNext _dbMerge;

		/// <summary>
		/// True when the merge database's media directory lies under the system temp path. It is
		/// only passed on to MergeMediaManager.
		/// </summary>
		private bool _dbMergeIsInTemp;

		/// <summary>
		/// Database where new rows are written. The merge transaction is opened on it, so all
		/// writes commit or roll back together.
		/// </summary>
		private IFtmDatabaseNext _dbOutput;

		private IFtmDatabaseNext _dbRead;

		/// <summary>
		/// Lazily filled by mergeFactTypeToFtmFactType through its ref parameter. Fact types
		/// created later are appended so that later lookups find them.
		/// </summary>
		private List<IFactType> _dbIFactTypes;

		/// <summary>
		/// Database-level counterpart of _dbIFactTypes. It is filled on the first lookup, which is
		/// why CreateNewDbFactType can append to it without a null check.
		/// </summary>
		private List<IDbFactType> _dbFactTypes;

		private ImportDbWrapper _dbHelper;

		private IDataService _mergeDataService;

		/// <summary>
		/// Set after CreateNewDbTask has mapped every merge task tag to a host tag. The mapping
		/// therefore runs once per MergeManager, not once per task.
		/// </summary>
		private bool _mergedDbTaskTags;

		/// <summary>
		/// This and the next five lists are snapshots of host objects, loaded on first use and
		/// searched when matching. Some methods append what they create so that later matches can
		/// find it.
		/// </summary>
		private List<IDbRepository> _dbRepositories;

		private List<IDbMasterSource> _dbMasterSources;

		private List<IDbSource> _dbSources;

		private List<IRepository> _repositories;

		private List<IMasterSource> _masterSources;

		private List<ICitation> _dbCitations;

		private readonly Thread _placeCacheThread;

		/// <summary>
		/// Merge relationship ID mapped to output relationship ID for every relationship
		/// CreateDbRelationship made. CreateNewRelationships skips merge relationships already
		/// listed here, and CreateDbRelationship reuses the mapped one instead of creating it
		/// again.
		/// </summary>
		private readonly Dictionary<int, int> relationshipLookup = new Dictionary<int, int>();

		/// <summary>
		/// Merge repository ID mapped to output repository ID. The same pattern holds for the next
		/// two maps. Each entry is written once, when the object is first matched or created.
		/// </summary>
		private readonly Dictionary<int, int> mergeReposProcessed = new Dictionary<int, int>();

		private readonly Dictionary<int, int> mergeMasterSourcesProcessed = new Dictionary<int, int>();

		private readonly Dictionary<int, int> mergeCitationsProcessed = new Dictionary<int, int>();

		/// <summary>
		/// Merge tag ID mapped to the host tag with the same name. It is filled the first time
		/// CreateNewDbTask runs.
		/// </summary>
		private readonly Dictionary<int, IDbTag> dbTaskTags = new Dictionary<int, IDbTag>();

		public string MediaSourcePath => _dbManagerRead?.FileName;

		/// <summary>
		/// Starts filling the place cache on a background thread straight away, so later
		/// CreatePlace calls can reuse existing host places. The cast requires dbManager to be a
		/// DataManager; any other implementation throws InvalidCastException here.
		/// </summary>
		public MergeManager(IDataService dbManager)
		{
			_dbManagerRead = dbManager;
			_dbRead = ((DataManager) _dbManagerRead).NextDB;
			_placeCacheThread = new Thread(LoadPlaceCache) {IsBackground = true};
			_placeCacheThread.Start();
		}

		public bool AppendingFile
		{
			get => _appendMode;
			set => _appendMode = value;
		}

		public bool MergingEntireFile
		{
			get => _mergingEntireFile;
			set => _mergingEntireFile = value;
		}

		public int NumPeople => _people.Count;

		/// <summary>
		/// Clears only the person entries. Relationship entries in _relationships are left as they
		/// are.
		/// </summary>
		public void ClearMergePeople()
		{
			if (_people != null && _people.Count > 0)
			{
				_people.Clear();
			}
		}

		/// <summary>
		/// Runs on _placeCacheThread. An exception for one place is swallowed so that the rest of
		/// the places still load, and a name that is already a key keeps its first place ID.
		/// </summary>
		private void LoadPlaceCache()
		{
			foreach (var place in _dbManagerRead.Places.GetAll())
			{
				try
				{
					if (!_placeLookup.ContainsKey(place.Name.ToString().ToLower()))
					{
						_placeLookup.Add(place.Name.ToString().ToLower(), place.ID);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Looks up places case-insensitively by lower-casing both sides. An existing host place is
		/// returned unchanged; otherwise a new place is created in the host and added to the cache,
		/// so a second call with the same name reuses it.
		/// </summary>
		private IPlace CreatePlace(IPlaceName name)
		{
			IPlace result = null;
			PlaceID placeID = default;
			_placeCacheThread.Join();
			if (_placeLookup.TryGetValue(name.ToString().ToLower(), out placeID))
			{
				return _dbManagerRead.Places.Get(placeID);
			}
			result = _dbManagerRead.Places.Create(name);
			_placeLookup.Add(result.Name.ToString().ToLower(), result.ID);
			return result;
		}

		/// <summary>
		/// Finds a host fact type whose Label equals factType.Label exactly (case-sensitive) and
		/// where both types have bit 256 set in Info, or both have bit 512 set. The search runs on
		/// dbManager.FactTypes. The list is only created here, so callers can append new types to
		/// it. Returns null when nothing matches.
		/// </summary>
		public static IFactType mergeFactTypeToFtmFactType(IDataService dbManager, IFactType factType, ref List<IFactType> dbFactTypes)
		{
			if (dbFactTypes == null)
			{
				dbFactTypes = new List<IFactType>(dbManager.FactTypes.GetAll());
			}
			return dbManager.FactTypes.Find(delegate(IFactType ft)
			{
				var result = false;
				if (string.Compare(ft.Label, factType.Label, false) == 0 && (((int) ft.Info & 256) == 256 && ((int) factType.Info & 256) == 256 || ((int) ft.Info & 512) == 512 && ((int) factType.Info & 512) == 512))
				{
					result = true;
				}
				return result;
			});
		}

		/// <summary>
		/// Fact type IDs below 1000 match only by identical ID. Higher IDs match by case-sensitive
		/// Name plus a shared 256 or 512 bit in FactClass. For example, merge type 1005 with Name
		/// "X" and FactClass 256 matches a host type "X" with FactClass 257, whatever the host
		/// type's ID. Callers create a new type when this returns null.
		/// </summary>
		public static IDbFactType mergeFactTypeToFtmFactType(IFtmDatabaseNext dbManager, IDbFactType factType, ref List<IDbFactType> dbFactTypes)
		{
			if (dbFactTypes == null)
			{
				dbFactTypes = new List<IDbFactType>(((IDbManagersProvider) dbManager).DbFactTypeManager.GetAll());
			}
			return dbFactTypes.Find(delegate(IDbFactType ft)
			{
				var result = false;
				if (factType.ID < 1000)
				{
					if (factType.ID == ft.ID)
					{
						result = true;
					}
				}
				else if (string.Compare(ft.Name, factType.Name, false) == 0 &&
				         ((ft.FactClass & 256) == 256 && (factType.FactClass & 256) == 256 ||
				          (ft.FactClass & 512) == 512 && (factType.FactClass & 512) == 512))
				{
					result = true;
				}
				return result;
			});
		}

		public event EventHandler OnRecordProcessed;

		public event PlaceAdded OnPlaceAdded;

		public event PersonAdded OnPersonAdded;

		public event PersonDeleted OnPersonDeleted;

		public event CitationAdded OnCitationAdded;

		public event MediaAdded OnMediaAdded;

		/// <summary>
		/// Raised once for each person processed in the file merge, with null sender and arguments,
		/// so a listener can count progress.
		/// </summary>
		private void recordProcessed()
		{
			if (OnRecordProcessed != null)
			{
				OnRecordProcessed.Invoke(null, null);
			}
		}

		private void citationAdded(ICitation c)
		{
			if (OnCitationAdded != null)
			{
				OnCitationAdded(c);
			}
		}

		private void personAdded(IPerson p)
		{
			if (OnPersonAdded != null)
			{
				OnPersonAdded(p);
			}
		}

		private void personDeleted(PersonData pData)
		{
			if (OnPersonDeleted != null)
			{
				OnPersonDeleted(pData);
			}
		}

		private void placeAdded(IPlace place)
		{
			if (OnPlaceAdded != null)
			{
				OnPlaceAdded(place);
			}
		}

		private void mediaAdded(IMedia media)
		{
			if (OnMediaAdded != null)
			{
				OnMediaAdded(media);
			}
		}

		public bool MergeResult => _mergeResult;

		/// <summary>
		/// Returns the stored list itself, so a caller that changes items changes the pending
		/// choices. An unknown ID yields a fresh empty list that is not stored.
		/// </summary>
		public List<MergeFact> GetMergePersonFacts(PersonID MergePersonID)
		{
			if (_people.ContainsKey(MergePersonID))
			{
				return _people[MergePersonID].facts;
			}
			return new List<MergeFact>();
		}

		public List<MergeFact> GetMergeRelationshipFacts(RelationshipID MergeRelationshipID)
		{
			if (_relationships.ContainsKey(MergeRelationshipID))
			{
				return _relationships[MergeRelationshipID].facts;
			}
			return new List<MergeFact>();
		}

		/// <summary>
		/// For an unknown ID, TryGetValue leaves the default struct, so the result is null, exactly
		/// as for a person added without a host match.
		/// </summary>
		public IPerson GetMatchingHostPerson(IPerson mergePerson)
		{
			var result = default(MergePerson);
			_people.TryGetValue(mergePerson.ID, out result);
			return result.FTMPerson;
		}

		/// <summary>
		/// Returns the default (invalid) ID both when the relationship is unknown and when it has
		/// no host match. Callers cannot tell these two cases apart.
		/// </summary>
		public RelationshipID GetMatchingHostRelationshipID(RelationshipID mergeRelationshipID)
		{
			if (_relationships.ContainsKey(mergeRelationshipID))
			{
				var mergeRelationship = _relationships[mergeRelationshipID];
				if (mergeRelationship.FTMRelationshipID.IsValid)
				{
					return _relationships[mergeRelationshipID].FTMRelationshipID;
				}
			}
			return default;
		}

		/// <summary>
		/// Records the choices for one person. The facts are sorted and then split by bit 512 of
		/// the fact type's Info. Facts with that bit, whose owner the code treats as an
		/// IRelationship, are grouped per relationship. All other facts stay on the person. A
		/// relationship fact is kept only when its relationship already has a host match, and
		/// relationship facts that are not IOwned are dropped.
		/// </summary>
		public void AddMergePerson(IPerson MergePerson, IPerson FTMPerson, List<MergeFact> factsToMerge, List<MergeNote> notesToMerge)
		{
			var result = default(MergePerson);
			result.MrgPerson = MergePerson;
			result.FTMPerson = FTMPerson;
			// Sorts the caller's list in place, so the caller sees the new order too.
			factsToMerge.Sort(new MergeFactComparer());
			var personFacts = new List<MergeFact>();
			var relationshipFacts = new Dictionary<MergeFact, RelationshipID>();
			foreach (var mergeFact in factsToMerge)
			{
				if (((int) mergeFact.fact.Type.Info & 512) == 512)
				{
					if (mergeFact.fact is IOwned)
					{
						var id = ((mergeFact.fact as IOwned).Owner as IRelationship).ID;
						relationshipFacts.Add(mergeFact, id);
					}
				}
				else
				{
					personFacts.Add(mergeFact);
				}
			}
			result.facts = personFacts;
			result.notes = notesToMerge;
			var mergeRelationships = new Dictionary<RelationshipID, MergeRelationship>();
			foreach (var relationshipFact in relationshipFacts.Keys)
			{
				var relationshipResult = default(MergeRelationship);
				// For the second and later facts of one relationship, the entry already exists.
				// Adding to its list changes the stored entry because the list is shared, even
				// though the struct value is a copy.
				if (mergeRelationships.TryGetValue(relationshipFacts[relationshipFact], out relationshipResult))
				{
					var facts = relationshipResult.facts;
					if (relationshipResult.FTMRelationshipID.IsValid)
					{
						facts.Add(relationshipFact);
					}
				}
				else
				{
					relationshipResult.MergeRelationshipID = relationshipFacts[relationshipFact];
					// With no host person there can be no host relationship. The entry is still
					// recorded, but its facts list stays empty.
					relationshipResult.FTMRelationshipID = FTMPerson == null ? default : GetMatchingHostRelationshipID(relationshipResult.MergeRelationshipID);
					var facts = new List<MergeFact>();
					if (relationshipResult.FTMRelationshipID.IsValid)
					{
						facts.Add(relationshipFact);
					}
					relationshipResult.facts = facts;
					mergeRelationships.Add(relationshipResult.MergeRelationshipID, relationshipResult);
				}
			}
			// Example: a merge person first added with host A and later re-added with host B sets
			// hostChanged. InitRelationships then rebuilds the relationship entries from the new
			// pairing, and mergeRelationships built above is discarded.
			var hostChanged = false;
			if (_people.ContainsKey(MergePerson.ID))
			{
				if (FTMPerson != null && !EqualityComparer<IPerson>.Default.Equals(_people[MergePerson.ID].FTMPerson, FTMPerson))
				{
					hostChanged = true;
				}
				_people[MergePerson.ID] = result;
				if (hostChanged)
				{
					InitRelationships(MergePerson.ID);
				}
			}
			else
			{
				_people.Add(MergePerson.ID, result);
			}
			// When the host did not change, each computed entry replaces any older entry for the
			// same relationship. Earlier fact choices for it are therefore overwritten.
			if (!hostChanged)
			{
				foreach (var mergeRelationship in mergeRelationships.Values)
				{
					var mergeRelationshipID = mergeRelationship.MergeRelationshipID;
					if (mergeRelationshipID.IsValid)
					{
						if (_relationships.ContainsKey(mergeRelationship.MergeRelationshipID))
						{
							_relationships[mergeRelationship.MergeRelationshipID] = mergeRelationship;
						}
						else
						{
							_relationships.Add(mergeRelationship.MergeRelationshipID, mergeRelationship);
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds relationship entries after a person's host changes. For each relationship of
		/// the merge person, both partners are translated to their host people through _people
		/// (null when unmatched). Every host relationship of the host person with exactly those two
		/// partners is then recorded, and two null partners count as equal. An existing entry is
		/// replaced only when it points at a different host relationship, so choices already made
		/// for the same pairing survive.
		/// </summary>
		private void InitRelationships(PersonID MergePersonID)
		{
			var mergePerson = _people[MergePersonID];
			if (mergePerson.MrgPerson == null || mergePerson.FTMPerson == null)
			{
				return;
			}
			foreach (var relationship in mergePerson.MrgPerson.GetRelationships(false))
			{
				IPerson hostPrimary = null;
				IPerson hostSecondary = null;
				if (relationship.Primary != null)
				{
					var primaryResult = default(MergePerson);
					_people.TryGetValue(relationship.Primary.ID, out primaryResult);
					hostPrimary = primaryResult.FTMPerson;
				}
				if (relationship.Secondary != null)
				{
					var secondaryResult = default(MergePerson);
					_people.TryGetValue(relationship.Secondary.ID, out secondaryResult);
					hostSecondary = secondaryResult.FTMPerson;
				}
				foreach (var hostRelationship in _people[MergePersonID].FTMPerson.GetRelationships(false))
				{
					if (EqualityComparer<IPerson>.Default.Equals(hostPrimary, hostRelationship.Primary) && EqualityComparer<IPerson>.Default.Equals(hostSecondary, hostRelationship.Secondary))
					{
						var mergeRelationship = default(MergeRelationship);
						mergeRelationship.MergeRelationshipID = relationship.ID;
						mergeRelationship.FTMRelationshipID = hostRelationship.ID;
						mergeRelationship.facts = InitRelationshipMergeFacts(relationship, hostRelationship);
						if (_relationships.ContainsKey(relationship.ID))
						{
							if (_relationships[relationship.ID].FTMRelationshipID != hostRelationship.ID)
							{
								_relationships[relationship.ID] = mergeRelationship;
							}
						}
						else
						{
							_relationships.Add(relationship.ID, mergeRelationship);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds default choices for each preferred fact of the merge relationship. If the host
		/// has a fact of the same type whose lower-cased, trimmed text contains the merge fact's
		/// text, the fact is discarded while its attachments are kept. If the host fact differs,
		/// the merge fact is added as an alternate. If the host has no fact of that type, it
		/// becomes preferred. Example: host "a, b" contains merge "b", which gives
		/// DiscardButKeepAll.
		/// </summary>
		private static List<MergeFact> InitRelationshipMergeFacts(IRelationship mergeRel, IRelationship ftmRel)
		{
			var list = new List<MergeFact>();
			foreach (var mergeRelFact in (mergeRel).Facts.GetPreferred())
			{
				var result = default(MergeFact);
				result.fact = mergeRelFact;
				var mFact = (ftmRel).Facts.Find(fact => fact.Type.ID == mergeRelFact.Type.ID);
				if (mFact != null)
				{
					if (mFact.ToString().ToLower().Trim().Contains((mergeRelFact).ToString().ToLower().Trim()))
					{
						result.flag = MergeFlag.DiscardButKeepAll;
					}
					else
					{
						result.flag = MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
					}
				}
				else
				{
					result.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
				}
				list.Add(result);
			}
			return list;
		}

		private IDbPerson ReadDbPerson(int id)
		{
			return ((IDbManagersProvider) _dbOutput).DbPersonManager.Get(id);
		}

		private IDbRelationship ReadDbRelationship(int id)
		{
			return ((IDbManagersProvider) _dbOutput).DbRelationshipManager.Get(id);
		}

		private IList<IDbNote> ReadDbNotes(IDbDataObject dbObject)
		{
			return ((IDbManagersProvider) _dbOutput).DbNoteManager.GetNotes(dbObject);
		}

		private IList<IDbTask> ReadDbTasks(IDbDataObject dbObject)
		{
			return ((IDbManagersProvider) _dbOutput).DbTaskManager.GetTasks(dbObject);
		}

		/// <summary>
		/// Only fact types with ID below 1000 are touched here. When the host type with the same ID
		/// has a different FactClass, the host type gets bits 4 and 1 added and is saved. For
		/// example, a host FactClass of 256 becomes 261. Types from 1000 upward are mapped or
		/// created later, when a fact that uses them is copied.
		/// </summary>
		private void MergeDbFactTypes()
		{
			var dbFactTypes = ((IDbManagersProvider) _dbMerge).DbFactTypeManager.GetAll();
			if (!dbFactTypes.Any())
			{
				return;
			}
			// Groups all fact type updates under one merge command sized by the number of merge
			// fact types.
			using (CommandCreators.MergeCommandCreator.Create<CommandMergeFactTypes>(dbFactTypes.Count))
			{
				foreach (var factType in dbFactTypes)
				{
					if (factType.ID < 1000)
					{
						var dbFactType = ((IDbManagersProvider) _dbRead).DbFactTypeManager.Get(factType.ID);
						if (dbFactType != null && dbFactType.FactClass != factType.FactClass)
						{
							var factClass = dbFactType.FactClass;
							factClass = factClass | 4 | 1;
							dbFactType.FactClass = factClass;
							dbFactType.Save();
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the note choices of a matched person. For each merge note, the choice with the
		/// same note type is looked up. When that choice has both a host note and an import note,
		/// its action decides the result. Preferred puts the import text before the host text,
		/// Alternate appends it after, Replace overwrites the host text, and Discard changes
		/// nothing. A missing host note is created from the import text.
		/// </summary>
		private void MergePersonNotes(MergePerson mPerson)
		{
			var hostContainer = mPerson.FTMPerson as INoteContainer;
			using (var enumerator = (mPerson.MrgPerson as INoteContainer).Notes.GetAll().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var mPersonNote = enumerator.Current;
					{
						var mNote = mPerson.notes.Find(n => n.ImportNote.Type == mPersonNote.Type);
						if (mNote.HostNote != null && mNote.ImportNote != null)
						{
							var mergeAction = MergeFact.GetMergeAction(mNote.Flag);
							if (hostContainer == null)
							{
								continue;
							}
							var iNote = hostContainer.Notes.Find(n => n.Type == mNote.ImportNote.Type);
							switch (mergeAction)
							{
								case MergeFlag.Discard:
									continue;
								case MergeFlag.Preferred:
								{
									if (iNote != null)
									{
										// Argument order decides which text comes first. With host
										// "A" and import "B", Preferred yields RtfAppend("B",
										// "A"), while Alternate below yields RtfAppend("A", "B").
										iNote.Text = Utils.RtfAppend(mNote.ImportNote.Text, iNote.Text, true);
										continue;
									}
									hostContainer.Notes.Create(new NoteData(mNote.ImportNote.Type, mNote.ImportNote.Text, false));
									continue;
								}
								case MergeFlag.Alternate:
								{
									if (iNote != null)
									{
										iNote.Text = Utils.RtfAppend(iNote.Text, mNote.ImportNote.Text, true);
										continue;
									}
									hostContainer.Notes.Create(new NoteData(mNote.ImportNote.Type, mNote.ImportNote.Text, false));
									continue;
								}
								case MergeFlag.Replace:
								{
									if (iNote != null)
									{
										iNote.Text = mNote.ImportNote.Text;
										continue;
									}
									hostContainer.Notes.Create(new NoteData(mNote.ImportNote.Type, mNote.ImportNote.Text, false));
									continue;
								}
								default:
								{
									continue;
								}
							}
						}
					}
					// Reached only when no recorded choice paired this note with a host note. The
					// merge text is then appended after an existing note of the same type, or a
					// new note is created.
					var note = hostContainer.Notes.Find(mPersonNote.Type);
					if (note != null)
					{
						note.Text = Utils.RtfAppend(note.Text, mPersonNote.Text, true);
					}
					else
					{
						hostContainer.Notes.Create(new NoteData(mPersonNote.Type, mPersonNote.Text, false));
					}
				}
			}
		}

		/// <summary>
		/// Every write goes through one transaction on _dbOutput, which is committed only if
		/// nothing escapes the outer try. A person whose merge throws is recorded in _exceptions
		/// and skipped, and the other people continue. DataIsNotAvailableException is instead
		/// rethrown so that it aborts the whole transaction. People are merged first because
		/// CreateNewRelationships needs dictMergeIDtoNewID.
		/// </summary>
		public void PerformMerge(IDataService MergeDataService, IFtmDatabaseNext dbOutput)
		{
			_mergeDataService = MergeDataService;
			_dbMerge = ((DataManager) _mergeDataService).NextDB;
			_dbOutput = dbOutput;
			_dbHelper = new ImportDbWrapper(_dbOutput);
			// IndexOf returning 0 means the media directory path starts with the temp path.
			if (_dbMerge.MediaDirectory.IndexOf(Path.GetTempPath()) == 0)
			{
				_dbMergeIsInTemp = true;
			}
			_mergeMediaManager = new MergeMediaManager(_dbRead, _dbMerge, _dbOutput, _exceptions, _dbMergeIsInTemp);
			// Maps each merge person ID to its output person ID, for new and for matched people
			// alike. AttachParents and CreateNewRelationships use it to translate partners and
			// children.
			var dictMergeIDtoNewID = new Dictionary<int, int>();
			try
			{
				using (IDQTransaction dqTransaction = _dbOutput.BeginTransaction())
				{
					MergeDbFactTypes();
					foreach (var mPerson in _people.Values)
					{
						try
						{
							var mergeAsNew = false;
							var fTMPerson = mPerson.FTMPerson;
							var mrgPerson = mPerson.MrgPerson;
							IDbPerson dbPerson = null;
							var dbMrgPerson = ((IDbManagersProvider) _dbMerge).DbPersonManager.Get((int) mrgPerson.ID);
							using (var mergeCommand = CommandCreators.MergeCommandCreator.Create<CommandMergePerson>())
							{
								// An unmatched person is created fresh, with a preferred name fact
								// (type 1) and a type 48 fact holding Sex formatted as its numeric
								// value ("D"). The citations, notes and media of the merge
								// person's corresponding facts are then copied onto these two new
								// facts, followed by the person-level notes, web links and sticky
								// notes.
								if (fTMPerson == null)
								{
									mergeAsNew = true;
									IDbFact dbFNameFact;
									IDbFact dbFSexFact;
									using (DefaultCommandOwnerTitleScope.OpenPersonScope(mrgPerson.Name))
									{
										dbPerson = ((IDbManagersProvider) _dbOutput).DbPersonManager.CreatePerson(0, Guid.Empty);
										dbFNameFact = _dbHelper.CreatePreferredFact(dbPerson, (FactTypeID) 1, mrgPerson.Name.Text);
										dbFSexFact = _dbHelper.CreatePreferredFact(dbPerson, (FactTypeID) 48, mrgPerson.Sex.ToString("D"));
										dbPerson.SetFactPreferred(dbFNameFact);
										dbPerson.SetFactPreferred(dbFSexFact);
									}
									var dbMFNameFact = ((IDbManagersProvider) _dbMerge).DbFactManager.Get(dbMrgPerson.NameFactId);
									var dbMFSexFact = ((IDbManagersProvider) _dbMerge).DbFactManager.Get(dbMrgPerson.SexFactId);
									AttachCitations(dbMFNameFact, dbFNameFact, _dbMerge);
									AttachNotes(dbMFNameFact, dbFNameFact);
									_mergeMediaManager.AttachMedia(dbMFNameFact, dbFNameFact);
									AttachCitations(dbMFSexFact, dbFSexFact, _dbMerge);
									AttachNotes(dbMFSexFact, dbFSexFact);
									_mergeMediaManager.AttachMedia(dbMFSexFact, dbFSexFact);
									AttachNotes(dbMrgPerson, dbPerson);
									AttachWebLinks(dbMrgPerson, dbPerson);
									AttachStickyNotes((long) dbMrgPerson.ID, (long) dbPerson.ID);
								}
								else
								{
									MergeWeblinks(mrgPerson as IWebLinkContainer, fTMPerson as IWebLinkContainer);
									dbPerson = ((IDbManagersProvider) _dbOutput).DbPersonManager.Get((int) fTMPerson.ID);
									if (mPerson.notes != null)
									{
										MergePersonNotes(mPerson);
									}
									AttachStickyNotes((long) (int) mrgPerson.ID, (long) dbPerson.ID);
								}
								mergeCommand.UpdateCommand(dbPerson?.ID, dbPerson.ToString(), mrgPerson.ToString());
								// Media and tasks are attached for both new and matched people
								// before the facts are merged.
								_mergeMediaManager.AttachMedia(dbMrgPerson, dbPerson);
								AttachTasks((IDbDataObject) dbMrgPerson, (IDbDataObject) dbPerson);
								// The merge ID is unique here because _people is keyed by it.
								dictMergeIDtoNewID.Add((int) mrgPerson.ID, dbPerson.ID);
								MergePersonFacts(mPerson, mergeAsNew, dbPerson);
								recordProcessed();
							}
						}
						catch (DataIsNotAvailableException)
						{
							throw;
						}
						catch (Exception ex)
						{
							_exceptions.Add(ex.ToString());
						}
					}
					// Relationships are created first and relationship fact choices applied
					// afterwards, both under one merge command, so the choices act on
					// relationships that already exist.
					using (CommandCreators.MergeCommandCreator.Create<CommandMergeRelationship>())
					{
						CreateNewRelationships(dictMergeIDtoNewID);
						MergeRelationshipDbFacts();
					}
					// Runs last so that the processed maps already filled by citations,
					// repositories and master sources keep those objects from being created twice.
					MergeOtherDbObjects();
					dqTransaction.Commit();
				}
			}
			catch (Exception ex3)
			{
				_exceptions.Add(ex3.ToString());
			}
			// Also false when the outer catch fired, in which case nothing was committed.
			_mergeResult = _exceptions.Count <= 0;
		}

		/// <summary>
		/// Copies every link without checking for duplicates. It is used only for a newly created
		/// person, who has no links yet.
		/// </summary>
		private void AttachWebLinks(IDbPerson sourcePerson, IDbPerson hostPerson)
		{
			foreach (var dbw in sourcePerson.WebLinks)
			{
				var webLink = hostPerson.CreateWebLink();
				webLink.Title = dbw.Title;
				webLink.Url = dbw.Url;
				webLink.Save();
			}
		}

		/// <summary>
		/// Adds only links whose URL is not already on the target. The comparison is exact and
		/// case-sensitive, and titles of existing links are left alone.
		/// </summary>
		private void MergeWeblinks(IWebLinkContainer fromContainer, IWebLinkContainer toContainer)
		{
			foreach (var iwebLink in fromContainer.WebLinks.GetAll())
			{
				var linkUrl = iwebLink.URL;
				if (toContainer.WebLinks.Find(l => l.URL == linkUrl) == null)
				{
					toContainer.WebLinks.Create(new WebLinkData(iwebLink));
				}
			}
		}

		/// <summary>
		/// Copies objects that no merged person reached. A merge task is skipped when a host
		/// unlinked task has the same text and create date. The matched host task is removed from
		/// the candidate list, so two identical merge tasks need two host tasks to be skipped.
		/// Repositories come before master sources, and master sources before citations, so each
		/// can be linked to the output object its parent was mapped to.
		/// </summary>
		private void MergeOtherDbObjects()
		{
			if (!_mergingEntireFile)
			{
				return;
			}
			var dbTasks = ((IDbManagersProvider) _dbMerge).DbTaskManager.GetUnlinkedTasks();
			var unlinkedTasks = ((IDbManagersProvider) _dbRead).DbTaskManager.GetUnlinkedTasks();
			if (dbTasks.Any())
			{
				using (CommandCreators.MergeCommandCreator.Create<CommandMergeTasks>(dbTasks.Count))
				{
					foreach (var dbTask in dbTasks)
					{
						var isMatch = false;
						for (var i = unlinkedTasks.Count - 1; i >= 0; i--)
						{
							if (string.Compare(unlinkedTasks[i].Text, dbTask.Text) == 0 && unlinkedTasks[i].CreateDate.Equals(dbTask.CreateDate))
							{
								unlinkedTasks.RemoveAt(i);
								isMatch = true;
								break;
							}
						}
						if (!isMatch)
						{
							CreateNewDbTask(dbTask, null);
						}
					}
				}
			}
			_mergeMediaManager.ProcessUnlinkedMedias();
			var dbRepositories = ((IDbManagersProvider) _dbMerge).DbRepositoryManager.GetAll();
			// The count check is a quick skip. For example, with 5 merge repositories of which 3
			// were already pulled in through citations, 5 > 3, so the loop runs and creates only
			// the remaining 2.
			if (dbRepositories != null && dbRepositories.Count > mergeReposProcessed.Count)
			{
				using (CommandCreators.MergeCommandCreator.Create<CommandMergeRepositories>(dbRepositories.Count))
				{
					foreach (var dbRepository in dbRepositories)
					{
						if (!mergeReposProcessed.ContainsKey(dbRepository.ID))
						{
							CreateNewDbRepository(dbRepository);
						}
					}
				}
			}
			var dbMasterSources = ((IDbManagersProvider) _dbMerge).DbMasterSourceManager.GetAll();
			if (dbMasterSources != null && dbMasterSources.Count > mergeMasterSourcesProcessed.Count)
			{
				using (CommandCreators.MergeCommandCreator.Create<CommandMergeSources>(dbMasterSources.Count))
				{
					foreach (var dbMasterSource in dbMasterSources)
					{
						if (!mergeMasterSourcesProcessed.ContainsKey(dbMasterSource.ID))
						{
							int repositoryId;
							if (dbMasterSource.RepositoryID > 0 && mergeReposProcessed.TryGetValue(dbMasterSource.RepositoryID, out repositoryId))
							{
								CreateNewDbMasterSource(dbMasterSource, ((IDbManagersProvider) _dbOutput).DbRepositoryManager.Get(repositoryId));
							}
							else
							{
								CreateNewDbMasterSource(dbMasterSource, null);
							}
						}
					}
				}
			}
			var dbSources = ((IDbManagersProvider) _dbMerge).DbCitationManager.GetAll();
			if (dbSources != null && dbSources.Count > mergeCitationsProcessed.Count)
			{
				using (CommandCreators.MergeCommandCreator.Create<CommandMergeCitations>(dbSources.Count))
				{
					foreach (var dbSource in dbSources)
					{
						if (!mergeCitationsProcessed.ContainsKey(dbSource.ID))
						{
							int masterSourceId;
							if (dbSource.MasterSourceID > 0 && mergeMasterSourcesProcessed.TryGetValue(dbSource.MasterSourceID, out masterSourceId))
							{
								CreateNewDbSource(dbSource, ((IDbManagersProvider) _dbOutput).DbMasterSourceManager.Get(masterSourceId), null);
							}
							else
							{
								CreateNewDbSource(dbSource, null, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each merged person, its parent links are attached first, and then each of its
		/// relationships is handled once. Both partners are translated to output IDs, with 0 when a
		/// partner was not merged. The host person's relationships are searched for the same pair,
		/// including half-filled host relationships. A matched relationship gets any missing
		/// children added. An unmatched one is created when at least one partner or child exists in
		/// the output.
		/// </summary>
		private void CreateNewRelationships(Dictionary<int, int> dictMergeIDtoNewID)
		{
			foreach (var key in dictMergeIDtoNewID.Keys)
			{
				var mergePerson = ((IDbManagersProvider) _dbMerge).DbPersonManager.Get(key);
				var ftmPerson = ReadDbPerson(dictMergeIDtoNewID[key]);
				AttachParents(ftmPerson, mergePerson, dictMergeIDtoNewID);
				foreach (var dbMrgRelationship in mergePerson.Relationships)
				{
					if (relationshipLookup.ContainsKey(dbMrgRelationship.ID))
					{
						continue;
					}
					try
					{
						var primaryId = 0;
						var secondaryId = 0;
						if (dbMrgRelationship.Person1ID > 0)
						{
							dictMergeIDtoNewID.TryGetValue(dbMrgRelationship.Person1ID, out primaryId);
						}
						if (dbMrgRelationship.Person2ID > 0)
						{
							dictMergeIDtoNewID.TryGetValue(dbMrgRelationship.Person2ID, out secondaryId);
						}
						var primary = primaryId > 0 ? ReadDbPerson(primaryId) : null;
						var secondary = secondaryId > 0 ? ReadDbPerson(secondaryId) : null;
						IDbRelationship dbRelationship = null;
						var found = false;
						foreach (var hostRelationship in ftmPerson.Relationships)
						{
							// Non-positive partner IDs are treated as 0, meaning "no partner on
							// this side".
							var hostPrimaryId = hostRelationship.Person1ID <= 0 ? 0 : hostRelationship.Person1ID;
							var hostSecondaryId = hostRelationship.Person2ID <= 0 ? 0 : hostRelationship.Person2ID;
							// Exact pair: each merged child of the merge relationship that is not
							// already a child of the host relationship is linked to it. continue
							// keeps scanning the remaining host relationships.
							if (hostPrimaryId > 0 && hostPrimaryId == primaryId)
							{
								if (hostSecondaryId > 0 && hostSecondaryId == secondaryId)
								{
									found = true;
									dbRelationship = hostRelationship;
									foreach (var mergeChildRelationship in dbMrgRelationship.ChildRelationships)
									{
										var childId = 0;
										dictMergeIDtoNewID.TryGetValue(mergeChildRelationship.PersonId, out childId);
										var child = childId > 0 ? ReadDbPerson(childId) : null;
										var childExists = false;
										if (child != null)
										{
											foreach (var hostChildRelationship in hostRelationship.ChildRelationships)
											{
												if (hostChildRelationship.PersonId == child.ID)
												{
													childExists = true;
													break;
												}
											}
										}
										if (!childExists && child != null)
										{
											CreateDbChildRelationship(mergeChildRelationship, hostRelationship, child);
										}
									}
									continue;
								}
								// The host relationship has only a primary partner. If the merge
								// relationship also has only a primary, they are the same
								// relationship. Otherwise, if they share a merged child, the host
								// relationship is completed. Example: host (P, none) with child C
								// and merge (P, S) with child C sets the host's Person2ID to S's
								// output ID, saves it and uses it as dbRelationship.
								if (hostSecondaryId == 0)
								{
									if (secondaryId == 0)
									{
										found = true;
										dbRelationship = hostRelationship;
									}
									else
									{
										foreach (var mergeChildRelationship in dbMrgRelationship.ChildRelationships)
										{
											foreach (var hostChildRelationship in hostRelationship.ChildRelationships)
											{
												var childId = 0;
												dictMergeIDtoNewID.TryGetValue(mergeChildRelationship.PersonId, out childId);
												var child = childId > 0 ? ReadDbPerson(childId) : null;
												if (child != null && child.ID == hostChildRelationship.PersonId)
												{
													found = true;
													hostRelationship.Person2ID = secondary.ID;
													hostRelationship.Save();
													dbRelationship = hostRelationship;
													break;
												}
											}
										}
									}
								}
							}
							else if (hostSecondaryId > 0 && hostSecondaryId == secondaryId && hostRelationship.Person1ID == 0)
							{
								if (primaryId == 0)
								{
									found = true;
									dbRelationship = hostRelationship;
								}
								else
								{
									foreach (var mergeChildRelationship in dbMrgRelationship.ChildRelationships)
									{
										foreach (var hostChildRelationship in hostRelationship.ChildRelationships)
										{
											var childId = 0;
											dictMergeIDtoNewID.TryGetValue(mergeChildRelationship.PersonId, out childId);
											var child = childId > 0 ? ReadDbPerson(childId) : null;
											if (child != null && child.ID == hostChildRelationship.PersonId)
											{
												found = true;
												hostRelationship.Person1ID = primary.ID;
												hostRelationship.Save();
												dbRelationship = hostRelationship;
												break;
											}
										}
									}
								}
							}
						}
						// Stays false for a relationship created here, because
						// CreateDbRelationship already copied its facts. It becomes true only for
						// a matched host relationship that has no facts of its own.
						var copyFacts = false;
						if (!found)
						{
							var children = new Dictionary<IDbPerson, IDbChildRelationship>();
							foreach (var mergeChildRelationship in dbMrgRelationship.ChildRelationships)
							{
								var childId = 0;
								dictMergeIDtoNewID.TryGetValue(mergeChildRelationship.PersonId, out childId);
								var child = childId > 0 ? ReadDbPerson(childId) : null;
								if (child != null)
								{
									children.Add(child, mergeChildRelationship);
								}
							}
							// A merge relationship with no partner and no child present in the
							// output is not created at all.
							if (children.Count > 0 || primary != null || secondary != null)
							{
								copyFacts = false;
								dbRelationship = CreateDbRelationship(dbMrgRelationship, primary, secondary, true, true);
								foreach (var newChild in children.Keys)
								{
									CreateDbChildRelationship(children[newChild], dbRelationship, newChild);
								}
							}
						}
						else if (dbRelationship != null)
						{
							relationshipLookup[dbMrgRelationship.ID] = dbRelationship.ID;
							var facts = dbRelationship.Facts;
							if (facts == null || facts.Count == 0)
							{
								copyFacts = true;
							}
						}
						if (dbRelationship != null)
						{
							AttachNotes(dbMrgRelationship, dbRelationship);
							_mergeMediaManager.AttachMedia(dbMrgRelationship, dbRelationship);
						}
						if (copyFacts)
						{
							foreach (var dbFact in dbMrgRelationship.Facts)
							{
								// Fact types from 1000 upward are mapped by name and class to a
								// host type, or created when none matches. The same mapping
								// appears in CreateDbRelationship and MergeRelationshipDbFacts.
								var factTypeId = (FactTypeID) dbFact.FactTypeId;
								if ((int) factTypeId >= 1000)
								{
									var factType = ((IDbManagersProvider) _dbMerge).DbFactTypeManager.Get((int) factTypeId);
									var dbFactType = mergeFactTypeToFtmFactType(_dbRead, factType, ref _dbFactTypes);
									if (dbFactType == null)
									{
										dbFactType = CreateNewDbFactType(factType);
									}
									factTypeId = (FactTypeID) dbFactType.ID;
								}
								CreateNewDbFact(dbRelationship, dbFact, factTypeId, dbFact.IsPreferred);
							}
						}
						// The first relationship handled becomes the person's preferred
						// relationship when the person has none yet.
						if (ftmPerson.PreferredRelationshipId == 0 && dbRelationship != null)
						{
							ftmPerson.PreferredRelationshipId = dbRelationship.ID;
							ftmPerson.Save();
						}
					}
					catch (Exception ex)
					{
						_exceptions.Add(ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Reuses the output relationship already created for mergeRel if there is one; in that
		/// case nothing is copied again. Otherwise it creates the relationship, copies nature,
		/// status, privacy and ordering, saves it and records the mapping. With createFacts, every
		/// fact is copied together with its citations, notes and media. With checkPreferred, a
		/// partner with no preferred relationship gets this one when it was preferred on the merge
		/// side.
		/// </summary>
		private IDbRelationship CreateDbRelationship(IDbRelationship mergeRel, IDbPerson primary, IDbPerson secondary, bool checkPreferred, bool createFacts)
		{
			IDbRelationship dbRelationship = null;
			var existingId = 0;
			var mergePrimary = (mergeRel.Person1ID > 0) ? ((IDbManagersProvider) _dbMerge).DbPersonManager.Get(mergeRel.Person1ID) : null;
			var mergeSecondary = (mergeRel.Person2ID > 0) ? ((IDbManagersProvider) _dbMerge).DbPersonManager.Get(mergeRel.Person2ID) : null;
			if (relationshipLookup.TryGetValue(mergeRel.ID, out existingId))
			{
				dbRelationship = ReadDbRelationship(existingId);
			}
			else
			{
				dbRelationship = ((IDbManagersProvider) _dbOutput).DbRelationshipManager.CreateRelationship(primary, secondary);
				dbRelationship.Nature = mergeRel.Nature;
				dbRelationship.Status = mergeRel.Status;
				dbRelationship.Private = mergeRel.Private;
				dbRelationship.Order1 = mergeRel.Order1;
				dbRelationship.Order2 = mergeRel.Order2;
				dbRelationship.Save();
				relationshipLookup.Add(mergeRel.ID, dbRelationship.ID);
				if (createFacts)
				{
					foreach (var dbFact in mergeRel.Facts)
					{
						var factTypeID = (FactTypeID) dbFact.FactTypeId;
						if ((int) factTypeID >= 1000)
						{
							var factType = ((IDbManagersProvider) _dbMerge).DbFactTypeManager.Get((int) factTypeID);
							var dbFactType = mergeFactTypeToFtmFactType(_dbRead, factType, ref _dbFactTypes);
							if (dbFactType == null)
							{
								dbFactType = CreateNewDbFactType(factType);
							}
							factTypeID = (FactTypeID) dbFactType.ID;
						}
						var newFact = CreateNewDbFact(dbRelationship, dbFact, factTypeID, dbFact.IsPreferred);
						AttachCitations(dbFact, newFact, _dbMerge);
						AttachNotes(dbFact, newFact);
						_mergeMediaManager.AttachMedia(dbFact, newFact);
						// For fact type 4, when a merge partner's MarriageFactId points to this
						// fact and the output partner has none (below 1), the new fact is made
						// preferred on the output partner.
						if (dbFact.FactTypeId == 4)
						{
							if (primary != null && primary.MarriageFactId < 1 && mergePrimary != null && mergePrimary.MarriageFactId == dbFact.ID)
							{
								primary.SetFactPreferred(newFact);
								primary.Save();
							}
							if (secondary != null && secondary.MarriageFactId < 1 && mergeSecondary != null && mergeSecondary.MarriageFactId == dbFact.ID)
							{
								secondary.SetFactPreferred(newFact);
								secondary.Save();
							}
						}
					}
				}
			}
			if (checkPreferred)
			{
				if (primary != null && primary.PreferredRelationshipId == 0 && mergePrimary != null && mergePrimary.PreferredRelationshipId == mergeRel.ID)
				{
					primary.PreferredRelationshipId = dbRelationship.ID;
					primary.Save();
				}
				if (secondary != null && secondary.PreferredRelationshipId == 0 && mergeSecondary != null && mergeSecondary.PreferredRelationshipId == mergeRel.ID)
				{
					secondary.PreferredRelationshipId = dbRelationship.ID;
					secondary.Save();
				}
			}
			return dbRelationship;
		}

		/// <summary>
		/// Links ftmChild to ftmRel and, when mergeChildRel is given, copies its natures, order,
		/// preferred flag and privacy. The child's preferred parent link is set to this new link
		/// either when the merge child preferred the matching link, or when the child has no
		/// preferred link at all (0 or less). For example, a child whose
		/// PreferredChildRelationshipId is 0 always gets the new link.
		/// </summary>
		private IDbChildRelationship CreateDbChildRelationship(IDbChildRelationship mergeChildRel, IDbRelationship ftmRel, IDbPerson ftmChild)
		{
			var dbChildRelationship = ((IDbManagersProvider) _dbOutput).DbChildRelationshipManager.CreateChildRelationship(ftmChild, ftmRel);
			IDbPerson mergeChild = null;
			var wasPreferred = false;
			if (mergeChildRel != null)
			{
				mergeChild = ((IDbManagersProvider) _dbMerge).DbPersonManager.Get(mergeChildRel.PersonId);
				if (mergeChild != null && mergeChild.PreferredChildRelationshipId == mergeChildRel.ID)
				{
					wasPreferred = true;
				}
				dbChildRelationship.Nature1 = mergeChildRel.Nature1;
				dbChildRelationship.Nature2 = mergeChildRel.Nature2;
				dbChildRelationship.Order = mergeChildRel.Order;
				dbChildRelationship.Preferred = mergeChildRel.Preferred;
				dbChildRelationship.Private = mergeChildRel.Private;
				dbChildRelationship.Save();
			}
			if (wasPreferred || ftmChild.PreferredChildRelationshipId <= 0)
			{
				ftmChild.PreferredChildRelationshipId = dbChildRelationship.ID;
				ftmChild.Save();
			}
			return dbChildRelationship;
		}

		/// <summary>
		/// Merges SourcePerson into HostPerson within one tree, inside one transaction. The steps
		/// run in order: move parent links, apply relationship fact choices, fold relationships
		/// with the same spouse, reassign the rest, then apply fact choices, media, tasks, notes,
		/// web links, contact details and sticky notes. Places used only by the source are deleted
		/// before the source itself. The single entry in _people must be keyed by SourcePerson.ID
		/// to supply the choices.
		/// </summary>
		public void PerformMerge(IPerson SourcePerson, IPerson HostPerson)
		{
			_dbOutput = (_dbMerge = _dbRead);
			_mergeMediaManager = new MergeMediaManager(_dbRead, _dbMerge, _dbOutput, _exceptions, _dbMergeIsInTemp);
			using (var iDqtransaction = _dbOutput.BeginTransaction())
			{
				var result = default(MergePerson);
				if (_people.Count == 1)
				{
					result = _people[SourcePerson.ID];
				}
				// GetParents() is read fresh on every pass. Each pass adds HostPerson as a child
				// where it is missing and removes SourcePerson from the first parent relationship,
				// which shrinks the list.
				while (SourcePerson.GetParents().Count > 0)
				{
					var relationship = SourcePerson.GetParents()[0];
					var children = new List<IChild>(relationship.GetChildren(true));
					if (children.Find(tempChild => EqualityComparer<IPerson>.Default.Equals(tempChild.Person, HostPerson)) == null)
					{
						relationship.AddChild(HostPerson);
					}
					SourcePerson.GetParents()[0].RemoveChild(SourcePerson);
				}
				MergeRelationshipFacts();
				IRelationship preferredRelationship = null;
				foreach (var sourceRelationship in SourcePerson.GetRelationships(false))
				{
					if (SourcePerson.GetPreferredRelationship() == sourceRelationship)
					{
						preferredRelationship = sourceRelationship;
					}
					var merged = false;
					// The spouse is the partner other than SourcePerson. Two single-partner
					// relationships therefore match, since both spouses are null.
					var sourceSpouse = EqualityComparer<IPerson>.Default.Equals(sourceRelationship.Primary, SourcePerson) ? sourceRelationship.Secondary : sourceRelationship.Primary;
					foreach (var hostRelationship in HostPerson.GetRelationships(false))
					{
						var hostSpouse = EqualityComparer<IPerson>.Default.Equals(hostRelationship.Primary, HostPerson) ? hostRelationship.Secondary : hostRelationship.Primary;
						if (EqualityComparer<IPerson>.Default.Equals(sourceSpouse, hostSpouse))
						{
							var hostChildren = new List<IChild>(hostRelationship.GetChildren(true));
							// Moves every child of the source relationship into the matching host
							// relationship and makes the host relationship each child's preferred
							// parents. Children already present are not added twice.
							while (sourceRelationship.GetChildren(true).Count > 0)
							{
								var child = sourceRelationship.GetChildren(true)[0];
								if (hostChildren.Find(tempChild => EqualityComparer<IPerson>.Default.Equals(tempChild.Person, child.Person)) == null)
								{
									hostRelationship.AddChild(child.Person);
								}
								child.Person.SetPreferredParents(hostRelationship);
								sourceRelationship.RemoveChild(child.Person);
							}
							hostRelationship.Nature = sourceRelationship.Nature;
							hostRelationship.Status = sourceRelationship.Status;
							// Both partners are cleared before the relationship is removed, so it
							// no longer refers to either person.
							sourceRelationship.Primary = null;
							sourceRelationship.Secondary = null;
							merged = true;
						}
						// Runs for every host relationship, not only the one that matched. A host
						// spouse with no preferred relationship, or one whose preferred
						// relationship was the source relationship just merged, gets this host
						// relationship as preferred.
						var spousePreferred = hostSpouse != null ? hostSpouse.GetPreferredRelationship() : null;
						if (spousePreferred == null || (spousePreferred == sourceRelationship & merged))
						{
							if (hostSpouse != null)
							{
								hostSpouse.SetPreferredRelationship(hostRelationship);
							}
						}
					}
					if (merged)
					{
						((IDbManagersProvider) _dbMerge).DbRelationshipManager.RemoveObject(((IDbManagersProvider) _dbMerge).DbRelationshipManager.Get((int) sourceRelationship.ID));
					}
				}
				// Relationships still on the source, those with no matching spouse on the host,
				// are moved to HostPerson on whichever side the source occupied. The one that was
				// the source's preferred relationship becomes the host's preferred one.
				foreach (var relationship in SourcePerson.GetRelationships(false))
				{
					if (EqualityComparer<IPerson>.Default.Equals(relationship.Primary, SourcePerson))
					{
						relationship.Primary = HostPerson;
					}
					else
					{
						relationship.Secondary = HostPerson;
					}
					if (preferredRelationship == relationship)
					{
						HostPerson.SetPreferredRelationship(relationship);
					}
				}
				MergePersonFacts(result, false, HostPerson);
				// The host keeps its own photo. Only when it has none does the source's photo,
				// attached here, become the host's photo with the source's crop.
				var hasPhoto = HostPerson.Photo != null;
				var photo = SourcePerson.Photo;
				foreach (var iMedia in (SourcePerson as IMediaContainer).Media.GetAll())
				{
					(HostPerson as IMediaContainer).Media.Attach(iMedia);
					if (!hasPhoto && iMedia.Equals(photo))
					{
						(HostPerson as IPerson2)?.UpdateCroppedMedia(iMedia, SourcePerson.PreferredMediaFileCrop);
						hasPhoto = true;
					}
				}
				AttachTasks(SourcePerson as ITaskContainer, HostPerson as ITaskContainer);
				// With recorded note choices, those decide the result. Otherwise every source note
				// is merged by type through AttachNotes.
				if (result.notes != null && result.notes.Count > 0)
				{
					MergePersonNotes(result);
				}
				else
				{
					AttachNotes(SourcePerson as INoteContainer, HostPerson as INoteContainer);
				}
				MergeWeblinks(SourcePerson as IWebLinkContainer, HostPerson as IWebLinkContainer);
				RematchContactDetails((int) SourcePerson.ID, (int) HostPerson.ID);
				AttachStickyNotes(SourcePerson as IStickyNoteContainer, HostPerson as IStickyNoteContainer);
				// Deletes places that only the source's facts reference. This must happen before
				// DeletePerson removes the source itself.
				DeletePersonFacts(SourcePerson);
				personDeleted(_dbManagerRead.DeletePerson(SourcePerson));
				personAdded(HostPerson);
				iDqtransaction.Commit();
			}
		}

		/// <summary>
		/// Reassigns each sticky note to the target person's ID and creates it through the target's
		/// manager.
		/// </summary>
		private void AttachStickyNotes(IStickyNoteContainer fromPerson, IStickyNoteContainer toPerson)
		{
			if (fromPerson == null || fromPerson.GetStickyNoteCount() == 0 || toPerson == null)
			{
				return;
			}
			foreach (var iStickyNote in fromPerson.GetStickyNotes())
			{
				iStickyNote.PersonID = (long) toPerson.PersonId;
				toPerson.StickyNoteManager.Create(iStickyNote as StickyNote);
			}
		}

		/// <summary>
		/// Reads the notes from the merge database, points each at toPersonId and creates it
		/// through the host's sticky note manager. It returns without effect when either side is
		/// missing or there are no notes.
		/// </summary>
		private void AttachStickyNotes(long fromPersonId, long toPersonId)
		{
			var stickyNoteManager = ((DataManager) _dbManagerRead)?.StickyNoteManager;
			var dbStickyNotes = ((IDbManagersProvider) _dbMerge).DbStickyNoteManager.GetAllNotesForPerson(fromPersonId);
			if (stickyNoteManager == null || dbStickyNotes == null || dbStickyNotes.Count == 0)
			{
				return;
			}
			foreach (var dbStickyNote in dbStickyNotes)
			{
				dbStickyNote.PersonID = toPersonId;
				var stickyNote = new StickyNote(dbStickyNote.ID);
				stickyNote.LoadData(dbStickyNote);
				stickyNoteManager.Create(stickyNote);
			}
		}

		/// <summary>
		/// Moves every contact detail matched to the source person onto the host person and saves
		/// each one.
		/// </summary>
		private void RematchContactDetails(long fromPersonId, long toPersonId)
		{
			var dbcontactDetails = ((IDbManagersProvider) _dbMerge).DbContactDetailManager.GetContactDetailsByMatchedPersonId(fromPersonId);
			if (dbcontactDetails != null && dbcontactDetails.Any())
			{
				foreach (var dbcontactDetail in dbcontactDetails)
				{
					dbcontactDetail.PersonID = toPersonId;
					dbcontactDetail.Save();
				}
			}
		}

		/// <summary>
		/// Deletes only places, and only those with a reference count of 1 or less, meaning no
		/// other fact uses them. The facts themselves go when the person is deleted.
		/// </summary>
		private void DeletePersonFacts(IPerson SourcePerson)
		{
			foreach (var iFact in SourcePerson.Facts.GetAll())
			{
				if (iFact.Place != null && _dbManagerRead.Places.GetReferenceCount(iFact.Place) <= 1)
				{
					_dbManagerRead.Places.Delete(iFact.Place);
				}
			}
		}

		/// <summary>
		/// Copies every task with its categories and does not check for duplicates.
		/// </summary>
		private void AttachTasks(ITaskContainer fromTaskContainer, ITaskContainer toTaskContainer)
		{
			foreach (var iTask in fromTaskContainer.Tasks.GetAll())
			{
				var task = toTaskContainer.Tasks.Create(new TaskData(iTask));
				foreach (var c in iTask.Categories)
				{
					task.Categories.Add(c);
				}
			}
		}

		/// <summary>
		/// Object-level relationship fact pass, used by the same-tree merge. Each fact choice
		/// becomes new fact data with ID 0, so Create makes a new fact, and its type is mapped when
		/// the ID is 1000 or higher. Alternate adds the fact, Preferred adds it and marks it
		/// preferred, Replace swaps out the host's preferred fact, and Discard only targets the
		/// existing preferred fact. The Keep flags then copy media, notes and citations from
		/// oldFact onto newFact.
		/// </summary>
		private void MergeRelationshipFacts()
		{
			foreach (var mRelationship in _relationships.Values)
			{
				var ftmRelationshipID = mRelationship.FTMRelationshipID;
				if (!ftmRelationshipID.IsValid)
				{
					continue;
				}
				var iRelationship = _dbManagerRead.Relationships.Get(mRelationship.FTMRelationshipID);
				IFact newFact = null;
				IFact oldFact = null;
				foreach (var relationShipFact in mRelationship.facts)
				{
					try
					{
						var factData = new FactData(relationShipFact.fact);
						factData.ID = (FactID) 0;
						if ((int) factData.Type.ID >= 1000)
						{
							var ftmFactType = mergeFactTypeToFtmFactType(_dbManagerRead, relationShipFact.fact.Type, ref _dbIFactTypes);
							if (ftmFactType == null)
							{
								ftmFactType = _dbManagerRead.FactTypes.Create(factData.Type);
								// The ref lookup just above guarantees that _dbIFactTypes is not
								// null here.
								_dbIFactTypes.Add(ftmFactType);
							}
							factData.Type.ID = ftmFactType.ID;
						}
						var mergeFlag = MergeFact.GetMergeAction(relationShipFact.flag);
						switch (mergeFlag)
						{
							case MergeFlag.Alternate:
							{
								if (factData.Place != null)
								{
									factData.Place = CreatePlace(factData.Place.Name);
								}
								newFact = iRelationship.Facts.Create(factData);
								oldFact = relationShipFact.fact;
								break;
							}
							case MergeFlag.Preferred:
							{
								if (factData.Place != null)
								{
									factData.Place = CreatePlace(factData.Place.Name);
								}
								newFact = iRelationship.Facts.Create(factData);
								iRelationship.Facts.SetPreferred(newFact.Type.ID, newFact);
								oldFact = relationShipFact.fact;
								break;
							}
							// The host's previous preferred fact becomes oldFact and is detached.
							// Its place is deleted when this fact was its only reference. The Keep
							// flags below then copy its attachments onto the new preferred fact.
							case MergeFlag.Replace:
							{
								if (factData.Place != null)
								{
									factData.Place = CreatePlace(factData.Place.Name);
								}
								oldFact = iRelationship.Facts.GetPreferred(relationShipFact.fact.Type.ID);
								newFact = iRelationship.Facts.Create(factData);
								iRelationship.Facts.SetPreferred(newFact.Type.ID, newFact);
								AttachCitations(relationShipFact.fact, newFact);
								AttachMedia(relationShipFact.fact as IMediaContainer, newFact as IMediaContainer);
								AttachNotes(relationShipFact.fact as INoteContainer, newFact as INoteContainer);
								iRelationship.Facts.Detach(oldFact);
								IPlace orphanPlace = null;
								if (oldFact.Place != null && _dbManagerRead.Places.GetReferenceCount(oldFact.Place) == 1)
								{
									orphanPlace = oldFact.Place;
								}
								if (orphanPlace != null)
								{
									_dbManagerRead.Places.Delete(orphanPlace);
								}
								break;
							}
							case MergeFlag.Discard:
							{
								newFact = iRelationship.Facts.GetPreferred(factData.Type.ID);
								oldFact = relationShipFact.fact;
								break;
							}
						}
						if ((relationShipFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
						{
							AttachMedia(oldFact as IMediaContainer, newFact as IMediaContainer);
						}
						if ((relationShipFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
						{
							AttachNotes(oldFact as INoteContainer, newFact as INoteContainer);
						}
						if ((relationShipFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
						{
							AttachCitations(oldFact, newFact);
						}
					}
					catch (Exception ex)
					{
						_exceptions.Add(ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Database-level relationship fact pass for the file merge. For each matched relationship,
		/// each fact choice is compared with the merge relationship's facts of the same type. A
		/// host fact with equal type, date, text and place name counts as a match. Host preferred
		/// facts may match only when the action is Preferred. Other same-type merge facts with no
		/// host match are copied as new facts, with attachments according to the flags, unless the
		/// action is Discard.
		/// </summary>
		private void MergeRelationshipDbFacts()
		{
			foreach (var ftmRelationship in _relationships.Values)
			{
				var ftmRelationshipID = ftmRelationship.FTMRelationshipID;
				if (!ftmRelationshipID.IsValid)
				{
					continue;
				}
				var dbMRelationship = ((IDbManagersProvider) _dbMerge).DbRelationshipManager.Get((int) ftmRelationship.MergeRelationshipID);
				var dbRelationship = ReadDbRelationship((int) ftmRelationship.FTMRelationshipID);
				IDbFact matchingFact = null;
				IDbFact targetFact = null;
				IDbFact dbPFact = null;
				var mergeAction = MergeFlag.Discard;
				if (dbRelationship != null && dbMRelationship != null)
				{
					var mergeFacts = new List<IDbFact>(dbMRelationship.Facts);
					var hostFacts = new List<IDbFact>(dbRelationship.Facts);
					foreach (var ftmRelationshipFact in ftmRelationship.facts)
					{
						matchingFact = null;
						targetFact = null;
						dbPFact = null;
						mergeAction = MergeFact.GetMergeAction(ftmRelationshipFact.flag);
						try
						{
							var factTypeId = (int) ftmRelationshipFact.fact.Type.ID;
							var dbMergeFact = ((IDbManagersProvider) _dbMerge).DbFactManager.Get((int) ftmRelationshipFact.fact.ID);
							if (factTypeId >= 1000)
							{
								var factType = ((IDbManagersProvider) _dbMerge).DbFactTypeManager.Get(factTypeId);
								var dbFactType = mergeFactTypeToFtmFactType(_dbRead, factType, ref _dbFactTypes);
								if (dbFactType == null)
								{
									dbFactType = CreateNewDbFactType(factType);
								}
								factTypeId = dbFactType.ID;
							}
							foreach (var mergeRelFact in mergeFacts)
							{
								// The merge-side comparison uses the choice's unmapped type ID,
								// while host facts are compared with the mapped factTypeId.
								if (mergeRelFact.FactTypeId == (int) ftmRelationshipFact.fact.Type.ID)
								{
									var dbfactTempMerge = hostFacts.Find(tempFact =>
									{
										if (tempFact.IsPreferred && mergeAction != MergeFlag.Preferred)
										{
											return false;
										}
										var isMatch = tempFact.FactTypeId == factTypeId;
										if (isMatch)
										{
											isMatch = tempFact.Date == mergeRelFact.Date && tempFact.Text == mergeRelFact.Text && PlaceCompare(tempFact.Place, mergeRelFact.Place);
										}
										return isMatch;
									});
									if ((FactID) mergeRelFact.ID == ftmRelationshipFact.fact.ID && dbfactTempMerge != null)
									{
										matchingFact = dbfactTempMerge;
									}
									if (dbfactTempMerge == null && (FactID) mergeRelFact.ID != ftmRelationshipFact.fact.ID && mergeAction != MergeFlag.Discard)
									{
										var newFact = CreateNewDbFact(dbRelationship, mergeRelFact, (FactTypeID) factTypeId);
										MergeDbAttachments(mergeRelFact, newFact, ftmRelationshipFact.flag);
									}
								}
							}
							// Alternate and Preferred reuse the matching host fact or create one,
							// and Preferred also makes it the relationship's preferred fact.
							// Discard targets the existing preferred fact. In all three, the Keep
							// flags copy attachments from the merge fact onto the target.
							switch (mergeAction)
							{
								case MergeFlag.Alternate:
								{
									if (matchingFact != null)
									{
										targetFact = matchingFact;
									}
									else
									{
										targetFact = CreateNewDbFact(dbRelationship, dbMergeFact, (FactTypeID) factTypeId);
									}
									dbPFact = dbMergeFact;
									break;
								}
								case MergeFlag.Preferred:
								{
									if (matchingFact != null)
									{
										targetFact = matchingFact;
									}
									else
									{
										targetFact = CreateNewDbFact(dbRelationship, dbMergeFact, (FactTypeID) factTypeId, true);
									}
									dbPFact = dbMergeFact;
									dbRelationship.SetFactPreferred(targetFact);
									break;
								}
								// Replace: the previous host preferred fact's citations, media and
								// notes are copied from _dbRead according to the Keep flags. Its
								// place is removed when referenced only once, and the fact itself
								// is removed. targetFact is cleared so the generic attachment step
								// below does not run a second time.
								case MergeFlag.Replace:
								{
									dbPFact = dbRelationship.GetFactPreferred(factTypeId);
									if (matchingFact != null)
									{
										targetFact = matchingFact;
									}
									else
									{
										targetFact = CreateNewDbFact(dbRelationship, dbMergeFact, (FactTypeID) factTypeId);
									}
									dbRelationship.SetFactPreferred(targetFact);
									AttachCitations(dbMergeFact, targetFact, _dbMerge);
									_mergeMediaManager.AttachMedia(dbMergeFact, targetFact);
									AttachNotes(dbMergeFact, targetFact);
									if ((ftmRelationshipFact.flag & MergeFlag.KeepSources) != 0)
									{
										AttachCitations(dbPFact, targetFact, _dbRead);
									}
									if ((ftmRelationshipFact.flag & MergeFlag.KeepMedia) != 0)
									{
										_mergeMediaManager.AttachMedia(dbPFact, targetFact, _dbRead);
									}
									if ((ftmRelationshipFact.flag & MergeFlag.KeepNotes) != 0)
									{
										AttachNotes(dbPFact, targetFact, _dbRead);
									}
									IDbPlace dbPlace = null;
									if (dbPFact.Place != null && dbPFact.Place.ReferenceCount == 1)
									{
										dbPlace = dbPFact.Place;
									}
									if (dbPlace != null)
									{
										((IDbManagersProvider) _dbOutput).DbPlaceManager.RemoveObject(dbPlace);
									}
									dbRelationship.Remove(dbPFact);
									targetFact = null;
									break;
								}
								case MergeFlag.Discard:
								{
									targetFact = dbRelationship.GetFactPreferred(factTypeId);
									dbPFact = dbMergeFact;
									break;
								}
							}
							if (targetFact != null)
							{
								MergeDbAttachments(dbPFact, targetFact, ftmRelationshipFact.flag);
							}
						}
						catch (Exception ex)
						{
							_exceptions.Add(ex.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Two missing places count as equal. Two present places are equal when their Name values
		/// compare equal with ==.
		/// </summary>
		private bool PlaceCompare(IDbPlace place1, IDbPlace place2)
		{
			return place1 == null && place2 == null || (place1 != null && place2 != null && place1.Name == place2.Name);
		}

		/// <summary>
		/// Copies attachments between facts according to the Keep flags. Citations and notes are
		/// always read from _dbMerge.
		/// </summary>
		private void MergeDbAttachments(IDbFact oldFact, IDbFact newFact, MergeFlag flag)
		{
			if ((flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
			{
				_mergeMediaManager.AttachMedia(oldFact, newFact);
			}
			if ((flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
			{
				AttachNotes(oldFact, newFact);
			}
			if ((flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
			{
				AttachCitations(oldFact, newFact, _dbMerge);
			}
		}

		/// <summary>
		/// Object-level person fact pass, used by the same-tree merge. For each choice, same-type
		/// source facts are scanned. A host non-preferred fact whose text equals the chosen fact's
		/// text, ignoring case, is reused as sameFact. The other same-type source facts are queued
		/// to be added as extra facts. The action then decides the host's facts, and finally the
		/// last type 48 source fact's attachments are copied onto the host's preferred fact of that
		/// type.
		/// </summary>
		private MergePerson MergePersonFacts(MergePerson mPerson, bool newPerson, IPerson fTMPerson)
		{
			var iSourceFacts = mPerson.MrgPerson.Facts.GetAll();
			var allFtmPersonFacts = new List<IFact>(fTMPerson.Facts.GetAll());
			var allFtmPersonPrefFacts = new List<IFact>(fTMPerson.Facts.GetPreferred());
			IFact sexFact = null;
			var nameChanged = false;
			foreach (var mPersonFact in mPerson.facts)
			{
				try
				{
					nameChanged = false;
					var factData = new FactData(mPersonFact.fact);
					factData.ID = (FactID) 0;
					if ((int) factData.Type.ID >= 1000)
					{
						var ftmFactType = mergeFactTypeToFtmFactType(_dbManagerRead, mPersonFact.fact.Type, ref _dbIFactTypes);
						if (ftmFactType == null)
						{
							ftmFactType = _dbManagerRead.FactTypes.Create(factData.Type);
							_dbIFactTypes.Add(ftmFactType);
						}
						factData.Type.ID = ftmFactType.ID;
					}
					IFact sameFact = null;
					var dictFactDataAndDateSame = new Dictionary<FactData, IFact>();
					foreach (var tempPSFact in iSourceFacts)
					{
						if ((int) tempPSFact.Type.ID == 48)
						{
							sexFact = tempPSFact;
						}
						if (tempPSFact.Type.ID == mPersonFact.fact.Type.ID)
						{
							var thFact = allFtmPersonFacts.Find(tempFact =>
							{
								// Host preferred facts are never reused as sameFact, so a
								// Preferred or Alternate choice cannot simply point at the current
								// preferred fact.
								if (allFtmPersonPrefFacts.Contains(tempFact))
								{
									return false;
								}
								var isMatch = tempFact.Type.ID == factData.Type.ID;
								if (isMatch)
								{
									isMatch = string.Compare(tempFact.ToString(), (tempPSFact).ToString(), true) == 0;
								}
								return isMatch;
							});
							if (tempPSFact.ID == mPersonFact.fact.ID && thFact != null)
							{
								sameFact = thFact;
							}
							if (tempPSFact.ID != mPersonFact.fact.ID)
							{
								var otherFactData = new FactData(tempPSFact);
								otherFactData.ID = (FactID) 0;
								otherFactData.Type.ID = factData.Type.ID;
								dictFactDataAndDateSame.Add(otherFactData, tempPSFact);
							}
						}
					}
					IFact newFact = null;
					IFact oldFact = null;
					if (!((int) mPersonFact.fact.Type.ID == 1 && newPerson))
					{
						// A relationship-class fact (Info bit 512) only makes sure the host has a
						// relationship: when there is no preferred one, an empty relationship with
						// the host as primary is created. The fact itself is not copied here.
						if (((int) mPersonFact.fact.Type.Info & 512) != 0 && (mPersonFact.flag & MergeFlag.Discard) != MergeFlag.Discard)
						{
							if (fTMPerson.GetPreferredRelationship() == null)
							{
								_dbManagerRead.Relationships.Create(new RelationshipData {Primary = fTMPerson});
							}
						}
						else
						{
							switch (MergeFact.GetMergeAction(mPersonFact.flag))
							{
								case MergeFlag.Alternate:
								{
									if (factData.Place != null)
									{
										factData.Place = CreatePlace(factData.Place.Name);
									}
									newFact = sameFact ?? fTMPerson.Facts.Create(factData);
									oldFact = mPersonFact.fact;
									newFact.IsPrivate = oldFact.IsPrivate;
									break;
								}
								case MergeFlag.Preferred:
								{
									if (factData.Place != null)
									{
										factData.Place = CreatePlace(factData.Place.Name);
									}
									newFact = sameFact ?? fTMPerson.Facts.Create(factData);
									fTMPerson.Facts.SetPreferred(newFact.Type.ID, newFact);
									oldFact = mPersonFact.fact;
									newFact.IsPrivate = oldFact.IsPrivate;
									break;
								}
								case MergeFlag.Replace:
								{
									// The host's preferred fact is read before the new one is
									// created. If the two differ, nameChanged is set, which below
									// detaches the old fact and deletes its place when that place
									// has no other reference.
									oldFact = fTMPerson.Facts.GetPreferred(factData.Type.ID);
									if (factData.Place != null)
									{
										factData.Place = CreatePlace(factData.Place.Name);
									}
									if (sameFact != null)
									{
										newFact = sameFact;
										fTMPerson.Facts.Attach(newFact);
									}
									else
									{
										newFact = fTMPerson.Facts.Create(factData);
									}
									newFact.IsPrivate = mPersonFact.fact.IsPrivate;
									if (oldFact != null && oldFact.ID != newFact.ID)
									{
										nameChanged = true;
									}
									fTMPerson.Facts.SetPreferred(newFact.Type.ID, newFact);
									// Replacing a type 1 fact also copies the merge person's
									// dynamic filter color onto the host person.
									if ((int) mPersonFact.fact.Type.ID == 1)
									{
										var color = _dbManagerRead.DynamicFilter.GetColorForPerson((long) (int) mPerson.MrgPerson.ID);
										_dbManagerRead.DynamicFilter.SetColorsForPerson((int) mPerson.FTMPerson.ID, new List<Color?> {color});
									}
									AttachCitations(mPersonFact.fact, newFact);
									AttachMedia(mPersonFact.fact as IMediaContainer, newFact as IMediaContainer);
									AttachNotes(mPersonFact.fact as INoteContainer, newFact as INoteContainer);
									break;
								}
								case MergeFlag.Discard:
								{
									newFact = fTMPerson.Facts.GetPreferred(factData.Type.ID);
									oldFact = mPersonFact.fact;
									break;
								}
							}
							// Keep-flag attachments are copied only between two distinct facts, so
							// a fact is never copied onto itself.
							if (newFact != null && oldFact != null)
							{
								if (newFact.ID != oldFact.ID)
								{
									if ((mPersonFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
									{
										AttachMedia(oldFact as IMediaContainer, newFact as IMediaContainer);
									}
									if ((mPersonFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
									{
										AttachNotes(oldFact as INoteContainer, newFact as INoteContainer);
									}
									if ((mPersonFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
									{
										AttachCitations(oldFact, newFact);
									}
								}
								if (nameChanged)
								{
									IPlace orphanPlace = null;
									if (oldFact.Place != null && _dbManagerRead.Places.GetReferenceCount(oldFact.Place) == 1)
									{
										orphanPlace = oldFact.Place;
									}
									if (orphanPlace != null)
									{
										_dbManagerRead.Places.Delete(orphanPlace);
									}
									fTMPerson.Facts.Detach(oldFact);
								}
							}
						}
					}
					// Any choice other than Discard also brings along the other same-type facts.
					// For example, a source with three facts of one type and an Alternate choice
					// for one of them gets the other two created as extra host facts, each with
					// attachments per the flags.
					if (MergeFact.GetMergeAction(mPersonFact.flag) != MergeFlag.Discard)
					{
						foreach (var otherFactData in dictFactDataAndDateSame.Keys)
						{
							if (otherFactData.Place != null)
							{
								otherFactData.Place = CreatePlace(otherFactData.Place.Name);
							}
							var addedFact = fTMPerson.Facts.Create(otherFactData);
							if ((mPersonFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
							{
								AttachMedia(dictFactDataAndDateSame[otherFactData] as IMediaContainer, addedFact as IMediaContainer);
							}
							if ((mPersonFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
							{
								AttachNotes(dictFactDataAndDateSame[otherFactData] as INoteContainer, addedFact as INoteContainer);
							}
							if ((mPersonFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
							{
								AttachCitations(dictFactDataAndDateSame[otherFactData], addedFact);
							}
						}
					}
				}
				catch (Exception ex)
				{
					_exceptions.Add(ex.ToString());
				}
			}
			if (sexFact != null)
			{
				var preferred = fTMPerson.Facts.GetPreferred((FactTypeID) 48);
				AttachCitations(sexFact as ICitationContainer, preferred as ICitationContainer);
				AttachMedia(sexFact as IMediaContainer, preferred as IMediaContainer);
				AttachNotes(sexFact as INoteContainer, preferred as INoteContainer);
			}
			return mPerson;
		}

		/// <summary>
		/// Database-level person fact pass for the file merge. Unless in append mode, merge facts
		/// of the choice's type are compared with host facts by their text, ignoring case; host
		/// preferred facts are excluded unless the action is Preferred. A match becomes
		/// matchingFact, and other same-type merge facts with no host match and no choice of their
		/// own are copied once as new facts. The action then sets the host's facts as in the
		/// relationship pass.
		/// </summary>
		private MergePerson MergePersonFacts(MergePerson mPerson, bool newPerson, IDbPerson dbFPerson)
		{
			var mergeFacts = ((IDbManagersProvider) _dbMerge).DbPersonManager.Get((int) mPerson.MrgPerson.ID).Facts;
			var ftmFacts = new List<IDbFact>(dbFPerson.Facts);
			IDbFact sexFact = null;
			var copiedMergeFactIds = new HashSet<int>();
			foreach (var mPersonFact in mPerson.facts)
			{
				var mergeFlag = MergeFact.GetMergeAction(mPersonFact.flag);
				try
				{
					var factTypeId = (int) mPersonFact.fact.Type.ID;
					var dbMergeFact = ((IDbManagersProvider) _dbMerge).DbFactManager.Get((int) mPersonFact.fact.ID);
					if (factTypeId >= 1000)
					{
						var mergeFactType = ((IDbManagersProvider) _dbMerge).DbFactTypeManager.Get(factTypeId);
						var ftmFactType = mergeFactTypeToFtmFactType(_dbRead, mergeFactType, ref _dbFactTypes);
						if (ftmFactType == null)
						{
							ftmFactType = CreateNewDbFactType(mergeFactType);
						}
						factTypeId = ftmFactType.ID;
					}
					IDbFact targetFact = null;
					IDbFact matchingFact = null;
					IDbFact dbPFact = null;
					if (!_appendMode)
					{
						foreach (var mergeFact in mergeFacts)
						{
							if (mergeFact.FactTypeId == 48)
							{
								sexFact = mergeFact;
							}
							if (mergeFact.FactTypeId == (int) mPersonFact.fact.Type.ID)
							{
								var thFact = (_mergeDataService.Facts).Get((FactID) mergeFact.ID);
								var dbfactTempMerge = ftmFacts.Find(tempFact =>
								{
									if (tempFact.IsPreferred && mergeFlag != MergeFlag.Preferred)
									{
										return false;
									}
									var isMatch = tempFact.FactTypeId == factTypeId;
									if (isMatch)
									{
										var factTemp = _dbManagerRead.Facts.Get((FactID) tempFact.ID);
										if (factTemp == null)
										{
											return false;
										}
										isMatch = string.Compare(factTemp.ToString(), (thFact).ToString(), true) == 0;
									}
									return isMatch;
								});
								if ((FactID) mergeFact.ID == mPersonFact.fact.ID && dbfactTempMerge != null)
								{
									matchingFact = dbfactTempMerge;
								}
								if ((FactID) mergeFact.ID != mPersonFact.fact.ID && mergeFlag != MergeFlag.Discard && dbfactTempMerge == null && !mPerson.facts.Exists(f => f.fact.ID == (FactID) mergeFact.ID) && copiedMergeFactIds.Add(mergeFact.ID))
								{
									var newFact = CreateNewDbFact(dbFPerson, thFact.Place, mergeFact, (FactTypeID) factTypeId);
									MergeDbAttachments(mergeFact, newFact, mPersonFact.flag);
								}
							}
						}
					}
					// For a new person, the preferred type 1 fact and the type 48 fact were
					// already created by PerformMerge, so they are skipped. The skip comes after
					// the scan above, so other facts of those types are still copied.
					if (newPerson && (((int) mPersonFact.fact.Type.ID == 1 && mPersonFact.fact.IsPreferred) || (int) mPersonFact.fact.Type.ID == 48))
					{
						continue;
					}
					// A relationship-class fact only makes sure the output person has a
					// relationship. CreateRelationship is called with the person and no second
					// partner when none is preferred yet.
					if (((int) mPersonFact.fact.Type.Info & 512) != 0 && (mPersonFact.flag & MergeFlag.Discard) != MergeFlag.Discard)
					{
						if (dbFPerson.PreferredRelationshipId == 0)
						{
							((IDbManagersProvider) _dbOutput).DbRelationshipManager.CreateRelationship(dbFPerson, null);
						}
					}
					else
					{
						switch (mergeFlag)
						{
							case MergeFlag.Alternate:
							{
								targetFact = matchingFact ?? CreateNewDbFact(dbFPerson, mPersonFact.fact.Place, dbMergeFact, (FactTypeID) factTypeId);
								dbPFact = dbMergeFact;
								break;
							}
							case MergeFlag.Preferred:
							{
								targetFact = matchingFact ?? CreateNewDbFact(dbFPerson, mPersonFact.fact.Place, dbMergeFact, (FactTypeID) factTypeId, true);
								dbFPerson.SetFactPreferred(targetFact);
								dbPFact = dbMergeFact;
								break;
							}
							// Replace: the host preferred fact's citations and notes are copied
							// from _dbRead, and its media files are added directly, according to
							// the Keep flags. When it differs from the new target, its
							// single-reference place is removed and the fact is removed from the
							// person. Finally the target becomes preferred.
							case MergeFlag.Replace:
							{
								var hostPreferredFact = dbFPerson.GetFactPreferred(factTypeId);
								if (matchingFact != null)
								{
									targetFact = matchingFact;
									dbFPerson.Facts.Add(targetFact);
								}
								else
								{
									targetFact = CreateNewDbFact(dbFPerson, mPersonFact.fact.Place, dbMergeFact, (FactTypeID) factTypeId);
								}
								AttachCitations(dbMergeFact, targetFact, _dbMerge);
								_mergeMediaManager.AttachMedia(dbMergeFact, targetFact);
								AttachNotes(dbMergeFact, targetFact);
								if ((mPersonFact.flag & MergeFlag.KeepSources) != 0)
								{
									AttachCitations(hostPreferredFact, targetFact, _dbRead);
								}
								if ((mPersonFact.flag & MergeFlag.KeepNotes) != 0)
								{
									AttachNotes(hostPreferredFact, targetFact, _dbRead);
								}
								if ((mPersonFact.flag & MergeFlag.KeepMedia) != 0 && hostPreferredFact != null)
								{
									foreach (IDbMediaFile dbMediaFile in hostPreferredFact.MediaFiles)
									{
										targetFact.AddMediaFile(dbMediaFile);
									}
								}
								if (hostPreferredFact != null && hostPreferredFact.ID != targetFact.ID)
								{
									IDbPlace dbPlace = null;
									if (hostPreferredFact.Place != null && hostPreferredFact.Place.ReferenceCount == 1)
									{
										dbPlace = hostPreferredFact.Place;
									}
									if (dbPlace != null)
									{
										((IDbManagersProvider) _dbOutput).DbPlaceManager.RemoveObject(dbPlace);
									}
									dbFPerson.Remove(hostPreferredFact);
								}
								dbFPerson.SetFactPreferred(targetFact);
								targetFact = null;
								break;
							}
							case MergeFlag.Discard:
							{
								targetFact = dbFPerson.GetFactPreferred(factTypeId);
								dbPFact = dbMergeFact;
								break;
							}
						}
						if (targetFact != null)
						{
							MergeDbAttachments(dbPFact, targetFact, mPersonFact.flag);
						}
					}
				}
				catch (Exception ex)
				{
					_exceptions.Add(ex.ToString());
				}
			}
			// sexFact is the last type 48 merge fact found in the scan, so it stays null in append
			// mode or when no choices exist. Its attachments go to the output person's SexFactId
			// fact.
			if (sexFact != null)
			{
				var fact = ((IDbManagersProvider) _dbOutput).DbFactManager.Get(dbFPerson.SexFactId);
				AttachCitations(sexFact, fact, _dbMerge);
				_mergeMediaManager.AttachMedia(sexFact, fact);
				AttachNotes(sexFact, fact);
			}
			return mPerson;
		}

		/// <summary>
		/// Copies the abbreviation, class, name, short name and tag into a new output fact type. It
		/// is appended to _dbFactTypes so that later lookups in the same run find it.
		/// </summary>
		private IDbFactType CreateNewDbFactType(IDbFactType mFactType)
		{
			var dbFactType = ((IDbManagersProvider) _dbOutput).DbFactTypeManager.CreateFactType();
			dbFactType.Abbreviation = mFactType.Abbreviation;
			dbFactType.FactClass = mFactType.FactClass;
			dbFactType.Name = mFactType.Name;
			dbFactType.ShortName = mFactType.ShortName;
			dbFactType.Tag = mFactType.Tag;
			dbFactType.Save();
			_dbFactTypes.Add(dbFactType);
			return dbFactType;
		}

		/// <summary>
		/// The fact is created with the merge fact's text and the given preferred flag. Date,
		/// privacy and place are then filled in by SaveNewDbFactChanges.
		/// </summary>
		private IDbFact CreateNewDbFact(IDbPerson dbPerson, IPlace mergePlace, IDbFact mergeDbFact, FactTypeID factTypeId, bool isPreferred = false)
		{
			var dbFact = _dbHelper.CreateFact(dbPerson, factTypeId, mergeDbFact.Text, isPreferred);
			SaveNewDbFactChanges(mergeDbFact, dbFact);
			return dbFact;
		}

		private IDbFact CreateNewDbFact(IDbRelationship dbRel, IDbFact mergeDbFact, FactTypeID factTypeId, bool isPreferred = false)
		{
			var dbFact = _dbHelper.CreateFact(dbRel, factTypeId, mergeDbFact.Text, isPreferred);
			SaveNewDbFactChanges(mergeDbFact, dbFact);
			return dbFact;
		}

		/// <summary>
		/// Copies date, privacy and place only where the merge fact has them, and saves once, only
		/// when something changed. The place is rebuilt from the merge place's decoded name and
		/// created or reused in the output. The merge display name is copied only when the output
		/// place has none, for example when it has just been created with an empty display name.
		/// </summary>
		private void SaveNewDbFactChanges(IDbFact mergeDbFact, IDbFact newFact)
		{
			var changed = false;
			if (mergeDbFact.Date != null)
			{
				newFact.Date = mergeDbFact.Date;
				changed = true;
			}
			if (mergeDbFact.Private)
			{
				newFact.Private = true;
				changed = true;
			}
			if (mergeDbFact.PlaceID > 0)
			{
				var dbMergePlace = ((IDbManagersProvider) _dbMerge).DbPlaceManager.Get(mergeDbFact.PlaceID);
				var placeName = dbMergePlace.Name.DecodePlaceName();
				var iDbPlace = _dbHelper.CreateOrGetPlace(newFact, placeName.ToString(), placeName, true);
				if (iDbPlace != null && string.IsNullOrEmpty(iDbPlace.DisplayName) && !string.IsNullOrEmpty(dbMergePlace.DisplayName))
				{
					iDbPlace.DisplayName = dbMergePlace.DisplayName;
					iDbPlace.Save();
				}
				changed = true;
			}
			if (changed)
			{
				newFact.Save();
			}
		}

		/// <summary>
		/// Each merge repository is resolved once. Later calls return the mapped output repository.
		/// A host repository matches when Name, Phone, Address, Contact and Email are all equal.
		/// Otherwise a new one is created with the merge repository's address, email, name and
		/// phone.
		/// </summary>
		private IDbRepository CreateNewDbRepository(IDbRepository mergeDbRepository)
		{
			if (mergeDbRepository == null)
			{
				return null;
			}
			var processedId = 0;
			if (mergeReposProcessed.TryGetValue(mergeDbRepository.ID, out processedId))
			{
				return ((IDbManagersProvider) _dbOutput).DbRepositoryManager.Get(processedId);
			}
			if (_dbRepositories == null)
			{
				_dbRepositories = new List<IDbRepository>(((IDbManagersProvider) _dbRead).DbRepositoryManager.GetAll());
			}
			var iDbRepository = _dbRepositories.Find(r => mergeDbRepository.Name == r.Name && mergeDbRepository.Phone == r.Phone && mergeDbRepository.Address == r.Address && mergeDbRepository.Contact == r.Contact && mergeDbRepository.Email == r.Email);
			if (iDbRepository == null)
			{
				iDbRepository = ((IDbManagersProvider) _dbOutput).DbRepositoryManager.CreateRepository(mergeDbRepository.Name);
				iDbRepository.Address = mergeDbRepository.Address;
				iDbRepository.Contact = mergeDbRepository.Contact;
				iDbRepository.Email = mergeDbRepository.Email;
				iDbRepository.Name = mergeDbRepository.Name;
				iDbRepository.Phone = mergeDbRepository.Phone;
				iDbRepository.Save();
			}
			if (iDbRepository != null)
			{
				mergeReposProcessed.Add(mergeDbRepository.ID, iDbRepository.ID);
			}
			return iDbRepository;
		}

		/// <summary>
		/// Each merge master source is resolved once. With a PID, a host master source matches on
		/// PID alone. Without one, every descriptive field must be equal. A newly created master
		/// source is linked to newRepository when given, recorded in _addedMasterSources and has
		/// its media copied.
		/// </summary>
		private IDbMasterSource CreateNewDbMasterSource(IDbMasterSource mergeDbMasterSource, IDbRepository newRepository)
		{
			if (mergeDbMasterSource == null)
			{
				return null;
			}
			var processedId = 0;
			if (mergeMasterSourcesProcessed.TryGetValue(mergeDbMasterSource.ID, out processedId))
			{
				return ((IDbManagersProvider) _dbOutput).DbMasterSourceManager.Get(processedId);
			}
			if (_dbMasterSources == null)
			{
				_dbMasterSources = new List<IDbMasterSource>(((IDbManagersProvider) _dbRead).DbMasterSourceManager.GetAll());
			}
			var iDbMasterSource = _dbMasterSources.Find(ms =>
			{
				if (string.IsNullOrEmpty(mergeDbMasterSource.PID))
				{
					return ms.Title == mergeDbMasterSource.Title && ms.Author == mergeDbMasterSource.Author && ms.PublisherName == mergeDbMasterSource.PublisherName &&
					       ms.PublisherLocation == mergeDbMasterSource.PublisherLocation && ms.PublishDate == mergeDbMasterSource.PublishDate && ms.CallNumber == mergeDbMasterSource.CallNumber && ms.Comments == mergeDbMasterSource.Comments && ms.SourceData == mergeDbMasterSource.SourceData &&
					       ms.SourceType == mergeDbMasterSource.SourceType;
				}
				return ms.PID == mergeDbMasterSource.PID;
			});
			if (iDbMasterSource == null)
			{
				iDbMasterSource = ((IDbManagersProvider) _dbOutput).DbMasterSourceManager.CreateMasterSource(mergeDbMasterSource.Title);
				iDbMasterSource.PID = mergeDbMasterSource.PID;
				iDbMasterSource.Author = mergeDbMasterSource.Author;
				iDbMasterSource.CallNumber = mergeDbMasterSource.CallNumber;
				iDbMasterSource.Comments = mergeDbMasterSource.Comments;
				iDbMasterSource.PublishDate = mergeDbMasterSource.PublishDate;
				iDbMasterSource.PublisherLocation = mergeDbMasterSource.PublisherLocation;
				iDbMasterSource.PublisherName = mergeDbMasterSource.PublisherName;
				iDbMasterSource.Title = mergeDbMasterSource.Title;
				iDbMasterSource.SourceType = mergeDbMasterSource.SourceType;
				iDbMasterSource.TemplateData = mergeDbMasterSource.TemplateData;
				if (newRepository != null)
				{
					iDbMasterSource.RepositoryID = newRepository.ID;
				}
				iDbMasterSource.Save();
				_addedMasterSources.Add((MasterSourceID) iDbMasterSource.ID);
				_mergeMediaManager.AttachMedia(mergeDbMasterSource, iDbMasterSource);
			}
			if (iDbMasterSource != null)
			{
				mergeMasterSourcesProcessed.Add(mergeDbMasterSource.ID, iDbMasterSource.ID);
			}
			return iDbMasterSource;
		}

		/// <summary>
		/// Resolves a merge citation once and, when toFact is given, links it to that fact,
		/// including on later calls that hit the processed map. When its master source was created
		/// in this run, or none was mapped, a new citation is always made. Otherwise a host
		/// citation matches by PID, by master title alone when page and comment are empty, or by
		/// page, comment and master title.
		/// </summary>
		private IDbSource CreateNewDbSource(IDbSource mergeDbSource, IDbMasterSource newMastersource, IDbFact toFact)
		{
			if (mergeDbSource == null)
			{
				return null;
			}
			var processedId = 0;
			IDbSource iDbSource;
			if (mergeCitationsProcessed.TryGetValue(mergeDbSource.ID, out processedId))
			{
				iDbSource = ((IDbManagersProvider) _dbOutput).DbCitationManager.Get(processedId);
				if (toFact != null)
				{
					toFact.AddSource(iDbSource);
				}
				return iDbSource;
			}
			iDbSource = null;
			// Example: a master source created during this run cannot have host citations yet, so
			// matching is skipped and the citation is created directly.
			if (mergeDbSource.MasterSourceID > 0 && (newMastersource == null || _addedMasterSources.Contains((MasterSourceID) newMastersource.ID)))
			{
				using (DefaultCommandOwnerTitleScope.OpenCitationScopeFromDbSource(mergeDbSource, newMastersource, true))
				{
					iDbSource = ((toFact != null) ? ((IDbManagersProvider) _dbOutput).DbCitationManager.CreateSource(toFact) : ((IDbManagersProvider) _dbOutput).DbCitationManager.CreateSource());
					iDbSource.PageNumber = mergeDbSource.PageNumber;
					iDbSource.PID = mergeDbSource.PID;
					iDbSource.IncludeComment = mergeDbSource.IncludeComment;
					iDbSource.IncludeWebLink = mergeDbSource.IncludeWebLink;
					iDbSource.Footnote = mergeDbSource.Footnote;
					iDbSource.Comment = mergeDbSource.Comment;
					iDbSource.Abbreviated = mergeDbSource.Abbreviated;
					if (newMastersource != null)
					{
						iDbSource.MasterSourceID = newMastersource.ID;
					}
					MergeWeblinks(mergeDbSource, iDbSource);
					iDbSource.Save();
				}
				_mergeMediaManager.AttachMedia(mergeDbSource, iDbSource);
				AttachNotes(mergeDbSource, iDbSource);
				mergeCitationsProcessed.Add(mergeDbSource.ID, iDbSource.ID);
				return iDbSource;
			}
			if (_dbSources == null)
			{
				_dbSources = new List<IDbSource>(((IDbManagersProvider) _dbRead).DbCitationManager.GetAll());
			}
			iDbSource = _dbSources.Find(delegate(IDbSource s)
			{
				if (!string.IsNullOrEmpty(mergeDbSource.PID))
				{
					return mergeDbSource.PID == s.PID;
				}
				if (string.IsNullOrEmpty(mergeDbSource.PageNumber) && string.IsNullOrEmpty(mergeDbSource.Comment))
				{
					return s.MasterSourceID > 0 && mergeDbSource.MasterSourceID > 0 && s.MasterSource.Title == mergeDbSource.MasterSource.Title;
				}
				var isMatch = true;
				isMatch &= mergeDbSource.PageNumber == s.PageNumber;
				isMatch &= mergeDbSource.Comment == s.Comment;
				if (mergeDbSource.MasterSourceID > 0 && s.MasterSourceID > 0)
				{
					isMatch &= mergeDbSource.MasterSource.Title == s.MasterSource.Title;
				}
				return isMatch;
			});
			if (iDbSource != null)
			{
				if (toFact != null)
				{
					toFact.AddSource(iDbSource);
				}
			}
			else
			{
				using (DefaultCommandOwnerTitleScope.OpenCitationScopeFromDbSource(mergeDbSource, newMastersource, true))
				{
					iDbSource = ((toFact != null) ? ((IDbManagersProvider) _dbOutput).DbCitationManager.CreateSource(toFact) : ((IDbManagersProvider) _dbOutput).DbCitationManager.CreateSource());
					iDbSource.PageNumber = mergeDbSource.PageNumber;
					iDbSource.PID = mergeDbSource.PID;
					iDbSource.IncludeComment = mergeDbSource.IncludeComment;
					iDbSource.IncludeWebLink = mergeDbSource.IncludeWebLink;
					iDbSource.Footnote = mergeDbSource.Footnote;
					iDbSource.Comment = mergeDbSource.Comment;
					iDbSource.Abbreviated = mergeDbSource.Abbreviated;
					MergeWeblinks(mergeDbSource, iDbSource);
					if (mergeDbSource.MasterSourceID > 0 && newMastersource != null)
					{
						iDbSource.MasterSourceID = newMastersource.ID;
					}
					iDbSource.Save();
				}
				_mergeMediaManager.AttachMedia(mergeDbSource, iDbSource);
				AttachNotes(mergeDbSource, iDbSource);
			}
			if (iDbSource != null)
			{
				mergeCitationsProcessed.Add(mergeDbSource.ID, iDbSource.ID);
			}
			return iDbSource;
		}

		/// <summary>
		/// Unlike the object-level overload, an existing link with the same URL has its title
		/// overwritten instead of being skipped.
		/// </summary>
		private void MergeWeblinks(IDbSource from, IDbSource to)
		{
			foreach (var dbWebLink in from.WebLinks)
			{
				var url = dbWebLink.Url;
				var webLink = to.WebLinks.FirstOrDefault(l => l.Url == url) ?? to.CreateWebLink();
				webLink.Title = dbWebLink.Title;
				webLink.Url = dbWebLink.Url;
				webLink.Save();
			}
		}

		/// <summary>
		/// On the first call, every merge task tag is mapped to the host tag with the same name,
		/// and missing tags are created in the output. The task is then created, linked to toObject
		/// or left unlinked, given the merge task's fields and its mapped tags, and saved.
		/// </summary>
		private IDbTask CreateNewDbTask(IDbTask mergeDbTask, IDbDataObject toObject)
		{
			if (mergeDbTask == null)
			{
				return null;
			}
			if (!_mergedDbTaskTags)
			{
				var mergeTags = new List<IDbTag>(((IDbManagersProvider) _dbMerge).DbTagManager.GetAllTags(NextDbTaskMetaData.Table.LinkTableID));
				var allTags = new List<IDbTag>(((IDbManagersProvider) _dbRead).DbTagManager.GetAllTags(NextDbTaskMetaData.Table.LinkTableID));
				foreach (var mergeTag in mergeTags)
				{
					var hostTag = allTags.Find(ht => mergeTag.Name == ht.Name);
					if (hostTag == null)
					{
						hostTag = ((IDbManagersProvider) _dbOutput).DbTagManager.CreateTag(0, mergeTag.Name, false, null, false, NextDbTaskMetaData.Table.LinkTableID);
					}
					dbTaskTags.Add(mergeTag.ID, hostTag);
				}
				_mergedDbTaskTags = true;
			}
			var dbTask = (toObject != null) ? ((IDbManagersProvider) _dbOutput).DbTaskManager.CreateTask(toObject) : ((IDbManagersProvider) _dbOutput).DbTaskManager.CreateTask();
			dbTask.Priority = mergeDbTask.Priority;
			dbTask.SystemTask = mergeDbTask.SystemTask;
			dbTask.Complete = mergeDbTask.Complete;
			dbTask.CreateDate = mergeDbTask.CreateDate;
			dbTask.DueDate = mergeDbTask.DueDate;
			dbTask.Text = mergeDbTask.Text;
			var tags = ((IDbManagersProvider) _dbMerge).DbTagManager.GetTags(mergeDbTask);
			if (tags != null && tags.Count > 0)
			{
				foreach (var dbTag in tags)
				{
					if (dbTaskTags.ContainsKey(dbTag.ID))
					{
						((IDbManagersProvider) _dbOutput).DbTagLinkManager.AttachTag(dbTask, dbTaskTags[dbTag.ID]);
					}
				}
			}
			dbTask.Save();
			return dbTask;
		}

		/// <summary>
		/// Resolves both facts to database facts, the source from _dbMerge and the target from
		/// _dbRead, then delegates to the database overload.
		/// </summary>
		private void AttachCitations(IFact fromFact, IFact toFact)
		{
			if (fromFact == null)
			{
				return;
			}
			var dbFFromFact = ((IDbManagersProvider) _dbMerge).DbFactManager.Get((int) fromFact.ID);
			var dbFToFact = ((IDbManagersProvider) _dbRead).DbFactManager.Get((int) toFact.ID);
			AttachCitations(dbFFromFact, dbFToFact, _dbMerge);
		}

		/// <summary>
		/// For every citation on dbFromFact in fromDB, its repository and master source are
		/// resolved first, then the citation is matched or created in the output and linked to
		/// dbToFact. Only the first source link that belongs to dbFromFact is used, and its quality
		/// fields are copied onto the new link for dbToFact. An exception affects only one
		/// citation.
		/// </summary>
		private void AttachCitations(IDbFact dbFromFact, IDbFact dbToFact, IFtmDatabaseNext fromDB)
		{
			if (dbFromFact == null)
			{
				return;
			}
			var sources = ((IDbManagersProvider) fromDB).DbCitationLinkManager.GetSources(dbFromFact);
			if (sources == null || sources.Count <= 0)
			{
				return;
			}
			foreach (var dbSource in sources)
			{
				try
				{
					IDbMasterSource newMastersource = null;
					IDbRepository newRepository = null;
					if (dbSource.MasterSourceID > 0)
					{
						if (dbSource.MasterSource.RepositoryID > 0)
						{
							newRepository = CreateNewDbRepository(dbSource.MasterSource.Repository);
						}
						newMastersource = CreateNewDbMasterSource(dbSource.MasterSource, newRepository);
					}
					var newSource = CreateNewDbSource(dbSource, newMastersource, dbToFact);
					foreach (var mergeLink in dbSource.SourceLinks)
					{
						if (mergeLink.AssociatedFactID != dbFromFact.ID)
						{
							continue;
						}
						foreach (var newLink in newSource.SourceLinks)
						{
							if (newLink.AssociatedFactID == dbToFact.ID)
							{
								newLink.Calculated = mergeLink.Calculated;
								newLink.Clarity = mergeLink.Clarity;
								newLink.Evidence = mergeLink.Evidence;
								newLink.Information = mergeLink.Information;
								newLink.IsSource = mergeLink.IsSource;
								newLink.Justification = mergeLink.Justification;
								newLink.Stars = mergeLink.Stars;
								newLink.Save();
								break;
							}
						}
						break;
					}
				}
				catch (Exception ex)
				{
					_exceptions.Add(ex.ToString());
				}
			}
		}

		/// <summary>
		/// Object-level citation copy, used when both sides live in the host data service. A
		/// repository matches by name, and a master source by PID when the citation has one,
		/// otherwise by title; missing ones are created and cached. A citation matches by PID, or
		/// by location, text and master title. Without a PID and with empty location and text it
		/// never matches and is always created.
		/// </summary>
		private void AttachCitations(ICitationContainer fromContainer, ICitationContainer toContainer)
		{
			if (_repositories == null)
			{
				_repositories = new List<IRepository>((_dbManagerRead.Repositories).GetAll());
			}
			if (_masterSources == null)
			{
				_masterSources = new List<IMasterSource>((_dbManagerRead.MasterSources).GetAll());
			}
			if (_dbCitations == null)
			{
				_dbCitations = new List<ICitation>(((IGeneralCitationContainer) _dbManagerRead).Citations.GetAll());
			}
			if (fromContainer != null && fromContainer.Citations.Count > 0)
			{
				using (var enumerator = fromContainer.Citations.GetAll().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						var iCitation = enumerator.Current;
						try
						{
							IMasterSource iMasterSource = null;
							if (iCitation.Master != null)
							{
								var iRepository = _repositories.Find(delegate(IRepository r)
								{
									var isMatch = iCitation.Master.Repository != null;
									if (isMatch)
									{
										isMatch = r.Name == iCitation.Master.Repository.Name;
									}
									return isMatch;
								});
								if (iRepository == null && iCitation.Master.Repository != null)
								{
									var repositoryData = new RepositoryData(iCitation.Master.Repository);
									repositoryData.ID = (RepositoryID) 0;
									iRepository = _dbManagerRead.Repositories.Create(repositoryData);
									_repositories.Add(iRepository);
								}
								iMasterSource = _masterSources.Find(delegate(IMasterSource ms)
								{
									if (iCitation.Master.PID.IsValid)
									{
										return ms.PID == iCitation.Master.PID;
									}
									return ms.Title == iCitation.Master.Title;
								});
								if (iMasterSource == null)
								{
									var masterSourceData = new MasterSourceData(iCitation.Master);
									masterSourceData.ID = (SourceID) 0;
									iMasterSource = _dbManagerRead.MasterSources.Create(masterSourceData);
									iMasterSource.Repository = iRepository;
									_masterSources.Add(iMasterSource);
									AttachMedia(iCitation.Master as IMediaContainer, iMasterSource as IMediaContainer);
								}
							}
							var hostCitation = _dbCitations.Find(delegate(ICitation dbCitation)
							{
								var pid = iCitation.PID;
								if (pid.IsValid)
								{
									return iCitation.PID == dbCitation.PID;
								}
								if (string.IsNullOrEmpty(iCitation.Location) && string.IsNullOrEmpty(iCitation.CitationText))
								{
									return false;
								}
								var isMatch = true;
								isMatch &= iCitation.Location == dbCitation.Location;
								isMatch &= iCitation.CitationText == dbCitation.CitationText;
								if (iCitation.Master != null && dbCitation.Master != null)
								{
									isMatch &= iCitation.Master.Title == dbCitation.Master.Title;
								}
								return isMatch;
							});
							if (hostCitation != null)
							{
								toContainer.Citations.Attach(hostCitation);
							}
							else
							{
								var citationData = new CitationData(iCitation);
								citationData.ID = (SourceID) 0;
								citationData.MasterSourceID = iMasterSource == null ? SourceID.None : iMasterSource.ID;
								hostCitation = toContainer.Citations.Create(citationData);
								AttachMedia(iCitation as IMediaContainer, hostCitation as IMediaContainer);
								_dbCitations.Add(hostCitation);
							}
						}
						catch (Exception ex)
						{
							_exceptions.Add(ex.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// When the read, merge and output databases are one and the same, media items are simply
		/// attached to the target. Otherwise each file is copied into the host media directory, a
		/// media record is created or reused by PID, and its notes are copied. The source person's
		/// photo becomes the target person's photo when the target has none.
		/// </summary>
		private void AttachMedia(IMediaContainer fromContainer, IMediaContainer toContainer)
		{
			try
			{
				if (toContainer != null)
				{
					IPerson person = null;
					if (toContainer is IPerson)
					{
						person = (toContainer as IPerson);
					}
					if (fromContainer != null)
					{
						var photoId = default(MediaID);
						if (fromContainer is IPerson)
						{
							var iPerson = fromContainer as IPerson;
							if (iPerson.Photo != null)
							{
								photoId = iPerson.Photo.ID;
							}
						}
						if (_dbOutput == _dbMerge && _dbMerge == _dbRead)
						{
							foreach (var iMedia in (fromContainer.Media).GetAll())
							{
								toContainer.Media.Attach(iMedia);
							}
						}
						else
						{
							using (var enumerator = (fromContainer.Media).GetAll().GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									var media = enumerator.Current;
									if (!string.IsNullOrEmpty(media.Filename))
									{
										if (!Directory.Exists(_dbManagerRead.MediaDirectory))
										{
											Directory.CreateDirectory(_dbManagerRead.MediaDirectory);
										}
										var targetPath = Path.Combine(_dbManagerRead.MediaDirectory, Path.GetFileName(media.Filename));
										var copied = false;
										var attempts = 0;
										// Up to 5 attempts. When the copy fails and an identical
										// file already exists, it counts as copied. When the
										// existing file differs, a counter is added to the name.
										// Example: "a.jpg" clashes, so "a(1).jpg" is tried; if
										// that clashes too, "a(1)(2).jpg" is tried. After 5
										// failures the media item is skipped.
										while (!copied && attempts < 5)
										{
											try
											{
												File.Copy(media.Filename, targetPath);
												while (!File.Exists(targetPath))
												{
													Thread.Sleep(100);
												}
												copied = true;
											}
											catch
											{
												attempts++;
												if (File.Exists(targetPath))
												{
													if (FileUtils.FileCompare(targetPath, media.Filename))
													{
														copied = true;
													}
													else
													{
														targetPath = Path.Combine(_dbManagerRead.MediaDirectory, Path.GetFileNameWithoutExtension(targetPath) + "(" + attempts + ")" + Path.GetExtension(media.Filename));
													}
												}
											}
										}
										// attempts stays below 5 only when a copy succeeded or an
										// identical file was found.
										if (attempts < 5)
										{
											IMedia newMedia = null;
											var mediaData = new MediaData(media);
											mediaData.ID = (MediaID) 0;
											mediaData.Filename = targetPath;
											var pid = media.PID;
											if (pid.IsValid)
											{
												newMedia = ((IMediaContainer) _dbManagerRead).Media.Find(tempMedia => tempMedia.PID == media.PID);
												if (newMedia != null)
												{
													toContainer.Media.Attach(newMedia);
												}
												else
												{
													newMedia = toContainer.Media.Create(mediaData);
													foreach (var iNote in (media as INoteContainer).Notes.GetAll())
													{
														(newMedia as INoteContainer).Notes.Create(new NoteData(iNote)
															{ID = (NoteID) 0});
													}
												}
											}
											else
											{
												newMedia = toContainer.Media.Create(mediaData);
												foreach (var iNote in (media as INoteContainer).Notes.GetAll())
												{
													(newMedia as INoteContainer).Notes.Create(new NoteData(iNote)
														{ID = (NoteID) 0});
												}
											}
											if (media.ID == photoId && person != null && person.Photo == null)
											{
												try
												{
													person.Photo = newMedia;
												}
												catch
												{
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				_exceptions.Add(ex.ToString());
			}
		}

		/// <summary>
		/// Copies the tasks linked to fromObject in the merge database. A task is skipped when a
		/// task already on toObject has the same TableId, text and create date.
		/// </summary>
		private void AttachTasks(IDbDataObject fromObject, IDbDataObject toObject)
		{
			if (fromObject == null || toObject == null)
			{
				return;
			}
			var mergeTasks = ((IDbManagersProvider) _dbMerge).DbTaskManager.GetTasks(fromObject);
			if (mergeTasks == null || mergeTasks.Count == 0)
			{
				return;
			}
			try
			{
				var hostTasks = ReadDbTasks(toObject);
				var isNew = true;
				foreach (var dbFTmpTask in mergeTasks)
				{
					isNew = true;
					if (hostTasks.Count > 0)
					{
						foreach (var dbFTask in hostTasks)
						{
							if (dbFTask.TableId == dbFTmpTask.TableId && string.Compare(dbFTask.Text, dbFTmpTask.Text) == 0 && dbFTask.CreateDate.Equals(dbFTmpTask.CreateDate))
							{
								isNew = false;
							}
						}
					}
					if (isNew)
					{
						CreateNewDbTask(dbFTmpTask, toObject);
					}
				}
			}
			catch (Exception ex)
			{
				_exceptions.Add(ex.ToString());
			}
		}

		/// <summary>
		/// Merges notes by type. A host note of the same type whose plain text differs gets the
		/// source text appended. Identical plain text, compared ordinally after RTF conversion,
		/// leaves it unchanged. A missing type is created as a copy with ID 0.
		/// </summary>
		private void AttachNotes(INoteContainer fromContainer, INoteContainer toContainer)
		{
			if (toContainer != null && fromContainer != null && fromContainer.Notes.Count > 0)
			{
				foreach (var iNote in (fromContainer.Notes).GetAll())
				{
					try
					{
						var hostNote = toContainer.Notes.Find(iNote.Type);
						if (hostNote != null)
						{
							if (string.CompareOrdinal(Utils.FastRtfToText(hostNote.Text), Utils.FastRtfToText(iNote.Text)) != 0)
							{
								var note = (toContainer.Notes).Get(hostNote.ID);
								note.Text = Utils.RtfAppend(hostNote.Text, iNote.Text, true);
							}
						}
						else
						{
							toContainer.Notes.Create(
								new NoteData(iNote)
								{
									ID = (NoteID) 0
								});
						}
					}
					catch (Exception ex)
					{
						_exceptions.Add(ex.ToString());
					}
				}
			}
		}

		private void AttachNotes(IDbDataObject fromObject, IDbDataObject toObject)
		{
			AttachNotes(fromObject, toObject, _dbMerge);
		}

		/// <summary>
		/// Database version of the note merge. Host notes are read from _dbOutput, matched by
		/// Category, appended when their plain text differs and created when missing.
		/// </summary>
		private void AttachNotes(IDbDataObject fromObject, IDbDataObject toObject, IFtmDatabaseNext fromDB)
		{
			if (fromObject == null || toObject == null)
			{
				return;
			}
			var mergeNotes = ((IDbManagersProvider) fromDB).DbNoteManager.GetNotes(fromObject);
			if (mergeNotes == null || mergeNotes.Count == 0)
			{
				return;
			}
			try
			{
				var hostNotes = ReadDbNotes(toObject);
				foreach (var dbNFromNote in mergeNotes)
				{
					IDbNote dbNote = null;
					foreach (var tempNote in hostNotes)
					{
						if (tempNote.Category == dbNFromNote.Category)
						{
							dbNote = tempNote;
							break;
						}
					}
					if (dbNote != null)
					{
						if (string.CompareOrdinal(Utils.FastRtfToText(dbNote.Text), Utils.FastRtfToText(dbNFromNote.Text)) != 0)
						{
							dbNote.Text = Utils.RtfAppend(dbNote.Text, dbNFromNote.Text, true);
							dbNote.Save();
						}
					}
					else
					{
						var newNote = ((IDbManagersProvider) _dbOutput).DbNoteManager.CreateNote(toObject, dbNFromNote.Category);
						newNote.Private = dbNFromNote.Private;
						newNote.Text = dbNFromNote.Text;
						newNote.Save();
					}
				}
			}
			catch (Exception ex)
			{
				_exceptions.Add(ex.ToString());
			}
		}

		/// <summary>
		/// Links ftmPerson to output parents matching each of the merge person's parent
		/// relationships. Each parent is translated through its matched host person, or through
		/// dictMergeIDtoNewID when the parent was newly created. If ftmPerson has no parent
		/// relationship with those parents yet, an existing relationship of the parents is reused,
		/// or a new one is created with CreateDbRelationship, and the child link is added.
		/// </summary>
		private void AttachParents(IDbPerson ftmPerson, IDbPerson mergePerson, Dictionary<int, int> dictMergeIDtoNewID)
		{
			var dictFtmPerson = new Dictionary<IDbRelationship, IDbChildRelationship>();
			foreach (var dbMergeChild in mergePerson.ChildRelationships)
			{
				var dbMergeRelationship = ((IDbManagersProvider) _dbMerge).DbRelationshipManager.Get(dbMergeChild.RelationshipId);
				if (dbMergeRelationship != null)
				{
					dictFtmPerson.Add(dbMergeRelationship, dbMergeChild);
				}
			}
			foreach (var parentRelationship in dictFtmPerson.Keys)
			{
				try
				{
					var primaryId = 0;
					var secondaryId = 0;
					IDbPerson primary = null;
					IDbPerson secondary = null;
					var mergeChild = dictFtmPerson[parentRelationship];
					if (parentRelationship.Person1ID > 0)
					{
						var primaryResult = default(MergePerson);
						_people.TryGetValue((PersonID) parentRelationship.Person1ID, out primaryResult);
						if (primaryResult.FTMPerson != null)
						{
							primary = ReadDbPerson((int) primaryResult.FTMPerson.ID);
							primaryId = (int) primaryResult.FTMPerson.ID;
						}
						else
						{
							dictMergeIDtoNewID.TryGetValue(parentRelationship.Person1ID, out primaryId);
							primary = primaryId > 0 ? ReadDbPerson(primaryId) : null;
						}
					}
					if (parentRelationship.Person2ID > 0)
					{
						var secondaryResult = default(MergePerson);
						_people.TryGetValue((PersonID) parentRelationship.Person2ID, out secondaryResult);
						if (secondaryResult.FTMPerson != null)
						{
							secondary = ReadDbPerson((int) secondaryResult.FTMPerson.ID);
							secondaryId = (int) secondaryResult.FTMPerson.ID;
						}
						else
						{
							dictMergeIDtoNewID.TryGetValue(parentRelationship.Person2ID, out secondaryId);
							secondary = secondaryId > 0 ? ReadDbPerson(secondaryId) : null;
						}
					}
					// primaryId and secondaryId are the output IDs of the parents, and a value of 0
					// (no parent on that side) accepts any host relationship on that side.
					// Example: primaryId 10 and secondaryId 0 against a host parent
					// relationship (10, 22) sets parentsFound.
					var parentsFound = false;
					var primaryMatches = false;
					var hostParentRelationships = new List<IDbRelationship>();
					foreach (var dbChildRelationship in ftmPerson.ChildRelationships)
					{
						hostParentRelationships.Add(ReadDbRelationship(dbChildRelationship.RelationshipId));
					}
					foreach (var dbRelationship in hostParentRelationships)
					{
						primaryMatches = false;
						if (dbRelationship.Person1ID <= 0 && dbRelationship.Person2ID <= 0)
						{
							continue;
						}
						if (primaryId == 0 || (primaryId > 0 && primaryId == dbRelationship.Person1ID))
						{
							primaryMatches = true;
						}
						if (secondaryId != 0 && (secondaryId <= 0 || secondaryId != dbRelationship.Person2ID))
						{
							continue;
						}
						parentsFound = parentsFound || primaryMatches;
					}
					if (!parentsFound)
					{
						if (primary != null)
						{
							var setFalse = false;
							// With a secondary parent, the primary's relationship with that
							// partner is reused. Without one, the primary's single-partner
							// relationship (Person2ID 0) is reused. If neither exists, a
							// relationship is created from the merge one.
							foreach (var primaryRelationship in primary.Relationships)
							{
								if (secondary != null && primaryRelationship.Person2ID > 0 && primaryRelationship.Person2ID == secondary.ID)
								{
									setFalse = true;
									CreateDbChildRelationship(mergeChild, primaryRelationship, ftmPerson);
									break;
								}
								if (secondary != null || primaryRelationship.Person2ID != 0)
								{
									continue;
								}
								setFalse = true;
								CreateDbChildRelationship(mergeChild, primaryRelationship, ftmPerson);
								break;
							}
							if (!setFalse)
							{
								var newRelationship = CreateDbRelationship(parentRelationship, primary, secondary, true, true);
								CreateDbChildRelationship(mergeChild, newRelationship, ftmPerson);
							}
						}
						else if (secondary != null)
						{
							var setFalse = false;
							foreach (var secondaryRelationship in secondary.Relationships)
							{
								// Only a relationship in which secondary is Person2 and Person1ID
								// is 0 is reused.
								if (secondaryRelationship.Person1ID != 0 || secondaryRelationship.Person2ID != secondary.ID)
								{
									continue;
								}
								CreateDbChildRelationship(mergeChild, secondaryRelationship, ftmPerson);
								setFalse = true;
								break;
							}
							if (!setFalse)
							{
								var newRelationship = CreateDbRelationship(parentRelationship, null, secondary, true, true);
								CreateDbChildRelationship(mergeChild, newRelationship, ftmPerson);
							}
						}
					}
				}
				catch (Exception ex)
				{
					_exceptions.Add(ex.ToString());
				}
			}
		}

		internal void RemoveMergePerson(PersonID MergePersonID)
		{
			_people.Remove(MergePersonID);
		}

		/// <summary>
		/// Drops the media manager and clears the person entries. Relationship entries and the
		/// processed maps are kept.
		/// </summary>
		public void Dispose()
		{
			_mergeMediaManager = null;
			_people.Clear();
		}

		/// <summary>
		/// Applies one flag to every person with a host and to every relationship whose host
		/// relationship still exists, through ReplaceFlag.
		/// </summary>
		internal void SetAllMergeFactOptions(MergeFlag mergeFlag)
		{
			foreach (var mPerson in _people.Values)
			{
				if (mPerson.FTMPerson != null)
				{
					ReplaceFlag(mergeFlag, mPerson.facts, mPerson.FTMPerson);
				}
			}
			foreach (var mRelationship in _relationships.Values)
			{
				var iRelationship = _dbManagerRead.Relationships.Get(mRelationship.FTMRelationshipID);
				if (iRelationship != null)
				{
					ReplaceFlag(mergeFlag, mRelationship.facts, iRelationship);
				}
			}
		}

		/// <summary>
		/// Alternate is upgraded to Alternate with all Keep flags when the host preferred text
		/// contains the import text. Preferred is upgraded likewise when the import text contains
		/// the host text. Otherwise Discard and Preferred are set as given, while Replace and
		/// Alternate are set only when the host has a preferred fact of that type. Each item is a
		/// struct copy and is written back by index.
		/// </summary>
		private void ReplaceFlag(MergeFlag mergeFlag, List<MergeFact> factCollection, IFactContainer hostFactContainer)
		{
			var mergeAction = MergeFact.GetMergeAction(mergeFlag);
			for (var i = 0; i < factCollection.Count; i++)
			{
				var item = factCollection[i];
				IFact containingFact = null;
				IFact containedFact = null;
				if (mergeAction == MergeFlag.Alternate)
				{
					containingFact = hostFactContainer.Facts.GetPreferred(item.fact.Type.ID);
					containedFact = item.fact;
				}
				else if (mergeAction == MergeFlag.Preferred)
				{
					containingFact = item.fact;
					containedFact = hostFactContainer.Facts.GetPreferred(item.fact.Type.ID);
				}
				if (!HasConflicts(containingFact, containedFact) && containingFact != null && containedFact != null)
				{
					item.flag = ((mergeAction == MergeFlag.Alternate) ? (MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes | MergeFlag.Alternate) : (MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes | MergeFlag.Preferred));
					factCollection[i] = item;
				}
				else
				{
					switch (mergeAction)
					{
						case MergeFlag.Discard:
						case MergeFlag.Preferred:
							item.flag = mergeFlag;
							factCollection[i] = item;
							break;
						case MergeFlag.Replace:
						case MergeFlag.Alternate:
							if (hostFactContainer.Facts.GetPreferred(item.fact.Type.ID) != null)
							{
								item.flag = mergeFlag;
								factCollection[i] = item;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Returns true when the host text (lower-cased, trimmed) does not contain the source text.
		/// A missing fact on either side never counts as a conflict.
		/// </summary>
		private bool HasConflicts(IFact hostFact, IFact sourceFact)
		{
			if (hostFact == null || sourceFact == null)
			{
				return false;
			}
			if (!(hostFact).ToString().ToLower().Trim().Contains((sourceFact).ToString().ToLower().Trim()))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets the flag only on facts whose type, mapped by label from ID 1000 upward, has a
		/// preferred fact on the host. Facts whose type cannot be mapped keep their flag.
		/// </summary>
		internal void SetAllMergeFactOptions(PersonID mergePersonID, MergeFlag mergeFlag)
		{
			var result = default(MergePerson);
			if (_people.TryGetValue(mergePersonID, out result))
			{
				for (var i = 0; i < result.facts.Count; i++)
				{
					var item = result.facts[i];
					var type = item.fact.Type;
					if ((int) item.fact.Type.ID >= 1000)
					{
						type = mergeFactTypeToFtmFactType(_dbManagerRead, item.fact.Type, ref _dbIFactTypes);
					}
					if (result.FTMPerson != null && type != null && result.FTMPerson.Facts.GetPreferred(type.ID) != null)
					{
						item.flag = mergeFlag;
						result.facts[i] = item;
					}
				}
			}
		}

		/// <summary>
		/// Relationship counterpart of the method above. Nothing changes when the host relationship
		/// cannot be loaded.
		/// </summary>
		internal void SetAllRelationshipMergeFactOptions(RelationshipID mergeRelationshipID, MergeFlag mergeFlag)
		{
			var result = default(MergeRelationship);
			if (_relationships.TryGetValue(mergeRelationshipID, out result))
			{
				var iRelationship = _dbManagerRead.Relationships.Get(result.FTMRelationshipID);
				for (var i = 0; i < result.facts.Count; i++)
				{
					var item = result.facts[i];
					var type = item.fact.Type;
					if ((int) item.fact.Type.ID >= 1000)
					{
						type = mergeFactTypeToFtmFactType(_dbManagerRead, item.fact.Type, ref _dbIFactTypes);
					}
					if (iRelationship != null && type != null && iRelationship.Facts.GetPreferred(type.ID) != null)
					{
						item.flag = mergeFlag;
						result.facts[i] = item;
					}
				}
			}
		}

		/// <summary>
		/// When an entry already exists, an empty mFacts keeps the stored fact choices while the
		/// host ID is still updated.
		/// </summary>
		internal void AddMergeRelationship(RelationshipID mergeRelationshipID, RelationshipID ftmRelationshipID, List<MergeFact> mFacts)
		{
			var mergeRelationship = default(MergeRelationship);
			mergeRelationship.MergeRelationshipID = mergeRelationshipID;
			mergeRelationship.FTMRelationshipID = ftmRelationshipID;
			mergeRelationship.facts = mFacts;
			if (_relationships.ContainsKey(mergeRelationshipID))
			{
				if (mergeRelationship.facts.Count <= 0)
				{
					mergeRelationship.facts = _relationships[mergeRelationshipID].facts;
				}
				_relationships[mergeRelationshipID] = mergeRelationship;
				return;
			}
			_relationships.Add(mergeRelationshipID, mergeRelationship);
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException for an ID that was never added.
		/// </summary>
		internal IEnumerable<MergeNote> GetMergePersonNotes(PersonID mergePersonID)
		{
			return _people[mergePersonID].notes ?? new List<MergeNote>();
		}

		/// <summary>
		/// Suggests a choice for each merge note by comparing plain text with the host note of the
		/// same type. Host text containing the import text gives Discard, import text containing
		/// the host text gives Replace, and any other difference gives Alternate. Identical or
		/// empty import text always gives Discard, since every string contains itself and the empty
		/// string. A note type missing on the host gives Replace.
		/// </summary>
		internal List<MergeNote> GetMergeNotes(IPerson FTMPerson, IPerson MergePerson)
		{
			var mergeNotes = new List<MergeNote>();
			var mergeContainer = MergePerson as INoteContainer;
			var hostContainer = FTMPerson as INoteContainer;
			foreach (var iNote in (mergeContainer.Notes).GetAll())
			{
				var result = default(MergeNote);
				result.ImportNote = iNote;
				result.Flag = MergeFlag.Replace;
				var hostNote = (hostContainer == null) ? null : hostContainer.Notes.Find(iNote.Type);
				if (hostNote != null)
				{
					result.HostNote = hostNote;
					var importText = Utils.FastRtfToText(iNote.Text);
					var hostText = Utils.FastRtfToText(hostNote.Text);
					if (hostText.Contains(importText))
					{
						result.Flag = MergeFlag.Discard;
					}
					else if (importText.Contains(hostText))
					{
						result.Flag = MergeFlag.Replace;
					}
					else if (string.CompareOrdinal(hostText, importText) != 0)
					{
						result.Flag = MergeFlag.Alternate;
					}
				}
				mergeNotes.Add(result);
			}
			return mergeNotes;
		}

		public delegate void PlaceAdded(IPlace place);

		public delegate void PersonAdded(IPerson person);

		public delegate void PersonDeleted(PersonData pData);

		public delegate void CitationAdded(ICitation citation);

		public delegate void MediaAdded(IMedia media);
	}
}
