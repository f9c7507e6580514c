internal unsafe partial class Module1
{
    // The writer singleton that every pdfw* entry point tests.
    internal static CPdfWrite* pdfWriter;
    // The PTC singleton handed to the writer.
    internal static PTC* sharedPtc;
    // The run-code singleton, set by its constructor and cleared by runCodeDestruct.
    internal static CRunCode* bmk;
}
