#pragma warning disable
using System;

/*
** Stand-ins for the outside libraries whose functions 004_part calls (compiled into Part004): the mail
** library (netsmtp_*), print2all (print2all*), zumbox (zumbox*), PDFlib's dynamic loader
** (PDF_new2_dl_path, PDF_delete_dl) and the event-log source installer (ptevents*). None of them is
** here: each call fails or does nothing, and the callers' own failure paths run.
*/
internal unsafe partial class Module1
{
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

    /* the event-log source is a Windows service entry: not installed here */
    internal static int pteventsTestInstalled()
    {
        return 0;
    }

    internal static unsafe Int32 pteventsInstall(sbyte* pszDir)
    {
        return 0;
    }
}
