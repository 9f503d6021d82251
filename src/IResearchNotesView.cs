/*
 * Contract for a notes view that tracks the focus person, updates or clears notes by type, and
 * toggles text insertion.
 */
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public interface IResearchNotesView
    {
        bool EnableTextInsert { set; }
        void FocusPersonChanged(IPerson p);
        void InitNotesEditor();
        void UpdateNote(NoteType noteType);
        void ClearNotes();
    }
}
