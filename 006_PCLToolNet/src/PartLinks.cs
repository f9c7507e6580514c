extern alias P002;
extern alias P008;
global using static PclEngine;
global using static P008::Module1;
global using static P002::Module1;
global using CPtv = P008::CPtv;
global using CImgMan = P008::CImgMan;
global using CImgDil = P008::CImgDil;
global using CTifDil = P008::CTifDil;
global using CJpgDil = P008::CJpgDil;
global using CBmpDil = P008::CBmpDil;
global using CPcxDil = P008::CPcxDil;
global using vpImageData = P008::vpImageData;
global using ImageIO = P008::ImageIO;
global using tagINTERNALINFO = P008::tagINTERNALINFO;
global using tagSTATUS = P008::tagSTATUS;
global using tagFileStruct = P008::tagFileStruct;
global using tagTiffStruct = P008::tagTiffStruct;
global using tagLZWCONTEXT = P008::tagLZWCONTEXT;
global using tagScaleInfo = P008::tagScaleInfo;
global using tagBmpFileStruct = P008::tagBmpFileStruct;
global using tagPcxFileStruct = P008::tagPcxFileStruct;
global using jpeg_decompress_struct = P008::jpeg_decompress_struct;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
