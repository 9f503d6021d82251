/*
 * Converts search criteria between the in-app SearchCriteria object and the service contract type,
 * in both directions. The translator service passed in converts the clan, the people and each
 * person. Outbound, the contract object is created from a stored type, so HintCriteriaTranslator
 * can reuse the same mapping to produce HintCriteriaType instances. Citations are reduced to
 * distinct valid PID strings on the way out. Inbound, the focus is parsed back from text, people
 * are added one at a time, and citations are not read back.
 */
using System;
using System.Collections.Generic;
using Library.IO;
using Library.Logic;
using FTM.Data.Collections;
using TaldaTor.Shared.Input.Formatters;
using TaldaTor.Shared.Data;

namespace FTM.Research.EntityTranslators
{
    internal class SearchCriteriaTranslator : TaldaTor.Shared.Translators.EntityMapperTranslator<BusinessEntities.SearchCriteria, FTM.Services.SearchCriteriaType>
    {
        /// <summary>
        /// Contract type to instantiate. It must derive from SearchCriteriaType and have a public
        /// parameterless constructor, or the create-and-cast in BusinessToOther fails.
        /// </summary>
        private System.Type _criteriaType;

        internal SearchCriteriaTranslator()
        {
            this._criteriaType = typeof(FTM.Services.SearchCriteriaType);
        }

        /// <summary>
        /// Only the prototype's runtime type is kept; the instance itself is not used again.
        /// </summary>
        internal SearchCriteriaTranslator(FTM.Services.SearchCriteriaType prototype)
        {
            this._criteriaType = prototype.GetType();
        }

        protected override FTM.Services.SearchCriteriaType BusinessToOther(TaldaTor.Shared.Translators.IEntityTranslatorService service, BusinessEntities.SearchCriteria value)
        {
            FTM.Services.SearchCriteriaType criteriaT = (FTM.Services.SearchCriteriaType)System.Activator.CreateInstance(this._criteriaType);
            criteriaT.Focus = value.FocusPerson.ToString();
            criteriaT.Clan = service.Translate<FTM.Services.ClanType>(value.Clan);
            criteriaT.People = service.Translate<FTM.Services.PersonType[]>(value.People);
            
            // When the array is null or empty, Citations keeps the contract object's default
            // value.
            if ((value.Citations != null) && (value.Citations.Length > 0))
            {
                Dictionary<string, string> citations = new Dictionary<string, string>();
            
                foreach (TaldaTor.Shared.Interfaces.ICitation citation in value.Citations)
                {
                    // Citations whose PID is not valid are skipped, and repeated PIDs keep one
                    // entry, so PIDs A, A and B yield two strings.
                    if((citation.PID.IsValid))
                    {
                        string strFSID = citation.PID.ToString();
                        if (!citations.ContainsKey(strFSID))
                        {
                            citations.Add(strFSID, strFSID);
                        }
                    }
                }

                criteriaT.Citations = (new List<string>(citations.Values)).ToArray();
            }

            return criteriaT;
        }

        protected override BusinessEntities.SearchCriteria OtherToBusiness(TaldaTor.Shared.Translators.IEntityTranslatorService service, FTM.Services.SearchCriteriaType value)
        {
            BusinessEntities.SearchCriteria criteria = new BusinessEntities.SearchCriteria();
            int focus = 0;
            // TryParse leaves focus at 0 on failure, so a Focus of "42" gives person 42 while null
            // or "abc" gives 0.
            int.TryParse(value.Focus, out focus);
            criteria.FocusPerson = (TaldaTor.Shared.Interfaces.PersonID)focus;
            criteria.Clan = service.Translate<TaldaTor.Shared.Data.Clan>(value.Clan);
            
            // Each person goes through AddPerson, which drops a person already in the list.
            foreach (FTM.Services.PersonType personT in value.People)
            {
                criteria.AddPerson(service.Translate<TaldaTor.Shared.Interfaces.IPerson>(personT));
            }
            return criteria;
        }
    }

    internal class HintCriteriaTranslator : SearchCriteriaTranslator
    {
        internal HintCriteriaTranslator()
            : base(new FTM.Services.HintCriteriaType())
        {
        }

        /// <summary>
        /// True for HintCriteriaType (or a subtype) to SearchCriteria. Also true for SearchCriteria
        /// to any type HintCriteriaType can be assigned to, such as SearchCriteriaType itself.
        /// </summary>
        public override bool CanTranslate(Type targetType, Type sourceType)
        {
            return (typeof(BusinessEntities.SearchCriteria).IsAssignableFrom(targetType) && typeof(FTM.Services.HintCriteriaType).IsAssignableFrom(sourceType))
                || (targetType.IsAssignableFrom(typeof(FTM.Services.HintCriteriaType)) && typeof(BusinessEntities.SearchCriteria).IsAssignableFrom(sourceType));
        }
    }
}
