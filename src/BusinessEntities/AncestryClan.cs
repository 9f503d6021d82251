/*
 * Holds a person's first and middle name and last name as two plain strings.
 */
namespace FTM.Research.BusinessEntities
{
    public class AncestryClan
    {
        public string FirstMiddleName { get; set; }

        public string LastName { get; set; }
    }
}
