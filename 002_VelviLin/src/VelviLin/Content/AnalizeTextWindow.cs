using System.Windows;
using System.Windows.Controls;

namespace VelviLin.Content;

/// <summary>Fereastra cu textul extras al unei pagini: copiere și salt la o pagină.
/// O fereastră pe identificator: a doua cerere o aduce în față pe cea deschisă, cu textul nou.</summary>
public sealed class AnalizeTextWindow : Window
{
    private static readonly Dictionary<string, AnalizeTextWindow> Deschise = new();
    private readonly TextBox _text = new()
    {
        IsReadOnly = true, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto, FontFamily = new System.Windows.Media.FontFamily("Consolas"),
    };
    private Func<string, string>? _pentruCopiere;

    private AnalizeTextWindow(string eticheta, Action<int>? sariLaPagina)
    {
        Width = 640;
        Height = 560;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var copiaza = new Button { Content = eticheta, Padding = new Thickness(8, 2, 8, 2) };
        copiaza.Click += (_, _) => Clipboard.SetText(_pentruCopiere?.Invoke(_text.Text) ?? _text.Text);
        var bara = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        bara.Children.Add(copiaza);
        if (sariLaPagina != null)
        {
            var pagina = new TextBox { Width = 50, Margin = new Thickness(12, 0, 4, 0) };
            var du = new Button { Content = "Mergi la pagina", Padding = new Thickness(8, 2, 8, 2) };
            du.Click += (_, _) => { if (int.TryParse(pagina.Text.Trim(), out int nr)) sariLaPagina(nr); };
            bara.Children.Add(pagina);
            bara.Children.Add(du);
        }
        var panou = new DockPanel { Margin = new Thickness(8) };
        DockPanel.SetDock(bara, Dock.Top);
        panou.Children.Add(bara);
        panou.Children.Add(_text);
        Content = panou;
    }

    public static Task Show(Window proprietar, string text, string titlu, object? context,
        Func<string, string>? pentruCopiere, string etichetaCopiere,
        string identificatorFereastra = "", Action<int>? sariLaPagina = null)
    {
        if (!Deschise.TryGetValue(identificatorFereastra, out var fereastra))
        {
            fereastra = new AnalizeTextWindow(etichetaCopiere, sariLaPagina) { Owner = proprietar };
            Deschise[identificatorFereastra] = fereastra;
            fereastra.Closed += (_, _) => Deschise.Remove(identificatorFereastra);
        }
        fereastra.Title = titlu;
        fereastra._text.Text = text;
        fereastra._pentruCopiere = pentruCopiere;
        fereastra.Show();
        fereastra.Activate();
        return Task.CompletedTask;
    }
}
