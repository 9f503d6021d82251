/*
 * Wraps a search location URI fixed at construction. The constructor is internal, so templates
 * come only from code in this assembly, such as SearchTemplateTranslator.
 */
using FTM.Shared;

namespace FTM.Research.BusinessEntities
{
    /// <summary>
    /// A search template represents a search query whose values have not been populated. It
    /// has a URI base query (server side) and an XSL document that will be applied client side
    /// to the returned results.
    /// </summary>
    public class SearchTemplate : FTM.Shared.Controls.ResearchService.SearchTemplate
    {
        private System.Uri _location;

        internal SearchTemplate(System.Uri location)
        {
            _location = location;
        }

        public System.Uri Location
        {
            get { return _location; }
        }
    }
}
