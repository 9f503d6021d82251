/*
 * Turns date strings and date objects into normalized dates for record linking, caching each
 * successful string parse. Date parse failures from the parser are forwarded to subscribers, and
 * every place string yields an empty normalized place.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using RecordLinkingFramework;

namespace FTM.Research {
	internal class MatchNormalizer: RecordLinkingFramework.Normalizer, IDisposable {
		public event EventHandler<DateParseEventArgs> DateParseFailureEvent;

		private DateAuthority dateParser;

		private PlaceAuthority placeParser;

		// cache the dates as they are normalized
		private Dictionary<string, NormalizedDate> dates = new Dictionary<string, NormalizedDate>();

		public MatchNormalizer(XmlElement configElement, ComponentManager componentManager) {
			this.dateParser = new DateAuthority();

			this.dateParser.ParseFailure += new EventHandler<DateParseEventArgs>(dateParser_ParseFailure);

			this.placeParser = new PlaceAuthority();
		}

		/// <summary>
		/// Relays the failure with the parser as sender; with no subscribers it is dropped.
		/// </summary>
		private void dateParser_ParseFailure(object sender, DateParseEventArgs e) {
			if (this.DateParseFailureEvent != null)
				this.DateParseFailureEvent(sender, e);
		}

		public NormalizedDate NormalizeDate(string dateString) {
			// Only successful parses are cached, so an unparseable string is parsed again on each
			// call.
			if (dates.ContainsKey(dateString))
				return dates[dateString];

			var date = dateParser.ParseDate(dateString);

			if (date != null) {
				// Missing parts become 0, e.g. year 1850 with no month or day gives (1850, 0, 0).
				var normalized = new NormalizedDate(date.Year ?? 0, date.Month ?? 0, date.Day ?? 0);

				dates[dateString] = normalized;

				return normalized;
			}

			return new NormalizedDate("");
		}

		/// <summary>
		/// Skips the cache and parser but keeps the same zero-for-missing rule.
		/// </summary>
		public NormalizedDate NormalizeDate(IDate date) {
			return new NormalizedDate(date.Year ?? 0, date.Month ?? 0, date.Day ?? 0);
		}

		// we are normalizing for attributes where places do not contride to matches, we can just return an
		// empty normalized place attribute
		public NormalizedPlace NormalizePlace(string placeString) {
			return new NormalizedPlace(new List<RecordLinkingFramework.PlaceInfo>());
		}

		public void Dispose() { }
	}
}
