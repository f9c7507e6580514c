#pragma warning disable
using System;

/*
** The PCL XL writers that no file holds: the stream writer xl_write_value and the emitter's operator,
** attribute and data-type writers (xlOp, xlAttr, xlUByte, ...), little-endian as the emitter sets up
** (bBigEndian 0), into the CEmit buffer.
*/
internal unsafe partial class Module1
{
    /* write the low nbytes of value to the XL stream, byte-swapped when @72 is set */
    internal static unsafe int xl_write_value(xl_opR* pO, int value, int nbytes)
    {
        byte* b = stackalloc byte[4];
        int i;
        if (*((int*)((nint)pO + 64)) == 0 && *((int*)((nint)pO + 68)) != 0)
        {
            return 0;
        }
        for (i = 0; i < nbytes; i++)
        {
            b[(0 != *((int*)((nint)pO + 72))) ? (nbytes - 1 - i) : i] = (byte)(value >> (8 * i));
        }
        if (fwrite(b, (uint)nbytes, 1u, *((_iobuf**)pO)) != 1u)
        {
            xl_set_error(pO, 2);
            return 0;
        }
        return 1;
    }

    /* append bytes to the emitter's buffer; fails when the 1024-byte buffer is full */
    internal static unsafe int xlPutBytes(CXLEmit* a, byte* p, int n)
    {
        CEmit* e = *((CEmit**)a);
        if (null == e || 0 == bufReserve(e, n))
        {
            return 0;
        }
        byte* d = (byte*)*((int*)e) + *((int*)((byte*)e + 4)) - n;
        for (int i = 0; i < n; i++)
        {
            d[i] = p[i];
        }
        return 1;
    }

    internal static unsafe int xlPutValue(CXLEmit* a, int v, int n)
    {
        byte* b = stackalloc byte[4];
        for (int i = 0; i < n; i++)
        {
            b[i] = (byte)(v >> (8 * i));
        }
        return xlPutBytes(a, b, n);
    }

    /* operator byte */
    internal static unsafe int xlOp(CXLEmit* a, int op)
    {
        return xlPutValue(a, op, 1);
    }

    /* attribute id: 0xF8 and the id byte */
    internal static unsafe int xlAttr(CXLEmit* a, int attr)
    {
        return (xlPutValue(a, 0xF8, 1) != 0 && xlPutValue(a, attr, 1) != 0) ? 1 : 0;
    }

    /* ubyte */
    internal static unsafe int xlUByte(CXLEmit* a, int v)
    {
        return (xlPutValue(a, 0xC0, 1) != 0 && xlPutValue(a, v, 1) != 0) ? 1 : 0;
    }

    /* sint16 */
    internal static unsafe int xlSInt16(CXLEmit* a, int v)
    {
        return (xlPutValue(a, 0xC3, 1) != 0 && xlPutValue(a, v, 2) != 0) ? 1 : 0;
    }

    /* sint16_xy */
    internal static unsafe int xlSInt16XY(CXLEmit* a, int x, int y)
    {
        return (xlPutValue(a, 0xD3, 1) != 0 && xlPutValue(a, x, 2) != 0 && xlPutValue(a, y, 2) != 0) ? 1 : 0;
    }

    /* sint16_box */
    internal static unsafe int xlSInt16Box(CXLEmit* a, int x0, int y0, int x1, int y1)
    {
        return (xlPutValue(a, 0xE3, 1) != 0 && xlPutValue(a, x0, 2) != 0 && xlPutValue(a, y0, 2) != 0 &&
                xlPutValue(a, x1, 2) != 0 && xlPutValue(a, y1, 2) != 0) ? 1 : 0;
    }

    /* real32_xy page scale 1.0, 1.0 */
    internal static unsafe int xlScaleOne(CXLEmit* a)
    {
        float one = 1.0f;
        int v = *(int*)&one;
        return (xlPutValue(a, 0xD5, 1) != 0 && xlPutValue(a, v, 4) != 0 && xlPutValue(a, v, 4) != 0) ? 1 : 0;
    }

    /* ubyte_array of a string: 0xC8, uint16 length, the bytes */
    internal static unsafe int xlUByteArray(CXLEmit* a, sbyte* pstr)
    {
        int n = (int)strlen(pstr);
        return (xlPutValue(a, 0xC8, 1) != 0 && xlPutValue(a, 0xC1, 1) != 0 && xlPutValue(a, n, 2) != 0 &&
                xlPutBytes(a, (byte*)pstr, n) != 0) ? 1 : 0;
    }

    /* comment data: the string as a ubyte_array */
    internal static unsafe int xlCommentData(CXLEmit* a, sbyte* pComment)
    {
        return xlUByteArray(a, pComment);
    }

    /* spacing array: sint16_array of the font's advance (@16) for each character, signed by dir */
    internal static unsafe int xlSpacingArray(CXLEmit* a, sbyte* pstr, int dir)
    {
        int n = (int)strlen(pstr);
        int adv = dir * *((int*)((byte*)a + 16));
        if (xlPutValue(a, 0xCC, 1) == 0 || xlPutValue(a, 0xC1, 1) == 0 || xlPutValue(a, n, 2) == 0)
        {
            return 0;
        }
        for (int i = 0; i < n; i++)
        {
            if (xlPutValue(a, adv, 2) == 0)
            {
                return 0;
            }
        }
        return 1;
    }

    /* set the font: FontName, CharSize, SymbolSet, SetFont; the orientation from the rotation */
    internal static unsafe int xlSetFont(CXLEmit* a, sbyte* pname, int size, int sset, int rotcw)
    {
        *((int*)((byte*)a + 12)) = (rotcw / 90) & 3;
        *((int*)((byte*)a + 16)) = size * 6 / 10;
        xlUByteArray(a, pname);
        xlAttr(a, 168);
        xlPutValue(a, 0xC5, 1);
        float fs = size;
        xlPutValue(a, *(int*)&fs, 4);
        xlAttr(a, 101);
        xlPutValue(a, 0xC1, 1);
        xlPutValue(a, sset, 2);
        xlAttr(a, 129);
        return xlOp(a, 111);
    }

    /* POSTNET bar dimensions @1064..1080 */
    internal static unsafe int xlPostnetDims(CXLEmit* a, int barwd, int spacewd, int tallht, int shortht, int bcheck)
    {
        *((int*)((byte*)a + 1064)) = barwd;
        *((int*)((byte*)a + 1068)) = spacewd;
        *((int*)((byte*)a + 1072)) = tallht;
        *((int*)((byte*)a + 1076)) = shortht;
        *((int*)((byte*)a + 1080)) = bcheck;
        return 1;
    }

    /* POSTNET: the bar pattern of the digits (postnetBars), one rectangle per bar, bottoms aligned at y */
    internal static unsafe int xlPostnet(CXLEmit* a, sbyte* pstr, int x, int y)
    {
        sbyte* bars = stackalloc sbyte[512];
        int nbars = 0;
        if (postnetBars(pstr, *((int*)((byte*)a + 1080)), bars, &nbars) == 0)
        {
            return 0;
        }
        int bw = *((int*)((byte*)a + 1064));
        int step = bw + *((int*)((byte*)a + 1068));
        for (int i = 0; i < nbars; i++)
        {
            int h = (bars[i] != 0) ? *((int*)((byte*)a + 1072)) : *((int*)((byte*)a + 1076));
            if (xlRect(a, x + i * step, y - h, bw, h) == 0)
            {
                return 0;
            }
        }
        return 1;
    }

    /* Code 39 dimensions @1084..1108 */
    internal static unsafe int xlBC39Dims(CXLEmit* a, int narrow, int thick, int len, int ulx, int uly, int nrotcw, int bcheck)
    {
        *((int*)((byte*)a + 1084)) = narrow;
        *((int*)((byte*)a + 1088)) = thick;
        *((int*)((byte*)a + 1092)) = len;
        *((int*)((byte*)a + 1096)) = ulx;
        *((int*)((byte*)a + 1100)) = uly;
        *((int*)((byte*)a + 1104)) = nrotcw;
        *((int*)((byte*)a + 1108)) = bcheck;
        return 1;
    }

    private const string code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";

    /* the nine elements of each Code 39 character, bars and spaces alternating; 1 = wide */
    private static readonly string[] code39Patterns =
    {
        "000110100", "100100001", "001100001", "101100000", "000110001", "100110000", "001110000",
        "000100101", "100100100", "001100100", "100001001", "001001001", "101001000", "000011001",
        "100011000", "001011000", "000001101", "100001100", "001001100", "000011100", "100000011",
        "001000011", "101000010", "000010011", "100010010", "001010010", "000000111", "100000110",
        "001000110", "000010110", "110000001", "011000001", "111000000", "010010001", "110010000",
        "011010000", "010000101", "110000100", "011000100", "010101000", "010100010", "010001010",
        "000101010", "010010100",
    };

    /* Code 39: start and stop '*', optional mod-43 check character, bars drawn as rectangles */
    internal static unsafe int xlBC39(CXLEmit* a, sbyte* pszEncode)
    {
        string s = new string(pszEncode).ToUpperInvariant();
        if (*((int*)((byte*)a + 1108)) != 0)
        {
            int sum = 0;
            foreach (char c in s)
            {
                int k = code39Chars.IndexOf(c);
                if (k < 0 || k == 43) { return 0; }
                sum += k;
            }
            s += code39Chars[sum % 43];
        }
        s = "*" + s + "*";
        int narrow = *((int*)((byte*)a + 1084));
        int thick = *((int*)((byte*)a + 1088));
        int len = *((int*)((byte*)a + 1092));
        int x = *((int*)((byte*)a + 1096));
        int y = *((int*)((byte*)a + 1100));
        int rot = *((int*)((byte*)a + 1104)) & 3;
        foreach (char c in s)
        {
            int k = code39Chars.IndexOf(c);
            if (k < 0) { return 0; }
            string pat = code39Patterns[k];
            for (int e = 0; e < 9; e++)
            {
                int w = (pat[e] == '1') ? thick : narrow;
                if ((e & 1) == 0)
                {
                    int r = (rot == 0 || rot == 2) ? xlRect(a, x, y, w, len) : xlRect(a, x, y, len, w);
                    if (r == 0) { return 0; }
                }
                if (rot == 0 || rot == 2) { x += w; } else { y += w; }
            }
            if (rot == 0 || rot == 2) { x += narrow; } else { y += narrow; }
        }
        return 1;
    }
}
