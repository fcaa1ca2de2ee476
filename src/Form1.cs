/*
 * Builds monthly accounting export files for sales and collections from SQL Server stored
 * procedures, either as fixed-width text files or as Excel workbooks. A button handler turns the
 * chosen month and year into a first-to-last-day range, resets the shared DataTable fields, and
 * calls exportaBoletas, List_Cob1 or List_RegistroVentas, which load rows with a stored-procedure
 * call and hand over to a writer. The writers load further result sets into the same fields
 * through exporta, List_Cob2_Tarjeta and exportaBoletas with an empty path, so each table must be
 * loaded before the filter that reads it. Loaders catch exceptions and return false, writers show
 * the message and rethrow, and the handler reports the outcome in a message box.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Globalization;

namespace ReporteGrifoPro
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// In the collections report this holds the collection rows from List_Cob1. In the sales
        /// report it holds the invoices that exporta loads with "1". Every run starts from a new
        /// table, so rows from an earlier run do not mix in.
        /// </summary>
        DataTable dato = null;
        /// <summary>
        /// In the sales report this holds the ticket totals per point of sale, loaded by
        /// exportaBoletas with a folder path. In the collections report it holds the card rows from
        /// List_Cob2_Tarjeta. The two uses never occur in the same run.
        /// </summary>
        DataTable dato2 = null;
        /// <summary>
        /// Ticket totals loaded by exportaBoletas when it gets an empty path; only the collections
        /// writers read this table.
        /// </summary>
        DataTable dato3 = null;
        /// <summary>
        /// Invoices loaded by exporta when its ind argument is anything other than "1"; only the
        /// collections writers read this table.
        /// </summary>
        DataTable dato4 = null;
        DataView dv1 = null;
        DataView dv_FACTURA = null;
        /// <summary>
        /// Rows of List_RegistroVentas for the detailed report, which ExportarRegistroVentasExcel
        /// writes to a workbook.
        /// </summary>
        DataTable DT_VENTAS = null;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user pick the output folder. The chosen path is kept as lblRuta's text, and
        /// every export later reads that text to build its file name. Cancelling the dialog leaves
        /// the previous path in place.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                if(fbdCarpeta.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.lblRuta.Text = fbdCarpeta.SelectedPath;
                }
            }catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private string _FormatoNumero(string numero, string formato)
        {
            if (numero == "")
            {
                numero = "0";
            }
            double number = Convert.ToDouble(numero);
            string valor;
            if (formato == "2.7")
            {
                // Two integer digits and seven decimals: for example 3.5 gives "03.5000000".
                valor = number.ToString("00.0000000");
            }
            else
                if (formato == "9.2")
                {
                    // Nine integer digits and two decimals: for example 1234.5 gives
                    // "000001234.50". A value of a billion or more shows extra integer digits, and
                    // a negative value gets a leading minus sign, so the field is then wider than
                    // twelve characters.
                    valor = number.ToString("000000000.00");
                }
                else
                    if (formato == "10")
                    {
                        valor = number.ToString("          ");
                    }
                    else
                    {
                        valor = number.ToString("ERROR");
                    }

            return valor;
        }

        /// <summary>
        /// Hides the progress label until a run starts, and fills the month list before the user
        /// can pick a month.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            lblproceso.Visible = false;
            cargaMeses();
        }

        /// <summary>
        /// Returns the month names of the given culture. For a Gregorian calendar the array has 13
        /// entries, and the last one is empty.
        /// </summary>
        string[] GetMonths(string culture)
        {
            DateTimeFormatInfo info = new CultureInfo(culture).DateTimeFormat;
            return info.MonthNames;
        }

        /// <summary>
        /// Fills comboBox1 with the es-PE month names in title case, January first. The handlers
        /// can then take the month number as SelectedIndex + 1.
        /// </summary>
        private void cargaMeses()
        {
            string[] meses = GetMonths("es-PE");
            string[] lm = new string[12];

            for (int i = 0; i <= meses.Length - 1; i++)
            {
                // Skips the empty thirteenth name. lm has only twelve slots, so writing lm[12]
                // would throw IndexOutOfRangeException.
                if (meses[i] != "")
                {
                    // For example, "enero" becomes "Enero".
                    lm[i] = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(meses[i]);
                }
            }

            comboBox1.DataSource = lm;
        }

        /// <summary>
        /// Generates the text-file version of the sales or collections report for the chosen month.
        /// Nothing runs unless one report option is checked and the year box has at least four
        /// characters. The detailed option has no text version, and rbtDetallado_CheckedChanged
        /// disables this button while that option is selected.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                int ind = 0;
                // ind becomes 1 when no report option is selected, and that value blocks the run
                // below.
                if (!rbtDetallado.Checked && !rdventas.Checked && !rdcobranzas.Checked)
                {
                    ind = 1;
                }

                // Only emptiness and length are checked here. A year that is not a number makes
                // the date conversion throw, and the catch shows "ERROR".
                if (txtaño.Text != "" && txtaño.TextLength >= 4 && ind != 1)
                {
                    string año = txtaño.Text;
                    // comboBox1 runs from January to December, so index 2 becomes month "3".
                    string mes = (comboBox1.SelectedIndex + 1).ToString();

                    // The date is built as day/month/year text and parsed with the current
                    // culture. It reads as the first of the chosen month where that culture puts
                    // the day first. For example, March 2016 gives "01/3/2016".
                    string fechainicio = "01/" + mes + "/" + año;
                    DateTime desde = Convert.ToDateTime(fechainicio);
                    DateTime hasta;

                    // hasta is the last day of the month, taken as the first of the next month
                    // minus one day. For March 2016, new DateTime(2016, 4, 1) minus one day is 31
                    // March 2016. December cannot use month 13, so it takes January 1 of the next
                    // year: December 2016 ends on 31 December 2016.
                    if (desde.Month + 1 < 13)
                    {
                        hasta = new DateTime(desde.Year, desde.Month + 1, 1).AddDays(-1);
                    }
                    else
                    {
                        hasta = new DateTime((desde.Year + 1), 1, 1).AddDays(-1);
                    }

                    // Sales report: exportaBoletas loads the ticket totals into dato2 and writes
                    // vtassbr.txt, and the writer loads the invoices itself.
                    if (rdventas.Checked)
                    {
                        // Every run gets fresh tables. DataTable.Load adds to the rows a table
                        // already holds, so reusing the tables would carry rows from an earlier
                        // run into the output.
                        dato = new DataTable();
                        dato2 = new DataTable();
                        dato3 = new DataTable();
                        dato4 = new DataTable();
                        dv1 = new DataView();
                        dv_FACTURA = new DataView();
                        DT_VENTAS = new DataTable();
                        // The label is shown before the export, which blocks until it finishes,
                        // and is hidden again on both outcomes.
                        lblproceso.Visible = true;
                        // excel = 0 selects the fixed-width text writers. The path always ends in
                        // a backslash, so exportaBoletas never takes its empty-path branch from
                        // here.
                        if (exportaBoletas(desde, hasta, lblRuta.Text + "\\", 0))
                        {
                            lblproceso.Visible = false;
                            MessageBox.Show("SE GENERO SIN ERRORES.");
                        }
                        else
                        {
                            lblproceso.Visible = false;
                            MessageBox.Show("NO SE GENERO EL ARCHIVO");
                        }
                    }
                    else
                        if (rdcobranzas.Checked)
                        {
                            dato = new DataTable();
                            dato2 = new DataTable();
                            dato3 = new DataTable();
                            dato4 = new DataTable();
                            dv1 = new DataView();
                            dv_FACTURA = new DataView();
                            DT_VENTAS = new DataTable();
                            lblproceso.Visible = true;
                            // Text version of the collections report: List_Cob1 loads dato and
                            // then calls generaArchivoCobranzas.
                            if (List_Cob1(desde, hasta, lblRuta.Text + "\\", 0))
                            {
                                lblproceso.Visible = false;
                                MessageBox.Show("SE GENERO SIN ERRORES.");
                            }
                            else
                            {
                                lblproceso.Visible = false;
                                MessageBox.Show("NO SE GENERO EL ARCHIVO");
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes the branches, such as a failed date conversion, ends
                // here with a generic message.
                MessageBox.Show("ERROR");
            }
        }

        /// <summary>
        /// Generates the Excel version of the chosen report. The checks and the date range are the
        /// same as in button2_Click. The detailed option is handled here as well, because that
        /// report exists only as a workbook.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                int ind = 0;
                if (!rbtDetallado.Checked && !rdventas.Checked && !rdcobranzas.Checked)
                {
                    ind = 1;
                }

                if (txtaño.Text != "" && txtaño.TextLength >= 4 && ind != 1)
                {
                    string año = txtaño.Text;
                    string mes = (comboBox1.SelectedIndex + 1).ToString();

                    string fechainicio = "01/" + mes + "/" + año;
                    DateTime desdeFecha = Convert.ToDateTime(fechainicio);
                    DateTime hastaFecha;

                    // Same last-day rule as button2_Click: February 2016 ends on new
                    // DateTime(2016, 3, 1) minus one day, which is the 29th.
                    if (desdeFecha.Month + 1 < 13)
                    {
                        hastaFecha = new DateTime(desdeFecha.Year, desdeFecha.Month + 1, 1).AddDays(-1);
                    }
                    else
                    {
                        hastaFecha = new DateTime((desdeFecha.Year + 1), 1, 1).AddDays(-1);
                    }

                    // Sales workbook: exportaBoletas loads dato2 and, with excel set to 1, hands
                    // over to generaArchivoVentasExcel.
                    if (rdventas.Checked)
                    {
                        dato = new DataTable();
                        dato2 = new DataTable();
                        dato3 = new DataTable();
                        dato4 = new DataTable();
                        dv1 = new DataView();
                        dv_FACTURA = new DataView();
                        DT_VENTAS = new DataTable();
                        lblproceso.Visible = true;
                        if (exportaBoletas(desdeFecha, hastaFecha, lblRuta.Text + "\\", 1))
                        {
                            lblproceso.Visible = false;
                            MessageBox.Show("SE GENERO SIN ERRORES.");
                        }
                        else
                        {
                            lblproceso.Visible = false;
                            MessageBox.Show("NO SE GENERO EL ARCHIVO");
                        }
                    }
                    else
                        if (rdcobranzas.Checked)
                        {
                            lblproceso.Visible = true;
                            dato = new DataTable();
                            dato2 = new DataTable();
                            dato3 = new DataTable();
                            dato4 = new DataTable();
                            dv1 = new DataView();
                            dv_FACTURA = new DataView();
                            DT_VENTAS = new DataTable();
                            // List_Cob1 loads dato. generaArchivoCobranzasExcel then loads the
                            // card, ticket and invoice tables before it writes the workbook.
                            if (List_Cob1(desdeFecha, hastaFecha, lblRuta.Text + "\\", 1))
                            {
                                lblproceso.Visible = false;
                                MessageBox.Show("SE GENERO SIN ERRORES.");
                            }
                            else
                            {
                                lblproceso.Visible = false;
                                MessageBox.Show("NO SE GENERO EL ARCHIVO");
                            }
                        }
                        else
                            if (rbtDetallado.Checked)
                            {
                                lblproceso.Visible = true;
                                dato = new DataTable();
                                dato2 = new DataTable();
                                dato3 = new DataTable();
                                dato4 = new DataTable();
                                dv1 = new DataView();
                                dv_FACTURA = new DataView();
                                DT_VENTAS = new DataTable();
                                // The detailed report exists only as an Excel export: the rows are
                                // handed to ExportarRegistroVentasExcel.
                                if (List_RegistroVentas(desdeFecha, hastaFecha))
                                {
                                    lblproceso.Visible = false;
                                    MessageBox.Show("SE GENERO SIN ERRORES.");
                                }
                                else
                                {
                                    lblproceso.Visible = false;
                                    MessageBox.Show("NO SE GENERO EL ARCHIVO");
                                }
                            }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR");
            }
        }

        /// <summary>
        /// Loads the invoice result set of List_FacturasxPtoVtaEfectivo for the range. When ind is
        /// "1" the rows go into dato for the sales report, and for any other value into dato4 for
        /// the collections report. It returns false on any exception and drops the exception, so
        /// the caller only learns that the load failed.
        /// </summary>
        private bool exporta(DateTime desde, DateTime hasta, string ind)
        {
            try
            {
                using (SqlConnection CONEXION_SQL = new SqlConnection(Connection.connectionString()))
                {
                    string NomProcedimiento = "List_FacturasxPtoVtaEfectivo";
                    SqlCommand COMMAND_SQL = new SqlCommand(NomProcedimiento, CONEXION_SQL);
                    COMMAND_SQL.CommandType = CommandType.StoredProcedure;
                    // The timeout is in seconds. This call allows 50000, ten times the 5000 used
                    // by the other procedures.
                    COMMAND_SQL.CommandTimeout = 50000;
                    // The dates are passed as text in year/month/day order. In a custom date
                    // format the "/" is replaced by the current culture's date separator.
                    SqlParameter[] param = { 
                                                    new SqlParameter("@DESDE",desde.ToString("yyyy/MM/dd")),
                                                    new SqlParameter("@HASTA",hasta.ToString("yyyy/MM/dd"))
                                                };
                    COMMAND_SQL.Parameters.AddRange(param);
                    CONEXION_SQL.Open();
                    // Load reads the whole result set into the table before the using block closes
                    // the connection.
                    SqlDataReader lector = COMMAND_SQL.ExecuteReader();
                    if (ind == "1")
                    {
                        dato.Load(lector);
                    }
                    else
                    {
                        dato4.Load(lector);
                    }
                    // True only means the load finished; an empty result set still returns true.
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs List_RegistroVentas for the range, loads the rows into DT_VENTAS and writes them to
        /// registroventas.xlsx. Any failure returns false, including the exception that the Excel
        /// export rethrows.
        /// </summary>
        private bool List_RegistroVentas(DateTime desde, DateTime hasta)
        {
            try
            {
                using (SqlConnection CONEXION_SQL = new SqlConnection(Connection.connectionString()))
                {
                    string NomProcedimiento = "List_RegistroVentas";
                    SqlCommand COMMAND_SQL = new SqlCommand(NomProcedimiento, CONEXION_SQL);
                    COMMAND_SQL.CommandType = CommandType.StoredProcedure;
                    COMMAND_SQL.CommandTimeout = 5000;
                    SqlParameter[] param = { 

                                                    new SqlParameter("@DESDE",desde.ToString("yyyy/MM/dd")),
                                                    new SqlParameter("@HASTA",hasta.ToString("yyyy/MM/dd"))
                                                };
                    COMMAND_SQL.Parameters.AddRange(param);
                    CONEXION_SQL.Open();
                    SqlDataReader lector = COMMAND_SQL.ExecuteReader();
                    // DT_VENTAS must have been replaced by button3_Click before this call. If it
                    // were still null, Load would throw and the method would return false.
                    DT_VENTAS.Load(lector);
                    ExportarRegistroVentasExcel(DT_VENTAS);
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the ticket totals per point of sale from List_TotalBoletasxPtoVtaEfectivo. With a
        /// non-empty ruta it loads dato2, writes the sales report and returns the writer's result:
        /// excel 1 gives the workbook, any other value the text file. With an empty ruta it only
        /// loads dato3 for the collections writers. Every exception, including one rethrown by a
        /// writer, makes it return false.
        /// </summary>
        private bool exportaBoletas(DateTime desde, DateTime hasta, string ruta, int excel)
        {
            try
            {
                using (SqlConnection CONEXION_SQL = new SqlConnection(Connection.connectionString()))
                {
                    string NomProcedimiento = "List_TotalBoletasxPtoVtaEfectivo";
                    SqlCommand COMMAND_SQL = new SqlCommand(NomProcedimiento, CONEXION_SQL);
                    COMMAND_SQL.CommandType = CommandType.StoredProcedure;
                    COMMAND_SQL.CommandTimeout = 5000;
                    SqlParameter[] param = { 

                                                    new SqlParameter("@DESDE",desde.ToString("yyyy/MM/dd")),
                                                    new SqlParameter("@HASTA",hasta.ToString("yyyy/MM/dd"))
                                                };
                    COMMAND_SQL.Parameters.AddRange(param);
                    CONEXION_SQL.Open();
                    SqlDataReader lector = COMMAND_SQL.ExecuteReader();
                    // The empty path is the only switch between the two uses. Callers that pass a
                    // folder always append a backslash, so their path is never empty.
                    if (ruta != "")
                    {
                        dato2.Load(lector);
                        if (excel == 1)
                        {
                            return generaArchivoVentasExcel(ruta, desde, hasta);
                        }
                        else
                        {
                            return generaArchivoVentas(ruta, desde, hasta);
                        }
                    }
                    else
                    {
                        dato3.Load(lector);
                        return true;
                    }

                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the collection rows of List_Cob1 into dato, then hands over to the text writer
        /// when excel is anything but 1, or to the workbook writer when it is 1. The writers read
        /// dato and load the other tables themselves. Any exception returns false.
        /// </summary>
        private bool List_Cob1(DateTime desde, DateTime hasta, string ruta, int excel)
        {
            try
            {
                using (SqlConnection CONEXION_SQL = new SqlConnection(Connection.connectionString()))
                {
                    string NomProcedimiento = "List_Cob1";
                    SqlCommand COMMAND_SQL = new SqlCommand(NomProcedimiento, CONEXION_SQL);
                    COMMAND_SQL.CommandType = CommandType.StoredProcedure;
                    COMMAND_SQL.CommandTimeout = 5000;
                    SqlParameter[] param = { 
                                                    new SqlParameter("@DESDE",desde.ToString("yyyy/MM/dd")),
                                                    new SqlParameter("@HASTA",hasta.ToString("yyyy/MM/dd"))
                                                };
                    COMMAND_SQL.Parameters.AddRange(param);
                    CONEXION_SQL.Open();
                    SqlDataReader lector = COMMAND_SQL.ExecuteReader();
                    // dato must be loaded before either writer runs, because both writers start
                    // from its rows.
                    dato.Load(lector);
                    if (excel == 1)
                    {
                        return generaArchivoCobranzasExcel(ruta, desde, hasta);
                    }
                    else
                    {
                        return generaArchivoCobranzas(ruta, desde, hasta);
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the card-payment rows of List_Cob2_Tarjeta into dato2 for the collections report.
        /// The text writer or the Excel writer calls it once per collections run.
        /// </summary>
        private bool List_Cob2_Tarjeta(DateTime desde, DateTime hasta)
        {
            try
            {
                using (SqlConnection CONEXION_SQL = new SqlConnection(Connection.connectionString()))
                {
                    string NomProcedimiento = "List_Cob2_Tarjeta";
                    SqlCommand COMMAND_SQL = new SqlCommand(NomProcedimiento, CONEXION_SQL);
                    COMMAND_SQL.CommandType = CommandType.StoredProcedure;
                    COMMAND_SQL.CommandTimeout = 5000;
                    SqlParameter[] param = { 

                                                    new SqlParameter("@DESDE",desde.ToString("yyyy/MM/dd")),
                                                    new SqlParameter("@HASTA",hasta.ToString("yyyy/MM/dd"))
                                                };
                    COMMAND_SQL.Parameters.AddRange(param);
                    CONEXION_SQL.Open();
                    SqlDataReader lector = COMMAND_SQL.ExecuteReader();
                    dato2.Load(lector);
                    // Returns true even when no card rows exist for the month.
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes vtassbr.txt. For each point of sale PTOVTA01 to PTOVTA03 in turn, it writes first
        /// the ticket totals from dato2 and then the invoices from dato. Each document becomes
        /// fixed-width accounting lines: account 12121 debit, 40111 tax credit and 70118 net
        /// credit. One counter numbers every document across all points and both kinds. dato2 must
        /// be loaded before the call, and an exception is shown and rethrown.
        /// </summary>
        private bool generaArchivoVentas(string ruta, DateTime desdeg, DateTime hastag)
        {
            // The file name is fixed, and an earlier vtassbr.txt in the folder is deleted and
            // replaced. A folder that does not exist makes the StreamWriter throw, so the run is
            // reported as failed.
            StringBuilder fileName = new StringBuilder("vtassbr");
            fileName.Append(".txt");
            String dtm = "";
            StreamWriter writeArchivo = null;

            try
            {
                if (File.Exists(ruta + fileName))
                {
                    File.Delete(ruta + fileName);
                }
                //se crea el archivo
                writeArchivo = new StreamWriter(ruta + fileName);
                // i numbers the documents across the whole file, and w is its five-digit
                // zero-padded form: for example, i = 7 gives "00007".
                int i = 0;
                string w = "";
                // o selects the point of sale. The same value picks the dato2 filter, the series
                // prefix of the ticket numbers and the dato filter further down.
                for (int o = 1; o <= 3; o++)
                {
                    DataView desData;
                    desData = new DataView(dato2);
                    if (o == 1)
                    {
                        // A like pattern without wildcards matches only the exact point code.
                        desData.RowFilter = "salespoint like 'PTOVTA01'";
                    }
                    else
                        if (o == 2)
                        {
                            desData.RowFilter = "salespoint like 'PTOVTA02'";
                        }
                        else
                            if (o == 3)
                            {
                                desData.RowFilter = "salespoint like 'PTOVTA03'";
                            }

                    // ToTable copies only the filtered rows, so a point of sale with no tickets
                    // writes no lines.
                    foreach (DataRow row in desData.ToTable().Rows)
                    {
                        // Each ticket row takes one number, and its three lines share that number.
                        i++; w = i.ToString().PadLeft(5).Replace(" ", "0");

                        // k picks the line: 1 is the 12121 debit with DEBE, 2 is the 40111 credit
                        // with IGV, and 3 is the 70118 credit with NETO. Each line puts zeros in
                        // the other of its two amount columns.
                        for (int k = 1; k <= 3; k++)
                        {
                            StringBuilder regCabecera = new StringBuilder();
                            // Each line starts with the T value, the document number w and the
                            // date.
                            dtm = Convert.ToString(row["T"]);
                            regCabecera.Append(dtm);
                            dtm = w;
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["FECHA"]);
                            // FECHA is turned into text, parsed back with the current culture and
                            // written as dd/MM/yy: for example, 5 March 2016 becomes "05/03/16".
                            DateTime fecha = Convert.ToDateTime(dtm);
                            dtm = fecha.ToString("dd/MM/yy");
                            regCabecera.Append(dtm);
                            if (k == 1)
                            {
                                // Account codes take a ten-character field; 12121 is followed by
                                // five spaces.
                                regCabecera.Append("12121     ");
                                dtm = Convert.ToString(row["DEBE"]);
                                // DEBE goes in the first of the two 12-character amount columns,
                                // and the second column is zero.
                                dtm = _FormatoNumero(dtm, "9.2");
                                regCabecera.Append(dtm);
                                regCabecera.Append("000000000.00");
                            }
                            else
                            {
                                if (k == 2)
                                {
                                    regCabecera.Append("40111     ");
                                    regCabecera.Append("000000000.00");
                                    dtm = Convert.ToString(row["IGV"]);
                                    dtm = _FormatoNumero(dtm, "9.2");
                                    regCabecera.Append(dtm);
                                }
                                else
                                {
                                    if (k == 3)
                                    {
                                        regCabecera.Append("70118     ");
                                        regCabecera.Append("000000000.00");
                                        dtm = Convert.ToString(row["NETO"]);
                                        dtm = _FormatoNumero(dtm, "9.2");
                                        regCabecera.Append(dtm);
                                    }
                                }
                            }

                            dtm = Convert.ToString(row["MONEDA"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["TC"]);
                            // Exchange rate in the 2.7 layout: for example, 3.35 gives
                            // "03.3500000".
                            dtm = _FormatoNumero(dtm, "2.7");
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["DOC"]);
                            regCabecera.Append(dtm);

                            // Ticket numbers get the series of their point of sale: 001- for
                            // PTOVTA01, 003- for PTOVTA02 and 005- for PTOVTA03. The result is
                            // then padded to 40 characters, so 123 at PTOVTA02 is written as
                            // "003-123" followed by spaces.
                            dtm = Convert.ToString(row["NUMERO"]);
                            if (o == 1)
                            {
                                dtm = "001-" + dtm;
                            }
                            if (o == 2)
                            {
                                dtm = "003-" + dtm;
                            }
                            if (o == 3)
                            {
                                dtm = "005-" + dtm;
                            }

                            regCabecera.Append(dtm.PadRight(40));
                            dtm = Convert.ToString(row["FECHAD"]);
                            // A null FECHAD or FECHAV becomes an empty string, which
                            // Convert.ToDateTime cannot parse, and the exception ends the whole
                            // file.
                            DateTime fechaD = Convert.ToDateTime(dtm);
                            dtm = fechaD.ToString("dd/MM/yy");
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["FECHAV"]);
                            DateTime fechaV = Convert.ToDateTime(dtm);
                            dtm = fechaV.ToString("dd/MM/yy");
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["CODIGO"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["CC"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["FE"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["PRE"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["MPAGO"]);
                            regCabecera.Append(dtm);
                            // GLOSA, like RS, is padded to 60 characters. PadRight does not cut
                            // longer text, so a longer value pushes every later field to the
                            // right.
                            dtm = Convert.ToString(row["GLOSA"]).PadRight(60);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RNUMERO"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RTDOC"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RFECHA"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["SNUMERO"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["SFECHA"]);
                            regCabecera.Append(dtm);

                            // Only the tax line has the "V" marker, followed by NETO and IGV, each
                            // with zero amounts after it. The other two lines put a space in that
                            // position and only zeros after it.
                            if (k == 2)
                            {
                                regCabecera.Append("V");
                                dtm = Convert.ToString(row["NETO"]);
                                dtm = _FormatoNumero(dtm, "9.2");
                                regCabecera.Append(dtm + "000000000.00000000000.00000000000.00");
                                dtm = Convert.ToString(row["IGV"]);
                                dtm = _FormatoNumero(dtm, "9.2");
                                regCabecera.Append(dtm + "000000000.00000000000.00000000000.00000000000.00");
                            }
                            else
                            {
                                regCabecera.Append(" 000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00");
                            }

                            dtm = Convert.ToString(row["RUC"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["TIPO"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RS"]).PadRight(60);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["APE1"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["APE2"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["NOMBRE"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["TDOCI"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RNUMDES"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RCODTASA"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RINDRET"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RMONTO"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["RIGV"]);
                            regCabecera.Append(dtm);

                            // One line per k, written from the StringBuilder's text.
                            writeArchivo.WriteLine(regCabecera);
                        }
                    }

                // The invoices are loaded into dato only on the first point-of-sale pass, and the
                // rows for all three points are then filtered from that single load. This has to
                // precede the invoice loop below. If the load fails, no file is reported as
                // generated.
                if (o == 1 && !exporta(desdeg, hastag, "1"))
                {
                    return false;
                }

                // The invoices of the current point of sale, taken from the single load into dato.
                DataView desData1;
                desData1 = new DataView(dato);
                if (o == 1)
                {
                    desData1.RowFilter = "salespoint like 'PTOVTA01'";
                }
                else
                    if (o == 2)
                    {
                        desData1.RowFilter = "salespoint like 'PTOVTA02'";
                    }
                    else
                        if (o == 3)
                        {
                            desData1.RowFilter = "salespoint like 'PTOVTA03'";
                        }
                // As with tickets, a point of sale with no invoices writes no lines.
                foreach (DataRow row in desData1.ToTable().Rows)
                {
                    // Invoices continue the same counter after the tickets of the same point of
                    // sale, so numbering never restarts inside the file.
                    i++; w = i.ToString().PadLeft(5).Replace(" ", "0");
                    int indicador = 0;

                    // An RUC of eleven zeros marks a voided invoice. Its amounts become zero, its
                    // customer code and RUC fields become a fixed zero string, its texts say it is
                    // voided, and only two lines are written.
                    if (row["RUC"].ToString().Trim() == "00000000000")
                    {
                        indicador = 1;
                    }

                    for (int k = 1; k <= 3; k++)
                    {
                        StringBuilder regCabecera = new StringBuilder();
                        dtm = Convert.ToString(row["T"]);
                        regCabecera.Append(dtm);
                        dtm = w;
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["FECHA"]);
                        DateTime fecha = Convert.ToDateTime(dtm);
                        dtm = fecha.ToString("dd/MM/yy");
                        regCabecera.Append(dtm);
                        if (k == 1)
                        {
                            regCabecera.Append("12121     ");
                            // A voided invoice writes zero instead of DEBE in the debit column.
                            if (indicador == 1)
                            {
                                regCabecera.Append("000000000.00");
                            }
                            else
                            {
                                dtm = Convert.ToString(row["DEBE"]);
                                dtm = _FormatoNumero(dtm, "9.2");
                                regCabecera.Append(dtm);
                            }
                            regCabecera.Append("000000000.00");
                        }
                        else
                        {
                            if (k == 2)
                            {
                                regCabecera.Append("40111     ");

                                // For a voided invoice both amount columns of the tax line are
                                // zero.
                                if (indicador == 1)
                                {
                                    regCabecera.Append("000000000.00000000000.00");
                                }
                                else
                                {
                                    regCabecera.Append("000000000.00");
                                    dtm = Convert.ToString(row["IGV"]);
                                    dtm = _FormatoNumero(dtm, "9.2");
                                    regCabecera.Append(dtm);
                                }
                            }
                            else
                            {
                                if (k == 3)
                                {
                                    regCabecera.Append("70118     ");
                                    regCabecera.Append("000000000.00");
                                    dtm = Convert.ToString(row["NETO"]);
                                    dtm = _FormatoNumero(dtm, "9.2");
                                    regCabecera.Append(dtm);
                                }
                            }
                        }

                        dtm = Convert.ToString(row["MONEDA"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["TC"]);
                        dtm = _FormatoNumero(dtm, "2.7");
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["DOC"]);
                        regCabecera.Append(dtm);
                        // Invoice numbers are written as stored, with no series prefix, padded to
                        // 40 characters.
                        dtm = Convert.ToString(row["NUMERO"]).PadRight(40);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["FECHAD"]);
                        DateTime fechaD = Convert.ToDateTime(dtm);
                        dtm = fechaD.ToString("dd/MM/yy");
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["FECHAV"]);
                        DateTime fechaV = Convert.ToDateTime(dtm);
                        dtm = fechaV.ToString("dd/MM/yy");
                        regCabecera.Append(dtm);
                        // The customer code takes a 15-character field. A voided invoice gets
                        // eleven zeros and four spaces there.
                        if (indicador == 1)
                        {
                            regCabecera.Append("00000000000    ");
                        }
                        else
                        {
                            dtm = Convert.ToString(row["CODIGO"]).PadRight(15);
                            regCabecera.Append(dtm);
                        }
                        dtm = Convert.ToString(row["CC"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["FE"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["PRE"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["MPAGO"]);
                        regCabecera.Append(dtm);

                        // The description says the invoice is voided; other invoices use GLOSA.
                        if (indicador == 1)
                        {
                            dtm = "Comprobante Anulado".PadRight(60);
                        }
                        else
                        {
                            dtm = Convert.ToString(row["GLOSA"]).PadRight(60);
                        }
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RNUMERO"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RTDOC"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RFECHA"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["SNUMERO"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["SFECHA"]);
                        regCabecera.Append(dtm);

                        if (k == 2)
                        {
                            regCabecera.Append("V");

                            // A voided invoice keeps the "V" marker, but every amount after it is
                            // zero.
                            if (indicador == 1)
                            {
                                regCabecera.Append("000000000.00000000000.00000000000.00000000000.00");
                                regCabecera.Append("000000000.00000000000.00000000000.00000000000.00000000000.00");
                            }
                            else
                            {
                                dtm = Convert.ToString(row["NETO"]);
                                dtm = _FormatoNumero(dtm, "9.2");
                                regCabecera.Append(dtm + "000000000.00000000000.00000000000.00");
                                dtm = Convert.ToString(row["IGV"]);
                                dtm = _FormatoNumero(dtm, "9.2");
                                regCabecera.Append(dtm + "000000000.00000000000.00000000000.00000000000.00");
                            }
                        }
                        else
                        {
                            regCabecera.Append(" 000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00");
                        }

                        if (indicador == 1)
                        {
                            regCabecera.Append("00000000000    ");
                        }
                        else
                        {
                            dtm = Convert.ToString(row["RUC"]).PadRight(15);
                            regCabecera.Append(dtm);
                        }
                        dtm = Convert.ToString(row["TIPO"]);
                        regCabecera.Append(dtm);
                        // The name fields take one of three forms. A voided invoice gets a fixed
                        // text and then APE1, APE2 and NOMBRE as stored. An RUC starting with "10"
                        // gets the split form below. Any other RUC keeps RS and the stored names.
                        // An RUC shorter than two characters after trimming makes Substring throw,
                        // and that ends the file.
                        if (indicador == 1)
                        {
                            dtm = "COMPROBANTE ANULADO".PadRight(60);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["APE1"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["APE2"]);
                            regCabecera.Append(dtm);
                            dtm = Convert.ToString(row["NOMBRE"]);
                            regCabecera.Append(dtm);
                        }
                        else
                            if ("10" == Convert.ToString(row["RUC"]).Trim().Substring(0, 2))
                            {
                                // The trimmed RS fills the 60-character field. It is then split on
                                // single spaces into three 20-character fields, in the order
                                // second word, third word, first word. For example, "AAA BBB CCC"
                                // gives "BBB", "CCC" and "AAA", each padded. Missing words, and
                                // the empty pieces that double spaces produce, give blanks. A
                                // fourth word and any after it are dropped.
                                dtm = Convert.ToString(row["RS"]).Trim().PadRight(60);
                                regCabecera.Append(dtm);

                                String ban = Convert.ToString(row["RS"]).Trim();
                                String[] words = ban.Split(' ');
                                if (words.Length >= 2)
                                {
                                    dtm = words[1] == "" ? "".PadRight(20) : words[1].PadRight(20);
                                    regCabecera.Append(dtm);
                                }
                                else
                                {
                                    regCabecera.Append("".PadRight(20));
                                }
                                if (words.Length >= 3)
                                {
                                    dtm = words[2] == "" ? "".PadRight(20) : words[2].PadRight(20);
                                    regCabecera.Append(dtm);
                                }
                                else
                                {
                                    regCabecera.Append("".PadRight(20));
                                }

                                if (words.Length >= 1)
                                {
                                    dtm = words[0] == "" ? "".PadRight(20) : words[0].PadRight(20);
                                    regCabecera.Append(dtm);
                                }
                                else
                                {
                                    regCabecera.Append("".PadRight(20));
                                }
                            }
                            else
                            {
                                // Customers whose RUC does not start with "10" keep RS and the
                                // separate name columns as stored.
                                dtm = Convert.ToString(row["RS"]).PadRight(60);
                                regCabecera.Append(dtm);
                                dtm = Convert.ToString(row["APE1"]);
                                regCabecera.Append(dtm);
                                dtm = Convert.ToString(row["APE2"]);
                                regCabecera.Append(dtm);
                                dtm = Convert.ToString(row["NOMBRE"]);
                                regCabecera.Append(dtm);
                            }

                        dtm = Convert.ToString(row["TDOCI"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RNUMDES"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RCODTASA"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RINDRET"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RMONTO"]);
                        regCabecera.Append(dtm);
                        dtm = Convert.ToString(row["RIGV"]);
                        regCabecera.Append(dtm);

                        writeArchivo.WriteLine(regCabecera);

                        // After the tax line of a voided invoice, k is moved to 3, and the loop's
                        // own increment then takes it to 4, which ends the loop. So k runs 1, 2
                        // and exits, and no 70118 line is written.
                        if (k == 2 && indicador == 1)
                        {
                            k++;
                        }
                    }
                }

            }
            // Closing here flushes the file before success is reported. The finally block closes
            // it again, which has no further effect on a closed writer.
            writeArchivo.Close();
            return true;

            }
            catch (Exception e)
            {
                // The message is shown and the exception rethrown. exportaBoletas or List_Cob1
                // catches it and returns false, so the user then also sees "NO SE GENERO EL
                // ARCHIVO".
                MessageBox.Show(e.Message); throw e;

            }
            finally
            {
                // Also closes the writer when an exception is rethrown, so the partly written file
                // is released.
                if (writeArchivo != null)
                {
                    writeArchivo.Close();
                }
            }
        }

        /// <summary>
        /// Writes cbsbr.txt as one block per row of dato, the collection rows from List_Cob1. Each
        /// block holds that row's 1011 debit line, then the card lines of the matching day from
        /// dato2. After them come, per point of sale, that day's ticket totals from dato3 and its
        /// non-voided invoices from dato4, all numbered with the row's counter. The three extra
        /// tables are loaded while the first row is handled, before their first filter.
        /// </summary>
        private bool generaArchivoCobranzas(string ruta, DateTime desdeg, DateTime hastag)
        {


            StringBuilder fileName = new StringBuilder("cbsbr");
            fileName.Append(".txt");
            String dtm = "";
            StreamWriter writeArchivo = null;

            try
            {
                if (File.Exists(ruta + fileName))
                {
                    File.Delete(ruta + fileName);
                }
                //se crea el archivo
                writeArchivo = new StreamWriter(ruta + fileName);
                // i is the row number and also the day of the month used in the filters below. The
                // first row is matched with day 01 and the fifth with day 05, in the order
                // List_Cob1 returns the rows.
                int i = 0;

                foreach (DataRow row in dato.Rows)
                {
                    i++;
                    // Every line of the block, including the card, ticket and invoice lines,
                    // carries this number.
                    string w = i.ToString().PadLeft(5).Replace(" ", "0");

                    StringBuilder regCabecera = new StringBuilder();
                    dtm = Convert.ToString(row["T"]);
                    regCabecera.Append(dtm);
                    dtm = w;
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["FECHA"]);
                    DateTime fecha = Convert.ToDateTime(dtm);
                    dtm = fecha.ToString("dd/MM/yy");
                    regCabecera.Append(dtm);
                    // The collection line debits account 1011 with DEBE, and its credit column is
                    // zero.
                    regCabecera.Append("1011      ");
                    dtm = Convert.ToString(row["DEBE"]);
                    dtm = _FormatoNumero(dtm, "9.2");
                    regCabecera.Append(dtm);
                    regCabecera.Append("000000000.00");
                    dtm = Convert.ToString(row["MONEDA"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["TC"]);
                    dtm = _FormatoNumero(dtm, "2.7");
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["DOC"]);
                    regCabecera.Append(dtm);
                    // The document number field is 40 blanks on the collection line.
                    dtm = "".PadRight(40);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["FECHAD"]);
                    DateTime fechaD = Convert.ToDateTime(dtm);
                    dtm = fechaD.ToString("dd/MM/yy");
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["FECHAV"]);
                    DateTime fechaV = Convert.ToDateTime(dtm);
                    dtm = fechaV.ToString("dd/MM/yy");
                    regCabecera.Append(dtm);
                    // Fifteen blanks take the place of the customer code.
                    regCabecera.Append("               ");
                    dtm = Convert.ToString(row["CC"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["FE"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["PRE"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["MPAGO"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["GLOSA"]).PadRight(60);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RNUMERO"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RTDOC"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RFECHA"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["SNUMERO"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["SFECHA"]);
                    regCabecera.Append(dtm);
                    regCabecera.Append(" 000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00");

                    // Fifteen blanks take the place of the RUC.
                    regCabecera.Append("               ");
                    dtm = Convert.ToString(row["TIPO"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RS"]).PadRight(60);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["APE1"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["APE2"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["NOMBRE"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["TDOCI"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RNUMDES"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RCODTASA"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RINDRET"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RMONTO"]);
                    regCabecera.Append(dtm);
                    dtm = Convert.ToString(row["RIGV"]);
                    regCabecera.Append(dtm);

                    writeArchivo.WriteLine(regCabecera);

                    // Card rows are loaded once, while the first row is handled and before the
                    // first dato2 filter. A failed load stops the file with false.
                    if (i == 1 && !List_Cob2_Tarjeta(desdeg, hastag))
                    {
                        return false;
                    }

                    DataView desData;
                    desData = new DataView(dato2);
                    // The day filter puts the year first: for March 2016 and i = 5 it is
                    // '2016/03/05'.
                    string filtro = "'" + desdeg.Year + "/" + desdeg.Month.ToString().PadLeft(2).Replace(" ", "0") + "/" + i.ToString().PadLeft(2).Replace(" ", "0") + "'";
                    desData.RowFilter = "FECHA =  " + filtro;
                    // Each card row of that day becomes one debit line on the account given in
                    // CUENTA, sharing the number w of its collection row.
                    foreach (DataRow rtarjeta in desData.ToTable().Rows)
                    {
                        StringBuilder regTarjeta = new StringBuilder();
                        dtm = Convert.ToString(rtarjeta["T"]);
                        regTarjeta.Append(dtm);
                        dtm = w;
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["FECHA"]);
                        fecha = Convert.ToDateTime(dtm);
                        dtm = fecha.ToString("dd/MM/yy");
                        regTarjeta.Append(dtm);
                        // CUENTA fills the ten-character account field.
                        dtm = Convert.ToString(rtarjeta["CUENTA"]).PadRight(10);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["DEBE"]);
                        dtm = _FormatoNumero(dtm, "9.2");
                        regTarjeta.Append(dtm);
                        regTarjeta.Append("000000000.00");
                        dtm = Convert.ToString(rtarjeta["MONEDA"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["TC"]);
                        dtm = _FormatoNumero(dtm, "2.7");
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["DOC"]);
                        regTarjeta.Append(dtm);

                        dtm = Convert.ToString(rtarjeta["NUMERO"]).PadRight(40);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["FECHAD"]);
                        fechaD = Convert.ToDateTime(dtm);
                        dtm = fechaD.ToString("dd/MM/yy");
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["FECHAV"]);
                        fechaV = Convert.ToDateTime(dtm);
                        dtm = fechaV.ToString("dd/MM/yy");
                        regTarjeta.Append(dtm);
                        // CODIGO and RUC are trimmed before being padded to 15 characters.
                        dtm = Convert.ToString(rtarjeta["CODIGO"]).Trim().PadRight(15);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["CC"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["FE"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["PRE"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["MPAGO"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["GLOSA"]).PadRight(60);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RNUMERO"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RTDOC"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RFECHA"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["SNUMERO"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["SFECHA"]);
                        regTarjeta.Append(dtm);
                        regTarjeta.Append(" 000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00");
                        dtm = Convert.ToString(rtarjeta["RUC"]).Trim().PadRight(15);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["TIPO"]);
                        regTarjeta.Append(dtm);
                        // Same name split as in generaArchivoVentas for an RUC starting with "10":
                        // second word, third word, first word, each in a 20-character field.
                        if ("10" == Convert.ToString(rtarjeta["RUC"]).Trim().Substring(0, 2))
                        {
                            dtm = Convert.ToString(rtarjeta["RS"]).Trim().PadRight(60);
                            regTarjeta.Append(dtm);

                            String ban = Convert.ToString(rtarjeta["RS"]).Trim();
                            String[] words = ban.Split(' ');
                            if (words.Length >= 2)
                            {
                                dtm = words[1] == "" ? "".PadRight(20) : words[1].PadRight(20);
                                regTarjeta.Append(dtm);
                            }
                            else
                            {
                                regTarjeta.Append("".PadRight(20));
                            }
                            if (words.Length >= 3)
                            {
                                dtm = words[2] == "" ? "".PadRight(20) : words[2].PadRight(20);
                                regTarjeta.Append(dtm);
                            }
                            else
                            {
                                regTarjeta.Append("".PadRight(20));
                            }

                            if (words.Length >= 1)
                            {
                                dtm = words[0] == "" ? "".PadRight(20) : words[0].PadRight(20);
                                regTarjeta.Append(dtm);
                            }
                            else
                            {
                                regTarjeta.Append("".PadRight(20));
                            }
                        }
                        else
                        {
                            dtm = Convert.ToString(rtarjeta["RS"]).PadRight(60);
                            regTarjeta.Append(dtm);
                            dtm = Convert.ToString(rtarjeta["APE1"]);
                            regTarjeta.Append(dtm);
                            dtm = Convert.ToString(rtarjeta["APE2"]);
                            regTarjeta.Append(dtm);
                            dtm = Convert.ToString(rtarjeta["NOMBRE"]);
                            regTarjeta.Append(dtm);
                        }

                        dtm = Convert.ToString(rtarjeta["TDOCI"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RNUMDES"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RCODTASA"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RINDRET"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RMONTO"]);
                        regTarjeta.Append(dtm);
                        dtm = Convert.ToString(rtarjeta["RIGV"]);
                        regTarjeta.Append(dtm);

                        writeArchivo.WriteLine(regTarjeta);
                    }


                    // An empty path makes exportaBoletas load the ticket totals into dato3 and
                    // return without writing a file. This runs once, before the first dato3
                    // filter.
                    if (i == 1 && !exportaBoletas(desdeg, hastag, "",0))
                    {
                        return false;
                    }

                    // k selects the point of sale, PTOVTA01 to PTOVTA03. For each one, the day's
                    // ticket totals are written first and then its invoices.
                    for (int k = 1; k <= 3; k++)
                    {

                        DataView desData2;
                        desData2 = new DataView(dato3);
                        // The ticket filter puts the day first: day 5 of March 2016 gives
                        // '05/03/2016', unlike the year-first text used for dato2 and dato4.
                        String fecha3 = "'" + i.ToString().PadLeft(2).Replace(" ", "0") + "/" + desdeg.Month.ToString().PadLeft(2).Replace(" ", "0") + "/" + desdeg.Year + "'";
                        if (k == 1)
                        {
                            desData2.RowFilter = "salespoint = 'PTOVTA01' and FECHA=" + fecha3;
                        }
                        else
                            if (k == 2)
                            {
                                desData2.RowFilter = "salespoint = 'PTOVTA02' and FECHA=" + fecha3;
                            }
                            else
                                if (k == 3)
                                {
                                    desData2.RowFilter = "salespoint = 'PTOVTA03' and FECHA=" + fecha3;
                                }

                        // One line per ticket-total row of that point of sale and day; there may
                        // be none.
                        foreach (DataRow rtotalBol in desData2.ToTable().Rows)
                        {
                            StringBuilder regTotalBol = new StringBuilder();
                            // Ticket totals are written with type 04 on account 12121, with zero
                            // in the debit column and DEBE in the credit column.
                            regTotalBol.Append("04");
                            dtm = w;
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["FECHA"]);
                            fecha = Convert.ToDateTime(dtm);
                            dtm = fecha.ToString("dd/MM/yy");
                            regTotalBol.Append(dtm);
                            regTotalBol.Append("12121     ");
                            regTotalBol.Append("000000000.00");
                            dtm = Convert.ToString(rtotalBol["DEBE"]);
                            dtm = _FormatoNumero(dtm, "9.2");
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["MONEDA"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["TC"]);
                            dtm = _FormatoNumero(dtm, "2.7");
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["DOC"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["NUMERO"]);
                            // The same series prefixes per point of sale as in the sales file:
                            // 001-, 003- and 005-.
                            if (k == 1)
                            {
                                dtm = "001-" + dtm;
                            }
                            if (k == 2)
                            {
                                dtm = "003-" + dtm;
                            }
                            if (k == 3)
                            {
                                dtm = "005-" + dtm;
                            }
                            regTotalBol.Append(dtm.PadRight(40));
                            dtm = Convert.ToString(rtotalBol["FECHAD"]);
                            fechaD = Convert.ToDateTime(dtm);
                            dtm = fechaD.ToString("dd/MM/yy");
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["FECHAV"]);
                            fechaV = Convert.ToDateTime(dtm);
                            dtm = fechaV.ToString("dd/MM/yy");
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["CODIGO"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["CC"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["FE"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["PRE"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["MPAGO"]);
                            regTotalBol.Append(dtm);
                            // Ticket-total lines carry the fixed description "Cobranza del dia"
                            // instead of a stored text.
                            dtm = "Cobranza del dia".PadRight(60);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RNUMERO"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RTDOC"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RFECHA"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["SNUMERO"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["SFECHA"]);
                            regTotalBol.Append(dtm);
                            regTotalBol.Append(" 000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00");
                            dtm = Convert.ToString(rtotalBol["RUC"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["TIPO"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RS"]).PadRight(60);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["APE1"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["APE2"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["NOMBRE"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["TDOCI"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RNUMDES"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RCODTASA"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RINDRET"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RMONTO"]);
                            regTotalBol.Append(dtm);
                            dtm = Convert.ToString(rtotalBol["RIGV"]);
                            regTotalBol.Append(dtm);

                            writeArchivo.WriteLine(regTotalBol);
                        }

                        // Invoices are loaded into dato4 once, on the first row and first point of
                        // sale, just before the first dato4 filter.
                        if (i == 1 && k == 1 && !exporta(desdeg, hastag, ""))
                        {
                            return false;
                        }


                        DataView desData3;
                        desData3 = new DataView(dato4);
                        // Year-first day filter, the same form as for the card rows: '2016/03/05'
                        // for day 5 of March 2016.
                        String fecha4 = "'" + desdeg.Year + "/" + desdeg.Month.ToString().PadLeft(2).Replace(" ", "0") + "/" + i.ToString().PadLeft(2).Replace(" ", "0") + "'";

                        if (k == 1)
                        {
                            desData3.RowFilter = "SALESPOINT = 'PTOVTA01' and FECHA = " + fecha4;
                        }
                        else
                            if (k == 2)
                            {
                                desData3.RowFilter = "SALESPOINT = 'PTOVTA02' and FECHA =  " + fecha4;
                            }
                            else
                                if (k == 3)
                                {
                                    desData3.RowFilter = "SALESPOINT = 'PTOVTA03' and FECHA = " + fecha4;
                                }

                        foreach (DataRow rVentas in desData3.ToTable().Rows)
                        {
                            int indicador = 0;

                            // Voided invoices, those with an RUC of eleven zeros, are left out of
                            // the collections file entirely.
                            if (rVentas["RUC"].ToString().Trim() == "00000000000")
                            {
                                indicador = 1;
                            }

                            if (indicador != 1)
                            {
                                StringBuilder regTotalVentas = new StringBuilder();
                                // Invoice lines follow the ticket lines: type 04 and a credit on
                                // 12121 with DEBE. The invoice number has no prefix, and the
                                // customer fields are filled.
                                regTotalVentas.Append("04");
                                dtm = w;
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["FECHA"]);
                                fecha = Convert.ToDateTime(dtm);
                                dtm = fecha.ToString("dd/MM/yy");
                                regTotalVentas.Append(dtm);
                                regTotalVentas.Append("12121     ");
                                regTotalVentas.Append("000000000.00");
                                dtm = Convert.ToString(rVentas["DEBE"]);
                                dtm = _FormatoNumero(dtm, "9.2");
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["MONEDA"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["TC"]);
                                dtm = _FormatoNumero(dtm, "2.7");
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["DOC"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["NUMERO"]).PadRight(40);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["FECHAD"]);
                                fechaD = Convert.ToDateTime(dtm);
                                dtm = fechaD.ToString("dd/MM/yy");
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["FECHAV"]);
                                fechaV = Convert.ToDateTime(dtm);
                                dtm = fechaV.ToString("dd/MM/yy");
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["CODIGO"]).PadRight(15);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["CC"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["FE"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["PRE"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["MPAGO"]);
                                regTotalVentas.Append(dtm);
                                dtm = "Cobranza del dia".PadRight(60);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RNUMERO"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RTDOC"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RFECHA"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["SNUMERO"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["SFECHA"]);
                                regTotalVentas.Append(dtm);
                                regTotalVentas.Append(" 000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00000000000.00");
                                dtm = Convert.ToString(rVentas["RUC"]).PadRight(15);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["TIPO"]);
                                regTotalVentas.Append(dtm);
                                if ("10" == Convert.ToString(rVentas["RUC"]).Trim().Substring(0, 2))
                                {
                                    dtm = Convert.ToString(rVentas["RS"]).Trim().PadRight(60);
                                    regTotalVentas.Append(dtm);

                                    String ban = Convert.ToString(rVentas["RS"]).Trim();
                                    String[] words = ban.Split(' ');
                                    if (words.Length >= 2)
                                    {
                                        dtm = words[1] == "" ? "".PadRight(20) : words[1].PadRight(20);
                                        regTotalVentas.Append(dtm);
                                    }
                                    else
                                    {
                                        regTotalVentas.Append("".PadRight(20));
                                    }
                                    if (words.Length >= 3)
                                    {
                                        dtm = words[2] == "" ? "".PadRight(20) : words[2].PadRight(20);
                                        regTotalVentas.Append(dtm);
                                    }
                                    else
                                    {
                                        regTotalVentas.Append("".PadRight(20));
                                    }

                                    if (words.Length >= 1)
                                    {
                                        dtm = words[0] == "" ? "".PadRight(20) : words[0].PadRight(20);
                                        regTotalVentas.Append(dtm);
                                    }
                                    else
                                    {
                                        regTotalVentas.Append("".PadRight(20));
                                    }
                                }
                                else
                                {
                                    dtm = Convert.ToString(rVentas["RS"]).PadRight(60);
                                    regTotalVentas.Append(dtm);
                                    dtm = Convert.ToString(rVentas["APE1"]);
                                    regTotalVentas.Append(dtm);
                                    dtm = Convert.ToString(rVentas["APE2"]);
                                    regTotalVentas.Append(dtm);
                                    dtm = Convert.ToString(rVentas["NOMBRE"]);
                                    regTotalVentas.Append(dtm);
                                }

                                dtm = Convert.ToString(rVentas["TDOCI"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RNUMDES"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RCODTASA"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RINDRET"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RMONTO"]);
                                regTotalVentas.Append(dtm);
                                dtm = Convert.ToString(rVentas["RIGV"]);
                                regTotalVentas.Append(dtm);

                                writeArchivo.WriteLine(regTotalVentas);
                            }
                        }
                    }
                }
            // Flushes and closes the file before success is reported.
            writeArchivo.Close();
            return true;

            }
            catch (Exception e){
                MessageBox.Show(e.Message);
            throw e;
            }
            finally
            {
                if (writeArchivo != null)
                {
                    writeArchivo.Close();
                }
            }
        }
        /// <summary>
        /// Writes vtassbr.xlsx with the data of generaArchivoVentas: the ticket totals in dato2 and
        /// the invoices of List_FacturasxPtoVtaEfectivo loaded into dato, a worksheet each.
        /// </summary>
        private bool generaArchivoVentasExcel(string ruta, DateTime desdeg, DateTime hastag)
        {
            try
            {
                // dato2 has already been loaded by exportaBoletas, so only the invoices are loaded
                // here, into dato. A failed load returns false, and no workbook is written.
                if (!exporta(desdeg, hastag, "1"))
                {
                    return false;
                }
                // The sheet names are paired with the tables by position: tickets first, then
                // invoices.
                _ExportaExcel(ruta + "vtassbr.xlsx", new string[] { "Boletas", "Facturas" }, new DataTable[] { dato2, dato });
                return true;
            }
            catch (Exception e)
            {
                // The exception is rethrown after the message, so exportaBoletas returns false.
                MessageBox.Show(e.Message); throw e;
            }
        }

        /// <summary>
        /// Writes cbsbr.xlsx with the data of generaArchivoCobranzas: the collections in dato, the
        /// card rows in dato2, the ticket totals in dato3 and the invoices in dato4.
        /// </summary>
        private bool generaArchivoCobranzasExcel(string ruta, DateTime desdeg, DateTime hastag)
        {
            try
            {
                // The loads run in order and stop at the first failure: card rows into dato2,
                // ticket totals into dato3 through the empty path, then invoices into dato4. dato
                // already holds the collection rows from List_Cob1.
                if (!List_Cob2_Tarjeta(desdeg, hastag) || !exportaBoletas(desdeg, hastag, "", 0) || !exporta(desdeg, hastag, ""))
                {
                    return false;
                }
                // The workbook holds the four tables whole. Unlike the text file, it does no
                // per-day matching and does not drop voided invoices.
                _ExportaExcel(ruta + "cbsbr.xlsx", new string[] { "Cobranzas", "Tarjetas", "Boletas", "Facturas" }, new DataTable[] { dato, dato2, dato3, dato4 });
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message); throw e;
            }
        }

        /// <summary>
        /// Writes the rows of List_RegistroVentas into registroventas.xlsx in the output folder.
        /// </summary>
        private bool ExportarRegistroVentasExcel(DataTable tabla)
        {
            try
            {
                // The output folder is read straight from lblRuta's text.
                _ExportaExcel(lblRuta.Text + "\\" + "registroventas.xlsx", new string[] { "RegistroVentas" }, new DataTable[] { tabla });
                return true;
            }
            catch (Exception e)
            {
                // The rethrow makes List_RegistroVentas return false after the message.
                MessageBox.Show(e.Message); throw e;
            }
        }

        /// <summary>
        /// Saves a new workbook as archivo with one worksheet per table: the first row holds the
        /// column names, then one row per data row. An existing file of that name is replaced.
        /// </summary>
        private void _ExportaExcel(string archivo, string[] hojas, DataTable[] tablas)
        {
            // An existing file is deleted first, so SaveAs never finds a file of that name.
            if (File.Exists(archivo))
            {
                File.Delete(archivo);
            }
            // Starts a new Excel instance through COM Interop, so Excel must be installed where
            // this runs.
            Excel.Application excelApp = new Excel.Application();
            Excel.Workbook libro = excelApp.Workbooks.Add();
            for (int h = 0; h < tablas.Length; h++)
            {
                Excel.Worksheet hoja;
                // A new workbook already has sheets, and their number depends on Excel's settings.
                // These sheets are used first, 1-based, so table h goes to sheet h + 1. When there
                // are more tables than sheets, a sheet is added after the previous one. For
                // example, with one default sheet and four tables, h = 0 uses sheet 1, and h = 1,
                // 2 and 3 each add a sheet after sheet h.
                if (h < libro.Worksheets.Count)
                {
                    hoja = (Excel.Worksheet)libro.Worksheets[h + 1];
                }
                else
                {
                    hoja = (Excel.Worksheet)libro.Worksheets.Add(After: libro.Worksheets[h]);
                }
                // Names come from hojas by position, so hojas needs at least as many entries as
                // tablas.
                hoja.Name = hojas[h];
                // Cells are written one at a time, column by column. The column name goes in row
                // 1, and data row f goes in row f + 2, so the first data row lands in row 2.
                for (int c = 0; c < tablas[h].Columns.Count; c++)
                {
                    hoja.Cells[1, c + 1] = tablas[h].Columns[c].ColumnName;
                    for (int f = 0; f < tablas[h].Rows.Count; f++)
                    {
                        hoja.Cells[f + 2, c + 1] = tablas[h].Rows[f][c];
                    }
                }
            }
            // Saves to archivo, then closes the workbook and quits the Excel instance.
            libro.SaveAs(archivo);
            libro.Close();
            excelApp.Quit();
        }

        /// <summary>
        /// Disables the TXT button while the detailed option is checked, because that report has
        /// only an Excel version. Choosing another option unchecks this one and enables the button
        /// again.
        /// </summary>
        private void rbtDetallado_CheckedChanged(object sender, EventArgs e)
        {
            if (rbtDetallado.Checked == true)
            {
                button2.Enabled = false;
            }
            else
            {
                button2.Enabled = true;
            }
        }
    }
}
