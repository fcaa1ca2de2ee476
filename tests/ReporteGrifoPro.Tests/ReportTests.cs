/*
 * Reports are generated through the form against a local server process shared by the class
 * fixture. The text reports are checked for line counts, a single fixed line width and the fields
 * at known positions. The Excel reports are read back with MiniExcel to compare sheet names, in
 * order, and row counts. FallaTests starts its own server per case with one procedure made to
 * fail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniExcelLibs;
using Xunit;

namespace ReporteGrifoPro.Tests
{
    /// <summary>
    /// The five reports for March 2016, made from the window against the SQL Server stand-in and
    /// its sample month: 93 ticket totals (3 points of sale, 31 days), 6 invoices of which one is
    /// annulled, 31 days of cash and 62 day card totals, 378 documents in all.
    /// </summary>
    public class ReportTests : IClassFixture<ServidorSql>
    {
        /// <summary>
        /// Picks March, the test folder and the report, then requires the success message and
        /// nothing else; it returns where the file is expected, not proof that it exists.
        /// </summary>
        static string Genera(Ventana v, string reporte, string boton, string archivo)
        {
            v.Elige(reporte);
            Assert.Equal(new[] { "SE GENERO SIN ERRORES." }, v.Pulsa(boton));
            return Path.Combine(v.Carpeta, archivo);
        }

        /// <summary>
        /// With useHeaderRow the first row becomes the keys, so Filas counts data rows only, and
        /// every sheet must have a FECHA column.
        /// </summary>
        static void Hojas(string libro, params (string Hoja, int Filas)[] hojas)
        {
            Assert.Equal(hojas.Select(h => h.Hoja), MiniExcel.GetSheetNames(libro));
            foreach (var hoja in hojas)
            {
                var filas = MiniExcel.Query(libro, useHeaderRow: true, sheetName: hoja.Hoja).Cast<IDictionary<string, object>>().ToList();
                Assert.Equal(hoja.Filas, filas.Count);
                Assert.Contains("FECHA", filas[0].Keys);
            }
        }

        [Fact]
        public void VentasTxt_TresLineasPorDocumentoYAnuladaEnDos()
        {
            using (var v = new Ventana())
            {
                string[] lineas = File.ReadAllLines(Genera(v, "rdventas", "button2", "vtassbr.txt"));
                // There are three lines for each of the 93 ticket totals and the 5 valid invoices,
                // plus two for the annulled one: 279 + 15 + 2 = 296.
                Assert.Equal(93 * 3 + 5 * 3 + 2, lineas.Length);
                // Every line has the same length, so each field sits at a fixed offset.
                Assert.Single(lineas.Select(l => l.Length).Distinct());
                Assert.StartsWith("050000101/03/1612121     000000263.00000000000.00MN00.0000000BV001-00000001-00000004", lineas[0]);
                // PTOVTA01: 31 ticket totals then 3 invoices, so PTOVTA02 starts at voucher 35.
                Assert.StartsWith("0500035", lineas.First(l => l.Contains("003-00000001-")));
                // Voucher 68 opens the third point of sale, so the second used vouchers 35 to 67,
                // which is 31 ticket totals plus 2 invoices.
                Assert.Contains("005-00000001-", lineas.First(l => l.StartsWith("0500068")));
                var anulada = lineas.Where(l => l.Contains("F001-00000102")).ToList();
                // The annulled invoice gets exactly two lines, both marked as annulled and both
                // under the single voucher number 33.
                Assert.Equal(2, anulada.Count);
                Assert.All(anulada, l => Assert.Contains("Comprobante Anulado", l));
                Assert.All(anulada, l => Assert.StartsWith("0500033", l));
                Assert.DoesNotContain(lineas, l => l.Contains("F001-00000100"));
                // Each name field is padded to 20 characters.
                Assert.Contains("QUISPE              MAMANI              JUAN", lineas.First(l => l.Contains("F005-00000021")));
            }
        }

        [Fact]
        public void CobranzasTxt_CadaDiaCuadraDebeConHaber()
        {
            using (var v = new Ventana())
            {
                // The pool holds two connections (App.config): a second run needs the first's back.
                Genera(v, "rdcobranzas", "button2", "cbsbr.txt");
                string[] lineas = File.ReadAllLines(Genera(v, "rdcobranzas", "button2", "cbsbr.txt"));
                // There are 191 lines: 31 cash days, 62 card totals, 93 ticket totals and 5
                // invoices, with the annulled invoice left out.
                Assert.Equal(31 + 62 + 93 + 5, lineas.Length);
                Assert.Single(lineas.Select(l => l.Length).Distinct());
                Assert.DoesNotContain(lineas, l => l.Contains("F001-00000102"));
                // Characters 2 to 6 hold the voucher number, one voucher per day, so there are 31
                // groups in day order.
                var dias = lineas.GroupBy(l => l.Substring(2, 5)).ToList();
                Assert.Equal(31, dias.Count);
                for (int d = 0; d < 31; d++)
                {
                    var dia = dias[d].ToList();
                    // The first line of day d+1 carries voucher d+1 and the date (d+1)/03/16.
                    Assert.StartsWith("01" + (d + 1).ToString("00000") + (d + 1).ToString("00") + "/03/161011      ", dia[0]);
                    Assert.All(dia, l => Assert.Equal((d + 1).ToString("00") + "/03/16", l.Substring(7, 8)));
                    // The debit column (25 to 36) and the credit column (37 to 48) must sum to the
                    // same amount for each day.
                    Assert.Equal(dia.Sum(l => decimal.Parse(l.Substring(25, 12))), dia.Sum(l => decimal.Parse(l.Substring(37, 12))));
                }
                // Day 1 has three lines of type 01 followed by four of type 04.
                Assert.Equal(new[] { "01", "01", "01", "04", "04", "04", "04" }, dias[0].Select(l => l.Substring(0, 2)));
            }
        }

        [Fact]
        public void VentasExcel_BoletasYFacturas()
        {
            using (var v = new Ventana())
            {
                // The invoice sheet has 6 rows, so unlike the text report it includes the annulled
                // invoice.
                Hojas(Genera(v, "rdventas", "button3", "vtassbr.xlsx"), ("Boletas", 93), ("Facturas", 6));
            }
        }

        [Fact]
        public void CobranzasExcel_CuatroHojas()
        {
            using (var v = new Ventana())
            {
                Hojas(Genera(v, "rdcobranzas", "button3", "cbsbr.xlsx"), ("Cobranzas", 31), ("Tarjetas", 62), ("Boletas", 93), ("Facturas", 6));
            }
        }

        [Fact]
        public void GeneralDetalladoExcel_UnaFilaPorDocumentoDelMes()
        {
            using (var v = new Ventana())
            {
                Hojas(Genera(v, "rbtDetallado", "button3", "registroventas.xlsx"), ("RegistroVentas", 378));
            }
        }
    }

    /// <summary>A report of which one query fails, against a stand-in that fails that procedure.</summary>
    public class FallaTests
    {
        /// <summary>
        /// Each case runs its own server where only the named procedure fails; the report must stop
        /// and announce failure rather than success.
        /// </summary>
        [Theory]
        [InlineData("rdventas", "button2", "List_FacturasxPtoVtaEfectivo")]
        [InlineData("rdventas", "button3", "List_FacturasxPtoVtaEfectivo")]
        [InlineData("rdcobranzas", "button2", "List_Cob2_Tarjeta")]
        [InlineData("rdcobranzas", "button2", "List_TotalBoletasxPtoVtaEfectivo")]
        [InlineData("rdcobranzas", "button2", "List_FacturasxPtoVtaEfectivo")]
        [InlineData("rdcobranzas", "button3", "List_Cob2_Tarjeta")]
        [InlineData("rdcobranzas", "button3", "List_TotalBoletasxPtoVtaEfectivo")]
        [InlineData("rdcobranzas", "button3", "List_FacturasxPtoVtaEfectivo")]
        public void Reporte_UnaConsultaFalla_NoSeGeneraElArchivo(string reporte, string boton, string procedimiento)
        {
            // The server is created before the form and disposed after it, and tests never run in
            // parallel, so only one server holds the port at a time.
            using (new ServidorSql(procedimiento))
            using (var v = new Ventana())
            {
                v.Elige(reporte);
                Assert.Equal(new[] { "NO SE GENERO EL ARCHIVO" }, v.Pulsa(boton));
            }
        }
    }
}
