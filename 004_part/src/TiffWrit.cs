/*
 * Writes black-and-white TIFF files through LibTiff.NET, keeping one open file and its page state
 * in static fields shared by every call. Calls run in order: Init opens the file, OpenDoc stores
 * the resolution and compression, and OpenPage sets each page's tags. AddRow then writes scanlines
 * top down, ClosePage pads the page and writes its directory, CloseDoc flushes and Quit closes.
 * tiffwritBitmap chains these steps for a single G4 page.
 */
#pragma warning disable
using System;
using BitMiracle.LibTiff.Classic;

/*
** The product's mono TIFF writer (tiffwrit*): one document of 1-bit pages, rows added top down,
** written through LibTiff.NET. Compression: 0 none, 1 CCITT G3, 2 CCITT G4.
*/
internal unsafe partial class Module1
{
    private static string tiffwritName;
    private static Tiff tiffwritFile;
    /// <summary>
    /// tiffwritRow is the next scanline to write, and tiffwritPage counts closed pages; the
    /// resolution and compression stay set from OpenDoc for every later page.
    /// </summary>
    private static int tiffwritXdpi, tiffwritYdpi, tiffwritComp, tiffwritW, tiffwritH, tiffwritRow, tiffwritPage;

    internal static unsafe int tiffwritInit(sbyte* pszName, int bMono, int bAppend)
    {
        // Any file still open is closed first, even when the checks below then return 0.
        tiffwritQuit();
        if (null == pszName || 0 == bMono)
        {
            return 0;
        }
        tiffwritName = new string(pszName);
        // "a" adds new pages after those already in the file, while "w" starts it empty.
        tiffwritFile = Tiff.Open(tiffwritName, (0 != bAppend) ? "a" : "w");
        return (null != tiffwritFile) ? 1 : 0;
    }

    internal static int tiffwritOpenDoc(int xdpi, int ydpi, int x0, int y0, int comp)
    {
        if (null == tiffwritFile)
        {
            return 0;
        }
        tiffwritXdpi = xdpi;
        tiffwritYdpi = ydpi;
        tiffwritComp = comp;
        tiffwritPage = 0;
        return 1;
    }

    internal static int tiffwritOpenPage(int w, int h, int flags)
    {
        if (null == tiffwritFile || w <= 0 || h <= 0)
        {
            return 0;
        }
        tiffwritW = w;
        tiffwritH = h;
        tiffwritRow = 0;
        Tiff t = tiffwritFile;
        t.SetField(TiffTag.IMAGEWIDTH, w);
        t.SetField(TiffTag.IMAGELENGTH, h);
        t.SetField(TiffTag.BITSPERSAMPLE, 1);
        t.SetField(TiffTag.SAMPLESPERPIXEL, 1);
        t.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
        t.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
        // Any value other than 1 or 2 leaves the page uncompressed.
        t.SetField(TiffTag.COMPRESSION, (2 == tiffwritComp) ? Compression.CCITTFAX4 :
                                        (1 == tiffwritComp) ? Compression.CCITTFAX3 : Compression.NONE);
        // The whole page goes into a single strip.
        t.SetField(TiffTag.ROWSPERSTRIP, h);
        t.SetField(TiffTag.XRESOLUTION, (float)tiffwritXdpi);
        t.SetField(TiffTag.YRESOLUTION, (float)tiffwritYdpi);
        t.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
        t.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
        // The page total is written as 0.
        t.SetField(TiffTag.PAGENUMBER, tiffwritPage, 0);
        return 1;
    }

    /* one row of (w+7)/8 bytes, set bits black */
    internal static unsafe int tiffwritAddRow(byte* row, int nbytes)
    {
        // Rows past the page height are refused.
        if (null == tiffwritFile || tiffwritRow >= tiffwritH)
        {
            return 0;
        }
        // For w=10 the buffer is 2 bytes; a shorter input leaves trailing bytes zero (white), and
        // a longer one is cut.
        byte[] b = new byte[(tiffwritW + 7) / 8];
        for (int i = 0; i < b.Length && i < nbytes; i++)
        {
            b[i] = row[i];
        }
        if (!tiffwritFile.WriteScanline(b, tiffwritRow))
        {
            return 0;
        }
        tiffwritRow++;
        return 1;
    }

    /* rows not added stay white */
    internal static int tiffwritClosePage()
    {
        if (null == tiffwritFile)
        {
            return 0;
        }
        byte[] b = new byte[(tiffwritW + 7) / 8];
        // Zero rows read as white under MINISWHITE; these writes' results are not checked.
        while (tiffwritRow < tiffwritH)
        {
            tiffwritFile.WriteScanline(b, tiffwritRow++);
        }
        // The count rises before the directory is written, so the next page gets the next number.
        tiffwritPage++;
        return tiffwritFile.WriteDirectory() ? 1 : 0;
    }

    internal static int tiffwritCloseDoc()
    {
        if (null == tiffwritFile)
        {
            return 0;
        }
        tiffwritFile.Flush();
        return 1;
    }

    internal static void tiffwritQuit()
    {
        if (null != tiffwritFile)
        {
            tiffwritFile.Close();
            tiffwritFile = null;
        }
    }

    /* a mono bitmap (cols wide, rows high, bpr bytes a row) to a one-page G4 TIFF */
    internal static unsafe int tiffwritBitmap(byte* bits, int cols, int bpr, int rows, int xdpi, int ydpi, sbyte* pszName)
    {
        int ok = (tiffwritInit(pszName, 1, 0) != 0 && tiffwritOpenDoc(xdpi, ydpi, 0, 0, 2) != 0 && tiffwritOpenPage(cols, rows, 0) != 0) ? 1 : 0;
        for (int y = 0; ok != 0 && y < rows; y++)
        {
            // bpr may exceed (cols+7)/8, since AddRow copies only the bytes the page width needs.
            ok = tiffwritAddRow(bits + y * bpr, bpr);
        }
        if (ok != 0)
        {
            ok = tiffwritClosePage();
            tiffwritCloseDoc();
        }
        // The file is closed whether or not the steps succeeded.
        tiffwritQuit();
        return ok;
    }
}
