/*
 * Holds one person's ID, family name, full name and sex as a match candidate, built from one of
 * four tuple shapes. Tuples that carry sex as a string pass it through Utils.TranslateSex, and
 * tuples that carry a long ID cast it to Int32 before converting it to PersonID.
 */
using FTM.Shared;
using TaldaTor.Shared.Interfaces;
using System;

namespace FTM.Research
{
    public class MatchPersonData
    {
        public PersonID PersonID { get; set; }
        public string PersonFamilyName { get; set; }
        public string PersonFullName { get; set; }
        public Sex PersonSex { get; set; }

        public MatchPersonData((PersonID, string, string, string) data)
        {
            PersonID = data.Item1;
            PersonFamilyName = data.Item2;
            PersonFullName = data.Item3;
            PersonSex = Utils.TranslateSex(data.Item4);
        }
        public MatchPersonData((PersonID, string, string, Sex) data)
        {
            PersonID = data.Item1;
            PersonFamilyName = data.Item2;
            PersonFullName = data.Item3;
            PersonSex = data.Item4;
        }
        public MatchPersonData((long, string, string, string) data)
        {
            // The long is cast to Int32 before PersonID, so IDs are only carried over unchanged
            // when they fit the Int32 range.
            PersonID = (PersonID)(Int32)data.Item1;
            PersonFamilyName = data.Item2;
            PersonFullName = data.Item3;
            PersonSex = Utils.TranslateSex(data.Item4);
        }
        public MatchPersonData((long, string, string, Sex) data)
        {
            PersonID = (PersonID)(Int32)data.Item1;
            PersonFamilyName = data.Item2;
            PersonFullName = data.Item3;
            PersonSex = data.Item4;
        }
    }
}
