// The TNX tools: checking and dumping a TNX file, the debold test of the string list and the grid
// search helpers.
using System;
using System.Runtime.InteropServices;
using System.Text;

internal unsafe partial class Module1
{
    // The dumper: failed flag, last message, the TNX file being read and the listing being written.
    internal static int tnxFailed;
    internal static sbyte* tnxMessage;
    internal static _iobuf* tnxFile;
    internal static _iobuf* tnxListing;

    // Text layout settings: target resolution, word-gap thresholds and rule mask, units per inch, y
    // bucket size and offset.
    internal static int targetDpi;
    internal static int gapLimit;
    internal static int gapPercent;
    internal static int gapRuleMask;
    internal static int unitsPerInch;
    internal static int yBucketSize;
    internal static int yBucketOffset;

    /// <summary>
    /// A TNX file holds the string lists of a document's pages, little-endian: the signature "TNX"
    /// 0x1A, u16 format version, u16 dpi, u32 page count, u32 offset of the page table, which holds
    /// one u32 offset per page. A page is a u32 string count and its strings in row then x order:
    /// u32 x, y and finx, u16 width, height and hmi, u8 direction (0..3, counter-clockwise), u16
    /// text length and the text.
    /// </summary>
    internal const int TnxVersion = 1;

    internal static readonly sbyte* TnxSignature = TnxAnsi("TNX\x1A");
    internal static readonly sbyte* TnxReadMode = TnxAnsi("rb");
    internal static readonly sbyte* TnxWriteMode = TnxAnsi("wb");
    internal static readonly sbyte* TnxMsgOpen = TnxAnsi("cannot open the TNX file");
    internal static readonly sbyte* TnxMsgFormat = TnxAnsi("not a TNX file");
    internal static readonly sbyte* TnxMsgVersion = TnxAnsi("unknown TNX format version");
    internal static readonly sbyte* TnxMsgPages = TnxAnsi("page table outside the file");
    internal static readonly sbyte* TnxMsgShort = TnxAnsi("TNX file ends inside a page");
    internal static readonly sbyte* TnxMsgOutput = TnxAnsi("cannot create the listing file");

    internal static sbyte* TnxAnsi(string s)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(s);
    }

    /// <summary>
    /// Opens pName as tnxFile and checks the header and the page table. Returns 1 with tnxFile open, or the 0
    /// of FailWithMessage with tnxFile closed.
    /// </summary>
    internal static int TnxOpen(sbyte* pName, uint* rpages, uint* rtable, ushort* rdpi)
    {
        tnxFailed = 0;
        tnxMessage = null;
        tnxFile = fopen(pName, TnxReadMode);
        if (null == tnxFile)
        {
            return FailWithMessage(TnxMsgOpen);
        }

        uint sig;
        ushort version;
        if (0 == ReadU32(tnxFile, &sig) || 0 != strncmp((sbyte*)&sig, TnxSignature, 4u) || 0 == ReadU16(tnxFile, &version) || 0 == ReadU16(tnxFile, rdpi) || 0 == ReadU32(tnxFile, rpages) || 0 == ReadU32(tnxFile, rtable))
        {
            return FailWithMessage(TnxMsgFormat);
        }

        if (version < 1 || version > TnxVersion)
        {
            return FailWithMessage(TnxMsgVersion);
        }

        vfseek(tnxFile, 0u, 2);
        uint size = vftell(tnxFile);
        if (*rtable < 16u || *rtable > size || *rpages > (size - *rtable) / 4u)
        {
            return FailWithMessage(TnxMsgPages);
        }

        vfseek(tnxFile, *rtable, 0);
        for (uint page = 0; page < *rpages; ++page)
        {
            uint offset;
            if (0 == ReadU32(tnxFile, &offset) || offset < 16u || offset > size - 4u)
            {
                return FailWithMessage(TnxMsgPages);
            }
        }

        return 1;
    }

    internal static int tnxdump_is_valid_tnx(sbyte* pName, int* pr_npages)
    {
        uint pages;
        uint table;
        ushort dpi;
        *pr_npages = 0;
        if (0 == TnxOpen(pName, &pages, &table, &dpi))
        {
            return 0;
        }

        fclose(tnxFile);
        tnxFile = null;
        *pr_npages = (int)pages;
        return 1;
    }

    internal static void tnxdump_version(sbyte* pd, int nmax)
    {
        string version = "tnxdump 1.00, TNX format " + TnxVersion;
        int n = 0;
        for (; n < version.Length && n < nmax - 1; ++n)
        {
            pd[n] = (sbyte)version[n];
        }

        if (nmax > 0)
        {
            pd[n] = 0;
        }
    }

    /// <summary>
    /// tnxdump file.tnx [listing.txt]: lists each page's strings to the listing file or, without
    /// one, to the console. Returns 0, or 1 with the message on stderr.
    /// </summary>
    internal static int tnxdump_main(int argc, sbyte** argv)
    {
        if (argc < 2)
        {
            Console.Error.WriteLine("usage: tnxdump file.tnx [listing.txt]");
            return 1;
        }

        uint pages;
        uint table;
        ushort dpi;
        if (0 != TnxOpen(argv[1], &pages, &table, &dpi))
        {
            if (argc > 2 && null == (tnxListing = fopen(argv[2], TnxWriteMode)))
            {
                FailWithMessage(TnxMsgOutput);
            }
            else
            {
                TnxPut(string.Format("{0}: {1} pages, {2} dpi\n", new string(argv[1]), pages, dpi));
                sbyte* text = (sbyte*)malloc(65536u);
                for (uint page = 0; page < pages && 0 == tnxFailed; ++page)
                {
                    uint offset;
                    uint count;
                    vfseek(tnxFile, table + page * 4u, 0);
                    ReadU32(tnxFile, &offset);
                    vfseek(tnxFile, offset, 0);
                    if (0 == ReadU32(tnxFile, &count))
                    {
                        FailWithMessage(TnxMsgShort);
                        break;
                    }

                    TnxPut(string.Format("page {0}: {1} strings\n", page + 1, count));
                    for (uint i = 0; i < count; ++i)
                    {
                        uint x, y, finx;
                        ushort width, height, hmi, length;
                        sbyte dir;
                        if (0 == ReadU32(tnxFile, &x) || 0 == ReadU32(tnxFile, &y) || 0 == ReadU32(tnxFile, &finx) || 0 == ReadU16(tnxFile, &width) || 0 == ReadU16(tnxFile, &height) || 0 == ReadU16(tnxFile, &hmi) || 0 == ReadU8(tnxFile, &dir) || 0 == ReadU16(tnxFile, &length) || fread(text, 1u, length, tnxFile) != length)
                        {
                            FailWithMessage(TnxMsgShort);
                            break;
                        }

                        TnxPut(string.Format("  {0,6} {1,6} {2,6} {3,5} {4,5} {5,4} {6} \"{7}\"\n", (int)x, (int)y, (int)finx, width, height, hmi, dir, new string(text, 0, length, Encoding.Default)));
                    }
                }

                free(text);
            }
        }

        if (0 != tnxFailed)
        {
            Console.Error.WriteLine("tnxdump: " + new string(tnxMessage));
            return 1;
        }

        fclose(tnxFile);
        tnxFile = null;
        if (null != tnxListing)
        {
            fclose(tnxListing);
            tnxListing = null;
        }

        return 0;
    }

    internal static void TnxPut(string s)
    {
        if (null == tnxListing)
        {
            Console.Out.Write(s);
        }
        else
        {
            TnxWrite(tnxListing, s);
        }
    }

    internal static void TnxWrite(_iobuf* f, string s)
    {
        byte[] bytes = Encoding.Default.GetBytes(s);
        fixed (byte* p = bytes)
        {
            fwrite(p, 1u, (uint)bytes.Length, f);
        }
    }

    /// <summary>
    /// Debold test: other is an overstruck copy of p, with the same text at an x and y within tol.
    /// other is null past the end of the list.
    /// </summary>
    internal static int IsDeboldCopy(txoStrR* other, txoStrR* p, int tol)
    {
        if (null == other)
        {
            return 0;
        }

        int length = *(int*)((byte*)p + 12);
        if (*(int*)((byte*)other + 12) != length || 0 == IsWithinTolerance(*(int*)((byte*)other + 4), *(int*)((byte*)p + 4), tol) || 0 == IsWithinTolerance(*(int*)((byte*)other + 8), *(int*)((byte*)p + 8), tol))
        {
            return 0;
        }

        return 0 == strncmp((sbyte*)*(int*)((byte*)other + 32), (sbyte*)*(int*)((byte*)p + 32), (uint)length) ? 1 : 0;
    }

    // The grid holds the upright strings (direction 0) of the list at int [0]; the others are left out.

    /// <summary>
    /// Prepares a search: the extents [8]..[11] (left, top, right and bottom edges) and a clear
    /// result [12]..[18].
    /// </summary>
    internal static void PrepareGridSearch(txGridSrchR* pGrid)
    {
        int* g = (int*)pGrid;
        int count = 0;
        for (byte* s = (byte*)*g; null != s; s = (byte*)*(int*)s)
        {
            if (0 != *(int*)(s + 28))
            {
                continue;
            }

            int x = *(int*)(s + 4);
            int y = *(int*)(s + 8);
            if (0 == count || x < g[8]) g[8] = x;
            if (0 == count || y < g[9]) g[9] = y;
            if (0 == count || x + *(int*)(s + 16) > g[10]) g[10] = x + *(int*)(s + 16);
            if (0 == count || y + *(int*)(s + 20) > g[11]) g[11] = y + *(int*)(s + 20);
            ++count;
        }

        if (0 == count)
        {
            g[8] = g[9] = g[10] = g[11] = 0;
        }

        for (int i = 12; i <= 18; ++i)
        {
            g[i] = 0;
        }
    }

    /// <summary>
    /// Estimates the x pitch: the smallest width per character of the strings no higher than
    /// maxCellHeight, rounded when bRound is set. 0 when there is none.
    /// </summary>
    internal static int EstimatePitchX(txGridSrchR* pGrid, int maxCellHeight, int bRound)
    {
        int best = 0;
        for (byte* s = (byte*)*(int*)pGrid; null != s; s = (byte*)*(int*)s)
        {
            int length = *(int*)(s + 12);
            if (0 != *(int*)(s + 28) || 0 == length || *(int*)(s + 20) > maxCellHeight)
            {
                continue;
            }

            int pitch = (*(int*)(s + 16) + (0 != bRound ? length / 2 : 0)) / length;
            if (pitch > 0 && (0 == best || pitch < best))
            {
                best = pitch;
            }
        }

        return best;
    }

    /// <summary>
    /// Tries cols x rows cells over the extents: sets the cell size, the origin at the top left
    /// edge and the counts, and returns 1 when every string lies on the grid.
    /// </summary>
    internal static int TryGridSize(txGridSrchR* pGrid, int cols, int rows)
    {
        int* g = (int*)pGrid;
        if (cols <= 0 || rows <= 0)
        {
            return 0;
        }

        int cellWidth = (g[10] - g[8] + cols / 2) / cols;
        int cellHeight = (g[11] - g[9] + rows / 2) / rows;
        if (cellWidth <= 0 || cellHeight <= 0)
        {
            return 0;
        }

        g[13] = cellWidth;
        g[14] = cellHeight;
        g[15] = g[8];
        g[16] = g[9];
        g[17] = cols;
        g[18] = rows;
        int badRow;
        return TestGridFit(pGrid, &badRow);
    }

    /// <summary>
    /// Tests the grid [13]..[16]: each string must start within a quarter cell of a grid point,
    /// cover as many columns as it has characters, and not share its row with another line or
    /// overlap the string before it. Returns 1, or 0 with the row of the first string that fails.
    /// </summary>
    internal static int TestGridFit(txGridSrchR* pGrid, int* rBadRow)
    {
        int* g = (int*)pGrid;
        int lastRow = -1;
        int lastY = 0;
        int lastEnd = 0;
        *rBadRow = -1;
        for (byte* s = (byte*)*g; null != s; s = (byte*)*(int*)s)
        {
            if (0 != *(int*)(s + 28))
            {
                continue;
            }

            int x = *(int*)(s + 4);
            int y = *(int*)(s + 8);
            int col = GridColumnOf(pGrid, x);
            int row = GridRowOf(pGrid, y);
            int end = GridColumnOf(pGrid, x + *(int*)(s + 16));
            if (0 == IsWithinTolerance(col * g[13] + g[15], x, g[13] / 4) || 0 == IsWithinTolerance(row * g[14] + g[16], y, g[14] / 4) || end - col != *(int*)(s + 12) || (row == lastRow && (y != lastY || col < lastEnd)))
            {
                *rBadRow = row;
                return 0;
            }

            lastRow = row;
            lastY = y;
            lastEnd = end;
        }

        return 1;
    }

    /// <summary>
    /// Lists each distinct y of the strings, with its grid row once a cell height is set.
    /// </summary>
    internal static void ListGridY(txGridSrchR* pGrid, _iobuf* fdst)
    {
        int count = 0;
        int lastY = 0;
        for (byte* s = (byte*)*(int*)pGrid; null != s; s = (byte*)*(int*)s)
        {
            int y = *(int*)(s + 8);
            if (0 != count && y == lastY)
            {
                continue;
            }

            TnxWrite(fdst, 0 != *((int*)pGrid + 14) ? string.Format("y {0} row {1}\n", y, GridRowOf(pGrid, y)) : string.Format("y {0}\n", y));
            lastY = y;
            ++count;
        }
    }
}
