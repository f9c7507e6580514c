/*
 * Provides small helpers the rest of Module1 calls for unrelated jobs: copying path strings into
 * caller buffers, keeping a growable table of named path macros, placing DataMatrix ECC200 modules
 * into the shared bqv grid, tearing down file-assembly sets and token slots, reading and writing
 * IBL field lines, resetting mail-set state and copying a memory DC's bitmap into a packed DIB.
 * The raw structures are reached by byte offsets, with pointers kept as 32-bit integers, so their
 * layout must match what callers allocate. The IBL readers use the module-level handle bqm opened
 * by iblrwOpenReadEx, while writing goes through bqk.
 */
#pragma warning disable
using System;

/*
** Further pieces that no file holds, written from their callers: data paths and path macros, the
** DataMatrix placement, the file-assembly sets, the token array, the IBL field file, the mail set
** and the memory-DC DIB.
*/
internal unsafe partial class Module1
{
    /*--data paths: the module's file name, in its folder or the user's data folder--*/

    private static unsafe uint putPath(string s, sbyte* lpFilename, uint nSize)
    {
        // Encodes s in the system default code page and copies it as a zero-terminated byte string
        // cut to nSize - 1 bytes; the result counts the bytes without the terminator. Example: a
        // 300-byte path with nSize 260 copies 259 bytes, writes 0 at index 259 and returns 259.
        byte[] b = System.Text.Encoding.Default.GetBytes(s);
        // A zero-size buffer gets no terminator at all.
        if (nSize == 0u)
        {
            return 0u;
        }
        uint n = Math.Min((uint)b.Length, nSize - 1u);
        for (uint i = 0; i < n; i++)
        {
            lpFilename[i] = (sbyte)b[i];
        }
        lpFilename[n] = 0;
        return n;
    }

    internal static unsafe uint appdataModuleFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return putPath(typeof(Module1).Assembly.Location, lpFilename, nSize);
    }

    internal static unsafe uint appdataUserFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Only the assembly's file name is kept and joined to the user's roaming application-data
        // folder, so the result names a file there whether or not one exists.
        return putPath(System.IO.Path.Combine(dir, System.IO.Path.GetFileName(typeof(Module1).Assembly.Location)), lpFilename, nSize);
    }

    /*--path macros: 12-byte entries {name, means, flag} at @4 (kept in 32 bits), count @8, room @12--*/

    internal static unsafe void pathmacro_add_entry(pmC* pC, sbyte* pszName, sbyte* pszMeans, int flags)
    {
        int n = *((int*)((nint)pC + 8));
        int room = *((int*)((nint)pC + 12));
        int* e = (int*)*((int*)((nint)pC + 4));
        // Names match case-insensitively; a repeated name frees and replaces only its meaning and
        // keeps the first name and flags, so a pointer got earlier from pathmacro_lookup for it no
        // longer holds.
        for (int i = 0; i < n; i++)
        {
            if (0 == _stricmp((sbyte*)e[i * 3], pszName))
            {
                delete((void*)e[i * 3 + 1]);
                e[i * 3 + 1] = (int)dup_string(pszMeans);
                return;
            }
        }
        // A full array is doubled: entries move into a new block of twice the room and the old
        // block is freed, so earlier pointers into the array go stale.
        if (n >= room)
        {
            int* ne2 = (int*)@new((uint)(room * 2 * 12));
            memcpy(ne2, e, (uint)(n * 12));
            delete(e);
            e = ne2;
            *((int*)((nint)pC + 4)) = (int)e;
            *((int*)((nint)pC + 12)) = room * 2;
        }
        // Name and meaning are stored as dup_string copies, so the caller keeps ownership of its
        // own strings.
        e[n * 3] = (int)dup_string(pszName);
        e[n * 3 + 1] = (int)dup_string(pszMeans);
        e[n * 3 + 2] = flags;
        *((int*)((nint)pC + 8)) = n + 1;
    }

    /// <summary>
    /// On the first case-insensitive match *ppx points at the stored meaning itself, owned by the
    /// table; on no match 0 is returned and *ppx is left as it was.
    /// </summary>
    internal static unsafe int pathmacro_lookup(pmC* pC, sbyte* pszName, sbyte** ppx)
    {
        int n = *((int*)((nint)pC + 8));
        int* e = (int*)*((int*)((nint)pC + 4));
        for (int i = 0; i < n; i++)
        {
            if (0 == _stricmp((sbyte*)e[i * 3], pszName))
            {
                *ppx = (sbyte*)e[i * 3 + 1];
                return 1;
            }
        }
        return 0;
    }

    internal static unsafe void pathmacro_destruct(pmC* pC)
    {
        int n = *((int*)((nint)pC + 8));
        int* e = (int*)*((int*)((nint)pC + 4));
        for (int i = 0; i < n; i++)
        {
            // Each entry's two string copies are freed before the array itself.
            delete((void*)e[i * 3]);
            delete((void*)e[i * 3 + 1]);
        }
        delete(e);
        *((int*)((nint)pC + 4)) = 0;
        *((int*)((nint)pC + 8)) = 0;
        *(int*)pC = 0;
    }

    /*--DataMatrix ECC200 placement: module values 10*codeword+bit, bqu rows, bqw columns--*/

    internal static int[] bqv = new int[32 * 32];

    /// <summary>
    /// Negative coordinates wrap around the symbol as ECC200 placement needs. Example with bqu 10:
    /// row -1 and col 3 become row 9 and col 3 + 4 - (14 % 8) = 1.
    /// </summary>
    internal static void PlaceModule(int row, int col, int chr, int bit)
    {
        if (row < 0)
        {
            row += bqu;
            col += 4 - ((bqu + 4) % 8);
        }
        if (col < 0)
        {
            col += bqw;
            row += 4 - ((bqw + 4) % 8);
        }
        // The grid is row-major with stride bqw, so bqu * bqw must fit the 1024 cells of bqv.
        bqv[row * bqw + col] = 10 * chr + bit;
    }

    internal static void PlaceCodewords()
    {
        int row, col, chr;
        // A cell holding 0 counts as unfilled; the sweeps below place a codeword only where the
        // cell is still 0, so corner patterns are never overwritten.
        Array.Clear(bqv, 0, bqv.Length);
        // Codewords count from 1, so every placed module holds at least 10 and is never taken for
        // an empty cell.
        chr = 1;
        row = 4;
        col = 0;
        do
        {
            // Each corner pattern takes the next codeword when the sweep reaches its start point,
            // and only for the symbol shapes picked by bqu and bqw modulo 4 or 8.
            if (row == bqu && col == 0) { PlaceCorner1(chr++); }
            if (row == bqu - 2 && col == 0 && (bqw % 4) != 0) { PlaceCorner2(chr++); }
            if (row == bqu - 2 && col == 0 && (bqw % 8) == 4) { PlaceCorner3(chr++); }
            if (row == bqu + 4 && col == 2 && (bqw % 8) == 0) { PlaceCorner4(chr++); }
            do
            {
                // Up-right diagonal: two rows up and two columns right per step, placing a
                // codeword at each unfilled in-range start until the top or right edge is passed.
                if (row < bqu && col >= 0 && bqv[row * bqw + col] == 0) { PlaceUtah(row, col, chr++); }
                row -= 2;
                col += 2;
            } while (row >= 0 && col < bqw);
            row += 1;
            col += 3;
            do
            {
                // Down-left diagonal, the mirror of the sweep above, ending past the bottom or
                // left edge.
                if (row >= 0 && col < bqw && bqv[row * bqw + col] == 0) { PlaceUtah(row, col, chr++); }
                row += 2;
                col -= 2;
            } while (row < bqu && col >= 0);
            // Moves to the start of the next up-right diagonal; the outer loop ends once both row
            // and column have passed the grid.
            row += 3;
            col += 1;
        } while (row < bqu || col < bqw);
        // When the sweep leaves the bottom-right module empty, it and the module at row bqu - 2,
        // column bqw - 2 (index (bqu - 1) * bqw - 2) are both set to 1.
        if (bqv[bqu * bqw - 1] == 0)
        {
            bqv[bqu * bqw - 1] = 1;
            bqv[bqu * bqw - bqw - 2] = 1;
        }
    }

    /*--file assembly sets: {files (32-bit pointer to CFaSrcFile* slots), count} and {name}--*/

    internal static unsafe void srcSetDestruct(CFaSrcSet* pSet)
    {
        int* files = (int*)*(int*)pSet;
        int n = *(int*)((byte*)pSet + 4);
        // Each non-zero slot is destroyed through srcFileDestroy; empty slots are passed over and
        // a null array skips the loop.
        for (int i = 0; i < n && null != files; i++)
        {
            if (0 != files[i])
            {
                srcFileDestroy((CFaSrcFile*)files[i], 1u);
            }
        }
        // Both words are zeroed after the array is freed, so a second call finds nothing to free.
        if (null != files)
        {
            delete(files);
        }
        *(int*)pSet = 0;
        *(int*)((byte*)pSet + 4) = 0;
    }

    internal static unsafe void dstSetDestruct(CFaDstSet* pSet)
    {
        if (0 != *(int*)pSet)
        {
            delete((void*)*(int*)pSet);
            *(int*)pSet = 0;
        }
    }

    /* drop n tokens at inx, moving the rest of the nmax 12-byte slots down */
    internal static unsafe void tokensRemove(tokenR* ptokens, int inx, int n, int nmax)
    {
        byte* p = (byte*)ptokens;
        // Copies byte by byte upward; each destination slot lies below its source, so no slot is
        // overwritten before it is read. Example: nmax 10, inx 2, n 3 moves slots 5 to 9 down to 2
        // to 6, then clears 7 to 9.
        for (int i = inx; i + n < nmax; i++)
        {
            for (int k = 0; k < 12; k++)
            {
                p[i * 12 + k] = p[(i + n) * 12 + k];
            }
        }
        for (int i = nmax - n; i < nmax; i++)
        {
            // The i >= 0 test keeps the clearing inside the array when n exceeds nmax.
            if (i >= 0)
            {
                memset(p + i * 12, 0, 12u);
            }
        }
    }

    /*--IBL field file: "name,x,y,w,h,type" and "key=value" lines; ';' starts a comment--*/

    internal static unsafe int iblrwOpenReadEx(sbyte* pszName, int flags)
    {
        // Any file left open is closed first; the result is 1 only when fopen succeeded, and the
        // counters bqn, bqh and bqi restart at 0.
        iblrwClose();
        bqm = fopen(pszName, rMode());
        bqo = (null != bqm) ? 1 : 0;
        bqn = 0;
        bqh = 0;
        bqi = 0;
        return bqo;
    }

    private static unsafe sbyte* rMode()
    {
        // The "rb" mode string is built once in malloc'd memory and kept in cvq for later calls.
        sbyte* m = (sbyte*)cvq;
        if (null == m)
        {
            m = (sbyte*)malloc(4u);
            m[0] = (sbyte)'r';
            m[1] = (sbyte)'b';
            m[2] = 0;
            cvq = m;
        }
        return m;
    }

    private static unsafe int iblNextLine(sbyte* pLine, int nLine, sbyte** rp)
    {
        // Lines empty at *rp or beginning with ';' are skipped; 0 means no further line could be
        // read.
        while (0 != ReadTrimmedLine(pLine, nLine, rp))
        {
            if (0 != **rp && ';' != **rp)
            {
                return 1;
            }
        }
        return 0;
    }

    private static unsafe int iblInt(sbyte** pp, int* rv)
    {
        sbyte* a = stackalloc sbyte[32];
        // Takes the next comma-separated field into a 32-byte buffer, then parses leading spaces,
        // an optional '-' and decimal digits, stopping at the first other character.
        ReadUntil(pp, (sbyte)',', a, 32);
        sbyte* q = a;
        int neg = 0, v = 0, nd = 0;
        while (*q == ' ') { q++; }
        if (*q == '-') { neg = 1; q++; }
        while (*q >= '0' && *q <= '9') { v = v * 10 + (*q - '0'); q++; nd++; }
        if (null != rv) { *rv = (0 != neg) ? -v : v; }
        // *rv is written even without digits. Example: " -12x" stores -12 and returns 1, while "-"
        // stores 0 and returns 0.
        return (nd > 0) ? 1 : 0;
    }

    internal static unsafe int iblrwReadNextEx(sbyte* pName, int nameSize, int* rX, int* rY, int* rW, int* rH, int* rType, int* rErrLine, int a1, int a2, int a3)
    {
        sbyte* line = stackalloc sbyte[1024];
        sbyte* p;
        if (null == bqm || 0 == iblNextLine(line, 1024, &p))
        {
            return 0;
        }
        // Example line "box,10,20,30,40" gives x 10, y 20, w 30, h 40 and type 0, since the type
        // field is optional.
        ReadUntil(&p, (sbyte)',', pName, nameSize);
        if (0 == iblInt(&p, rX) || 0 == iblInt(&p, rY) || 0 == iblInt(&p, rW) || 0 == iblInt(&p, rH))
        {
            // A bad coordinate returns 0 just as the end of the file does; rErrLine is written
            // only here, so callers must preset it to tell the two apart.
            if (null != rErrLine) { *rErrLine = bqi; }
            return 0;
        }
        if (0 == iblInt(&p, rType) && null != rType) { *rType = 0; }
        return 1;
    }

    internal static unsafe int iblrwReadNextKey(sbyte* pDstName, int nDstName, sbyte* pDstValue, int nDstValue)
    {
        sbyte* line = stackalloc sbyte[1024];
        sbyte* p;
        while (null != bqm && 0 != iblNextLine(line, 1024, &p))
        {
            // Lines for which ReadUntil returns 0 on '=' are passed over; otherwise the rest of
            // the line up to its terminator becomes the value.
            if (0 != ReadUntil(&p, (sbyte)'=', pDstName, nDstName))
            {
                ReadUntil(&p, 0, pDstValue, nDstValue);
                return 1;
            }
        }
        return 0;
    }

    internal static unsafe int iblrwWriteNextEx(sbyte* pName, int x, int y, int w, int h, int type, int a1, int a2)
    {
        if (null == bqk)
        {
            return 0;
        }
        // One CRLF-terminated record in the comma layout iblrwReadNextEx reads, encoded in the
        // system default code page.
        byte[] b = System.Text.Encoding.Default.GetBytes(string.Format("{0},{1},{2},{3},{4},{5}\r\n", new string(pName), x, y, w, h, type));
        fixed (byte* pb = b)
        {
            return (fwrite(pb, (uint)b.Length, 1u, bqk) == 1u) ? 1 : 0;
        }
    }

    /*--mail set--------------------------------------------------------------*/

    internal static unsafe void mailsetInit()
    {
        bmo = null;
        bmg = null;
        bmj = null;
        bls = 0u;
        bmm = 0u;
        blu = 0;
        blw = 0;
        bmf = 0;
        bmn = 0;
        bmp = 0;
        bmx = 0;
    }

    /* the postal address lookup needs the postal data, which is outside: no match */
    internal static unsafe int fndaddrEvalAddress(fabRetR* pRet)
    {
        return (int)eMailItemStatus.AMIAS_NOTFOUNDINDEX;
    }

    /* the transit-code summary goes with the lookup data: it is not opened */
    internal static unsafe int fndaddrSumOpen(sbyte* pszName, int bCreate, fndaddrSumR* pSum)
    {
        memset(pSum, 0, 16u);
        return 0;
    }

    internal static unsafe int fndaddrSumWriteAdd(fndaddrSumR* pSum, fabRetR* pRet, uint n)
    {
        fasCtxR* pC;
        return (null != pSum && 0 != fasFromSum(pSum, &pC)) ? 1 : 0;
    }

    internal static unsafe int fndaddrSumWriteEnd(fndaddrSumR* pSum, uint nPages)
    {
        fasCtxR* pC;
        return (null != pSum && 0 != fasFromSum(pSum, &pC)) ? 1 : 0;
    }

    internal static unsafe int fndaddrSumClose(fndaddrSumR* pSum)
    {
        fasCtxR* pC;
        if (null == pSum || 0 == fasFromSum(pSum, &pC))
        {
            return 0;
        }
        *(fasCtxR**)((nint)pSum + 8) = null;
        return fasClose(pC);
    }

    /*--text overlay: the memory DC's bitmap as a packed DIB--------------------*/

    /* a moveable block with the header, the palette and the rows (bottom-up) of the bitmap, 1 bit per
    ** pixel when bMono; null when the bitmap cannot be read or no memory is left */
    internal static unsafe void* dibFromMemDC(HDC__* hdc, void* hbm, int bMono, int flags)
    {
        tagBITMAP bm;
        if (0 == GetObjectA(hbm, sizeof(tagBITMAP), &bm))
        {
            return null;
        }
        // bMono forces 1 bit per pixel; depths up to 8 get a palette of 2^bits entries, deeper
        // ones none.
        int bits = (0 != bMono) ? 1 : bm.bmBitsPixel;
        int colors = (bits <= 8) ? 1 << bits : 0;
        // Rows are padded to a multiple of 4 bytes. Example: width 100 at 1 bit gives (100 + 31) /
        // 32 * 4 = 16 bytes, so height 50 needs 800 bytes and the block 40 + 2 * 4 + 800 = 848.
        uint size = (uint)((bm.bmWidth * bits + 31) / 32 * 4 * bm.bmHeight);
        void* hDib = GlobalAlloc(66u, 40u + (uint)colors * 4u + size);
        tagBITMAPINFOHEADER* bi = (tagBITMAPINFOHEADER*)GlobalLock(hDib);
        if (null == bi)
        {
            return null;
        }
        bi->biSize = 40u;
        bi->biWidth = bm.bmWidth;
        bi->biHeight = bm.bmHeight;
        bi->biPlanes = 1;
        bi->biBitCount = (ushort)bits;
        bi->biSizeImage = size;
        bi->biClrUsed = (uint)colors;
        // Header, palette and rows share one block, so the header cast as a BITMAPINFO lets
        // GetDIBits write the palette after the 40-byte header and the rows after the palette, at
        // the depth set in biBitCount.
        GetDIBits(hdc, hbm, 0u, (uint)bm.bmHeight, (byte*)bi + 40 + colors * 4, (tagBITMAPINFO*)bi, 0u);
        GlobalUnlock(hDib);
        // The handle goes back unlocked and the caller owns it.
        return hDib;
    }
}
