/*
 * An empty subclass that puts the shared workspace names under the research namespace.
 */
namespace FTM.Research.Constants
{
	public class WorkspaceNames : UI.Common.Constants.WorkspaceNames
	{
	}
}
