extern alias P002;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using P002::GarsaLia.ImageConvert;
using Xunit;

public unsafe class ImageConvertTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "imgcvt-" + Guid.NewGuid().ToString("N"));
    private readonly PTImageConvert cvt = new PTImageConvert();

    public ImageConvertTests()
    {
        Directory.CreateDirectory(dir);
        cvt.Init();
    }

    public void Dispose()
    {
        cvt.Quit();
        Directory.Delete(dir, true);
    }

    // A two-page 1 bpp uncompressed TIFF (WhiteIsZero), 64 x 40 pixels at 200 dpi; page p is black in rows p*10..p*10+9.
    private string Tiff()
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(new byte[] { 0x49, 0x49, 42, 0 });
        w.Write(8);
        for (var pg = 0; pg < 2; pg++)
        {
            var ifd = (int)ms.Position;
            var data = ifd + 2 + 11 * 12 + 4 + 16;
            w.Write((short)11);
            foreach (var e in new[] { (256, 4, 64), (257, 4, 40), (258, 3, 1), (259, 3, 1), (262, 3, 0), (273, 4, data),
                         (277, 3, 1), (278, 4, 40), (279, 4, 8 * 40), (282, 5, ifd + 138), (283, 5, ifd + 146) })
            {
                w.Write((short)e.Item1);
                w.Write((short)e.Item2);
                w.Write(1);
                w.Write(e.Item3);
            }

            w.Write(pg == 0 ? data + 320 : 0);
            w.Write(new[] { 200, 1, 200, 1 }.SelectMany(BitConverter.GetBytes).ToArray());
            for (var y = 0; y < 40; y++) w.Write(Enumerable.Repeat((byte)(y / 10 == pg ? 0xFF : 0), 8).ToArray());
        }

        return Save("in.tif", ms.ToArray());
    }

    private string Jpeg()
    {
        var path = Path.Combine(dir, "in.jpg");
        using (var b = new Bitmap(48, 32))
        {
            using (var g = Graphics.FromImage(b))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Red, 0, 0, 24, 32);
            }

            b.Save(path, ImageFormat.Jpeg);
        }

        return path;
    }

    private string Save(string name, byte[] bytes)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    // The tests begin behind the run-code check: they run what Convert and ConvertBegin run once it has passed.
    internal static int Convert(string src, string dst, uint flags)
    {
        sbyte* s = Ansi(src), d = Ansi(dst);
        var rv = P002::Module1.cvtConvert(s, d, flags);
        P002::Module1.deleteBuffer(d);
        P002::Module1.deleteBuffer(s);
        return rv;
    }

    private static int Begin(string dst, uint flags)
    {
        var d = Ansi(dst);
        var rv = P002::Module1.cvtBegin(d, flags);
        P002::Module1.deleteBuffer(d);
        return rv;
    }

    private static sbyte* Ansi(string s)
    {
        var n = Encoding.Default.GetByteCount(s) + 1;
        return P002::Module1.copyStringToAnsi((sbyte*)P002::Module1.newBuffer((uint)n), s, n);
    }

    private string Out(string name)
    {
        return Path.Combine(dir, name);
    }

    private static string Text(string path)
    {
        return Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(path));
    }

    private static int Count(string text, string pattern)
    {
        return Regex.Matches(text, pattern).Count;
    }

    // The file's signature tells TIFF from JPEG; a file that is not there is reported absent.
    [Fact]
    public void TestTellsTiffFromJpegAndPresence()
    {
        int type, present;
        Assert.Equal(1, cvt.Test(Tiff(), &type, &present));
        Assert.Equal((1, 1), (type, present));
        Assert.Equal(1, cvt.Test(Jpeg(), &type, &present));
        Assert.Equal((2, 1), (type, present));
        Assert.Equal(0, cvt.Test(Save("in.txt", Encoding.ASCII.GetBytes("not an image")), &type, &present));
        Assert.Equal((0, 1), (type, present));
        Assert.Equal(0, cvt.Test(Out("missing.tif"), &type, &present));
        Assert.Equal((0, 0), (type, present));
        // The path goes native as ANSI bytes, which may outnumber its characters.
        File.Copy(Jpeg(), Out("\u00e9t\u00e9.jpg"));
        Assert.Equal(1, cvt.Test(Out("\u00e9t\u00e9.jpg"), &type, &present));
        Assert.Equal((2, 1), (type, present));
    }

    // TIFF pages become 1-bit image masks and JPEG an RGB image in the PDF writer's output.
    [Fact]
    public void ConvertWritesPdf()
    {
        Assert.Equal(1, cvt.SetConvertTypes(eInType.eIn_Tif, eOutType.eOut_Pdf));
        Assert.Equal(1, Convert(Tiff(), Out("t.pdf"), 0));
        var pdf = Text(Out("t.pdf"));
        Assert.StartsWith("%PDF-", pdf);
        Assert.Equal(2, Count(pdf, @"/Subtype /Image /Width 64 /Height 40 /ImageMask true"));
        Assert.Equal(1, cvt.SetInputType(eInType.eIn_Jpg));
        Assert.Equal(1, Convert(Jpeg(), Out("j.pdf"), 0));
        Assert.Equal(1, Count(Text(Out("j.pdf")), @"/Width 48 /Height 32 /ColorSpace /DeviceRGB /BitsPerComponent 8"));
    }

    // PCL raster graphics, one transfer per row, from page start to end with a form feed.
    [Fact]
    public void ConvertWritesPclRaster()
    {
        cvt.SetConvertTypes(eInType.eIn_Tif, eOutType.eOut_Pcl);
        Assert.Equal(1, Convert(Tiff(), Out("t.pcl"), 0));
        var pcl = Text(Out("t.pcl"));
        Assert.StartsWith("\x1B%-12345X@PJL ENTER LANGUAGE=PCL", pcl);
        Assert.Equal(2, Count(pcl, "\x1B\\*t200R\x1B\\*p0x0Y\x1B\\*r64s40T\x1B\\*r1A"));
        Assert.Equal(80, Count(pcl, "\x1B\\*b(\\dm)?\\d+W"));
        Assert.Equal(2, Count(pcl, "\x1B\\*rC\f"));
        Assert.EndsWith("\x1B" + "E\x1B%-12345X", pcl);
        cvt.SetInputType(eInType.eIn_Jpg);
        Assert.Equal(1, Convert(Jpeg(), Out("j.pcl"), (uint)eConvertFlags.eCvtFlag_T2PFLAG_NOLANG));
        Assert.StartsWith("\x1B" + "E\x1B&l2a0o0E\x1B*t100R", Text(Out("j.pcl")));
    }

    // An XPS package with its fixed document sequence, one fixed page per page and the page images; a page's
    // ImageBrush takes the whole image as stored (Viewbox, 1/96 inch at the PNG's own resolution) and draws it at
    // its size at the source's 200 dpi (Viewport).
    [Fact]
    public void ConvertWritesXps()
    {
        cvt.SetConvertTypes(eInType.eIn_Tif, eOutType.eOut_Xps);
        Assert.Equal(1, Convert(Tiff(), Out("t.xps"), 0));
        using (var pkg = Package.Open(Out("t.xps"), FileMode.Open, FileAccess.Read))
        {
            Assert.Single(pkg.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation"));
            Assert.Equal(2, pkg.GetParts().Count(p => p.ContentType.EndsWith("fixedpage+xml")));
            var page = new StreamReader(pkg.GetPart(new Uri("/Documents/1/Pages/2.fpage", UriKind.Relative))
                .GetStream()).ReadToEnd();
            Assert.Contains("Viewport=\"0,0,30.72,19.2\"", page);
            var image = pkg.GetPart(new Uri("/Documents/1/Resources/Images/2.png", UriKind.Relative));
            using (var bmp = new Bitmap(image.GetStream()))
            {
                Assert.Contains(FormattableString.Invariant(
                    $"Viewbox=\"0,0,{bmp.Width * 96 / bmp.HorizontalResolution},{bmp.Height * 96 / bmp.VerticalResolution}\""),
                    page);
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(3, 5).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(3, 15).ToArgb());
            }
        }
    }

    // Several sources, one output: the two TIFF pages and the JPEG page in one PCL job.
    [Fact]
    public void ConvertBeginNextFinishJoinsSources()
    {
        cvt.SetOutputType(eOutType.eOut_Pcl);
        Assert.Equal(1, Begin(Out("all.pcl"), 0));
        Assert.Equal(0, Begin(Out("again.pcl"), 0));
        Assert.Equal(1, cvt.ConvertNext(Tiff()));
        Assert.Equal(1, cvt.ConvertNext(Jpeg()));
        Assert.Equal(1, cvt.ConvertFinish());
        var pcl = Text(Out("all.pcl"));
        Assert.Equal(3, Count(pcl, "\x1B\\*r1A"));
        Assert.Equal(1, Count(pcl, "\x1B%-12345X@PJL"));
        Assert.Equal(0, cvt.ConvertNext(Tiff()));
    }

    // The licence check runs and, with no run code here, refuses: SetId, and the public conversions write nothing.
    [Fact]
    public void SetIdAndConversionsRefuseWithoutRunCode()
    {
        Assert.Equal(0, cvt.SetId(1234));
        cvt.SetConvertTypes(eInType.eIn_Tif, eOutType.eOut_Pdf);
        Assert.Equal(0, cvt.Convert(Tiff(), Out("r.pdf"), 0));
        Assert.Equal(0, cvt.ConvertBegin(Out("b.pdf"), 0));
        Assert.Equal(0, cvt.ConvertNext(Tiff()));
        Assert.Equal(0, cvt.ConvertFinish());
        Assert.False(File.Exists(Out("r.pdf")) || File.Exists(Out("b.pdf")));
    }

    // Type setters refuse unknown types; the source offsets (1/100 inch) move the image on the page.
    [Fact]
    public void SettersRefuseUnknownTypesAndOffsetsMoveTheImage()
    {
        Assert.Equal(0, cvt.SetInputType(eInType.eIn_Unknown));
        Assert.Equal(0, cvt.SetOutputType((eOutType)3));
        Assert.Equal(0, cvt.SetConvertTypes(eInType.eIn_Tif, (eOutType)(-1)));
        Assert.Equal(1, cvt.SetConvertTypes(eInType.eIn_Tif, eOutType.eOut_Pcl));
        cvt.SetSrcOffsets(100, 50);
        Assert.Equal(1, Convert(Tiff(), Out("o.pcl"), 0));
        cvt.SetSrcOffsets(0, 0);
        Assert.Equal(2, Count(Text(Out("o.pcl")), "\x1B\\*p300x150Y"));
    }

    // An overlay placed 2 rows above the page (300 dpi): its rows 2 and 3 merge into page rows 0 and 1, and the
    // rows below get nothing. The 8 x 4 1-bit DIB is black (palette 0) in bit 7 - r of its top row r.
    [Fact]
    public void OverlayAboveThePageMergesItsLowerRows()
    {
        var h = P002::Module1.GlobalAlloc(66U, 64);
        var dib = (int*)P002::Module1.GlobalLock(h);
        dib[0] = 40;
        dib[1] = 8;
        dib[2] = 4;
        dib[3] = 1 | 1 << 16;
        dib[8] = 2;
        dib[11] = 0xFFFFFF;
        for (var r = 0; r < 4; r++) dib[12 + 3 - r] = ~(0x80 >> r);
        P002::Module1.GlobalUnlock(h);
        P002::Module1.pclSetOverlayDib(h, 0, -2);
        P002::Module1.imgolayStartPage(1, 1, 8, 4, 300, 300);
        var rows = new byte[4];
        fixed (byte* p = rows)
        {
            for (var y = 0; y < 4; y++) P002::Module1.imgolayMergeRow(p + y, 1, y);
        }

        P002::Module1.pclSetOverlayDib(null, 0, 0);
        P002::Module1.GlobalFree(h);
        Assert.Equal(new byte[] { 0x20, 0x10, 0, 0 }, rows);
    }

    // Error paths: a missing source writes nothing; a source of the other type than the one set is refused.
    [Fact]
    public void MissingOrWrongTypeSourceIsRefused()
    {
        cvt.SetConvertTypes(eInType.eIn_Tif, eOutType.eOut_Pdf);
        Assert.Equal(0, Convert(Out("missing.tif"), Out("m.pdf"), 0));
        Assert.False(File.Exists(Out("m.pdf")));
        Assert.Equal(0, Convert(Jpeg(), Out("w.pdf"), 0));
    }

    // The in-memory dialog: a button, a check box and a static text go into the template, each counted.
    [Fact]
    public void InMemoryDialogTakesItsControls()
    {
        // the rectangle in the part's heap: inmemdlgOpen reads it through a 32-bit address
        var r = (tagRECT*)P002::Module1.newBuffer(16);
        r->right = 200;
        r->bottom = 100;
        var h = P002::Module1.inmemdlgOpen(r, Ansi("T"));
        Assert.Equal(1, P002::Module1.inmemdlgAddButton(h, r, Ansi("OK"), 1));
        Assert.Equal(1, P002::Module1.inmemdlgAddCheckBox(h, r, Ansi("Box"), 3));
        Assert.Equal(1, P002::Module1.inmemdlgAddStatic(h, r, Ansi("Text")));
        var t = (byte*)P002::Module1.inmemdlgGetHandle(h);
        Assert.Equal(3, *(short*)(t + 8));
        // the button follows the 28-byte header: id 1, class atom 0x80, its title in UTF-16
        Assert.Equal((1, 0xFFFF, 0x80), (*(short*)(t + 44), *(ushort*)(t + 46), *(ushort*)(t + 48)));
        Assert.Equal("OK", new string((char*)(t + 50), 0, 2));
        P002::Module1.inmemdlgDispose(h);
        P002::Module1.deleteBuffer(r);
    }

    // The IMDL reader over its own state block: imgSetPage reads each page's directory and readRowPart gives
    // its rows, from an 8-bit LZW page, a CCITT modified Huffman page and a Group 4 page. The part has no
    // opener, so the block is made here: +4 file, +12 byte order, +156 pages, +184 page (none yet), +216 read
    // buffer size, +172 2 (rows as decoded: CCITT white is 1).
    [Fact]
    public void ImgSetPageGivesLzwMhAndG4Rows()
    {
        var gray = new byte[16 * 4];
        new Random(2).NextBytes(gray);
        var path = Part008Tests.WriteTiff(
            new Part008Tests.Page { Width = 16, Height = 4, Bits = 8, Photometric = 1, Compression = 5, RowsPerStrip = 4, Strips = { Part008Tests.Lzw(gray) } },
            // white 16 | white 4, black 4, white 8
            new Part008Tests.Page { Width = 16, Height = 2, Bits = 1, Photometric = 0, Compression = 2, RowsPerStrip = 2, Strips = { new byte[] { 0xA8, 0xB7, 0x30 } } },
            // V0 | horizontal white 4 black 4, V0 | V0 V0 V0
            new Part008Tests.Page { Width = 16, Height = 3, Bits = 1, Photometric = 0, Compression = 4, RowsPerStrip = 3, Strips = { new byte[] { 0x9B, 0x7E } } });
        var expected = new[] { gray, new byte[] { 0xFF, 0xFF, 0xF0, 0xFF }, new byte[] { 0xFF, 0xFF, 0xF0, 0xFF, 0xF0, 0xFF } };
        var h = P002::Module1.GlobalAlloc(66U, 220 + 4096 + 24 * 8);
        var fs = (byte*)P002::Module1.GlobalLock(h);
        _OFSTRUCT of;
        *(int*)(fs + 4) = P002::Module1.OpenFile(Ansi(path), &of, 0);
        *(ushort*)(fs + 12) = 0x4949;
        *(int*)(fs + 156) = 3;
        *(int*)(fs + 172) = 2;
        *(int*)(fs + 184) = -1;
        *(int*)(fs + 216) = 4096;
        byte* row = stackalloc byte[64], scratch = stackalloc byte[64];
        for (var page = 0; page < 3; page++)
        {
            Assert.Equal(1, P002::Module1.imgSetPage(h, page));
            var rowBytes = *(int*)(fs + 144);
            var rows = new byte[expected[page].Length];
            for (var y = 0; y < rows.Length / rowBytes; y++)
            {
                Assert.Equal(1, P002::Module1.readRowPart((P002::tagFileStruct*)fs, row, scratch, 0, (uint)rowBytes));
                for (var x = 0; x < rowBytes; x++) rows[y * rowBytes + x] = row[x];
            }

            Assert.Equal(expected[page], rows);
        }

        Assert.Equal(1, P002::Module1.IMDLclose_image(h));
        File.Delete(path);
    }
}
