/*
 * Assembles a search record from the service response by translating each block through the shared
 * translator service and then linking the pieces by reference. Blocks are read in dependency
 * order: media and repositories first, then sources that point at repositories, then citations
 * that point at sources and media, and last the people and family groups whose facts cite those
 * citations as evidence. Each later block looks up earlier ones in the record's managers, so
 * reordering the blocks would leave those links unresolved.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Translators;
using FTM.Research.BusinessEntities;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.EntityTranslators
{
    using Media = TaldaTor.Shared.Data.Media;
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Record objects.
    /// </summary>
    internal class RecordTranslator : EntityMapperTranslator<Record, FTM.Services.RecordType>
    {
        /// <summary>
        /// Converts an instance of a BSN Record to a SVC RecordType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.RecordType BusinessToOther(IEntityTranslatorService service, Record value)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Converts an instance of a SVC RecordType to the corresponding BSN Record.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override Record OtherToBusiness(IEntityTranslatorService service, FTM.Services.RecordType value)
        {
            // The record is created as a SearchRecord from the service Focus, which is what allows
            // the View endpoint to be set at the end.
            Record record = new SearchRecord(value.Focus);
            record.ID = value.ID;
            // add the blocks of data in an order related to their presence
            if (value.Media != null)
                foreach (var m in value.Media)
                {
                    Media media = service.Translate<Media>(m);
                    record.Media.Attach(media);
                }
            // Repositories must be attached before sources, because each source looks up its
            // repository in this manager.
            if (value.Repository != null)
                foreach (var r in value.Repository)
                {
                    Repository repo = service.Translate<Repository>(r);
                    record.Repositories.Attach(repo);
                }
            if (value.Source != null)
                foreach (var s in value.Source)
                {
                    var src = service.Translate<Source>(s);
                    int repoId;
                    // A source is linked to a repository only when its RepositoryID parses as an
                    // integer; an empty or non-numeric ID such as "R1" leaves Repository unset
                    // instead of failing.
                    if (!string.IsNullOrEmpty(s.RepositoryID) && int.TryParse(s.RepositoryID, out repoId))
                    {
                        src.Repository = record.Repositories.Get(repoId);
                    }
                    record.Sources.Attach(src);
                }
            // Citations come after sources and media so that both lookups below can find what they
            // refer to.
            if (value.Citation != null)
                foreach (var c in value.Citation)
                {
                    SourceCitation cite = service.Translate<SourceCitation>(c);
                    // connect to source, if any
                    if (!string.IsNullOrEmpty(c.SourceID))
                        cite.Master = record.Sources.Get(c.SourceID);
                    // Each media reference is resolved against the media attached above and then
                    // attached to the citation.
                    if (c.MediaReferences != null)
                        foreach (var mr in c.MediaReferences)
                            cite.Media.Attach(record.Media.Get(mr));
                    record.Citations.Attach(cite);
                }
            if (value.People != null)
                foreach (var p in value.People)
                {
                    var per = service.Translate<Person>(p);
                    // A person whose ID is already in the record is not attached a second time.
                    if (record.People.Get(per.ID) == null)
                        record.People.Attach(per);
                    // handle the facts
                    foreach (var f in p.Facts)
                    {
                        IFact fact;
                        // Name and sex facts already exist on the person from PersonTranslator, so
                        // for these types the service fact only adds its evidence to the person's
                        // preferred fact of that type and is not added as a new fact.
                        if (f.Type.Name == FTM.Services.FactTypeTypeName.Name)
                        {
                            fact = per.Facts.GetPreferred(FactTypeID.Name);
                            AttachEvidence(fact, f, record.Citations);
                        }
                        else if (f.Type.Name == FTM.Services.FactTypeTypeName.Sex)
                        {
                            fact = per.Facts.GetPreferred(FactTypeID.Sex);
                            AttachEvidence(fact, f, record.Citations);
                        }
                        else
                        {
                            fact = service.Translate<Fact>(f);
                            // attach any evidence
                            AttachEvidence(fact, f, record.Citations);
                            per.Facts.Attach(fact);
                        }
                    }
                }
            // Family groups come last; ClanTranslator rebuilds only their members, so their facts
            // and evidence are translated and attached here.
            if (value.Clans != null)
            {
                // The array is sized to the service count and filled in order, so pos ends equal
                // to its length.
                Clan[] clans = new Clan[value.Clans.Length];
                int pos = 0;
                foreach (var c in value.Clans)
                {
                    Clan clan = service.Translate<Clan>(c);
                    foreach (var f in c.Facts)
                    {
                        // attach any evidence
                        Fact cfact = service.Translate<Fact>(f);
                        if (f.Evidence != null)
                            foreach (var e in f.Evidence)
                            {
                                SourceID cref = e.CitationReference;
                                // Each evidence entry's citation is looked up among the record's
                                // citations and wrapped in a new reference that carries the
                                // entry's PID.
                                ICitation cit = record.Citations.Get(cref);
                                if (cit == null)
                                    continue;
                                SourceCitationReference citRef = new SourceCitationReference(
                                    (SourceCitation) cit);
                                citRef.PID = e.PID;
                                cfact.Citations.Attach(citRef);
                            }
                        clan.Facts.Attach(cfact);
                    }
                    clans[pos++] = clan;
                }
                // The finished array replaces the record's Clans as a whole; when the service
                // sends no groups, Clans is left as it was.
                record.Clans = clans;
            }
            // also need to set the endpoint
            ((SearchRecord) record).View = service.Translate<FTM.Services.Endpoint>(value.View);
            return record;
        }

        /// <summary>
        /// Copies evidence from a service fact onto an existing desktop fact by looking up each
        /// entry's citation reference in the record's citations and attaching a new reference that
        /// carries the entry's PID. Entries whose citation is not found are skipped, and a fact
        /// with no evidence is left unchanged.
        /// </summary>
        private void AttachEvidence(IFact dst, FTM.Services.FactType src, CitationManager citations)
        {
            if (src.Evidence != null)
                foreach (var e in src.Evidence)
                {
                    SourceID cref = e.CitationReference;
                    ICitation c = citations.Get(cref);
                    if (c != null)
                    {
                        SourceCitationReference citRef = new SourceCitationReference((SourceCitation)c);
                        citRef.PID = e.PID;
                        (dst as ICitationContainer).Citations.Attach(citRef);
                    }
                }
        }
    }
}
