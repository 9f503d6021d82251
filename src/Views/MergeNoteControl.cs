/*
 * Wraps the base text-merge control for a single note pair and turns its generic change event into
 * MergeNoteModified, which carries a rebuilt MergeNote.
 */
using System;
using FTM.Shared;

namespace FTM.Research.Views
{
    public class MergeNoteControl : MergeTextControl
    {
        private MergeNote _mergeNote;

        /// <summary>
        /// Takes both texts from the note, so HostNote and ImportNote must both be non-null.
        /// </summary>
        public MergeNoteControl(MergeNote mergeNote)
            : base(mergeNote.HostNote.Text, mergeNote.ImportNote.Text, mergeNote.Flag)
        {
            this.MergeTextModified += new EventHandler(MergeNoteCtrl_MergeTextModified);
            _mergeNote = mergeNote;
        }

        /// <summary>
        /// Lets the caller supply the displayed texts, while the flag still comes from the note.
        /// </summary>
        public MergeNoteControl(MergeNote mergeNote, string textHost, string textImport)
            : base(textHost, textImport, mergeNote.Flag)
        {
            this.MergeTextModified += new EventHandler(MergeNoteCtrl_MergeTextModified);
            _mergeNote = mergeNote;
        }

        /// <summary>
        /// Re-raises each base text change with a new ResultNote that holds the base class's
        /// current ResultFlag.
        /// </summary>
        private void MergeNoteCtrl_MergeTextModified(object sender, EventArgs e)
        {
            if (this.MergeNoteModified != null)
            {
                this.MergeNoteModified(this, new EventArgs<MergeNote>(this.ResultNote));
            }
        }

        public event EventHandler<EventArgs<MergeNote>> MergeNoteModified;

        public MergeNote ResultNote
        {
            get
            {
                var resultNote = new MergeNote();
                resultNote.Flag = (MergeFlag)this.ResultFlag;
                resultNote.HostNote = this._mergeNote.HostNote;
                resultNote.ImportNote = this._mergeNote.ImportNote;

                return resultNote;
            }
        }
    }
}
