/*
 * Drives the dashboard window. Initialize starts the connection listener on a background task and
 * a two-second timer. Each tick rebuilds the session list, and at most every fifteen seconds the
 * timer also loads news and announcements and then checks maintenance. New high-priority
 * announcements go out through NotificationRaised. Every background operation shares one
 * cancellation token, which Shutdown cancels.
 */
using LauncherDashboard.Helpers;
using LauncherDashboard.Models;
using LauncherDashboard.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LauncherDashboard.ViewModels;
public sealed class MainWindowViewModel : ObservableObject {
    /// <summary>
    /// The client root is resolved once when the object is constructed, and both services and
    /// StartClient use it.
    /// </summary>
    private readonly string _root = MaintenanceService.FindClientRoot();
    private readonly ConnectionService _connections;
    private readonly NoticeService _notices = new();
    private readonly MaintenanceService _maintenance;
    private readonly CancellationTokenSource _cancel = new();
    /// <summary>
    /// Holds "id:revision" keys of the announcements already handled, so an announcement raises a
    /// notification only once for each revision.
    /// </summary>
    private readonly HashSet<string> _announced = [];
    private readonly System.Windows.Threading.DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(2) };
    /// <summary>
    /// Starts at MinValue, so the first timer tick, about two seconds after Initialize, loads
    /// notices at once.
    /// </summary>
    private DateTime _nextRefresh = DateTime.MinValue;
    private string _tab = "accounts", _status = "Conectando ao reino...", _maintenanceText = "";
    private bool _busy, _muted, _initialized;
    public event Action<DashboardAlert>? NotificationRaised;

    public ObservableCollection<ConnectionSlot> Connections { get; } = [];
    public ObservableCollection<DashboardNews> News { get; } = [];
    public ObservableCollection<DashboardAlert> Alerts { get; } = [];
    public RelayCommand StartClientCommand { get; }
    public RelayCommand AccountsCommand { get; }
    public RelayCommand NewsCommand { get; }
    public RelayCommand AlertsCommand { get; }
    public RelayCommand ReloadCommand { get; }
    public RelayCommand ToggleMuteCommand { get; }

    public MainWindowViewModel() {
        _connections = new ConnectionService(_root);
        _maintenance = new MaintenanceService(_root);
        StartClientCommand = new RelayCommand(StartClient);
        AccountsCommand = new RelayCommand(() => Tab = "accounts");
        NewsCommand = new RelayCommand(() => Tab = "news");
        AlertsCommand = new RelayCommand(() => Tab = "alerts");
        ReloadCommand = new RelayCommand(async () => await RefreshAsync());
        ToggleMuteCommand = new RelayCommand(() => IsMuted = !IsMuted);
        _timer.Tick += async (_, _) 
        => {
            RefreshSessions();
            // The deadline is moved forward before awaiting, so ticks that fire while a load is
            // running do not start another one.
            if (DateTime.UtcNow >= _nextRefresh) {
                _nextRefresh = DateTime.UtcNow.AddSeconds(15); await RefreshAsync();
            }
        };
    }

    /// <summary>
    /// ShowAccounts, ShowNews and ShowAlerts are computed from Tab, so they are re-announced only
    /// when the tab really changes.
    /// </summary>
    public string Tab { get => _tab; private set { if (SetProperty(ref _tab, value)) { OnPropertyChanged(nameof(ShowAccounts)); OnPropertyChanged(nameof(ShowNews)); OnPropertyChanged(nameof(ShowAlerts)); } } }
    public bool ShowAccounts => Tab == "accounts";
    public bool ShowNews => Tab == "news";
    public bool ShowAlerts => Tab == "alerts";
    public bool HasNoConnections => Connections.Count == 0;
    public string SessionCount => $"{Connections.Count} janela(s) do WYD";
    public string StatusMessage { get => _status; private set => SetProperty(ref _status, value); }
    public string MaintenanceText { get => _maintenanceText; private set => SetProperty(ref _maintenanceText, value); }
    public bool IsMuted { get => _muted; private set { SetProperty(ref _muted, value); OnPropertyChanged(nameof(MuteLabel)); } }
    public string MuteLabel => IsMuted ? "REATIVAR AVISOS" : "SILENCIAR AVISOS";

    public void Initialize() {
        // Guards against a second call, which would start another listener and restart the timer.
        if (_initialized) return; _initialized = true;
        _ = Task.Run(() => _connections.ListenAsync(_cancel.Token));
        RefreshSessions(); _timer.Start();
    }
    private void RefreshSessions() {
        Connections.Clear();
        foreach (var slot in _connections.RefreshStates()) Connections.Add(slot);
        // Both values are computed from the collection and have no change events of their own, so
        // they are raised by hand after each rebuild.
        OnPropertyChanged(nameof(HasNoConnections)); OnPropertyChanged(nameof(SessionCount));
    }
    private async Task RefreshAsync() {
        // Keeps a manual reload and a timer tick from running loads at the same time; the flag is
        // cleared only in the final finally block.
        if (_busy) return; _busy = true;
        try {
            var response = await _notices.LoadAsync(_cancel.Token);
            // An unsuccessful response is treated like a failed request, so News and Alerts keep
            // their previous contents and only the status text changes.
            if (!response.success) throw new InvalidDataException("Resposta inválida do site.");
            News.Clear(); foreach (var item in response.news) News.Add(item);
            Alerts.Clear(); HashSet<string> live = [];
            foreach (var notice in response.announcements) {
                Alerts.Add(notice); string key = $"{notice.id}:{notice.revision}"; live.Add(key);
                // The key is added before the mute check, so announcements that arrive while muted
                // are recorded and do not notify after unmuting.
                if (notice.priority >= 8 && _announced.Add(key) && !IsMuted) NotificationRaised?.Invoke(notice);
            }
            // Forgets keys that are no longer served, so an announcement that is removed and later
            // returns with the same revision notifies again.
            _announced.RemoveWhere(k => !live.Contains(k));
            StatusMessage = $"{Alerts.Count} aviso(s) ativo(s) · Portal Rogue";
        } catch (OperationCanceledException) { }
        catch { StatusMessage = "Aguardando a API do Portal Rogue · sessões locais ativas"; }
        // The maintenance check runs even when the notice load failed, and its error text replaces
        // the maintenance message.
        try { MaintenanceText = await _maintenance.CheckAsync(_cancel.Token); } catch (OperationCanceledException) { } catch (Exception ex) { MaintenanceText = "Manutenção: " + ex.Message; } finally { _busy = false; }
    }
    private void StartClient() {
        // Starts the game executable from the client root with that folder as working directory; a
        // failure is reported in StatusMessage and is not thrown.
        try { Process.Start(new ProcessStartInfo { FileName = Path.Combine(_root, "WYDRogue.exe"), WorkingDirectory = _root, UseShellExecute = true }); }
        catch (Exception ex) { StatusMessage = "Não foi possível abrir o jogo: " + ex.Message; }
    }
    /// <summary>
    /// Cancelling the shared token stops the listener and any load still in progress.
    /// </summary>
    public void Shutdown() { _timer.Stop(); _cancel.Cancel(); }
}
