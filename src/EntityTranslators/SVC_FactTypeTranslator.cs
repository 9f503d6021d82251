/*
 * Converts fact types between the desktop IFactType and the service FactTypeType by name. Standard
 * types are looked up by name in both directions. An incoming Custom type becomes a new
 * single-valued custom fact type that carries the service label and a number from a counter shared
 * by every instance.
 */
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for FactType objects.
    /// </summary>
    internal class SVC_FactTypeTranslator : EntityMapperTranslator<IFactType, FTM.Services.FactTypeType>
    {
        /// <summary>
        /// The counter is static, so all instances draw from one sequence that starts at 1000; each
        /// incoming Custom type takes the current value and advances it, so the first gets 1000 and
        /// the next 1001.
        /// </summary>
        static int _nextId = 1000;

        /// <summary>
        /// Converts an instance of a BSN FactType to a SVC FactTypeType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.FactTypeType BusinessToOther(IEntityTranslatorService service, IFactType value)
        {
            var ft = new FTM.Services.FactTypeType();
            // Enum.Parse is case-sensitive here and throws ArgumentException when the desktop name
            // is not a member of FactTypeTypeName, so every desktop type that is sent must share a
            // service name.
            ft.Name = (FTM.Services.FactTypeTypeName) System.Enum.Parse(typeof(FTM.Services.FactTypeTypeName), value.Name);
            ft.Label = value.Label;
            return ft;
        }

        /// <summary>
        /// Converts an instance of a SVC FactType to the corresponding BSN FactType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override IFactType OtherToBusiness(IEntityTranslatorService service, FTM.Services.FactTypeType value)
        {
            // A custom service type has no default to look up, so a new type is built around its
            // label; every other name is passed as a string to FactTypeData.GetDefault for the
            // standard definition.
            if (value.Name == FTM.Services.FactTypeTypeName.Custom) // need to create a custom fact type
                return new FactType(new FactTypeData()
                {
                    ID = (FactTypeID) _nextId++,
                    Name = FTM.Services.FactTypeTypeName.Custom.ToString(),
                    Info = FactTypeInfo.CustomSingle,
                    Label = value.Label,
                });
            else // otherwise, use the value to get the default
                return new FactType(FactTypeData.GetDefault(value.Name.ToString()));
        }
    }
}
