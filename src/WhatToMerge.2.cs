/*
 * Bit flags for which parts to merge; All ORs Facts, Media and Notes into 7.
 */
namespace FTM.Research
{
    public enum WhatToMerge
    {
        None = 0,
        Facts = 1,
        Media = 2,
        Notes = 4,
        All = Facts | Media | Notes
    }
}
