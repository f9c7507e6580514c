using System.Windows.Forms;
using Xunit;

public class FormTests
{
    // The form that My.MyProject.Forms creates carries the controls Form1.Designer.cs wires.
    [Fact]
    public void StartFormHoldsInputOutputAndConvert()
    {
        var form = PclPdf_Net64.My.MyProject.Forms.Form1;
        Assert.Same(form, PclPdf_Net64.My.MyProject.Forms.Form1);
        Assert.Equal("PCL Input Filename", form.Controls["Label3"].Text);
        Assert.Equal("Output Filename", form.Controls["Label4"].Text);
        var input = Assert.IsType<TextBox>(form.Controls["PclInput"]);
        var output = Assert.IsType<TextBox>(form.Controls["OutputName"]);
        var go = Assert.IsType<Button>(form.Controls["GoPdf"]);
        Assert.Equal("Convert To PDF", go.Text);
        form.Show();
        input.Text = "/nonexistent/in.pcl";
        output.Text = System.IO.Path.GetTempFileName();
        go.PerformClick();
        Assert.StartsWith("Error (", form.Controls["ResultText"].Text);
        // Closing releases the HDC that Form1's Graphics holds for its lifetime (Mono's finalizer throws on a held HDC).
        form.Close();
    }
}
