extern alias P004;
extern alias P007;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using M4 = P004::Module1;
using M7 = P007::Module1;

// The PDF glue of the conversion library (004) that the PCL to PDF conversion rests on: PackBits rows passed to the writer,
// memory passed in chunks, the page size holder.
public unsafe class Part004Tests
{
    static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

    // One page with one w x h image resource whose rows come from pass(); the PDF's image stream.
    static byte[] ImageThroughGlue(int w, int h, Func<int> pass)
    {
        string path = Path.GetTempFileName();
        IntPtr name = Marshal.StringToHGlobalAnsi(path);
        try
        {
            Assert.Equal(1, M4.pdf_direct_init());
            Assert.Equal(1, M7.pdfwOpenNewDoc((sbyte*)name));
            M7.pdfwSetAttrib(1, 0);
            Assert.Equal(1, M7.pdfwOpenPageDims(612, 792));
            Assert.Equal(1, M7.pdfwSetTfRes(72, 72));
            Assert.Equal(1, M7.pdfwOpenTfRsrc(w, h, -3, 0));
            Assert.Equal(1, pass());
            int id;
            Assert.Equal(1, M7.pdfwCloseTfRsrc(&id));
            Assert.Equal(1, M7.pdfwPlaceTfRsrc(id, 7200, 36000, 0));
            Assert.Equal(1, M7.pdfwClosePage());
            Assert.Equal(1, M7.pdfwCloseDoc());
        }
        finally
        {
            Marshal.FreeHGlobal(name);
        }
        string pdf = Latin1.GetString(File.ReadAllBytes(path));
        File.Delete(path);
        int obj = pdf.IndexOf("/Subtype /Image /Width " + w + " /Height " + h, StringComparison.Ordinal);
        Assert.True(obj > 0);
        int start = pdf.IndexOf(">>\nstream\n", obj, StringComparison.Ordinal) + 10;
        int end = pdf.IndexOf("\nendstream", start, StringComparison.Ordinal);
        return Latin1.GetBytes(pdf.Substring(start, end - start));
    }

    // 8-bit components: a 48-pixel 1-bit row is 6 components of 8 bits. Each row: a literal run (count 0-127 copies count+1 bytes), the 128 no-op, and a repeat run
    // (count 129-255 repeats the next byte 257-count times) decode to the rows the image holds.
    [Fact]
    public void PackBitsRowsReachTheImageDecoded()
    {
        byte[] packed =
        {
            2, 0xAA, 0x55, 0x0F, 128, 0xFE, 0xFF,   // row 1: AA 55 0F, no-op, FF FF FF
            128, 0xFB, 0x81,                        // row 2: no-op, 81 x 6
            5, 1, 2, 3, 4, 5, 6,                    // row 3: six literal bytes
        };
        byte[] rows =
        {
            0xAA, 0x55, 0x0F, 0xFF, 0xFF, 0xFF,
            0x81, 0x81, 0x81, 0x81, 0x81, 0x81,
            1, 2, 3, 4, 5, 6,
        };
        byte[] image = ImageThroughGlue(48, 3, () =>
        {
            fixed (byte* p = packed) return M4.pclpdfPassPackBits(p, 6, 3, 8);
        });
        Assert.Equal(rows, image);
    }

    // Components of fewer than 8 bits come one a byte and are packed high bits first; a row that
    // decodes to more components than the width fails.
    [Fact]
    public void PackBitsPacksComponentsAndRejectsOverlongRows()
    {
        byte[] packed = { 2, 1, 2, 3, 0xFF, 0xF };   // components 1 2 3, then F F: 5 of 4-bit
        byte[] image = ImageThroughGlue(5, 1, () =>
        {
            fixed (byte* p = packed) return M4.pclpdfPassPackBits(p, 5, 1, 4);
        });
        Assert.Equal(new byte[] { 0x12, 0x3F, 0xF0 }, image);

        byte[] overlong = { 0xFC, 0x00 };             // 5 bytes for a 4-byte row
        Assert.Equal(1, M4.pdf_direct_init());
        fixed (byte* p = overlong) Assert.Equal(0, M4.pclpdfPassPackBits(p, 4, 1, 8));
    }

    // Memory is handed on in chunks of at most 32 KiB, all of it, in order.
    [Fact]
    public void PassMemoryHandsOnEveryByteInOrder()
    {
        int w = 8 * 300, h = 300;
        var data = new byte[w / 8 * h];
        for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7 + i / 251);
        byte[] image = ImageThroughGlue(w, h, () =>
        {
            fixed (byte* p = data) return M4.pclpdfPassMemory((sbyte*)p, data.Length);
        });
        Assert.Equal(data, image);
    }

    // The page size holder: set gives the dims back as valid; "false" keeps them but marks them
    // not valid; starting the PDF output clears them.
    [Fact]
    public void PageSizeIsHeldUntilTheOutputStarts()
    {
        int dpi, w, h;
        M4.pclpdfSetPageSize(300, 2550, 3300);
        Assert.Equal(1, M4.pclpdfGetPageDims(&dpi, &w, &h));
        Assert.Equal(new[] { 300, 2550, 3300 }, new[] { dpi, w, h });
        M4.pclpdfSetPageSizeFalse();
        Assert.Equal(0, M4.pclpdfGetPageDims(&dpi, &w, &h));
        Assert.Equal(2550, w);
        M4.pclpdfSetPageSize(600, 4960, 7016);
        Assert.Equal(1, M4.pdf_direct_init());
        Assert.Equal(0, M4.pclpdfGetPageDims(&dpi, &w, &h));
        M7.pdfwDoneDoc();
    }

    // The PCL XL emitter's buffer keeps its pointer and its fill count side by side (32-bit
    // layout): a rectangle comes out as NewPath, a sint16 box, BoundingBox, RectanglePath, PaintPath.
    [Fact]
    public void XlRectangleIsEmittedWhole()
    {
        void* ctx;
        Assert.Equal(1, M4.xlemitInit(&ctx));
        Assert.Equal(1, M4.xlemitRect(ctx, 10, 20, 30, 40));
        byte* d;
        int n;
        M4.xlemitGet(ctx, &d, &n);
        var bytes = new byte[n];
        Marshal.Copy((IntPtr)d, bytes, 0, n);
        Assert.Equal(new byte[] { 0x85, 0xE3, 10, 0, 20, 0, 40, 0, 60, 0, 0xF8, 0x42, 0xA1, 0x86 }, bytes);
        M4.xlemitQuit(ctx);
    }

    // The bitmap that the text overlay's memory DC opener (no part holds it) would make, on the stand-in device.
    [DllImport("libptstubs.so")]
    static extern void* CreateCompatibleBitmap(void* hdc, int w, int h);

    // Closing the text overlay's memory DC gives its bitmap as a packed 1-bit DIB: header, palette, rows.
    [Fact]
    public void TextOverlayMemDcClosesToItsDib()
    {
        M4.fca = CreateCompatibleBitmap(null, 50, 20);
        void* dib;
        M4.txovldibCloseMemDC(&dib);
        Assert.True(dib != null && M4.fca == null);
        var bi = (tagBITMAPINFOHEADER*)M4.GlobalLock(dib);
        Assert.Equal((40u, 50, 20, (ushort)1, (ushort)1), (bi->biSize, bi->biWidth, bi->biHeight, bi->biPlanes, bi->biBitCount));
        Assert.Equal((8u * 20, 2u, 0xFFFFFFu), (bi->biSizeImage, bi->biClrUsed, ((uint*)(bi + 1))[1]));
        M4.GlobalUnlock(dib);
        M4.GlobalFree(dib);
    }

    // Template runtime helpers: the ink fit on the page bitmap, the XL integer writer, the
    // case-blind name match.

    // One row of 32 pixels with ink at column ink only; the fit of the rectangle x..x+w-1 (1 dpi
    // to 1 pixel): found or not, and the left edge found.
    static (int, int) FitOneInk(int ink, int x, int w)
    {
        var bm = (P004::memMonoBitmapR*)M4.malloc(24);
        byte* bits = (byte*)M4.malloc(4);
        bits[ink / 8] = (byte)(0x80 >> ink % 8);
        *bm = new P004::memMonoBitmapR { pbits = (int)bits, pixWidth = 32, pixHeight = 1, rowStride = 4, dpiX = 100, dpiY = 100 };
        M4.pageBitmap = bm;
        int y = 0, h = 1;
        int r = M4.tptmain_fitrasterrect(&x, &y, &w, &h, 100);
        M4.pageBitmap = null;
        M4.free(bits);
        M4.free(bm);
        return (r, x);
    }

    // A left edge inside a byte: ink at the edge is found, ink just right of the rectangle is not,
    // also for a rectangle within one byte.
    [Fact]
    public void FitFindsInkFromALeftEdgeInsideAByte()
    {
        Assert.Equal((1, 3), FitOneInk(3, 3, 10));
        Assert.Equal(0, FitOneInk(13, 3, 10).Item1);
        Assert.Equal((1, 4), FitOneInk(4, 2, 3));
        Assert.Equal(0, FitOneInk(5, 2, 3).Item1);
    }

    // Negative values too large for a sint16 take the sint32 tag and all four bytes.
    [Fact]
    public void XlIntValueKeepsLargeNegatives()
    {
        string path = Path.GetTempFileName();
        sbyte* name = (sbyte*)Marshal.StringToHGlobalAnsi(path), mode = (sbyte*)Marshal.StringToHGlobalAnsi("wb");
        byte* o = stackalloc byte[76];
        for (int i = 0; i < 76; i++) o[i] = 0;
        *(_iobuf**)o = M4.fopen(name, mode);
        *(int*)(o + 64) = 1;
        foreach (int v in new[] { -300, -40000, -70000 }) Assert.Equal(1, M4.xl_write_int_value((P004::xl_opR*)o, v));
        M4.fclose(*(_iobuf**)o);
        Marshal.FreeHGlobal((IntPtr)name);
        Marshal.FreeHGlobal((IntPtr)mode);
        byte[] b = File.ReadAllBytes(path);
        File.Delete(path);
        Assert.Equal(new byte[] { 0xC3, 0xD4, 0xFE, 0xC4, 0xC0, 0x63, 0xFF, 0xFF, 0xC4, 0x90, 0xEE, 0xFE, 0xFF }, b);
    }

    // Equal ignoring case gives the length with the terminator; a prefix either way gives 0.
    [Fact]
    public void NoCaseMatchRejectsAPrefix()
    {
        sbyte* ab = (sbyte*)Marshal.StringToHGlobalAnsi("Ab"), aB = (sbyte*)Marshal.StringToHGlobalAnsi("aB"), abc = (sbyte*)Marshal.StringToHGlobalAnsi("Abc");
        Assert.Equal((3, 0, 0), (M4.str_match_len_nocase(ab, aB), M4.str_match_len_nocase(ab, abc), M4.str_match_len_nocase(abc, ab)));
        Marshal.FreeHGlobal((IntPtr)ab);
        Marshal.FreeHGlobal((IntPtr)aB);
        Marshal.FreeHGlobal((IntPtr)abc);
    }

    // Mail, barcode and OCR helpers.

    // An address with a dotted local part and a subdomain is found and copied without blanks.
    [Fact]
    public void EmailWithDotsIsExtracted()
    {
        var dst = new sbyte[64];
        byte[] src = Latin1.GetBytes(" john.doe@mail.example.com\0");
        fixed (sbyte* d = dst) fixed (byte* s = src)
        {
            Assert.Equal(1, M4.extractEmail(d, 64, (sbyte*)s));
            Assert.Equal("john.doe@mail.example.com", new string(d));
        }
    }

    // 2 of 4 bits: pairs 3/12 and 5/10 from the front, palindromes 6 and 9 from the back; with room
    // for 3 the second pair is refused, not written past the bound.
    [Fact]
    public void BitPatternsStayInsideTheirCount()
    {
        var buf = new uint[6];
        fixed (uint* b = buf)
        {
            Assert.Equal(1, M4.BuildBitPatterns(2, 4, b, 6));
            Assert.Equal(new uint[] { 3, 12, 5, 10, 9, 6 }, buf);
            Array.Clear(buf, 0, 6);
            Assert.Equal(0, M4.BuildBitPatterns(2, 4, b, 3));
            Assert.Equal(new uint[] { 3, 12, 0, 0, 0, 0 }, buf);
        }
    }

    // ASCII codewords: a digit pair is one codeword, a letter its code + 1; a byte of 128 or more fails.
    [Fact]
    public void AsciiCodewordsRejectHighBytes()
    {
        var cw = new int[4];
        fixed (int* c = cw) fixed (byte* ok = new byte[] { (byte)'4', (byte)'2', (byte)'A', 0 }) fixed (byte* bad = new byte[] { (byte)'A', 0xE9, 0 })
        {
            Assert.Equal(2, M4.EncodeAsciiCodewords((sbyte*)ok, c, 4));
            Assert.Equal(new[] { 172, 66 }, new[] { cw[0], cw[1] });
            Assert.Equal(0, M4.EncodeAsciiCodewords((sbyte*)bad, c, 4));
        }
    }

    // A square map turns within its bytes (top left goes to bottom left); a 16 x 1 map, whose turn
    // would need 16 bytes, is left as it is.
    [Fact]
    public void Rotate90StaysInsideTheMap()
    {
        var map = new byte[16];
        map[0] = 0x80;
        int w = 8, h = 8;
        fixed (byte* m = map) M4.qrastchrRotate90(m, &w, &h);
        Assert.Equal((0, 0x80), ((int)map[0], (int)map[7]));
        map = new byte[16];
        map[0] = map[1] = 0xFF;
        w = 16; h = 1;
        fixed (byte* m = map) M4.qrastchrRotate90(m, &w, &h);
        Assert.Equal((16, 1, 0), (w, h, (int)map[2]));
    }

    // Boxes 0-2 overlap, as do 3-4: two groups, each chained from its head through +8.
    [Fact]
    public void OverlappingBoxesGroupIntoTheirOwnChains()
    {
        var ol = new int[5 * 7];
        int[] lr = { 0, 10, 1, 10, 2, 10, 20, 30, 21, 30 };
        for (int i = 0; i < 5; i++) { ol[i * 7 + 3] = lr[2 * i]; ol[i * 7 + 5] = lr[2 * i + 1]; }
        int n;
        fixed (int* p = ol) M4.groupOverlappingBoxes((P004::olrectR*)p, 5, &n);
        Assert.Equal((2, 0, 3), (n, ol[1], ol[8]));
        Assert.Equal(new[] { 1, 2, -1, 4, -1 }, new[] { ol[2], ol[9], ol[16], ol[23], ol[30] });
    }

    // Flag 4 puts one space before a run of capitals, whatever its length.
    [Fact]
    public void OneSpaceGoesBeforeACapitalRun()
    {
        int save = M4.qrastchrFlags;
        M4.qrastchrFlags = 4;
        var buf = new sbyte[16];
        byte[] text = Latin1.GetBytes("aBCd");
        for (int i = 0; i < 4; i++) buf[i] = (sbyte)text[i];
        int n = 4;
        fixed (sbyte* b = buf) M4.textInsertSpaces(b, &n, 0, 1);
        M4.qrastchrFlags = save;
        Assert.Equal((5, "a BCd"), (n, Latin1.GetString((byte[])(Array)buf, 0, n)));
    }

    // Ink in columns 0-3 of both rows: the next divider from column 0 is the first clear column, 4.
    [Fact]
    public void NextSlantDividerIsClear()
    {
        byte* bits = (byte*)M4.malloc(4);
        bits[0] = bits[2] = 0xF0;
        bits[1] = bits[3] = 0;
        void* ctx = null;
        Assert.Equal(1, M4.sl_open(bits, 2, 16, 2, 0, 0, &ctx));
        Assert.Equal(1, M4.slFindNextDiv((P004::slCtxR*)ctx));
        Assert.Equal((4, 4), (((int*)ctx)[9], ((int*)ctx)[10]));
        M4.sl_close(ctx);
        M4.free(bits);
    }
}
