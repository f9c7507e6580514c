using System;
using System.Drawing;
using System.Windows.Forms;

namespace PclPdf_Net64
{
    public partial class Form1 : global::System.Windows.Forms.Form
    {
        private global::System.IntPtr hDib;
        private global::System.Drawing.Graphics g;
        private global::System.IntPtr hdc;
        [global::System.STAThread()]
        public static void Main()
        {
            // Runs the per-thread default instance, which is created on first access.
            global::System.Windows.Forms.Application.Run(global::PclPdf_Net64.My.MyProject.Forms.Form1);
        }

        public Form1()
        {
            Load += Form1_Load;
            InitializeComponent();
            g = this.CreateGraphics();
            hdc = g.GetHdc();
            hDib = System.IntPtr.Zero;
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {
        }

        // Pdf
        private void GoPdf_Click(object sender, global::System.EventArgs e)
        {
            int i;
            int errCode = 0;
            
            for (i = 1; i <= 1; i++)
            {
                ResultText.Text = "Last was " + errCode + ", Converting " + i + " ...";
                ResultText.Show();
                // Repaint now, because the conversion below blocks the UI thread and the progress
                // text would otherwise never appear.
                ResultText.Update();
                errCode = PclPdf_Net64.Module1.ConvertPclToPdf(PclInput.Text, OutputName.Text);
                // Codes 1 and 5 both count as success here, and any other value is shown as an
                // error.
                if (errCode == 1 || errCode == 5)
                {
                    ResultText.Text = "OK";
                }
                else
                {
                    ResultText.Text = "Error (" + errCode + ")";
                }
                ResultText.Show();
                ResultText.Update();
            }
        }
    }
}
