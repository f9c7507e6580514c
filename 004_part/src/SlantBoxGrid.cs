internal partial class Module1
{
	/// <summary>
	/// Inserts separator spaces in place into a text buffer of *pnc characters, each pass chosen by
	/// a bit of qrastchrFlags; *pnc is updated to the grown length, so the buffer must have room for every
	/// inserted space.
	/// </summary>
	internal static unsafe void textInsertSpaces(sbyte* ps, int* pnc, int nuc, int nlc)
	{
		int i;
		int len = *pnc;
		// The capital-run pass runs only when flag bit 4 is set and nlc is nonzero; nuc is not
		// read anywhere in this method.
		if ((qrastchrFlags & 4) != 0 && nlc != 0)
		{
			// Scanning starts at index 1, so no space is ever put before the first character of
			// the buffer.
			for (i = 1; i < len; i++)
			{
				// run counts the consecutive characters from position i that isUpperAscii accepts;
				// a run of zero leaves the buffer unchanged at i.
				int run = 0;
				while (isUpperAscii(ps[run + i]) != 0 && run + i < len)
				{
					run++;
				}
				if (run != 0)
				{
					if (i > 0)
					{
						// The space goes in front of the run, so the run's first character moves
						// to i + 1 and len grows by one.
						insertChar(ps + i, 32);
						len++;
						// The inserted space and the run are skipped whole.
						i += run;
					}
					else
					{
						i += run - 1;
					}
				}
			}
		}
		if ((qrastchrFlags & 8) != 0)
		{
			// The bound reads len on each test, so it follows the buffer as spaces are inserted
			// and the last character is never examined as a left side.
			for (i = 0; i < len - 1; i++)
			{
				if (ps[i] == ',' || ps[i] == '.' || ps[i] == '&')
				{
					// No space is added when one already follows or when the mark repeats, so
					// "a,b" becomes "a, b" while ".." and "a, b" stay as they are.
					if (ps[i + 1] != ' ' && ps[i + 1] != ps[i])
					{
						insertChar(ps + i + 1, 32);
						// Stepping i past the new space keeps the next test on the character that
						// was originally after the mark.
						i++;
						len++;
					}
				}
			}
		}
		// This pass runs after the punctuation pass, so with bits 8 and 16 both set "A&B" first
		// becomes "A& B" and then "A & B".
		if ((qrastchrFlags & 16) != 0)
		{
			for (i = 1; i < len; i++)
			{
				if (ps[i] == '&' && ps[i - 1] != ' ')
				{
					insertChar(ps + i, 32);
					i++;
					len++;
				}
			}
		}
		if ((qrastchrFlags & 32) != 0)
		{
			for (i = 1; i < len; i++)
			{
				// A space goes between a character accepted by isLowerAscii and one accepted by isDigitAscii; i is
				// advanced past the inserted space so one boundary gets one space.
				if (isDigitAscii(ps[i]) != 0 && isLowerAscii(ps[i - 1]) != 0)
				{
					insertChar(ps + i, 32);
					i++;
					len++;
				}
			}
		}
		*pnc = len;
	}

	internal static unsafe int sl_open(byte* pbits, int rows, int pixw, int bpr, int avg_div, int avg_sp, void** rpCtx)
	{
		// The context is a zeroed 76-byte block read through fixed offsets: bitmap base at 0, row
		// count at 4, pixel width at 8, bytes per row at 12, and the two dividers at 24 and 36.
		slCtxR* ctx = (slCtxR*)malloc(76);
		if (ctx == null)
		{
			return 0;
		}
		memset(ctx, 0, 76);
		// Leading blank rows are dropped by moving the stored base pointer down a row at a time,
		// so row 0 of the context is the first row with ink.
		while (rows != 0 && slRowIsBlank(pbits, pixw) != 0)
		{
			rows--;
			pbits += bpr;
		}
		// When every row is blank, rows reaches zero here and the context records an empty bitmap.
		if (rows != 0)
		{
			// Row 0 is known to have ink, so usedRows starts at 1. Each later inked row y raises
			// it to y + 1, trimming trailing blank rows; ink last seen at y = 5 gives 6 rows.
			int usedRows = 1;
			byte* row = pbits + bpr;
			for (int y = 1; y < rows; y++, row += bpr)
			{
				if (slRowIsBlank(row, pixw) == 0)
				{
					usedRows = y + 1;
				}
			}
			rows = usedRows;
		}
		*(int*)ctx = (int)pbits;
		*(int*)((nint)ctx + 4) = rows;
		*(int*)((nint)ctx + 8) = pixw;
		*(int*)((nint)ctx + 12) = bpr;
		*(int*)((nint)ctx + 16) = avg_div;
		*(int*)((nint)ctx + 20) = avg_sp;
		*(int*)((nint)ctx + 48) = 0;
		// The scratch buffer lives inside the context at offset 68 and starts empty with no
		// allocation.
		slMemInit((slMemR*)((nint)ctx + 68));
		*(int*)rpCtx = (int)ctx;
		// On success *rpCtx receives the context; on allocation failure 0 is returned and *rpCtx
		// is left untouched.
		return 1;
	}

	internal static unsafe void sl_close(void* pCtx)
	{
		slCtxR* ctx = (slCtxR*)pCtx;
		if (ctx != null)
		{
			// The scratch buffer is released before the context that holds its pointer is freed.
			slMemFree((slMemR*)((nint)ctx + 68));
			free(ctx);
		}
	}

	/// <summary>
	/// A scratch buffer is two ints: the block pointer at offset 0 and its capacity in bytes at
	/// offset 4.
	/// </summary>
	internal static unsafe void slMemInit(slMemR* pM)
	{
		*(int*)pM = 0;
		*(int*)((nint)pM + 4) = 0;
	}

	internal static unsafe int slMemReserve(slMemR* pM, int nBytes)
	{
		// The buffer only grows. The old block is freed before the new one is allocated, so its
		// contents are not carried over.
		if (nBytes > *(int*)((nint)pM + 4))
		{
			// The new capacity is the request plus 1024 bytes of slack, so reserving 100 gives
			// 1124 and a later request of 500 reuses that block.
			if (*(int*)pM != 0)
			{
				free((void*)*(int*)pM);
			}
			*(int*)((nint)pM + 4) = nBytes + 1024;
			*(int*)pM = (int)malloc((uint)*(int*)((nint)pM + 4));
			// On failure the capacity goes back to zero, so a later reserve allocates again.
			if (*(int*)pM == 0)
			{
				*(int*)((nint)pM + 4) = 0;
				return 0;
			}
		}
		return 1;
	}

	internal static unsafe void slMemFree(slMemR* pM)
	{
		if (*(int*)pM != 0)
		{
			free((void*)*(int*)pM);
		}
		// Resetting to an empty state lets the buffer be reserved again and makes a second free
		// harmless.
		slMemInit(pM);
	}

	internal static unsafe int slantDivMid(slantDivR* pD)
	{
		// The two ends are averaged with integer division, so ends 3 and 8 give 5.
		return (*(int*)pD + *(int*)((nint)pD + 4)) / 2;
	}

	/// <summary>
	/// Moves the right divider (offsets 36 and 40) one step at a time, advancing the lagging end
	/// first so the slant evens out, until slDivIsClear accepts it or both ends pass the width.
	/// </summary>
	internal static unsafe int slFindFirstDiv(slCtxR* pC)
	{
		// The divider is read as a slantDivR whose first int, at context offset 36, is the top x
		// and whose second, at offset 40, is the bottom x.
		int* divTop = (int*)((nint)pC + 36);
		int* divBottom = (int*)((nint)pC + 40);
		int searching = 1;
		int found = 0;
		while (searching != 0)
		{
			// The search ends unclear only when both ends have reached the pixel width stored at
			// offset 8.
			if (*divTop >= *(int*)((nint)pC + 8) && *divBottom >= *(int*)((nint)pC + 8))
			{
				searching = 0;
			}
			else if (slDivIsClear(pC, (slantDivR*)divTop, 0) != 0)
			{
				searching = 0;
				found = 1;
			}
			else if (*divTop < *divBottom)
			{
				*divTop = *divTop + 1;
			}
			else if (*divTop > *divBottom)
			{
				*divBottom = *divBottom + 1;
			}
			else
			{
				*divTop = *divTop + 1;
				*divBottom = *divBottom + 1;
			}
		}
		return found;
	}

	internal static unsafe int slFindNextDiv(slCtxR* pC)
	{
		// This search moves the same right divider as slFindFirstDiv, resuming from wherever a
		// previous search left it.
		int* divTop = (int*)((nint)pC + 36);
		int* divBottom = (int*)((nint)pC + 40);
		int searching = 1;
		int found = 0;
		int stepTop = 1;
		while (searching != 0 && found == 0)
		{
			if (*divTop >= *(int*)((nint)pC + 8) && *divBottom >= *(int*)((nint)pC + 8))
			{
				searching = 0;
			}
			else if (*divTop < *divBottom)
			{
				// When the ends differ, slDivTighten gets the end that is further right and then
				// the lagging end. If it finds nothing, only the lagging end advances.
				found = slDivTighten(pC, (slantDivR*)divTop, divBottom, divTop);
				if (found == 0)
				{
					*divTop = *divTop + 1;
				}
			}
			else if (*divTop > *divBottom)
			{
				found = slDivTighten(pC, (slantDivR*)divTop, divTop, divBottom);
				if (found == 0)
				{
					*divBottom = *divBottom + 1;
				}
			}
			else
			{
				// With equal ends, stepping alternates between top and bottom. For example, an
				// unclear (5,5) becomes (6,5); the next pass then tries the tilted divider and,
				// failing that, steps bottom to give (6,6).
				found = slDivIsClear(pC, (slantDivR*)divTop, 0);
				if (found == 0)
				{
					if (stepTop != 0)
					{
						*divTop = *divTop + 1;
						stepTop = 0;
					}
					else
					{
						*divBottom = *divBottom + 1;
						stepTop = 1;
					}
				}
			}
		}
		return found;
	}

	internal static unsafe int slantDivMin(slantDivR* pD)
	{
		return *(int*)pD < *(int*)((nint)pD + 4) ? *(int*)pD : *(int*)((nint)pD + 4);
	}

	internal static unsafe int slantDivMax(slantDivR* pD)
	{
		return *(int*)pD > *(int*)((nint)pD + 4) ? *(int*)pD : *(int*)((nint)pD + 4);
	}

	internal static unsafe int slantDivXAt(slantDivR* pD, int y, int rows)
	{
		if (rows != 0)
		{
			// The x position is interpolated linearly between the two ends. With top 10, bottom 20
			// and 100 rows, row 50 gives 10 + 10*50/100 = 15. A zero row count returns 0 rather
			// than dividing.
			return *(int*)pD + (*(int*)((nint)pD + 4) - *(int*)pD) * y / rows;
		}
		return 0;
	}

	internal static unsafe int slCountRowPixels(slCtxR* pC, int y, int* rxl, int* rxr)
	{
		int first = 0;
		int last = 0;
		// Each row is found as base plus y times the bytes per row. The left divider at offset 24
		// and the right one at offset 36 bound the half-open range scanned.
		byte* row = (byte*)(*(int*)pC + y * *(int*)((nint)pC + 12));
		int xLeft = slantDivXAt((slantDivR*)((nint)pC + 24), y, *(int*)((nint)pC + 4));
		int xRight = slantDivXAt((slantDivR*)((nint)pC + 36), y, *(int*)((nint)pC + 4));
		int count = 0;
		for (int x = xLeft; x < xRight; x++)
		{
			// Pixels are packed most significant bit first, so x = 10 tests byte 1 with mask 0x20.
			if ((row[x / 8] & 128 >> (x & 7)) != 0)
			{
				if (count == 0)
				{
					first = x;
				}
				last = x + 1;
				count++;
			}
		}
		// The outputs give the first inked x and one past the last. For a row with no ink, both
		// outputs are set to the row's left bound.
		if (rxl != null)
		{
			*rxl = count != 0 ? first : xLeft;
		}
		if (rxr != null)
		{
			*rxr = count != 0 ? last : xLeft;
		}
		return count;
	}

	internal static unsafe int slRowIsBlank(byte* pbits, int pixw)
	{
		// Whole bytes are tested first. Leftover pixels are then tested against only the high bits
		// of the last byte, so a width of 13 checks one byte and then mask 0xF8.
		while (pixw >= 8)
		{
			pixw -= 8;
			byte bits = *pbits;
			pbits++;
			if (bits != 0)
			{
				return 0;
			}
		}
		if (pixw != 0 && (*pbits & 255 << 8 - pixw) != 0)
		{
			return 0;
		}
		return 1;
	}

	internal static unsafe int sigutilAllocBMap(bmR* pDst, int pixw, int pixh)
	{
		*(int*)((nint)pDst + 8) = (pixw + 7) / 8;
		*(int*)pDst = pixw;
		*(int*)((nint)pDst + 4) = pixh;
		int size = pixh * *(int*)((nint)pDst + 8);
		*(int*)((nint)pDst + 12) = (int)malloc((uint)size);
		*(int*)((nint)pDst + 16) = *(int*)((nint)pDst + 12);
		if (*(int*)((nint)pDst + 16) == 0)
		{
			return 0;
		}
		memset((void*)*(int*)((nint)pDst + 16), 0, (uint)size);
		return 1;
	}

	internal static unsafe void sigutilDeleteBMap(bmR* pMap)
	{
		// Both pointer slots are cleared after freeing, so a second delete does nothing.
		if (*(int*)((nint)pMap + 16) != 0)
		{
			free((void*)*(int*)((nint)pMap + 16));
			*(int*)((nint)pMap + 16) = 0;
			*(int*)((nint)pMap + 12) = 0;
		}
	}

	internal static unsafe void sigutilCopyScaled(bmR* pDst, bmR* pSrc, int penwidth)
	{
		int dstWidth = *(int*)pDst;
		int dstHeight = *(int*)((nint)pDst + 4);
		int srcWidth = *(int*)pSrc;
		int srcHeight = *(int*)((nint)pSrc + 4);
		int num;
		int den;
		// The cross products compare dstWidth/srcWidth with dstHeight/srcHeight without dividing.
		// The smaller ratio is chosen so the scaled image fits both ways.
		if (dstWidth * srcHeight < dstHeight * srcWidth)
		{
			num = dstWidth;
			den = srcWidth;
		}
		else
		{
			num = dstHeight;
			den = srcHeight;
		}
		int scaled = srcWidth * num / den;
		// The scaled image is centred on the unconstrained axis. For a 100x50 source into 200x200,
		// the scale is 200/100, the width fills at offsetX 0, and the height of 100 gets offsetY
		// 50.
		int offsetX = scaled < dstWidth ? (dstWidth - scaled) / 2 : 0;
		scaled = srcHeight * num / den;
		int offsetY = scaled < dstHeight ? (dstHeight - scaled) / 2 : 0;
		// Each inked source pixel is stamped as a penwidth-square block at its scaled position.
		// Only the pen size fills the gaps left between scaled pixels when the scale exceeds one.
		for (int y = 0; y < srcHeight; y++)
		{
			int dy = y * num / den;
			for (int x = 0; x < srcWidth; x++)
			{
				if (bmGetPixel(pSrc, x, y) != 0)
				{
					int dx = x * num / den;
					for (int py = 0; py < penwidth; py++)
					{
						for (int px = 0; px < penwidth; px++)
						{
							bmSetPixel(pDst, dx + offsetX + px, dy + offsetY + py);
						}
					}
				}
			}
		}
	}

	internal static unsafe int bmRowIsEmpty(bmR* pMap, int y)
	{
		// A row index outside the map returns 0, so it is reported as not empty.
		if (y < 0 || y >= *(int*)((nint)pMap + 4))
		{
			return 0;
		}
		byte* p = (byte*)(*(int*)((nint)pMap + 12) + y * *(int*)((nint)pMap + 8));
		int count = *(int*)((nint)pMap + 8);
		while (count-- != 0)
		{
			if (*p != 0)
			{
				return 0;
			}
			p++;
		}
		return 1;
	}

	internal static unsafe int bmColumnIsEmpty(bmR* pMap, int x)
	{
		// x is a byte column, checked against bytes per row; one byte per row is tested, stepping
		// down by the row stride.
		if (x < 0 || x >= *(int*)((nint)pMap + 8))
		{
			return 0;
		}
		byte* p = (byte*)(*(int*)((nint)pMap + 12) + x);
		int count = *(int*)((nint)pMap + 4);
		while (count-- != 0)
		{
			if (*p != 0)
			{
				return 0;
			}
			p += *(int*)((nint)pMap + 8);
		}
		return 1;
	}

	internal static void smtpxformQuit()
	{
		if (cvl != 0)
		{
			// The SMTP quit and unlink calls run only when both cvl and cvd are nonzero; all of
			// the state values are cleared whatever their earlier state.
			if (cvd != 0)
			{
				netsmtp_Quit();
				LinkNetSmtp_Unlink();
			}
			cvl = 0;
		}
		cvf = 0;
		cvi = 0;
		cve = 0;
		cvd = 0;
		cvo = 0;
	}

	internal static unsafe int smtpxform_Add_Recipient(eEAddrType addrtype, sbyte* pAddr)
	{
		// The checks short-circuit in order: start, address check, then the add. The result is 1
		// only when all three succeed.
		if (smtpxformStart() != 0 && smtpxformAddrOk(pAddr) != 0 && smtpxformResultOk(netsmtp_AddAddress(addrtype, pAddr)) != 0)
		{
			return 1;
		}
		return 0;
	}

	internal static unsafe int smtpxform_Add_Text(sbyte* pText)
	{
		if (smtpxformStart() != 0 && smtpxformResultOk(netsmtp_AddBodyText(pText)) != 0)
		{
			return 1;
		}
		return 0;
	}

	internal static unsafe int smtpxform_Attach(sbyte* pPathfilename)
	{
		if (smtpxformStart() != 0 && smtpxformResultOk(netsmtp_AddAttachment(pPathfilename, 0)) != 0)
		{
			return 1;
		}
		return 0;
	}

	internal static int smtpxform_Send()
	{
		int sent;
		if (smtpxformStart() != 0 && smtpxformResultOk(netsmtp_Send()) != 0)
		{
			sent = 1;
		}
		else
		{
			sent = 0;
		}
		// cve is cleared after every send attempt, whether it succeeded or failed.
		cve = 0;
		return sent;
	}

	internal static unsafe void sobjgridQuit(void* p)
	{
		// The sub-object handle stored at offset 332 is released before the grid memory that holds
		// it is freed.
		subobjQuit(*(int*)((nint)p + 332));
		sobjgridFree(p);
	}

	internal static unsafe void sobjgridFree(void* p)
	{
		// Tags are cleared while the tag storage at offset 64 still exists, and only then is that
		// storage freed.
		if (*(int*)((nint)p + 64) != 0)
		{
			sobjgridClearTags(p);
			free((void*)*(int*)((nint)p + 64));
		}
		free(p);
	}

	/// <summary>
	/// Each axis value is treated as thousandths of an inch at the given dpi, so 2500 at 300 dpi
	/// gives 750 pixels.
	/// </summary>
	internal static unsafe void sobjgridAxisToPixels(int* r_os, int* r_w, int* r_s, int dpi, sobjgridaxisR* pa)
	{
		*r_os = *(int*)pa * dpi / 1000;
		*r_w = *(int*)((nint)pa + 8) * dpi / 1000;
		*r_s = *(int*)((nint)pa + 4) * dpi / 1000;
	}

	internal static unsafe int bmapWriteTiff(bmapR* pBMap, int x, int y, int w, int h, int dpi, sbyte* pstr)
	{
		// The line buffer of w/8 + 8 bytes covers the (w + 7)/8 bytes written per row.
		byte* line = (byte*)malloc((uint)(w / 8 + 8));
		if (line == null)
		{
			return 0;
		}
		// The init, document and page calls short-circuit; whichever fails, the writer is shut
		// down and the buffer freed before returning 0.
		if (tiffwritInit(pstr, 1, 0) == 0 || tiffwritOpenDoc(dpi, dpi, 0, 0, 2) == 0 || tiffwritOpenPage(w, h, 0) == 0)
		{
			tiffwritQuit();
			free(line);
			return 0;
		}
		int rowBytes = (w + 7) / 8;
		// A start x that is not byte-aligned needs each output byte built from two source bytes.
		// With x = 3, shift is 3 and backShift is 5, so out = (b0 << 3) | (b1 >> 5).
		int shift = x & 7;
		int backShift = shift != 0 ? 8 - shift : 0;
		byte* src = (byte*)(*(int*)((nint)pBMap + 12) + (y * *(int*)((nint)pBMap + 8) + (x >> 3)));
		for (int row = y; row < y + h; row++, src += *(int*)((nint)pBMap + 8))
		{
			if (shift != 0)
			{
				byte* from = src;
				// The shifted path primes carry from the first byte and reads one byte ahead, so
				// each row consumes rowBytes + 1 source bytes.
				byte carry = (byte)(*from << shift);
				from++;
				for (int i = 0; i < rowBytes; i++)
				{
					byte next = *from;
					from++;
					line[i] = (byte)(carry | next >> backShift);
					carry = (byte)(next << shift);
				}
			}
			else
			{
				for (int i = 0; i < rowBytes; i++)
				{
					line[i] = src[i];
				}
			}
			// A failed row write aborts the page, shuts the writer down and returns 0.
			if (tiffwritAddRow(line, rowBytes) == 0)
			{
				tiffwritQuit();
				free(line);
				return 0;
			}
		}
		tiffwritClosePage();
		tiffwritCloseDoc();
		tiffwritQuit();
		free(line);
		return 1;
	}

	internal static unsafe int setCurrentId(int id)
	{
		// Setting a new id drops both cached buffers, cvr and cvq, and sets them to null; the
		// function always returns 0.
		cvt = id;
		if (cvr != null)
		{
			free((void*)cvr);
			cvr = null;
		}
		if (cvq != null)
		{
			free((void*)cvq);
			cvq = null;
		}
		return 0;
	}

	internal static unsafe void sobjfreeScaleItems(sobjfreeR* pItems, int sdpi)
	{
		// The header is the target dpi at offset 0 and the item count at offset 4, followed by
		// items of eight ints each.
		int dpi = *(int*)pItems;
		// Scaling is skipped when sdpi is zero or already equals the stored dpi.
		if (sdpi != dpi && sdpi != 0)
		{
			int count = *(int*)((nint)pItems + 4);
			int* item = (int*)((nint)pItems + 8);
			for (int i = 0; i < count; i++, item += 8)
			{
				item[0] = item[0] * dpi / sdpi;
				item[1] = item[1] * dpi / sdpi;
				// Entries 2, 3, 6 and 7 round up and the others truncate, so 301 going from 600 to
				// 200 dpi becomes 100 as a position but 101 as a rounded-up value.
				item[2] = (item[2] * dpi + (sdpi - 1)) / sdpi;
				item[3] = (item[3] * dpi + (sdpi - 1)) / sdpi;
				item[4] = item[4] * dpi / sdpi;
				item[5] = item[5] * dpi / sdpi;
				item[6] = (item[6] * dpi + (sdpi - 1)) / sdpi;
				item[7] = (item[7] * dpi + (sdpi - 1)) / sdpi;
			}
		}
	}

	internal static int countBits(byte uc)
	{
		int count = 0;
		// The loop makes exactly eight passes, testing the low bit and then shifting right.
		for (int i = 0; i < 8; i++, uc = (byte)(uc >> 1))
		{
			if ((uc & 1) != 0)
			{
				count++;
			}
		}
		return count;
	}

	internal static unsafe int bmapInkPercent(bmapR* pbmap, int y, int h, int t_bos, int t_bw)
	{
		// The total is every bit in the t_bw-byte span over h rows. For example, 2 bytes by 10
		// rows is 160 bits, and 40 inked bits gives 25 percent, truncated.
		int total = t_bw * 8 * h;
		int ink = 0;
		byte* row = (byte*)(*(int*)((nint)pbmap + 12) + (y * *(int*)((nint)pbmap + 8) + t_bos));
		for (int r = 0; r < h; r++, row += *(int*)((nint)pbmap + 8))
		{
			for (int i = 0; i < t_bw; i++)
			{
				ink += countBits(row[i]);
			}
		}
		return ink * 100 / total;
	}

	internal static unsafe int bmapRowSpanEmpty(bmapR* pbmap, int y, int bos, int bw)
	{
		return bytesAreZero((byte*)(*(int*)((nint)pbmap + 12) + (y * *(int*)((nint)pbmap + 8) + bos)), bw);
	}

	internal static unsafe int bmapColumnEmpty(bmapR* pbmap, int bos, int ytop, int ybot)
	{
		byte* p = (byte*)(*(int*)((nint)pbmap + 12) + (ytop * *(int*)((nint)pbmap + 8) + bos));
		int empty = 1;
		// Rows from ytop up to, but not including, ybot are tested in byte column bos; the loop
		// stops at the first inked byte.
		for (int y = ytop; empty != 0 && y < ybot; y++, p += *(int*)((nint)pbmap + 8))
		{
			empty = *p == 0 ? 1 : 0;
		}
		return empty;
	}

	internal static unsafe int sobjfreeFindBox(bmapR* pbmap, sobjfreeScanR* psmap, int ytop, int l_bos, int l_bw, int t_bos, int t_bw, int r_bos, int r_bw, xywhR* prect)
	{
		// span covers the whole byte range from the left strip through the end of the right strip.
		int span = r_bos + r_bw - l_bos;
		int state = 0;
		int blankRows = 0;
		int found = 0;
		int inkRows = 0;
		int trailRows = 0;
		int inkTop = 0;
		for (int y = ytop; found == 0 && y < *(int*)((nint)pbmap + 4); y++)
		{
			int again;
			do
			{
				again = 0;
				switch (state)
				{
					// State 0 counts blank rows. Ink after at least the offset-48 number of blank
					// rows starts a candidate, and again re-reads the same row in state 1. Ink
					// after a shorter gap resets the count.
					case 0:
						if (bmapRowSpanEmpty(pbmap, y, l_bos, span) != 0)
						{
							blankRows++;
						}
						else if (blankRows >= *(int*)((nint)psmap + 48))
						{
							state = 1;
							inkRows = 0;
							again = 1;
						}
						else
						{
							blankRows = 0;
						}
						break;
					case 1:
						// A blank row ends the candidate. It passes on to state 2 when it has at
						// least the offset-56 number of ink rows; otherwise this blank row becomes
						// the first of a new gap.
						if (bmapRowSpanEmpty(pbmap, y, l_bos, span) != 0)
						{
							if (inkRows >= *(int*)((nint)psmap + 56))
							{
								state = 2;
								trailRows = 1;
							}
							else
							{
								state = 0;
								blankRows = 1;
							}
						}
						else if (bmapRowSpanEmpty(pbmap, y, l_bos, l_bw) != 0 && bmapRowSpanEmpty(pbmap, y, r_bos, r_bw) != 0)
						{
							// An ink row counts only while both side strips are empty. Ink in a
							// side strip, or more than the offset-60 number of ink rows, restarts
							// the search.
							if (inkRows == 0)
							{
								inkTop = y;
							}
							inkRows++;
							if (inkRows > *(int*)((nint)psmap + 60))
							{
								state = 0;
								blankRows = 0;
							}
						}
						else
						{
							state = 0;
							blankRows = 0;
						}
						break;
					case 2:
						if (bmapRowSpanEmpty(pbmap, y, l_bos, span) != 0)
						{
							trailRows++;
							// After the offset-52 number of trailing blank rows, the ink
							// percentage over the t_bos/t_bw span must lie within the offset-12 to
							// offset-16 range, inclusive.
							if (trailRows >= *(int*)((nint)psmap + 52))
							{
								int percent = bmapInkPercent(pbmap, inkTop, inkRows, t_bos, t_bw);
								if (percent >= *(int*)((nint)psmap + 12) && percent <= *(int*)((nint)psmap + 16))
								{
									// The box is padded up by half the leading gap and down by
									// half the trailing gap. Horizontally it runs from one byte
									// before t_bos (clamped at 0) to one byte past the span, so
									// t_bos 4 and t_bw 3 give x 24 and width 40.
									int pad = *(int*)((nint)psmap + 48) / 2;
									*(int*)((nint)prect + 4) = inkTop - pad;
									*(int*)((nint)prect + 12) = inkRows + pad + *(int*)((nint)psmap + 52) / 2;
									int leftByte = t_bos != 0 ? t_bos - 1 : 0;
									*(int*)prect = leftByte * 8;
									*(int*)((nint)prect + 8) = (t_bos + t_bw + 1) * 8 - *(int*)prect;
									found = 1;
								}
								else
								{
									state = 0;
									// On a failed percentage check, the trailing blank rows
									// already seen count as the gap before the next candidate.
									blankRows = trailRows;
								}
							}
						}
						else
						{
							state = 0;
							blankRows = 0;
						}
						break;
					// Any other state resets to state 0 and reprocesses the current row.
					default:
						state = 0;
						blankRows = 0;
						again = 1;
						break;
				}
			} while (again != 0);
		}
		return found;
	}

	internal static unsafe void sobjfreeTrimRect(bmapR* pbmap, sobjfreeScanR* psmap, int ytop, int ybot, int bos, int bw, int wmin, int hmin, xywhR* prect)
	{
		// The top search is limited so that at least the offset-64 number of rows remain below it.
		// Then bottom starts that many rows lower and grows to the last inked row before ybot.
		int limit = ybot - ytop - *(int*)((nint)psmap + 64);
		int y = ytop;
		for (int count = 0; count < limit && bmapRowSpanEmpty(pbmap, y, bos, bw) != 0; count++)
		{
			y++;
		}
		int top = y;
		y += *(int*)((nint)psmap + 64);
		int bottom = y;
		for (; y < ybot; y++)
		{
			if (bmapRowSpanEmpty(pbmap, y, bos, bw) == 0)
			{
				bottom = y + 1;
			}
		}
		// The minimum width at offset 68 is in pixels and is rounded up to bytes, so 20 pixels
		// keeps at least 3 byte columns.
		int minBytes = (*(int*)((nint)psmap + 68) + 7) / 8;
		limit = bw - minBytes;
		if (limit < 0)
		{
			limit = 0;
		}
		int x = bos;
		for (int count = 0; count < limit && bmapColumnEmpty(pbmap, x, ytop, ybot) != 0; count++)
		{
			x++;
		}
		int left = x;
		x += minBytes;
		int right = x;
		for (; x < bos + bw; x++)
		{
			if (bmapColumnEmpty(pbmap, x, ytop, ybot) == 0)
			{
				right = x + 1;
			}
		}
		*(int*)((nint)prect + 4) = top;
		*(int*)((nint)prect + 12) = bottom - top;
		*(int*)prect = left * 8;
		*(int*)((nint)prect + 8) = (right - left) * 8;
	}

	internal static unsafe void sobjfreeDispose(sobjfreeR* pItems)
	{
		if (pItems != null)
		{
			free(pItems);
		}
	}

	internal static unsafe int bytesAreZero(byte* p, int nb)
	{
		// A count of zero returns 1 without reading any byte.
		while (nb-- != 0)
		{
			byte value = *p;
			p++;
			if (value != 0)
			{
				return 0;
			}
		}
		return 1;
	}

	internal static unsafe int rastgridNextBand(bmapR* pBMap, int* py, rastgridAxisR* ps)
	{
		int y = *py;
		int rows = *(int*)((nint)pBMap + 4);
		int bpr = *(int*)((nint)pBMap + 8);
		byte* row = (byte*)(*(int*)((nint)pBMap + 12) + bpr * y);
		// When the pixel width is not a multiple of 8, the last byte of each row is left out of
		// every test. A width of 100 with 13 bytes per row checks 12.
		int checkBytes = bpr * 8 == *(int*)pBMap ? bpr : bpr - 1;
		if (bytesAreZero(row, checkBytes) != 0)
		{
			do
			{
				y++;
				row += bpr;
			} while (y < rows && bytesAreZero(row, checkBytes) != 0);
		}
		// Returns 0 when no row with ink remains from *py downward.
		if (y >= rows)
		{
			return 0;
		}
		*(int*)ps = y;
		// The first row is known to have ink, so the band's ink height is counted with a do-while.
		// Offset 4 gets the ink height, and offset 8 gets the ink plus the following gap.
		do
		{
			y++;
			row += bpr;
		} while (y < rows && bytesAreZero(row, checkBytes) == 0);
		*(int*)((nint)ps + 4) = y - *(int*)ps;
		if (y < rows)
		{
			do
			{
				y++;
				row += bpr;
			} while (y < rows && bytesAreZero(row, checkBytes) != 0);
		}
		*(int*)((nint)ps + 8) = y - *(int*)ps;
		*py = y;
		return 1;
	}

	internal static unsafe int bmapColumnBitEmpty(bmapR* pBMap, int x, byte mask)
	{
		int rows = *(int*)((nint)pBMap + 4);
		int bpr = *(int*)((nint)pBMap + 8);
		// One byte column, x >> 3, is tested down every row; only the bits in mask count.
		byte* p = (byte*)(*(int*)((nint)pBMap + 12) + (x >> 3));
		int y = 0;
		while (y < rows && (*p & mask) == 0)
		{
			y++;
			p += bpr;
		}
		return y >= rows ? 1 : 0;
	}

	internal static unsafe int bmapSkipEmptyColumns(bmapR* pBMap, int x, int w, int* rn)
	{
		int start = x;
		// From mid-byte, single columns are tested up to the byte boundary. Stopping early on ink
		// skips the byte-wide stage.
		if (x % 8 != 0)
		{
			while (x < w && x % 8 != 0 && bmapColumnBitEmpty(pBMap, x, (byte)(128 >> (x & 7))) != 0)
			{
				x++;
			}
		}
		if (x % 8 == 0 && x < w)
		{
			// Whole bytes are skipped eight columns at a time; within the first byte with ink,
			// single columns are then tested again.
			while (x < w && bmapColumnBitEmpty(pBMap, x, 255) != 0)
			{
				x += 8;
			}
			if (x < w)
			{
				while (x < w && bmapColumnBitEmpty(pBMap, x, (byte)(128 >> (x & 7))) != 0)
				{
					x++;
				}
			}
		}
		*rn = x - start;
		// *rn receives the number of columns passed, and the function returns 1 only if at least
		// one was passed.
		return *rn > 0 ? 1 : 0;
	}

	internal static unsafe int bmapSkipInkColumns(bmapR* pBMap, int x, int w, int* rn)
	{
		int start = x;
		if (x % 8 != 0)
		{
			// This mirrors bmapSkipEmptyColumns but passes columns that have ink. In the byte-wide
			// stage, any set bit in the eight columns counts as ink.
			while (x < w && x % 8 != 0 && bmapColumnBitEmpty(pBMap, x, (byte)(128 >> (x & 7))) == 0)
			{
				x++;
			}
		}
		if (x % 8 == 0 && x < w)
		{
			while (x < w && bmapColumnBitEmpty(pBMap, x, 255) == 0)
			{
				x += 8;
			}
			if (x < w)
			{
				while (x < w && bmapColumnBitEmpty(pBMap, x, (byte)(128 >> (x & 7))) == 0)
				{
					x++;
				}
			}
		}
		*rn = x - start;
		return *rn > 0 ? 1 : 0;
	}

	internal static unsafe int textObjInRect(textObjR* pt, int x, int y, int w, int h)
	{
		// The position at offsets 0 and 4 is rescaled by 100 divided by the value at offset 16, so
		// 300 with 150 gives 200. The point test is inclusive at x and y and exclusive at x + w
		// and y + h.
		int px = *(int*)pt * 100 / *(int*)((nint)pt + 16);
		int py = *(int*)((nint)pt + 4) * 100 / *(int*)((nint)pt + 16);
		if (px >= x && py >= y && px < x + w && py < y + h)
		{
			return 1;
		}
		return 0;
	}

	internal static unsafe void strpoolQuit()
	{
		if (cwk != null)
		{
			free((void*)cwk);
			cwk = null;
		}
		if (cwh != null)
		{
			free((void*)cwh);
			cwh = null;
		}
		// Each block's first int links to the next block, which is read before the block is freed.
		while (cwg != null)
		{
			spblkR* block = cwg;
			cwg = (spblkR*)*(int*)cwg;
			free(block);
		}
		cwj = 0;
		cwe = 0;
		cwl = 0;
	}

	internal static int strpoolAllocInx()
	{
		// Indices are handed out in sequence and never reused before strpoolQuit; -1 means all cwe
		// slots are taken.
		if (cwl >= cwe)
		{
			return -1;
		}
		int inx = cwl;
		cwl = cwl + 1;
		return inx;
	}

	internal static unsafe sbyte* strpoolSaveConstStrInx(int inx)
	{
		sbyte* str = strpoolSaveStrInx(inx);
		// The byte at position inx in cwh is set to 1 only when the save returned a string.
		if (str != null)
		{
			*(sbyte*)((nint)cwh + inx) = 1;
		}
		return str;
	}
}
