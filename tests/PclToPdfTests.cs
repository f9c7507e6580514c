using System.Diagnostics;
using System.IO;
using System.Text;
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

    // J2: two pages of text and raster blocks (rows plain and PackBits) become a two-page PDF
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

    [Fact]
    public void ConvertPclToPdfReportsAMissingInput()
    {
        string pdf = Path.Combine(Path.GetTempPath(), "pcltest-missing.pdf");
        File.Delete(pdf);
        Assert.Equal(2, PclPdf_Net64.Module1.ConvertPclToPdf("/nonexistent/in.pcl", pdf));
        Assert.False(File.Exists(pdf));
    }
}
