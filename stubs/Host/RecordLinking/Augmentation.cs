// Stand-in for the host's data-augmentation library (Augmentation.Authorities): the place-level choice that place lookups take.
namespace Augmentation.Authorities
{
    public class PlaceAuthority
    {
        /// <summary>How many levels of a place name to use: One (the first level only) or All.</summary>
        public enum PlaceLevel { One = 1, All = 0 }
    }
}
