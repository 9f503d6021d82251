/*
 * Converts dates between the desktop IDate kinds and the service DateType, which carries a date as
 * a numeric code string or a range as nested Begin and End dates. Outgoing dates are encoded with
 * Date.Encode. Incoming codes are parsed back to unsigned integers and passed to
 * Date.CreateInstance, so only coded dates survive a round trip.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Date objects.
    /// </summary>
    internal class DateTranslator : EntityMapperTranslator<IDate, FTM.Services.DateType>
    {
        /// <summary>
        /// Converts an instance of a BSN DateType to a SVC DateType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.DateType BusinessToOther(IEntityTranslatorService service, IDate value)
        {
            // Text dates have no coded form, so they produce null, and FactTranslator then sends
            // the fact with no date.
            if (value is TextDate) // no text support in the SVC native call
                return null;
            else if (value is DateRange)
            {
                // For a range, each end is cast to Date and encoded separately into a nested
                // DateType, and the outer Code is left unset.
                DateRange drng = (DateRange) value;
                return new FTM.Services.DateType()
                {
                    Begin = new FTM.Services.DateType() { Code = Date.Encode((Date) drng.Begin).ToString() },
                    End = new FTM.Services.DateType() { Code = Date.Encode((Date) drng.End).ToString() },
                };
            }
            else
                return new FTM.Services.DateType()
                {
                    Code = Date.Encode((Date) value).ToString(),
                };
        }

        /// <summary>
        /// Converts an instance of a SVC DateType to the corresponding BSN DateType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override IDate OtherToBusiness(IEntityTranslatorService service, FTM.Services.DateType value)
        {
            // A non-null End marks a range, and the range then also needs a non-null Begin that
            // carries a code.
            if (value.End != null)
            {
                // uint.Parse throws FormatException for a code that is not a plain unsigned
                // decimal and OverflowException for values above 4294967295; for example, the code
                // "12345" becomes 12345.
                uint? bval = uint.Parse(value.Begin.Code);
                uint? eval = uint.Parse(value.End.Code);
                // Both parsed codes go to the two-argument CreateInstance, which builds the range;
                // when End is absent, the outer Code is parsed on its own instead.
                return TaldaTor.Shared.Date.CreateInstance(bval, eval);
            }
            else
                return TaldaTor.Shared.Date.CreateInstance((uint) uint.Parse(value.Code));
        }
    }
}
