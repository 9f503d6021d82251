using TaldaTor.Shared.Contacts;

namespace FTM.Research
{
    /// <summary>
    /// Wrapper class for IContact which contains property to return valid IDs for RLF Contacts 
    /// </summary>
    class ContactWrapper : IContactWrapper
    {     
        public ContactWrapper(long id, IContact contact)
        {
            Id = id;
            Contact = contact;
        }

        public long Id { get; }

        public IContact Contact { get; }
    }
}
