// Stands in for the product's art (images and icons), which is not in this repository:
// writes a .resources file holding a blank placeholder for every resource that a designer
// file reads with GetObject("name"). Built with mcs and run with mono by the build.
// Usage: mono BlankArt.exe <Designer.cs> <out.resources>
using System;
using System.Drawing;
using System.IO;
using System.Resources;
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
                bool isIcon = code.Substring(start, end - start).Contains("Drawing.Icon");
                writer.AddResource(m.Groups[1].Value, isIcon ? (object)BlankIcon() : new Bitmap(16, 16));
            }
        }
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
