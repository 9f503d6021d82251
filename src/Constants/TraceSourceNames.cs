/*
 * Adds no trace source names of its own and exposes the inherited ones under the research
 * namespace.
 */
namespace FTM.Research.Constants
{
    public class TraceSourceNames:FTM.UI.Common.Constants.TraceSourceNames 
    {
        public TraceSourceNames()
        {
        }
        
    }
}
