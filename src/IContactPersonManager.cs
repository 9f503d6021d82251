/*
 * A person manager over the contacts being matched. It loads one contact or many, then exposes
 * them by position from 0 to Count minus 1.
 */
using System.Collections.Generic;

using RecordLinkingFramework;

namespace FTM.Research
{
    using TaldaTor.Shared.Contacts;

    public interface IContactPersonManager : PersonManager
    {
        void SetContact(IContact contact);

        void SetContacts(IEnumerable<IContact> contacts);
        int Count { get; }
        IContactWrapper GetContact(int id);
    }
}
