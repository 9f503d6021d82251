/*
 * A Record that also carries a service endpoint in View. The focus-person constructor is internal,
 * so only this assembly creates records bound to a focus person.
 */
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.BusinessEntities
{
    // A record found via a search provider in the phase of Web Merging
    //
    public class SearchRecord : Record
    {
        private FTM.Services.Endpoint _view;
        public SearchRecord() : base() { }

        internal SearchRecord(PersonID focusPerson) : base(focusPerson) { }

        public FTM.Services.Endpoint View
        {
            get { return _view; }
            set { _view = value; }
        }
    }
}
