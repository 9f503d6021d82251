using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using FTM.Services;

namespace FTM.Research.BusinessEntities
{
    /// <summary>
    /// A <see cref="Record"/> that is acquired through a search.
    /// </summary>
    public class SearchRecord : Record
    {
        private Endpoint _view;
        public SearchRecord()
        { }
        internal SearchRecord(PersonID focusPerson) : base(focusPerson)
        { }
        /// <summary>
        /// The view the <see cref="SearchRecord"/> is associated with.
        /// </summary>
        public Endpoint View 
        {
            get { return _view; } 
            set { _view = value; }
        }
    }
}
