// Stand-in for the host's Findmypast service model (Sync.ATM3.FMP.Model) as src/ builds and reads it; plain Newtonsoft-friendly classes.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sync.ATM3.FMP.Model
{
    public class Person
    {
        public string GivenNames { get; set; }
        public string Surnames { get; set; }
        public int Gender { get; set; }
        public string BirthDate { get; set; }
        public string BirthPlace { get; set; }
        public string DeathDate { get; set; }
        public string DeathPlace { get; set; }
    }

    public class Spouse : Person
    {
        public Spouse() { }
        public Spouse(string givenNames, string surnames, List<Person> childs)
        {
            GivenNames = givenNames; Surnames = surnames; Childs = childs;
        }
        public string MarriageDate { get; set; }
        public string MarriagePlace { get; set; }
        public List<Person> Childs { get; set; }
    }

    public class Parent
    {
        public Person Father { get; set; }
        public Person Mother { get; set; }
        public string MarriageDate { get; set; }
        public string MarriagePlace { get; set; }
        public List<Person> Siblings { get; set; }
    }

    public class FMPYearRange { public int? Year { get; set; } }

    public class FMPSearchRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public FMPYearRange Birth { get; set; }
        public FMPYearRange Death { get; set; }
        public string Where { get; set; }
        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    public class FMPSearchResponse { public string ResultUrl { get; set; } }

    public class FMPMatchPersonRequest
    {
        public FMPMatchPersonRequest() { }
        public FMPMatchPersonRequest(Person person, Parent parent, List<Spouse> spouses)
        {
            Person = person; Parent = parent; Spouses = spouses;
        }
        public Person Person { get; set; }
        public Parent Parent { get; set; }
        public List<Spouse> Spouses { get; set; }
        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    public class FMPMatchPersonResponse { public string Link { get; set; } }

    public class FMPHint
    {
        public string UppId { get; set; }
        public string Status { get; set; }
    }

    public class FMPListHintResponse { public List<FMPHint> Hints { get; set; } }
}
