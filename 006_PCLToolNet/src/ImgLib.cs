// The image library's functions that the code calls, that had no body, and that the viewer DLL's copy
// (008, joined in PartLinks.cs) does not hold: the CImgMan destructor, the opened image's page DIB,
// the page info lookup and the page rotation.
internal static unsafe partial class Module1
{
    /// <summary>CImgMan destructor: the manager holds no open files of its own (status cleared).</summary>
    internal static void ImgManDestruct(CImgMan* pIM)
    {
        *(int*)((nint)pIM + 8) = 0;
    }

    /// <summary>The opened image's page as a DIB handle (image data +8).</summary>
    internal static void* PtvGetImageDib(CPtv* pPTV, void* hData)
    {
        vpImageData* data = LockImageData(pPTV, hData);
        if (null == data)
        {
            return null;
        }
        void* hDib = (void*)(nint)(*(int*)((nint)data + 8));
        UnlockImageData(pPTV, hData);
        return hDib;
    }

    /// <summary>The image's bitmap info for page index when that page can be selected (null if not).</summary>
    internal static void* ImgManGetPageInfo(CImgMan* pIM, void* hImage, int index, uint flags, int bSelect)
    {
        int pages;
        if (0 == ImgManGetPageCount(pIM, hImage, &pages) || index < 0 || index >= pages)
        {
            return null;
        }
        if (0 != bSelect && 1 != ImgManSelectPage(pIM, hImage, index))
        {
            return null;
        }
        return GetImgInfo(pIM, hImage, null);
    }

    /// <summary>
    /// Turns the image's current page by angle (90, 180 or 270) with the program's rotation code: the
    /// page is rendered (ImgManGetDib) and the turned DIB replaces the image's DIB (+28). 0 when the page can't
    /// be rendered or its depth is not 4, 8 or 24 bits.
    /// </summary>
    internal static int ImgManRotatePage(CImgMan* pIM, int img, int angle, int flags)
    {
        void* hImage = (void*)(nint)img;
        void* hDib = ImgManGetDib(pIM, hImage, 1, null);
        if (null == hDib)
        {
            return 0;
        }
        byte* bi = (byte*)GlobalLock(hDib);
        uint w = (uint)*(int*)(bi + 4), h = (uint)*(int*)(bi + 8);
        int bits = *(ushort*)(bi + 14);
        int headSize = 40 + *(int*)(bi + 32) * 4;
        if (0 == *(int*)(bi + 32) && bits <= 8)
        {
            headSize += (1 << bits) * 4;
        }
        uint ow = (180 == angle) ? w : h, oh = (180 == angle) ? h : w;
        int stride = (int)((ow * (uint)bits + 31) >> 5 << 2);
        if ((4 != bits && 8 != bits && 24 != bits) || (90 != angle && 180 != angle && 270 != angle))
        {
            GlobalUnlock(hDib);
            GlobalFree(hDib);
            return 0;
        }
        void* hNew = GlobalAlloc(0x2042u, (uint)(headSize + stride * (int)oh));
        byte* nbi = (byte*)GlobalLock(hNew);
        memmove(nbi, bi, (uint)headSize);
        if (4 == bits)
        {
            Rotate4bitImage((tagBITMAPINFOHEADER*)bi, bi + headSize, nbi + headSize, ow, oh, angle);
        }
        else if (8 == bits)
        {
            Rotate8bitImage((tagBITMAPINFOHEADER*)bi, bi + headSize, nbi + headSize, ow, oh, angle);
        }
        else
        {
            Rotate24bitImage((tagBITMAPINFOHEADER*)bi, bi + headSize, nbi + headSize, ow, oh, angle);
        }
        *(int*)(nbi + 4) = (int)ow;
        *(int*)(nbi + 8) = (int)oh;
        *(int*)(nbi + 20) = stride * (int)oh;
        GlobalUnlock(hDib);
        GlobalFree(hDib);
        GlobalUnlock(hNew);
        int* info = (int*)ImgManLockInfo(pIM, hImage);
        if (null == info)
        {
            GlobalFree(hNew);
            return 0;
        }
        if (0 != info[7])
        {
            GlobalFree((uint)info[7]);
        }
        info[7] = (int)hNew;
        GlobalUnlock(hImage);
        return 1;
    }
}
