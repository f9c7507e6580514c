namespace PclPdf_Net64.My
{
    /// <summary>
    /// The application object behind My.Application.
    /// </summary>
    internal partial class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
    }

    /// <summary>
    /// The computer object behind My.Computer.
    /// </summary>
    internal partial class MyComputer : global::Microsoft.VisualBasic.Devices.Computer
    {
    }
}
