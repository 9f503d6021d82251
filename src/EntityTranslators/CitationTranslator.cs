/*
 * Maps a web-service citation onto the program's SourceCitation. ID and PID copy across, Detail
 * becomes Location and Text becomes CitationText. Info sets both CitationText and Fields, marking
 * those parts as filled.
 */
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.EntityTranslators;

class CitationTranslator : TaldaTor.Shared.Translators.EntityMapperTranslator<TaldaTor.Shared.Data.SourceCitation, FTM.Services.CitationType>
{
    protected override FTM.Services.CitationType BusinessToOther(TaldaTor.Shared.Translators.IEntityTranslatorService service, TaldaTor.Shared.Data.SourceCitation value)
    {
        throw new System.Exception("The method or operation is not implemented.");
    }

    protected override TaldaTor.Shared.Data.SourceCitation OtherToBusiness(TaldaTor.Shared.Translators.IEntityTranslatorService service, FTM.Services.CitationType value)
    {
        return new TaldaTor.Shared.Data.SourceCitation(
            new CitationData
            {
                ID = value.ID,
                PID = value.PID,
                Location = value.Detail,
                CitationText = value.Text,
                Info = CitationInfo.CitationText | CitationInfo.Fields
            });
    }
}
