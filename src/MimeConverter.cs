/*
 * Exposes a static helper that returns false for any URL and file path.
 */
namespace FTM.Research
{
    internal static class MimeConverter
    {
        public static bool SaveWebPageToMHTFile(string url, string filePath)
        {
            bool rslt = false;
            return rslt;
        }
    }
}
