internal partial class Module1
{
	/// <summary>
	/// Copies at most sz - 1 bytes of s and always writes one terminating zero, so even an sz of 0
	/// or less still writes that single zero byte at d[0]. For example, copying "hello" with sz 4
	/// leaves "hel".
	/// </summary>
	internal static unsafe void safe_strcpy(sbyte* d, sbyte* s, int sz)
	{
		sz = (sz - 1);
		while (((*s != 0) && ((sz > 0))))
		{
			*d = *s;
			d = ((sbyte*)((nint)d + 1));
			s = ((sbyte*)((nint)s + 1));
			sz = (sz - 1);
		}
		*d = 0;
	}

	/// <summary>
	/// Returns 1 when s begins with sub, comparing A–Z as lowercase, and 0 otherwise. An empty sub
	/// matches any s. If s runs out first, the result is 0.
	/// </summary>
	internal static unsafe int starts_with_nocase(sbyte* s, sbyte* sub)
	{
		sbyte a;
		sbyte b;
		
		while ((*sub != 0))
		{
			if ((0 == *s))
			{
				return 0;
			}
			
			b = *sub;
			sub = ((sbyte*)((nint)sub + 1));
			a = *s;
			s = ((sbyte*)((nint)s + 1));
			if (((b >= 65) && ((b <= 90))))
			{
				b = ((sbyte)(b + 32));
			}

			if (((a >= 65) && ((a <= 90))))
			{
				a = ((sbyte)(a + 32));
			}

			if ((b != a))
			{
				return 0;
			}
		}
		
		return 1;
	}

	/// <summary>
	/// Reads from the named file. The null last argument tells gpps_worker there is no in-memory
	/// source.
	/// </summary>
	internal static unsafe void gpps(sbyte* sect, sbyte* key, sbyte* dflt, sbyte* dst, int sz, sbyte* fname)
	{
		gpps_worker(
				sect, 
				key, 
				dflt, 
				dst, 
				sz, 
				fname, 
				null);
	}

	/// <summary>
	/// Reads from the in-memory text psrc instead of a file, so the file name is passed as null.
	/// </summary>
	internal static unsafe void gpps_src(sbyte* sect, sbyte* key, sbyte* dflt, sbyte* dst, int sz, sbyte* psrc)
	{
		gpps_worker(
				sect, 
				key, 
				dflt, 
				dst, 
				sz, 
				null, 
				psrc);
	}

	internal static unsafe int gppi(sbyte* sect, sbyte* key, int dflt, sbyte* fname)
	{
		int a = gppi_worker(sect, key, dflt, fname, null, 0);
		return a;
	}

	internal static unsafe int gppi_src(sbyte* sect, sbyte* key, int dflt, sbyte* psrc)
	{
		int a = gppi_worker(sect, key, dflt, null, psrc, 0);
		return a;
	}

	/// <summary>
	/// Scans the ews pointers in the exd table, stepping 4 bytes per entry, for an entry that
	/// starts with key (case-insensitive) followed directly by '='. Returns 1 and copies the value,
	/// or returns 0 and leaves pdst untouched.
	/// </summary>
	internal static unsafe int env_get(sbyte* key, sbyte* pdst, int dsize)
	{
		sbyte* a = null;
		sbyte* b;
		int c;
		sbyte** d;
		
		int f = ews;
		d = exd;
		
		c = 0;
		while (((c == 0) && ((f != 0))))
		{
			f = (f - 1);
			a = *d;
			b = key;
			while ((*a != 0))
			{
				int m;
				int n;
				
				if (((*a >= 65) 
						&& ((*a <= 90))))
				{
					n = (*a | 32);
				}
				else
				{
					n = *a;
				}

				if (((*b >= 65) 
						&& ((*b <= 90))))
				{
					m = (*b | 32);
				}
				else
				{
					m = *b;
				}
				
				if (!(((n == m))))
				{
					break;
				}
				
				a = ((sbyte*)((nint)a + 1));
				b = ((sbyte*)((nint)b + 1));
			}
			
			int h;
			
			// A match needs the whole key consumed and the entry's next byte to be '='. Comparing
			// "PATH" with "PATH=x" breaks on '=' against the key's terminator, which passes this
			// test. The key "PAT" fails because 'H' follows it, not '='.
			if ((((0 == *b)) 
						&& ((61 == *a))))
			{
				h = 1;
			}
			else
			{
				h = 0;
			}

			c = h;
			if (((c != 0)))
			{
				a = ((sbyte*)((nint)a + 1));
			}

			d = ((sbyte**)((nint)d + 4));
		}
		
		if (((c != 0)))
		{
			// Copies at most dsize - 1 value bytes and drops each double-quote byte. For example,
			// a value of "C:\x" in quotes is stored as C:\x. The terminator is written even when
			// dsize is 1.
			while (((dsize > 1) && ((*a != 0))))
			{
				if (((34 == *a)))
				{
					a = ((sbyte*)((nint)a + 1));
				}

				if (((*a != 0)))
				{
					*pdst = *a;
					pdst = ((sbyte*)((nint)pdst + 1));
					a = ((sbyte*)((nint)a + 1));
					dsize = (dsize - 1);
				}
			}
			
			*pdst = 0;
		}

		int p = c;
		return p;
	}

	/// <summary>
	/// Returns 1 and stores the index of the last backslash in *rInx. Returns 0 and leaves *rInx
	/// unchanged when the string has none.
	/// </summary>
	internal static unsafe int find_last_backslash(sbyte* p, int* rInx)
	{
		int a;
		int b;
		sbyte c;
		
		b = -1;
		a = 0;
		while ((((sbyte*)((nint)p + a))[0] != 0))
		{
			c = ((sbyte*)((nint)p + a))[0];
			if ((92 == c))
			{
				b = a;
			}

			a = (a + 1);
		}
		
		int m;
		
		if (((b >= 0)))
		{
			m = 1;
		}
		else
		{
			m = 0;
		}

		int f = m;
		if (((f != 0)))
		{
			*rInx = b;
		}

		int n = f;
		return n;
	}

	/// <summary>
	/// 9999 serves as the "not present" marker for both lookups. The new key is tried first, then
	/// the old key, then iDflt. A stored value that really is 9999 is therefore treated as absent
	/// and falls through.
	/// </summary>
	internal static unsafe int gppi_src_compat(sbyte* pSect, sbyte* pOldKey, sbyte* pNewKey, int iDflt, sbyte* psrc)
	{
		int a = gppi_src(pSect, pNewKey, 9999, psrc);
		if (9999 == a)
		{
			a = gppi_src(pSect, pOldKey, 9999, psrc);
			if (9999 == a)
			{
				a = iDflt;
			}
		}

		int b = a;
		return b;
	}

	/// <summary>
	/// Sets the handle back to null after closing it, so a repeated call does nothing.
	/// </summary>
	internal static unsafe void close_file_handle()
	{
		if (ewa != null)
		{
			fclose(ewa);
			ewa = null;
		}
	}

	internal static unsafe void tptParseAddErrMsg(sbyte* pmsg)
	{
		errListAdd(pmsg);
	}

	/// <summary>
	/// Reads one line from the memory cursor *ppsrc into pdst and advances the cursor. Returns null
	/// when the cursor is null, empty or at byte 26, which is also treated as end of text.
	/// </summary>
	internal static unsafe sbyte* mem_gets(sbyte* pdst, int nmax, sbyte** ppsrc)
	{
		sbyte* a = *ppsrc;
		if (0 == ((uint)a) || 0 == *a || 26 == *a)
		{
			return null;
		}
		
		int c = 0;
		int d;
		int f = (nmax - 1);
		sbyte* b = pdst;
		int m = 0;
		int h = 0;
		// Copies at most nmax - 1 bytes, stopping at zero, 26, CR or LF.
		while (((((c < f)) 
					&& ((*a != 0))) 
					&& (((*a != 26) 
					&& (((*a != 13) 
					&& ((*a != 10))))))))
		{
			c = (c + 1);
			*b = *a;
			b = ((sbyte*)((nint)b + 1));
			a = ((sbyte*)((nint)a + 1));
		}
		
		// Skips the rest of an overlong line so the next call starts at the line break.
		while (((*a != 0) 
					&& (((*a != 26) 
					&& (((*a != 13) 
					&& ((*a != 10))))))))
		{
			a = ((sbyte*)((nint)a + 1));
		}
		
		d = 0;
		// Two passes consume at most one LF and one CR, in either order, and append them if there
		// is room. With "ab\r\ncd", the output is "ab\r\n" and the cursor is left at "cd". With
		// "\r\r", only one CR is taken.
		while ((d < 2))
		{
			if ((10 == *a))
			{
				if ((h == 0))
				{
					h = 1;
					if ((c < f))
					{
						*b = *a;
						b = ((sbyte*)((nint)b + 1));
						c = (c + 1);
					}

					a = ((sbyte*)((nint)a + 1));
				}
			}
			else
			{
				if ((13 == *a) 
						&& ((m == 0)))
				{
					m = 1;
					if ((c < f))
					{
						*b = *a;
						b = ((sbyte*)((nint)b + 1));
						c = (c + 1);
					}

					a = ((sbyte*)((nint)a + 1));
				}
			}

			d = (d + 1);
		}
		
		*b = 0;
		*ppsrc = a;
		sbyte* n = pdst;
		return n;
	}

	/// <summary>
	/// Clears the item count at offset 0 and the item-array pointer at offset 4. Always returns 1.
	/// </summary>
	internal static unsafe int tptuivarInit(uivSectR* pS)
	{
		*((int*)pS) = 0;
		*((int*)((nint)pS + 4)) = 0;
		int a = 1;
		return a;
	}

	/// <summary>
	/// Frees every item in the 52-byte-stride array, then the array itself, then re-initialises. A
	/// second dispose therefore finds a zero count and frees nothing.
	/// </summary>
	internal static unsafe void tptuivarDispose(uivSectR* pS)
	{
		if ((pS != null) 
				&& ((*((int*)pS) != 0) 
				&& ((*((int*)((nint)pS + 4)) != 0))))
		{
			uivItemR* a;
			int b = 0;
			a = *((uivItemR**)((nint)pS + 4));
			while ((b < *((int*)pS)))
			{
				tptuivarFreeItem(a);
				b = (b + 1);
				a = ((uivItemR*)((nint)a + 52));
			}
			
			free(*((void**)((nint)pS + 4)));
		}

		tptuivarInit(pS);
	}

	/// <summary>
	/// Inclusive test against the minimum at offset 0 and the maximum at offset 4. With a range of
	/// 1..5, both 1 and 5 give 1.
	/// </summary>
	internal static unsafe int tptuivarNumInRange(int iVal, uirngMinMaxR* pminmax)
	{
		int a;
		
		if ((iVal >= *((int*)pminmax)) 
				&& ((iVal <= *((int*)((nint)pminmax + 4)))))
		{
			a = 1;
		}
		else
		{
			a = 0;
		}

		int b = a;
		return b;
	}

	internal static unsafe void free_str(sbyte* p)
	{
		if ((p != null))
		{
			free(((void*)(p)));
		}
	}

	/// <summary>
	/// Advances past spaces and tabs, writes the new position back to the caller's cursor and also
	/// returns it.
	/// </summary>
	internal static unsafe sbyte* skip_blanks(sbyte** pps)
	{
		sbyte* a = *pps;
		while (((a[0] == 32) 
					|| ((a[0] == 9))))
		{
			a = ((sbyte*)((nint)a + 1));
		}
		
		*pps = a;
		sbyte* b = a;
		return b;
	}

	internal static int is_digit_char(sbyte cc)
	{
		int a;
		if (((cc >= 48) 
					&& ((cc <= 57))))
		{
			a = 1;
		}
		else
		{
			a = 0;
		}

		int b = a;
		return b;
	}

	/// <summary>
	/// Returns 1 only for ASCII A–Z and a–z.
	/// </summary>
	internal static int is_alpha_char(sbyte cc)
	{
		int a;
		if (((((cc < 97)) 
					|| ((cc > 122)))) 
					&& ((((cc < 65)) 
					|| ((cc > 90)))))
		{
			a = 0;
		}
		else
		{
			a = 1;
		}

		int b = a;
		return b;
	}

	/// <summary>
	/// An identifier starts with a letter, '_' or '$'; digits are accepted only after the first
	/// character. On failure pd is not written and *pps is not moved past the identifier.
	/// skip_blanks has already moved *pps past any leading blanks, even then.
	/// </summary>
	internal static unsafe int parse_identifier(sbyte** pps, sbyte* pd)
	{
		sbyte* a = skip_blanks(pps);
		int b = 0;
		
		while (((is_alpha_char(*a) != 0) 
						|| ((*a == 95)) 
						|| ((*a == 36)) 
						|| (((b != 0) && ((is_digit_char(*a) != 0))))))
		{
			*pd = *a;
			pd = ((sbyte*)((nint)pd + 1));
			a = ((sbyte*)((nint)a + 1));
			b = (b + 1);
		}
		
		if ((b != 0))
		{
			*pd = 0;
			*pps = a;
		}

		int e;
		
		if (((b > 0)))
		{
			e = 1;
		}
		else
		{
			e = 0;
		}

		int f = e;
		return f;
	}

	/// <summary>
	/// Consumes cc after blanks and returns 1. On a mismatch it returns 0, but the leading blanks
	/// stay consumed.
	/// </summary>
	internal static unsafe int parse_char(sbyte** pps, sbyte cc)
	{
		int a;
		sbyte* b;
		
		b = skip_blanks(pps);
		if (*b != cc)
		{
			a = 0;
		}
		else
		{
			*pps = ((sbyte*)((nint)b + 1));
			a = 1;
		}

		return a;
	}

	internal static void do_exit(int rval)
	{
		exit(rval);
	}

	internal static unsafe HINSTANCE__* get_hInst()
	{
		HINSTANCE__* a = hInst;
		return a;
	}

	/// <summary>
	/// The handle comes from vpGetDibHandle; dispose_overlay releases it with GlobalFree.
	/// </summary>
	internal static unsafe void* get_overlay(sbyte* pszName)
	{
		void* a = vpGetDibHandle(pszName);
		return a;
	}

	internal static unsafe void dispose_overlay(void* hOverlay)
	{
		GlobalFree(hOverlay);
	}

	internal static void set_quiet(int b_Quiet)
	{
		bQuiet = b_Quiet;
	}

	internal static unsafe int call_ConvStatusCallback(void* data)
	{
		int a = ConvStatusCallback(data);
		return a;
	}

	internal static void close_status()
	{
		cvstatusClose();
	}

	internal static unsafe int GetObject(void* h, int c, void* pv)
	{
		int a = GetObjectA(h, c, pv);
		return a;
	}

	/// <summary>
	/// Sets an affine mapping used by txovldibTextOut. Output x is x_add + x*x_from_x + y*x_from_y,
	/// and output y is formed the same way from the y_ terms.
	/// </summary>
	internal static void set_dib_transform(int x_from_x, int x_from_y, int x_add, int y_from_x, int y_from_y, int y_add)
	{
		fbv = x_from_x;
		fbx = x_from_y;
		fbs = x_add;
		fbw = y_from_x;
		fbt = y_from_y;
		fbz = y_add;
	}

	/// <summary>
	/// The DIB is taken from the memory DC before the DC and both objects are deleted. The three
	/// globals are then nulled so later calls cannot reuse the freed handles.
	/// </summary>
	internal static unsafe void txovldibCloseMemDC(void** rDib)
	{
		if ((rDib != null))
		{
			*rDib = dibFromMemDC(fbu, fca, 1, 0);
		}

		DeleteDC(fbu);
		DeleteObject(((void*)(fca)));
		DeleteObject(((void*)(fbr)));
		fbu = null;
		fca = null;
		fbr = null;
	}

	internal static unsafe void txovldibTextOut(int x, int y, sbyte* ptx)
	{
		int a;
		
		// With the transform (1,0,10, 0,1,20), the point (3,4) is drawn at (13,24).
		int b = (fbs + ((x * fbv)) + ((y * fbx)));
		a = (fbz + ((x * fbw)) + ((y * fbt)));
		TextOutA(
				fbu, 
				b, 
				a, 
				ptx, 
				lstrlenA(ptx));
	}

	/// <summary>
	/// Frees the five arrays and the linked list, where each node's next pointer is at offset 0 and
	/// its owned buffer at offset 16. It then shuts down the string pool. tmgr_reset runs last so
	/// no global is left pointing at freed memory.
	/// </summary>
	internal static unsafe void tmgrQuit()
	{
		matchR* a;

		if ((feg != null))
		{
			free(((void*)(feg)));
		}

		if ((fes != null))
		{
			free(((void*)(fes)));
		}

		if ((fei != null))
		{
			free(((void*)(fei)));
		}

		if ((fet != null))
		{
			free(((void*)(fet)));
		}

		if ((few != null))
		{
			free(((void*)(few)));
		}

		while ((fev != null))
		{
			a = fev;
			fev = *((matchR**)fev);
			if ((*((int*)((nint)a + 16)) != 0))
			{
				free(*((void**)((nint)a + 16)));
			}

			free(((void*)(a)));
		}

		strpoolQuit();
		tmgr_reset();
	}

	/// <summary>
	/// Stores id + 1, so 0 always means "no form context"; for example, id 0 is stored as 1.
	/// </summary>
	internal static void tmgrSetFormContext(int id)
	{
		fey = (id + 1);
	}

	internal static void tmgrClrFormContext()
	{
		fey = 0;
	}

	/// <summary>
	/// Returns the raw stored value, which is id + 1 or whatever tmgrSetFormState last set.
	/// </summary>
	internal static int tmgrGetFormState()
	{
		int a = fey;
		return a;
	}

	internal static void tmgrSetFormState(int state)
	{
		fey = state;
	}

	internal static int get_nrects()
	{
		int a = feo;
		return a;
	}

	internal static int get_nqrects()
	{
		int a = fer;
		return a;
	}

	/// <summary>
	/// Records in fei are 40 bytes each. Returns null when inx is at or beyond the count feo.
	/// </summary>
	internal static unsafe rectR* get_rect(int inx)
	{
		rectR* a;

		if (((inx >= feo)))
		{
			a = null;
		}
		else
		{
			a = (rectR*)((nint)fei + (inx * 40));
		}

		return a;
	}

	/// <summary>
	/// Records in fet are 20 bytes each. Returns null when inx is at or beyond fer.
	/// </summary>
	internal static unsafe qrectR* get_qrect(int inx)
	{
		qrectR* a;

		if (((inx >= fer)))
		{
			a = null;
		}
		else
		{
			a = (qrectR*)((nint)fet + (inx * 20));
		}

		return a;
	}

	/// <summary>
	/// Returns the string length plus one, counting the terminator, when the strings are equal
	/// apart from A–Z case; otherwise it returns 0. For example, "ab" and "AB" give 3.
	/// </summary>
	internal static unsafe int str_match_len_nocase(sbyte* pa, sbyte* pb)
	{
		sbyte a;
		sbyte b;
		int c = 1;
		int d;
		int f = 0;
		
		d = 0;
		while ((c != 0))
		{
			d = (d + 1);
			a = *pa;
			b = *pb;
			// A zero byte in either string ends the loop; f is set only when both ended there,
			// so a string that is a prefix of the other reports 0.
			c = (a & b);
			// Two different nonzero bytes can also AND to zero. That exits here with f = 0, which
			// is still correct: equal bytes, or letters differing only in case, always share bits.
			if ((c != 0))
			{
				if (((a >= 65) 
						&& ((a <= 90))))
				{
					a = ((sbyte)(a | 32));
				}

				if (((b >= 65) 
						&& ((b <= 90))))
				{
					b = ((sbyte)(b | 32));
				}

				int m;
				
				if ((a == b))
				{
					m = 1;
				}
				else
				{
					m = 0;
				}

				c = m;
			}
			else
			{
				int n;
				
				if (((0 == a) 
						&& ((0 == b))))
				{
					n = 1;
				}
				else
				{
					n = 0;
				}

				f = n;
			}

			pa = ((sbyte*)((nint)pa + 1));
			pb = ((sbyte*)((nint)pb + 1));
		}
		
		int p;
		
		if ((f != 0))
		{
			p = d;
		}
		else
		{
			p = 0;
		}

		int h = p;
		return h;
	}

	internal static unsafe int get_lookup_inx(sbyte* pname, int* rlinx)
	{
		int a = find_named_type((elemType)6, pname, rlinx);
		return a;
	}

	/// <summary>
	/// A record holds left, top, right and bottom. Width and height are the differences:
	/// 10,20,50,80 gives x 10, y 20, w 40, h 60. Outputs are not written when inx is out of range.
	/// </summary>
	internal static unsafe int get_rect_xywh(int inx, int* rx, int* ry, int* rw, int* rh)
	{
		rectR* a = get_rect(inx);
		int b;
		
		if ((0 == ((uint)a)))
		{
			b = 0;
		}
		else
		{
			*rx = *((int*)a);
			*ry = *((int*)((nint)a + 4));
			*rw = (*((int*)((nint)a + 8)) - *((int*)a));
			*rh = (*((int*)((nint)a + 12)) - *((int*)((nint)a + 4)));
			b = 1;
		}

		return b;
	}

	internal static unsafe int get_strname_var(sbyte* pname, int* rinx)
	{
		int a = find_named_type((elemType)3, pname, rinx);
		return a;
	}

	/// <summary>
	/// Looks up type 4 first, then type 9. A hit in the second lookup sets bit 8192 in the index,
	/// and num_inx_is_u64 later tests that bit.
	/// </summary>
	internal static unsafe int get_numname_var(sbyte* pname, int* rinx)
	{
		int a = find_named_type((elemType)4, pname, rinx);
		
		if ((a == 0))
		{
			a = find_named_type((elemType)9, pname, rinx);
			if ((a != 0))
			{
				*rinx = (*rinx | 8192);
			}
		}

		int c = a;
		return c;
	}

	internal static int num_inx_is_u64(int inx)
	{
		int b;
		
		if (((inx & 8192) != 0))
		{
			b = 1;
		}
		else
		{
			b = 0;
		}

		int a = b;
		return a;
	}

	/// <summary>
	/// Only zeros counters and pointers and frees nothing. Any allocations must already have been
	/// released, as tmgrQuit does before calling it.
	/// </summary>
	internal static unsafe void tmgr_reset()
	{
		fev = null;
		fej = 0;
		fel = 0;
		fem = 0;
		feh = 0;
		fek = 0;
		fen = 0;
		feo = 0;
		fer = 0;
		fep = 0;
		fez = 0;
		feq = 0;
		feg = null;
		fes = null;
		fei = null;
		fet = null;
		few = null;
		fey = 0;
	}

	/// <summary>
	/// Plain case-insensitive equality through _stricmp; no pattern syntax is interpreted.
	/// </summary>
	internal static unsafe int pattern_matches(sbyte* pregpattern, sbyte* ptest)
	{
		int b;

		if ((0 == _stricmp(pregpattern, ptest)))
		{
			b = 1;
		}
		else
		{
			b = 0;
		}

		int a = b;
		return a;
	}

	/// <summary>
	/// Takes a snapshot of four counts that tmgrRelease can later shrink back to.
	/// </summary>
	internal static unsafe void tmgrMark(typeMarkR* pm)
	{
		*(int*)pm = fem;
		*((int*)((nint)pm + 4)) = fek;
		*((int*)((nint)pm + 8)) = feo;
		*((int*)((nint)pm + 12)) = fez;
	}

	/// <summary>
	/// Each count only moves down to the mark, never up. Releasing a mark taken when fem was 5,
	/// after it grew to 9, sets it back to 5. A mark above the current count changes nothing.
	/// </summary>
	internal static unsafe void tmgrRelease(typeMarkR* pm)
	{
		int a;

		if ((fem > *((int*)pm)))
		{
			fem = *((int*)pm);
		}

		if ((fek > *((int*)((nint)pm + 4))))
		{
			fek = *((int*)((nint)pm + 4));
		}

		if ((feo > *((int*)((nint)pm + 8))))
		{
			a = *((int*)((nint)pm + 8));
			while ((a < feo))
			{
				// Each dropped 40-byte rect record owns two pool strings, at offsets 16 and 20.
				strpoolFreeStr(*((int*)((nint)fei + (a * 40) + 16)));
				strpoolFreeStr(*((int*)((nint)fei + (a * 40) + 20)));
				a = (a + 1);
			}

			feo = *((int*)((nint)pm + 8));
		}

		if ((fez > *((int*)((nint)pm + 12))))
		{
			a = *((int*)((nint)pm + 12));
			while ((a < fez))
			{
				strpoolFreeStr(*((int*)((nint)few + (a * 16) + 4)));
				int b = *((int*)((nint)few + (a * 16)));
				// The string at offset 8 of a 16-byte record is freed only for kinds 0, 2 and 3.
				// The string at offset 4 is freed for every kind.
				if (((b == 0) 
						|| (((b > 1) 
						&& ((b <= 3))))))
				{
					strpoolFreeStr(*((int*)((nint)few + (a * 16) + 8)));
				}

				a = (a + 1);
			}

			fez = *((int*)((nint)pm + 12));
		}
	}

	/// <summary>
	/// Clears offset 64, records err at offset 68 and returns 0, so a caller can pass the result on
	/// as a failure.
	/// </summary>
	internal static unsafe int xl_set_error(xl_opR* pO, int err)
	{
		*((int*)((nint)pO + 64)) = 0;
		*((int*)((nint)pO + 68)) = err;
		int a = 0;
		return a;
	}

	internal static unsafe int xl_read_byte(xl_opR* pO, byte* pd)
	{
		int a = ((int)fread(((void*)(pd)), 1, 1, *((_iobuf**)pO)));
		if ((a == 0))
		{
			xl_set_error(pO, 1);
		}

		int b = a;
		return b;
	}

	internal static unsafe int xl_read_word(xl_opR* pO, ushort* pd)
	{
		byte a;

		int b = ((int)fread(((void*)(pd)), 2, 1, *((_iobuf**)pO)));
		if ((b == 0))
		{
			xl_set_error(pO, 1);
		}
		else
		{
			// When the flag at offset 72 is set, the two bytes are exchanged to reverse the byte
			// order.
			if ((*((int*)((nint)pO + 72)) != 0))
			{
				a = *((byte*)pd);
				*((byte*)pd) = *((byte*)((nint)pd + 1));
				*((byte*)((nint)pd + 1)) = a;
			}
		}

		int c = b;
		return c;
	}

	internal static unsafe int xl_read_dword(xl_opR* pO, uint* pd)
	{
		byte a;

		int b = ((int)fread(((void*)(pd)), 4, 1, *((_iobuf**)pO)));
		if ((b == 0))
		{
			xl_set_error(pO, 1);
		}
		else
		{
			if ((*((int*)((nint)pO + 72)) != 0))
			{
				a = *((byte*)pd);
				*((byte*)pd) = *((byte*)((nint)pd + 3));
				*((byte*)((nint)pd + 3)) = a;
				a = *((byte*)((nint)pd + 1));
				*((byte*)((nint)pd + 1)) = *((byte*)((nint)pd + 2));
				*((byte*)((nint)pd + 2)) = a;
			}
		}

		int c = b;
		return c;
	}

	/// <summary>
	/// Picks a tag and a width. A non-negative value under 256 uses tag 192 and 1 byte. A magnitude
	/// under 65536 (non-negative) or up to 32768 (negative) uses 193 or 195 and 2 bytes; anything
	/// else uses 194 or 196 and 4 bytes.
	/// </summary>
	internal static unsafe int xl_write_int_value(xl_opR* pO, int value)
	{
		int a;
		int b;
		int c;
		int d;
		
		int f = value;
		int m;
		
		if (((f < 0)))
		{
			m = 1;
		}
		else
		{
			m = 0;
		}

		a = m;
		if (((a != 0)))
		{
			f = -value;
		}

		if ((((value < 256)) 
					&& ((a == 0))))
		{
			xl_write_value(pO, 192, 1);
			b = 1;
		}
		else
		{
			if ((((f < ((a != 0) ? 32769 : 65536)))))
			{
				if ((a != 0))
				{
					d = 195;
				}
				else
				{
					d = 193;
				}

				xl_write_value(pO, d, 1);
				b = 2;
			}
			else
			{
				if ((a != 0))
				{
					c = 196;
				}
				else
				{
					c = 194;
				}

				xl_write_value(pO, c, 1);
				b = 4;
			}
		}

		// Writes the original signed value, not its magnitude. For example, 300 produces 193 then
		// 2 bytes, and -5 produces 195 then 2 bytes of -5.
		xl_write_value(pO, value, b);
		int n;
		
		// The individual write results are not checked. Success is read from the error field at
		// offset 68 instead.
		if ((0 == *((int*)((nint)pO + 68))))
		{
			n = 1;
		}
		else
		{
			n = 0;
		}

		int h = n;
		return h;
	}

	/// <summary>
	/// An attribute under 256 uses tag 248 and 1 byte; otherwise tag 249 and 2 bytes. Because
	/// &amp;&amp; short-circuits, the attribute is not written if writing the tag fails.
	/// </summary>
	internal static unsafe int xl_write_attr(xl_opR* pO, int attr)
	{
		int a;
		int b;
		int c;
		
		if ((attr < 256))
		{
			if (((xl_write_value(pO, 248, 1) != 0) 
						&& ((xl_write_value(pO, attr, 1) != 0))))
			{
				c = 1;
			}
			else
			{
				c = 0;
			}

			b = c;
		}
		else
		{
			if (((xl_write_value(pO, 249, 1) != 0) 
						&& ((xl_write_value(pO, attr, 2) != 0))))
			{
				a = 1;
			}
			else
			{
				a = 0;
			}

			b = a;
		}

		int d = b;
		return d;
	}

	internal static unsafe int xl_skip_bytes(xl_opR* pO, int nbytes)
	{
		int a;
		
		// Seeks to an absolute target of the current position plus nbytes, then confirms it with
		// ftell. A mismatch sets error 1.
		int b = (ftell(*((_iobuf**)pO)) + nbytes);
		fseek(
				*((_iobuf**)pO), 
				b, 
				0);
		int d;
		
		if (b == ftell(*((_iobuf**)pO)))
		{
			d = 1;
		}
		else
		{
			d = 0;
		}

		a = d;
		if ((0 == a))
		{
			xl_set_error(pO, 1);
		}

		int c = a;
		return c;
	}

	internal static unsafe void reset_link_state()
	{
		ffv = 0;
		ffn = 0;
		ffq = 0;
		ffu = 0;
		ffp = 0;
		ffr = 0;
		fft = 0;
		ffw = 0;
		ffs = 0;
		ffo = 0;
	}

	internal static unsafe void* get_dll_proc(HINSTANCE__* hD, sbyte* pszFxnName)
	{
		void* a;
		void* b = ((void*)(GetProcAddress(hD, pszFxnName)));
		a = b;
		return a;
	}

	/// <summary>
	/// Calls zumboxLink(0) only when both ffs and ffo are zero.
	/// </summary>
	internal static unsafe void unlink_if_unused()
	{
		if (((ffs == 0) 
						&& ((ffo == 0))))
		{
			zumboxLink(0);
		}
	}

	/// <summary>
	/// Reverses two bytes in place.
	/// </summary>
	internal static unsafe void swap16(void* p)
	{
		sbyte* a = (sbyte*)p;
		sbyte b;
		
		b = *a;
		*a = *((sbyte*)((nint)a + 1));
		*((sbyte*)((nint)a + 1)) = b;
	}

	/// <summary>
	/// Reverses four bytes in place by exchanging the outer pair and the inner pair.
	/// </summary>
	internal static unsafe void swap32(void* p)
	{
		sbyte a;
		
		sbyte* b = (sbyte*)p;
		sbyte c;
		
		c = *b;
		*b = *((sbyte*)((nint)b + 3));
		*((sbyte*)((nint)b + 3)) = c;
		a = *((sbyte*)((nint)b + 1));
		*((sbyte*)((nint)b + 1)) = *((sbyte*)((nint)b + 2));
		*((sbyte*)((nint)b + 2)) = a;
	}

	/// <summary>
	/// One 4-byte field and two 2-byte fields make the 8 bytes that db_read_object reads.
	/// </summary>
	internal static unsafe void swap_dbobject(DBOBJECT* p)
	{
		swap32(p);
		swap16(((void*)((nint)p + 4)));
		swap16(((void*)((nint)p + 6)));
	}

	internal static unsafe void swap_dbextra(DBEXTRA* p)
	{
		swap32(p);
		swap32(((void*)((nint)p + 4)));
		swap32(((void*)((nint)p + 8)));
		swap32(((void*)((nint)p + 12)));
		swap32(((void*)((nint)p + 16)));
	}

	internal static unsafe void swap_dbfhdr(DBFHDR* p)
	{
		swap32(p);
		swap32(((void*)((nint)p + 4)));
		swap32(((void*)((nint)p + 8)));
		swap32(((void*)((nint)p + 12)));
		swap32(((void*)((nint)p + 16)));
		swap32(((void*)((nint)p + 20)));
	}

	/// <summary>
	/// Four dwords make the 16 bytes read by db_read_charmap_header.
	/// </summary>
	internal static unsafe void swap_charmaphdr(DBCHARMAPHDR* p)
	{
		swap32(p);
		swap32(((void*)((nint)p + 4)));
		swap32(((void*)((nint)p + 8)));
		swap32(((void*)((nint)p + 12)));
	}

	internal static unsafe void swap_charlink(DBCHARLINK* p)
	{
		swap32(p);
		swap32(((void*)((nint)p + 4)));
	}

	/// <summary>
	/// Each byte is XORed into the high half, then there are eight shift steps that XOR with 4129
	/// whenever bit 15 was set. Sign-extended bits above bit 15 only move upward and never reach
	/// the low 16 bits. The final mask therefore gives the same result as unsigned bytes would.
	/// </summary>
	internal static unsafe uint crc16(sbyte* pStream, int nBytes)
	{
		int a = 0;
		nBytes = (nBytes - 1);
		while ((nBytes >= 0))
		{
			a = (a ^ (*pStream << 8));
			pStream = ((sbyte*)((nint)pStream + 1));
			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			if (((a & 32768) != 0))
			{
				a = (((a << 1)) ^ 4129);
			}
			else
			{
				a = (a * 2);
			}

			nBytes = (nBytes - 1);
		}
		
		return (uint)((a & 65535));
	}

	internal static unsafe void db_close_file(_iobuf* dbfile)
	{
		fclose(dbfile);
	}

	/// <summary>
	/// A file position of 0 at offset 4 means there is no object. The object is byte-swapped when
	/// the header's first word is not the expected constant.
	/// </summary>
	internal static unsafe int db_read_object(_iobuf* dbfile, HDR* pHdr, DBPOINTER* pDBPointer, DBOBJECT* rDBObject)
	{
		int a = *((int*)((nint)pDBPointer + 4));
		// vfseek always returns 0, so a failed seek shows up only as a short fread.
		if ((a != 0) 
				&& ((vfseek(dbfile, ((uint)a), 0) == 0)) 
				&& ((fread(((void*)(rDBObject)), 8, 1, dbfile) == 1)))
		{
			if ((*((int*)pHdr) != 1179862082))
			{
				swap_dbobject(rDBObject);
			}

			return 1;
		}

		return 0;
	}

	internal static unsafe int db_find_first_pointer(_iobuf* dbfile, HDR* pHdr, DBPOINTER* pDBPointer)
	{
		int a;
		
		a = 0;
		// The header value at offset 8 is a byte count of 4-byte slots. A value of 64 gives slots
		// 0 to 15, tried in order until one reads.
		while ((a < ((((uint)(*((int*)((nint)pHdr + 8)))) 
					/ 4))))
		{
			if ((db_read_pointer(
						dbfile, 
						pHdr, 
						pDBPointer, 
						((uint)a)) != 0))
			{
				return 1;
			}

			a = (a + 1);
		}
		
		return 0;
	}

	/// <summary>
	/// First follows the current chain. It then resumes the slot scan just after the slot index
	/// stored at offset 0 of the pointer.
	/// </summary>
	internal static unsafe int db_find_next_pointer(_iobuf* dbfile, HDR* pHdr, DBPOINTER* pDBPointer)
	{
		int a;
		
		if ((db_next_in_chain(dbfile, pHdr, pDBPointer) != 0))
		{
			return 1;
		}

		a = (*((int*)pDBPointer) + 1);
		while ((a < ((((uint)(*((int*)((nint)pHdr + 8)))) 
					/ 4))))
		{
			if ((db_read_pointer(
						dbfile, 
						pHdr, 
						pDBPointer, 
						((uint)a)) != 0))
			{
				return 1;
			}

			a = (a + 1);
		}
		
		return 0;
	}

	/// <summary>
	/// Reads the 16-byte header into the context at offset 92 and swaps it according to the
	/// context's header word. It rejects a wrong leading constant. On success it sets offset 108 to
	/// 0 and offset 112 to the base at offset 64 plus os.
	/// </summary>
	internal static unsafe int db_read_charmap_header(FSDCONTEXT* pContext, int os)
	{
		DBCHARMAPHDR* a;

		if ((vfseek(
					*((_iobuf**)((nint)pContext + 4)), 
					((uint)os), 
					0) == 0))
		{
			a = ((DBCHARMAPHDR*)((nint)pContext + 92));
			if ((fread(
						((void*)(a)), 
						16, 
						1, 
						*((_iobuf**)((nint)pContext + 4))) == 1))
			{
				if ((*((int*)((nint)pContext + 8)) != 1179862082))
				{
					swap_charmaphdr(a);
				}

				if ((*((int*)a) != 1129136464))
				{
					return 0;
				}

				*((int*)((nint)pContext + 108)) = 0;
				*((int*)((nint)pContext + 112)) = (*((int*)((nint)pContext + 64)) + os);
				return 1;
			}
		}

		return 0;
	}

	/// <summary>
	/// The file and the buffer at offset 36 are released before the context itself is freed,
	/// because their addresses are read from it.
	/// </summary>
	internal static unsafe int fsdbaseClose(void* pContext)
	{
		db_close_file(*((_iobuf**)((nint)pContext + 4)));
		free(*((void**)((nint)pContext + 36)));
		free(((void*)(pContext)));
		return 1;
	}

	internal static unsafe int fsdbaseGetFirstCharDesc(void* pContext, int nBytes, sbyte* rStream, ushort* rVal)
	{
		return fsdbaseGetFirstCharDescEx(pContext, nBytes, rStream, rVal, 0);
	}

	/// <summary>
	/// Needs at least 8 bytes. When the restore record's first byte is 1, its four saved bytes go
	/// back to positions 6 and 7 and to the last two positions; for a 12-byte stream those are 6,
	/// 7, 10 and 11.
	/// </summary>
	internal static unsafe int fsdbaseUtilGlyphIndexRestore(byte* pStream, int nBytes, fsdStrmRestoreR* pRestore)
	{
		int a;
		
		if ((0 == ((uint)pRestore)) 
				|| ((0 == ((uint)pStream))) 
				|| ((nBytes < 8)))
		{
			return 0;
		}

		if ((*((byte*)pRestore) != 1))
		{
			a = 0;
		}
		else
		{
			a = 1;
			*((byte*)((nint)pStream + 6)) = *((byte*)((nint)pRestore + 1));
			*((byte*)((nint)pStream + 7)) = *((byte*)((nint)pRestore + 2));
			*((byte*)((nint)pStream + (nBytes - 2))) = *((byte*)((nint)pRestore + 3));
			*((byte*)((nint)pStream + (nBytes - 1))) = *((byte*)((nint)pRestore + 4));
		}

		return a;
	}

	internal static unsafe int vfseek(_iobuf* f, uint oset, int whence)
	{
		fseek(f, (int)oset, whence);
		return 0;
	}

	/// <summary>
	/// Compares the counter at offset 276 with the limit at offset 272. With a limit of 3, it
	/// returns 1 three times, then 0.
	/// </summary>
	internal static unsafe int tetpdfGetPage(void* hSrc)
	{
		int a;

		if ((0 == ((uint)hSrc)))
		{
			a = 0;
		}
		else
		{
			int b = *((int*)((nint)hSrc + 276));
			if ((b < *((int*)((nint)hSrc + 272))))
			{
				a = 1;
				*((int*)((nint)hSrc + 276)) = (b + 1);
			}
			else
			{
				a = 0;
			}
		}

		return a;
	}

	/// <summary>
	/// The destination and source are closed before the library instance is deleted, and the handle
	/// memory is deleted last, since each step reads fields from it.
	/// </summary>
	internal static unsafe int pdfxferQuit(void* hDst)
	{
		int a;
		
		if ((0 == ((uint)(hDst))))
		{
			return 0;
		}

		if ((*((int*)((nint)hDst + 544)) != 0))
		{
			pdfxferDestClose(hDst);
		}

		if ((*((int*)((nint)hDst + 540)) != 0))
		{
			pdfxferSrcClose(hDst);
		}

		PDF_delete_dl(
				*((PDFlib_api_s**)((nint)hDst + 524)), 
				*((PDF_s**)((nint)hDst + 520)));
		delete(((void*)(hDst)));
		a = 1;
		return a;
	}

	internal static unsafe PDFlib_api_s* PDF_new_dl_path(PDF_s** pp, sbyte* path)
	{
		return PDF_new2_dl_path(
				0, 
				0, 
				0, 
				0, 
				pp, 
				path);
	}

	internal static unsafe uint appdataGetDataPathFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize, int bAsUser)
	{
		uint a;
		
		if ((bAsUser != 0))
		{
			a = appdataUserFileName(hModule, lpFilename, nSize);
		}
		else
		{
			a = appdataModuleFileName(hModule, lpFilename, nSize);
		}

		return a;
	}

	/// <summary>
	/// Always returns 1, so appdataGetAppDataFileName always takes the user path.
	/// </summary>
	internal static int appdataDataPathAsUser()
	{
		return 1;
	}

	internal static unsafe uint appdataGetAppDataFileName(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize)
	{
		return 
				appdataGetDataPathFileName(
						hModule, 
						lpFilename, 
						nSize, 
						appdataDataPathAsUser());
	}

	/// <summary>
	/// Writes the tag checked by pathmacroAdd and pathmacroDispose and a capacity of 16. The
	/// 192-byte buffer works out to 12 bytes per entry.
	/// </summary>
	internal static unsafe pmC* pathmacro_construct(pmC* a)
	{
		*(int*)a = 313249076;
		*((int*)((nint)a + 12)) = 16;
		*((void**)((nint)a + 4)) = @new(192);
		*((int*)((nint)a + 8)) = 0;

		return a;
	}

	internal static unsafe sbyte* dup_string(sbyte* p)
	{
		sbyte* a = ((sbyte*)(@new((uint)(lstrlenA(p) + 1))));
		lstrcpyA(a, p);
		return a;
	}

	/// <summary>
	/// Truncates at the last backslash: "C:\dir\f.txt" becomes "C:\dir". With no backslash, the
	/// whole string becomes empty.
	/// </summary>
	internal static unsafe sbyte* strip_file_name(sbyte* pszPathFile)
	{
		sbyte a;
		
		sbyte* b = pszPathFile;
		sbyte* c = pszPathFile;
		a = ((sbyte*)((nint)b + 0))[0];
		while ((0 != a))
		{
			if ((92 == a))
			{
				c = b;
			}

			b = ((sbyte*)((nint)b + 1));
			a = ((sbyte*)((nint)b + 0))[0];
		}

		c[0] = 0;
		return pszPathFile;
	}

	internal static unsafe int pathmacroAdd(void* Ctx, sbyte* pszName, sbyte* pszMeans)
	{
		if (((0 != ((uint)Ctx)) 
							&& ((313249076 == *((int*)Ctx)))))
		{
			pathmacro_add_entry(((pmC*)(Ctx)), pszName, pszMeans, 0);
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Rejects a null context or a wrong tag. Otherwise it destructs the entries, then deletes the
	/// object itself.
	/// </summary>
	internal static unsafe int pathmacroDispose(void* Ctx)
	{
		if (((0 != ((uint)Ctx)) 
							&& ((313249076 == *((int*)Ctx)))))
		{
			pathmacro_destruct(((pmC*)(Ctx)));
			delete(Ctx);
			return 1;
		}

		return 0;
	}
}
