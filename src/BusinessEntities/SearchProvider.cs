/*
 * A search provider whose ID, name, label and type are fixed at construction, while Host can be
 * reassigned. Equality and hashing use those four fields only. Providers with the same values are
 * therefore equal even when their hosts differ, and an AncestrySearchProvider equals a plain
 * provider with the same fields.
 */
using System;

using FTM.Shared;

namespace FTM.Research.BusinessEntities
{
    /// <summary>
    /// A search service provider which knows how to build a specific search query and return
    /// a set of record data in a specific format. A search template has a content root URI
    /// from which the search engine will compose an authoritative search query after consuming
    /// the search criteria as input.  The search template also contains a styling context
    /// template so that the content returned can be styled to look native to the user interface.
    /// </summary>
    public class SearchProvider : FTM.Shared.Controls.ResearchService.SearchProvider
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _label;
        private readonly SearchProvider.ProviderType _type;
        /// <summary>
        /// Protected so that subclasses such as AncestrySearchProvider can use the browser
        /// directly; it is null until Host is set.
        /// </summary>
        protected IMyWebBrowser host;

        public SearchProvider(int id, string name, string label, ProviderType type) 
        {
            _id = id;
            _name = name;
            _label = label;
            _type = type;
        }

        public IMyWebBrowser Host
        {
            get { return host; }
            set { host = value; }
        }
        
        public int ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Label
        {
            get { return _label; }
        }

        public ProviderType Type
        {
            get { return _type; }
        }

        public override bool Equals(object obj)
        {
            SearchProvider sp = obj as SearchProvider;
            if (sp == null)
            {
                return false;
            }

            return Equals(sp);
        }

        /// <summary>
        /// Called only after the null check in Equals(object), so other must not be null.
        /// </summary>
        protected bool Equals(SearchProvider other)
        {
            return _id == other._id && string.Equals(_name, other._name) && string.Equals(_label, other._label) && _type == other._type;
        }

        public override int GetHashCode()
        {
            // Hashes by multiplying and XOR-ing the same fields Equals uses, counting null strings
            // as 0. For ID 1, null name and label, and type Other, 397×397×397 is 62,570,773, and
            // XOR with 1 gives 62,570,772.
            return ((((_id*397) ^ (_name != null ? _name.GetHashCode() : 0))*397) ^
                    (_label != null ? _label.GetHashCode() : 0))*397 ^ (int) _type;
        }

        /// <summary>
        /// The values are explicit, so the numeric form of each type stays fixed.
        /// </summary>
        public enum ProviderType
        {
            TaldaTor = 0,
            Other = 1,
        }
    }
}
