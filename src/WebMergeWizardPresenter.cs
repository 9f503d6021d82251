/*
 * Drives the wizard that merges an online search record into the open tree, and hands most person
 * and relationship decisions to a WebMergeManager. The manager is built each time MergeRecord is
 * assigned, so IsStickyNoteMerge and MergeRecordProviderID must be set first, and every method
 * that uses the manager must come after that assignment. The view asks this presenter for list
 * items, person-selection panels and fact controls for each record person, and sends the user's
 * choices back to the manager through the delegating methods. It then builds an HTML summary by
 * filling a localized XSLT with XML that describes people, facts, media and notes. PerformMerge,
 * PerformMediaMerge and PerformNotesMerge apply the merge and raise event-broker publications so
 * other views refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using FTM.Research.Views;
using FTM.Services;
using FTM.Shared;
using FTM.Shared.Controls.ImageProcessing;
using FTM.Shared.Controls.ResearchService;
using FTM.Shared.Services;
using FTM.UI.Common;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using Sync.ATM3;
using Manager2IntegralID = TaldaTor.Shared.Manager2IntegralID;
using WorkItemExtensions = FTM.UI.Common.WorkItemExtensions;

namespace FTM.Research
{
	/// <summary>
	/// Presenter for the merge wizard view; it holds the tree-side focus person and the record
	/// being merged.
	/// </summary>
	public class WebMergeWizardPresenter : Presenter<IWebMergeWizard>
	{
		private IDataService _ftmDataService;
		/// <summary>
		/// Read once in the constructor from the data service's CurrentPerson, so later changes to
		/// the current person do not reach this presenter.
		/// </summary>
		private IPerson _ftmFocusPerson;
		/// <summary>
		/// Null until MergeRecord is first assigned; replaced with a new manager on every
		/// assignment.
		/// </summary>
		private WebMergeManager _webMergeManager;
		private Record _mergeRecord;
		/// <summary>
		/// A value of 1 makes the MergeRecord setter fill in missing citation URLs.
		/// </summary>
		private int _mergeRecordProviderID;
        /// <summary>
        /// Only read when MergeRecord builds the manager, so a change made after that does not
        /// reach the current manager.
        /// </summary>
        private bool _isSNMerge;

		/// <summary>
		/// The data service comes from dependency injection; the focus person is resolved from its
		/// current person ID.
		/// </summary>
		public WebMergeWizardPresenter([ServiceDependency] IDataService dataManager)
		{
			_ftmFocusPerson = dataManager.People.Get(dataManager.CurrentPerson);
			_ftmDataService = dataManager;
		}

		[EventPublication("SourceCitationAdded")]
		public event EventHandler<EventArgs<ICitation>> SourceAdded;

		/// <summary>
		/// Subscribed to the manager's OnCitationAdded so that citations added during the merge are
		/// published as SourceCitationAdded.
		/// </summary>
		private void OnSourceAdded(ICitation citation)
		{
			SourceAdded.Raise(this, new EventArgs<ICitation>(citation));
		}

		[EventPublication("PersonSelected")]
		public event EventHandler<EventArgs<System.Tuple<IPerson, bool>>> PersonSelected;

		[EventPublication("PersonsChangedOutsideModel")]
        public event EventHandler<EventArgs<IEnumerable<(IPerson, HintProvideFlag)>>> PersonsChangedOutsideModel;

        /// <summary>
        /// A null person falls back to the tree focus person; nothing is raised if both are null.
        /// </summary>
        private void OnPersonAdded(IPerson person)
		{
			if (person == null) person = _ftmFocusPerson;
			if (person != null)
				PersonSelected?. Raise(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, true)));
		}

		[EventPublication("PlaceAdded")]
		public event EventHandler<EventArgs<IPlace>> PlaceAdded;

		/// <summary>
		/// Subscribed to the manager's OnPlaceAdded; null places are not published.
		/// </summary>
		private void OnPlaceAdded(IPlace place)
		{
			if (place != null)
				PlaceAdded?.Raise(this, new EventArgs<IPlace>(place));
		}

		[EventPublication("MediaAdded")]
		public event EventHandler<MediaEventArgs> MediaAdded;

		/// <summary>
		/// Publishes only non-empty media lists.
		/// </summary>
		private void OnMediaAdded(IList<IMedia> media)
		{
			if (media != null && media.Count > 0)
				MediaAdded?.Raise(this, new MediaEventArgs(media));
		}

		public IPerson FTMFocusPerson
		{
			get { return _ftmFocusPerson; }
		}

		public WebMergeManager WebMergeManager
		{
			get { return _webMergeManager; }
		}

		public Record MergeRecord
		{
			get { return _mergeRecord; }
			set
			{
				// Passing true makes the Composite UI service lookup throw when no locator service
				// is registered, rather than returning null.
				var locatorService = WorkItem.Services.Get<ILocatorService>(true);
				_webMergeManager = new WebMergeManager(_ftmDataService, locatorService, value, _isSNMerge);

				// Must be assigned before the citation URL step, because
				// GetUrlsForVeldaniaCitations reads _mergeRecord.
				_mergeRecord = value;
				if (MergeRecordProviderID == 1)
					GetUrlsForVeldaniaCitations();

				// Handlers are attached to each newly built manager so its place and citation
				// notifications are republished.
				_webMergeManager.OnPlaceAdded += OnPlaceAdded;
				_webMergeManager.OnCitationAdded += OnSourceAdded;
			}
		}

		public int MergeRecordProviderID
		{
			get { return _mergeRecordProviderID; }
			set { _mergeRecordProviderID = value; }
		}

		/// <summary>
		/// Gives URLs to record citations that have a valid PID but no URL. When the PID has two or
		/// fewer moniker parts, the GUID part of the record's own ID is appended first: a PID "a:b"
		/// becomes "a:b:&lt;guid&gt;". The URL is then resolved from the locator service.
		/// </summary>
		private void GetUrlsForVeldaniaCitations()
		{
			// get urls for any citations with IDs
			foreach (ICitation citation in _mergeRecord.Citations.GetAll())
			{

				if (citation.PID.IsValid && String.IsNullOrEmpty(citation.Url))
				{
                    if (GidHelper.GetRecordMonikerPartsCount(citation.PID.ToString()) <= 2) // need to add in record GUID from record GID
                    {
                        string dbname, dbpath, guid;
                        GidHelper.ParseRecordMoniker(_mergeRecord.ID.ToString(), out dbpath, out dbname, out guid);
                        citation.PID = (SourceID)String.Format("{0}:{1}", citation.PID.ToString(), guid);                        
                    }

					citation.Url = GetVeldaniaCitationUrl(citation.PID);
				}
			}
		}

		/// <summary>
		/// Asks the locator for the citation service endpoint, keyed by the UTF-8 bytes of the PID
		/// text, and returns an empty string when no endpoint is found.
		/// </summary>
		private string GetVeldaniaCitationUrl(SourceID pid)
		{
			string citationUrl = string.Empty;
			var locatorService = WorkItem.Services.Get<ILocatorService>();
			Endpoint fsEndpoint = locatorService.GetEndpoint(Location.Service_Citation, System.Text.Encoding.UTF8.GetBytes(pid.ToString()));
			if (fsEndpoint != null)
			{
				citationUrl = fsEndpoint.Location;
			}
			return citationUrl;
		}

		/// <summary>
		/// Builds one editor control for each displayable merge fact of a record person. It returns
		/// an empty list when the manager matched no tree person. Facts with blank text and
		/// ordination facts are skipped. The existing tree fact is the host's preferred fact of the
		/// same type, and the choice of control depends on whether that fact exists.
		/// </summary>
		internal List<System.Windows.Forms.UserControl> CreateMergeFactControls(PersonID mergePersonID)
		{
			IPerson hostPerson = _webMergeManager.GetMatchingHostPerson(mergePersonID);
			List<System.Windows.Forms.UserControl> mergeFactControls = new List<System.Windows.Forms.UserControl>();
			if (hostPerson != null)
			{
				var mergeFacts = _webMergeManager.GetMergeFacts(mergePersonID);
				foreach (MergeFact mergeFact in mergeFacts)
				{
					// some attributes are being returned with blank values.  don't display those facts
					if (!String.IsNullOrEmpty(mergeFact.fact.ToString()))
					{
						var factType = mergeFact.fact.Type;
						// special handling for ordination
						if (factType.ID != FactTypeID.OccupationOrdination)
						{
							// IDs of 1000 or above are record-side fact types and are mapped to
							// tree fact types. The mapping may return null, which leaves
							// existingFact null.
							if (factType.ID >= (FactTypeID)1000)
							{
								factType = WebMergeManager.mergeFactTypeToFtmFactType(_ftmDataService, factType);
							}

							IFact existingFact = null;

							if (factType != null)
							{
								// Marriage facts live on the couple's relationship rather than on
								// the person, so they are looked up only for a spouse-role person,
								// on the current person's relationship that includes the host.
								if ((factType.Info & FactTypeInfo.Marriage) == FactTypeInfo.Marriage)
								{
									// a spouse specific fact, need to look for the relationship fact for this spouse
									if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), "E"))
									{
										// Fetches the current person fresh from the data service
										// rather than using _ftmFocusPerson.
										foreach (var relationship in _ftmDataService.People.Get(_ftmDataService.CurrentPerson).GetRelationships(false))
										{
											if (EqualityComparer<IPerson>.Default.Equals(relationship.Primary, hostPerson) || EqualityComparer<IPerson>.Default.Equals(relationship.Secondary, hostPerson))
											{
												existingFact = relationship.Facts.GetPreferred(factType.ID);
												break;
											}
										}
									}
								}
								else
								{
									existingFact = hostPerson.Facts.GetPreferred(factType.ID);
								}
							}

							var ctrl = (UserControl) null;

							// With no existing fact, an identifier fact gets the identifier
							// control and every other fact gets the null-host control. A null
							// factType also takes the null-host path, because factType?.ID is then
							// null.
							if (existingFact == null)
							{
								if (factType?.ID == FactTypeID.ChangedIdentifier)
								{
									ctrl = new FileMergeFSIDFactCtrl(existingFact, mergeFact, _ftmDataService.CurrentPerson);
								}
								else
								{
									ctrl = new FileMergeNullHostFactCtrl(mergeFact, hostPerson.ID, true);
								}

							}
							else if (factType.ID == FactTypeID.ChangedIdentifier)
							{
								// An identifier that already matches the tree's text produces no
								// control at all.
								if (existingFact?.Text == mergeFact.fact.Text)
								{
									continue;
								}

								// The identifier control for a differing existing value is not
								// allowed to create an alternate fact.
								ctrl = new FileMergeFSIDFactCtrl(existingFact, mergeFact, _ftmDataService.CurrentPerson);
								((FileMergeFSIDFactCtrl) ctrl).AllowAlternateCreation = false;
							}
							else
							{
								// Any other existing fact gets the standard comparison control,
								// with its sync-conflict mode switched off.
								ctrl = new FileMergeFactCtrl(existingFact, mergeFact, _ftmDataService.CurrentPerson, true);
								if(ctrl is FileMergeFactCtrl fileMergeFactCtrl)
									fileMergeFactCtrl.SyncConflict = false;
							}
							mergeFactControls.Add(ctrl);
						}
					}
				}
			}
			return mergeFactControls;
		}

		/// <summary>
		/// Passed to the manager's constructor, so it must be set before MergeRecord.
		/// </summary>
		internal bool IsStickyNoteMerge
		{
			get { return _isSNMerge; }
			set { _isSNMerge = value; }
		}

		/// <summary>
		/// This method and the members down to MergeWithFtmPerson only forward to the manager. They
		/// fail if MergeRecord has not been assigned.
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
		/// Takes both an existing tree relationship ID and a new relationship ID;
		/// GetSelectPersonPanel fills only one of them, depending on which is valid.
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
		/// Without a record focus person, an empty Person stands in, so the notes lookup still has
		/// a container and yields no notes. Media always comes from the whole record, not only the
		/// focus person.
		/// </summary>
		internal async Task<string> GetMergeSummary(bool includeMedia, bool includeNotes)
		{
			IPerson focusPerson = null;
			if (_mergeRecord != null && _mergeRecord.FocusPerson != null)
				focusPerson = _mergeRecord.FocusPerson;
			else
				focusPerson = new Person(new PersonData());

			IList<IMedia> mediaList = new List<IMedia>();
			if (includeMedia)
				mediaList = GetMedia();

			IList<INote> noteList = new List<INote>();
			if (includeNotes)
				noteList = (focusPerson as INoteContainer).Notes.GetAll();

			return await GetMergeSummary(mediaList, noteList);
		}

		private IList<IMedia> GetMedia()
		{
			return _mergeRecord.Media.GetAll();
		}

		/// <summary>
		/// Searches the record's media linearly and returns an empty string when no item has the
		/// ID.
		/// </summary>
		public string GetMediaFilename(MediaID mediaID)
		{
			string filename = "";
			var mediaList = GetMedia();
			foreach (var media in mediaList)
			{
				if (mediaID == media.ID)
				{
					filename = media.Filename;
					break;
				}
			}

			return filename;
		}

		/// <summary>
		/// Builds XML shaped as root/record with mergePeople, optional mediaItems and optional
		/// notes, then transforms it with the localized summary XSLT. For media, it also writes
		/// 50-pixel thumbnails to temp files and renames the record's media items, so calling it
		/// changes the record.
		/// </summary>
		internal async Task<string> GetMergeSummary(IList<IMedia> mediaList, IList<INote> noteList)
		{
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			XmlElement xmlMergePeople = xmlDoc.CreateElement("mergePeople");
			foreach (var mergePerson in _webMergeManager.GetMergeList())
			{
				string personRole = _mergeRecord.GetRole(mergePerson.RecordPersonID);
				// People whose role matches the empty role code are left out of the summary.
				if (!KinshipRole.Match(personRole, ""))
				{
					XmlElement xmlPerson;

					XmlElement xmlRelationship = xmlDoc.CreateElement("relationship");
					string displayRole = KinshipFormatInfo.Default.Format(null, personRole, null);
					if (mergePerson.Action != MergePersonOption.Ignore)
					{
						xmlPerson = xmlDoc.CreateElement("mergePerson");
						// The role label is title-cased with the current thread's culture.
						xmlRelationship.InnerText = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(displayRole);
					}
					else
					{
						// Ignored people appear only when they still carry merge facts, and are
						// then listed as skipped with their role and record name.
						if (mergePerson.MergeFacts.Count == 0)					
							continue;			
						
						xmlPerson = xmlDoc.CreateElement("skippedPerson");
						xmlRelationship.InnerText = String.Format("{0} - {1}", Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(displayRole), _mergeRecord.People.Get(mergePerson.RecordPersonID).Name);
					}

					xmlPerson.AppendChild(xmlRelationship);

					foreach (MergeFact mergeFact in mergePerson.MergeFacts)
					{
						if (mergeFact.fact.Type.ID != FactTypeID.OccupationOrdination)
						{
							XmlElement xmlFact = xmlDoc.CreateElement("fact");
							XmlElement xmlFactName = xmlDoc.CreateElement("factName");
							xmlFactName.InnerText = mergeFact.fact.Type.Label;
							xmlFact.AppendChild(xmlFactName);

							XmlElement xmlPreferredFact = xmlDoc.CreateElement("preferredFact");
							XmlElement xmlAlternateFact = xmlDoc.CreateElement("alternateFact");

							IFact ftmFact = null;
							// The tree-side fact is found the same way as in
							// CreateMergeFactControls: on the spouse relationship for marriage
							// facts, otherwise on the person.
							if (mergePerson.FTMPersonID.IsValid)
							{
								IPerson ftmPerson = _ftmDataService.People.Get(mergePerson.FTMPersonID);
								var factType = mergeFact.fact.Type;
								if (factType.ID >= FactTypeID.FirstCustomFactType)
									factType = WebMergeManager.mergeFactTypeToFtmFactType(_ftmDataService, factType);
								if (ftmPerson != null && factType != null)
								{

									if ((factType.Info & FactTypeInfo.Marriage) == FactTypeInfo.Marriage)
									{
										// a spouse specific fact, need to look for the relationship fact for this spouse
										if (KinshipRole.Match(MergeRecord.GetRole(mergePerson.RecordPersonID), "E"))
										{
											foreach (var relationship in _ftmDataService.People.Get(_ftmDataService.CurrentPerson).GetRelationships(false))
											{
												if (EqualityComparer<IPerson>.Default.Equals(relationship.Primary, ftmPerson) || EqualityComparer<IPerson>.Default.Equals(relationship.Secondary, ftmPerson))
												{
													ftmFact = relationship.Facts.GetPreferred(factType.ID);
													break;
												}
											}
										}
									}
									else
									{
										ftmFact = ftmPerson.Facts.GetPreferred(factType.ID);
									}
								}
							}
							else
							{
								ftmFact = null;
							}

							// Fills the two columns by merge action. Alternate keeps the tree fact
							// preferred and shows the record fact as the alternate. Preferred
							// swaps the two. Replace shows only the record fact. Any other action
							// shows only the tree fact.
							switch (MergeFact.GetMergeAction(mergeFact.flag))
							{
								case MergeFlag.Alternate:
									xmlAlternateFact.InnerText = mergeFact.fact.ToString();
									xmlPreferredFact.InnerText = ftmFact == null ? "" : ftmFact.ToString();
									break;
								case MergeFlag.Preferred:
									xmlPreferredFact.InnerText = mergeFact.fact.ToString();
									xmlAlternateFact.InnerText = ftmFact == null ? "" : ftmFact.ToString();
									break;
								case MergeFlag.Replace:
									xmlPreferredFact.InnerText = mergeFact.fact.ToString();
									break;
								default:
									xmlPreferredFact.InnerText = ftmFact == null ? "" : ftmFact.ToString();
									break;
							}

							// A fact whose columns are both empty, such as an unmatched person
							// with a default action, is not written.
							if (!string.IsNullOrEmpty(xmlAlternateFact.InnerText) || !string.IsNullOrEmpty(xmlPreferredFact.InnerText))
							{
								xmlFact.AppendChild(xmlPreferredFact);
								xmlFact.AppendChild(xmlAlternateFact);
								xmlPerson.AppendChild(xmlFact);
							}
						}						
					}

					xmlMergePeople.AppendChild(xmlPerson);
				}
			}

			// Root and record are assembled here, but root joins the document only after media and
			// notes are added.
			XmlElement root = xmlDoc.CreateElement("root");
			XmlElement xmlRecord = xmlDoc.CreateElement("record");
			root.AppendChild(xmlRecord);
			xmlRecord.AppendChild(xmlMergePeople);

			#region XSLT Media

			// Each media item that throws while its thumbnail or name is prepared is left out of
			// mediaItems.
			if (mediaList.Count > 0) // merging media
			{
				XmlElement xmlMediaItems = xmlDoc.CreateElement("mediaItems");
				xmlMediaItems.SetAttribute("count", mediaList.Count.ToString());
				Dictionary<string, int> fileNames = new Dictionary<string, int>();

				foreach (IMedia media in mediaList)
				{
					// GetTempFileName creates a zero-byte temp file whose path is then overwritten
					// with the thumbnail.
					string path = System.IO.Path.GetTempFileName();
					try
					{
						using (var thumbNailStream = new MemoryStream())
						{
							(await media.LazyThumbnail(_mergeRecord.ThumbnailManager)).Save(thumbNailStream, ImageFormat.Jpeg);
							thumbNailStream.Position = 0;

							// The thumbnail is first saved as JPEG to a memory stream and read
							// back as a Bitmap before it is resized to 50.
							using (Image streamImg = Image.FromStream(thumbNailStream))
							using (var bmp = new Bitmap(streamImg))
							using (Image img = ImageUtils.CreateThumbnail(bmp, 50))
							{
								img.Save(path); // save resized thumbnail to a temp file
							}
						}

						XmlElement xmlMediaItem = xmlDoc.CreateElement("mediaItem");

						IMedia ftmMedia = null;
						// Media already in the tree, found by PID, gets an empty name attribute,
						// so the summary shows no new filename for it.
						if (media.PID.IsValid)
							ftmMedia = ((IMediaContainer)_ftmDataService).Media.FindMedia(media.PID);

						// Gives a unique base name in the media directory, with no extension.
						// Items whose extension is ".tmp" are given ".jpg".
						var thisMediaFile = GetSuggestedFileName(media.Filename);
						var thisExtension = System.IO.Path.GetExtension(media.Filename);
						if (thisExtension?.ToLowerInvariant()?.Equals(".tmp") == true)
							thisExtension = ".jpg";

						// For a base name already used in this summary, the last "(number)" in it
						// is bumped by one: "Photo (2)" becomes "Photo (3)". A name without such a
						// counter gets " (1)" appended.
						while (fileNames.ContainsKey(thisMediaFile))
						{
							// filename alread used, increment counter
							fileNames[thisMediaFile] += 1;

							// check for an increment counter at the end and bump it
							Regex regex = new Regex(@"\([0-9]+?\)");
							var matches = regex.Matches(thisMediaFile);
							if (matches.Count > 0)
							{
								var match = matches[matches.Count - 1];
								int curVal = Convert.ToInt32(match.Value.Substring(1, match.Value.Length - 2));
								thisMediaFile = thisMediaFile.Replace(match.Value, $"({curVal + 1})");
							}
							else
							{
								thisMediaFile = $"{thisMediaFile} (1)";
							}
						}
						fileNames.Add(thisMediaFile, 0);

						// Writes the new name back onto the record's media item, so the later
						// merge uses it; RenameMediaFilename and UndoFileRenames also work on this
						// value.
						media.Filename = $"{ thisMediaFile }{ thisExtension }";

						xmlMediaItem.SetAttribute("name", (ftmMedia == null) ? media.Filename : "");
						xmlMediaItem.SetAttribute("id", media.ID.ToString());	
						xmlMediaItem.SetAttribute("path", path);
						xmlMediaItems.AppendChild(xmlMediaItem);
					}
					catch
					{
						try { System.IO.File.Delete(path); } catch { }
					}
				}

				xmlRecord.AppendChild(xmlMediaItems);
			}

			#endregion

			// Each note's RTF is loaded into a rich text box to get its plain text for the
			// summary.
			if (noteList.Count > 0)
			{
				XmlElement xmlNotes = xmlDoc.CreateElement("notes");
				foreach (var note in noteList)
				{
					XmlElement xmlNote = xmlDoc.CreateElement("note");
					XmlElement xmlNoteText = xmlDoc.CreateElement("text");
					using (var rtf = new BackgroundWorkerRichTextBox())
					{
						rtf.Rtf = note.Text;
						xmlNoteText.InnerText = rtf.Text;
					}

					XmlElement xmlNoteType = xmlDoc.CreateElement("type");
					xmlNoteType.InnerText = note.Type.ToString();
					xmlNote.AppendChild(xmlNoteText);
					xmlNote.AppendChild(xmlNoteType);
					xmlNotes.AppendChild(xmlNote);
				}

				xmlRecord.AppendChild(xmlNotes);
			}

			xmlDoc.AppendChild(root);

			string error = "";
			//applying the xslt
			string xslt = TranslateXSLT();
			// Only the root's inner XML is passed, so the stylesheet sees record as the top
			// element. When the transformer reports an error, that error text is returned in place
			// of the HTML.
			string output = XMLTransformer.Transform(xmlDoc.DocumentElement.InnerXml, xslt, out error);
			if (string.IsNullOrEmpty(error))
				return output;

			return error;
		}

		/// <summary>
		/// Bare filenames are first placed under the tree's media directory.
		/// </summary>
		private string GetSuggestedFileName(string filename)
		{
			// fix for TFS 334449: supply full path to avoid "the caller does not have permission to file location exception" when attempting to
			// save the file. (see here http://stackoverflow.com/questions/17054611/unauthorizedaccessexception-in-relation-to-directory-currentdirectory)
			if (string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(filename)))
				filename = System.IO.Path.Combine(_ftmDataService.MediaDirectory, filename);

			// Uniqueness comes from Utils.GetUniqueFilename on the full path; only the name
			// without directory or extension is returned.
			return System.IO.Path.GetFileNameWithoutExtension(Utils.GetUniqueFilename(filename));
		}

		/// <summary>
		/// The summary resource is a format string whose placeholders {0} to {8} are filled, in the
		/// order listed, with localized headings. If formatting throws, the exception is shown in a
		/// message box and the unformatted resource is returned.
		/// </summary>
		private string TranslateXSLT()
		{
			var message = FTM.Research.Properties.Resources.webMergeSummary;
			try
			{
				var stringFormat = new string[] { 
					GlobalStrings.PreferredInformation,
					GlobalStrings.AlternateInformation,
					GlobalStrings.MediaItemsHeading,
					GlobalStrings.NewMediaItems,
					GlobalStrings.Notes,
					GlobalStrings.New,
					GlobalStrings.NoteColon,
					GlobalStrings.SkippedIndividualsFoundInWebSearch,
					GlobalStrings.SourceWillBeLinkedTo
				};
				message = string.Format(message, stringFormat);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
       
			return message;
		}

		/// <summary>
		/// Forwarded to the manager, so it must be set after MergeRecord.
		/// </summary>
		public bool MergeMedia
		{
			set { _webMergeManager.MergeMedia = value; }
		}

		public bool MergeNotes
		{
			set { _webMergeManager.MergeNotes = value; }
		}

		/// <summary>
		/// Shows the manager's progress dialog modally, which carries out the merge. It then
		/// updates the external ID of each changed person once per citation recorded for them.
		/// Last, it publishes the non-null changed people with the interactive-update hint. Any
		/// exception makes it return false.
		/// </summary>
		internal bool PerformMerge()
		{
			bool retval = true;

			try
			{
				using (var progressDlg = new WebMergeProgressDialog(_webMergeManager))
				{
					progressDlg.ShowDialog(View as IWin32Window);
				}

                foreach (var p in _webMergeManager.ChangedPeople)
				{
                    foreach (var c in p.Value)
                    {
                        NotifyMerge(c, p.Key);
                    }					
				}

                // Map changed people to a hint, then notify.
                var changedPeople = _webMergeManager.ChangedPeople.Select(x => x.Key).Where(x => x != null).ToList();
				// Raised with Invoke directly, and only when at least one person changed.
				if (changedPeople.Any())
					PersonsChangedOutsideModel?.Invoke(this,
						new EventArgs<IEnumerable<(IPerson, HintProvideFlag)>>(changedPeople.Select(x =>(x,
							HintProvideFlag.PeopleMediaNotesSourcesRequestedToUpdateInteractive))));
			}
			catch
			{
				retval = false;
			}

			return retval;
		}

		/// <summary>
		/// Sets the person's ExternalID from the work item's ID lookup. If the lookup throws,
		/// ExternalID keeps its old value.
		/// </summary>
		private void NotifyMerge(ICitation citation, IPerson person)
		{
			try
			{
				var searchService = WorkItem.Services.Get<ISearchService>(true);
				person.ExternalID = WorkItemExtensions.GetPersonAmtId(WorkItem, person);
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

		internal Sex FocusPersonSex
		{
			set { _webMergeManager.FocusPersonSex = value; }
		}

		/// <summary>
		/// Returns the tree's master sources followed by the master sources of the record's
		/// citations, so the edit dialog can offer both.
		/// </summary>
		internal IList<IMasterSource> GetMasterSources()
		{
			IList<IMasterSource> currentMasters = _ftmDataService.MasterSources.GetAll();
			var fromSources = MergeRecord.Citations.GetAll();
			foreach (var source in fromSources)
			{
				if (source.Master != null)
					currentMasters.Add(source.Master);
			}

			return currentMasters;
		}

		/// <summary>
		/// Same pattern as GetMasterSources, for the repositories of citation masters.
		/// </summary>
		internal IList<IRepository> GetRepositories()
		{
			var currentRepositories = _ftmDataService.Repositories.GetAll();
			var fromSources = MergeRecord.Citations.GetAll();
			foreach (var source in fromSources)
			{
				if (source.Master != null && source.Master.Repository != null)
					currentRepositories.Add(source.Master.Repository);
			}

			return currentRepositories;
		}

		/// <summary>
		/// Builds the people list for the wizard by role code: "I" as the individual, "F" and "M"
		/// as parents, "E" as spouses, "C" as children; other roles get no item. Individual items
		/// come first in record order, followed by all parents, then spouses, then children. Roles
		/// are compared with exact string equality here, unlike KinshipRole.Match elsewhere.
		/// </summary>
		internal List<ListViewItem> SetupListViewItems()
		{
			List<ListViewItem> items = new List<ListViewItem>();
			var rootFtmPeopleViewItems = new List<ListViewItem>();
			var spouseFtmPeopleViewItems = new List<ListViewItem>();
			var childrenFtmPeopleViewItems = new List<ListViewItem>();

			foreach (var mergePerson in _mergeRecord.People.GetAll())
			{
				string role = _mergeRecord.GetRole(mergePerson.ID);
				if (role.Equals("I"))
				{
					// The record's focus name is used unless family name, given name and suffix
					// are all empty. In that case the tree focus person's name is used, and if
					// that is null the record's name is used again.
					var focusPersonName = _mergeRecord.FocusPerson.Name;
					if (string.IsNullOrEmpty(focusPersonName?.FamilyName) && string.IsNullOrEmpty(focusPersonName?.GivenName) && string.IsNullOrEmpty(focusPersonName?.NameSuffix))
						focusPersonName = _ftmFocusPerson.Name;

					if (focusPersonName == null)
						focusPersonName = _mergeRecord.FocusPerson.Name;

					items.Add(View.SetupPersonListViewItem(focusPersonName.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Individual));
				}
				else if (role.Equals("F") || role.Equals("M"))
				{
					rootFtmPeopleViewItems.Add(View.SetupPersonListViewItem(mergePerson.Name.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Parents));
				}
				else if (role.Equals("E"))
				{
					// A spouse whose name is the unknown-name placeholder is listed only if one of
					// their clans has a fact with non-empty text.
					bool showSpouse = (mergePerson.Name.ToString() != GlobalStrings.PersonNameUnknown);

					if (!showSpouse)
					{
						foreach (var clan in _mergeRecord.GetClans(mergePerson.ID))
						{
							foreach (var fact in clan.Facts.GetAll())
							{
								if (!String.IsNullOrEmpty(fact.ToString()))
								{
									showSpouse = true;
									break;
								}
							}
						}
					}

					if (showSpouse)
						spouseFtmPeopleViewItems.Add(View.SetupPersonListViewItem(mergePerson.Name.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Spouses));
				}
				else if (role.Equals("C"))
				{
					childrenFtmPeopleViewItems.Add(View.SetupPersonListViewItem(mergePerson.Name.ToString(), mergePerson.ID, WebMergeWizard.PeopleGroup.Children));
				}
			}

			items.AddRange(rootFtmPeopleViewItems);
			items.AddRange(spouseFtmPeopleViewItems);
			items.AddRange(childrenFtmPeopleViewItems);

			return items;
		}

		/// <summary>
		/// Lists the tree people a record person could match, based on the focus person's family.
		/// "F" takes the primary partner of each parent relationship and "M" the secondary one. "E"
		/// takes the other partner in each of the focus person's relationships, and "C" the
		/// children. The result is sorted by PersonNameComparer with "G"; any other role returns an
		/// empty list.
		/// </summary>
		internal List<IPerson> GetPossiblePeople(IPerson currentMergePerson, string role)
		{
			List<IPerson> ftmPossiblePeople = new List<IPerson>();

			if (KinshipRole.Match(role, "F")) // get parents
			{
				foreach (IRelationship ftmParent in _ftmFocusPerson.GetParents())
				{
					if (ftmParent.Primary != null)
					{
						ftmPossiblePeople.Add(ftmParent.Primary);
					}
				}
			}
			else if (KinshipRole.Match(role, "M")) // get parents
			{
				foreach (IRelationship ftmParent in _ftmFocusPerson.GetParents())
				{
					if (ftmParent.Secondary != null)
					{
						ftmPossiblePeople.Add(ftmParent.Secondary);
					}
				}
			}
			else if (KinshipRole.Match(role, "E")) // get spouses
			{
				foreach (IRelationship ftmSpouse in _ftmFocusPerson.GetRelationships(false))
				{
					if (EqualityComparer<IPerson>.Default.Equals(ftmSpouse.Primary, _ftmFocusPerson))
					{
						if (ftmSpouse.Secondary != null)
							ftmPossiblePeople.Add(ftmSpouse.Secondary);
					}
					else
					{
						if (ftmSpouse.Primary != null)
							ftmPossiblePeople.Add(ftmSpouse.Primary);
					}
				}
			}
			else if (KinshipRole.Match(role, "C"))
			{
				foreach (IChild ftmChild in _ftmFocusPerson.GetChildren())
				{
					ftmPossiblePeople.Add(ftmChild.Person);
				}
			}

			ftmPossiblePeople.Sort(new PersonNameComparer("G"));
			return ftmPossiblePeople;
		}

		/// <summary>
		/// Builds the person-selection control for one record person, fills it with candidate
		/// people and relationships, and preselects from the manager's current decision.
		/// </summary>
		internal SelectMergePerson GetSelectPersonPanel(PersonID currentPersonID)
		{
			IPerson mergePerson = _mergeRecord.People.Get(currentPersonID);
			string focusRole = _mergeRecord.GetRole(currentPersonID);
			var focusGender = _ftmFocusPerson.Sex;

			// work around
			if (focusGender == Sex.Unknown)
			{
				focusGender = _mergeRecord.FocusPerson.Sex;
				_webMergeManager.FocusPersonSex = focusGender;
			}

			var ctrl = new SelectMergePerson(_ftmFocusPerson, focusGender, mergePerson, focusRole);

			ctrl.AvailablePeople = GetPossiblePeople(mergePerson, focusRole);
			ctrl.AvailableRelationships = GetPossibleRelationships(mergePerson, focusRole);

			IRelationship relationship = GetMostLikelyRelationship(mergePerson);
			MergePersonOption option = GetMergeOption(currentPersonID);
			switch (option)
			{
				case MergePersonOption.Merge:
					ctrl.FTMPerson = GetSelectedFTMPerson(mergePerson.ID);
					if (relationship != null)
					{
						// A relationship of the concrete type Relationship is treated as a new
						// relationship, passed by integer ID; any other implementation is an
						// existing tree relationship.
						if (relationship.GetType().Equals(typeof(Relationship)))
							ctrl.NewRelationshipID = (int)relationship.ID;
						else
							ctrl.FTMRelationshipID = (RelationshipID)relationship.ID;
					}
					break;
				case MergePersonOption.New:
					ctrl.FTMPerson = GetMostLikelyPerson(mergePerson);
					// For a new person, an existing tree relationship is preferred when its ID is
					// valid; otherwise the new relationship ID is preselected.
					if (GetSelectedFtmRelationshipID(mergePerson.ID).IsValid)
					{
						ctrl.FTMRelationshipID = GetSelectedFtmRelationshipID(mergePerson.ID);
					}
					else
					{
						ctrl.NewRelationshipID = GetSelectedNewRelationshipID(mergePerson.ID);
					}
					break;
				case MergePersonOption.Ignore:
					ctrl.FTMPerson = GetMostLikelyPerson(mergePerson);
					if (relationship != null)
					{
						if (relationship.GetType().Equals(typeof(Relationship)))
							ctrl.NewRelationshipID = (int)relationship.ID;
						else
							ctrl.FTMRelationshipID = (RelationshipID)relationship.ID;
					}
					break;
				default:
					break;
			}
			ctrl.MergeOption = option;
			return ctrl; ;
		}

		/// <summary>
		/// Lists relationships a record person could join. "F" takes parent relationships with an
		/// empty primary slot and "M" those with an empty secondary slot. "E" takes the focus
		/// person's relationships that have no partner. "C" takes every relationship of the focus
		/// person as a family the child could belong to. Relationships already claimed by other
		/// record people are then removed, and the manager's new relationships are appended.
		/// </summary>
		private List<IRelationship> GetPossibleRelationships(IPerson currentMergePerson, string role)
		{
			List<IRelationship> possibleRelationships = new List<IRelationship>();

			if (KinshipRole.Match(role, "F")) // get parents
			{
				foreach (IRelationship ftmParent in _ftmFocusPerson.GetParents())
				{
					if (ftmParent.Primary == null)
					{
						possibleRelationships.Add(ftmParent);
					}
				}
			}
			else if (KinshipRole.Match(role, "M")) // get parents
			{
				foreach (IRelationship ftmParent in _ftmFocusPerson.GetParents())
				{
					if (ftmParent.Secondary == null)
					{
						possibleRelationships.Add(ftmParent);
					}
				}
			}
			else if (KinshipRole.Match(role, "E")) // get spouses
			{
				foreach (IRelationship ftmSpouse in _ftmFocusPerson.GetRelationships(false))
				{
					if (EqualityComparer<IPerson>.Default.Equals(ftmSpouse.Primary, _ftmFocusPerson) && ftmSpouse.Secondary == null ||
						EqualityComparer<IPerson>.Default.Equals(ftmSpouse.Secondary, _ftmFocusPerson) && ftmSpouse.Primary == null)
						possibleRelationships.Add(ftmSpouse);
				}
			}
			else if (KinshipRole.Match(role, "C"))
			{
				foreach (IRelationship ftmSpouse in _ftmFocusPerson.GetRelationships(false))
				{
					possibleRelationships.Add(ftmSpouse);
				}
			}

			// remove relationships assigned from merge people			
			foreach (var ftmRelationship in GetInverseFtmRelationships(currentMergePerson.ID, role))
			{
				if (possibleRelationships.Contains(ftmRelationship))
				{
					possibleRelationships.Remove(ftmRelationship);
				}
			}

			foreach (var relationship in GetNewRelationships(currentMergePerson.ID, role))
			{
				possibleRelationships.Add(relationship);
			}

			return possibleRelationships;
		}

		/// <summary>
		/// Person media is attached only when a record focus person exists and the manager allows
		/// it. Citation media comes only from the first citation, and only when that citation has a
		/// master. Both go to the tree focus person inside a progress dialog that ends with
		/// DoComplete. The completion message is shown even when nothing was attached.
		/// </summary>
		internal void PerformMediaMerge()
		{
			var hostMediaContainer = _ftmFocusPerson as IMediaContainer;
			var mergeMediaContainer = _mergeRecord.FocusPerson as IMediaContainer;
			bool personMedia = (_mergeRecord.FocusPerson != null) && _webMergeManager.CanAttachMedia(mergeMediaContainer, hostMediaContainer);

			var c1 = _mergeRecord.Citations.GetAll();
			var firstCitation = c1.FirstOrDefault();
			var mergeMediaContainerCitations = (firstCitation != null && firstCitation.Master != null) ? firstCitation as IMediaContainer : null;
			bool citationMedia = _webMergeManager.CanAttachMedia(mergeMediaContainerCitations, hostMediaContainer);
			if (personMedia || citationMedia)
			{
				Exception failure = null;
				try
				{
					using (WebMergeProgressDialog progressDlg = new WebMergeProgressDialog(_webMergeManager, new Action(() =>
					{
						try
						{
							if (_mergeRecord.FocusPerson != null) {
								_webMergeManager.AttachMedia(mergeMediaContainer, hostMediaContainer, true);
							}
							
							if (mergeMediaContainerCitations != null) {
								_webMergeManager.AttachMedia(firstCitation as IMediaContainer, _ftmFocusPerson as IMediaContainer, true);
							}

							_webMergeManager.DoComplete();
						}
						catch (Exception ex)
						{
							// the action runs on the thread pool: its failure is kept for the message below
							failure = ex;
							throw;
						}
					})))
					{
						progressDlg.ShowDialog();
					}
				}
				catch (Exception ex)
				{
					failure = ex;
				}

				if (failure != null)
				{
					MessageBox.Show(failure.Message);
					return;
				}
			}

			MessageBox.Show(GlobalStrings.MergeComplete2);
		}

		/// <summary>
		/// Copies into the media directory, creating it if needed, and overwrites a file of the
		/// same name. The destination path is returned whether or not the copy succeeded.
		/// </summary>
		internal string CopyToMediaDirectory(string FilePath)
		{
			if (!Directory.Exists(_ftmDataService.MediaDirectory))
			{
				Directory.CreateDirectory(_ftmDataService.MediaDirectory);
			}

			string retVal = System.IO.Path.Combine(_ftmDataService.MediaDirectory, System.IO.Path.GetFileName(FilePath));

			try
			{
				System.IO.File.Copy(FilePath, retVal, true);

				// if source is a temp file, delete it
				if (System.IO.Path.GetDirectoryName(FilePath) == System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath()))
				{
					System.IO.File.Delete(FilePath);
				}
			}
			catch
			{
			}

			return retVal;
		}

		/// <summary>
		/// For each record note, appends to the tree note of the same type or creates a new one.
		/// Appending goes through a clipboard copy and paste between rich text boxes so the record
		/// note's RTF formatting is kept. The user's clipboard is saved first and put back
		/// afterwards. Nothing happens, and no message is shown, without a record focus person.
		/// </summary>
		internal void PerformNotesMerge()
		{
			if (_mergeRecord.FocusPerson != null)
			{
				var hostNoteContainer = _ftmFocusPerson as INoteContainer;
                foreach (INote mergeNote in (_mergeRecord.FocusPerson as INoteContainer).Notes.GetAll())
				{
					INote hostNote = hostNoteContainer.Notes.Find(mergeNote.Type);
					if (hostNote != null)
					{
						// save current state of clipboard
						Dictionary<string, object> clipboard = new Dictionary<string, object>();
						IDataObject dataObj = Clipboard.GetDataObject();
						var formatList = dataObj.GetFormats(false);
						foreach (string format in formatList)
						{
							if (!clipboard.ContainsKey(format))
							{
								clipboard.Add(format, dataObj.GetData(format, false));
							}
						}

						Clipboard.Clear();

						using (RichTextBox rtf = new BackgroundWorkerRichTextBox())						
						{
							try
							{
								// Host note text that is not valid RTF is loaded as plain text.
								rtf.Rtf = hostNote.Text;
							}
							catch
							{
								rtf.Text = hostNote.Text;
							}
							// Two line breaks separate the old text from the appended note, and
							// the empty selection at the end makes Paste append rather than
							// replace.
							rtf.AppendText("\n\n");
							rtf.Select(rtf.TextLength, 0);

							using (RichTextBox mergeRtf = new BackgroundWorkerRichTextBox())							
							{
								try
								{
									// Record note text that is not valid RTF is loaded as plain text.
									mergeRtf.Rtf = mergeNote.Text;
								}
								catch
								{
									mergeRtf.Text = mergeNote.Text;
								}
								mergeRtf.SelectAll();
								mergeRtf.Copy();
								rtf.Paste();
							}

							DataObject obj = new DataObject();
							foreach (string format in formatList)
							{
								try
								{
									obj.SetData(format, clipboard[format]);
								}
								catch { }
							}

							// restore the clipboard, retrying up to 10 times, sleeping 10 ms each time
							int n = 10;
							while (n > 0)
							{
								try
								{
									Clipboard.SetDataObject(obj);
									break;
								}
								catch (ExternalException)
								{
									Thread.Sleep(10);
									--n;
								}
							}

							// The combined RTF replaces the host note's text before
							// PersonNotesChanged is raised.
							hostNote.Text = rtf.Rtf;
                        }
					    PersonNoteChanged?.Raise(this, new EventArgs<INote>(hostNote));
					}
					else
					{
						var newNote = hostNoteContainer.Notes.Create(new NoteData(mergeNote));
					    PersonNoteAdded?.Raise(this, new EventArgs<INote>(newNote));
					}
				}

				MessageBox.Show(GlobalStrings.MergeComplete2);
			}
		}

        [EventPublication("PersonNotesChanged")]
        public event EventHandler<EventArgs<INote>> PersonNoteChanged;

        [EventPublication("PersonNotesAdded")]
        public event EventHandler<EventArgs<INote>> PersonNoteAdded;

        /// <summary>
        /// Keeps the filename each record media item had before its first rename in this wizard.
        /// </summary>
        Dictionary<MediaID, string> changedFiles = new Dictionary<MediaID, string>();

		internal void RenameMediaFilename(MediaID mediaID, string filename)
		{
			var mediaList = GetMedia();
			var theMedia = mediaList.FirstOrDefault(m => m.ID == mediaID);
			if (theMedia != null)
			{
				// Only the first rename is recorded, so an undo restores the original name and not
				// an intermediate one.
				if (!changedFiles.ContainsKey(mediaID))
				{
					changedFiles.Add(mediaID, theMedia.Filename);
				}

				theMedia.Filename = filename;
				// The caption is set to the new filename as well.
				theMedia.Caption = filename;
			}
		}

		internal void UndoFileRenames()
		{
			var mediaList = GetMedia();
			foreach (var media in mediaList)
			{
				if (changedFiles.ContainsKey(media.ID))
				{
					media.Filename = changedFiles[media.ID];
				}
			}
		}

		/// <summary>
		/// Edits a copy of the citation in the source dialog; on Cancel the citation is returned
		/// unchanged. On OK, text, location, info and URL are copied back. A master is created from
		/// the selection when there was none. The master is cleared when none is selected.
		/// Otherwise it is looked up by ID among tree and record masters, which leaves it null if
		/// no ID matches. The same citation instance is always returned.
		/// </summary>
		internal ICitation EditCitation(ICitation citation)
		{
			CitationData ctrlCitation = new CitationData(citation);
			ctrlCitation.Info = citation.Info;
			ctrlCitation.Url = citation.Url;

			var masterSourceData = (citation.Master != null) ? new MasterSourceData(citation.Master) : null;
			var repositoryData = (citation.Master != null && citation.Master.Repository != null) ? new RepositoryData(citation.Master.Repository) : null;
			var form = new EditSourceInfo(ctrlCitation, masterSourceData, repositoryData);
			form.Repositories = GetRepositories();
			form.MasterSources = GetMasterSources();
			if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				citation.CitationText = form.ResultCitation.CitationText;
				citation.Location = form.ResultCitation.Location;
				citation.Info = form.ResultCitation.Info;
				citation.Url = form.ResultCitation.Url;
				if (citation.Master == null && form.SelectedMasterSource != null)
				{
					citation.Master = new TaldaTor.Shared.Data.Source(form.SelectedMasterSource);
				}
				else if (form.SelectedMasterSource == null)
				{
					citation.Master = null;
				}
				else
				{
					var masters = GetMasterSources();
					citation.Master = masters.FirstOrDefault(ms => form.SelectedMasterSource.ID == ms.ID);
				}
			}

			return citation;
		}
	}
}
