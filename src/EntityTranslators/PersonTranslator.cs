/*
 * Converts people between the desktop IPerson and the service PersonType. Outgoing people carry
 * their IDs, name, sex and up to three vital facts, with each part translated by its own
 * translator. Incoming people are built from ID, name and sex only, and RecordTranslator adds
 * their facts and evidence afterwards.
 */
using System.Collections.Generic;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Data;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Person objects.
    /// </summary>
    internal class PersonTranslator : EntityMapperTranslator<IPerson, FTM.Services.PersonType>
    {
        /// <summary>
        /// Converts an instance of a BSN Person to a SVC PersonType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.PersonType BusinessToOther(IEntityTranslatorService service, IPerson value)
        {
            var person = new FTM.Services.PersonType();
            // ID and PID are sent in their string forms; ExternalID is sent only when it reports
            // itself valid, and otherwise the service field stays unset.
            person.ID = value.ID.ToString();
            person.PID = value.PID.ToString();
            if (value.ExternalID.IsValid)
                person.ExternalID = value.ExternalID.ToString();
            person.Name = service.Translate<FTM.Services.PersonNameType>(value.Name);
            person.Sex = service.Translate<FTM.Services.SexType>(value.Sex);
            // Only the birth, death and marriage facts are sent, in that order, and any that are
            // null are skipped; a person with none sends an empty fact array.
            var celements = new List<IFact>();
            if (value.Birth != null) 
                celements.Add(value.Birth);
            if (value.Death != null) 
                celements.Add(value.Death);
            if (value.Marriage != null) 
                celements.Add(value.Marriage);
            person.Facts = service.Translate<FTM.Services.FactType[]>(celements.ToArray());
            return person;
        }

        /// <summary>
        /// Converts an instance of a SVC PersonType to the corresponding BSN Person.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override IPerson OtherToBusiness(IEntityTranslatorService service, FTM.Services.PersonType value)
        {
            // PID and ExternalID are not read back, so on this side the person is identified by
            // the service ID alone, which RecordTranslator uses to avoid attaching a person twice.
            return new Person(new PersonData()
                {
                    ID = value.ID,
                    Name = service.Translate<PersonName>(value.Name),
                    Sex = service.Translate<Sex>(value.Sex),
                });
        }
    }
}
