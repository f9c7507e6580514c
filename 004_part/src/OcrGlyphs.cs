/*
 * Bit-level helpers for 1-bit, MSB-first bitmaps. Glyph buffers carry a 16-byte header with
 * big-endian width at bytes 10–11 and height at 12–13, then packed rows of (width + 7) / 8 bytes,
 * optionally followed by a mask plane of the same row width whose set bits mark pixels to ignore.
 * glyphCutStrip builds such buffers from a page strip, glyphTrim shrinks them in place to their
 * ink bounding box, and glyphDiffCount and glyphExtraCount compare two of them pixel by pixel. The
 * other routines test, set, count or move pixels, rows, columns and runs in bitmaps addressed by a
 * bytes-per-row stride, group box records by horizontal overlap, and edit null-terminated byte
 * strings in place.
 */
using System;

internal partial class Module1
{
	/// <summary>
	/// Counts set bits in nba bytes starting at pa; an nba of zero or less gives 0.
	/// </summary>
	internal unsafe static int countBufferBits(byte* pa, int nba)
	{
		int nsum = 0;
		for (; nba > 0; nba = nba - 1, pa = pa + 1)
		{
			byte bt = *pa;
			while (bt != 0)
			{
				if ((bt & 1) != 0)
				{
					nsum = nsum + 1;
				}
				bt = (byte)(bt >> 1);
			}
		}
		return nsum;
	}
	/// <summary>
	/// nba and nbb are whole buffer sizes including the 16-byte headers, which are skipped, so only
	/// body bytes are compared, position by position, with the shorter body padded by zero bytes.
	/// </summary>
	internal unsafe static int glyphDiffCount(byte* pa, byte* pb, int nba, int nbb, int bDC)
	{
		nba = nba - 16;
		nbb = nbb - 16;
		pa = pa + 16;
		pb = pb + 16;
		// The mask plane is expected right after pb's body, so pdc starts at pb's first mask byte;
		// only pb's mask is consulted.
		byte* pdc = pb + nbb;
		int ndiff = 0;
		for (int n = nba < nbb ? nbb : nba; n != 0; n = n - 1, nba = nba - 1, nbb = nbb - 1)
		{
			byte ba = 0;
			if (nba > 0)
			{
				ba = *pa;
				pa = pa + 1;
			}
			byte bb = 0;
			if (nbb > 0)
			{
				bb = *pb;
				pb = pb + 1;
			}
			// A set mask bit removes that pixel from both sides, so it never counts as a
			// difference; once pb's body is used up no mask byte is read.
			if (bDC != 0 && nbb > 0)
			{
				byte msk = (byte)~*pdc;
				pdc = pdc + 1;
				ba = (byte)(ba & msk);
				bb = (byte)(bb & msk);
			}
			// Example: ba 0xA0 and bb 0x81 differ in bits 0x20 and 0x01, adding 2.
			if (ba != bb)
			{
				for (byte bit = 1; bit != 0; bit = (byte)(bit << 1))
				{
					if ((ba & bit) != (bb & bit))
					{
						ndiff = ndiff + 1;
					}
				}
			}
		}
		return ndiff;
	}
	/// <summary>
	/// Same walk as glyphDiffCount, but counts only pixels set in pa and clear in pb, so it is one-sided:
	/// swapping the arguments changes the result.
	/// </summary>
	internal unsafe static int glyphExtraCount(byte* pa, byte* pb, int nba, int nbb, int bDC)
	{
		nba = nba - 16;
		nbb = nbb - 16;
		pa = pa + 16;
		pb = pb + 16;
		byte* pdc = pb + nbb;
		int nextra = 0;
		for (int n = nba < nbb ? nbb : nba; n != 0; n = n - 1, nba = nba - 1, nbb = nbb - 1)
		{
			byte ba = 0;
			if (nba > 0)
			{
				ba = *pa;
				pa = pa + 1;
			}
			byte bb = 0;
			if (nbb > 0)
			{
				bb = *pb;
				pb = pb + 1;
			}
			if (bDC != 0 && nbb > 0)
			{
				byte msk = (byte)~*pdc;
				pdc = pdc + 1;
				ba = (byte)(ba & msk);
				bb = (byte)(bb & msk);
			}
			// Example: ba 0xA0 and bb 0x81 add 1 here, for bit 0x20; bit 0x01 is set only in bb
			// and is not counted.
			if (ba != bb)
			{
				for (byte bit = 1; bit != 0; bit = (byte)(bit << 1))
				{
					if ((ba & bit) != 0 && (bb & bit) == 0)
					{
						nextra = nextra + 1;
					}
				}
			}
		}
		return nextra;
	}
	/// <summary>
	/// Example: bytes 0x01 and 0x2C at offsets 10 and 11 give 300 columns.
	/// </summary>
	internal unsafe static void glyphGetSize(byte* pb, int* r_rows, int* r_cols)
	{
		*r_cols = (*(pb + 10) << 8) + *(pb + 11);
		*r_rows = (*(pb + 12) << 8) + *(pb + 13);
	}
	/// <summary>
	/// Shrinks a glyph buffer in place to the bounding box of its ink, rewriting the header size
	/// and repacking the rows; r_nbytes, r_rows and r_cols are optional outputs.
	/// </summary>
	internal unsafe static void glyphTrim(byte* pb, int* r_rows, int* r_cols, int* r_nbytes)
	{
		int widl = (*(pb + 10) << 8) + *(pb + 11);
		int highl = (*(pb + 12) << 8) + *(pb + 13);
		int nbytecnt = (widl + 7) / 8;
		byte* pbi = pb + 16;

		int top;
		// top ends at the first row holding ink, or at highl when every row is blank.
		for (top = 0; top < highl && is_row_blank(pbi, widl, highl, nbytecnt, top) != 0; top = top + 1)
		{
		}

		// bottom is one past the last inked row, so an all-blank glyph gets height 0, and width 0
		// likewise from the column scans.
		int bottom = top;
		for (int y = top; y < highl; y = y + 1)
		{
			if (is_row_blank(pbi, widl, highl, nbytecnt, y) == 0)
			{
				bottom = y + 1;
			}
		}

		// The column scans mirror the row scans: left is the first inked column, right one past
		// the last.
		int left;
		for (left = 0; left < widl && is_col_blank(pbi, widl, highl, nbytecnt, left) != 0; left = left + 1)
		{
		}

		int right = left;
		for (int x = left; x < widl; x = x + 1)
		{
			if (is_col_blank(pbi, widl, highl, nbytecnt, x) == 0)
			{
				right = x + 1;
			}
		}

		int w2 = right - left;
		int h2 = bottom - top;
		int pixw = nbytecnt;
		// When the box already fills the glyph, the body and header are left as they were.
		if (left != 0 || top != 0 || w2 != widl || h2 != highl)
		{
			pixw = (w2 + 7) / 8;

			// Rows are rewritten into the same buffer with the narrower stride pixw; each output
			// byte lands at or before every source byte still to be read, so copying forward never
			// overwrites unread pixels.
			byte* pbo = pbi;
			byte* prow = pbi + top * nbytecnt;
			for (int y = 0; y < h2; y = y + 1, prow = prow + nbytecnt)
			{
				int sx = left;
				int remain = w2;
				for (int isets = 0; isets < pixw; isets = isets + 1, remain = remain - 8)
				{
					byte bt = 0;
					byte msk = 128;
					// Packs up to eight source pixels from column sx into one output byte; a row's
					// last byte takes only remain pixels and keeps its low bits clear. Example: w2
					// = 10 gives pixw 2, filled with 8 then 2 pixels.
					for (int i = remain < 8 ? remain : 8; i != 0; i = i - 1, msk = (byte)(msk >> 1), sx = sx + 1)
					{
						if ((*(prow + sx / 8) & (128 >> (sx & 7))) != 0)
						{
							bt = (byte)(bt | msk);
						}
					}

					*pbo = bt;
					pbo = pbo + 1;
				}
			}

			*(pb + 10) = (byte)(w2 >> 8);
			*(pb + 11) = (byte)(w2);
			*(pb + 12) = (byte)(h2 >> 8);
			*(pb + 13) = (byte)(h2);
		}

		// Example: a trimmed glyph of 10 columns by 12 rows gives 12 * 2 + 16 = 40 bytes.
		if (r_nbytes != null)
		{
			*r_nbytes = h2 * pixw + 16;
		}

		if (r_rows != null)
		{
			*r_rows = h2;
		}

		if (r_cols != null)
		{
			*r_cols = w2;
		}
	}
	/// <summary>
	/// Cuts a w-pixel column strip at x out of a page into pcharmap after its 16-byte header,
	/// dropping leading rows that qrastchrIsRangeClearMasked treats as blank. Trailing blank rows are copied but left out
	/// of the stored height.
	/// </summary>
	internal unsafe static void glyphCutStrip(byte* pb, int rows, int bpr, int x, int w, byte* pcharmap, int* r_nbytes, byte* pdc, int* r_nbotwhite, int* r_nrows)
	{
		int j;
		int y;
		int nbytw;
		int nplanes;

		// Example: w = 10 gives nbytw 2; pcharmap must hold 16 header bytes plus nbytw * rows per
		// plane.
		nbytw = (w + 7) / 8;

		nplanes = pdc != null ? 2 : 1;
		// The buffer is cleared for both planes up front, since qrastchrCopyBits only ORs in set bits.
		memset((void*)(pcharmap + 16), 0, (uint)(nbytw * rows * nplanes));

		for (y = 0; y < rows && qrastchrIsRangeClearMasked(pb, bpr, y, x, w, rows, pdc) != 0; y = y + 1)
		{
		}

		// imat keeps the first kept page row so the mask plane below starts from the same row.
		int imat = y;
		int itotw;
		for (j = 0, itotw = 0; y < rows; y = y + 1, j = j + 1)
		{
			qrastchrCopyBits(pb + y * bpr, x, w, pcharmap + 16 + j * nbytw);
			// itotw counts blank rows since the last inked one and resets on ink, so afterwards it
			// holds the trailing blank run. Example: 5 rows copied with the last 2 blank gives
			// whiH 3.
			itotw = qrastchrIsRangeClearMasked(pb, bpr, y, x, w, rows, pdc) != 0 ? itotw + 1 : 0;
		}

		// If every row is blank, imat equals rows, nothing is copied, the stored height and
		// r_nrows are 0 and r_nbytes is 16.
		int whiH = j - itotw;
		if (r_nbotwhite != null)
		{
			*r_nbotwhite = itotw;
		}

		if (r_nrows != null)
		{
			*r_nrows = whiH;
		}
		pcharmap[10] = (byte)(w >> 8);
		pcharmap[11] = (byte)(w);
		pcharmap[12] = (byte)(whiH >> 8);
		pcharmap[13] = (byte)(whiH);

		int h2 = whiH * nbytw + 16;
		if (r_nbytes != null)
		{
			*r_nbytes = h2;
		}

		if (pdc != null)
		{
			// The mask plane begins right after the image body, with the same row width and
			// starting row imat, which is the layout glyphDiffCount and glyphExtraCount read.
			byte* pbdoc = pcharmap + h2;
			// The mask is copied in whole bytes, nbytw * 8 pixels wide, so w = 10 takes 16 mask
			// columns from x.
			int imsk = nbytw << 3;
			for (j = 0; j < whiH; j = j + 1)
			{
				qrastchrCopyBits(pdc + (j + imat) * bpr, x, imsk, pbdoc + j * nbytw);
			}
		}
	}
	/// <summary>
	/// Example: x = 10 tests byte y * cbpr + 1 with mask 0x20.
	/// </summary>
	internal unsafe static int bitmapGetPixel(byte* p, int w, int h, int cbpr, int x, int y)
	{
		return (*(p + (y * cbpr + x / 8)) & (byte)(128 >> (x & 7))) != 0 ? 1 : 0;
	}
	/// <summary>
	/// Clears one pixel with the same addressing as bitmapGetPixel, keeping the rest of the byte.
	/// </summary>
	internal unsafe static void bitmapClearPixel(byte* p, int w, int h, int cbpr, int x, int y)
	{
		*(p + (y * cbpr + x / 8)) = (byte)(*(p + (y * cbpr + x / 8)) & ~(128 >> (x & 7)));
	}
	/// <summary>
	/// x and y must lie inside the bitmap, as nothing here checks them.
	/// </summary>
	internal unsafe static void bitmapSetPixel(byte* p, int w, int h, int cbpr, int x, int y)
	{
		*(p + (y * cbpr + x / 8)) = (byte)(*(p + (y * cbpr + x / 8)) | (128 >> (x & 7)));
	}
	/// <summary>
	/// Skips zero bytes across all cbpr * h bytes, then finds the leftmost set bit in the first
	/// nonzero byte. Example: cbpr 3 and first nonzero byte at index 7 holding 0x20 give ry 2 and
	/// rx 10. With every byte zero it returns 0 and leaves rx and ry untouched.
	/// </summary>
	internal unsafe static int bitmapFirstPixel(byte* p, int w, int h, int cbpr, int* rx, int* ry)
	{
		int i;
		byte b;
		int c, f;

		for (i = 0; i < (cbpr * h) && 0 == *p; i = i + 1)
		{
			p = p + 1;
		}

		f = i < (cbpr * h) ? 1 : 0;
		if (f != 0)
		{
			*ry = i / cbpr;
			c = ((i % cbpr) * 8);
			for (b = *p; 0 == (b & 128); c = c + 1)
			{
				b = (byte)(b << 1);
			}

			*rx = c;
		}

		return f;
	}
	/// <summary>
	/// pe and pt share width, height and stride; out-of-range coordinates or a clear pixel leave
	/// both unchanged.
	/// </summary>
	internal unsafe static void bitmapMovePixel(byte* pe, byte* pt, int w, int h, int cbpr, int x, int y)
	{
		if (((x >= 0 && x < w) && (y >= 0 && y < h)) && bitmapGetPixel(pe, w, h, cbpr, x, y) != 0)
		{
			bitmapClearPixel(pe, w, h, cbpr, x, y);
			bitmapSetPixel(pt, w, h, cbpr, x, y);

		}
	}
	/// <summary>
	/// Returns 1 at the first set pixel among cols pixels from x in row y, and 0 if all are clear
	/// or cols is 0 or less.
	/// </summary>
	internal unsafe static int rowRangeHasInk(byte* pb, int bpr, int y, int x, int cols)
	{
		int n;
		pb = pb + bpr * y;
		for (n = 0; n < cols && 0 == (*(pb + x / 8) & 128 >> (x & 7)); n = n + 1, x = x + 1)
		{
		}

		return n < cols ? 1 : 0;
	}
	/// <summary>
	/// For each of ph rows, every pixel set in the packed glyph ps clears the page pixel at x + j;
	/// page pixels under clear glyph pixels are kept. ps advances by (pw + 7) / 8 bytes per row, pd
	/// by dbpr.
	/// </summary>
	internal unsafe static void eraseGlyphPixels(byte* pd, int dbpr, int x, byte* ps, int pw, int ph)
	{
		int j, imat, s2;
		int s2bpr = (pw + 7) / 8;
		for (s2 = 0; s2 < ph; s2 = s2 + 1, pd = pd + dbpr, ps = ps + s2bpr)
		{
			imat = x;
			for (j = 0; j < pw; j = j + 1, imat = imat + 1)
			{
				if ((*(ps + j / 8) & 128 >> (j & 7)) != 0)
				{
					*(pd + imat / 8) = (byte)(*(pd + imat / 8) & ~(128 >> (imat & 7)));
				}
			}

		}
	}
	/// <summary>
	/// Only set source pixels are written, so bits already set in pd stay set; pd must start clear
	/// for an exact copy.
	/// </summary>
	internal unsafe static void copySetBits(byte* pd, int dx, byte* ps, int sx, int w)
	{
		for (; w-- != 0; sx = sx + 1, dx = dx + 1)
		{
			if ((*(ps + (sx >> 3)) & 128 >> (sx & 7)) != 0)
			{
				*(pd + (dx >> 3)) = (byte)(*(pd + (dx >> 3)) | 128 >> (dx & 7));
			}
		}
	}
	/// <summary>
	/// Reads a point count at +12 of pw and, at +16, the address of 8-byte points with x at +0 and
	/// y at +4, writing min x, min y, max x and max y to po at +12, +16, +20 and +24.
	/// </summary>
	internal unsafe static void outlineBounds(srchR* pw, olrectR* po)
	{
		int j;
		ptR* pt;
		int imat;
		for (j = 0, pt = (ptR*)*(int*)((byte*)pw + 16); j < *(int*)((byte*)pw + 12); j = j + 1, pt = (ptR*)((byte*)pt + 8))
		{
			// Index 0 seeds all four fields; with a count of 0 the loop leaves po as it was and
			// only the halving below applies.
			if (0 == j || *(int*)pt < *(int*)((byte*)po + 12))
			{
				*(int*)((byte*)po + 12) = *(int*)pt;
			}
			if (0 == j || *(int*)pt > *(int*)((byte*)po + 20))
			{
				*(int*)((byte*)po + 20) = *(int*)pt;
			}
			if (0 == j || *(int*)((byte*)pt + 4) < *(int*)((byte*)po + 16))
			{
				*(int*)((byte*)po + 16) = *(int*)((byte*)pt + 4);
			}
			if (0 == j || *(int*)((byte*)pt + 4) > *(int*)((byte*)po + 24))
			{
				*(int*)((byte*)po + 24) = *(int*)((byte*)pt + 4);
			}
		}
		// The box is halved: extents become (max - min + 1) / 2 and minimums (min + 1) / 2.
		// Example: x from 3 to 10 gives half-width 4, new min 2 and new max 6.
		imat = (*(int*)((byte*)po + 20) - *(int*)((byte*)po + 12) + 1) / 2;
		int jmat = (*(int*)((byte*)po + 24) - *(int*)((byte*)po + 16) + 1) / 2;
		*(int*)((byte*)po + 12) = (*(int*)((byte*)po + 12) + 1) / 2;
		*(int*)((byte*)po + 20) = *(int*)((byte*)po + 12) + imat;
		*(int*)((byte*)po + 16) = (*(int*)((byte*)po + 16) + 1) / 2;
		*(int*)((byte*)po + 24) = *(int*)((byte*)po + 16) + jmat;
	}
	/// <summary>
	/// Returns 1 when the overlap of the two ranges is more than half the length of either, else 0.
	/// Example: 0–10 and 6–20 overlap by 4, and 8 fits within both lengths, giving 0; 0–10 and 4–30
	/// overlap by 6, and 12 &gt; 10 gives 1.
	/// </summary>
	internal static int rangesOverlapHalf(int l1, int r1, int l2, int r2)
	{
		int bisov;
		int len1p, ml2, isect;

		ml2 = r1 - l1;
		len1p = r2 - l2;
		isect = (l1 < l2 ? l2 : l1);
		int ovlp = (r1 > r2 ? r2 : r1);
		return ((bisov = ((ovlp - isect) * 2 <= ml2 && (ovlp - isect) * 2 <= len1p ? 0 : 1))) == 0 ? 0 : 1;
	}
	/// <summary>
	/// Groups boxes, 28 bytes each, whose horizontal ranges overlap into chains linked through the
	/// field at +8, each from its head, whose index goes to the +4 field of box g for group g. The
	/// merged range widens as members join. The group count goes to r_nchars.
	/// </summary>
	internal unsafe static void groupOverlappingBoxes(olrectR* pol, int nol, int* r_nchars)
	{
		byte* pb = (byte*)pol;
		int i;
		// -1 at +4 marks a box not yet grouped; -1 at +8 ends a chain.
		for (i = 0; i < nol; i++)
		{
			*(int*)(pb + i * 28 + 4) = -1;
			*(int*)(pb + i * 28 + 8) = -1;
		}
		int n, m;
		for (n = 0, m = 0; n < nol; n++)
		{

			if (*(int*)(pb + n * 28 + 4) < 0)
			{
				*(int*)(pb + m * 28 + 4) = n;
				int tmp = n;
				int left = *(int*)(pb + n * 28 + 12);
				int right = *(int*)(pb + n * 28 + 20);
				for (int k = n + 1; k < nol; k++)
				{
					// Candidates are tested against the group's span so far, so a box can join
					// through the widening from earlier members.
					if (*(int*)(pb + k * 28 + 4) < 0 && rangesOverlapHalf(left, right, *(int*)(pb + k * 28 + 12), *(int*)(pb + k * 28 + 20)) != 0)
					{
						*(int*)(pb + k * 28 + 4) = 100;
						*(int*)(pb + tmp * 28 + 8) = k;
						tmp = k;
						if (left > *(int*)(pb + k * 28 + 12))
						{
							left = *(int*)(pb + k * 28 + 12);
						}
						if (right < *(int*)(pb + k * 28 + 20))
						{
							right = *(int*)(pb + k * 28 + 20);
						}

					}
				}

				m = m + 1;
			}

		}
		*r_nchars = m;
	}
	/// <summary>
	/// Scans every byte, padding bits included; on ink it writes X and a terminator to pDst and
	/// returns 1, otherwise pDst is untouched and 0 is returned.
	/// </summary>
	internal unsafe static int markIfInked(int pixw, int rows, byte* pb, SByte* pDst)
	{
		int b;
		int i, n;
		n = ((pixw + 7) / 8) * rows;
		for (i = 0; i < n && *(pb + i) == 0; i++)
		{
		}

		int j = i < n ? 1 : 0;
		b = j;
		if (b != 0)
		{
			*pDst = (SByte)'X';
			pDst[1] = (SByte)'\0';
		}
		return b;
	}
	/// <summary>
	/// Height from the first to the last row that qrastchrIsRangeClear does not call blank; 0 if all rows are blank.
	/// </summary>
	internal unsafe static int inkHeight(byte* pb, int rows, int bpr, int x, int w)
	{
		int y;
		for (y = 0; y < rows && qrastchrIsRangeClear(pb, bpr, y, x, w, rows) != 0; y = y + 1)
		{
		}
		if (y >= rows)
		{
			return 0;
		}
		int y2;
		// The upward scan stops at y, so a single inked row gives height 1.
		for (y2 = rows - 1; y2 > y && qrastchrIsRangeClear(pb, bpr, y2, x, w, rows) != 0; y2 = y2 - 1)
		{
		}
		return y2 - y + 1;
	}
	/// <summary>
	/// Sets rw pixels from bit rx: bits up to the next byte boundary, whole bytes of 255, then high
	/// bits of the next byte. Example: rx 5, rw 12 sets 3 bits of byte 0, all of byte 1 and the top
	/// bit of byte 2.
	/// </summary>
	internal unsafe static void setBitRun(byte* pd, int rx, int rw)
	{
		pd = pd + (rx / 8);
		if (rx % 8 != 0)
		{
			while (rx % 8 != 0 && rw != 0)
			{
				*pd = (byte)(*pd | 128 >> (rx & 7));
				rx = rx + 1;
				rw = rw - 1;
			}
			pd = pd + 1;
		}
		while (rw >= 8)
		{
			*pd = 255;
			pd = pd + 1;
			rw = rw - 8;

		}
		rx = 0;
		while (rw > 0)
		{
			*pd = (byte)(*pd | 128 >> (rx & 7));
			rx = rx + 1;
			rw = rw - 1;
		}
	}
	internal static int countByteBits(byte bt)
	{
		int isum;
		byte bv;
		for (isum = 0, bv = 1; bv != 0; bv = (byte)(bv << 1))
		{
			if ((bt & bv) != 0)
			{
				isum = isum + 1;
			}
		}
		return isum;
	}
	/// <summary>
	/// Example: pixw 13 gives 2 bytes per row, 1 full byte and mask 0xF8 keeping 5 pixels of the
	/// second; padding bits are never counted.
	/// </summary>
	internal unsafe static int countPixels(int pixw, int rows, byte* pbo)
	{
		int nsum = 0;
		int nbytw;
		int nfbytes;
		byte msk;
		byte* pb;
		nbytw = (pixw + 7) >> 3;
		nfbytes = pixw >> 3;

		// When pixw is a multiple of 8 there is no partial byte and msk is 0.
		msk = (byte)(nbytw > nfbytes ? (255 << (8 - pixw % 8)) : 0);
		for (int j = 0; j < rows; j = j + 1, pbo = pbo + nbytw)
		{
			int n;
			for (n = 0, pb = pbo; n < nfbytes; n = n + 1, pb = pb + 1)
			{
				nsum = nsum + countByteBits(*pb);
			}
			if (msk != 0)
			{
				nsum = nsum + countByteBits((byte)(*pb & msk));
			}
		}
		return nsum;
	}
	/// <summary>
	/// Returns 1 if the first pixw pixels of row y are clear, masking the last partial byte as
	/// countPixels does.
	/// </summary>
	internal unsafe static int is_row_blank(byte* pb, int pixw, int rows, int bpr, int y)
	{
		int isbl;
		int nbytw;
		byte* pbt;
		byte msk;

		nbytw = pixw >> 3;
		msk = (byte)(bpr > nbytw ? (255 << (8 - pixw % 8)) : 0);

		int sum;
		for (sum = 0, pbt = pb + y * bpr; sum < nbytw && *pbt == 0; sum=sum+1)
		{
			pbt = pbt + 1;
		}

		if (sum < nbytw)
		{
			isbl = 0;
		}
		else if (msk != 0 && (*pbt & msk) != 0)
		{
			isbl = 0;
		}
		else
		{
			isbl = 1;
		}

		return isbl;

	}
	/// <summary>
	/// Returns 1 if pixels x to x + w - 1 of row y are all clear, clipping at pixw; a run starting
	/// at or past pixw counts as clear. It checks a leading partial byte, whole bytes, then a
	/// trailing partial byte.
	/// </summary>
	internal unsafe static int isRunClear(byte* pb, int pixw, int rows, int bpr, int y, int x, int w)
	{
		int imsk;
		byte mask;
		if (x + w > pixw)
		{
			w = pixw - x;
			if (w <= 0)
			{
				return 1;
			}
		}

		pb = pb + y * bpr;
		imsk = x / 8;
		if (imsk != 0)
		{
			pb = pb + imsk;
			pixw = pixw - imsk * 8;
		}


		imsk = x % 8;
		if (imsk != 0)
		{
			// Example: x 2, w 3 gives 0x3F narrowed by 0xF8 to 0x38; x 5, w 10 tests bits 5 to 7
			// here and leaves 7 pixels for mask 0xFE on the next byte.
			mask = (byte)(255 >> imsk);
			if (w < 8 - imsk)
			{
				mask &= (byte)((255 << (8 - imsk - w)));
				w = 0;
			}
			else
			{
				w = w - (8 - imsk);
			}
			if ((*pb & mask) != 0)
			{
				return 0;
			}

			pb = pb + 1;
			pixw = pixw - 8;
		}


		for (imsk = w / 8; imsk != 0; imsk = imsk - 1)
		{
			if (*pb != 0)
			{
				return 0;
			}

			pb = pb + 1;
		}


		imsk = w % 8;
		if (imsk != 0)
		{
			mask = (byte)(255 << (8 - imsk));
			if ((*pb & mask) != 0)
			{
				return 0;
			}
		}
		return 1;
	}
	/// <summary>
	/// Same walk as isRunClear, but tests that every pixel in the run is set.
	/// </summary>
	internal unsafe static int isRunSet(byte* pb, int pixw, int rows, int bpr, int y, int x, int w)
	{
		int imsk;
		byte msk;
		if (x + w > pixw)
		{
			w = pixw - x;
			if (w <= 0)
			{
				return 1;
			}
		}


		pb = pb + y * bpr;
		imsk = x / 8;
		if (imsk != 0)
		{
			pb = pb + imsk;
			pixw = pixw - imsk * 8;
		}


		imsk = x % 8;
		if (imsk != 0)
		{
			msk = (byte)(255 >> imsk);
			if (w < 8 - imsk)
			{
				msk &= (byte)(255 << (8 - imsk - w));
				w = 0;
			}
			else
			{
				w = w - (8 - imsk);
			}
			// The masked byte must equal the mask itself, so every bit in the run is 1.
			if (msk != (*pb & msk))
			{
				return 0;
			}
			pb = pb + 1;
			pixw = pixw - 8;
		}


		for (imsk = w / 8; imsk != 0; imsk = imsk - 1)
		{
			if (255 != *pb)
			{
				return 0;
			}

			pb = pb + 1;
		}


		imsk = w % 8;
		if (imsk != 0)
		{
			msk = (byte)(255 << (8 - imsk));
			if (msk != (*pb & msk))
			{
				return 0;
			}
		}
		return 1;
	}
	/// <summary>
	/// Sets pixel x in each of the first rows rows, stepping by the stride bpr.
	/// </summary>
	internal unsafe static void setColumnBits(byte* pb, int bpr, int x, int rows)
	{
		int y;
		byte* pbu = pb + (x >> 3);
		byte mask = (byte)(128u >> (x & 7));
		for (y = 0; y < rows; y++)
		{
			*pbu = (byte)(*pbu | mask);
			pbu = pbu + bpr;

		}
	}
	/// <summary>
	/// Returns 1 when column x has no set pixel in any of rows rows; 0 rows count as blank.
	/// </summary>
	internal unsafe static int is_col_blank(byte* pb, int pixw, int rows, int bpr, int x)
	{
		int i;
		byte* pbu = pb + (x / 8);
		byte msk = (byte)(128 >> (x % 8));
		for (i = 0; i < rows && 0 == (*pbu & msk); i++)
		{
			pbu = pbu + bpr;

		}
		return i >= rows ? 1 : 0;

	}
	/// <summary>
	/// Returns 1 when column x is set in every row; 0 rows count as full.
	/// </summary>
	internal unsafe static int is_col_full(byte* pb, int pixw, int rows, int bpr, int x)
	{
		int i;
		byte* pbu = pb + (x / 8);
		byte msk = (byte)(128 >> (x % 8));
		for (i = 0; i < rows && (*pbu & msk) != 0; i++)
		{
			pbu = pbu + bpr;

		}
		return i >= rows ? 1 : 0;

	}
	/// <summary>
	/// Counts runs of adjacent columns holding any ink whose width, tracked in f, is at least dpi /
	/// 42. Example: at dpi 300 minCols is 7, so a 5-column run is ignored.
	/// </summary>
	internal unsafe static int countColumnRuns(int pixw, int rows, byte* pbo, int dpi)
	{
		int f = 0;
		int nColn;
		int nbpr = (pixw + 7) / 8;
		int minCols = dpi / 42;
		int iCol;
		int nTab = 0;
		int bColnPre = 0;
		for (iCol = 0; iCol < pixw; iCol = iCol + 1)
		{
			if (bColnPre != 0)
			{
				byte* pbt = pbo + iCol / 8;
				byte msk = (byte)(1 << (7 - iCol % 8));
				int nRow;
				for (nRow = 0, nColn = 0; nRow < rows; nRow++)
				{
					if ((*pbt & msk) != 0)
					{
						nColn = nColn + 1;
					}

					pbt = pbt + nbpr;
				}

				if (nColn == 0)
				{
					bColnPre = 0;
					if (f >= minCols)
					{
						nTab = nTab + 1;
					}
				}
				else
				{
					f = f + 1;
				}
			}
			else
			{
				byte* pbt = pbo + iCol / 8;
				byte msk = (byte)(1 << (7 - iCol % 8));
				int nRow;
				for (nRow = 0; nRow < rows && (*pbt & msk) == 0; nRow++)
				{

					pbt = pbt + nbpr;

				}

				if (nRow < rows)
				{
					bColnPre = 1;
					f = 1;

				}



			}

		}

		// A run reaching the right edge never meets a blank column, so it is counted here.
		if (bColnPre != 0 && f >= minCols)
		{
			nTab = nTab + 1;
		}
		return nTab;
	}
	/// <summary>
	/// Copies the first inked row after a blank gap that follows ink onto the gap's first blank
	/// row, then stops; the source row keeps its pixels and leading blank rows never form a gap.
	/// Example: rows ink, blank, blank, ink copy row 3 onto row 1.
	/// </summary>
	internal unsafe static void closeFirstBlankGap(byte* pbo, int pixw, int bpr, int rows)
	{
		int del;
		byte* pb, pbn = null;
		int bblank;
		int nr, n;
		for (nr = 0, del = 0, bblank = 0, pb = pbo; nr < rows && del == 0; nr = nr + 1, pb = pb + bpr)
		{
			int nw;
			byte* pbi;
			// A row counts as inked when any of its first bpr - 1 bytes is nonzero.
			for (nw = bpr - 1, pbi = pb; nw != 0 && 0 == *pbi; nw = nw - 1, pbi = pbi + 1)
			{
			}
			if (nw != 0)
			{
				if (pbn != null)
				{
					del = 1;
					for (n = bpr; n != 0; n--, pbn = pbn + 1, pb = pb + 1)
					{
						*pbn = *pb;
					}

				}

				pbn = null;
				bblank = 1;

			}
			else if (bblank != 0)
			{
				// pbn marks the first blank row after ink; bblank is 1 only while the previous row
				// was inked.
				pbn = pb;
				bblank = 0;
			}
		}
	}
	/// <summary>
	/// Walks column x tracking the current white run nb and total white nw, failing when a run
	/// exceeds maxwhiterun or the white share tops 100 - minpctblack percent. Example: rows 50,
	/// minpctblack 90: 6 white give 12 &gt; 10 and fail, 5 give 10 and pass.
	/// </summary>
	internal unsafe static int columnIsSolid(byte* pb, int bpr, int x, int rows, int minpctblack, int maxwhiterun, int* rnrows, int* rnwhite)
	{
		int n, nb = 0, nw = 0;
		byte* pbi;
		int szok;
		byte mask = (byte)(128 >> (x & 7));
		for (n = 0, nw = 0, nb = 0, szok = 1, pbi = pb + (x >> 3); szok != 0 && n < rows; n = n + 1, pbi = pbi + bpr)
		{
			if ((*pbi & mask) != 0)
			{
				nb = 0;
			}
			else
			{
				nb = nb + 1;
				nw = nw + 1;
				if (nb > maxwhiterun)
				{
					szok = 0;
				}

			}
		}

		if (nw * 100 / rows > 100 - minpctblack)
		{
			szok = 0;
		}


		// After an early stop, rnrows and rnwhite cover only the rows scanned.
		if (rnrows != null)
		{
			*rnrows = n;
		}


		if (rnwhite != null)
		{
			*rnwhite = nw;
		}

		return szok;
	}
	/// <summary>
	/// These tests compare against ASCII ranges only, so any other byte, negative ones included,
	/// gives 0.
	/// </summary>
	internal static int isUpperAscii(SByte cc)
	{
		return cc >= 'A' && cc <= 'Z' ? 1 : 0;
	}
	internal static int isLowerAscii(SByte cc)
	{
		return cc >= 'a' && cc <= 'z' ? 1 : 0;
	}
	internal static int isDigitAscii(SByte cc)
	{
		return cc >= '0' && cc <= '9' ? 1 : 0;
	}
	/// <summary>
	/// Carries each displaced byte one place right until the old terminator moves; the buffer needs
	/// one more byte of room. Example: inserting x before ab gives xab. Inserting 0 terminates the
	/// string at p.
	/// </summary>
	internal unsafe static void insertChar(SByte* p, SByte cc)
	{
		while (cc != 0)
		{
			SByte c = *p;
			*p = cc;
			p = p + 1;
			cc = c;
		}
		*p = (SByte)'\0';
	}
	/// <summary>
	/// Shifts the rest left, terminator included; an empty string is left as is.
	/// </summary>
	internal unsafe static void deleteChar(SByte* p)
	{
		while (*p != 0)
		{
			*p = *(p + 1);
			p = p + 1;
		}
	}
}
