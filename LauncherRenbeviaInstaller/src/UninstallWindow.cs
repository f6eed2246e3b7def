/*
 * Shows a fixed-size dialog that asks to confirm removing the installed game files under root,
 * runs UninstallService.Remove on a background thread and shows the outcome. The single button
 * first starts the removal and, after success, becomes a close button. A local flag shared by the
 * click and Closing handlers stops the window from closing while removal runs.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LauncherRenbeviaInstaller
{
    public sealed class UninstallWindow : Window
    {
        public UninstallWindow(string root)
        {
            Title = "Desinstalar WYD Rogue Season II";
            Width = 520;
            Height = 320;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(17, 21, 27));
            Foreground = new SolidColorBrush(Color.FromRgb(234, 207, 165));

            StackPanel panel = new StackPanel { Margin = new Thickness(28) };
            Content = panel;
            panel.Children.Add(new TextBlock {
                Text = "WYD ROGUE · SEASON II",
                FontFamily = new FontFamily("Constantia"),
                FontSize = 25,
                Margin = new Thickness(0, 0, 0, 16)
            });
            TextBlock message = new TextBlock {
                Text = "Remover os arquivos instalados do jogo nesta pasta? Arquivos adicionais serão preservados.\n\n" + root,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(message);
            Button button = new Button {
                Content = "DESINSTALAR",
                Padding = new Thickness(18, 10, 18, 10),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            panel.Children.Add(button);
            // Captured by both handlers below; while true, every close attempt is cancelled.
            bool working = false;

            Closing += delegate(object s, CancelEventArgs e) {
                if (working) e.Cancel = true;
            };
            button.Click += async delegate {
                // The button's label doubles as state, so a click after a successful removal
                // closes the window instead of running it again.
                if (Convert.ToString(button.Content) == "FECHAR")
                {
                    Close();
                    return;
                }
                working = true;
                button.IsEnabled = false;
                try
                {
                    // Task.Run keeps the UI responsive, and the await resumes on the UI thread, so
                    // message and button can be updated afterwards.
                    int removed = await Task.Run(delegate { return UninstallService.Remove(root, true); });
                    // Zero selects the plain success text; any other returned count selects the
                    // text about preserved files.
                    message.Text = removed == 0 ?
                        "Jogo desinstalado com sucesso." :
                        "Jogo desinstalado. Seus arquivos adicionais foram preservados na pasta.";
                    button.Content = "FECHAR";
                }
                catch (Exception ex)
                {
                    // The label stays DESINSTALAR here, so the user can retry.
                    message.Text = ex.Message;
                }
                finally
                {
                    // Runs on success and failure alike, so closing and clicking work again either
                    // way.
                    working = false;
                    button.IsEnabled = true;
                }
            };
        }
    }
}
