using System;
using System.Collections.Generic;
using Gx.Common;
using Gx.Conclusion;
using Gx.Links;
using Gx.Source;
using Gx.Types;

namespace TaldaTor.Shared.Interfaces {
	public static class FamilySearchPersonMatchesRequestExtension {
		private const string Id = "sdmp";
		private const string Description = "#sdmp";

		public static FTM.Services.FamilySearch.GetPersonMatchesRequest GetMatchesRequest(this IPerson ftmPerson) {
			var request = new FTM.Services.FamilySearch.GetPersonMatchesRequest {
				persons = new List<Person>(),
				description = Description
			};

			if (ftmPerson == null || ftmPerson is TaldaTor.Shared.Data.Person)
				return request;

			var mainPerson = ConvertPerson(ftmPerson, true);

			request.persons.Add(mainPerson);

			AddParents(request, ftmPerson, mainPerson);

			AddSpouse(request, ftmPerson, mainPerson);

			AddChildren(request, ftmPerson, mainPerson);				
			
			AddSourceDescription(request, ftmPerson.ID);

			return request;
		}

		public static IEnumerable<IPerson> GetFamilySearchLinkedPersons(this IPerson ftmPerson) {
			yield return ftmPerson;

			if (ftmPerson.Father != null)
				yield return ftmPerson.Father;

			if (ftmPerson.Mother != null)
				yield return ftmPerson.Mother;

			if (ftmPerson.Spouse != null)
				yield return ftmPerson.Spouse;

			foreach (var child in ftmPerson.GetChildren()) {
				yield return child.Person;
			}
		}
		
		private static void AddSourceDescription(FTM.Services.FamilySearch.GetPersonMatchesRequest request, PersonID ftmRootPersonId) {
			request.sourceDescriptions = new List<SourceDescription> {
				new SourceDescription {
					Id = Id,
					About = "#" + ftmRootPersonId
				}
			};
		}

		private static void AddChildren(FTM.Services.FamilySearch.GetPersonMatchesRequest request, IPerson ftmPerson, Person mainPerson) {
			foreach (var child in ftmPerson.GetChildren()) {
				var c = ConvertPerson(child.Person);

				if (c == null)
					continue;

				request.persons.Add(c);

				if (request.relationships == null)
					request.relationships = new List<Relationship>();

				request.relationships.Add(CreateParentChildRelationship(mainPerson, c));
			}
		}

		private static void AddSpouse(FTM.Services.FamilySearch.GetPersonMatchesRequest request, IPerson person, Person mainPerson) {
			var spouse = ConvertPerson(person.Spouse);

			if (spouse == null)
				return;

			request.persons.Add(spouse);

			if (request.relationships == null)
				request.relationships = new List<Relationship>();

			var r = new Relationship { KnownType = RelationshipType.Couple };
			r.SetPerson1(mainPerson);
			r.SetPerson2(spouse);
			r.SetFact(ConvertFact(person.Marriage, FactType.Marriage));

			request.relationships.Add(r);
		}

		private static void AddParents(FTM.Services.FamilySearch.GetPersonMatchesRequest request, IPerson person, Person mainPerson) {
			var father = ConvertPerson(person.Father);
			var mother = ConvertPerson(person.Mother);

			if (father == null && mother == null)
				return;

			if (request.relationships == null)
				request.relationships = new List<Relationship>();

			if (father != null) {
				request.persons.Add(father);
				request.relationships.Add(CreateParentChildRelationship(father, mainPerson));
			}

			if (mother != null) {
				request.persons.Add(mother);
				request.relationships.Add(CreateParentChildRelationship(mother, mainPerson));
			}
		}

		private static Relationship CreateParentChildRelationship(Person parent, Person child) {
			var relationship = new Relationship { KnownType = RelationshipType.ParentChild };
			relationship.SetPerson1(parent);
			relationship.SetPerson2(child);

			return relationship;
		}

		/// <summary>
		/// Inserts the specifed person into a GedcomX Person class.
		/// Note: In GedcomX, the properties types "living" and "description" are reserved
		///	for family tree use and SHOULD NOT used for other purposes.  "living" is used to indicate that
		///	the details of this person should be censored asthey contain potential personal details about
		///	a living individual.  Furthermore "description" is used to exchange names of notable people.
		/// </summary>
		/// <param name="ftmPerson"></param>
		/// <param name="isRootPerson"></param>
		/// <returns></returns>
		private static Person ConvertPerson(IPerson ftmPerson, bool isRootPerson = false) {
			if (!isRootPerson) {
				// TaldaTor does not always have a name value for all the people specified in the FTM person data.
				// It appears TaldaTor is referencing these person ids, but we don't able there term.  Instead of sending minimal person
				// data, which could be valid in this case, we simply don't send their designation to the service.
				if (ftmPerson?.Name == null)
					return null;
			}

			if (ftmPerson == null) {
				return null;
			}

			var person = new Person();

			person.SetId(ftmPerson.ID.ToString());

			person.SetName(ConvertName(ftmPerson.Name));

			person.Gender = ftmPerson.Sex == Sex.Unknown ? null : new Gender(ftmPerson.Sex == Sex.Male ? GenderType.Male : GenderType.Female);

			if (!isRootPerson)
				return person;

			person.SetFact(ConvertFact(ftmPerson.Birth, FactType.Birth));
			person.SetFact(ConvertFact(ftmPerson.Death, FactType.Death));

			return person;
		}

		private static Name ConvertName(IPersonName ftmPersonName) {
			if (ftmPersonName == null) {
				return null;
			}

			var name = new Name();

			var form = new NameForm();
			// records with all space names will just be trimmed.
			var ngnf = ftmPersonName.ToString("ng nf").Trim();
			form.SetFullText(ngnf);
			form.SetPart(NamePartType.Given, ftmPersonName.GivenName);
			form.SetPart(NamePartType.Surname, ftmPersonName.FamilyName);

			name.SetNameForm(form);
			name.SetType(NameType.BirthName);

			return name;
		}

		private static DateInfo ConvertDate(IDate ftmDate) {
			if (ftmDate == null) {
				return null;
			}

			var date = new DateInfo();
			
			if (ftmDate is DateRange) {
				var dr = ftmDate as DateRange;
				date.SetOriginal($"{dr.Begin}-{dr.End}"); //in the form.  Begin-
			}
			else {
				date.SetOriginal(ftmDate.ToString()); 
			}

			return date;
		}

		private static PlaceReference ConvertPlace(IPlace ftmPlace) {
			if (ftmPlace == null) {
				return null;
			}

			var place = new PlaceReference();

			place.SetOriginal(ftmPlace.Name.ToString());

			return place;
		}

		private static Fact ConvertFact(IFact ftmFact, FactType targetType) {
			return ftmFact == null ? null : new Fact(targetType, ConvertDate(ftmFact.Date), ConvertPlace(ftmFact.Place));
		}
	}
}
