internal unsafe partial class Module1
{
    // tagFileStruct: the fields at +0..+216 (see TifSetDefaults / TifDecodeRow), then the read buffer
    // (+208 position, +212 size, +216 data), then the CCITT reference and coding lines (initBBuf).
    internal static int TifOpen(CTifDil* dil, sbyte* name, void** hFile, int flags, int width, int height)
    {
        _OFSTRUCT of;
        // Any failure here sets error code 2 in dil+4 and returns 3, the same pair used for a
        // short header read below.
        int fh = OpenFile(name, &of, 0u);
        if (fh == -1)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        // The 8-byte header holds the byte-order word and the offset of the first directory. With
        // the order word 19789, every number read is swapped.
        byte* head = stackalloc byte[8];
        if (_lread(fh, head, 8u) != 8u)
        {
            _lclose(fh);
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        int order = *(ushort*)head;
        uint next = *(uint*)(head + 4);
        if (order == 19789)
        {
            SwapLongs(&next, 1u);
        }
        int pages = 0;
        uint maxWidth = 0u;
        tagDirStruct ds;
        // Counts the pages by following the directory chain, stopping at 65535 so a looping chain
        // cannot run forever. It also records the widest ImageWidth (tag 256) on any page.
        while (next != 0u && pages < 65535)
        {
            ushort count = 0;
            _llseek(fh, (int)next, 0);
            if (_lread(fh, &count, 2u) != 2u)
            {
                break;
            }
            if (order == 19789)
            {
                SwapShorts(&count, 1u);
            }
            int entry = (int)next + 2;
            for (int i = 0; i < count; i++)
            {
                if (TifReadDirEntry(dil, fh, &entry, &ds, order) != 1)
                {
                    break;
                }
                if (*(ushort*)&ds == 256)
                {
                    // ImageWidth may be a SHORT (type 3) or a LONG, so the value is read at the
                    // matching width.
                    uint value = (*(ushort*)((byte*)&ds + 2) == 3) ? *(ushort*)((byte*)&ds + 8) : *(uint*)((byte*)&ds + 8);
                    maxWidth = (value > maxWidth) ? value : maxWidth;
                }
            }
            uint link = 0u;
            // Each directory entry is 12 bytes, so the link to the next directory sits right after
            // count entries. A failed read ends the chain.
            _llseek(fh, (int)next + 2 + count * 12, 0);
            if (_lread(fh, &link, 4u) != 4u)
            {
                link = 0u;
            }
            if (order == 19789)
            {
                SwapLongs(&link, 1u);
            }
            next = link;
            pages++;
        }
        // A file with no readable directory, or wider than 1048576 pixels, is refused before any
        // memory is allocated.
        if (pages == 0 || maxWidth > 1048576u)
        {
            _lclose(fh);
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        // The record holds 216 bytes of fields, the 4096-byte read buffer, and two int lines of up
        // to width + 8 entries for the CCITT decoders. Example: width 1728 gives 216 + 4096 + 1736
        // * 8 = 18200 bytes.
        void* h = GlobalAlloc(8258u, 216u + 4096u + (maxWidth + 8u) * 8u);
        byte* fs = (byte*)GlobalLock(h);
        if (fs == null)
        {
            _lclose(fh);
            *(int*)((byte*)dil + 4) = 3;
            return 6;
        }
        *(int*)(fs + 4) = fh;
        *(int*)(fs + 8) = 0;
        *(int*)(fs + 156) = pages;
        *(int*)(fs + 212) = 4096;
        *(int*)(fs + 208) = 4096;
        // Position and size are both 4096, so the buffer counts as empty and the first TifGetByte
        // or wgetu refills it.
        GlobalUnlock(h);
        // Loads page 0. If that fails, the record is closed and *hFile is left unset.
        int status = TifSetPage(dil, h, 0);
        if (status != 1)
        {
            TifClose(dil, h);
            return status;
        }
        *hFile = h;
        return 1;
    }

    /// <summary>
    /// Swaps in a new file handle and closes the old one unless it is -1. The buffer is marked
    /// empty and the next-row marker at +176 is set to -1, so the next TifReadRows seeks afresh.
    /// </summary>
    internal static int TifReopen(CTifDil* dil, void* hFile, int fHand)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int file = *(int*)((byte*)fs + 4);
        if (file != -1)
        {
            _lclose(file);
        }
        *(int*)((byte*)fs + 4) = fHand;
        *(int*)((byte*)fs + 208) = *(int*)((byte*)fs + 212);
        *(int*)((byte*)fs + 176) = -1;
        GlobalUnlock(hFile);
        return 1;
    }

    // Walks the directory chain to the page's IFD and leaves the file there; the byte order goes to *dir.
    internal static int TifSeekDirectory(CTifDil* dil, int fh, int hdrOff, int page, ushort* dir)
    {
        // hdrOff is added to every offset, so the TIFF data can start partway into the file.
        byte* head = stackalloc byte[8];
        _llseek(fh, hdrOff, 0);
        if (_lread(fh, head, 8u) != 8u)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        ushort order = *(ushort*)head;
        *dir = order;
        uint next = *(uint*)(head + 4);
        if (order == 19789)
        {
            SwapLongs(&next, 1u);
        }
        // Page 0 stays at the first directory. Each further page follows one link.
        for (int i = 0; i < page && next != 0u; i++)
        {
            ushort count = 0;
            _llseek(fh, hdrOff + (int)next, 0);
            _lread(fh, &count, 2u);
            if (order == 19789)
            {
                SwapShorts(&count, 1u);
            }
            uint link = 0u;
            _llseek(fh, hdrOff + (int)next + 2 + count * 12, 0);
            _lread(fh, &link, 4u);
            if (order == 19789)
            {
                SwapLongs(&link, 1u);
            }
            next = link;
        }
        // A chain that ends before the page is reached gives error 15 in dil+4 and returns 16.
        if (next == 0u)
        {
            *(int*)((byte*)dil + 4) = 15;
            return 16;
        }
        _llseek(fh, hdrOff + (int)next, 0);
        return 1;
    }

    // Reads the IFD at the file position into the tagTiffStruct at tagFileStruct+12.
    internal static int TifReadDirectory(CTifDil* dil, int fh, tagTiffStruct* ts, int hdrOff)
    {
        // The tagTiffStruct sits 12 bytes into the record, so fs is the record base that the other
        // offsets in this method count from.
        byte* fs = (byte*)ts - 12;
        int order = *(ushort*)ts;
        int entry = _llseek(fh, 0, 1);
        ushort count = 0;
        if (_lread(fh, &count, 2u) != 2u)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        if (order == 19789)
        {
            SwapShorts(&count, 1u);
        }
        entry += 2;
        // The strip-offset and colormap arrays of the previous page are freed before the defaults
        // are reset for the new directory.
        uint offsets = *(uint*)(fs + 44);
        if (offsets != 0u)
        {
            GlobalFree((void*)offsets);
            *(int*)(fs + 44) = 0;
        }
        uint colorMap = *(uint*)(fs + 112);
        if (colorMap != 0u)
        {
            GlobalFree((void*)colorMap);
        }
        TifSetDefaults(ts);
        *(int*)(fs + 168) = 1;
        // Predictor (+168) defaults to 1 and the strip count to 1, in case the directory has no
        // such tags.
        uint strips = 1u;
        tagDirStruct ds;
        uint* pair = stackalloc uint[2];
        for (int i = 0; i < count; i++)
        {
            if (TifReadDirEntry(dil, fh, &entry, &ds, order) != 1)
            {
                return 3;
            }
            int type = *(ushort*)((byte*)&ds + 2);
            uint num = *(uint*)((byte*)&ds + 4);
            uint value = *(uint*)((byte*)&ds + 8);
            // For a single SHORT, only the low 16 bits of the value field count. For two packed
            // SHORTs, the first one is taken: the high half when the order word calls for
            // swapping, the low half otherwise.
            if (type == 3 && num == 1u)
            {
                value = *(ushort*)((byte*)&ds + 8);
            }
            else if (type == 3 && num == 2u)
            {
                value = (order == 19789) ? value >> 16 : value & 65535u;
            }
            switch (*(ushort*)&ds)
            {
            case 256:
                *(uint*)(fs + 20) = value;
                break;
            case 257:
                *(uint*)(fs + 24) = value;
                break;
            case 258:
                // With more than two BitsPerSample values, the field is an offset. The first value
                // is read from there and the file position is restored so the entry walk can
                // continue.
                if (num > 2u)
                {
                    ushort first = 0;
                    int saved = _llseek(fh, 0, 1);
                    _llseek(fh, hdrOff + (int)value, 0);
                    _lread(fh, &first, 2u);
                    _llseek(fh, saved, 0);
                    if (order == 19789)
                    {
                        SwapShorts(&first, 1u);
                    }
                    value = first;
                }
                *(uint*)(fs + 28) = value;
                break;
            case 259:
                *(uint*)(fs + 32) = value;
                break;
            case 262:
                *(uint*)(fs + 60) = value;
                break;
            case 266:
                *(uint*)(fs + 84) = value;
                break;
            case 273:
                // A single strip keeps its offset inline at +40. Several strips have their offsets
                // read into an array at +44, as LONGs when the type is 4 and SHORTs otherwise.
                strips = num;
                if (num == 1u)
                {
                    *(uint*)(fs + 40) = value;
                }
                else
                {
                    *(int*)(fs + 44) = (int)TifReadArray(fh, hdrOff + (int)value, num, order, (type == 4) ? 4 : 3);
                }
                break;
            case 277:
                *(uint*)(fs + 128) = value;
                break;
            case 278:
                *(uint*)(fs + 48) = value;
                break;
            // XResolution and YResolution are rationals stored elsewhere. Both longs are read,
            // swapped if needed, and kept as numerator and denominator at +88/+92 or +96/+100.
            case 282:
            case 283:
            {
                int saved = _llseek(fh, 0, 1);
                _llseek(fh, hdrOff + (int)value, 0);
                if (_lread(fh, pair, 8u) == 8u)
                {
                    if (order == 19789)
                    {
                        SwapLongs(pair, 2u);
                    }
                    int at = (*(ushort*)&ds == 282) ? 88 : 96;
                    *(uint*)(fs + at) = pair[0];
                    *(uint*)(fs + at + 4) = pair[1];
                }
                _llseek(fh, saved, 0);
                break;
            }
            case 284:
                *(uint*)(fs + 132) = value;
                break;
            case 292:
                *(uint*)(fs + 104) = value;
                break;
            case 296:
                *(uint*)(fs + 120) = value;
                break;
            case 317:
                *(uint*)(fs + 168) = value;
                break;
            case 320:
                *(int*)(fs + 112) = (int)TifReadArray(fh, hdrOff + (int)value, num, order, 3);
                break;
            }
        }
        // Accepts compression 1 to 5 or 32773, and either 24 bits in total or one sample of 1, 2,
        // 4 or 8 bits. Anything else returns 5 without setting a dil error.
        int samples = *(int*)(fs + 128);
        int bits = *(int*)(fs + 28);
        uint compression = *(uint*)(fs + 32);
        if ((compression > 5u && compression != 32773u) || compression == 0u || (samples * bits != 24 && (samples != 1 || bits > 8 || bits == 3 || bits > 4 && bits < 8)))
        {
            return 5;
        }
        // With separate planes (PlanarConfiguration 2), the strip count covers every plane, so it
        // is divided by the samples. Example: 6 strips at 3 samples gives 2 per plane.
        uint imageHeight = *(uint*)(fs + 24);
        *(uint*)(fs + 36) = (*(int*)(fs + 132) == 2 && samples > 1) ? strips / (uint)samples : strips;
        uint rowsPerStrip = *(uint*)(fs + 48);
        // A missing or oversized RowsPerStrip means one strip holds the whole image.
        if (rowsPerStrip == 0u || rowsPerStrip > imageHeight)
        {
            *(uint*)(fs + 48) = (imageHeight != 0u) ? imageHeight : 1u;
        }
        // Example: width 1728 at 1 bit gives (1728 + 7) / 8 = 216 bytes per row. +172 is the
        // output depth, with 2-bit data widened to 4. The next-row marker +176 is set to -1 so the
        // first read seeks.
        int rowBytes = (*(int*)(fs + 20) * samples * bits + 7) / 8;
        *(int*)(fs + 144) = rowBytes;
        *(int*)(fs + 188) = rowBytes;
        *(int*)(fs + 172) = (bits == 2) ? 4 : samples * bits;
        *(int*)(fs + 176) = -1;
        return 1;
    }

    /// <summary>
    /// Builds the BITMAPINFO for the current page: a 40-byte header, then a palette for depths of 8
    /// bits or fewer (a 4-bit output has 16 entries). The image size uses four-byte row padding.
    /// </summary>
    internal static int TifGetInfo(CTifDil* dil, void* hFile, tagINTERNALINFO* info)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int bits = *(int*)((byte*)fs + 172);
        int colors = (bits <= 8) ? 1 << bits : 0;
        uint size = (uint)(40 + colors * 4);
        byte* bi = TifInfoHeader(info, size);
        if (bi == null)
        {
            GlobalUnlock(hFile);
            *(int*)((byte*)dil + 4) = 3;
            return 6;
        }
        int width = *(int*)((byte*)fs + 20);
        int height = *(int*)((byte*)fs + 24);
        *(int*)bi = 40;
        *(int*)(bi + 4) = width;
        *(int*)(bi + 8) = height;
        *(ushort*)(bi + 12) = 1;
        *(ushort*)(bi + 14) = (ushort)bits;
        *(int*)(bi + 20) = ((width * bits + 31) >> 5 << 2) * height;
        // ResolutionUnit is passed to TifPelsPerMeter, which treats 3 as centimeters and anything
        // else as inches.
        int unit = *(int*)((byte*)fs + 120);
        *(int*)(bi + 24) = TifPelsPerMeter(*(uint*)((byte*)fs + 88), *(uint*)((byte*)fs + 92), unit);
        *(int*)(bi + 28) = TifPelsPerMeter(*(uint*)((byte*)fs + 96), *(uint*)((byte*)fs + 100), unit);
        *(int*)(bi + 32) = colors;
        TifBuildPalette((tagBITMAPINFO*)bi, fs);
        // 2-bit images that are not palette images (photometric 3) get a four-step gray ramp of 0,
        // 85, 170, 255 in the first four entries, in place of what TifBuildPalette wrote there.
        if (*(int*)((byte*)fs + 28) == 2 && *(int*)((byte*)fs + 60) != 3)
        {
            for (int level = 0; level < 4; level++)
            {
                bi[40 + level * 4] = bi[41 + level * 4] = bi[42 + level * 4] = (byte)(level * 85);
            }
        }
        *(int*)((byte*)info + 76) = *(int*)((byte*)fs + 156);
        *(int*)((byte*)info + 80) = *(int*)((byte*)fs + 180);
        // The page count from +156 and the value at +180 go into info at +76 and +80.
        GlobalUnlock(hFile);
        return 1;
    }

    // The image's BITMAPINFO block at INTERNALINFO+4 (size at +8), made anew for the page.
    internal static byte* TifInfoHeader(tagINTERNALINFO* info, uint size)
    {
        // The previous block is freed unless its handle equals the one stored at info+28. The new
        // block is returned locked and its pointer and size are recorded in info.
        uint old = *(uint*)((byte*)info + 4);
        if (old != 0u && (int)GlobalHandle((void*)old) != *(int*)((byte*)info + 28))
        {
            GlobalFree(GlobalHandle((void*)old));
        }
        byte* bi = (byte*)GlobalLock(GlobalAlloc(8258u, size));
        *(int*)((byte*)info + 4) = (int)bi;
        *(int*)((byte*)info + 8) = (int)size;
        return bi;
    }

    /// <summary>
    /// Missing or zero values give 300 per unit. Example: 300/1 per inch gives 300 * 10000 / 254 +
    /// 0.5, which is 11811. 118/1 per centimeter gives 11800.
    /// </summary>
    internal static int TifPelsPerMeter(uint num, uint den, int unit)
    {
        if (num == 0u || den == 0u)
        {
            num = 300u;
            den = 1u;
        }
        return (int)((double)num / den * ((unit == 3) ? 100.0 : 10000.0 / 254.0) + 0.5);
    }

    // Reads count rows from start into buffer, width bytes apart, top row first.
    internal static int TifReadRows(CTifDil* dil, void* hFile, byte* buffer, uint start, uint count, uint width, tagSTATUS* status)
    {
        tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
        if (fs == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        // The bytes to decode per row use the output depth at +172. Example: 1728 pixels at 1 bit
        // gives 216 bytes.
        uint rowLen = (*(uint*)((byte*)fs + 20) * *(uint*)((byte*)fs + 172) + 7u) >> 3;
        // The scratch buffer is one raw row (+144) plus 8 bytes, and it is freed before returning.
        byte* scratch = (byte*)GlobalLock(GlobalAlloc(8258u, (uint)(*(int*)((byte*)fs + 144) + 8)));
        if (scratch == null)
        {
            GlobalUnlock(hFile);
            *(int*)((byte*)dil + 4) = 3;
            return 6;
        }
        uint rowsPerStrip = *(uint*)((byte*)fs + 48);
        int result = 1;
        for (uint row = start; row < start + count && result == 1; row++)
        {
            // A seek is needed when the row does not follow the last one read, or when it starts a
            // strip. Reading rows in order inside a strip costs no seeks.
            if (row != *(uint*)((byte*)fs + 176) || row % rowsPerStrip == 0u)
            {
                result = TifSeekRowLocked(dil, fs, row);
            }
            if (result == 1)
            {
                result = TifReadRow(dil, fs, buffer, scratch, 0u, rowLen);
            }
            *(uint*)((byte*)fs + 176) = row + 1u;
            // The row marker advances even after a failed read, and the loop stops at the first
            // result other than 1.
            buffer += width;
        }
        GlobalUnlock(GlobalHandle(scratch));
        GlobalFree(GlobalHandle(scratch));
        GlobalUnlock(hFile);
        return result;
    }

    // The next four bytes of the read buffer, refilled from the file (bits reversed for FillOrder 2).
    internal static uint wgetu(void* cData)
    {
        // Refills the whole buffer once the position reaches its size, then returns the four bytes
        // just passed over, starting at position - 4.
        int size = *(int*)((byte*)cData + 212);
        if (*(int*)((byte*)cData + 208) >= size)
        {
            _lread(*(int*)((byte*)cData + 4), (byte*)cData + 216, (uint)size);
            *(int*)((byte*)cData + 208) = 0;
            if (2 == *(int*)((byte*)cData + 84))
            {
                TifReverseBits((byte*)cData + 216, size);
            }
        }
        *(int*)((byte*)cData + 208) += 4;
        int pos = *(int*)((byte*)cData + 208);
        return (uint)*(int*)((byte*)cData + pos + 212);
    }

    /// <summary>
    /// Reverses the bit order of each byte by swapping nibbles, then pairs, then single bits.
    /// Example: 0x01 becomes 0x10, then 0x40, then 0x80.
    /// </summary>
    internal static void TifReverseBits(byte* buf, int count)
    {
        for (int i = 0; i < count; i++)
        {
            uint b = buf[i];
            b = ((b & 0xF0u) >> 4) | ((b & 0x0Fu) << 4);
            b = ((b & 0xCCu) >> 2) | ((b & 0x33u) << 2);
            buf[i] = (byte)(((b & 0xAAu) >> 1) | ((b & 0x55u) << 1));
        }
    }

    internal static int TifGetByte(tagFileStruct* fs)
    {
        int size = *(int*)((byte*)fs + 212);
        if (*(int*)((byte*)fs + 208) >= size)
        {
            uint read = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 216, (uint)size);
            // At end of file or on a read error, it returns 0 and leaves the position unchanged.
            // The decoder then sees zero bits.
            if (read == 0u || read == uint.MaxValue)
            {
                return 0;
            }
            *(int*)((byte*)fs + 208) = 0;
            if (2 == *(int*)((byte*)fs + 84))
            {
                TifReverseBits((byte*)fs + 216, size);
            }
        }
        int pos = *(int*)((byte*)fs + 208);
        *(int*)((byte*)fs + 208) = pos + 1;
        return *((byte*)fs + 216 + pos);
    }

    // The bit reader of the CCITT decoders: +192 the bits, first bit highest; +196 how many.
    internal static uint TifPeekBits(tagFileStruct* fs, int count)
    {
        // Bytes are added below the bits already held. Example: with 0 bits held and a count of
        // 12, the first byte fills bits 31..24 and the second fills 23..16. The top 12 bits are
        // returned, and nothing is consumed until TifSkipBits.
        while (*(int*)((byte*)fs + 196) < count)
        {
            int have = *(int*)((byte*)fs + 196);
            *(uint*)((byte*)fs + 192) |= (uint)TifGetByte(fs) << (24 - have);
            *(int*)((byte*)fs + 196) = have + 8;
        }
        return *(uint*)((byte*)fs + 192) >> (32 - count);
    }

    /// <summary>
    /// Only correct after a TifPeekBits of at least count bits, because the held count must not go
    /// negative.
    /// </summary>
    internal static void TifSkipBits(tagFileStruct* fs, int count)
    {
        *(uint*)((byte*)fs + 192) <<= count;
        *(int*)((byte*)fs + 196) -= count;
    }

    /// <summary>
    /// The 24652-byte context holds the fields up to 4172, 4096 suffix bytes from +4172 and 4096
    /// int prefixes from +8268, ending exactly at 24652.
    /// </summary>
    internal static tagLZWCONTEXT* LZWOpenContext(int codeSize, int bMsb, int nPix, int rowBytes, int bEarly)
    {
        tagLZWCONTEXT* lzw = (tagLZWCONTEXT*)GlobalLock(GlobalAlloc(8258u, 24652u));
        if (lzw == null)
        {
            return null;
        }
        *(int*)lzw = bMsb;
        *(int*)((byte*)lzw + 4) = bEarly;
        *(int*)((byte*)lzw + 24) = codeSize;
        *(int*)((byte*)lzw + 36) = rowBytes;
        *(int*)((byte*)lzw + 48) = nPix;
        LZWResetContext(lzw);
        return lzw;
    }

    // TIFF LZW: one row of +144 bytes; a strip starts afresh (initBBuf clears +204).
    internal static int LZWDecodeRow(tagFileStruct* fs, byte* lpBuf, tagLZWCONTEXT* lzw)
    {
        if (lzw == null)
        {
            return 0;
        }
        byte* ctx = (byte*)lzw;
        // At the start of a strip, the table is reset, the next free code is set to the clear code
        // plus 2 and no previous code is held.
        if (*(int*)((byte*)fs + 204) == 0)
        {
            LZWResetContext(lzw);
            *(int*)(ctx + 32) = *(int*)(ctx + 8) + 2;
            *(int*)(ctx + 56) = -1;
            *(int*)((byte*)fs + 204) = 1;
        }
        int want = *(int*)((byte*)fs + 144);
        int left = *(int*)(ctx + 40);
        // Bytes that were left over from a string too long for the previous row are copied out
        // first.
        if (left > 0)
        {
            int n = (left < want) ? left : want;
            memmove(lpBuf, ctx + 4172 - left, (uint)n);
            *(int*)(ctx + 40) = left - n;
            lpBuf += n;
            want -= n;
        }
        int* prefix = (int*)(ctx + 8268);
        while (want > 0)
        {
            int code = (int)LZWGetCodeMSB(lzw, fs);
            int clear = *(int*)(ctx + 8);
            // The end-of-information code fills the rest of the row with zeros and ends it
            // successfully.
            if (code == clear + 1)
            {
                memset(lpBuf, 0, (uint)want);
                break;
            }
            // The clear code restores the initial code width and sets the limits to twice the
            // clear code. The width grows when the next code reaches that limit - 1. The next code
            // does not add a table entry.
            if (code == clear)
            {
                *(int*)(ctx + 28) = *(int*)(ctx + 24);
                *(int*)(ctx + 52) = clear * 2;
                *(int*)(ctx + 68) = clear * 2 - 1;
                *(int*)(ctx + 32) = clear + 2;
                *(int*)(ctx + 56) = -1;
                continue;
            }
            int next = *(int*)(ctx + 32);
            int prev = *(int*)(ctx + 56);
            int written;
            // A code already in the table writes its string. A code equal to the next free one is
            // the string of the previous code plus its own first byte (flag 1). Any other code
            // with no previous code is corrupt data and returns 0.
            if (code < next)
            {
                *(int*)(ctx + 44) = code;
                written = LZWWriteString(lzw, lpBuf, want, 0);
            }
            else if (prev >= 0)
            {
                written = LZWWriteString(lzw, lpBuf, want, 1);
            }
            else
            {
                return 0;
            }
            if (written == 0)
            {
                return 0;
            }
            // The new entry is the previous code with the first byte just written. No entries are
            // added once 4096 codes exist.
            if (prev >= 0 && next < 4096)
            {
                prefix[next] = prev;
                *(ctx + 4172 + next) = *lpBuf;
                next++;
                // The width grows one code early. Example: with clear code 256, the width goes
                // from 9 to 10 bits when the next code reaches 511. It never grows past 12.
                if (next >= *(int*)(ctx + 68) && *(int*)(ctx + 28) < 12)
                {
                    *(int*)(ctx + 28) += 1;
                    *(int*)(ctx + 52) *= 2;
                    *(int*)(ctx + 68) = *(int*)(ctx + 52) - 1;
                }
                *(int*)(ctx + 32) = next;
            }
            *(int*)(ctx + 56) = code;
            lpBuf += written;
            want -= written;
        }
        return 1;
    }

    // CCITT modified Huffman codes, (length << 16 | code) by run: 0..63, then 64..1728 by 64,
    // then the common 1792..2560.
    internal static readonly int[] TifFaxWhite = {
        0x80035, 0x60007, 0x40007, 0x40008, 0x4000B, 0x4000C, 0x4000E, 0x4000F, 0x50013, 0x50014, 0x50007, 0x50008,
        0x60008, 0x60003, 0x60034, 0x60035, 0x6002A, 0x6002B, 0x70027, 0x7000C, 0x70008, 0x70017, 0x70003, 0x70004,
        0x70028, 0x7002B, 0x70013, 0x70024, 0x70018, 0x80002, 0x80003, 0x8001A, 0x8001B, 0x80012, 0x80013, 0x80014,
        0x80015, 0x80016, 0x80017, 0x80028, 0x80029, 0x8002A, 0x8002B, 0x8002C, 0x8002D, 0x80004, 0x80005, 0x8000A,
        0x8000B, 0x80052, 0x80053, 0x80054, 0x80055, 0x80024, 0x80025, 0x80058, 0x80059, 0x8005A, 0x8005B, 0x8004A,
        0x8004B, 0x80032, 0x80033, 0x80034,
        0x5001B, 0x50012, 0x60017, 0x70037, 0x80036, 0x80037, 0x80064, 0x80065, 0x80068, 0x80067, 0x900CC, 0x900CD,
        0x900D2, 0x900D3, 0x900D4, 0x900D5, 0x900D6, 0x900D7, 0x900D8, 0x900D9, 0x900DA, 0x900DB, 0x90098, 0x90099,
        0x9009A, 0x60018, 0x9009B,
        0xB0008, 0xB000C, 0xB000D, 0xC0012, 0xC0013, 0xC0014, 0xC0015, 0xC0016, 0xC0017, 0xC001C, 0xC001D, 0xC001E,
        0xC001F
    };

    /// <summary>
    /// Laid out like TifFaxWhite. The last 13 entries, for runs 1792 to 2560, are the same in both
    /// tables.
    /// </summary>
    internal static readonly int[] TifFaxBlack = {
        0xA0037, 0x30002, 0x20003, 0x20002, 0x30003, 0x40003, 0x40002, 0x50003, 0x60005, 0x60004, 0x70004, 0x70005,
        0x70007, 0x80004, 0x80007, 0x90018, 0xA0017, 0xA0018, 0xA0008, 0xB0067, 0xB0068, 0xB006C, 0xB0037, 0xB0028,
        0xB0017, 0xB0018, 0xC00CA, 0xC00CB, 0xC00CC, 0xC00CD, 0xC0068, 0xC0069, 0xC006A, 0xC006B, 0xC00D2, 0xC00D3,
        0xC00D4, 0xC00D5, 0xC00D6, 0xC00D7, 0xC006C, 0xC006D, 0xC00DA, 0xC00DB, 0xC0054, 0xC0055, 0xC0056, 0xC0057,
        0xC0064, 0xC0065, 0xC0052, 0xC0053, 0xC0024, 0xC0037, 0xC0038, 0xC0027, 0xC0028, 0xC0058, 0xC0059, 0xC002B,
        0xC002C, 0xC005A, 0xC0066, 0xC0067,
        0xA000F, 0xC00C8, 0xC00C9, 0xC005B, 0xC0033, 0xC0034, 0xC0035, 0xD006C, 0xD006D, 0xD004A, 0xD004B, 0xD004C,
        0xD004D, 0xD0072, 0xD0073, 0xD0074, 0xD0075, 0xD0076, 0xD0077, 0xD0052, 0xD0053, 0xD0054, 0xD0055, 0xD005A,
        0xD005B, 0xD0064, 0xD0065,
        0xB0008, 0xB000C, 0xB000D, 0xC0012, 0xC0013, 0xC0014, 0xC0015, 0xC0016, 0xC0017, 0xC001C, 0xC001D, 0xC001E,
        0xC001F
    };

    // Decoding tables: [length * 8192 + code] = run + 1, white then black.
    internal static short[] TifFaxTable;

    /// <summary>
    /// Built on first use. Each color has 14 slices of 8192, one per code length, so 13-bit codes
    /// fit. Stored values are run + 1, leaving 0 to mean no code.
    /// </summary>
    internal static short[] TifFaxTables()
    {
        if (TifFaxTable == null)
        {
            short[] table = new short[2 * 14 * 8192];
            for (int color = 0; color < 2; color++)
            {
                int[] codes = (color == 0) ? TifFaxWhite : TifFaxBlack;
                for (int i = 0; i < codes.Length; i++)
                {
                    // Example: index 64 gives run 64, index 90 gives (90 - 63) * 64 = 1728, and
                    // index 91 gives 1792.
                    int run = (i < 64) ? i : (i < 91) ? (i - 63) * 64 : 1792 + (i - 91) * 64;
                    table[color * 14 * 8192 + (codes[i] >> 16) * 8192 + (codes[i] & 0xFFFF)] = (short)(run + 1);
                }
            }
            TifFaxTable = table;
        }
        return TifFaxTable;
    }

    // One run of the colour (0 white, 1 black): make-up codes and the terminating code; -1 on a bad code.
    internal static int TifFaxRun(tagFileStruct* fs, int color)
    {
        short[] table = TifFaxTables();
        int total = 0;
        while (true)
        {
            int run = -1;
            // Lengths are tried from shortest up. These codes are prefix-free, so the first match
            // is the code.
            for (int length = 2; length <= 13; length++)
            {
                int entry = table[color * 14 * 8192 + length * 8192 + (int)TifPeekBits(fs, length)];
                if (entry != 0)
                {
                    TifSkipBits(fs, length);
                    run = entry - 1;
                    break;
                }
            }
            if (run < 0)
            {
                return -1;
            }
            total += run;
            // Make-up runs of 64 or more add up until a terminating run under 64 ends the
            // sequence.
            if (run < 64)
            {
                return total;
            }
        }
    }

    // A one-dimensional row: its changing elements into cur, ended by two nPix.
    internal static int TifFaxRow1D(tagFileStruct* fs, int* cur, int nPix)
    {
        // Runs alternate white and black, starting white, and each change position goes into cur.
        // Example: with nPix 8 and runs 3 white, 2 black, 3 white, cur is 3, 5, 8, then the
        // sentinels 8, 8, and the count is 3.
        int a0 = 0;
        int count = 0;
        int color = 0;
        while (a0 < nPix)
        {
            int run = TifFaxRun(fs, color);
            if (run < 0 || count > nPix)
            {
                return -1;
            }
            a0 += run;
            if (a0 > nPix)
            {
                a0 = nPix;
            }
            cur[count++] = a0;
            color ^= 1;
        }
        cur[count] = nPix;
        cur[count + 1] = nPix;
        return count;
    }

    // A two-dimensional row coded against the reference line's changing elements.
    internal static int TifFaxRow2D(tagFileStruct* fs, int* refs, int* cur, int nPix)
    {
        // a0 starts before the first pixel. b1 is searched in steps of two from the current color,
        // because even entries in refs change white to black and odd entries change black to
        // white.
        int a0 = -1;
        int color = 0;
        int count = 0;
        while (a0 < nPix)
        {
            if (count > nPix)
            {
                return -1;
            }
            int index = color;
            while (refs[index] <= a0 && refs[index] < nPix)
            {
                index += 2;
            }
            int b1 = refs[index];
            int b2 = (b1 < nPix) ? refs[index + 1] : nPix;
            // Seven bits are peeked for the mode. 1 is vertical 0, 011 and 010 are vertical +1 and
            // -1, 001 is horizontal, 0001 is pass, 000011 and 000010 are vertical +2 and -2, and
            // 0000011 and 0000010 are vertical +3 and -3.
            uint bits = TifPeekBits(fs, 7);
            int delta;
            if ((bits & 0x40u) != 0u)
            {
                TifSkipBits(fs, 1);
                delta = 0;
            }
            else if ((bits >> 4) == 3u)
            {
                TifSkipBits(fs, 3);
                delta = 1;
            }
            else if ((bits >> 4) == 2u)
            {
                TifSkipBits(fs, 3);
                delta = -1;
            }
            else if ((bits >> 4) == 1u)
            {
                TifSkipBits(fs, 3);
                // Horizontal mode codes two runs one-dimensionally, the current color then the
                // other, and keeps the color for what follows.
                int start = (a0 < 0) ? 0 : a0;
                int run1 = TifFaxRun(fs, color);
                int run2 = (run1 < 0) ? -1 : TifFaxRun(fs, color ^ 1);
                if (run2 < 0)
                {
                    return -1;
                }
                int a1 = (start + run1 > nPix) ? nPix : start + run1;
                int a2 = (a1 + run2 > nPix) ? nPix : a1 + run2;
                cur[count++] = a1;
                cur[count++] = a2;
                a0 = a2;
                continue;
            }
            else if ((bits >> 3) == 1u)
            {
                // Pass mode moves a0 to b2 without adding a change or switching color.
                TifSkipBits(fs, 4);
                a0 = b2;
                continue;
            }
            else if ((bits >> 1) == 3u)
            {
                TifSkipBits(fs, 6);
                delta = 2;
            }
            else if ((bits >> 1) == 2u)
            {
                TifSkipBits(fs, 6);
                delta = -2;
            }
            else if (bits == 3u)
            {
                TifSkipBits(fs, 7);
                delta = 3;
            }
            else if (bits == 2u)
            {
                TifSkipBits(fs, 7);
                delta = -3;
            }
            else
            {
                return -1;
            }
            // Vertical modes place the change at b1 plus the delta, held within 0..nPix, and
            // switch color.
            int a = b1 + delta;
            a = (a < 0) ? 0 : (a > nPix) ? nPix : a;
            cur[count++] = a;
            a0 = a;
            color ^= 1;
        }
        cur[count] = nPix;
        cur[count + 1] = nPix;
        return count;
    }

    // Writes the row from its changing elements (white bits 1, black bits 0) and makes it the reference.
    internal static int TifFaxPutRow(tagFileStruct* fs, byte* buf, int* cur, int count, int nPix)
    {
        if (count < 0)
        {
            return 0;
        }
        // The row starts all white, and each pair cur[i] to cur[i + 1] is made black. Example: cur
        // of 3, 5, 8 over 8 pixels clears bits 3 and 4, giving 0xE7.
        memset(buf, 255, (uint)((nPix + 7) / 8));
        for (int i = 0; i < count; i += 2)
        {
            int end = (i + 1 < count) ? cur[i + 1] : nPix;
            for (int x = cur[i]; x < end; x++)
            {
                buf[x >> 3] &= (byte)~(128 >> (x & 7));
            }
        }
        int* refs = (int*)((byte*)fs + *(int*)((byte*)fs + 212) + 216);
        // Copies the count plus the two sentinels, so the next row's reference ends correctly.
        memcpy(refs, cur, (uint)((count + 2) * 4));
        return 1;
    }

    // CCITT Group 3: modified Huffman rows (compression 2), or T.4 rows after an EOL, 2-D when T4Options bit 0.
    internal static int unCCITTG3(tagFileStruct* fs, byte* buf, int nPix)
    {
        // The reference line sits just after the read buffer, and the coding line sits nPix + 4
        // entries after that.
        int* refs = (int*)((byte*)fs + *(int*)((byte*)fs + 212) + 216);
        int* cur = refs + nPix + 4;
        int twoD = 0;
        if (*(int*)((byte*)fs + 32) == 3)
        {
            // Fill zeros before the EOL code are skipped, up to 4096 bits, and then the EOL is
            // consumed if present.
            int zeros = 0;
            while (TifPeekBits(fs, 12) == 0u && zeros < 4096)
            {
                TifSkipBits(fs, 1);
                zeros++;
            }
            if (TifPeekBits(fs, 12) == 1u)
            {
                TifSkipBits(fs, 12);
            }
            // With 2-D coding allowed, one tag bit follows: 0 means the row is 2-D and 1 means it
            // is 1-D.
            if ((*(int*)((byte*)fs + 104) & 1) != 0)
            {
                twoD = (TifPeekBits(fs, 1) == 0u) ? 1 : 0;
                TifSkipBits(fs, 1);
            }
        }
        int count = (twoD != 0) ? TifFaxRow2D(fs, refs, cur, nPix) : TifFaxRow1D(fs, cur, nPix);
        return TifFaxPutRow(fs, buf, cur, count, nPix);
    }

    // CCITT Group 4 (T.6): every row two-dimensional, the first against an all-white line.
    internal static int unCCITT2D(tagFileStruct* fs, byte* buf, int nPix)
    {
        // Every row is read against the previous row's changes, which TifFaxPutRow left in refs.
        int* refs = (int*)((byte*)fs + *(int*)((byte*)fs + 212) + 216);
        int* cur = refs + nPix + 4;
        return TifFaxPutRow(fs, buf, cur, TifFaxRow2D(fs, refs, cur, nPix), nPix);
    }
}
