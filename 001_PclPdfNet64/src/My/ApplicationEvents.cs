namespace PclPdf_Net64.My
{
}
