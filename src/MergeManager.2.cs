/*
 * Merges person, relationship and source records from a second database into a host database, or
 * folds one person into another inside the host. Callers queue a plan with AddMergePerson and
 * AddMergeRelationship, keyed by merge-side IDs, may reset per-fact MergeFlag values, and then
 * call a PerformMerge overload. The database overload handles fact types first and people next. It
 * then does relationships, which need the finished merge-to-host person ID map, then relationship
 * facts and, for whole-file merges, leftover tasks, media, repositories, master sources and
 * citations. Shared "processed" maps and lazy caches let later references reuse records already
 * copied. Caught failures go to _exceptions, and a non-empty list makes MergeResult false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using FTM.Shared;
using FTM.Data.DF.Utils;

namespace FTM.Research
{
  /// <summary>
  /// Holds the merge plan and carries it out; Dispose only clears the queued people, so
  /// relationship entries, caches and the merge-to-output ID maps stay on the instance afterwards.
  /// </summary>
  public class MergeManager : IDisposable
  {
    /// <summary>
    /// Fact type IDs at or above this value are treated as user-defined types, which must be
    /// matched in the host by name and class or else created; lower IDs are built-in and compared
    /// by ID. The literal 1000 in the database mergeFactTypeToFtmFactType and in MergeDbFactTypes
    /// is the same threshold.
    /// </summary>
    private const int CustomFactTypeIdStart = 1000;
    /// <summary>
    /// Masks 1 and 4 that MergeDbFactTypes ORs into a built-in host fact type's class when the
    /// merge database records a different class for the same ID.
    /// </summary>
    private const int FactClassBit0 = 1;
    private const int FactClassBit2 = 4;

    /// <summary>
    /// Text of caught exceptions; processing continues past the failed record, and the database
    /// PerformMerge reports failure through MergeResult when this list is non-empty.
    /// </summary>
    private List<string> _exceptions = new List<string>();
    /// <summary>
    /// When true, the database MergePersonFacts skips scanning the merge person's other facts of
    /// the same type, so no extra same-type facts are copied, no host fact is reused for the
    /// planned one, and the merge sex fact's attachments are not copied.
    /// </summary>
    private bool _appendMode = false;
    /// <summary>
    /// Gates MergeOtherDbObjects, which copies records that no merged person led to.
    /// </summary>
    private bool _mergingEntireFile = false;
    /// <summary>
    /// Queued people keyed by the merge-side PersonID. MergePerson is a struct, so a lookup returns
    /// a copy and field changes must be written back, though its facts and notes lists are shared
    /// references.
    /// </summary>
    private Dictionary<PersonID, MergePerson> _people = new Dictionary<PersonID, MergePerson>();
    /// <summary>
    /// Queued relationships keyed by the merge-side RelationshipID; only entries whose
    /// FTMRelationshipID is valid get their facts merged.
    /// </summary>
    private Dictionary<RelationshipID, MergeRelationship> _relationships = new Dictionary<RelationshipID, MergeRelationship>();
    /// <summary>
    /// Master sources created in the output during this merge; CreateNewDbSource creates a fresh
    /// citation under one of these instead of searching the host citations.
    /// </summary>
    private List<FTM.Import.MasterSourceID> _addedMasterSources = new List<FTM.Import.MasterSourceID>();
    
    /// <summary>
    /// Each event is raised through the matching lower-case helper method further down, which
    /// checks for subscribers first.
    /// </summary>
    public delegate void MediaAdded(IMedia media);
    public event MediaAdded OnMediaAdded;
    public delegate void PlaceAdded(IPlace place);
    public event PlaceAdded OnPlaceAdded;
    public delegate void PersonAdded(IPerson person);
    public event PersonAdded OnPersonAdded;
    public delegate void PersonDeleted(PersonData pData);
    public event PersonDeleted OnPersonDeleted;
    public delegate void CitationAdded(ICitation citation);
    public event CitationAdded OnCitationAdded;

    /// <summary>
    /// Set only at the end of the database PerformMerge; the person-level PerformMerge leaves it
    /// unchanged.
    /// </summary>
    private bool _mergeResult = false;
    /// <summary>
    /// Host data service passed to the constructor; the object-level helpers read and write through
    /// it.
    /// </summary>
    private IDataService _dbManagerRead;
    /// <summary>
    /// Merge-side data service from the database PerformMerge; used to load merge facts as IFact so
    /// their text can be compared with host facts.
    /// </summary>
    private IDataService _mergeDataService;
    /// <summary>
    /// Host low-level database, obtained by casting the constructor argument to DataManager.
    /// </summary>
    private FTM.Data.NextDB.IFtmDatabaseNext _dbRead;
    /// <summary>
    /// Database that records are copied from; the person-level PerformMerge points it at _dbRead.
    /// </summary>
    private FTM.Data.NextDB.IFtmDatabaseNext _dbMerge;
    /// <summary>
    /// When true, CreateNewDbMediaFile copies a merge media file into the host media directory and
    /// allows name-and-thumbnail matching even when the file is not marked as lying in the merge
    /// media directory.
    /// </summary>
    private bool _dbMergeIsInTemp = false;
    /// <summary>
    /// Database that new records are written to; ReadDbPerson and the other Read helpers load from
    /// it, so the IDs they receive must be output IDs.
    /// </summary>
    private FTM.Data.NextDB.IFtmDatabaseNext _dbOutput;
    /// <summary>
    /// Creates facts and places in _dbOutput; rebuilt by each call of the database PerformMerge.
    /// </summary>
    private FTM.Import.ImportDbWrapper _dbHelper;
    private Thread _placeCacheThread;
    /// <summary>
    /// Lower-cased place name to host PlaceID; when two host places share a lower-cased name, the
    /// first one loaded wins.
    /// </summary>
    private Dictionary<string, PlaceID> _placeLookup = new Dictionary<string, PlaceID>();
    /// <summary>
    /// Host fact types for the object-level lookup, filled on first use through the ref parameter
    /// of mergeFactTypeToFtmFactType; types created during the merge are appended.
    /// </summary>
    private List<IFactType> dbIFactTypes;
    /// <summary>
    /// Host fact types for the database-level lookup, filled on first use by
    /// mergeFactTypeToFtmFactType. CreateNewDbFactType appends to it, so the list must be filled
    /// before that runs, which holds because each call site in this class looks the type up first.
    /// </summary>
    private List<FTM.Data.DB.IDbFactType> dbFactTypes;
    /// <summary>
    /// Merge relationship ID to output relationship ID, filled by CreateDbRelationship;
    /// CreateNewRelationships skips merge relationships already present, so a couple reached
    /// through both partners is created once.
    /// </summary>
    private Dictionary<int, int> relationshipLookup = new Dictionary<int, int>();
    /// <summary>
    /// Merge repository ID to output repository ID; serves as the memo for CreateNewDbRepository
    /// and as the lookup MergeOtherDbObjects uses to link master sources.
    /// </summary>
    private Dictionary<int, int> mergeReposProcessed = new Dictionary<int, int>();
    /// <summary>
    /// Snapshot of host repositories taken on first use; repositories created later are not added
    /// to it, so repeat requests rely on mergeReposProcessed.
    /// </summary>
    private List<FTM.Data.DB.IDbRepository> dbRepositories = null;
    /// <summary>
    /// Merge master source ID to output master source ID, with the same memo role for
    /// CreateNewDbMasterSource and citation linking.
    /// </summary>
    private Dictionary<int, int> mergeMasterSourcesProcessed = new Dictionary<int, int>();
    private List<FTM.Data.DB.IDbMasterSource> dbMasterSources = null;
    /// <summary>
    /// Merge citation ID to output citation ID, the memo for CreateNewDbSource.
    /// </summary>
    private Dictionary<int, int> mergeCitationsProcessed = new Dictionary<int, int>();
    private List<FTM.Data.DB.IDbSource> dbSources = null;
    /// <summary>
    /// Merge task tag ID to output tag, built once by CreateNewDbTask by matching tag names.
    /// </summary>
    private Dictionary<int, FTM.Data.DB.IDbTag> dbTaskTags = new Dictionary<int, FTM.Data.DB.IDbTag>();
    /// <summary>
    /// Merge media tag ID to output tag, built once by CreateNewDbMediaFile by matching tag names.
    /// </summary>
    private Dictionary<int, FTM.Data.DB.IDbTag> dbTags = new Dictionary<int, FTM.Data.DB.IDbTag>();
    private bool _mergedDbTaskTags = false;
    private bool _mergedDbMediaTags = false;
    /// <summary>
    /// Merge media file ID to output media file ID; a file is copied and recorded once, and later
    /// links reuse the output record.
    /// </summary>
    private Dictionary<int, int> mergeMediaFilesProcessed = new Dictionary<int, int>();
    /// <summary>
    /// Host media file list loaded by the database AttachMedia; CreateNewDbMediaFile searches it,
    /// so it must be loaded before that search runs.
    /// </summary>
    private List<FTM.Data.DB.IDbMediaFile> dbMediaFiles = null;
    /// <summary>
    /// Host repositories, master sources and citations cached on first use by the object-level
    /// AttachCitations; records it creates are appended so later citations can match them.
    /// </summary>
    List<IRepository> repositories = null;
    List<IMasterSource> masterSources = null;
    List<ICitation> dbCitations = null;

    /// <summary>
    /// Raised with null sender and arguments after a person has been merged without an exception in
    /// the database PerformMerge.
    /// </summary>
    public event EventHandler OnRecordProcessed;

    /// <summary>
    /// One queued person: MrgPerson from the merge side and FTMPerson, its host match, or null for
    /// a person to be created. A TryGetValue miss yields the default value, whose null FTMPerson
    /// several callers read as "no host match".
    /// </summary>
    private struct MergePerson
    {
      public IPerson FTMPerson;
      public IPerson MrgPerson;
      public List<MergeNote> notes;
      public List<MergeFact> facts;
    }

    /// <summary>
    /// One queued relationship; a default FTMRelationshipID is invalid, which marks a merge
    /// relationship without a host counterpart.
    /// </summary>
    private struct MergeRelationship
    {
      public RelationshipID FTMRelationshipID;
      public RelationshipID MergeRelationshipID;
      public List<MergeFact> facts;
    }

    /// <summary>
    /// File name of the host data service, or null when none was supplied.
    /// </summary>
    public string MediaSourcePath { get { return _dbManagerRead != null ? _dbManagerRead.FileName : null; } }

    public bool AppendingFile
    {
      get { return _appendMode; }
      set { _appendMode = value; }
    }

    public bool MergingEntireFile
    {
      get { return _mergingEntireFile; }
      set { _mergingEntireFile = value; }
    }

    public int NumPeople
    {
      get { return _people.Count; }
    }

    /// <summary>
    /// The cast to DataManager requires the concrete data manager type. The place cache thread
    /// starts at once and reads the host places in the background; as a background thread it does
    /// not keep the process alive.
    /// </summary>
    public MergeManager(IDataService dbManager)
    {
      _dbManagerRead = dbManager;
      _dbRead = ((FTM.Data.DataManager)_dbManagerRead).NextDB;
      _placeCacheThread = new Thread(LoadPlaceCache);
      _placeCacheThread.IsBackground = true;
      _placeCacheThread.Start();
    }

    /// <summary>
    /// Clears queued people only; queued relationships stay.
    /// </summary>
    public void ClearMergePeople()
    {
      if (_people != null && _people.Count > 0)
        _people.Clear();
    }

    /// <summary>
    /// Runs on _placeCacheThread. Places whose name lookup throws are skipped silently. The
    /// dictionary is filled without locking, so readers must Join the thread first, as CreatePlace
    /// does.
    /// </summary>
    private void LoadPlaceCache()
    {
      IList<IPlace> list = _dbManagerRead.Places.GetAll();
      foreach (IPlace p in list)
      {
        try
        {
          if (!_placeLookup.ContainsKey(p.Name.ToString().ToLower()))
            _placeLookup.Add(p.Name.ToString().ToLower(), p.ID);
        }
        catch
        {
        }
      }
    }
    
    /// <summary>
    /// Returns the host place whose lower-cased name equals the given one, or creates it and adds
    /// it to the cache, so "Boston, MA" and "boston, ma" resolve to the same host place. Join
    /// blocks until LoadPlaceCache has finished.
    /// </summary>
    private IPlace CreatePlace(IPlaceName name)
    {
      IPlace p = null;
      _placeCacheThread.Join();
      PlaceID id = new PlaceID();
      if (_placeLookup.TryGetValue(name.ToString().ToLower(), out id))
        return _dbManagerRead.Places.Get(id);
      p = _dbManagerRead.Places.Create(name);
      _placeLookup.Add(p.Name.ToString().ToLower(), p.ID);
      return p;
    }

    /// <summary>
    /// Looks up a host fact type with the same label (case-sensitive) that shares the Persona flag
    /// or the Relationship flag with the given type. The search runs against dbManager.FactTypes;
    /// the ref list is only filled when null, so callers can append the types they create.
    /// </summary>
    public static IFactType mergeFactTypeToFtmFactType(IDataService dbManager, IFactType factType, ref List<IFactType> dbFactTypes)
    {
      if (dbFactTypes == null)
        dbFactTypes = new List<IFactType>(dbManager.FactTypes.GetAll());
      // Example: a merge type "Military" with only the Persona flag matches a host "Military"
      // carrying Persona, but neither "military" nor a host "Military" carrying only the
      // Relationship flag.
      return dbManager.FactTypes.Find(ft =>
      {
        bool found = false;
        if (string.Compare(ft.Label, factType.Label, false) == 0)
        {
          if (((ft.Info & FactTypeInfo.Persona) == FactTypeInfo.Persona) && ((factType.Info & FactTypeInfo.Persona) == FactTypeInfo.Persona)
            || ((ft.Info & FactTypeInfo.Relationship) == FactTypeInfo.Relationship) && ((factType.Info & FactTypeInfo.Relationship) == FactTypeInfo.Relationship))
          {
            found = true;
          }
        }
        return found;
      });
    }

    /// <summary>
    /// Database-level counterpart: built-in IDs below 1000 match the host type with the same ID,
    /// while custom ones match by exact Name and a shared Persona or Relationship bit in FactClass.
    /// It searches the cached list, so types appended by CreateNewDbFactType are found on later
    /// calls instead of being created again.
    /// </summary>
    public static FTM.Data.DB.IDbFactType mergeFactTypeToFtmFactType(FTM.Data.NextDB.IFtmDatabaseNext dbManager, FTM.Data.DB.IDbFactType factType, ref List<FTM.Data.DB.IDbFactType> dbFactTypes)
    {
      if (dbFactTypes == null)
        dbFactTypes = new List<FTM.Data.DB.IDbFactType>(dbManager.DbFactTypeManager.GetAll());
      return dbFactTypes.Find(ft =>
      {
        bool found = false;
        // Example: merge custom type 1003 "Military" with the Persona bit maps to host type 1001
        // "Military" with the Persona bit, while merge built-in type 5 maps to host type 5
        // whatever its name.
        if (factType.ID < 1000)
        {
          if (factType.ID == ft.ID)
            found = true;
        }
        else if (string.Compare(ft.Name, factType.Name, false) == 0)
        {
          if (((ft.FactClass & (int)FactTypeInfo.Persona) == (int)FactTypeInfo.Persona) && ((factType.FactClass & (int)FactTypeInfo.Persona) == (int)FactTypeInfo.Persona)
            || ((ft.FactClass & (int)FactTypeInfo.Relationship) == (int)FactTypeInfo.Relationship) && ((factType.FactClass & (int)FactTypeInfo.Relationship) == (int)FactTypeInfo.Relationship))
          {
            found = true;
          }
        }
        return found;
      });
    }

    /// <summary>
    /// Raises OnRecordProcessed with null arguments when there are subscribers.
    /// </summary>
    private void recordProcessed()
    {
      if (OnRecordProcessed != null)
        OnRecordProcessed(null, null);
    }
    private void citationAdded(ICitation c)
    {
      if (OnCitationAdded != null)
        OnCitationAdded(c);
    }
    private void personAdded(IPerson p)
    {
      if (OnPersonAdded != null)
        OnPersonAdded(p);
    }
    private void personDeleted(PersonData pData)
    {
      if (OnPersonDeleted != null)
        OnPersonDeleted(pData);
    }
    private void placeAdded(IPlace place)
    {
      if (OnPlaceAdded != null)
        OnPlaceAdded(place);
    }
    private void mediaAdded(IMedia media)
    {
      if (OnMediaAdded != null)
        OnMediaAdded(media);
    }

    public bool MergeResult { get { return _mergeResult; } }

    /// <summary>
    /// Returns the stored list itself, so changes a caller makes alter the merge plan; an unknown
    /// ID yields a new empty list that is not stored.
    /// </summary>
    public List<MergeFact> GetMergePersonFacts(PersonID MergePersonID)
    {
      if (_people.ContainsKey(MergePersonID))
        return _people[MergePersonID].facts;
      return new List<MergeFact>();
    }
    /// <summary>
    /// Same contract for relationship facts.
    /// </summary>
    public List<MergeFact> GetMergeRelationshipFacts(RelationshipID MergeRelationshipID)
    {
      if (_relationships.ContainsKey(MergeRelationshipID))
        return _relationships[MergeRelationshipID].facts;
      return new List<MergeFact>();
    }
    /// <summary>
    /// Returns null when the person is not queued or is queued without a host match.
    /// </summary>
    public IPerson GetMatchingHostPerson(IPerson mergePerson)
    {
      MergePerson mrgPerson = new MergePerson();
      _people.TryGetValue(mergePerson.ID, out mrgPerson);
      return mrgPerson.FTMPerson;
    }
    /// <summary>
    /// Returns a default, invalid RelationshipID when the relationship is not queued or has no
    /// valid host ID.
    /// </summary>
    public RelationshipID GetMatchingHostRelationshipID(RelationshipID mergeRelationshipID)
    {
      if (_relationships.ContainsKey(mergeRelationshipID))
      {
        MergeRelationship mergeRel = _relationships[mergeRelationshipID];
        if (mergeRel.FTMRelationshipID.IsValid)
          return _relationships[mergeRelationshipID].FTMRelationshipID;
      }
      return new RelationshipID();
    }

    /// <summary>
    /// Queues a person, splitting facts of relationship types into per-relationship entries and
    /// keeping the rest as person facts. factsToMerge is sorted in place with MergeFactComparer, so
    /// the caller's list is reordered.
    /// </summary>
    public void AddMergePerson(IPerson MergePerson, IPerson FTMPerson, List<MergeFact> factsToMerge, List<MergeNote> notesToMerge)
    {
      MergePerson mPerson = new MergePerson();
      mPerson.MrgPerson = MergePerson;
      mPerson.FTMPerson = FTMPerson;
      factsToMerge.Sort(new MergeFactComparer());

      List<MergeFact> personFacts = new List<MergeFact>();
      Dictionary<MergeFact, RelationshipID> mFactToRelationshipID = new Dictionary<MergeFact,RelationshipID>();
      foreach (MergeFact mFact in factsToMerge)
      {
        // Relationship-type facts that are not IOwned end up in neither list and are dropped.
        if ((mFact.fact.Type.Info & FactTypeInfo.Relationship) == FactTypeInfo.Relationship)
        {
          if (mFact.fact is IOwned)
          {
            RelationshipID relationshipID = (((mFact.fact as IOwned).Owner as IRelationship)).ID;
            mFactToRelationshipID.Add(mFact, relationshipID);
          }
        }
        else
          personFacts.Add(mFact);
      }
      mPerson.facts = personFacts;
      mPerson.notes = notesToMerge;
      Dictionary<RelationshipID, MergeRelationship> dictRelationships = new Dictionary<RelationshipID,MergeRelationship>();
      // Groups facts by owning relationship. The host relationship is resolved through the
      // existing _relationships entry, and facts are kept only when that ID is valid, so facts for
      // an unmatched relationship, or for a person with a null FTMPerson, are dropped.
      foreach (MergeFact mFact in mFactToRelationshipID.Keys)
      {
        MergeRelationship mRel = new MergeRelationship();
        if (dictRelationships.TryGetValue(mFactToRelationshipID[mFact], out mRel))
        {
          // mRel is a struct copy, but its facts list is the one stored in dictRelationships, so
          // Add updates the stored entry.
          List<MergeFact> facts = mRel.facts;
          if (mRel.FTMRelationshipID.IsValid)
            facts.Add(mFact);
        }
        else
        {
          mRel.MergeRelationshipID = mFactToRelationshipID[mFact];
          mRel.FTMRelationshipID = FTMPerson != null ? GetMatchingHostRelationshipID(mRel.MergeRelationshipID) : new RelationshipID();
          List<MergeFact> facts = new List<MergeFact>();
          if (mRel.FTMRelationshipID.IsValid)
            facts.Add(mFact);
          mRel.facts = facts;
          dictRelationships.Add(mRel.MergeRelationshipID, mRel);
        }
      }

      // When the person is already queued with a different host match, the entry is replaced and
      // InitRelationships rebuilds relationship mappings from the live relationships; the groups
      // built above used the old mapping and are then not stored.
      bool reInitRel = false;
      if (_people.ContainsKey(MergePerson.ID))
      {
        if (FTMPerson != null && !Equals(_people[MergePerson.ID].FTMPerson, FTMPerson))
          reInitRel = true;

        _people[MergePerson.ID] = mPerson;
        if (reInitRel)
          InitRelationships(MergePerson.ID);
      }
      else
        _people.Add(MergePerson.ID, mPerson);
      // Otherwise the grouped relationships overwrite or add entries keyed by merge relationship
      // ID.
      if (!reInitRel)
      {
        foreach (MergeRelationship mr in dictRelationships.Values)
        {
          if (mr.MergeRelationshipID.IsValid)
          {
            if (_relationships.ContainsKey(mr.MergeRelationshipID))
              _relationships[mr.MergeRelationshipID] = mr;
            else
              _relationships.Add(mr.MergeRelationshipID, mr);
          }
        }
      }
    }

    /// <summary>
    /// Pairs merge relationships of a queued person with host relationships. Each partner is mapped
    /// through _people to its host match, which is null when not queued or unmatched. A host
    /// relationship of the host person pairs with the merge one when both its primary and secondary
    /// equal the mapped partners, nulls matching nulls.
    /// </summary>
    private void InitRelationships(PersonID MergePersonID)
    {
      MergePerson mPerson = _people[MergePersonID];
      if (mPerson.MrgPerson == null || mPerson.FTMPerson == null)
        return;
      foreach (IRelationship mergeRel in mPerson.MrgPerson.GetRelationships(false))
      {
        IPerson p1 = null;
        IPerson p2 = null;
        if (mergeRel.Primary != null)
        {
          MergePerson p1m = new MergePerson();
          _people.TryGetValue(mergeRel.Primary.ID, out p1m);
          p1 = p1m.FTMPerson;
        }
        if (mergeRel.Secondary != null)
        {
          MergePerson p2m = new MergePerson();
          _people.TryGetValue(mergeRel.Secondary.ID, out p2m);
          p2 = p2m.FTMPerson;
        }
        foreach (IRelationship ftmRel in _people[MergePersonID].FTMPerson.GetRelationships(false))
        {
          if (object.Equals(p1, ftmRel.Primary) && object.Equals(p2, ftmRel.Secondary))
          {
            MergeRelationship mr = new MergeRelationship();
            mr.MergeRelationshipID = mergeRel.ID;
            mr.FTMRelationshipID = ftmRel.ID;
            mr.facts = InitRelationshipMergeFacts(mergeRel, ftmRel);
            // An existing entry that already points at the same host relationship is kept with its
            // fact flags; it is replaced only when the host ID differs.
            if (_relationships.ContainsKey(mergeRel.ID))
            {
              if (_relationships[mergeRel.ID].FTMRelationshipID != ftmRel.ID)
                _relationships[mergeRel.ID] = mr;
            }
            else
              _relationships.Add(mergeRel.ID, mr);
          }
        }
      }
    }

    /// <summary>
    /// Builds default flags for the merge relationship's preferred facts against the first host
    /// fact of the same type ID. Host text containing the merge text (lower-cased, trimmed) gives
    /// DiscardButKeepAll; other host text gives Alternate, and no host fact of that type gives
    /// Preferred, both keeping sources, media and notes.
    /// </summary>
    private static List<MergeFact> InitRelationshipMergeFacts(IRelationship mergeRel, IRelationship ftmRel)
    {
      List<MergeFact> mFacts = new List<MergeFact>();
      foreach (IFact mergeRelFact in mergeRel.Facts.GetPreferred())
      {
        MergeFact mf = new MergeFact();
        mf.fact = mergeRelFact;
        IFact matchingFact = ftmRel.Facts.Find(fact => { return fact.Type.ID == mergeRelFact.Type.ID; });
        if (matchingFact != null)
        {
          // Example: host text "12 may 1890 springfield" contains merge text "12 May 1890 " once
          // both are lowered and trimmed, giving DiscardButKeepAll; merge text "1891" would give
          // Alternate.
          if (matchingFact.ToString().ToLower().Trim().Contains(mergeRelFact.ToString().ToLower().Trim()))
            mf.flag = MergeFlag.DiscardButKeepAll;
          else
            mf.flag = MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
        }
        else
          mf.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
        mFacts.Add(mf);
      }
      return mFacts;
    }

    /// <summary>
    /// Reads from _dbOutput, so the ID must belong to the output database.
    /// </summary>
    private FTM.Data.DB.IDbPerson ReadDbPerson(int id)
    {
      return _dbOutput.DbPersonManager.Get(id);
    }

    private FTM.Data.DB.IDbRelationship ReadDbRelationship(int id)
    {
      return _dbOutput.DbRelationshipManager.Get(id);
    }

    private FTM.Data.DB.IDbMediaFile ReadDbMediaFile(int id)
    {
      return _dbOutput.DbMediaFileManager.Get(id);
    }

    private IList<FTM.Data.DB.IDbNote> ReadDbNotes(FTM.Data.DB.IDbDataObject dbObject)
    {
      return _dbOutput.DbNoteManager.GetNotes(dbObject);
    }

    private IList<FTM.Data.DB.IDbTask> ReadDbTasks(FTM.Data.DB.IDbDataObject dbObject)
    {
      return _dbOutput.DbTaskManager.GetTasks(dbObject);
    }

    /// <summary>
    /// For built-in fact types whose class differs between the merge and host databases, ORs masks
    /// 4 and 1 into the host type's class and saves it through _dbRead; custom types are handled
    /// later, as facts are copied.
    /// </summary>
    private void MergeDbFactTypes()
    {
      foreach (FTM.Data.DB.IDbFactType ft in _dbMerge.DbFactTypeManager.GetAll())
      {
        if (ft.ID < 1000)
        {
          FTM.Data.DB.IDbFactType hostFT = _dbRead.DbFactTypeManager.Get(ft.ID);
          if (hostFT != null && hostFT.FactClass != ft.FactClass)
          {
            // Example: host class 2 and merge class 8 give 2 | 4 | 1 = 7; the merge class value
            // itself is not copied.
            int factClass = hostFT.FactClass;
            factClass |= FactClassBit2;
            factClass |= FactClassBit0;
            hostFT.FactClass = factClass;
            hostFT.Save();
          }
        }
      }
    }

    /// <summary>
    /// Applies the note plan to a host person. A merge note whose plan entry holds both notes
    /// follows its flag: Preferred calls RtfAppend with the import text first, Alternate with the
    /// host text first, Replace overwrites the host text and Discard leaves it. Notes without such
    /// an entry go to the fallback below.
    /// </summary>
    private void MergePersonNotes(MergePerson mPerson)
    {
      INoteContainer noteContainer = mPerson.FTMPerson as INoteContainer;
      foreach (INote mPersonNote in (mPerson.MrgPerson as INoteContainer).Notes.GetAll())
      {
        MergeNote mNote = mPerson.notes.Find((n) => { return n.ImportNote.Type == mPersonNote.Type; });
        if (mNote.HostNote != null && mNote.ImportNote != null)
        {
          MergeFlag mFlag = MergeFact.GetMergeAction(mNote.Flag);
          switch (mFlag)
          {
            case MergeFlag.Discard:
              break;
            case MergeFlag.Preferred:
              if (noteContainer != null)
              {
                INote hostNote = noteContainer.Notes.Find((n) => { return n.Type == mNote.ImportNote.Type; });
                if (hostNote != null)
                  hostNote.Text = FTM.Shared.Utils.RtfAppend(mNote.ImportNote.Text, hostNote.Text, true);
                else
                  noteContainer.Notes.Create(new NoteData(mNote.ImportNote.Type, mNote.ImportNote.Text, false));
              }
              break;
            case MergeFlag.Alternate:
              if (noteContainer != null)
              {
                INote hostNote = noteContainer.Notes.Find((n) => { return n.Type == mNote.ImportNote.Type; });
                if (hostNote != null)
                  hostNote.Text = FTM.Shared.Utils.RtfAppend(hostNote.Text, mNote.ImportNote.Text, true);
                else
                  noteContainer.Notes.Create(new NoteData(mNote.ImportNote.Type, mNote.ImportNote.Text, false));
              }
              break;
            case MergeFlag.Replace:
              if (noteContainer != null)
              {
                INote hostNote = noteContainer.Notes.Find((n) => { return n.Type == mNote.ImportNote.Type; });
                if (hostNote != null)
                  hostNote.Text = mNote.ImportNote.Text;
                else
                  noteContainer.Notes.Create(new NoteData(mNote.ImportNote.Type, mNote.ImportNote.Text, false));
              }
              break;
          }
          continue;
        }
        // Fallback: appends to the host note of the same type, host text first, or creates a new
        // note of that type.
        INote existingNote = noteContainer.Notes.Find(mPersonNote.Type);
        if (existingNote != null)
          existingNote.Text = FTM.Shared.Utils.RtfAppend(existingNote.Text, mPersonNote.Text, true);
        else
          noteContainer.Notes.Create(new NoteData(mPersonNote.Type, mPersonNote.Text, false));
      }
    }

    /// <summary>
    /// Copies each queued person into dbOutput in a fixed order. Fact type classes are reconciled
    /// first, then people are processed and their merge-to-output IDs collected. Relationships are
    /// built only once that map is complete, since each needs both partners and children, and
    /// relationship facts need those relationships. Leftover whole-file records come last, so the
    /// processed maps let them skip records already copied through people.
    /// </summary>
    public void PerformMerge(IDataService MergeDataService, FTM.Data.NextDB.IFtmDatabaseNext dbOutput)
    {
      _mergeDataService = MergeDataService;
      _dbMerge = ((FTM.Data.DataManager)_mergeDataService).NextDB;
      _dbOutput = dbOutput;
      _dbHelper = new FTM.Import.ImportDbWrapper(_dbOutput);
      // Merge person ID to output person ID; a person whose processing throws before being added
      // is missing, so relationships and parent links to it are not created.
      Dictionary<int, int> dictMergeIDtoHostID = new Dictionary<int, int>();

      MergeDbFactTypes();      

      foreach (MergePerson mPerson in _people.Values)
      {
        try
        {
          bool newPerson = false;
          IPerson ftmPerson = mPerson.FTMPerson;
          IPerson mergePerson = mPerson.MrgPerson;
          FTM.Data.DB.IDbPerson dbFPerson = null;
          FTM.Data.DB.IDbPerson dbMPerson = _dbMerge.DbPersonManager.Get((int)mergePerson.ID);

          // New person: creates an output record with preferred name and sex facts, copies those
          // facts' citations, notes and media, and copies the person's notes and web links;
          // MergePersonFacts later skips these two facts for new people.
          if (ftmPerson == null)
          {
            newPerson = true;
            dbFPerson = _dbOutput.DbPersonManager.CreatePerson(0, Guid.Empty);
            FTM.Data.DB.IDbFact fName = _dbHelper.CreatePreferredFact(dbFPerson, FactTypeID.Name, mergePerson.Name.Text);
            // Sex is written as its "D" format text, the decimal number of the value.
            FTM.Data.DB.IDbFact fSex = _dbHelper.CreatePreferredFact(dbFPerson, FactTypeID.Sex, mergePerson.Sex.ToString("D"));
            dbFPerson.SetFactPreferred(fName);
            dbFPerson.SetFactPreferred(fSex);
            FTM.Data.DB.IDbFact fMergeName = _dbMerge.DbFactManager.Get(dbMPerson.NameFactId);
            FTM.Data.DB.IDbFact fMergeSex = _dbMerge.DbFactManager.Get(dbMPerson.SexFactId);
            AttachCitations(fMergeName, fName, _dbMerge);
            AttachNotes(fMergeName, fName);
            AttachMedia(fMergeName, fName);
            AttachCitations(fMergeSex, fSex, _dbMerge);
            AttachNotes(fMergeSex, fSex);
            AttachMedia(fMergeSex, fSex);
            AttachNotes(dbMPerson, dbFPerson);
            AttachWebLinks(dbMPerson, dbFPerson);
          }
          else
          {
            // Existing person: web links are merged by URL through the object-level API, and notes
            // follow the note plan when one was given.
            MergeWeblinks(mergePerson as IWebLinkContainer, ftmPerson as IWebLinkContainer);
            dbFPerson = _dbOutput.DbPersonManager.Get((int)ftmPerson.ID);

            if (mPerson.notes != null)
              MergePersonNotes(mPerson);
          }
          // Media and tasks are copied for new and existing people alike.
          AttachMedia(dbMPerson, dbFPerson);
          AttachTasks(dbMPerson, dbFPerson);
          dictMergeIDtoHostID.Add((int)mergePerson.ID, dbFPerson.ID);
          // The database-level MergePersonFacts overload is chosen because dbFPerson is an
          // IDbPerson.
          MergePersonFacts(mPerson, newPerson, dbFPerson);
          recordProcessed();
        }
        catch (Exception ex)
        {
          _exceptions.Add(ex.ToString());
        }
      }
      // Runs after the loop so that the ID map holds every person processed without an exception.
      CreateNewRelationships(dictMergeIDtoHostID);
      MergeRelationshipDbFacts();
      MergeOtherDbObjects();
      if (_exceptions.Count > 0)
        _mergeResult = false;
      else
        _mergeResult = true;
    }

    /// <summary>
    /// Copies every web link without a duplicate check; it is called here for newly created people.
    /// </summary>
    private void AttachWebLinks(FTM.Data.DB.IDbPerson sourcePerson, FTM.Data.DB.IDbPerson hostPerson)
    {
      foreach (FTM.Data.DB.IDbWebLink sourceWebLink in sourcePerson.WebLinks)
      {
        FTM.Data.DB.IDbWebLink hostWebLink = hostPerson.CreateWebLink();
        hostWebLink.Title = sourceWebLink.Title;
        hostWebLink.Url = sourceWebLink.Url;
        hostWebLink.Save();
      }
    }

    /// <summary>
    /// Adds the links whose URL, compared exactly, is not already present in the target.
    /// </summary>
    private void MergeWeblinks(IWebLinkContainer fromContainer, IWebLinkContainer toContainer)
    {
      if (fromContainer.WebLinks.GetAll().Count > 0)
      {
        foreach (IWebLink wl in fromContainer.WebLinks.GetAll())
        {
          string linkUrl = wl.URL;
          if (toContainer.WebLinks.Find(l => { return l.URL == linkUrl; }) == null)
            toContainer.WebLinks.Create(new WebLinkData(wl));
        }
      }
    }

    /// <summary>
    /// Copies records no merged person reached, for whole-file merges only. Tasks match host
    /// unlinked tasks by text and creation date, while media, repositories, master sources and
    /// citations are skipped when already in their processed map. Repositories run before master
    /// sources and master sources before citations, so links to records copied earlier in this
    /// method resolve through the maps.
    /// </summary>
    private void MergeOtherDbObjects()
    {
      if (!_mergingEntireFile)
        return;
      // tasks:
      IList<FTM.Data.DB.IDbTask> unlinkedMergeTasks = _dbMerge.DbTaskManager.GetUnlinkedTasks();
      IList<FTM.Data.DB.IDbTask> unlinkedHostTasks = _dbRead.DbTaskManager.GetUnlinkedTasks();
      foreach (FTM.Data.DB.IDbTask mTask in unlinkedMergeTasks)
      {
        bool found = false;
        // Walks backwards so RemoveAt does not shift entries not yet visited.
        for (int i = unlinkedHostTasks.Count - 1; i >= 0; i--)
        {
          if (string.Compare(unlinkedHostTasks[i].Text, mTask.Text) == 0)
          {
            if (unlinkedHostTasks[i].CreateDate.Equals(mTask.CreateDate))
            {
              // Removing the matched host task pairs it with one merge task: two identical merge
              // tasks and one host task yield one match and one new task.
              unlinkedHostTasks.RemoveAt(i);
              found = true;
              break;
            }
          }
        }
        if (!found)
          CreateNewDbTask(mTask, null);
      }
      // media:
      IList<FTM.Data.DB.IDbMediaFile> mergeMediaFiles = _dbMerge.DbMediaFileManager.GetAll();
      // When the processed map already holds as many entries as the merge database has media
      // files, the loop is skipped; for example 12 files with 12 processed.
      if (mergeMediaFiles != null && mergeMediaFiles.Count > mergeMediaFilesProcessed.Count)
      {
        if (!string.IsNullOrEmpty(_dbRead.MediaDirectory) && !Directory.Exists(_dbRead.MediaDirectory))
          Directory.CreateDirectory(_dbRead.MediaDirectory);
        foreach (FTM.Data.DB.IDbMediaFile mf in mergeMediaFiles)
        {
          // Files that have media links were copied through their owners, so unlinked files are
          // the ones created here.
          if (!mergeMediaFilesProcessed.ContainsKey(mf.ID) && mf.MediaLinks.Count == 0)
            CreateNewDbMediaFile(mf, null);
        }
      }
      // repositories:
      IList<FTM.Data.DB.IDbRepository> mergeRepositories = _dbMerge.DbRepositoryManager.GetAll();
      if (mergeRepositories != null && mergeRepositories.Count > mergeReposProcessed.Count)
      {
        foreach (FTM.Data.DB.IDbRepository rm in mergeRepositories)
        {
          if (!mergeReposProcessed.ContainsKey(rm.ID))
            CreateNewDbRepository(rm);
        }
      }
      // master sources:
      IList<FTM.Data.DB.IDbMasterSource> mergeMSources = _dbMerge.DbMasterSourceManager.GetAll();
      if (mergeMSources != null && mergeMSources.Count > mergeMasterSourcesProcessed.Count)
      {
        int newRepoID = 0;
        foreach (FTM.Data.DB.IDbMasterSource ms in mergeMSources)
        {
          if (!mergeMasterSourcesProcessed.ContainsKey(ms.ID))
          {
            // newRepoID comes from the repository block above; a master source whose repository
            // was not processed is created without one.
            if (ms.RepositoryID > 0 && mergeReposProcessed.TryGetValue(ms.RepositoryID, out newRepoID))
              CreateNewDbMasterSource(ms, _dbOutput.DbRepositoryManager.Get(newRepoID));
            else
              CreateNewDbMasterSource(ms, null);
          }
        }
      }
      // sources:
      IList<FTM.Data.DB.IDbSource> mergeSources = _dbMerge.DbCitationManager.GetAll();
      if (mergeSources != null && mergeSources.Count > mergeCitationsProcessed.Count)
      {
        int newMastersourceID = 0;
        foreach (FTM.Data.DB.IDbSource cmat in mergeSources)
        {
          if (!mergeCitationsProcessed.ContainsKey(cmat.ID))
          {
            // Same rule for citations and their master sources.
            if (cmat.MasterSourceID > 0 && mergeMasterSourcesProcessed.TryGetValue(cmat.MasterSourceID, out newMastersourceID))
              CreateNewDbSource(cmat, _dbOutput.DbMasterSourceManager.Get(newMastersourceID), null);
            else
              CreateNewDbSource(cmat, null, null);
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds relationships for merged people in the output, handling parent links first through
    /// AttachParents. A merge couple relationship not yet created gets both partners mapped through
    /// the ID map (0 when unmapped) and is compared with the host person's relationships. Matching
    /// partners reuse the host relationship, and a host relationship missing one partner is
    /// completed when the two share a child. Unmatched relationships with at least one mapped
    /// partner or child are created.
    /// </summary>
    private void CreateNewRelationships(Dictionary<int, int> dictMergeIDtoNewID)
    {
      FTM.Data.DB.IDbPerson mergePerson;
      FTM.Data.DB.IDbPerson hostPerson;

      foreach (int mergeID in dictMergeIDtoNewID.Keys)
      {
        mergePerson = _dbMerge.DbPersonManager.Get(mergeID);
        hostPerson = ReadDbPerson(dictMergeIDtoNewID[mergeID]);
        AttachParents(hostPerson, mergePerson, dictMergeIDtoNewID);
        foreach (FTM.Data.DB.IDbRelationship dbMergeRel in mergePerson.Relationships)
        {
          // relationshipLookup holds merge relationships already created, for example when the
          // other partner was processed first.
          if (!relationshipLookup.ContainsKey(dbMergeRel.ID))
          {
            try
            {
              int mergePrimaryId = 0;
              int mergeSecondaryId = 0;
              if (dbMergeRel.Person1ID > 0)
                dictMergeIDtoNewID.TryGetValue(dbMergeRel.Person1ID, out mergePrimaryId);
              if (dbMergeRel.Person2ID > 0)
                dictMergeIDtoNewID.TryGetValue(dbMergeRel.Person2ID, out mergeSecondaryId);

              FTM.Data.DB.IDbPerson primary = mergePrimaryId > 0 ? ReadDbPerson(mergePrimaryId) : null;
              FTM.Data.DB.IDbPerson secondary = mergeSecondaryId > 0 ? ReadDbPerson(mergeSecondaryId) : null;
              FTM.Data.DB.IDbRelationship dbHostRel = null;

              bool foundRelationship = false;
              foreach (FTM.Data.DB.IDbRelationship dbHostRelationship in hostPerson.Relationships)
              {
                // Negative partner IDs count as no partner.
                int hostPrimaryId = dbHostRelationship.Person1ID <= 0 ? 0 : dbHostRelationship.Person1ID;
                int hostSecondaryId = dbHostRelationship.Person2ID <= 0 ? 0 : dbHostRelationship.Person2ID;
                // Both partners match: merge children that are mapped and not yet children of the
                // host relationship are added to it.
                if (hostPrimaryId > 0 && hostPrimaryId == mergePrimaryId)
                {
                  if (hostSecondaryId > 0 && hostSecondaryId == mergeSecondaryId)
                  {
                    foundRelationship = true;
                    dbHostRel = dbHostRelationship;
                    foreach (FTM.Data.DB.IDbChildRelationship mergeChildRel in dbMergeRel.ChildRelationships)
                    {
                      int mergeChildId = 0;
                      dictMergeIDtoNewID.TryGetValue(mergeChildRel.PersonId, out mergeChildId);
                      FTM.Data.DB.IDbPerson mergeChild = mergeChildId > 0 ? ReadDbPerson(mergeChildId) : null;
                      bool foundChildRel = false;
                      if (mergeChild != null)
                      {
                        foreach (FTM.Data.DB.IDbChildRelationship hostChildRel in dbHostRelationship.ChildRelationships)
                        {
                          if (hostChildRel.PersonId == mergeChild.ID)
                          {
                            foundChildRel = true;
                            break;
                          }
                        }
                      }
                      if (!foundChildRel && mergeChild != null)
                        CreateDbChildRelationship(mergeChildRel, dbHostRelationship, mergeChild);
                    }
                  }
                  else if (hostSecondaryId == 0)
                  {
                    if (mergeSecondaryId == 0)
                    {
                      foundRelationship = true;
                      dbHostRel = dbHostRelationship;
                    }
                    else
                    {
                      foreach (FTM.Data.DB.IDbChildRelationship mergeChildRel in dbMergeRel.ChildRelationships)
                      {
                        foreach (FTM.Data.DB.IDbChildRelationship hostChildRel in dbHostRelationship.ChildRelationships)
                        {
                          int mergeChildId = 0;
                          dictMergeIDtoNewID.TryGetValue(mergeChildRel.PersonId, out mergeChildId);
                          FTM.Data.DB.IDbPerson mergeChild = mergeChildId > 0 ? ReadDbPerson(mergeChildId) : null;
                          if (mergeChild != null && mergeChild.ID == hostChildRel.PersonId)
                          {
                            foundRelationship = true;
                            dbHostRelationship.Person2ID = secondary.ID;
                            dbHostRelationship.Save();
                            dbHostRel = dbHostRelationship;
                            break;
                          }
                        }
                      }
                    }
                  }
                }
                else if (hostSecondaryId > 0 && hostSecondaryId == mergeSecondaryId)
                {
                  if (dbHostRelationship.Person1ID == 0)
                  {
                    if (mergePrimaryId == 0)
                    {
                      foundRelationship = true;
                      dbHostRel = dbHostRelationship;
                    }
                    else
                    {
                      foreach (FTM.Data.DB.IDbChildRelationship mergeChildRel in dbMergeRel.ChildRelationships)
                      {
                        foreach (FTM.Data.DB.IDbChildRelationship hostChildRel in dbHostRelationship.ChildRelationships)
                        {
                          int mergeChildId = 0;
                          dictMergeIDtoNewID.TryGetValue(mergeChildRel.PersonId, out mergeChildId);
                          FTM.Data.DB.IDbPerson mergeChild = mergeChildId > 0 ? ReadDbPerson(mergeChildId) : null;
                          if (mergeChild != null && mergeChild.ID == hostChildRel.PersonId)
                          {
                            foundRelationship = true;
                            dbHostRelationship.Person1ID = primary.ID;
                            dbHostRelationship.Save();
                            dbHostRel = dbHostRelationship;
                            break;
                          }
                        }
                      }
                    }
                  }
                }
              }
              // shouldCreateFacts stays false for a newly created relationship because
              // CreateDbRelationship copies its facts itself.
              bool shouldCreateFacts = false;
              if (!foundRelationship)
              {
                Dictionary<FTM.Data.DB.IDbPerson, FTM.Data.DB.IDbChildRelationship> mChildRels = new Dictionary<FTM.Data.DB.IDbPerson, FTM.Data.DB.IDbChildRelationship>();
                foreach (FTM.Data.DB.IDbChildRelationship mcr in dbMergeRel.ChildRelationships)
                {
                  int mergeChildId = 0;
                  dictMergeIDtoNewID.TryGetValue(mcr.PersonId, out mergeChildId);
                  FTM.Data.DB.IDbPerson child = mergeChildId > 0 ? ReadDbPerson(mergeChildId) : null;
                  if (child != null)
                    mChildRels.Add(child, mcr);
                }
                // A relationship whose partners and children are all unmapped is not created.
                if (mChildRels.Count > 0 || primary != null || secondary != null)
                {
                  shouldCreateFacts = false;
                  dbHostRel = CreateDbRelationship(dbMergeRel, primary, secondary, true, true);
                  foreach (FTM.Data.DB.IDbPerson child in mChildRels.Keys)
                  {
                    CreateDbChildRelationship(mChildRels[child], dbHostRel, child);
                  }
                }
              }
              else if (dbHostRel != null)
              {
                if (dbHostRel.Facts == null || dbHostRel.Facts.Count == 0)
                  shouldCreateFacts = true;
              }
              if (dbHostRel != null)
              {
                AttachNotes(dbMergeRel, dbHostRel);
                AttachMedia(dbMergeRel, dbHostRel);
              }
              if (shouldCreateFacts)
              {
                foreach (FTM.Data.DB.IDbFact mergeFact in dbMergeRel.Facts)
                {
                  // Custom fact types are mapped by name, or created, before the fact is copied.
                  FactTypeID factTypeId = (FactTypeID)mergeFact.FactTypeId;
                  if ((int)factTypeId >= CustomFactTypeIdStart)
                  {
                    FTM.Data.DB.IDbFactType mergeDbFactType = _dbMerge.DbFactTypeManager.Get((int)factTypeId);
                    FTM.Data.DB.IDbFactType dbFactType = mergeFactTypeToFtmFactType(_dbRead, mergeDbFactType, ref dbFactTypes) as FTM.Data.DB.IDbFactType;
                    if (dbFactType == null)
                      dbFactType = CreateNewDbFactType(mergeDbFactType);
                    factTypeId = (FactTypeID)dbFactType.ID;
                  }
                  CreateNewDbFact(dbHostRel, mergeFact, factTypeId, mergeFact.IsPreferred);
                }
              }
              // A host person without a preferred relationship gets the one just matched or
              // created.
              if (hostPerson.PreferredRelationshipId == 0 && dbHostRel != null)
              {
                hostPerson.PreferredRelationshipId = dbHostRel.ID;
                hostPerson.Save();
              }
            }
            catch (Exception ex)
            {
              this._exceptions.Add(ex.ToString());
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the output relationship for a merge relationship, creating it once:
    /// relationshipLookup is checked first and filled right after creation, so the second partner
    /// reuses the first one's record. New relationships copy nature, status, privacy and order,
    /// plus, when createFacts is set, facts with their citations, notes and media. Preferred
    /// markers are carried over onto partners whose own are unset.
    /// </summary>
    private FTM.Data.DB.IDbRelationship CreateDbRelationship(FTM.Data.DB.IDbRelationship mergeRel, FTM.Data.DB.IDbPerson primary, FTM.Data.DB.IDbPerson secondary, bool checkPreferred, bool createFacts)
    {
      FTM.Data.DB.IDbRelationship newRel = null;
      int relID = 0;
      FTM.Data.DB.IDbPerson mPrimary = mergeRel.Person1ID > 0 ? _dbMerge.DbPersonManager.Get(mergeRel.Person1ID) : null;
      FTM.Data.DB.IDbPerson mSecondary = mergeRel.Person2ID > 0 ? _dbMerge.DbPersonManager.Get(mergeRel.Person2ID) : null;
      if (relationshipLookup.TryGetValue(mergeRel.ID, out relID))
      {
        newRel = ReadDbRelationship(relID);
      }
      else
      {
        // childrels need to be dealt with outside of this function call
        newRel = _dbOutput.DbRelationshipManager.CreateRelationship(primary, secondary);
        newRel.Nature = mergeRel.Nature;
        newRel.Status = mergeRel.Status;
        newRel.Private = mergeRel.Private;
        newRel.Order1 = mergeRel.Order1;
        newRel.Order2 = mergeRel.Order2;
        newRel.Save();
        relationshipLookup.Add(mergeRel.ID, newRel.ID);
        if (createFacts)
        {
          // create new facts:
          foreach (FTM.Data.DB.IDbFact oldRelFact in mergeRel.Facts)
          {
            FactTypeID factTypeId = (FactTypeID)oldRelFact.FactTypeId;
            FTM.Data.DB.IDbFact newFact = null;
            if ((int)factTypeId >= CustomFactTypeIdStart)
            {
              FTM.Data.DB.IDbFactType mDbFactType = _dbMerge.DbFactTypeManager.Get((int)factTypeId);
              FTM.Data.DB.IDbFactType dbFactType = mergeFactTypeToFtmFactType(_dbRead, mDbFactType, ref dbFactTypes) as FTM.Data.DB.IDbFactType;
              if (dbFactType == null)
                dbFactType = CreateNewDbFactType(mDbFactType);
              factTypeId = (FactTypeID)dbFactType.ID;
            }
            newFact= CreateNewDbFact(newRel, oldRelFact, factTypeId, oldRelFact.IsPreferred);
            AttachCitations(oldRelFact, newFact, _dbMerge);
            AttachNotes(oldRelFact, newFact);
            AttachMedia(oldRelFact, newFact);
            // A copied marriage fact becomes a partner's preferred marriage when the partner has
            // none and the fact was that partner's preferred marriage on the merge side.
            if (oldRelFact.FactTypeId == (int)FactTypeID.Marriage)
            {
              if (primary != null && primary.MarriageFactId < 1 && mPrimary != null && mPrimary.MarriageFactId == oldRelFact.ID)
              {
                primary.SetFactPreferred(newFact);
                primary.Save();
              }
              if (secondary != null && secondary.MarriageFactId < 1 && mSecondary != null && mSecondary.MarriageFactId == oldRelFact.ID)
              {
                secondary.SetFactPreferred(newFact);
                secondary.Save();
              }
            }
          }
        }
      }
      // Same rule for the preferred relationship: unset on the output partner and preferred on the
      // merge side.
      if (checkPreferred && primary != null && primary.PreferredRelationshipId == 0 && mPrimary != null && mPrimary.PreferredRelationshipId == mergeRel.ID)
      {
        primary.PreferredRelationshipId = newRel.ID;
        primary.Save();
      }
      if (checkPreferred && secondary != null && secondary.PreferredRelationshipId == 0 && mSecondary != null && mSecondary.PreferredRelationshipId == mergeRel.ID)
      {
        secondary.PreferredRelationshipId = newRel.ID;
        secondary.Save();
      }
      return newRel;
    }

    /// <summary>
    /// Links ftmChild to ftmRel in the output, copying natures, order, preferred and private from
    /// the merge link when one is given. The child's preferred parents become this link when it was
    /// the merge child's preferred link or the child has none yet.
    /// </summary>
    private FTM.Data.DB.IDbChildRelationship CreateDbChildRelationship(FTM.Data.DB.IDbChildRelationship mergeChildRel, 
      FTM.Data.DB.IDbRelationship ftmRel, FTM.Data.DB.IDbPerson ftmChild)
    {
      FTM.Data.DB.IDbChildRelationship newChildRel = _dbOutput.DbChildRelationshipManager.CreateChildRelationship(ftmChild, ftmRel);
      FTM.Data.DB.IDbPerson mergeDbChild = null;
      bool mergeCR = false;
      if (mergeChildRel != null)
      {
        mergeDbChild = _dbMerge.DbPersonManager.Get(mergeChildRel.PersonId);
        if (mergeDbChild != null && mergeDbChild.PreferredChildRelationshipId == mergeChildRel.ID)
          mergeCR = true;
        newChildRel.Nature1 = mergeChildRel.Nature1;
        newChildRel.Nature2 = mergeChildRel.Nature2;
        newChildRel.Order = mergeChildRel.Order;
        newChildRel.Preferred = mergeChildRel.Preferred;
        newChildRel.Private = mergeChildRel.Private;
        newChildRel.Save();
      }
      if (mergeCR || ftmChild.PreferredChildRelationshipId <= 0)
      {
        ftmChild.PreferredChildRelationshipId = newChildRel.ID;
        ftmChild.Save();
      }
      return newChildRel;
    }

    /// <summary>
    /// Folds SourcePerson into HostPerson inside the host database within one transaction, and
    /// requires a queued entry for SourcePerson. Parents, relationship facts, couple relationships
    /// with their children, person facts, media, tasks, notes and web links move to HostPerson.
    /// Places used by the source's facts alone are deleted, then SourcePerson is deleted and the
    /// events raised.
    /// </summary>
    public void PerformMerge(IPerson SourcePerson, IPerson HostPerson)
    {
      // With all three databases the same, AttachMedia takes its attach-only branch and the
      // database helpers read and write the host file.
      this._dbOutput = _dbRead;
      _dbMerge = _dbRead;
      using (IDQTransaction transaction = _dbOutput.BeginTransaction())
      {
        MergePerson mPerson = new MergePerson();
        // The exception is thrown inside the using block, so Commit is not reached.
        if (!_people.TryGetValue(SourcePerson.ID, out mPerson))
          throw new InvalidOperationException("No merge record exists for the source person.");
        // GetParents is re-read on each pass because RemoveChild shrinks it, and the loop ends
        // when the source has no parents left; HostPerson is added as a child first unless it
        // already is one.
        while (SourcePerson.GetParents().Count > 0)
        {
          IRelationship hostRel = SourcePerson.GetParents()[0];
          List<IChild> hrChildren = new List<IChild>(hostRel.GetChildren(true));
          if (hrChildren.Find(tempChild => { return Equals(tempChild.Person, HostPerson); }) == null)
            hostRel.AddChild(HostPerson);
          IRelationship r = SourcePerson.GetParents()[0];
          r.RemoveChild(SourcePerson);
        }
        // Runs before relationships are moved or deleted, while the planned host relationships are
        // still in place.
        this.MergeRelationshipFacts();
        IRelationship prefRel = null;
        // A source relationship whose other partner equals a host relationship's other partner is
        // merged into it: children move across, nature and status are copied, partners are cleared
        // and the source relationship is deleted. The other partner's preferred relationship is
        // pointed at the host one when it had none or it was the relationship being deleted.
        foreach (IRelationship rel in SourcePerson.GetRelationships(false))
        {
          if (SourcePerson.GetPreferredRelationship() == rel)
            prefRel = rel;
          bool deleteRel = false;
          // Picks the partner that is not SourcePerson; null for a single-partner relationship.
          IPerson otherPerson = Equals(rel.Primary, SourcePerson) ? rel.Secondary : rel.Primary;
          foreach (IRelationship trgtRel in HostPerson.GetRelationships(false))
          {
            IPerson trgtOtherPerson = Equals(trgtRel.Primary, HostPerson) ? trgtRel.Secondary : trgtRel.Primary;
            if (Equals(otherPerson, trgtOtherPerson))
            {
              List<IChild> hrChildren = new List<IChild>(trgtRel.GetChildren(true));
              // Re-reads the children on each pass since RemoveChild shrinks the list; each
              // child's preferred parents are set to the host relationship.
              while (rel.GetChildren(true).Count > 0)
              {
                IChild child = rel.GetChildren(true)[0];
                if (hrChildren.Find(tempChild => { return Equals(tempChild.Person, child.Person); }) == null)
                  trgtRel.AddChild(child.Person);
                child.Person.SetPreferredParents(trgtRel);
                rel.RemoveChild(child.Person);
              }
              trgtRel.Nature = rel.Nature;
              trgtRel.Status = rel.Status;
              rel.Primary = null;
              rel.Secondary = null;
              deleteRel = true;
            }
            // Null other partners are skipped.
            IRelationship trgtOtherPref = (trgtOtherPerson == null) ? null : trgtOtherPerson.GetPreferredRelationship();
            if (trgtOtherPref == null || (trgtOtherPref == rel && deleteRel))
            {
              if (trgtOtherPerson != null)
                trgtOtherPerson.SetPreferredRelationship(trgtRel);
            }
          }
          // The deletion goes through the database manager using the relationship's numeric ID.
          if (deleteRel)
            _dbMerge.DbRelationshipManager.RemoveObject(_dbMerge.DbRelationshipManager.Get((int)rel.ID));
        }
        // Relationships still listed for SourcePerson are repointed at HostPerson in whichever
        // slot the source held, keeping its preferred relationship.
        foreach (IRelationship rel in SourcePerson.GetRelationships(false))
        {
          if (Equals(rel.Primary, SourcePerson))
            rel.Primary = HostPerson;
          else
            rel.Secondary = HostPerson;
          if (prefRel == rel)
            HostPerson.SetPreferredRelationship(rel);
        }
        // Person facts go through the object-level overload with newPerson false.
        MergePersonFacts(mPerson, false, HostPerson);

        // HostPhoto holds SourcePerson's photo; it becomes HostPerson's photo only if HostPerson
        // had none.
        bool addPhoto = (HostPerson.Photo != null);
        IMedia HostPhoto = SourcePerson.Photo;
        foreach (IMedia m in ((SourcePerson as IMediaContainer).Media.GetAll()))
        {
          ((HostPerson as IMediaContainer).Media.Attach(m));
          if (!addPhoto && m.Equals(HostPhoto))
          {
            HostPerson.Photo = m;
            addPhoto = true;
          }
        }
        AttachTasks(SourcePerson as ITaskContainer, HostPerson as ITaskContainer);
        // A note plan takes precedence; without one, notes are appended or created by type.
        if (mPerson.notes != null && mPerson.notes.Count > 0)
          MergePersonNotes(mPerson);
        else
          AttachNotes(SourcePerson as INoteContainer, HostPerson as INoteContainer);
        MergeWeblinks((SourcePerson as IWebLinkContainer), (HostPerson as IWebLinkContainer));
        // Deletes places used by no other fact; the facts themselves are not deleted here.
        DeletePersonFacts(SourcePerson);

        // The PersonData returned by Delete is passed to OnPersonDeleted.
        personDeleted(_dbManagerRead.People.Delete(SourcePerson));
        personAdded(HostPerson);
        transaction.Commit();
      }
    }

    /// <summary>
    /// Deletes places of the person's facts whose reference count is at most 1, meaning this fact
    /// alone uses them.
    /// </summary>
    private void DeletePersonFacts(IPerson SourcePerson)
    {
      foreach (IFact f in ((SourcePerson.Facts).GetAll()))
      {
        IPlace p = f.Place;
        if (p != null && _dbManagerRead.Places.GetReferenceCount(p) <= 1)
        {
          _dbManagerRead.Places.Delete(p);
        }
      }
    }

    /// <summary>
    /// Copies every task with its categories, with no duplicate check.
    /// </summary>
    private void AttachTasks(ITaskContainer fromTaskContainer, ITaskContainer toTaskContainer)
    {
      foreach (ITask t in fromTaskContainer.Tasks.GetAll())
      {
        ITask newT = toTaskContainer.Tasks.Create(new TaskData(t));
        foreach (string cat in t.Categories)
          newT.Categories.Add(cat);
      }
    }

    /// <summary>
    /// Object-level merge of planned relationship facts into their host relationships. Each fact is
    /// copied with ID 0 so Create assigns a new one, with custom types mapped or created and places
    /// resolved to host places by name. In the Alternate, Preferred and Discard cases ftmFact is
    /// the merge fact, whose attachments the Keep flags copy onto mergeFact.
    /// </summary>
    private void MergeRelationshipFacts()
    {
      foreach (MergeRelationship mRel in _relationships.Values)
      {
        RelationshipID ftmRelID = mRel.FTMRelationshipID;
        if (ftmRelID.IsValid)
        {
          IRelationship ftmRelationship = _dbManagerRead.Relationships.Get(mRel.FTMRelationshipID);
          IFact mergeFact = null;
          IFact ftmFact = null;
          foreach (MergeFact fact in mRel.facts)
          {
            try
            {
              FactData factData = new FactData(fact.fact);
              factData.ID = (FactID)0;
              if ((int)factData.Type.ID >= CustomFactTypeIdStart)
              {
                IFactType mfType = mergeFactTypeToFtmFactType(_dbManagerRead, fact.fact.Type, ref dbIFactTypes);
                if (mfType == null)
                {
                  mfType = _dbManagerRead.FactTypes.Create(factData.Type);
                  // dbIFactTypes was filled by the lookup call above, so Add has a list to append
                  // to.
                  dbIFactTypes.Add(mfType);
                }
                factData.Type.ID = mfType.ID;
              }
              MergeFlag mfAction = MergeFact.GetMergeAction(fact.flag);
              switch (mfAction)
              {
                case MergeFlag.Alternate:
                  if (factData.Place != null)
                    factData.Place = CreatePlace(factData.Place.Name);
                  mergeFact = ftmRelationship.Facts.Create(factData);
                  ftmFact = fact.fact;
                  break;
                case MergeFlag.Preferred:
                  if (factData.Place != null)
                    factData.Place = CreatePlace(factData.Place.Name);
                  mergeFact = ftmRelationship.Facts.Create(factData);
                  ftmRelationship.Facts.SetPreferred(mergeFact.Type.ID, mergeFact);
                  ftmFact = fact.fact;
                  break;
                // Replace: creates the new fact, makes it preferred, copies the merge fact's
                // citations, media and notes, detaches the old preferred fact and deletes its
                // place when the reference count is exactly 1.
                case MergeFlag.Replace:
                  if (factData.Place != null)
                    factData.Place = CreatePlace(factData.Place.Name);
                  ftmFact = ftmRelationship.Facts.GetPreferred(fact.fact.Type.ID);
                  mergeFact = ftmRelationship.Facts.Create(factData);
                  ftmRelationship.Facts.SetPreferred(mergeFact.Type.ID, mergeFact);
                  AttachCitations(fact.fact, mergeFact);
                  AttachMedia(fact.fact as IMediaContainer, mergeFact as IMediaContainer);
                  AttachNotes(fact.fact as INoteContainer, mergeFact as INoteContainer);
                  ftmRelationship.Facts.Detach(ftmFact);
                  IPlace oldPlace = null;
                  if (ftmFact.Place != null && _dbManagerRead.Places.GetReferenceCount(ftmFact.Place) == 1)
                    oldPlace = ftmFact.Place;
                  if (oldPlace != null)
                    _dbManagerRead.Places.Delete(oldPlace);
                  break;
                // Discard: the host's preferred fact becomes the target for the attachments the
                // Keep flags keep.
                case MergeFlag.Discard:
                  mergeFact = ftmRelationship.Facts.GetPreferred(factData.Type.ID);
                  ftmFact = fact.fact;
                  break;
              }
              // For Replace, ftmFact is the old host preferred fact, so the Keep flags pull its
              // attachments onto the replacement.
              if ((fact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
                AttachMedia(ftmFact as IMediaContainer, mergeFact as IMediaContainer);
              if ((fact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
                AttachNotes(ftmFact as INoteContainer, mergeFact as INoteContainer);
              if ((fact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
                AttachCitations(ftmFact, mergeFact);
            }
            catch (Exception ex)
            {
              this._exceptions.Add(ex.ToString());
            }
          }
        }
      }
    }

    /// <summary>
    /// Database-level merge of planned relationship facts. For a planned fact, merge facts of the
    /// same type are scanned; a host fact with the mapped type and the same date, text and place
    /// name is reused for the planned fact. Other same-type merge facts without such a host twin
    /// are copied as alternates unless the action is Discard. The switch then applies the action.
    /// </summary>
    private void MergeRelationshipDbFacts()
    {
      foreach (MergeRelationship mRel in _relationships.Values)
      {
        RelationshipID ftmRelID = mRel.FTMRelationshipID;
        if (ftmRelID.IsValid)
        {
          FTM.Data.DB.IDbRelationship mRelationship = _dbMerge.DbRelationshipManager.Get((int)(mRel.MergeRelationshipID));
          FTM.Data.DB.IDbRelationship ftmRelationship = ReadDbRelationship((int)(mRel.FTMRelationshipID));
          FTM.Data.DB.IDbFact mergeFact = null;
          FTM.Data.DB.IDbFact ftmFact = null;
          FTM.Data.DB.IDbFact oldFact = null;
          MergeFlag mfAction = MergeFlag.Discard;
          // Snapshots are taken once per relationship; facts created in the loop are not in
          // ftmFacts and are not matched by later planned facts.
          IList<FTM.Data.DB.IDbFact> facts = new List<FTM.Data.DB.IDbFact>(mRelationship.Facts);
          List<FTM.Data.DB.IDbFact> ftmFacts = new List<FTM.Data.DB.IDbFact>(ftmRelationship.Facts);
          foreach (MergeFact fact in mRel.facts)
          {
            mergeFact = null;
            ftmFact = null;
            oldFact = null;

            mfAction = MergeFact.GetMergeAction(fact.flag);
            try
            {
              int factTypeId = (int)fact.fact.Type.ID;
              FTM.Data.DB.IDbFact mergeDbFact = _dbMerge.DbFactManager.Get((int)(fact.fact.ID));
              if (factTypeId >= CustomFactTypeIdStart)
              {
                FTM.Data.DB.IDbFactType mfact = _dbMerge.DbFactTypeManager.Get(factTypeId);
                FTM.Data.DB.IDbFactType ftfact = mergeFactTypeToFtmFactType(_dbRead, mfact, ref dbFactTypes) as FTM.Data.DB.IDbFactType;
                if (ftfact == null)
                  ftfact = CreateNewDbFactType(mfact);
                factTypeId = ftfact.ID;
              }
              foreach (FTM.Data.DB.IDbFact hFact in facts)
              {
                if (hFact.FactTypeId == (int)fact.fact.Type.ID)
                {
                  FTM.Data.DB.IDbFact ftmF = ftmFacts.Find(tempFact =>
                    {
                      // Host preferred facts are eligible only when the action is Preferred.
                      if (tempFact.IsPreferred && mfAction != MergeFlag.Preferred)
                        return false;
                      bool returnVal = tempFact.FactTypeId == factTypeId;
                      if (returnVal)
                        returnVal = tempFact.Date == hFact.Date && tempFact.Text == hFact.Text && PlaceCompare(tempFact.Place, hFact.Place);
                      return returnVal;
                    });
                  if ((FactID)hFact.ID == fact.fact.ID && ftmF != null)
                    mergeFact = ftmF;
                  // Example: merge Marriage facts M1 (planned) and M2, with no host twin for M2,
                  // give one copied alternate for M2 with attachments per the flags.
                  if (ftmF == null && (FactID)hFact.ID != fact.fact.ID && mfAction != MergeFlag.Discard)
                  {
                    FTM.Data.DB.IDbFact newDbFact = CreateNewDbFact(ftmRelationship, hFact, (FactTypeID)factTypeId, false);
                    MergeDbAttachments(hFact, newDbFact, fact.flag);
                  }
                }
              }
              // Alternate reuses or creates a non-preferred fact, and Preferred reuses or creates
              // one and marks it preferred; attachments then flow from the merge fact through
              // MergeDbAttachments.
              switch (mfAction)
              {
                case MergeFlag.Alternate:
                  if (mergeFact != null)
                    oldFact = mergeFact;
                  else
                    oldFact = CreateNewDbFact(ftmRelationship, mergeDbFact, (FactTypeID)factTypeId, false);
                  ftmFact = mergeDbFact;
                  break;
                case MergeFlag.Preferred:
                  if (mergeFact != null)
                    oldFact = mergeFact;
                  else
                    oldFact = CreateNewDbFact(ftmRelationship, mergeDbFact, (FactTypeID)factTypeId, true);
                  ftmFact = mergeDbFact;
                  ftmRelationship.SetFactPreferred(oldFact);
                  break;
                // Replace: the reused or new fact becomes preferred and receives the merge fact's
                // citations, media and notes, while the old host preferred fact's are kept per
                // flags, read from _dbRead. Its place is removed when used once and the fact is
                // removed; oldFact is cleared so the final attachment step is skipped.
                case MergeFlag.Replace:
                  ftmFact = ftmRelationship.GetFactPreferred(factTypeId);
                  if (mergeFact != null)
                    oldFact = mergeFact;
                  else
                    oldFact = CreateNewDbFact(ftmRelationship, mergeDbFact, (FactTypeID)factTypeId, false);
                  ftmRelationship.SetFactPreferred(oldFact);
                  AttachCitations(mergeDbFact, oldFact, _dbMerge);
                  AttachMedia((FTM.Data.DB.IDbDataObject)mergeDbFact, (FTM.Data.DB.IDbDataObject)oldFact);
                  AttachNotes((FTM.Data.DB.IDbDataObject)mergeDbFact, (FTM.Data.DB.IDbDataObject)oldFact);
                  if ((fact.flag & MergeFlag.KeepSources) != 0)
                    AttachCitations(ftmFact, oldFact, _dbRead);
                  if ((fact.flag & MergeFlag.KeepMedia) != 0)
                    AttachMedia((FTM.Data.DB.IDbDataObject)ftmFact, (FTM.Data.DB.IDbDataObject)oldFact, _dbRead);
                  if ((fact.flag & MergeFlag.KeepNotes) != 0)
                    AttachNotes((FTM.Data.DB.IDbDataObject)ftmFact, (FTM.Data.DB.IDbDataObject)oldFact, _dbRead);
                  FTM.Data.DB.IDbPlace oldPlace = null;
                  if (ftmFact.Place != null && ftmFact.Place.ReferenceCount == 1)
                    oldPlace = ftmFact.Place;
                  if (oldPlace != null)
                    _dbOutput.DbPlaceManager.RemoveObject(oldPlace);
                  ftmRelationship.Remove(ftmFact);
                  oldFact = null;
                  break;
                // Discard: the merge fact's attachments go onto the current host preferred fact
                // per the flags.
                case MergeFlag.Discard:
                  oldFact = ftmRelationship.GetFactPreferred(factTypeId);
                  ftmFact = mergeDbFact;
                  break;
              }
              // Copies attachments from the merge-side fact, or from the old host fact for the
              // Replace case, onto the kept fact.
              if (oldFact != null)
                MergeDbAttachments(ftmFact, oldFact, fact.flag);
            }
            catch (Exception ex)
            {
              this._exceptions.Add(ex.ToString());
            }
          }
        }
      }
    }

    /// <summary>
    /// Two null places match; otherwise both must exist with equal Name, so "Paris" and "Paris"
    /// match while "Paris" and "paris" do not.
    /// </summary>
    private bool PlaceCompare(FTM.Data.DB.IDbPlace place1,FTM.Data.DB.IDbPlace place2)
    {
      if (place1 == null && place2 == null)
        return true;
      return place1 != null && place2 != null && place1.Name == place2.Name;
    }

    /// <summary>
    /// Copies media, notes and citations from one fact to an output fact according to the Keep
    /// flags; citations are always read from _dbMerge, and media and notes use overloads that
    /// default to it.
    /// </summary>
    private void MergeDbAttachments(FTM.Data.DB.IDbFact oldFact, FTM.Data.DB.IDbFact newFact, MergeFlag flag)
    {
      if ((flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
        AttachMedia((FTM.Data.DB.IDbDataObject)oldFact, (FTM.Data.DB.IDbDataObject)newFact);
      if ((flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
        AttachNotes((FTM.Data.DB.IDbDataObject)oldFact, (FTM.Data.DB.IDbDataObject)newFact);
      if ((flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
        AttachCitations(oldFact, newFact, _dbMerge);
    }

    /// <summary>
    /// Object-level fact merge used by the person-level PerformMerge. For a planned fact, the merge
    /// person's facts of the same type are scanned, and a non-preferred host fact with equal text
    /// (case-insensitive) is reused for the planned one. Other same-type merge facts are queued and
    /// copied afterwards unless the action is Discard. The switch applies the action, and the merge
    /// sex fact's attachments go to the host's preferred sex fact at the end.
    /// </summary>
    private MergePerson MergePersonFacts(MergePerson mPerson, bool newPerson, IPerson fTMPerson)
    {
      IList<IFact> mergeFacts = mPerson.MrgPerson.Facts.GetAll();
      List<IFact> hostFacts = new List<IFact>(fTMPerson.Facts.GetAll());
      List<IFact> allFtmPersonPrefFacts = new List<IFact>(fTMPerson.Facts.GetPreferred());
      IFact mergeSexFact = null;
      bool changedFact = false;
      foreach (MergeFact mFact in mPerson.facts)
      {
        changedFact = false;
        try
        {
          FactData factData = new FactData(mFact.fact);
          factData.ID = (FactID)0;
          if ((int)factData.Type.ID >= CustomFactTypeIdStart)
          {
            IFactType mfType = mergeFactTypeToFtmFactType(_dbManagerRead, mFact.fact.Type, ref dbIFactTypes);
            if (mfType == null)
            {
              mfType = _dbManagerRead.FactTypes.Create(factData.Type);
              dbIFactTypes.Add(mfType);
            }
            factData.Type.ID = mfType.ID;
          }
          IFact mergeF = null;
          Dictionary<FactData, IFact> hostMergedFacts = new Dictionary<FactData, IFact>();
          foreach (IFact sourceFact in mergeFacts)
          {
            // mergeSexFact is set during the scan, so it stays null when no facts are planned.
            if ((int)sourceFact.Type.ID == (int)FactTypeID.Sex)
              mergeSexFact = sourceFact;
            if ((int)sourceFact.Type.ID == (int)mFact.fact.Type.ID)
            {
              IFact hostMergeF = hostFacts.Find(tempFact =>
              {
                // Host preferred facts are excluded, so a planned fact never reuses the host's
                // current preferred fact.
                if (allFtmPersonPrefFacts.Contains(tempFact))
                  return false;
                bool returnVal = ((int)tempFact.Type.ID == (int)factData.Type.ID);
                if (returnVal)
                  returnVal = (string.Compare(tempFact.ToString(), sourceFact.ToString(), true) == 0);
                return returnVal;
              });
              if (sourceFact.ID == mFact.fact.ID && hostMergeF != null)
                mergeF = hostMergeF;
              FactData newFactData = new FactData(sourceFact);
              newFactData.ID = (FactID)0;
              newFactData.Type.ID = factData.Type.ID;
              // Example: merge Residence facts R1 (planned), R2 and R3 queue R2 and R3 as new host
              // facts.
              if (sourceFact.ID != mFact.fact.ID)
                hostMergedFacts.Add(newFactData, sourceFact);
            }
          }
          IFact mergeFact = null;
          IFact ftmFact = null;
          // With newPerson set, the name already exists, so the Name fact is skipped.
          if (!(((int)mFact.fact.Type.ID == (int)FactTypeID.Name) && newPerson))
          {
            // Relationship-class facts not flagged Discard only make sure the host person has a
            // preferred relationship, creating one with it as primary.
            if ((mFact.fact.Type.Info & FactTypeInfo.Relationship) != 0 && (mFact.flag & MergeFlag.Discard) != MergeFlag.Discard)
            {
              if (fTMPerson.GetPreferredRelationship() == null)
                _dbManagerRead.Relationships.Create(new RelationshipData() { Primary = fTMPerson });
            }
            else
            {
              switch (MergeFact.GetMergeAction(mFact.flag))
              {
                case MergeFlag.Alternate:
                  if (factData.Place != null)
                    factData.Place = CreatePlace(factData.Place.Name);
                  // Reuses the matched host fact or creates one from factData.
                  mergeFact = mergeF ?? fTMPerson.Facts.Create(factData);
                  ftmFact = mFact.fact;
                  mergeFact.IsPrivate = ftmFact.IsPrivate;
                  break;
                case MergeFlag.Preferred:
                  if (factData.Place != null)
                    factData.Place = CreatePlace(factData.Place.Name);
                  mergeFact = mergeF ?? fTMPerson.Facts.Create(factData);
                  fTMPerson.Facts.SetPreferred(mergeFact.Type.ID, mergeFact);
                  ftmFact = mFact.fact;
                  mergeFact.IsPrivate = ftmFact.IsPrivate;
                  break;
                case MergeFlag.Replace:
                  // Replace: changedFact marks that a different fact took the old preferred fact's
                  // place, so the old fact is detached below and its place deleted when used once.
                  ftmFact = fTMPerson.Facts.GetPreferred(factData.Type.ID);
                  if (factData.Place != null)
                    factData.Place = CreatePlace(factData.Place.Name);
                  if (mergeF != null)
                  {
                    mergeFact = mergeF;
                    fTMPerson.Facts.Attach(mergeFact);
                  }
                  else
                    mergeFact = fTMPerson.Facts.Create(factData);
                  mergeFact.IsPrivate = mFact.fact.IsPrivate;
                  if (ftmFact != null)
                    if (ftmFact.ID != mergeFact.ID)
                      changedFact = true;
                  fTMPerson.Facts.SetPreferred(mergeFact.Type.ID, mergeFact);
                  AttachCitations(mFact.fact, mergeFact);
                  AttachMedia(mFact.fact as IMediaContainer, mergeFact as IMediaContainer);
                  AttachNotes(mFact.fact as INoteContainer, mergeFact as INoteContainer);
                  break;
                case MergeFlag.Discard:
                  mergeFact = fTMPerson.Facts.GetPreferred(factData.Type.ID);
                  ftmFact = mFact.fact;
                  break;
              }
              // Attachments flow only between different facts: from the merge fact for Alternate,
              // Preferred and Discard, from the old host preferred fact for Replace.
              if (mergeFact != null && ftmFact != null)
              {
                if (mergeFact.ID != ftmFact.ID)
                {
                  if ((mFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
                    AttachMedia(ftmFact as IMediaContainer, mergeFact as IMediaContainer);
                  if ((mFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
                    AttachNotes(ftmFact as INoteContainer, mergeFact as INoteContainer);
                  if ((mFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
                    AttachCitations(ftmFact, mergeFact);
                }
                // delete the place if necessary
                if (changedFact)
                {
                  IPlace oldPlace = null;
                  if (ftmFact.Place != null && _dbManagerRead.Places.GetReferenceCount(ftmFact.Place) == 1)
                    oldPlace = ftmFact.Place;
                  if (oldPlace != null)
                    _dbManagerRead.Places.Delete(oldPlace);
                  fTMPerson.Facts.Detach(ftmFact);
                }
              }
            }
          }
          // Queued same-type merge facts are created on the host with places mapped by name and
          // attachments per the Keep flags.
          if (MergeFact.GetMergeAction(mFact.flag) != MergeFlag.Discard)
          {
            foreach (FactData fd in hostMergedFacts.Keys)
            {
              if (fd.Place != null)
                fd.Place = CreatePlace(fd.Place.Name);
              IFact newFact = fTMPerson.Facts.Create(fd);
              if ((mFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
                AttachMedia(hostMergedFacts[fd] as IMediaContainer, newFact as IMediaContainer);
              if ((mFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
                AttachNotes(hostMergedFacts[fd] as INoteContainer, newFact as INoteContainer);
              if ((mFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
                AttachCitations(hostMergedFacts[fd], newFact);
            }
          }
        }
        catch (Exception ex)
        {
          this._exceptions.Add(ex.ToString());
        }
      }
      // The merge person's sex fact is not copied; its citations, media and notes are added to the
      // host's preferred sex fact.
      if (mergeSexFact != null)
      {
        IFact ftmSex = fTMPerson.Facts.GetPreferred(FactTypeID.Sex);
        AttachCitations(mergeSexFact as ICitationContainer, ftmSex as ICitationContainer);
        AttachMedia(mergeSexFact as IMediaContainer, ftmSex as IMediaContainer);
        AttachNotes(mergeSexFact as INoteContainer, ftmSex as INoteContainer);
      }
      
      return mPerson;
    }
    /// <summary>
    /// Database-level fact merge for one person. Outside append mode, same-type merge facts are
    /// scanned, and a host fact of the mapped type whose text equals the merge fact's
    /// (case-insensitive, compared through the object-level services) is reused for the planned
    /// fact. Other same-type merge facts are copied at once as non-preferred unless the action is
    /// Discard. The action switch follows.
    /// </summary>
    private MergePerson MergePersonFacts(MergePerson mPerson, bool newPerson, FTM.Data.DB.IDbPerson dbFPerson)
    {
      IList<FTM.Data.DB.IDbFact> mergeFacts = _dbMerge.DbPersonManager.Get((int)mPerson.MrgPerson.ID).Facts;
      List<FTM.Data.DB.IDbFact> hostFacts = new List<FTM.Data.DB.IDbFact>(dbFPerson.Facts);
      FTM.Data.DB.IDbFact mergeSexFact = null;
      foreach (MergeFact mFact in mPerson.facts)
      {
        MergeFlag mfAction = MergeFact.GetMergeAction(mFact.flag);
        try
        {
          int factTypeId = (int)mFact.fact.Type.ID;
          FTM.Data.DB.IDbFact mergeDbFact = _dbMerge.DbFactManager.Get((int)(mFact.fact.ID)); 
          if (factTypeId >= CustomFactTypeIdStart)
          {
            FTM.Data.DB.IDbFactType mfact = _dbMerge.DbFactTypeManager.Get(factTypeId);
            FTM.Data.DB.IDbFactType ftfact = mergeFactTypeToFtmFactType(_dbRead, mfact, ref dbFactTypes) as FTM.Data.DB.IDbFactType;
            if (ftfact == null)
              ftfact = CreateNewDbFactType(mfact);
            factTypeId = ftfact.ID;
          }
          FTM.Data.DB.IDbFact mergeF = null;

          // Append mode skips this scan, so mergeF stays null and the planned fact is created
          // anew.
          if (!_appendMode)
          {
            foreach (FTM.Data.DB.IDbFact sFact in mergeFacts)
            {
              if (sFact.FactTypeId == (int)FactTypeID.Sex)
                mergeSexFact = sFact;
              if (sFact.FactTypeId == (int)mFact.fact.Type.ID)
              {
                // The merge fact is loaded as IFact so its ToString text can be compared with the
                // host's.
                IFact sF = _mergeDataService.Facts.Get((FactID)sFact.ID);
                FTM.Data.DB.IDbFact hostMergeF = hostFacts.Find(tempFact =>
                {
                  // Host preferred facts are eligible only when the action is Preferred.
                  if (tempFact.IsPreferred && mfAction != MergeFlag.Preferred)
                    return false;
                  bool returnVal = tempFact.FactTypeId == factTypeId;
                  if (returnVal)
                  {
                    // A host fact the host service cannot load does not match.
                    IFact tf = _dbManagerRead.Facts.Get((FactID)tempFact.ID);
                    if (tf == null)
                      return false;
                    returnVal = string.Compare(tf.ToString(), sF.ToString(), true)==0;
                  }
                  return returnVal;
                });
                if ((FactID)sFact.ID == mFact.fact.ID && hostMergeF != null)
                  mergeF = hostMergeF;
                // Copied at once with attachments per flags, rather than queued as in the
                // object-level overload.
                if ((FactID)sFact.ID != mFact.fact.ID && mfAction != MergeFlag.Discard)
                {
                  FTM.Data.DB.IDbFact newDbFact = this.CreateNewDbFact(dbFPerson, sF.Place, sFact, (FactTypeID)factTypeId, false);
                  MergeDbAttachments(sFact, newDbFact, mFact.flag);
                }
              }
            }
          }
          FTM.Data.DB.IDbFact mergeFact = null;
          FTM.Data.DB.IDbFact ftmFact = null;
          // For a new person, the preferred Name fact and the Sex fact are skipped because
          // PerformMerge created them.
          if (!(newPerson && ((mFact.fact.Type.ID == FactTypeID.Name && mFact.fact.IsPreferred) || mFact.fact.Type.ID == FactTypeID.Sex)))
          {
            if ((mFact.fact.Type.Info & FactTypeInfo.Relationship) != 0 && (mFact.flag & MergeFlag.Discard) != MergeFlag.Discard)
            {
              // PreferredRelationshipId 0 means none; a relationship with no secondary is created
              // with this person as primary.
              if (dbFPerson.PreferredRelationshipId == 0)
                _dbOutput.DbRelationshipManager.CreateRelationship(dbFPerson, null);
            }
            else
            {
              switch (mfAction)
              {
                case MergeFlag.Alternate:
                  mergeFact = mergeF ?? CreateNewDbFact(dbFPerson, mFact.fact.Place, mergeDbFact, (FactTypeID)factTypeId, false);
                  ftmFact = mergeDbFact;
                  break;
                case MergeFlag.Preferred:
                  mergeFact = mergeF ?? CreateNewDbFact(dbFPerson, mFact.fact.Place, mergeDbFact, (FactTypeID)factTypeId, true);
                  dbFPerson.SetFactPreferred(mergeFact);
                  ftmFact = mergeDbFact;
                  break;
                case MergeFlag.Replace:
                  // Replace: currFact is the host preferred fact being replaced. The reused or new
                  // fact gets the merge fact's attachments unconditionally and currFact's per
                  // flags, with currFact's media files linked directly. currFact is removed and
                  // its place deleted if used once; mergeFact is cleared so the final attachment
                  // step is skipped.
                  FTM.Data.DB.IDbFact currFact = dbFPerson.GetFactPreferred(factTypeId);
                  if (mergeF != null)
                  {
                    mergeFact = mergeF;
                    dbFPerson.Facts.Add(mergeFact);
                  }
                  else
                  {
                    mergeFact = CreateNewDbFact(dbFPerson, mFact.fact.Place, mergeDbFact, (FactTypeID)factTypeId, false);
                  }
                  AttachCitations(mergeDbFact, mergeFact, _dbMerge);
                  AttachMedia(mergeDbFact, mergeFact);
                  AttachNotes(mergeDbFact, mergeFact);
                  if ((mFact.flag & MergeFlag.KeepSources) != 0)
                    AttachCitations(currFact, mergeFact, _dbRead);
                  if ((mFact.flag & MergeFlag.KeepNotes) != 0)
                    AttachNotes(currFact, mergeFact, _dbRead);
                  if ((mFact.flag & MergeFlag.KeepMedia) != 0 && currFact != null)
                    foreach (FTM.Data.DB.IDbMediaFile mf in currFact.MediaFiles)
                      mergeFact.AddMediaFile(mf);
                  if (currFact != null && currFact.ID != mergeFact.ID)
                  {
                    FTM.Data.DB.IDbPlace oldPlace = null;
                    if (currFact.Place != null && currFact.Place.ReferenceCount == 1)
                      oldPlace = currFact.Place;
                    if (oldPlace != null)
                      _dbOutput.DbPlaceManager.RemoveObject(oldPlace);
                    dbFPerson.Remove(currFact);
                  }
                  dbFPerson.SetFactPreferred(mergeFact);
                  mergeFact = null;
                  break;
                // Discard: attachments go from the merge fact onto the current host preferred fact
                // per the flags.
                case MergeFlag.Discard:
                  mergeFact = dbFPerson.GetFactPreferred(factTypeId);
                  ftmFact = mergeDbFact;
                  break;
              }
              if (mergeFact != null)
                MergeDbAttachments(ftmFact, mergeFact, mFact.flag);
            }
          }
        }
        catch (Exception ex)
        {
          this._exceptions.Add(ex.ToString());
        }
      }
      // The sex fact's attachments go onto the output person's preferred sex fact, found through
      // SexFactId.
      if (mergeSexFact != null)
      {
        FTM.Data.DB.IDbFact prefSex = _dbOutput.DbFactManager.Get(dbFPerson.SexFactId);
        AttachCitations(mergeSexFact, prefSex, _dbMerge);
        AttachMedia(mergeSexFact, prefSex);
        AttachNotes(mergeSexFact, prefSex);
      }
      return mPerson;
    }

    /// <summary>
    /// Copies the merge type's fields into a new output type and appends it to dbFactTypes, so
    /// later lookups by name return it instead of creating another.
    /// </summary>
    private FTM.Data.DB.IDbFactType CreateNewDbFactType(FTM.Data.DB.IDbFactType mFactType)
    {
      FTM.Data.DB.IDbFactType newFactType = _dbOutput.DbFactTypeManager.CreateFactType();
      newFactType.Abbreviation = mFactType.Abbreviation;
      newFactType.FactClass = mFactType.FactClass;
      newFactType.Name = mFactType.Name;
      newFactType.ShortName = mFactType.ShortName;
      newFactType.Tag = mFactType.Tag;
      newFactType.Save();
      dbFactTypes.Add(newFactType);
      return newFactType;
    }

    /// <summary>
    /// Creates a person fact with the merge fact's text and the given preferred flag; date, privacy
    /// and place are copied from mergeDbFact by SaveNewDbFactChanges.
    /// </summary>
    private FTM.Data.DB.IDbFact CreateNewDbFact(FTM.Data.DB.IDbPerson dbPerson, TaldaTor.Shared.Interfaces.IPlace mergePlace, FTM.Data.DB.IDbFact mergeDbFact, FactTypeID factTypeId, bool isPreferred)
    {
      FTM.Data.DB.IDbFact newFact = _dbHelper.CreateFact(dbPerson, factTypeId, mergeDbFact.Text, isPreferred);
      SaveNewDbFactChanges(mergeDbFact, newFact);
      return newFact;
    }

    /// <summary>
    /// Relationship counterpart of the person overload above.
    /// </summary>
    private FTM.Data.DB.IDbFact CreateNewDbFact(FTM.Data.DB.IDbRelationship dbRel, FTM.Data.DB.IDbFact mergeDbFact, FactTypeID factTypeId, bool isPreferred)
    {
      FTM.Data.DB.IDbFact newFact = _dbHelper.CreateFact(dbRel, factTypeId, mergeDbFact.Text, isPreferred);
      SaveNewDbFactChanges(mergeDbFact, newFact);
      return newFact;
    }

    /// <summary>
    /// Copies date, privacy and place onto a new fact and saves only when one of them was copied;
    /// privacy is copied only when set. The place name is decoded from the merge place and an
    /// output place created or reused through CreateOrGetPlace, taking the merge display name when
    /// the output place lacks one.
    /// </summary>
    private void SaveNewDbFactChanges(FTM.Data.DB.IDbFact mergeDbFact, FTM.Data.DB.IDbFact newFact)
    {
      bool saveFact = false;
      if (mergeDbFact.Date != null)
      {
        newFact.Date = mergeDbFact.Date;
        saveFact = true;
      }
      if (mergeDbFact.Private)
      {
        newFact.Private = true;
        saveFact = true;
      }
      if (mergeDbFact.PlaceID > 0)
      {
        FTM.Data.DB.IDbPlace oldPlace = _dbMerge.DbPlaceManager.Get(mergeDbFact.PlaceID);
        IPlaceName oldPlaceName = oldPlace.Name.DecodePlaceName();
        FTM.Data.DB.IDbPlace newPlace = _dbHelper.CreateOrGetPlace(newFact, oldPlaceName.ToString(), oldPlaceName);
        if (newPlace != null && string.IsNullOrEmpty(newPlace.DisplayName) && !string.IsNullOrEmpty(oldPlace.DisplayName))
        {
          newPlace.DisplayName = oldPlace.DisplayName;
          newPlace.Save();
        }
        saveFact = true;
      }
      if (saveFact)
        newFact.Save();
    }
    
    /// <summary>
    /// Returns the output repository for a merge repository: the memo first, then a host repository
    /// equal in name, phone, address, contact and email, else a new copy. The result is recorded in
    /// mergeReposProcessed.
    /// </summary>
    private FTM.Data.DB.IDbRepository CreateNewDbRepository(FTM.Data.DB.IDbRepository mergeDbRepository)
    {
      if (mergeDbRepository == null)
        return null;
      int newID = 0;
      if (mergeReposProcessed.TryGetValue(mergeDbRepository.ID, out newID))
        return _dbOutput.DbRepositoryManager.Get(newID);
      if (dbRepositories == null)
        dbRepositories = new List<FTM.Data.DB.IDbRepository>(_dbRead.DbRepositoryManager.GetAll());
      FTM.Data.DB.IDbRepository dbRepository = dbRepositories.Find(r =>
        {
          return mergeDbRepository.Name == r.Name && mergeDbRepository.Phone == r.Phone && mergeDbRepository.Address == r.Address && mergeDbRepository.Contact == r.Contact && mergeDbRepository.Email == r.Email;
        });
      if (dbRepository == null)
      {
        dbRepository = _dbOutput.DbRepositoryManager.CreateRepository();
        dbRepository.Address = mergeDbRepository.Address;
        dbRepository.Contact = mergeDbRepository.Contact;
        dbRepository.Email = mergeDbRepository.Email;
        dbRepository.Name = mergeDbRepository.Name;
        dbRepository.Phone = mergeDbRepository.Phone;
        dbRepository.Save();
      }
      if (dbRepository != null)
        mergeReposProcessed.Add(mergeDbRepository.ID, dbRepository.ID);
      return dbRepository;
    }

    /// <summary>
    /// Returns the output master source: the memo first, then a host match by PID when the merge
    /// one has a PID, else by title, author, publisher, date, call number, comments, source data
    /// and type. Otherwise a new copy is linked to newRepository, recorded in _addedMasterSources
    /// and given its media.
    /// </summary>
    private FTM.Data.DB.IDbMasterSource CreateNewDbMasterSource(FTM.Data.DB.IDbMasterSource mergeDbMasterSource, FTM.Data.DB.IDbRepository newRepository)
    {
      if (mergeDbMasterSource == null)
        return null;
      int newID = 0;
      if (mergeMasterSourcesProcessed.TryGetValue(mergeDbMasterSource.ID, out newID))
        return _dbOutput.DbMasterSourceManager.Get(newID);
      if (dbMasterSources == null)
        dbMasterSources = new List<FTM.Data.DB.IDbMasterSource>(_dbRead.DbMasterSourceManager.GetAll());
      FTM.Data.DB.IDbMasterSource dbMasterSource = dbMasterSources.Find(ms =>
        {
          return string.IsNullOrEmpty(mergeDbMasterSource.PID) 
            ? ms.Title == mergeDbMasterSource.Title && ms.Author == mergeDbMasterSource.Author && ms.PublisherName ==  mergeDbMasterSource.PublisherName
              && ms.PublisherLocation == mergeDbMasterSource.PublisherLocation && ms.PublishDate == mergeDbMasterSource.PublishDate
              && ms.CallNumber == mergeDbMasterSource.CallNumber 
              && ms.Comments == mergeDbMasterSource.Comments && ms.SourceData == mergeDbMasterSource.SourceData
              && ms.SourceType == mergeDbMasterSource.SourceType
            : ms.PID == mergeDbMasterSource.PID;
        });
      if (dbMasterSource == null)
      {
        dbMasterSource = _dbOutput.DbMasterSourceManager.CreateMasterSource();
        dbMasterSource.PID = mergeDbMasterSource.PID;
        dbMasterSource.Author = mergeDbMasterSource.Author;
        dbMasterSource.CallNumber = mergeDbMasterSource.CallNumber;
        dbMasterSource.Comments = mergeDbMasterSource.Comments;
        dbMasterSource.PublishDate = mergeDbMasterSource.PublishDate;
        dbMasterSource.PublisherLocation = mergeDbMasterSource.PublisherLocation;
        dbMasterSource.PublisherName = mergeDbMasterSource.PublisherName;
        dbMasterSource.Title = mergeDbMasterSource.Title;
        dbMasterSource.SourceType = mergeDbMasterSource.SourceType;
        dbMasterSource.TemplateData = mergeDbMasterSource.TemplateData;
        if (newRepository != null)
          dbMasterSource.RepositoryID = newRepository.ID;
        dbMasterSource.Save();
        _addedMasterSources.Add((FTM.Import.MasterSourceID)dbMasterSource.ID);
        AttachMedia(mergeDbMasterSource, dbMasterSource);
      }
      if (dbMasterSource != null)
        mergeMasterSourcesProcessed.Add(mergeDbMasterSource.ID, dbMasterSource.ID);
      return dbMasterSource;
    }

    /// <summary>
    /// Returns the output citation, linking it to toFact when given. A processed citation is
    /// reused, and one whose master source is new to this merge, or could not be mapped, is created
    /// directly. Others are searched among host citations: by PID if set; with no page and no
    /// comment, by master source title; else by page and comment, plus title when both have
    /// masters. A miss creates a new citation.
    /// </summary>
    private FTM.Data.DB.IDbSource CreateNewDbSource(FTM.Data.DB.IDbSource mergeDbSource, FTM.Data.DB.IDbMasterSource newMastersource, FTM.Data.DB.IDbFact toFact)
    {
      if (mergeDbSource == null)
        return null;
      int newID = 0;
      if (mergeCitationsProcessed.TryGetValue(mergeDbSource.ID, out newID))
      {
        FTM.Data.DB.IDbSource processedSource = _dbOutput.DbCitationManager.Get(newID);
        if (toFact != null)
          toFact.AddSource(processedSource);
        return processedSource;
      }
      FTM.Data.DB.IDbSource newSource = null;
      if (mergeDbSource.MasterSourceID > 0)
      {
        if (newMastersource == null || _addedMasterSources.Contains((FTM.Import.MasterSourceID)newMastersource.ID))
        {
          newSource = toFact != null ? _dbOutput.DbCitationManager.CreateSource(toFact) : _dbOutput.DbCitationManager.CreateSource();
          newSource.PageNumber = mergeDbSource.PageNumber;
          newSource.PID = mergeDbSource.PID;
          newSource.IncludeComment = mergeDbSource.IncludeComment;
          newSource.IncludeWebLink = mergeDbSource.IncludeWebLink;
          newSource.Footnote = mergeDbSource.Footnote;
          newSource.Comment = mergeDbSource.Comment;
          newSource.Abbreviated = mergeDbSource.Abbreviated;
          if (newMastersource != null)
            newSource.MasterSourceID = newMastersource.ID;
          MergeWeblinks(mergeDbSource, newSource);
          newSource.Save();
          AttachMedia(mergeDbSource, newSource);
          AttachNotes(mergeDbSource, newSource);
          mergeCitationsProcessed.Add(mergeDbSource.ID, newSource.ID);
          return newSource;
        }
      }
      if (dbSources == null)
        dbSources = new List<FTM.Data.DB.IDbSource>(_dbRead.DbCitationManager.GetAll());
      FTM.Data.DB.IDbSource dbSource = dbSources.Find(s =>
        {
          if (!string.IsNullOrEmpty(mergeDbSource.PID))
            return mergeDbSource.PID == s.PID;
          // Example: a merge citation with empty page and comment under master "1900 Census"
          // matches a host citation whose master has the same title.
          if (string.IsNullOrEmpty(mergeDbSource.PageNumber) && string.IsNullOrEmpty(mergeDbSource.Comment))
            return s.MasterSourceID > 0 && mergeDbSource.MasterSourceID > 0 && s.MasterSource.Title == mergeDbSource.MasterSource.Title;
          bool found = true;
          found &= mergeDbSource.PageNumber == s.PageNumber;
          found &= mergeDbSource.Comment == s.Comment;
          if (mergeDbSource.MasterSourceID > 0 && s.MasterSourceID > 0)
            found &= mergeDbSource.MasterSource.Title == s.MasterSource.Title;
          return found;
        });
      if (dbSource != null)
      {
        if (toFact != null)
          toFact.AddSource(dbSource);
      }
      else
      {
        dbSource = toFact != null ? _dbOutput.DbCitationManager.CreateSource(toFact) : _dbOutput.DbCitationManager.CreateSource();
        dbSource.PageNumber = mergeDbSource.PageNumber;
        dbSource.PID = mergeDbSource.PID;
        dbSource.IncludeComment = mergeDbSource.IncludeComment;
        dbSource.IncludeWebLink = mergeDbSource.IncludeWebLink;
        dbSource.Footnote = mergeDbSource.Footnote;
        dbSource.Comment = mergeDbSource.Comment;
        dbSource.Abbreviated = mergeDbSource.Abbreviated;
        MergeWeblinks(mergeDbSource, dbSource);
        if (mergeDbSource.MasterSourceID > 0 && newMastersource != null)
          dbSource.MasterSourceID = newMastersource.ID;
        dbSource.Save();
        AttachMedia(mergeDbSource, dbSource);
        AttachNotes(mergeDbSource, dbSource);
      }
      if (dbSource != null)
        mergeCitationsProcessed.Add(mergeDbSource.ID, dbSource.ID);
      return dbSource;
    }

    /// <summary>
    /// Writes each source link into the target's first existing link, creating one when the target
    /// has none.
    /// </summary>
    private void MergeWeblinks(FTM.Data.DB.IDbSource from, FTM.Data.DB.IDbSource to)
    {
      foreach (FTM.Data.DB.IDbWebLink wl in from.WebLinks)
      {
        FTM.Data.DB.IDbWebLink existingLink = to.WebLinks.FirstOrDefault();
        if (existingLink == null)
          existingLink = to.CreateWebLink();
        existingLink.Title = wl.Title;
        existingLink.Url = wl.Url;
        existingLink.Save();
      }
    }

    /// <summary>
    /// Creates an output task copying priority, flags, dates and text, linked to toObject or
    /// unlinked. On the first call, merge task tags are mapped to host tags by name, creating
    /// missing ones; merge tags outside that map are not attached.
    /// </summary>
    private FTM.Data.DB.IDbTask CreateNewDbTask(FTM.Data.DB.IDbTask mergeDbTask, FTM.Data.DB.IDbDataObject toObject)
    {
      if (mergeDbTask == null)
        return null;
      if (!_mergedDbTaskTags)
      {
        List<FTM.Data.DB.IDbTag> mergeTaskTags = new List<FTM.Data.DB.IDbTag>(_dbMerge.DbTagManager.GetAllTags(FTM.Data.NextDB.Objects.NextDbTaskMetaData.Table.LinkTableID));
        List<FTM.Data.DB.IDbTag> hostTaskTags = new List<FTM.Data.DB.IDbTag>(_dbRead.DbTagManager.GetAllTags(FTM.Data.NextDB.Objects.NextDbTaskMetaData.Table.LinkTableID));
        FTM.Data.DB.IDbTag dbTag = null;
        foreach (FTM.Data.DB.IDbTag mergeTag in mergeTaskTags)
        {
          dbTag = hostTaskTags.Find(ht =>
            {
              return mergeTag.Name == ht.Name;
            });
          if (dbTag == null)
            dbTag = _dbOutput.DbTagManager.CreateTag(0, mergeTag.Name, false, null, false, FTM.Data.NextDB.Objects.NextDbTaskMetaData.Table.LinkTableID);
          dbTaskTags.Add(mergeTag.ID, dbTag);
        }
        _mergedDbTaskTags = true;
      }
      FTM.Data.DB.IDbTask dbTask = toObject != null ? _dbOutput.DbTaskManager.CreateTask(toObject) : _dbOutput.DbTaskManager.CreateTask();
      dbTask.Priority = mergeDbTask.Priority;
      dbTask.SystemTask = mergeDbTask.SystemTask;
      dbTask.Complete = mergeDbTask.Complete;
      dbTask.CreateDate = mergeDbTask.CreateDate;
      dbTask.DueDate = mergeDbTask.DueDate;
      dbTask.Text = mergeDbTask.Text;
      IList<FTM.Data.DB.IDbTag> tags = _dbMerge.DbTagManager.GetTags(mergeDbTask);
      if (tags != null && tags.Count > 0)
      {
        foreach (FTM.Data.DB.IDbTag tag in tags)
        {
          if (dbTaskTags.ContainsKey(tag.ID))
            _dbOutput.DbTagLinkManager.AttachTag(dbTask, dbTaskTags[tag.ID]);
        }
      }
      dbTask.Save();
      return dbTask;
    }

    /// <summary>
    /// Returns the output media file for a merge file, linking it to toObject when given; a merge
    /// ID is processed once. Files in the merge media directory, or any named file when
    /// _dbMergeIsInTemp is set, are matched to host files by content, else copied into the host
    /// media directory under a free name; other files keep their path. A record is then reused by
    /// PID or by name and thumbnail, or created, and tags and notes are copied.
    /// </summary>
    private FTM.Data.DB.IDbMediaFile CreateNewDbMediaFile(FTM.Data.DB.IDbMediaFile mergeDbMediaFile, FTM.Data.DB.IDbDataObject toObject)
    {
      if (mergeDbMediaFile == null)
        return null;
      int newID = 0;
      FTM.Data.DB.IDbMediaFile dbMediaFile = null;
      if (!mergeMediaFilesProcessed.TryGetValue(mergeDbMediaFile.ID, out newID))
      {
        // A merge file with an empty name is neither copied nor recorded, and null is returned for
        // it.
        if (!string.IsNullOrEmpty(mergeDbMediaFile.FileName))
        {
          string dbFileName = null;
          bool found = false;
          // The directory test is a substring check on the file name.
          if (mergeDbMediaFile.IsInMediaDirectory || mergeDbMediaFile.FileName.Contains(_dbMerge.MediaDirectory) || _dbMergeIsInTemp)
          {
            dbFileName = System.IO.Path.Combine(_dbRead.MediaDirectory, System.IO.Path.GetFileName(mergeDbMediaFile.FileName));
            int counter = 0;
            bool doCopy = true;
            // Host media records are compared by file content, so an identical file under another
            // name is reused.
            foreach (FTM.Data.DB.IDbMediaFile dbm in _dbRead.DbMediaFileManager.GetAll())
            {
              if (FTM.Shared.FileUtils.FileCompare(dbm.FileName, mergeDbMediaFile.FileName))
              {
                dbMediaFile = dbm;
                found = true;
                break;
              }
            }
            if (!found)
            {
              // Example: with "photo.jpg" taken by different content, "photo(1).jpg" and then
              // "photo(2).jpg" are tried, the suffix being built from the merge file name each
              // time; an existing file with equal content is used without copying.
              while (System.IO.File.Exists(dbFileName))
              {
                if (FTM.Shared.FileUtils.FileCompare(dbFileName, mergeDbMediaFile.FileName))
                {
                  doCopy = false;
                  break;
                }
                counter++;
                dbFileName = System.IO.Path.Combine(_dbRead.MediaDirectory, System.IO.Path.GetFileNameWithoutExtension(mergeDbMediaFile.FileName) + "(" + counter.ToString() + ")" + System.IO.Path.GetExtension(mergeDbMediaFile.FileName));
              }
              if (doCopy)
              {
                try
                {
                  // The copy's creation, write and access times are set from the merge file.
                  System.IO.File.Copy(mergeDbMediaFile.FileName, dbFileName);
                  System.IO.FileInfo hostFile = new System.IO.FileInfo(mergeDbMediaFile.FileName);
                  System.IO.FileInfo newFile = new System.IO.FileInfo(dbFileName);
                  newFile.CreationTime = hostFile.CreationTime;
                  newFile.LastWriteTime = hostFile.LastWriteTime;
                  newFile.LastAccessTime = hostFile.LastAccessTime;
                }
                catch (Exception ex)
                {
                  this._exceptions.Add(ex.ToString());
                }
              }
            }
          }
          else
          {
            dbFileName = mergeDbMediaFile.FileName;
          }
          if (!_mergedDbMediaTags)
          {
            List<FTM.Data.DB.IDbTag> mergeMediaTags = new List<FTM.Data.DB.IDbTag>(_dbMerge.DbTagManager.GetAllTags(FTM.Data.NextDB.Objects.NextDbMediaFileMetaData.Table.LinkTableID));
            List<FTM.Data.DB.IDbTag> hostMediaTags = new List<FTM.Data.DB.IDbTag>(_dbRead.DbTagManager.GetAllTags(FTM.Data.NextDB.Objects.NextDbMediaFileMetaData.Table.LinkTableID));
            FTM.Data.DB.IDbTag dbTag = null;
            foreach (FTM.Data.DB.IDbTag mergeTag in mergeMediaTags)
            {
              dbTag = hostMediaTags.Find(ht =>
                {
                  return mergeTag.Name == ht.Name;
                });
              if (dbTag == null)
                dbTag = _dbOutput.DbTagManager.CreateTag(0, mergeTag.Name, false, null, false, FTM.Data.NextDB.Objects.NextDbMediaFileMetaData.Table.LinkTableID);
              dbTags.Add(mergeTag.ID, dbTag);
            }
            _mergedDbMediaTags = true;
          }
          if (dbMediaFile == null)
          {
            // With a PID, the PID decides; without one, both files must lie in a media directory
            // (or the merge file be in temp) with thumbnails present, and match by file name and
            // thumbnail.
            dbMediaFile = dbMediaFiles.Find(tempMedia =>
              {
                if (!string.IsNullOrEmpty(mergeDbMediaFile.PID))
                  return tempMedia.PID == mergeDbMediaFile.PID;
                if (tempMedia.IsInMediaDirectory)
                {
                  if (mergeDbMediaFile.IsInMediaDirectory || _dbMergeIsInTemp)
                  {
                    if (tempMedia.Thumbnail != null && mergeDbMediaFile.Thumbnail != null)
                      return System.IO.Path.GetFileName(tempMedia.FileName) == System.IO.Path.GetFileName(mergeDbMediaFile.FileName) &&
                        tempMedia.Thumbnail.Equals(mergeDbMediaFile.Thumbnail);
                  }
                }
                return false;
              });
          }
          if (dbMediaFile == null)
          {
            dbMediaFile = toObject != null ? _dbOutput.DbMediaFileManager.CreateMediaFile(toObject, -1) : _dbOutput.DbMediaFileManager.CreateMediaFile();
            dbMediaFile.PID = mergeDbMediaFile.PID;
            dbMediaFile.Caption = mergeDbMediaFile.Caption;
            dbMediaFile.Description = mergeDbMediaFile.Description;
            dbMediaFile.FileDate = mergeDbMediaFile.FileDate;
            dbMediaFile.FileModifiedTime = mergeDbMediaFile.FileModifiedTime;
            dbMediaFile.FileName = dbFileName;
            dbMediaFile.Thumbnail = mergeDbMediaFile.Thumbnail;
            dbMediaFile.IsPrivate = mergeDbMediaFile.IsPrivate;
            dbMediaFile.Save();
          }
          IList<FTM.Data.DB.IDbTag> tags = _dbMerge.DbTagManager.GetTags(mergeDbMediaFile);
          if (tags != null && tags.Count > 0)
          {
            foreach (FTM.Data.DB.IDbTag tag in tags)
            {
              if (dbTags.ContainsKey(tag.ID))
              {
                try
                {
                  // Tag attach failures are ignored.
                  _dbOutput.DbTagLinkManager.AttachTag(dbMediaFile, dbTags[tag.ID]);
                }
                catch (Exception)
                {
                }
              }
            }
            dbMediaFile.Save();
          }
          // Merge notes on the media file are copied as new notes linked to the output record.
          foreach (FTM.Data.DB.IDbNote mergeDbMediaFileNote in mergeDbMediaFile.Notes)
          {
            FTM.Data.DB.IDbNote toNote = _dbOutput.DbNoteManager.CreateNote(mergeDbMediaFileNote);
            toNote.Text = mergeDbMediaFileNote.Text;
            toNote.LinkedDataObject = dbMediaFile;
            toNote.Save();
          }
          newID = dbMediaFile.ID;
          mergeMediaFilesProcessed.Add(mergeDbMediaFile.ID, newID);
        }
      }
      else
      {
        // Already processed: the output record is reloaded by its recorded ID.
        dbMediaFile = ReadDbMediaFile(newID);
      }
      // The link is added whether the record was found, created or reloaded.
      if (dbMediaFile != null && toObject != null)
      {
        _dbOutput.DbMediaLinkManager.AddMediaFile(toObject, dbMediaFile, -1);
      }
      return dbMediaFile;
    }

    /// <summary>
    /// Bridges object facts to the database citation copy: the merge fact is read from _dbMerge and
    /// the host fact from _dbRead by the same numeric IDs.
    /// </summary>
    private void AttachCitations(IFact fromFact, IFact toFact)
    {
      if (fromFact == null)
        return;
      FTM.Data.DB.IDbFact mergeDbFact = _dbMerge.DbFactManager.Get((int)(fromFact.ID));
      FTM.Data.DB.IDbFact hostDbFact = _dbRead.DbFactManager.Get((int)(toFact.ID));
      AttachCitations(mergeDbFact, hostDbFact, _dbMerge);
    }
    /// <summary>
    /// For a citation of dbFromFact in fromDB, its repository and master source are copied or
    /// reused, then the citation itself, linked to dbToFact. The link attributes for this fact
    /// (evidence, clarity, stars and others) are copied onto the new link for dbToFact. A failure
    /// affects that citation alone.
    /// </summary>
    private void AttachCitations(FTM.Data.DB.IDbFact dbFromFact, FTM.Data.DB.IDbFact dbToFact, FTM.Data.NextDB.IFtmDatabaseNext fromDB)
    {
      if (dbFromFact == null)
        return;
      IList<FTM.Data.DB.IDbSource> sources = fromDB.DbCitationLinkManager.GetSources(dbFromFact);
      if (sources != null && sources.Count > 0)
      {
        foreach (FTM.Data.DB.IDbSource s in sources)
        {
          try
          {
            FTM.Data.DB.IDbMasterSource newMasterSource = null;
            FTM.Data.DB.IDbRepository newRepostory = null;
            // The repository is resolved before the master source so the master can point at it.
            if (s.MasterSourceID > 0)
            {
              if (s.MasterSource.RepositoryID > 0)
                newRepostory = CreateNewDbRepository(s.MasterSource.Repository);
              newMasterSource = CreateNewDbMasterSource(s.MasterSource, newRepostory);
            }
            FTM.Data.DB.IDbSource toSource = CreateNewDbSource(s, newMasterSource, dbToFact); 
            foreach (FTM.Data.DB.IDbSourceLink citMat in s.SourceLinks)
            {
              if (citMat.AssociatedFactID == dbFromFact.ID)
              {
                foreach (FTM.Data.DB.IDbSourceLink newCMat in toSource.SourceLinks)
                {
                  if (newCMat.AssociatedFactID == dbToFact.ID)
                  {
                    newCMat.Calculated = citMat.Calculated;
                    newCMat.Clarity = citMat.Clarity;
                    newCMat.Evidence = citMat.Evidence;
                    newCMat.Information = citMat.Information;
                    newCMat.IsSource = citMat.IsSource;
                    newCMat.Justification = citMat.Justification;
                    newCMat.Stars = citMat.Stars;
                    newCMat.Save();
                    break;
                  }
                }
                break;
              }
            }
          }
          catch (Exception ex)
          {
            this._exceptions.Add(ex.ToString());
          }
        }
      }
    }

    /// <summary>
    /// Object-level citation copy. Host repositories, master sources and citations are cached once
    /// and extended with created records. Repositories match by name, master sources by PID when
    /// valid or else by title, and citations by PID or else by location and text plus master title
    /// when both have masters. Matched citations are attached; others are created with their media.
    /// </summary>
    private void AttachCitations(ICitationContainer fromContainer, ICitationContainer toContainer)
    {
      if (repositories == null)
        repositories = new List<IRepository>(_dbManagerRead.Repositories.GetAll());
      if (masterSources == null)
        masterSources = new List<IMasterSource>(_dbManagerRead.MasterSources.GetAll());
      if (dbCitations == null)
        dbCitations = new List<ICitation>(_dbManagerRead.Citations.GetAll());
      if (fromContainer != null && fromContainer.Citations.Count > 0)
      {
        foreach (ICitation c in fromContainer.Citations.GetAll())
        {
          try
          {
            IMasterSource ftmMasterSource = null;
            if (c.Master != null)
            {
              IRepository ftmRepository = repositories.Find(r => { return c.Master.Repository != null ? r.Name == c.Master.Repository.Name : false; });
              if (ftmRepository == null && c.Master.Repository != null)
              {
                RepositoryData rd = new RepositoryData(c.Master.Repository);
                rd.ID = (RepositoryID)0;
                ftmRepository = _dbManagerRead.Repositories.Create(rd);
                repositories.Add(ftmRepository);
              }
              ftmMasterSource = masterSources.Find(m => 
                {
                  if (c.Master.PID.IsValid)
                    return m.PID == c.Master.PID;
                  return m.Title == c.Master.Title;
                });
              if (ftmMasterSource == null)
              {
                MasterSourceData msd = new MasterSourceData(c.Master);
                msd.ID = (SourceID)0;
                ftmMasterSource = _dbManagerRead.MasterSources.Create(msd);
                ftmMasterSource.Repository = ftmRepository;
                masterSources.Add(ftmMasterSource);
                AttachMedia(c.Master as IMediaContainer, ftmMasterSource as IMediaContainer);
              }
            }
            ICitation ftmCitation = dbCitations.Find(dbCitation =>
            {
              SourceID mID = c.PID;
              if (mID.IsValid)
                return c.PID == dbCitation.PID;
              // A citation with no valid PID, location or text matches nothing, so it is created.
              if (string.IsNullOrEmpty(c.Location) && string.IsNullOrEmpty(c.CitationText))
                return false;
              bool found = true;
              found &= c.Location == dbCitation.Location;
              found &= c.CitationText == dbCitation.CitationText;
              if (c.Master != null && dbCitation.Master != null)
                found &= c.Master.Title == dbCitation.Master.Title;
              return found;
            });
            if (ftmCitation != null)
              toContainer.Citations.Attach(ftmCitation);
            else
            {
              CitationData cit = new CitationData(c);
              cit.ID = (SourceID)0;
              cit.MasterSourceID = ftmMasterSource == null ? SourceID.None : ftmMasterSource.ID;
              ftmCitation = toContainer.Citations.Create(cit);
              AttachMedia(c as IMediaContainer, ftmCitation as IMediaContainer);
              dbCitations.Add(ftmCitation);
            }
          }
          catch (Exception ex)
          {
            this._exceptions.Add(ex.ToString());
          }
        }
      }
    }

    /// <summary>
    /// Copies media between containers. Within one database the items are attached. Across
    /// databases each file is copied into the host media directory with up to five attempts; a
    /// destination with equal content counts as done, otherwise the name gains a suffix. A host
    /// media item with the same valid PID is attached, else one is created with the notes, and the
    /// source person's photo becomes the target person's photo when it has none.
    /// </summary>
    private void AttachMedia(IMediaContainer fromContainer, IMediaContainer toContainer)
    {
      try
      {
        if (toContainer != null)
        {
          IPerson p = null;
          if (toContainer is IPerson)
            p = toContainer as IPerson;
          if (fromContainer != null)
          {
            MediaID hostMediaID = new MediaID();
            if (fromContainer is IPerson)
            {
              IPerson fPerson = fromContainer as IPerson;
              if (fPerson.Photo != null)
                hostMediaID = fPerson.Photo.ID;
            }
            if (_dbOutput == _dbMerge && _dbMerge == _dbRead)
            {
              foreach (IMedia md in fromContainer.Media.GetAll())
              {
                toContainer.Media.Attach(md);
              }
            }
            else
            {
              foreach (IMedia m in fromContainer.Media.GetAll())
              {
                if (!string.IsNullOrEmpty(m.Filename))
                {
                  if (!System.IO.Directory.Exists(_dbManagerRead.MediaDirectory))
                    System.IO.Directory.CreateDirectory(_dbManagerRead.MediaDirectory);
                  string hostFileName = System.IO.Path.Combine(_dbManagerRead.MediaDirectory, System.IO.Path.GetFileName(m.Filename));
                  bool done = false;
                  int i = 0;
                  int max = 5;
                  while (!done && i < max)
                  {
                    try
                    {
                      System.IO.File.Copy(m.Filename, hostFileName);
                      // Polls every 100 ms until the copied file is visible.
                      while (!System.IO.File.Exists(hostFileName))
                      {
                        System.Threading.Thread.Sleep(100);
                      }
                      done = true;
                    }
                    catch
                    {
                      // Example: "a.jpg" taken by different content gives "a(1).jpg"; if that is
                      // also taken, the next try is "a(1)(2).jpg", since the suffix is added to
                      // the current name.
                      i++;
                      if (System.IO.File.Exists(hostFileName))
                      {
                        if (FTM.Shared.FileUtils.FileCompare(hostFileName, m.Filename))
                        {
                          done = true;
                          continue;
                        }
                        else
                        {
                          hostFileName = System.IO.Path.Combine(_dbManagerRead.MediaDirectory, System.IO.Path.GetFileNameWithoutExtension(hostFileName) + "(" + i.ToString() + ")" + System.IO.Path.GetExtension(m.Filename));
                        }
                      }
                    }
                  }
                  // The item is skipped unless fewer than five attempts failed.
                  if (i < max)
                  {
                    IMedia existingMedia = null;
                    MediaData mData = new MediaData(m);
                    mData.ID = (MediaID)0;
                    mData.Filename = hostFileName;

                    if (m.PID.IsValid)
                    { 
                      existingMedia = _dbManagerRead.Media.Find(tempMedia => { return tempMedia.PID == m.PID; });
                    }
                    if (existingMedia != null)
                    {
                      toContainer.Media.Attach(existingMedia);
                    }
                    else
                    {
                      existingMedia = toContainer.Media.Create(mData);
                      foreach (INote n in (m as INoteContainer).Notes.GetAll())
                        (existingMedia as INoteContainer).Notes.Create(new NoteData(n) { ID = (NoteID)0 });
                    }
                    if (m.ID == hostMediaID)
                    {
                      if (p != null && p.Photo == null)
                      {
                        try
                        {
                          p.Photo = existingMedia;
                        }
                        catch
                        {}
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
        this._exceptions.Add(ex.ToString());
      }
    }

    private void AttachMedia(FTM.Data.DB.IDbDataObject fromObject, FTM.Data.DB.IDbDataObject toObject)
    {
      AttachMedia(fromObject, toObject, _dbMerge);
    }
    /// <summary>
    /// Copies media files linked to fromObject in dbFrom to toObject through CreateNewDbMediaFile,
    /// loading the host media list first for the search there. When fromObject is a person with a
    /// preferred media file, its copy becomes toObject's preferred file if toObject is a person
    /// without one.
    /// </summary>
    private void AttachMedia(FTM.Data.DB.IDbDataObject fromObject, FTM.Data.DB.IDbDataObject toObject, FTM.Data.NextDB.IFtmDatabaseNext dbFrom)
    {
      if (fromObject == null || toObject == null)
        return;
      // The cast requires GetAll to return a List.
      if (dbMediaFiles == null)
        dbMediaFiles = (List<FTM.Data.DB.IDbMediaFile>)_dbRead.DbMediaFileManager.GetAll();
      try
      {
        FTM.Data.DB.IDbPerson tempFromPerson = fromObject as FTM.Data.DB.IDbPerson;
        FTM.Data.DB.IDbPerson tempToPerson = null;
        int prefMediaID = 0;
        if (tempFromPerson != null && tempFromPerson.PreferredMediaFileId > 0)
        {
          tempToPerson = toObject as FTM.Data.DB.IDbPerson;
          prefMediaID = tempFromPerson.PreferredMediaFileId;
        }
        List<FTM.Data.DB.IDbMediaFile> mediaFiles = new List<FTM.Data.DB.IDbMediaFile>(dbFrom.DbMediaFileManager.GetMediaFiles(fromObject));
        if (mediaFiles != null && mediaFiles.Count > 0)
          if (!string.IsNullOrEmpty(_dbRead.MediaDirectory) && !System.IO.Directory.Exists(_dbRead.MediaDirectory))
            System.IO.Directory.CreateDirectory(_dbRead.MediaDirectory);
        foreach (FTM.Data.DB.IDbMediaFile dbMedFile in mediaFiles)
        {
          FTM.Data.DB.IDbMediaFile dbFile = CreateNewDbMediaFile(dbMedFile, toObject);
          if (dbFile != null && dbMedFile.ID == prefMediaID && tempToPerson != null && tempToPerson.PreferredMediaFileId == 0)
          {
            tempToPerson.PreferredMediaFileId = dbFile.ID;
            tempToPerson.Save();
          }
        }
      }
      catch (Exception ex)
      {
        this._exceptions.Add(ex.ToString());
      }
    }

    /// <summary>
    /// Copies merge tasks of fromObject to toObject, skipping those equal to a target task in
    /// table, text and creation date.
    /// </summary>
    private void AttachTasks(FTM.Data.DB.IDbDataObject fromObject, FTM.Data.DB.IDbDataObject toObject)
    {
      if (fromObject == null || toObject == null)
        return;
      IList<FTM.Data.DB.IDbTask> fromTasks = _dbMerge.DbTaskManager.GetTasks(fromObject);
      if (fromTasks == null || fromTasks.Count == 0)
        return;
      try 
      {
        IList<FTM.Data.DB.IDbTask> toTasks = ReadDbTasks(toObject);
        bool attach = true;
        foreach (FTM.Data.DB.IDbTask mTask in fromTasks)
        {
          attach = true;
          if (toTasks.Count > 0)
          {
            foreach (FTM.Data.DB.IDbTask hTask in toTasks)
            {
              if ((hTask as FTM.Data.DB.IDbLinkObject).TableId == (mTask as FTM.Data.DB.IDbLinkObject).TableId && string.Compare(hTask.Text, mTask.Text) == 0)
              {
                if (hTask.CreateDate.Equals(mTask.CreateDate))
                {
                  attach = false;
                }
              }
            }
          }
          if (attach)
            CreateNewDbTask(mTask, toObject);
        }
      }
      catch (Exception ex)
      {
        this._exceptions.Add(ex.ToString());
      }
    }

    /// <summary>
    /// Copies notes by type: a target note of the same type is appended to when its plain text
    /// differs and left when equal; otherwise a copy with ID 0 is created.
    /// </summary>
    private void AttachNotes(INoteContainer fromContainer, INoteContainer toContainer)
    {
      if(toContainer != null && fromContainer != null && fromContainer.Notes.Count > 0)
      {
        foreach (INote n in fromContainer.Notes.GetAll())
        {
          try
          {
            INote existingNote = toContainer.Notes.Find(n.Type);
            if (existingNote != null)
            {
              if (string.CompareOrdinal(FTM.Shared.Utils.FastRtfToText(existingNote.Text), FTM.Shared.Utils.FastRtfToText(n.Text)) != 0)
                toContainer.Notes.Get(existingNote.ID).Text = FTM.Shared.Utils.RtfAppend(existingNote.Text, n.Text, true);
            }
            else
              toContainer.Notes.Create(new NoteData(n) { ID = (NoteID)0 });
          }
          catch (Exception ex)
          {
            this._exceptions.Add(ex.ToString());
          }
        }
      }
    }
    private void AttachNotes(FTM.Data.DB.IDbDataObject fromObject, FTM.Data.DB.IDbDataObject toObject)
    {
      AttachNotes(fromObject, toObject, _dbMerge);
    }
    /// <summary>
    /// Database counterpart matching by Category, reading from fromDB and writing to _dbOutput. The
    /// target notes are read once, so notes created here are not matched by later merge notes of
    /// the same category.
    /// </summary>
    private void AttachNotes(FTM.Data.DB.IDbDataObject fromObject, FTM.Data.DB.IDbDataObject toObject, FTM.Data.NextDB.IFtmDatabaseNext fromDB)
    {
      if (fromObject == null || toObject == null)
        return;
      IList<FTM.Data.DB.IDbNote> fromNotes = fromDB.DbNoteManager.GetNotes(fromObject);
      if (fromNotes == null || fromNotes.Count == 0)
        return;
      try
      {
        IList<FTM.Data.DB.IDbNote> toNotes = ReadDbNotes(toObject);
        foreach (FTM.Data.DB.IDbNote note in fromNotes)
        {
          FTM.Data.DB.IDbNote destNote = null;
          foreach (FTM.Data.DB.IDbNote dNote in toNotes)
          {
            if (dNote.Category == note.Category)
            {
              destNote = dNote;
              break;
            }
          }
          if (destNote != null)
          {
            // Comparing plain text ignores differences in formatting alone.
            if (FTM.Shared.Utils.FastRtfToText(destNote.Text) != FTM.Shared.Utils.FastRtfToText(note.Text))
            {
              destNote.Text = FTM.Shared.Utils.RtfAppend(destNote.Text, note.Text, true);
              destNote.Save();
            }
          }
          else
          {
            FTM.Data.DB.IDbNote n = _dbOutput.DbNoteManager.CreateNote(toObject);
            n.Private = note.Private;
            n.Text = note.Text;
            n.Category = note.Category;
            n.Save();
          }
        }
      }
      catch (Exception ex)
      {
        this._exceptions.Add(ex.ToString());
      }
    }

    /// <summary>
    /// Gives ftmPerson the parent links mergePerson has. A merge parent maps to its queued host
    /// match if any, else through the new ID map. Without a matching host parent relationship, the
    /// child is linked to the primary's relationship with the same secondary (or none), or the
    /// secondary's relationship without a primary, else to a newly created one.
    /// </summary>
    private void AttachParents(FTM.Data.DB.IDbPerson ftmPerson, FTM.Data.DB.IDbPerson mergePerson, Dictionary<int, int> dictMergeIDtoNewID)
    {
      Dictionary<FTM.Data.DB.IDbRelationship, FTM.Data.DB.IDbChildRelationship> mergeRelAndChildren = new Dictionary<FTM.Data.DB.IDbRelationship, FTM.Data.DB.IDbChildRelationship>();
      foreach (FTM.Data.DB.IDbChildRelationship cr in mergePerson.ChildRelationships)
      {
        FTM.Data.DB.IDbRelationship r = _dbMerge.DbRelationshipManager.Get(cr.RelationshipId); 
        if (r != null)
          mergeRelAndChildren.Add(r, cr);
      }
      foreach (FTM.Data.DB.IDbRelationship r in mergeRelAndChildren.Keys)
      {
        try 
        {
          int primID = 0;
          int secID = 0;
          FTM.Data.DB.IDbPerson primary = null;
          FTM.Data.DB.IDbPerson secondary = null;
          FTM.Data.DB.IDbChildRelationship cr = mergeRelAndChildren[r];
          MergePerson mPerson;
          if (r.Person1ID > 0)
          {
            mPerson = new MergePerson();
            _people.TryGetValue((PersonID)r.Person1ID, out mPerson);
            if (mPerson.FTMPerson != null)
            {
              primary = ReadDbPerson((int)mPerson.FTMPerson.ID);
              primID = (int)mPerson.FTMPerson.ID;
            }
            else
            {
              dictMergeIDtoNewID.TryGetValue(r.Person1ID, out primID);
              primary = primID > 0 ? ReadDbPerson(primID) : null;
            }
          }
          if (r.Person2ID > 0)
          {
            mPerson = new MergePerson();
            _people.TryGetValue((PersonID)r.Person2ID, out mPerson);
            if (mPerson.FTMPerson != null)
            {
              secondary = ReadDbPerson((int)mPerson.FTMPerson.ID);
              secID = (int)mPerson.FTMPerson.ID;
            }
            else
            {
              dictMergeIDtoNewID.TryGetValue(r.Person2ID, out secID);
              secondary = secID > 0 ? ReadDbPerson(secID) : null;
            }
          }

          bool foundParentRel = false;
          bool secondParent = false;
          List<FTM.Data.DB.IDbRelationship> hostRelationships = new List<FTM.Data.DB.IDbRelationship>();
          foreach (FTM.Data.DB.IDbChildRelationship cRel in ftmPerson.ChildRelationships)
          {
            hostRelationships.Add(ReadDbRelationship(cRel.RelationshipId));
          }
          // Example: mapped parents 10 and 20 and a host parent relationship (10, 20) set both
          // flags, so nothing is added; an unmapped parent (0) accepts any host value in its slot.
          foreach (FTM.Data.DB.IDbRelationship hRel in hostRelationships)
          {
            if (hRel.Person1ID > 0 || hRel.Person2ID > 0)
            {
              if (primID == 0 || (primID > 0 && primID == hRel.Person1ID))
                secondParent = true;
              if (secID == 0 || (secID > 0 && secID == hRel.Person2ID))
                foundParentRel = secondParent;
            }
          }
          if (!foundParentRel)
          {
            if (primary != null)
            {
              bool foundRel = false;
              foreach (FTM.Data.DB.IDbRelationship primaryRel in primary.Relationships)
              {
                if (secondary != null && primaryRel.Person2ID > 0 && primaryRel.Person2ID == secondary.ID)
                {
                  foundRel = true;
                  CreateDbChildRelationship(cr, primaryRel, ftmPerson);
                  break;
                }
                if (secondary == null && primaryRel.Person2ID == 0)
                {
                  foundRel = true;
                  CreateDbChildRelationship(cr, primaryRel, ftmPerson);
                  break;
                }
              }
              if (!foundRel)
              {
                FTM.Data.DB.IDbRelationship newRel = CreateDbRelationship(r, primary, secondary, true, true);
                CreateDbChildRelationship(cr, newRel, ftmPerson);
              }
            }
            else if (secondary != null)
            {
              bool foundRel = false;
              foreach (FTM.Data.DB.IDbRelationship secondaryRel in secondary.Relationships)
              {
                if (secondaryRel.Person1ID == 0 && secondaryRel.Person2ID == secondary.ID)
                {
                  CreateDbChildRelationship(cr, secondaryRel, ftmPerson);
                  foundRel = true;
                  break;
                }
              }
              if (!foundRel)
              {
                FTM.Data.DB.IDbRelationship newRel = CreateDbRelationship(r, null, secondary, true, true);
                CreateDbChildRelationship(cr, newRel, ftmPerson);
              }
            }
          }
        }
        catch (Exception ex)
        {
          this._exceptions.Add(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Removes the person only; its relationship entries stay.
    /// </summary>
    internal void RemoveMergePerson(PersonID MergePersonID)
    {
      _people.Remove(MergePersonID);
    }

    public void Dispose()
    {
      _people.Clear();
    }

    /// <summary>
    /// Applies mergeFlag to the facts of queued people with host matches and of relationships whose
    /// host relationship loads.
    /// </summary>
    internal void SetAllMergeFactOptions(MergeFlag mergeFlag)
    {
      foreach (MergePerson mPerson in _people.Values)
      {
        if (mPerson.FTMPerson != null)
          ReplaceFlag(mergeFlag, mPerson.facts, mPerson.FTMPerson);
      }
      foreach (MergeRelationship mRel in _relationships.Values)
      {
        IRelationship ftmRelationship = _dbManagerRead.Relationships.Get(mRel.FTMRelationshipID);
        if (ftmRelationship != null)
          ReplaceFlag(mergeFlag, mRel.facts, ftmRelationship);
      }
    }

    /// <summary>
    /// Sets per-fact flags for a bulk choice. For Alternate and Preferred, the host preferred fact
    /// and the merge fact are compared with HasConflicts, and when both exist and agree the action
    /// is applied with all Keep flags. Otherwise Discard and Preferred are applied as given, and
    /// Replace and Alternate only where the host has a preferred fact of that type.
    /// </summary>
    private void ReplaceFlag(MergeFlag mergeFlag, List<MergeFact> factCollection, IFactContainer hostFactContainer)
    {
      MergeFlag mergeAction = MergeFact.GetMergeAction(mergeFlag);
      for (int i = 0; i < factCollection.Count; i++)
      {
        MergeFact mFact = factCollection[i];
        IFact hostFact = null;
        IFact sourceFact = null;
        // Alternate checks that the host text contains the merge text; Preferred checks the
        // reverse.
        if (mergeAction == MergeFlag.Alternate)
        {
          hostFact = hostFactContainer.Facts.GetPreferred(mFact.fact.Type.ID);
          sourceFact = mFact.fact;
        }
        else if (mergeAction == MergeFlag.Preferred)
        {
          hostFact = mFact.fact;
          sourceFact = hostFactContainer.Facts.GetPreferred(mFact.fact.Type.ID);
        }
        if (!HasConflicts(hostFact, sourceFact) && hostFact != null && sourceFact != null)
        {
          // Example with Alternate: host "1 jan 1900" and merge "1 Jan 1900" agree, giving
          // Alternate plus Keep flags; merge "1901" conflicts and takes mergeFlag when the host
          // has a preferred fact.
          mFact.flag = mergeAction == MergeFlag.Alternate
            ? MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes
            : MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
          factCollection[i] = mFact;
        }
        else
        {
          switch (mergeAction)
          {
            case MergeFlag.Discard:
            case MergeFlag.Preferred:
              mFact.flag = mergeFlag;
              factCollection[i] = mFact;
              break;
            case MergeFlag.Replace:
            case MergeFlag.Alternate:
              if (hostFactContainer.Facts.GetPreferred(mFact.fact.Type.ID) != null)
              {
                mFact.flag = mergeFlag;
                factCollection[i] = mFact;
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// True when hostFact's lower-cased, trimmed text does not contain sourceFact's, false when
    /// either is null; "born 1900 boston" contains "1900", so there is no conflict.
    /// </summary>
    private bool HasConflicts(IFact hostFact, IFact sourceFact)
    {
      if (hostFact == null || sourceFact == null)
        return false;
      if (!hostFact.ToString().ToLower().Trim().Contains(sourceFact.ToString().ToLower().Trim()))
        return true;
      return false;
    }

    /// <summary>
    /// Sets mergeFlag on the person's facts whose type, mapped for custom types, has a host
    /// preferred fact; the struct copy shares the facts list, so the writes reach the stored plan.
    /// </summary>
    internal void SetAllMergeFactOptions(PersonID mergePersonID, MergeFlag mergeFlag)
    {
      MergePerson mPerson = new MergePerson();
      if (_people.TryGetValue(mergePersonID, out mPerson))
      {
        for (int i = 0; i < mPerson.facts.Count; i++)
        {
          MergeFact mFact = mPerson.facts[i];
          IFactType factType = mFact.fact.Type;
          if ((int)mFact.fact.Type.ID >= CustomFactTypeIdStart)
            factType = mergeFactTypeToFtmFactType(_dbManagerRead, mFact.fact.Type, ref dbIFactTypes);
          if (mPerson.FTMPerson != null && factType != null && mPerson.FTMPerson.Facts.GetPreferred(factType.ID) != null)
          {
            mFact.flag = mergeFlag;
            mPerson.facts[i] = mFact;
          }
        }
      }
    }

    /// <summary>
    /// Same for a queued relationship's facts.
    /// </summary>
    internal void SetAllRelationshipMergeFactOptions(RelationshipID mergeRelationshipID, MergeFlag mergeFlag)
    {
      MergeRelationship mRel = new MergeRelationship();
      if (_relationships.TryGetValue(mergeRelationshipID, out mRel))
      {
        IRelationship ftmRelationship = _dbManagerRead.Relationships.Get(mRel.FTMRelationshipID);
        for (int i = 0; i < mRel.facts.Count; i++)
        {
          MergeFact mFact = mRel.facts[i];
          IFactType factType = mFact.fact.Type;
          if ((int)mFact.fact.Type.ID >= CustomFactTypeIdStart)
            factType = mergeFactTypeToFtmFactType(_dbManagerRead, mFact.fact.Type, ref dbIFactTypes);
          if (ftmRelationship != null && factType != null && ftmRelationship.Facts.GetPreferred(factType.ID) != null)
          {
            mFact.flag = mergeFlag;
            mRel.facts[i] = mFact;
          }
        }
      }
    }

    /// <summary>
    /// Stores or replaces an entry; an empty fact list keeps the facts already queued for that
    /// relationship.
    /// </summary>
    internal void AddMergeRelationship(RelationshipID mergeRelationshipID, RelationshipID ftmRelationshipID, List<MergeFact> mFacts)
    {
      MergeRelationship mRel = new MergeRelationship();
      mRel.MergeRelationshipID = mergeRelationshipID;
      mRel.FTMRelationshipID = ftmRelationshipID;
      mRel.facts = mFacts;
      if (_relationships.ContainsKey(mergeRelationshipID))
      {
        if (mRel.facts.Count <= 0)
          mRel.facts = _relationships[mergeRelationshipID].facts;
        _relationships[mergeRelationshipID] = mRel;
      }
      else
        _relationships.Add(mergeRelationshipID, mRel);
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for an unqueued ID; a null note list yields an empty
    /// one.
    /// </summary>
    internal IEnumerable<MergeNote> GetMergePersonNotes(PersonID mergePersonID)
    {
      return _people[mergePersonID].notes ?? new List<MergeNote>();
    }

    /// <summary>
    /// Builds the default note plan: Replace when the host has no note of that type; otherwise, on
    /// plain text, Discard when the host text contains the import text, Replace when the import
    /// text contains the host text, else Alternate. Example: host "Born in Ohio. Farmer." and
    /// import "Farmer." give Discard.
    /// </summary>
    internal List<MergeNote> GetMergeNotes(IPerson FTMPerson, IPerson MergePerson)
    {
      List<MergeNote> mergeNotes = new List<MergeNote>();
      INoteContainer mergeContainer = MergePerson as INoteContainer;
      INoteContainer hostContainer = FTMPerson as INoteContainer;
      foreach (INote note in mergeContainer.Notes.GetAll())
      {
        MergeNote mNote = new MergeNote();
        mNote.ImportNote = note;
        mNote.Flag = MergeFlag.Replace;
        INote hostNote = hostContainer == null ? null : hostContainer.Notes.Find(note.Type);
        if (hostNote != null)
        {
          mNote.HostNote = hostNote;
          string importText = FTM.Shared.Utils.FastRtfToText(note.Text);
          string hostText = FTM.Shared.Utils.FastRtfToText(hostNote.Text);
          if (hostText.Contains(importText))
            mNote.Flag = MergeFlag.Discard;
          else if (importText.Contains(hostText))
            mNote.Flag = MergeFlag.Replace;
          else if (string.CompareOrdinal(hostText, importText) != 0)
            mNote.Flag = MergeFlag.Alternate;
        }
        mergeNotes.Add(mNote);
      }
      return mergeNotes;
    }
  }
}
