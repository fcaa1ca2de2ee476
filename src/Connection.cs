/*
 * Returns the configured "coneccion" connection string, read anew on each call.
 */
using System.Configuration;

namespace ReporteGrifoPro
{
    public class Connection
    {
        public static string connectionString() 
        {
            // A missing entry makes this throw NullReferenceException.
            return ConfigurationManager.ConnectionStrings["coneccion"].ConnectionString;
        }
    }
}
