/*
 * Hands image work to one of four format readers held inside a CImgMan. The reader is chosen once,
 * by testing the first 128 bytes of the file. ImgManOpenImage checks the format and opens the
 * file. It then fills a 348-byte global info block with the reader index, the reader handle and
 * the file name, and closes the file again, so every later read must reopen it through
 * ImgManDilReopen. ImgManGetDib and ImgManRenderRect reopen the file, read all rows, close it, and
 * return a new global DIB block that the caller owns. The outcome goes to the manager's +8 slot,
 * where 1 means success.
 */
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    // CImgMan: +8 status, +12 last error, +16 the readers (DIL objects of 8 bytes: +0 index, +4 last error):
    // 0 TIFF, 1 BMP, 2 PCX, 3 JPEG.
    internal static CImgMan* ImgManConstruct(CImgMan* man)
    {
        *(int*)((byte*)man + 8) = 1;
        *(int*)((byte*)man + 12) = 0;
        // Each reader slot gets its own index at +0 and a cleared error at +4. ImgManDil relies on
        // the 8-byte stride: reader 3 starts at byte 16 + 3 * 8 = 40.
        for (int dil = 0; dil < 4; dil++)
        {
            *(int*)((byte*)man + 16 + dil * 8) = dil;
            *(int*)((byte*)man + 20 + dil * 8) = 0;
        }
        return man;
    }

    internal static CImgDil* ImgManDil(CImgMan* man, int dil)
    {
        // There is no range check. Callers pass 0 to 3, and any other index points past the four
        // reader slots.
        return (CImgDil*)((byte*)man + 16 + dil * 8);
    }

    internal static tagINTERNALINFO* ImgManLockInfo(CImgMan* man, void* hImage)
    {
        // A null handle skips GlobalLock. Either way, a null result records error 4 and status 8
        // on the manager. Callers unlock hImage only when a non-null pointer came back.
        tagINTERNALINFO* info = (hImage != null) ? (tagINTERNALINFO*)GlobalLock(hImage) : null;
        if (info == null)
        {
            *(int*)((byte*)man + 12) = 4;
            *(int*)((byte*)man + 8) = 8;
        }
        return info;
    }

    // tagINTERNALINFO (348 bytes): +60 points at the file name kept at +88, for reopening the file.
    internal static void* ImgManOpenImage(CImgMan* man, sbyte* name, void* p2, void* p3, sbyte* options)
    {
        _OFSTRUCT of;
        byte* head = stackalloc byte[128];
        // This open only checks that the file can be opened and reads its header. The chosen
        // reader opens the file again by name below.
        int fh = OpenFile(name, &of, 0u);
        if (fh == -1)
        {
            *(int*)((byte*)man + 8) = 3;
            return null;
        }
        // Zeroing first means a file shorter than 128 bytes leaves zeros, not stack contents, in
        // the header the Verify calls inspect.
        memset(head, 0, 128u);
        _lread(fh, head, 128u);
        _lclose(fh);
        int dil;
        // The order sets the priority: the first reader whose Verify accepts the header wins, and
        // JPEG is tried last. fh has already been closed when it is passed.
        if (TifVerify((CTifDil*)ImgManDil(man, 0), head, fh) != 0)
        {
            dil = 0;
        }
        else if (BmpVerify((CBmpDil*)ImgManDil(man, 1), head, fh) != 0)
        {
            dil = 1;
        }
        else if (PcxVerify((CPcxDil*)ImgManDil(man, 2), head, fh) != 0)
        {
            dil = 2;
        }
        else if (JpgVerify((CJpgDil*)ImgManDil(man, 3), head, fh) != 0)
        {
            dil = 3;
        }
        else
        {
            *(int*)((byte*)man + 8) = 5;
            // Status 5 means that no reader recognised the header.
            return null;
        }
        void* hFile = null;
        int status;
        switch (dil)
        {
        case 0:
            status = TifOpen((CTifDil*)ImgManDil(man, 0), name, &hFile, 0, 0, 0);
            break;
        case 1:
            status = BmpOpen((CBmpDil*)ImgManDil(man, 1), name, &hFile, 0, 0, 0);
            break;
        case 2:
            status = PcxOpen((CPcxDil*)ImgManDil(man, 2), name, &hFile, 0, 0, 0);
            break;
        default:
            status = JpgOpen((CJpgDil*)ImgManDil(man, 3), name, &hFile, 0, 0, 0);
            break;
        }
        // Any result other than 1 from the reader's Open becomes the manager's status unchanged.
        if (status != 1)
        {
            *(int*)((byte*)man + 8) = status;
            return null;
        }
        // This 348-byte block is the image handle the caller keeps. +20 holds the reader index and
        // +24 the reader's handle, and ImgManGetDib reads both back.
        void* hImage = GlobalAlloc(8258u, 348u);
        byte* info = (byte*)GlobalLock(hImage);
        *(int*)(info + 20) = dil;
        *(int*)(info + 24) = (int)hFile;
        *(int*)(info + 60) = (int)(info + 88);
        // At most 259 characters of the name are copied to +88. +60 already points there, so
        // ImgManDilReopen can open the file by name later.
        for (int i = 0; i < 259 && name[i] != 0; i++)
        {
            info[88 + i] = (byte)name[i];
        }
        // The reader fills the info block while its file is still open, and the file is then
        // closed so that none stays open between calls. The reader handle at +24 is kept for later
        // reopening.
        ImgManDilGetInfo(man, (int)hFile, dil, (tagINTERNALINFO*)info);
        *(int*)(info + 80) = 0;
        ImgManDilCloseFile(man, (int)hFile, dil);
        GlobalUnlock(hImage);
        *(int*)((byte*)man + 8) = 1;
        return hImage;
    }

    internal static int ImgManDilReopen(CImgMan* man, int hFile, int dil, int name)
    {
        // JpgOpen has already decoded the whole image into memory, so reader 3 is reopened from
        // its handle alone, without opening the file by name.
        CImgDil* d = ImgManDil(man, dil);
        if (dil == 3)
        {
            return JpgReopen((CJpgDil*)d, (void*)hFile, 0);
        }
        _OFSTRUCT of;
        // name is the pointer stored at info +60, passed as an int and cast back to the file name
        // string.
        int fh = OpenFile((sbyte*)name, &of, 0u);
        if (fh == -1)
        {
            *(int*)((byte*)d + 4) = 2;
            // A file that cannot be opened records error 2 on the reader and returns status 3, the
            // same pair JpgOpen uses when decoding fails.
            return 3;
        }
        switch (dil)
        {
        case 0:
            return TifReopen((CTifDil*)d, (void*)hFile, fh);
        case 1:
            return BmpReopen((CBmpDil*)d, (void*)hFile, fh);
        default:
            return PcxReopen((CPcxDil*)d, (void*)hFile, fh);
        }
    }

    internal static int ImgManDilSetPage(CImgMan* man, int hFile, int dil, int page)
    {
        // TIFF and PCX have their own page handling. Every other reader falls back to the shared
        // DilSetPage.
        if (dil == 0)
        {
            return TifSetPage((CTifDil*)ImgManDil(man, 0), (void*)hFile, page);
        }
        if (dil == 2)
        {
            return PcxSetPage((CPcxDil*)ImgManDil(man, 2), (void*)hFile, page);
        }
        return DilSetPage(ImgManDil(man, dil), (void*)hFile, page);
    }

    internal static int ImgManDilGetInfo(CImgMan* man, int hFile, int dil, tagINTERNALINFO* info)
    {
        // This dispatch is shared by all the Dil helpers: 0 is TIFF, 1 is BMP, 2 is PCX, and any
        // other index goes to JPEG.
        switch (dil)
        {
        case 0:
            return TifGetInfo((CTifDil*)ImgManDil(man, 0), (void*)hFile, info);
        case 1:
            return BmpGetInfo((CBmpDil*)ImgManDil(man, 1), (void*)hFile, info);
        case 2:
            return PcxGetInfo((CPcxDil*)ImgManDil(man, 2), (void*)hFile, info);
        default:
            return JpgGetInfo((CJpgDil*)ImgManDil(man, 3), (void*)hFile, info);
        }
    }

    internal static int ImgManDilCloseFile(CImgMan* man, int hFile, int dil)
    {
        // Called right after each open or full read, so that no reader file stays open between
        // calls.
        switch (dil)
        {
        case 0:
            return TifCloseFile((CTifDil*)ImgManDil(man, 0), (void*)hFile);
        case 1:
            return BmpCloseFile((CBmpDil*)ImgManDil(man, 1), (void*)hFile);
        case 2:
            return PcxCloseFile((CPcxDil*)ImgManDil(man, 2), (void*)hFile);
        default:
            return JpgCloseFile((CJpgDil*)ImgManDil(man, 3), (void*)hFile);
        }
    }

    internal static int ImgManDilClose(CImgMan* man, int hFile, int dil)
    {
        switch (dil)
        {
        case 0:
            return TifClose((CTifDil*)ImgManDil(man, 0), (void*)hFile);
        case 1:
            return BmpClose((CBmpDil*)ImgManDil(man, 1), (void*)hFile);
        case 2:
            return PcxClose((CPcxDil*)ImgManDil(man, 2), (void*)hFile);
        default:
            return JpgClose((CJpgDil*)ImgManDil(man, 3), (void*)hFile);
        }
    }

    internal static int ImgManSetError(CImgMan* man, int p1, int error, int hFile, int dil, int p5)
    {
        *(int*)((byte*)man + 12) = error;
        // Stores error in the manager's last-error slot (+12) and returns it unchanged.
        return error;
    }

    internal static int ImgManReadRows(CImgMan* man, int hFile, int dil, byte* buffer, uint start, uint count, uint width)
    {
        // width is the byte length of one row in buffer. Rows start to start + count - 1 are
        // written one after another, in the order the reader yields them.
        switch (dil)
        {
        case 0:
            return TifReadRows((CTifDil*)ImgManDil(man, 0), (void*)hFile, buffer, start, count, width, null);
        case 1:
            return BmpReadRows((CBmpDil*)ImgManDil(man, 1), (void*)hFile, buffer, start, count, width, null);
        case 2:
            return PcxReadRows((CPcxDil*)ImgManDil(man, 2), (void*)hFile, buffer, start, count, width, null);
        default:
            return JpgReadRows((CJpgDil*)ImgManDil(man, 3), (void*)hFile, buffer, start, count, width, null);
        }
    }

    internal static void ImgManFreeCache(CImgMan* man, void* hImage, int bDib, int bBitmap, int bMeta)
    {
        tagINTERNALINFO* info = ImgManLockInfo(man, hImage);
        if (info == null)
        {
            return;
        }
        // Each cached object (DIB at +28, bitmap at +32, metafile at +36) is freed only when its
        // flag is set and its handle is non-zero. Its slot is then cleared, so a second call
        // cannot free it twice.
        uint hDib = *(uint*)((byte*)info + 28);
        if (bDib != 0 && hDib != 0)
        {
            GlobalFree((void*)hDib);
            *(int*)((byte*)info + 28) = 0;
        }
        uint hBitmap = *(uint*)((byte*)info + 32);
        if (bBitmap != 0 && hBitmap != 0)
        {
            DeleteObject((void*)hBitmap);
            *(int*)((byte*)info + 32) = 0;
        }
        uint hMeta = *(uint*)((byte*)info + 36);
        if (bMeta != 0 && hMeta != 0)
        {
            DeleteMetaFile((HMETAFILE__*)hMeta);
            *(int*)((byte*)info + 36) = 0;
        }
        GlobalUnlock(hImage);
    }

    // The current page as a packed DIB (header, palette, bottom-up rows) in a new global block.
    internal static void* ImgManGetDib(CImgMan* man, void* hImage, int bWhole, tagSTATUS* status)
    {
        tagINTERNALINFO* info = ImgManLockInfo(man, hImage);
        if (info == null)
        {
            return null;
        }
        // +4 of the info block points at the reader-filled BITMAPINFOHEADER, and +8 holds the
        // length of that header plus its palette. The new DIB copies both as they are.
        byte* bi = (byte*)*(int*)((byte*)info + 4);
        int headSize = *(int*)((byte*)info + 8);
        int width = *(int*)(bi + 4);
        int height = *(int*)(bi + 8);
        // Rows are padded to 4-byte boundaries: width 10 at 24 bits gives (240 + 31) >> 5 << 2 =
        // 32 bytes.
        int stride = (width * *(ushort*)(bi + 14) + 31) >> 5 << 2;
        void* hDib = GlobalAlloc(8258u, (uint)(headSize + stride * height));
        byte* dib = (byte*)GlobalLock(hDib);
        // If the lock fails, the info block is unlocked, status 6 is set and null is returned.
        if (dib == null)
        {
            GlobalUnlock(hImage);
            *(int*)((byte*)man + 8) = 6;
            return null;
        }
        memcpy(dib, bi, (uint)headSize);
        byte* bits = dib + headSize;
        int hFile = *(int*)((byte*)info + 24);
        int dil = *(int*)((byte*)info + 20);
        // The file was closed when the image was opened, so it is reopened by name (info +60)
        // before this read and closed right after it.
        int result = ImgManDilReopen(man, hFile, dil, *(int*)((byte*)info + 60));
        if (result == 1)
        {
            // Reads every row, starting at 0, into the bits area with stride as the row length, so
            // each row lands at its padded position.
            result = ImgManReadRows(man, hFile, dil, bits, 0u, (uint)height, (uint)stride);
            ImgManDilCloseFile(man, hFile, dil);
        }
        GlobalUnlock(hImage);
        // If the reopen or the read fails, the new block is released and the reader's status
        // becomes the manager's status.
        if (result != 1)
        {
            GlobalUnlock(hDib);
            GlobalFree(hDib);
            *(int*)((byte*)man + 8) = result;
            return null;
        }
        // Rows are reversed in place by swapping pairs through one scratch row. For height 5, rows
        // 0 and 4 swap, then 1 and 3, and row 2 stays.
        byte* swap = (byte*)GlobalLock(GlobalAlloc(8258u, (uint)stride));
        for (int top = 0, bottom = height - 1; top < bottom; top++, bottom--)
        {
            memcpy(swap, bits + top * stride, (uint)stride);
            memcpy(bits + top * stride, bits + bottom * stride, (uint)stride);
            memcpy(bits + bottom * stride, swap, (uint)stride);
        }
        // The scratch block is released through GlobalHandle, since only its locked pointer was
        // kept.
        GlobalUnlock(GlobalHandle(swap));
        GlobalFree(GlobalHandle(swap));
        GlobalUnlock(hDib);
        *(int*)((byte*)man + 8) = 1;
        return hDib;
    }

    // A region of the current page (inclusive rectangle, whole page when null) as a packed DIB.
    internal static void* ImgManRenderRect(CImgMan* man, void* hImage, tagRECT* rect, uint flags, int mode)
    {
        // The whole page is decoded first and the rectangle is copied out of it. With no rectangle
        // the full DIB is returned as is, and a null DIB leaves the status set by ImgManGetDib.
        void* hFull = ImgManGetDib(man, hImage, 1, null);
        if (hFull == null || rect == null)
        {
            return hFull;
        }
        byte* src = (byte*)GlobalLock(hFull);
        // The header size is recomputed as 40 bytes plus 4 per palette entry counted at +32. For
        // example, 256 entries give 1064 bytes.
        int headSize = 40 + *(int*)(src + 32) * 4;
        int bitCount = *(ushort*)(src + 14);
        int srcStride = (*(int*)(src + 4) * bitCount + 31) >> 5 << 2;
        // Edges are inclusive: left 10 and right 19 give width 10.
        int width = rect->right - rect->left + 1;
        int height = rect->bottom - rect->top + 1;
        int dstStride = (width * bitCount + 31) >> 5 << 2;
        void* hDib = GlobalAlloc(8258u, (uint)(headSize + dstStride * height));
        byte* dst = (byte*)GlobalLock(hDib);
        memcpy(dst, src, (uint)headSize);
        *(int*)(dst + 4) = width;
        *(int*)(dst + 8) = height;
        *(int*)(dst + 20) = dstStride * height;
        // Both row pointers point at the last stored row of their buffer, after the destination
        // header already has the new width, height and image size (+20).
        ExtractDIB((tagBITMAPINFOHEADER*)src, src + headSize + (*(int*)(src + 8) - 1) * srcStride, dst + headSize + (height - 1) * dstStride, rect);
        GlobalUnlock(hDib);
        GlobalUnlock(hFull);
        // The full-page DIB is freed here. The caller owns the returned region block.
        GlobalFree(hFull);
        return hDib;
    }
}
