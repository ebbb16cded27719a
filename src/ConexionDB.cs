/*
 * Holds the settings for reaching one SQL Server database, as plain properties with no validation.
 */
namespace CoffeeLibrary
{
    public class ConexionDB
    {
        public ConexionDB()
        {
            // 1433 is the standard SQL Server port; callers may overwrite it.
            Puerto = 1433;
        }
        public int Puerto { get; set; }
        public string Password { get; set; }
        public string Usuario { get; set; }
        public string BaseDeDatos { get; set; }
        public string Servidor { get; set; }
        public bool SeguridadIntegrada {get; set;}
    }
}
