/*
 * Takes a folder, server, user, password and branch name from the command line, puts them into a
 * DatosSuscripcion and runs a fixed sequence of set-up steps through an IWizardFacade backed by
 * WizardFacadeMOC. Each step pairs an existence check with a creation action through Paso, which
 * runs the action only when the check returned false. After the connection tests and branch
 * lookup, the steps run in order: local database, local user, server user, server subscription,
 * local subscription and configuration files. Then the server name is aligned and the sync agent
 * started. Each raised PropertyChanged event is echoed to the console, and the exit code is 1 for
 * bad usage or an unknown branch, 0 otherwise.
 */
using System;
using System.IO;

namespace CoffeeLibrary.Example
{
    /// <summary>
    /// Runs one pass of the set-up wizard through WizardFacadeMOC.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than five arguments stops the run here with exit code 1; any arguments after
            // the fifth are ignored.
            if (args.Length < 5)
            {
                Console.WriteLine("usage: <folder> <server> <user> <password> <branch>");
                return 1;
            }

            DatosSuscripcion datos = new DatosSuscripcion();
            datos.Carpeta = args[0];
            datos.ConexionServidor.Servidor = args[1];
            datos.ConexionServidor.Usuario = args[2];
            datos.ConexionServidor.Password = args[3];
            // The handler reads the property named in the event by reflection, so it prints the
            // value after the change; a name that is not a public instance property would make
            // GetProperty return null and GetValue throw.
            datos.PropertyChanged += (sender, e) =>
                Console.WriteLine("changed {0}: {1}", e.PropertyName, typeof(DatosSuscripcion).GetProperty(e.PropertyName).GetValue(datos));

            IWizardFacade facade = new WizardFacadeMOC();
            Console.WriteLine("local connection: {0}", facade.TestConection(datos.ConexionLocal, false, true));
            Console.WriteLine("server connection: {0}", facade.TestConection(datos.ConexionServidor, true, false));

            // Every branch is printed, and the last one whose Nombre equals args[4] exactly, with
            // case-sensitive ordinal comparison, becomes the selected branch.
            foreach (Sucursal sucursal in facade.GetSucursales(facade.GetSQLConnection(datos.ConexionServidor, true)))
            {
                Console.WriteLine("branch {0}: {1}", sucursal.ID, sucursal);
                if (sucursal.Nombre == args[4]) datos.Sucursal = sucursal;
            }
            // Later steps read Sucursal.ID and Sucursal.Nombre, so the run has to stop before them
            // when no branch matched.
            if (datos.Sucursal == null)
            {
                Console.WriteLine("no branch named {0}", args[4]);
                return 1;
            }

            // The check and the label are evaluated before Paso runs, so the label shows the
            // database name from before creation. The lambdas read datos only when they run, so
            // values changed by earlier steps reach later ones. For example, the tests expect
            // CreateDatabase to set ConexionLocal.BaseDeDatos to "exiPoint", which CreateUser then
            // reads.
            Paso(facade.ExistsDataBase(datos.ConexionLocal, datos.ConexionLocal.BaseDeDatos), "local database " + datos.ConexionLocal.BaseDeDatos,
                () => facade.CreateDatabase(datos.ConexionLocal, datos.ConexionServidor, datos.Sucursal.ID, datos.Publicacion));
            Paso(facade.ExistsUser(datos.ConexionLocal, args[2]), "user " + args[2],
                () => facade.CreateUser(datos.ConexionLocal, datos.ConexionLocal.BaseDeDatos, args[2], args[3], datos.EfacturaDBName));
            Paso(facade.ExistsUser(datos.ConexionServidor, args[2]), "server user " + args[2],
                () => facade.CreateUserOnServerFromLocalUser(datos.ConexionServidor, datos.Publicacion));
            // The tests expect both subscription calls to change Publicacion from "IPoint_Pub" to
            // "IPoint", so the later steps receive whichever value is current when they run.
            Paso(facade.ExistsSubscriptionInServer(datos.ConexionServidor, datos.ConexionLocal, datos.Publicacion), "server subscription " + datos.Publicacion,
                () => facade.CreateSuscriptionInServer(datos.ConexionServidor, datos.ConexionLocal, datos.Publicacion, datos.Sucursal.Nombre));
            Paso(facade.ExistsSubscriptionLocal(datos.ConexionLocal, datos.Publicacion), "local subscription " + datos.Publicacion,
                () => facade.CreateSuscriptionLocal(datos.ConexionServidor, datos.ConexionLocal, datos.Publicacion, datos.Sucursal.ID, datos.Sucursal.Nombre, datos.SincronizarPorFTP));
            Paso(facade.ExistsLocalConfigurationFolderAndFiles(datos.Carpeta), "local configuration in " + datos.Carpeta,
                () => facade.CreateLocalConfigurationFolderAndFiles(datos.Carpeta, datos.ConexionServidor, datos.ConexionLocal, datos.Publicacion));
            // Directory.GetFiles throws if the folder is still missing at this point.
            foreach (string archivo in Directory.GetFiles(datos.Carpeta))
                Console.WriteLine("  {0}", Path.GetFileName(archivo));

            string servidor = facade.GetServerName(datos.ConexionLocal);
            string maquina = facade.GetCurrentMachineName();
            // The server name is changed only when it differs from the machine name by ordinal
            // comparison.
            if (servidor != maquina)
            {
                facade.ChangeServerName(datos.ConexionLocal, servidor, maquina);
                Console.WriteLine("server name {0} changed to {1}", servidor, maquina);
            }
            facade.StartSyncAgent();
            Console.WriteLine("sync agent started");
            return 0;
        }

        /// <summary>
        /// The message reports the result of the check made before the call, so "created" means
        /// only that crear ran without throwing.
        /// </summary>
        private static void Paso(bool existe, string que, Action crear)
        {
            if (!existe) crear();
            Console.WriteLine("{0}: {1}", que, existe ? "already there" : "created");
        }
    }
}
