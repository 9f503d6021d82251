// Stand-in for the host's FTM.Shared.Services library: hint enums and contracts, sync state, command publication.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared.Interfaces;

namespace FTM.Shared.Services
{
    public enum HintProvider
    {
        Ancestry = 0,
        FamilySearch = 1,
        AncestryCount = 2,
        Findmypast = 5,
        FindMyPast = Findmypast, // both spellings name the one provider
        FsHistoryRecord = 7,
        // The hint topics name the provider whose hints they show (ModuleController.ViewHint hands them to HintService).
        VitalRecordsHint = Ancestry,
        FamilySearchHint = FamilySearch,
        FindmypastHint = Findmypast,
    }

    [Flags]
    public enum HintProvideFlag
    {
        Name = 1,
        BirthDate = 2,
        HuntApi = 4,
        Hint = 8,
        Match = 16,
        Count = 32,
        Changed = 64,
        PeopleMediaNotesSourcesRequestedToUpdateInteractive = 128,
    }

    /// <summary>The hint queue serves the lowest value first.</summary>
    public enum HintPriority
    {
        IgnoreLimit = 0,
        Urgent = 1,
        Medium = 2,
        Normal = 3,
        Standard = 4,
        Invisible = 5,
    }

    public enum HintRequestSource
    {
        Background, ConnectionsView, ContentDomainHintsByTab, DocumentOpening, FamilyMemberCard, FamilyMemberView,
        FamilySearchHints, HintsActivity, HintsActivityChangeStatus, HintsActivityChangeType, HintsActivityFetchMore,
        HintsIgnored, Lifesketch, OpenMatchEvidencePopup, OpenPerson, OpenPersonAsRoot, OpenProfile, PedigreeCard,
        PedigreeView, RefreshHints, ResearchPane, SiblingsMenu, Tagging, WebSearch,
    }

    /// <summary>Rejected is the hint server's name for Ignored (the Ancestry provider maps its Ignored hints to Rejected, the research pane toggles Ignored).</summary>
    public enum MatchStatus
    {
        None = 0, Ignored, Starred, Merged, Confirmed = 5, Dismissed, Unknown, AlreadyInTree, Rejected = Ignored,
    }

    /// <summary>A match found by a hint provider (the research module derives its own).</summary>
    public class Match
    {
    }

    /// <summary>Record and tree hint counts for a person.</summary>
    public class HintCount : FTM.Services.Research.Hint
    {
        private readonly int _recordCount;
        private readonly int _treeCount;

        public HintCount(int recordCount, int treeCount)
        {
            _recordCount = recordCount;
            _treeCount = treeCount;
        }

        public override int RecordCount => _recordCount;
        public override int TreeCount => _treeCount;
    }

    public interface IHintResourceManager
    {
        Image GetImage(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource);
        object GetBitmapSource(HintCount hintCount, bool isConnected, HintRequestSource hintRequestSource);
    }

    public interface IHintPublisher
    {
        void OnHintChanged(HintProvider provider, PersonID personId);
    }

    public interface IHintProvider
    {
        event EventHandler<HintProvider> IsEnabledChanged;
        HintProvider HintProvider { get; }
        string ProviderName { get; }
        IHintResourceManager ResourceManager { get; }
        bool IsEnabled();
        bool IsEnabledForPerson(IPerson person);
        bool? HasHints(IPerson person);
        void FlushHints();
        void HintPriorityChange(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource);
        Task<FTM.Services.Research.Hint> GetHintAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly = false, bool countOnly = false);
    }

    /// <summary>A hint provider that also answers record look-ups and status changes for the research views.</summary>
    public interface IHintResearchProvider
    {
        Task<string> GetHintRecordsResponseAsync(IList<string> monikerList, CancellationToken cancellationToken = default(CancellationToken));
        Task<Match> GetHintsMatchForRecordAsync(string recordIdIn, IPerson personIn);
        Task<bool> UpdateHintStatusAsync(string hintId, string personGid, MatchStatus status, CancellationToken cancellationToken);
    }

    /// <summary>A hint provider that counts historical records for a person.</summary>
    public interface IHistoricalRecordProvider
    {
        Task<int?> GetHistoricalRecordCountAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource);
    }

    public interface IHintService
    {
        event EventHandler<HintProvider> IsEnabledChanged;
        IEnumerable<HintProvider> EnabledHintProviders { get; }
        Task<FTM.Services.Research.Hint> GetHintAsync(HintProvider provider, IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool countOnly = false);
        IHintProvider GetHintProvider(HintProvider provider);
        IHintResearchProvider GetHintResearchProvider(HintProvider provider);
    }

    /// <summary>Sync state of the open tree with its online copy.</summary>
    public class FtmSyncState
    {
        public long TreeId { get; set; }
        public DateTime LastSync { get; set; }
    }

    public interface ISyncService
    {
        FtmSyncState GetCurrentState();
        /// <summary>The id of the person in the linked online tree.</summary>
        Task<PersonID> GetPersonAmtIdAsync(PersonID personId);
        /// <summary>The same, by the person's number in the tree file.</summary>
        Task<PersonID> GetPersonAmtIdAsync(long personId);
    }

    /// <summary>Raises the program-wide selection events (used by host windows such as the exact-duplicates list).</summary>
    public interface ICommandPublicationService
    {
        void RaisePersonSelected(object sender, IPerson selectedPerson, bool forceUpdates);
        void RaisePersonFactSelected(object sender, IFact fact);
        void RaiseSourceCitationSelected(object sender, ICitation citation);
    }
}

namespace FTM.Shared.Services
{
    /// <summary>Types of the host's message box: buttons, images and the pressed-button result.</summary>
    public class MessageBoxService
    {
        public class ButtonInfo
        {
            public ButtonInfo(string text, bool isClosing, Action onClick)
            {
                Text = text;
                IsClosing = isClosing;
                OnClick = onClick;
            }

            public string Text { get; }
            public bool IsClosing { get; }
            public Action OnClick { get; }
        }

        public enum Image { Question, Warning }

        /// <summary>Index of the pressed button.</summary>
        public enum DialogResult { Button1 = 0, Button2 = 1 }
    }
}

namespace FTM.Shared.Helpers
{
    using FTM.Shared.Services;

    public static class MessageBoxButtonFactory
    {
        /// <summary>A button that closes the message box.</summary>
        public static MessageBoxService.ButtonInfo CreateClosingButton(string text, Action onClick = null)
        {
            return new MessageBoxService.ButtonInfo(text, true, onClick);
        }
    }

    public static class MessageBoxPredefinedButtonInfoFactory
    {
        public static MessageBoxService.ButtonInfo CreateCancel(Action onClick = null)
        {
            return new MessageBoxService.ButtonInfo("Cancel", true, onClick);
        }
    }
}

namespace FTM.Shared.Services
{
    /// <summary>The host's sync service: answers with the sync state it was given (null while the tree is not linked).</summary>
    public class SyncService : ISyncService
    {
        public FtmSyncState CurrentState { get; set; }

        public FtmSyncState GetCurrentState() => CurrentState;

        /// <summary>Online-tree ids of tree people, as the linking sync recorded them.</summary>
        public IDictionary<PersonID, PersonID> PersonAmtIds { get; } = new Dictionary<PersonID, PersonID>();

        public Task<PersonID> GetPersonAmtIdAsync(PersonID personId)
        {
            PersonID amtId;
            lock (PersonAmtIds)
                PersonAmtIds.TryGetValue(personId, out amtId);
            return Task.FromResult(amtId);
        }

        public Task<PersonID> GetPersonAmtIdAsync(long personId) => GetPersonAmtIdAsync((PersonID)(int)personId);
    }
}
