/*
 * Reads rows out of TIFF, BMP and PCX files, expands their PackBits, RLE4, PCX-run and LZW data,
 * and crops or scales bitmap rows. Per-file state lives in structs read at fixed byte offsets.
 * Each struct keeps an int file handle at offset 4 and a private read buffer whose position and
 * length carry over from call to call, which is why TifDILReadPlanarRow puts the file position
 * back after its own seeks. Scratch memory is Global-heap blocks, locked while used and freed
 * through GlobalHandle from the locked pointer. File routines put an error code at offset 4 of the
 * dil object and return 1 on success.
 */
extern alias P008;

    partial class Module1
    {
        /// <summary>
        /// Builds one row of 3 bytes per pixel from three separately stored planes by reading the
        /// same row of each plane and interleaving them. The int at offset 176 divided by the int
        /// at 48 gives a strip index; the remainder, times the int at 20, is the row's byte offset
        /// inside that strip. Each further plane's strip index is the int at 36 higher. Returns 6
        /// and sets status 3 when the scratch block cannot be allocated.
        /// </summary>
        internal static unsafe int TifDILReadPlanarRow(CTifDil* dil, tagFileStruct* fs, byte* lpBuf) {
            int size;
            byte* buf_ptr;
            byte* planeptr;
            byte* destptr;
            int row;
            int i;
            int n;
            int res;
            int oldptr;

            int rows_per_plane;

            rows_per_plane = (int)((uint)*(int*)((byte*)fs + 176) / (uint)*(int*)((byte*)fs + 48));

            buf_ptr = (byte*)GlobalLock(GlobalAlloc(0x2042u, (uint)*(int*)((byte*)fs + 144)));

            if (buf_ptr == null)
            {
                *(int*)((byte*)dil + 4) = 3;
                return (6);
            }
            // Each plane gets a third of the row size held at offset 144: 1536 gives 512 bytes per
            // plane.
            size = (int)((uint)*(int*)((byte*)fs + 144) / 3u);

            row = (int)((uint)*(int*)((byte*)fs + 176) % (uint)*(int*)((byte*)fs + 48));
            // Origin 1 with offset 0 only reports the current position, which is restored after
            // the three reads; origin 0 below seeks from the file start.
            oldptr = _llseek(*(int*)((byte*)fs + 4), 0, 1);

            res = TifDILStripOffset((uint)rows_per_plane, fs);
            _llseek(*(int*)((byte*)fs + 4), *(int*)((byte*)fs + 20) * row + res, 0);
            _lread(*(int*)((byte*)fs + 4), buf_ptr, (uint)size);

            res = TifDILStripOffset((uint)(*(int*)((byte*)fs + 36) + rows_per_plane), fs);
            _llseek(*(int*)((byte*)fs + 4), *(int*)((byte*)fs + 20) * row + res, 0);
            _lread(*(int*)((byte*)fs + 4), buf_ptr + size, (uint)size);

            res = TifDILStripOffset((uint)(*(int*)((byte*)fs + 36) * 2 + rows_per_plane), fs);
            _llseek(*(int*)((byte*)fs + 4), *(int*)((byte*)fs + 20) * row + res, 0);
            _lread(*(int*)((byte*)fs + 4), buf_ptr + size * 2, (uint)size);

            _llseek(*(int*)((byte*)fs + 4), oldptr, 0);

            // The first plane read lands at byte 2 of every 3-byte group and the last plane at
            // byte 0. With size 2 and scratch A0 A1 B0 B1 C0 C1, lpBuf becomes C0 B0 A0 C1 B1 A1,
            // so lpBuf must hold 3*size bytes.
            planeptr = buf_ptr;
            i = 3;
            do {
                i--;
                destptr = lpBuf + i;
                n = size;
                if (size != 0)
                {
                    do
                    {
                        n--;
                        *destptr = *planeptr;
                        planeptr++;
                        destptr += 3;
                    } while (n != 0);
                }
            } while (i != 0);

            GlobalUnlock(GlobalHandle(buf_ptr));
            GlobalFree(GlobalHandle(buf_ptr));

            return (1);
        }

        /// <summary>
        /// Decodes count bytes of PackBits data into buf from an input buffer inside fs at offset
        /// 216, whose read offset is the int at 208 and whose end is the int at 212. Returns 1 when
        /// exactly count bytes came out, 10 when the last run went past count, and 0 when input ran
        /// out; that path sets the read offset to the end, so the next call refills the whole
        /// buffer.
        /// </summary>
        internal static unsafe int unPackBits(tagFileStruct* fs, byte* buf, int count) {
            byte* ptr;
            byte* ptr_end;
            byte* buf_end;
            int n;
            int pos;
            int last_off;
            byte val;
            byte xor;

            // Writes stop at count bytes and the surplus of a run is dropped. A count of 0 or less
            // writes nothing but still consumes one run, because count is tested only after a run.
            buf_end = buf + (count > 0 ? count : 0);
            last_off = *(int*)((byte*)fs + 212);
            n = last_off - *(int*)((byte*)fs + 208);
            // A refill happens when 2*count or fewer input bytes remain. With end 4096 and offset
            // 4000, the 96 unread bytes slide to the front (memmove allows the overlap) and 4000
            // more are read after them.
            if (n <= (count << 1)) {
                *(int*)((byte*)fs + 208) = n;
                if (n > 0)
                    memmove((byte*)fs + 216, (byte*)fs + (last_off - n) + 216, (uint)n);
                pos = *(int*)((byte*)fs + 208);
                _lread(*(int*)((byte*)fs + 4), (byte*)fs + pos + 216, (uint)(*(int*)((byte*)fs + 212) - pos));
                *(int*)((byte*)fs + 208) = 0;
            }
            ptr = (byte*)fs + *(int*)((byte*)fs + 208) + 216;
            ptr_end = (byte*)fs + last_off + 216;

            // A nonzero int at offset 60 copies bytes unchanged; zero inverts every output byte.
            xor = (byte)((*(int*)((byte*)fs + 60) != 0) ? 0x00 : 0xFF);
            do {
                if (ptr >= ptr_end) {
                    *(int*)((byte*)fs + 208) = last_off;
                    return (0);
                }
                // A negative header n repeats the next byte 1-n times, so n = -3 gives 4 copies. A
                // header from 0 to 127 copies the next n+1 bytes. Either way count drops by the
                // bytes produced, with the count-- at the end completing the sum.
                n = (sbyte)*ptr;
                ptr++;
                if (n < 0) {
                    count = count + n;
                    if (ptr >= ptr_end) {
                        *(int*)((byte*)fs + 208) = last_off;
                        return (0);
                    }
                    val = (byte)(*ptr ^ xor);
                    ptr++;
                    do {
                        if (buf < buf_end)
                            *buf = val;
                        buf++;
                        n++;
                    } while (n <= 0);
                }
                else {
                    count -= n;
                    do {
                        if (ptr >= ptr_end) {
                            *(int*)((byte*)fs + 208) = last_off;
                            return (0);
                        }
                        if (buf < buf_end)
                            *buf = (byte)(*ptr ^ xor);
                        buf++;
                        ptr++;
                        n--;
                    } while (n >= 0);
                }
                count--;
            } while (count > 0);

            n = (int)(ptr - (byte*)fs - 216);
            *(int*)((byte*)fs + 208) = n;
            if (n > *(int*)((byte*)fs + 212)) return (0);
            return (count < 0 ? 10 : 1);
        }

        internal static unsafe int BmpVerification(CBmpDil* dil, byte* lpVerfBuf, int fHand) {
            if (*lpVerfBuf == (int)'B' && *(lpVerfBuf + 1) == (int)'M')
            {
                return (1);
            }
            else return (0);
        }

        internal static unsafe int BmpDILSetExt(CBmpDil* dil, void* hFile, byte* ext) {
            return (1);
        }

        /// <summary>
        /// Closes the file handle at offset 4 only if it is positive, so a handle that
        /// BmpDILReleaseFile set to -1 is not closed twice. It then frees the block whose handle is
        /// at offset 0, and finally unlocks and frees hFile, which must not be used afterwards.
        /// Returns 8 and sets status 4 if hFile cannot be locked.
        /// </summary>
        internal static unsafe int BmpDILClose(CBmpDil* dil, void* hFile) {
            tagBmpFileStruct* bfs = (tagBmpFileStruct*)GlobalLock(hFile);
            uint hnd;
            int fHand;

            if (bfs == null)
            {
                *(int*)((byte*)dil + 4) = 4;
                return (8);
            }

            fHand = *(int*)((byte*)bfs + 4);
            if (fHand > 0)
                _lclose(fHand);

            hnd = (uint)*(int*)bfs;
            if (hnd != 0) GlobalFree((void*)hnd);

            GlobalUnlock(hFile);
            GlobalFree(hFile);

            return (1);
        }

        /// <summary>
        /// The block at offset 0 stays owned by the struct and BmpDILClose frees it, so the caller
        /// must not free the handle it receives.
        /// </summary>
        internal static unsafe int BmpDILGetFileHandle(CBmpDil* dil, void* hFile, void** lpHand) {
            tagBmpFileStruct* bfs = (tagBmpFileStruct*)GlobalLock(hFile);

            if (bfs == null)
            {
                *(int*)((byte*)dil + 4) = 4;
                return (8);
            }
            *(int*)lpHand = *(int*)bfs;
            GlobalUnlock(hFile);

            return (1);
        }

        /// <summary>
        /// The struct stays allocated. The -1 makes BmpDILClose skip the close.
        /// </summary>
        internal static unsafe int BmpDILReleaseFile(CBmpDil* dil, void* hFile) {
            tagBmpFileStruct* bfs = (tagBmpFileStruct*)GlobalLock(hFile);
            int hnd;

            if (bfs == null)
            {
                *(int*)((byte*)dil + 4) = 4;
                return (8);
            }

            hnd = *(int*)((byte*)bfs + 4);
            if (hnd > 0)
            {
                _lclose(hnd);
                *(int*)((byte*)bfs + 4) = -1;
            }

            GlobalUnlock(hFile);

            return (1);
        }

        /// <summary>
        /// Returns the next file byte as 0–255, or -1 at end of file or on a read error. It reads
        /// through a 1024-byte buffer at offset 38, with its position at 1064 and valid length at
        /// 1068. Refills happen only when the position reaches 1024, so a fresh struct needs
        /// position 1024 or more. After a short final read, the position meets the length and every
        /// later call returns -1.
        /// </summary>
        internal static unsafe int wgetc(tagBmpFileStruct* fs) {
            uint len;
            int pos;
            byte ch;

            if (*(int*)((byte*)fs + 1064) >= 1024)
            {
                len = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 38, 1024u);
                *(int*)((byte*)fs + 1068) = (int)len;
                if (len == 0xFFFFFFFF)
                    return (-1);
                *(int*)((byte*)fs + 1064) = 0;
            }
            pos = *(int*)((byte*)fs + 1064);
            if (pos >= *(int*)((byte*)fs + 1068))
                return (-1);
            ch = *((byte*)fs + pos + 38);
            *(int*)((byte*)fs + 1064) = pos + 1;
            return (ch);
        }

        // Pixels past the row's width (+8, as 008's BmpOpen keeps it) are dropped; 0 when the file
        // ends or cannot be read.
        internal static unsafe int ReadRLE4Row(tagBmpFileStruct* fs, byte* lpBuf) {
            // Output is two pixels per byte, the first in the high nibble, and pixels are ORed in,
            // so lpBuf must start zeroed. A pair with a nonzero count repeats the second byte's
            // nibbles alternately, high first: (5, 0x12) gives 1 2 1 2 1. A zero count is an
            // escape: 0 and 1 end the row, 2 reads its two offset bytes and ends the row, and
            // larger values start a literal run of that many pixels.
            int r, c, cmd, b, cnt, pad;
            uint len;
            byte* ptr;
            byte mask;

            ptr = lpBuf;
            c = 0;
            mask = 4;
            while (true)
            {
                cmd = wgetc(fs);
                r = wgetc(fs);
                if (cmd < 0 || r < 0)
                    return (0);
                if (cmd != 0)
                {
                    b = 4;
                    do {
                        cmd--;
                        if ((c != 0) && ((c % 2) == 0)) ptr++;
                        if (c < *(int*)((byte*)fs + 8))
                            *ptr |= (byte)(((r >> b) & 0xF) << mask);
                        mask = (byte)(mask == 0 ? 4 : 0);
                        b = b == 0 ? 4 : 0;

                        c++;
                    } while (cmd != 0);
                }
                else
                {
                    switch (r)
                    {
                        case 0:
                        case 1:
                            return (1);
                        case 2:
                            wgetc(fs);
                            wgetc(fs);
                            return (1);
                    }

                    // Literal data is padded to 2 bytes. r pixels take (r+1)/2 bytes, and when
                    // that is odd one pad byte follows: r = 5 takes 3 bytes plus a pad, while r =
                    // 3 takes 2 and none.
                    cnt = r;
                    if ((((r + 1) / 2) % 2) != 0)
                        pad = 1;
                    else
                        pad = 0;

                    b = 4;
                    do {
                        cnt--;
                        if (b != 0)
                        {
                            cmd = wgetc(fs);
                        }
                        if ((c != 0) && ((c % 2) == 0)) ptr++;
                        if (c < *(int*)((byte*)fs + 8))
                            *ptr |= (byte)(((cmd >> b) & 0xF) << mask);
                        mask = (byte)(mask == 0 ? 4 : 0);
                        b = b == 0 ? 4 : 0;

                        c++;
                    } while (cnt != 0);

                    // The pad byte is skipped by advancing wgetc's buffer position directly,
                    // refilling first if the buffer is used up.
                    if (pad != 0)
                    {
                        if (*(int*)((byte*)fs + 1064) >= 1024)
                        {
                            len = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 38, 1024u);
                            *(int*)((byte*)fs + 1068) = (int)len;
                            if (len == 0xFFFFFFFF)
                                continue;
                            *(int*)((byte*)fs + 1064) = 0;
                        }
                        *(int*)((byte*)fs + 1064) = *(int*)((byte*)fs + 1064) + 1;
                    }
                }
            }
        }

        internal static unsafe int PcxDILInit(CPcxDil* dil) {
            return (1);
        }

        /// <summary>
        /// Accepts a first byte of 10 with a third byte of 1; failing that, the file passes only if
        /// its first four bytes, read as an int, equal 987654321.
        /// </summary>
        internal static unsafe int PcxVerification(CPcxDil* dil, byte* lpVerfBuf, int fHand) {
            if (*(sbyte*)lpVerfBuf != 10 || *(sbyte*)(lpVerfBuf + 2) != 1) { if (*(int*)lpVerfBuf != 987654321) return (0); }
            return (1);
        }

        internal static unsafe int PcxDILGetPage(CPcxDil* dil, void* hFile, int* lpBMPtype) {
            tagPcxFileStruct* pfs = (tagPcxFileStruct*)GlobalLock(hFile);

            if (pfs == null)
            {
                *(int*)((byte*)dil + 4) = 4;
                return (8);
            }

            *lpBMPtype = *(int*)((byte*)pfs + 36);

            GlobalUnlock(hFile);
            return (1);
        }

        internal static unsafe int PcxDILSetExt(CPcxDil* dil, void* hFile, byte* ext) {
            return (1);
        }

        /// <summary>
        /// Tears down the same way as BmpDILClose, with one more block. Offset 20 holds a locked
        /// pointer rather than a handle, so that block is unlocked and freed through GlobalHandle;
        /// offset 0 holds a handle that is freed directly.
        /// </summary>
        internal static unsafe int PcxDILClose(CPcxDil* dil, void* hFile) {
            tagPcxFileStruct* pfs = (tagPcxFileStruct*)GlobalLock(hFile);
            uint hnd;
            int fHand;

            if (pfs == null)
            {
                *(int*)((byte*)dil + 4) = 4;
                return (8);
            }

            fHand = *(int*)((byte*)pfs + 4);
            if (fHand > 0)
                _lclose(fHand);

            hnd = (uint)*(int*)pfs;
            if (hnd != 0) GlobalFree((void*)hnd);

            hnd = (uint)*(int*)((byte*)pfs + 20);
            if (hnd != 0) { GlobalUnlock(GlobalHandle((void*)hnd)); GlobalFree(GlobalHandle((void*)hnd)); }

            GlobalUnlock(hFile);
            GlobalFree(hFile);
            return (1);
        }

        internal static unsafe int PcxDILGetFileHandle(CPcxDil* dil, void* hFile, void** lpHand) {
            tagPcxFileStruct* pfs = (tagPcxFileStruct*)GlobalLock(hFile);

            if (pfs == null)
            {
                *(int*)((byte*)dil + 4) = 4;
                return (8);
            }
            *(int*)lpHand = *(int*)pfs;
            GlobalUnlock(hFile);

            return (1);
        }

        /// <summary>
        /// Sets the handle to -1 so that PcxDILClose does not close it again; the struct stays
        /// allocated.
        /// </summary>
        internal static unsafe int PcxDILReleaseFile(CPcxDil* dil, void* hFile) {
            tagPcxFileStruct* pfs = (tagPcxFileStruct*)GlobalLock(hFile);
            int fHand;

            if (pfs == null)
            {
                *(int*)((byte*)dil + 4) = 4;
                return (8);
            }

            fHand = *(int*)((byte*)pfs + 4);
            if (fHand > 0)
            {
                _lclose(fHand);
                *(int*)((byte*)pfs + 4) = -1;
            }
            GlobalUnlock(hFile);

            return (1);
        }

        /// <summary>
        /// Reads one run from a 512-byte buffer at offset 184, with its position at 176 and read
        /// length at 180, and stores the run's byte in *pbyt. A byte with both top bits set is a
        /// count in its low 6 bits, followed by the data byte: 0xC3 0x55 returns 3 and 0x55, and
        /// 0xC0 gives a count of 0. Any other byte is data and returns 1. Returns -1 on a read
        /// error. The position must start at 512 or more.
        /// </summary>
        internal static unsafe int PcxReadRunByte(tagPcxFileStruct* fs, byte* pbyt) {
            uint cur_off;
            byte buf;
            uint len;
            uint len1;
            int dataByte = 1;

            cur_off = (uint)*(int*)((byte*)fs + 176);
            if (cur_off >= 512)
            {
                len = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 184, 512u);
                *(int*)((byte*)fs + 180) = (int)len;
                if (len == 0xFFFFFFFF)
                    return (-1);
                *(int*)((byte*)fs + 176) = 1;
                buf = *((byte*)fs + 184);
            }
            else
            {
                buf = *((byte*)fs + (int)cur_off + 184);
                *(int*)((byte*)fs + 176) = (int)cur_off + 1;
            }

            if ((byte)(buf & 0xC0) == 0xC0)
            {
                dataByte = buf & 0x3F;
                cur_off = (uint)*(int*)((byte*)fs + 176);
                if (cur_off >= 512)
                {
                    len1 = _lread(*(int*)((byte*)fs + 4), (byte*)fs + 184, 512u);
                    *(int*)((byte*)fs + 180) = (int)len1;
                    if (len1 == 0xFFFFFFFF)
                        return (-1);
                    *(int*)((byte*)fs + 176) = 1;
                    buf = *((byte*)fs + 184);
                }
                else
                {
                    buf = *((byte*)fs + (int)cur_off + 184);
                    *(int*)((byte*)fs + 176) = (int)cur_off + 1;
                }
            }

            *pbyt = buf;

            return (dataByte);
        }

        /// <summary>
        /// Frees the block whose locked pointer is kept at offset 32, then hScale itself, which
        /// must not be used afterwards.
        /// </summary>
        internal static unsafe int EndDIBScale(void* hScale) {
            uint hnd;
            tagScaleInfo* pScale = (tagScaleInfo*)GlobalLock(hScale);

            hnd = (uint)*(int*)((byte*)pScale + 32);
            if (hnd != 0) { GlobalUnlock(GlobalHandle((void*)hnd)); GlobalFree(GlobalHandle((void*)hnd)); }

            GlobalUnlock(hScale);
            GlobalFree(hScale);

            return (0);
        }

        /// <summary>
        /// Builds one output row of (w+7)/8 bytes, where w is the int at offset 12: 20 gives 3
        /// bytes. Each output bit comes from one opcode in a table at offset 40, shifted in from
        /// the low end, so a byte's first opcode ends in its top bit. The table restarts every
        /// call, holding 8 opcodes per output byte for every row. A bit is set only if all the
        /// source bits its opcode selects are set: mask 0xC0 on 0xC5 gives 1, and on 0x85 gives 0.
        /// </summary>
        internal static unsafe int DIBScaleRowAnd(byte* hpInBuf, byte* hpOutBuf, tagScaleInfo* lpScale) {
            byte* ptr;
            byte bt;
            byte m1;
            byte m0;
            int op;
            int i;
            int a;
            uint num;
            uint n1;

            ptr = (byte*)lpScale + 40;
            for (n1 = 0; n1 < ((uint)(*(int*)((byte*)lpScale + 12) + 7) >> 3); n1++) {

                bt = 0;
                num = 8;
                do {
                    bt = (byte)(bt << 1);
                    op = *ptr;
                    ptr++;
                    // Opcode 1 tests m0 on the current byte and stays there; 2 does the same and
                    // moves on one byte. 3 tests m1 here and m0 on the next byte, moving one. 4
                    // tests m1 here, needs the next byte to be 0xFF, and moves two. 5 reads m1, a
                    // and m0, tests m0 a+1 bytes on, and moves a+1. 6 reads m1 and a, needs bytes
                    // 1..a to be 0xFF, and moves a. Other values read nothing and leave the bit 0.
                    switch (op - 1)
                    {
                        case 0:
                            m0 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m0) == m0)
                                bt = (byte)(bt + 1);
                            break;

                        case 1:
                            m0 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m0) == m0)
                                bt = (byte)(bt + 1);
                            hpInBuf++;
                            break;

                        case 2:
                            // If m1 fails, the else branch still steps over m0, so the table stays
                            // aligned with the next opcode.
                            m1 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m1) == m1)
                            {
                                m0 = *ptr;
                                ptr++;
                                if ((byte)(*(hpInBuf + 1) & m0) == m0)
                                    bt = (byte)(bt + 1);
                            }
                            else
                                ptr++;
                            hpInBuf++;
                            break;

                        case 3:
                            m1 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m1) == m1 && *(hpInBuf + 1) == 0xFF)
                                bt = (byte)(bt + 1);
                            hpInBuf += 2;
                            break;

                        case 4:
                            m1 = *ptr;
                            ptr++;
                            a = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m1) == m1)
                            {
                                m0 = *ptr;
                                ptr++;
                                if ((byte)(bt & 1) == 0 && (byte)(*(hpInBuf + a + 1) & m0) == m0)
                                    bt = (byte)(bt + 1);
                            }
                            else
                                ptr++;
                            hpInBuf += a + 1;
                            break;

                        case 5:
                            m1 = *ptr;
                            ptr++;
                            a = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m1) == m1)
                            {
                                for (i = 1; i <= a; i++)
                                    if (*(hpInBuf + i) != 0xFF) break;
                                if (i > a)
                                    bt = (byte)(bt + 1);
                            }
                            hpInBuf += a;
                            break;
                    }
                    num--;
                } while (num > 0);
                *hpOutBuf = bt; hpOutBuf++;
            }

            return (0);
        }

        /// <summary>
        /// Uses the same table as DIBScaleRowAnd: each opcode reads the same operands and moves the
        /// input by the same amount, so one table can drive either function. Here a bit is set when
        /// any selected source bit is set: mask 0xC0 gives 1 on 0x85 and 0 on 0x05. Opcodes 4 to 6
        /// also count any nonzero whole byte, and 5 checks the a bytes in between.
        /// </summary>
        internal static unsafe int DIBScaleRowOr(byte* hpInBuf, byte* hpOutBuf, tagScaleInfo* lpScale) {
            byte* ptr;
            byte bt;
            byte m1;
            byte m0;
            int op;
            int i;
            int a, b;
            uint num;
            uint n1;

            ptr = (byte*)lpScale + 40;
            for (n1 = 0; n1 < ((uint)(*(int*)((byte*)lpScale + 12) + 7) >> 3); n1++) {

                bt = 0;
                num = 8;
                do {
                    bt = (byte)(bt << 1);
                    op = *ptr;
                    ptr++;
                    switch (op - 1)
                    {
                        case 0:
                            m0 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m0) != 0)
                                bt = (byte)(bt + 1);
                            break;

                        case 1:
                            m0 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m0) != 0)
                                bt = (byte)(bt + 1);
                            hpInBuf++;
                            break;

                        case 2:
                            m0 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m0) == 0)
                            {
                                m0 = *ptr;
                                ptr++;
                                if ((byte)(*(hpInBuf + 1) & m0) != 0)
                                    bt = (byte)(bt + 1);
                            }
                            else
                            {
                                ptr++;
                                bt = (byte)(bt + 1);
                            }
                            hpInBuf++;
                            break;

                        case 3:
                            m0 = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m0) == 0)
                            {
                                if (*(hpInBuf + 1) != 0)
                                    bt = (byte)(bt + 1);
                            }
                            else
                                bt = (byte)(bt + 1);
                            hpInBuf += 2;
                            break;

                        case 4:
                            m1 = *ptr;
                            ptr++;
                            a = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m1) == 0)
                            {
                                for (i = 1; i <= a; i++)
                                {
                                    if (*(hpInBuf + i) != 0) { bt = (byte)(bt + 1); break; }
                                }
                                m0 = *ptr;
                                ptr++;
                                // This test is skipped once the loop above has set the bit,
                                // because adding 1 again would carry into the previous opcode's
                                // bit.
                                if ((byte)(bt & 1) == 0 && (byte)(*(hpInBuf + a + 1) & m0) != 0)
                                    bt = (byte)(bt + 1);
                            }
                            else
                            {
                                ptr++;
                                bt = (byte)(bt + 1);
                            }
                            hpInBuf += a + 1;
                            break;

                        case 5:
                            m1 = *ptr;
                            ptr++;
                            b = *ptr;
                            ptr++;
                            if ((byte)(*hpInBuf & m1) == 0)
                            {
                                for (i = 1; i <= b; i++)
                                {
                                    if (*(hpInBuf + i) != 0) { bt = (byte)(bt + 1); break; }
                                }
                            }
                            else
                                bt = (byte)(bt + 1);
                            hpInBuf += b;
                            break;
                    }
                    num--;
                } while (num > 0);
                *hpOutBuf = bt; hpOutBuf++;
            }

            return (0);
        }

        /// <summary>
        /// Copies the pixels inside lpRect, whose left, top, right and bottom edges are all
        /// inclusive, from a DIB of 1, 4, 8 or 24 bits into rows padded to 4 bytes. The source
        /// stride is width times bitCount, rounded up to 4 bytes: 100 pixels at 1 bit give 16. Rect
        /// row y is read y strides below hpSrcBuf, and output row k is written k destination
        /// strides below hpDstBuf. Other depths copy nothing.
        /// </summary>
        internal static unsafe int ExtractDIB(tagBITMAPINFOHEADER* lpbiSrc, byte* hpSrcBuf, byte* hpDstBuf, tagRECT* lpRect) {
            int width, dwidth;
            int left, right, skip, x, shift;
            int bitCount;
            byte* sptr;
            byte* dptr;
            int lbytes, sbytes, bytes;
            int i, rows;
            int n;
            int off, len;

            bitCount = *(ushort*)((byte*)lpbiSrc + 14);
            width = (*(int*)((byte*)lpbiSrc + 4) * bitCount + 31) / 32 * 4;

            right = *(int*)((byte*)lpRect + 8);
            left = *(int*)lpRect;
            sbytes = right - left + 1;
            dwidth = (bitCount * sbytes + 31) / 32 * 4;
            lbytes = dwidth;
            skip = *(int*)((byte*)lpRect + 4);
            hpSrcBuf -= skip * width;

            switch (bitCount - 1)
            {
                case 0:
                    hpSrcBuf += left / 8;
                    // When left is not on a byte boundary, each output byte joins two source
                    // bytes: with left 3, it takes the low 5 bits of one byte and the top 3 of the
                    // next. With left 3 and right 20 (18 pixels), right%8 + 3 = 7, so bytes = 2
                    // and the loop writes 3 bytes.
                    shift = left % 8;
                    if (shift != 0)
                    {
                        x = 8 - shift;
                        if (right % 8 + shift > 7) {
                            n = 1; }
                        else {
                            n = 0; }
                        bytes = sbytes / 8 + n;
                        rows = *(int*)((byte*)lpRect + 12) - skip + 1;
                        if (rows != 0)
                        {
                            do {
                                sptr = hpSrcBuf;
                                i = 0;
                                if (i <= bytes)
                                {
                                    do {
                                        *(hpDstBuf + i) = (byte)((byte)(*sptr << shift) | (*(sptr + 1) >> x));
                                        sptr++;
                                        i++;
                                    } while (i <= bytes);
                                }
                                hpDstBuf -= lbytes;
                                hpSrcBuf -= width;
                                rows--;
                            } while (rows != 0);
                        }
                    }
                    else
                    {
                        bytes = sbytes / 8 + ((sbytes % 8) == 0 ? 0 : 1);
                        rows = *(int*)((byte*)lpRect + 12) - skip + 1;
                        if (rows != 0)
                        {
                            do {
                                memmove(hpDstBuf, hpSrcBuf, (uint)bytes);
                                hpDstBuf -= lbytes;
                                hpSrcBuf -= width;
                                rows--;
                            } while (rows != 0);
                        }
                    }
                    break;

                case 3:
                    hpSrcBuf += left / 2;
                    // When left is odd, every output byte joins the low nibble of one source byte
                    // with the high nibble of the next.
                    shift = left & 1;
                    if (shift != 0)
                    {
                        bytes = (right & 1) + (shift + (right - left + 1) / 2);
                        rows = *(int*)((byte*)lpRect + 12) - skip + 1;
                        if (rows != 0)
                        {
                            do {
                                sptr = hpSrcBuf;
                                if (0 < bytes)
                                {
                                    dptr = hpDstBuf;
                                    i = bytes;
                                    do {
                                        *dptr = (byte)((byte)(*sptr << 4) | (*(sptr + 1) >> 4));
                                        sptr++;
                                        dptr++;
                                        i--;
                                    } while (i != 0);
                                }
                                hpDstBuf -= lbytes;
                                hpSrcBuf -= width;
                                rows--;
                            } while (rows != 0);
                        }
                    }
                    else
                    {
                        bytes = (right - left + 1) / 2 + (right & 1);
                        rows = *(int*)((byte*)lpRect + 12) - skip + 1;
                        if (rows != 0)
                        {
                            do {
                                memmove(hpDstBuf, hpSrcBuf, (uint)bytes);
                                hpDstBuf -= lbytes;
                                hpSrcBuf -= width;
                                rows--;
                            } while (rows != 0);
                        }
                    }
                    break;

                case 7:
                case 23:
                    off = left;
                    len = sbytes;
                    // At 24 bits each pixel takes 3 bytes, so left 10 with 10 pixels gives an
                    // offset and length of 30.
                    if (bitCount == 24) { off *= 3; len *= 3; }
                    hpSrcBuf += off;
                    rows = *(int*)((byte*)lpRect + 12) - skip + 1;
                    if (rows != 0)
                    {
                        do {
                            memmove(hpDstBuf, hpSrcBuf, (uint)len);
                            hpDstBuf -= lbytes;
                            hpSrcBuf -= width;
                            rows--;
                        } while (rows != 0);
                    }
                    break;
            }

            return (0);
        }

        /// <summary>
        /// Resets the context from the starting width w held at offset 24. The current width at 28
        /// becomes w, offset 8 gets 2^(w-1), offset 12 that plus one, and offsets 52 and 68 get 2^w
        /// and 2^w - 1; w = 9 gives 256, 257, 512 and 511. Emptying the accumulator at 16 and its
        /// count at 20 makes the next LZWReadCodeMSB fetch fresh input. A null context is ignored.
        /// </summary>
        internal static unsafe int LZWResetContext(tagLZWCONTEXT* lpLZW) {
            int size;
            int bits;

            if (lpLZW != null)
            {
                *(int*)((byte*)lpLZW + 16) = 0;
                *(int*)((byte*)lpLZW + 20) = 0;
                *(int*)((byte*)lpLZW + 40) = 0;
                bits = *(int*)((byte*)lpLZW + 24);
                *(int*)((byte*)lpLZW + 28) = bits;
                size = 1 << (bits - 1);
                *(int*)((byte*)lpLZW + 8) = size;
                *(int*)((byte*)lpLZW + 12) = size + 1;
                size *= 2;
                *(int*)((byte*)lpLZW + 52) = size;
                *(int*)((byte*)lpLZW + 68) = size - 1;
                *(int*)((byte*)lpLZW + 60) = 0;
                *(int*)((byte*)lpLZW + 56) = 0;
            }
            return (0);
        }

        internal static unsafe int LZWCloseContext(tagLZWCONTEXT* lpLZW) {
            if (lpLZW != null)
            {
                GlobalUnlock(GlobalHandle(lpLZW)); GlobalFree(GlobalHandle(lpLZW));
            }

            return (0);
        }

        /// <summary>
        /// Writes the string for a code into lpOutBuf, at most nMax bytes. Each code above
        /// 2^(w-1)-1 (w is the int at 24) pushes its byte from the table at 4172 onto a stack that
        /// grows down from 4171, then moves to its prefix in the int table at 8268. Returns the
        /// bytes copied. Any bytes that did not fit stay at the top of the stack, and their count
        /// is stored at offset 40.
        /// </summary>
        internal static unsafe int LZWOutString(tagLZWCONTEXT* pLZW, byte* lpOutBuf, int nMax, int bFlag) {
            byte* stacktop;
            byte* stackbottom;
            int code, stop, count, k, did;
            byte fin;

            // With bFlag set, the code comes from offset 56 and the string is built one byte
            // lower. Its first byte is then also stored at 4171, so the output is the string
            // followed by that byte again.
            stacktop = (byte*)pLZW - bFlag + 4171;
            if (bFlag != 0)
                code = *(int*)((byte*)pLZW + 56);
            else
                code = *(int*)((byte*)pLZW + 44);
            stop = (1 << (*(int*)((byte*)pLZW + 24) - 1)) - 1;
            // With w = 9 and bFlag 0, code 300 with prefix 65 and byte 66 pushes 66 at 4171. The
            // walk stops at 65, which lands at 4170, so the output is 65 66 with a count of 2.
            if (code > stop)
            {
                stackbottom = (byte*)pLZW + 76;
                do {
                    if (stacktop < stackbottom)
                        break;
                    // A prefix that is not below its own code could cycle, so that chain yields 0
                    // bytes. The walk also breaks before the stack passes offset 76.
                    if (code <= *(int*)((byte*)pLZW + 8268 + code * 4))
                        return (0);
                    *stacktop = *((byte*)pLZW + code + 4172);
                    stacktop--;
                    code = *(int*)((byte*)pLZW + 8268 + code * 4);
                } while (code > stop);
            }

            fin = (byte)code;
            *stacktop = fin;

            if (bFlag != 0)
                *((byte*)pLZW + 4171) = fin;

            count = (int)((byte*)pLZW - stacktop + 4172);
            if (nMax < count)
                k = nMax;
            else
                k = count;

            memmove(lpOutBuf, stacktop, (uint)k);

            if (nMax < count)
                did = count - nMax;
            else
                did = 0;

            *(int*)((byte*)pLZW + 40) = did;

            return (nMax < count ? nMax : count);
        }

        /// <summary>
        /// Returns the next code, whose width is the int at 28, from the top of a 32-bit
        /// accumulator at 16 whose bit count is at 20. If the flag at 60 is set, the code saved at
        /// 44 is returned once and nothing is read. The accumulator is only ever shifted left, so
        /// its bits below the count are zero, which lets the OR below finish a split code.
        /// </summary>
        internal static unsafe uint LZWReadCodeMSB(tagLZWCONTEXT* pLZW, void* lpData) {
            uint code, acc;
            uint data, data1;
            uint inbits;
            int shift, back;

            if (*(int*)((byte*)pLZW + 60) != 0)
            {
                *(int*)((byte*)pLZW + 60) = 0;
                return (uint)*(int*)((byte*)pLZW + 44);
            }

            inbits = (uint)*(int*)((byte*)pLZW + 28);
            acc = (uint)*(int*)((byte*)pLZW + 16);
            code = acc >> (32 - (int)inbits);
            *(int*)((byte*)pLZW + 20) -= (int)inbits;
            // When too few bits are held, the next 32 bits fill the code's low part and the rest
            // becomes the new accumulator. With width 9 and 4 bits held, the count drops to -5,
            // the top 5 new bits complete the code, the accumulator becomes the new word shifted
            // left 5, and the count becomes 27.
            if (*(int*)((byte*)pLZW + 20) < 0)
            {
                data = P008::Module1.wgetu(lpData);
                // These two steps reverse the byte order, turning 0x11223344 into 0x44332211,
                // before bits are taken from the top down.
                data1 = (data << 8) | (data >> 24);
                data = data1;
                data1 = (((data << 16) | (data >> 16)) & 0xFF00FF00u) | (data1 & 0x00FF00FFu);
                shift = *(int*)((byte*)pLZW + 20);
                *(int*)((byte*)pLZW + 16) = (int)data1 << -shift;
                back = shift + 32;
                *(int*)((byte*)pLZW + 20) = back;
                code |= data1 >> back;
            }
            else
                *(int*)((byte*)pLZW + 16) = (int)acc << (int)inbits;

            return (code);
        }
    }
