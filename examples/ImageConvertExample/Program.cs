using System;
using System.IO;
using GarsaLia.ImageConvert;

// Converts a TIFF or JPEG file to PDF, PCL or XPS (by the output name's extension) with PTImageConvert.
// Without a run code on this machine the licence check refuses and Convert writes nothing.
internal static class Program
{
    private static unsafe int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: ImageConvertExample <image.tif|image.jpg> <output.pdf|output.pcl|output.xps>");
            return 2;
        }

        var ext = Path.GetExtension(args[1]).ToLowerInvariant();
        var outtype = ext == ".pdf" ? eOutType.eOut_Pdf : ext == ".xps" ? eOutType.eOut_Xps : eOutType.eOut_Pcl;
        var cvt = new PTImageConvert();
        cvt.Init();
        int intype, present;
        cvt.Test(args[0], &intype, &present);
        Console.WriteLine("source: {0}, {1}", present != 0 ? "present" : "missing", (eInType)intype);
        var rv = cvt.SetConvertTypes((eInType)intype, outtype) != 0 ? cvt.Convert(args[0], args[1], 0) : 0;
        Console.WriteLine("{0} -> {1}: {2}", args[0], args[1], rv != 0 ? "OK" : "failed");
        cvt.Quit();
        return rv != 0 ? 0 : 1;
    }
}
