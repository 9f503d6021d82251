/*
 * Wraps a search location Uri fixed at construction; the constructor is internal, so only this
 * assembly creates templates.
 */
using System;
using FTM.Services.Research;

namespace FTM.Research.BusinessEntities
{
    public class SearchTemplate : FTM.Services.Research.SearchTemplate
    {
        private Uri _location;

        internal SearchTemplate(Uri location)
        {
            _location = location;
        }

        public Uri Location
        {
            get { return _location; }
        }
    }
}
