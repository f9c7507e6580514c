#pragma warning disable
using System;
using System.Runtime.InteropServices;

/*
** The part's own functions that no file holds, written from their callers. Libraries the code loads
** at run time (ptviewer, netsmtp, print2all, PTQRCode, PtCnvrt, zumbox, PDFlib) are outside code:
** their links fail here and the callers' own failure paths run; the functions of theirs it calls
** stand in stubs/outside/Part004.cs.
*/
internal unsafe partial class Module1
{
    /*--PDF glue----------------------------------------------------------*/

    /*
    **  Pack a row of one-byte components into ncbits bits per component
    **  (1, 2 or 4), high bits first; src and dst may be the same buffer.
    */
    internal static unsafe void pclpdfPackComponents(byte* src, byte* dst, Int32 w, Int32 tw, Int32 ncbits)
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
    internal static unsafe sbyte* print2allLibName()
    {
        return null;
    }

    internal static unsafe sbyte* ptqrcodeLibName()
    {
        return null;
    }

    /* PtCnvrt: load it from the given path (or the default name, hidden) */
    internal static unsafe Int32 ptcnvrtLoad(sbyte* fullpath, sbyte* name)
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

    /* address check: one '@' with text before it and a '.' after it */
    internal static unsafe int smtpxformAddrOk(sbyte* pAddr)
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
    internal static int smtpxformStart()
    {
        if (cvl == 0)
        {
            cvl = 1;
            cvd = 0;
        }
        return cvd;
    }

    /* netsmtp result: nonzero is success */
    internal static int smtpxformResultOk(int rc)
    {
        if (rc == 0)
        {
            cvo = cvo + 1;
            return 0;
        }
        return 1;
    }

    internal static unsafe void pdfxferDestClose(void* hDst)
    {
        *((int*)((nint)hDst + 544)) = 0;
    }

    internal static unsafe void pdfxferSrcClose(void* hDst)
    {
        *((int*)((nint)hDst + 540)) = 0;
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

    /*--run-code request and checksum------------------------------------*/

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

    /*--in-memory dialog-------------------------------------------------*/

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
