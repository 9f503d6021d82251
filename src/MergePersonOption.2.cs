/*
 * Plain values, not flags: Ignore is -1, then New, Merge and None count up from 0.
 */
namespace FTM.Research
{
    public enum MergePersonOption
    {
        Ignore = -1,
        New = 0,
        Merge = 1,
        None = 2
    }
}
