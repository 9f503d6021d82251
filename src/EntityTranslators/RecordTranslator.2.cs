/*
 * Builds a SearchRecord from a service RecordType. The reverse direction always throws. The
 * sections run in a fixed order because later ones look up what earlier ones attached. Sources
 * resolve repositories by numeric ID, citations resolve sources and media, and the facts on people
 * and clans resolve citations. Changing the order would leave those lookups empty. AttachEvidence
 * turns each evidence entry that names a known citation into a new reference carrying that entry's
 * PID.
 */
using System;
using FTM.Research.BusinessEntities;
using FTM.Services;
using FTM.Shared;
using FTM.Shared.Translator;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using Repository = TaldaTor.Shared.Data.Repository;

namespace FTM.Research.EntityTranslators
{
	/// <summary>	
	///	This class is used to translate Obsolete RecordData to RecordType.	
	///	</summary>	
	internal class RecordTranslator : EntityMapperTranslator<Record, RecordType>
	{
		protected override RecordType BusinessToOther(IEntityTranslatorService service, Record value)
		{
			// Only DTO-to-record translation is supported, so any call in this direction ends in
			// NotSupportedException.
			throw new NotSupportedException();
		}

		protected override Record OtherToBusiness(IEntityTranslatorService service, RecordType value)
		{
			var retVal = new SearchRecord(value.Focus);
			retVal.ID = value.ID;

			#region media

			// Media come first so the MediaReferences on citations below can be resolved against
			// retVal.Media.
			if (value.Media != null)
			{
				foreach (var mediaType in value.Media)
				{
					Media media = service.Translate<Media>(mediaType);
					retVal.Media.Attach(media);
				}
			}

			#endregion

			#region repositories

			// Repositories must be attached before sources, because each source looks its
			// repository up here.
			if (value.Repository != null)
			{
				foreach (var repositoryType in value.Repository)
				{
					Repository repository = service.Translate<Repository>(repositoryType);
					retVal.Repositories.Attach(repository);
				}
			}

			#endregion

			#region sources

			if (value.Source != null)
			{
				foreach (var sourceType in value.Source)
				{
					var source = service.Translate<Source>(sourceType);

					if (!string.IsNullOrEmpty(sourceType.RepositoryID))
					{
						int repoID;

						// A RepositoryID of "3" is resolved with Repositories.Get(3). A
						// non-numeric value such as "R3" fails TryParse and leaves
						// source.Repository as the source translator set it.
						if (int.TryParse(sourceType.RepositoryID, out repoID))
							source.Repository = retVal.Repositories.Get(repoID);
					}

					retVal.Sources.Attach(source);
				}
			}

			#endregion

			#region citations

			// Citations need the sources and media above. They must also be attached before people
			// and clans, whose fact evidence refers to them.
			if (value.Citation != null)
			{
				foreach (var citationType in value.Citation)
				{
					var citation = service.Translate<SourceCitation>(citationType);

					if (!string.IsNullOrEmpty(citationType.SourceID))
						citation.Master = retVal.Sources.Get(citationType.SourceID);

					if (citationType.MediaReferences != null)
					{
						foreach (var mediaRef in citationType.MediaReferences)
						{
							IMedia media = retVal.Media.Get(mediaRef);
							citation.Media.Attach(media);
						}
					}

					retVal.Citations.Attach(citation);
				}
			}

			#endregion

			#region people

			if (value.People != null)
			{
				foreach (var personType in value.People)
				{
					var person = service.Translate<Person>(personType);

					// A person whose ID is already attached is not added again. Facts are still
					// applied to the instance just translated for this entry.
					if (retVal.People.Get(person.ID) == null)
						retVal.People.Attach(person);

					// The loop uses personType.Facts with no null check, so every person DTO must
					// carry a Facts array.
					foreach (var factType in personType.Facts)
					{
						IFact fact;

						// Birth and marriage facts are not translated again. Their evidence goes
						// onto the person's preferred fact of that type, taken from GetPreferred.
						// Any other fact is translated, given its evidence, and then attached to
						// the person.
						if (factType.Type.Name == FactTypeTypeName.Birth)
						{
							fact = person.Facts.GetPreferred(FactTypeID.Birth);
							AttachEvidence(fact, factType, retVal.Citations);
						}
						else if (factType.Type.Name == FactTypeTypeName.Marriage)
						{
							fact = person.Facts.GetPreferred(FactTypeID.Marriage);
							AttachEvidence(fact, factType, retVal.Citations);
						}
						else
						{
							fact = service.Translate<Fact>(factType);
							AttachEvidence(fact, factType, retVal.Citations);
							person.Facts.Attach(fact);
						}
					}
				}
			}

			#endregion

			#region clans

			if (value.Clans != null)
			{
				// The clan array is sized from the DTO array and filled by index. It is assigned
				// to retVal only once every clan has been built.
				var items = new TaldaTor.Shared.Data.Clan[value.Clans.Length];

				int i = 0;
				foreach (var clanType in value.Clans)
				{
					var clan = service.Translate<TaldaTor.Shared.Data.Clan>(clanType);

					foreach (var factType in clanType.Facts)
					{
						var fact = service.Translate<TaldaTor.Shared.Data.Fact>(factType);
						
						// The same evidence handling as AttachEvidence, but for data facts. An
						// evidence reference that names no known citation is skipped.
						if (factType.Evidence != null)
						{
							foreach (var evidenceType in factType.Evidence)
							{
								SourceID sourceID = evidenceType.CitationReference;
								ICitation citation = retVal.Citations.Get(sourceID);

								if (citation == null)
									continue;
								
								// The found citation is cast to the concrete data SourceCitation
								// so that a reference to it can be built. The reference carries
								// this evidence entry's PID.
								var evidence = new TaldaTor.Shared.Data.SourceCitationReference((TaldaTor.Shared.Data.SourceCitation) citation);
								evidence.PID = evidenceType.PID;
								fact.Citations.Attach(evidence);
							}
						}

						clan.Facts.Attach(fact);
					}

					items[i++] = clan;
				}

				retVal.Clans = items;
			}
			#endregion

			// The view endpoint is translated last and does not depend on any of the collections
			// above.
			retVal.View = service.Translate<Endpoint>(value.View);
				
			return retVal;
		}

	    /// <summary>
	    /// Adds nothing when Evidence is null. For each entry, it resolves the citation reference
	    /// against the record's citations. An entry whose citation is found becomes a new
	    /// SourceCitationReference with that entry's PID, attached to dst. Entries whose citation
	    /// is not found are dropped.
	    /// </summary>
	    private void AttachEvidence(IFact dst, FactType src, TaldaTor.Shared.CitationManager citations)
	    {
	        if (src.Evidence != null)
	        {
	            foreach (var evidence in src.Evidence)
	            {
	                var sourceID = (SourceID) evidence.CitationReference;
	                var masterCitation = citations.Get(sourceID);

	                if (masterCitation != null)
	                {
	                    var citation = new TaldaTor.Shared.Data.SourceCitationReference((SourceCitation) masterCitation);
	                    citation.PID = evidence.PID;
	                    dst.Citations.Attach(citation);
	                }
                }
            }
	    }
	}
}
