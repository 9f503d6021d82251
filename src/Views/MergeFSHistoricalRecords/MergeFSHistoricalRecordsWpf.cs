/*
 * Hosts the WPF view in a WpfHostWrapper and builds its view model from the person, the
 * FamilySearch ID and the link callback.
 */
using System;

using FTM.Shared.Controls.WPFUtils;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Views.MergeFSHistoricalRecords
{
    public class MergeFSHistoricalRecordsWpf : WpfHostWrapper<MergeFSHistoricalRecordsView, MergeFSHistoricalRecordsVM>
    {
        public MergeFSHistoricalRecordsWpf(PersonID personId, string fsPersonId, Action<PersonID> fsIdLinkAction) :
            base(new MergeFSHistoricalRecordsVM(personId, fsPersonId, fsIdLinkAction))
        {
        }
    }
}
