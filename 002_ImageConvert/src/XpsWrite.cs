/*
 * Each page's rows fill a locked bitmap. When the last row arrives, the bitmap is saved as a PNG
 * part and a FixedPage part drawing it is written. xpswEndPackage adds the FixedDocument listing
 * the pages, the sequence and the package relationship. State lives in one XpsPackage reached
 * through the GCHandle in xpswPackage, and xpswStartPage must come before each page's rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Runtime.InteropServices;
using System.Text;

// The XPS writer behind the part's xpsw* glue, which no part holds: a plain XPS package
// (FixedDocumentSequence, one FixedDocument, one FixedPage per page with its image as a PNG part),
// written with System.IO.Packaging. The package handle xpswPackage is a GCHandle to its state.
// The PNG is stored at 96 dpi (libgdiplus writes no resolution into it), so the brush's Viewbox, in 1/96 inch
// at the image's stored resolution, is its pixel size; the Viewport gives its size on the page at the source's.
internal unsafe partial class Module1
{
    /// <summary>
    /// Namespace of the page markup, also used as the prefix of the relationship types.
    /// </summary>
    private const string XpsNs = "http://schemas.microsoft.com/xps/2005/06";

    private sealed class XpsPackage
    {
        internal Package Package;
        /// <summary>
        /// Part names of finished pages, in the order they were completed; they become the
        /// FixedDocument's page list.
        /// </summary>
        internal readonly List<string> Pages = new List<string>();
        internal Bitmap Image;
        internal BitmapData Data;
        internal int Row;
        internal int X, Y, PageW, PageH, Res;
    }

    private static XpsPackage xpswState(void* h)
    {
        // h must come from xpswOpen and not yet be freed by xpswQuit.
        return (XpsPackage)GCHandle.FromIntPtr((IntPtr)h).Target;
    }

    internal static int xpswOpen(sbyte* szDst, sbyte* perr)
    {
        try
        {
            // FileMode.Create replaces any existing file at the path.
            var state = new XpsPackage { Package = Package.Open(new string(szDst), FileMode.Create) };
            xpswPackage = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(state));
            return 1;
        }
        catch (Exception e)
        {
            fixed (byte* p = Encoding.ASCII.GetBytes(e.Message + "\0"))
                return xpswSetError(perr, (sbyte*)p);
        }
    }

    internal static int xpswStartPage(imgWritePageInfoR* ppg, int ctype, int x, int y, int w, int h, int pagew,
        int pageh)
    {
        var s = xpswState(xpswPackage);
        s.Res = *(int*)((int)ppg + 836);
        s.X = x;
        s.Y = y;
        s.PageW = pagew;
        s.PageH = pageh;
        s.Row = 0;
        // Type 0 gives a 1 bpp indexed bitmap and any other type a 24-bit one. The whole bitmap
        // stays locked until its last row.
        s.Image = new Bitmap(w, h, 0 == ctype ? PixelFormat.Format1bppIndexed : PixelFormat.Format24bppRgb);
        s.Image.SetResolution(96, 96);
        s.Data = s.Image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, s.Image.PixelFormat);
        return 1;
    }

    internal static int xpswWriteRow(byte* p, int n)
    {
        var s = xpswState(xpswPackage);
        var dst = (byte*)s.Data.Scan0 + s.Row * s.Data.Stride;
        memcpy(dst, p, (uint)n);
        // Each row goes to the next bitmap line; 24-bit rows then have their byte triplets
        // reordered by swapRgbTriplets.
        if (PixelFormat.Format24bppRgb == s.Data.PixelFormat) swapRgbTriplets(dst, n, 24);

        if (++s.Row < s.Data.Height) return 1;

        s.Image.UnlockBits(s.Data);
        // Page and image parts are numbered from 1 by the count of pages already finished.
        var pg = s.Pages.Count + 1;
        var img = "/Documents/1/Resources/Images/" + pg + ".png";
        // The PNG data is already compressed, so the part is stored as is.
        var imgPart = s.Package.CreatePart(new Uri(img, UriKind.Relative), "image/png", CompressionOption.NotCompressed);
        using (var st = imgPart.GetStream())
            s.Image.Save(st, ImageFormat.Png);

        // f converts pixels at the source resolution to 1/96 inch. At 300 dpi, a 2400-pixel-wide
        // image becomes 768 units and x 150 becomes 48.
        double f = 96.0 / s.Res, x = s.X * f, y = s.Y * f, w = s.Image.Width * f, h = s.Image.Height * f;
        var page = "/Documents/1/Pages/" + pg + ".fpage";
        xpswWritePart(s.Package, page, "application/vnd.ms-package.xps-fixedpage+xml",
            string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "<FixedPage xmlns=\"{0}\" Width=\"{1:0.##}\" Height=\"{2:0.##}\" xml:lang=\"und\">" +
                "<Path Data=\"M {3:0.##},{4:0.##} L {5:0.##},{4:0.##} L {5:0.##},{6:0.##} L {3:0.##},{6:0.##} Z\">" +
                "<Path.Fill><ImageBrush ImageSource=\"{7}\" Viewbox=\"0,0,{10},{11}\" ViewboxUnits=\"Absolute\" " +
                "Viewport=\"{3:0.##},{4:0.##},{8:0.##},{9:0.##}\" ViewportUnits=\"Absolute\" TileMode=\"None\"/>" +
                "</Path.Fill></Path></FixedPage>",
                XpsNs, s.PageW * f, s.PageH * f, x, y, x + w, y + h, img, w, h, s.Image.Width, s.Image.Height))
            .CreateRelationship(new Uri(img, UriKind.Relative), TargetMode.Internal, XpsNs + "/required-resource");
        s.Pages.Add(page);
        s.Image.Dispose();
        s.Image = null;
        return 1;
    }

    private static PackagePart xpswWritePart(Package pkg, string name, string type, string xml)
    {
        var part = pkg.CreatePart(new Uri(name, UriKind.Relative), type, CompressionOption.Normal);
        // UTF-8 without a byte order mark.
        using (var w = new StreamWriter(part.GetStream(), new UTF8Encoding(false)))
            w.Write(xml);

        return part;
    }

    internal static void xpswEndPackage(void* h)
    {
        var s = xpswState(h);
        var doc = new StringBuilder("<FixedDocument xmlns=\"" + XpsNs + "\">");
        foreach (var page in s.Pages) doc.Append("<PageContent Source=\"" + page + "\"/>");

        xpswWritePart(s.Package, "/Documents/1/FixedDocument.fdoc", "application/vnd.ms-package.xps-fixeddocument+xml",
            doc.Append("</FixedDocument>").ToString());
        xpswWritePart(s.Package, "/FixedDocumentSequence.fdseq",
            "application/vnd.ms-package.xps-fixeddocumentsequence+xml",
            "<FixedDocumentSequence xmlns=\"" + XpsNs +
            "\"><DocumentReference Source=\"/Documents/1/FixedDocument.fdoc\"/></FixedDocumentSequence>");
        // The fixed-representation relationship makes the sequence the package's start part.
        s.Package.CreateRelationship(new Uri("/FixedDocumentSequence.fdseq", UriKind.Relative), TargetMode.Internal,
            XpsNs + "/fixedrepresentation");
    }

    internal static void xpswQuit(void* h)
    {
        var handle = GCHandle.FromIntPtr((IntPtr)h);
        ((XpsPackage)handle.Target).Package.Close();
        handle.Free();
    }
}
