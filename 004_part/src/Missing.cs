#pragma warning disable
using System;
using System.Runtime.InteropServices;

/*
** The part's own functions that no file holds, written from their callers. Libraries the code loads
** at run time (ptviewer, netsmtp, print2all, PTQRCode, PtCnvrt, zumbox, PDFlib) are outside code:
** their links fail here and the callers' own failure paths run.
*/
internal unsafe partial class Module1
{
    /*--PDF glue----------------------------------------------------------*/

    /*
    **  Pack a row of one-byte components into ncbits bits per component
    **  (1, 2 or 4), high bits first; src and dst may be the same buffer.
    */
    internal static unsafe void gjr(byte* src, byte* dst, Int32 w, Int32 tw, Int32 ncbits)
    {
        Int32 i, nbit = 0;
        Int32 acc = 0, mask = (1 << ncbits) - 1;
        byte* d = dst;

        for (i = 0; i < w; ++i)
        {
            acc = (acc << ncbits) | (src[i] & mask);
            nbit += ncbits;
            if (nbit == 8)
            {
                *d++ = (byte)acc;
                acc = 0;
                nbit = 0;
            }
        }
        if (nbit != 0)
        {
            *d++ = (byte)(acc << (8 - nbit));
        }
        while (d < dst + tw)
        {
            *d++ = 0;
        }
    }

    /*--outside libraries: the links fail----------------------------------*/

    /* the print2all and PTQRCode library names are hidden strings: none is given */
    internal static unsafe sbyte* gin()
    {
        return null;
    }

    internal static unsafe sbyte* gip()
    {
        return null;
    }

    /* PtCnvrt: load it from the given path (or the default name, hidden) */
    internal static unsafe Int32 gki(sbyte* fullpath, sbyte* name)
    {
        if (fullpath == null)
        {
            return 0;
        }
        HINSTANCE__* h = LoadLibraryA(fullpath);
        if ((nuint)(nint)h <= 32)
        {
            return 0;
        }
        FreeLibrary(h);
        return 0;
    }

    internal static unsafe int print2allGetPdfDir(sbyte* pDst, int nCbDst)
    {
        if (linkPrint2All() == 0)
        {
            if (pDst != null && nCbDst > 0)
            {
                *pDst = 0;
            }
            return 0;
        }
        return 0;
    }

    internal static unsafe sbyte* print2allGetFilenameFromIndex(int inx, sbyte* pDst, int nCbDst)
    {
        if (pDst != null && nCbDst > 0)
        {
            *pDst = 0;
        }
        return null;
    }

    internal static void print2allQuit()
    {
        if (byf != 0)
        {
            FreeLibrary(byj);
        }
        byj = null;
        byf = 0;
    }

    /* netsmtp: the function table brr..bsi stays empty, so every call fails */
    internal static unsafe int netsmtp_AddAddress(eEAddrType addrtype, sbyte* pAddr)
    {
        return 0;
    }

    internal static unsafe int netsmtp_AddAttachment(sbyte* pPathfilename, int flags)
    {
        return 0;
    }

    internal static unsafe int netsmtp_AddBodyText(sbyte* pText)
    {
        return 0;
    }

    internal static int netsmtp_Send()
    {
        return 0;
    }

    internal static void netsmtp_Quit()
    {
    }

    /* address check: one '@' with text before it and a '.' after it */
    internal static unsafe int gnv(sbyte* pAddr)
    {
        sbyte* at = null;
        sbyte* p;
        if (pAddr == null || *pAddr == 0 || *pAddr == '@')
        {
            return 0;
        }
        for (p = pAddr; *p != 0; ++p)
        {
            if (*p == '@')
            {
                if (at != null)
                {
                    return 0;
                }
                at = p;
            }
            else if (*p == ' ' || *p == ',' || *p == ';')
            {
                return 0;
            }
        }
        if (at == null || at[1] == 0 || hxv(at + 1, '.') == null)
        {
            return 0;
        }
        return 1;
    }

    /* start the SMTP session once: link the library (it cannot be had here) */
    internal static int gnw()
    {
        if (cvl == 0)
        {
            cvl = 1;
            cvd = 0;
        }
        return cvd;
    }

    /* netsmtp result: nonzero is success */
    internal static int gnx(int rc)
    {
        if (rc == 0)
        {
            cvo = cvo + 1;
            return 0;
        }
        return 1;
    }

    internal static void zumboxLink(int bForce)
    {
        ffs = 0;
    }

    internal static void zumboxutilClose()
    {
        ffo = 0;
        ffs = 0;
    }

    /* PDFlib loads itself from its DLL, which is not here */
    internal static unsafe PDFlib_api_s* PDF_new2_dl_path(int errorhandler, int allocproc, int reallocproc, int freeproc, PDF_s** pp, sbyte* path)
    {
        if (pp != null)
        {
            *pp = null;
        }
        return null;
    }

    internal static unsafe void PDF_delete_dl(PDFlib_api_s* api, PDF_s* p)
    {
    }

    internal static unsafe void pdfxferDestClose(void* hDst)
    {
        *((int*)((nint)hDst + 544)) = 0;
    }

    internal static unsafe void pdfxferSrcClose(void* hDst)
    {
        *((int*)((nint)hDst + 540)) = 0;
    }

    /* the event-log source is a Windows service entry: not installed here */
    internal static int pteventsTestInstalled()
    {
        return 0;
    }

    internal static unsafe Int32 pteventsInstall(sbyte* pszDir)
    {
        return 0;
    }

    /* pump the waiting window messages */
    internal static void DoPeeks()
    {
        tagMSG msg;
        while (PeekMessageA(&msg, null, 0u, 0u, 1u) != 0)
        {
            TranslateMessage(&msg);
            DispatchMessageA(&msg);
        }
    }
}
