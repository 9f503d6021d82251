// Stand-in for the host's TaldaTor.Shared.Properties resources: the shared labels src reads.
namespace TaldaTor.Shared.Properties {
	public static class Resources {
		/// <summary>Label of the FamilySearch ID fact type.</summary>
		public static string FactLabel_FSID => "FSID";
	}
}
