/*
 * An empty subclass that puts the shared trace source names under the research namespace.
 */
namespace FTM.Research.Constants
{
	public class TraceSourceNames : UI.Common.Constants.TraceSourceNames
	{
	}
}
