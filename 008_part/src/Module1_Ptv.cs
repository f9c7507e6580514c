internal unsafe partial class Module1
{
    // vpImageData (GlobalAlloc'd, 420 bytes): +0 type tag, +4 image-manager handle or metafile handle,
    // +8 the page's packed DIB, +12 file name; the rest as PtvGetImageSize and friends read it.
    internal static CImgMan* PtvImgMan(CPtv* ptv)
    {
        return (CImgMan*)*(int*)ptv;
    }

    /// <summary>
    /// Returns 1 when OpenFile succeeds for the name with the given flags and 0 when it returns -1;
    /// the _OFSTRUCT is filled by the call and then dropped.
    /// </summary>
    internal static int FileExists(sbyte* szName)
    {
        _OFSTRUCT of;
        return (OpenFile(szName, &of, 16384u) != -1) ? 1 : 0;
    }

    internal static void* PtvOpenImage(CPtv* ptv, sbyte* szName)
    {
        // The extension is compared one character at a time, with `| 32` folding capitals to lower
        // case, so "WMF", "wmf" and "EmF" all match. The fourth byte must be 0, so "wmfx" goes to
        // the bitmap path. Both metafile extensions are opened through PtvOpenMetafile.
        byte* ext = stackalloc byte[260];
        GetFileExtension(ext, szName);
        if ((ext[0] | 32) == 'w' && (ext[1] | 32) == 'm' && (ext[2] | 32) == 'f' && ext[3] == 0 || (ext[0] | 32) == 'e' && (ext[1] | 32) == 'm' && (ext[2] | 32) == 'f' && ext[3] == 0)
        {
            return PtvOpenMetafile(ptv, szName);
        }
        return PtvOpenBitmap(ptv, szName);
    }

    // Fills size, resolution and the not-rotatable flag of a bitmap record from its DIB header.
    internal static void PtvSetDibInfo(byte* data, byte* bi)
    {
        // +336 is 1 only when the width is strictly greater than the height, so a square image
        // counts as 0.
        int width = *(int*)(bi + 4);
        int height = *(int*)(bi + 8);
        *(ushort*)(data + 320) = (ushort)((*(int*)(bi + 24) * 254 + 5000) / 10000);
        *(ushort*)(data + 322) = (ushort)((*(int*)(bi + 28) * 254 + 5000) / 10000);
        // The DIB stores pixels per meter. They are turned into dots per inch, rounded: (3780 *
        // 254 + 5000) / 10000 = 96. A header with no resolution gives 0, which would later be a
        // MulDiv divisor in PtvDrawSize, so it is replaced by 96.
        if (*(ushort*)(data + 320) == 0)
        {
            *(ushort*)(data + 320) = 96;
        }
        if (*(ushort*)(data + 322) == 0)
        {
            *(ushort*)(data + 322) = 96;
        }
        *(ushort*)(data + 324) = 0;
        *(ushort*)(data + 326) = 0;
        *(ushort*)(data + 328) = (ushort)width;
        *(ushort*)(data + 330) = (ushort)height;
        *(int*)(data + 336) = (width > height) ? 1 : 0;
        // +348 is 0 only for 4, 8 and 24 bits per pixel, the depths the switch in PtvRotateImage
        // has rotators for. Every other depth is marked 1.
        int bits = *(ushort*)(bi + 14);
        *(int*)(data + 348) = (bits == 4 || bits == 8 || bits == 24) ? 0 : 1;
    }

    /// <summary>
    /// Makes a new 420-byte record with one page (+308), zoom 100 percent (+316) and 96 dpi on both
    /// axes, and returns it unlocked. The caller fills the size fields. A null return means the
    /// record could not be locked.
    /// </summary>
    internal static void* PtvNewImage(uint type, void* handle, void* hDib)
    {
        void* hData = GlobalAlloc(8258u, 420u);
        byte* data = (byte*)GlobalLock(hData);
        if (data == null)
        {
            return null;
        }
        *(uint*)data = type;
        *(int*)(data + 4) = (int)handle;
        *(int*)(data + 8) = (int)hDib;
        *(int*)(data + 308) = 1;
        *(int*)(data + 316) = 100;
        *(ushort*)(data + 320) = 96;
        *(ushort*)(data + 322) = 96;
        GlobalUnlock(hData);
        return hData;
    }

    internal static void* PtvOpenBitmap(CPtv* ptv, sbyte* szName)
    {
        CImgMan* man = PtvImgMan(ptv);
        void* hImage = ImgManOpen(man, szName, null);
        if (hImage == null)
        {
            return null;
        }
        // Only the DIB of the current page is fetched here. PtvGotoPage swaps it later. If no DIB
        // comes back, the image-manager handle is closed so nothing is left open.
        void* hDib = ImgManGetDib(man, hImage, 1, null);
        if (hDib == null)
        {
            ImgManClose(man, hImage);
            return null;
        }
        void* hData = PtvNewImage(1112360019u, hImage, hDib);
        byte* data = (byte*)GlobalLock(hData);
        // Stays 1 if ImgManGetPageCount does not write the count.
        int pages = 1;
        ImgManGetPageCount(man, hImage, &pages);
        *(int*)(data + 308) = pages;
        // At most 259 characters are copied into the 260 bytes from +12. Longer names are cut off.
        for (int i = 0; i < 259 && szName[i] != 0; i++)
        {
            data[12 + i] = (byte)szName[i];
        }
        // The size and resolution fields come from the DIB of the first page.
        PtvSetDibInfo(data, (byte*)GlobalLock(hDib));
        GlobalUnlock(hDib);
        GlobalUnlock(hData);
        return hData;
    }

    /// <summary>
    /// Wraps a DIB the caller already holds. +4 stays null, so PtvGotoPage refuses this record.
    /// PtvCloseBitmap will GlobalFree the DIB, so the record owns it from here on.
    /// </summary>
    internal static void* PtvOpenDibHandle(CPtv* ptv, void* hDib)
    {
        byte* bi = (byte*)GlobalLock(hDib);
        if (bi == null)
        {
            return null;
        }
        void* hData = PtvNewImage(1112360019u, null, hDib);
        byte* data = (byte*)GlobalLock(hData);
        PtvSetDibInfo(data, bi);
        GlobalUnlock(hData);
        GlobalUnlock(hDib);
        return hData;
    }

    /// <summary>
    /// rclFrame is in hundredths of a millimeter, and dividing by 10 gives tenths. Setting the
    /// resolution to 254 per inch then makes PtvDrawSize right. For example, a 210 mm frame (21000)
    /// gives 2100 units, and at 96 dpi and zoom 100 that is MulDiv(2100, 96, 254) = 794 pixels.
    /// </summary>
    internal static void* PtvNewMetaImage(HENHMETAFILE__* hMeta)
    {
        tagENHMETAHEADER header;
        if (hMeta == null || GetEnhMetaFileHeader(hMeta, 108u, &header) == 0u)
        {
            return null;
        }
        void* hData = PtvNewImage(1162232915u, hMeta, null);
        byte* data = (byte*)GlobalLock(hData);
        *(ushort*)(data + 320) = 254;
        *(ushort*)(data + 322) = 254;
        int width = (header.rclFrame.right - header.rclFrame.left) / 10;
        int height = (header.rclFrame.bottom - header.rclFrame.top) / 10;
        *(ushort*)(data + 328) = (ushort)width;
        *(ushort*)(data + 330) = (ushort)height;
        *(int*)(data + 336) = (width > height) ? 1 : 0;
        GlobalUnlock(hData);
        return hData;
    }

    internal static void* PtvOpenMetafile(CPtv* ptv, sbyte* szName)
    {
        // Returns null when GetEnhMetaFileA fails, because PtvNewMetaImage rejects a null handle.
        return PtvNewMetaImage(GetEnhMetaFileA(szName));
    }

    internal static void* PtvOpenMetaHandle(CPtv* ptv, void* hMeta)
    {
        // Works on a copy, so the caller keeps and must still delete its own metafile.
        return PtvNewMetaImage(CopyEnhMetaFileA((HENHMETAFILE__*)hMeta, null));
    }

    /// <summary>
    /// Deletes the handle at +4 by its type tag: old-style metafiles use DeleteMetaFile and all
    /// others use DeleteEnhMetaFile. It then closes any overlay record at +396 and frees the record
    /// itself. After this, hData must not be used.
    /// </summary>
    internal static int PtvCloseMetafile(CPtv* ptv, void* hData)
    {
        byte* data = (byte*)GlobalLock(hData);
        if (data == null)
        {
            return 0;
        }
        uint hMeta = *(uint*)(data + 4);
        if (hMeta != 0u)
        {
            if (*(uint*)data == 1296450643u)
            {
                DeleteMetaFile((HMETAFILE__*)hMeta);
            }
            else
            {
                DeleteEnhMetaFile((HENHMETAFILE__*)hMeta);
            }
        }
        uint overlay = *(uint*)(data + 396);
        if (overlay != 0u)
        {
            PtvCloseImage(ptv, (void*)overlay);
        }
        GlobalUnlock(hData);
        GlobalFree(hData);
        return 1;
    }

    /// <summary>
    /// Releases everything the bitmap record owns: the image-manager handle, the DIB at +8 and any
    /// overlay record. A record made by PtvOpenDibHandle has no +4 handle and only its DIB is
    /// freed.
    /// </summary>
    internal static int PtvCloseBitmap(CPtv* ptv, void* hData)
    {
        byte* data = (byte*)GlobalLock(hData);
        if (data == null)
        {
            return 0;
        }
        uint hImage = *(uint*)(data + 4);
        if (hImage != 0u)
        {
            ImgManClose(PtvImgMan(ptv), (void*)hImage);
        }
        uint hDib = *(uint*)(data + 8);
        if (hDib != 0u)
        {
            GlobalFree((void*)hDib);
        }
        uint overlay = *(uint*)(data + 396);
        if (overlay != 0u)
        {
            PtvCloseImage(ptv, (void*)overlay);
        }
        GlobalUnlock(hData);
        GlobalFree(hData);
        return 1;
    }

    // The drawing size of the record on the device: its size in inches at the zoom, in device pixels.
    internal static void PtvDrawSize(byte* data, HDC__* hDC, int* width, int* height)
    {
        // With no DC, 96 dpi is assumed on both axes.
        int xres = (hDC != null) ? GetDeviceCaps(hDC, 88) : 96;
        int yres = (hDC != null) ? GetDeviceCaps(hDC, 90) : 96;
        // Example: an image 1000 pixels wide at 200 dpi and zoom 100 gives (1000 - 0) * 100 / 100
        // = 1000, then MulDiv(1000, 96, 200) = 480 device pixels. The +324 and +326 offsets are
        // subtracted from the stored size first.
        int zoom = *(int*)(data + 316);
        *width = MulDiv((*(ushort*)(data + 328) - *(ushort*)(data + 324)) * zoom / 100, xres, *(ushort*)(data + 320));
        *height = MulDiv((*(ushort*)(data + 330) - *(ushort*)(data + 326)) * zoom / 100, yres, *(ushort*)(data + 322));
    }

    // Fits the drawing into rcSize (keeping the aspect when asked), less the scroll position.
    internal static void PtvPlaceImage(byte* data, HWND__* hWnd, HDC__* hDC, tagRECT* rcSize, tagRECT* rcDraw, int bKeepAspect)
    {
        int width;
        int height;
        PtvDrawSize(data, hDC, &width, &height);
        int boxWidth = rcSize->right - rcSize->left;
        int boxHeight = rcSize->bottom - rcSize->top;
        // The aspect is kept by fitting one side to the box. Example: 480x240 in a 300x300 box
        // gives MulDiv(240, 300, 480) = 150, which is <= 300, so the result is 300x150. A zero
        // width or height skips fitting and keeps the natural size.
        if (bKeepAspect != 0 && width > 0 && height > 0)
        {
            if (MulDiv(height, boxWidth, width) <= boxHeight)
            {
                height = MulDiv(height, boxWidth, width);
                width = boxWidth;
            }
            else
            {
                width = MulDiv(width, boxHeight, height);
                height = boxHeight;
            }
        }
        int x = rcSize->left;
        int y = rcSize->top;
        // The scroll positions shift the picture up and left, so a scrolled window shows the part
        // further in.
        if (hWnd != null)
        {
            x -= GetScrollPos(hWnd, 0);
            y -= GetScrollPos(hWnd, 1);
        }
        SetRect(rcDraw, x, y, x + width, y + height);
    }

    internal static int PtvShowMetafile(CPtv* ptv, HWND__* hWnd, HDC__* hDC, void* hData, tagRECT rcSize, int bKeepAspect, int bBorder)
    {
        byte* data = (byte*)GlobalLock(hData);
        if (data == null)
        {
            return 0;
        }
        tagRECT rcDraw;
        PtvPlaceImage(data, hWnd, hDC, &rcSize, &rcDraw, bKeepAspect);
        // The clip rectangle and mapping mode changed below are undone by RestoreDC. The border is
        // drawn after that, so it is neither clipped nor mapped.
        int saved = SaveDC(hDC);
        IntersectClipRect(hDC, rcSize.left, rcSize.top, rcSize.right, rcSize.bottom);
        int result;
        // An old-style metafile has no bounds of its own. The window extent is set to the stored
        // size and the viewport to rcDraw, so the picture is stretched onto rcDraw. Enhanced
        // metafiles take rcDraw directly.
        if (*(uint*)data == 1296450643u)
        {
            SetMapMode(hDC, 8);
            SetWindowExtEx(hDC, *(ushort*)(data + 328), *(ushort*)(data + 330), null);
            SetViewportExtEx(hDC, rcDraw.right - rcDraw.left, rcDraw.bottom - rcDraw.top, null);
            SetViewportOrgEx(hDC, rcDraw.left, rcDraw.top, null);
            result = PlayMetaFile(hDC, (HMETAFILE__*)*(int*)(data + 4));
        }
        else
        {
            result = PlayEnhMetaFile(hDC, (HENHMETAFILE__*)*(int*)(data + 4), &rcDraw);
        }
        RestoreDC(hDC, saved);
        if (bBorder != 0)
        {
            SelectObject(hDC, GetStockObject(5));
            Rectangle(hDC, rcDraw.left, rcDraw.top, rcDraw.right, rcDraw.bottom);
        }
        GlobalUnlock(hData);
        return (result != 0) ? 1 : 0;
    }

    /// <summary>
    /// Draws a packed DIB stretched to rcDraw. The pixel bits start after the header and the
    /// palette: for 8 bits with a color count of 0, that is 256 colors, so bits start at 40 + 1024
    /// = 1064 for a 40-byte header.
    /// </summary>
    internal static int PtvDrawDib(HDC__* hDC, void* hDib, tagRECT* rcDraw)
    {
        byte* bi = (byte*)GlobalLock(hDib);
        if (bi == null)
        {
            return 0;
        }
        int colors = *(int*)(bi + 32);
        if (colors == 0 && *(ushort*)(bi + 14) <= 8)
        {
            colors = 1 << *(ushort*)(bi + 14);
        }
        int result = StretchDIBits(hDC, rcDraw->left, rcDraw->top, rcDraw->right - rcDraw->left, rcDraw->bottom - rcDraw->top, 0, 0, *(int*)(bi + 4), *(int*)(bi + 8), bi + *(int*)bi + colors * 4, (tagBITMAPINFO*)bi, 0u, 13369376u);
        GlobalUnlock(hDib);
        return (result != 0) ? 1 : 0;
    }

    internal static int PtvShowBitmap(CPtv* ptv, HWND__* hWnd, HDC__* hDC, void* hData, tagRECT rcSize, int bKeepAspect, int bBorder)
    {
        byte* data = (byte*)GlobalLock(hData);
        if (data == null)
        {
            return 0;
        }
        tagRECT rcDraw;
        PtvPlaceImage(data, hWnd, hDC, &rcSize, &rcDraw, bKeepAspect);
        int saved = SaveDC(hDC);
        IntersectClipRect(hDC, rcSize.left, rcSize.top, rcSize.right, rcSize.bottom);
        // The stretch mode depends on the int at ptv+4.
        SetStretchBltMode(hDC, (*(int*)((byte*)ptv + 4) == 0) ? 3 : 4);
        // The return value reflects only the main DIB. An overlay that fails to draw does not
        // change it.
        int result = PtvDrawDib(hDC, (void*)*(int*)(data + 8), &rcDraw);
        uint hOverlay = *(uint*)(data + 396);
        byte* overlay = (hOverlay != 0u) ? (byte*)GlobalLock((void*)hOverlay) : null;
        // The overlay is drawn at its own size from PtvDrawSize. When +408 is set, its +412/+416
        // offsets are in the main image's pixels, scaled by the main record's zoom and dpi to
        // device pixels. Example: offset 200 at 200 dpi, zoom 50, on a 96 dpi device gives
        // MulDiv(200, 96 * 50, 100 * 200) = 48.
        if (overlay != null)
        {
            tagRECT rcOverlay;
            int width;
            int height;
            PtvDrawSize(overlay, hDC, &width, &height);
            int x = rcDraw.left;
            int y = rcDraw.top;
            if (*(int*)(overlay + 408) != 0)
            {
                x += MulDiv(*(int*)(overlay + 412), GetDeviceCaps(hDC, 88) * *(int*)(data + 316), 100 * *(ushort*)(data + 320));
                y += MulDiv(*(int*)(overlay + 416), GetDeviceCaps(hDC, 90) * *(int*)(data + 316), 100 * *(ushort*)(data + 322));
            }
            SetRect(&rcOverlay, x, y, x + width, y + height);
            PtvDrawDib(hDC, (void*)*(int*)(overlay + 8), &rcOverlay);
            GlobalUnlock((void*)hOverlay);
        }
        RestoreDC(hDC, saved);
        if (bBorder != 0)
        {
            SelectObject(hDC, GetStockObject(5));
            Rectangle(hDC, rcDraw.left, rcDraw.top, rcDraw.right, rcDraw.bottom);
        }
        GlobalUnlock(hData);
        return result;
    }

    internal static int PtvShowImageVB(CPtv* ptv, HWND__* hWnd, HDC__* hDC, void* hData, short left, short top, short right, short bottom, int bKeepAspect, int bBorder)
    {
        tagRECT rcSize;
        // The short coordinates are widened into a RECT and handed to PtvShowImage unchanged.
        SetRect(&rcSize, left, top, right, bottom);
        return PtvShowImage(ptv, hWnd, hDC, hData, rcSize, bKeepAspect, bBorder);
    }

    // How far the image reaches past the client area, horizontally (bar 0) or vertically (bar 1).
    internal static int PtvScrollRange(byte* data, HWND__* hWnd, int bar)
    {
        tagRECT rcClient;
        int width;
        int height;
        GetClientRect(hWnd, &rcClient);
        HDC__* hDC = GetDC(hWnd);
        PtvDrawSize(data, hDC, &width, &height);
        ReleaseDC(hWnd, hDC);
        // Example: an image 800 pixels wide in a client area 600 wide gives range 200. An image
        // that fits gives 0, never a negative value.
        int range = (bar == 0) ? width - (rcClient.right - rcClient.left) : height - (rcClient.bottom - rcClient.top);
        return (range > 0) ? range : 0;
    }

    /// <summary>
    /// Sets both scroll bars from the image's drawn size. The old position is kept unless bResetPos
    /// is set, and it is cut back to the new range so a shrunk image never leaves the thumb past
    /// its end.
    /// </summary>
    internal static int PtvInitScrollBars(CPtv* ptv, void* hData, HWND__* hWnd, int bResetPos)
    {
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        for (int bar = 0; bar < 2; bar++)
        {
            int range = PtvScrollRange((byte*)data, hWnd, bar);
            int pos = (bResetPos != 0) ? 0 : GetScrollPos(hWnd, bar);
            SetScrollRange(hWnd, bar, 0, range, 0);
            SetScrollPos(hWnd, bar, (pos < range) ? pos : range, 1);
        }
        PtvUnlockImage(ptv, hData);
        return 1;
    }

    internal static int PtvHandleScroll(CPtv* ptv, void* hData, HWND__* hWnd, uint uMessage, ushort wScrollCode, ushort wPos)
    {
        // Only the two scroll messages are handled, 276 for bar 0 (horizontal) and 277 for bar 1.
        // Any other message returns 0 untouched.
        if (uMessage != 276u && uMessage != 277u)
        {
            return 0;
        }
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        int bar = (uMessage == 276u) ? 0 : 1;
        int range = PtvScrollRange((byte*)data, hWnd, bar);
        PtvUnlockImage(ptv, hData);
        tagRECT rcClient;
        GetClientRect(hWnd, &rcClient);
        int page = (bar == 0) ? rcClient.right - rcClient.left : rcClient.bottom - rcClient.top;
        int old = GetScrollPos(hWnd, bar);
        int pos = old;
        // Codes 0 and 1 step 16 pixels, 2 and 3 a client page, 4 and 5 take wPos, 6 goes to the
        // start and 7 to the end. Other codes leave the position unchanged.
        switch (wScrollCode)
        {
        case 0:
            pos -= 16;
            break;
        case 1:
            pos += 16;
            break;
        case 2:
            pos -= page;
            break;
        case 3:
            pos += page;
            break;
        case 4:
        case 5:
            pos = wPos;
            break;
        case 6:
            pos = 0;
            break;
        case 7:
            pos = range;
            break;
        }
        // Example: old 100, page 300 forward, range 250 gives 400, which is cut to 250.
        // ScrollWindow then moves the contents by 100 - 250 = -150, and UpdateWindow repaints only
        // the uncovered strip.
        pos = (pos < 0) ? 0 : (pos > range) ? range : pos;
        if (pos != old)
        {
            SetScrollPos(hWnd, bar, pos, 1);
            if (bar == 0)
            {
                ScrollWindow(hWnd, old - pos, 0, null, null);
            }
            else
            {
                ScrollWindow(hWnd, 0, old - pos, null, null);
            }
            UpdateWindow(hWnd);
        }
        return 1;
    }

    internal static int PtvGotoPage(CPtv* ptv, void* hData, int iPage)
    {
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        CImgMan* man = PtvImgMan(ptv);
        void* hImage = (void*)*(int*)((byte*)data + 4);
        int result = 0;
        // Only bitmap records opened through the image manager can change page. If ImgManSetPage
        // does not return 1, or no DIB comes back, the old page stays and 0 is returned.
        if (*(uint*)data == 1112360019u && hImage != null && ImgManSetPage(man, hImage, iPage) == 1)
        {
            void* hDib = ImgManGetDib(man, hImage, 1, null);
            if (hDib != null)
            {
                // The old page's DIB is freed before the new one replaces it at +8. PtvSetDibInfo
                // then refreshes the size and resolution for the new page.
                GlobalFree((void*)*(int*)((byte*)data + 8));
                *(int*)((byte*)data + 8) = (int)hDib;
                PtvSetDibInfo((byte*)data, (byte*)GlobalLock(hDib));
                GlobalUnlock(hDib);
                *(int*)((byte*)data + 312) = iPage;
                result = 1;
            }
        }
        PtvUnlockImage(ptv, hData);
        return result;
    }

    internal static int PtvSetOverlayFile(CPtv* ptv, void* hData, sbyte* szName)
    {
        vpImageData* data = PtvLockImage(ptv, hData);
        if (data == null)
        {
            return 0;
        }
        // Any existing overlay is closed first, so calling with a null or empty name just removes
        // it.
        uint old = *(uint*)((byte*)data + 396);
        if (old != 0u)
        {
            PtvCloseImage(ptv, (void*)old);
        }
        void* hOverlay = (szName != null && *szName != 0) ? PtvOpenBitmap(ptv, szName) : null;
        *(int*)((byte*)data + 396) = (int)hOverlay;
        if (hOverlay != null)
        {
            // The overlay gets the main record's zoom so both draw at the same scale.
            PtvZoomImage(ptv, hOverlay, *(int*)((byte*)data + 316));
        }
        PtvUnlockImage(ptv, hData);
        return (hOverlay != null) ? 1 : 0;
    }

    internal static int PtvRotateImage(CPtv* ptv, void* hData, int iAngle)
    {
        // Normalizes to 0..359 even for negative input: -90 gives 270, and 450 gives 90.
        iAngle = (iAngle % 360 + 360) % 360;
        if (PtvCanRotateImage(ptv, hData, iAngle) == 0)
        {
            return 0;
        }
        if (iAngle == 0)
        {
            return 1;
        }
        vpImageData* data = PtvLockImage(ptv, hData);
        void* hDib = (void*)*(int*)((byte*)data + 8);
        byte* bi = (byte*)GlobalLock(hDib);
        int width = *(int*)(bi + 4);
        int height = *(int*)(bi + 8);
        int bits = *(ushort*)(bi + 14);
        // The header plus palette is copied as-is. A color count of 0 at 8 bits or fewer means a
        // full table of 1 << bits entries.
        int headSize = *(int*)bi + *(int*)(bi + 32) * 4;
        if (*(int*)(bi + 32) == 0 && bits <= 8)
        {
            headSize += (1 << bits) * 4;
        }
        int newWidth = (iAngle == 180) ? width : height;
        int newHeight = (iAngle == 180) ? height : width;
        // Rows are padded to four bytes. Example: a new width of 10 at 24 bits gives (240 + 31) >>
        // 5 << 2 = 32 bytes per row.
        int stride = (newWidth * bits + 31) >> 5 << 2;
        void* hNew = GlobalAlloc(8258u, (uint)(headSize + stride * newHeight));
        byte* nbi = (byte*)GlobalLock(hNew);
        memcpy(nbi, bi, (uint)headSize);
        switch (bits)
        {
        case 4:
            Rotate4Bit((tagBITMAPINFOHEADER*)bi, bi + headSize, nbi + headSize, (uint)newWidth, (uint)newHeight, iAngle);
            break;
        case 8:
            Rotate8Bit((tagBITMAPINFOHEADER*)bi, bi + headSize, nbi + headSize, (uint)newWidth, (uint)newHeight, iAngle);
            break;
        default:
            Rotate24Bit((tagBITMAPINFOHEADER*)bi, bi + headSize, nbi + headSize, (uint)newWidth, (uint)newHeight, iAngle);
            break;
        }
        *(int*)(nbi + 4) = newWidth;
        *(int*)(nbi + 8) = newHeight;
        *(int*)(nbi + 20) = stride * newHeight;
        // For 90 and 270 degrees the axes trade places, so the width, height and both resolutions
        // are swapped. At 180 only the pixels move.
        if (iAngle != 180)
        {
            int ppm = *(int*)(nbi + 24);
            *(int*)(nbi + 24) = *(int*)(nbi + 28);
            *(int*)(nbi + 28) = ppm;
        }
        GlobalUnlock(hDib);
        // The old DIB is freed and the record points at the new one. PtvSetDibInfo refreshes the
        // size, landscape and rotatable fields.
        GlobalFree(hDib);
        *(int*)((byte*)data + 8) = (int)hNew;
        PtvSetDibInfo((byte*)data, nbi);
        GlobalUnlock(hNew);
        PtvUnlockImage(ptv, hData);
        return 1;
    }
}
