/*
 * Converts a family group between the desktop Clan and the service ClanType. Outgoing groups carry
 * both members and facts. Incoming groups are rebuilt from their members only, and
 * RecordTranslator then translates the group's facts, links their evidence and attaches them to
 * the Clan it gets back.
 */
using System.Collections.Generic;
using TaldaTor.Shared.Translators;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Clan objects.
    /// </summary>
    internal class ClanTranslator : EntityMapperTranslator<Clan, FTM.Services.ClanType>
    {
        /// <summary>
        /// Converts an instance of a BSN Clan to a SVC ClanType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.ClanType BusinessToOther(IEntityTranslatorService service, Clan value)
        {
            var clan = new FTM.Services.ClanType();
            // Members are translated as one array, and each element goes through
            // ClanMemberTranslator.
            clan.Members = service.Translate<FTM.Services.ClanMemberType[]>(value.Members);
            // convert the facts, if any
            var celements = new List<IFact>(value.Facts.GetAll()).ConvertAll(f => (Fact) f).ToArray();
            // Each fact was cast to the concrete Fact above, which throws InvalidCastException for
            // any other IFact implementation; the resulting array is translated element by element
            // through the fact translator.
            clan.Facts = service.Translate<FTM.Services.FactType[]>(celements);
            return clan;
        }

        /// <summary>
        /// Converts an instance of a SVC ClanType to the corresponding BSN Clan.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override Clan OtherToBusiness(IEntityTranslatorService service, FTM.Services.ClanType value)
        {
            Clan clan = new Clan();
            // Members must not be null, because foreach over a null array throws; an empty array
            // gives a Clan with no members.
            foreach (var m in value.Members)
                clan.AddMember(service.Translate<ClanMember>(m));
            return clan;
        }
    }
}
