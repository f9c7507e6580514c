extern alias P004;
extern alias P007;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using M4 = P004::Module1;
using M7 = P007::Module1;

// The PDF glue of the conversion library (004) that J2 rests on: PackBits rows passed to the writer,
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
}
