/*
 * Hosts the dashboard view model and handles the window-level behavior. Minimizing hides the
 * window to a tray icon. Alerts show as an in-window toast, with a balloon tip while the window is
 * in the tray. Buttons act on game processes by the process id stored in their Tag. A two-second
 * timer polls a named event so another process can shut the dashboard down.
 */
using LauncherDashboard.Models;
using LauncherDashboard.Services;
using LauncherDashboard.ViewModels;
using System;
using System.Diagnostics;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using DrawingIcon = System.Drawing.Icon;

namespace LauncherDashboard.Views;
public partial class MainWindow : Window {
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr handle);
    [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr handle, int command);
    [DllImport("user32.dll")] private static extern bool IsIconic(IntPtr handle);
    private readonly MainWindowViewModel _viewModel;
    private readonly WinForms.NotifyIcon _tray;
    /// <summary>
    /// The event name includes a key built from the client root, so each client install has its own
    /// signal. Auto-reset means one signal is consumed by a single poll.
    /// </summary>
    private readonly EventWaitHandle _maintenanceExit = new(false, EventResetMode.AutoReset,
        @"Local\RogueII.Dashboard.Maintenance." + ConnectionService.RootKey(MaintenanceService.FindClientRoot()));
    private readonly DispatcherTimer _exitTimer = new() { Interval = TimeSpan.FromSeconds(2) };
    private int _toastVersion; private bool _closed;
    public MainWindow() {
        InitializeComponent();
        _exitTimer.Tick += (_, _) => {
            // A zero timeout turns this into a non-blocking poll, so the UI thread never waits
            // here.
            if (_maintenanceExit.WaitOne(0)) Application.Current.Shutdown();
        };
        _exitTimer.Start();
        _viewModel = new MainWindowViewModel(); DataContext = _viewModel;
        _tray = new WinForms.NotifyIcon { Icon = DrawingIcon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location), Text = "WYD Rogue II", Visible = false };
        _tray.MouseClick += (_, e) => { if (e.Button == WinForms.MouseButtons.Left) RestoreFromTray(); };
        var menu = new WinForms.ContextMenuStrip();
        menu.Items.Add("Abrir dashboard", null, (_, _) => RestoreFromTray());
        menu.Items.Add("Fechar dashboard", null, (_, _) => Close());
        _tray.ContextMenuStrip = menu;
        StateChanged += OnWindowStateChanged;
        _viewModel.NotificationRaised += Notify;
        // Places the window 16 units from the bottom-right corner of the work area, clamped to its
        // top-left edges, and starts the view model only once the window has loaded.
        Loaded += (_, _) => { var work = SystemParameters.WorkArea; Left = Math.Max(work.Left, work.Right - Width - 16); Top = Math.Max(work.Top, work.Bottom - Height - 16); _viewModel.Initialize(); };
        // _closed is set first so that a toast delay still pending will not touch the toast after
        // the window has closed.
        Closed += (_, _) => { _closed = true; _exitTimer.Stop(); _maintenanceExit.Dispose(); _viewModel.Shutdown(); _tray.ContextMenuStrip?.Dispose(); _tray.Dispose(); };
    }
    private async void Notify(DashboardAlert notice) {
        // Each call bumps the version, and only the latest toast may hide it: with alerts at 0s
        // and 3s, the first delay ends at 7s, finds a newer version and leaves the toast up, and
        // the second hides it at 10s.
        int current = ++_toastVersion;
        ToastTitle.Text = notice.title; ToastBody.Text = notice.message; Toast.Visibility = Visibility.Visible;
        SystemSounds.Asterisk.Play();
        // A minimized window has already been hidden to the tray, so the balloon tip is the only
        // notice the user can see then.
        if (WindowState == WindowState.Minimized) { _tray.Visible = true; _tray.ShowBalloonTip(5000, notice.title, notice.message, WinForms.ToolTipIcon.Info); }
        await Task.Delay(7000);
        if (!_closed && current == _toastVersion) Toast.Visibility = Visibility.Collapsed;
    }
    private void TopBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { if (e.ChangedButton == MouseButton.Left) DragMove(); }
    /// <summary>
    /// Minimizing hides the window and its taskbar entry and leaves only the tray icon;
    /// RestoreFromTray reverses each step.
    /// </summary>
    private void OnWindowStateChanged(object? sender, EventArgs e) { if (WindowState != WindowState.Minimized) return; _tray.Visible = true; ShowInTaskbar = false; Hide(); }
    private void RestoreFromTray() { ShowInTaskbar = true; WindowState = WindowState.Normal; Show(); Activate(); _tray.Visible = false; }
    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    private void MinimizeButton_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
    private void OpenDiscord_Click(object sender, RoutedEventArgs e) => OpenExternal("https://discord.com/invite/communityexample");
    private void OpenWebsite_Click(object sender, RoutedEventArgs e) => OpenExternal(NoticeService.Site);
    private static void OpenExternal(string url) { try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); } catch { } }
    /// <summary>
    /// The Tag holds a process id. A minimized window first gets a ShowWindow call and is then
    /// brought to the foreground; a bad id or an exited process is ignored.
    /// </summary>
    private void FocusClient_Click(object sender, RoutedEventArgs e) { try { using var p = Process.GetProcessById(Convert.ToInt32(((Button)sender).Tag)); if (IsIconic(p.MainWindowHandle)) ShowWindow(p.MainWindowHandle, 9); SetForegroundWindow(p.MainWindowHandle); } catch { } }
    /// <summary>
    /// Asks the client to close through its main window and does not kill the process.
    /// </summary>
    private void CloseClient_Click(object sender, RoutedEventArgs e) { try { using var p = Process.GetProcessById(Convert.ToInt32(((Button)sender).Tag)); p.CloseMainWindow(); } catch { } }
    /// <summary>
    /// Only absolute http or https addresses from the Tag are opened; anything else is ignored.
    /// </summary>
    private void OpenNews_Click(object sender, RoutedEventArgs e) { string url = Convert.ToString(((Button)sender).Tag) ?? ""; if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme=="https"||uri.Scheme=="http")) Process.Start(new ProcessStartInfo{FileName=uri.AbsoluteUri,UseShellExecute=true}); }
}
