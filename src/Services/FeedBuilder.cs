/*
 * Collects GEDCOM X documents, given as XML text, into one Atom feed and renders that feed as XML.
 * Each AddEntryContent call deserializes one document, wraps it in an entry with the given id and
 * the current UTC time, and appends it. ToString stamps the feed's result count and then
 * serializes the whole feed.
 */
using FTM.Services.Research;
using Gx.Atom;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace FTM.Research.Services
{
    internal class FeedBuilder<EntryType> where EntryType : Gx.Gedcomx
    {
        public int Count { get => _feed.Entries.Count; }

        /// <summary>
        /// Built once per builder and reused for every entry.
        /// </summary>
        XmlSerializer _entryDeserializer = new XmlSerializer(typeof(EntryType));
        Feed _feed = new Feed { Entries = new List<Entry>() };

        public void AddEntryContent(string id, string content)
        {
             var e = LoadEntry(content);
             // Text that fails to deserialize, or that is not EntryType, is skipped without error,
             // so Count counts only the entries actually added.
             if (e != null)
             {
                 var ec = new Gx.Atom.Content { Type = "application/x-gedcomx-v1+xml", Gedcomx = new Gx.Gedcomx() };
                 ec.Gedcomx.Embed(e);

                 var entry = new Entry
                 {
                     Id = id,
                     Published = DateTime.UtcNow,
                     Content = ec
                 };

                 _feed.Entries.Add(entry);
             }
        }

        public override string ToString()
        {
            var feedSerializer = new XmlSerializer(typeof(Feed));
            using (var feedTextWriter = new StringWriter())
            {
                // Set just before serializing, so Results always equals the entries present at
                // that moment.
                _feed.Results = Count;
                feedSerializer.Serialize(feedTextWriter, _feed);
                feedTextWriter.Flush();
                return feedTextWriter.ToString();
            }
        }

        private EntryType LoadEntry(string e)
        {
            try
            {
                using (var r = new StringReader(e))
                {
                    // The as cast yields null for a different type, and the catch below does the
                    // same for malformed XML.
                    return _entryDeserializer.Deserialize(r) as EntryType;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
