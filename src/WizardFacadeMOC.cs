/*
 * Stands in for the setup wizard's database and replication operations without contacting a
 * server. Most methods write fixed or prefixed values into the shared DatosSuscripcion.Instancia
 * singleton or into the ConexionDB passed in. The Exists checks test the same prefixes ("ex",
 * "IPoi", "usu", "POS"), so a value produced by a Create method and passed back to its matching
 * check reports that it exists. Only CreateLocalConfigurationFolderAndFiles touches the file
 * system: it writes a hidden-launch VBScript, a merge-replication batch and a batch that chains
 * the two, and ExistsLocalConfigurationFolderAndFiles looks for those three files.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CoffeeLibrary
{
    public class WizardFacadeMOC : IWizardFacade
    {
        public override void ChangeServerName(ConexionDB conexion, string oldServerName, string newServerName)
        {
            // Parameters are ignored; the shared singleton gets a fixed server name whatever
            // oldServerName and newServerName hold.
            DatosSuscripcion.Instancia.ServidorSucursal = "POS1MSCLEV _ CHANGED";
        }

        public override void CreateSuscriptionLocal(ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName, long idSucursal, string nombreSucursal, bool sincronizarPorFTP)
        {
            // The stored name "IPoint" begins with "IPoi", so passing it to any of the three
            // publication or subscription Exists checks returns true.
            DatosSuscripcion.Instancia.Publicacion = "IPoint";
        }

        public override void CreateUser(ConexionDB conexion, string dbName, string userName, string password, string eFacturaDBName)
        {
            // The "usu" prefix makes ExistsUser accept the stored name; for example, "admin" is
            // stored as "usuadmin".
            DatosSuscripcion.Instancia.Usuario = "usu" + userName;
        }

        public override void CreateUserFromWindows(ConexionDB conexion, string dbName)
        {
            DatosSuscripcion.Instancia.Usuario = "usu" + GetCurrentWindowsUser();
        }

        public override void CreateUserOnServerFromLocalUser(ConexionDB conexionServidor, string publicationName)
        {
            // Prepends "POS" to the current value, so each call adds another prefix; a null value
            // becomes just "POS" through string concatenation.
            DatosSuscripcion.Instancia.UsuarioServidor = "POS" + DatosSuscripcion.Instancia.UsuarioServidor;
        }

        public override bool ExistsDataBase(ConexionDB conexionLocal, string dbName)
        {
            // Only the prefix is tested, matching the "ex" that CreateDatabase prepends; a null
            // dbName throws NullReferenceException.
            return dbName.StartsWith("ex");
        }

        public override void DeleteDataBase(ConexionDB conexionLocal, string dbName)
        {
            //Not implemented
        }

        public override void BackupDataBase(ConexionDB conexionLocal, string dbName, string filePath)
        {
            //Not implemented
        }

        public override bool ExistsPublicationInServer(ConexionDB conexionServidor, string publicationName)
        {
            return publicationName.StartsWith("IPoi");
        }

        public override bool ExistsSubscriptionInServer(ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName)
        {
            return publicationName.StartsWith("IPoi");
        }

        public override bool ExistsSubscriptionLocal(ConexionDB conexion, string publicationName)
        {
            return publicationName.StartsWith("IPoi");
        }

        public override bool ExistsUser(ConexionDB conexionServidor, string userName)
        {
            // Accepts names built by CreateUser ("usu") or by CreateUserOnServerFromLocalUser
            // ("POS").
            return userName.StartsWith("usu") || userName.StartsWith("POS");
        }

        public override void CreateDatosEmpresa(ConexionDB conexionServidor, ConexionDB conexionLocal, string dbEFName, string nombreSucursal)
        {
            //Not implemented
        }



        public override bool ExistConfiguracionEmpresa(ConexionDB conexionLocal, string dbName)
        {
            return true;
        }

        public override string GetCurrentWindowsUser()
        {
            return Environment.UserName;
        }

        public override string GetCurrentMachineName()
        {
            return Environment.MachineName;
        }

        public override string GetServerName(ConexionDB conexion)
        {
            // Returns the same name whatever ChangeServerName stored, and
            // CreateLocalConfigurationFolderAndFiles writes this value as the Subscriber.
            return "POS1MSCLEV";
        }

        public override SqlConnection GetSQLConnection(ConexionDB conexion, bool useDataBaseName)
        {
            // The connection has no connection string and is not opened.
            return new SqlConnection();
        }

        public override List<Sucursal> GetSucursales(SqlConnection conn)
        {
            // A fixed list of two branches with IDs 1 and 2; the connection argument is not used.
            return new List<Sucursal>
            {
                new Sucursal { Nombre = "Montevideo Shopping", ID = 1 },
                new Sucursal { Nombre = "Punta Carretas", ID = 2 }
            };
        }

        public override void StartSyncAgent()
        {
        }

        public override Tuple<bool, string> TestConection(ConexionDB conexion, bool useDataBaseName, bool checkSysAdminRole)
        {
            // Reports success with a null message, ignoring checkSysAdminRole.
            return new Tuple<bool, string>(true, null);
        }

        public override void CreateDatabase(ConexionDB conexionLocal, ConexionDB conexionServidor, long idSucursal, string publicationName)
        {
            // Changes the caller's ConexionDB in place: "Ventas" becomes "exVentas", which
            // ExistsDataBase then accepts, and a second call yields "exexVentas".
            conexionLocal.BaseDeDatos = "ex" + conexionLocal.BaseDeDatos;
        }

        public override void CreateSuscriptionInServer(ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName, string nombreSucursal)
        {
            DatosSuscripcion.Instancia.Publicacion = "IPoint";
        }

        
        public override void CreateLocalConfigurationFolderAndFiles(string folderPath, ConexionDB conexionServidor, ConexionDB conexionLocal, string publicationName)
        {
            try
            {
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
                string fileName = string.Empty;
                List<string> fileLines = null;

                fileName = Path.Combine(folderPath, "invis.vbs");
                // Each of the three files is written only when missing, so an existing file is
                // kept as it is and new connection data never reaches it.
                if (!File.Exists(fileName))
                {
                    fileLines = new List<string>();
                    // The VBScript runs its first argument, quoted, with window style 0 (hidden)
                    // and without waiting for it to finish (False).
                    fileLines.Add("CreateObject(\"Wscript.Shell\").Run \"\"\"\" & WScript.Arguments(0) & \"\"\"\", 0, False");
                    createFile(fileName, fileLines);
                }

                fileName = Path.Combine(folderPath, "Sincronizar_IPoint.bat");
                if (!File.Exists(fileName))
                {
                    // Probes four fixed install locations in order and takes the first that
                    // exists; if none does, the marker text goes into the batch, so the failure
                    // shows when the batch runs, not here.
                    string REPLMERG_PATH = File.Exists("C:\\Program Files (x86)\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE") ? "C:\\Program Files (x86)\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE" :
                                             File.Exists("C:\\Program Files\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE") ? "C:\\Program Files\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE" :
                                             File.Exists("C:\\Archivos de Programa\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE") ? "C:\\Archivos de Programa\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE" :
                                             File.Exists("C:\\Archivos de Programa (x86)\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE") ? "C:\\Archivos de Programa (x86)\\Microsoft SQL Server\\100\\COM\\REPLMERG.EXE" :
                    "ERRR PATH REPLMERG.EXE";

                    string serverName = GetServerName(conexionLocal);
                    fileLines = new List<string>();
                    fileLines.Add("ECHO OFF");
                    fileLines.Add(string.Format("SET Publisher={0}", conexionServidor.Servidor));
                    fileLines.Add(string.Format("SET Subscriber={0}", serverName));
                    fileLines.Add(string.Format("SET PublicationDB={0}", conexionServidor.BaseDeDatos));
                    fileLines.Add(string.Format("SET SubscriptionDB={0}", conexionLocal.BaseDeDatos));
                    fileLines.Add(string.Format("SET Publication={0}", publicationName));
                    fileLines.Add(string.Format("SET user={0}", conexionServidor.Usuario));
                    // The server password is written in plain text into the batch file, so the file
                    // is created readable and writable by the current user only.
                    fileLines.Add(string.Format("SET password={0}", conexionServidor.Password));
                    // The merge-agent command reads the SET variables above; the Publisher also
                    // serves as Distributor, both log in with the server user and password
                    // (security mode 0), and the subscriber uses security mode 1.
                    fileLines.Add(string.Format("{0} -Publication %Publication%  -Publisher %Publisher%  -Subscriber  %Subscriber%  -Distributor %Publisher%  -PublisherDB %PublicationDB%  -SubscriberDB %SubscriptionDB% -SubscriptionType 1  -ParallelUploadDownload 1   -DistributorLogin %user% -DistributorPassword %password% -DistributorSecurityMode  0 -PublisherLogin %user% -PublisherPassword %password% -PublisherSecurityMode  0   -SubscriberSecurityMode  1 -OutputVerboseLevel 1 -Validate 0", REPLMERG_PATH));

                    // The empty file is created with restricted permissions before any text is
                    // written; FileMode.CreateNew throws IOException if the file appeared after
                    // the existence check.
                    if (OperatingSystem.IsWindows())
                    {
                        FileSecurity security = new FileSecurity();
                        // Turns off inheritance and discards inherited rules, so the single rule
                        // added next, for the current user's SID, is the only access granted.
                        security.SetAccessRuleProtection(true, false);
                        security.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
                        new FileInfo(fileName).Create(FileMode.CreateNew, FileSystemRights.FullControl, FileShare.None, 4096, FileOptions.None, security).Close();
                    }
                    else
                    {
                        // Outside Windows the new file gets Unix mode owner read and write only.
                        new FileStream(fileName, new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite }).Close();
                    }
                    // createFile opens the file that already exists and writes into it, so the
                    // permissions just set remain on it.
                    createFile(fileName, fileLines);
                }

                fileName = Path.Combine(folderPath, "Sync_IPoint_Invisible.bat");
                if (!File.Exists(fileName))
                {
                    fileLines = new List<string>();
                    // Passes the sync batch as the VBScript's argument, so the merge runs without
                    // a visible console window.
                    fileLines.Add(string.Format("wscript.exe \"{0}\" \"{1}\"", Path.Combine(folderPath, "invis.vbs"), Path.Combine(folderPath, "Sincronizar_IPoint.bat")));
                    createFile(fileName, fileLines);
                }
            }
            catch (Exception e)
            {
                throw e;
            }            
        }



        public override bool ExistsLocalConfigurationFolderAndFiles(string folderPath)
        {
            // All three files must exist; their contents are not checked.
            return File.Exists(Path.Combine(folderPath, "invis.vbs")) 
                && File.Exists(Path.Combine(folderPath, "Sincronizar_IPoint.bat"))
                && File.Exists(Path.Combine(folderPath, "Sync_IPoint_Invisible.bat"));
        }


        /// <summary>
        /// Writes the lines to filePath, replacing any earlier content; each line ends with a
        /// newline.
        /// </summary>
        private void createFile(string filePath, List<string> fileLines)
        {
            FileInfo file = new FileInfo(filePath);
            // Creates the file if it is missing or truncates it if present, and closes it at once
            // so the writer below can open it.
            file.Create().Close();

            // The StreamWriter(string) constructor opens with FileMode.Create and UTF-8 encoding;
            // the using block flushes and closes the file even if a write throws.
            using (TextWriter textFile = new StreamWriter(filePath))
            {
                foreach (string line in fileLines)
                    textFile.WriteLine(line);
            }
        }

        public override void CreateDatabaseEfactura(ConexionDB conexionLocal, ConexionDB conexionServidor, string eFacturaDBName)
        {
            //Not implemented
        }
    }
}
