/*
 * Describes a search location by id, name, label and provider type, with value equality over those
 * four fields. Host is a settable browser reference left out of equality and hashing, so assigning
 * it never changes how providers compare.
 */
using System;
using FTM.Services.Research;
using FTM.Shared;

namespace FTM.Research.BusinessEntities
{
    public class SearchProvider : FTM.Services.Research.SearchProvider
    {
        public enum ProviderType { TaldaTor, Other }

        private readonly int _id;
        private readonly string _name;
        private readonly string _label;
        private readonly ProviderType _type;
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
            SearchProvider searchProvider = obj as SearchProvider;
            if (searchProvider == null)
            {
                return false;
            }

            // The typed overload is reached only after the null check, because it reads the other
            // provider's fields without testing for null.
            return Equals(searchProvider);
        }

        protected bool Equals(SearchProvider other)
        {
            return _id == other._id &&
                string.Equals(_name, other._name) &&
                string.Equals(_label, other._label) &&
                _type == other._type;
        }

        public override int GetHashCode()
        {
            // The hash mixes the same four fields as Equals, so equal providers hash alike; for id
            // 1, null name and label, and type TaldaTor (0) it is 397*397*397, which is
            // 62,570,773.
            return (((_id * 397 ^ (_name != null ? _name.GetHashCode() : 0)) * 397
                ^ (_label != null ? _label.GetHashCode() : 0)) * 397) ^ (int) _type;
        }
    }
}
