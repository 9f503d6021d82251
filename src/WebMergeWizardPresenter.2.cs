/*
 * Runs a wizard that merges a downloaded record (its people, facts, citations, media and notes)
 * into the family-tree data around the current person. Setting MergeRecord builds the
 * WebMergeManager that most later calls forward to, so it must be set before fact controls,
 * panels, summaries or merges are requested. The same setter fills missing citation URLs when the
 * provider ID is 1, and connects the manager's place and citation callbacks to globally published
 * events. The wizard pages ask for person panels and fact controls, record the user's choices
 * through the manager, render an XML summary through a localized XSLT resource, and then run the
 * person, media and notes merge steps. Renames of incoming media files are remembered so they can
 * be rolled back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;
using TaldaTor.Shared;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using Sync.ATM3;
using FTM.UI.Extra;
using FTM.UI.Common;
using FTM.Shared;
using FTM.Services;

namespace FTM.Research
{

    /// <summary>
    /// Presenter bound to an IWebMergeWizard view. It keeps the tree focus person read at
    /// construction and the per-record manager, and publishes global events so other parts of the
    /// application see added sources, places, media, people and notes.
    /// </summary>
    public class WebMergeWizardPresenter : Presenter<IWebMergeWizard>
    {
        /// <summary>
        /// Published globally under the topic "SourceCitationAdded"; OnSourceAdded is connected to
        /// the manager's citation callback when MergeRecord is set.
        /// </summary>
        [EventPublication("SourceCitationAdded", PublicationScope.Global)]
        public event EventHandler<EventArgs<ICitation>> SourceAdded;
        /// <summary>
        /// Wraps the incoming citation in EventArgs and raises SourceAdded to every global
        /// subscriber.
        /// </summary>
        private void OnSourceAdded(ICitation citation)
        {
            SourceAdded.Raise(this, new EventArgs<ICitation>(citation));
        }

        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;
        /// <summary>
        /// A null person falls back to the cached focus person, so a null argument still announces
        /// the tree's current person. Nothing is raised only when both are null, and the bool in
        /// the tuple is always true.
        /// </summary>
        private void OnPersonAdded(IPerson person)
        {
            if (person == null)
            {
                person = _ftmFocusPerson;
            }

            if ((person != null))
            {
                PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, true)));
            }
        }

        [EventPublication("PlaceAdded", PublicationScope.Global)]
        public event EventHandler<EventArgs<IPlace>> PlaceAdded;
        /// <summary>
        /// Connected to the manager's place callback; a null place is dropped rather than
        /// published.
        /// </summary>
        private void OnPlaceAdded(IPlace place)
        {
            if ((place != null))
            {
                PlaceAdded.Raise(this, new EventArgs<IPlace>(place));
            }
        }

        [EventPublication("MediaAdded", PublicationScope.Global)]
        public event EventHandler<MediaEventArgs> MediaAdded;
        /// <summary>
        /// Publishes only when the list is non-null and holds at least one item; an empty list
        /// raises nothing.
        /// </summary>
        private void OnMediaAdded(IList<IMedia> media)
        {
            if (media != null && media.Count > 0)
            {
                MediaAdded.Raise(this, new MediaEventArgs(media));
            }
        }

        /// <summary>
        /// Tree data service passed in by dependency injection; it is the source of people, media,
        /// master sources, repositories and the media directory.
        /// </summary>
        private IDataService _ftmDataService;
        /// <summary>
        /// Read once in the constructor; later changes to the data service's current person are not
        /// reflected here.
        /// </summary>
        private IPerson _ftmFocusPerson;
        /// <summary>
        /// Null until MergeRecord is assigned, and rebuilt on each assignment.
        /// </summary>
        private WebMergeManager _webMergeManager;
        private Record _mergeRecord;
        /// <summary>
        /// Set by the wizard and compared with 1 inside the MergeRecord setter.
        /// </summary>
        private int _mergeRecordProviderID;

        public WebMergeWizardPresenter([ServiceDependency] IDataService dataManager):base()
        {
            // The current person ID is resolved to a person at construction time, so this
            // presenter keeps working against that person.
            _ftmFocusPerson = dataManager.People.Get(dataManager.CurrentPerson);
            _ftmDataService = dataManager;
        }

        /// <summary>
        /// Maps each renamed media ID to the filename it had before its first rename; later renames
        /// leave the stored value alone, so UndoFileRenames restores the original name.
        /// </summary>
        private Dictionary<MediaID, String> changedFiles = new Dictionary<MediaID, String>();
        public IPerson FTMFocusPerson
        {
            get
            {
                return _ftmFocusPerson;
            }
        }

        public WebMergeManager WebMergeManager
        {
            get
            {
                return _webMergeManager;
            }
        }

        public Record MergeRecord
        {
            get
            {
                return _mergeRecord;
            }
            set
            {
                // Passing true makes the service lookup insist that ILocatorService is registered
                // in the work item.
                var _locatorService = this.WorkItem.Services.Get<ILocatorService>(true);
                // A fresh manager is built for every assigned record, replacing any earlier
                // manager together with the choices it held.
                _webMergeManager = new WebMergeManager(_ftmDataService, _locatorService, value);
                _mergeRecord = value;

                // This reads MergeRecordProviderID, so that property must be set before
                // MergeRecord for the citation URL lookup to run.
                if (MergeRecordProviderID == 1)
                {
                    GetUrlsForVeldaniaCitations();
                }

                // The handlers are attached to the newly created manager, so each record
                // assignment subscribes afresh.
                _webMergeManager.OnPlaceAdded += new WebMergeManager.PlaceAdded(OnPlaceAdded);
                _webMergeManager.OnCitationAdded += new WebMergeManager.CitationAdded(OnSourceAdded);
            }
        }

        public int MergeRecordProviderID
        {
            get
            {
                return _mergeRecordProviderID;
            }
            set
            {
                _mergeRecordProviderID = value;
            }
        }

        /// <summary>
        /// Fills the Url of each record citation that has a valid PID but no Url. A PID with at
        /// most two moniker parts first gets the last value parsed out of the record's own ID
        /// appended after a colon. For example, a PID "p1:p2" and a parsed value "u" give
        /// "p1:p2:u", which is then used for the lookup.
        /// </summary>
        private void GetUrlsForVeldaniaCitations()
        {
            foreach (var cit in _mergeRecord.Citations.GetAll())
            {
                if (cit.PID.IsValid && string.IsNullOrEmpty(cit.Url))
                {
                    if (GidHelper.GetRecordMonikerPartsCount(cit.PID.ToString()) <= 2)
                    {
                        string useridstr;
                        string unused;
                        string tempStr;
                        // Only the third out value is used; the first two parts of the record ID
                        // are parsed and ignored.
                        GidHelper.ParseRecordMoniker(_mergeRecord.ID.ToString(), out unused, out tempStr, out useridstr);
                        cit.PID = (SourceID)string.Format("{0}:{1}", cit.PID.ToString(), useridstr);
                    }
                    cit.Url = GetVeldaniaCitationUrl(cit.PID);
                }
            }
        }

        /// <summary>
        /// Asks the locator for the shared-sources-by-PID endpoint, keyed on the UTF-8 bytes of the
        /// PID text. When no endpoint comes back the result is an empty string, which leaves the
        /// citation looking as if it had no URL.
        /// </summary>
        private string GetVeldaniaCitationUrl(SourceID pid)
        {
            string url = string.Empty;
            ILocatorService locatorService = this.WorkItem.Services.Get<ILocatorService>();
            byte[] pidbytes = Encoding.UTF8.GetBytes(pid.ToString());
            Endpoint endpoint = locatorService.GetEndpoint(Location.SharedSourcesByPid, pidbytes);
            if (endpoint != null)
            {
                url = endpoint.Location;
            }
            return url;
        }

        /// <summary>
        /// Builds one control per incoming fact of the merge person that has non-empty text,
        /// pairing it with the host person's preferred fact of the same type when one exists. When
        /// the manager finds no matching host person, the list comes back empty.
        /// </summary>
        internal List<UserControl> CreateMergeFactControls(PersonID mergePersonID)
        {
            IPerson hostPerson = _webMergeManager.GetMatchingHostPerson(mergePersonID);
            List<UserControl> controlList = new List<UserControl>();

            if (hostPerson != null)
            {
                foreach (MergeFact fact in _webMergeManager.GetMergeFacts(mergePersonID))
                {
                    if (!String.IsNullOrEmpty(fact.fact.ToString()))
                    {
                        IFactType ft = fact.fact.Type;

                        // Facts whose type ID is 48 get no control; the summary in GetMergeSummary
                        // skips the same type.
                        if ((int)ft.ID != 48)
                        {
                            // Type IDs of 1000 or more are mapped to a tree fact type. A null
                            // result skips the host lookup, so the fact is shown against an empty
                            // host side.
                            if ((int)fact.fact.Type.ID >= 1000)
                            {
                                ft = WebMergeManager.mergeFactTypeToFtmFactType(_ftmDataService, ft); //if no matching ftm fact type was found we'll get null back from this
                            }
                            IFact hostFact = null;

                            if (ft != null)
                            {
                                // When bit 512 of the type's Info is set, the host fact is read
                                // from a relationship rather than from the person, and only for
                                // role "E". Any other role leaves hostFact null.
                                if (((int)ft.Info & 512) == 512)
                                {
                                    if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), "E"))
                                    {
                                        // Walks the current person's relationships, taken fresh
                                        // from the data service rather than the cached focus
                                        // person, and stops at the first one in which the host
                                        // person is either partner.
                                        foreach (IRelationship relationship in _ftmDataService.People.Get(_ftmDataService.CurrentPerson).GetRelationships(false))
                                        {
                                            if (EqualityComparer<IPerson>.Default.Equals(relationship.Primary, hostPerson) || EqualityComparer<IPerson>.Default.Equals(relationship.Secondary, hostPerson))
                                            {
                                                hostFact = relationship.Facts.GetPreferred(ft.ID);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    hostFact = hostPerson.Facts.GetPreferred(ft.ID);
                                }
                            }
                            UserControl functionalFactControl = null;
                            // With no host fact, the control for facts without a host counterpart
                            // is used, and it receives the host person's ID instead of a fact.
                            if (hostFact == null)
                            {
                                functionalFactControl = new Views.FileMergeNullHostFactCtrl(fact, hostPerson.ID, true);
                            }
                            else
                            {
                                // The side-by-side control receives both facts and the data
                                // service's current person ID.
                                functionalFactControl = new Views.FileMergeFactCtrl(hostFact, fact, _ftmDataService.CurrentPerson, true);
                                ((functionalFactControl as Views.FileMergeFactCtrl)).SyncConflict = false; //this is the web merge not the global merge so it can't have a conflict.
                            }


                            controlList.Add(functionalFactControl);
                        }
                    }
                }
            }
            return controlList;

        }

        /// <summary>
        /// This method and the ones that follow up to MergeWithFtmPerson forward straight to the
        /// manager. They need MergeRecord set first, and their results and side effects come from
        /// the manager.
        /// </summary>
        internal void UpdatePersonMergeFacts(PersonID personID, List<MergeFact> mergeFacts)
        {
            _webMergeManager.UpdatePersonMergeFacts(personID, mergeFacts);
        }

        internal MergePersonOption GetMergeOption(PersonID currentPersonID)
        {
            return _webMergeManager.GetMergeOption(currentPersonID);
        }

        internal List<PersonID> GetFtmPeopleAssignedToMerge()
        {
            return _webMergeManager.GetFtmPeopleAssignedToMerge();
        }

        internal List<IRelationship> GetInverseFtmRelationships(PersonID currentMergePersonID, string role)
        {
            return _webMergeManager.GetInverseFtmRelationships(currentMergePersonID, role);
        }

        internal int GetSelectedNewRelationshipID(PersonID mergePersonID)
        {
            return _webMergeManager.GetSelectedNewRelationshipID(mergePersonID);
        }

        internal RelationshipID GetSelectedFtmRelationshipID(PersonID mergePersonID)
        {
            return _webMergeManager.GetSelectedFtmRelationshipID(mergePersonID);
        }

        internal List<IRelationship> GetNewRelationships(PersonID personID, string role)
        {
            return _webMergeManager.GetNewRelationships(personID, role);
        }

        internal IPerson GetSelectedFTMPerson(PersonID personID)
        {
            return _webMergeManager.GetSelectedFtmPerson(personID);
        }

        internal void IgnoreMergePerson(PersonID currentMergePersonID)
        {
            _webMergeManager.IgnoreMergePerson(currentMergePersonID);
        }

        /// <summary>
        /// The tree relationship ID and the integer new-relationship ID are both passed on; which
        /// one applies is decided by the manager.
        /// </summary>
        internal void NewMergePerson(PersonID mergePersonID, RelationshipID ftmRelationshipID, int newRelationshipID)
        {
            _webMergeManager.MakePersonActionNew(mergePersonID, ftmRelationshipID, newRelationshipID);
        }

        internal void MergeWithFtmPerson(PersonID mergePersonID, PersonID ftmPersonID)
        {
            _webMergeManager.MakePersonActionMerge(mergePersonID, ftmPersonID);
        }

        /// <summary>
        /// Collects media and notes according to the two flags and passes them to the list
        /// overload. With no record, or a record without a focus person, a new empty Person is
        /// used, so notes are read from it and the notes list comes out empty.
        /// </summary>
        internal async Task<string> GetMergeSummary(bool includeMedia, bool includeNotes)
        {
            IPerson focusPerson = null;
            if (_mergeRecord != null && _mergeRecord.FocusPerson != null)
            {
                focusPerson = _mergeRecord.FocusPerson;
            }
            else
            {
                focusPerson = new Person(new PersonData());
            }

            IList<IMedia> media = new List<IMedia>();
            if ((includeMedia))
            {
                media = GetMedia();
            }

            IList<INote> notes = new List<INote>();
            if ((includeNotes))
            {
                // The notes come from whichever focus person was chosen above, cast to
                // INoteContainer.
                notes = (focusPerson as INoteContainer).Notes.GetAll();
            }

            return await GetMergeSummary(media, notes);
        }

        private IList<IMedia> GetMedia()
        {
            return _mergeRecord.Media.GetAll();
        }
        /// <summary>
        /// Searches the record's media one by one for the ID and returns that item's filename. The
        /// result is an empty string when no item matches.
        /// </summary>
        public string GetMediaFilename(MediaID mediaID)
        {
            string filename = "";
            foreach (IMedia m in GetMedia())
            {
                if (mediaID == m.ID)
                {
                    filename = m.Filename;
                    break;
                }
            }
            return filename;
        }


        /// <summary>
        /// Builds an XML description of the planned merge and returns the output of the localized
        /// XSLT. The record element holds mergePeople, made of mergePerson or skippedPerson
        /// elements, each with a relationship and fact elements containing factName, preferredFact
        /// and alternateFact. Optional mediaItems and notes elements follow.
        /// </summary>
        internal async Task<string> GetMergeSummary(IList<IMedia> mediaList, IList<INote> noteList)
        {

            StringBuilder xmlBuilder = new StringBuilder();

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlMergePeopleElement = xmlDoc.CreateElement("mergePeople");
            string resultString;


            foreach (var mergePerson in _webMergeManager.GetMergeList())
            {
                if (!KinshipRole.Match(_mergeRecord.GetRole(mergePerson.RecordPersonID), ""))
                {
                    XmlElement xmlRelationshipElement;
                    string resultValue;
                    {
                        xmlRelationshipElement = xmlDoc.CreateElement("relationship");

                        // The kinship formatter turns the role code into display text, which is
                        // title-cased with the current culture further down.
                        resultValue = ((FormatInfo)KinshipFormatInfo.Default).Format(null, _mergeRecord.GetRole(mergePerson.RecordPersonID).ToString(), null);
                    }
                    XmlElement xmlMergePersonElement;
                    // People who are not ignored become mergePerson, carrying just the
                    // relationship text. Ignored people become skippedPerson, labelled
                    // "relationship - name", and are left out entirely when they carry no merge
                    // facts.
                    if (mergePerson.Action != MergePersonOption.Ignore)
                    {
                        xmlMergePersonElement = xmlDoc.CreateElement("mergePerson");
                        xmlRelationshipElement.InnerText = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(resultValue);
                    }
                    else
                    {
                        if (mergePerson.MergeFacts.Count == 0)
                        {
                            continue;
                        }
                        xmlMergePersonElement = xmlDoc.CreateElement("skippedPerson");
                        xmlRelationshipElement.InnerText = String.Format("{0} - {1}", Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(resultValue), _mergeRecord.People.Get(mergePerson.RecordPersonID).Name);
                    }

                    xmlMergePersonElement.AppendChild(xmlRelationshipElement);

                    foreach (MergeFact mf in mergePerson.MergeFacts)
                    {
                        // Type ID 48 is left out here as well, matching CreateMergeFactControls.
                        if ((int)mf.fact.Type.ID != 48)
                        {
                            XmlElement xmlFactElement = xmlDoc.CreateElement("fact");

                            XmlElement xmlFactNameElement = xmlDoc.CreateElement("factName");
                            xmlFactNameElement.InnerText = mf.fact.Type.Label;
                            xmlFactElement.AppendChild(xmlFactNameElement);

                            XmlElement xmlPreferredFactElement = xmlDoc.CreateElement("preferredFact");

                            XmlElement xmlAlternateFactElement = xmlDoc.CreateElement("alternateFact");
                            IFact hostFact = null;
                            // The host fact comes from the tree person chosen for this merge
                            // person, using the same relationship rule for Info bit 512 and role
                            // "E". Without a valid tree person ID, hostFact stays null and the
                            // host side shows empty.
                            if (mergePerson.FTMPersonID.IsValid)
                            {
                                IPerson ftmPerson = _ftmDataService.People.Get(mergePerson.FTMPersonID);
                                if (ftmPerson != null)
                                {
                                    if (((int)mf.fact.Type.Info & 512) == 512)
                                    {
                                        if (KinshipRole.Match(MergeRecord.GetRole(mergePerson.RecordPersonID), "E"))
                                        {
                                            foreach (IRelationship relationship in _ftmDataService.People.Get(_ftmDataService.CurrentPerson).GetRelationships(false))
                                            {
                                                if (EqualityComparer<IPerson>.Default.Equals(relationship.Primary, ftmPerson) || EqualityComparer<IPerson>.Default.Equals(relationship.Secondary, ftmPerson))
                                                {
                                                    hostFact = relationship.Facts.GetPreferred(mf.fact.Type.ID);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        hostFact = ftmPerson.Facts.GetPreferred(mf.fact.Type.ID);
                                    }
                                }
                            }
                            else
                            {
                                hostFact = null;
                            }

                            // The merge action decides where the incoming fact appears. Alternate
                            // puts it in alternateFact with the host fact as preferred, and
                            // Preferred swaps the two. Replace shows only the incoming fact as
                            // preferred and leaves alternate empty. Any other action shows just
                            // the host fact. A missing host fact always renders as an empty
                            // string.
                            switch (MergeFact.GetMergeAction(mf.flag))
                            {
                                case MergeFlag.Alternate:
                                    xmlAlternateFactElement.InnerText = mf.fact.ToString();
                                    xmlPreferredFactElement.InnerText = hostFact == null ? "" : hostFact.ToString();
                                    break;
                                case MergeFlag.Preferred:
                                    xmlPreferredFactElement.InnerText = mf.fact.ToString();
                                    xmlAlternateFactElement.InnerText = hostFact == null ? "" : hostFact.ToString();
                                    break;
                                case MergeFlag.Replace:
                                    xmlPreferredFactElement.InnerText = mf.fact.ToString();
                                    break;
                                default:
                                    xmlPreferredFactElement.InnerText = hostFact == null ? "" : hostFact.ToString();
                                    break;
                            }

                            xmlFactElement.AppendChild(xmlPreferredFactElement);
                            xmlFactElement.AppendChild(xmlAlternateFactElement);
                            xmlMergePersonElement.AppendChild(xmlFactElement);
                        }
                    }

                    xmlMergePeopleElement.AppendChild(xmlMergePersonElement);
                }
            }

            // The people loop has already built mergePeople, so it is attached under record here,
            // before media and notes. That gives the order mergePeople, mediaItems, notes.
            var xmlRoot = xmlDoc.CreateElement("root");

            var xmlRecordElement = xmlDoc.CreateElement("record");
            xmlRoot.AppendChild(xmlRecordElement);
            xmlRecordElement.AppendChild(xmlMergePeopleElement);

            // Each media item gets a thumbnail written to a new temp file, and that file's path
            // goes into the XML for the transform to reference.
            if (mediaList.Count > 0)
            {
                XmlElement xmlMediaItems = xmlDoc.CreateElement("mediaItems");
                xmlMediaItems.SetAttribute("count", mediaList.Count.ToString());
                Dictionary<string, int> fileNames = new Dictionary<string, int>();
                foreach (IMedia m in mediaList)
                {
                    string path = Path.GetTempFileName();

                    // Any failure for a single item, whether loading, saving or naming, drops that
                    // item from mediaItems, and the loop carries on with the next one.
                    try
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The lazily loaded thumbnail is re-encoded as JPEG into memory and
                            // read back, then copied into a new Bitmap before CreateThumbnail is
                            // called with 50.
                            Image origImg = await m.LazyThumbnail(_mergeRecord.ThumbnailManager);
                            origImg.Save(ms, ImageFormat.Jpeg);
                            ms.Position = 0;
                            using (var sourceImage = Image.FromStream(ms))
                            using (var ahiImage = new Bitmap(sourceImage))
                            {
                                using (var thumbnail = ImageUtils.CreateThumbnail(ahiImage, 50))
                                {
                                    thumbnail.Save(path);
                                }
                            }
                        }

                        XmlElement xmlMediaItem = xmlDoc.CreateElement("mediaItem");
                        IMedia existingMedia = null;
                        if (m.PID.IsValid)
                        {
                            // An item whose valid PID matches a media item already in the tree
                            // counts as existing, and its name attribute is written as empty.
                            existingMedia = _ftmDataService.Media.Find(tempM => m.PID == tempM.PID);
                        }
                        // The suggested name is made unique against the media directory, but two
                        // incoming items can still receive the same suggestion, so fileNames
                        // counts repeats within this summary.
                        string suggestedName = GetSuggestedFileName(m.Filename);
                        string ext = Path.GetExtension(m.Filename);

                        // Example: the first "photo" is stored with 0. A second "photo" raises the
                        // count to 1 and, having no "(n)", becomes "photo(1)"; a third becomes
                        // "photo(2)". A repeated "scan(2)" has its last "(2)" bumped to "scan(3)".
                        // Keys stay as the original suggestions.
                        if (fileNames.ContainsKey(suggestedName))
                        {
                            fileNames[suggestedName] = fileNames[suggestedName] + 1;
                            Regex suggestNumberMatch = new Regex(@"\([0-9]+?\)");
                            var foundMatches = suggestNumberMatch.Matches(suggestedName);
                            if (foundMatches.Count > 0)
                            {
                                var match = foundMatches[foundMatches.Count - 1];
                                var num = Convert.ToInt32(match.Value.Substring(1, match.Value.Length - 2));
                                // Replace swaps every occurrence of the matched text, not only the
                                // last one.
                                suggestedName = suggestedName.Replace(match.Value, string.Format("({0})", num + 1));
                            }
                            else
                            {
                                suggestedName = string.Format("{0}({1})", suggestedName, fileNames[suggestedName]);
                            }

                        }
                        else
                            fileNames.Add(suggestedName, 0);

                        // The new name, with the original extension kept, is written onto the
                        // media object itself, so the rename lasts beyond this summary.
                        m.Filename = string.Format("{0}{1}", suggestedName, ext);


                        xmlMediaItem.SetAttribute("name", existingMedia == null ? m.Filename : "");
                        xmlMediaItem.SetAttribute("id", m.ID.ToString());
                        xmlMediaItem.SetAttribute("path", path);

                        xmlMediaItems.AppendChild(xmlMediaItem);
                    }
                    catch
                    {
                    }
                }
                xmlRecordElement.AppendChild(xmlMediaItems);
            }
            // Each note's RTF is loaded into a RichTextBox to extract its plain text, and the note
            // type goes in as its ToString text.
            if ((noteList.Count > 0))
            {
                var xmlNotes = xmlDoc.CreateElement("notes");

                foreach (INote note in noteList)
                {
                    var xmlNote = xmlDoc.CreateElement("note");
                    var xmlNoteText = xmlDoc.CreateElement("text");

                    using (var rtb = new RichTextBox())
                    {
                        rtb.Rtf = note.Text;
                        xmlNoteText.InnerText = rtb.Text;
                    }
                    var xmlNoteType = xmlDoc.CreateElement("type");
                    xmlNoteType.InnerText = note.Type.ToString();

                    xmlNote.AppendChild(xmlNoteText);
                    xmlNote.AppendChild(xmlNoteType);
                    xmlNotes.AppendChild(xmlNote);
                }
                xmlRecordElement.AppendChild(xmlNotes);
            }

            // The root is attached last. The transformer is then given the root's InnerXml, which
            // is the record element without the root wrapper.
            xmlDoc.AppendChild(xmlRoot);

            resultString = "";
            string transform = TranslateXSLT();
            // When the out string comes back empty, the method's return value is used instead of
            // it.
            string result = XMLTransformer.Transform(xmlDoc.DocumentElement.InnerXml, transform, out resultString);
            if (String.IsNullOrEmpty(resultString))
            {
                return result;
            }
            return resultString;
        }

        /// <summary>
        /// A bare file name is first placed in the media directory, so the uniqueness check runs
        /// against that folder. Only the resulting name, without folder or extension, is returned.
        /// </summary>
        private string GetSuggestedFileName(string filename)
        {
            if (String.IsNullOrEmpty(Path.GetDirectoryName(filename)))
            {
                filename = Path.Combine(_ftmDataService.MediaDirectory, filename);
            }

            return Path.GetFileNameWithoutExtension(DownloadMediaHelper.GetUniqueFilename(filename));
        }

        /// <summary>
        /// Fills the numbered placeholders of the webMergeSummary resource with nine localized
        /// strings in the order of args, from {0} for preferred information to {8} for the
        /// source-will-be-linked-to text. If String.Format throws, for example on a stray brace,
        /// the error is shown in a message box and the raw template is returned.
        /// </summary>
        private String TranslateXSLT()
        {
            object[] args = {
                                FTM.Shared.GlobalStrings.PreferredInformation, 
                                FTM.Shared.GlobalStrings.AlternateInformation,
                                FTM.Shared.GlobalStrings.MediaItemsHeading, 
                                FTM.Shared.GlobalStrings.NewMediaItems,  
                                FTM.Shared.GlobalStrings.Notes, 
                                FTM.Shared.GlobalStrings.New,
                                FTM.Shared.GlobalStrings.NoteColon,
                                FTM.Shared.GlobalStrings.SkippedIndividualsFoundInWebSearch,
                                FTM.Shared.GlobalStrings.SourceWillBeLinkedTo

                             };
            try
            {
                string xsltTemplate = FTM.Research.Properties.Resources.webMergeSummary;
                return String.Format(xsltTemplate, args);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            return FTM.Research.Properties.Resources.webMergeSummary;
        }

        /// <summary>
        /// Write-only setter that forwards to the manager, so MergeRecord must be set first.
        /// </summary>
        public bool MergeMedia
        {
            set
            {
                _webMergeManager.MergeMedia = value;
            }
        }

        public bool MergeNotes
        {
            set
            {
                _webMergeManager.MergeNotes = value;
            }
        }

        /// <summary>
        /// Runs the merge inside a modal progress dialog owned by the view, then calls NotifyMerge
        /// for every citation of every changed person. An exception from either step makes the
        /// result false.
        /// </summary>
        internal bool PerformMerge()
        {
            bool success = true;
            try
            {


                using (Views.WebMergeProgressDialog progressDlg = new Views.WebMergeProgressDialog(_webMergeManager))
                {
                    progressDlg.ShowDialog(View as IWin32Window);
                }

                foreach (var keyValue in _webMergeManager.ChangedPeople)
                {
                    foreach (var citation in keyValue.Value)
                    {
                        NotifyMerge(citation, keyValue.Key);
                    }
                }
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Sets the person's ExternalID from the work item's GetPersonAmtId lookup. Any exception,
        /// including a failed search service lookup, is swallowed, so a failure here leaves
        /// ExternalID unchanged.
        /// </summary>
        private void NotifyMerge(ICitation citation, IPerson person)
        {
            try
            {
                var _searchService = this.WorkItem.Services.Get<FTM.Services.Research.ISearchService>(true);
                person.ExternalID = this.WorkItem.GetPersonAmtId(person);
            }
            catch
            {

            }
        }

        internal IRelationship GetMostLikelyRelationship(IPerson mergePerson)
        {
            return _webMergeManager.MostLikelyRelationship(mergePerson);
        }

        internal IPerson GetMostLikelyPerson(IPerson mergePerson)
        {
            return _webMergeManager.MostLikelyPerson(mergePerson);
        }

        /// <summary>
        /// Write-only setter that forwards to the manager; GetSelectPersonPanel also sets it when
        /// the tree focus person has no sex recorded.
        /// </summary>
        internal Sex FocusPersonSex
        {
            set
            {
                _webMergeManager.FocusPersonSex = value;
            }
        }

        /// <summary>
        /// Starts from the tree's master sources and appends the master of each record citation
        /// that has one. Entries are appended without any duplicate check.
        /// </summary>
        internal IList<IMasterSource> GetMasterSources()
        {
            IList<IMasterSource> masterSources = _ftmDataService.MasterSources.GetAll();
            foreach (ICitation cit in MergeRecord.Citations.GetAll())
            {
                if (cit.Master != null)
                {
                    masterSources.Add(cit.Master);
                }
            }
            return masterSources;
        }

        /// <summary>
        /// Same pattern as GetMasterSources, appending the repository of each citation master that
        /// has one.
        /// </summary>
        internal IList<IRepository> GetRepositories()
        {
            IList<IRepository> repositories = _ftmDataService.Repositories.GetAll();
            foreach (ICitation cit in MergeRecord.Citations.GetAll())
            {
                if (cit.Master != null && cit.Master.Repository != null)
                {
                    repositories.Add(cit.Master.Repository);
                }
            }
            return repositories;
        }

        /// <summary>
        /// Builds list rows grouped by role. The "I" row comes first and shows the record focus
        /// person's name, followed by parents ("F" or "M"), spouses ("E") and children ("C"), each
        /// group in record order. People with any other role get no row.
        /// </summary>
        internal List<ListViewItem> SetupListViewItems()
        {
            List<ListViewItem> items = new List<ListViewItem>();
            IList<ListViewItem> parents = new List<ListViewItem>();
            IList<ListViewItem> spouses = new List<ListViewItem>();
            IList<ListViewItem> children = new List<ListViewItem>();

            foreach (IPerson mergePerson in _mergeRecord.People.GetAll())
            {
                string role = _mergeRecord.GetRole(mergePerson.ID);
                if (role.Equals("I"))
                {
                    items.Add(View.SetupPersonListViewItem(_mergeRecord.FocusPerson.Name.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Individual));
                }
                else if (role.Equals("F") || role.Equals("M"))
                {
                    parents.Add(View.SetupPersonListViewItem(mergePerson.Name.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Parents));
                }
                else if (role.Equals("E"))
                {
                    // An "E" person is listed when their name differs from the unknown-name
                    // string, or when any of their clans has a fact with non-empty text.
                    bool hasFacts = mergePerson.Name.ToString() != FTM.Shared.GlobalStrings.PersonNameUnknown;
                    if (!hasFacts)
                    {
                        foreach (Clan clan in _mergeRecord.GetClans(mergePerson.ID))
                        {
                            foreach (IFact f in clan.Facts.GetAll())
                            {
                                if (!String.IsNullOrEmpty(f.ToString()))
                                {
                                    hasFacts = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (hasFacts)
                    {
                        spouses.Add(View.SetupPersonListViewItem(mergePerson.Name.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Spouses));
                    }
                }
                else if (role.Equals("C"))
                {
                    children.Add(View.SetupPersonListViewItem(mergePerson.Name.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Children));
                }
            }


            items.AddRange(parents);
            items.AddRange(spouses);
            items.AddRange(children);
            return items;

        }

        /// <summary>
        /// Lists tree people the merge person could be matched with for the role. "F" takes the
        /// Primary of each parent relationship and "M" the Secondary, skipping nulls. "E" takes the
        /// focus person's partners and "C" the children. The result is sorted by
        /// PersonNameComparer("G").
        /// </summary>
        internal List<IPerson> GetPossiblePeople(IPerson currentMergePerson, string role)
        {
            List<IPerson> people = new List<IPerson>();

            if (KinshipRole.Match(role, "F"))
            {
                foreach (IRelationship relationship in _ftmFocusPerson.GetParents())
                {
                    if (relationship.Primary != null)
                    {
                        people.Add(relationship.Primary);
                    }
                }
            }
            else if (KinshipRole.Match(role, "M"))
            {
                foreach (IRelationship relationship in _ftmFocusPerson.GetParents())
                {
                    if ((relationship.Secondary != null))
                    {
                        people.Add(relationship.Secondary);
                    }
                }
            }
            else if (KinshipRole.Match(role, "E"))
            {
                foreach (IRelationship relationship in _ftmFocusPerson.GetRelationships(false))
                {
                    // For "E", the partner is whichever side of the relationship is not the focus
                    // person, and a missing side is skipped.
                    if (EqualityComparer<IPerson>.Default.Equals(relationship.Primary, _ftmFocusPerson))
                    {
                        if (relationship.Secondary != null)
                        {
                            people.Add(relationship.Secondary);
                        }
                    }
                    else
                    {
                        if (relationship.Primary != null)
                        {
                            people.Add(relationship.Primary);
                        }
                    }
                }
            }
            else if (KinshipRole.Match(role, "C"))
            {
                foreach (IChild child in _ftmFocusPerson.GetChildren())
                {
                    people.Add(child.Person);
                }
            }
            people.Sort(new PersonNameComparer("G"));
            return people;
        }

        /// <summary>
        /// Builds the person-selection panel for one record person. When the tree focus person's
        /// sex is NotSpecified, the record focus person's sex is used for the panel and also pushed
        /// to the manager.
        /// </summary>
        internal SelectMergePerson GetSelectPersonPanel(PersonID currentPersonID)
        {
            IPerson mergePerson = _mergeRecord.People.Get(currentPersonID);
            string mergeRole = _mergeRecord.GetRole(currentPersonID);
            Sex sex = _ftmFocusPerson.Sex;
            if (sex == Sex.NotSpecified)
            {
                sex = _mergeRecord.FocusPerson.Sex;
                _webMergeManager.FocusPersonSex = sex;
            }
            SelectMergePerson panel = new SelectMergePerson(_ftmFocusPerson, sex, mergePerson, mergeRole);

            panel.AvailablePeople = GetPossiblePeople(mergePerson, mergeRole);
            panel.AvailableRelationships = GetPossibleRelationships(mergePerson, mergeRole);
            IRelationship closestRelationship = GetMostLikelyRelationship(mergePerson);
            MergePersonOption option = GetMergeOption(currentPersonID);

            // Merge preselects the chosen tree person, while New and Ignore preselect the most
            // likely person. For Merge and Ignore the closest relationship is preselected: an
            // object of exactly type Relationship counts as new and its ID is cast to int, and any
            // other type counts as an existing tree relationship. New restores the stored choice,
            // preferring a valid tree relationship ID.
            switch (option)
            {
                case MergePersonOption.Merge:
                    panel.FTMPerson = GetSelectedFTMPerson(mergePerson.ID);
                    if (closestRelationship != null)
                    {
                        if (closestRelationship.GetType().Equals(typeof(Relationship)))
                        {
                            panel.NewRelationshipID = (int)closestRelationship.ID;
                        }
                        else
                        {
                            panel.FTMRelationshipID = closestRelationship.ID;
                        }
                    }
                    break;
                case MergePersonOption.New:
                    panel.FTMPerson = GetMostLikelyPerson(mergePerson);
                    if (GetSelectedFtmRelationshipID(mergePerson.ID).IsValid)
                    {
                        panel.FTMRelationshipID = GetSelectedFtmRelationshipID(mergePerson.ID);
                    }
                    else
                    {
                        panel.NewRelationshipID = GetSelectedNewRelationshipID(mergePerson.ID);
                    }
                    break;
                case MergePersonOption.Ignore:
                    panel.FTMPerson = GetMostLikelyPerson(mergePerson);
                    if (closestRelationship != null)
                    {
                        if (closestRelationship.GetType().Equals(typeof(Relationship)))
                        {
                            panel.NewRelationshipID = (int)closestRelationship.ID;
                        }
                        else
                        {
                            panel.FTMRelationshipID = closestRelationship.ID;
                        }
                    }
                    break;
            }
            panel.MergeOption = option;
            return panel;
        }

        /// <summary>
        /// Lists tree relationships that have an open slot for the role. "F" takes parent
        /// relationships lacking a Primary, "M" those lacking a Secondary, "E" the focus person's
        /// relationships whose other partner is missing, and "C" all of them. Relationships from
        /// GetInverseFtmRelationships are then removed, and the manager's new relationships are
        /// appended.
        /// </summary>
        private List<IRelationship> GetPossibleRelationships(IPerson currentMergePerson, string role)
        {
            List<IRelationship> relationships = new List<IRelationship>();
            if (KinshipRole.Match(role, "F"))
            {
                foreach (IRelationship relationship in _ftmFocusPerson.GetParents())
                {
                    if (relationship.Primary == null)
                    {
                        relationships.Add(relationship);
                    }
                }
            }
            else if (KinshipRole.Match(role, "M"))
            {
                foreach (IRelationship relationship in _ftmFocusPerson.GetParents())
                {
                    if (relationship.Secondary == null)
                    {
                        relationships.Add(relationship);
                    }

                }
            }
            else if (KinshipRole.Match(role, "E"))
            {
                foreach (IRelationship relationship in _ftmFocusPerson.GetRelationships(false))
                {
                    if ((EqualityComparer<IPerson>.Default.Equals(relationship.Primary, _ftmFocusPerson) && relationship.Secondary == null ||
                                        (EqualityComparer<IPerson>.Default.Equals(relationship.Secondary, _ftmFocusPerson) && relationship.Primary == null)))
                    {
                        relationships.Add(relationship);
                    }
                }
            }
            else if (KinshipRole.Match(role, "C"))
            {
                foreach (IRelationship relationship in _ftmFocusPerson.GetRelationships(false))
                {
                    relationships.Add(relationship);
                }
            }

            foreach (IRelationship previousRelationship in GetInverseFtmRelationships(currentMergePerson.ID, role))
            {
                if (relationships.Contains(previousRelationship))
                {
                    relationships.Remove(previousRelationship);
                }
            }

            foreach (IRelationship newRelationship in GetNewRelationships(currentMergePerson.ID, role))
            {
                relationships.Add(newRelationship);
            }


            return relationships;
        }

        /// <summary>
        /// Media can come from the record focus person and from the first citation, the latter only
        /// when that citation has a master. When neither source can attach, only the completion
        /// message is shown.
        /// </summary>
        internal void PerformMediaMerge()
        {
            IMediaContainer toMC = _ftmFocusPerson as IMediaContainer;
            IMediaContainer fromMC = _mergeRecord.FocusPerson as IMediaContainer;
            bool canAttachNormalMedia = _mergeRecord.FocusPerson != null && _webMergeManager.CanAttachMedia(fromMC, toMC);
            ICitation citation = _mergeRecord.Citations.GetAll().FirstOrDefault();
            IMediaContainer fromMCCitations = citation != null && citation.Master != null ? citation as IMediaContainer : null;

            // The non-short-circuit | makes CanAttachMedia run for the citation container even
            // when the person check has already returned true.
            if (canAttachNormalMedia | _webMergeManager.CanAttachMedia(fromMCCitations, toMC))
            {
                Exception failure = null;
                try
                {
                    // The dialog runs the attach work: person media first, then citation media,
                    // then DoComplete.
                    using (Views.WebMergeProgressDialog progressDlg = new Views.WebMergeProgressDialog(_webMergeManager, () =>
                    {
                        try
                        {
                            if (_mergeRecord.FocusPerson != null)
                            {
                                _webMergeManager.AttachMedia(fromMC, toMC, true);
                            }

                            if (fromMCCitations != null)
                            {
                                _webMergeManager.AttachMedia(citation as IMediaContainer, _ftmFocusPerson as IMediaContainer, true);
                            }
                            _webMergeManager.DoComplete();
                        }
                        catch (Exception e)
                        {
                            // the action runs on the thread pool: its failure is kept for the message below
                            failure = e;
                            throw;
                        }
                    }))
                    {
                        progressDlg.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    // An exception coming out of the dialog also lands in failure. In either case
                    // its message is shown and the completion message is skipped.
                    failure = e;
                }
                if (failure != null)
                {
                    MessageBox.Show(failure.Message);
                    return;
                }
            }
            MessageBox.Show(FTM.Shared.GlobalStrings.MergeComplete2);
        }

        /// <summary>
        /// Creates the media directory if needed and copies the file there under its bare name,
        /// overwriting any file with the same name. The source is deleted only when it sits
        /// directly in the temp folder. A failure after the copy, such as in the delete, is
        /// ignored, and a failed copy rethrows.
        /// </summary>
        internal string CopyToMediaDirectory(string FilePath)
        {
            if (!Directory.Exists(_ftmDataService.MediaDirectory))
            {
                Directory.CreateDirectory(_ftmDataService.MediaDirectory);
            }
            var destPath = Path.Combine(_ftmDataService.MediaDirectory, Path.GetFileName(FilePath));
            bool copied = false;
            try
            {
                File.Copy(FilePath, destPath, true);
                copied = true;
                // GetTempPath ends with a separator, so GetDirectoryName of it yields the temp
                // folder itself; for example "C:\Temp\" gives "C:\Temp", matching the folder of
                // "C:\Temp\a.jpg".
                if (Path.GetDirectoryName(FilePath) == Path.GetDirectoryName(Path.GetTempPath()))
                {
                    File.Delete(FilePath);
                }
            }
            catch
            {
                if (!copied)
                {
                    throw;
                }
            }
            return destPath;

        }

        /// <summary>
        /// Runs only when the record has a focus person. Each record note is appended to the tree
        /// note of the same type after two line breaks, or becomes a new note when no such note
        /// exists. The method ends with the completion message.
        /// </summary>
        internal void PerformNotesMerge()
        {
            if (_mergeRecord.FocusPerson != null)
            {
                INoteContainer hostNoteContainer = _ftmFocusPerson as INoteContainer;
                foreach (INote fromNote in (_mergeRecord.FocusPerson as INoteContainer).Notes.GetAll())
                {
                    INote toNote = hostNoteContainer.Notes.Find(fromNote.Type);
                    if (toNote != null)
                    {
                        // The incoming formatting is carried over through Copy and Paste on the
                        // clipboard, so the user's clipboard contents are saved first and put back
                        // afterwards.
                        IDataObject saveClipboard = Clipboard.GetDataObject();
                        RichTextBox combinedNotes = new RichTextBox();
                        try
                        {
                            // Text that cannot be loaded as RTF falls back to plain text, so a
                            // malformed note still merges.
                            combinedNotes.Rtf = toNote.Text;
                        }
                        catch //failing in setting rtf in the combined notes should not throw an exception to top level
                        {
                            combinedNotes.Text = toNote.Text;
                        }
                        combinedNotes.AppendText("\n\n");
                        // Collapses the selection to the end of the text, so Paste inserts after
                        // the separator rather than replacing anything.
                        combinedNotes.Select(combinedNotes.TextLength, 0);

                        RichTextBox temp = new RichTextBox();
                        try
                        {
                            temp.Rtf = fromNote.Text;
                        }
                        catch //failing in setting rtf in the incoming note should not throw an exception to top level
                        {
                            temp.Text = fromNote.Text;
                        }
                        temp.SelectAll();
                        temp.Copy();
                        combinedNotes.Paste();
                        temp.Dispose();
                        Clipboard.SetDataObject(saveClipboard);
                        // The combined RTF replaces the tree note's text, and PersonNotesChanged
                        // is then published with that note.
                        toNote.Text = combinedNotes.Rtf;
                        combinedNotes.Dispose();
                        PersonNoteChanged.Raise(this, new EventArgs<INote>(toNote));
                    }
                    else
                    {
                        // A new note is created from the incoming note's data, and
                        // PersonNotesAdded is published with it.
                        INote newNote = hostNoteContainer.Notes.Create(new NoteData(fromNote));
                        PersonNoteAdded.Raise(this, new EventArgs<INote>(newNote));

                    }
                }
                MessageBox.Show(FTM.Shared.GlobalStrings.MergeComplete2);

            }
        }

        /// <summary>
        /// Global topics raised by PerformNotesMerge for notes it changed or added.
        /// </summary>
        [EventPublication("PersonNotesChanged", PublicationScope.Global)]
        public event EventHandler<EventArgs<INote>> PersonNoteChanged;
        [EventPublication("PersonNotesAdded", PublicationScope.Global)]
        public event EventHandler<EventArgs<INote>> PersonNoteAdded;

        /// <summary>
        /// Renames an incoming media item and sets its caption to the same text. Only the first
        /// rename of each ID stores the original filename.
        /// </summary>
        internal void RenameMediaFilename(MediaID mediaID, string filename)
        {
            IMedia media = GetMedia().FirstOrDefault(m => m.ID == mediaID);
            if (media != null)
            {
                if (!changedFiles.ContainsKey(mediaID))
                {
                    changedFiles.Add(mediaID, media.Filename);
                }
                media.Filename = filename;
                media.Caption = filename;
            }
        }

        /// <summary>
        /// Restores the stored original filename of every record media item that was renamed.
        /// Captions set by RenameMediaFilename are left as they are, and changedFiles keeps its
        /// entries.
        /// </summary>
        internal void UndoFileRenames()
        {
            foreach (IMedia media in GetMedia())
            {
                if (changedFiles.ContainsKey(media.ID))
                {
                    media.Filename = changedFiles[media.ID];
                }
            }
        }

        /// <summary>
        /// Opens the source editor on copies of the citation, master and repository data, with the
        /// tree and record lists for choosing. The citation itself changes only when the dialog
        /// returns OK.
        /// </summary>
        internal ICitation EditCitation(ICitation citation)
        {
            CitationData citationData = new CitationData(citation) { Info = citation.Info, Url = citation.Url };
            MasterSourceData masterSourceData = citation.Master != null ? new MasterSourceData(citation.Master) : null;
            RepositoryData repositoryData = citation.Master != null && citation.Master.Repository != null ?
                new RepositoryData(citation.Master.Repository) : null;

            EditSourceInfo form = new EditSourceInfo(citationData, masterSourceData, repositoryData);
            form.Repositories = GetRepositories();
            form.MasterSources = GetMasterSources();
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                citation.CitationText = form.ResultCitation.CitationText;
                citation.Location = form.ResultCitation.Location;
                citation.Info = form.ResultCitation.Info;
                citation.Url = form.ResultCitation.Url;
                // With no current master, a chosen master source is wrapped in a new Source.
                // Clearing the choice removes the master. Otherwise the master becomes the list
                // entry with the chosen ID, which is null when no entry matches.
                if (citation.Master == null && form.SelectedMasterSource != null)
                {
                    citation.Master = new Source(form.SelectedMasterSource);
                }
                else if (form.SelectedMasterSource == null)
                {
                    citation.Master = null;
                }
                else
                {
                    var masterSources = GetMasterSources();
                    citation.Master = masterSources.FirstOrDefault(ms => form.SelectedMasterSource.ID == ms.ID);
                }
            }
            return citation;
        }
    }
}
