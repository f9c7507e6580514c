// The image library's functions that the code calls and that had no body (the CPtv open/close, the
// CImgMan constructor, open, lock, page, render and rotate, the DIL dispatch, the TIFF IFD and row
// decoder entries). Decoding is handed to the framework (System.Drawing: TIFF, JPEG, BMP, PNG, GIF);
// the page becomes a 24-bit DIB in the image's tagINTERNALINFO, and the program's own crop (ExtractDIB)
// and rotation (Rotate24bitImage) code works on it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

internal static unsafe partial class Module1
{
    /// <summary>The decoded files, by DIL file handle (tagINTERNALINFO +24).</summary>
    private static readonly Dictionary<int, Image> dilFiles = new Dictionary<int, Image>();
    private static int dilNext = 1;

    /// <summary>CImgMan constructor: status OK.</summary>
    internal static CImgMan* cua(CImgMan* pIM)
    {
        *(int*)((nint)pIM + 8) = 1;
        return pIM;
    }

    internal static void cub(CImgMan* pIM)
    {
        *(int*)((nint)pIM + 8) = 0;
    }

    /// <summary>Locks an image handle: its tagINTERNALINFO, or null (status 4) when the handle is bad.</summary>
    internal static tagINTERNALINFO* cty(CImgMan* pIM, void* hImage)
    {
        tagINTERNALINFO* info = (null != hImage) ? (tagINTERNALINFO*)GlobalLock(hImage) : null;
        if (null == info)
        {
            *(int*)((nint)pIM + 8) = 4;
        }
        return info;
    }

    /// <summary>Records an error of a DIL call as the manager's status.</summary>
    internal static void ctl(CImgMan* pIM, int where, int code, int fh, int dil, int extra)
    {
        *(int*)((nint)pIM + 8) = code;
    }

    /// <summary>Opens an image file: page count (+76), page 0 decoded (+4/+8/+28). Null when the file
    /// can't be decoded.</summary>
    internal static void* ctx(CImgMan* pIM, sbyte* path, int a, int b, sbyte* options)
    {
        Image img;
        try
        {
            img = Image.FromFile(new string(path));
        }
        catch (Exception)
        {
            *(int*)((nint)pIM + 8) = 2;
            return null;
        }
        void* hImage = GlobalAlloc(0x2042u, (uint)sizeof(tagINTERNALINFO));
        int* info = (int*)GlobalLock(hImage);
        int fh = dilNext++;
        dilFiles[fh] = img;
        info[5] = 0;
        info[6] = fh;
        info[15] = (null != options) ? (int)options : 0;
        info[19] = Array.IndexOf(img.FrameDimensionsList, FrameDimension.Page.Guid) >= 0 ? img.GetFrameCount(FrameDimension.Page) : 1;
        cts(pIM, fh, 0, (tagINTERNALINFO*)info);
        info[20] = 0;
        GlobalUnlock(hImage);
        *(int*)((nint)pIM + 8) = 1;
        return hImage;
    }

    /// <summary>DIL reopen: the file is still decoded.</summary>
    internal static int cto(CImgMan* pIM, int fh, int dil, int param)
    {
        return dilFiles.ContainsKey(fh) ? 1 : 2;
    }

    /// <summary>DIL set page.</summary>
    internal static int ctv(CImgMan* pIM, int fh, int dil, int page)
    {
        Image img;
        if (!dilFiles.TryGetValue(fh, out img))
        {
            return 2;
        }
        if (page > 0 || Array.IndexOf(img.FrameDimensionsList, FrameDimension.Page.Guid) >= 0)
        {
            img.SelectActiveFrame(FrameDimension.Page, page);
        }
        return 1;
    }

    /// <summary>Drops the decoded page of an image before a new one (the DIB and its bitmap info).</summary>
    internal static void csz(CImgMan* pIM, void* hImage, int a, int b, int c)
    {
        int* info = (int*)GlobalLock(hImage);
        if (0 != info[7])
        {
            GlobalUnlock((void*)(nint)info[7]);
            GlobalFree((uint)info[7]);
        }
        info[1] = 0;
        info[2] = 0;
        info[7] = 0;
        GlobalUnlock(hImage);
    }

    /// <summary>DIL get info: the current page as a bottom-up 24-bit DIB (HGLOBAL at +28, kept locked;
    /// its BITMAPINFO at +4, the size of the bits at +8).</summary>
    internal static int cts(CImgMan* pIM, int fh, int dil, tagINTERNALINFO* pInfo)
    {
        Image img;
        if (!dilFiles.TryGetValue(fh, out img))
        {
            return 2;
        }
        int w = img.Width, h = img.Height;
        int stride = (w * 24 + 31) / 32 * 4;
        void* hDib = GlobalAlloc(0x2042u, (uint)(40 + stride * h));
        byte* dib = (byte*)GlobalLock(hDib);
        if (null == dib)
        {
            return 6;
        }
        tagBITMAPINFOHEADER* bih = (tagBITMAPINFOHEADER*)dib;
        bih->biSize = 40;
        bih->biWidth = w;
        bih->biHeight = h;
        bih->biPlanes = 1;
        bih->biBitCount = 24;
        bih->biSizeImage = (uint)(stride * h);
        using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
        {
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.DrawImage(img, 0, 0, w, h);
            }
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < h; y++)
            {
                memmove(dib + 40 + (h - 1 - y) * stride, (byte*)bd.Scan0 + y * bd.Stride, (uint)(w * 3));
            }
            bmp.UnlockBits(bd);
        }
        int* info = (int*)pInfo;
        info[1] = (int)dib;
        info[2] = stride * h;
        info[7] = (int)hDib;
        return 1;
    }

    /// <summary>DIL close file: the decoded file stays until the image is closed.</summary>
    internal static int ctp(CImgMan* pIM, int fh, int dil)
    {
        return 1;
    }

    /// <summary>DIL close: the decoded file goes.</summary>
    internal static int ctn(CImgMan* pIM, int fh, int dil)
    {
        Image img;
        if (dilFiles.TryGetValue(fh, out img))
        {
            img.Dispose();
            dilFiles.Remove(fh);
        }
        return 1;
    }

    /// <summary>Renders the image: a new DIB (HGLOBAL) of the part of the page inside rect (the whole
    /// page when rect is null), cut out with ExtractDIB.</summary>
    internal static void* ctc(CImgMan* pIM, void* hImage, tagRECT* rect, uint flags, int mode)
    {
        int* info = (int*)cty(pIM, hImage);
        if (null == info)
        {
            return null;
        }
        tagBITMAPINFOHEADER* bih = (tagBITMAPINFOHEADER*)(nint)info[1];
        void* hDib = null;
        if (null != bih)
        {
            tagRECT r;
            r.left = 0;
            r.top = 0;
            r.right = bih->biWidth - 1;
            r.bottom = bih->biHeight - 1;
            if (null != rect)
            {
                r.left = Math.Max(0, rect->left);
                r.top = Math.Max(0, rect->top);
                r.right = Math.Min(r.right, rect->right);
                r.bottom = Math.Min(r.bottom, rect->bottom);
            }
            int w = r.right - r.left + 1, h = r.bottom - r.top + 1;
            if (w > 0 && h > 0)
            {
                int srcStride = (bih->biWidth * 24 + 31) / 32 * 4;
                int stride = (w * 24 + 31) / 32 * 4;
                hDib = GlobalAlloc(0x2042u, (uint)(40 + stride * h));
                byte* dib = (byte*)GlobalLock(hDib);
                memmove(dib, bih, 40u);
                ((tagBITMAPINFOHEADER*)dib)->biWidth = w;
                ((tagBITMAPINFOHEADER*)dib)->biHeight = h;
                ((tagBITMAPINFOHEADER*)dib)->biSizeImage = (uint)(stride * h);
                byte* bits = (byte*)bih + 40;
                ExtractDIB(bih, bits + (bih->biHeight - 1) * srcStride, dib + 40 + (h - 1) * stride, &r);
                GlobalUnlock(hDib);
            }
        }
        GlobalUnlock(hImage);
        return hDib;
    }

    /// <summary>The image's bitmap info for page index when that page can be selected (null if not).</summary>
    internal static void* cue(CImgMan* pIM, void* hImage, int index, uint flags, int bSelect)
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

    /// <summary>Turns the image's page by angle (90, 180, 270) with the program's rotation code.</summary>
    internal static int cug(CImgMan* pIM, int img, int angle, int flags)
    {
        int* info = (int*)cty(pIM, (void*)(nint)img);
        if (null == info)
        {
            return 0;
        }
        tagBITMAPINFOHEADER* bih = (tagBITMAPINFOHEADER*)(nint)info[1];
        int ok = 0;
        if (null != bih && 24 == bih->biBitCount && (90 == angle || 180 == angle || 270 == angle))
        {
            uint w = (uint)bih->biWidth, h = (uint)bih->biHeight;
            uint ow = (180 == angle) ? w : h, oh = (180 == angle) ? h : w;
            int stride = (int)((ow * 24 + 31) / 32 * 4);
            void* hDib = GlobalAlloc(0x2042u, (uint)(40 + stride * (int)oh));
            byte* dib = (byte*)GlobalLock(hDib);
            memmove(dib, bih, 40u);
            // Rotate24bitImage walks the source as Height rows of Width pixels for 90/270 with the
            // output Width/Height, so it is given the output's size.
            Rotate24bitImage(bih, (byte*)bih + 40, dib + 40, (180 == angle) ? w : h, (180 == angle) ? h : w, angle);
            ((tagBITMAPINFOHEADER*)dib)->biWidth = (int)ow;
            ((tagBITMAPINFOHEADER*)dib)->biHeight = (int)oh;
            ((tagBITMAPINFOHEADER*)dib)->biSizeImage = (uint)(stride * (int)oh);
            GlobalUnlock((void*)(nint)info[7]);
            GlobalFree((uint)info[7]);
            info[1] = (int)dib;
            info[2] = stride * (int)oh;
            info[7] = (int)hDib;
            ok = 1;
        }
        GlobalUnlock((void*)(nint)img);
        return ok;
    }

    /// <summary>Opens an image file for the CPtv: a bitmap image data block ('SDMB' tag) holding the
    /// image manager's handle (+296), the page count (+308) and the rendered page (+332).</summary>
    internal static void* cqn(CPtv* pPTV, sbyte* name)
    {
        CImgMan* pIM = (CImgMan*)(nint)(*(int*)pPTV);
        void* hImage = (null != pIM) ? ImgManOpen(pIM, name, null) : null;
        if (null == hImage)
        {
            return null;
        }
        void* hData = GlobalAlloc(0x2042u, (uint)sizeof(vpImageData));
        int* data = (int*)GlobalLock(hData);
        int pages;
        data[0] = 1112360019;
        ImgManGetPageCount(pIM, hImage, &pages);
        data[74] = (int)hImage;
        data[77] = pages;
        data[83] = (int)GetDrawingImage(pIM, hImage, null, 0);
        GlobalUnlock(hData);
        return hData;
    }

    /// <summary>The opened image's rendered page (a DIB handle).</summary>
    internal static void* cqs(CPtv* pPTV, void* hData)
    {
        vpImageData* data = LockImageData(pPTV, hData);
        if (null == data)
        {
            return null;
        }
        void* hDib = (void*)(nint)(*(int*)((nint)data + 332));
        UnlockImageData(pPTV, hData);
        return hDib;
    }

    /// <summary>Closes a metafile image data block.</summary>
    internal static int cqt(CPtv* pPTV, void* hData)
    {
        GlobalFree(hData);
        return 1;
    }

    /// <summary>Closes a bitmap image data block: its image, its rendered page, the block.</summary>
    internal static int cqv(CPtv* pPTV, void* hData)
    {
        int* data = (int*)LockImageData(pPTV, hData);
        if (null == data)
        {
            return 0;
        }
        if (0 != data[74])
        {
            JpgReadImage((CImgMan*)(nint)(*(int*)pPTV), (void*)(nint)data[74]);
        }
        if (0 != data[83])
        {
            GlobalFree((uint)data[83]);
        }
        UnlockImageData(pPTV, hData);
        GlobalFree(hData);
        return 1;
    }

    /// <summary>The file is there.</summary>
    internal static int crk(sbyte* name)
    {
        return System.IO.File.Exists(new string(name)) ? 1 : 0;
    }

    // The DIL-level TIFF and JPEG decoder entries. The framework decodes the files (cts), so the TIFF
    // DIL's IFD reading and its CCITT and LZW row decoders, and libjpeg's decompressor, are not part of
    // this program's copy: they report a read error (DIL error 2, result 3).

    internal static int cxo(CTifDil* dil, int fh, int hdrOffset, int page, ushort* tiff)
    {
        *(int*)((nint)dil + 4) = 2;
        return 3;
    }

    internal static int cxn(CTifDil* dil, int fh, tagTiffStruct* ts, int hdrOffset)
    {
        *(int*)((nint)dil + 4) = 2;
        return 3;
    }

    internal static int cwb(tagFileStruct* fs, byte* row, int nPix)
    {
        return 3;
    }

    internal static int unCCITT2D(tagFileStruct* fs, byte* row, int nPix)
    {
        return 3;
    }

    internal static int LZWDecodeRow(void* fs, byte* row, int lzw)
    {
        return 3;
    }

    /// <summary>An LZW context (as a 32-bit pointer), reset for codes of codeSize bits.</summary>
    internal static int LZWOpenContext(int codeSize, int bTiff, int nPix, int rowBytes, int bMsb)
    {
        tagLZWCONTEXT* ctx = (tagLZWCONTEXT*)GlobalLock(GlobalAlloc(0x2042u, (uint)sizeof(tagLZWCONTEXT)));
        if (null == ctx)
        {
            return 0;
        }
        *(int*)((nint)ctx + 24) = codeSize;
        LZWResetContext(ctx);
        return (int)ctx;
    }

    internal static int jpeg_finish_decompress(jpeg_decompress_struct* cinfo)
    {
        return 1;
    }

    internal static void jpeg_destroy_decompress(jpeg_decompress_struct* cinfo)
    {
    }

    /// <summary>Starts the CCITT bit buffer of a row of nPix pixels (after the read buffer).</summary>
    internal static void initBBuf(tagFileStruct* fs, int nPix)
    {
        int* bits = (int*)((byte*)fs + *(int*)((byte*)fs + 212) + 216);
        bits[1] = nPix;
        *bits = nPix;
        *(int*)((byte*)fs + 204) = 0;
    }

    /// <summary>The next 32 bits of the TIFF read buffer (position +208, size +212, data +216), refilled
    /// from the file when used up; FillOrder 2 (+84) reverses the bits of each byte read.</summary>
    internal static uint wgetu(void* cData)
    {
        int size = *(int*)((nint)cData + 212);
        if (*(int*)((nint)cData + 208) >= size)
        {
            _lread(*(int*)((nint)cData + 4), (byte*)cData + 216, (uint)size);
            *(int*)((nint)cData + 208) = 0;
            if (2 == *(int*)((nint)cData + 84))
            {
                byte* p = (byte*)cData + 216;
                for (int n = size; n > 0; n--, p++)
                {
                    byte b = *p;
                    b = (byte)((b & 0xF0) >> 4 | (b & 0x0F) << 4);
                    b = (byte)((b & 0xCC) >> 2 | (b & 0x33) << 2);
                    *p = (byte)((b & 0xAA) >> 1 | (b & 0x55) << 1);
                }
            }
        }
        int pos = *(int*)((nint)cData + 208);
        *(int*)((nint)cData + 208) = pos + 4;
        return *(uint*)((byte*)cData + pos + 216);
    }
}
