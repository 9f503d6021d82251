/*
 * A person manager over tree people; callers set DataService before calling GetFtmPerson.
 */
using RecordLinkingFramework;

namespace FTM.Research
{
    using TaldaTor.Shared.Interfaces;

    public interface IFtmPersonManager : PersonManager
    {
        IPerson GetFtmPerson(long personId);
        IDataService DataService { set; }
    }
}
