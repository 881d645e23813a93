// Stands in for the product's art (images and icons), which is not in this repository:
// writes a .resources file holding a blank placeholder for every resource that a designer
// file reads with GetObject("name") (an image list stream holds one blank image per
// Images.SetKeyName of the file). Built with mcs and run with mono by the build.
// Usage: mono BlankArt.exe <Designer.cs> <out.resources>
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Text.RegularExpressions;

static class BlankArt
{
    static void Main(string[] args)
    {
        string code = File.ReadAllText(args[0]);
        using (ResourceWriter writer = new ResourceWriter(args[1]))
        {
            foreach (Match m in Regex.Matches(code, "GetObject\\(\"([^\"]+)\""))
            {
                // The cast sits in the same statement (form designers) or the next one (Icons).
                int start = code.LastIndexOfAny(new[] { ';', '{' }, m.Index);
                int end = code.IndexOf(';', code.IndexOf(';', m.Index) + 1);
                string statement = code.Substring(start, end - start);
                object art = statement.Contains("ImageListStreamer") ? BlankImageList(code)
                    : statement.Contains("Drawing.Icon") ? (object)BlankIcon() : new Bitmap(16, 16);
                writer.AddResource(m.Groups[1].Value, art);
            }
        }
    }

    /// <summary>A stream of 16x16 blank images, one per Images.SetKeyName in the file. Mono writes
    /// the stream from its images and size fields, which a stream taken from an ImageList leaves
    /// unset.</summary>
    static ImageListStreamer BlankImageList(string code)
    {
        Image[] images = new Image[Math.Max(1, Regex.Matches(code, "Images\\.SetKeyName\\(").Count)];
        for (int i = 0; i < images.Length; i++) images[i] = new Bitmap(16, 16);
        ImageList list = new ImageList();
        list.Images.AddRange(images);
        ImageListStreamer stream = list.ImageStream;
        BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
        typeof(ImageListStreamer).GetField("images", field).SetValue(stream, images);
        typeof(ImageListStreamer).GetField("image_size", field).SetValue(stream, new Size(16, 16));
        return stream;
    }

    /// <summary>A 16x16 transparent 32-bit icon (ICO header, BITMAPINFOHEADER, pixels, mask).</summary>
    static Icon BlankIcon()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write((short)0); w.Write((short)1); w.Write((short)1);
        w.Write((byte)16); w.Write((byte)16); w.Write((byte)0); w.Write((byte)0);
        w.Write((short)1); w.Write((short)32); w.Write(40 + 16 * 16 * 4 + 16 * 4); w.Write(22);
        w.Write(40); w.Write(16); w.Write(32); w.Write((short)1); w.Write((short)32);
        w.Write(new byte[24]);
        w.Write(new byte[16 * 16 * 4 + 16 * 4]);
        ms.Position = 0;
        return new Icon(ms);
    }
}
