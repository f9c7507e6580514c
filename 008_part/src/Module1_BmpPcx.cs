internal unsafe partial class Module1
{
    // tagBmpFileStruct: +4 HFILE, +8 width, +12 height (negative: top row first), +16 bits, +20 compression
    // (0, 1 = RLE8 or 2 = RLE4), +24 offset of the bits, +28 info header size; +38 the wgetc buffer (+1064 position).
    internal static int BmpOpen(CBmpDil* dil, sbyte* name, void** hFile, int flags, int width, int height)
    {
        _OFSTRUCT of;
        // The file opens for reading. On any failure before the state is made, dil's error becomes
        // 2 and the status 3.
        int fh = OpenFile(name, &of, 0u);
        if (fh == -1)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        // The 54 bytes cover the 14-byte file header and a 40-byte info header. At least 26 must
        // arrive, enough for a 12-byte core header.
        byte* head = stackalloc byte[54];
        memset(head, 0, 54u);
        if (_lread(fh, head, 54u) < 26u || BmpVerify(dil, head, fh) == 0)
        {
            _lclose(fh);
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        int infoSize = *(int*)(head + 14);
        // A 12-byte info header is the core form, with 16-bit width at 18, height at 20 and bit
        // count at 24, and no compression. Other headers have 32-bit width at 18 and height at 22,
        // bits at 28 and compression at 30.
        int w = (infoSize == 12) ? *(ushort*)(head + 18) : *(int*)(head + 18);
        int h = (infoSize == 12) ? *(short*)(head + 20) : *(int*)(head + 22);
        int bits = (infoSize == 12) ? *(ushort*)(head + 24) : *(ushort*)(head + 28);
        int compression = (infoSize == 12) ? 0 : *(int*)(head + 30);
        // Accepted are 1, 4, 8 or 24 bits, and compression 0, 2 only with 4 bits, or 1 only with 8
        // bits. Width must be positive and height nonzero. Other files return 5 without an error
        // code in dil.
        if ((bits != 1 && bits != 4 && bits != 8 && bits != 24) || (compression != 0 && (compression != 2 || bits != 4) && (compression != 1 || bits != 8)) || w <= 0 || h == 0)
        {
            _lclose(fh);
            return 5;
        }
        // The state lives in global memory, and its handle goes to hFile. It stays unlocked
        // between calls, and each entry point locks it again.
        void* hBs = GlobalAlloc(8258u, 1072u);
        byte* bs = (byte*)GlobalLock(hBs);
        *(int*)(bs + 4) = fh;
        *(int*)(bs + 8) = w;
        *(int*)(bs + 12) = h;
        *(int*)(bs + 16) = bits;
        *(int*)(bs + 20) = compression;
        *(int*)(bs + 24) = *(int*)(head + 10);
        *(int*)(bs + 28) = infoSize;
        *(int*)(bs + 1064) = 1024;
        GlobalUnlock(hBs);
        *hFile = hBs;
        return 1;
    }

    internal static int BmpReopen(CBmpDil* dil, void* hFile, int fHand)
    {
        byte* bs = (byte*)GlobalLock(hFile);
        if (bs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        // Swaps in a new handle, closing the old one only when it is positive, and resets the
        // wgetc position to 1024, as BmpOpen did.
        if (*(int*)(bs + 4) > 0)
        {
            _lclose(*(int*)(bs + 4));
        }
        *(int*)(bs + 4) = fHand;
        *(int*)(bs + 1064) = 1024;
        GlobalUnlock(hFile);
        return 1;
    }

    internal static int BmpGetInfo(CBmpDil* dil, void* hFile, tagINTERNALINFO* info)
    {
        byte* bs = (byte*)GlobalLock(hFile);
        if (bs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int fh = *(int*)(bs + 4);
        int bits = *(int*)(bs + 16);
        int infoSize = *(int*)(bs + 28);
        // Up to 8 bits carry a palette of 1 << bits entries, so 4 bits give 16 colours and a
        // 104-byte header.
        int colors = (bits <= 8) ? 1 << bits : 0;
        byte* bi = TifInfoHeader(info, (uint)(40 + colors * 4));
        byte* head = stackalloc byte[40];
        memset(head, 0, 40u);
        _llseek(fh, 14, 0);
        _lread(fh, head, (infoSize < 40) ? (uint)infoSize : 40u);
        *(int*)bi = 40;
        *(int*)(bi + 4) = *(int*)(bs + 8);
        *(int*)(bi + 8) = (*(int*)(bs + 12) < 0) ? -*(int*)(bs + 12) : *(int*)(bs + 12);
        *(ushort*)(bi + 12) = 1;
        *(ushort*)(bi + 14) = (ushort)bits;
        *(int*)(bi + 20) = ((*(int*)(bi + 4) * bits + 31) >> 5 << 2) * *(int*)(bi + 8);
        *(int*)(bi + 24) = (infoSize >= 40) ? *(int*)(head + 24) : 0;
        *(int*)(bi + 28) = (infoSize >= 40) ? *(int*)(head + 28) : 0;
        *(int*)(bi + 32) = colors;
        if (colors != 0)
        {
            // Only used entries are read: the header's used-colour count when it is between 1 and
            // colors - 1, otherwise all of them. Core headers store 3-byte palette entries and
            // others 4. The palette starts right after the info header.
            int used = (infoSize >= 40 && *(int*)(head + 32) > 0 && *(int*)(head + 32) < colors) ? *(int*)(head + 32) : colors;
            int entry = (infoSize == 12) ? 3 : 4;
            byte* palette = (byte*)GlobalLock(GlobalAlloc(8258u, (uint)(used * 4)));
            _llseek(fh, 14 + infoSize, 0);
            _lread(fh, palette, (uint)(used * entry));
            for (int i = 0; i < used; i++)
            {
                // Only blue, green and red are copied, so each entry's fourth byte stays as
                // TifInfoHeader left it.
                bi[40 + i * 4] = palette[i * entry];
                bi[41 + i * 4] = palette[i * entry + 1];
                bi[42 + i * 4] = palette[i * entry + 2];
            }
            GlobalUnlock(GlobalHandle(palette));
            GlobalFree(GlobalHandle(palette));
        }
        *(int*)((byte*)info + 76) = 1;
        *(int*)((byte*)info + 80) = 0;
        GlobalUnlock(hFile);
        return 1;
    }

    internal static int BmpReadRows(CBmpDil* dil, void* hFile, byte* buffer, uint start, uint count, uint width, tagSTATUS* status)
    {
        byte* bs = (byte*)GlobalLock(hFile);
        if (bs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int fh = *(int*)(bs + 4);
        int height = *(int*)(bs + 12);
        int rows = (height < 0) ? -height : height;
        int stride = (*(int*)(bs + 8) * *(int*)(bs + 16) + 31) >> 5 << 2;
        // Each output row takes a width-byte slot of buffer. It receives at most stride bytes, or
        // width if smaller.
        uint length = ((uint)stride < width) ? (uint)stride : width;
        byte* image = null;
        // Compressed files are decoded whole into a temporary image, one stride per row in file
        // order. Uncompressed rows are read straight from the file.
        if (*(int*)(bs + 20) != 0)
        {
            image = (byte*)GlobalLock(GlobalAlloc(8258u, (uint)(stride * rows)));
            if (image == null)
            {
                GlobalUnlock(hFile);
                *(int*)((byte*)dil + 4) = 3;
                return 6;
            }
            _llseek(fh, *(int*)(bs + 24), 0);
            *(int*)(bs + 1064) = 1024;
            for (int i = 0; i < rows; i++)
            {
                if (*(int*)(bs + 20) == 2)
                {
                    ReadRLE4Row((tagBmpFileStruct*)bs, image + i * stride);
                }
                else
                {
                    ReadRLE8Row((tagBmpFileStruct*)bs, image + i * stride);
                }
            }
        }
        int result = 1;
        for (uint row = start; row < start + count && (int)row < rows; row++)
        {
            // Bottom-up files store the top row last, so with 100 rows, row 0 is file row 99. A
            // negative height keeps the order.
            int fileRow = (height < 0) ? (int)row : rows - 1 - (int)row;
            if (image != null)
            {
                memcpy(buffer, image + fileRow * stride, length);
            }
            else
            {
                _llseek(fh, *(int*)(bs + 24) + fileRow * stride, 0);
                // A short read sets error 2 and status 3 and stops, so rows already copied stay in
                // buffer.
                if (_lread(fh, buffer, length) != length)
                {
                    *(int*)((byte*)dil + 4) = 2;
                    result = 3;
                    break;
                }
            }
            buffer += width;
        }
        if (image != null)
        {
            GlobalUnlock(GlobalHandle(image));
            GlobalFree(GlobalHandle(image));
        }
        GlobalUnlock(hFile);
        return result;
    }

    // One RLE8 row: (count, byte) runs, (0, n) n literal bytes padded to a word, (0, 0) or (0, 1) ends it;
    // bytes past the row's width are dropped.
    internal static int ReadRLE8Row(tagBmpFileStruct* fs, byte* lpBuf)
    {
        byte* end = lpBuf + *(int*)((byte*)fs + 8);
        while (true)
        {
            int count = wgetc(fs);
            int value = wgetc(fs);
            // Running out of data ends the row with 0.
            if (count < 0 || value < 0)
            {
                return 0;
            }
            if (count != 0)
            {
                // Runs are clamped to the bytes left in the row.
                count = (count < end - lpBuf) ? count : (int)(end - lpBuf);
                memset(lpBuf, value, (uint)count);
                lpBuf += count;
                continue;
            }
            if (value == 0 || value == 1)
            {
                return 1;
            }
            // (0, 2) reads the next two bytes and ends the row.
            if (value == 2)
            {
                wgetc(fs);
                wgetc(fs);
                return 1;
            }
            for (int i = 0; i < value; i++)
            {
                byte b = (byte)wgetc(fs);
                if (lpBuf < end)
                {
                    *lpBuf = b;
                    lpBuf++;
                }
            }
            if ((value & 1) != 0)
            {
                wgetc(fs);
            }
        }
    }

    // tagPcxFileStruct (4796 bytes): +4 HFILE, +8 width, +12 height, +16 bits in the DIB, +20 palette (256 RGBQUADs,
    // locked), +24 run left over, +28 its byte, +32 next row, +36 page, +40 planes, +44 bytes per plane line,
    // +48 page count, +52/+56 dpi, +60 offset of the page's rows, +176/+180/+184 the PcxReadRun buffer,
    // +700 the page offsets of a DCX file.
    internal static int PcxReadHeader(CPcxDil* dil, byte* ps)
    {
        int fh = *(int*)(ps + 4);
        int page = *(int*)(ps + 36);
        // A multi-page file takes this page's start from the offset table at +700. A single file
        // starts at 0.
        int pageBase = (*(int*)(ps + 48) > 1 || *(int*)(ps + 700) != 0) ? *(int*)(ps + 700 + page * 4) : 0;
        byte* head = stackalloc byte[128];
        _llseek(fh, pageBase, 0);
        // The 128-byte header must begin with byte 10. Otherwise dil's error becomes 2 and the
        // status 3.
        if (_lread(fh, head, 128u) != 128u || head[0] != 10)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        int bits = head[3];
        int planes = head[65];
        // Only four layouts map to a DIB depth: 1 bit in 1 plane gives 1, 1 bit in 4 planes gives
        // 4, 8 bits in 1 plane give 8, and 8 bits in 3 planes give 24. Others return 5.
        int dibBits = (bits == 1 && planes == 1) ? 1 : (bits == 1 && planes == 4) ? 4 : (bits == 8 && planes == 1) ? 8 : (bits == 8 && planes == 3) ? 24 : 0;
        if (dibBits == 0)
        {
            return 5;
        }
        *(int*)(ps + 8) = *(short*)(head + 8) - *(short*)(head + 4) + 1;
        *(int*)(ps + 12) = *(short*)(head + 10) - *(short*)(head + 6) + 1;
        *(int*)(ps + 16) = dibBits;
        *(int*)(ps + 40) = planes;
        *(int*)(ps + 44) = *(ushort*)(head + 66);
        *(int*)(ps + 52) = *(short*)(head + 12);
        *(int*)(ps + 56) = *(short*)(head + 14);
        *(int*)(ps + 60) = pageBase + 128;
        *(int*)(ps + 32) = -1;
        byte* palette = (byte*)*(int*)(ps + 20);
        memset(palette, 0, 1024u);
        // At 1 bit, entry 0 stays black and entry 1 is white. At 4 bits, the 16 colours come from
        // the header at byte 16, with red, green and blue stored as blue, green, red.
        if (dibBits == 1)
        {
            palette[4] = 255;
            palette[5] = 255;
            palette[6] = 255;
        }
        else if (dibBits == 4)
        {
            for (int i = 0; i < 16; i++)
            {
                palette[i * 4] = head[18 + i * 3];
                palette[i * 4 + 1] = head[17 + i * 3];
                palette[i * 4 + 2] = head[16 + i * 3];
            }
        }
        else if (dibBits == 8)
        {
            byte* map = stackalloc byte[769];
            int end = _llseek(fh, 0, 2);
            // The 256-colour block is the 769 bytes ending where this page ends, at the next
            // page's offset or at the end of the file. If that block does not start with 12, a
            // grey ramp is used instead.
            int next = (*(int*)(ps + 48) > page + 1) ? *(int*)(ps + 700 + (page + 1) * 4) : end;
            _llseek(fh, next - 769, 0);
            int gray = (_lread(fh, map, 769u) != 769u || map[0] != 12) ? 1 : 0;
            for (int i = 0; i < 256; i++)
            {
                palette[i * 4] = (byte)((gray != 0) ? i : map[3 + i * 3]);
                palette[i * 4 + 1] = (byte)((gray != 0) ? i : map[2 + i * 3]);
                palette[i * 4 + 2] = (byte)((gray != 0) ? i : map[1 + i * 3]);
            }
        }
        return 1;
    }

    internal static int PcxOpen(CPcxDil* dil, sbyte* name, void** hFile, int flags, int width, int height)
    {
        _OFSTRUCT of;
        int fh = OpenFile(name, &of, 0u);
        if (fh == -1)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        // The state is 4796 bytes, with a 1024-byte palette that stays locked behind the pointer
        // at +20. The page count starts at 1.
        void* hPs = GlobalAlloc(8258u, 4796u);
        byte* ps = (byte*)GlobalLock(hPs);
        *(int*)(ps + 4) = fh;
        *(int*)(ps + 20) = (int)GlobalLock(GlobalAlloc(8258u, 1024u));
        *(int*)(ps + 48) = 1;
        int magic = 0;
        _lread(fh, &magic, 4u);
        // When the first four bytes match this value, up to 1023 nonzero page offsets follow,
        // ending at a zero. A file without pages gets status 3, and PcxClose frees the state.
        if (magic == 987654321)
        {
            int pages = 0;
            while (pages < 1023 && _lread(fh, ps + 700 + pages * 4, 4u) == 4u && *(int*)(ps + 700 + pages * 4) != 0)
            {
                pages++;
            }
            *(int*)(ps + 700 + pages * 4) = 0;
            *(int*)(ps + 48) = pages;
        }
        int status = (*(int*)(ps + 48) > 0) ? PcxReadHeader(dil, ps) : 3;
        GlobalUnlock(hPs);
        if (status != 1)
        {
            PcxClose(dil, hPs);
            return status;
        }
        *hFile = hPs;
        return 1;
    }

    internal static int PcxReopen(CPcxDil* dil, void* hFile, int fHand)
    {
        byte* ps = (byte*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        if (*(int*)(ps + 4) > 0)
        {
            _lclose(*(int*)(ps + 4));
        }
        *(int*)(ps + 4) = fHand;
        *(int*)(ps + 32) = -1;
        GlobalUnlock(hFile);
        return 1;
    }

    internal static int PcxSetPage(CPcxDil* dil, void* hFile, int page)
    {
        byte* ps = (byte*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int status;
        // Pages run from 0 to count - 1. Any other number sets error 15 and returns 16 with the
        // current page unchanged.
        if (page >= 0 && page < *(int*)(ps + 48))
        {
            *(int*)(ps + 36) = page;
            status = PcxReadHeader(dil, ps);
        }
        else
        {
            *(int*)((byte*)dil + 4) = 15;
            status = 16;
        }
        GlobalUnlock(hFile);
        return status;
    }

    internal static int PcxGetInfo(CPcxDil* dil, void* hFile, tagINTERNALINFO* info)
    {
        byte* ps = (byte*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int bits = *(int*)(ps + 16);
        int colors = (bits <= 8) ? 1 << bits : 0;
        byte* bi = TifInfoHeader(info, (uint)(40 + colors * 4));
        *(int*)bi = 40;
        *(int*)(bi + 4) = *(int*)(ps + 8);
        *(int*)(bi + 8) = *(int*)(ps + 12);
        *(ushort*)(bi + 12) = 1;
        *(ushort*)(bi + 14) = (ushort)bits;
        *(int*)(bi + 20) = ((*(int*)(ps + 8) * bits + 31) >> 5 << 2) * *(int*)(ps + 12);
        *(int*)(bi + 24) = TifPelsPerMeter((uint)*(int*)(ps + 52), 1u, 2);
        *(int*)(bi + 28) = TifPelsPerMeter((uint)*(int*)(ps + 56), 1u, 2);
        *(int*)(bi + 32) = colors;
        memcpy(bi + 40, (void*)*(int*)(ps + 20), (uint)(colors * 4));
        *(int*)((byte*)info + 76) = *(int*)(ps + 48);
        *(int*)((byte*)info + 80) = *(int*)(ps + 36);
        GlobalUnlock(hFile);
        return 1;
    }

    // One run-length coded scan line (all planes) into line; 0 when the data ends.
    internal static int PcxReadLine(byte* ps, byte* line, int length)
    {
        int filled = 0;
        while (filled < length)
        {
            // A run can span lines. What is left of it stays at +24, with its byte at +28, and the
            // next line uses it first.
            int left = *(int*)(ps + 24);
            if (left <= 0)
            {
                byte value;
                left = PcxReadRun((tagPcxFileStruct*)ps, &value);
                if (left <= 0)
                {
                    return 0;
                }
                *(int*)(ps + 28) = value;
            }
            int take = (left < length - filled) ? left : length - filled;
            memset(line + filled, *(int*)(ps + 28), (uint)take);
            filled += take;
            *(int*)(ps + 24) = left - take;
        }
        return 1;
    }

    internal static int PcxReadRows(CPcxDil* dil, void* hFile, byte* buffer, uint start, uint count, uint width, tagSTATUS* status)
    {
        byte* ps = (byte*)GlobalLock(hFile);
        if (ps == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int planes = *(int*)(ps + 40);
        int plane = *(int*)(ps + 44);
        int pixels = *(int*)(ps + 8);
        int bits = *(int*)(ps + 16);
        byte* line = (byte*)GlobalLock(GlobalAlloc(8258u, (uint)(planes * plane)));
        // Reading only goes forward. Unless the next row (+32) is start, the file goes back to the
        // page's rows, the PcxReadRun buffer is marked empty (+176 = 512), and any leftover run is
        // dropped.
        if (*(int*)(ps + 32) != (int)start)
        {
            _llseek(*(int*)(ps + 4), *(int*)(ps + 60), 0);
            *(int*)(ps + 176) = 512;
            *(int*)(ps + 24) = 0;
            *(int*)(ps + 32) = 0;
        }
        int result = 1;
        while (*(int*)(ps + 32) < (int)(start + count) && *(int*)(ps + 32) < *(int*)(ps + 12))
        {
            if (PcxReadLine(ps, line, planes * plane) == 0)
            {
                *(int*)((byte*)dil + 4) = 2;
                result = 3;
                break;
            }
            *(int*)(ps + 32) += 1;
            // Rows before start are decoded and thrown away.
            if (*(int*)(ps + 32) <= (int)start)
            {
                continue;
            }
            // At 4 bits, bit x of each plane line gives bit p of the index, with plane 0 lowest.
            // Two pixels share a byte, high nibble first. For example, pixel 9 takes bit 6 of byte
            // 1 in each plane and lands in the low nibble of buffer[4].
            if (bits == 4)
            {
                memset(buffer, 0, width);
                for (int x = 0; x < pixels && x / 2 < (int)width; x++)
                {
                    int index = 0;
                    for (int p = 0; p < 4; p++)
                    {
                        index |= ((line[p * plane + x / 8] >> (7 - x % 8)) & 1) << p;
                    }
                    buffer[x / 2] |= (byte)((x % 2 == 0) ? index << 4 : index);
                }
            }
            else if (bits == 24)
            {
                // The planes hold red, green and blue lines, and the DIB row takes them as blue,
                // green, red.
                for (int x = 0; x < pixels && x * 3 + 2 < (int)width; x++)
                {
                    buffer[x * 3] = line[2 * plane + x];
                    buffer[x * 3 + 1] = line[plane + x];
                    buffer[x * 3 + 2] = line[x];
                }
            }
            else
            {
                // 1- and 8-bit rows are the single plane's bytes, cut to width.
                memcpy(buffer, line, ((uint)plane < width) ? (uint)plane : width);
            }
            buffer += width;
        }
        GlobalUnlock(GlobalHandle(line));
        GlobalFree(GlobalHandle(line));
        GlobalUnlock(hFile);
        return result;
    }
}
