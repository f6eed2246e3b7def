using System.Windows;

namespace LauncherDashboard;
/// <summary>
/// Opens MainWindow, which creates its own view model and initializes it once loaded.
/// </summary>
public partial class App : Application { }
