/*
 * Bit flags: Preferred, Alternate, Replace and Discard take the high bits and the source, media
 * and notes options the low bits, so they can be ORed together.
 */
using System;

namespace FTM.Research
{
    [Flags]
    public enum MergeFlag
    {
        Invalid = 0,
        Preferred = 128,
        Alternate = 64,
        Replace = 32,
        Discard = 16,
        DiscardSources = 8,
        KeepSources = 4,
        KeepMedia = 2,
        KeepNotes = 1,
        /// <summary>
        /// KeepAll is 4|2|1 = 7, so DiscardButKeepAll is 23, ReplaceButKeepAll 39 and
        /// AlternateButKeepAll 71.
        /// </summary>
        KeepAll = KeepSources | KeepMedia | KeepNotes,
        DiscardButKeepAll = Discard | KeepAll,
        ReplaceButKeepAll = Replace | KeepAll,
        AlternateButKeepAll = Alternate | KeepAll
    }
}
