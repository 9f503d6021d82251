/*
 * An empty subclass that puts the shared extension site names under the research namespace.
 */
namespace FTM.Research.Constants
{
	public class UIExtensionSiteNames : UI.Common.Constants.UIExtensionSiteNames
	{
	}
}
