/*
 * Converts TIFF or JPEG files into one PCL, PDF or XPS document. A caller sets the input and
 * output types, then either calls imgcvtConvert for a single file or calls imgcvtConvertNext any
 * number of times between imgcvtConvertBegin and imgcvtConvertFinish. cvtDocOpen allows only one
 * open document at a time. For each page, rows are read, fitted to the paper, turned into the
 * writer's row format and merged with the overlay before they reach the writer. The page, job and
 * error blocks are allocated once and reused for every page.
 */
using System.IO;

// The imgcvt driver (imgcvtInit/Test/SetInputType/SetOutputType/Convert/ConvertBegin/Next/Finish),
// the licence check asm and the paper table: the part's own logic, which no part holds. It runs the
// reader (tiffrd*) into the writer of the output type (pclw* / pdfw* / xpsw*) row by row, with the
// part's page-fit, paper-size, colour, dither, clip and overlay code.
internal unsafe partial class Module1
{
    /// <summary>
    /// Bits of the flags word given to Convert/ConvertBegin. cvtBegin keeps the word in cvtFlags
    /// for the page loop, and pclwOpen stores its own copy in the PCL context.
    /// </summary>
    private const uint FlagDuplex = 1U << 0;
    private const uint FlagDitherX2 = 1U << 7;
    private const uint FlagMacro = 1U << 15;
    private const uint FlagNoCompress = 1U << 16;
    private const uint FlagCompPcl4 = 1U << 17;
    private const uint FlagNoLang = 1U << 19;

    /// <summary>
    /// Searched in order for the first entry that is at least the needed resolution, so the list
    /// must stay ascending.
    /// </summary>
    private static readonly int[] pclResolutions = { 75, 100, 150, 200, 300, 600 };

    // paper sizes in 1/300 inch: letter (2), legal (3), A4 (4)
    private static readonly int[,] paperTable = { { 2, 2550, 3300 }, { 3, 2550, 4200 }, { 4, 2480, 3508 } };

    internal static uint cvtFlags;
    /// <summary>
    /// Allocated once when the type is initialised and never freed. imgcvtConvertPage clears
    /// cvtPage before each page, so no field carries over from the previous page.
    /// </summary>
    internal static imgWritePageInfoR* cvtPage = (imgWritePageInfoR*)malloc((uint)sizeof(imgWritePageInfoR));
    internal static jobR* cvtJob = (jobR*)malloc((uint)sizeof(jobR));
    internal static void* cvtCtx;
    /// <summary>
    /// Error text buffer shared with the reader and writers; cvtBegin empties it at the start of
    /// each document.
    /// </summary>
    internal static sbyte* cvtError = (sbyte*)malloc(4096U);

    /// <summary>
    /// The check runs only on the first call, and the method returns 1 whatever the check gave.
    /// Callers therefore test hf, which imgcvtConvert and imgcvtConvertBegin retry while it is 0.
    /// </summary>
    internal static int imgcvtInit()
    {
        if (0 == cvtInitDone)
        {
            asm();
            cvtInitDone = 1;
        }

        return 1;
    }

    /// <summary>
    /// Calls rcsvcStdTest with no strings and an options word of 0, keeps the result in hf and
    /// returns it.
    /// </summary>
    internal static int asm()
    {
        var opts = 0;
        hf = rcsvcStdTest(null, null, &opts);
        return hf;
    }

    /// <summary>
    /// _access mode 0 tests existence only, and a missing path returns 0 before the file is opened.
    /// The method returns 1 only when the header matches one of the two signatures.
    /// </summary>
    internal static int imgcvtTest(sbyte* szSrc, int* r_intype, int* r_bpresent)
    {
        *r_intype = 0;
        *r_bpresent = szSrc != null && 0 == _access(szSrc, 0) ? 1 : 0;
        if (0 == *r_bpresent) return 0;

        // A file shorter than four bytes leaves the rest of head at zero, so it matches neither
        // signature and gets type 0.
        var head = new byte[4];
        using (var f = File.OpenRead(new string(szSrc)))
            f.Read(head, 0, 4);

        // "II*\0" and "MM\0*" are the little- and big-endian TIFF headers; FF D8 FF is the JPEG
        // start-of-image marker followed by a marker byte.
        if ((head[0] == 0x49 && head[1] == 0x49 && head[2] == 42 && head[3] == 0) ||
            (head[0] == 0x4D && head[1] == 0x4D && head[2] == 0 && head[3] == 42))
            *r_intype = 1;
        else if (head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF)
            *r_intype = 2;

        return 0 != *r_intype ? 1 : 0;
    }

    /// <summary>
    /// Uses the same codes as imgcvtTest: 1 limits imgcvtConvertNext to TIFF files and 2 to JPEG
    /// files. Any other value is refused and the previous type is kept.
    /// </summary>
    internal static int imgcvtSetInputType(int intype)
    {
        if (1 != intype && 2 != intype) return 0;

        cvtInType = intype;
        return 1;
    }

    /// <summary>
    /// 0 selects PCL, 1 PDF and 2 XPS, matching the order every writer switch below uses.
    /// </summary>
    internal static int imgcvtSetOutputType(int outtype)
    {
        if (0 > outtype || 2 < outtype) return 0;

        cvtOutType = outtype;
        return 1;
    }

    // Convert and ConvertBegin refuse while the run-code check has not passed, as imgcvtSetId does;
    // Next and Finish refuse a document that was not begun.
    internal static int imgcvtConvert(sbyte* szSrc, sbyte* szDst, uint flags)
    {
        if (hf == 0 && asm() == 0) return 0;

        return cvtConvert(szSrc, szDst, flags);
    }

    internal static int imgcvtConvertBegin(sbyte* szDst, uint flags)
    {
        if (hf == 0 && asm() == 0) return 0;

        return cvtBegin(szDst, flags);
    }

    // The conversion behind the run-code check.
    internal static int cvtConvert(sbyte* szSrc, sbyte* szDst, uint flags)
    {
        // A missing source stops before any output file is created. After cvtBegin succeeds,
        // Finish always runs, even when pages fail, so cvtDocOpen is cleared. The result is Next's
        // only if Finish succeeds.
        int intype, present;
        imgcvtTest(szSrc, &intype, &present);
        if (0 == present || 0 == cvtBegin(szDst, flags)) return 0;

        var ok = imgcvtConvertNext(szSrc);
        return imgcvtConvertFinish() != 0 ? ok : 0;
    }

    internal static int cvtBegin(sbyte* szDst, uint flags)
    {
        imgcvtInit();
        // A second Begin before Finish returns 0 and leaves the open document untouched.
        if (0 != cvtDocOpen) return 0;

        cvtFlags = flags;
        *cvtError = 0;
        int ok;
        void* ctx = null;
        // Only pclwOpen hands back a context; for PDF and XPS, cvtCtx stays null.
        switch (cvtOutType)
        {
            case 0:
                ok = pclwOpen(szDst, flags, cvtError, &ctx);
                break;
            case 1:
                ok = pdfwOpen(szDst, cvtError);
                break;
            default:
                ok = xpswOpen(szDst, cvtError);
                break;
        }

        cvtCtx = ctx;
        cvtDocOpen = ok;
        // pclwOpen returns its context even when the file cannot be created, so a failed PCL open
        // is released here.
        if (0 == ok && 0 == cvtOutType) pclwClose(ctx);

        return ok;
    }

    internal static int imgcvtConvertNext(sbyte* szSrc)
    {
        int intype, present, npages;
        // Refused when no document is open, the file is missing or unrecognised, or an input type
        // is set and the file is of the other type.
        if (0 == cvtDocOpen || 0 == imgcvtTest(szSrc, &intype, &present) || (0 != cvtInType && cvtInType != intype))
            return 0;

        void* rdctx = null;
        if (0 == tiffrdOpen(szSrc, &npages, 0, &rdctx, cvtError)) return 0;

        var ok = 1;
        // Pages go out in order and the loop stops at the first failing page; the reader is closed
        // either way.
        for (var pg = 0; pg < npages && 0 != ok; pg++) ok = imgcvtConvertPage(pg);

        tiffrdClose(rdctx);
        return ok;
    }

    internal static int imgcvtConvertFinish()
    {
        if (0 == cvtDocOpen) return 0;

        switch (cvtOutType)
        {
            case 0:
                pclwEndDoc(cvtCtx);
                pclwClose(cvtCtx);
                break;
            case 1:
                pdfwClose(cvtCtx);
                break;
            default:
                xpswEndDoc(cvtCtx);
                xpswClose(cvtCtx);
                break;
        }

        imgolayQuit();
        rcsvcPgLimJobDone();
        cvtCtx = null;
        cvtDocOpen = 0;
        return 1;
    }

    internal static int imgcvtConvertPage(int pg)
    {
        var ppg = cvtPage;
        memset(ppg, 0, (uint)sizeof(imgWritePageInfoR));
        // Reads width (+852), height (+856) and resolution (+836) into the page block. Returns 0
        // for mono or 4 for colour; a negative value copies the reader's error text out.
        var ctype = tiffreadSetPage(pg, ppg);
        if (0 > ctype) return tiffrdFail();

        var width = *(int*)((int)ppg + 852);
        var height = *(int*)((int)ppg + 856);
        var res = *(int*)((int)ppg + 836);
        var dim = 1;
        if (0 == cvtOutType)
        {
            // For PCL, a colour page with FlagDitherX2 is dithered at twice the resolution. Each
            // source pixel becomes a 2x2 block, and each row is sent twice.
            if (0 != ctype && 0 != (cvtFlags & FlagDitherX2)) dim = 2;

            // Takes the first entry at or above res*dim, or an earlier one that resolutionNear
            // accepts, else 600. For example, 96 dpi with dim 1 gets 100 unless 75 is accepted as
            // near.
            var pclres = 600;
            foreach (var r in pclResolutions)
                if (res * dim <= r || 0 != resolutionNear(res * dim, res * dim, r))
                {
                    pclres = r;
                    break;
                }

            res = pclres;
        }

        // Colour ctype 4 becomes writer type 3 and mono stays 0. PCL always gets type 1, the 1-bit
        // rows built below.
        var outtype = 4 == ctype ? 3 : ctype;
        if (0 == cvtOutType) outtype = 1;

        *(int*)((int)ppg + 844) = width * dim;
        setPageSize7200(cvtJob, ppg);
        // The page size at +812/+816 is scaled from 1/7200 inch to pixels at res: 61200 at 300 dpi
        // gives 2550.
        var pagew = *(int*)((int)ppg + 812) * res / 7200;
        var pageh = *(int*)((int)ppg + 816) * res / 7200;
        int x = 0, y = 0, skipl, skipr, skipt, skipb;
        // do_dest_fit gives the origin on the page and the pixels to drop at each edge, with the
        // user offset converted from 1/100 inch to pixels.
        do_dest_fit(&x, pagew, 0, width * dim, 0, &skipl, &skipr, cvtOffsetX100 * res / 100);
        do_dest_fit(&y, pageh, 0, height * dim, 0, &skipt, &skipb, cvtOffsetY100 * res / 100);
        var outw = width * dim - skipl - skipr;
        var outh = height * dim - skipt - skipb;
        int bpp;
        bitsPerPixel(outtype, 0, &bpp);
        *(int*)((int)ppg + 832) = skipl;
        *(int*)((int)ppg + 872) = bpp;
        // A page clipped away entirely counts as done without starting a writer page.
        if (0 >= outw || 0 >= outh) return 1;

        int ok;
        switch (cvtOutType)
        {
            case 0:
                ok = pclwCanWrite(outtype) != 0 ? pclwStartPage(cvtCtx, ppg, x, y, outw, outh, res) : 0;
                break;
            case 1:
                ok = pdfwCanWrite(outtype) != 0 ? pdfwStartPage(ppg, outtype, x, y, outw, outh, pagew, pageh) : 0;
                break;
            default:
                ok = xpswStartPage(ppg, outtype, x, y, outw, outh, pagew, pageh);
                break;
        }

        // srcrow is sized for 24-bit pixels, which covers either ctype. dstrow holds 1 bit per
        // dithered pixel and errrow 1 byte, zeroed per page. Their addresses go to cvtJob
        // +16/+20/+24, the job that swapRedBlue, rgbRowToGray and ditherRow receive.
        var rowbytes = (width * 24 + 7) / 8;
        var srcrow = (byte*)malloc((uint)rowbytes + 8U);
        var dstrow = (byte*)malloc((uint)(width * dim + 7) / 8U + 8U);
        var errrow = (byte*)malloc((uint)(width * dim) + 8U);
        memset(errrow, 0, (uint)(width * dim) + 8U);
        *(int*)((int)cvtJob + 16) = (int)srcrow;
        *(int*)((int)cvtJob + 20) = (int)dstrow;
        *(int*)((int)cvtJob + 24) = (int)errrow;
        imgolayStartPage(bpp, 1 == outtype ? 1 : 0, outw, outh, res, res);
        var outbytes = (outw * bpp + 7) / 8;
        var rowinx = 0;
        // Every source row is read, including rows outside the visible band, so the reader stays
        // in step.
        for (var row = 0; row < height && 0 != ok; row++)
        {
            if (0 == tiffrdGetRow(null, srcrow, rowbytes))
            {
                ok = 0;
                break;
            }

            var p = srcrow;
            // For width 1000, this gives 125 bytes for mono and 3000 for colour.
            var n = (width * (0 == ctype ? 1 : 24) + 7) / 8;
            if (4 == ctype) swapRedBlue(cvtJob, ppg);

            if (0 == cvtOutType)
            {
                if (0 == ctype)
                {
                    // The reader gives 0 for black, while a set PCL raster bit prints, so mono
                    // rows are inverted.
                    for (var i = 0; i < n; i++) p[i] = (byte)~p[i];
                }
                else
                {
                    rgbRowToGray(cvtJob, ppg);
                    ditherRow(cvtJob, ppg, dim);
                    p = dstrow;
                    n = (width * dim + 7) / 8;
                }
            }

            // clipRowLeft drops the left pixels recorded at +832. Capping n to outbytes then drops
            // the right edge.
            clipRowLeft(ppg, &p, &n);
            if (n > outbytes) n = outbytes;

            for (var rep = 0; rep < dim && 0 != ok; rep++, rowinx++)
            {
                // rowinx counts output rows, dim per source row. With dim 2 and skipt 3, source
                // row 1 gives rows 2 (skipped) and 3, which is written as page row 0.
                if (rowinx < skipt || rowinx >= skipt + outh) continue;

                imgolayMergeRow(p, n, rowinx - skipt);
                switch (cvtOutType)
                {
                    case 0:
                        ok = pclwWriteRow(cvtCtx, p, n);
                        break;
                    case 1:
                        ok = pdfwWriteRow(p, n);
                        break;
                    default:
                        ok = xpswWriteRow(p, n);
                        break;
                }
            }
        }

        // Buffers are freed and the page counted even after a failed row.
        imgolayEndPage();
        free(errrow);
        free(dstrow);
        free(srcrow);
        rcsvcPgLimPageDone();
        return ok;
    }

    /// <summary>
    /// Returns 1 only for codes listed in paperTable.
    /// </summary>
    internal static int paperinfoListed(int paper)
    {
        for (var i = 0; i < paperTable.GetLength(0); i++)
            if (paperTable[i, 0] == paper) return 1;

        return 0;
    }

    internal static void paperinfoLookup(int paper, int bLandscape, int margin, int* rleft, int* rtop, int* rwidth,
        int* rheight)
    {
        // An unlisted paper code leaves the width and height outputs unchanged.
        for (var i = 0; i < paperTable.GetLength(0); i++)
            if (paperTable[i, 0] == paper)
            {
                *rwidth = paperTable[i, 1];
                *rheight = paperTable[i, 2];
            }
    }
}
