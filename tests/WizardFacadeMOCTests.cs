/*
 * xunit tests that drive WizardFacadeMOC against a new DatosSuscripcion and facade in each test,
 * since xunit builds a fresh class instance per test. The name of every raised PropertyChanged
 * event is recorded in cambios, so tests can assert exactly which properties changed. The tests
 * pin the mock's visible behaviour: user-name prefixes, the database name, publication renaming,
 * branch order, the server-name change and the batch files written to a temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CoffeeLibrary.Tests
{
    /// <summary>
    /// DatosSuscripcion.Instancia is static, so every test stays in this one class and xunit runs
    /// them one at a time.
    /// </summary>
    public class WizardFacadeMOCTests
    {
        private readonly DatosSuscripcion datos = new DatosSuscripcion();
        private readonly IWizardFacade facade = new WizardFacadeMOC();
        private readonly List<string> cambios = new List<string>();

        public WizardFacadeMOCTests()
        {
            // Subscribing in the constructor means cambios holds only events raised during the
            // test body, never the initial values.
            datos.PropertyChanged += (sender, e) => cambios.Add(e.PropertyName);
        }

        [Fact]
        public void UsersAreMarkedAndRecognised()
        {
            // The user "pedro" should come back as "usupedro", with exactly one Usuario event; the
            // last argument is passed as null.
            facade.CreateUser(datos.ConexionLocal, "iPoint", "pedro", "clave", null);
            Assert.Equal("usupedro", datos.Usuario);
            Assert.Equal(new[] { "Usuario" }, cambios);
            Assert.True(facade.ExistsUser(datos.ConexionServidor, datos.Usuario));

            // A Windows-based user is expected to get the same "usu" prefix on the current
            // environment user name.
            facade.CreateUserFromWindows(datos.ConexionLocal, "iPoint");
            Assert.Equal("usu" + Environment.UserName, datos.Usuario);
            Assert.True(facade.ExistsUser(datos.ConexionServidor, datos.Usuario));

            facade.CreateUserOnServerFromLocalUser(datos.ConexionServidor, datos.Publicacion);
            Assert.StartsWith("POS", datos.UsuarioServidor);
            Assert.True(facade.ExistsUser(datos.ConexionServidor, datos.UsuarioServidor));
            // Only the prefixed names are expected to exist, so the bare "pedro" must be reported
            // missing.
            Assert.False(facade.ExistsUser(datos.ConexionServidor, "pedro"));
        }

        [Fact]
        public void CreateDatabaseMakesTheLocalDatabaseExist()
        {
            Assert.False(facade.ExistsDataBase(datos.ConexionLocal, datos.ConexionLocal.BaseDeDatos));
            // The call passes branch ID 1, and afterwards the local database name should read
            // "exiPoint".
            facade.CreateDatabase(datos.ConexionLocal, datos.ConexionServidor, 1, datos.Publicacion);
            Assert.Equal("exiPoint", datos.ConexionLocal.BaseDeDatos);
            Assert.True(facade.ExistsDataBase(datos.ConexionLocal, datos.ConexionLocal.BaseDeDatos));
        }

        [Fact]
        public void SubscriptionsRenameThePublication()
        {
            Assert.Equal("IPoint_Pub", datos.Publicacion);
            facade.CreateSuscriptionInServer(datos.ConexionServidor, datos.ConexionLocal, datos.Publicacion, "Punta Carretas");
            Assert.Equal("IPoint", datos.Publicacion);
            // Publicacion is reset so that the local subscription is checked from the same
            // starting value as the server one.
            datos.Publicacion = "IPoint_Pub";
            facade.CreateSuscriptionLocal(datos.ConexionServidor, datos.ConexionLocal, datos.Publicacion, 2, "Punta Carretas", false);
            Assert.Equal("IPoint", datos.Publicacion);

            Assert.True(facade.ExistsPublicationInServer(datos.ConexionServidor, datos.Publicacion));
            Assert.True(facade.ExistsSubscriptionInServer(datos.ConexionServidor, datos.ConexionLocal, datos.Publicacion));
            Assert.True(facade.ExistsSubscriptionLocal(datos.ConexionLocal, datos.Publicacion));
            // "Ventas" checks that the Exists methods do not simply answer true for any name.
            Assert.False(facade.ExistsPublicationInServer(datos.ConexionServidor, "Ventas"));
            Assert.False(facade.ExistsSubscriptionInServer(datos.ConexionServidor, datos.ConexionLocal, "Ventas"));
            Assert.False(facade.ExistsSubscriptionLocal(datos.ConexionLocal, "Ventas"));
        }

        [Fact]
        public void BranchesAreListedByName()
        {
            List<Sucursal> sucursales = facade.GetSucursales(facade.GetSQLConnection(datos.ConexionServidor, true));
            // Assert.Equal compares the sequences in order, so Montevideo Shopping must be listed
            // before Punta Carretas.
            Assert.Equal(new[] { "Montevideo Shopping", "Punta Carretas" }, sucursales.Select(s => s.ToString()));
        }

        [Fact]
        public void ConnectionTestSucceedsAndSyncAgentStarts()
        {
            // Success is expected as true with a null message; for StartSyncAgent the test only
            // checks that the call does not throw.
            Assert.Equal(Tuple.Create(true, (string)null), facade.TestConection(datos.ConexionLocal, true, true));
            facade.StartSyncAgent();
        }

        [Fact]
        public void ChangeServerNameMarksTheBranchServer()
        {
            facade.ChangeServerName(datos.ConexionLocal, facade.GetServerName(datos.ConexionLocal), facade.GetCurrentMachineName());
            // The expected value is fixed, whatever the machine name is, and ServidorSucursal must
            // be the only property announced.
            Assert.Equal("POS1MSCLEV _ CHANGED", datos.ServidorSucursal);
            Assert.Equal(new[] { "ServidorSucursal" }, cambios);
        }

        [Fact]
        public void LocalConfigurationIsWrittenOnce()
        {
            // A random name under the temp path gives a folder that does not exist yet, so the
            // first existence check must be false.
            string carpeta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                datos.ConexionServidor.Servidor = "central";
                datos.ConexionServidor.BaseDeDatos = "iPointCentral";
                datos.ConexionServidor.Usuario = "replica";
                datos.ConexionServidor.Password = "secreto";
                datos.ConexionLocal.BaseDeDatos = "iPointLocal";
                Assert.False(facade.ExistsLocalConfigurationFolderAndFiles(carpeta));

                facade.CreateLocalConfigurationFolderAndFiles(carpeta, datos.ConexionServidor, datos.ConexionLocal, "IPoint");
                Assert.True(facade.ExistsLocalConfigurationFolderAndFiles(carpeta));
                // The batch file should carry one SET line for each value of the server and local
                // connections and for the publication passed in.
                string sincronizar = File.ReadAllText(Path.Combine(carpeta, "Sincronizar_IPoint.bat"));
                foreach (string valor in new[] { "SET Publisher=central", "SET PublicationDB=iPointCentral", "SET user=replica",
                    "SET password=secreto", "SET SubscriptionDB=iPointLocal", "SET Publication=IPoint" })
                    Assert.Contains(valor, sincronizar);
                // The batch file holds the password, so on Unix it is expected to be readable and
                // writable by its owner only (mode 0600).
                if (!OperatingSystem.IsWindows())
                    Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(Path.Combine(carpeta, "Sincronizar_IPoint.bat")));
                // TrimEnd removes any trailing newline. Both paths are expected in full and in
                // quotes, with invis.vbs first and the batch file second.
                string invisible = File.ReadAllText(Path.Combine(carpeta, "Sync_IPoint_Invisible.bat")).TrimEnd();
                Assert.Equal(string.Format("wscript.exe \"{0}\" \"{1}\"", Path.Combine(carpeta, "invis.vbs"),
                    Path.Combine(carpeta, "Sincronizar_IPoint.bat")), invisible);

                // A second call with different values must leave the existing file exactly as
                // before, so nothing is rewritten once it exists.
                facade.CreateLocalConfigurationFolderAndFiles(carpeta, new ConexionDB { Servidor = "otro" }, new ConexionDB(), "Otra");
                Assert.Equal(sincronizar, File.ReadAllText(Path.Combine(carpeta, "Sincronizar_IPoint.bat")));
            }
            finally
            {
                // The recursive delete in finally removes the folder even when an assertion fails.
                Directory.Delete(carpeta, true);
            }
        }
    }
}
