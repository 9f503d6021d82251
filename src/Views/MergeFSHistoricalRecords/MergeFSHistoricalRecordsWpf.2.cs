/*
 * Pairs MergeFSHistoricalRecordsView with a view model built from the same three arguments, which
 * are passed unchanged to the WpfHostWrapper base.
 */
using System;
using TaldaTor.Shared.Interfaces;
using FTM.Shared.Controls.WPFUtils;
using FTM.Research.Views.MergeFSHistoricalRecords;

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
