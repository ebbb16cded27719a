/*
 * Declares the operations for preparing a local database and its subscription to a server
 * publication: testing connections, creating and checking databases, users and subscriptions,
 * backups, the local configuration folder and starting the sync agent. Every member is abstract,
 * so all behaviour comes from a subclass. Most operations take ConexionDB settings rather than
 * open connections; GetSucursales instead takes an SqlConnection, such as one from
 * GetSQLConnection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace CoffeeLibrary
{
    public abstract class IWizardFacade
    {

        public abstract void ChangeServerName(ConexionDB conexion, string oldServerName, string newServerName);
        /// <summary>
        /// Needs both connections plus the numeric id of a Sucursal, such as one returned by
        /// GetSucursales.
        /// </summary>
        public abstract void CreateDatabase(ConexionDB conexionLocal, ConexionDB conexionServidor, long idSucursal, string publicationName);
        public abstract void CreateDatabaseEfactura(ConexionDB conexionLocal, ConexionDB conexionServidor, string eFacturaDBName);
        public abstract void CreateSuscriptionInServer(ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName, string nombreSucursal);
        /// <summary>
        /// This is the only member that takes the sincronizarPorFTP flag, matching
        /// DatosSuscripcion.SincronizarPorFTP.
        /// </summary>
        public abstract void CreateSuscriptionLocal(ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName, long idSucursal, string nombreSucursal, bool sincronizarPorFTP);
        public abstract void CreateUser(ConexionDB conexion, string dbName, string userName, string password, string eFacturaDBName);

        public abstract void CreateDatosEmpresa(ConexionDB conexionServidor, ConexionDB conexionLocal, string dbEFName, string nombreSucursal);
        public abstract void CreateUserFromWindows(ConexionDB conexion, string dbName);
        public abstract void CreateUserOnServerFromLocalUser(ConexionDB conexionServidor, string publicationName);
        public abstract bool ExistsDataBase(ConexionDB conexionLocal, string dbName);
        public abstract void DeleteDataBase(ConexionDB conexionLocal, string dbName);
        public abstract void BackupDataBase(ConexionDB conexionLocal, string dbName, string filePath);
        public abstract bool ExistsSubscriptionInServer(ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName);
        public abstract bool ExistsPublicationInServer(ConexionDB conexion, string publicationName);
        public abstract bool ExistsSubscriptionLocal(ConexionDB conexion, string publicationName);
        public abstract bool ExistsUser(ConexionDB conexionServidor, string userName);
        public abstract bool ExistConfiguracionEmpresa(ConexionDB conexionLocal, string dbName);
        public abstract string GetCurrentWindowsUser();
        public abstract string GetCurrentMachineName();
        public abstract string GetServerName(ConexionDB conexion);
        /// <summary>
        /// The useDataBaseName flag lets a caller ask for a connection with or without the
        /// BaseDeDatos setting.
        /// </summary>
        public abstract SqlConnection GetSQLConnection(ConexionDB conexion, bool useDataBaseName);
        public abstract List<Sucursal> GetSucursales(SqlConnection conn);

        /// <summary>
        /// Takes no parameters, so any connection details must come from the implementation's own
        /// state.
        /// </summary>
        public abstract void StartSyncAgent();
        /// <summary>
        /// The result pairs a bool with a string; what each carries is left to the implementation.
        /// </summary>
        public abstract Tuple<bool,string> TestConection(ConexionDB conexion, bool useDataBaseName, bool checkSysAdminRole);
        
        

        public abstract bool ExistsLocalConfigurationFolderAndFiles(string folderPath);
        public abstract void CreateLocalConfigurationFolderAndFiles(string folderPath, ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName);
    }
}
