#pragma warning disable
using System;
using System.Runtime.InteropServices;

/*
** The licence helpers that no file holds. The run-code service stands nowhere here: every request
** fails, no code is valid, and the checks refuse.
*/
internal unsafe partial class Module1
{
    /* The request and the checksum are 007's CRunCode form of this library, whose putByte and
    ** checksumFlush fill them: the request buffer (+2768) and its length (+3792), the checksum state
    ** (+3804), seed (+3808), 6-character group (+3810) and its count (+3816). */
    internal static CRunCode* rcRunCode = (CRunCode*)malloc(3820u);

    internal static uint fmq
    {
        get { return *(uint*)((byte*)rcRunCode + 3804); }
        set { *(uint*)((byte*)rcRunCode + 3804) = value; }
    }

    internal static ushort fmo
    {
        get { return *(ushort*)((byte*)rcRunCode + 3808); }
        set { *(ushort*)((byte*)rcRunCode + 3808) = value; }
    }

    internal static int fmp
    {
        get { return *(int*)((byte*)rcRunCode + 3816); }
        set { *(int*)((byte*)rcRunCode + 3816) = value; }
    }

    internal static void hpg(byte val)
    {
        putByte(rcRunCode, val);
    }

    internal static void hpa()
    {
        checksumFlush(rcRunCode);
    }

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

    /*
    **  Append a control to the in-memory dialog template: DLGITEMTEMPLATE
    **  (style, exstyle, x, y, cx, cy, id), the class atom, the title in UTF-16
    **  and an empty creation-data word, DWORD aligned.
    */
    internal static unsafe int hpp(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id, int clsAtom, int btnStyle)
    {
        int ntitle = lstrlenA(pszTitle);
        int nneed = 3 + 18 + 4 + (ntitle + 1) * 2 + 2;
        sbyte* p = (sbyte*)inmemdlgReallocateMemToHoldAdditionalBytes((privR*)pHandle, nneed);
        if (null == p)
        {
            return 0;
        }
        sbyte* pbase = (sbyte*)*((void**)((byte*)pHandle + 4));
        int off = (int)(p - pbase);
        int pad = (4 - (off & 3)) & 3;
        short* w = (short*)(p + pad);
        *(uint*)w = 0x50000000u | (uint)btnStyle;
        *(uint*)(w + 2) = 0u;
        w[4] = (short)inmemdlgForUpToTwoShorts(pR->left);
        w[5] = (short)inmemdlgForUpToTwoShorts(pR->top);
        w[6] = (short)inmemdlgForUpToTwoShorts(pR->right - pR->left);
        w[7] = (short)inmemdlgForUpToTwoShorts(pR->bottom - pR->top);
        w[8] = (short)id;
        w[9] = -1;
        w[10] = (short)clsAtom;
        MultiByteToWideChar(0u, 1u, pszTitle, ntitle + 1, (char*)(w + 11), ntitle + 1);
        w[12 + ntitle] = 0;
        *(short*)((byte*)pbase + 8) = (short)(*(short*)((byte*)pbase + 8) + 1);
        *(int*)((byte*)pHandle + 12) = off + pad + 26 + (ntitle + 1) * 2;
        return 1;
    }
}
