[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace PclPdf_Net64
{
    internal static class Module1
    {
        /// <summary>
        /// Converts the PCL file pclName into the PDF file pdfName; 1 is success.
        /// </summary>
        internal static int ConvertPclToPdf(string pclName, string pdfName)
        {
            return pclConvertToPdf(pclName, pdfName);
        }
    }
}
