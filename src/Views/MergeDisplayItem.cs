/*
 * Base control for one merge choice. It holds the MergeFact whose flag subclasses edit, and it
 * raises mergeOptionChangedEvent when they call OnOptionChanged. Static helpers count a fact's
 * sources, media and notes, and turn a fact into display text for subclasses' labels and radio
 * buttons.
 */
using System;
using System.Windows.Forms;

using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

using System.Text;

namespace FTM.Research.Views
{
    /// <summary>
    /// This is an abstract class for UI to act as an representation of a merge choice the user
    /// would need to make.  The actual host facts should be an instance of a inherited class of this.
    /// </summary>
    public partial class MergeDisplayItem : UserControl
    {
        // Some of the child classes use the onClick events of the controls automatically
        // but this parent type does not have any controls, so it never removes it's own reference
        // to the 'form', since the groups lose reference to eachother.
        public delegate void MergeOptionChanged(MergeDisplayItem mergeFact);
        public event MergeOptionChanged mergeOptionChangedEvent;

        /// <summary>
        /// Does nothing when there are no subscribers; each subscriber receives this control as its
        /// argument.
        /// </summary>
        public void OnOptionChanged()
        {
            if (mergeOptionChangedEvent != null)
            {
                mergeOptionChangedEvent(this);
            }
        }

        /// <summary>
        /// Shared with subclasses, which change its flag directly; the base only stores it and
        /// hands it out through ResultFact.
        /// </summary>
        protected MergeFact _resultFact;

        /// <summary>
        /// Leaves _resultFact null and skips InitializeComponent.
        /// </summary>
        public MergeDisplayItem()
        {

        }

        public MergeDisplayItem(MergeFact resultFact)
        {
            _resultFact = resultFact;
            InitializeComponent();
        }

        /// <summary>
        /// The child fact that the user has picked whether to merge.
        /// </summary>
        public virtual IFact HostFact { get { throw new System.NotSupportedException(); } }

        public virtual MergeFact ResultFact { get { return _resultFact; } }

        /// <summary>
        /// Each count is zero for a null fact or for one that does not implement the matching
        /// container interface.
        /// </summary>
        static public int SourcesCount(IFact fact)
        {
            if (fact == null)
                return 0;

            var sources = fact as ICitationContainer;
            if (sources != null)
                return sources.Citations.Count;
            return 0;
        }

        static public int MediaCount(IFact fact)
        {
            if (fact == null)
                return 0;

            var media = fact as IMediaContainer;
            if (media != null)
                return media.Media.Count;
            return 0;
        }

        static public int NoteCount(IFact fact)
        {
            if (fact == null)
                return 0;

            var notes = fact as INoteContainer;
            if (notes != null)
                return notes.Notes.Count;
            return 0;
        }

        public static string GetFactAttachmentString(IFact fact)
        {
            var noteCount = NoteCount(fact);
            var sourceCount = SourcesCount(fact);
            var mediaCount = MediaCount(fact);

            StringBuilder sb = new StringBuilder();

            // The starter edition keeps the labels' own case; other editions lower-case them.
            if (InstallerLib.RegistryManager.IsStarterEdition)
            {
                if (sourceCount > 0) sb.Append(sourceCount.ToString() + " " + Shared.GlobalStrings.SourcesMergeLabel);
                if (mediaCount > 0) sb.Append(", " + mediaCount.ToString() + " " + Shared.GlobalStrings.MediaMergeLabel);
                if (noteCount > 0) sb.Append(", " + noteCount.ToString() + " " + Shared.GlobalStrings.NoteArtifactGeneralNoteLabel);
            }
            else
            {
                if (sourceCount > 0) sb.Append(sourceCount.ToString() + " " + Shared.GlobalStrings.SourcesMergeLabel.ToLower());
                if (mediaCount > 0) sb.Append(", " + mediaCount.ToString() + " " + Shared.GlobalStrings.MediaMergeLabel.ToLower());
                if (noteCount > 0) sb.Append(", " + noteCount.ToString() + " " + Shared.GlobalStrings.NoteArtifactGeneralNoteLabel.ToLower());
            }
            // Every part after the first starts with ", ", so the trim repairs a missing first
            // part. For example, 0 sources, 1 media and 2 notes gives ", 1 <media>, 2 <notes>",
            // which becomes "1 <media>, 2 <notes>". All counts zero gives an empty string.
            return sb.ToString().TrimStart(new char[] { ',', ' ' });
        }

        /// <summary>
        /// Formats the fact's date, place and text, one per line, for display beside a check box.
        /// </summary>
        public static string FormatFactForCheckbox(IFact fact)
        {
            // Name and secondary spouse facts use their own ToString instead of the line-by-line
            // form.
            if (fact.Type.ID == FactTypeID.Name)
                return fact.ToString();

            if (fact.Type.ID == FactTypeID.SecondarySpouseEvent)
                return fact.ToString();

            var text = new StringBuilder();

            // Empty parts are skipped, and every line, the last included, ends with a line break;
            // a fact with none of the three gives an empty string.
            if (fact.Date != null && !string.IsNullOrEmpty(fact.Date.ToString()))
                text.AppendLine(fact.Date.ToString());
            if (fact.Place != null && !string.IsNullOrEmpty(fact.Place.ToString()))
                text.AppendLine(fact.Place.ToString());
            if (!string.IsNullOrEmpty(fact.Text))
                text.AppendLine(fact.Text);
            return text.ToString();
        }
    }
}
