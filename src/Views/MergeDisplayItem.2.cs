/*
 * Base row for the merge screen. It holds the merge decision in _resultFact for a subclass to edit
 * and raises mergeOptionChangedEvent through OnOptionChanged once the subclass has changed it.
 * Static helpers count a fact's sources, media and notes and turn a fact into display text. The
 * counters return zero for null, so callers can pass either side of a merge.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FTM.Shared;
using InstallerLib;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Views
{
    public partial class MergeDisplayItem : UserControl
    {
        /// <summary>
        /// The flag and fact being edited; the constructor sets it and ResultFact exposes it.
        /// </summary>
        protected MergeFact _resultFact;

        /// <summary>
        /// Doesn't call InitializeComponent and leaves _resultFact at its default value.
        /// </summary>
        public MergeDisplayItem()
        {
            
        }

        public MergeDisplayItem(MergeFact resultFact)
        {
            _resultFact = resultFact;
            this.InitializeComponent();
        }

        public delegate void MergeOptionChanged(MergeDisplayItem mergeFact);
        public event MergeOptionChanged mergeOptionChangedEvent;

        public void OnOptionChanged()
        {
            // The null check lets rows raise the event safely when nobody has subscribed.
            if( this.mergeOptionChangedEvent != null)
                this.mergeOptionChangedEvent(this);
        }

        public virtual IFact HostFact
        {
            get { return null; }
        }

        public virtual MergeFact ResultFact
        {
            get { return _resultFact; }
        }

        /// <summary>
        /// Returns 0 when the fact is null or has no citation container interface; MediaCount and
        /// NoteCount follow the same rule.
        /// </summary>
        public static int SourcesCount(IFact fact)
        {
            if (fact == null) return 0;
            ICitationContainer ifact = fact as ICitationContainer;
            if (ifact != null) return ifact.Citations.Count;
            return 0;
        }

        public static int MediaCount(IFact fact)
        {
            if (fact == null) return 0;
            IMediaContainer ifact = fact as IMediaContainer;
            if (ifact != null) return ifact.Media.Count;
            return 0;
        }

        public static int NoteCount(IFact fact)
        {
            if (fact == null) return 0;
            INoteContainer ifact = fact as INoteContainer;
            if (ifact != null) return ifact.Notes.Count;
            return 0;
        }

        public static String GetFactAttachmentString(IFact fact)
        {
            int nCount = NoteCount(fact);
            int sCount = SourcesCount(fact);
            int mCount = MediaCount(fact);
            StringBuilder items = new StringBuilder();

            // Labels keep their case in the starter edition and are lowercased otherwise.
            if (RegistryManager.IsStarterEdition)
            {
                if (sCount > 0) items.Append(sCount + " " + GlobalStrings.SourcesMergeLabel);
                if (mCount > 0) items.Append(", " + mCount + " " + GlobalStrings.MediaMergeLabel);
                if (nCount > 0) items.Append(", " + nCount + " " + GlobalStrings.NoteArtifactGeneralNoteLabel);
            }
            else
            {
                if (sCount > 0) items.Append(sCount + " " + GlobalStrings.SourcesMergeLabel.ToLower());
                if (mCount > 0) items.Append(", " + mCount + " " + GlobalStrings.MediaMergeLabel.ToLower());
                if (nCount > 0) items.Append(", " + nCount + " " + GlobalStrings.NoteArtifactGeneralNoteLabel.ToLower());
            }

            // Every part after the first starts with ", ". With sources 0, media 1 and notes 2,
            // the text begins with a comma and space, which TrimStart removes. If all counts are
            // zero, the result is empty, and callers treat that as having no attachments.
            return items.ToString().TrimStart(new char[] { ',', ' ' });
        }

        public static String FormatFactForCheckbox(IFact fact)
        {
            // Name and identification-number facts use ToString. Other facts list the date, place
            // and text on separate lines, skipping empty ones. The result ends with a line break,
            // or is empty if all three are missing.
            if (fact.Type.ID == FactTypeID.Name) return fact.ToString();
            if (fact.Type.ID == FactTypeID.IdentificationNumber) return fact.ToString();
            StringBuilder list = new StringBuilder();
            if (fact.Date != null && !String.IsNullOrEmpty(fact.Date.ToString())) list.AppendLine(fact.Date.ToString());
            if (fact.Place != null && !String.IsNullOrEmpty(fact.Place.ToString())) list.AppendLine(fact.Place.ToString());
            if (!string.IsNullOrEmpty(fact.Text)) list.AppendLine(fact.Text);
            return list.ToString();
        }

    }
}
