/*
 * Declares three view contracts for a focus person: one for facts and loaded records, one for
 * media images, one for notes. Each has OnCurrentPageChanged, so the same page-change signal can
 * be passed to all three.
 */
using FTM.Shared;
using FTM.Shared.Interfaces;
using TaldaTor.Shared;
using TaldaTor.Shared.Collections;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public interface IResearchFactsView
    {
        void UpdateFocusPerson(IPerson person);
        void AddSingleFact(SingleFact singleFact);
        void LoadRecord();
        void LoadVeiledResult(string url, byte[] postData, string additionalHeaders);
        void ShowMergeFSHistoricalRecordsControl(IPerson person, bool isShow);
        void ShowPopup(bool enable);
        void Wait(bool enabled);
        /// <summary>
        /// errorReason defaults to null, so a caller can switch the error state on or off without
        /// giving a reason.
        /// </summary>
        void Error(bool enabled, string errorReason = null);
        /// <summary>
        /// Write-only: a caller can push a record into the view but cannot read it back through
        /// this contract.
        /// </summary>
        Record Record { set; }
        void ClosePopup();
        void OnCurrentPageChanged();
    }

    public interface IResearchMediaView
    {
        void UpdateMedia(IPerson person);
        void AddImage(IMedia mediaItem);
        void ReplaceImage(IMedia media);
        void ClearSelections();
        void KillAllThreads();
        bool IsVisible { get; }
        void OnCurrentPageChanged();
    }

    public interface IResearchNotesView
    {
        bool EnableTextInsert { set; }
        void FocusPersonChanged(IPerson p);
        void InitNotesEditor();
        void UpdateNote(NoteType noteType);
        void ClearNotes();
        void OnCurrentPageChanged();
    }
}
