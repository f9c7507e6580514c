#pragma warning disable
using System;
using System.Runtime.InteropServices;

/*
** Stand-in for the run-code (licence) service that 004_part's rcsvc and rcrm client talks to, and for
** the run-code validator and its helpers that no file holds (compiled into Part004). The run-code
** service stands nowhere here: every request fails, no code is valid, and the checks refuse.
*/
internal unsafe partial class Module1
{
    /* send the request to the run-code service and wait for its answer: there is no service */
    internal static int hpe(int bExpectReply, int bWait)
    {
        *(int*)((byte*)rcRunCode + 3792) = 0;
        fmz = 0;
        return 0;
    }

    internal static int rcrmTestLocalPipe()
    {
        return 0;
    }

    /* the core check: no run code is valid here */
    internal static unsafe int rcsvcGetValidRuncodeVers(sbyte* pszIniPath, sbyte* pszBaseKey, sbyte* pszProd, sbyte* pszSuppressKey, int* rResult, int* rOpts, int* rSerial, sbyte** rpszCompany, int vmajor, int vminor, int flags)
    {
        if (null != rResult) { *rResult = 15; }
        if (null != rOpts) { *rOpts = 0; }
        if (null != rSerial) { *rSerial = 0; }
        if (null != rpszCompany) { *rpszCompany = null; }
        return 0;
    }

    internal static void rcsvcReportJobPages(uint npages)
    {
        hpg(20);
        sendWord((int)npages);
        hpe(0, 0);
    }

    /* the abort code of the last licence failure */
    internal static unsafe int hmo()
    {
        return (null == fmh) ? 15 : *((int*)((byte*)fmh + 896));
    }

    /* abort the job with the code */
    internal static void hnd(int code)
    {
        rcrmJobCancel();
        exit(code);
    }

    /* record a licence diagnostic: class and code */
    internal static unsafe void hnc(int cls, int code)
    {
        if (null != fmh)
        {
            *((int*)((byte*)fmh + 0x3B0)) = (cls << 8) | (code & 0xFF);
        }
    }

    /* load and parse the parameter block: nothing is stored, so nothing loads */
    internal static unsafe int hni(paramR* pp)
    {
        return 0;
    }

    internal static unsafe void hnk(paramR* pp)
    {
        memset(pp, 0, 16u);
    }

    /* validate a code field: no code is valid */
    internal static unsafe int hoh(sbyte* s, int flags)
    {
        return 0;
    }

    /* save the trial state: kept in the context only */
    internal static void hom()
    {
    }
}
