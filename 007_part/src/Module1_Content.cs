/*
 * Emits PDF content-stream operators for text, fonts, colour, images, paths and tiling patterns,
 * keeping all state at fixed byte offsets inside the CPdfWrite. For text, the wanted state is
 * compared with what was last emitted, so a Tf, colour or Tr operator is written only when it
 * changed. Path, rectangle and image drawing first end any open BT block through closeText. Fonts
 * and charsets live in tables in the writer that writeFonts later turns into objects. Images are
 * streamed as XObjects between openImage and closeImage, recorded in a growable table, and drawn
 * by placeImage; every routine returns 1 on success and 0 on failure.
 */
using System;
using System.Text;

// CPdfWrite's text, font, image and graphics emitters (field use: see Module1_Writer.cs).
internal unsafe partial class Module1
{
    /// <summary>
    /// The character at index i stands for WinAnsi code 128 + i: addCharset searches it with
    /// IndexOf and adds 128 to any index below 32. A zero code point is handled before the lookup,
    /// so the \0 gaps are never matched.
    /// </summary>
    static readonly string winAnsiHigh = "\u20ac\0\u201a\u0192\u201e\u2026\u2020\u2021\u02c6\u2030\u0160\u2039\u0152\0\u017d\0\0\u2018\u2019\u201c\u201d\u2022\u2013\u2014\u02dc\u2122\u0161\u203a\u0153\0\u017e\u0178";

    /// <summary>
    /// Returns 1 when the int at +352388 is nonzero. Otherwise it only records "no page is open"
    /// and returns 0, so callers that must report the failure go on to call failWithLastError.
    /// </summary>
    internal static unsafe int pageOpen(CPdfWrite* writer)
    {
        if (*(int*)((nint)writer + 352388) == 0)
        {
            setError(writer, "no page is open");
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Idempotent: the int at +352072 is 1 between the BT written here and the ET written by
    /// closeText.
    /// </summary>
    internal static unsafe int openText(CPdfWrite* writer)
    {
        if (pageOpen(writer) == 0)
        {
            return failWithLastError(writer);
        }
        if (*(int*)((nint)writer + 352072) != 0)
        {
            return 1;
        }
        if (contentString(writer, "BT\n") == 0)
        {
            return failWithLastError(writer);
        }
        *(int*)((nint)writer + 352072) = 1;
        // +352076 holds the wanted render mode and +96 the last one emitted. The flag is set
        // before this check, so a Tr written here falls inside the new BT block.
        if (*(int*)((nint)writer + 352076) != *(int*)((nint)writer + 96) && emitRenderMode(writer) == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    /// <summary>
    /// The in-text flag is cleared before ET is written, so even a failed write leaves the writer
    /// treated as outside a text object.
    /// </summary>
    internal static unsafe int closeText(CPdfWrite* writer)
    {
        if (*(int*)((nint)writer + 352072) == 0)
        {
            return 1;
        }
        *(int*)((nint)writer + 352072) = 0;
        if (contentString(writer, "ET\n") == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    /// <summary>
    /// For mode 2 this writes "2 Tr". The mode is copied to +96 only after the write succeeds, so a
    /// failed write is retried on the next comparison.
    /// </summary>
    internal static unsafe int emitRenderMode(CPdfWrite* writer)
    {
        int mode = *(int*)((nint)writer + 352076);
        if (contentString(writer, mode + " Tr\n") == 0)
        {
            return 0;
        }
        *(int*)((nint)writer + 96) = mode;
        return 1;
    }

    /// <summary>
    /// Font table entries are 16 bytes starting at +1840: the object id, the record pointer stored
    /// as an int, a flags word, and the entry's own index. Index 3, for example, puts the record
    /// pointer at +1892.
    /// </summary>
    internal static unsafe sbyte* fontRecord(CPdfWrite* writer, int inx)
    {
        return (sbyte*)*(int*)((nint)writer + inx * 16 + 1844);
    }

    /// <summary>
    /// The font index of a standard font, declared the first time it is asked for.
    /// </summary>
    internal static unsafe int standardFont(CPdfWrite* writer, string name)
    {
        // Only records without a widths table (+68 is 0) are reused here. A same-named font
        // declared through defineFont with widths is never returned by this search.
        for (int i = 0; i < *(int*)((nint)writer + 352080); i++)
        {
            sbyte* record = fontRecord(writer, i);
            if (record != null && *(int*)(record + 68) == 0 && cString(record + 4) == name)
            {
                return i;
            }
        }
        int inx = 0;
        // allocFontIndex has already set the error. The -1 returned below is turned into a
        // table-full error by setFontSize.
        if (allocFontIndex(writer, &inx) == 0)
        {
            return -1;
        }
        sbyte* rec = (sbyte*)malloc(fontRecordSize);
        if (rec == null)
        {
            return -1;
        }
        // The name's characters are stored one byte each from record offset +4, where cString and
        // writeFonts read the font name.
        for (int i = 0; i < name.Length; i++)
        {
            rec[4 + i] = (sbyte)name[i];
        }
        *(int*)((nint)writer + inx * 16 + 1844) = (int)rec;
        *(int*)((nint)writer + inx * 16 + 1848) |= 1;
        return inx;
    }

    /// <summary>
    /// The table holds at most 2048 fonts. With a count of 5, the entry at +1920 is zeroed, its
    /// last word gets 5, the count becomes 6 and *rInx is 5.
    /// </summary>
    internal static unsafe int allocFontIndex(CPdfWrite* writer, int* rInx)
    {
        int count = *(int*)((nint)writer + 352080);
        if (count >= 2048)
        {
            return failWith(writer, "out of memory or table full");
        }
        memset((void*)((nint)writer + count * 16 + 1840), 0, 16u);
        *(int*)((nint)writer + count * 16 + 1852) = count;
        *(int*)((nint)writer + 352080) = count + 1;
        *rInx = count;
        return 1;
    }

    /// <summary>
    /// Declares a font by its name (at +44) and, when given, its 256 widths in 1/1000 em.
    /// </summary>
    internal static unsafe int defineFont(CPdfWrite* writer, pdfwFontR* pF, ushort* pWid, int inx, int* sid)
    {
        // The index must come from an earlier allocFontIndex. This routine fills a slot and never
        // grows the table.
        if (inx < 0 || inx >= *(int*)((nint)writer + 352080))
        {
            return failWith(writer, "out of memory or table full");
        }
        sbyte* rec = fontRecord(writer, inx);
        // A slot with no record yet gets a fresh one; an existing record is overwritten in place.
        if (rec == null)
        {
            rec = (sbyte*)malloc(fontRecordSize);
            if (rec == null)
            {
                return failWith(writer, "out of memory or table full");
            }
            *(int*)((nint)writer + inx * 16 + 1844) = (int)rec;
        }
        // At most 63 bytes of the name at pF + 44 are copied.
        strncpy(rec + 4, (sbyte*)((nint)pF + 44), 63u);
        // Spaces become hyphens because the name is written straight after "/BaseFont /" as a
        // single name token, so "Times New Roman" becomes "Times-New-Roman".
        for (sbyte* c = rec + 4; *c != 0; c++)
        {
            if (*c == 32)
            {
                *c = 45;
            }
        }
        *(int*)(rec + 68) = pWid != null ? 1 : 0;
        // 256 ushort widths take 512 bytes at record +72. The +68 flag tells writeFonts to write a
        // /Widths array and keeps standardFont from reusing the record.
        if (pWid != null)
        {
            memcpy(rec + 72, pWid, 512u);
        }
        *(int*)((nint)writer + inx * 16 + 1848) |= 1;
        if (sid != null)
        {
            *sid = inx;
        }
        return 1;
    }

    /// <summary>
    /// +76 holds the current font index plus one, with 0 meaning none, and +88 is set once Tf has
    /// been written for the current choice.
    /// </summary>
    internal static unsafe int emitFont(CPdfWrite* writer)
    {
        int inx = *(int*)((nint)writer + 76) - 1;
        if (inx < 0 || *(int*)((nint)writer + 88) != 0)
        {
            return 1;
        }
        int* objectId = (int*)((nint)writer + inx * 16 + 1840);
        // A font gets its object id on first use. writeFonts skips ids of 0, so only fonts
        // actually shown are written.
        if (*objectId == 0 && allocObjectId(writer, objectId) == 0)
        {
            return 0;
        }
        // The /F name uses the table index, matching the /F entries writeFonts puts in the font
        // resource dictionary. The size comes from the hundredths at +80.
        if (contentString(writer, "/F" + inx + " " + formatHundredths(*(int*)((nint)writer + 80)) + " Tf\n") == 0)
        {
            return 0;
        }
        *(int*)((nint)writer + 88) = 1;
        return 1;
    }

    /// <summary>
    /// Stores the choice and clears +88 so the next emitFont issues Tf again. Flag bit 4 is set in
    /// the font's table entry.
    /// </summary>
    internal static unsafe int setCurrentFont(CPdfWrite* writer, int inx, int size100, int bSel)
    {
        if (inx < 0 || inx >= *(int*)((nint)writer + 352080) || fontRecord(writer, inx) == null)
        {
            setError(writer, "font not declared");
            return failWithLastError(writer);
        }
        *(int*)((nint)writer + 76) = inx + 1;
        *(int*)((nint)writer + 80) = size100;
        *(int*)((nint)writer + 144) = bSel;
        *(int*)((nint)writer + 88) = 0;
        *(int*)((nint)writer + inx * 16 + 1848) |= 4;
        // Tf is written at once only while a page is open. Otherwise addTextExt issues it before
        // the next string.
        if (*(int*)((nint)writer + 352388) != 0 && emitFont(writer) == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    /// <summary>
    /// Sets the size of the current font. With no font chosen by selectFont, the standard font
    /// follows the pitch attribute: Courier for fixed pitch or none given, Helvetica otherwise.
    /// </summary>
    internal static unsafe int setFontSize(CPdfWrite* writer, int ptSize)
    {
        int inx = 0;
        // A font chosen with the selection flag (+144) is resized. Otherwise a standard font is
        // looked up or declared.
        if (*(int*)((nint)writer + 144) != 0 && *(int*)((nint)writer + 76) > 0)
        {
            inx = *(int*)((nint)writer + 76) - 1;
        }
        else
        {
            // Helvetica is chosen only when +352120 is nonzero and +352128 is zero.
            inx = standardFont(writer, *(int*)((nint)writer + 352120) != 0 && *(int*)((nint)writer + 352128) == 0 ? "Helvetica" : "Courier");
        }
        if (inx < 0)
        {
            return failWith(writer, "out of memory or table full");
        }
        // Points become hundredths, so 10 points is 1000, and the selection flag is passed through
        // unchanged.
        return setCurrentFont(writer, inx, ptSize * 100, *(int*)((nint)writer + 144));
    }

    /// <summary>
    /// +352108 is the wanted colour and +92 the last one emitted, so an unchanged colour writes
    /// nothing.
    /// </summary>
    internal static unsafe int emitColour(CPdfWrite* writer)
    {
        int colour = *(int*)((nint)writer + 352108);
        if (colour == *(int*)((nint)writer + 92))
        {
            return 1;
        }
        // With bit 24 set, the low 24 bits are RGB: 0x1FF8000 gives 1, 128/255 and 0 with "rg".
        // Otherwise the value is a percentage of black clamped to 0–100, written as gray: 25 gives
        // 0.75 g, and 150 is clamped to 100 and gives 0 g.
        string op = (colour & 0x1000000) != 0 ? formatReal((colour >> 16 & 255) / 255.0) + " " + formatReal((colour >> 8 & 255) / 255.0) + " " + formatReal((colour & 255) / 255.0) + " rg\n" : formatReal((100 - Math.Max(0, Math.Min(100, colour))) / 100.0) + " g\n";
        if (contentString(writer, op) == 0)
        {
            return 0;
        }
        *(int*)((nint)writer + 92) = colour;
        return 1;
    }

    /// <summary>
    /// Shows a string at (x, y) in hundredths of a point: pending font, colour, render mode,
    /// fixed pitch, angle and charset are applied first.
    /// </summary>
    internal static unsafe int addTextExt(CPdfWrite* writer, int ptX100, int ptY100, sbyte* pText)
    {
        if (pageOpen(writer) == 0)
        {
            return failWithLastError(writer);
        }
        // A pending font choice (index at +352224, size at +352228) is applied once. Its flag is
        // cleared first, so a failure is not retried on every string.
        if (*(int*)((nint)writer + 352212) != 0)
        {
            *(int*)((nint)writer + 352212) = 0;
            if (setCurrentFont(writer, *(int*)((nint)writer + 352224), *(int*)((nint)writer + 352228), 1) == 0)
            {
                return 0;
            }
        }
        // With no font chosen, the first string gets a 12-point standard font from setFontSize.
        if (*(int*)((nint)writer + 76) == 0 && setFontSize(writer, 12) == 0)
        {
            return 0;
        }
        // BT is opened before the state operators, so anything still pending is written inside the
        // text object.
        if (openText(writer) == 0)
        {
            return 0;
        }
        if (emitFont(writer) == 0 || emitColour(writer) == 0 || *(int*)((nint)writer + 352076) != *(int*)((nint)writer + 96) && emitRenderMode(writer) == 0)
        {
            return failWithLastError(writer);
        }
        var ops = new StringBuilder();
        sbyte* record = fontRecord(writer, *(int*)((nint)writer + 76) - 1);
        int size100 = *(int*)((nint)writer + 80);
        // Courier advances 0.6 em per character, so horizontal scaling stretches it to the pitch
        // at +352124. A pitch of 720 at size100 1000 gives 7.2 / (0.6 × 10) × 100 = 120 Tz.
        if (*(int*)((nint)writer + 352120) != 0 && *(int*)((nint)writer + 352124) > 0 && size100 > 0 && cString(record + 4).StartsWith("Courier"))
        {
            ops.Append(formatReal(*(int*)((nint)writer + 352124) / 100.0 / (0.6 * size100 / 100.0) * 100.0) + " Tz\n");
        }
        // The angle in degrees becomes the rotation part of the text matrix [cos sin −sin cos x
        // y].
        int angle = *(int*)((nint)writer + 352096);
        double radians = angle * Math.PI / 180.0;
        string x = formatHundredths(ptX100);
        string y = formatHundredths(ptY100);
        // At angle 0 the exact identity is written and no trigonometry is done.
        ops.Append(angle == 0 ? "1 0 0 1 " : formatReal(Math.Cos(radians)) + " " + formatReal(Math.Sin(radians)) + " " + formatReal(-Math.Sin(radians)) + " " + formatReal(Math.Cos(radians)) + " ");
        ops.Append(x + " " + y + " Tm\n");
        byte[] text = cBytes(pText);
        int charset = *(int*)((nint)writer + 352104);
        // A negative charset index leaves the bytes as given. Otherwise the map pointer sits in
        // the second word of the 12-byte charset entry at +345920.
        if (charset >= 0 && text.Length != 0)
        {
            set256* map = (set256*)*(int*)((nint)writer + charset * 12 + 345924);
            fixed (byte* t = text)
            {
                // The text is copied onto the stack with a terminating zero because remapString
                // rewrites it in place, leaving the caller's buffer untouched.
                sbyte* copy = stackalloc sbyte[text.Length + 1];
                memcpy(copy, t, (uint)text.Length);
                copy[text.Length] = 0;
                if (map != null)
                {
                    remapString(copy, map);
                }
                text = cBytes(copy);
            }
        }
        // The operators, the escaped literal from pdfLiteral and " Tj" are written as three byte
        // runs, so text bytes are never passed through ASCII encoding.
        byte[] head = Encoding.ASCII.GetBytes(ops.ToString());
        byte[] literal = pdfLiteral(text);
        byte[] tail = Encoding.ASCII.GetBytes(" Tj\n");
        if (contentBytes(writer, head) == 0 || contentBytes(writer, literal) == 0 || contentBytes(writer, tail) == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    /// <summary>
    /// Keeps a charset as a map from its codes to WinAnsi codes, the encoding of the fonts
    /// written; a code with no WinAnsi counterpart stays unmapped.
    /// </summary>
    internal static unsafe int addCharset(CPdfWrite* writer, ushort* uni256, int refid)
    {
        // findCharset reuses the entry for refid. A new one is taken from the count at +352088,
        // with room for 256 charsets.
        int inx = 0;
        if (findCharset(writer, refid, &inx) == 0)
        {
            inx = *(int*)((nint)writer + 352088);
            if (inx >= 256)
            {
                return failWith(writer, "out of memory or table full");
            }
            *(int*)((nint)writer + inx * 12 + 345920) = refid;
            *(int*)((nint)writer + inx * 12 + 345924) = 0;
            *(int*)((nint)writer + 352088) = inx + 1;
        }
        // Each charset's map of 256 ushorts is allocated once, so defining the same refid again
        // overwrites that map.
        ushort* map = (ushort*)*(int*)((nint)writer + inx * 12 + 345924);
        if (map == null)
        {
            map = (ushort*)malloc(512u);
            if (map == null)
            {
                return failWith(writer, "out of memory or table full");
            }
            *(int*)((nint)writer + inx * 12 + 345924) = (int)map;
        }
        for (int c = 0; c < 256; c++)
        {
            int u = uni256[c];
            // Code points 32–126 and 160–255 keep their own value; any other is searched for in
            // winAnsiHigh.
            int code = u >= 32 && u < 127 || u >= 160 && u < 256 ? u : winAnsiHigh.IndexOf((char)u);
            // A char found at index 5 of winAnsiHigh maps to 133. A code point that is zero or not
            // found, such as 10, maps to 0.
            map[c] = (ushort)(u == 0 ? 0 : code < 0 ? 0 : code < 32 ? code + 128 : code);
        }
        return 1;
    }

    /// <summary>
    /// Writes one object per used font, then the resource dictionary that maps /Fn names to those
    /// objects.
    /// </summary>
    internal static unsafe int writeFonts(CPdfWrite* writer)
    {
        var dict = new StringBuilder("<<");
        for (int inx = 0; inx < *(int*)((nint)writer + 352080); inx++)
        {
            int id = *(int*)((nint)writer + inx * 16 + 1840);
            sbyte* rec = fontRecord(writer, inx);
            if (id == 0 || rec == null)
            {
                continue;
            }
            string name = cString(rec + 4);
            int file = *(int*)(rec + 584);
            // A nonzero int at record +584 is the object id of an embedded font program. It makes
            // the font /TrueType and is referred to by /FontFile2.
            var font = new StringBuilder("<< /Type /Font /Subtype " + (file != 0 ? "/TrueType" : "/Type1") + " /BaseFont /" + name + " /Encoding /WinAnsiEncoding");
            int descriptor = 0;
            // Widths are written 16 per line for codes 0–255. Only a font with widths gets a
            // descriptor object id.
            if (*(int*)(rec + 68) != 0)
            {
                font.Append(" /FirstChar 0 /LastChar 255 /Widths [");
                for (int c = 0; c < 256; c++)
                {
                    font.Append(((ushort*)(rec + 72))[c]).Append(c % 16 == 15 ? "\n" : " ");
                }
                font.Append("]");
                if (allocObjectId(writer, &descriptor) == 0)
                {
                    return 0;
                }
                font.Append(" /FontDescriptor " + descriptor + " 0 R");
            }
            font.Append(" >>\n");
            if (beginObject(writer, id) == 0 || writeString(writer, font.ToString()) == 0 || endObject(writer) == 0)
            {
                return 0;
            }
            // The descriptor carries fixed metrics and flags for every font; only the name and the
            // font file reference vary.
            if (descriptor != 0 && (beginObject(writer, descriptor) == 0 || writeString(writer, "<< /Type /FontDescriptor /FontName /" + name + " /Flags 32 /FontBBox [-500 -300 1500 1000] /ItalicAngle 0 /Ascent 900 /Descent -200 /CapHeight 700 /StemV 80" + (file != 0 ? " /FontFile2 " + file + " 0 R" : "") + " >>\n") == 0 || endObject(writer) == 0))
            {
                return 0;
            }
            dict.Append(" /F" + inx + " " + id + " 0 R");
        }
        dict.Append(" >>\n");
        // The dictionary goes to the object id already held at +84.
        return beginObject(writer, *(int*)((nint)writer + 84)) != 0 && writeString(writer, dict.ToString()) != 0 && endObject(writer) != 0 ? 1 : 0;
    }

    /// <summary>
    /// The names /P0, /P1 and so on match those fillColour emits. Pattern entries are 12 bytes,
    /// with the object id in the second word at +348996.
    /// </summary>
    internal static unsafe int writePatternDict(CPdfWrite* writer)
    {
        var dict = new StringBuilder("<<");
        for (int i = 0; i < *(int*)((nint)writer + 352092); i++)
        {
            dict.Append(" /P" + i + " " + *(int*)((nint)writer + i * 12 + 348996) + " 0 R");
        }
        dict.Append(" >>\n");
        return beginObject(writer, *(int*)((nint)writer + 108)) != 0 && writeString(writer, dict.ToString()) != 0 && endObject(writer) != 0 ? 1 : 0;
    }

    /// <summary>
    /// Values of zero or less are not rejected: setImageRecord and placeImage then fall back to the
    /// image's own or a default resolution.
    /// </summary>
    internal static unsafe int setImageResolution(CPdfWrite* writer, int xres, int yres)
    {
        *(int*)((nint)writer + 44) = xres;
        *(int*)((nint)writer + 48) = yres;
        return 1;
    }

    /// <summary>
    /// The image's record (id, width, height, x and y resolution, kind), added when missing.
    /// </summary>
    internal static unsafe int* imageRecord(CPdfWrite* writer, int id)
    {
        // Records are six ints (id, width, height, x res, y res, kind). The table pointer is at
        // +120, the count at +124 and the capacity at +128.
        int count = *(int*)((nint)writer + 124);
        int* table = (int*)*(int*)((nint)writer + 120);
        for (int i = 0; i < count; i++)
        {
            if (table[i * 6] == id)
            {
                return table + i * 6;
            }
        }
        // The table grows 64 records at a time. Because realloc may move it, a pointer returned by
        // an earlier call is no longer valid after a later one adds a record.
        if (count >= *(int*)((nint)writer + 128))
        {
            int capacity = count + 64;
            table = (int*)realloc(table, (uint)(capacity * imageRecordSize));
            if (table == null)
            {
                // On failure, null is returned and the old table and count are kept.
                return null;
            }
            *(int*)((nint)writer + 120) = (int)table;
            *(int*)((nint)writer + 128) = capacity;
        }
        *(int*)((nint)writer + 124) = count + 1;
        // A new record has only its id set; setImageRecord fills in the rest.
        table[count * 6] = id;
        return table + count * 6;
    }

    internal static unsafe int* setImageRecord(CPdfWrite* writer, int id, int width, int height, int xres, int yres, int kind)
    {
        int* rec = imageRecord(writer, id);
        if (rec != null)
        {
            rec[1] = width;
            rec[2] = height;
            // A zero resolution defaults to 300 dpi, and y follows x: xres 200 with yres 0 gives
            // 200 by 200.
            rec[3] = xres > 0 ? xres : 300;
            rec[4] = yres > 0 ? yres : rec[3];
            rec[5] = kind;
        }
        return rec;
    }

    /// <summary>
    /// Opens an image XObject. K is the decode type: 0 or more CCITT G3 (K), -1 CCITT G4, -2 LZW,
    /// -3 plain rows (deflated when attribute 1 is on). bColor gives the pixels: 0 one bit, painted
    /// where set (a mask), 1 or 24 RGB with 8 bits each, 2, 4 or 8 gray with that many bits.
    /// </summary>
    // The page content's length while an image stream is deflated.
    static int imageContentLength;

    internal static unsafe int openImage(CPdfWrite* writer, int w, int h, int K, int bColor)
    {
        // Any image still open is finished first, so only one image stream is open at a time.
        if (closeOpenImage(writer, 0) == 0)
        {
            return 0;
        }
        // +52 gets the image's object id and +56 the id of a separate length object, since the
        // stream's length is known only when closeImage ends it.
        int* id = (int*)((nint)writer + 52);
        int* lenId = (int*)((nint)writer + 56);
        if (w <= 0 || h <= 0 || allocObjectId(writer, id) == 0 || allocObjectId(writer, lenId) == 0)
        {
            setError(writer, "cannot open the image");
            return failWithLastError(writer);
        }
        var dict = new StringBuilder("<< /Type /XObject /Subtype /Image /Width " + w + " /Height " + h);
        // CCITT data, or bColor 0, is always a one-bit mask, kind 0. K = -3 with bColor 8 gives
        // gray kind 8, while K = 0 with bColor 24 still gives kind 0.
        int kind = K >= -1 || bColor == 0 ? 0 : bColor;
        if (kind == 0)
        {
            // For a mask, by the PDF rules, Decode [1 0] makes set bits paint; CCITT masks keep
            // the default decode.
            dict.Append(" /ImageMask true" + (K >= -1 ? "" : " /Decode [1 0]"));
        }
        else if (kind == 1 || kind == 24)
        {
            dict.Append(" /ColorSpace /DeviceRGB /BitsPerComponent 8");
        }
        else
        {
            // Only 2 and 4 keep their bit depth; any other gray kind, such as 3, is written as 8
            // bits.
            dict.Append(" /ColorSpace /DeviceGray /BitsPerComponent " + (kind == 2 || kind == 4 ? kind : 8));
        }
        if (K >= -1)
        {
            dict.Append(" /Filter /CCITTFaxDecode /DecodeParms << /K " + K + " /Columns " + w + " /Rows " + h + " >>");
        }
        else if (K == -2)
        {
            dict.Append(" /Filter /LZWDecode");
        }
        // Only plain rows are deflated, and only when the attribute at +352152 is nonzero.
        int deflating = K == -3 && *(int*)((nint)writer + 352152) != 0 ? 1 : 0;
        if (deflating != 0)
        {
            dict.Append(" /Filter /FlateDecode");
        }
        dict.Append(" /Length " + *lenId + " 0 R >>\n");
        if (beginObject(writer, *id) == 0 || writeString(writer, dict.ToString()) == 0 || beginStream(writer) == 0)
        {
            return failWithLastError(writer);
        }
        if (deflating != 0)
        {
            // The 8192-byte staging buffer is kept at +100 and the z_stream at +394820, at
            // compression level 6. The +352144 flag set below tells closeImage to finish the
            // deflate.
            void* staging = malloc(8192u);
            if (staging == null || deflateInit_((z_stream_s*)((nint)writer + 394820), 6, null, 56) != 0)
            {
                setError(writer, "deflate failed");
                return failWithLastError(writer);
            }
            *(int*)((nint)writer + 100) = (int)staging;
            // deflateChunk counts its input in the page content's length field: keep the length
            imageContentLength = *(int*)((nint)writer + 394800);
            *(int*)((nint)writer + 394804) = 0;
            *(int*)((nint)writer + 352144) = 1;
        }
        *(int*)((nint)writer + 60) = w;
        *(int*)((nint)writer + 64) = h;
        *(int*)((nint)writer + 68) = 1;
        *(int*)((nint)writer + 72) = kind;
        return 1;
    }

    /// <summary>
    /// Closes the open image; bPlace draws it at the top left of the page, sized by the
    /// resolution set with setImageResolution.
    /// </summary>
    internal static unsafe int closeImage(CPdfWrite* writer, int bPerm, int bPlace, int* rId)
    {
        // +68 is 1 from a successful openImage until this call.
        if (*(int*)((nint)writer + 68) == 0)
        {
            setError(writer, "no image is open");
            return failWithLastError(writer);
        }
        *(int*)((nint)writer + 68) = 0;
        // The content length saved by openImage is restored and the staging buffer freed before
        // the deflate result is checked, so the page content stays usable even when finishing
        // fails.
        if (*(int*)((nint)writer + 352144) != 0)
        {
            *(int*)((nint)writer + 352144) = 0;
            int finished = deflateFinish(writer);
            *(int*)((nint)writer + 394800) = imageContentLength;
            free((void*)*(int*)((nint)writer + 100));
            *(int*)((nint)writer + 100) = 0;
            if (finished == 0)
            {
                setError(writer, "deflate failed");
                return failWithLastError(writer);
            }
        }
        int id = *(int*)((nint)writer + 52);
        // The length object is written after the stream so it can hold the final byte count.
        if (writeLengthObject(writer, *(int*)((nint)writer + 56)) == 0)
        {
            return 0;
        }
        // The record takes the resolution set at close time, not at open time.
        int* rec = setImageRecord(writer, id, *(int*)((nint)writer + 60), *(int*)((nint)writer + 64), *(int*)((nint)writer + 44), *(int*)((nint)writer + 48), *(int*)((nint)writer + 72));
        if (rec == null)
        {
            return failWith(writer, "out of memory or table full");
        }
        if (rId != null)
        {
            *rId = id;
        }
        if (bPlace != 0)
        {
            // The height in hundredths of a point is rows × 7200 / y dpi: 3300 rows at 300 dpi
            // gives 79200. With a page height (+1112) of 792 points, y is 0, so the image's top
            // edge meets the page top.
            int height100 = (int)((long)rec[2] * 7200 / rec[4]);
            return placeTiffResource(writer, id, 0, *(int*)((nint)writer + 1112) * 100 - height100, 0);
        }
        return 1;
    }

    /// <summary>
    /// Draws a closed image with its lower left corner at (x, y), hundredths of a point, turned
    /// degCCW about that corner, sized by the resolution set with setImageResolution (else its own), and lists it
    /// in the page's resources.
    /// </summary>
    internal static unsafe int placeTiffResource(CPdfWrite* writer, int id, int ptX100, int ptY100, int degCCW)
    {
        // A zero resolution from setImageResolution makes placeImage use the image record's own.
        return placeImage(writer, id, ptX100, ptY100, degCCW, *(int*)((nint)writer + 44), *(int*)((nint)writer + 48));
    }

    internal static unsafe int placeImage(CPdfWrite* writer, int id, int ptX100, int ptY100, int degCCW, int xres, int yres)
    {
        int* rec = imageRecord(writer, id);
        if (pageOpen(writer) == 0 || rec == null || rec[1] == 0)
        {
            // A record with width 0 was only just created by the lookup for an unknown id.
            // Lowering the count removes it again before the error is reported.
            if (rec != null && rec[1] == 0)
            {
                *(int*)((nint)writer + 124) = *(int*)((nint)writer + 124) - 1;
                setError(writer, "unknown image");
            }
            return failWithLastError(writer);
        }
        // Images cannot be painted inside a text object, so an open BT block is ended first.
        if (*(int*)((nint)writer + 352072) != 0 && closeText(writer) == 0)
        {
            return 0;
        }
        // Width in points is pixels × 72 / dpi, so 2550 pixels at 300 dpi gives 612. The height
        // falls back to xres, then to the record's y resolution.
        double w = rec[1] * 72.0 / (xres > 0 ? xres : rec[3]);
        double h = rec[2] * 72.0 / (yres > 0 ? yres : xres > 0 ? xres : rec[4]);
        double radians = degCCW * Math.PI / 180.0;
        // Rounding to six places makes 90° give exactly cos 0 and sin 1, so the matrix has no tiny
        // residual terms.
        double cos = Math.Round(Math.Cos(radians), 6);
        double sin = Math.Round(Math.Sin(radians), 6);
        // For a mask, 0 g makes it paint black. The cm matrix scales and turns the unit image
        // square: at 90° it is [0 w −h 0 x y]. q and Q keep the fill colour cached at +92
        // accurate.
        string op = "q " + (rec[5] == 0 ? "0 g " : "") + formatReal(w * cos) + " " + formatReal(w * sin) + " " + formatReal(-h * sin) + " " + formatReal(h * cos) + " " + formatHundredths(ptX100) + " " + formatHundredths(ptY100) + " cm /Im" + id + " Do Q\n";
        if (contentString(writer, op) == 0)
        {
            return failWithLastError(writer);
        }
        // Resource slots are 76 bytes from +1384, numbering +352064, each with its id count at +4
        // and ids from +8. An id already listed in any slot is not added again.
        for (int slot = 0; slot < *(int*)((nint)writer + 352064); slot++)
        {
            nint entry = (nint)writer + slot * 76 + 1384;
            for (int i = 0; i < *(int*)(entry + 4); i++)
            {
                if (((int*)(entry + 8))[i] == id)
                {
                    return 1;
                }
            }
        }
        return addResourceId(writer, 0, id) != 0 ? 1 : failWithLastError(writer);
    }

    internal static unsafe int writeJBig2Object(CPdfWrite* writer, int id, int width, int height, void* p, int nBytes)
    {
        int lenId = 0;
        // A nonzero id at +1124 is a shared JBIG2 globals object, referred to from every JBIG2
        // image.
        int globals = *(int*)((nint)writer + 1124);
        if (closeOpenImage(writer, 0) == 0 || allocObjectId(writer, &lenId) == 0 || beginObject(writer, id) == 0)
        {
            return 0;
        }
        string dict = "<< /Type /XObject /Subtype /Image /Width " + width + " /Height " + height + " /ImageMask true /Decode [1 0] /Filter /JBIG2Decode" + (globals != 0 ? " /DecodeParms << /JBIG2Globals " + globals + " 0 R >>" : "") + " /Length " + lenId + " 0 R >>\n";
        return writeString(writer, dict) != 0 && beginStream(writer) != 0 && writeStreamData(writer, p, nBytes) != 0 && writeLengthObject(writer, lenId) != 0 ? 1 : 0;
    }

    /// <summary>
    /// Writes the whole JBIG2 stream immediately, records it as a mask, and draws it.
    /// </summary>
    internal static unsafe int addJBig2Res(CPdfWrite* writer, void* p, int nBytes, int width, int height, int ptX100, int ptY100, int resw, int resh)
    {
        int id = 0;
        if (pageOpen(writer) == 0 || allocObjectId(writer, &id) == 0 || writeJBig2Object(writer, id, width, height, p, nBytes) == 0 || setImageRecord(writer, id, width, height, resw, resh, 0) == null)
        {
            return failWithLastError(writer);
        }
        return placeImage(writer, id, ptX100, ptY100, 0, resw, resh);
    }

    /// <summary>
    /// Draws an image whose data is not written yet. The id returned through rObjId must later be
    /// passed to defineReservedJBig2.
    /// </summary>
    internal static unsafe int reserveJBig2Res(CPdfWrite* writer, int width, int height, int ptX100, int ptY100, int resw, int resh, int* rObjId)
    {
        int id = 0;
        if (pageOpen(writer) == 0 || allocObjectId(writer, &id) == 0 || setImageRecord(writer, id, width, height, resw, resh, 0) == null)
        {
            return failWithLastError(writer);
        }
        *rObjId = id;
        return placeImage(writer, id, ptX100, ptY100, 0, resw, resh);
    }

    internal static unsafe int defineReservedJBig2(CPdfWrite* writer, int objId, void* p, int nBytes)
    {
        // Only an id recorded with a nonzero width, as reserveJBig2Res does, is accepted; its
        // stored size is used for the object.
        int* rec = imageRecord(writer, objId);
        if (rec == null || rec[1] == 0 || writeJBig2Object(writer, objId, rec[1], rec[2], p, nBytes) == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    /// <summary>
    /// Returns pageOpen's 0 without calling failWithLastError. Otherwise it ends any text object so
    /// graphics operators are legal.
    /// </summary>
    internal static unsafe int graphicsBegin(CPdfWrite* writer)
    {
        if (pageOpen(writer) == 0)
        {
            return 0;
        }
        return *(int*)((nint)writer + 352072) != 0 ? closeText(writer) : 1;
    }

    /// <summary>
    /// A pattern index at +352116 of 0 or more overrides the gray level. Otherwise 40% black gives
    /// "0.6 g ".
    /// </summary>
    internal static unsafe string fillColour(CPdfWrite* writer, int pctBlack)
    {
        int pattern = *(int*)((nint)writer + 352116);
        if (pattern >= 0)
        {
            return "/Pattern cs /P" + pattern + " scn ";
        }
        return formatReal((100 - Math.Max(0, Math.Min(100, pctBlack))) / 100.0) + " g ";
    }

    internal static unsafe int shadedRect(CPdfWrite* writer, int ptX100, int ptY100, int wid100, int ht100, int wpct)
    {
        // The fill is wrapped in q … Q, so neither it nor the colour affects later drawing or the
        // colour cached at +92.
        if (graphicsBegin(writer) == 0 || contentString(writer, "q " + fillColour(writer, wpct) + formatHundredths(ptX100) + " " + formatHundredths(ptY100) + " " + formatHundredths(wid100) + " " + formatHundredths(ht100) + " re f Q\n") == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    /// <summary>
    /// Begins a path: pdfwPathR +0 fill (else stroke), +4 line width x 100, +8 % black.
    /// </summary>
    internal static unsafe int pathBegin(CPdfWrite* writer, pdfwPathR* pp)
    {
        // Strokes always use a gray G level; only fills can use a pattern. +132 marks a path open,
        // +136 remembers fill or stroke, and +140 counts points.
        int fill = *(int*)pp;
        int pct = *(int*)((nint)pp + 8);
        string colour = fill != 0 ? fillColour(writer, pct) : formatReal((100 - Math.Max(0, Math.Min(100, pct))) / 100.0) + " G ";
        if (graphicsBegin(writer) == 0 || contentString(writer, "q " + colour + formatHundredths(*(int*)((nint)pp + 4)) + " w\n") == 0)
        {
            return failWithLastError(writer);
        }
        *(int*)((nint)writer + 132) = 1;
        *(int*)((nint)writer + 136) = fill;
        *(int*)((nint)writer + 140) = 0;
        return 1;
    }

    internal static unsafe int pathAddPoint(CPdfWrite* writer, int ptX100, int ptY100, int bPenDown)
    {
        if (*(int*)((nint)writer + 132) == 0)
        {
            setError(writer, "no path is open");
            return failWithLastError(writer);
        }
        // The first point of a path is always a moveto, even with the pen down, because a lineto
        // needs a current point.
        string op = bPenDown != 0 && *(int*)((nint)writer + 140) != 0 ? " l\n" : " m\n";
        *(int*)((nint)writer + 140) = *(int*)((nint)writer + 140) + 1;
        return contentString(writer, formatHundredths(ptX100) + " " + formatHundredths(ptY100) + op) != 0 ? 1 : failWithLastError(writer);
    }

    internal static unsafe int pathEnd(CPdfWrite* writer)
    {
        if (*(int*)((nint)writer + 132) == 0)
        {
            setError(writer, "no path is open");
            return failWithLastError(writer);
        }
        *(int*)((nint)writer + 132) = 0;
        // A filled path is closed with h before f, and Q ends the q written by pathBegin.
        return contentString(writer, *(int*)((nint)writer + 136) != 0 ? "h f Q\n" : "S Q\n") != 0 ? 1 : failWithLastError(writer);
    }

    internal static unsafe int writePattern(CPdfWrite* writer, int refid, int xstep100, int ystep100, byte[] content)
    {
        int inx = 0;
        int lenId = 0;
        // usePattern gives the pattern table entry for refid, whose object id at +348996 becomes
        // the pattern object written here.
        if (closeOpenImage(writer, 0) == 0 || usePattern(writer, refid, &inx) == 0 || allocObjectId(writer, &lenId) == 0)
        {
            return failWithLastError(writer);
        }
        string x = formatHundredths(xstep100);
        string y = formatHundredths(ystep100);
        // One cell is the step size and is painted by the content as given (PaintType 1), with no
        // resources of its own.
        string dict = "<< /Type /Pattern /PatternType 1 /PaintType 1 /TilingType 1 /BBox [0 0 " + x + " " + y + "] /XStep " + x + " /YStep " + y + " /Resources << >> /Length " + lenId + " 0 R >>\n";
        if (beginObject(writer, *(int*)((nint)writer + inx * 12 + 348996)) == 0 || writeString(writer, dict) == 0 || beginStream(writer) == 0 || writeBytes(writer, content) == 0 || writeLengthObject(writer, lenId) == 0)
        {
            return failWithLastError(writer);
        }
        return 1;
    }

    /// <summary>
    /// A hatch pattern: pdfwPattHatchR +0 refid, +4 spacing x 100, +8 angle (0, 45, 90 or 135;
    /// 1000 + angle crosses it with the line at right angles), +12 line width x 100.
    /// </summary>
    internal static unsafe int patternHatch(CPdfWrite* writer, pdfwPattHatchR* pHatch)
    {
        // The spacing is at least one point (100). Each cell holds one line through its middle or
        // across its diagonal.
        int size100 = Math.Max(100, *(int*)((nint)pHatch + 4));
        int angle = *(int*)((nint)pHatch + 8);
        string s = formatHundredths(size100);
        // After taking the angle modulo 180, 0 gives a horizontal line at mid-height and 90 a
        // vertical one at mid-width. 45 runs from the lower-left corner to the upper-right, and
        // any other angle, such as 135, from the upper-left to the lower-right.
        string line(int a) => a % 180 == 0 ? "0 " + formatHundredths(size100 / 2) + " m " + s + " " + formatHundredths(size100 / 2) + " l " : a % 180 == 90 ? formatHundredths(size100 / 2) + " 0 m " + formatHundredths(size100 / 2) + " " + s + " l " : a % 180 == 45 ? "0 0 m " + s + " " + s + " l " : "0 " + s + " m " + s + " 0 l ";
        // For 1045, lines at 45 and 135 are both drawn, giving a cross-hatch. Lines are black,
        // with the width from +12.
        string content = "0 G " + formatHundredths(*(int*)((nint)pHatch + 12)) + " w " + line(angle % 1000) + (angle >= 1000 ? line(angle % 1000 + 90) : "") + "S\n";
        return writePattern(writer, *(int*)pHatch, size100, size100, Encoding.ASCII.GetBytes(content));
    }

    /// <summary>
    /// A bitmap pattern: pdfwPattBMapR +0 refid, +4 width, +8 height, +12 the bits (set bits
    /// black, rows padded to bytes), tiled at one point per pixel.
    /// </summary>
    internal static unsafe int patternBitmap(CPdfWrite* writer, pdfwPattBMapR* pBMap)
    {
        // Each row takes (w + 7) / 8 bytes, so w 10 and h 4 write 8 bytes as 16 hex digits.
        int w = *(int*)((nint)pBMap + 4);
        int h = *(int*)((nint)pBMap + 8);
        byte* bits = (byte*)*(int*)((nint)pBMap + 12);
        // The cm scales the unit inline image to w by h points. /D [1 0] makes set bits paint
        // black, and the data is ASCII hex, ended by ">".
        var hex = new StringBuilder("0 g " + w + " 0 0 " + h + " 0 0 cm BI /W " + w + " /H " + h + " /IM true /D [1 0] /F /AHx ID\n");
        for (int i = 0; i < (w + 7) / 8 * h; i++)
        {
            hex.Append(bits[i].ToString("X2"));
        }
        hex.Append(">\nEI\n");
        return writePattern(writer, *(int*)pBMap, w * 100, h * 100, Encoding.ASCII.GetBytes(hex.ToString()));
    }
}
