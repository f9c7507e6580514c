/*
 * Builds TIFF and RLE BMP files byte by byte in temporary files, opens them through the viewer's
 * exported functions, and compares the decoded pixels with what was encoded. WriteTiff lays out
 * the strips, their offset and count arrays and one directory per page, chaining the directories
 * by patching the previous next-directory link; Lzw produces TIFF LZW strips for it. Decoded
 * images come back as packed DIBs in global memory. DibRows locks a DIB and reads it top row
 * first, either from a DIB handle directly or, through ImageRows, from the handle stored in an
 * opened image's record. Handles from vpGetDibHandle are freed with GlobalFree, and opened images
 * with vpCloseImage.
 */
extern alias P008;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using M8 = P008::Module1;

public unsafe class Part008Tests
{
    // One TIFF page: its size, bits per sample, photometric, compression, rows per strip and the strips' bytes.
    internal class Page
    {
        public int Width, Height, Bits, Photometric, Compression, RowsPerStrip;
        public List<byte[]> Strips = new List<byte[]>();
    }

    // A little-endian TIFF of the pages: strips first, then each page's directory.
    internal static string WriteTiff(params Page[] pages)
    {
        var file = new MemoryStream();
        var w = new BinaryWriter(file);
        // "II" marks little-endian and 42 is the TIFF magic; the last four zero bytes are the
        // first-directory offset, patched once that directory's position is known.
        w.Write(new byte[] { 73, 73, 42, 0, 0, 0, 0, 0 });
        // Position of the link to patch with the next directory's offset: 4 in the header at
        // first, then each directory's trailing next-link.
        long link = 4;
        foreach (Page page in pages)
        {
            var offsets = new List<int>();
            foreach (byte[] strip in page.Strips)
            {
                offsets.Add((int)file.Position);
                w.Write(strip);
            }
            // The offset and count arrays follow the strip data; the directory refers to them only
            // when a page has more than one strip.
            int stripOffsets = (int)file.Position;
            foreach (int o in offsets) w.Write(o);
            int stripCounts = (int)file.Position;
            foreach (byte[] strip in page.Strips) w.Write(strip.Length);
            int ifd = (int)file.Position;
            // Jumps back to write this directory's offset into the previous link, then returns to
            // write the directory at that offset.
            file.Position = link;
            w.Write(ifd);
            file.Position = ifd;
            // Tags in the ascending order TIFF requires: width, height, bits per sample,
            // compression, photometric, strip offsets, samples per pixel, rows per strip and strip
            // byte counts. Type 3 is SHORT and 4 is LONG, and a single SHORT written as a
            // little-endian int keeps its value in the first two bytes. With one strip, the offset
            // and the count fit in the entry itself; with more, the entry points at the arrays.
            var tags = new (ushort tag, ushort type, int count, int value)[]
            {
                (256, 4, 1, page.Width), (257, 4, 1, page.Height), (258, 3, 1, page.Bits),
                (259, 3, 1, page.Compression), (262, 3, 1, page.Photometric),
                (273, 4, page.Strips.Count, page.Strips.Count == 1 ? offsets[0] : stripOffsets),
                (277, 3, 1, 1), (278, 4, 1, page.RowsPerStrip),
                (279, 4, page.Strips.Count, page.Strips.Count == 1 ? page.Strips[0].Length : stripCounts),
            };
            // Each entry is 12 bytes: tag, type, count, and the value or an offset to it.
            w.Write((ushort)tags.Length);
            foreach (var t in tags)
            {
                w.Write(t.tag);
                w.Write(t.type);
                w.Write(t.count);
                w.Write(t.value);
            }
            // This page's next-directory link is written as 0, which ends the chain unless a later
            // page patches it.
            link = file.Position;
            w.Write(0);
        }
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, file.ToArray());
        return path;
    }

    /// <summary>
    /// Passes f an unmanaged ANSI copy of path and frees it after f returns or throws.
    /// </summary>
    static T WithName<T>(string path, Func<IntPtr, T> f)
    {
        IntPtr p = Marshal.StringToHGlobalAnsi(path);
        try { return f(p); } finally { Marshal.FreeHGlobal(p); }
    }

    // The rows of a packed DIB, top row first, each rowBytes long.
    static byte[][] DibRows(void* hDib, int rowBytes, out int width, out int height)
    {
        // The header is read as a BITMAPINFOHEADER: size at 0, width at 4, height at 8, bit count
        // at 14 and colours used at 32.
        byte* bi = (byte*)M8.GlobalLock(hDib);
        width = *(int*)(bi + 4);
        height = *(int*)(bi + 8);
        // Rows are padded to a multiple of 4 bytes: 20 pixels at 1 bit give (20+31)/32*4 = 4, and
        // 3 pixels at 8 bits also give 4.
        int stride = (width * *(ushort*)(bi + 14) + 31) / 32 * 4;
        int colors = *(int*)(bi + 32);
        // Pixels start after the header and a palette of four bytes for each colour counted in the
        // colours-used field.
        byte* bits = bi + *(int*)bi + colors * 4;
        var rows = new byte[height][];
        for (int y = 0; y < height; y++)
        {
            rows[y] = new byte[rowBytes];
            // Rows are stored bottom-up, so output row y comes from stored row height-1-y; only
            // the first rowBytes of each row are copied, without its padding.
            Marshal.Copy((IntPtr)(bits + (height - 1 - y) * stride), rows[y], 0, rowBytes);
        }
        M8.GlobalUnlock(hDib);
        return rows;
    }

    // The DIB of an opened image record (its +8).
    static byte[][] ImageRows(void* hData, int rowBytes, out int width, out int height)
    {
        byte* data = (byte*)M8.GlobalLock(hData);
        // The DIB handle is read as a 32-bit value at offset 8 of the locked record.
        void* hDib = (void*)*(int*)(data + 8);
        // The record is unlocked before the DIB is read, and the DIB is not freed here.
        M8.GlobalUnlock(hData);
        return DibRows(hDib, rowBytes, out width, out height);
    }

    static byte[] Flat(byte[][] rows, int from, int count)
    {
        var all = new List<byte>();
        // Joins rows from through from+count-1 into one array so whole images can be compared at
        // once.
        for (int y = from; y < from + count; y++) all.AddRange(rows[y]);
        return all.ToArray();
    }

    // TIFF LZW: MSB-first codes, clear 256 and EOI 257, code width raised one code early.
    internal static byte[] Lzw(byte[] data)
    {
        var bytes = new List<byte>();
        // acc holds bits not yet emitted and have counts them; next is the code the next new table
        // entry gets, starting after clear 256 and EOI 257.
        int acc = 0, have = 0, width = 9, next = 258;
        Action<int> put = code =>
        {
            // Each code is appended below the pending bits and whole bytes are taken from the top:
            // at width 9, code 256 alone emits 0x80 and leaves have=1. Bits shifted out of the int
            // were already emitted.
            acc = (acc << width) | code;
            have += width;
            while (have >= 8)
            {
                bytes.Add((byte)(acc >> (have - 8)));
                have -= 8;
            }
        };
        // Maps a prefix code and the next byte, packed as prefix<<8|byte, to the code for the
        // longer string.
        var table = new Dictionary<int, int>();
        put(256);
        // w is the code of the longest prefix matched so far, and a single byte is its own code;
        // data must not be empty.
        int w = data[0];
        for (int i = 1; i < data.Length; i++)
        {
            if (table.TryGetValue(w << 8 | data[i], out int code))
            {
                w = code;
                continue;
            }
            put(w);
            table[w << 8 | data[i]] = next++;
            // Widening when next reaches 511, one code before 512, is TIFF's early change, so the
            // decoder switches to 10-bit codes at the same point.
            if (next > (1 << width) - 1) width++;
            w = data[i];
        }
        put(w);
        // The decoder also adds an entry after the last code, so next is bumped and the width
        // checked again before EOI is written at the width the decoder expects.
        next++;
        if (next > (1 << width) - 1) width++;
        put(257);
        // The last partial byte is padded with zero bits on the right.
        if (have > 0) bytes.Add((byte)(acc << (8 - have)));
        return bytes.ToArray();
    }

    [Fact]
    public void MultiPageTiffGivesPageCountSizesAndRows()
    {
        // Two uncompressed 1-bit pages, white-is-zero: the viewer's DIB holds them inverted (0 = black).
        byte[] page0 = { 0xF0, 0x0F, 0x30, 0x00, 0xFF, 0x10, 0xAA, 0x55, 0xC0 };
        byte[] page1 = { 0x81, 0x70, 0x3C, 0x00 };
        string path = WriteTiff(
            new Page { Width = 20, Height = 3, Bits = 1, Photometric = 0, Compression = 1, RowsPerStrip = 3, Strips = { page0 } },
            new Page { Width = 12, Height = 2, Bits = 1, Photometric = 0, Compression = 1, RowsPerStrip = 2, Strips = { page1 } });
        // The image pointer passes through IntPtr because a pointer type cannot be a generic type
        // argument.
        void* h = WithName(path, p => (IntPtr)M8.vpOpenImage((sbyte*)p)).ToPointer();
        Assert.True(h != null);
        Assert.Equal(2, M8.vpGetNumPages(h));
        tagRECT rc;
        ushort xres, yres;
        // No resolution tags are written, so 300 by 300 is what the viewer reports without them.
        Assert.Equal(1, M8.vpGetImageSize(h, null, &rc, &xres, &yres));
        Assert.Equal((0, 0, 20, 3), (rc.left, rc.top, rc.right, rc.bottom));
        Assert.Equal((300, 300), (xres, yres));
        byte[][] rows = ImageRows(h, 3, out int width, out int height);
        Assert.Equal((20, 3), (width, height));
        // Three bytes a row: 20 pixels fill only the high nibble of each row's third byte, so that
        // byte is masked with 0xF0 on both sides. For i=0 the written 0xF0 is expected back as
        // 0x0F.
        for (int i = 0; i < 9; i++)
            Assert.Equal((byte)~page0[i] & (i % 3 == 2 ? 0xF0 : 0xFF), rows[i / 3][i % 3] & (i % 3 == 2 ? 0xF0 : 0xFF));

        // Pages count from 0, so page 1 is the second one.
        Assert.Equal(1, M8.vpGotoPage(h, 1));
        Assert.Equal(1, M8.vpGetPageNum(h));
        Assert.Equal(1, M8.vpGetImageSize(h, null, &rc, &xres, &yres));
        Assert.Equal((12, 2), (rc.right, rc.bottom));
        rows = ImageRows(h, 2, out width, out height);
        // 12 pixels leave the low nibble of the second byte as padding, which is forced to 1s
        // here: 0x81 inverted is 0x7E, and 0x70 inverted is 0x8F.
        Assert.Equal(new byte[] { 0x7E, 0x8F }, new[] { rows[0][0], (byte)(rows[0][1] | 0x0F) });
        Assert.Equal(new byte[] { 0xC3, 0xFF }, new[] { rows[1][0], (byte)(rows[1][1] | 0x0F) });

        // There is no page 2, so the call fails and the current page stays 1.
        Assert.Equal(0, M8.vpGotoPage(h, 2));
        Assert.Equal(1, M8.vpGetPageNum(h));
        Assert.Equal(1, M8.vpCloseImage(h));
        File.Delete(path);
    }

    [Fact]
    public void NotAnImageOpensNothing()
    {
        string path = Path.GetTempFileName();
        // Eight bytes that begin with no image signature.
        File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        Assert.True(WithName(path, p => (IntPtr)M8.vpOpenImage((sbyte*)p)) == IntPtr.Zero);
        // A file that does not exist gives no DIB either.
        Assert.True(WithName(path + ".missing", p => (IntPtr)M8.vpGetDibHandle((sbyte*)p)) == IntPtr.Zero);
        File.Delete(path);
    }

    [Fact]
    public void PackBitsAndLzwRowsComeBackAsTheDib()
    {
        // PackBits: a run, a literal, a run that fills the row (8-bit gray, black-is-zero: bytes kept).
        byte[] packed = { 0xFC, 0x11, 0x02, 0x01, 0x02, 0x03, 0x03, 0x7A, 0x7B, 0x7C, 0x7D, 0xFD, 0x00, 0xFE, 0xEE, 0x01, 0x05, 0x06, 0xFE, 0x09 };
        // Decoding: 0xFC (-4) repeats 0x11 five times and 0x02 copies three literals, which fills
        // row 0; 0x03 copies four and 0xFD (-3) repeats 0 four times; 0xFE (-2) repeats 0xEE three
        // times, 0x01 copies two, and 0xFE repeats 0x09 three times.
        string path = WriteTiff(new Page { Width = 8, Height = 3, Bits = 8, Photometric = 1, Compression = 32773, RowsPerStrip = 3, Strips = { packed } });
        void* hDib = WithName(path, p => (IntPtr)M8.vpGetDibHandle((sbyte*)p)).ToPointer();
        Assert.True(hDib != null);
        // Eight 8-bit pixels make an 8-byte row, already a multiple of 4, so there is no padding
        // to drop.
        byte[][] rows = DibRows(hDib, 8, out int width, out int height);
        Assert.Equal((8, 3), (width, height));
        Assert.Equal(new byte[] { 0x11, 0x11, 0x11, 0x11, 0x11, 0x01, 0x02, 0x03 }, rows[0]);
        Assert.Equal(new byte[] { 0x7A, 0x7B, 0x7C, 0x7D, 0, 0, 0, 0 }, rows[1]);
        Assert.Equal(new byte[] { 0xEE, 0xEE, 0xEE, 0x05, 0x06, 0x09, 0x09, 0x09 }, rows[2]);
        // Handles from vpGetDibHandle belong to the caller and are freed here.
        M8.GlobalFree(hDib);
        File.Delete(path);

        // LZW: two strips of noise, each long enough for 10-bit codes.
        var random = new Random(8);
        byte[] pixels = new byte[96 * 8];
        random.NextBytes(pixels);
        // Each strip holds 4 rows of 96 bytes, matching RowsPerStrip = 4. Random bytes seldom
        // repeat pairs, so nearly one code per byte carries next past 511 and the codes to 10
        // bits.
        var first = new byte[96 * 4];
        var second = new byte[96 * 4];
        Array.Copy(pixels, 0, first, 0, first.Length);
        Array.Copy(pixels, first.Length, second, 0, second.Length);
        path = WriteTiff(new Page { Width = 96, Height = 8, Bits = 8, Photometric = 1, Compression = 5, RowsPerStrip = 4, Strips = { Lzw(first), Lzw(second) } });
        hDib = WithName(path, p => (IntPtr)M8.vpGetDibHandle((sbyte*)p)).ToPointer();
        Assert.True(hDib != null);
        rows = DibRows(hDib, 96, out width, out height);
        Assert.Equal((96, 8), (width, height));
        Assert.Equal(pixels, Flat(rows, 0, 8));
        M8.GlobalFree(hDib);
        File.Delete(path);
    }

    [Fact]
    public void RotatingBy90TurnsTheImageLeft()
    {
        // 3x2 gray: a b c / d e f turns to c f / b e / a d.
        byte[] pixels = { 1, 2, 3, 4, 5, 6 };
        string path = WriteTiff(new Page { Width = 3, Height = 2, Bits = 8, Photometric = 1, Compression = 1, RowsPerStrip = 2, Strips = { pixels } });
        void* h = WithName(path, p => (IntPtr)M8.vpOpenImage((sbyte*)p)).ToPointer();
        // 90 degrees must be reported as allowed before rotating.
        Assert.Equal(1, M8.vpCanRotateImage(h, 90));
        Assert.Equal(1, M8.vpRotateImage(h, 90));
        tagRECT rc;
        ushort xres, yres;
        M8.vpGetImageSize(h, null, &rc, &xres, &yres);
        // Width and height swap: 3x2 becomes 2x3.
        Assert.Equal((2, 3), (rc.right, rc.bottom));
        // Only 2 bytes of each 4-byte padded row are read.
        byte[][] rows = ImageRows(h, 2, out int width, out int height);
        Assert.Equal((2, 3), (width, height));
        Assert.Equal(new byte[] { 3, 6, 2, 5, 1, 4 }, Flat(rows, 0, 3));
        Assert.Equal(1, M8.vpCloseImage(h));
        File.Delete(path);
    }

    // A bottom-up BMP of the encoded rows: 4-bit RLE (compression 2) or 8-bit RLE (1), a zero palette.
    static string WriteRleBmp(int bits, int width, int height, byte[] data)
    {
        // Pixel data follows a 14-byte file header, a 40-byte info header and a palette of 2^bits
        // four-byte entries: 54+64 for 4-bit and 54+1024 for 8-bit.
        int offBits = 54 + (4 << bits);
        var w = new BinaryWriter(new MemoryStream());
        // File header: signature, total size, reserved word and data offset.
        w.Write((byte)'B'); w.Write((byte)'M'); w.Write(offBits + data.Length); w.Write(0); w.Write(offBits);
        // Info header: size 40, width, a positive height for bottom-up rows, one plane and the bit
        // count.
        w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)bits);
        // Compression, then the encoded size; resolutions and both colour counts are left at 0.
        w.Write(bits == 4 ? 2 : 1); w.Write(data.Length); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
        w.Write(new byte[4 << bits]);
        w.Write(data);
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, ((MemoryStream)w.BaseStream).ToArray());
        return path;
    }

    static byte[] RleBmpPixels(int bits, int width, int height, byte[] data)
    {
        string path = WriteRleBmp(bits, width, height, data);
        void* hDib = WithName(path, p => (IntPtr)M8.vpGetDibHandle((sbyte*)p)).ToPointer();
        Assert.True(hDib != null);
        // Four bytes a row: four 8-bit pixels, or two bytes of 4-bit pixels plus two padding
        // bytes, which the expected values show as 0.
        byte[][] rows = DibRows(hDib, 4, out int w, out int h);
        M8.GlobalFree(hDib);
        File.Delete(path);
        // Reversed so the bottom row comes first, the order the rows were encoded in.
        Array.Reverse(rows);
        return Flat(rows, 0, height);
    }

    [Fact]
    public void RleBmpRunsAndLiteralsStopAtTheRowEnd()
    {
        // 4 pixels a row, bottom row first: a 12-pixel literal, a 12-pixel run, a 4-pixel run.
        byte[] rle4 = { 0, 12, 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0, 0, 12, 0x11, 0, 0, 4, 0x22, 0, 1 };
        // A run or literal longer than the row stops at the fourth pixel, and each end-of-line
        // (0,0) moves to the next row. The rest of the 6-byte literal is consumed, not spilled,
        // since the next row holds 0x11.
        Assert.Equal(new byte[] { 0x12, 0x34, 0, 0, 0x11, 0x11, 0, 0, 0x22, 0x22, 0, 0 }, RleBmpPixels(4, 4, 3, rle4));
        // 8-bit: a 6-byte literal, a 1-byte run, a 6-byte run, a 1-byte run.
        byte[] rle8 = { 0, 6, 1, 2, 3, 4, 5, 6, 0, 0, 1, 7, 0, 0, 6, 8, 0, 0, 1, 9, 0, 1 };
        // Rows 2 and 4 hold one-pixel runs, so their other three pixels stay 0; the final 0,1 ends
        // the bitmap.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 7, 0, 0, 0, 8, 8, 8, 8, 9, 0, 0, 0 }, RleBmpPixels(8, 4, 4, rle8));
    }

    [Fact]
    public void RleBmpEndingEarlyLeavesTheRestBlank()
    {
        // 300 rows of a 4-pixel run each; the file ends after 258 of them (past the first 1024-byte read).
        var data = new List<byte>();
        var expected = new List<byte>();
        for (int r = 0; r < 300; r++)
        {
            // Values 1 to 200 are never 0, so a decoded row cannot be mistaken for a blank one.
            byte v = (byte)(r % 200 + 1);
            // Each row is a 4-pixel run of v followed by an end-of-line, 4 bytes in all, so 258
            // rows give 1032 bytes and no end-of-bitmap marker follows.
            if (r < 258) data.AddRange(new byte[] { 4, v, 0, 0 });
            // A 4-bit run alternates v's two nibbles, so 4 pixels give the bytes v, v; the padding
            // bytes and the missing rows are 0.
            expected.AddRange(r < 258 ? new byte[] { v, v, 0, 0 } : new byte[4]);
        }
        Assert.Equal(expected.ToArray(), RleBmpPixels(4, 4, 300, data.ToArray()));
    }

    [Fact]
    public void PageSequencesAndMemorySeeks()
    {
        // Page files 3, 5 and 6: back from 6 the sequence starts at 5, from 4 at 3; on from 5 it ends at 6.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        foreach (int n in new[] { 3, 5, 6 }) File.WriteAllBytes(Path.Combine(dir, "p" + n + ".x"), new byte[1]);
        IntPtr name = Marshal.StringToHGlobalAnsi(Path.Combine(dir, "p5.x"));
        IntPtr fmt = Marshal.StringToHGlobalAnsi("%d.x");
        // pnum points at the page digit: dir.Length covers the directory, +1 the separator and +1
        // the 'p'.
        sbyte* pnum = (sbyte*)name + dir.Length + 2;
        Assert.Equal(5, M8.FindFirstPage((sbyte*)name, (sbyte*)fmt, pnum, 6));
        Assert.Equal(3, M8.FindFirstPage((sbyte*)name, (sbyte*)fmt, pnum, 4));
        Assert.Equal(6, M8.FindLastPage((sbyte*)name, (sbyte*)fmt, pnum, 5));
        Marshal.FreeHGlobal(name);
        Marshal.FreeHGlobal(fmt);
        Directory.Delete(dir, true);

        // From the end of a 16-byte memory stream, back 3 bytes, as fseek goes.
        byte* io = stackalloc byte[28];
        byte* buffer = stackalloc byte[16];
        // The stack block serves as the ImageIO object and is constructed before the memory buffer
        // is attached.
        M8.ImageIOConstruct((P008::ImageIO*)io);
        M8.ImageIOOpenMemory((P008::ImageIO*)io, buffer, 16);
        // Origin 2 is the end, as SEEK_END: 16 - 3 leaves the position at 13.
        Assert.Equal(1, M8.ImageIOSeek((P008::ImageIO*)io, -3, 2));
        Assert.Equal(13, M8.ImageIOTell((P008::ImageIO*)io));
    }
}
