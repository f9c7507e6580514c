/*
 * Drives the PDF writer through a fixed call sequence and then reads the written file back as
 * Latin-1 text. The sequence is init, open a document, then for each page a text block and a 1-bit
 * image resource that is filled row by row, closed for an id and placed on the page. Objects
 * follows startxref to the xref table and maps object numbers to their bodies. StreamData pulls a
 * stream's raw bytes using its indirect /Length, and Inflate checks and unwraps zlib data. The
 * tests compare what these helpers recover with the text and rows that were written, and also
 * check the 0 returns and messages of calls made out of order.
 */
extern alias P007;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using M7 = P007::Module1;

public unsafe class Part007Tests
{
    /// <summary>
    /// Code page 28591 maps every byte 0–255 to the char of the same value, so the file can be
    /// searched as a string and stream bytes are recovered exactly with GetBytes.
    /// </summary>
    static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

    /// <summary>
    /// Hands f a NUL-terminated ANSI copy of s in unmanaged memory; the finally frees it even when
    /// an assertion inside f throws, so f must not keep the pointer.
    /// </summary>
    static int Call(string s, Func<IntPtr, int> f)
    {
        IntPtr p = Marshal.StringToHGlobalAnsi(s);
        try { return f(p); } finally { Marshal.FreeHGlobal(p); }
    }

    // Two letter pages, each with a line of text and a 1-bit image of plain rows placed on it.
    static string WriteDocument(int compress, byte[] rows, int w, int h)
    {
        string path = Path.GetTempFileName();
        Assert.Equal(1, M7.pdfwInit());
        Assert.Equal(1, Call(path, p => M7.pdfwOpenNewDoc((sbyte*)p)));
        // Set right after the document opens, before any page or stream is begun.
        M7.pdfwSetAttrib(1, compress);
        for (int page = 1; page <= 2; page++)
        {
            Assert.Equal(1, M7.pdfwOpenPageDims(612, 792));
            Assert.Equal(1, M7.pdfwOpenText());
            Assert.Equal(1, M7.pdfwSetFont(12));
            // The parentheses in this text must come out escaped in the content stream, as the
            // first fact checks with \( and \).
            Assert.Equal(1, Call("Page (" + page + ")", p => M7.pdfwAddText(72, 720, (sbyte*)p)));
            Assert.Equal(1, M7.pdfwCloseText());
            Assert.Equal(1, M7.pdfwSetTfRes(72, 72));
            // Opens the image resource with width w and height h; exactly h rows are passed before
            // it is closed.
            Assert.Equal(1, M7.pdfwOpenTfRsrc(w, h, -3, 0));
            fixed (byte* r = rows)
            {
                for (int y = 0; y < h; y++)
                    Assert.Equal(1, M7.pdfwPassBytes(r + y * ((w + 7) / 8), (w + 7) / 8));
            }
            int id;
            // Closing the resource yields the id that the placing call needs.
            Assert.Equal(1, M7.pdfwCloseTfRsrc(&id));
            // The first fact expects these coordinates to appear as 72 360 in the content's cm
            // operator.
            Assert.Equal(1, M7.pdfwPlaceTfRsrc(id, 7200, 36000, 0));
            Assert.Equal(1, M7.pdfwClosePage());
        }
        // Closing the document writes the xref table and trailer that Objects parses.
        Assert.Equal(1, M7.pdfwCloseDoc());
        return path;
    }

    // The objects of a file, found through its xref table, which must point at "n 0 obj".
    static Dictionary<int, string> Objects(string pdf)
    {
        // The file must end exactly with startxref, the xref table's byte offset and %%EOF, each
        // followed by a single newline.
        Match sx = Regex.Match(pdf, @"startxref\n(\d+)\n%%EOF\n$");
        Assert.True(sx.Success);
        int xref = int.Parse(sx.Groups[1].Value);
        Assert.StartsWith("xref\n0 ", pdf.Substring(xref));
        Match head = Regex.Match(pdf.Substring(xref), @"^xref\n0 (\d+)\n");
        int count = int.Parse(head.Groups[1].Value);
        var objects = new Dictionary<int, string>();
        // Entry 0, the free-list head, is skipped. Each entry is 20 bytes: a 10-digit offset, a
        // space, a 5-digit generation, a space, the type letter at index 17 and a two-byte line
        // end, so entry i starts i*20 bytes after the subsection header.
        for (int i = 1; i < count; i++)
        {
            string entry = pdf.Substring(xref + head.Length + i * 20, 20);
            // Free entries ('f') have no object to check.
            if (entry[17] != 'n')
                continue;
            int offset = int.Parse(entry.Substring(0, 10));
            Assert.StartsWith(i + " 0 obj\n", pdf.Substring(offset));
            // The body runs up to the first endobj after the offset, without that keyword.
            int end = pdf.IndexOf("endobj\n", offset, StringComparison.Ordinal);
            objects[i] = pdf.Substring(offset, end - offset);
        }
        // /Size must equal the entry count from the xref header.
        Assert.Contains("trailer\n<< /Size " + count + " /Root ", pdf.Substring(xref));
        return objects;
    }

    static byte[] StreamData(Dictionary<int, string> objects, int id)
    {
        string obj = objects[id];
        // The length is an indirect object whose body is "k 0 obj" followed by the number on its
        // own line, so element 1 after splitting on newlines is the byte count.
        int length = int.Parse(objects[int.Parse(Regex.Match(obj, @"/Length (\d+) 0 R").Groups[1].Value)].Split('\n')[1]);
        // 10 is the length of ">>\nstream\n", so start is the first data byte.
        int start = obj.IndexOf(">>\nstream\n", StringComparison.Ordinal) + 10;
        // Finding endstream exactly length bytes later proves the /Length value is right.
        Assert.StartsWith("\nendstream\n", obj.Substring(start + length));
        return Latin1.GetBytes(obj.Substring(start, length));
    }

    static byte[] Inflate(byte[] z)
    {
        // A zlib stream is a two-byte header whose first byte is expected to be 0x78, then raw
        // deflate data, then a four-byte big-endian Adler-32 of the uncompressed bytes.
        // DeflateStream reads only the raw part, so 2 bytes are skipped at the front and 6 dropped
        // in all.
        Assert.Equal(0x78, z[0]);
        using (var output = new MemoryStream())
        {
            using (var d = new DeflateStream(new MemoryStream(z, 2, z.Length - 6), CompressionMode.Decompress))
                d.CopyTo(output);
            byte[] data = output.ToArray();
            uint a = 1, b = 0;
            // Adler-32: a sums the bytes plus one and b sums the successive values of a, both
            // modulo 65521; for the single byte 1, a=2 and b=2, giving 0x00020002.
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            Assert.Equal(b << 16 | a, (uint)(z[z.Length - 4] << 24 | z[z.Length - 3] << 16 | z[z.Length - 2] << 8 | z[z.Length - 1]));
            return data;
        }
    }

    static byte[] Rows(int w, int h)
    {
        var rows = new byte[(w + 7) / 8 * h];
        // A repeatable spread of byte values rather than a constant, so misplaced or swapped rows
        // are noticed: i=5 gives 185+1 = 186.
        for (int i = 0; i < rows.Length; i++) rows[i] = (byte)(i * 37 + i / 5);
        return rows;
    }

    // A two-page document with text and an image: header, xref offsets that point at the objects,
    // a trailer, two pages whose content shows the text and draws the image they list.
    [Fact]
    public void TwoPageDocumentHasHeaderXrefTrailerTextAndImage()
    {
        byte[] rows = Rows(40, 20);
        string pdf = Latin1.GetString(File.ReadAllBytes(WriteDocument(0, rows, 40, 20)));
        Assert.StartsWith("%PDF-1.4\n", pdf);
        var objects = Objects(pdf);
        // The catalog is found through the trailer's /Root and the page tree through the catalog's
        // /Pages, so both indirect links are exercised.
        int root = int.Parse(Regex.Match(pdf, @"/Root (\d+) 0 R").Groups[1].Value);
        Assert.Contains("/Type /Catalog", objects[root]);
        var pages = Regex.Match(objects[int.Parse(Regex.Match(objects[root], @"/Pages (\d+) 0 R").Groups[1].Value)], @"/Kids \[ (\d+) 0 R (\d+) 0 R \] /Count 2");
        Assert.True(pages.Success);
        for (int n = 1; n <= 2; n++)
        {
            string page = objects[int.Parse(pages.Groups[n].Value)];
            Assert.Contains("/MediaBox [0 0 612 792]", page);
            // Both the image's name number and its object number are captured: the name must match
            // the Do operator in the content, and the object is the image itself.
            Match im = Regex.Match(page, @"/XObject << /Im(\d+) (\d+) 0 R >>");
            Assert.True(im.Success);
            string content = Latin1.GetString(StreamData(objects, int.Parse(Regex.Match(page, @"/Contents (\d+) 0 R").Groups[1].Value)));
            Assert.Contains("BT\n/F0 12 Tf\n", content);
            Assert.Contains("1 0 0 1 72 720 Tm\n(Page \\(" + n + "\\)) Tj\nET\n", content);
            // The matrix scales the unit square to the image's 40 by 20 size and moves it to 72
            // 360; q and Q keep that change and the fill colour local.
            Assert.Contains("q 0 g 40 0 0 20 72 360 cm /Im" + im.Groups[1].Value + " Do Q", content);
            int image = int.Parse(im.Groups[2].Value);
            Assert.Contains("/Subtype /Image /Width 40 /Height 20 /ImageMask true", objects[image]);
            // Uncompressed, the stream bytes must equal the rows passed in: 20 rows of 5 bytes.
            Assert.Equal(rows, StreamData(objects, image));
        }
        Assert.Contains("/BaseFont /Courier", pdf);
    }

    // With attribute 1 on, content and plain image rows are deflated into zlib streams that
    // inflate back to what was written.
    [Fact]
    public void DeflatedStreamsRoundTrip()
    {
        byte[] rows = Rows(100, 60);
        string pdf = Latin1.GetString(File.ReadAllBytes(WriteDocument(1, rows, 100, 60)));
        var objects = Objects(pdf);
        int pages = 0;
        foreach (var obj in objects)
        {
            // "/Type /Page /Parent" matches page objects but not the /Pages tree node, whose type
            // is followed by an 's'.
            if (obj.Value.Contains("/Type /Page /Parent"))
            {
                int contents = int.Parse(Regex.Match(obj.Value, @"/Contents (\d+) 0 R").Groups[1].Value);
                Assert.Contains("/Filter /FlateDecode", objects[contents]);
                // Inflate also verifies the Adler-32 checksum, so a corrupt stream fails here.
                Assert.Contains("Tj\nET\n", Encoding.ASCII.GetString(Inflate(StreamData(objects, contents))));
                pages++;
            }
            else if (obj.Value.Contains("/Subtype /Image"))
            {
                Assert.Contains("/Filter /FlateDecode", obj.Value);
                // 100-pixel rows are 13 bytes, so 780 bytes must come back.
                Assert.Equal(rows, Inflate(StreamData(objects, obj.Key)));
            }
        }
        // Counting pages shows the loop actually reached both pages instead of matching none.
        Assert.Equal(2, pages);
    }

    // Failures return 0 and leave their reason for pdfwGetError.
    [Fact]
    public void FailuresAreReportedThroughGetError()
    {
        Assert.Equal(1, M7.pdfwInit());
        // Opening fails in a directory that does not exist, and the reason begins with the path.
        Assert.Equal(0, Call("/nonexistent/dir/out.pdf", p => M7.pdfwOpenNewDoc((sbyte*)p)));
        Assert.StartsWith("cannot open /nonexistent/dir/out.pdf", new string(M7.pdfwGetError()));
        Assert.Equal(1, Call(Path.GetTempFileName(), p => M7.pdfwOpenNewDoc((sbyte*)p)));
        // Called before any page is open, so it fails.
        Assert.Equal(0, M7.pdfwClosePage());
        Assert.Equal("no page is open", new string(M7.pdfwGetError()));
        Assert.Equal(1, M7.pdfwOpenPage());
        // No image resource was ever closed with id 999.
        Assert.Equal(0, M7.pdfwPlaceTfRsrc(999, 0, 0, 0));
        Assert.Equal("unknown image", new string(M7.pdfwGetError()));
        // The document still closes after the earlier failures.
        Assert.Equal(1, M7.pdfwCloseDoc());
    }
}
