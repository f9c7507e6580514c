/*
 * pclwOpen creates the context and writes the job header, and pclwStartPage resets per-page state
 * and sends the raster setup. pclwWriteRow sends one row and ends the page after its h-th row, and
 * pclwEndDoc writes the trailer. All bytes pass through pclwPut and pclwWriteBytes to the file at
 * +4; errors go through pclwSetError to the buffer at +24.
 */
using System.Text;

// The PCL writer's missing entries (open, start page, write row, end of document and the byte
// writer pclwWriteBytes), written with the standard PCL 5 raster commands; rows go out in the smallest of
// modes 0-3 by the part's rleEncode / packBitsEncode / deltaRowEncode. Context (ctxR, 160 bytes):
// +4 output file, +8 flags, +12 raster width in bytes, +16 rows left on the page, +20 current
// compression mode, +24 error buffer, +64 seed row, +68 encode buffer (owned: +76).
internal unsafe partial class Module1
{
    internal static int pclwOpen(sbyte* szDst, uint flags, sbyte* perr, void** rpContext)
    {
        // The context is handed back before fopen, so the caller can release it even when the file
        // cannot be created.
        var ctx = (ctxR*)malloc((uint)sizeof(ctxR));
        memset(ctx, 0, (uint)sizeof(ctxR));
        *(int*)((int)ctx + 24) = (int)perr;
        *rpContext = ctx;
        _iobuf* file;
        fixed (byte* mode = Encoding.ASCII.GetBytes("wb\0"))
            file = fopen(szDst, (sbyte*)mode);

        if (file == null) return pclwFail(ctx, "cannot create the output file");

        *(int*)((int)ctx + 4) = (int)file;
        *(int*)((int)ctx + 8) = (int)flags;
        *(int*)((int)ctx + 20) = -1;
        var head = new StringBuilder();
        // The header is the PJL language switch unless FlagNoLang, then a printer reset, a macro
        // definition start under FlagMacro, and duplex under FlagDuplex.
        if (0 == (flags & FlagNoLang)) head.Append("\x1B%-12345X@PJL ENTER LANGUAGE=PCL\r\n");

        head.Append("\x1B" + "E");
        if (0 != (flags & FlagMacro)) head.Append("\x1B&f" + pclMacroId + "y0X");

        if (0 != (flags & FlagDuplex)) head.Append("\x1B&l1S");

        return pclwPut(ctx, head.ToString());
    }

    internal static int pclwFail(ctxR* ctx, string msg)
    {
        fixed (byte* p = Encoding.ASCII.GetBytes(msg + "\0"))
            return pclwSetError(ctx, (sbyte*)p);
    }

    internal static int pclwPut(ctxR* ctx, string cmd)
    {
        fixed (byte* p = Encoding.ASCII.GetBytes(cmd + "\0"))
            return pclwWriteString(ctx, (sbyte*)p);
    }

    internal static int pclwStartPage(void* pContext, imgWritePageInfoR* ppg, int x, int y, int w, int h, int res)
    {
        var ctx = (ctxR*)pContext;
        var rowbytes = (w + 7) / 8;
        // Seed and encode buffers are replaced each page. The seed starts at zero because
        // delta-row encoding compares with the previous row, and the first row has none.
        if (0 != *(int*)((int)ctx + 64)) free((void*)*(int*)((int)ctx + 64));

        if (0 != *(int*)((int)ctx + 68)) free((void*)*(int*)((int)ctx + 68));

        *(int*)((int)ctx + 64) = (int)malloc((uint)rowbytes + 8U);
        memset((void*)*(int*)((int)ctx + 64), 0, (uint)rowbytes + 8U);
        *(int*)((int)ctx + 68) = (int)malloc((uint)rowbytes * 2U + 16U);
        *(int*)((int)ctx + 76) = 1;
        *(int*)((int)ctx + 12) = rowbytes;
        *(int*)((int)ctx + 16) = h;
        *(int*)((int)ctx + 20) = -1;
        var paper = *(int*)((int)ppg + 808);
        // Paper 3 maps to PCL size 3, paper 4 to size 26, and anything else to 2. The cursor moves
        // in 300 dpi units, so x 150 at res 600 becomes 75.
        var size = paper == 3 ? 3 : paper == 4 ? 26 : 2;
        return pclwPut(ctx, "\x1B&l" + size + "a0o0E\x1B*t" + res + "R\x1B*p" + x * 300 / res + "x" + y * 300 / res +
                            "Y\x1B*r" + w + "s" + h + "T\x1B*r1A");
    }

    internal static int pclwWriteRow(void* pContext, byte* p, int n)
    {
        var ctx = (ctxR*)pContext;
        var flags = (uint)*(int*)((int)ctx + 8);
        var seed = (byte*)*(int*)((int)ctx + 64);
        var enc = (byte*)*(int*)((int)ctx + 68);
        var rowbytes = *(int*)((int)ctx + 12);
        if (n > rowbytes) n = rowbytes;

        var row = stackalloc byte[rowbytes];
        memset(row, 0, (uint)rowbytes);
        memcpy(row, p, (uint)n);
        var mode = 0;
        var best = rowbytes;
        int need;
        // Each trial runs without output, limited to the best size so far, so a later mode is kept
        // only if it fits under that size. Otherwise the row goes out raw (mode 0). FlagCompPcl4
        // rules out delta row.
        if (0 == (flags & FlagNoCompress))
        {
            if (0 != rleEncode(row, rowbytes, null, best, &need))
            {
                mode = 1;
                best = need;
            }

            if (0 != packBitsEncode(row, rowbytes, null, best, &need))
            {
                mode = 2;
                best = need;
            }

            if (0 == (flags & FlagCompPcl4) && 0 != deltaRowEncode(row, rowbytes, seed, null, best, &need))
            {
                mode = 3;
                best = need;
            }
        }

        switch (mode)
        {
            case 1:
                rleEncode(row, rowbytes, enc, 0, &need);
                break;
            case 2:
                packBitsEncode(row, rowbytes, enc, 0, &need);
                break;
            case 3:
                deltaRowEncode(row, rowbytes, seed, enc, 0, &need);
                break;
            default:
                memcpy(enc, row, (uint)rowbytes);
                need = rowbytes;
                break;
        }

        // The seed is always the raw row, whichever mode was sent, so the next delta row compares
        // against it.
        memcpy(seed, row, (uint)rowbytes);
        // The mode is named only when it changes. A 40-byte mode-2 row sends ESC*b2m40W, and a
        // following 38-byte mode-2 row sends ESC*b38W.
        var cmd = mode != *(int*)((int)ctx + 20) ? "\x1B*b" + mode + "m" + need + "W" : "\x1B*b" + need + "W";
        *(int*)((int)ctx + 20) = mode;
        if (0 == pclwPut(ctx, cmd) || 0 == pclwWriteBytes(ctx, (sbyte*)enc, need)) return 0;

        *(int*)((int)ctx + 16) = *(int*)((int)ctx + 16) - 1;
        // After the last row of the page, the raster is ended and a form feed ejects the page.
        if (0 != *(int*)((int)ctx + 16)) return 1;

        return pclwPut(ctx, "\x1B*rC\x0C");
    }

    internal static int pclwEndDoc(void* pContext)
    {
        var ctx = (ctxR*)pContext;
        var flags = (uint)*(int*)((int)ctx + 8);
        if (0 == *(int*)((int)ctx + 4)) return 0;

        // Ends the macro definition if one was started, resets the printer and sends the language
        // exit, mirroring the header.
        return pclwPut(ctx, (0 != (flags & FlagMacro) ? "\x1B&f1X" : "") + "\x1B" + "E" +
                            (0 == (flags & FlagNoLang) ? "\x1B%-12345X" : ""));
    }

    internal static int pclwWriteBytes(ctxR* p, sbyte* pd, int n)
    {
        if (0 == *(int*)((int)p + 4)) return 0;

        // Succeeds only when every byte was written; a short write records an error and returns 0.
        if (fwrite(pd, 1U, (uint)n, (_iobuf*)*(int*)((int)p + 4)) == (uint)n) return 1;

        return pclwFail(p, "cannot write the output file");
    }
}
