/*
 * Contract for a facts view that shows a focus person and a record's facts. It loads veiled
 * results by URL with post data and headers, and switches popup, wait and error states.
 */
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;

namespace FTM.Research
{
    public interface IResearchFactsView
    {
        void UpdateFocusPerson(IPerson person);
        void AddSingleFact(SingleFact singleFact);
        void LoadRecord();
        void LoadVeiledResult(string url, byte[] postData, string additionalHeaders);
        void ShowPopup(bool enable);
        void Wait(bool enabled);
        void Error(bool enabled, string errorReason = null);
        Record Record { set; }
        void ClosePopup();
    }
}
