#pragma warning disable
using System;

/*
** The raster character pieces that no file holds: glyph segmentation and lookup (qrastchrTextOfBand, qrastchrOneChar, qrastchrTextOfPacked),
** the symbol-set and glyph-database lookups, outline search, bitmap pixels, slant dividers, the
** raster grid and the Code 39 reader. The symbol tables' data and the glyph database's records are
** in no file: the lookups find nothing until a database is opened.
*/
internal unsafe partial class Module1
{
    /*--symbol sets and the glyph database----------------------------------*/

    /* FF1 code -> map entry; the 406-entry table's data is in no file */
    internal static unsafe charcodeMapR* allsymsLookupFF1(short ff1val)
    {
        return null;
    }

    /* map a glyph stream (16-byte header, rows) to a code through the database */
    internal static unsafe int amapmgrMapStreamEx(void* pmem, int len, int* rval, int bAdd)
    {
        ushort val = 0;
        if (0 == my || 0 == fsdbaseGetFirstCharDesc(mp, len, (sbyte*)pmem, &val))
        {
            if (0 != bAdd && 0 != amapoutIsAvail() && 0 != amapoutCacheAdd((byte*)pmem, len))
            {
                mg = mg + 1;
            }
            return 0;
        }
        *rval = val;
        return 1;
    }

    /* close the amap debug PCL file */
    internal static unsafe void amapoutCloseFile()
    {
        if (null != mq)
        {
            fclose(mq);
            mq = null;
        }
    }

    /* open the glyph database: FSDB signature, either byte order */
    internal static unsafe int amapmgrInit(sbyte* pszAMP)
    {
        amapmgrQuit();
        if (null == pszAMP || 0 == *pszAMP)
        {
            return 0;
        }
        string f = new string(pszAMP);
        if (!System.IO.File.Exists(f))
        {
            return 0;
        }
        byte[] h = new byte[24];
        using (var s = System.IO.File.OpenRead(f))
        {
            if (s.Read(h, 0, 24) != 24)
            {
                return 0;
            }
        }
        uint magic = BitConverter.ToUInt32(h, 0);
        if (magic != 0x46534442u && magic != 0x42445346u)
        {
            return 0;
        }
        /* its character records cannot be read (their format is in no file): not available */
        return 0;
    }

    /* the first character descriptor of a glyph stream: the record format is in no file */
    internal static unsafe int fsdbaseGetFirstCharDescEx(void* pContext, int nBytes, sbyte* rStream, ushort* rVal, int flags)
    {
        return 0;
    }

    /* pointer idx of the table: 4-byte offsets after the 24-byte header */
    internal static unsafe int db_read_pointer(_iobuf* dbfile, HDR* pHdr, DBPOINTER* pDBPointer, uint idx)
    {
        uint os = 0;
        if (vfseek(dbfile, 24u + idx * 4u, 0) != 0 || fread(&os, 4u, 1u, dbfile) != 1u)
        {
            return 0;
        }
        if (*((int*)pHdr) != 1179862082)
        {
            swap32(&os);
        }
        *((int*)pDBPointer) = (int)idx;
        *((int*)((nint)pDBPointer + 4)) = (int)os;
        return (0u != os) ? 1 : 0;
    }

    /* the next object of the same chain: its link is the object's first word */
    internal static unsafe int db_next_in_chain(_iobuf* dbfile, HDR* pHdr, DBPOINTER* pDBPointer)
    {
        DBOBJECT o;
        if (0 == db_read_object(dbfile, pHdr, pDBPointer, &o))
        {
            return 0;
        }
        int next = *(int*)&o;
        *((int*)((nint)pDBPointer + 4)) = next;
        return (0 != next) ? 1 : 0;
    }

    /*--glyph recognition--------------------------------------------------*/

    /* look one glyph strip up: 1 and the character when the database knows it */
    internal static unsafe int qrastchrLookupGlyph(byte* pb, int rows, int bpr, int x, int w, sbyte* rch)
    {
        int nb = 0, nbot = 0, nrows = 0, code = 0;
        if (0 == amapmgrReserve(16 + ((w + 7) / 8) * rows * 2))
        {
            return 0;
        }
        memset(mn, 0, 16u);
        glyphCutStrip(pb, rows, bpr, x, w, mn, &nb, null, &nbot, &nrows);
        qrastchrSeenCount = qrastchrSeenCount + 1;
        if (0 != amapmgrMapStream(mn, nb, &code) && code > 0 && code < 256)
        {
            *rch = (sbyte)code;
            return 1;
        }
        qrastchrMissCount = qrastchrMissCount + 1;
        return 0;
    }

    /*
    **  Text of a band of rows: glyphs are runs of marked columns; a gap of at
    **  least the space width (qrastchrSpaceWidth) gives a space. Unknown glyphs are skipped.
    **  Returns the number of characters written (at most maxchrs).
    */
    internal static unsafe int qrastchrTextOfBand(int pw, int h, int bpr, byte* pb, sbyte* pDst, int maxchrs, int dpi)
    {
        int n = 0, x = 0, lastEnd = -1;
        int spw = (0 != qrastchrSpaceWidth) ? qrastchrSpaceWidth : dpi / 12;
        sbyte ch;
        while (x < pw && n < maxchrs)
        {
            while (x < pw && 0 != is_col_blank(pb, pw, h, bpr, x)) { x++; }
            if (x >= pw) { break; }
            int x0 = x;
            while (x < pw && 0 == is_col_blank(pb, pw, h, bpr, x)) { x++; }
            if (lastEnd >= 0 && x0 - lastEnd >= spw + qrastchrSpacePad && n < maxchrs)
            {
                pDst[n++] = (sbyte)' ';
            }
            lastEnd = x;
            if (n < maxchrs && 0 != qrastchrLookupGlyph(pb, h, bpr, x0, x - x0, &ch))
            {
                pDst[n++] = ch;
            }
        }
        pDst[n] = 0;
        if (0 != (qrastchrFlags & (4 | 8 | 16 | 32)) && n > 0)
        {
            textInsertSpaces(pDst, &n, 0, 1);
            pDst[n] = 0;
        }
        return n;
    }

    /* one character: the marked columns of the region as one glyph */
    internal static unsafe int qrastchrOneChar(int pw, int h, int bpr, byte* pb, sbyte* pDst, int maxchrs, int dpi)
    {
        int x0 = 0, x1 = pw;
        sbyte ch;
        while (x0 < pw && 0 != is_col_blank(pb, pw, h, bpr, x0)) { x0++; }
        while (x1 > x0 && 0 != is_col_blank(pb, pw, h, bpr, x1 - 1)) { x1--; }
        pDst[0] = 0;
        if (x0 >= x1 || 0 == qrastchrLookupGlyph(pb, h, bpr, x0, x1 - x0, &ch))
        {
            return 0;
        }
        pDst[0] = ch;
        pDst[1] = 0;
        return 1;
    }

    /* text of a packed bitmap ((w+7)/8 bytes a row) */
    internal static unsafe int qrastchrTextOfPacked(int w, int h, byte* p, sbyte* pDst, int maxchrs, int dpi)
    {
        return qrastchrTextOfBand(w, h, (w + 7) >> 3, p, pDst, maxchrs, dpi);
    }

    /*--outline search: one node per 8-connected group of marked pixels, found row by row (bmptraceScanRow)--*/

    private static byte* bmptraceSeen;

    internal static unsafe srchR* bmptraceGetOutlinesFrom(int pixwd, int rows, int bpr, void* p, int flags)
    {
        int* map = stackalloc int[4];
        srchR* head = null;
        srchR** pnext = &head;
        int xmin, xmax;
        map[0] = pixwd; map[1] = rows; map[2] = bpr; map[3] = (int)p;
        bmptraceSeen = (byte*)malloc((uint)(pixwd * rows));
        if (null == bmptraceSeen) { return null; }
        memset(bmptraceSeen, 0, (uint)(pixwd * rows));
        for (int y = 0; y < rows; y++)
        {
            xmin = 0;
            xmax = pixwd;
            bmptraceScanRow((bmppR*)map, flags, null, y, &xmin, &xmax, &head, &pnext, 0);
        }
        free(bmptraceSeen);
        bmptraceSeen = null;
        return head;
    }

    /* a new outline starts at a marked pixel that no outline holds yet */
    internal static unsafe int bmptraceIsNewStart(bmppR* pb, int x, int y, int bedgeset, srchR* phead)
    {
        int* m = (int*)pb;
        byte* bits = (byte*)m[3];
        return (0 == bmptraceSeen[y * m[0] + x] && 0 != (bits[y * m[2] + (x >> 3)] & (128 >> (x & 7)))) ? 1 : 0;
    }

    /* the outline of the group at (x, y): its corners at double resolution, as outlineBounds reads them */
    internal static unsafe srchR* bmptraceTraceAt(bmppR* pb, int x, int y, int bedgeset, int rdepth)
    {
        int* m = (int*)pb;
        int pixwd = m[0], rows = m[1], bpr = m[2];
        byte* bits = (byte*)m[3];
        var stack = new System.Collections.Generic.Stack<int>();
        int x0 = x, x1 = x, y0 = y, y1 = y;
        stack.Push(y * pixwd + x);
        bmptraceSeen[y * pixwd + x] = 1;
        while (stack.Count > 0)
        {
            int c = stack.Pop(), cx = c % pixwd, cy = c / pixwd;
            if (cx < x0) { x0 = cx; }
            if (cx > x1) { x1 = cx; }
            if (cy < y0) { y0 = cy; }
            if (cy > y1) { y1 = cy; }
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    int nx = cx + dx, ny = cy + dy;
                    if (nx < 0 || ny < 0 || nx >= pixwd || ny >= rows || 0 != bmptraceSeen[ny * pixwd + nx]) { continue; }
                    if (0 == (bits[ny * bpr + (nx >> 3)] & (128 >> (nx & 7)))) { continue; }
                    bmptraceSeen[ny * pixwd + nx] = 1;
                    stack.Push(ny * pixwd + nx);
                }
            }
        }
        srchR* node = (srchR*)malloc(28u + 16u);
        if (null == node) { return null; }
        memset(node, 0, 44u);
        int* pts = (int*)((byte*)node + 28);
        pts[0] = 2 * x0; pts[1] = 2 * y0; pts[2] = 2 * x1 + 2; pts[3] = 2 * y1 + 2;
        *(int*)((byte*)node + 12) = 2;
        *(int*)((byte*)node + 16) = (int)pts;
        return node;
    }

    /* the span of an outer outline on row y, once */
    internal static unsafe int bmptraceOuterSpan(int* pxmin, int* pxmax, int y, srchR* pouter, int flags)
    {
        if (-2 != *pxmin || null == pouter) { return 0; }
        olrectR o;
        outlineBounds(pouter, &o);
        int* r = (int*)&o;
        if (y < r[4] || y >= r[6]) { return 0; }
        *pxmin = r[3];
        *pxmax = r[5];
        return 1;
    }

    /*--bitmaps---------------------------------------------------------------*/

    internal static unsafe int bmGetPixel(bmR* pMap, int x, int y)
    {
        if (x < 0 || y < 0 || x >= *(int*)pMap || y >= *(int*)((byte*)pMap + 4)) { return 0; }
        byte* row = (byte*)*(int*)((byte*)pMap + 16) + y * *(int*)((byte*)pMap + 8);
        return (0 != (row[x >> 3] & (128 >> (x & 7)))) ? 1 : 0;
    }

    internal static unsafe void bmSetPixel(bmR* pMap, int x, int y)
    {
        if (x < 0 || y < 0 || x >= *(int*)pMap || y >= *(int*)((byte*)pMap + 4)) { return; }
        byte* row = (byte*)*(int*)((byte*)pMap + 16) + y * *(int*)((byte*)pMap + 8);
        row[x >> 3] = (byte)(row[x >> 3] | (128 >> (x & 7)));
    }

    /* a slanted divider is clear when no row has a marked pixel on it; bWide also tests x+1 */
    internal static unsafe int slDivIsClear(slCtxR* pC, slantDivR* pD, int bWide)
    {
        int rows = *(int*)((byte*)pC + 4);
        int pixw = *(int*)((byte*)pC + 8);
        int bpr = *(int*)((byte*)pC + 12);
        byte* bits = (byte*)*(int*)pC;
        for (int y = 0; y < rows; y++)
        {
            int x = slantDivXAt(pD, y, rows);
            for (int k = 0; k <= bWide; k++)
            {
                int xx = x + k;
                if (xx >= 0 && xx < pixw && 0 != (bits[y * bpr + (xx >> 3)] & (128 >> (xx & 7)))) { return 0; }
            }
        }
        return 1;
    }

    /* move the lagging end toward the leading one while the divider stays clear */
    internal static unsafe int slDivTighten(slCtxR* pC, slantDivR* pD, int* pLead, int* pLag)
    {
        if (0 == slDivIsClear(pC, pD, 0)) { return 0; }
        while (*pLag < *pLead)
        {
            *pLag = *pLag + 1;
            if (0 == slDivIsClear(pC, pD, 0))
            {
                *pLag = *pLag - 1;
                break;
            }
        }
        return 1;
    }

    private static bmpMonoR*[] bmpsvcSlots = new bmpMonoR*[16];

    internal static unsafe void bmpsvcDispose(int n)
    {
        if (n >= 0 && n < 16 && null != bmpsvcSlots[n])
        {
            bmputilDispose(bmpsvcSlots[n]);
            bmpsvcSlots[n] = null;
        }
    }

    /*--raster grid: bands of marked rows, columns of marked pixels in them---*/

    internal static unsafe int rastgridScan(void** rpCtx, int* rCols, int* rRows)
    {
        *rpCtx = null;
        *rCols = 0;
        *rRows = 0;
        if (null == pageBitmap) { return 0; }
        int* ctx = (int*)malloc(16u + 12u * 1024u);
        if (null == ctx) { return 0; }
        memset(ctx, 0, 16u + 12u * 1024u);
        int* map = stackalloc int[4];
        map[0] = pageBitmap->pixWidth; map[1] = pageBitmap->pixHeight; map[2] = pageBitmap->rowStride; map[3] = pageBitmap->pbits;
        int y = 0, nrows = 0;
        while (nrows < 1024 && 0 != rastgridNextBand((bmapR*)map, &y, (rastgridAxisR*)(ctx + 4 + nrows * 3)))
        {
            nrows++;
        }
        int ncols = 0, inCol = 0;
        for (int x = 0; x < pageBitmap->pixWidth; x++)
        {
            int empty = bmapColumnBitEmpty((bmapR*)map, x, (byte)(128 >> (x & 7)));
            if (0 == empty && 0 == inCol) { ncols++; }
            inCol = (0 == empty) ? 1 : 0;
        }
        ctx[0] = nrows;
        ctx[1] = ncols;
        *rpCtx = ctx;
        *rCols = ncols;
        *rRows = nrows;
        return 1;
    }

    /* cells are tagged by the template; with no tags there is nothing to process */
    internal static unsafe void rastgridProcessTaggedCells(void* pCtx)
    {
        if (null != pCtx)
        {
            *((int*)pCtx + 2) = 0;
        }
    }

    internal static unsafe void rastgridDispose(void* pCtx)
    {
        if (null != pCtx)
        {
            free(pCtx);
        }
    }

    internal static unsafe void sobjgridClearTags(void* p)
    {
        memset((void*)*(int*)((nint)p + 64), 0, (uint)(4 * *(int*)((nint)p + 68)));
    }

    internal static unsafe void subobjQuit(int h)
    {
        if (0 != h)
        {
            free((void*)h);
        }
    }

    /*--Code 39 reader: the widths of the bars along the middle row of the region--*/

    internal static unsafe int qrastchrReadCode39(byte* bits, int bmWidth, int bmHeight, int bpr, int left, int top, int width, int height, sbyte* pDst, int nDst)
    {
        if (nDst > 0) { pDst[0] = 0; }
        int y = top + height / 2;
        if (y < 0 || y >= bmHeight || left < 0) { return 0; }
        byte* row = bits + y * bpr;
        var runs = new System.Collections.Generic.List<int>();
        int x = left, end = Math.Min(left + width, bmWidth);
        while (x < end && 0 == (row[x >> 3] & (128 >> (x & 7)))) { x++; }
        while (x < end)
        {
            int bit = row[x >> 3] & (128 >> (x & 7)), n = 0;
            while (x < end && (row[x >> 3] & (128 >> (x & 7))) == bit) { x++; n++; }
            runs.Add(n);
        }
        var s = new System.Text.StringBuilder();
        for (int i = 0; i + 9 <= runs.Count; i += 10)
        {
            int min = int.MaxValue, max = 0;
            for (int k = 0; k < 9; k++) { min = Math.Min(min, runs[i + k]); max = Math.Max(max, runs[i + k]); }
            var p = new System.Text.StringBuilder();
            for (int k = 0; k < 9; k++) { p.Append((runs[i + k] * 2 > min + max) ? '1' : '0'); }
            int c = Array.IndexOf(code39Patterns, p.ToString());
            if (c < 0) { return 0; }
            s.Append(code39Chars[c]);
        }
        string t = s.ToString();
        if (t.Length < 2 || t[0] != '*' || t[t.Length - 1] != '*') { return 0; }
        t = t.Substring(1, t.Length - 2);
        int count = Math.Min(t.Length, nDst - 1);
        for (int i = 0; i < count; i++) { pDst[i] = (sbyte)t[i]; }
        if (nDst > 0) { pDst[count] = 0; }
        return count;
    }
}
