internal unsafe partial class Module1
{
    // The libjpeg 6b pieces the fragment calls (x86 layouts, pointers in 32-bit slots as the fragment keeps them).
    // The decoder proper is not in the files: JPEG images are decoded through the framework (JpgOpen).

    // decompress_data / decompress_smooth_data: the coefficient controller's output methods, which the
    // fragment stores in its 32-bit method slot (coef + 12); the slot names them by number.
    internal const int CoefDecompressData = 1;

    internal const int CoefDecompressSmoothData = 2;

    internal static int jpeg_finish_decompress(jpeg_decompress_struct* cinfo)
    {
        // +20 is the global state. A non-zero state runs jpeg_abort to free the image pool, and
        // the result is always 1.
        if (*(int*)((byte*)cinfo + 20) != 0)
        {
            jpeg_abort((jpeg_common_struct*)cinfo);
        }
        return 1;
    }

    internal static void jpeg_destroy(jpeg_common_struct* cinfo)
    {
        // SelfDestruct runs only when a memory manager exists at +4. Clearing the manager and the
        // state afterwards makes a second call do nothing.
        if (*(int*)((byte*)cinfo + 4) != 0)
        {
            SelfDestruct(cinfo);
        }
        *(int*)((byte*)cinfo + 4) = 0;
        *(int*)((byte*)cinfo + 20) = 0;
    }

    internal static void jpeg_abort(jpeg_common_struct* cinfo)
    {
        if (*(int*)((byte*)cinfo + 4) == 0)
        {
            return;
        }
        // Frees only pool 1, leaving the other pool in place. It then resets the state to 200 when
        // +16 is non-zero, or 100 otherwise.
        FreePool(cinfo, 1);
        *(int*)((byte*)cinfo + 20) = (*(int*)((byte*)cinfo + 16) != 0) ? 200 : 100;
    }

    internal static int jpeg_mem_available(jpeg_common_struct* cinfo, int min_bytes_needed, int max_bytes_needed, int already_allocated)
    {
        // Returns the limit stored at manager +44 minus what is already allocated, whatever bounds
        // are requested. For example, a limit of 1000000 with 400000 allocated gives 600000.
        return *(int*)((byte*)*(int*)((byte*)cinfo + 4) + 44) - already_allocated;
    }

    /// <summary>
    /// Only creates a temporary file and keeps its FILE pointer at +12 of info.
    /// </summary>
    internal static void jpeg_open_backing_store(jpeg_common_struct* cinfo, backing_store_struct* info, int total_bytes_needed)
    {
        *(int*)((byte*)info + 12) = (int)tmpfile();
    }

    // fill_input_buffer: the next 4096 bytes of the file; a fake EOI marker at its end.
    internal static int SourceFillBuffer(jpeg_decompress_struct* cinfo)
    {
        // The source object at cinfo +24 holds the next byte pointer (+0), the count of bytes left
        // (+4), the FILE (+28), the buffer (+32) and a start-of-file flag (+36).
        byte* src = (byte*)*(int*)((byte*)cinfo + 24);
        byte* buffer = (byte*)*(int*)(src + 32);
        uint nbytes = fread(buffer, 1u, 4096u, (_iobuf*)*(int*)(src + 28));
        // A read of zero bytes, at end of file or on error, gives the decoder 2 bytes instead of
        // none, so the fill always reports success.
        if ((int)nbytes <= 0)
        {
            buffer[0] = 255;
            buffer[1] = 217;
            nbytes = 2u;
        }
        *(int*)src = (int)buffer;
        *(int*)(src + 4) = (int)nbytes;
        *(int*)(src + 36) = 0;
        return 1;
    }

    // start_iMCU_row.
    internal static void CoefStartIMCURow(jpeg_decompress_struct* cinfo)
    {
        byte* coef = (byte*)*(int*)((byte*)cinfo + 428);
        // With more than one component in the scan, each iMCU row is one MCU row. A single
        // component uses its +12 factor, except on the last iMCU row, which uses +72. For example,
        // with 3 iMCU rows in all, row 2 takes +72.
        if (*(int*)((byte*)cinfo + 328) > 1)
        {
            *(int*)(coef + 28) = 1;
        }
        else
        {
            byte* comp = (byte*)*(int*)((byte*)cinfo + 332);
            *(int*)(coef + 28) = (*(uint*)((byte*)cinfo + 148) < *(uint*)((byte*)cinfo + 320) - 1u) ? *(int*)(comp + 12) : *(int*)(comp + 72);
        }
        *(int*)(coef + 20) = 0;
        *(int*)(coef + 24) = 0;
    }

    // smoothing_ok: progressive, all quantizers known, some AC coefficient bits still to come.
    internal static int CoefSmoothingOk(jpeg_decompress_struct* cinfo)
    {
        byte* coef = (byte*)*(int*)((byte*)cinfo + 428);
        int* coefBits = (int*)*(int*)((byte*)cinfo + 160);
        // Smoothing needs the flag at +220 set and the coefficient-bits table at +160 present.
        // Without either, it is off.
        if (*(int*)((byte*)cinfo + 220) == 0 || coefBits == null)
        {
            return 0;
        }
        int components = *(int*)((byte*)cinfo + 36);
        // The latch holds 6 ints per component, taken once from pool 1 at coef +112 and reused on
        // later calls. Entries 1 to 5 receive the current bit counts of the first five AC
        // coefficients.
        int* latch = (int*)*(int*)(coef + 112);
        if (latch == null)
        {
            latch = (int*)JpegPoolAlloc((jpeg_common_struct*)cinfo, 1, (uint)(components * 24), 1);
            *(int*)(coef + 112) = (int)latch;
        }
        int useful = 0;
        byte* comp = (byte*)*(int*)((byte*)cinfo + 216);
        for (int ci = 0; ci < components; ci++, comp += 84, latch += 6)
        {
            ushort* qtable = (ushort*)*(int*)(comp + 76);
            // The quantizer entries at positions 0, 1, 2, 8, 9 and 16 must all be present and
            // non-zero. Otherwise smoothing is refused for the whole image.
            if (qtable == null || qtable[0] == 0 || qtable[1] == 0 || qtable[8] == 0 || qtable[16] == 0 || qtable[9] == 0 || qtable[2] == 0)
            {
                return 0;
            }
            int* bits = coefBits + ci * 64;
            // A negative DC count means no DC data has arrived yet for this component.
            if (bits[0] < 0)
            {
                return 0;
            }
            for (int coefi = 1; coefi <= 5; coefi++)
            {
                latch[coefi] = bits[coefi];
                // A single non-zero count in any component is enough for the method to return 1.
                if (bits[coefi] != 0)
                {
                    useful = 1;
                }
            }
        }
        return useful;
    }

    // A block from the memory manager's pool lists (small +52, large +60), freed by free_pool.
    internal static void* JpegPoolAlloc(jpeg_common_struct* cinfo, int pool_id, uint size, int bSmall)
    {
        byte* mem = (byte*)*(int*)((byte*)cinfo + 4);
        // Each block has a 16-byte header: the next pointer, bytes used and bytes left. The block
        // is pushed on the front of the pool's list, and the total at +76 grows by size + 16, so a
        // 1024-byte request adds 1040. A failed allocation returns null with nothing changed.
        byte* head = (byte*)((bSmall != 0) ? jpeg_get_small(cinfo, size + 16u) : jpeg_get_large(cinfo, size + 16u));
        if (head == null)
        {
            return null;
        }
        int list = (bSmall != 0) ? 52 : 60;
        *(int*)head = *(int*)(mem + list + pool_id * 4);
        *(int*)(head + 4) = (int)size;
        *(int*)(head + 8) = 0;
        *(int*)(mem + list + pool_id * 4) = (int)head;
        *(int*)(mem + 76) += (int)size + 16;
        return head + 16;
    }

    // alloc_sarray: numrows rows of samplesperrow samples, in chunks of rows.
    internal static byte** AllocSarray(jpeg_common_struct* cinfo, int pool_id, uint samplesperrow, uint numrows)
    {
        byte* mem = (byte*)*(int*)((byte*)cinfo + 4);
        // Keeps one chunk under 1000000000 bytes: 3000 samples per row gives 333333 rows per
        // chunk, capped at numrows.
        uint rowsperchunk = 1000000000u / samplesperrow;
        rowsperchunk = (rowsperchunk < numrows) ? rowsperchunk : numrows;
        *(int*)(mem + 80) = (int)rowsperchunk;
        // The row pointer array is a small block and each chunk is a large block. For 10 rows of
        // 100 samples in one chunk, the row pointers land at offsets 0, 100, …, 900.
        int* result = (int*)JpegPoolAlloc(cinfo, pool_id, numrows * 4u, 1);
        uint currow = 0u;
        while (currow < numrows)
        {
            uint rows = (rowsperchunk < numrows - currow) ? rowsperchunk : numrows - currow;
            byte* workspace = (byte*)JpegPoolAlloc(cinfo, pool_id, rows * samplesperrow, 0);
            for (; rows > 0u; rows--)
            {
                result[currow++] = (int)workspace;
                workspace += samplesperrow;
            }
        }
        return (byte**)result;
    }

    // alloc_barray: numrows rows of blocksperrow coefficient blocks.
    internal static JBLOCK** AllocBarray(jpeg_common_struct* cinfo, int pool_id, uint blocksperrow, uint numrows)
    {
        // A block is 64 two-byte coefficients, 128 bytes, so a block row is allocated as a sample
        // row 128 times as wide.
        return (JBLOCK**)AllocSarray(cinfo, pool_id, blocksperrow * 128u, numrows);
    }

    // free_pool: closes the image pool's backing stores, then frees the pool's large and small blocks.
    internal static void FreePool(jpeg_common_struct* cinfo, int pool_id)
    {
        byte* mem = (byte*)*(int*)((byte*)cinfo + 4);
        if (pool_id == 1)
        {
            // Lists +68 and +72 hold the virtual arrays, chained through +44. Each array with an
            // open store (flag +40) has it closed, and then the list is emptied.
            for (int list = 68; list <= 72; list += 4)
            {
                for (byte* ptr = (byte*)*(int*)(mem + list); ptr != null; ptr = (byte*)*(int*)(ptr + 44))
                {
                    if (*(int*)(ptr + 40) != 0)
                    {
                        *(int*)(ptr + 40) = 0;
                        CloseBackingStore(cinfo, (backing_store_struct*)(ptr + 48));
                    }
                }
                *(int*)(mem + list) = 0;
            }
        }
        // Large blocks (+60) are freed before small ones (+52), and each list head is cleared
        // first. Every freed block subtracts used + left + 16 from the total at +76, undoing what
        // JpegPoolAlloc added.
        for (int list = 60; list >= 52; list -= 8)
        {
            byte* head = (byte*)*(int*)(mem + list + pool_id * 4);
            *(int*)(mem + list + pool_id * 4) = 0;
            while (head != null)
            {
                byte* next = (byte*)*(int*)head;
                uint space = (uint)(*(int*)(head + 4) + *(int*)(head + 8) + 16);
                if (list == 60)
                {
                    jpeg_free_large(cinfo, head, space);
                }
                else
                {
                    jpeg_free_small(cinfo, head, space);
                }
                *(int*)(mem + 76) -= (int)space;
                head = next;
            }
        }
    }

    // make_odither_array: the 16x16 ordered-dither matrix scaled for ncolors.
    internal static c.dl* MakeOrderedDitherArray(jpeg_decompress_struct* cinfo, int ncolors)
    {
        // 1024 bytes hold 256 ints, one per cell of the matrix.
        int* odither = (int*)JpegPoolAlloc((jpeg_common_struct*)cinfo, 1, 1024u, 1);
        int den = 512 * (ncolors - 1);
        for (int j = 0; j < 16; j++)
        {
            for (int k = 0; k < 16; k++)
            {
                int order = 0;
                // Each level adds 0 to 3 from one bit of j and one bit of k, so order covers 0 to
                // 255. For example, j = 0 and k = 1 give 3 << 6 = 192.
                for (int level = 0; level < 4; level++)
                {
                    int bj = (j >> level) & 1;
                    int bk = (k >> level) & 1;
                    order += ((bj == 0) ? bk * 3 : 2 - bk) << (2 * (3 - level));
                }
                // With ncolors 2, order 0 gives 65025 / 512 = 127 and order 255 gives -127.
                // Division truncates toward zero either way.
                int num = (255 - 2 * order) * 255;
                odither[j * 16 + k] = (num < 0) ? -(-num / den) : num / den;
            }
        }
        return (c.dl*)odither;
    }

    // select_colors: median cut of the histogram, each box's mean colour into the colormap.
    internal static void SelectColors(jpeg_decompress_struct* cinfo, int desired_colors)
    {
        // Each box takes 32 bytes. The first box spans the whole histogram: 0 to 31 for c0 and c2,
        // and 0 to 63 for c1.
        box* boxlist = (box*)JpegPoolAlloc((jpeg_common_struct*)cinfo, 1, (uint)(desired_colors * 32), 1);
        int* first = (int*)boxlist;
        first[0] = 0;
        first[1] = 31;
        first[2] = 0;
        first[3] = 63;
        first[4] = 0;
        first[5] = 31;
        UpdateBox(cinfo, boxlist);
        int numboxes = MedianCut(cinfo, boxlist, 1, desired_colors);
        byte* cquantize = (byte*)*(int*)((byte*)cinfo + 460);
        byte* histogram = (byte*)*(int*)(cquantize + 24);
        byte** colormap = (byte**)*(int*)((byte*)cinfo + 136);
        for (int i = 0; i < numboxes; i++)
        {
            int* b = (int*)((byte*)boxlist + i * 32);
            long total = 0;
            long c0total = 0;
            long c1total = 0;
            long c2total = 0;
            for (int c0 = b[0]; c0 <= b[1]; c0++)
            {
                ushort* row = (ushort*)*(int*)(histogram + c0 * 4);
                for (int c1 = b[2]; c1 <= b[3]; c1++)
                {
                    for (int c2 = b[4]; c2 <= b[5]; c2++)
                    {
                        long count = row[c1 * 32 + c2];
                        if (count != 0)
                        {
                            total += count;
                            // Each cell maps back to its centre on a 0 to 255 scale, so c0 = 31
                            // gives 252. c0 and c2 cells are 8 units wide, c1 cells 4.
                            c0total += ((c0 << 3) + 4) * count;
                            c1total += ((c1 << 2) + 2) * count;
                            c2total += ((c2 << 3) + 4) * count;
                        }
                    }
                }
            }
            // An empty box gets total 1 and colour 0. Means are rounded by adding half the total:
            // a sum of 10 over 3 pixels gives (10 + 1) / 3 = 3.
            if (total == 0)
            {
                total = 1;
            }
            ((byte*)*(int*)((byte*)colormap))[i] = (byte)((c0total + total / 2) / total);
            ((byte*)*(int*)((byte*)colormap + 4))[i] = (byte)((c1total + total / 2) / total);
            ((byte*)*(int*)((byte*)colormap + 8))[i] = (byte)((c2total + total / 2) / total);
        }
        *(int*)((byte*)cinfo + 132) = numboxes;
    }

    // fill_inverse_cmap: the nearest colormap entry (plus one) for every cell of the 4x8x4 cell box
    // that holds the cell (c0, c1, c2).
    internal static void FillInverseCmap(jpeg_decompress_struct* cinfo, int c0, int c1, int c2)
    {
        byte* cquantize = (byte*)*(int*)((byte*)cinfo + 460);
        byte* histogram = (byte*)*(int*)(cquantize + 24);
        byte** colormap = (byte**)*(int*)((byte*)cinfo + 136);
        byte* map0 = (byte*)*(int*)((byte*)colormap);
        byte* map1 = (byte*)*(int*)((byte*)colormap + 4);
        byte* map2 = (byte*)*(int*)((byte*)colormap + 8);
        int numcolors = *(int*)((byte*)cinfo + 132);
        // Masking the low bits finds the corner of the block, so c1 = 13 starts it at 8.
        int base0 = c0 & ~3;
        int base1 = c1 & ~7;
        int base2 = c2 & ~3;
        for (int i0 = base0; i0 < base0 + 4; i0++)
        {
            ushort* row = (ushort*)*(int*)(histogram + i0 * 4);
            for (int i1 = base1; i1 < base1 + 8; i1++)
            {
                for (int i2 = base2; i2 < base2 + 4; i2++)
                {
                    // Cell centres are computed the same way as in SelectColors.
                    int x0 = (i0 << 3) + 4;
                    int x1 = (i1 << 2) + 2;
                    int x2 = (i2 << 3) + 4;
                    int best = 0;
                    int bestDist = int.MaxValue;
                    for (int icolor = 0; icolor < numcolors; icolor++)
                    {
                        // Differences are weighted 2, 3 and 1 before squaring. Only a strictly
                        // smaller distance replaces the best, so the lowest index wins ties.
                        int d0 = (map0[icolor] - x0) * 2;
                        int d1 = (map1[icolor] - x1) * 3;
                        int d2 = map2[icolor] - x2;
                        int dist = d0 * d0 + d1 * d1 + d2 * d2;
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            best = icolor;
                        }
                    }
                    // This overwrites the histogram count in the cell. Every stored value is at
                    // least 1, since colour 0 is stored as 1.
                    row[i1 * 32 + i2] = (ushort)(best + 1);
                }
            }
        }
    }
}
