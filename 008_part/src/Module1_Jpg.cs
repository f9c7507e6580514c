/*
 * Implements the JPEG reader on top of System.Drawing. JpgOpen decodes the whole image in one step
 * into a global block of 24-bit rows padded to 4 bytes. It records the geometry and rounded
 * resolution in a 656-byte state block, which becomes the reader handle. JpgGetInfo builds a
 * 24-bit BITMAPINFOHEADER from that state. JpgReadRows serves row requests by copying from the
 * decoded block, so the file is not touched after JpgOpen.
 */
using System.Drawing;
using System.Drawing.Imaging;

internal unsafe partial class Module1
{
    internal static int JpgVerify(CJpgDil* dil, byte* lpVerfBuf, int fHand)
    {
        // Only the first two header bytes decide whether the file is accepted.
        return (*lpVerfBuf == 255 && lpVerfBuf[1] == 216) ? 1 : 0;
    }

    // The JPEG reader decodes through the framework (System.Drawing) into 24-bit rows:
    // tagJpgFileStruct +0 the rows' HGLOBAL, +4 width, +8 height, +12 row bytes, +16/+20 dpi, +40 current row.
    internal static int JpgOpen(CJpgDil* dil, sbyte* name, void** hFile, int flags, int width, int height)
    {
        Bitmap bitmap;
        try
        {
            // Any exception while loading the image yields error 2 on the reader and status 3.
            bitmap = new Bitmap(new string(name));
        }
        catch (System.Exception)
        {
            *(int*)((byte*)dil + 4) = 2;
            return 3;
        }
        using (bitmap)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            // Rows of w * 3 bytes are rounded up to a multiple of 4: width 5 gives (15 + 3) & -4 =
            // 16.
            int stride = (w * 3 + 3) & -4;
            void* hBits = GlobalAlloc(8258u, (uint)(stride * h));
            void* hJs = GlobalAlloc(8258u, 656u);
            byte* js = (byte*)GlobalLock(hJs);
            byte* bits = (byte*)GlobalLock(hBits);
            if (js == null || bits == null)
            {
                *(int*)((byte*)dil + 4) = 3;
                return 6;
            }
            // LockBits converts the image to 24 bits per pixel whatever its source format. Each
            // copy takes only w * 3 bytes, because data.Stride can differ from stride.
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < h; y++)
            {
                memcpy(bits + y * stride, (byte*)data.Scan0 + y * data.Stride, (uint)(w * 3));
            }
            bitmap.UnlockBits(data);
            GlobalUnlock(hBits);
            *(int*)js = (int)hBits;
            *(int*)(js + 4) = w;
            *(int*)(js + 8) = h;
            *(int*)(js + 12) = stride;
            *(int*)(js + 16) = (int)(bitmap.HorizontalResolution + 0.5f);
            *(int*)(js + 20) = (int)(bitmap.VerticalResolution + 0.5f);
            GlobalUnlock(hJs);
            *hFile = hJs;
            return 1;
        }
    }

    internal static int JpgGetInfo(CJpgDil* dil, void* hFile, tagINTERNALINFO* info)
    {
        byte* js = (byte*)GlobalLock(hFile);
        if (js == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        // Filled as a single-plane, 24-bit header with the image size set to stride * height. The
        // dpi values go through TifPelsPerMeter.
        byte* bi = TifInfoHeader(info, 40u);
        *(int*)bi = 40;
        *(int*)(bi + 4) = *(int*)(js + 4);
        *(int*)(bi + 8) = *(int*)(js + 8);
        *(ushort*)(bi + 12) = 1;
        *(ushort*)(bi + 14) = 24;
        *(int*)(bi + 20) = *(int*)(js + 12) * *(int*)(js + 8);
        *(int*)(bi + 24) = TifPelsPerMeter((uint)*(int*)(js + 16), 1u, 2);
        *(int*)(bi + 28) = TifPelsPerMeter((uint)*(int*)(js + 20), 1u, 2);
        *(int*)((byte*)info + 76) = 1;
        *(int*)((byte*)info + 80) = 0;
        GlobalUnlock(hFile);
        return 1;
    }

    internal static int JpgReadRows(CJpgDil* dil, void* hFile, byte* buffer, uint start, uint count, uint width, tagSTATUS* status)
    {
        byte* js = (byte*)GlobalLock(hFile);
        if (js == null)
        {
            *(int*)((byte*)dil + 4) = 4;
            return 8;
        }
        int stride = *(int*)(js + 12);
        byte* bits = (byte*)GlobalLock((void*)*(int*)js);
        uint height = *(uint*)(js + 8);
        // Rows past the image height are skipped. Each row copies at most the smaller of stride
        // and width, but buffer still advances by width.
        for (uint row = start; row < start + count && row < height; row++)
        {
            memcpy(buffer, bits + row * stride, ((uint)stride < width) ? (uint)stride : width);
            buffer += width;
        }
        GlobalUnlock((void*)*(int*)js);
        *(int*)(js + 40) = (int)(start + count);
        GlobalUnlock(hFile);
        return 1;
    }
}
