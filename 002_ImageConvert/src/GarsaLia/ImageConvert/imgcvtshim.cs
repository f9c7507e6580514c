using System;
using ImgCvtMod = Module1;
using System.Linq;
using System.Runtime.InteropServices;

namespace GarsaLia.ImageConvert
{
	public class pdfInfoNR
	{
		/// <summary>
		/// The bracketed sizes are the native buffer lengths. Longer strings are limited to these
		/// by the copy in SetPdfPrefCommon.
		/// </summary>
		public string szCreator;		//[256];
		public string szCreationDate	;//[64];
		public string szProducer		;//[256];
		public string szAuthor		;//[256];
		public string szTitle			;//[256];
		public string szSubject		;//[256];
		public string szKeywords		;//[496];
	}

	public class pdfInfoExNR
	{
		/// <summary>
		/// The version is given times ten, for example 14 for level 1.4.
		/// </summary>
		public int pdf_levelx10;							/**< Pdf Version Level that Should be created       */
		public int pdfa_level;								/**< PdfA Compliance Level for the Pdf              */
		public string szDescWriter;			//[128];		/**< StringA Rights Management: Writer of Doc      */
		public string szCopyNotice;			//[128];     	/**< StringA Rights Management: Copyright Notice   */
		public string szWebStatement;			//[128];		/**< StringA Rights Management: WebStatement       */
		public ePdfCopyStatus eCopyrightStatus;				/**< StringA Rights Management: Copyright Status   */
	};

	public class pdfPrefsNR
	{
		public enum eScaleMode
		{
			eScale_Percent =	4,
			eScale_FitVisible =	3,
			eScale_FitWidth =	2,
			eScale_FitWindow =	1,
			eScale_Default =	0,	/** Default */
		};

		public enum ePageMode
		{
			ePage_UseThumbs		= 3,
			ePage_UseOutlines	= 2,
			ePage_UseNone		= 1,
			ePage_Default		= 0,	/** Default */
		};

		public enum ePageLayout
		{
			eLayout_Facing		= 3,
			eLayout_Continuous	= 2,
			eLayout_SinglePage	= 1,
			eLayout_Default		= 0,	/** Default */
		};

		/// <summary>
		/// These are single bits and may be OR-ed together. For example, Center | Resize = 3.
		/// </summary>
		public enum ePdfOptionMasks
		{
			PdfOpt_HideWinTools	=	1<<6,
			PdfOpt_HideMenuBar	=	1<<5,
			PdfOpt_HideToolBar	=	1<<4,
			PdfOpt_FullScreen	=	1<<3,
			PdfOpt_DisplayTitle	=	1<<2,
			PdfOpt_Center		=	1<<1,
			PdfOpt_Resize		=	1<<0,
		};

		/// <summary>
		/// Zero selects the default mode, so an unset field uses the default.
		/// </summary>
		public eScaleMode scale; /* = 0 */
		public uint scalepct;
		public ePageMode pagemode; /* = 0 */
		public uint startpage;
		public ePageLayout pagelayout; /* = 0 */
		public ePdfOptionMasks flags;
	}

	public class pdfPrefsPermsNR
	{
		public string szOwnerPassword		;//[36];
		public string szUserPassword		;//[36];
		public bool bencrypt;
		public int encryptbits;
		public uint permissions;
	}

	public class NamePrefsNR
	{
		public bool bSingles;
		public string szPrefix;
		public int nserialdigs;
	}

	public class pageSizeNR
	{
		/// <summary>
		/// The values are not contiguous: 5 is unused.
		/// </summary>
		public enum eDstSz						//from input size
		{
			eDstSz_FitImagePlusMargins	=	7,		/*   fit image, add margins */
			eDstSz_FitImage				=	6,		/*   fit to image */
			eDstSz_A4					=	4,		/* 210.9921mm x 297.0000mm */
			eDstSz_Legal				=	3,		/* 8.50in x 14.0in */
			eDstSz_Letter				=	2,		/* 8.50in x 11.0in */
			eDstSz_Custom				=	1,
			eDstSz_Default				=	0		/* default format */
		};

		public eDstSz outsize_type; /* = 0 */
		public int width_7200;
		public int height_7200;
	}

	public class imgScaleNR
	{
		/// <summary>
		/// By the existing comment, 1 means 100%.
		/// </summary>
		public int x_scale_pct100;		//1 is 100% size
		public int y_scale_pct100;		//1 is 100% size
	}

	public class logOptsNR
	{
		public enum eLogMode 
		{
			eLogMode_KeepAll			=	3,
			eLogMode_LastSession		=	2,
			eLogMode_LastConv			=	1,
			eLogMode_None				=	0
		};

		public string szProdName;	//[128];
		public eLogMode	log_mode; /* = 0 */
	}





	public enum eInType
	{
		eIn_Jpg			= 2,
		eIn_Tif			= 1,
		eIn_Unknown		= 0
	};

	public enum eOutType
	{
		eOut_Xps		= 2,
		eOut_Pdf		= 1,
		eOut_Pcl		= 0
	}

	public enum ePdfCompression
	{
		ePdfComp_JBig2		= 2,
		ePdfComp_TiffG4		= 1,
		ePdfComp_None		= 0,
	};

	/// <summary>
	/// Bit values to combine into pdfPrefsPermsNR.permissions.
	/// </summary>
	public enum ePdfPermissionMasks
	{
		PdfPerm_PrintHiRes			= 0x0800,
		PdfPerm_DocAssemble			= 0x0400,
		PdfPerm_DiusabledAccess		= 0x0200,
		PdfPerm_FillinFields		= 0x0100,
		PdfPerm_ModifyAcro			= 0x0020,           
		PdfPerm_Copy				= 0x0010,
		PdfPerm_AllowMods			= 0x0008,
		PdfPerm_Print				= 0x0004,
	};

	/// <summary>
	/// Default and Unknown share the value 0 and cannot be told apart after conversion.
	/// </summary>
	public enum ePdfCopyStatus
	{
		ePdfCopy_Default			= 0,
		ePdfCopy_PublicDomain		= 2,
		ePdfCopy_Copyrighted		= 1,
		ePdfCopy_Unknown			= 0
	};

	public enum eTiffCompression
	{
		eTiffComp_G3_2D			= 4,
		eTiffComp_G3_1D			= 3,
		eTiffComp_Group4		= 2,
		eTiffComp_PackBits		= 1,
		eTiffComp_None			= 0
	};

	/// <summary>
	/// Bits are listed out of order and some are skipped. Check for overlap with existing bits
	/// before adding one.
	/// </summary>
	public enum eConvertFlags
	{
		eCvtFlag_T2PFLAG_SCALE_LOCAL		= (1 << 26), /**< scale from image size, user hint */
		eCvtFlag_T2PFLAG_SCALETOFIT			= (1 << 25), /**< scale from image size, user hint */
		eCvtFlag_T2PFLAG_NOCLIPWARN			= (1 << 24), /**< suppress auto clipping to realuiseable area */
		eCvtFlag_T2PFLAG_SCALEDOWNFIT		= (1 << 23), /**< scale from image size, user hint */
		eCvtFlag_T2PFLAG_NO_INFER_SRCDPI	= (1 << 22), /**< no src DPI, do not infer DPI from unit=2centimeter */
		eCvtFlag_T2PFLAG_PS_NORLE			= (1 << 21), /**< don't use RLE compression in PostScript */
		eCvtFlag_T2PFLAG_PS_LEV1			= (1 << 20), /**< force PostScript level1 */
		eCvtFlag_T2PFLAG_NOLANG				= (1 << 19), /**< eliminate language directive in pcl */
		eCvtFlag_T2PFLAG_NOCOMPRESS			= (1 << 16), /**< no compression in output */
		eCvtFlag_T2PFLAG_NOCROP				= (1 << 9),	 /**< no cropping */
		eCvtFlag_T2PFLAG_TEST				= (1 << 12), /**< test mode */
		/// <summary>
		/// Together with the text on this flag, this ties to ePdfPermissionMasks Print (0x4) and
		/// Copy (0x10).
		/// </summary>
		eCvtFlag_T2PFLAG_PERM				= (1 << 11), /**< allow print(bit2) and copy(bit4)*/
		eCvtFlag_T2PFLAG_LOGO				= (1 << 14), /**< logo mode */
		eCvtFlag_T2PFLAG_MACRO				= (1 << 15), /**< PCLm */
		eCvtFlag_T2PFLAG_COMP_PCL5			= (1 << 18), /**< pcl5 cmd comp */
		eCvtFlag_T2PFLAG_COMP_PCL4			= (1 << 17), /**< pcl4 cmd comp */
		eCvtFlag_T2PFLAG_INLINE_NOXY		= (1 << 3),	 /**< inline center x/y mode - no xy */
		eCvtFlag_T2PFLAG_INLINE				= (1 << 1),	 /**< inline rotation mode */
		eCvtFlag_T2PFLAG_DUPLEX				= (1 << 0),	 /**< duplex output */
		eCvtFlag_T2PFLAG_DITHERX2			= (1 << 7),	 /**< get a x^2 dither  preview */
		eCvtFlag_T2PFLAG_KEEPCOLOR			= (1 << 6)
	};

	public unsafe delegate void ProgressCallbackDelegate(void *pv, int pct_done);

	public class PTImageConvert
	{
		private const int MAX_SZ_PDF_INFO_STR		= 256;
		private const int MAX_SZ_PDF_INFO_STR_CDATE	= 64;
		private const int MAX_SZ_PDF_INFO_STR_K		= 0x1F0;
		private const int MAX_SZ_PDF_PWD			= 36;

		private ProgressCallbackDelegate p_progress;
		private unsafe delegate void our_ProgressCallbackDelegate(void *pv, int pct_done);
		private our_ProgressCallbackDelegate cb_progress;

		public unsafe PTImageConvert()
		{
			// The delegate is kept in a field, so the same instance lives as long as this object.
			this.cb_progress = this.progress_callback;
		}



		protected void doDispose([System.Runtime.InteropServices.MarshalAs(  System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing	)
		{
		}

		public int Init()
		{
			int rv = ImgCvtMod.imgcvtInit();
			return rv;
		}

		public void Quit()
		{
			ImgCvtMod.imgcvtQuit();
		}

		public unsafe int Test(string szSrc, int *r_intype, int *r_bpresent)
		{
			// The path buffer is released right after the test call. The out pointers must be
			// valid for the native call to write through.
			sbyte *szSrc8 = get_charstr(szSrc);
			int rv = ImgCvtMod.imgcvtTest(szSrc8, r_intype, r_bpresent);
			ImgCvtMod.deleteBuffer(szSrc8);
			return rv;
		}

		public int SetId(int id)
		{
			int rv = ImgCvtMod.imgcvtSetId(id);
			return rv;
		}

		public void SetSrcOffsets(int offsetX100, int offsetY100)
		{
			ImgCvtMod.imgcvtSetSrcOffsets(offsetX100, offsetY100);
		}

		public int SetConvertTypes(eInType intype, eOutType outtype)
		{
			int rv = ImgCvtMod.imgcvtSetConvertTypes((int)intype, (int)outtype);
			return rv;
		}

		public int SetInputType(eInType intype)
		{
			int rv = ImgCvtMod.imgcvtSetInputType((int)intype);
			return rv;
		}

		public int SetOutputType(eOutType outtype)
		{
			int rv = ImgCvtMod.imgcvtSetOutputType((int)outtype);
			return rv;
		}

		public unsafe int Convert(string szSrc, string szDst, uint flags)
		{
			// Both buffers stay alive for the whole native call. They are released only after it
			// returns, in the reverse order of allocation.
			sbyte *szSrc8	= get_charstr(szSrc);
			sbyte *szDst8	= get_charstr(szDst);
			int rv			= ImgCvtMod.imgcvtConvert(szSrc8, szDst8, flags);
			ImgCvtMod.deleteBuffer(szDst8);
			ImgCvtMod.deleteBuffer(szSrc8);
			return rv;
		}

		/// <summary>
		/// ConvertBegin opens a multi-page output. Call ConvertNext once per source page, then
		/// ConvertFinish to close the output.
		/// </summary>
		public unsafe int ConvertBegin(string szDst, uint flags)
		{
			sbyte *szDst8 = get_charstr(szDst);
			int rv = ImgCvtMod.imgcvtConvertBegin(szDst8, flags);
			ImgCvtMod.deleteBuffer(szDst8);
			return rv;
		}

		public unsafe int ConvertNext(string szSrc)
		{
			sbyte *szSrc8 = get_charstr(szSrc);
			int rv = ImgCvtMod.imgcvtConvertNext(szSrc8);
			ImgCvtMod.deleteBuffer(szSrc8);
			return rv;
		}

		public int ConvertFinish()
		{
			int rv = ImgCvtMod.imgcvtConvertFinish();
			return rv;
		}

		/// <summary>
		/// Allocates the ANSI byte count + 1 bytes to leave room for a terminator. A null string counts as zero
		/// characters and still gets a 1-byte buffer. The caller owns the buffer and must release
		/// it with deleteBuffer.
		/// </summary>
		private unsafe sbyte *get_charstr(string pS)
		{
			  int nsrc_chars = (pS == null) ? 0 : System.Text.Encoding.Default.GetByteCount(pS) ;
			  sbyte *pdest8 = (sbyte *)ImgCvtMod.newBuffer((uint)(nsrc_chars + 1));
			  sbyte *rv_str8 = ImgCvtMod.copyStringToAnsi(pdest8, pS, nsrc_chars + 1);
			  return rv_str8;
		}

		/// <summary>
		/// Progress is forwarded only when p_progress is set, and is dropped otherwise.
		/// </summary>
		private unsafe void progress_callback(void *pv, int pct_done)
		{
			if (this.p_progress != null)
				this.p_progress(pv, pct_done);
		}

		/// <summary>
		/// Copies the string fields into the fixed native layouts at byte offsets. Creator is at 0
		/// (256 bytes) and the creation date at 0x100 (64 bytes). Producer starts at 0x140 (256 +
		/// 64 = 320), and each later 256-byte field follows 0x100 further on. Keywords start at
		/// 0x540 with 0x1F0 = 496 bytes, so the block ends at 0x730. Changing a size constant
		/// without moving these offsets makes fields overlap.
		/// </summary>
		private unsafe void SetPdfPrefCommon(pdfInfoNR pinfo, pdfPrefsPermsNR pperms, pdfPrefsNR ppfrefs, pdfInfoR *pI, pdfPrefsPermsR *pP)
		{
		  //skip clear here because it was done once in imgcvt_set_pdf_pref
		  ImgCvtMod.copyStringToAnsi((sbyte *)pI			, pinfo.szCreator		, MAX_SZ_PDF_INFO_STR	);			  
		  ImgCvtMod.copyStringToAnsi((sbyte *)pI + 0x100	, pinfo.szCreationDate	, MAX_SZ_PDF_INFO_STR_CDATE	);
		  ImgCvtMod.copyStringToAnsi((sbyte *)pI + 0x140	, pinfo.szProducer		, MAX_SZ_PDF_INFO_STR	);			  
		  ImgCvtMod.copyStringToAnsi((sbyte *)pI + 0x240	, pinfo.szAuthor		, MAX_SZ_PDF_INFO_STR	);			  
		  ImgCvtMod.copyStringToAnsi((sbyte *)pI + 0x340	, pinfo.szTitle		, MAX_SZ_PDF_INFO_STR	);
		  ImgCvtMod.copyStringToAnsi((sbyte *)pI + 0x440	, pinfo.szSubject		, MAX_SZ_PDF_INFO_STR	);			  
		  ImgCvtMod.copyStringToAnsi((sbyte *)pI + 0x540	, pinfo.szKeywords		, MAX_SZ_PDF_INFO_STR_K	);
		  //skip Ex here because it was done once in imgcvt_set_pdf_pref
		  pP->scale		= (int)ppfrefs.scale;
		  // The unsigned fields are cast to int. Values above int.MaxValue wrap to negative
		  // numbers in an unchecked context.
		  pP->scalepct	= (int)ppfrefs.scalepct;
		  pP->pagemode	= (int)ppfrefs.pagemode;
		  pP->startpage	= (int)ppfrefs.startpage;
		  pP->pagelayout= (int)ppfrefs.pagelayout;
		  pP->flags		= (int)ppfrefs.flags;
		  // The native side takes an int flag, so true becomes 1 and false becomes 0.
		  pP->bencrypt		= pperms.bencrypt ? 1 : 0;
		  pP->encryptbits	= pperms.encryptbits;
		  pP->permissions	= (int)pperms.permissions;
		  // The owner password fills bytes 0 to 35 and the user password starts at 0x24 = 36,
		  // directly after it. Both are limited to MAX_SZ_PDF_PWD.
		  ImgCvtMod.copyStringToAnsi((sbyte *)pP, pperms.szOwnerPassword, MAX_SZ_PDF_PWD);
		  ImgCvtMod.copyStringToAnsi((sbyte *)pP + 0x24, pperms.szUserPassword, MAX_SZ_PDF_PWD);
		}

	};
}
