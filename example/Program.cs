// Stands in for InstallUtil and Windows Installer: creates Installer1 and hands it the /KEY=value parameters.
using System;
using System.Collections;
using System.Configuration.Install;

namespace RPCMSI.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            Installer1 installer = new Installer1();
            installer.Context = new InstallContext();
            bool uninstall = false;
            foreach (string arg in args)
            {
                if (arg == "/u")
                {
                    uninstall = true;
                    continue;
                }
                int equals = arg.IndexOf('=');
                // Only /KEY=value with a non-empty key is taken, so the '=' must sit past index 1.
                // "/ID=1001" gives key "ID" and value "1001". A repeated key keeps the last value,
                // and other arguments are ignored.
                if (arg.StartsWith("/") && equals > 1)
                {
                    installer.Context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                }
            }

            if (uninstall)
            {
                installer.Uninstall(null);
                Console.WriteLine("RPCMSI uninstalled.");
            }
            else
            {
                // Commit gets the same state table that Install filled.
                Hashtable state = new Hashtable();
                installer.Install(state);
                installer.Commit(state);
                Console.WriteLine("RPCMSI installed: see appid.dat and MSIInstallerLog.txt in " + System.IO.Path.GetTempPath());
            }
        }
    }
}
