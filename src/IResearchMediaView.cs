/*
 * Contract for a media view that loads a person's media, adds or replaces images, clears
 * selections and stops its threads.
 */
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public interface IResearchMediaView
    {
        void UpdateMedia(IPerson person);
        void AddImage(IMedia mediaItem);
        void ReplaceImage(IMedia media);
        void ClearSelections();
        void KillAllThreads();
        bool IsVisible { get; }
    }
}
