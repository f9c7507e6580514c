/*
 * Static helpers that share module-level state. They cover five areas: character-set code lookups,
 * a reusable scratch buffer and a de-duplicating output cache with a file sink, INI-file and
 * string helpers, freeing of traced outline trees, and monochrome bitmap utilities. Every bitmap
 * record shares one layout: row count at offset 0, width in pixels at 4, bytes per row at 8, and a
 * bits pointer at 12. Pixels are stored most significant bit first. The output side expects
 * amapoutInit before cache or write calls, and amapoutClose frees what the cache allocated.
 */
using System;
using System.Runtime.CompilerServices;

#pragma warning disable CA1712
#pragma warning disable CS0626
#pragma warning disable CS0649

#pragma warning disable CA1401
#pragma warning disable CA2101
#pragma warning disable IDE1006
#pragma warning disable CS8618
#pragma warning disable CS0414
#pragma warning disable CS0169
#pragma warning disable CS0219

internal partial class Module1
{
	internal static int allsymsGetNCharSets()
	{
		int result;
		result = 39;
		return result;
	}
	internal static int allsymsNFF1s()
	{
		int result;
		result = 406;
		return result;
	}
	/// <summary>
	/// Each FF1 converter does the same lookup and differs only in the field it reads: a short at
	/// offset 2 here, a short at 8 for MAC, and an int at 4 for Unicode. A null lookup result
	/// becomes -1.
	/// </summary>
	internal unsafe static short allsymsFF1toMSL(short ff1val)
	{
		short result;
		charcodeMapR* charCode = allsymsLookupFF1(ff1val);
		if (!(0 != (nint)charCode))
			result = -1;
		else
			result = *(short*)((nint)charCode + 2);
		return result;
	}
	internal unsafe static short allsymsFF1toMAC(short ff1val)
	{
		short result;
		charcodeMapR* charCode = allsymsLookupFF1(ff1val);
		if (!(0 != (nint)charCode))
			result = -1;
		else
			result = *(short*)((nint)charCode + 8);
		return result;
	}
	internal unsafe static int allsymsFF1toUnicode(short ff1val)
	{
		int result;
		charcodeMapR* charCode = allsymsLookupFF1(ff1val);
		if (!(0 != (nint)charCode))
			result = -1;
		else
			result = *(int*)((nint)charCode + 4);
		return result;
	}
	/// <summary>
	/// Copies the 256 short codes that start 8 bytes into the set record. pDst must hold 256
	/// shorts, which is 512 bytes. The result is always 1.
	/// </summary>
	internal unsafe static int allsymsFillFF1(short* pDst, symsetR* pSet)
	{
		int n;
		int result;
		n = 0;
		while (n < 256)
		{
			*(short*)((nint)pDst + n * 2) = *(short*)((nint)pSet + 8 + n * 2);
			n++;
		}
		result = 1;
		return result;
	}
	internal unsafe static int allsymsFillMSL(short* pDst, symsetR* pSet)
	{
		int n;
		charcodeMapR* charCode;
		int result;
		n = 0;
		while (n < 256)
		{
			// Each slot is mapped through the FF1 lookup. An unknown code stores -1, so callers
			// can tell unmapped slots from real values.
			charCode = allsymsLookupFF1(*(short*)((nint)pSet + 8 + n * 2));
			if (!(0 != (nint)charCode))
				*(short*)((nint)pDst + n * 2) = -1;
			else
				*(short*)((nint)pDst + n * 2) = *(short*)((nint)charCode + 2);
			n++;
		}
		result = 1;
		return result;
	}
	/// <summary>
	/// Same walk as allsymsFillMSL, but it writes 4-byte values, so pDst needs room for 256 ints
	/// (1024 bytes).
	/// </summary>
	internal unsafe static int allsymsFillUnicode(int* pDst, symsetR* pSet)
	{
		int n;
		charcodeMapR* charCode;
		int result;
		n = 0;
		while (n < 256)
		{
			charCode = allsymsLookupFF1(*(short*)((nint)pSet + 8 + n * 2));
			if (!(0 != (nint)charCode))
				*(int*)((nint)pDst + n * 4) = -1;
			else
				*(int*)((nint)pDst + n * 4) = *(int*)((nint)charCode + 4);
			n++;
		}
		result = 1;
		return result;
	}
	/// <summary>
	/// Keeps the current block when one exists and its recorded size is at least nb. Otherwise it
	/// frees the block and allocates nb + 512 bytes, so slightly larger later requests reuse it.
	/// For example, nb = 1000 allocates 1512, and a later request for 1400 reuses that block. Old
	/// contents are not kept. On allocation failure the recorded size drops to 0 and the result is
	/// 0.
	/// </summary>
	internal unsafe static int amapmgrReserve(int nb)
	{
		int success;
		success = ((mn != null && me >= nb) ? 1 : 0);
		if (success == 0)
		{
			if (0 != (nint)mn)
				free((void*)mn);
			me = nb + 512;
			mn = (byte*)malloc((uint)me);
			success = ((0 != (nint)mn) ? 1 : 0);
			if (success == 0)
				me = 0;
		}
		return success;
	}
	/// <summary>
	/// Closes the database only when the open flag is set, then frees the buffer and zeroes its
	/// size, so the next reserve starts fresh.
	/// </summary>
	internal unsafe static void amapmgrQuit()
	{
		if (my != 0)
		{
			fsdbaseClose(mp);
			my = 0;
		}
		if (0 != (nint)mn)
		{
			free((void*)mn);
			mn = null;
		}
		me = 0;
	}
	internal static int amapmgrIsAvail()
	{
		int result;
		result = my;
		return result;
	}
	internal unsafe static int amapmgrMapStream(void* pmem, int len, int* rval)
	{
		int result;
		result = amapmgrMapStreamEx(pmem, len, rval, 1);
		return result;
	}
	/// <summary>
	/// The mask walks bits 0 to 7. Shifting 0x80 left truncates to 0 in a byte, which ends the
	/// loop. The result is the number of set bits in a XOR b; for example, 0x0F and 0x03 give 2.
	/// </summary>
	internal static int countBitDiffs(byte a, byte b)
	{
		byte mask;
		int nerr;
		mask = 1;
		nerr = 0;
		while (mask != 0)
		{
			if ((a & mask) != (b & mask))
				nerr++;
			mask = (byte)(mask << 1);
		}
		return nerr;
	}
	internal unsafe static void amapmgrGetClose()
	{
		if (0 != (nint)mv)
		{
			free((void*)mv);
			mv = null;
		}
	}
	/// <summary>
	/// Stores the name pointer itself, so the string must outlive use of the output. The enabled
	/// flag is forced to 0 when the name is null or empty. The cache reset here drops the pointers
	/// without freeing them; freeing happens in amapoutCacheFree.
	/// </summary>
	internal unsafe static void amapoutInit(sbyte* pszPclName, int bEnabled, int bAppend)
	{
		mf = bAppend;
		mz = pszPclName;
		mq = null;
		md = ((0 != (nint)mz && mz[0] != '\0') ? bEnabled : 0);
		mg = 0;
		na = 0;
		ms = 0;
		mk = -1;
		mi = -1;
		mh = -1;
		amapoutCacheReset();
	}
	internal static int amapoutIsAvailExplicit(int bExplicit)
	{
		int result;
		// Explicit callers get the raw flag. Implicit callers get 1 only when the flag is exactly
		// 1, so a flag of 2 gives 2 when explicit and 0 otherwise.
		result = ((0 != bExplicit) ? md : ((1 == md) ? 1 : 0));
		return result;
	}
	internal static int amapoutIsAvail()
	{
		int result;
		result = amapoutIsAvailExplicit(0);
		return result;
	}
	internal static void amapoutFontId(int id)
	{
		mk = id;
	}
	internal static int amapoutClose()
	{
		int result;
		amapoutCloseFile();
		amapoutCacheFree();
		result = 1;
		return result;
	}
	/// <summary>
	/// Read-and-reset: returns the count that was present before the optional clear.
	/// </summary>
	internal static int amapoutHasAdded(int bClear)
	{
		int r;
		int result;
		r = mg;
		if (0 != bClear)
			mg = 0;
		result = r;
		return result;
	}
	internal unsafe static void amapoutCacheReset()
	{
		ml = null;
		ne = null;
		mw = 0;
		mj = 0;
		mt = 0;
	}
	/// <summary>
	/// Returns 0 when an identical byte sequence is already cached and 1 otherwise. Entries are
	/// stored back to back, and a parallel array holds their lengths. cbo sums those lengths to
	/// find each entry's offset. For example, with entries of 10 and 20 bytes, a new 20-byte
	/// sequence is compared only against the second entry, at offset 10.
	/// </summary>
	internal unsafe static int amapoutCacheAdd(byte* p, int nbytes)
	{
		int n;
		int il;
		int cbo;
		int cbreq;
		il = 0;
		cbo = 0;
		while (il < mw)
		{
			cbreq = *(int*)((nint)ne + il * 4);
			if (cbreq == nbytes)
			{
				// Stops at the first differing byte. Only n reaching nbytes counts as a match, so
				// a zero-length request matches any existing zero-length entry.
				for (n = 0; n < nbytes && *(byte*)((nint)ml + (cbo + n)) == *(byte*)((nint)p + n); n++)
				{
				}
				if (n >= nbytes)
					return 0;
			}
			il++;
			cbo += cbreq;
		}
		cbreq = cbo + nbytes;
		if (cbreq > mt)
		{
			// Total stored bytes are capped at 262144. Past the cap the sequence is not stored,
			// but 1 is still returned, so the caller treats it as new.
			if (cbreq > 262144)
				return 1;
			// The 2048 bytes of slack spare a reallocation on the next few small additions.
			mt = cbreq + 2048;
			ml = (byte*)((0 != (nint)ml) ? realloc((void*)ml, (uint)mt) : malloc((uint)mt));
		}
		if (mw >= mj)
		{
			// The length array grows 257 slots at a time, independent of the byte store.
			mj = mw + 257;
			cbreq = mj * 4;
			ne = (int*)((0 != (nint)ne) ? realloc((void*)ne, (uint)cbreq) : malloc((uint)cbreq));
		}
		*(int*)((nint)ne + mw * 4) = nbytes;
		mw++;
		for (n = 0; n < nbytes; n++)
			*(byte*)((nint)ml + (cbo + n)) = p[n];
		return 1;
	}
	internal unsafe static void amapoutCacheFree()
	{
		if (0 != (nint)ml)
			free((void*)ml);
		if (0 != (nint)ne)
			free((void*)ne);
		amapoutCacheReset();
	}
	internal unsafe static int amapoutWrite(void* pmem, int nb)
	{
		int result;
		// Yields 1 only when a stream is open and fwrite reports its single item written. An nb of
		// 0 makes fwrite return 0, so it yields 0.
		result = ((0 != (nint)mq && 0 != fwrite(pmem, (uint)nb, 1u, mq)) ? 1 : 0);
		return result;
	}
	internal unsafe static int amapoutWriteStr(sbyte* p)
	{
		int result;
		// Writes the characters without the terminating NUL.
		result = amapoutWrite(p, (int)strlen(p));
		return result;
	}
	internal unsafe static sbyte* strrchr(sbyte* _Str, int _Ch)
	{
		sbyte* result = hxv(_Str, _Ch);
		return result;
	}
	internal unsafe static uint GetPrivateProfileInt(sbyte* lpAppName, sbyte* lpKeyName, int nDefault, sbyte* lpFileName)
	{
		uint result = GetPrivateProfileIntA(lpAppName, lpKeyName, nDefault, lpFileName);
		return result;
	}
	internal unsafe static uint GetPrivateProfileString(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName)
	{
		uint result = GetPrivateProfileStringA(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
		return result;
	}
	/// <summary>
	/// dlen counts the terminator, so at most dlen - 1 characters are copied and the result is
	/// always terminated. For example, dlen 4 and "hello" give "hel". Even with dlen of 0 or less,
	/// one terminator byte is written at d.
	/// </summary>
	internal unsafe static void strCopyBounded(sbyte* d, sbyte* s, int dlen)
	{
		dlen--;
		while (0 != s[0] && dlen > 0)
		{
			*d++ = *s++;
			dlen--;
		}
		d[0] = (sbyte)'\0';
	}
	/// <summary>
	/// Zeroes the whole 2304-byte record, then fills 256-byte string slots at destination offsets
	/// 0, 256, 512, 1024, 1280, 1536 and 1792, each truncated to 255 characters. The slots at 768
	/// and 2048 are left as empty strings.
	/// </summary>
	internal unsafe static void appiniSetPdfInput(_PDFINPUT* pA, pdfInfoR* pI, sbyte* pszFile)
	{
		memset((void*)pA, 0, 2304u);
		strCopyBounded((sbyte*)pA, pszFile, 256);
		strCopyBounded((sbyte*)((nint)pA + 256), (sbyte*)((nint)pI + 832), 256);
		strCopyBounded((sbyte*)((nint)pA + 512), (sbyte*)((nint)pI + 576), 256);
		strCopyBounded((sbyte*)((nint)pA + 1024), (sbyte*)pI, 256);
		strCopyBounded((sbyte*)((nint)pA + 1536), (sbyte*)((nint)pI + 1088), 256);
		strCopyBounded((sbyte*)((nint)pA + 1792), (sbyte*)((nint)pI + 1344), 256);
		strCopyBounded((sbyte*)((nint)pA + 1280), (sbyte*)((nint)pI + 320), 256);
		*(sbyte*)((nint)pA + 2048) = 0;
		*(sbyte*)((nint)pA + 768) = 0;
	}
	/// <summary>
	/// Walks to the terminator while remembering the last character. It appends a backslash unless
	/// the string is empty or already ends in a backslash or colon, so "dir" becomes "dir\" while
	/// "C:" is unchanged. The buffer needs room for one more character. The returned pointer
	/// addresses the final terminator.
	/// </summary>
	internal unsafe static sbyte* addTrailingBackslash(sbyte* p)
	{
		sbyte result;
		sbyte* retval = null;
		int pathNeeded;
		pathNeeded = 0;
		while ((result = *p) != '\0')
		{
			pathNeeded++;
			retval = p;
			p++;
		}
		if (0 != pathNeeded && retval[0] != '\\' && retval[0] != ':')
		{
			*p++ = (sbyte)'\\';
			*p = (sbyte)'\0';
		}
		return p;
	}
	internal unsafe static void getAppDataFolder(sbyte* rpath, int len)
	{
		sbyte* p;
		// Takes the full file name, then cuts it just after the last backslash, keeping that
		// backslash. With no backslash the result is an empty string.
		appdataGetAppDataFileName(null, rpath, unchecked((uint)len));
		p = strrchr(rpath, '\\');
		if (0 != (nint)p)
			p[1] = (sbyte)'\0';
		else
			rpath[0] = (sbyte)'\0';
	}
	internal unsafe static void Array_Init()
	{
		ui = null;
		uj = 0;
		uk = 0;
	}
	/// <summary>
	/// Each table entry is 16 bytes, and the word at offset 12 is freed when nonzero. Resetting
	/// through Array_Init afterwards makes a second call do nothing.
	/// </summary>
	internal unsafe static void Array_Quit()
	{
		int n;
		if (0 != (nint)ui)
		{
			for (n = 0; n < uj; n++)
				if (0 != *(int*)((nint)ui + n * 16 + 12))
					free((void*)*(int*)((nint)ui + n * 16 + 12));
			free((void*)ui);
		}
		Array_Init();
	}
	/// <summary>
	/// Reads at most 1023 characters into the line buffer at offset 4, from the stream stored at
	/// offset 0. The counter at offset 1028 advances only on a successful read. End of file or a
	/// read error returns 0.
	/// </summary>
	internal unsafe static int asctabReadLine(asctabR* aptr)
	{
		int result;
		if (0 == (nint)fgets((sbyte*)((nint)aptr + 4), 1024, *(_iobuf**)aptr))
			result = 0;
		else
		{
			*(int*)((nint)aptr + 1028) += 1;
			result = 1;
		}
		return result;
	}
	internal static int isNonBlankChar(sbyte cc)
	{
		int result;
		result = ((32 != cc && '\t' != cc && '\r' != cc && '\n' != cc && '\0' != cc) ? 1 : 0);
		return result;
	}
	internal unsafe static srchR* bmptraceGetOutlines(int pixwd, int rows, int bpr, void* p)
	{
		srchR* result;
		result = bmptraceGetOutlinesFrom(pixwd, rows, bpr, p, 0);
		return result;
	}
	internal unsafe static void bmptraceRelease(srchR* psrch)
	{
		bmptraceFree(psrch);
	}
	/// <summary>
	/// Frees the list at offset 4, then the chain at offset 0, recursing into each node. Each
	/// node's link is cleared before its recursive call so that call does not also walk the rest of
	/// the chain this loop is freeing.
	/// </summary>
	internal unsafe static void bmptraceFree(srchR* ps)
	{
		srchR* pkid;
		srchR* pnext;
		for (pkid = *(srchR**)((nint)ps + 4); 0 != (nint)pkid; pkid = pnext)
		{
			pnext = *(srchR**)((nint)pkid + 4);
			*(srchR**)((nint)pkid + 4) = null;
			bmptraceFree(pkid);
		}
		for (pkid = *(srchR**)ps; 0 != (nint)pkid; pkid = pnext)
		{
			pnext = *(srchR**)pkid;
			*(srchR**)pkid = null;
			bmptraceFree(pkid);
		}
		free((void*)ps);
	}
	/// <summary>
	/// Without an outer outline, the range already in *pxmin..*pxmax is scanned once. With one,
	/// both are set to -2 and bmptraceOuterSpan hands out spans until it returns 0. Each new trace
	/// is appended through pnext, and the final tail is written back so later rows keep appending
	/// to the same list.
	/// </summary>
	internal unsafe static void bmptraceScanRow(bmppR* pb, int bedgeset, srchR* pouter, int y, int* pxmin, int* pxmax, srchR** pphead, srchR*** pppnext, int rdepth)
	{
		int x;
		srchR** pnext = *pppnext;
		int moreseg = ((0 != (nint)pouter) ? 0 : 1);
		int segmore = ((0 == moreseg) ? 1 : 0);
		if (0 != segmore)
		{
			*pxmin = -2;
			*pxmax = -2;
			segmore = bmptraceOuterSpan(pxmin, pxmax, y, pouter, 0);
		}
		while (moreseg != 0 || 0 != segmore)
		{
			for (x = *pxmin; x < *pxmax; x++)
			{
				if (0 != bmptraceIsNewStart(pb, x, y, bedgeset, *pphead))
				{
					*pnext = bmptraceTraceAt(pb, x, y, bedgeset, rdepth);
					if (0 != (nint)(*pnext))
					{
						// Viewing the new node as srchR** points at its offset-0 link, which
						// becomes the next append slot.
						pnext = (srchR**)(*pnext);
					}
				}
			}
			moreseg = 0;
			if (0 != segmore)
			{
				segmore = bmptraceOuterSpan(pxmin, pxmax, y, pouter, 0);
			}
		}
		*pppnext = pnext;
	}
	/// <summary>
	/// Reads width at header offset 4, height at 8 (negative means rows are stored top-down),
	/// palette count at 32, and header size at 0. The palette follows the header and the bits
	/// follow the palette. Source rows are padded to 4-byte multiples, so 100 columns give (131 /
	/// 32) * 4 = 16 bytes, while the copy takes 13 per row. The output is always top-down. Returns
	/// null if the lock or allocation fails.
	/// </summary>
	internal unsafe static bmpMonoR* bmputilCopyFromHDIB(void* hDib)
	{
		bmpMonoR* dstbits;
		tagBITMAPINFOHEADER* pHead = (tagBITMAPINFOHEADER*)GlobalLock(hDib);
		bmpMonoR* result;
		if (0 == (nint)pHead)
			result = null;
		else
		{
			byte* dp;
			byte* srow;
			int y;
			int i;
			int n;
			tagRGBQUAD* palp;
			byte* sbits;
			int height = *(int*)((nint)pHead + 8);
			int rows = (height < 0) ? -height : height;
			int cols = *(int*)((nint)pHead + 4);
			int nclr = *(int*)((nint)pHead + 32);
			palp = (tagRGBQUAD*)((nint)pHead + *(int*)pHead);
			sbits = (byte*)((nint)palp + nclr * 4);
			dstbits = bmputilAlloc(rows, cols);
			if (0 != (nint)dstbits)
			{
				int spr = (cols + 31) / 32 * 4;
				dp = (byte*)*(int*)((nint)dstbits + 12);
				for (y = 0; y < rows; y++)
				{
					if (0 > *(int*)((nint)pHead + 8))
					{
						i = y;
					}
					else
						i = rows - 1 - y;
					srow = (byte*)((nint)sbits + spr * i);
					for (n = *(int*)((nint)dstbits + 8); n != 0; n--)
					{
						*dp++ = *srow++;
					}
				}
				// When palette entry 0 has a blue byte of 0, every byte is inverted. A palette
				// count of 0 skips this.
				if (nclr != 0 && *(byte*)palp == 0)
				{
					dp = (byte*)*(int*)((nint)dstbits + 12);
					for (i = *(int*)((nint)dstbits + 8) * *(int*)dstbits; i != 0; i--)
					{
						*dp = (byte)~*dp;
						dp++;
					}
				}
			}
			GlobalUnlock(hDib);
			result = dstbits;
		}
		return result;
	}
	internal unsafe static int bmputilWrite(sbyte* pszFilename, bmpMonoR* pbm)
	{
		int result;
		// Passes the bits, width, bytes per row and row count from the record header.
		result = tiffwritBitmap((byte*)*(int*)((nint)pbm + 12), *(int*)((nint)pbm + 4), *(int*)((nint)pbm + 8), *(int*)pbm, 300, 300, pszFilename);
		return result;
	}
	/// <summary>
	/// A single free suffices because bmputilAlloc places the header and bits in one block.
	/// </summary>
	internal unsafe static void bmputilDispose(bmpMonoR* pbm)
	{
		free((void*)pbm);
	}
	/// <summary>
	/// Combines src into dst over the shared area, using AND or, with bErase, XOR. If dst is wider,
	/// the columns past src are zeroed, and a partial src byte uses finfrag. For example, dst 20
	/// pixels and src 12 give pw 1, finfrag 0xF0 and ppo 1. dst rows beyond src's height are
	/// cleared entirely.
	/// </summary>
	internal unsafe static void bmputilAnd(bmpMonoR* pbmdst, bmpMonoR* pbmsrc, int bErase)
	{
		int oy;
		int n;
		int pw;
		byte finfrag = 0;
		int ppo;
		byte* dp;
		byte* dprow;
		byte* sp;
		byte* sprow;
		if (*(int*)((nint)pbmdst + 4) <= *(int*)((nint)pbmsrc + 4))
		{
			pw = (*(int*)((nint)pbmdst + 4) + 7) / 8;
			ppo = 0;
		}
		else
		{
			pw = *(int*)((nint)pbmsrc + 4) / 8;
			ppo = (*(int*)((nint)pbmdst + 4) + 7) / 8 - pw;
			if (*(int*)((nint)pbmsrc + 4) % 8 != 0)
			{
				finfrag = (byte)(255 << (8 - *(int*)((nint)pbmsrc + 4) % 8));
				ppo--;
			}
		}

		int nlo;
		int nlskip;
		if (*(int*)pbmdst <= *(int*)pbmsrc)
		{
			nlo = *(int*)pbmdst;
			nlskip = 0;
		}
		else
		{
			nlo = *(int*)pbmsrc;
			nlskip = *(int*)pbmdst - nlo;
		}
		dprow = (byte*)*(int*)((nint)pbmdst + 12);
		sprow = (byte*)*(int*)((nint)pbmsrc + 12);
		for (n = 0; n < nlo; n++)
		{
			if (0 != bErase)
			{
				for (oy = 0, dp = dprow, sp = sprow; oy < pw; oy++, dp++, sp++)
				{
					*dp = (byte)(*sp ^ *dp);
				}
				if (finfrag != 0)
				{
					*dp = (byte)(*sp ^ *dp & finfrag);
					dp++;
				}
			}
			else
			{
				for (oy = 0, dp = dprow, sp = sprow; oy < pw; oy++, dp++, sp++)
				{
					*dp = (byte)(*sp & *dp);
				}
				if (finfrag != 0)
				{
					*dp = (byte)(*sp & *dp & finfrag);
					dp++;
				}
			}
			for (oy = 0; oy < ppo; oy++, dp++)
			{
				*dp = 0;
			}
			dprow += *(int*)((nint)pbmdst + 8);
			sprow += *(int*)((nint)pbmsrc + 8);
		}
		for (n = 0; n < nlskip; n++)
		{
			memset(dprow, 0, (uint)*(int*)((nint)pbmdst + 8));
			dprow += *(int*)((nint)pbmdst + 8);
		}
	}
	/// <summary>
	/// In each row, clears bands of n_cols pixels starting at n_offset and repeating every
	/// n_interval pixels, clipping the last band at the width. For example, interval 10, offset 2
	/// and 3 columns clear pixels 2-4, 12-14, and so on. n_interval must be positive, or the inner
	/// loop never advances.
	/// </summary>
	internal unsafe static void bmputilEraseCols(bmpMonoR* pbmdst, int n_interval, int n_offset, int n_cols)
	{
		int pp;
		byte* stp;
		int x;
		int y;
		int fcc;
		for (y = 0, stp = (byte*)*(int*)((nint)pbmdst + 12); y < *(int*)pbmdst; y++, stp += *(int*)((nint)pbmdst + 8))
		{
			for (pp = n_offset; pp < *(int*)((nint)pbmdst + 4); pp += n_interval)
			{
				fcc = *(int*)((nint)pbmdst + 4) - pp;
				if (fcc > n_cols)
					fcc = n_cols;
				for (x = pp; fcc != 0; x++, fcc--)
				{
					*(byte*)((nint)stp + (x >> 3)) = (byte)(*(byte*)((nint)stp + (x >> 3)) &
						~(128 >> (x & 7)));
				}
			}
		}
	}
	/// <summary>
	/// Returns 1 when every ink pixel of dst is also set in src. Pixels of dst lying outside src's
	/// width or height must be blank. Returns 0 at the first pixel that breaks this.
	/// </summary>
	internal unsafe static int bmputilVerify(bmpMonoR* pbmdst, bmpMonoR* pbmsrc)
	{
		int oy;
		byte* dp;
		int ppo;
		byte* dp1;
		byte* sp;
		byte* sp1;
		int pw;
		byte finfrag;
		pw = *(int*)((nint)pbmdst + 4) / 8;
		if (*(int*)((nint)pbmdst + 4) % 8 != 0)
			finfrag = (byte)(255 << (8 - *(int*)((nint)pbmdst + 4) % 8));
		else
			finfrag = 0;
		if (*(int*)((nint)pbmdst + 4) > *(int*)((nint)pbmsrc + 4))
		{
			pw = (*(int*)((nint)pbmdst + 4) + 7) / 8 - *(int*)((nint)pbmsrc + 4) / 8;
			finfrag = (byte)(*(int*)((nint)pbmsrc + 4) % 8);
			if (finfrag != 0)
			{
				// Selects the low bits of the byte shared at src's right edge. For a src width of
				// 12, 0xFF >> 4 = 0x0F checks dst pixels 12-15.
				finfrag = (byte)(byte.MaxValue >> finfrag);
				pw--;
			}
			for (ppo = 0, dp = (byte*)*(int*)((nint)pbmdst + 12) + *(int*)((nint)pbmsrc + 4) / 8; ppo < *(int*)pbmdst; ppo++, dp += *(int*)((nint)pbmdst + 8))
			{
				dp1 = dp;
				if (0 != finfrag)
				{
					if (0 != (*dp1 & finfrag))
						return 0;
					dp1++;
				}
				for (oy = 0; oy < pw; oy++, dp1++)
				{
					if (0 != *dp1)
						return 0;
				}
			}
			pw = *(int*)((nint)pbmsrc + 4) / 8;
			if (*(int*)((nint)pbmsrc + 4) % 8 != 0)
				finfrag = (byte)(255 << (8 - *(int*)((nint)pbmsrc + 4) % 8));
			else
				finfrag = 0;
		}
		int nl = *(int*)pbmdst;
		if (*(int*)pbmdst > *(int*)pbmsrc)
		{
			for (ppo = *(int*)pbmsrc, dp = (byte*)*(int*)((nint)pbmdst + 12) + *(int*)pbmsrc * *(int*)((nint)pbmdst + 8);
				ppo < *(int*)pbmdst; ppo++, dp += *(int*)((nint)pbmdst + 8))
			{
				for (oy = 0, dp1 = dp; oy < *(int*)((nint)pbmdst + 8); oy++, dp1++)
					if (0 != *dp1)
						return 0;
			}
			nl = *(int*)pbmsrc;
		}
		for (ppo = 0, dp = (byte*)*(int*)((nint)pbmdst + 12), sp = (byte*)*(int*)((nint)pbmsrc + 12);
			ppo < nl; ppo++, dp += *(int*)((nint)pbmdst + 8), sp += *(int*)((nint)pbmsrc + 8))
		{
			for (oy = 0, dp1 = dp, sp1 = sp; oy < pw; oy++, dp1++, sp1++)
			{
				if ((*sp1 & *dp1) != *dp1)
					return 0;
			}
			// After the loop, sp1 and dp1 point at the partial byte just past the whole ones.
			if (0 != finfrag && (*sp1 & *dp1 & finfrag) != (*dp1 & finfrag))
				return 0;
		}
		return 1;
	}
	/// <summary>
	/// Start is the largest of t_start - maxd, 0 and i_start. The count runs to t_start + maxd,
	/// clipped so a run of t_n starting at the last position ends within i_start + i_n. For
	/// example, t_start 10, t_n 5, maxd 3, i_start 0 and i_n 14 give start 7 and count 3 (positions
	/// 7-9). Returns 0 if the count is empty. Both outputs are optional.
	/// </summary>
	internal unsafe static int searchWindow(int t_start, int t_n, int maxd, int i_start, int i_n, int* r_start, int* r_n)
	{
		int result;
		int nd, smx;
		smx = t_start - maxd;
		if (smx < 0) smx = 0;
		nd = t_start + maxd;
		smx = (i_start < smx ? smx : i_start);
		nd -= smx;
		if (nd <= 0)
			result = 0;
		else
		{
			if (smx + t_n + nd > i_start + i_n)
				nd = i_start + 1 + i_n - (smx + t_n);
			if (nd <= 0)
				result = 0;
			else
			{
				if (0 != (nint)(void*)r_start)
					*r_start = smx;
				if (0 != (nint)(void*)r_n)
					*r_n = nd;
				result = 1;
			}
		}
		return result;
	}
	/// <summary>
	/// Returns the number of bytes in row y that hold ink within the width. y1 and x are reused:
	/// first as byte indices, then as the pixel start and a bit counter. For width 20 with bytes 00
	/// 30 80, the result is start 10 and width 7. Outputs are untouched when the row is blank.
	/// </summary>
	internal unsafe static int bmputilRowInk(bmpMonoR* pbm, int y, int* r_x, int* r_w)
	{
		int nc;
		int nbw;
		int y1;
		int x1;
		int x;
		byte* bp;
		nc = 0;
		x = 0;
		bp = (byte*)*(int*)((nint)pbm + 12) + y * *(int*)((nint)pbm + 8);
		for (y1 = 0, x1 = 0, nbw = (*(int*)((nint)pbm + 4) + 7) / 8; y1 < nbw; y1++)
		{
			if (0 == *(byte*)((nint)bp + y1))
				continue;
			if (y1 + 1 < nbw || 0 == (*(int*)((nint)pbm + 4) & 7) ||
				0 != (*(byte*)((nint)bp + y1) & 255 << 8 - (*(int*)((nint)pbm + 4) & 7)))
			{
				if (0 == nc)
					x1 = y1;
				x = y1;
				nc++;
			}
		}
		if (0 != nc)
		{
			y1 = x1 * 8;
			nbw = ((x - x1) + 1) * 8;
			for (x = 0; x < 8 && 0 == (*(byte*)((nint)bp + x1) & (128 >> x)); x++)
			{
				y1++;
				nbw--;
			}
			// Trims from the right until the last pixel is inside the width and set.
			while (0 != nbw && (y1 + nbw > *(int*)((nint)pbm + 4) ||
				0 == (*(byte*)((nint)bp + (y1 + nbw - 1) / 8) & 128 >> (y1 + nbw - 1 & 7))))
			{
				nbw--;
			}
			if (0 != (nint)r_x)
				*r_x = y1;
			if (0 != (nint)r_w)
				*r_w = nbw;
		}
		return nc;
	}
	/// <summary>
	/// Reports the span from the first to the last inked row, including any blank rows between
	/// them. Ink on rows 3 and 7 gives start 3 and count 5. With no ink, both are 0.
	/// </summary>
	internal unsafe static int bmputilInkRows(bmpMonoR* pbm, int* r_ystart, int* r_nrows)
	{
		int ny0;
		int ny;
		int y;
		ny = 0;
		ny0 = 0;
		for (y = 0; y < *(int*)pbm; y++)
		{
			if (bmputilRowInk(pbm, y, null, null) != 0)
			{
				if (0 == ny)
					ny0 = y;
				ny = y - ny0 + 1;
			}
		}
		if (0 != (nint)r_ystart)
			*r_ystart = ny0;
		if (0 != (nint)r_nrows)
			*r_nrows = ny;
		return ny;
	}
	/// <summary>
	/// Checks that each ink pixel in the t_w pixels starting at t_x of the target row is set in the
	/// source row, shifted by dx. The caller must keep both ranges inside their bitmaps.
	/// </summary>
	internal unsafe static int bmputilRowCovered(bmpMonoR* pbmdst, int t_y, int t_x, int t_w, bmpMonoR* pbmsrc, int i_y, int dx)
	{
		int n;
		byte* spr;
		byte* dpr;
		int t_xi;
		int i_xi;
		int pok;
		dpr = (byte*)*(int*)((nint)pbmdst + 12) + t_y * *(int*)((nint)pbmdst + 8);
		spr = (byte*)*(int*)((nint)pbmsrc + 12) + i_y * *(int*)((nint)pbmsrc + 8);
		for (n = 0, t_xi = t_x, i_xi = t_x + dx, pok = 1;
			0 != pok && n < t_w; n++, t_xi++, i_xi++)
		{
			if (0 != (*(byte*)((nint)dpr + t_xi / 8) & 128 >> (t_xi & 7)) &&
				0 == (*(byte*)((nint)spr + i_xi / 8) & 128 >> (i_xi & 7)))
			{
				pok = 0;
			}
		}
		return pok;
	}
	internal static void bmpsvcQuit()
	{
		int n;
		for (n = 0; n < 16; n++)
			bmpsvcDispose(n);
	}
	/// <summary>
	/// Allocates one zeroed block: a 16-byte header followed by rows * ((cols + 7) / 8) bytes. The
	/// bits pointer addresses the byte just after the header. For example, 10 rows of 20 columns
	/// need 3 bytes per row and 46 bytes in total.
	/// </summary>
	internal unsafe static bmpMonoR* bmputilAlloc(int rows, int cols)
	{
		bmpMonoR* pb;
		int n;
		int rb;
		rb = (cols + 7) / 8;
		n = rows * rb + 16;
		pb = (bmpMonoR*)malloc((uint)n);
		if (0 != (nint)pb)
		{
			memset(pb, 0, (uint)n);
			*(int*)((nint)pb + 8) = rb;
			*(int*)((nint)pb + 4) = cols;
			*(int*)pb = rows;
			*(int*)((nint)pb + 12) = (int)((nint)pb + 16);
		}
		return pb;
	}
	internal static int isLineEndChar(sbyte cc)
	{
		int result;
		result = ((13 != cc && '\n' != cc && '\0' != cc) ? 0 : 1);
		return result;
	}
	internal static int isFieldEndChar(sbyte cc)
	{
		int result;
		// A field ends at a line end, a tab, a space or a semicolon.
		result = ((0 != isLineEndChar(cc) || '\t' == cc || ' ' == cc || ';' == cc) ? 1 : 0);
		return result;
	}
	internal static int isDigitChar(sbyte cc)
	{
		int result;
		result = ((cc >= 48 && (int)cc <= 57) ? 1 : 0);
		return result;
	}
	/// <summary>
	/// Setting bit 0x20 folds uppercase letters to lowercase, so 'B' (66) becomes 98 and yields 11.
	/// *rv is untouched when the result is 0.
	/// </summary>
	internal unsafe static int hexDigitValue(sbyte cc, int* rv)
	{
		int result;
		if (0 != isDigitChar(cc))
		{
			*rv = (int)cc - 48;
			result = 1;
		}
		else if ((cc >= 97 && (int)cc <= 102 || cc >= 65 && (int)cc <= 70))
		{
			*rv = (cc | 32) - 97 + 10;
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}
	/// <summary>
	/// Folds only A-Z before comparing and stops at the first difference. An llen of 0 always gives
	/// 1.
	/// </summary>
	internal unsafe static int strEqualNoCaseN(sbyte* pStr, sbyte* pMatch, int llen)
	{
		int n;
		sbyte cch;
		sbyte cch1;
		int result;
		for (n = 0; n < llen; n++)
		{
			cch = ((pStr[n] < 'A' || pStr[n] > 'Z') ? pStr[n] : (sbyte)(pStr[n] | 32));
			cch1 = ((pMatch[n] < 'A' || pMatch[n] > 'Z') ? pMatch[n] : (sbyte)(pMatch[n] | 32));
			if (cch != cch1)
				break;
		}
		result = ((n >= llen) ? 1 : 0);
		return result;
	}
	/// <summary>
	/// Deletes the pointers at offsets 4 and 0 and zeroes each one, so a repeated call deletes
	/// nothing.
	/// </summary>
	internal unsafe static void macroGppsDestruct(cMacroGpps* a)
	{
		if (0 != *(int*)((nint)a + 4))
		{
			delete((void*)*(int*)((nint)a + 4));
			*(int*)((nint)a + 4) = 0;
		}
		if (0 != *(int*)a)
		{
			delete((void*)*(int*)a);
			*(int*)a = 0;
		}
	}
}
