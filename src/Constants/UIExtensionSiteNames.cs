/*
 * Adds no names of its own and exposes the inherited UI extension site names under the research
 * namespace.
 */
namespace FTM.Research.Constants
{
    public class UIExtensionSiteNames : FTM.UI.Common.Constants.UIExtensionSiteNames 
    {
        public UIExtensionSiteNames()
        {
        }
    }
}
