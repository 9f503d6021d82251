// Stand-in for the host's TaldaTor.Shared.LocationConfiguration library: the web addresses of the research sites, built from configured bases.
using System;

namespace TaldaTor.Shared.LocationConfiguration {
	/// <summary>The addresses of a site's services.</summary>
	public interface ILocationSet {
		/// <summary>Where a media item of a collection is fetched from.</summary>
		Uri GetGetMediaURL(string collectionId, string mediaId);
	}

	/// <summary>Where the research sites live. Current is the configured provider (replaceable, e.g. by tests).</summary>
	public class LocationProvider : ILocationSet {
		public static LocationProvider Current { get; set; } = new LocationProvider();

		public Uri AncestryURL { get; set; } = new Uri("https://www.ancestry.com/");
		public Uri FamilySearchURL { get; set; } = new Uri("https://www.familysearch.org/");

		public Uri AncestrySearchStartPage => new Uri(AncestryURL, "search/");
		public Uri FamilySearchFindByNamePageURL => new Uri(FamilySearchURL, "search/record/results");
		public Uri FamilySearchFindByIDPageURL => new Uri(FamilySearchURL, "tree/find/id");

		public Uri GetAncestryURLForTree(string treeId) => new Uri(AncestryURL, $"family-tree/tree/{Uri.EscapeDataString(treeId ?? "")}");
		public Uri GetAncestryURLForTreeAndPerson(string treeId, string personId) => new Uri(AncestryURL, $"family-tree/person/tree/{Uri.EscapeDataString(treeId ?? "")}/person/{Uri.EscapeDataString(personId ?? "")}");
		public Uri GetAncestryURLForTreeAndPersonFacts(string treeId, string personId) => new Uri(GetAncestryURLForTreeAndPerson(treeId, personId) + "/facts");
		public Uri GetAncestryPersonHintsWithPersonIDNoStatus(string treeId, string personId) => new Uri(GetAncestryURLForTreeAndPerson(treeId, personId) + "/hints");
		public Uri GetAncestryPersonHintsWithPersonID(string treeId, string personId, string status) => new Uri(GetAncestryPersonHintsWithPersonIDNoStatus(treeId, personId) + "?hintStatus=" + Uri.EscapeDataString(status ?? ""));
		public Uri GetAncestryURLForRecordMedia(string collectionId, string imageId) => new Uri(AncestryURL, $"imageviewer/collections/{Uri.EscapeDataString(collectionId ?? "")}/images/{Uri.EscapeDataString(imageId ?? "")}");
		public Uri GetAncestryPersonMedia(string databaseId, string personId, string imageId) => new Uri(AncestryURL, $"mediaui-viewer/tree/{Uri.EscapeDataString(databaseId ?? "")}/person/{Uri.EscapeDataString(personId ?? "")}/media/{Uri.EscapeDataString(imageId ?? "")}");
		public Uri GetGetMediaURL(string collectionId, string mediaId) => new Uri(AncestryURL, $"api/media/retrieval/v2/image/namespaces/{Uri.EscapeDataString(collectionId ?? "")}/media/{Uri.EscapeDataString(mediaId ?? "")}");
		/// <summary>The support page; version is already URL-encoded by the caller.</summary>
		public Uri GetFamilySearchOnlineTechSupportURL(string version) => new Uri(FamilySearchURL, "help/?version=" + version);
	}
}
