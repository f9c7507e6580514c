/*
 * Writes a PDF file through the CPdfWrite block. openDocument opens the output, writes the header
 * and reserves the catalog, page tree, info, font and pattern dictionary numbers. openPage and
 * closePage frame each page: drawing goes into a content buffer through contentString and
 * contentBytes, and closePage turns that buffer into a stream object and then writes the page
 * object. closeDocument writes the outlines, page tree, catalog and info, then the cross-reference
 * table and trailer, and closes the file. newObjectId hands out object numbers, and beginObject
 * records each object's file offset in a table of 1024-entry blocks that the cross-reference walk
 * reads back. Every failing step leaves a message through setError and returns 0, which callers
 * pass up.
 */
using System;
using System.Globalization;
using System.Text;

// CPdfWrite's document, page, object, stream, text, image and graphics emitters. Besides the
// fields named in the other files they use these writer fields:
// +24 catalog id, +28 page tree id, +32 info id, +36 page content id, +40 pending stream length id,
// +44/+48 image resolution, +52..+72 open image (id, length id, width, height, open, kind),
// +76 current font index + 1, +80 current size x 100, +84 font dictionary id, +88 font set in the
// page content, +92 last colour set, +96 last render mode set, +100 deflate staging buffer,
// +104 info block, +108 pattern dictionary id, +120/+124/+128 image table (pointer, count,
// capacity), +132..+140 path state, +144 font chosen by selectFont, +156..+180 viewer preferences.
// A font table entry (+1840, 16 bytes) holds +0 object id and +4 its record (fontRecordSize).
internal unsafe partial class Module1
{
    /// <summary>
    /// Size in bytes of the record that a font table entry points to from its +4.
    /// </summary>
    const int fontRecordSize = 592;
    const int imageRecordSize = 24;

    /// <summary>
    /// Encodes as ASCII, cut to 1000 characters, into the error text at +393744 and ends it with a
    /// zero byte. It always returns 0, so a caller can return its result directly as the failure
    /// value.
    /// </summary>
    internal static unsafe int setError(CPdfWrite* writer, string msg)
    {
        // Encoding.ASCII turns any character above 127 into '?', so the stored text is always one
        // byte per character.
        byte[] text = Encoding.ASCII.GetBytes(msg.Length > 1000 ? msg.Substring(0, 1000) : msg);
        sbyte* target = (sbyte*)((nint)writer + 393744);
        for (int i = 0; i < text.Length; i++)
        {
            target[i] = (sbyte)text[i];
        }
        target[text.Length] = 0;
        return 0;
    }

    internal static unsafe int writeBytes(CPdfWrite* writer, byte[] bytes)
    {
        // Empty input writes nothing and counts as success, so writeRaw never sees a zero length.
        if (bytes.Length == 0)
        {
            return 1;
        }
        fixed (byte* p = bytes)
        {
            if (writeRaw(writer, p, bytes.Length) == 0)
            {
                return setError(writer, "cannot write the PDF file");
            }
        }
        return 1;
    }

    internal static unsafe int writeString(CPdfWrite* writer, string s)
    {
        // Code page 28591 maps each character below 256 to the byte of the same value. PDF syntax
        // and the high-byte marker in the header depend on that one-to-one mapping.
        return writeBytes(writer, Encoding.GetEncoding(28591).GetBytes(s));
    }

    /// <summary>
    /// Appends to the page content buffer instead of the file. closePage writes the buffer out
    /// later through bufferFlush or bufferCompress, and an overflow is reported as page content too
    /// large.
    /// </summary>
    internal static unsafe int contentBytes(CPdfWrite* writer, byte[] bytes)
    {
        fixed (byte* p = bytes)
        {
            if (bufferAppend(writer, p, bytes.Length) == 0)
            {
                return setError(writer, "page content too large");
            }
        }
        return 1;
    }

    internal static unsafe int contentString(CPdfWrite* writer, string s)
    {
        return contentBytes(writer, Encoding.GetEncoding(28591).GetBytes(s));
    }

    internal static unsafe string cString(sbyte* p)
    {
        // A null pointer gives an empty string. Otherwise the bytes up to the terminating zero are
        // read as Latin-1.
        return p == null ? "" : new string(p, 0, (int)strlen(p), Encoding.GetEncoding(28591));
    }

    internal static string formatHundredths(int v100)
    {
        // The value is widened to long before Math.Abs, so int.MinValue cannot overflow.
        long v = v100;
        string sign = v < 0 ? "-" : "";
        v = Math.Abs(v);
        long whole = v / 100;
        long frac = v % 100;
        // Examples: 300 gives "3". 1250 gives frac 50, "50" trimmed to "5", so "12.5". -1205 gives
        // sign "-", whole 12 and frac 5, "05" has no trailing zero to trim, so "-12.05".
        if (frac == 0)
        {
            return sign + whole.ToString(CultureInfo.InvariantCulture);
        }
        string digits = frac.ToString("00", CultureInfo.InvariantCulture).TrimEnd('0');
        return sign + whole.ToString(CultureInfo.InvariantCulture) + "." + digits;
    }

    internal static string formatReal(double v)
    {
        // Rounds to four decimals and drops trailing zeros with the invariant culture, so 2.50004
        // prints as "2.5" and 3.0 as "3".
        return Math.Round(v, 4).ToString("0.####", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats hundredths as a PDF number with '.' as the decimal point: 1250 is "12.5".
    /// </summary>
    internal static unsafe void formatHundredthsInto(CPdfWrite* writer, sbyte* dst, int v100)
    {
        // dst needs up to 13 bytes: the longest result, "-21474836.48", plus its zero.
        string s = formatHundredths(v100);
        for (int i = 0; i < s.Length; i++)
        {
            dst[i] = (sbyte)s[i];
        }
        dst[s.Length] = 0;
    }

    // A PDF literal string: ( ) and \ are escaped, control and high bytes go as octal.
    internal static byte[] pdfLiteral(byte[] text)
    {
        var sb = new StringBuilder("(");
        foreach (byte b in text)
        {
            if (b == 40 || b == 41 || b == 92)
            {
                sb.Append('\\').Append((char)b);
            }
            else if (b < 32 || b > 126)
            {
                // Octal escapes always take three digits, so a digit that follows is never read as
                // part of the escape. For example, byte 10 becomes \012 and byte 200 becomes \310.
                sb.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
            }
            else
            {
                sb.Append((char)b);
            }
        }
        sb.Append(')');
        return Encoding.ASCII.GetBytes(sb.ToString());
    }

    internal static unsafe byte[] cBytes(sbyte* p)
    {
        // Copies the bytes before the terminating zero. A null pointer gives an empty array.
        int n = p == null ? 0 : (int)strlen(p);
        byte[] bytes = new byte[n];
        for (int i = 0; i < n; i++)
        {
            bytes[i] = (byte)p[i];
        }
        return bytes;
    }

    internal static unsafe int* objectSlot(CPdfWrite* writer, int id)
    {
        // The table at +359952 holds 32-bit pointers to blocks of 1024 offsets. id >> 10 picks the
        // block and id & 1023 picks the entry, so id 2050 is entry 2 of block 2.
        return (int*)*(int*)((nint)writer + 359952 + (id >> 10) * 4) + (id & 1023);
    }

    /// <summary>
    /// Hands out the next object number and clears its offset slot, taking a new 1024-entry block
    /// when the number crosses into one.
    /// </summary>
    internal static unsafe int newObjectId(CPdfWrite* writer, int* rId, int flag)
    {
        int id = *(int*)((nint)writer + 355852);
        int block = id >> 10;
        // 8448 blocks of 1024 allow object numbers up to 8650751.
        if (block >= 8448)
        {
            return setError(writer, "too many objects");
        }
        // A block is taken only when the number lands on a block's first entry, such as 1024 or
        // 2048. Block 0 is never allocated here, so it must already exist when numbering starts.
        if ((id & 1023) == 0 && block > 0)
        {
            void* offsets = malloc(4096u);
            if (offsets == null)
            {
                return setError(writer, "out of memory");
            }
            *(int*)((nint)writer + 359952 + block * 4) = (int)offsets;
        }
        *objectSlot(writer, id) = 0;
        *(int*)((nint)writer + 355852) = id + 1;
        *rId = id;
        return 1;
    }

    internal static unsafe int beginObject(CPdfWrite* writer, int id)
    {
        // Only numbers already handed out are accepted. Object 0 is refused because it is the head
        // of the cross-reference free list.
        if (id <= 0 || id >= *(int*)((nint)writer + 355852))
        {
            return setError(writer, "object number out of range");
        }
        *objectSlot(writer, id) = *(int*)((nint)writer + 394768);
        CPdfCrypt* crypt = (CPdfCrypt*)*(int*)((nint)writer + 16);
        if (crypt != null)
        {
            // With encryption set at +16, the encryptor learns which object's data follows.
            cryptSetObjectId(crypt, id);
        }
        return writeString(writer, id + " 0 obj\n");
    }

    internal static unsafe int endObject(CPdfWrite* writer)
    {
        return writeString(writer, "endobj\n");
    }

    internal static unsafe int writeIntLine(CPdfWrite* writer, int v)
    {
        return writeString(writer, v.ToString(CultureInfo.InvariantCulture) + "\n");
    }

    internal static unsafe int writeEol(CPdfWrite* writer)
    {
        return writeString(writer, "\n");
    }

    internal static unsafe int beginStream(CPdfWrite* writer)
    {
        if (writeString(writer, "stream\n") == 0)
        {
            return 0;
        }
        *(int*)((nint)writer + 394776) = *(int*)((nint)writer + 394768);
        return 1;
    }

    internal static unsafe int endStream(CPdfWrite* writer)
    {
        *(int*)((nint)writer + 394772) = *(int*)((nint)writer + 394768) - *(int*)((nint)writer + 394776);
        return writeString(writer, "\nendstream\n");
    }

    internal static unsafe int writeStreamDict(CPdfWrite* writer)
    {
        // The data length is not known when the dictionary is written, so /Length refers to a
        // separate object reserved at +40. endStreamObject hands that number to writeLengthObject
        // once the data is out.
        if (allocObjectId(writer, (int*)((nint)writer + 40)) == 0)
        {
            return 0;
        }
        return writeString(writer, "<< /Length " + *(int*)((nint)writer + 40) + " 0 R >>\n");
    }

    internal static unsafe int endStreamObject(CPdfWrite* writer)
    {
        return writeLengthObject(writer, *(int*)((nint)writer + 40));
    }

    internal static unsafe int writeStreamData(CPdfWrite* writer, void* p, int nb)
    {
        if (writeRaw(writer, p, nb) == 0)
        {
            return setError(writer, "cannot write the PDF file");
        }
        return 1;
    }

    /// <summary>
    /// The stream-mode sink: the bytes are deflated on their way out. They pass through the
    /// staging buffer, since the z_stream keeps its input pointer in 32 bits.
    /// </summary>
    internal static unsafe int deflateStreamBytes(CPdfWrite* writer, void* p, int nb)
    {
        // Without a staging buffer the bytes go to the file uncompressed.
        byte* staging = (byte*)*(int*)((nint)writer + 100);
        if (staging == null)
        {
            return writeStreamData(writer, p, nb);
        }
        byte* source = (byte*)p;
        while (nb > 0)
        {
            // Works in pieces of at most 8192 bytes, so 20000 bytes go as 8192, 8192 and 3616. The
            // staging buffer therefore needs at least 8192 bytes.
            int n = nb > 8192 ? 8192 : nb;
            memcpy(staging, source, (uint)n);
            if (deflateChunk(writer, staging, n) == 0)
            {
                return setError(writer, "deflate failed");
            }
            source += n;
            nb -= n;
        }
        return 1;
    }

    internal static unsafe int deflateBuffer(CPdfWrite* writer)
    {
        // Deflates the whole content buffer (data pointer +394796, length +394800) in one pass, at
        // zlib level 6, on the z_stream at +394820. The length is read before it is cleared.
        int length = *(int*)((nint)writer + 394800);
        if (deflateInit_((z_stream_s*)((nint)writer + 394820), 6, null, 56) != 0)
        {
            return setError(writer, "deflate failed");
        }
        *(int*)((nint)writer + 394800) = 0;
        if (deflateChunk(writer, (void*)*(int*)((nint)writer + 394796), length) == 0 || deflateFinish(writer) == 0)
        {
            // On failure deflateEnd releases the z_stream before the error is recorded.
            deflateEnd((z_stream_s*)((nint)writer + 394820));
            return setError(writer, "deflate failed");
        }
        return 1;
    }

    /// <summary>
    /// Opens the output file and starts the document: header, and the catalog, page tree, info,
    /// font and pattern dictionary numbers.
    /// </summary>
    internal static unsafe int openDocument(CPdfWrite* writer, sbyte* fname)
    {
        sbyte* mode = stackalloc sbyte[3];
        mode[0] = 119;
        mode[1] = 98;
        mode[2] = 0;
        PTC* ptc = (PTC*)*(int*)((nint)writer + 12);
        // When the PTC at +12 has a CSys at its +4, the file opens through sysOpen. Otherwise it
        // opens through fopen.
        _iobuf* f = ptc != null && *(int*)((nint)ptc + 4) != 0 ? sysOpen((CSys*)*(int*)((nint)ptc + 4), fname, mode) : fopen(fname, mode);
        if (f == null)
        {
            setError(writer, "cannot open " + cString(fname));
            return failWithLastError(writer);
        }
        // After the output is attached, the file position, page count and image count are reset,
        // along with the open-image flag (+68) and other counters. Every font's object id is
        // cleared, so fonts that appear again get new numbers in this document.
        outputBegin(writer, f);
        *(int*)((nint)writer + 394768) = 0;
        *(int*)((nint)writer + 352084) = 0;
        *(int*)((nint)writer + 352088) = 0;
        *(int*)((nint)writer + 352092) = 0;
        *(int*)((nint)writer + 124) = 0;
        *(int*)((nint)writer + 68) = 0;
        *(int*)((nint)writer + 1124) = 0;
        for (int i = 0; i < *(int*)((nint)writer + 352080); i++)
        {
            *(int*)((nint)writer + i * 16 + 1840) = 0;
        }
        outlineReset(writer);
        // The version is stored in tens and units. 0 means 14, written as %PDF-1.4, and 17 gives
        // 1.7. The second header line holds four bytes above 127, the usual mark that the file
        // carries binary data.
        int version = *(int*)((nint)writer + 352392) != 0 ? *(int*)((nint)writer + 352392) : 14;
        byte[] header = Encoding.GetEncoding(28591).GetBytes("%PDF-" + version / 10 + "." + version % 10 + "\n%\u00e2\u00e3\u00cf\u00d3\n");
        // The numbers are reserved in this order: catalog (+24), page tree (+28), info (+32), font
        // dictionary (+84), pattern dictionary (+108). Their objects are written later by
        // closeDocument and the font and pattern writers.
        if (writeBytes(writer, header) != 0 && allocObjectId(writer, (int*)((nint)writer + 24)) != 0 && allocObjectId(writer, (int*)((nint)writer + 28)) != 0 && allocObjectId(writer, (int*)((nint)writer + 32)) != 0 && allocObjectId(writer, (int*)((nint)writer + 84)) != 0 && allocObjectId(writer, (int*)((nint)writer + 108)) != 0)
        {
            return 1;
        }
        return failWithLastError(writer);
    }

    internal static unsafe int setDocInfo(CPdfWrite* writer, pdfInfoR* pInfo)
    {
        // The 1840-byte info block is allocated on first use. Each call then copies a whole
        // pdfInfoR over it, so fields left empty in pInfo are cleared.
        void* info = (void*)*(int*)((nint)writer + 104);
        if (info == null)
        {
            info = malloc(1840u);
            *(int*)((nint)writer + 104) = (int)info;
            if (info == null)
            {
                return failWith(writer, "out of memory or table full");
            }
        }
        memcpy(info, pInfo, 1840u);
        return 1;
    }

    internal static unsafe int writeInfoValue(CPdfWrite* writer, sbyte* pszKey, int flag, sbyte* pszValue)
    {
        // Writes one "/Key (value)" line. The value goes through pdfLiteral, but the key is
        // written as it stands.
        return writeString(writer, "/" + cString(pszKey) + " ") != 0 && writeBytes(writer, pdfLiteral(cBytes(pszValue))) != 0 && writeEol(writer) != 0 ? 1 : 0;
    }

    internal static unsafe void sysDate(CPdfWrite* writer, sbyte* pszDext)
    {
        DateTime now = DateTime.Now;
        TimeSpan zone = TimeZoneInfo.Local.GetUtcOffset(now);
        // The form is "D:", then year, month, day, hour, minute and second as 14 digits, then the
        // UTC offset's sign and its hours and minutes as "HH'mm'". That makes 23 characters plus
        // the zero. Both offset parts are made positive because a negative offset gives negative
        // hours and minutes.
        string date = "D:" + now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + (zone < TimeSpan.Zero ? "-" : "+") + Math.Abs(zone.Hours).ToString("00") + "'" + Math.Abs(zone.Minutes).ToString("00") + "'";
        for (int i = 0; i < date.Length; i++)
        {
            pszDext[i] = (sbyte)date[i];
        }
        pszDext[date.Length] = 0;
    }

    /// <summary>
    /// Finishes the document: any open page, the fonts, patterns, outlines, page tree, catalog and
    /// info, then the cross-reference table and trailer, and closes the file. The settings then
    /// go back to their defaults for the next document.
    /// </summary>
    internal static unsafe int closeDocument(CPdfWrite* writer)
    {
        // +355848 holds the open file handle. Zero means no document is open.
        if (*(int*)((nint)writer + 355848) == 0)
        {
            setError(writer, "no document is open");
            return failWithLastError(writer);
        }
        // A page left open (flag at +352388) is closed first, so its page object number is in the
        // list at +34608 before the page tree is written.
        if (*(int*)((nint)writer + 352388) != 0 && closePage(writer) == 0)
        {
            return 0;
        }
        if (closeOpenImage(writer, 0) == 0 || writeFonts(writer) == 0 || writePatternDict(writer) == 0)
        {
            return failWithLastError(writer);
        }
        int outlinesId = 0;
        olnodeR* root = (olnodeR*)((nint)writer + 355780);
        // The outline dictionary is written only when the root has a first child (+12),
        // outlineCount finds items, and the root's +24 is nonzero. Otherwise the catalog gets no
        // /Outlines.
        if (*(int*)((nint)root + 12) != 0 && outlineCount(writer, root) != 0 && *(int*)((nint)root + 24) != 0)
        {
            if (allocObjectId(writer, &outlinesId) == 0 || writeOutlineItems(writer, root, outlinesId) == 0)
            {
                return failWithLastError(writer);
            }
            // /First and /Last are the first and last visible children, found by following the
            // sibling links at +4. Each node's object number is at +52.
            olnodeR* first = outlineNextVisible(writer, (olnodeR*)*(int*)((nint)root + 12));
            olnodeR* last = first;
            for (olnodeR* p = first; p != null; p = outlineNextVisible(writer, (olnodeR*)*(int*)((nint)p + 4)))
            {
                last = p;
            }
            if (beginObject(writer, outlinesId) == 0 || writeString(writer, "<< /Type /Outlines /First " + *(int*)((nint)first + 52) + " 0 R /Last " + *(int*)((nint)last + 52) + " 0 R /Count " + *(int*)((nint)root + 28) + " >>\n") == 0 || endObject(writer) == 0)
            {
                return failWithLastError(writer);
            }
        }
        var kids = new StringBuilder();
        // The page object numbers stored at +34608 become the page tree's /Kids in the order the
        // pages were opened.
        int pages = *(int*)((nint)writer + 352084);
        for (int i = 0; i < pages; i++)
        {
            kids.Append(((int*)((nint)writer + 34608))[i]).Append(" 0 R ");
        }
        var catalog = new StringBuilder("<< /Type /Catalog /Pages " + *(int*)((nint)writer + 28) + " 0 R");
        if (outlinesId != 0)
        {
            catalog.Append(" /Outlines " + outlinesId + " 0 R");
        }
        catalog.Append(viewerPreferences(writer, outlinesId));
        catalog.Append(" >>\n");
        if (beginObject(writer, *(int*)((nint)writer + 28)) == 0 || writeString(writer, "<< /Type /Pages /Kids [ " + kids + "] /Count " + pages + " >>\n") == 0 || endObject(writer) == 0 || beginObject(writer, *(int*)((nint)writer + 24)) == 0 || writeString(writer, catalog.ToString()) == 0 || endObject(writer) == 0 || writeInfo(writer) == 0)
        {
            return failWithLastError(writer);
        }
        // The position is taken before the table is written, so startxref points at the xref
        // keyword.
        int xref = *(int*)((nint)writer + 394768);
        int count = *(int*)((nint)writer + 355852);
        // Object 0 heads the free list with generation 65535. The table covers every number handed
        // out, 0 to count - 1.
        var table = new StringBuilder("xref\n0 " + count + "\n0000000000 65535 f \n");
        oWalkR walk;
        *(int*)&walk = 0;
        *(int*)((nint)(&walk) + 4) = 0;
        *(int*)((nint)(&walk) + 8) = 0;
        *(int*)((nint)(&walk) + 12) = *(int*)((nint)writer + 359952);
        // nextObjectSlot moves the walk's +12 to each offset slot in turn. A slot still at 0
        // belongs to a number that was reserved but never begun, and it is listed as free with
        // generation 1. Each entry is exactly 20 bytes, including the space before the newline.
        while (nextObjectSlot(writer, &walk) != 0)
        {
            int offset = *(int*)(nint)(*(int*)((nint)(&walk) + 12));
            table.Append(offset != 0 ? offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n" : "0000000000 00001 f \n");
        }
        table.Append("trailer\n<< /Size " + count + " /Root " + *(int*)((nint)writer + 24) + " 0 R /Info " + *(int*)((nint)writer + 32) + " 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
        if (writeString(writer, table.ToString()) == 0)
        {
            return failWithLastError(writer);
        }
        // The handle is cleared and writerReset runs before fclose, so the writer is reset even
        // when closing the file fails.
        _iobuf* f = (_iobuf*)*(int*)((nint)writer + 355848);
        *(int*)((nint)writer + 355848) = 0;
        *(int*)((nint)writer + 352068) = 0;
        writerReset(writer, null);
        if (fclose(f) != 0)
        {
            setError(writer, "cannot close the PDF file");
            return failWithLastError(writer);
        }
        return 1;
    }

    internal static unsafe int writeInfo(CPdfWrite* writer)
    {
        sbyte* info = (sbyte*)*(int*)((nint)writer + 104);
        // Each key's text sits at a fixed offset in the info block: Creator at 0, CreationDate at
        // 0x100, Producer at 0x140, and each later field 0x100 after the one before.
        string[] keys = { "Creator", "CreationDate", "Producer", "Author", "Title", "Subject", "Keywords" };
        int[] offsets = { 0, 0x100, 0x140, 0x240, 0x340, 0x440, 0x540 };
        if (beginObject(writer, *(int*)((nint)writer + 32)) == 0 || writeString(writer, "<<\n") == 0)
        {
            return 0;
        }
        sbyte* value = stackalloc sbyte[64];
        for (int i = 0; i < keys.Length; i++)
        {
            sbyte* text = info != null ? info + offsets[i] : null;
            // A missing or empty CreationDate is filled from sysDate, so every document has one,
            // even without an info block. Other empty fields are skipped.
            if (i == 1 && (text == null || *text == 0))
            {
                sysDate(writer, value);
                text = value;
            }
            if (text != null && *text != 0)
            {
                // The key is passed zero-terminated, as writeInfoEntry receives C strings.
                byte[] key = Encoding.ASCII.GetBytes(keys[i] + "\0");
                fixed (byte* k = key)
                {
                    if (writeInfoEntry(writer, (sbyte*)k, text) == 0)
                    {
                        return 0;
                    }
                }
            }
        }
        return writeString(writer, ">>\n") != 0 && endObject(writer) != 0 ? 1 : 0;
    }

    internal static unsafe string viewerPreferences(CPdfWrite* writer, int outlinesId)
    {
        // Without preferences set (+180 zero), the only addition is /PageMode /UseOutlines when
        // outlines exist.
        string s = outlinesId != 0 ? " /PageMode /UseOutlines" : "";
        if (*(int*)((nint)writer + 180) == 0)
        {
            return s;
        }
        int* prefs = (int*)((nint)writer + 156);
        string[] modes = { "/UseNone", "/UseOutlines", "/UseThumbs", "/FullScreen" };
        string[] layouts = { "/SinglePage", "/OneColumn", "/TwoColumnLeft", "/TwoColumnRight" };
        // A page mode of 0 to 3 replaces the outline default, so it can switch the outlines off. A
        // layout of 0 to 3 is added. Values out of range are left out.
        if ((uint)prefs[2] < 4u)
        {
            s = " /PageMode " + modes[prefs[2]];
        }
        if ((uint)prefs[4] < 4u)
        {
            s += " /PageLayout " + layouts[prefs[4]];
        }
        // prefs[3] is a 1-based start page, with 0 meaning the first. prefs[0] picks the view: 1
        // is /Fit, 2 is /FitH, and anything else is /XYZ with prefs[1] as the zoom in hundredths,
        // so 150 gives 1.5. The open action is written only when that page exists and a view or a
        // start page was given.
        int start = prefs[3] > 0 ? prefs[3] - 1 : 0;
        if (start < *(int*)((nint)writer + 352084) && (prefs[0] != 0 || prefs[3] > 0))
        {
            int page = ((int*)((nint)writer + 34608))[start];
            string view = prefs[0] == 1 ? "/Fit" : prefs[0] == 2 ? "/FitH null" : "/XYZ null null " + (prefs[1] > 0 ? formatHundredths(prefs[1]) : "null");
            s += " /OpenAction [" + page + " 0 R " + view + "]";
        }
        return s;
    }

    internal static unsafe void setPreferences(CPdfWrite* writer, pdfPrefsR* pPrefs)
    {
        // Copies six ints (prefs[0] to prefs[5]) to +156 and marks them set.
        memcpy((void*)((nint)writer + 156), pPrefs, 24u);
        *(int*)((nint)writer + 180) = 1;
    }

    /// <summary>
    /// Writes one object per visible child of parent, linked by /Parent and by /Prev and /Next to
    /// its visible neighbours. It then recurses into each child unless the child's +40 is set.
    /// Object numbers at +52 must already be assigned, because neighbours and children are referred
    /// to before they are written.
    /// </summary>
    internal static unsafe int writeOutlineItems(CPdfWrite* writer, olnodeR* parent, int parentId)
    {
        olnodeR* prev = null;
        for (olnodeR* p = outlineNextVisible(writer, (olnodeR*)*(int*)((nint)parent + 12)); p != null; p = outlineNextVisible(writer, (olnodeR*)*(int*)((nint)p + 4)))
        {
            olnodeR* next = outlineNextVisible(writer, (olnodeR*)*(int*)((nint)p + 4));
            var item = new StringBuilder("<< /Title ");
            // The literal is turned back into a string through Latin-1 and re-encoded the same way
            // at the write, so its bytes pass through unchanged.
            item.Append(Encoding.GetEncoding(28591).GetString(pdfLiteral(cBytes((sbyte*)*(int*)((nint)p + 36)))));
            item.Append(" /Parent " + parentId + " 0 R");
            if (prev != null)
            {
                item.Append(" /Prev " + *(int*)((nint)prev + 52) + " 0 R");
            }
            if (next != null)
            {
                item.Append(" /Next " + *(int*)((nint)next + 52) + " 0 R");
            }
            if (*(int*)((nint)p + 40) == 0 && *(int*)((nint)p + 24) != 0)
            {
                olnodeR* first = outlineNextVisible(writer, (olnodeR*)*(int*)((nint)p + 12));
                olnodeR* last = first;
                for (olnodeR* c = first; c != null; c = outlineNextVisible(writer, (olnodeR*)*(int*)((nint)c + 4)))
                {
                    last = c;
                }
                // /Count is the child's +28 when +44 is set, or the negated +24 otherwise. A
                // positive count shows the item open and a negative one closed.
                int count = *(int*)((nint)p + 44) != 0 ? *(int*)((nint)p + 28) : -*(int*)((nint)p + 24);
                item.Append(" /First " + *(int*)((nint)first + 52) + " 0 R /Last " + *(int*)((nint)last + 52) + " 0 R /Count " + count);
            }
            if (*(int*)((nint)p + 48) > 0)
            {
                // The destination is the page at +48 as /XYZ with left 0, top +56 and zoom 0. It
                // is written only for a page number above 0.
                item.Append(" /Dest [" + *(int*)((nint)p + 48) + " 0 R /XYZ 0 " + *(int*)((nint)p + 56) + " 0]");
            }
            item.Append(" >>\n");
            if (beginObject(writer, *(int*)((nint)p + 52)) == 0 || writeBytes(writer, Encoding.GetEncoding(28591).GetBytes(item.ToString())) == 0 || endObject(writer) == 0)
            {
                return 0;
            }
            if (*(int*)((nint)p + 40) == 0 && writeOutlineItems(writer, p, *(int*)((nint)p + 52)) == 0)
            {
                return 0;
            }
            prev = p;
        }
        return 1;
    }

    /// <summary>
    /// Opens a page: its object and content numbers, an empty content buffer and resource table,
    /// and the bookmarks that were waiting for a page.
    /// </summary>
    internal static unsafe int openPage(CPdfWrite* writer)
    {
        if (*(int*)((nint)writer + 355848) == 0)
        {
            setError(writer, "no document is open");
            return failWithLastError(writer);
        }
        // Reserves the page object number (+1064) and the content stream number (+36), and starts
        // the content buffer.
        if (allocObjectId(writer, (int*)((nint)writer + 1064)) == 0 || allocObjectId(writer, (int*)((nint)writer + 36)) == 0 || bufferBegin(writer) == 0)
        {
            setError(writer, "cannot open a page");
            return failWithLastError(writer);
        }
        int page = *(int*)((nint)writer + 1064);
        int height = *(int*)((nint)writer + 1112);
        // The resource slots start again at one empty slot.
        pushResourceId(writer, page, 0);
        *(int*)((nint)writer + 352064) = 0;
        addResourceSlot(writer);
        *(int*)((nint)writer + 88) = 0;
        *(int*)((nint)writer + 92) = -1;
        *(int*)((nint)writer + 96) = 0;
        *(int*)((nint)writer + 352072) = 0;
        *(int*)((nint)writer + 352388) = 1;
        // Bookmarks waiting for a page are given this page with the page height (+1112) as their
        // top. The one stored at +396960 becomes a leaf here, and its text is freed.
        outlineResolvePending(writer, page, height);
        sbyte* pending = (sbyte*)*(int*)((nint)writer + 396960);
        if (pending != null)
        {
            outlineAddLeaf(writer, pending, page, height);
            deleteArray(pending);
            *(int*)((nint)writer + 396960) = 0;
        }
        return 1;
    }

    /// <summary>
    /// Closes the page: the content stream (deflated when attribute 1 is on) and the page object
    /// with its media box and resources.
    /// </summary>
    internal static unsafe int closePage(CPdfWrite* writer)
    {
        if (*(int*)((nint)writer + 352388) == 0)
        {
            setError(writer, "no page is open");
            return failWithLastError(writer);
        }
        // A text object still open is closed first, so its closing operators reach the content
        // buffer before it is written.
        if (*(int*)((nint)writer + 352072) != 0 && closeText(writer) == 0)
        {
            return 0;
        }
        int compress = *(int*)((nint)writer + 352152);
        int lenId = 0;
        // The length is reserved as its own object, because the stream's size is known only after
        // bufferCompress or bufferFlush has written it.
        if (allocObjectId(writer, &lenId) == 0 || beginObject(writer, *(int*)((nint)writer + 36)) == 0 || writeString(writer, "<< /Length " + lenId + " 0 R" + (compress != 0 ? " /Filter /FlateDecode" : "") + " >>\n") == 0 || beginStream(writer) == 0)
        {
            return failWithLastError(writer);
        }
        if ((compress != 0 ? bufferCompress(writer) : bufferFlush(writer)) == 0 || writeLengthObject(writer, lenId) == 0)
        {
            return failWithLastError(writer);
        }
        var xobjects = new StringBuilder();
        // Each 76-byte slot at +1384 holds a count at +4 and up to 16 image ids from +8. Each id
        // becomes /ImN with its own object number as N, so the name matches the one used in the
        // content.
        for (int slot = 0; slot < *(int*)((nint)writer + 352064); slot++)
        {
            nint entry = (nint)writer + slot * 76 + 1384;
            for (int i = 0; i < *(int*)(entry + 4); i++)
            {
                int id = ((int*)(entry + 8))[i];
                xobjects.Append(" /Im" + id + " " + id + " 0 R");
            }
        }
        // The media box uses the whole-unit width (+1108) and height (+1112). Every page shares
        // the font (+84) and pattern (+108) dictionaries.
        string page = "<< /Type /Page /Parent " + *(int*)((nint)writer + 28) + " 0 R /MediaBox [0 0 " + *(int*)((nint)writer + 1108) + " " + *(int*)((nint)writer + 1112) + "] /Resources << /ProcSet [/PDF /Text /ImageB /ImageC /ImageI] /Font " + *(int*)((nint)writer + 84) + " 0 R /Pattern " + *(int*)((nint)writer + 108) + " 0 R" + (xobjects.Length != 0 ? " /XObject <<" + xobjects + " >>" : "") + " >> /Contents " + *(int*)((nint)writer + 36) + " 0 R >>\n";
        if (beginObject(writer, *(int*)((nint)writer + 1064)) == 0 || writeString(writer, page) == 0 || endObject(writer) == 0)
        {
            return failWithLastError(writer);
        }
        *(int*)((nint)writer + 352388) = 0;
        return 1;
    }

    internal static unsafe int addResourceSlot(CPdfWrite* writer)
    {
        int count = *(int*)((nint)writer + 352064);
        // A page holds at most six slots. Each new slot is zeroed, so its id count starts at 0.
        if (count >= 6)
        {
            return setError(writer, "too many resources on the page");
        }
        memset((void*)((nint)writer + count * 76 + 1384), 0, 76u);
        *(int*)((nint)writer + 352064) = count + 1;
        return 1;
    }

    /// <summary>
    /// A full slot hands its ids to a new slot and starts again empty, so the page keeps them all.
    /// </summary>
    internal static unsafe int spillResourceSlot(CPdfWrite* writer, int inx, int bSpill)
    {
        // The new slot's index is the count before it was added. The full slot's 64 bytes of ids
        // and its count move there, and the full slot's count is reset to 0.
        int spill = *(int*)((nint)writer + 352064);
        if (addResourceSlot(writer) == 0)
        {
            return 0;
        }
        nint full = (nint)writer + inx * 76 + 1384;
        nint target = (nint)writer + spill * 76 + 1384;
        memcpy((void*)(target + 8), (void*)(full + 8), 64u);
        *(int*)(target + 4) = *(int*)(full + 4);
        *(int*)(full + 4) = 0;
        return 1;
    }

    /// <summary>
    /// Closes whatever image is still open before a document-level object is written.
    /// </summary>
    internal static unsafe int closeOpenImage(CPdfWrite* writer, int bPlace)
    {
        // +68 is the open-image flag.
        if (*(int*)((nint)writer + 68) != 0)
        {
            return closeImage(writer, 0, bPlace, null);
        }
        return 1;
    }
}
