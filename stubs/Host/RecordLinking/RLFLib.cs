// Stand-in for the host's record-linking helper library RLFLib: the compound comparer used to sort people lists.
using System.Collections.Generic;

namespace RLFLib
{
    /// <summary>Compares with the first comparer, then with the others in turn while items compare equal.</summary>
    public class CompoundComparer<T> : IComparer<T>
    {
        private readonly IComparer<T>[] _comparers;

        public CompoundComparer(IComparer<T> first, params IComparer<T>[] others)
        {
            var all = new List<IComparer<T>> { first };
            all.AddRange(others ?? new IComparer<T>[0]);
            _comparers = all.ToArray();
        }

        public int Compare(T x, T y)
        {
            foreach (var comparer in _comparers)
            {
                var result = comparer?.Compare(x, y) ?? 0;
                if (result != 0) return result;
            }
            return 0;
        }
    }
}
