/*
 * A person manager that bundles a tree person manager and a contact person manager for the
 * matchers.
 */
namespace FTM.Research
{
    using RecordLinkingFramework;

    using BusinessEntities.ContactMatch;

    public interface ICompositeContactPersonManager : PersonManager
    {
        IFtmPersonManager PersonManager { get; }
        IContactPersonManager ContactManager { get; }
    }
}
