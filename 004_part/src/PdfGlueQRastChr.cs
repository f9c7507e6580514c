/*
 * Links the PDF writer, the help and viewer libraries and a raster character recogniser through
 * module-level state, and supplies the bitmap helpers that recogniser needs. Bitmaps hold 1 bit
 * per pixel in rows of bpr bytes with the leftmost pixel in the high bit, so pixel x is tested
 * with 0x80 >> (x & 7) in byte x >> 3. Region functions copy a rectangle into a freshly allocated,
 * tightly packed buffer, pass it to qrastchrTextOfBand or qrastchrOneChar and free it. The
 * recogniser's flags, widths and debug switch stay in statics between calls, and qrastchrInit and
 * qrastchrQuit bracket the amapmgr session. The PDF functions set mode and page-size fields before
 * rows or memory are streamed to pdfwPassBytes.
 */
using System;

using System.Security;
internal partial class Module1
{
    /// <summary>
    /// Translates an identifier by its offset from 1003: each listed case supplies a new identifier
    /// and empty or unlisted cases leave 0. Example: 1003 gives 1001 and 1062 gives 1002.
    /// </summary>
    internal static int htmlhelpXlate(int oldid)
    {
        int newid = 0;
        int tid;

        tid = oldid - 1003;
        switch (tid)
        {
            case 0:
                newid = 1001;
                break;
            case 1:
                newid = 1020;
                break;
            case 2:
                newid = 1021;
                break;
            case 3:
                break;
            case 4:
                newid = 1019;
                break;
            case 5:
                newid = 1024;
                break;
            case 6:
                newid = 1023;
                break;
            case 7:
                break;
            case 8:
                newid = 1017;
                break;
            case 9:
                newid = 1018;
                break;
            case 10:
                break;
            case 11:
                break;
            case 12:
                break;
            case 13:
                newid = 1014;
                break;
            case 14:
                newid = 1006;
                break;
            case 15:
                newid = 1009;
                break;
            case 16:
                newid = 1012;
                break;
            case 17:
                newid = 1010;
                break;
            case 18:
                break;
            case 19:
                newid = 1015;
                break;
            case 20:
                newid = 1016;
                break;
            case 21:
                break;
            case 22:
                newid = 1025;
                break;
            case 23:
                break;
            case 24:
                break;
            case 25:
                break;
            case 26:
                break;
            case 27:
                break;
            case 28:
                break;
            case 29:
                break;
            case 30:
                break;
            case 31:
                break;
            case 32:
                break;
            case 33:
                break;
            case 34:
                break;
            case 35:
                break;
            case 36:
                newid = 1026;
                break;
            case 37:
                break;
            case 38:
                break;
            case 39:
                break;
            case 40:
                break;
            case 41:
                break;
            case 42:
                break;
            case 43:
                break;
            case 44:
                newid = 1026;
                break;
            case 45:
                break;
            case 46:
                newid = 1008;
                break;
            case 47:
                newid = 1011;
                break;
            case 48:
                break;
            case 49:
                newid = 1013;
                break;
            case 50:
                newid = 1022;
                break;
            case 51:
                break;
            case 52:
                break;
            case 53:
                break;
            case 54:
                break;
            case 55:
                break;
            case 56:
                break;
            case 57:
                newid = 1005;
                break;
            case 58:
                newid = 1003;
                break;
            case 59:
                newid = 1002;
                break;
        }
        // Unmapped identifiers from 1 to 99 pass through unchanged and all other unmapped ones
        // give 0. Example: 50 gives 50, while 1006 (offset 3, an empty case) gives 0.
        if ((newid == 0) && ((oldid  > 0) && (oldid <100)))
        {
            newid = oldid;
        }
        return newid ;
    }

    internal static unsafe void htmlhelpUtilClose()
    {
        // cgn marks an open help session; WinHelpA runs only while it is set, and clearing it
        // makes further calls do nothing.
        if (cgn != 0)
        {
            WinHelpA(null, null, 2u, 0u);
            cgn = 0;
        }
    }
    /* htmlhelpUtilClose */

    /*
    **  Validates the size of a destination string buffer.
    */
    internal static unsafe int StringCchCopyA(
        sbyte* pszDest,
        UInt32 cchDest,
        UInt32 cchMax)
    {
        // pszDest is never written here; the result is 0 when cchDest lies in 1 to cchMax.
        // Example: cchDest 260 with cchMax 260 gives 0, cchDest 0 gives E_INVALIDARG.
        Int32 hr = 0;

        /*
        **  Length of the destination buffer must be at least 1 character and must
        **  be no greater than cchMax.
        */
        if ((cchDest == 0) || (cchDest > cchMax))
        {
            /* E_INVALIDARG */
            hr = unchecked((Int32)0x80070057);
        }
        return hr;
    }

    internal static unsafe int StringCchVPrintfA(
        sbyte* pszDest,
        UInt32 cchDest,
        UInt32* pcchNewDestLength,
        sbyte* pszFormat,
        sbyte* argList)
    {
        UInt32 len;
        Int32 iRet;
        Int32 rc = 0;

        /* Initialize */
        UInt32 tlen = 0;

        // One byte is held back for the terminator; cchDest must be at least 1, since 0 would wrap
        // len to the largest UInt32.
        len = cchDest - 1;

        /* Format the arguments into the buffer. */
        iRet = _vsnprintf(pszDest, len, pszFormat, argList);

        /*
        **  The destination is always NULL terminated so compute the
        **  new destination length and updated destination buffer parameters.
        */
        if (iRet < 0 || (UInt32)(iRet) > len)
        {
            /* point to the end of the destination string */
            pszDest += (Int32)(len);
            /* Null terminate the destination string */
            pszDest[0] = 0;
            // Example with cchDest 10, so len 9: 12 characters of output make _vsnprintf report a
            // negative count, the text is cut to 9 bytes, terminated at index 9, and the
            // insufficient-buffer HRESULT comes back with length 9.
            tlen = len;
            /* HRESULT for ERROR_INSUFFICIENT_BUFFER */
            rc = unchecked((Int32)0x8007007A);
        }
        else if (iRet == (Int32)len)
        {
            /* point to the end of the destination string */
            pszDest += (Int32)(len);
            /* Null terminate the destination string */
            pszDest[0] = 0;
            // Output of exactly len characters fills the buffer and _vsnprintf leaves no
            // terminator, so one is written at index len; the call still succeeds with length len.
            tlen = len;
        }
        else
        {
            // Shorter output, such as 5 characters, is already terminated and its length 5 is
            // reported.
            tlen = (UInt32)iRet;
        }

        // The length never counts the terminator and is reported only when the caller gives a
        // place for it.
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = tlen;
        }
        return rc;
    }

    internal static void p2alogSetLevel(Int32 level)
    {
        cho = level;
    }

    internal static unsafe void Pcl_Format_Barcode_Dispose(bcRectListR* pr)
    {
        if (pr != null)
        {
            // pr must come from malloc; null is accepted and ignored.
            free((void*)pr);
        }
    }
    /* Pcl_Format_Barcode_Dispose */

    /*
    **  Advance past a zero-terminated string, add its length to *pnw and
    **  report whether the total is still below mx.
    */
    internal static unsafe int pclAdvanceString(sbyte** pp, Int32* pnw, Int32 mx)
    {
        // *pp is left on the terminator, not past it, so the caller steps over it before the next
        // string.
        sbyte* pn = *pp;
        Int32 w = 0;

        while (pn[0] != '\0')
        {
            ++pn;
            ++w;
        }
        *pp = pn;
        *pnw = *pnw + w;

        Boolean ok;
        // Example: "abc" with *pnw 5 and mx 8 leaves *pnw at 8 and returns 0, since 8 is not below
        // 8.
        if (*pnw < mx)
        {
            ok = true;
        }
        else
        {
            ok = false;
        }
        return ok ? (1) : (0);
    }
    /*--utility functions-------------------*/

    internal static unsafe int PTC_Link(sbyte* pmsg)
    {
        // Stops the TIFF G4 work through pclTIFG4Stop and always reports 0, whatever pmsg holds.
        pclTIFG4Stop();
        return 0;
    }
    /* PTC_Link */

    /* PDF_DIRECT interface functions */
    internal static Int32 pdf_direct_init()
    {
        // Text mode is the default; the page limit ciw set by pdf_direct_set_page_limit, cix and
        // the stored page size are all reset before pdfwInit, whose result is returned.
        pdfDirectMode = eTPdf.E_PDF_TEXTMODE;
        ciw = 0;
        pclpdfClearPageSize();
        cix = 0;
        return pdfwInit();
    }
    /* pdf_direct_init */

    internal static Int32 pdf_direct_init_mode(eTPdf mode)
    {
        // Unlike pdf_direct_init, the page size from pclpdfSetPageSize is kept.
        pdfDirectMode = mode;
        ciw = 0;
        cix = 0;

        Int32 ok = pdfwInit();
        // pdfwTextMode(3) runs only after a successful pdfwInit, and never for
        // E_PDF_IMAGEMODEVECT.
        if ((ok != 0) && (pdfDirectMode != eTPdf.E_PDF_IMAGEMODEVECT))
        {
            pdfwTextMode(3);
        }
        return ok;
    }
    /* pdf_direct_init_mode */

    internal static void pdf_direct_set_page_limit(Int32 npages)
    {
        ciw = npages;
    }
    /* pdf_direct_set_page_limit */

    internal static void pcltfpdfSetPdfALevel(Int32 level)
    {
    }
    /* pcltfpdfSetPdfALevel */

    /* image compression functions */
    internal static unsafe void pclpdfCompressImage(byte* ptr, Int32 width, Int32 height, Int32* rsize, Int32 ncbits)
    {
        Int32 h;
        byte* p;

        // Packs rows of one byte per component into rows of tw bytes at ncbits per component, in
        // the same buffer. Example: width 10 at 1 bit gives tw (10 + 7) / 8 = 2, so *rsize is 2 *
        // height.
        Int32 tw = (width * ncbits + 7) / 8;
        *rsize = tw * height;
        p = ptr;
        // Source rows advance by width and packed rows by tw; with ncbits up to 8, tw is at most
        // width, so each packed row starts no later than its source row.
        for (h = height; h-- != 0; ptr += width, p += tw)
        {
            pclpdfPackComponents(ptr, p, width, tw, ncbits);
        }
    }
    /* pclpdfCompressImage */

    /*
    **  Decode PackBits-encoded rows: a count byte of 0 through 127 copies the
    **  next 1 through 128 bytes, a count byte of 129 through 255 repeats the
    **  next byte 257-n times, and 128 is a no-op.  Each decoded row is passed
    **  to the PDF writer.
    */
    internal static unsafe Int32 pclpdfPassPackBits(byte* ptr, Int32 width, Int32 height, Int32 ncbits)
    {
        Byte b;
        Byte* bptr, tptr;
        Int32 n, fail;
        Int32 nr, nt;

        // nr is the packed row length the writer receives; nt is the decoded length, one byte per
        // pixel below 8 bits, which is packed down to nr before writing.
        nr = (width * ncbits + 7) / 8;
        if (ncbits < 8)
        {
            nt = width;
        }
        else
        {
            nt = nr;
        }

        /* allocate the row buffer with room to spare */
        bptr = (Byte*)(malloc((UInt32)(nt + 256)));
        // The 256 spare bytes take the overshoot when a group of up to 128 bytes begins with fewer
        // bytes left in the row; such a row is then rejected by the count check.
        if (bptr == null)
        {
            return 0;
        }
        /* for (height rows) */
        while (height-- > 0)
        {
            tptr = bptr;
            n = nt;

            /* for (nbits) */
            while (n > 0)
            {
                // b is a Byte, so 127 + 1 becomes 128 without wrapping; a count byte of 128
                // matches neither branch and is simply consumed.
                b = ptr[0];
                ++ptr;

                /* 1 - 128 uncompressable bytes */
                if (b <= 127)
                {
                    /* b = number of bytes in group */
                    b++;
                    n -= b;

                    /* copy the strings */
                    while (b-- != 0)
                    {
                        tptr[0] = ptr[0];
                        ++tptr;
                        ++ptr;
                    }
                    /* 129 - 255 strings to be repeated */
                }
                else if (b >= 129)
                {
                    byte c;
                    /* c = byte to be repeated */
                    c = ptr[0];
                    ++ptr;

                    /* b = number of bytes in group */
                    b = (Byte)((257) - b);
                    // Example: count byte 255 repeats the next byte 257 - 255 = 2 times, and 129
                    // repeats it 128 times.
                    n -= b;

                    while (b-- != 0)
                    {
                        tptr[0] = c;
                        ++tptr;
                    }
                }
            }
            /* the row must decode to exactly nt bytes */
            if (n != 0)
            {
                // Example with nt 5: bytes 02 A B C FF D give 3 literal bytes and 2 copies of D,
                // so n reaches 0 and the row passes; FE in place of FF repeats D 3 times, n
                // becomes -1 and the whole pass returns 0.
                free((void*)bptr);
                return 0;
            }
            /* Restore BitsPerComponent data */
            if (ncbits < 8)
            {
                // Below 8 bits the decoded pixel bytes are packed in place to nr bytes.
                pclpdfPackComponents(
                      bptr,
                      /* src, dst */
                      bptr,
                      width,
                      nr,
                      ncbits);
            }

            /* write nr bytes */
            fail = pdfwPassBytes(bptr, nr);
            // pdfwPassBytes returns 0 on failure; the row buffer is freed on this path and on
            // every other exit.
            if (fail == 0)
            {
                /* pdfwPassBytes failed */
                free((void*)bptr);
                return 0;
            }
        }
        free((void*)bptr);
        return 1;
    }
    /* pclpdfPassPackBits */

    /* set/clear page size functions */
    internal static void pclpdfClearPageSize()
    {
        // Clearing drops only the valid flag, so the last stored sizes stay readable through
        // pclpdfGetPageDims.
        pclpdfPageSizeValid = 0;
    }
    /* pclpdfClearPageSize */

    internal static void pclpdfSetPageSize(Int32 dpi, Int32 w, Int32 h)
    {
        pclpdfPageDpi = dpi;
        pclpdfPageWidth = w;
        pclpdfPageHeight = h;
        pclpdfPageSizeValid = 1;
    }
    /* pclpdfSetPageSize */

    internal static void pclpdfSetPageSizeFalse()
    {
        pclpdfPageSizeValid = 0;
    }
    /* pclpdfSetPageSizeFalse */

    internal static unsafe Int32 pclpdfGetPageDims(Int32* rDpi, Int32* rWidth, Int32* rHeight)
    {
        *rDpi = pclpdfPageDpi;
        *rWidth = pclpdfPageWidth;
        *rHeight = pclpdfPageHeight;
        // The three values are always written, stale or not; only the returned flag tells whether
        // pclpdfSetPageSize has run since the last clear.
        return pclpdfPageSizeValid;
    }
    /*  pclpdfGetPageDims */

    internal static unsafe Int32 pclpdfTiffDecodeType(Int32 ctype, Int32* rok)
    {
        // Codes 2 and 3 give 0, 4 gives -1, 5 gives -2 and 32773 gives -3, each with *rok 1; code
        // 1, code 32771 and any other code set *rok to 0 and return 0, so a 0 result means nothing
        // without *rok.
        Int32 ok = 1, dtype = 0;

        switch (ctype)
        {
            default:
                {
                    ok = 0;
                    break;
                }

            case 1:
                {
                    ok = 0;
                    break;
                }

            case 2:
                {
                    dtype = 0;
                    break;
                }

            case 3:
                {
                    dtype = 0;
                    break;
                }

            case 4:
                {
                    dtype = -1;
                    break;
                }

            case 5:
                {
                    dtype = -2;
                    break;
                }

            case 32771:
                {
                    ok = 0;
                    break;
                }

            case 32773:
                {
                    dtype = -3;
                    break;
                }
        }
        *rok = ok;
        return dtype;
    }

    internal static unsafe Int32 pclpdfPassMemory(
        sbyte* pmem,
        Int32 nb)
    {
        Int32 nbw;
        Int32 ok = 1;

        // Memory is sent in pieces of at most 0x8000 bytes, stopping at the first failure.
        // Example: nb 70000 sends 32768, 32768 and 4464 bytes; a count of 0 or less sends nothing
        // and returns 1.
        while (ok != 0 && nb > 0)
        {
            if (nb > 0x8000)
            {
                nbw = 0x8000;
            }
            else
            {
                nbw = nb;
            }
            ok = pdfwPassBytes(pmem, nbw);
            nb = nb - nbw;
            pmem += nbw;
        }
        return ok;
    }

    internal static unsafe void tcbPdfToPtcCoords(
        tcbR* ptcb,
        tnxCallbackR* pTCB)
    {
        // Reads the callback block as 32-bit integers and writes the result as 16-bit values: x
        // and y less cis, then the orientation.
        short* pt = (short*)ptcb;
        Int32* pc = (Int32*)pTCB;

        /* point to x0, y0, orig in PDF coords */
        pt[0] = (short)((short)(pc[4]) - cis);
        // Like x, y is cut to 16 bits before cis is subtracted.
        pt[1] = (short)((short)(pc[5]) - cis);
        pt[2] = (short)(pc[7]);

        /* rotate once per side */
        for (Int32 i = 0; i < pc[9]; ++i)
        {
            // Each quarter turn maps (x, y) to (pc[2] - y, x) and advances the orientation modulo
            // 4, repeated pc[9] times. Example: pc[2] 100, point (10, 20) and orientation 0 become
            // (80, 10) and 1 after one turn.
            Int32 tx0 = pt[1];
            pt[1] = pt[0];
            pt[0] = (short)(pc[2] - tx0);
            pt[2] = (short)((pt[2] + 1) % 4);
        }
    }
    /* tcbPdfToPtcCoords */

    internal static unsafe void* GetFunctionAddress(
        HINSTANCE__* hD,
        sbyte* pszFxnName)
    {
        void* cp;

        // Null when hD exports no function of that name.
        void* fxnAdr = (void*)(GetProcAddress(hD, pszFxnName));
        cp = fxnAdr;
        return cp;
    }
    internal static unsafe Int32 LinkToPtCnvrt()
    {
        return LinkToPtCnvrtWithPath(null);
    }
    /* LinkToPtCnvrt */

    internal static unsafe Int32 LinkToPtCnvrtWithPath(sbyte* fullpath)
    {
        return ptcnvrtLoad(fullpath, null);
    }
    /* LinkToPtCnvrtWithPath */

    internal static unsafe void* pclDibOffset(
        void* hDib,
        Int32 xoset,
        Int32 yoset)
    {
        return null;
    }

    /* Determine if the viewer has htmlhelp support */
    internal static unsafe Int32 PtcHasHtmlHelp()
    {
        return coz != null ? (1) : (0);
    }

    /* PtcHasHtmlHelp */

    /*
    **  Unlink functions from ptviewer.dll
    */
    internal static unsafe void UnlinkFromPtViewer()
    {
        // The library is freed once and its handle cleared, then every linked field is zeroed; csj
        // is the one VerifyLinkPtViewer tests, so the next verify links the library again.
        if (ctm != null)
        {
            FreeLibrary(ctm);
            ctm = null ;
        }
        csj = 0;
        cth = 0;
        csq = 0;
        csh = 0;
        csl = 0;
        cso = 0;
        cta = 0;
        ctj = 0;
        csy = 0;
        csi = 0;
        csm = 0;
        csn = 0;
        cst = 0;
        ctn = 0;
        csk = 0;
        csu = 0;
        ctk = 0;
        ctl = 0;
        csz = 0;
        csp = 0;
        csv = 0;
        css = 0;
        ctc = 0;
        cti = 0;
        cte = 0;
        ctf = 0;
        ctb = 0;
        csr = 0;
        csx = 0;
        ctg = 0;
        csw = 0;
        ctd = 0;
    }
    /* UnlinkFromPtViewer */

    internal static Int32 VerifyLinkPtViewer()
    {
        bool wasOffline = false;

        // csj serves as the linked marker: when it is 0 LinkToPtViewer is tried and 0 comes back
        // only if that fails, while an already linked viewer gives 1 with no work.
        if (csj == 0)
        {
            if (LinkToPtViewer() == 0)
            {
                wasOffline = true;
            }
        }
        return wasOffline ? (0) : (1);
    }
    /* VerifyLinkPtViewer */

    internal static void PwlHalt(
        Int32 dummy)
    {

        return;
    }
    /* PwlHalt() */

    internal static unsafe void* htmlhelpCreateViewWindow(sbyte* szName)
    {
        void* rr = null;

        return rr;
    }
    /* htmlhelpCreateViewWindow */

    internal static unsafe void htmlhelpExecute(
        void* hData,
        Int32 i1,
        Int32 i2)
    {

        return;
    }
    /* htmlhelpExecute */

    internal static unsafe void* htmlhelpInitHelpFile(sbyte* szName)
    {
        void* rr = null;

        return rr;
    }
    /* htmlhelpInitHelpFile */

    internal static unsafe Int32 pteventsVfyInstalled(sbyte* pszDir)
    {
        Int32 ok;

        // Installs only when the test finds nothing installed; the result is then the install's
        // own.
        if (pteventsTestInstalled() != 0)
        {
            ok = 1;
        }
        else
        {
            ok = pteventsInstall(pszDir);
        }
        return ok;
    }
    /* pteventsVfyInstalled */

    internal static unsafe Int32 qrastchrInit(sbyte* pszAMP)
    {
        // The seen and miss counters restart with each init, and the init flag takes amapmgrInit's
        // result, which qrastchrQuit tests before calling amapmgrQuit.
        qrastchrSeenCount = 0;
        qrastchrMissCount = 0;
        qrastchrInited = (Int32)(amapmgrInit(pszAMP));
        return qrastchrInited;
    }

    internal static void qrastchrQuit()
    {
        // Each part is shut only if it was started, so qrastchrQuit may run twice or without a
        // prior init.
        if (qrastchrInited != 0)
        {
            amapmgrQuit();
            qrastchrInited = 0;
        }
        if (qrastchrDebugOn != 0)
        {
            amapoutClose();
            qrastchrDebugOn = 0;
        }
    }
    /* qrastchrQuit */

    /* return 0 if not initialized, 1 if yes */
    internal static Int32 qrastchrIsInit()
    {
        return qrastchrInited;
    }

    internal static unsafe void qrastchrSetDebug(sbyte* pszPCL, Int32 bAppend)
    {
        qrastchrDebugOn = 1;
        // cud restarts at 0 and debug output is opened on pszPCL with the argument 1 and bAppend.
        cud = 0;

        amapoutInit(pszPCL, 1, bAppend);
    }

    internal static void qrastchrSuspendDebug()
    {
        // Suspend and resume do not nest: a second suspend saves the already cleared flag, so the
        // following resume leaves debug output off.
        qrastchrDebugSaved = qrastchrDebugOn;
        qrastchrDebugOn = 0;
    }
    /* qrastchrSuspendDebug */

    internal static void qrastchrResumeDebug()
    {
        qrastchrDebugOn = qrastchrDebugSaved;
    }
    /* qrastchrResumeDebug */

    internal static void qrastchrSetSpaceWidth(Int32 pixwidth)
    {
        qrastchrSpaceWidth = pixwidth;
    }
    /* qrastchrSetSpaceWidth */

    internal static void qrastchrSetSpaceWidthPad(Int32 pixwidth)
    {
        qrastchrSpacePad = pixwidth;
    }
    /* qrastchrSetSpaceWidthPad */

    internal static void qrastchrSetRastFitWidth(Int32 pixwidth)
    {
        qrastchrFitWidth = (Int32)pixwidth;
    }
    /* qrastchrSetRastFitWidth */

    internal static Int32 qrastchrGetSpaceWidth()
    {
        return qrastchrSpaceWidth;
    }
    /* qrastchrGetSpaceWidth */

    internal static Int32 qrastchrGetSpaceWidthPad()
    {
        return qrastchrSpacePad;
    }
    /* qrastchrGetSpaceWidthPad */

    internal static Int32 qrastchrGetRastFitWidth()
    {
        return qrastchrFitWidth;
    }
    /* qrastchrGetRastFitWidth */

    /*
    **  Get characters from bitmap; write them to pDst
    */
    internal static unsafe Int32 qrastchrGetTextFromBitmap(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 y,
        Int32 h,
        Int32 dpi,
        sbyte* pDst,
        Int32 maxchrs)
    {
        // The band starts y rows into the bitmap and spans h rows at full width pw; one place in
        // pDst is held back from maxchrs.
        byte* pch = pb + (Int32)(y * bpr);
        return qrastchrTextOfBand(
                   pw,
                   h,
                   bpr,
                   pch,
                   pDst,
                   maxchrs - 1,
                   dpi);
    }
    /*
    **  qrastchrGetTextFromBitmap
    */

    /*
    **  Extract subregion from bitmap; return a pointer to newly allocated memory;
    **  caller must free.
    */
    internal static unsafe byte* qrastchrExtractRegion(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 y,
        Int32 h,
        Int32 x,
        Int32 ncols)
    {
        byte* rtn;

        /* If region is out of bounds, error return */
        if (y + h > ph || x + ncols > pw)
        {
            // A region reaching past row ph or column pw gives null in place of a copy.
            rtn = null;
        }
        else
        {
            byte* m;    /* Destination row             */
            byte* t;    /* Destination pixel block     */
            byte* p;    /* Source address              */
            Int32 b, i;
            Int32 ri;   /* bytes per row in a region   */
            Int32 nfull;/* whole bytes per row         */
            Int32 shift;
            Int32 lb;
            byte mask;

            // pb moves to the byte holding column x of row y; shift is x's bit position within
            // that byte.
            pb += (Int32)((bpr * y) + (x >> 3));
            ri = (Int32)((ncols + 7) / 8);

            /* generate a byte for masking the end of a row */
            if ((ncols & 0x00000007) != 0x00000000)
            {
                // Keeps the ncols % 8 leftmost bits of the last partial byte. Example: ncols 13
                // gives 255 << 3, cut to 0xF8, so 5 pixels are kept and nfull is 1.
                mask = (Byte)(255 << (8 - (ncols & 0x00000007)));
            }
            else
            {
                mask = 0x00;
            }
            nfull = ncols >> 3;

            // Three times the region plus 8 bytes for each row and one more, the same work size
            // qrastchrBmpText gives qrastchrTextOfPacked; zeroing it leaves the spare area and the
            // cut-off bits clear.
            lb = (ri * h * 3) + ((h + 1) * 2 * 4);
            rtn = (byte*)(malloc((UInt32)lb));
            if (rtn != null)
            {
                memset((void*)rtn, 0, (UInt32)lb);
                shift = x & 0x07;
                m = rtn;
                if (shift != 0)
                {
                    /* extract pixel data across byte boundaries */
                    for (b = 0; b < h; ++b, m += ri, pb += bpr)
                    {
                        // Unaligned regions join two source bytes per output byte. Example: x 3
                        // gives shift 3, so each byte is (p[0] << 3) | (p[1] >> 5), moving column
                        // 3 to the high bit.
                        p = pb;
                        t = m;
                        for (i = 0; i < nfull; ++i, ++t, ++p)
                        {
                            *t = (Byte)((*p << shift) | (p[1] >> (8 - shift)));
                        }
                        /* mask the end of the row */
                        if (mask != 0)
                        {
                            *t = (Byte)(((*p << shift) | (p[1] >> (8 - shift))) & mask);
                        }
                    }
                }
                else /* efficiency for maximally aligned */
                {
                    // A byte-aligned x lets whole bytes be copied, with only the last one masked.
                    for (b = 0; b < h; ++b, m += ri, pb += bpr)
                    {
                        p = pb;
                        t = m;
                        for (i = 0; i < nfull; ++i)
                        {
                            *t++ = *p++;
                        }
                        if (mask != 0)
                        {
                            *t = (Byte)(*p & mask);
                        }
                    }
                }
            }
        }

        // The copy has rows of (ncols + 7) / 8 bytes and the caller frees it, for example with
        // qrastchrFreeBitmap.
        return rtn;
    }

    /*
    **  Get characters from bitmap rectangle; write them to pDst
    **
    **      When bOne is set, xmargin columns at the left and right edges and
    **      ymargin rows at the top and bottom are cleared first.
    */
    internal static unsafe Int32 qrastchrGetTextFromBMRect(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 y,
        Int32 h,
        Int32 x,
        Int32 ncols,
        Int32 dpi,
        sbyte* pDst,
        Int32 maxchrs,
        Int32 bOne,
        Int32 xmargin,
        Int32 ymargin)
    {
        byte* p, m;
        Int32 ok, j, bpr2, i;

        // A failed extraction, whether out of range or out of memory, returns 0 without
        // recognising anything.
        m = qrastchrExtractRegion(pb, pw, ph, bpr, y, h, x, ncols);

        if (m == null)
        {
            ok = 0;
        }
        else
        {
            // bpr2 equals the row length of the extracted copy.
            bpr2 = (Int32)(((ncols + 7) / 8));
            if (bOne != 0)
            {
                if (xmargin != 0 || ymargin != 0)
                {
                    /* clear left and right */
                    p = m;
                    // Example: ncols 20 and xmargin 2 clear columns 0, 1, 18 and 19 of every row;
                    // the top and bottom margins below are cleared as whole rows of bpr2 bytes.
                    for (j = 0; j < h; ++j, p += bpr2)
                    {
                        for (i = 0; i < xmargin; ++i)
                        {
                            p[i >> 3] = (Byte)(p[i >> 3] & ~(0x80 >> (i & 0x07)));
                        }
                        for (i = ncols - xmargin; i < ncols; ++i)
                        {
                            p[i >> 3] = (Byte)(p[i >> 3] & ~(0x80 >> (i & 0x07)));
                        }
                    }

                    /* clear top */
                    for (j = 0; j < ymargin; ++j)
                    {
                        p = m + (j * bpr2);
                        for (i = 0; i < bpr2; ++i)
                        {
                            *p = 0x00;
                            ++p;
                        }
                    }
                    /* clear bottom */
                    for (j = h - ymargin; j < h; ++j)
                    {
                        p = m + (j * bpr2);
                        for (i = 0; i < bpr2; ++i)
                        {
                            *p = 0x00;
                            ++p;
                        }
                    }
                }
            }

            // With bOne a single character goes to qrastchrOneChar; otherwise the band goes to
            // qrastchrTextOfBand with one place in pDst held back. The copy is freed either way.
            ok = (bOne != 0) ? qrastchrOneChar(ncols, h, bpr2, m, pDst, 1, dpi) :
                                    qrastchrTextOfBand(
                                        ncols,
                                        h,
                                        bpr2,
                                        m,
                                        pDst,
                                        maxchrs - 1,
                                        dpi);

            free(m);
        }

        return (Int32)(ok);
    }
    /* qrastchrGetTextFromBMRect */

    /* orientation fx - rotation 90 degree - clockwise */
    internal static unsafe void qrastchrRotate90(
        byte* pmap,
        Int32* pw,
        Int32* ph)
    {
        Int32 i, j, w, h, w8, h8, lb;
        byte* ptmp;

        w = (Int32)(*pw);
        h = (Int32)(*ph);
        if (w <= 0 || h <= 0)
        {
            return;
        }

        // Input rows are w8 bytes; the turned map has w rows of h8 bytes each.
        w8 = ((w + 7) >> 3);
        h8 = ((h + 7) >> 3);

        lb = (Int32)(h8 * w);
        /* the turned map must fit in the map's own w8 * h bytes; else it is left as it is */
        if (lb > w8 * h)
        {
            // Example: w 20 and h 10 need 2 * 20 = 40 bytes but hold only 3 * 10 = 30, so the map
            // stays as it was; w 10 and h 20 need 30 of 40 and are turned.
            return;
        }

        ptmp = (Byte*)(malloc((UInt32)lb));
        if (ptmp == null)
        {
            return;
        }

        memset((void*)ptmp, 0, (UInt32)lb);

        for (i = 0; i < w; i++)
        {
            for (j = 0; j < h; j++)
            {
                Int32 xs, ys;
                // Output row i, column j takes the input pixel at column w - 1 - i, row j, so the
                // input's top-right pixel becomes the output's top-left and its top-left ends at
                // the bottom-left.
                xs = (Int32)((w - 1) - i);
                ys = (Int32)(j);

                if ((pmap[(((ys * w8) + (xs >> 3)))] & (0x80 >> ((xs) & 0x07))) != 0)
                {
                    ptmp[(i * h8 + (j >> 3))] |= (byte)((Byte)(((Int32)((Byte)(0x80))) >> (((Int32)(j)) & 0x07)));
                }
            }
        }

        // The result overwrites the start of pmap and the sizes are swapped; bytes past lb keep
        // their old contents.
        memcpy((void*)pmap, (void*)ptmp, (UInt32)lb);
        free((void*)ptmp);

        *pw = (Int32)(h);
        *ph = (Int32)(w);
    }
    /* qrastchrRotate90 */

    /*
    **  Free a bitmap allocated by the region functions
    */
    internal static unsafe void qrastchrFreeBitmap(byte* pb)
    {
        if (pb != null)
        {
            free((void*)pb);
        }
    }
    /*
    **  qrastchrFreeBitmap
    */

    /*
    **  Find the next row that contains ANY marks
    */
    internal static unsafe Int32 qrastchrGetFirstMarkedRow(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 y,
        Int32 * ry)
    {
        Int32 y2;

        // Rows are scanned from y to ph - 1; on a find *ry gets the row and 1 is returned,
        // otherwise 0 with *ry untouched, and a start at or past ph returns 0 at once. The
        // blank-row, range and column searches below work the same way.
        for (y2 = y; y2 < ph; ++y2)
        {
            if (is_row_blank(pb, pw, ph, bpr, y2) == 0)
            {
                break;
            }
        }
        if (y2 < (Int32)(ph))
        {
            Int32 ok = 1;

            /* set outgoing pointer */
            *ry = (Int32)(y2);
            return (Int32)(ok);
        }
        else
        {
            return 0;
        }
    }
    /*
    **  qrastchrGetFirstMarkedRow
    **
    **  Find the next row that contains ONLY blanks
    */
    internal static unsafe Int32 qrastchrGetFirstBlankRow(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 y,
        Int32 * ry)
    {
        Int32 y2;

        for (y2 = y; y2 < ph; ++y2)
        {
            if (is_row_blank(pb, pw, ph, bpr, y2) != 0)
            {
                break;
            }
        }
        if (y2 < (Int32)(ph))
        {
            Int32 ok = 1;

            *ry = (Int32)(y2);
            return (Int32)(ok);
        }
        else
        {
            return 0;
        }
    }
    /*
    **  qrastchrGetFirstBlankRow
    **
    **  Find the next blank ROW in a region of a bitmap
    */
    internal static unsafe Int32 qrastchrGetFirstBlankRowRng(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 x,
        Int32 w,
        Int32 y,
        Int32 * ry)
    {
        Int32 y2;

        for (y2 = y; y2 < ph; ++y2)
        {
            // isRunClear looks only at the w pixels from column x, so marks elsewhere in the row
            // do not count.
            if (isRunClear(pb, pw, ph, bpr, y2, x, w) != 0)
            {
                break;
            }
        }
        if (y2 < (Int32)(ph))
        {
            Int32 ok = 1;

            *ry = (Int32)(y2);
            return (Int32)(ok);
        }
        else
        {
            return 0;
        }
    }
    /*
    **  qrastchrGetFirstBlankRowRng
    */

    /*
    **  Find the next marked ROW in a region of a bitmap
    */
    internal static unsafe Int32 qrastchrGetFirstMarkedRowRng(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 x,
        Int32 w,
        Int32 y,
        Int32 * ry)
    {
        Int32 y2;

        for (y2 = y; y2 < ph; ++y2)
        {
            if (isRunClear(pb, pw, ph, bpr, y2, x, w) == 0)
            {
                break;
            }
        }
        if (y2 < (Int32)(ph))
        {
            Int32 ok = 1;
            *ry = (Int32)(y2);
            return (Int32)(ok);
        }
        else
        {
            return 0;
        }
    }
    /*
    **  qrastchrGetFirstMarkedRowRng
    */

    /*
    **  Find the next marked COLUMN in a bitmap
    */
    internal static unsafe Int32 qrastchrGetFirstMarkedCol(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 x,
        Int32 * rx)
    {
        Int32 x2;

        for (x2 = x; x2 < pw; ++x2)
        {
            // Columns from x to pw - 1 are tested with is_col_blank in the same way.
            if (is_col_blank(pb, pw, ph, bpr, x2) == 0)
            {
                break;
            }
        }
        if (x2 < (Int32)(pw))
        {
            Int32 ok = 1;
            /* set outgoing pointer */
            *rx = (Int32)(x2);
            return (Int32)(ok);
        }
        else
        {
            return 0;
        }
    }
    /*
    **  qrastchrGetFirstMarkedCol
    **
    **  Find the next blank COLUMN in a bitmap
    */
    internal static unsafe Int32 qrastchrGetFirstBlankCol(
        byte* pb,
        Int32 pw,
        Int32 ph,
        Int32 bpr,
        Int32 x,
        Int32 * rx)
    {
        Int32 x2;

        for (x2 = x; x2 < pw; ++x2)
        {
            if (is_col_blank(pb, pw, ph, bpr, x2) != 0)
            {
                break;
            }
        }
        if (x2 < (Int32)(pw))
        {
            Int32 ok = 1;
            /* set outgoing pointer */
            *rx = (Int32)(x2);

            return (Int32)(ok);
        }
        else
        {
            return 0;
        }
    }
    internal static unsafe void qrastchrGetStats(
        Int32* rSeen,
        Int32* rUnrec,
        Int32 bReset)
    {
        *rSeen = (Int32)(qrastchrSeenCount);
        *rUnrec = qrastchrMissCount;
        // Both counters are copied out before the optional reset, so the caller receives the
        // totals from before they are zeroed.
        if (bReset != 0)
        {
            qrastchrSeenCount = 0;
            qrastchrMissCount = 0;
        }
    }

    internal static void qrastchrSetFlags(Int32 flagmask)
    {
        qrastchrFlags = flagmask;
    }
    /* qrastchrSetFlags */

    internal static Int32 qrastchrGetFlags()
    {
        return qrastchrFlags;
    }
    /* qrastchrGetFlags */

    /*
    **  Copy the bitmap rows into a work buffer and get the characters from it
    */
    internal static unsafe Int32 qrastchrBmpText(
        /* pointer to bitmap */
        byte* pbits,
        /* in INTERNAL format */
        Int32 w,
        Int32 h,

        /* in pixels */
        Int32 bpr,
        /* in bytes */
        Int32 dpi,

        /* in pixels/inch */
        sbyte* pDst,

        /* size of receiving buffer */
        Int32 nMax)
    {

        byte* p, q;
        Int32 i, j, nq, ww8, hh8, lb, ltmp, ok;
        Int32 save_cug;
        byte* ptmp;

        // One place is held back for the terminator; a zero size stays 0.
        if (nMax != 0)
        {
            nMax -= 1;
        }
        else
        {
            nMax = 0;
        }

        ww8 = (Int32)w;
        hh8 = (Int32)h;
        /* size in bytes */
        nq = ((ww8 + 7) >> 3);
        // Rows are repacked to nq bytes, dropping bpr - nq padding bytes each. Example: w 50 and
        // bpr 8 keep 7 bytes per row and skip 1.
        lb = (Int32)((hh8) * (nq));

        // The same work size qrastchrExtractRegion uses: three copies of the bitmap plus 8 bytes
        // per row and one more.
        ltmp = (lb * 3) + (((hh8 + 1) << 1) * 4);
        ptmp = (byte*)(malloc((UInt32)ltmp));
        if (ptmp == null)
        {
            return 0;
        }

        memset((void*)ptmp, 0, (UInt32)ltmp);

        p = pbits;
        q = ptmp;

        for (j = 0; j < h; j++)
        {
            for (i = 0; i < nq; i++)
            {
                *q++ = *p++;
            }
            for (; i < bpr; i++)
            {
                ++p;
            }
        }

        // The caller's flags are swapped for a fixed set while qrastchrTextOfPacked runs; no
        // return lies between, so they are always restored.
        save_cug = qrastchrFlags;
        qrastchrFlags = 16384 + 8192 + 128 + 64;

        ok = qrastchrTextOfPacked(
                 ww8,
                 hh8,
                 ptmp,
                 pDst,
                 nMax
                 , dpi);

        qrastchrFlags = save_cug;
        free((void*)ptmp);

        return (Int32)(ok);
    }

    internal static unsafe void qrastchrCopyBits(
        byte* psrc,
        Int32 x,
        Int32 w,
        byte* pdst)
    {
        Int32 i;
        for (i = (Int32)0; i < w; ++i)
        {
            // ORs pixels x to x + w - 1 of psrc into pixels 0 to w - 1 of pdst and never clears
            // one, so pdst must start zeroed for a plain copy. Example: x 5 and w 3 carry bits
            // 0x04, 0x02 and 0x01 of source byte 0 to 0x80, 0x40 and 0x20.
            if ((psrc[(((((Int32)(x + i))) >> (3)))] & (0x80 >> ((((Int32)(x + i))) % 8))) != 0)
            {
                {
                    pdst[(((((Int32)(i))) >> (3))) ] |= ((Byte)(((Int32)((Byte)(0x80))) >> (((Int32)(i)) % 8))) ;
                }
            }
        }
    }

    /*
    **  Return TRUE when no pixel of the range is marked; with flag 0x2000 a
    **  single marked pixel is tolerated unless its right, upper or lower
    **  neighbour is marked too.
    */
    internal static unsafe Int32 qrastchrIsRangeClear(
        byte* psrc,
        Int32 bpr,
        Int32 y,
        Int32 x,
        Int32 w,
        Int32 rows)
    {
        byte* p, q, r;
        Int32 i;

        // p points at the byte holding column x of row y, after which x is reduced to a bit offset
        // within it; with flag 0x2000, q and r point at the same column in the rows above and
        // below when those lie within 0 to rows - 1.
        p = psrc + ((y * bpr) + (x / 8));
        q = null;
        r = null;
        if ((qrastchrFlags & 0x00002000) != 0)
        {
            q = (y > 0) ? (psrc + (((y - 1) * bpr) + (x / 8))) : null;
            r = (y < (Int32)(rows - 1)) ? (psrc + (((y + 1) * bpr) + (x / 8))) : null;
        }
        x = x % 8;

        if ((qrastchrFlags & 0x00002000) != 0)
        {
            for (i = 0; i < w; ++i)
            {
                if ((p[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0)
                {
                    // Example in the tolerant mode with clear rows around: w 4 with pixels 0100
                    // gives 1, while 0110 gives 0 because the marked pixel's right neighbour is
                    // marked. The last pixel of the range has no right neighbour tested.
                    if (((i + 1) < w) &&
                           ((p[(x + i + 1) / 8] & (0x80 >> ((x + i + 1) % 8))) != 0))
                    {
                        return 0;
                    }
                    if (q != null &&
                           ((q[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0))
                    {
                        return 0;
                    }
                    if (r != null &&
                           ((r[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0))
                    {
                        return 0;
                    }
                }
            }
        }
        else
        {
            /* one marked pixel invalidates match */
            for (i = 0; i < w; ++i)
            {
                if ((p[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0)
                {
                    return 0;
                }
            }
        }
        return 1;
    }

    /*
    **  Like qrastchrIsRangeClear, but with flag 0x01000000 and a pdc bitmap,
    **  pixels that are also marked in pdc are ignored.
    */
    internal static unsafe Int32 qrastchrIsRangeClearMasked(
        byte* psrc,
        Int32 bpr,
        Int32 y,
        Int32 x,
        Int32 w,
        Int32 rows,
        byte* pdc)
    {
        byte* p, q, r;
        Int32 i;

        if ((0 == (qrastchrFlags & 0x01000000)) || (pdc == null))
        {
            return qrastchrIsRangeClear(
                       psrc,
                       bpr,
                       y,
                       x,
                       w,
                       rows);
        }

        byte* p2;

        p = psrc + ((y * bpr) + (x / 8));
        // pdc is addressed with the same bpr and offsets as psrc, so it must share its layout.
        p2 = pdc + ((y * bpr) + (x / 8));
        q = null;
        r = null;
        if ((qrastchrFlags & 0x00002000) != 0)
        {
            q = (y > 0) ? (psrc + (((y - 1) * bpr) + (x / 8))) : null;
            r = (y < (Int32)(rows - 1)) ? (psrc + (((y + 1) * bpr) + (x / 8))) : null;
        }
        x = x % 8;

        if ((qrastchrFlags & 0x00002000) != 0)
        {
            for (i = 0; i < w; ++i)
            {
                if (((p[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0) &&
                    (0 == (p2[(x + i) / 8] & (0x80 >> ((x + i) % 8)))))
                {
                    if ((i + 1) < w &&
                           ((p[(x + i + 1) / 8] & (0x80 >> ((x + i + 1) % 8))) != 0)
                           &&
                           (0 == (p2[(x + i + 1) / 8] & (0x80 >> ((x + i + 1) % 8)))))
                    {
                        return 0;
                    }

                    // The rows above and below are tested in psrc alone, so a neighbour also
                    // marked in pdc still makes the range not clear.
                    if (q != null &&
                        ((q[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0))
                    {
                        return 0;
                    }

                    if (r != null &&
                        ((r[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0))
                    {
                        return 0;
                    }
                }
            }
        }
        else
        {        /* one marked pixel invalidates match */
            for (i = 0; i < w; ++i)
            {
                if (((p[(x + i) / 8] & (0x80 >> ((x + i) % 8))) != 0) &&
                    (0 == (p2[(x + i) / 8] & (0x80 >> ((x + i) % 8)))))
                {
                    return 0;
                }
            }
        }
        return 1;
    }

    /*
    **  Clear extra bits from each bitmap row after its end
    */
    internal static unsafe void qrastchrClearRowTails(
        byte* pa,
        Int32 cols,
        Int32 lesscol,
        Int32 rows)
    {
        Int32 i, j, eb;
        byte mask;

        // Starts at the byte holding column lesscol, 16 bytes further into pa; each row is j bytes
        // long.
        pa += (lesscol >> 3) + 16;
        /* width of scanline in bytes (must be equal to destination) */
        j = (Int32)((Int32)(((cols + 7)) >> (3)));
        /* mask for partial clearing */
        mask = (Byte)(~((Int32)((Byte)(((Int32)(255)) >> (lesscol & 0x07)))));
        // Example: lesscol 13 gives 255 >> 5 = 7 and mask 0xF8, keeping columns 8 to 12 of that
        // byte; with cols 32, so j is 4, bytes 2 and 3 of each row are then zeroed. A lesscol that
        // is a multiple of 8 gives mask 0 and clears the whole byte.
        while (rows-- != 0)
        {
            i = 1;
            /* clear extra columns (may be no partial byte) */
            pa[0] = (Byte)((Byte)(((Byte)(pa[0])) & ((Byte)(mask))));
            /* clear remaining bytes */
            while (i < (eb = (j - (lesscol >> 3))))
            {
                pa[i] = (byte)0x00;
                ++i;
            }
            pa += (Int32)(j);
        }
    }
}
