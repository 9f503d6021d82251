/*
 * Adds no names of its own and exposes the inherited workspace names under the research namespace.
 */
namespace FTM.Research.Constants
{
    public class WorkspaceNames : FTM.UI.Common.Constants.WorkspaceNames
    {
        public WorkspaceNames()
        {
        }
    }
}
