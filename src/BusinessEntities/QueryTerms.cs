/*
 * Holder of the query-term types that SearchService imports statically; the query-term requests
 * and responses themselves travel as JSON strings, so it declares no members of its own.
 */
namespace FTM.Research.BusinessEntities
{
    public static class QueryTerms
    {
    }
}
