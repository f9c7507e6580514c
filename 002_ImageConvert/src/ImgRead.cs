/*
 * Opens an image once per file, selects one page at a time and hands its rows out from top to
 * bottom. tiffreadSetPage locks the page's pixels in rdData, records size and resolution in the
 * page block and chooses mono or colour. tiffreadGetRow then copies row rdRow and advances it.
 * These statics are shared, so only one file is read at a time. Failures record a code and message
 * for tiffreadGetLastError.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

// The image reader front end (tiffread*), which no part holds: TIFF (every compression, every page)
// and JPEG decoding is handed to System.Drawing. Rows come out as ctype 0 (1 bpp, 0 = black) or
// ctype 4 (24-bit BGR).
internal unsafe partial class Module1
{
    private static Image rdImage;
    private static Bitmap rdPage;
    private static BitmapData rdData;
    private static int rdRow;
    private static int rdInvert;
    private static bool rdMono;
    private static int rdError;
    private static IntPtr rdErrorText;

    /// <summary>
    /// Any file still open is closed first. An image without a page dimension, such as a JPEG,
    /// counts as one page.
    /// </summary>
    internal static int tiffreadOpenDoc(sbyte* pszPath, int* rnpages)
    {
        tiffreadClose();
        try
        {
            rdImage = Image.FromFile(new string(pszPath));
            *rnpages = Array.IndexOf(rdImage.FrameDimensionsList, FrameDimension.Page.Guid) >= 0
                ? rdImage.GetFrameCount(FrameDimension.Page)
                : 1;
        }
        catch (Exception e)
        {
            return tiffreadFail(1, e.Message);
        }

        return 1;
    }

    internal static int tiffreadSetPage(int nPage, imgWritePageInfoR* ppg)
    {
        tiffreadUnlockPage();
        try
        {
            if (nPage > 0) rdImage.SelectActiveFrame(FrameDimension.Page, nPage);

            var indexed = rdImage.PixelFormat == PixelFormat.Format1bppIndexed;
            // Mono means a 1 bpp indexed image, or property 0x102 with a first value byte of 1.
            rdMono = indexed || (Array.IndexOf(rdImage.PropertyIdList, 0x102) >= 0 &&
                                 1 == rdImage.GetPropertyItem(0x102).Value[0]);
            // A 1 bpp indexed page is locked in place, so rdPage is rdImage itself. Any other
            // image is copied and locked as 24-bit.
            rdPage = indexed ? (Bitmap)rdImage : new Bitmap(rdImage);
            rdData = rdPage.LockBits(new Rectangle(0, 0, rdPage.Width, rdPage.Height), ImageLockMode.ReadOnly,
                indexed ? PixelFormat.Format1bppIndexed : PixelFormat.Format24bppRgb);
            // If palette entry 0 is light, a 0 bit means white, so rows are inverted to keep 0 as
            // black.
            rdInvert = indexed && rdImage.Palette.Entries.Length > 0 && rdImage.Palette.Entries[0].GetBrightness() > 0.5f
                ? 1
                : 0;
            rdRow = 0;
            *(int*)((int)ppg + 852) = rdData.Width;
            *(int*)((int)ppg + 856) = rdData.Height;
            *(int*)((int)ppg + 836) = rdImage.HorizontalResolution >= 1f ? (int)(rdImage.HorizontalResolution + 0.5f) : 96;
            *(int*)((int)ppg + 840) = rdImage.VerticalResolution >= 1f ? (int)(rdImage.VerticalResolution + 0.5f) : 96;
            *(int*)((int)ppg + 872) = rdMono ? 1 : 24;
            *(int*)((int)ppg + 16) = rdData.Width;
            return rdMono ? 0 : 4;
        }
        catch (Exception e)
        {
            tiffreadFail(2, e.Message);
            return -1;
        }
    }

    internal static int tiffreadGetRow(byte* pbuf, int mxbytes)
    {
        if (rdData == null || rdRow >= rdData.Height) return tiffreadFail(3, "no more rows");

        var src = (byte*)rdData.Scan0 + rdRow * rdData.Stride;
        var n = (rdData.Width * (rdMono ? 1 : 24) + 7) / 8;
        if (n > mxbytes) n = mxbytes;

        // Indexed and colour rows are copied as they are. A mono image held as 24-bit is
        // thresholded on its middle byte, packed most significant bit first, with 0 past the
        // width. Eight shifts per byte push out whatever pbuf held.
        if (rdData.PixelFormat == PixelFormat.Format1bppIndexed || !rdMono)
            memcpy(pbuf, src, (uint)n);
        else
            for (var x = 0; x < n * 8; x++)
                pbuf[x >> 3] = (byte)(pbuf[x >> 3] << 1 | (x < rdData.Width && src[x * 3 + 1] >= 128 ? 1 : 0));

        if (0 != rdInvert)
            for (var i = 0; i < n; i++) pbuf[i] = (byte)~pbuf[i];

        rdRow++;
        return 1;
    }

    internal static void tiffreadUnlockPage()
    {
        if (rdData != null) rdPage.UnlockBits(rdData);

        // The indexed page is rdImage itself, so it is disposed only by tiffreadClose.
        if (rdPage != null && rdPage != rdImage) rdPage.Dispose();

        rdData = null;
        rdPage = null;
    }

    internal static void tiffreadClose()
    {
        tiffreadUnlockPage();
        rdImage?.Dispose();
        rdImage = null;
    }

    /// <summary>
    /// Keeps one ANSI copy of the latest message and frees the previous one. Returns 0 so callers
    /// can return its result directly.
    /// </summary>
    internal static int tiffreadFail(int code, string text)
    {
        rdError = code;
        if (rdErrorText != IntPtr.Zero) Marshal.FreeHGlobal(rdErrorText);

        rdErrorText = Marshal.StringToHGlobalAnsi(text);
        return 0;
    }

    /// <summary>
    /// The pointer stays valid until the next failure replaces the text.
    /// </summary>
    internal static int tiffreadGetLastError(sbyte** rstr)
    {
        *rstr = (sbyte*)rdErrorText;
        return rdError;
    }

    internal static int tiffrdFail()
    {
        sbyte* text;
        tiffreadLastError(&text);
        // The text is copied only when both the buffer and the text are non-null; the method
        // always returns 0.
        if (tiffrdErrBuf != null && text != null) strcpy(tiffrdErrBuf, text);

        return 0;
    }
}
