// Stand-in for the host's FTM.Import library: the import providers that read other file formats into a new tree, their
// preview / summary records and strings, and the small database helper the merge uses to create facts and places.
using System;
using System.Collections.Generic;
using System.Threading;
using FTM.Data;
using FTM.Data.DB;
using FTM.Data.NextDB;
using FTM.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Import
{
    public enum ImportMode { Normal, Merge }

    public enum ImportExceptionType { Unknown, TooOldFtWinExportFile }

    public class ImportException : Exception
    {
        public ImportExceptionType Type { get; }
        public ImportException(ImportExceptionType type, string message = null) : base(message) { Type = type; }
    }

    /// <summary>What the progress dialog shows before an import starts.</summary>
    public class ImportPreviewInfo
    {
        public string Title { get; set; }
        public int Maximum { get; set; }
        public string[] Labels { get; set; }
    }

    /// <summary>The counts and times reported after an import.</summary>
    public class ImportSummaryInfo
    {
        public string ImportFileName { get; set; }
        public string LogFilename { get; set; }
        public int NumIndividuals { get; set; }
        public int NumFamilies { get; set; }
        public int NumMedia { get; set; }
        public int NumSources { get; set; }
        public int NumRecords { get; set; }
        public int NumErrors { get; set; }
        public double ImportTime { get; set; }
        public TimeSpan Timespan { get; set; }
    }

    public static class ImportStrings
    {
        public static string AnalyzingFileProgress => "Analyzing file...";
        public static string ImportErrorTitle => "Import Error";
        public static string ImportFTWFailedUnknownErrorWarning => "The Family Tree file could not be imported.";
        public static string ImportFailedUnknownErrorWarning => "The file could not be imported.";
        public static string ImportPercentComplete => "Percent complete:";
        public static string LabelErrors => "Errors:";
        public static string LabelFile => "File:";
        public static string OutOfMemoryMessage => "There is not enough memory to import this file.";
    }

    /// <summary>
    /// Base of the import providers: set up with InitImport, run with DoImport (on a worker thread), reporting through the
    /// events. The format readers are the host's own engine and are absent here: a provider reports the format as not
    /// importable (CriticalError) and imports nothing.
    /// </summary>
    public abstract class ImportProvider
    {
        protected readonly string FileName;
        protected IFtmDatabaseNext Database;
        protected DataManager DataService;
        DateTime _started;

        protected ImportProvider(string fileName) { FileName = fileName; }

        public string CriticalError { get; protected set; } = "";
        public string DatabaseFilename { get; set; }
        public bool IsCancelling { get; set; }
        public int NumItems { get; protected set; }
        public virtual bool PerformsPreProcessing => false;
        public bool HasFactMedia { get; protected set; }
        protected virtual string FormatName => System.IO.Path.GetExtension(FileName)?.TrimStart('.').ToUpperInvariant();

        public event EventHandler<EventArgs<int>> PreProcessingCompleted;
        public event EventHandler IncrementRecordsProcessed;
        public event EventHandler<EventArgs<int>> RecordsProcessed;
        public event EventHandler<EventArgs<int>> RecordsToProcessUpdated;
        public event EventHandler<EventArgs<int>> IncrementedErrors;
        public event EventHandler<EventArgs<int>> IncrementedFamilies;
        public event EventHandler<EventArgs<int>> IncrementedIndividuals;
        public event EventHandler<EventArgs<int>> IncrementedOther;
        public event EventHandler<EventArgs<int>> IncrementedSources;
        public event Action<bool> ImportHasBeenCompleted;

        public virtual bool InitImport(ImportMode mode, IFtmDatabaseNext database, DataManager dataService, bool append)
        {
            Database = database;
            DataService = dataService;
            _started = DateTime.Now;
            if (!System.IO.File.Exists(FileName))
            {
                CriticalError = "The file " + FileName + " does not exist.";
                return false;
            }
            return true;
        }

        public virtual ImportPreviewInfo GetImportPreviewInfo() =>
            new ImportPreviewInfo { Title = "Importing " + System.IO.Path.GetFileName(FileName), Maximum = 100, Labels = new string[0] };

        public virtual ImportSummaryInfo GetImportSummaryInfo() =>
            new ImportSummaryInfo { ImportFileName = FileName, Timespan = DateTime.Now - _started, ImportTime = (DateTime.Now - _started).TotalSeconds };

        public virtual bool DoImport(bool indexTables, CancellationToken token)
        {
            CriticalError = "Importing " + FormatName + " files is not available in this build.";
            OnImportCompleted(false);
            return false;
        }

        protected void OnImportCompleted(bool completed) => ImportHasBeenCompleted?.Invoke(completed);

        protected void OnPreProcessingCompleted(int records) => PreProcessingCompleted?.Invoke(this, new EventArgs<int>(records));
        protected void OnIncrementRecordsProcessed() { NumItems++; IncrementRecordsProcessed?.Invoke(this, EventArgs.Empty); }
        protected void OnRecordsProcessed(int count) => RecordsProcessed?.Invoke(this, new EventArgs<int>(count));
        protected void OnRecordsToProcessUpdated(int count) => RecordsToProcessUpdated?.Invoke(this, new EventArgs<int>(count));
        protected void OnIncrementedErrors(int count) => IncrementedErrors?.Invoke(this, new EventArgs<int>(count));
        protected void OnIncrementedFamilies(int count) => IncrementedFamilies?.Invoke(this, new EventArgs<int>(count));
        protected void OnIncrementedIndividuals(int count) => IncrementedIndividuals?.Invoke(this, new EventArgs<int>(count));
        protected void OnIncrementedOther(int count) => IncrementedOther?.Invoke(this, new EventArgs<int>(count));
        protected void OnIncrementedSources(int count) => IncrementedSources?.Invoke(this, new EventArgs<int>(count));
    }

    /// <summary>
    /// Reads a GEDCOM file: individuals (names, sex, events with date and place), families (partners, children, family
    /// events) into the new tree. Sources, notes and media of the file are counted but not imported.
    /// </summary>
    public class GedcomImportProvider : ImportProvider
    {
        class Node
        {
            public string Xref, Tag, Value;
            public List<Node> Children = new List<Node>();
            public Node Child(string tag) => Children.Find(c => c.Tag == tag);
        }

        static readonly Dictionary<string, FactTypeID> EventTags = new Dictionary<string, FactTypeID>
        {
            ["BIRT"] = FactTypeID.Birth, ["DEAT"] = FactTypeID.Death, ["BURI"] = FactTypeID.Burial, ["CHR"] = FactTypeID.Christening,
            ["BAPM"] = FactTypeID.Baptism, ["RESI"] = FactTypeID.Residence, ["OCCU"] = FactTypeID.Occupation, ["RELI"] = FactTypeID.Religion,
            ["NATI"] = FactTypeID.Nationality, ["IMMI"] = FactTypeID.Immigration, ["CENS"] = FactTypeID.CensusEvent, ["GRAD"] = FactTypeID.Graduation,
            ["TITL"] = FactTypeID.Title, ["ADOP"] = FactTypeID.Adoption, ["MARR"] = FactTypeID.Marriage,
        };

        List<Node> _records;
        int _individuals, _families, _sources, _other;

        public GedcomImportProvider(string fileName) : base(fileName) { }

        List<Node> Read()
        {
            var roots = new List<Node>();
            var stack = new List<Node>();
            foreach (var raw in System.IO.File.ReadAllLines(FileName))
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;
                var parts = line.Split(new[] { ' ' }, 3);
                if (!int.TryParse(parts[0], out int level) || parts.Length < 2) continue;
                var node = new Node();
                if (parts[1].StartsWith("@") && parts.Length > 2)
                {
                    node.Xref = parts[1];
                    var rest = parts[2].Split(new[] { ' ' }, 2);
                    node.Tag = rest[0];
                    node.Value = rest.Length > 1 ? rest[1] : "";
                }
                else
                {
                    node.Tag = parts[1];
                    node.Value = parts.Length > 2 ? parts[2] : "";
                }
                if (node.Tag == "CONC" || node.Tag == "CONT")
                {
                    if (stack.Count >= level && level > 0) stack[level - 1].Value += (node.Tag == "CONT" ? "\n" : "") + node.Value;
                    continue;
                }
                if (level == 0) roots.Add(node);
                else if (stack.Count >= level) stack[level - 1].Children.Add(node);
                else continue;
                if (stack.Count > level) stack.RemoveRange(level, stack.Count - level);
                stack.Add(node);
            }
            return roots;
        }

        public override bool InitImport(ImportMode mode, IFtmDatabaseNext database, DataManager dataService, bool append)
        {
            if (!base.InitImport(mode, database, dataService, append)) return false;
            try { _records = Read(); }
            catch (Exception ex) { CriticalError = ex.Message; return false; }
            return true;
        }

        public override ImportPreviewInfo GetImportPreviewInfo() => new ImportPreviewInfo
        {
            Title = "Importing " + System.IO.Path.GetFileName(FileName),
            Maximum = Math.Max(1, _records?.Count ?? 1),
            Labels = new[] { "inds||Individuals:|0", "fams||Families:|0", "srcs||Sources:|0", "misc||Other:|0" },
        };

        public override ImportSummaryInfo GetImportSummaryInfo()
        {
            var info = base.GetImportSummaryInfo();
            info.NumIndividuals = _individuals;
            info.NumFamilies = _families;
            info.NumSources = _sources;
            info.NumRecords = _records?.Count ?? 0;
            return info;
        }

        void AddFacts(IDbDataObject owner, Node record)
        {
            foreach (var node in record.Children)
            {
                if (!EventTags.TryGetValue(node.Tag, out var type)) continue;
                var fact = Database.DbFactManager.CreateFact(owner, (int)type, node.Value ?? "", false);
                var date = node.Child("DATE")?.Value;
                if (!string.IsNullOrEmpty(date)) fact.Date = date;
                var place = node.Child("PLAC")?.Value;
                if (!string.IsNullOrEmpty(place)) fact.PlaceID = (Database.DbPlaceManager.Find(place) ?? Database.DbPlaceManager.CreatePlace(place)).ID;
                fact.Save();
            }
        }

        public override bool DoImport(bool indexTables, CancellationToken token)
        {
            var people = new Dictionary<string, IDbPerson>();
            OnRecordsToProcessUpdated(_records.Count);
            foreach (var record in _records)
            {
                if (IsCancelling || token.IsCancellationRequested) { OnImportCompleted(false); return false; }
                switch (record.Tag)
                {
                    case "INDI":
                        var person = Database.DbPersonManager.CreatePerson(0, Guid.Empty);
                        if (record.Xref != null) people[record.Xref] = person;
                        foreach (var name in record.Children.FindAll(c => c.Tag == "NAME"))
                            Database.DbFactManager.CreateFact(person, (int)FactTypeID.Name, name.Value.Trim(), false);
                        var sex = record.Child("SEX")?.Value?.Trim().ToUpperInvariant();
                        var sexValue = sex == "M" ? Sex.Male : sex == "F" ? Sex.Female : Sex.Unknown;
                        Database.DbFactManager.CreateFact(person, (int)FactTypeID.Sex, sexValue.ToString("D"), true);
                        AddFacts(person, record);
                        OnIncrementedIndividuals(++_individuals);
                        break;
                    case "FAM":
                        people.TryGetValue(record.Child("HUSB")?.Value ?? "", out var husband);
                        people.TryGetValue(record.Child("WIFE")?.Value ?? "", out var wife);
                        var relationship = Database.DbRelationshipManager.CreateRelationship(husband, wife);
                        AddFacts(relationship, record);
                        foreach (var child in record.Children.FindAll(c => c.Tag == "CHIL"))
                            if (people.TryGetValue(child.Value, out var childPerson))
                                Database.DbChildRelationshipManager.CreateChildRelationship(childPerson, relationship);
                        OnIncrementedFamilies(++_families);
                        break;
                    case "SOUR":
                        OnIncrementedSources(++_sources);
                        break;
                    case "HEAD":
                    case "TRLR":
                        break;
                    default:
                        OnIncrementedOther(++_other);
                        break;
                }
                OnIncrementRecordsProcessed();
            }
            // The imported tree stands in its file, as a database importer leaves it, for whoever opens the file next.
            (Database as FtmDatabase)?.Save();
            OnImportCompleted(true);
            return true;
        }
    }

    /// <summary>Imports a tree downloaded from FamilySearch; FactTypeNameMap gives the fact-type labels used for GEDCOM X fact names.</summary>
    public class FSSyncImportProvider : ImportProvider
    {
        public static readonly Dictionary<string, string> FactTypeNameMap = new Dictionary<string, string>
        {
            ["CivilUnion"] = "Civil Union", ["DomesticPartnership"] = "Domestic Partnership", ["MilitaryService"] = "Military Service",
            ["MilitaryAward"] = "Military Award", ["MilitaryDischarge"] = "Military Discharge", ["NationalId"] = "National ID",
            ["BarMitzvah"] = "Bar Mitzvah", ["BatMitzvah"] = "Bat Mitzvah", ["FirstCommunion"] = "First Communion",
            ["MoveTo"] = "Move To", ["MoveFrom"] = "Move From", ["LandTransaction"] = "Land Transaction", ["MaritalStatus"] = "Marital Status",
            ["NumberOfChildren"] = "Number of Children", ["NumberOfMarriages"] = "Number of Marriages", ["PhysicalDescription"] = "Physical Description",
        };

        public FSSyncImportProvider(string fileName) : base(fileName) { }
    }

    public class GedzipImportProvider : ImportProvider { public GedzipImportProvider(string fileName) : base(fileName) { } }
    public class FTWImportProvider : ImportProvider { public FTWImportProvider(string fileName) : base(fileName) { } }
    public class XMLImportProvider : ImportProvider { public XMLImportProvider(string fileName) : base(fileName) { } }
}
