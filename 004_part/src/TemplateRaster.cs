internal partial class Module1
{
    /// <summary>
    /// Returns 1 if any pixel is set in column x from row y downward over h rows, else 0. Pixels
    /// are packed eight per byte with the leftmost pixel in the high bit, so pixel x sits in byte x
    /// / 8 under mask 0x80 &gt;&gt; (x % 8). An x or y outside the page bitmap, or no page bitmap,
    /// yields 0 without reading any pixel.
    /// </summary>
    internal static unsafe int pageColumnHasInk(int x, int y, int h)
    {
        int row;
        byte* bits;
        int found;
        if (pageBitmap == null || x < 0 || x >= pageBitmap->pixWidth || y < 0 || y >= pageBitmap->pixHeight)
        {
            found = 0;
        }
        else
        {
            // The run is cut at the bitmap's bottom edge so the pointer never walks past the last
            // row. An h of zero or less skips the loop and yields 0.
            if (y + h > pageBitmap->pixHeight)
            {
                h = pageBitmap->pixHeight - y;
            }
            row = 0;
            // The scan walks down one column by adding rowStride per row and stops at the first
            // set pixel.
            bits = pageBitmap->bitsPtr + y * pageBitmap->rowStride + x / 8;
            byte mask = (byte)(0x80 >> x % 8);
            found = 0;
            while (row < h)
            {
                if ((*bits & mask) != 0)
                {
                    found = 1;
                    break;
                }
                ++row;
                bits += pageBitmap->rowStride;
            }
        }
        return found;
    }
    
    /// <summary>
    /// Shrinks a rectangle given in units of dpi to the tight box around the inked pixels inside it
    /// on the page bitmap, and writes that box back through the four pointers in the same units. It
    /// returns 1 when ink was found; on 0 the pointed-to values are left as they were. Rows are
    /// found by a masked byte scan of the clipped area, and columns by pageColumnHasInk over the
    /// clipped height.
    /// </summary>
    internal static unsafe int tptmain_fitrasterrect(int* px, int* py, int* pw, int* ph, int dpi)
    {
        int result;
        if (pageBitmap == null || dpi <= 0)
        {
            result = 0;
        }
        else
        {
            int userX = *px;
            int userY = *py;
            int userW = *pw;
            int userH = *ph;
            // The origin is rounded down and the size rounded up when converting to bitmap pixels,
            // so the pixel area never misses part of the requested area. For example, a user width
            // of 5 at dpi 100 on a 300 dpi bitmap gives (1500 + 99) / 100 = 15 pixels.
            int left = userX * pageBitmap->dpiX / dpi;
            int top = userY * pageBitmap->dpiY / dpi;
            int width = (userW * pageBitmap->dpiX + dpi - 1) / dpi;
            int height = (userH * pageBitmap->dpiY + dpi - 1) / dpi;
            byte* line = pageBitmap->bitsPtr;
            int bmWidth = pageBitmap->pixWidth;
            int bmHeight = pageBitmap->pixHeight;
            int bytesPerRow = pageBitmap->rowStride;
            // A negative origin is clipped to 0 and the size is reduced by the same amount, which
            // keeps the far edge fixed.
            if (left < 0)
            {
                width += left;
                left = 0;
            }
            if (top < 0)
            {
                height += top;
                top = 0;
            }
            // If nothing is left after clipping, or the start lies past the right or bottom edge,
            // the call returns 0 before any pixel is read.
            if (width <= 0 || left >= bmWidth || height <= 0 || top >= bmHeight)
            {
                result = 0;
            }
            else
            {
                if (left + width > bmWidth)
                {
                    width = bmWidth - left;
                }
                if (top + height > bmHeight)
                {
                    height = bmHeight - top;
                }
                int remaining = width;
                // bitOffset is the number of pixels from left up to the next byte boundary, and 0
                // when left is already aligned. For left 13 it is (8 - 5) % 8 = 3.
                int bitOffset = (8 - left % 8) % 8;
                int leadBits;
                if (bitOffset != 0)
                {
                    // The lead mask keeps the low bitOffset bits, which are the pixels from left
                    // to the end of its byte. For left 13 that is 0x07, covering pixels 13 to 15.
                    leadBits = 0xff >> 8 - bitOffset;
                }
                else
                {
                    leadBits = 0;
                }
                byte leadMask = (byte)leadBits;
                if (leadMask != 0)
                {
                    // When the whole width fits inside the first byte, the lead mask loses its low
                    // bits beyond the width, and nothing remains for the full bytes or the tail.
                    // With left 13 and width 2, 0x07 & (0xff << 1) gives 0x06, covering pixels 13
                    // and 14.
                    if (bitOffset > remaining)
                    {
                        leadMask = (byte)(leadMask & 255u << bitOffset - remaining);
                        remaining = 0;
                    }
                    else
                    {
                        remaining -= bitOffset;
                    }
                }
                // Whatever is left after the lead byte splits into whole bytes, each tested as a
                // unit, and a tail of fewer than 8 pixels.
                int fullBytes = remaining / 8;
                remaining %= 8;
                int trailBits;
                if (remaining != 0)
                {
                    // The tail mask keeps the high remaining bits, which are the leftmost pixels
                    // of the last byte. For 3 pixels, the byte cast of 0xff << 5 is 0xE0.
                    trailBits = 0xff << 8 - remaining;
                }
                else
                {
                    trailBits = 0;
                }
                byte trailMask = (byte)trailBits;
                // line now points at the byte that holds pixel (left, top). Each row scan starts
                // from it, and line steps one rowStride per row.
                line += bytesPerRow * top + left / 8;
                int row = 0;
                int found = 0;
                int lastRow = 0;
                int firstRow = 0;
                while (row < height)
                {
                    byte* p = line;
                    int hit = 0;
                    // hit is set if any masked part of the row has ink; the whole row is still
                    // walked after a hit.
                    if (leadMask != 0)
                    {
                        if ((*p & leadMask) != 0)
                        {
                            hit = 1;
                        }
                        p++;
                    }
                    for (int i = 0; i < fullBytes; i++)
                    {
                        if (*p != 0)
                        {
                            hit = 1;
                        }
                        p++;
                    }
                    if (trailMask != 0 && (*p & trailMask) != 0)
                    {
                        hit = 1;
                    }
                    if (hit != 0)
                    {
                        // The first inked row fixes the top, converted back to user units with
                        // rounding down. Later hits only move lastRow, which is one past the last
                        // inked row.
                        if (found == 0)
                        {
                            found = 1;
                            firstRow = row;
                            *py = (top + row) * dpi / pageBitmap->dpiY;
                        }
                        lastRow = row + 1;
                    }
                    ++row;
                    line += bytesPerRow;
                }
                // When ink was found, the height covers firstRow up to lastRow plus two extra
                // pixel rows, converted back with rounding up. For example, ink rows 10 to 19 on a
                // 300 dpi bitmap with dpi 100 give ((10 + 2) * 100 + 299) / 300 = 4.
                if (found != 0)
                {
                    *ph = ((lastRow - firstRow + 2) * dpi + pageBitmap->dpiY - 1) / pageBitmap->dpiY;
                    // Columns are searched only when some row had ink, and each column is tested
                    // over the full clipped height, not only over the inked rows. The left and
                    // width outputs follow the same rounding and two-pixel margin as the rows.
                    int foundCol = 0;
                    int col = 0;
                    int lastCol = 0;
                    int firstCol = 0;
                    while (col < width)
                    {
                        if (pageColumnHasInk(left + col, top, height) != 0)
                        {
                            if (foundCol == 0)
                            {
                                foundCol = 1;
                                firstCol = col;
                                *px = (left + col) * dpi / pageBitmap->dpiX;
                            }
                            lastCol = col + 1;
                        }
                        ++col;
                    }
                    *pw = ((lastCol - firstCol + 2) * dpi + pageBitmap->dpiX - 1) / pageBitmap->dpiX;
                }
                result = found;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Stores the character grid geometry in shared fields used by the grid conversion helpers
    /// below. The grid counts as on only when dpi is positive, and the call always returns 1
    /// whatever the values.
    /// </summary>
    internal static int tptmain_ConfigAsciiBMPageGrid(int dpi, int w, int h, int xo, int yo, int xmargin, int ymargin)
    {
        asciiGridDpi = dpi;
        asciiGridWidth = w;
        asciiGridHeight = h;
        asciiGridXOff = xo;
        asciiGridYOff = yo;
        asciiGridXMargin = xmargin;
        asciiGridYMargin = ymargin;
        int enabled;
        if (asciiGridDpi > 0)
        {
            enabled = 1;
        }
        else
        {
            enabled = 0;
        }
        asciiGridOn = enabled;
        int result = 1;
        return result;
    }
    
    /// <summary>
    /// Converts a bitmap row to grid units, truncating toward zero. For example, row 600 on a 300
    /// dpi bitmap with grid dpi 6 gives 12. A page bitmap must be present.
    /// </summary>
    internal static unsafe int asciiGridYFromBmp(int ybmp)
    {
        int result = ybmp * asciiGridDpi / pageBitmap->dpiY;
        return result;
    }
    
    /// <summary>
    /// Inverse of asciiGridYFromBmp, also truncating. It divides by asciiGridDpi, so the grid must
    /// be configured with a nonzero dpi.
    /// </summary>
    internal static unsafe int bmpYFromAsciiGrid(int yuser)
    {
        int result = yuser * pageBitmap->dpiY / asciiGridDpi;
        return result;
    }
    
    /// <summary>
    /// Horizontal counterpart of asciiGridYFromBmp, using the bitmap's horizontal dpi.
    /// </summary>
    internal static unsafe int asciiGridXFromBmp(int xbmp)
    {
        int result = xbmp * asciiGridDpi / pageBitmap->dpiX;
        return result;
    }
    
    /// <summary>
    /// Horizontal counterpart of bmpYFromAsciiGrid; it also needs a nonzero asciiGridDpi.
    /// </summary>
    internal static unsafe int bmpXFromAsciiGrid(int xuser)
    {
        int result = xuser * pageBitmap->dpiX / asciiGridDpi;
        return result;
    }
    
    internal static int squareOf(int n)
    {
        int result = n * n;
        return result;
    }
    
    /// <summary>
    /// Computes a smoothed energy at inx: the square of psrc[inx] plus the squares of its three
    /// neighbours on each side, halved once per step of distance. Indexes wrap around modulo dim,
    /// so the array is treated as circular, and they stay non-negative only when dim is at least 3.
    /// The value is stored in pdst[inx] and also returned; for example, 2 at inx with 4 on each
    /// side at distance 1 and zeros elsewhere gives 4 + 8 + 8 = 20.
    /// </summary>
    internal static unsafe int smoothSquaresAt(int* psrc, int* pdst, int inx, int dim)
    {
        int distance;
        int sum = squareOf(psrc[inx]);
        for (distance = 1; distance <= 3; distance++)
        {
            sum += squareOf(psrc[(inx + distance) % dim]) >> distance;
            sum += squareOf(psrc[(inx + dim - distance) % dim]) >> distance;
        }
        pdst[inx] = sum;
        int result = sum;
        return result;
    }
    
    /// <summary>
    /// Fills pdst with the smoothed value of every index and returns the index of the largest. Ties
    /// go to the later index because of &gt;=, so an all-zero input returns dim - 1. A dim of zero
    /// returns 0 and writes nothing.
    /// </summary>
    internal static unsafe int smoothedPeakIndex(int* psrc, int* pdst, int dim)
    {
        int index = 0;
        int bestIndex = 0;
        int bestValue = 0;
        while (index < dim)
        {
            int value = smoothSquaresAt(psrc, pdst, index, dim);
            if (value >= bestValue)
            {
                bestIndex = index;
                bestValue = value;
            }
            ++index;
        }
        int result = bestIndex;
        return result;
    }
    
    /// <summary>
    /// Turns the values upside down in place: each becomes the maximum minus itself, so the former
    /// highest entries become 0. The maximum is taken from a start of 0. The results are then
    /// divided by a common integer divisor so the largest drops below 16384; a peak of 100000 gives
    /// divisor 12 and a new peak of 8333. Peaks below 8192 give divisor 0 and are left unscaled.
    /// </summary>
    internal static unsafe void invertAndScale(int* psrc, int dim, int nmax)
    {
        int index = 0;
        int maxValue = 0;
        while (index < dim)
        {
            if (psrc[index] > maxValue)
            {
                maxValue = psrc[index];
            }
            ++index;
        }
        index = 0;
        while (index < dim)
        {
            psrc[index] = maxValue - psrc[index];
            ++index;
        }
        index = 0;
        maxValue = 0;
        while (index < dim)
        {
            if (psrc[index] > maxValue)
            {
                maxValue = psrc[index];
            }
            ++index;
        }
        int divisor = maxValue / 8192;
        if (divisor != 0)
        {
            index = 0;
            while (index < dim)
            {
                psrc[index] /= divisor;
                ++index;
            }
        }
    }
    
    /// <summary>
    /// Returns 1 only when every pixel of pSub equals the pixel of pBig under it, with pSub's
    /// top-left placed at (x, y). Both bitmaps must share dpi in each direction and pSub must lie
    /// wholly inside pBig; otherwise 0 is returned without comparing. A pSub with no rows matches
    /// trivially.
    /// </summary>
    internal static unsafe int bitmapMatchesAt(memMonoBitmapR* pBig, memMonoBitmapR* pSub, int x, int y)
    {
        int result;
        if (pBig == null || pSub == null || x < 0 || y < 0 || pBig->dpiX != pSub->dpiX || pBig->dpiY != pSub->dpiY || x + pSub->pixWidth > pBig->pixWidth || y + pSub->pixHeight > pBig->pixHeight)
        {
            result = 0;
        }
        else
        {
            // bigRow points at the byte holding pixel x of row y, and bigCol counts from x's bit
            // offset inside that byte. This lines the pixels up whatever x's byte alignment.
            byte* bigRow = pBig->bitsPtr + (y * pBig->rowStride + x / 8);
            int bitOffset = x % 8;
            byte* subRow = pSub->bitsPtr;
            int row = 0;
            int rows = pSub->pixHeight;
            int match = 1;
            for (; match != 0 && row < rows; subRow += pSub->rowStride)
            {
                int bigCol = bitOffset;
                int subCol = 0;
                int cols = pSub->pixWidth;
                while (subCol < cols)
                {
                    int bigBit;
                    if ((*(bigRow + bigCol / 8) & (0x80 >> bigCol % 8)) != 0)
                    {
                        bigBit = 1;
                    }
                    else
                    {
                        bigBit = 0;
                    }
                    int subBit;
                    if ((*(subRow + subCol / 8) & (0x80 >> subCol % 8)) != 0)
                    {
                        subBit = 1;
                    }
                    else
                    {
                        subBit = 0;
                    }
                    // A mismatch stops the outer loop once the current row is finished. Later
                    // pixels in that row are still compared but cannot restore the match.
                    if (subBit != bigBit)
                    {
                        match = 0;
                    }
                    ++subCol;
                    ++bigCol;
                }
                ++row;
                bigRow += pBig->rowStride;
            }
            result = match;
        }
        return result;
    }
    
    /// <summary>
    /// Finds the next run of set pixels in a packed row, at or after x and before dim. On success
    /// it writes the run's first pixel to *rx and its length to *rwidth and returns 1; with pixels
    /// 5 to 7 set and x 0 it gives 5 and 3. With no set pixel left it returns 0 and leaves both
    /// outputs unchanged.
    /// </summary>
    internal static unsafe int nextInkRun(byte* pbm, int x, int dim, int* rx, int* rwidth)
    {
        while (x < dim && ((*(pbm + x / 8) & (0x80 >> (x & 7))) == 0))
        {
            x++;
        }
        int inRange;
        if (x < dim)
        {
            inRange = 1;
        }
        else
        {
            inRange = 0;
        }
        int runLength;
        int found = inRange;
        if (found != 0)
        {
            // After this loop, x is one past the end of the run, so subtracting the run length
            // gives its start.
            runLength = 1;
            x++;
            while (x < dim && ((*(pbm + x / 8) & (0x80 >> (x & 7))) != 0))
            {
                runLength++;
                x++;
            }
            *rx = x - runLength;
            *rwidth = runLength;
        }
        int result = found;
        return result;
    }
    
    /// <summary>
    /// Replaces the shared searchPattern with a monochrome bitmap built from one source byte per
    /// pixel, read row by row with xpix bytes per row. Any previous pattern is freed first, so a
    /// zero size or a failed allocation leaves no pattern and returns 0. It returns 1 when the new
    /// pattern was allocated.
    /// </summary>
    internal static unsafe int tptmain_set_search_pattern(int xpix, int ypix, int dpi, sbyte* pbits)
    {
        if (searchPattern != null)
        {
            free((void*)searchPattern);
            searchPattern = null;
        }
        int col;
        int row;
        int result;
        int bytesPerRow;
        int size;
        if (0 == xpix || 0 == ypix)
        {
            result = 0;
        }
        else
        {
            // Rows are padded to whole bytes. The header and the pixels share one allocation, with
            // the pixel bits starting 24 bytes in, so one free releases both.
            bytesPerRow = (xpix + 7) / 8;
            size = bytesPerRow * ypix + 24;
            searchPattern = (memMonoBitmapR*)malloc((uint)size);
            if (searchPattern != null)
            {
                // Zero-filling the block leaves every pixel clear unless a source byte sets it.
                memset((void*)searchPattern, 0, (uint)size);
                searchPattern->bitsPtr = (byte*)searchPattern + 24;
                searchPattern->pixWidth = xpix;
                searchPattern->pixHeight = ypix;
                searchPattern->rowStride = bytesPerRow;
                // The same dpi is stored for both directions; bitmapMatchesAt compares bitmaps
                // only when their dpi agree in each direction.
                searchPattern->dpiX = dpi;
                searchPattern->dpiY = dpi;
                byte* line = searchPattern->bitsPtr;
                sbyte* src = pbits;
                for (row = 0; row < ypix; line += bytesPerRow, row++)
                {
                    for (col = 0; col < xpix; col++)
                    {
                        // The three listed codes set the pixel's bit in leftmost-high-bit order,
                        // and any other non-zero code leaves it clear.
                        switch (*src)
                        {
                            case 0:
                                continue;
                            case 49:
                            case 88:
                            case 120:
                                {
                                    byte* target = line + col / 8;
                                    *target = (byte)(*target | (0x80 >> (col & 7)));
                                    break;
                                }
                        }
                        src++;
                    }
                }
            }
            int allocated;
            if (searchPattern != null)
            {
                allocated = 1;
            }
            else
            {
                allocated = 0;
            }
            result = allocated;
        }
        return result;
    }
    
    /// <summary>
    /// Converts a user coordinate at udpi to horizontal page bitmap pixels; a nonzero bup rounds
    /// up, otherwise the result is truncated. For example, 10 at 72 dpi on a 300 dpi bitmap is 3000
    /// / 72 = 41.67, which gives 42 with bup and 41 without. udpi must be nonzero.
    /// </summary>
    internal static unsafe int userToBmpX(int uv, int udpi, int bup)
    {
        int rounding;
        if (bup != 0)
        {
            rounding = udpi - 1;
        }
        else
        {
            rounding = 0;
        }
        int result = (uv * pageBitmap->dpiX + rounding) / udpi;
        return result;
    }
    
    /// <summary>
    /// Vertical counterpart of userToBmpX, using the bitmap's vertical dpi.
    /// </summary>
    internal static unsafe int userToBmpY(int uv, int udpi, int bup)
    {
        int rounding;
        if (bup != 0)
        {
            rounding = udpi - 1;
        }
        else
        {
            rounding = 0;
        }
        int result = (uv * pageBitmap->dpiY + rounding) / udpi;
        return result;
    }
    
    /// <summary>
    /// Converts bitmap pixels back to user units at udpi; a nonzero bup rounds up by adding dpiX -
    /// 1 before dividing. For example, 42 pixels at 300 dpi to 72 dpi is 3024 / 300 = 10.08, which
    /// gives 11 with bup and 10 without.
    /// </summary>
    internal static unsafe int bmpToUserX(int bv, int udpi, int bup)
    {
        int rounding;
        if (bup != 0)
        {
            rounding = pageBitmap->dpiX - 1;
        }
        else
        {
            rounding = 0;
        }
        int result = (bv * udpi + rounding) / pageBitmap->dpiX;
        return result;
    }
    
    /// <summary>
    /// Vertical counterpart of bmpToUserX.
    /// </summary>
    internal static unsafe int bmpToUserY(int bv, int udpi, int bup)
    {
        int rounding;
        if (bup != 0)
        {
            rounding = pageBitmap->dpiY - 1;
        }
        else
        {
            rounding = 0;
        }
        int result = (bv * udpi + rounding) / pageBitmap->dpiY;
        return result;
    }
    
    /// <summary>
    /// Returns 1 when every pixel of row y from xl up to, but not including, xr is clear, and 0 at
    /// the first set pixel. It tests single bits up to the next byte boundary, then whole bytes at
    /// once, then the remaining bits. An empty or reversed span returns 1. Nothing is
    /// bounds-checked, so y and the span must lie inside pM.
    /// </summary>
    internal static unsafe int bitmapRowSpanClear(memMonoBitmapR* pM, int y, int xl, int xr)
    {
        byte* line = pM->bitsPtr + y * pM->rowStride;
        int col = xl;
        int remaining = xr - xl;
        int blank = 1;
        while (blank != 0 && remaining > 0 && (col & 7) != 0)
        {
            int clear;
            if (0 == (*(line + (col >> 3)) & (0x80 >> (col & 7))))
            {
                clear = 1;
            }
            else
            {
                clear = 0;
            }
            blank = clear;
            remaining--;
            col++;
        }
        while (blank != 0 && remaining >= 8)
        {
            int clear;
            if (0 == *(line + (col >> 3)))
            {
                clear = 1;
            }
            else
            {
                clear = 0;
            }
            blank = clear;
            remaining -= 8;
            col += 8;
        }
        while (blank != 0 && remaining > 0)
        {
            int clear;
            if (0 == (*(line + (col >> 3)) & (0x80 >> (col & 7))))
            {
                clear = 1;
            }
            else
            {
                clear = 0;
            }
            blank = clear;
            remaining--;
            col++;
        }
        int result = blank;
        return result;
    }
    
    /// <summary>
    /// Converts the rectangle from dpi units to page pixels, truncating, and clips it to the page.
    /// It then passes the area to qrastchrReadCode39 when fmt is 0 and returns that call's result.
    /// Any other fmt returns 0.
    /// </summary>
    internal static unsafe int tptmain_readbmapbarcode(int x, int y, int w, int h, int dpi, int fmt, sbyte* pDst, int nDst)
    {
        int result;
        if (pageBitmap == null || dpi <= 0)
        {
            result = 0;
        }
        else
        {
            byte* bits = pageBitmap->bitsPtr;
            int bmWidth = pageBitmap->pixWidth;
            int bmHeight = pageBitmap->pixHeight;
            int bytesPerRow = pageBitmap->rowStride;
            int left = x * pageBitmap->dpiX / dpi;
            int top = y * pageBitmap->dpiY / dpi;
            int width = w * pageBitmap->dpiX / dpi;
            int height = h * pageBitmap->dpiY / dpi;
            if (left < 0)
            {
                width += left;
                left = 0;
            }
            if (top < 0)
            {
                height += top;
                top = 0;
            }
            if (left + width > bmWidth)
            {
                width = bmWidth - left;
            }
            if (top + height > bmHeight)
            {
                height = bmHeight - top;
            }
            // Areas no more than 20 pixels high, or under 20 wide, are refused. A rectangle lying
            // off the page ends up with a non-positive size here and is refused as well.
            if (height <= 20 || width < 20)
            {
                result = 0;
            }
            else
            {
                int count = 0;
                switch (fmt)
                {
                    case 0:
                        count = qrastchrReadCode39(bits, bmWidth, bmHeight, bytesPerRow, left, top, width, height, pDst, nDst);
                        break;
                }
                result = count;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Sets every pixel of a rectangle given in dpi units on the page bitmap, or clears them when
    /// berase is nonzero, and returns 1. It returns 0 when there is no page bitmap, a dpi is not
    /// positive, or nothing of the rectangle lies on the page. Positions and sizes are truncated,
    /// so unlike tptmain_fitrasterrect the size can shrink by a fraction of a pixel.
    /// </summary>
    internal static unsafe int tptmain_fillbmaprect(int x, int y, int w, int h, int dpi, int berase)
    {
        int result;
        if (pageBitmap == null || pageBitmap->dpiY <= 0 || pageBitmap->dpiX <= 0 || dpi <= 0)
        {
            result = 0;
        }
        else
        {
            byte* line = pageBitmap->bitsPtr;
            int bmWidth = pageBitmap->pixWidth;
            int bmHeight = pageBitmap->pixHeight;
            int bytesPerRow = pageBitmap->rowStride;
            int top = y * pageBitmap->dpiY / dpi;
            int height = h * pageBitmap->dpiY / dpi;
            int left = x * pageBitmap->dpiX / dpi;
            int width = w * pageBitmap->dpiX / dpi;
            if (left < 0)
            {
                width += left;
                left = 0;
            }
            if (top < 0)
            {
                height += top;
                top = 0;
            }
            if (width <= 0 || left >= bmWidth || height <= 0 || top >= bmHeight)
            {
                result = 0;
            }
            else
            {
                if (left + width > bmWidth)
                {
                    width = bmWidth - left;
                }
                if (top + height > bmHeight)
                {
                    height = bmHeight - top;
                }
                line = line + (top * bytesPerRow + left / 8);
                int remaining = width;
                byte leadMask = 0;
                // The lead mask covers the pixels from left to the end of its byte, as low bits:
                // left 13 gives 3 pixels and mask 0x07. A width of 2 then strips the lowest bit,
                // leaving 0x06 for pixels 13 and 14.
                int leadBits = left & 7;
                if (leadBits != 0)
                {
                    leadBits = 8 - leadBits;
                    leadMask = (byte)((1 << leadBits) - 1);
                    if (leadBits > remaining)
                    {
                        leadMask &= (byte)~((1 << leadBits - remaining) - 1);
                        leadBits = remaining;
                    }
                    remaining -= leadBits;
                }
                int fullBytes = remaining / 8;
                if (fullBytes != 0)
                {
                    remaining -= fullBytes * 8;
                }
                int trailBits;
                if (remaining != 0)
                {
                    // The trail mask keeps the high remaining bits, so 3 leftover pixels give 0xE0
                    // after the byte cast.
                    trailBits = ~((1 << 8 - remaining) - 1);
                }
                else
                {
                    trailBits = 0;
                }
                byte trailMask = (byte)trailBits;
                int row = 0;
                while (row < height)
                {
                    byte* p = line;
                    int value;
                    // Partial bytes are combined with AND NOT or OR so that pixels outside the
                    // rectangle keep their value; full bytes are simply overwritten.
                    if (leadMask != 0)
                    {
                        if (berase != 0)
                        {
                            value = *p & ~leadMask;
                        }
                        else
                        {
                            value = *p | leadMask;
                        }
                        *p = (byte)value;
                        p++;
                    }
                    for (int i = 0; i < fullBytes; i++)
                    {
                        if (berase != 0)
                        {
                            value = 0;
                        }
                        else
                        {
                            value = 255;
                        }
                        *p = (byte)value;
                        p++;
                    }
                    if (trailMask != 0)
                    {
                        if (berase != 0)
                        {
                            value = *p & ~trailMask;
                        }
                        else
                        {
                            value = *p | trailMask;
                        }
                        *p = (byte)value;
                        p++;
                    }
                    row++;
                    line += bytesPerRow;
                }
                result = 1;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Always returns 0 and changes nothing.
    /// </summary>
    internal static int showbug()
    {
        int result = 0;
        return result;
    }
    
    /// <summary>
    /// Clears every pixel of a rectangle given in pB's own pixels, after clipping it to pB; if
    /// nothing is left after clipping, it does nothing. Unlike tptmain_fillbmaprect, the masks here
    /// mark pixels to keep and are applied with AND.
    /// </summary>
    internal static unsafe void bitmapClearRect(memMonoBitmapR* pB, int x, int y, int w, int h)
    {
        if (x < 0)
        {
            w += x;
            x = 0;
        }
        if (y < 0)
        {
            h += y;
            y = 0;
        }
        if (x + w > pB->pixWidth)
        {
            w = pB->pixWidth - x;
        }
        if (y + h > pB->pixHeight)
        {
            h = pB->pixHeight - y;
        }
        if (w > 0 && h > 0)
        {
            int bytesPerRow = pB->rowStride;
            byte* line = pB->bitsPtr + (y * bytesPerRow + x / 8);
            byte leadMask = 0;
            int bits = x % 8;
            // For x 13, bits becomes 3 and leadMask 0xF8, which keeps pixels 8 to 12. If w is only
            // 2, OR-ing 0xff >> 7 also keeps pixel 15, giving 0xF9, so only pixels 13 and 14 are
            // cleared.
            if (bits != 0)
            {
                bits = 8 - bits;
                leadMask = (byte)(255u << bits);
                if (w < bits)
                {
                    leadMask |= (byte)(0xff >> 8 - (bits - w));
                    w = 0;
                }
                else
                {
                    w -= bits;
                }
            }
            int fullBytes = w / 8;
            w %= 8;
            int trailBits;
            // The trail mask keeps the pixels to the right of the last w cleared ones; after
            // clearing 3 pixels it is 0xff >> 3 = 0x1F.
            if (w != 0)
            {
                trailBits = 0xff >> w;
            }
            else
            {
                trailBits = 0;
            }
            byte trailMask = (byte)trailBits;
            for (int row = 0; row < h; line += bytesPerRow, row++)
            {
                byte* p = line;
                if (leadMask != 0)
                {
                    *p = (byte)(*p & leadMask);
                    p++;
                }
                for (int i = 0; i < fullBytes; i++)
                {
                    *p = 0;
                    p++;
                }
                if (trailMask != 0)
                {
                    *p = (byte)(*p & trailMask);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns how far val may move down by up to delta without going below limit. That is delta
    /// when it fits, otherwise the distance to limit, or 0 if val is already at or below limit. For
    /// example, val 10, delta 4 and limit 8 give 2.
    /// </summary>
    internal static int stepDownClamped(int val, int delta, int limit)
    {
        int step;
        if (val - delta >= limit)
        {
            step = delta;
        }
        else
        {
            int rest;
            if (val > limit)
            {
                rest = val - limit;
            }
            else
            {
                rest = 0;
            }
            step = rest;
        }
        int result = step;
        return result;
    }
    
    /// <summary>
    /// Upward mirror of stepDownClamped: val 10, delta 4 and limit 12 give 2, and a val at or above
    /// limit gives 0.
    /// </summary>
    internal static int stepUpClamped(int val, int delta, int limit)
    {
        int step;
        if (val + delta <= limit)
        {
            step = delta;
        }
        else
        {
            int rest;
            if (val < limit)
            {
                rest = limit - val;
            }
            else
            {
                rest = 0;
            }
            step = rest;
        }
        int result = step;
        return result;
    }
    
    /// <summary>
    /// ORs npix pixels from bit position sx of ps into bit position dx of pd, one pixel at a time,
    /// so either position may have any byte alignment. A set source pixel sets the destination
    /// pixel, and a clear one leaves it as it was, so this never erases.
    /// </summary>
    internal static unsafe void copyInkBits(byte* pd, int dx, byte* ps, int sx, int npix)
    {
        while (npix > 0)
        {
            if ((*(ps + sx / 8) & (0x80 >> (sx & 7))) != 0)
            {
                *(pd + dx / 8) = (byte)(*(pd + dx / 8) | (0x80 >> (dx & 7)));
            }
            npix--;
            sx++;
            dx++;
        }
    }

    /// <summary>
    /// Looks for a fixed character pitch over a column span of text lines: the pitch delta and
    /// starting offset whose sampled columns carry the least ink. It adds lines one at a time and
    /// stops at the first line where the best candidate is no longer clearly lighter than the rest.
    /// On success it writes the offset, the pitch and the number of lines used, and returns 1.
    /// </summary>
    internal static unsafe int findCharPitch(memMonoBitmapR* pB, yhtR* plines, int nlines, int rx, int rw, int rngmax, int rngmin, int* rxoset, int* rdelta, int* rndo, int bforced)
    {
        int bestOffset = 0;
        int bestDelta = 0;
        int acceptedOffset = 0;
        int acceptedDelta = 0;
        int bytesPerRow = pB->rowStride;
        // counts holds one int per column per line, laid out line after line, so line k's column
        // col is at index k * rw + col.
        int size = rw * 4 * nlines;
        int* counts = (int*)malloc((uint)size);
        memset((void*)counts, 0, (uint)size);
        int line;
        int slot = 0;
        for (line = 0; line < nlines; line++)
        {
            // Each line starts at pixel row plines[line].v4 and spans plines[line].v8 rows. Its
            // count for a column is the number of set pixels in that column over those rows.
            byte* rowStart = pB->bitsPtr + bytesPerRow * plines[line].v4;
            int lineHeight = plines[line].v8;
            for (int col = 0, xpos = rx; col < rw; col++, xpos++, slot++)
            {
                byte* p = rowStart + xpos / 8;
                byte mask = (byte)(0x80 >> (xpos & 7));
                int inked = 0;
                for (int row = 0; row < lineHeight; row++, p += bytesPerRow)
                {
                    if ((*p & mask) != 0)
                    {
                        inked++;
                    }
                }
                counts[slot] = inked;
            }
        }
        // scale is the span width in whole multiples of the smallest pitch, so rngmin must be
        // positive.
        int scale = rw / rngmin;
        int total = 0;
        int lines = 0;
        int accepted = 1;
        for (line = 0; accepted != 0 && line < nlines; ++line)
        {
            // total is the running sum of line heights times scale. It is an upper bound for any
            // averaged sum below, so it serves as the starting best.
            total += scale * plines[line].v8;
            int best = total;
            int worst = 0;
            for (int delta = rngmin; delta <= rngmax; ++delta)
            {
                for (int offset = 0; offset < delta; ++offset)
                {
                    int sum = 0;
                    int samples = 0;
                    for (int col = offset; col < rw; col += delta, samples++)
                    {
                        int index = col;
                        for (int k = 0; k <= line; k++, index += rw)
                        {
                            sum += counts[index];
                        }
                    }
                    if (samples != 0)
                    {
                        sum = sum * scale / samples;
                    }
                    if (sum < best)
                    {
                        best = sum;
                        bestOffset = offset;
                        bestDelta = delta;
                    }
                    if (sum > worst)
                    {
                        worst = sum;
                    }
                }
            }
            // Unless forced, a line is accepted when the best sum is under a tenth of the worst,
            // or when it is both under a twentieth of total and under a sixth of the worst. The
            // first rejected line ends the search.
            if (bforced == 0 && best * 10 >= worst && (best * 20 >= total || best * 6 >= worst))
            {
                accepted = 0;
            }
            else
            {
                accepted = 1;
            }
            if (accepted != 0)
            {
                lines = line + 1;
                acceptedOffset = bestOffset;
                acceptedDelta = bestDelta;
            }
        }
        free((void*)counts);
        // Without bforced, at least two accepted lines are needed. With bforced, every line is
        // accepted and the outputs are always written.
        if (bforced == 0 && lines <= 1)
        {
            accepted = 0;
        }
        else
        {
            accepted = 1;
        }
        if (accepted != 0)
        {
            *rxoset = acceptedOffset;
            *rdelta = acceptedDelta;
            *rndo = lines;
        }
        int result = accepted;
        return result;
    }
    
    /// <summary>
    /// Reads text for each line and stores each non-empty result in the ASCII page at column
    /// ascii_x, one grid row per line. ascii_y advances for every line, including lines with no
    /// text, so grid rows stay aligned with the line list.
    /// </summary>
    internal static unsafe void storeLinesText(memMonoBitmapR* pB, yhtR* plines, int nlines, int rx, int rw, int ascii_x, int ascii_y, int spwd, sbyte* pszStr, int nStr)
    {
        qrastchrSetSpaceWidth(spwd);
        int line = 0;
        while (line < nlines)
        {
            *pszStr = 0;
            // The buffer's first byte is zeroed before each line, and text is stored only when
            // this call succeeds and leaves a nonzero first byte.
            if (qrastchrGetTextFromBMRect(pB->bitsPtr, pB->pixWidth, pB->pixHeight, pB->rowStride, plines[line].v4, plines[line].v8, rx, rw, pB->dpiX, pszStr, nStr, 0, 0, 0) != 0)
            {
                if (*pszStr != 0)
                {
                    asciipageStore(ascii_x, ascii_y, pszStr);
                }
            }
            ++line;
            ++ascii_y;
        }
    }
    
    /// <summary>
    /// Lowers ASCII uppercase letters by setting the 0x20 bit; every other value is returned
    /// unchanged.
    /// </summary>
    internal static int lowerAsciiChar(sbyte cc)
    {
        int lower;
        if (cc >= 0x41 && cc <= 90)
        {
            lower = cc | 0x20;
        }
        else
        {
            lower = cc;
        }
        int result = lower;
        return result;
    }
    
    /// <summary>
    /// Returns 1 when pmatch, compared case-insensitively, appears at the start of pstr once spaces
    /// in pstr are skipped; pstr may continue past the match. Spaces in pmatch are not skipped, and
    /// the pstr character compared is never a space, so a pmatch containing a space never matches.
    /// For example, "A B c" matches "abc". If pstr ends first, its terminating zero is compared and
    /// the match fails.
    /// </summary>
    internal static unsafe int matchIgnoringSpaces(sbyte* pstr, sbyte* pmatch)
    {
        int result = 1;
        while (result != 0 && *pmatch != 0)
        {
            while (32 == *pstr)
            {
                pstr++;
            }
            if (lowerAsciiChar(*pstr) != lowerAsciiChar(*pmatch))
            {
                result = 0;
            }
            else
            {
                pstr++;
                pmatch++;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Clears vertical strokes that are exactly two pixels wide and more than 40 rows tall from a
    /// packed bitmap of ph rows, bpr bytes per row and pw pixels. A stroke is recognised at its
    /// top: two set pixels with clear pixels to the left and right and clear pixels above all four
    /// positions. It is then followed down while the same clear-set-set-clear pattern holds.
    /// </summary>
    internal static unsafe void eraseThinVerticalLines(byte* pb, int bpr, int pw, int ph)
    {
        byte* below;
        byte* current;
        byte* above;
        int col;
        int run;
        int row;
        int next;
        int minRun = 40;
        above = pb;
        current = pb + bpr;
        // Scanning stops minRun - 1 rows from the bottom, and three columns short of the right
        // edge so that col + 2 stays inside the row.
        int lastRow = ph - minRun + 1;
        int lastCol = pw - 3;
        for (row = 1; row < lastRow; ++row, above += bpr, current += bpr)
        {
            col = 0;
            while (col < lastCol)
            {
                // After skipping the current ink and then the white, col sits on the first pixel
                // of the next ink run, so col - 1 is clear and at least 0.
                while (col < lastCol && (*(current + col / 8) & (0x80 >> (col & 7))) != 0)
                {
                    ++col;
                }
                while (col < lastCol && (*(current + col / 8) & (0x80 >> (col & 7))) == 0)
                {
                    col++;
                }
                if (col < lastCol && (*(current + (col + 1) / 8) & (0x80 >> (col + 1 & 7))) != 0 && (*(current + (col + 2) / 8) & (0x80 >> (col + 2 & 7))) == 0 && (*(above + (col - 1) / 8) & (0x80 >> (col - 1 & 7))) == 0 && (*(above + col / 8) & (0x80 >> (col & 7))) == 0 && (*(above + (col + 1) / 8) & (0x80 >> (col + 1 & 7))) == 0 && (*(above + (col + 2) / 8) & (0x80 >> (col + 2 & 7))) == 0)
                {
                    run = 1;
                    next = row + 1;
                    below = current + bpr;
                    while (next < ph && (*(below + (col - 1) / 8) & (0x80 >> (col - 1 & 7))) == 0 && (*(below + col / 8) & (0x80 >> (col & 7))) != 0 && (*(below + (col + 1) / 8) & (0x80 >> (col + 1 & 7))) != 0 && (*(below + (col + 2) / 8) & (0x80 >> (col + 2 & 7))) == 0)
                    {
                        ++run;
                        ++next;
                        below += bpr;
                    }
                    // Only the two stroke columns are cleared over the counted rows; the
                    // neighbouring columns are already clear.
                    if (run > minRun)
                    {
                        below = current;
                        for (var j = 0; j < run; ++j, below += bpr)
                        {
                            *(below + col / 8) = (byte)(*(below + col / 8) & ~(0x80 >> (col & 7)));
                            *(below + (col + 1) / 8) = (byte)(*(below + (col + 1) / 8) & ~(0x80 >> (col + 1 & 7)));
                        }
                    }
                    // Skipping the two stroke columns lets the scan continue from the pixel just
                    // right of them.
                    col += 2;
                }
            }
        }
    }
    
    /// <summary>
    /// Returns 0 for a terminating zero, a line feed or a carriage return, and 1 for any other
    /// character.
    /// </summary>
    internal static int isNotLineEnd(sbyte cc)
    {
        int result;
        switch (cc)
        {
            case 0:
            case 10:
            case 13:
                result = 0;
                break;
            default:
                result = 1;
                break;
        }
        return result;
    }
    
    /// <summary>
    /// Advances the pointer past one line break written as CR, LF, CR LF or LF CR. Any other
    /// character leaves the pointer where it was.
    /// </summary>
    internal static unsafe void skipLineBreak(sbyte** pps)
    {
        sbyte* ptr = *pps;
        if (13 == *ptr)
        {
            ptr++;
            if (10 == *ptr)
            {
                ptr++;
            }
        }
        else if (10 == *ptr)
        {
            ptr++;
            if (13 == *ptr)
            {
                ptr++;
            }
        }
        *pps = ptr;
    }
    
    internal static void tptmain_FreeAsciiPage()
    {
        asciipageFree();
    }
    
    internal static unsafe int tptmain_rastgridScan(void** rpCtx, int* rCols, int* rRows)
    {
        int result = rastgridScan(rpCtx, rCols, rRows);
        return result;
    }
    
    /// <summary>
    /// Writes len bytes from p to dic as a single fwrite item. The result is therefore 1 when the
    /// whole block was written and 0 otherwise, including when len is 0.
    /// </summary>
    internal static unsafe int tptmain_Edit_Stream_Insert(void* p, int len)
    {
        int result = (int)fwrite(p, (uint)len, 1u, dic);
        return result;
    }
    
    /// <summary>
    /// Hands out dhm even when it is null, and returns 1 only when it is not null.
    /// </summary>
    internal static unsafe int tptmain_get_tpt_name(sbyte** pp)
    {
        *pp = dhm;
        int found;
        if (dhm != null)
        {
            found = 1;
        }
        else
        {
            found = 0;
        }
        int result = found;
        return result;
    }
    
    internal static unsafe int tptmain_file_exists(sbyte* p)
    {
        int result = fileExists(p);
        return result;
    }
    
    /// <summary>
    /// Searches from *pp for the first case-insensitive occurrence of pmatch; on success it moves
    /// *pp just past it and returns 1. On failure *pp is unchanged and 0 is returned. An empty
    /// pmatch matches at once, unless *pp already points at the end of the string, which returns 0.
    /// </summary>
    internal static unsafe int skipPastNoCase(sbyte** pp, sbyte* pmatch)
    {
        int found;
        sbyte* ptr = *pp;
        int matchLength = (int)strlen(pmatch);
        while (*ptr != 0 && _strnicmp(pmatch, ptr, (uint)matchLength) != 0)
        {
            ptr++;
        }
        int notEnd;
        if (0 != *ptr)
        {
            notEnd = 1;
        }
        else
        {
            notEnd = 0;
        }
        found = notEnd;
        if (found != 0)
        {
            *pp = ptr + matchLength;
        }
        int result = found;
        return result;
    }

    /// <summary>
    /// Clears dji and dgm on every call, and runs overlayPageInit only when dge is zero.
    /// </summary>
    internal static unsafe void overlayInit()
    {
        dji = null;
        dgm = 0;
        if (dge != 0)
        {
            return;
        }

        overlayPageInit();
    }

    /// <summary>
    /// When dji is set, the overlay is cleared through pclSetOverlayDib before dispose_overlay is
    /// called on dji. dji is then nulled, so a repeated call skips both steps, and dgm is reset
    /// either way.
    /// </summary>
    internal static unsafe void overlayDispose()
    {
        if (dji != null)
        {
            pclSetOverlayDib(null, 0, 0);
            dispose_overlay(dji);
            dji = null;
        }

        dgm = 0;
    }

    /// <summary>
    /// Shuts the overlay down exactly as overlayDispose does.
    /// </summary>
    internal static void overlayQuit()
    {
        overlayDispose();
    }
}
