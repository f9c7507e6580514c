extern alias P002;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using BitMiracle.LibTiff.Classic;
using Xunit;

public class PclToPdfTests
{
    static string Tool(string name, string args)
    {
        var psi = new ProcessStartInfo(name, args) { RedirectStandardOutput = true, UseShellExecute = false };
        using (var p = Process.Start(psi))
        {
            string s = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return s;
        }
    }

    // Two pages of text and raster blocks (rows plain and PackBits) become a two-page PDF
    // that a reader opens, with the text and the images in it.
    [Fact]
    public void ConvertPclToPdfWritesTextPagesAndTheRasterImage()
    {
        string dir = Path.Combine(Path.GetTempPath(), "pcltest" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string pcl = Path.Combine(dir, "in.pcl"), pdf = Path.Combine(dir, "out.pdf");
        var m = new MemoryStream();
        void put(string s) { byte[] b = Encoding.ASCII.GetBytes(s.Replace("~", "\x1b")); m.Write(b, 0, b.Length); }
        put("~E~&l2A~(s12V~&a5R~&a10CFirst page text\r\n");
        put("~*t100R~*r32S~*r1A");
        for (int i = 0; i < 40; i++) { put("~*b0m4W"); m.Write(new byte[] { 0xFF, 0x00, 0xFF, 0x00 }, 0, 4); }
        for (int i = 0; i < 40; i++) { put("~*b2m2W"); m.Write(new byte[] { 0xFD, 0xFF }, 0, 2); }
        // a one-byte raster block after the text: the text stays on the page
        put("~*rB\fSecond page text\r\n~*r1A~*b0m1W\xff~*rB\f~E");
        File.WriteAllBytes(pcl, m.ToArray());

        Assert.Equal(1, PclPdf_Net64.Module1.ConvertPclToPdf(pcl, pdf));

        string raw = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
        Assert.StartsWith("%PDF-", raw);
        Assert.Contains("trailer", raw);
        Assert.EndsWith("%%EOF", raw.TrimEnd());
        Assert.Matches(@"Pages:\s+2\s", Tool("pdfinfo", "\"" + pdf + "\""));
        string text = Tool("pdftotext", "-layout \"" + pdf + "\" -");
        Assert.Contains("First page text", text);
        Assert.Contains("Second page text", text);
        string[] images = Tool("pdfimages", "-list \"" + pdf + "\"").Trim().Split('\n');
        Assert.Equal(4, images.Length);
        Assert.Matches(@"^\s*1\s+\d+\s+\w+\s+32\s+80\s", images[2]);
        Directory.Delete(dir, true);
    }

    // The image converter's PCL output: a two-page G4 TIFF made PCL by 002's writer (a PJL header, rows in modes 1, 2
    // and 3; run behind the run-code check, as ImageConvertTests) becomes a two-page PDF, black where
    // the TIFF is black (at 200 dpi the image starts 50 pixels right of the edge, 100 below).
    [Fact]
    public void ConvertPclToPdfReadsTheImageConvertersPcl()
    {
        string dir = Path.Combine(Path.GetTempPath(), "pcltest" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string tif = Path.Combine(dir, "in.tif"), pcl = Path.Combine(dir, "in.pcl"), pdf = Path.Combine(dir, "out.pdf");
        System.Func<int, int, int, bool> black = (p, x, y) => x >= 40 + p * 200 && x < 300 + p * 200 && y >= 40 && y < 160
            || System.Math.Abs(x - y * 3 / 2 - p * 50) < 3 || (y > 250 && (x * 7 + y * y) % 11 < 4);
        using (Tiff t = Tiff.Open(tif, "w"))
        {
            for (int p = 0; p < 2; p++)
            {
                t.SetField(TiffTag.IMAGEWIDTH, 600);
                t.SetField(TiffTag.IMAGELENGTH, 400);
                t.SetField(TiffTag.BITSPERSAMPLE, 1);
                // without it the System.Drawing reader under Mono (libgdiplus) refuses the file
                t.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                t.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                t.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                t.SetField(TiffTag.XRESOLUTION, 200.0);
                t.SetField(TiffTag.YRESOLUTION, 200.0);
                t.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                for (int y = 0; y < 400; y++)
                {
                    byte[] row = new byte[75];
                    for (int x = 0; x < 600; x++) { if (black(p, x, y)) { row[x / 8] |= (byte)(128 >> (x % 8)); } }
                    t.WriteScanline(row, y);
                }
                t.WriteDirectory();
            }
        }
        var cvt = new P002::GarsaLia.ImageConvert.PTImageConvert();
        cvt.Init();
        cvt.SetConvertTypes(P002::GarsaLia.ImageConvert.eInType.eIn_Tif, P002::GarsaLia.ImageConvert.eOutType.eOut_Pcl);
        Assert.Equal(1, ImageConvertTests.Convert(tif, pcl, 0));
        cvt.Quit();

        Assert.Equal(1, PclPdf_Net64.Module1.ConvertPclToPdf(pcl, pdf));

        Assert.Matches(@"Pages:\s+2\s", Tool("pdfinfo", "\"" + pdf + "\""));
        Tool("pdftoppm", "-r 200 -png \"" + pdf + "\" \"" + Path.Combine(dir, "pg") + "\"");
        for (int p = 0; p < 2; p++)
        {
            using (var page = new Bitmap(Path.Combine(dir, "pg-" + (p + 1) + ".png")))
            {
                for (int y = 0; y < 400; y++)
                {
                    for (int x = 0; x < 600; x++) { Assert.True(black(p, x, y) == page.GetPixel(50 + x, 100 + y).R < 128, $"page {p + 1} at {x},{y}"); }
                }
            }
        }
        Directory.Delete(dir, true);
    }
}
