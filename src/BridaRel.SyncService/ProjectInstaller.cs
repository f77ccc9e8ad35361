/*
 * Registers the sync program as a Windows service when the .NET installer tool runs. A process
 * installer runs it under LocalSystem, and a service installer sets automatic start and
 * dependencies on winmgmt and Netman. When installation finishes, the service installer's
 * AfterInstall handler starts the service. The constructor then overwrites the designer's display
 * name and description with resource strings.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;

namespace BridaRel.SyncService
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            // Must run first, because it creates serviceInstaller, which the next lines
            // dereference, and it sets the designer defaults that those lines replace.
            InitializeComponent();

            // Initialize ServiceInstaller's descriptions from resources.
            this.serviceInstaller.DisplayName = BridaRel.SyncService.Properties.Resources.ServiceDisplayName;
            this.serviceInstaller.Description = BridaRel.SyncService.Properties.Resources.ServiceDescription;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            this.serviceInstaller.Description = "Synchronize your BridaRel remote";
            this.serviceInstaller.DisplayName = "BridaRel Sync Service";
            this.serviceInstaller.ServiceName = "DradaRo";
            this.serviceInstaller.ServicesDependedOn = new string[] { "winmgmt", "Netman" };
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller_AfterInstall);
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller,
                this.serviceInstaller});
        }

        #endregion

        private void serviceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // Start the Service that was just installed
            using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(this.serviceInstaller.ServiceName))
            {
                // Start throws if the service cannot be started, and nothing here catches that
                // exception.
                sc.Start();
            }
        }
    }
}
