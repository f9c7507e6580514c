// The PDF writer glue's missing entries (open, start page, write row), over the pdfw* API of the
// PDF writer: each page holds one plain-row image placed at the fitted position, 8-bit RGB or a
// 1 bpp mask (the rows come with 0 = black; the mask paints the bits that are set).
internal unsafe partial class Module1
{
    private static int pdfRowsLeft;
    private static int pdfX100;
    private static int pdfY100;
    private static int pdfMask;

    internal static int pdfwOpen(sbyte* szDst, sbyte* perr)
    {
        if (0 == pdfwInit() || 0 == pdfwOpenNewDoc(szDst)) return pdfwSetError(perr, pdfwGetError());

        return 1;
    }

    internal static int pdfwStartPage(imgWritePageInfoR* ppg, int ctype, int x, int y, int w, int h, int pagew,
        int pageh)
    {
        var xres = *(int*)((int)ppg + 836);
        var yres = *(int*)((int)ppg + 840);
        pdfRowsLeft = h;
        pdfX100 = x * 7200 / xres;
        pdfY100 = (pageh - y - h) * 7200 / yres;
        pdfMask = 0 == ctype ? 1 : 0;
        if (0 == pdfwOpenPageDims(pixToPoints(pagew, xres), pixToPoints(pageh, yres)) ||
            0 == pdfwSetTfRes(xres, yres))
            return 0;

        return pdfwOpenTfRsrc(w, h, -3, 3 == ctype ? 1 : 0);
    }

    internal static int pdfwWriteRow(byte* p, int n)
    {
        var row = stackalloc byte[n];
        for (var i = 0; i < n; i++) row[i] = (byte)(0 != pdfMask ? ~p[i] : p[i]);

        if (0 == pdfwPassBytes(row, n)) return 0;

        if (0 != --pdfRowsLeft) return 1;

        int id;
        if (0 == pdfwCloseTfRsrc(&id) || 0 == pdfwPlaceTfRsrc(id, pdfX100, pdfY100, 0)) return 0;

        return pdfwClosePage();
    }
}
