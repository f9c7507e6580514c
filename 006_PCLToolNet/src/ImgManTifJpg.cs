/*
 * Image-manager helpers built on Windows global-memory blocks. They close an image and read its
 * info block, rotate DIB pixels by 90, 180 or 270 degrees at 4, 8 and 24 bits, and serve as the
 * JPEG and TIFF driver entry points. Each handle is locked, read as an int array at fixed word
 * indexes, then unlocked. If the lock fails, a driver stores 4 in its own second int and returns
 * 8. TIFF reading runs from TifDILSelectPage (directory and LZW context) through TifDILSelectRow
 * and TifDILSeekRow (strip offset, then skipped rows) to TifDILReadRow and TifDILDecodeRow.
 * TifDILClose frees everything, while TifDILReleaseFile closes only the OS file.
 */
extern alias P008;
using System;

internal partial class Module1
{
	/// <summary>
	/// Frees every resource recorded in the info block and then the block itself: word 6 is a
	/// driver handle (-1 when absent) closed together with word 5, word 8 a GDI object, word 7 a
	/// bits block and word 9 a metafile. It returns 1 only when the int at byte 8 of imgMan is 1;
	/// otherwise, and also when the lock fails, it returns 0.
	/// </summary>
	internal static unsafe int ImgManCloseImage(CImgMan* imgMan, void* hImage)
	{
		int* info = (int*)ImgManLockInfo(imgMan, hImage);
		if (info == null)
		{
			return 0;
		}

		int windowsHand = info[6];
		if (windowsHand != -1)
		{
			ImgManDilClose(imgMan, windowsHand, info[5]);
			info[6] = -1;
		}

		uint hOldPal = (uint)info[8];
		if (hOldPal != 0u)
		{
			DeleteObject(hOldPal);
		}

		// Word 1 is a pointer into a global block, and GlobalHandle recovers that block's handle
		// so the block can be released.
		void* hgm = GlobalHandle(info[1]);
		uint hImgBits = (uint)info[7];
		if (hImgBits != 0u)
		{
			GlobalFree(hImgBits);
		}

		// The second free is skipped when the pointer's block is the one word 7 has already freed.
		if ((nint)hgm != info[7])
		{
			GlobalUnlock(hgm);
			GlobalFree(hgm);
		}

		uint hMf = (uint)info[9];
		if (hMf != 0u)
		{
			DeleteMetaFile(hMf);
		}

		GlobalUnlock(hImage);
		GlobalFree(hImage);
		return (*(int*)((nint)imgMan + 8) == 1) ? 1 : 0;
	}

	internal static unsafe int SetImgParam(CImgMan* imgMan, void* hImage, uint param)
	{
		int* info = (int*)ImgManLockInfo(imgMan, hImage);
		if (info == null)
		{
			return 0;
		}

		// Overwrites word 14 with param; the method returns 0 only when the info block cannot be
		// locked.
		info[14] = (int)param;
		GlobalUnlock(hImage);
		return 1;
	}

	/// <summary>
	/// GetDrawingImage and GetSeparateImage differ only in the flag they pass to ImgManRenderRect:
	/// 0 here, 32 in GetSeparateImage.
	/// </summary>
	internal static unsafe void* GetDrawingImage(CImgMan* imgMan, void* hImage, tagRECT* rect, int flags)
	{
		return ImgManRenderRect(imgMan, hImage, rect, 0u, flags);
	}

	internal static unsafe void* GetSeparateImage(CImgMan* imgMan, void* hImage, tagRECT* rect, int flags)
	{
		return ImgManRenderRect(imgMan, hImage, rect, 32u, flags);
	}

	/// <summary>
	/// Returns the BITMAPINFO pointer held in word 1, and word 2 as the bits size when bitsSize is
	/// given. The info block is unlocked before returning, but the pointer refers to the separate
	/// block that ImgManCloseImage frees through GlobalHandle.
	/// </summary>
	internal static unsafe tagBITMAPINFO* GetImgInfo(CImgMan* imgMan, void* hImage, int* bitsSize)
	{
		int* info = (int*)ImgManLockInfo(imgMan, hImage);
		if (info == null)
		{
			return null;
		}

		if (bitsSize != null)
		{
			*bitsSize = info[2];
		}

		GlobalUnlock(hImage);
		return (tagBITMAPINFO*)info[1];
	}

	/// <summary>
	/// Copies the text after the last dot in file, including its terminator, so a.b.tif gives tif;
	/// with no dot it writes only a terminator. extBuf must have room for the whole extension plus
	/// one byte.
	/// </summary>
	internal static unsafe void CopyFileExtension(byte* extBuf, sbyte* file)
	{
		sbyte* dot = strrchr(file, '.');
		if (dot != null)
		{
			sbyte* src = dot + 1;
			byte* dst = extBuf;
			sbyte ch;
			do
			{
				ch = *src;
				*dst = (byte)ch;
				src++;
				dst++;
			} while (ch != 0);
		}
		else
		{
			*extBuf = 0;
		}
	}

	/// <summary>
	/// Returns 1 when ImgManGetPageInfo gives a non-null result for this page index and these
	/// flags, and 0 otherwise.
	/// </summary>
	internal static unsafe int FindGraphicsFile(CImgMan* imgMan, void* hImage, int index, uint flags)
	{
		int found;

		if (0 != (nint)ImgManGetPageInfo(imgMan, hImage, index, flags, 1))
		{
			found = 1;
		}
		else
		{
			found = 0;
		}
		return found;
	}

	/// <summary>
	/// Rotates a 4-bit DIB by 90, 180 or 270 degrees; any other angle returns lpOutBits untouched.
	/// Width and Height give the output size, and the input row width comes from biWidth, the
	/// second int of the BITMAPINFOHEADER. Pixels are ORed into the output, so the output buffer
	/// must start zeroed.
	/// </summary>
	internal static unsafe byte* Rotate4bitImage(tagBITMAPINFOHEADER* lpbi, byte* lpInBits, byte* lpOutBits, uint Width, uint Height, int angle)
	{
		// Output rows are padded to a 4-byte multiple: Width 5 is 20 bits, which rounds up to 32
		// bits, or 4 bytes.
		int outWidthBytes = (int)(((Width * 4u + 31u) >> 5) << 2);
		int inbits = ((int*)lpbi)[1] * 4;
		// This is only the padding after each input row, because the loops already step past the
		// row's data: biWidth 5 gives 4 minus 3, which is 1 byte.
		uint inWidthBytes = (uint)(((inbits + 31) / 32 << 2) - (inbits + 7) / 8);
		byte* lpInscan = lpInBits;

		if (angle != 90 && angle != 270)
		{
			if (angle != 180)
			{
				return lpOutBits;
			}

			// Writing starts at the byte for pixel Width-1 in the last output row and moves
			// backwards, so each input row lands reversed, one row up.
			byte* outRow = lpOutBits + (int)(Height - 1u) * outWidthBytes + (int)((Width - 1u) >> 1);
			// This is the step from where a row's writes end to the next row's start: Width 3
			// gives 2 - 4 - 1 = -3, which moves from byte 0 of a row to byte 1 of the row above.
			int inBytes = (int)((Width * 4u + 7u) >> 3) - outWidthBytes;
			uint skip = Width & 1u;
			if (skip != 0u)
			{
				--inBytes;
			}

			uint halfWidth = Width >> 1;
			for (int i = (int)Height - 1; i >= 0; --i)
			{
				// An odd width shifts pixels by half a byte: each high nibble goes to the high
				// half of one output byte and the low nibble to the low half of the byte before.
				// The final high nibble fills byte 0, so for Width 3, p0 p1 p2 becomes p2 p1 p0.
				if (skip != 0u)
				{
					for (uint k = halfWidth; k > 0u; --k)
					{
						byte srcVal = *lpInscan;
						++lpInscan;
						*outRow = (byte)((srcVal & 240) | *outRow);
						outRow--;
						*outRow = (byte)((srcVal & 15) | *outRow);
					}

					*outRow = (byte)((*lpInscan & 240) | *outRow);
					++lpInscan;
				}
				else
				{
					for (uint k = halfWidth; k > 0u; --k)
					{
						byte srcVal = *lpInscan;
						++lpInscan;
						*outRow = (byte)((byte)(srcVal << 4) | (srcVal >> 4));
						outRow--;
					}
				}
				outRow = outRow + inBytes;
				lpInscan = lpInscan + inWidthBytes;
			}
		}
		else
		{
			// Each input row holds Height pixels. When Height is odd, the last byte is read but
			// not stepped past, so the padding step grows by one to cover it.
			uint skip = Height & 1u;
			if (skip != 0u)
			{
				++inWidthBytes;
			}

			byte val;
			int column;
			int flipdir;
			// val selects the nibble: 4 writes high halves (even output columns) and 0 writes low
			// halves, flipping after each input row as column moves by one. At 90 degrees the
			// first input row fills the last column downward; at 270 it fills column 0 upward from
			// the last row, by negating the stride.
			if (angle == 90)
			{
				val = (byte)((Width & 1u) << 2);
				column = (int)Width - 1;
				flipdir = -1;
			}
			else
			{
				val = 4;
				lpOutBits = lpOutBits + (int)(Height - 1u) * outWidthBytes;
				outWidthBytes = -outWidthBytes;
				column = 0;
				flipdir = 1;
			}

			uint halfHeight = Height >> 1;
			for (int j = (int)Width - 1; j >= 0; --j)
			{
				byte* outRow = lpOutBits + (column >> 1);
				if (val != 0)
				{
					for (uint k = halfHeight; k > 0u; --k)
					{
						byte srcVal = *lpInscan;
						++lpInscan;
						*outRow = (byte)((srcVal & 240) | *outRow);
						outRow = outRow + outWidthBytes;
						*outRow = (byte)((srcVal << 4) | *outRow);
						outRow = outRow + outWidthBytes;
					}

					if (skip != 0u)
					{
						*outRow = (byte)((*lpInscan & 240) | *outRow);
					}
				}
				else
				{
					for (uint k = halfHeight; k > 0u; --k)
					{
						byte srcVal = *lpInscan;
						++lpInscan;
						*outRow = (byte)(*outRow | (srcVal >> 4));
						outRow = outRow + outWidthBytes;
						*outRow = (byte)((srcVal & 15) | *outRow);
						outRow = outRow + outWidthBytes;
					}

					if (skip != 0u)
					{
						*outRow = (byte)(*outRow | (*lpInscan >> 4));
					}
				}
				lpInscan = lpInscan + inWidthBytes;
				val = (byte)(val ^ 4);
				column = column + flipdir;
			}
		}
		return lpOutBits;
	}

	/// <summary>
	/// Takes the same arguments as the 4-bit version, with one byte per pixel. widthByte is the
	/// padded output stride, inWidthByte is the input row padding and inBytes is the output row
	/// padding. At 90 degrees input row k fills column Width-1-k downward; at 270 it fills column k
	/// upward from the last row.
	/// </summary>
	internal static unsafe byte* Rotate8bitImage(tagBITMAPINFOHEADER* lpbi, byte* lpInBits, byte* lpOutBits, uint Width, uint Height, int angle)
	{
		int widthByte = (int)(((Width * 8u + 31u) >> 5) << 2);
		int biWidth = ((int*)lpbi)[1];
		uint inWidthByte = (uint)(((biWidth * 8 + 31) / 32 << 2) - biWidth);
		uint inBytes = (uint)widthByte - Width;

		if (angle == 90)
		{
			byte* lpInscan = lpInBits;
			for (int col = (int)Width - 1; col >= 0; --col)
			{
				byte* outRow = lpOutBits + col;
				for (uint row = Height; row != 0u; --row)
				{
					*outRow = *lpInscan;
					++lpInscan;
					outRow = outRow + widthByte;
				}
				lpInscan = lpInscan + inWidthByte;
			}
		}
		else if (angle == 180)
		{
			byte* lpInscan = lpInBits;
			byte* outPos = lpOutBits + (int)(Height - 1u) * widthByte + (int)Width - 1;
			for (uint row = Height; row != 0u; --row)
			{
				for (uint col = Width; col != 0u; --col)
				{
					*outPos = *lpInscan;
					--outPos;
					++lpInscan;
				}
				// Steps back over the output padding so the next row starts at the last pixel of
				// the row above.
				outPos = outPos - inBytes;
				lpInscan = lpInscan + inWidthByte;
			}
		}
		else if (angle == 270)
		{
			byte* lpInscan = lpInBits;
			byte* outBase = lpOutBits + (int)(Height - 1u) * widthByte;
			for (int col = 0; col < (int)Width; ++col)
			{
				byte* outPos = outBase + col;
				for (uint row = Height; row != 0u; --row)
				{
					*outPos = *lpInscan;
					++lpInscan;
					outPos = outPos - widthByte;
				}
				lpInscan = lpInscan + inWidthByte;
			}
		}
		return lpOutBits;
	}

	/// <summary>
	/// Three bytes per pixel: Width 5 needs 15 data bytes, padded to 16, so outSkipBytes is 1.
	/// </summary>
	internal static unsafe byte* Rotate24bitImage(tagBITMAPINFOHEADER* lpbi, byte* lpInBits, byte* lpOutBits, uint Width, uint Height, int angle)
	{
		uint outBits = Width * 24u;
		int widthByte = (int)(((outBits + 31u) >> 5) << 2);
		int inbits = ((int*)lpbi)[1] * 24;
		uint inWidthBytes = (uint)(((inbits + 31) / 32 << 2) - inbits / 8);
		uint outSkipBytes = (uint)widthByte - (outBits >> 3);

		if (angle == 90)
		{
			byte* lpInscan = lpInBits;
			// Each pixel copy leaves outPos on the pixel's third byte, so adding widthByte - 2
			// reaches the same column one row down; the 270-degree branch subtracts widthByte + 2
			// to go one row up.
			int nextRow = widthByte - 2;
			for (int col = (int)Width * 3 - 3; col >= 0; col -= 3)
			{
				byte* outPos = lpOutBits + col;
				for (uint row = Height; row != 0u; --row)
				{
					*outPos = *lpInscan;
					++outPos;
					++lpInscan;
					*outPos = *lpInscan;
					++outPos;
					++lpInscan;
					*outPos = *lpInscan;
					++lpInscan;
					outPos = outPos + nextRow;
				}
				lpInscan = lpInscan + inWidthBytes;
			}
		}
		else if (angle == 180)
		{
			byte* lpInscan = lpInBits;
			byte* outPos = lpOutBits + (int)(Height - 1u) * widthByte + (int)(Width * 3u) - 1;
			for (uint row = Height; row != 0u; --row)
			{
				// Pixel order along the row is reversed, but each pixel keeps its blue, green, red
				// byte order because its third byte is written first while moving backwards.
				for (int col = (int)Width; col > 0; --col)
				{
					byte blue = *lpInscan;
					++lpInscan;
					byte green = *lpInscan;
					++lpInscan;
					*outPos = *lpInscan;
					--outPos;
					++lpInscan;
					*outPos = green;
					--outPos;
					*outPos = blue;
					--outPos;
				}
				outPos = outPos - outSkipBytes;
				lpInscan = lpInscan + inWidthBytes;
			}
		}
		else if (angle == 270)
		{
			byte* lpInscan = lpInBits;
			byte* outBase = lpOutBits + (int)(Height - 1u) * widthByte;
			int prevRow = widthByte + 2;
			// These checks make a zero Width or Height write nothing, since a do-while loop would
			// otherwise run once.
			if (0 < (int)Width)
			{
				byte* outCol = outBase;
				uint col = Width;
				do
				{
					byte* outPos = outCol;
					if (0 < (int)Height)
					{
						uint row = Height;
						do
						{
							*outPos = *lpInscan;
							++outPos;
							++lpInscan;
							*outPos = *lpInscan;
							++outPos;
							++lpInscan;
							*outPos = *lpInscan;
							++lpInscan;
							outPos = outPos - prevRow;
							--row;
						} while (row > 0u);
					}
					outCol = outCol + 3;
					lpInscan = lpInscan + inWidthBytes;
					--col;
				} while (col > 0u);
			}
		}
		return lpOutBits;
	}

	internal static unsafe int JpgDILSetExt(CJpgDil* jpgDil, void* hFile, byte* ext)
	{
		return 1;
	}

	/// <summary>
	/// Finishes and destroys the JPEG decompressor stored at byte 48, closes the stream at byte
	/// 652, frees the buffer handle at byte 0 and zeroes both fields, then frees the file block.
	/// </summary>
	internal static unsafe int JpgDILClose(CJpgDil* jpgDil, void* hFile)
	{
		byte* fileStruct = (byte*)GlobalLock(hFile);
		if (fileStruct == null)
		{
			((int*)jpgDil)[1] = 4;
			return 8;
		}

		jpeg_decompress_struct* decompress = (jpeg_decompress_struct*)(fileStruct + 48);
		jpeg_finish_decompress(decompress);
		P008::Module1.jpeg_destroy_decompress(decompress);
		uint fHand = (uint)(*(int*)(fileStruct + 652));
		if (0u != fHand)
		{
			fclose(fHand);
			*(int*)(fileStruct + 652) = 0;
		}

		uint hBuffer = (uint)(*(int*)fileStruct);
		if (0u != hBuffer)
		{
			GlobalFree(hBuffer);
			*(int*)fileStruct = 0;
		}

		GlobalUnlock(hFile);
		GlobalFree(hFile);
		return 1;
	}

	/// <summary>
	/// Only the block's first int is written through lpHand, so the upper half of a 64-bit slot
	/// keeps its old value.
	/// </summary>
	internal static unsafe int JpgDILGetFileHandle(CJpgDil* jpgDil, void* hFile, void** lpHand)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)jpgDil)[1] = 4;
			return 8;
		}

		*(int*)lpHand = fields[0];
		GlobalUnlock(hFile);
		return 1;
	}

	/// <summary>
	/// Resets word 10, the row that JpgDILSelectRow sets, to zero.
	/// </summary>
	internal static unsafe int JpgDILSetFileHandle(CJpgDil* jpgDil, void* hFile, int fHand)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)jpgDil)[1] = 4;
			return 8;
		}

		fields[10] = 0;
		GlobalUnlock(hFile);
		return 1;
	}

	internal static unsafe int JpgDILReleaseFile(CJpgDil* jpgDil, void* hFile)
	{
		return 1;
	}

	/// <summary>
	/// Clamps row to the count in word 2 before storing it in word 10: with 100 rows, 150 becomes
	/// 100, and a row equal to the count is kept.
	/// </summary>
	internal static unsafe int JpgDILSelectRow(CJpgDil* jpgDil, void* hFile, uint row)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)jpgDil)[1] = 4;
			return 8;
		}

		uint rowCount = (uint)fields[2];
		if (row > rowCount)
		{
			row = rowCount;
		}

		fields[10] = (int)row;
		GlobalUnlock(hFile);
		return 1;
	}

	internal static unsafe int TifDILInit(CTifDil* tifDil)
	{
		return 1;
	}

	internal static unsafe int TifVerification(CTifDil* tifDil, byte* lpVerfBuf, int fHand)
	{
		// Returns 1 only when the first two bytes hold one of the two values TIFF allows for its
		// byte-order mark; both bytes of each value are equal, so host byte order does not matter.
		ushort byteOrder = *(ushort*)lpVerfBuf;

		switch (byteOrder)
		{
			case 0x4949:
			case 0x4D4D:
				return 1;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Accepts pages from 0 to one less than word 39, and the unsigned compare also rejects
	/// negative pages. It records the page in word 45, seeks to and reads that directory into the
	/// fields starting at word 3, and resets word 44, the current row. An out-of-range page stores
	/// 15 in the driver and returns 16.
	/// </summary>
	internal static unsafe int TifDILSelectPage(CTifDil* tifDil, void* hFile, int page)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)tifDil)[1] = 4;
			return 8;
		}

		int result;
		if (page >= 0 && (uint)page < (uint)fields[39])
		{
			fields[45] = page;
			result = TifSeekDirectory(tifDil, fields[1], fields[2], page, (ushort*)(fields + 3));
			if (result == 1)
			{
				result = TifReadDirectory(tifDil, fields[1], (tagTiffStruct*)(fields + 3), fields[2]);
			}

			fields[44] = 0;
		}
		else
		{
			((int*)tifDil)[1] = 15;
			result = 16;
		}

		// This runs whether or not the page changed, replacing the LZW context with one built from
		// the current words 5 and 36.
		if (5 == fields[8])
		{
			LZWCloseContext((tagLZWCONTEXT*)fields[46]);
			fields[46] = (int)P008::Module1.LZWOpenContext(9, 1, fields[5], fields[36], 1);
		}
		GlobalUnlock(hFile);
		return result;
	}

	internal static unsafe int TifDILGetPage(CTifDil* tifDil, void* hFile, int* rPage)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)tifDil)[1] = 4;
			return 8;
		}

		*rPage = fields[45];
		GlobalUnlock(hFile);
		return 1;
	}

	internal static unsafe int TifDILSetExt(CTifDil* tifDil, void* hFile, byte* ext)
	{
		return 1;
	}

	/// <summary>
	/// Closes the file unless it is -1, frees each non-zero handle (buffer, strip-offset table,
	/// colour map), closes any LZW context, then frees the block.
	/// </summary>
	internal static unsafe int TifDILClose(CTifDil* tifDil, void* hFile)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)tifDil)[1] = 4;
			return 8;
		}

		int fHand = fields[1];
		if (fHand != -1)
		{
			_lclose(fHand);
		}

		uint hBuffer = (uint)fields[0];
		if (hBuffer != 0u)
		{
			GlobalFree(hBuffer);
		}

		uint hStripOffsets = (uint)fields[11];
		if (hStripOffsets != 0u)
		{
			GlobalFree(hStripOffsets);
		}

		uint hColorMap = (uint)fields[28];
		if (hColorMap != 0u)
		{
			GlobalFree(hColorMap);
		}

		if (5 == fields[8])
		{
			LZWCloseContext((tagLZWCONTEXT*)fields[46]);
			fields[46] = 0;
		}
		GlobalUnlock(hFile);
		GlobalFree(hFile);
		return 1;
	}

	internal static unsafe int TifDILGetFileHandle(CTifDil* tifDil, void* hFile, void** lpHand)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)tifDil)[1] = 4;
			return 8;
		}

		*(int*)lpHand = fields[0];
		GlobalUnlock(hFile);
		return 1;
	}

	/// <summary>
	/// Closes only the OS file and sets it to -1, so a later TifDILClose does not close it again;
	/// the block and its tables remain.
	/// </summary>
	internal static unsafe int TifDILReleaseFile(CTifDil* tifDil, void* hFile)
	{
		int* fields = (int*)GlobalLock(hFile);
		if (fields == null)
		{
			((int*)tifDil)[1] = 4;
			return 8;
		}

		int fHand = fields[1];
		if (fHand != -1)
		{
			_lclose(fHand);
			fields[1] = -1;
		}
		GlobalUnlock(hFile);
		return 1;
	}

	internal static unsafe int TifDILSelectRow(CTifDil* tifDil, void* hFile, uint row)
	{
		tagFileStruct* fs = (tagFileStruct*)GlobalLock(hFile);
		if (fs == null)
		{
			((int*)tifDil)[1] = 4;
			return 8;
		}

		int result = TifDILSeekRow(tifDil, fs, row);
		GlobalUnlock(hFile);
		return result;
	}

	/// <summary>
	/// Finds the strip that holds row, seeks to the strip's offset, then skips the rows before row
	/// within it. With 16 rows per strip, row 37 means strip 2 with 5 rows skipped. Word 44 is set
	/// to row only on success.
	/// </summary>
	internal static unsafe int TifDILSeekRow(CTifDil* tifDil, tagFileStruct* fs, uint row)
	{
		int* fields = (int*)fs;
		int stripIndex = 0;
		uint rowsPerStrip = (uint)fields[12];
		if (rowsPerStrip == 0u)
		{
			((int*)tifDil)[1] = 15;
			return 16;
		}

		if ((uint)fields[9] > 1u)
		{
			if (row >= rowsPerStrip)
			{
				stripIndex = (int)(row / rowsPerStrip);
			}
		}

		int offset = TifDILStripOffset((uint)stripIndex, fs);
		// Empties the bit buffer in words 48 and 49 so that no bits from the previous position
		// carry over.
		fields[49] = 0;
		fields[48] = 0;
		initBBuf(fs, fields[5]);
		_llseek(fields[1], offset, 0);
		int rowPosInStrip = (int)(row % rowsPerStrip);
		// Uncompressed strips skip rows by seeking word 36 bytes per row; other compressions have
		// to decode each skipped row into scratch and discard it.
		if (fields[8] == 1)
		{
			_llseek(fields[1], fields[36] * rowPosInStrip, 1);
		}
		else
		{
			// The three spare bytes are needed because TifDILDecodeRow inverts whole 4-byte words,
			// which rounds word 36 up to a multiple of 4.
			byte* scratch = (byte*)GlobalLock(GlobalAlloc(0x2042u, (uint)(fields[36] + 3)));
			if (scratch == null)
			{
				((int*)tifDil)[1] = 3;
				return 6;
			}

			int result = 1;
			while (rowPosInStrip != 0 && result == 1)
			{
				--rowPosInStrip;
				result = TifDILDecodeRow(tifDil, fs, scratch);
			}

			GlobalUnlock(GlobalHandle(scratch));
			GlobalFree(GlobalHandle(scratch));
			if (result != 1)
			{
				return result;
			}
		}

		fields[44] = (int)row;
		return 1;
	}

	/// <summary>
	/// Returns len bytes of one decoded row, starting at start. When word 43 equals word 32 times
	/// word 7 and len covers word 47, it decodes straight into buf; otherwise it decodes into
	/// scratch and copies from there.
	/// </summary>
	internal static unsafe int TifDILReadRow(CTifDil* tifDil, tagFileStruct* fs, byte* buf, byte* scratch, uint start, uint len)
	{
		int* fields = (int*)fs;
		int needScratch;
		int result;

		if (fields[43] != fields[32] * fields[7])
		{
			needScratch = 1;
		}
		else
		{
			needScratch = 0;
			if ((int)len >= fields[47])
			{
				return TifDILDecodeRow(tifDil, fs, buf);
			}
		}

		result = TifDILDecodeRow(tifDil, fs, scratch);
		if (result != 1)
		{
			return result;
		}

		// Expands 2-bit pixels to 4-bit ones: each scratch byte holding pixels a, b, c, d becomes
		// two output bytes, so 0xE4 yields 0x32 and then 0x10.
		if (needScratch != 0 && fields[43] == 4 && fields[7] == 2)
		{
			int bytes = (int)len / 2;
			for (uint counter = (uint)(bytes > 0 ? bytes : 0); counter > 0u; --counter)
			{
				byte lo_nibble = *scratch;
				*buf = (byte)((((byte)(lo_nibble & 48) >> 2) | (byte)(lo_nibble & 195)) >> 2);
				++buf;
				byte hi_nibble = *scratch;
				*buf = (byte)(((hi_nibble << 2) & 48) | (hi_nibble & 3));
				++buf;
				++scratch;
			}
		}
		else
		{
			memmove(buf, scratch + start, len);
		}
		return 1;
	}

	/// <summary>
	/// Decodes the next row into scratch using the decoder chosen by word 8, then adjusts pixel
	/// values. An unknown value in word 8 leaves scratch untouched and returns 1.
	/// </summary>
	internal static unsafe int TifDILDecodeRow(CTifDil* tifDil, tagFileStruct* fs, byte* scratch)
	{
		int* fields = (int*)fs;
		int result = 1;

		switch (fields[8])
		{
			case 1:
			{
				// When word 33 is 2, the row is read plane by plane, and the status returned is 1
				// only when word 15 is 2, otherwise 0.
				if (fields[33] == 2)
				{
					TifDILReadPlanarRow(tifDil, fs, scratch);
					if (fields[15] == 2)
					{
						return result;
					}
					return 0;
				}

				uint stripBytes = (uint)fields[36];
				if (_lread(fields[1], scratch, (uint)fields[36]) != stripBytes)
				{
					((int*)tifDil)[1] = 2;
					return 3;
				}

				uint photometric = (uint)fields[15];
				// Photometric 0 inverts every bit, working in 4-byte words: 10 row bytes means 3
				// words, so 12 bytes are touched.
				if (photometric == 0u)
				{
					uint* dword = (uint*)scratch;
					int count = (int)((stripBytes + 3u) >> 2);
					while (count != 0)
					{
						--count;
						*dword = ~*dword;
						++dword;
					}
				}
				else if (photometric == 2u)
				{
					SwapRedBlueBytes(scratch, (int)stripBytes, fields[32] * fields[7]);
				}
				break;
			}
			case 2:
			{
				// Drops buffered bits that fall below a byte boundary so decoding restarts on a
				// whole byte: 13 buffered bits lose 5, leaving 8.
				int bitsInThisWord = fields[49];
				int extraBits = bitsInThisWord % 8;
				if (extraBits != 0)
				{
					fields[48] = fields[48] << extraBits;
					fields[49] = bitsInThisWord - extraBits;
				}

				// Word 15 is rewritten from 1 to 0 in the file block itself, so the change
				// persists for later rows.
				if (fields[15] == 1)
				{
					fields[15] = 0;
				}
				result = unCCITTG3(fs, scratch, fields[5]);
				break;
			}
			case 3:
				if (fields[15] == 1)
				{
					fields[15] = 0;
				}
				return unCCITTG3(fs, scratch, fields[5]);
			case 4:
				if (fields[15] == 1)
				{
					fields[15] = 0;
				}
				return unCCITT2D(fs, scratch, fields[5]);
			case 5:
			{
				result = LZWDecodeRow(fs, scratch, (tagLZWCONTEXT*)fields[46]);
				uint photometric = (uint)fields[15];
				if (photometric == 0u)
				{
					uint* dword = (uint*)scratch;
					int count = (int)((uint)(fields[36] + 3) >> 2);
					while (count != 0)
					{
						--count;
						*dword = ~*dword;
						++dword;
					}
				}
				else if (photometric == 2u)
				{
					SwapRedBlueBytes(scratch, fields[36], fields[32] * fields[7]);
				}

				// When word 42 is 2, stored differences become values through a running sum, so
				// 10, 5, 3 becomes 10, 15, 18. At 24 bits each byte adds the byte three positions
				// back, starting at byte 3.
				if (fields[42] == 2)
				{
					byte* row_ptr1 = scratch + 1;
					int counter = fields[36] - 1;
					if (fields[7] == 24)
					{
						row_ptr1 += 2;
						counter -= 2;
						while (counter != 0)
						{
							--counter;
							*row_ptr1 = (byte)(*(row_ptr1 - 3) + *row_ptr1);
							++row_ptr1;
						}
					}
					else
					{
						while (counter != 0)
						{
							--counter;
							*row_ptr1 = (byte)(*(row_ptr1 - 1) + *row_ptr1);
							++row_ptr1;
						}
					}
				}
				break;
			}
			case 32773:
				result = unPackBits(fs, scratch, fields[36]);
				if (1 == result && fields[15] == 2)
				{
					SwapRedBlueBytes(scratch, fields[36], fields[32] * fields[7]);
				}
				break;
			default:
				break;
		}
		return result;
	}

	/// <summary>
	/// Fills the palette that follows the 40-byte header, for the colour count read from biClrUsed
	/// at byte 32; any other count leaves the palette unchanged, and the method always returns 0.
	/// For 2 colours, entry 0 is all zero and entry 1 is 255 in each channel. Colour-map values are
	/// divided by 256, so 65535 becomes 255.
	/// </summary>
	internal static unsafe int TifDILDefineColors(tagBITMAPINFO* lpbi, tagFileStruct* fs)
	{
		int* fields = (int*)fs;
		// Two shifted left by bits minus one equals two to the power bits, so 4 bits gives 16
		// entries.
		ushort entriesCount = (ushort)(2u << (fields[7] - 1));
		byte* palette = (byte*)lpbi + 40;

		switch ((uint)(*(int*)((byte*)lpbi + 32)))
		{
			case 2:
				*(int*)((byte*)lpbi + 40) = 0;
				*(int*)((byte*)lpbi + 44) = 0xFFFFFF;
				break;
			case 16:
			{
				uint haveGrayScale = (uint)fields[28];
				// The colour map holds all the reds, then all the greens, then all the blues,
				// count ints each. For 16 colours it is used only when photometric is 3, and at
				// most 16 entries are written.
				if (haveGrayScale != 0u && fields[15] == 3)
				{
					int* greyScaleFile = (int*)GlobalLock(haveGrayScale);
					int count = entriesCount;
					int* greyscalefile_green_ptr = greyScaleFile + count;
					int* greyscalefile_blue_ptr = greyScaleFile + count * 2;
					byte* entry = palette;
					int paletteEntries = count < 16 ? count : 16;
					for (int entriesIndex = 0; entriesIndex < paletteEntries; ++entriesIndex)
					{
						entry[2] = (byte)(greyScaleFile[entriesIndex] / 256);
						entry[1] = (byte)(*greyscalefile_green_ptr / 256);
						entry[0] = (byte)(*greyscalefile_blue_ptr / 256);
						entry += 4;
						++greyscalefile_green_ptr;
						++greyscalefile_blue_ptr;
					}

					GlobalUnlock(fields[28]);
				}
				else
				{
					// Without a colour map, the 16 grey levels step by 16 from 0 to 240.
					for (int j = 15; j >= 0; --j)
					{
						byte level = (byte)(j << 4);
						byte* entry = palette + j * 4;
						entry[0] = level;
						entry[1] = level;
						entry[2] = level;
					}
				}
				break;
			}
			case 256:
			{
				uint haveGrayScaleFile = (uint)fields[28];
				if (haveGrayScaleFile != 0u)
				{
					int* colorMap = (int*)GlobalLock(haveGrayScaleFile);
					byte* entry = palette;
					for (int i = 0; i < 256; ++i)
					{
						entry[2] = (byte)(colorMap[i] / 256);
						entry[1] = (byte)(colorMap[256 + i] / 256);
						entry[0] = (byte)(colorMap[512 + i] / 256);
						entry += 4;
					}
					GlobalUnlock(fields[28]);
				}
				else
				{
					for (int j = 255; j >= 0; --j)
					{
						byte level = (byte)j;
						byte* entry = palette + j * 4;
						entry[0] = level;
						entry[1] = level;
						entry[2] = level;
					}
				}
				break;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns the strip's file offset as the base in word 2 plus the strip's table entry. Planar
	/// images hold three entries per strip, so 4 strips need 12. With only one strip the entry is
	/// word 10. A strip index past the end falls back to entry 0, and a missing table returns 0
	/// without adding the base.
	/// </summary>
	internal static unsafe int TifDILStripOffset(uint strip, tagFileStruct* fs)
	{
		int* fields = (int*)fs;
		int result;
		uint t;
		uint stripsPerImage;

		t = (uint)fields[9];
		if (t <= 1u)
		{
			stripsPerImage = 1u;
		}
		else
		{
			stripsPerImage = t;
		}

		if (fields[33] == 2)
		{
			stripsPerImage *= 3u;
		}

		if (stripsPerImage > 1u)
		{
			uint hand = (uint)fields[11];
			if (hand == 0u)
			{
				return 0;
			}

			int* index = (int*)GlobalLock(hand);
			if (strip < stripsPerImage)
			{
				result = index[strip];
			}
			else
			{
				result = *index;
			}

			GlobalUnlock(fields[11]);
		}
		else
		{
			result = fields[10];
		}

		return fields[2] + result;
	}

	/// <summary>
	/// Swaps the first and third bytes of each 3-byte group, only when nBits is 24. The group count
	/// rounds up, so nLen 10 gives 4 groups and reaches byte 11.
	/// </summary>
	internal static unsafe void SwapRedBlueBytes(byte* lpBuf, int nLen, int nBits)
	{
		if (nBits == 24 && nLen > 0)
		{
			uint count = (uint)(nLen - 1) / 3u + 1u;
			do
			{
				byte first = *lpBuf;
				*lpBuf = *(lpBuf + 2);
				*(lpBuf + 2) = first;
				lpBuf = lpBuf + 3;
				--count;
			} while (count > 0u);
		}
	}
}
