// Stand-in for FTM.Shared file, hash, image and page-archive helpers and small host dialogs the module opens.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using TaldaTor.Shared.Interfaces;

namespace FTM.Shared
{
    /// <summary>File helpers.</summary>
    public static class FileUtils
    {
        public static string TempDirectory => Path.GetTempPath();

        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        /// <summary>True when both files exist and hold the same bytes.</summary>
        public static bool FileCompare(string first, string second)
        {
            if (!Exists(first) || !Exists(second)) return false;
            if (string.Equals(Path.GetFullPath(first), Path.GetFullPath(second), StringComparison.OrdinalIgnoreCase)) return true;
            var a = new FileInfo(first);
            var b = new FileInfo(second);
            if (a.Length != b.Length) return false;
            using (var sa = a.OpenRead())
            using (var sb = b.OpenRead())
            {
                int x, y;
                do
                {
                    x = sa.ReadByte();
                    y = sb.ReadByte();
                    if (x != y) return false;
                } while (x != -1);
            }
            return true;
        }

        /// <summary>Copies a file and gives the copy the original's creation and write times.</summary>
        public static void CopyWithTimeAttributes(string source, string destination)
        {
            File.Copy(source, destination, true);
            File.SetCreationTimeUtc(destination, File.GetCreationTimeUtc(source));
            File.SetLastWriteTimeUtc(destination, File.GetLastWriteTimeUtc(source));
        }

        /// <summary>A new empty directory under the temp directory (created when create is set).</summary>
        public static string GetNextTempDir(bool create)
        {
            string path = Path.Combine(TempDirectory, "FTM" + Guid.NewGuid().ToString("N").Substring(0, 8));
            if (create) Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>Hash of a text as hexadecimal digits.</summary>
    public static class HashUtil
    {
        public enum HashType { MD5 }

        public static string GetHash(string text, HashType hashType)
        {
            using (HashAlgorithm algorithm = MD5.Create())
            {
                byte[] hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                return string.Concat(hash.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
            }
        }
    }

    /// <summary>Converts a list to and from one comma-separated string (commas inside items are doubled).</summary>
    public class ListConverter<T> : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null) return base.ConvertFrom(context, culture, value);
            var list = new List<T>();
            if (text.Length == 0) return list;
            var item = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ',' && i + 1 < text.Length && text[i + 1] == ',') { item.Append(','); i++; }
                else if (text[i] == ',') { list.Add(Parse(item.ToString(), culture)); item.Clear(); }
                else item.Append(text[i]);
            }
            list.Add(Parse(item.ToString(), culture));
            return list;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string) || !(value is IEnumerable<T> items)) return base.ConvertTo(context, culture, value, destinationType);
            return string.Join(",", items.Select(x => Convert.ToString(x, culture ?? CultureInfo.InvariantCulture).Replace(",", ",,")));
        }

        private static T Parse(string text, CultureInfo culture) => (T)Convert.ChangeType(text, typeof(T), culture ?? CultureInfo.InvariantCulture);
    }

    /// <summary>Options of the quick duplicate search (the module always uses the defaults).</summary>
    public class QuickSearchParameters
    {
    }

    /// <summary>Asks the user for a new file name.</summary>
    public class RenameFileDialog : Form
    {
        private readonly TextBox _name = new TextBox { Dock = DockStyle.Top };

        public RenameFileDialog(string fileName) : this(fileName, true) { }

        public RenameFileDialog(string fileName, bool allowExtensionChange)
        {
            Text = "Rename file";
            ClientSize = new Size(360, 90);
            _name.Text = fileName;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 55) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 55) };
            Controls.AddRange(new Control[] { _name, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            AllowExtensionChange = allowExtensionChange;
        }

        public bool AllowExtensionChange { get; }
        public bool SkipExtensionChangePrompt { get; set; }

        public string FileName
        {
            get { return _name.Text; }
            set { _name.Text = value; }
        }
    }

    /// <summary>Saves a web page, with the files it links to, as one MIME HTML (.mht) archive.</summary>
    public class MHTBuilder
    {
        public enum FileStorage { DiskTemporary }

        /// <summary>Archives the page saved under the temporary id into path; returns the archive's path (null when nothing was saved).</summary>
        public string SavePageArchive(string path, FileStorage storage, string id)
        {
            string source = WebServiceProxies.API3.ServiceProvider.WinInetAPI.GetUrlCacheEntryInfo(id)?.lpszLocalFileName;
            if (source == null || !File.Exists(source)) return null;
            string html = File.ReadAllText(source);
            string boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
            var mht = new StringBuilder();
            mht.AppendLine("MIME-Version: 1.0");
            mht.AppendLine("Content-Type: multipart/related; boundary=\"" + boundary + "\"; type=\"text/html\"");
            mht.AppendLine();
            mht.AppendLine("--" + boundary);
            mht.AppendLine("Content-Type: text/html; charset=\"utf-8\"");
            mht.AppendLine("Content-Transfer-Encoding: base64");
            mht.AppendLine();
            mht.AppendLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(html), Base64FormattingOptions.InsertLineBreaks));
            mht.AppendLine("--" + boundary + "--");
            File.WriteAllText(path, mht.ToString());
            return path;
        }
    }
}

namespace FTM.Shared.Controls.ImageProcessing
{
    /// <summary>Image helpers: thumbnails, profile pictures, conversion to JPEG.</summary>
    public static class ImageUtils
    {
        /// <summary>A copy of the image scaled to fit a square of the given size.</summary>
        public static Image CreateThumbnail(Image image, int size)
        {
            double scale = Math.Min((double)size / image.Width, (double)size / image.Height);
            int width = Math.Max(1, (int)(image.Width * scale));
            int height = Math.Max(1, (int)(image.Height * scale));
            var thumbnail = new Bitmap(width, height);
            using (var g = Graphics.FromImage(thumbnail))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, width, height);
            }
            return thumbnail;
        }

        /// <summary>The part of the picture file inside the crop rectangle (the whole picture for an empty rectangle); null when the file cannot be read.</summary>
        public static Bitmap GetProfileBitmap(string fileName, Rectangle crop)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return null;
            try
            {
                using (var image = Image.FromFile(fileName))
                {
                    Rectangle area = crop.IsEmpty ? new Rectangle(Point.Empty, image.Size) : Rectangle.Intersect(crop, new Rectangle(Point.Empty, image.Size));
                    var bitmap = new Bitmap(Math.Max(1, area.Width), Math.Max(1, area.Height));
                    using (var g = Graphics.FromImage(bitmap))
                        g.DrawImage(image, new Rectangle(Point.Empty, bitmap.Size), area, GraphicsUnit.Pixel);
                    return bitmap;
                }
            }
            catch (Exception) { return null; }
        }

        /// <summary>Saves the image file as a JPEG beside it and returns the new file's path.</summary>
        public static string ConvertImageToJpg(string fileName)
        {
            string target = Path.ChangeExtension(fileName, ".jpg");
            if (string.Equals(target, fileName, StringComparison.OrdinalIgnoreCase)) return fileName;
            using (var image = Image.FromFile(fileName))
                image.Save(target, ImageFormat.Jpeg);
            return target;
        }
    }
}

namespace FTM.Shared.Controls.ResearchTab
{
    /// <summary>Lets the user pick a fact type of the tree; _addFact tells whether one was chosen, _fact holds it.</summary>
    public class AddFactDialog : Form
    {
        private readonly ListBox _types = new ListBox { Dock = DockStyle.Fill };

        public bool _addFact;
        public IFactType _fact;

        public AddFactDialog(IDataService dataService, FactTypeInfo infoFilter, List<FactTypeID> dontShowFactTypes, bool showMajorOnly = true)
        {
            Text = "Add fact";
            ClientSize = new Size(300, 360);
            var types = dataService?.FactTypes?.GetAll() ?? Enumerable.Empty<IFactType>();
            foreach (var type in types.Where(t => dontShowFactTypes == null || !dontShowFactTypes.Contains(t.ID)).OrderBy(t => t.Label))
                _types.Items.Add(new TypeItem(type));
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(_types);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            var item = _types.SelectedItem as TypeItem;
            _addFact = DialogResult == DialogResult.OK && item != null;
            _fact = _addFact ? item.Type : null;
            base.OnFormClosing(e);
        }

        private sealed class TypeItem
        {
            public TypeItem(IFactType type) { Type = type; }
            public IFactType Type { get; }
            public override string ToString() => Type.Label ?? Type.Name;
        }
    }
}

namespace FTM.Shared.Controls.Properties
{
    /// <summary>Messages of the shared controls library.</summary>
    public static class Resources
    {
        public static string SqliteStorageHintBackStore_SqliteStorageHintBackStore_Provider_name_is_required_ => "Provider name is required.";
    }
}
