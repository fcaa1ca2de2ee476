/*
 * Tests drive Form1 through the Ventana helper and check the form's behaviour without a database.
 * They cover the starting values of its controls, copying the chosen folder into the label, and
 * which buttons each report choice enables. They also check how year input is validated, the
 * failure message when a report has no server to query, and the private fixed-width number
 * formatter, which is reached by reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ReporteGrifoPro.Tests
{
    /// <summary>The window's own jobs; no SQL Server stand-in runs during these.</summary>
    public class FormTests
    {
        [Fact]
        public void Inicio_ListaLosMesesElAñoYLaCarpeta()
        {
            using (var v = new Ventana())
            {
                // Index 2 must be "Marzo", because Ventana.Elige picks the month by that index.
                var meses = v.Control<ComboBox>("comboBox1").Items.Cast<string>().ToList();
                Assert.Equal(12, meses.Count);
                Assert.Equal("Enero", meses[0]);
                Assert.Equal("Marzo", meses[2]);
                Assert.Equal("Diciembre", meses[11]);
                Assert.Equal("2016", v.Control<TextBox>("txtaño").Text);
                Assert.Equal("D:\\REPORTES\\REPORTS", v.Control<Label>("lblRuta").Text);
            }
        }

        [Fact]
        public void Carpeta_LaElegidaPasaALaEtiqueta()
        {
            using (var v = new Ventana())
            {
                // Sets the private dialog's path before the click; Pulsa accepts the dialog, and
                // exactly one message-box-style window must appear.
                var dialogo = (FolderBrowserDialog)typeof(Form1).GetField("fbdCarpeta", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v.Form);
                dialogo.SelectedPath = v.Carpeta;
                Assert.Single(v.Pulsa("button1"));
                Assert.Equal(v.Carpeta, v.Control<Label>("lblRuta").Text);
            }
        }

        [Fact]
        public void GeneralDetallado_DeshabilitaGenerarTxtYOtroReporteLoHabilita()
        {
            using (var v = new Ventana())
            {
                // Choosing the detailed report turns off the text button, and choosing the sales
                // report turns it back on.
                v.Control<RadioButton>("rbtDetallado").Checked = true;
                Assert.False(v.Control<Button>("button2").Enabled);
                v.Control<RadioButton>("rdventas").Checked = true;
                Assert.True(v.Control<Button>("button2").Enabled);
                Assert.True(v.Control<Button>("button3").Enabled);
            }
        }

        [Fact]
        public void Botones_SinReporteOAñoCortoNoHacenNadaYAñoNoNumericoDaError()
        {
            using (var v = new Ventana())
            {
                v.Control<Label>("lblRuta").Text = v.Carpeta;
                // With no report chosen, neither button shows any message.
                Assert.Empty(v.Pulsa("button2"));
                Assert.Empty(v.Pulsa("button3"));

                v.Control<RadioButton>("rdventas").Checked = true;
                // A two-digit year is silently ignored, while a non-numeric one of full length
                // shows ERROR; in neither case is a file written.
                v.Control<TextBox>("txtaño").Text = "16";
                Assert.Empty(v.Pulsa("button2"));
                Assert.Empty(v.Pulsa("button3"));

                v.Control<TextBox>("txtaño").Text = "abcd";
                Assert.Equal(new[] { "ERROR" }, v.Pulsa("button2"));
                Assert.Equal(new[] { "ERROR" }, v.Pulsa("button3"));
                Assert.Empty(Directory.GetFiles(v.Carpeta));
            }
        }

        [Theory]
        [InlineData("rdventas", "button2")]
        [InlineData("rdcobranzas", "button3")]
        [InlineData("rbtDetallado", "button3")]
        public void Reporte_SinServidor_NoSeGeneraElArchivo(string reporte, string boton)
        {
            using (var v = new Ventana())
            {
                v.Elige(reporte);
                // With no server listening, the connection fails and the form reports failure
                // instead of leaving a partial file in the folder.
                Assert.Equal(new[] { "NO SE GENERO EL ARCHIVO" }, v.Pulsa(boton));
                Assert.Empty(Directory.GetFiles(v.Carpeta));
            }
        }

        [Theory]
        [InlineData("1234.5", "9.2", "000001234.50")]
        [InlineData("3.5", "2.7", "03.5000000")]
        [InlineData("", "9.2", "000000000.00")]
        public void FormatoNumero_AnchoFijo(string numero, string formato, string esperado)
        {
            using (var v = new Ventana())
            {
                var metodo = typeof(Form1).GetMethod("_FormatoNumero", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(esperado, metodo.Invoke(v.Form, new object[] { numero, formato }));
            }
        }
    }
}
