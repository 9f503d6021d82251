/*
 * Pairs a contact and a tree person with the score either matcher gave them. Being a struct, it is
 * copied on assignment and boxed when stored as an interface.
 */
namespace FTM.Research.BusinessEntities.ContactMatch
{
    using TaldaTor.Shared.Contacts;
    using TaldaTor.Shared.Interfaces;

    public struct MatchScore : IScore, IPersonContactsMatchScore
    {
        public IPerson Person { get; }
        public IContact Contact { get; }
        public int Score { get; set; }

        public MatchScore(IContact contact, IPerson person, int score)
        {
            Person = person;
            Contact = contact;
            Score = score;
        }
    }
}
