/*
 * Gathers every setting needed to set up a subscription: the local and server connections, the
 * chosen Sucursal, credentials, folder, publication name and sync options. Four string properties
 * (ServidorSucursal, Usuario, Password, UsuarioServidor) raise PropertyChanged when set, so bound
 * views refresh; the others change silently. A static Instancia exposes one shared object to the
 * rest of the library.
 */
using System.ComponentModel;

namespace CoffeeLibrary
{
    public class DatosSuscripcion : INotifyPropertyChanged
    {
        private static DatosSuscripcion _instancia;
        /// <summary>
        /// Returns the most recently constructed object, because the constructor assigns
        /// _instancia; only if none exists yet does the first access create one.
        /// </summary>
        internal static DatosSuscripcion Instancia
        {
            get
            {
                if (_instancia == null) _instancia = new DatosSuscripcion();
                return _instancia;
            }
        }
        public DatosSuscripcion()
        {
            Publicacion = "IPoint_Pub";
            Carpeta = @"C:\IPoint_Files";
            // The local connection targets localhost with SQL authentication and the default port
            // 1433 from ConexionDB.
            ConexionLocal = new ConexionDB { BaseDeDatos = "iPoint", Servidor = "localhost", SeguridadIntegrada = false};
            // Servidor is left unset here, so it must be filled before this connection is used.
            ConexionServidor = new ConexionDB { BaseDeDatos = "iPoint", SeguridadIntegrada = false };
            _instancia = this;
        }
        public ConexionDB ConexionLocal { get; set; }
        public ConexionDB ConexionServidor { get; set; }
        private string _servidorSucursal;


        public string ServidorSucursal
        {
            get { return _servidorSucursal; }
            set
            {
                _servidorSucursal = value;
                OnPropertyChanged("ServidorSucursal");
            }
        }


        public Sucursal Sucursal { get; set; }
        private string _usuario;

        public string Usuario
        {
            get { return _usuario; }
            set
            {
                _usuario = value;
                OnPropertyChanged("Usuario");
            }
        }
        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }
        private string _usuarioServidor;
        
        public string UsuarioServidor
        {
            get { return _usuarioServidor; }
            set
            {
                _usuarioServidor = value;
                OnPropertyChanged("UsuarioServidor");
            }
        }
        public string Carpeta { get; set; }
        public string Publicacion { get; set; }
        public bool ConexionLocalOK { get; set; }
        public bool ConexionServidorOK { get; set; }
        public bool SincronizarPorFTP { get; set; }
        public string EfacturaDBName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a subscriber detaching between the null check and
            // the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }





    }
}
