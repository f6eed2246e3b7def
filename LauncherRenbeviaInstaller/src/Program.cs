using System;
using System.Windows;

namespace LauncherRenbeviaInstaller
{
    public static class Program
    {
        /// <summary>
        /// The first argument names the client folder to uninstall; without one, the folder the
        /// program runs from is taken.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory;
            Application application = new Application();
            application.Run(new UninstallWindow(root));
        }
    }
}
