using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReporteGrifoPro.Tests
{
    /// <summary>
    /// Drives the real Form1 as a user does: sets its controls, clicks its buttons and accepts the
    /// dialogs they open, keeping the text of each message box.
    /// </summary>
    sealed class Ventana : IDisposable
    {
        public readonly Form1 Form = new Form1();
        public readonly string Carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public Ventana()
        {
            Directory.CreateDirectory(Carpeta);
            Form.Show();
        }

        public T Control<T>(string nombre) where T : Control
        {
            return (T)Form.Controls[nombre];
        }

        /// <summary>Marzo of the year in the box, the test's own folder, and the report.</summary>
        public void Elige(string reporte)
        {
            Control<ComboBox>("comboBox1").SelectedIndex = 2;
            Control<Label>("lblRuta").Text = Carpeta;
            Control<RadioButton>(reporte).Checked = true;
        }

        public List<string> Pulsa(string boton)
        {
            var mensajes = new List<string>();
            var vistos = new HashSet<Form>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form dialogo in Application.OpenForms)
                {
                    if (dialogo != Form && vistos.Add(dialogo))
                    {
                        var texto = dialogo.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        mensajes.Add(texto == null ? dialogo.Text : (string)texto.GetValue(dialogo));
                        ((Button)dialogo.AcceptButton).PerformClick();
                        break;
                    }
                }
            };
            timer.Start();
            Control<Button>(boton).PerformClick();
            timer.Dispose();
            return mensajes;
        }

        public void Dispose()
        {
            Form.Dispose();
            Directory.Delete(Carpeta, true);
        }
    }

    /// <summary>
    /// The SQL Server stand-in of stubs/sqlserver, on the port of this project's App.config; the
    /// procedures in falla (comma-separated) fail.
    /// </summary>
    public sealed class ServidorSql : IDisposable
    {
        readonly Process proceso;

        public ServidorSql() : this("")
        {
        }

        internal ServidorSql(string falla)
        {
            string puerto = new SqlConnectionStringBuilder(Connection.connectionString()).DataSource.Split(',')[1];
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "sqlserver", "server.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            var inicio = new ProcessStartInfo("python3", "stubs/sqlserver/server.py " + puerto)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            inicio.EnvironmentVariables["GRIFO_FALLA"] = falla;
            proceso = Process.Start(inicio);
            proceso.StandardOutput.ReadLine();
            // A failed connection leaves its pool refusing at once for a while; start afresh.
            SqlConnection.ClearAllPools();
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
