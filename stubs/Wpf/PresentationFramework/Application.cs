// Run-time stand-in for WPF's Application resource lookup (PresentationFramework), which Mono lacks: a pack URI's
// part is looked for as a file under the program's folder; a part that is not there gives null. A window's XAML
// builds nothing, as nothing is drawn.
using System.IO;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; }
        public string ContentType { get; }
    }
}

namespace System.Windows
{
    public class Application
    {
        public static Resources.StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var part = uriResource.IsAbsoluteUri ? uriResource.AbsolutePath : uriResource.OriginalString;
            var component = part.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
                part = part.Substring(component + ";component/".Length);
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, part.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            return File.Exists(file) ? new Resources.StreamResourceInfo(File.OpenRead(file), "image/" + Path.GetExtension(file).TrimStart('.')) : null;
        }

        public static void LoadComponent(object component, Uri resourceLocator) { }
    }
}
