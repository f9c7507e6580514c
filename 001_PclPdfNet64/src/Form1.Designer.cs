namespace PclPdf_Net64
{
    partial class Form1 : global::System.Windows.Forms.Form
    {

        //Form overrides dispose to clean up the component list.
        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && g != null)
            {
                g.ReleaseHdc(hdc);
                g.Dispose();
                g = null;
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer
        internal virtual global::System.Windows.Forms.Label Iteration { get; set; }

                private global::System.ComponentModel.IContainer components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            Iteration = new global::System.Windows.Forms.Label();
            PclInput = new global::System.Windows.Forms.TextBox();
            Label3 = new global::System.Windows.Forms.Label();
            OutputName = new global::System.Windows.Forms.TextBox();
            Label4 = new global::System.Windows.Forms.Label();
            GoPdf = new global::System.Windows.Forms.Button();
            Label5 = new global::System.Windows.Forms.Label();
            PdfResult = new global::System.Windows.Forms.Label();
            ResultText = new global::System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // Iteration
            // 
            Iteration.Location = new global::System.Drawing.Point(448, 176);
            Iteration.Name = "Iteration";
            Iteration.Size = new global::System.Drawing.Size(56, 32);
            Iteration.TabIndex = 5;
            // 
            // PclInput
            // 
            PclInput.Location = new global::System.Drawing.Point(65, 54);
            PclInput.Name = "PclInput";
            PclInput.Size = new global::System.Drawing.Size(505, 20);
            PclInput.TabIndex = 0;
            PclInput.Text = @"..\..\..\..\..\..\data\support.pcl";
            // 
            // Label3
            // 
            Label3.AutoSize = true;
            Label3.Location = new global::System.Drawing.Point(48, 32);
            Label3.Name = "Label3";
            Label3.Size = new global::System.Drawing.Size(99, 13);
            Label3.TabIndex = 7;
            Label3.Text = @"PCL Input Filename";
            // 
            // OutputName
            // 
            OutputName.Location = new global::System.Drawing.Point(65, 104);
            OutputName.Name = "OutputName";
            OutputName.Size = new global::System.Drawing.Size(504, 20);
            OutputName.TabIndex = 8;
            OutputName.Text = @"..\..\..\..\..\..\out\support.pdf";
            // 
            // Label4
            // 
            Label4.AutoSize = true;
            Label4.Location = new global::System.Drawing.Point(49, 86);
            Label4.Name = "Label4";
            Label4.Size = new global::System.Drawing.Size(84, 13);
            Label4.TabIndex = 9;
            Label4.Text = @"Output Filename";
            // 
            // GoPdf
            // 
            GoPdf.Location = new global::System.Drawing.Point(113, 145);
            GoPdf.Name = "GoPdf";
            GoPdf.Size = new global::System.Drawing.Size(147, 23);
            GoPdf.TabIndex = 10;
            GoPdf.Text = @"Convert To PDF";
            GoPdf.UseVisualStyleBackColor = true;
            // 
            // Label5
            // 
            Label5.AutoSize = true;
            Label5.Location = new global::System.Drawing.Point(291, 149);
            Label5.Name = "Label5";
            Label5.Size = new global::System.Drawing.Size(46, 13);
            Label5.TabIndex = 11;
            Label5.Text = @"Result : ";
            // 
            // PdfResult
            // 
            PdfResult.AutoSize = true;
            PdfResult.Location = new global::System.Drawing.Point(368, 150);
            PdfResult.Name = "PdfResult";
            PdfResult.Size = new global::System.Drawing.Size(0, 13);
            PdfResult.TabIndex = 12;
            // 
            // ResultText
            // 
            ResultText.AutoSize = true;
            ResultText.Location = new global::System.Drawing.Point(374, 149);
            ResultText.Name = "ResultText";
            ResultText.Size = new global::System.Drawing.Size(0, 13);
            ResultText.TabIndex = 13;
            // 
            // Form1
            // 
            AutoScaleBaseSize = new global::System.Drawing.Size(5, 13);
            ClientSize = new global::System.Drawing.Size(632, 227);
            Controls.Add(ResultText);
            Controls.Add(PdfResult);
            Controls.Add(Label5);
            Controls.Add(GoPdf);
            Controls.Add(Label4);
            Controls.Add(OutputName);
            Controls.Add(Label3);
            Controls.Add(PclInput);
            Controls.Add(Iteration);
            Name = @"Form1";
            Text = @"Form1";
            ResumeLayout(false);
            PerformLayout();
        }

        internal virtual global::System.Windows.Forms.TextBox PclInput
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _PclInput;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _PclInput = value;
            }
        }

        private global::System.Windows.Forms.TextBox _PclInput;

        internal virtual global::System.Windows.Forms.Label Label3
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label3;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label3 = value;
            }
        }

        private global::System.Windows.Forms.Label _Label3;

        internal virtual global::System.Windows.Forms.TextBox OutputName
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _OutputName;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _OutputName = value;
            }
        }

        private global::System.Windows.Forms.TextBox _OutputName;

        internal virtual global::System.Windows.Forms.Label Label4
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label4;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label4 = value;
            }
        }

        private global::System.Windows.Forms.Label _Label4;

        internal virtual global::System.Windows.Forms.Button GoPdf
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _GoPdf;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                global::System.EventHandler EventHandler = GoPdf_Click;
                if (_GoPdf != null)
                {
                    _GoPdf.Click -= EventHandler;
                }
                _GoPdf = value;
                if (_GoPdf != null)
                {
                    _GoPdf.Click += EventHandler;
                }
            }
        }

        private global::System.Windows.Forms.Button _GoPdf;

        internal virtual global::System.Windows.Forms.Label Label5
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label5;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label5 = value;
            }
        }

        private global::System.Windows.Forms.Label _Label5;

        internal virtual global::System.Windows.Forms.Label PdfResult
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _PdfResult;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _PdfResult = value;
            }
        }

        private global::System.Windows.Forms.Label _PdfResult;

        internal virtual global::System.Windows.Forms.Label ResultText
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _ResultText;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _ResultText = value;
            }
        }

        private global::System.Windows.Forms.Label _ResultText;
    }
}
