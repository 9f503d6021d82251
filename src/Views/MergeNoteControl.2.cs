/*
 * Adapts the text merge control to notes: the host and import note texts go to the base, and each
 * MergeTextModified from the base is raised again as MergeNoteModified carrying a fresh MergeNote
 * from ResultNote.
 */
using FTM.Research.Controllers;
using FTM.Shared;

using EventArgs = FTM.Shared.EventArgs<FTM.Research.Controllers.MergeNote>;

namespace FTM.Research.Views
{
    public class MergeNoteControl : MergeTextControl
    {
        private MergeNote _mergeNote;

        public event System.EventHandler<EventArgs> MergeNoteModified;

        public MergeNoteControl(MergeNote mergeNote)
            : base(mergeNote.HostNote.Text, mergeNote.ImportNote.Text, mergeNote.Flag)
        {
            MergeTextModified += MergeNoteCtrl_MergeTextModified;
            _mergeNote = mergeNote;
        }

        /// <summary>
        /// Lets the caller show texts other than the notes' own, while results still refer to the
        /// original note objects.
        /// </summary>
        public MergeNoteControl(MergeNote mergeNote, string textHost, string textImport)
            : base(textHost, textImport, mergeNote.Flag)
        {
            MergeTextModified += MergeNoteCtrl_MergeTextModified;
            _mergeNote = mergeNote;
        }

        void MergeNoteCtrl_MergeTextModified(object sender, System.EventArgs e)
        {
            if (MergeNoteModified != null)
            {
                MergeNoteModified(this, new EventArgs(ResultNote));
            }
        }

        /// <summary>
        /// Built anew on each read from the base ResultFlag and the stored notes.
        /// </summary>
        public MergeNote ResultNote => new MergeNote()
        {
            Flag = ResultFlag,
            HostNote = this._mergeNote.HostNote,
            ImportNote = this._mergeNote.ImportNote
        };
    }
}
