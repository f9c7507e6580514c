extern alias P008;
using System.Runtime.InteropServices;

// Functions the part's leaves call and no part holds, written from their callers. The IMDL TIFF
// library has no open/read front end in the part (the converter reads its images through ImgRead.cs);
// its directory reader, LZW context and row decoders are 008's.
internal unsafe partial class Module1
{
    // The page's directory: 008's TifSeekDirectory leaves the file there (and the byte order at tiff).
    internal static int SeekToPage(int hfile, int nbase, int nPage, ushort* tiff)
    {
        var dil = stackalloc int[2];
        var rc = TifSeekDirectory((P008::CTifDil*)dil, hfile, nbase, nPage, tiff);
        return rc == 1 ? 1 : imdlFail(dil[1], rc);
    }

    internal static int imdlFail(int code, int rc)
    {
        TlsSetValue(TlsIndex, (void*)code);
        return rc;
    }

    // 008's TifReadDirectory reads the directory at the file position (SeekToPage leaves the file there).
    internal static int ReadTiffHead(int hfile, tagTiffStruct* ts, int nbase)
    {
        var fs = (tagFileStruct*)((byte*)ts - 12);
        var dil = stackalloc int[2];
        int keep;
        var view = imdlTo008(fs, &keep);
        var rc = TifReadDirectory((P008::CTifDil*)dil, hfile, (P008::tagTiffStruct*)((byte*)view + 12), nbase);
        imdlFrom008(fs, keep);
        return rc == 1 ? 1 : imdlFail(dil[1], rc);
    }

    // 008's tagFileStruct is this part's without its int at +172 (008 has the fields from +176 on 4 bytes
    // lower): for a call into 008's readers the first 172 bytes move up over that int, so 008's struct
    // stands at fs + 4 with the read buffer and the CCITT lines where they are; imdlFrom008 moves them back.
    internal static P008::tagFileStruct* imdlTo008(tagFileStruct* fs, int* keep)
    {
        *keep = *(int*)((byte*)fs + 172);
        memmove((byte*)fs + 4, fs, 172U);
        return (P008::tagFileStruct*)((byte*)fs + 4);
    }

    internal static void imdlFrom008(tagFileStruct* fs, int keep)
    {
        memmove(fs, (byte*)fs + 4, 172U);
        *(int*)((byte*)fs + 172) = keep;
    }

    internal static int LZWDecodeRow(tagFileStruct* fs, sbyte* pOut, tagLZWCONTEXT* lpLZW)
    {
        int keep;
        var rc = P008::Module1.LZWDecodeRow(imdlTo008(fs, &keep), (byte*)pOut, (P008::tagLZWCONTEXT*)lpLZW);
        imdlFrom008(fs, keep);
        return rc;
    }

    // CCITT modified Huffman / Group 3 rows: 008's unCCITTG3.
    internal static int unCCITT1D(tagFileStruct* fs, byte* row, int width)
    {
        int keep;
        var rc = unCCITTG3(imdlTo008(fs, &keep), row, width);
        imdlFrom008(fs, keep);
        return rc;
    }

    internal static int unCCITT2D(tagFileStruct* fs, byte* row, int width)
    {
        int keep;
        var rc = P008::Module1.unCCITT2D(imdlTo008(fs, &keep), row, width);
        imdlFrom008(fs, keep);
        return rc;
    }

    // The read buffer's bits reversed (FillOrder 2), by 008's TifReverseBits.
    internal static void reverseBufferBits(tagFileStruct* fs)
    {
        TifReverseBits((byte*)fs + 220, *(int*)((int)fs + 216));
    }

    internal static void ovdibMergeRow(byte* dst, byte* src)
    {
        var scaled = stackalloc byte[ovDestBytes + 1];
        var count = 0;
        bitWriterInit(ovDestBytes, scaled, &count);
        for (var i = 0; i < ovSrcBytes * 8 && bitWriterCount < bitWriterMax; i++)
            bitWriterScaled(src[i >> 3] >> 7 - (i & 7) & 1);

        bitWriterFlush();
        for (var i = 0; i < count; i++)
        {
            var ink = (byte)(0 == ovDibOnesInk ? ~scaled[i] : scaled[i]);
            if (0 != ovDestPixBits)
            {
                for (var bit = 0; bit < 8; bit++)
                {
                    var at = ((ovDestOffset + i) * 8 + bit) * ovDestPixBits / 8 - ovDestOffset;
                    if ((ink >> 7 - bit & 1) != 0 && at + ovDestPixBits / 8 <= ovDestRowBytes - ovDestOffset)
                        memset(dst + at, 0, (uint)(ovDestPixBits / 8));
                }
            }
            else if (0 != ovDestBlack1)
            {
                dst[i] |= ink;
            }
            else
            {
                dst[i] &= (byte)~ink;
            }
        }
    }

    internal static void pclSetOverlayG4TiffName(int pszName, int n)
    {
    }

    internal static uint appdataDataPathFromExePathEx(sbyte* lpOutDataDir, uint nSize, sbyte* lpInExeDir, int bAsUser,
        int bCreate)
    {
        if (lstrlenA(lpInExeDir) + 2 > nSize) return 0;

        lstrcpyA(lpOutDataDir, lpInExeDir);
        appendBackslashEnd(lpOutDataDir);
        return (uint)lstrlenA(lpOutDataDir);
    }

    internal static uint appdataCommonFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return appDataFileName(hModule, lpFilename, nSize, 0x23);
    }

    internal static uint appdataUserFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
    {
        return appDataFileName(hModule, lpFilename, nSize, 0x1A);
    }

    // The module's file name moved into the application-data folder csidl (0x23 all users, 0x1A the
    // user); its length, 0 when it does not fit.
    internal static uint appDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize, int csidl)
    {
        var module = stackalloc sbyte[260];
        var folder = stackalloc sbyte[260];
        if (0U == GetModuleFileNameA(hModule, module, 260U) ||
            0 != SHGetFolderPathA(null, csidl | 0x8000, null, 0U, folder))
            return 0U;

        assureBackslash(folder);
        var name = pathFileName(module);
        if ((uint)(lstrlenA(folder) + lstrlenA(name)) >= nSize) return 0U;

        lstrcpyA(lpFilename, folder);
        lstrcatA(lpFilename, name);
        return (uint)lstrlenA(lpFilename);
    }

    internal static void pmCDestruct(pmC* a)
    {
        var elems = (sbyte**)*(int*)((int)a + 4);
        for (var i = 0; i < *(int*)((int)a + 8) * 3; i++)
            if (elems[i] != null) delete(elems[i]);

        delete(elems);
    }

    internal static void pmCAdd(pmC* a, sbyte* pszName, sbyte* pszMeans, int flags)
    {
        var count = *(int*)((int)a + 8);
        if (count >= *(int*)((int)a + 12)) return;

        var elem = (int*)(*(int*)((int)a + 4) + count * 12);
        elem[0] = (int)dupString(pszName);
        elem[1] = (int)dupString(pszMeans);
        elem[2] = flags;
        *(int*)((int)a + 8) = count + 1;
    }

    internal static int pmCLookup(pmC* a, sbyte* pszName, sbyte** rpszMeans)
    {
        for (var i = 0; i < *(int*)((int)a + 8); i++)
        {
            var elem = (int*)(*(int*)((int)a + 4) + i * 12);
            if (lstrcmpiA((sbyte*)elem[0], pszName) != 0) continue;

            *rpszMeans = (sbyte*)elem[1];
            return 1;
        }

        return 0;
    }

    internal static void asu(logOptsR* plog)
    {
    }

    internal static int netnameErrorsSilent()
    {
        return 1;
    }

    internal static void netnameGetNameCPP(sbyte* pszExe, sbyte* pszIn, sbyte* pszOut, int* rbNet)
    {
        *rbNet = 92 == *pszIn && 92 == pszIn[1] ? 1 : 0;
        lstrcpyA(pszOut, pszIn);
    }

    // A control added to the in-memory dialog template: 007's inmemdlgAddItem (the same privR block).
    internal static int baw(void* pHandle, tagRECT* pR, sbyte* pszTitle, int id, int cls, int style)
    {
        return inmemdlgAddItem(pHandle, pR, pszTitle, id, cls, style);
    }

    internal static int LinkToPtViewer()
    {
        return 0;
    }

    internal static int PtRegCreateKeyExA(HKEY__* hKey, sbyte* pKey, HKEY__** rKey, int bEveryone)
    {
        uint disposition;
        return RegCreateKeyExA(hKey, pKey, 0U, null, 0U, 0xF003FU, null, rKey, &disposition);
    }
}
