// Stand-in for the Composite UI Application Block's UI extension sites (Microsoft.Practices.CompositeUI.UIElements), written from src's calls: a site registered under a name (a tool strip, menu or item collection) takes the ToolStripItems added to it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Practices.CompositeUI.UIElements
{
    /// <summary>Sites by name; a work item sees the sites of its parents.</summary>
    public class UIExtensionSiteCollection
    {
        readonly WorkItem _owner;
        readonly Dictionary<string, UIExtensionSite> _sites = new Dictionary<string, UIExtensionSite>();

        internal UIExtensionSiteCollection(WorkItem owner) { _owner = owner; }

        public UIExtensionSite this[string siteName]
        {
            get
            {
                for (var wi = _owner; wi != null; wi = wi.Parent)
                    if (wi.UIExtensionSites._sites.TryGetValue(siteName, out var site)) return site;
                throw new KeyNotFoundException($"UI extension site {siteName} is not registered.");
            }
        }

        /// <summary>Registers a ToolStrip (MenuStrip...), a ToolStripItemCollection or a ToolStripMenuItem (its drop-down) as a site.</summary>
        public void RegisterSite(string siteName, object uiElement) => _sites[siteName] = new UIExtensionSite(uiElement);
    }

    public class UIExtensionSite
    {
        readonly object _element;

        internal UIExtensionSite(object uiElement) { _element = uiElement; }

        ToolStripItemCollection Target
        {
            get
            {
                switch (_element)
                {
                    case ToolStrip strip: return strip.Items;
                    case ToolStripDropDownItem item: return item.DropDownItems;
                    default: return (ToolStripItemCollection)_element;
                }
            }
        }

        public TElement Add<TElement>(TElement uiElement)
        {
            var item = (ToolStripItem)(object)uiElement;
            item.Owner?.Items.Remove(item); // as .NET's Add does (Mono's leaves the item in its former strip)
            Target.Add(item);
            return uiElement;
        }
    }
}
