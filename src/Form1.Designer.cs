namespace ReporteGrifoPro
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblRuta = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.fbdCarpeta = new System.Windows.Forms.FolderBrowserDialog();
            this.label2 = new System.Windows.Forms.Label();
            this.txtaño = new System.Windows.Forms.TextBox();
            this.rdcobranzas = new System.Windows.Forms.RadioButton();
            this.rdventas = new System.Windows.Forms.RadioButton();
            this.button3 = new System.Windows.Forms.Button();
            this.rbtDetallado = new System.Windows.Forms.RadioButton();
            this.lblproceso = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(258, 112);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(31, 25);
            this.button1.TabIndex = 2;
            this.button1.Text = "...";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(131, 33);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 21);
            this.comboBox1.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Seleccione Mes :";
            // 
            // lblRuta
            // 
            this.lblRuta.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblRuta.Location = new System.Drawing.Point(21, 112);
            this.lblRuta.Name = "lblRuta";
            this.lblRuta.Size = new System.Drawing.Size(231, 23);
            this.lblRuta.TabIndex = 10;
            this.lblRuta.Text = "D:\\REPORTES\\REPORTS";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(178, 167);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(125, 25);
            this.button2.TabIndex = 11;
            this.button2.Text = "GENERAR TXT";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(26, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Año :";
            // 
            // txtaño
            // 
            this.txtaño.Location = new System.Drawing.Point(131, 62);
            this.txtaño.Name = "txtaño";
            this.txtaño.Size = new System.Drawing.Size(67, 20);
            this.txtaño.TabIndex = 13;
            this.txtaño.Text = "2016";
            // 
            // rdcobranzas
            // 
            this.rdcobranzas.AutoSize = true;
            this.rdcobranzas.Location = new System.Drawing.Point(21, 187);
            this.rdcobranzas.Name = "rdcobranzas";
            this.rdcobranzas.Size = new System.Drawing.Size(75, 17);
            this.rdcobranzas.TabIndex = 14;
            this.rdcobranzas.TabStop = true;
            this.rdcobranzas.Text = "Cobranzas";
            this.rdcobranzas.UseVisualStyleBackColor = true;
            // 
            // rdventas
            // 
            this.rdventas.AutoSize = true;
            this.rdventas.Location = new System.Drawing.Point(21, 154);
            this.rdventas.Name = "rdventas";
            this.rdventas.Size = new System.Drawing.Size(58, 17);
            this.rdventas.TabIndex = 15;
            this.rdventas.TabStop = true;
            this.rdventas.Text = "Ventas";
            this.rdventas.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(176, 198);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(127, 26);
            this.button3.TabIndex = 16;
            this.button3.Text = "GENERAR EXCEL";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // rbtDetallado
            // 
            this.rbtDetallado.AutoSize = true;
            this.rbtDetallado.Location = new System.Drawing.Point(21, 222);
            this.rbtDetallado.Name = "rbtDetallado";
            this.rbtDetallado.Size = new System.Drawing.Size(110, 17);
            this.rbtDetallado.TabIndex = 17;
            this.rbtDetallado.TabStop = true;
            this.rbtDetallado.Text = "General Detallado";
            this.rbtDetallado.UseVisualStyleBackColor = true;
            this.rbtDetallado.CheckedChanged += new System.EventHandler(this.rbtDetallado_CheckedChanged);
            // 
            // lblproceso
            // 
            this.lblproceso.AutoSize = true;
            this.lblproceso.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblproceso.ForeColor = System.Drawing.Color.Red;
            this.lblproceso.Location = new System.Drawing.Point(108, 258);
            this.lblproceso.Name = "lblproceso";
            this.lblproceso.Size = new System.Drawing.Size(119, 20);
            this.lblproceso.TabIndex = 18;
            this.lblproceso.Text = "Procesando...";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(346, 310);
            this.Controls.Add(this.lblproceso);
            this.Controls.Add(this.rbtDetallado);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.rdventas);
            this.Controls.Add(this.rdcobranzas);
            this.Controls.Add(this.txtaño);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.lblRuta);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.Text = "Reporte";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblRuta;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.FolderBrowserDialog fbdCarpeta;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtaño;
        private System.Windows.Forms.RadioButton rdcobranzas;
        private System.Windows.Forms.RadioButton rdventas;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.RadioButton rbtDetallado;
        private System.Windows.Forms.Label lblproceso;
    }
}
