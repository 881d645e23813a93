using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DalvoVio {
    // What "-install" / "-uninstall" register: the service "DalvoVio".
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {
        public ProjectInstaller() {
            // LocalSystem with automatic start: the service comes up at boot without anyone
            // logging on.
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "DalvoVio", StartType = ServiceStartMode.Automatic });
        }
    }
}
