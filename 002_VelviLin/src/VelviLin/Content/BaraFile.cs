/*
 * A WPF tab strip for open documents. It is a Grid whose star-width first column holds a
 * horizontally scrolling StackPanel of tab borders, and whose auto-width second column holds a
 * list button that appears only when the tabs overflow. Each document object maps to a private
 * _Fila through a dictionary, while a separate list keeps the tab order; Adauga, Elimina and
 * Activeaza keep the dictionary, that list and the panel's children in step. Tabs raise FilaAleasa
 * on left click, and send every close request through CereInchidere to InchidereCeruta; the strip
 * never removes a tab itself, so the host must call Elimina.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace VelviLin.Content;

/// <summary>
/// Banda cu filele documentelor deschise: titlu, marcaj de document modificat, <c>●</c> în locul
/// crucii de închidere, meniu contextual per filă cu acțiuni în lot. Derularea se face cu rotița,
/// fără bară de defilare vizibilă; când filele nu încap, apare un buton cu lista lor.
/// Bara nu găzduiește conținutul: documentul e un <see cref="object"/> opac, descris de gazdă.
/// </summary>
public sealed class BaraFile : Grid
{
    private readonly ScrollViewer _derulare;
    private readonly StackPanel _panou;
    private readonly Border _butonLista;
    /// <summary>
    /// Maps each document to its tab. Lookup uses the document's own Equals and GetHashCode.
    /// </summary>
    private readonly Dictionary<object, _Fila> _file = new();
    /// <summary>
    /// Tab order, mirrored by the order of _panou.Children; the dictionary above gives no ordering,
    /// so this list drives the panel, the overflow list and the batch close actions.
    /// </summary>
    private readonly List<object> _ordine = new();
    /// <summary>
    /// May name a document that has no tab yet; Adauga then draws the new tab as active straight
    /// away, because it compares against this field.
    /// </summary>
    private object? _activ;

    /// <summary>Filă activată — documentul trece în prim-plan.</summary>
    public event Action<object>? FilaAleasa;

    /// <summary>
    /// Cererea de închidere a unor documente (de la cruce, clic mijlociu sau meniu).
    /// Bara nu elimină filele; gazda decide și apelează <see cref="Elimina"/>.
    /// </summary>
    public event Action<IReadOnlyList<object>>? InchidereCeruta;

    /// <summary>Documentele aflate în bară, în ordinea filelor.</summary>
    public IReadOnlyList<object> Documente => _ordine;

    public BaraFile()
    {
        // Column 0 takes all remaining width for the scroller; column 1 is sized to the list
        // button.
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Bottom alignment keeps the tabs flush with the strip's lower edge when the strip is
        // taller than they are.
        _panou = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
        // Hidden, not Disabled, keeps horizontal scrolling possible without a visible bar;
        // Disabled would measure the panel at the viewport width, so the tabs would be clipped
        // instead of scrolled.
        _derulare = new ScrollViewer
        {
            Content = _panou,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Focusable = false
        };
        // Preview lets the handler take the wheel before the ScrollViewer's own vertical handling
        // does.
        _derulare.PreviewMouseWheel += OnRoataMouse;
        // ScrollChanged also fires when the extent or viewport width changes, so adding or
        // removing tabs and resizing the window all re-evaluate the overflow button.
        _derulare.ScrollChanged += (_, _) => ActualizeazaButonLista();
        Children.Add(_derulare);

        _butonLista = CreeazaButonLista();
        SetColumn(_butonLista, 1);
        Children.Add(_butonLista);
    }

    #region Interfața publică

    /// <summary>Adaugă o filă pentru documentul dat; dacă există deja, o actualizează.</summary>
    public void Adauga(object document, DescriereFila descriere)
    {
        // A duplicate Adauga only refreshes the description; the tab keeps its current position.
        if (_file.ContainsKey(document))
        {
            Actualizeaza(document, descriere);
            return;
        }
        var fila = new _Fila(this, document);
        _file[document] = fila;
        _ordine.Add(document);
        _panou.Children.Add(fila.Radacina);
        fila.Aplica(descriere, ReferenceEquals(document, _activ));
    }

    /// <summary>Reaplică descrierea (titlu, marcaj de modificat, etichetă) unei file existente.</summary>
    public void Actualizeaza(object document, DescriereFila descriere)
    {
        if (_file.TryGetValue(document, out var fila))
            fila.Aplica(descriere, ReferenceEquals(document, _activ));
    }

    /// <summary>Elimină fila documentului.</summary>
    public void Elimina(object document)
    {
        // Unknown documents are ignored.
        if (!_file.Remove(document, out var fila)) return;
        _ordine.Remove(document);
        _panou.Children.Remove(fila.Radacina);
        // Removing the active tab leaves no tab active; the strip does not pick a successor.
        if (ReferenceEquals(_activ, document)) _activ = null;
    }

    /// <summary>
    /// Marchează fila activă; dacă <paramref name="primaFila"/>, fila activată trece pe prima
    /// poziție. Fila e adusă în vizibil după aranjare.
    /// </summary>
    public void Activeaza(object? document, bool primaFila = true)
    {
        // Stored even when null or unknown, so every tab below is drawn inactive in that case.
        _activ = document;
        foreach (var (doc, fila) in _file)
            fila.AplicaActiv(ReferenceEquals(doc, document));
        // With a null or unknown document no tab is active, and nothing is reordered or scrolled.
        if (document is null || !_file.TryGetValue(document, out var activa)) return;
        // An index of 0 means the tab is already first, so nothing moves. Example: with order [A,
        // B, C], activating C gives [C, A, B] in both the list and the panel.
        if (primaFila && _ordine.IndexOf(document) > 0)
        {
            _ordine.Remove(document);
            _ordine.Insert(0, document);
            _panou.Children.Remove(activa.Radacina);
            _panou.Children.Insert(0, activa.Radacina);
            // After the element under the cursor moves, synchronizing the mouse after layout
            // re-raises enter and leave, so the _subMouse hover flags match where the cursor now
            // is.
            Dispatcher.BeginInvoke(Mouse.Synchronize, DispatcherPriority.Loaded);
        }
        // Deferred to Loaded priority so it runs after layout has placed the tab at its new
        // position; an immediate call would scroll to the old arrangement.
        Dispatcher.BeginInvoke(new Action(activa.Radacina.BringIntoView), DispatcherPriority.Loaded);
    }

    #endregion
    #region Interacțiunile filelor

    private void CereInchidere(IEnumerable<object> documente)
    {
        // Callers pass a lazy Where over _ordine, or _ordine itself. Taking a copy first means the
        // host can call Elimina while handling the event without changing a list that is still
        // being enumerated.
        var lista = documente.ToList();
        // An empty request is not raised, for example "close others" when only one tab exists.
        if (lista.Count > 0) InchidereCeruta?.Invoke(lista);
    }

    #endregion
    #region Buton lista documente

    /// <summary>
    /// The 0.5 tolerance keeps sub-pixel differences between extent and viewport from showing the
    /// button.
    /// </summary>
    private void ActualizeazaButonLista() =>
        _butonLista.Visibility = _derulare.ScrollableWidth > 0.5
            ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Buton pictogramă la extrema dreapta a barei: afișat doar la file peste lățime.</summary>
    private Border CreeazaButonLista()
    {
        var pictograma = new TextBlock
        {
            Text = Pictograme.Deschide, FontFamily = new FontFamily(Pictograme.Familie),
            FontSize = 10, HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // A resource reference rather than a fixed brush, so the colour follows later changes to
        // the resource dictionaries.
        pictograma.SetResourceReference(TextBlock.ForegroundProperty, "AlternateNormalFont");
        var buton = new Border
        {
            Child = pictograma, Width = 24, Margin = new Thickness(2, 3, 2, 2),
            CornerRadius = new CornerRadius(3),
            Background = Brushes.Transparent,
            Cursor = Cursors.Hand,
            ToolTip = Pictograme.Compara + " Listă filelor",
            Visibility = Visibility.Collapsed
        };
        buton.MouseEnter += (_, _) => buton.SetResourceReference(Border.BackgroundProperty, "GlassBase");
        buton.MouseLeave += (_, _) => buton.Background = Brushes.Transparent;
        buton.MouseLeftButtonUp += DeschideListaFilelor;
        return buton;
    }

    /// <summary>
    /// Builds a new menu on each click from the current order, so titles, modified markers and the
    /// checked active entry are always up to date. Choosing an entry only raises FilaAleasa; the
    /// host decides whether to activate.
    /// </summary>
    private void DeschideListaFilelor(object? sender, MouseButtonEventArgs e)
    {
        var meniu = new ContextMenu { PlacementTarget = _butonLista, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
        foreach (var document in _ordine)
        {
            var fila = _file[document];
            var item = new MenuItem
            {
                Header = fila.Descriere.Modificat ? fila.Descriere.Titlu + " ●" : fila.Descriere.Titlu,
                ToolTip = fila.Descriere.Cale,
                IsChecked = ReferenceEquals(document, _activ)
            };
            item.Click += (_, _) => FilaAleasa?.Invoke(document);
            meniu.Items.Add(item);
        }
        meniu.IsOpen = true;
        e.Handled = true;
    }

    #endregion
    #region Derularea fără bară vizibilă — înglobată în bandă

    private void OnRoataMouse(object? sender, MouseWheelEventArgs e)
    {
        // Delta is positive when the wheel rolls up, so rolling up scrolls left. A typical notch
        // of 120 moves the view by 60 units.
        _derulare.ScrollToHorizontalOffset(_derulare.HorizontalOffset - e.Delta / 2.0);
        // Marking the event handled stops the default vertical wheel handling.
        e.Handled = true;
    }

    #endregion
    #region Descrierea unei file

    /// <summary>O filă a barei, cu vizualul reconstruit din <see cref="Descriere"/>.</summary>
        private sealed class _Fila
        {
            private const string GlifInchide = "\uE711";
            private const string PunctModificat = "●";
            private readonly BaraFile _bara;
            private readonly object _document;
            private readonly TextBlock _pictograma;
            private readonly TextBlock _titlu;
            private readonly Border _eticheta;
            private readonly TextBlock _textEticheta;
            private readonly Border _inchide;
            private readonly TextBlock _glifInchide;
            /// <summary>
            /// Active state, tab hover and close-box hover are combined in ActualizeazaVizual; each
            /// change of any of them redraws the tab.
            /// </summary>
            private bool _activa;
            private bool _subMouse;
            private bool _subMouseInchide;

            public Border Radacina { get; }
            /// <summary>
            /// Empty placeholder until the first Aplica, so ActualizeazaVizual can always read
            /// Modificat.
            /// </summary>
            public DescriereFila Descriere { get; private set; } =
                new("", null, false, null, null, null);

            public _Fila(BaraFile bara, object document)
            {
                _bara = bara;
                _document = document;
                _pictograma = new TextBlock
                {
                    FontFamily = new FontFamily(Pictograme.Familie), FontSize = 12,
                    Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center
                };
                _titlu = new TextBlock
                {
                    MaxWidth = 220, FontSize = 11.5, TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center
                };
                _textEticheta = new TextBlock
                {
                    FontSize = 9, FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                _textEticheta.SetResourceReference(TextBlock.ForegroundProperty, "NormalFont");
                _eticheta = new Border
                {
                    Child = _textEticheta, CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(5, 0, 5, 1), Margin = new Thickness(7, 1, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                _eticheta.SetResourceReference(Border.BackgroundProperty, "NewSchemeBrush1");
                _glifInchide = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                _inchide = new Border
                {
                    Child = _glifInchide, Width = 18, Height = 18,
                    Margin = new Thickness(6, 0, 0, 0), CornerRadius = new CornerRadius(3),
                    Background = Brushes.Transparent, VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = Pictograme.TooltipInchide
                };
                _inchide.MouseEnter += (_, _) => { _subMouseInchide = true; ActualizeazaVizual(); };
                _inchide.MouseLeave += (_, _) => { _subMouseInchide = false; ActualizeazaVizual(); };
                _inchide.MouseLeftButtonDown += (_, e) => e.Handled = true; // fără activare la apăsare
                // Handling the release stops it bubbling to the tab root, which would otherwise
                // raise FilaAleasa for the document being closed.
                _inchide.MouseLeftButtonUp += (_, e) => { _bara.CereInchidere(new[] { _document }); e.Handled = true; };

                var continut = new StackPanel { Orientation = Orientation.Horizontal };
                continut.Children.Add(_pictograma);
                continut.Children.Add(_titlu);
                continut.Children.Add(_eticheta);
                continut.Children.Add(_inchide);
                Radacina = new Border
                {
                    Child = continut,
                    Padding = new Thickness(10, 4, 5, 4),
                    Margin = new Thickness(0, 3, 1, 0),
                    CornerRadius = new CornerRadius(4, 4, 0, 0),
                    BorderThickness = new Thickness(0, 0, 0, 2),
                    Cursor = Cursors.Hand,
                    SnapsToDevicePixels = true,
                    ContextMenu = new ContextMenu()
                };
                Radacina.MouseEnter += (_, _) => { _subMouse = true; ActualizeazaVizual(); };
                Radacina.MouseLeave += (_, _) => { _subMouse = false; ActualizeazaVizual(); };
                // The tab activates on release, not on press.
                Radacina.MouseLeftButtonUp += (_, _) => _bara.FilaAleasa?.Invoke(_document);
                Radacina.MouseDown += (_, e) =>
                {
                    // MouseDown sees every button; only the middle button is handled here.
                    if (e.ChangedButton != MouseButton.Middle) return;
                    _bara.CereInchidere(new[] { _document }); // clic mijlociu
                    e.Handled = true;
                };
                // The same ContextMenu is rebuilt on each opening, so its enabled states reflect
                // the current tab count and path.
                Radacina.ContextMenuOpening += (_, _) => ConstruiesteMeniul();
            }

            /// <summary>Reconstruiește vizualul din descriere; <paramref name="activa"/> marchează fila activă.</summary>
            public void Aplica(DescriereFila descriere, bool activa)
            {
                Descriere = descriere;
                _titlu.Text = descriere.Titlu;
                _pictograma.Text = descriere.Pictograma ?? "";
                _pictograma.Visibility = string.IsNullOrEmpty(descriere.Pictograma)
                    ? Visibility.Collapsed : Visibility.Visible;
                // The label is shown upper-cased, using invariant culture rules; a null or empty
                // label collapses its badge.
                _textEticheta.Text = descriere.Eticheta?.ToUpperInvariant() ?? "";
                _eticheta.Visibility = string.IsNullOrEmpty(descriere.Eticheta)
                    ? Visibility.Collapsed : Visibility.Visible;
                var detaliiTooltip = new List<string>();
                if (!string.IsNullOrEmpty(descriere.Cale)) detaliiTooltip.Add(descriere.Cale);
                if (!string.IsNullOrEmpty(descriere.Detalii)) detaliiTooltip.Add(descriere.Detalii);
                if (descriere.Modificat) detaliiTooltip.Add("document nesalvat");
                // Example: path "C:\a.txt", no details and modified gives two tooltip lines, the
                // path and "document nesalvat". With no path, no details and no unsaved changes,
                // the tooltip falls back to the title.
                Radacina.ToolTip = detaliiTooltip.Count > 0 ? string.Join("\n", detaliiTooltip) : descriere.Titlu;
                AplicaActiv(activa);
            }

            public void AplicaActiv(bool activa)
            {
                _activa = activa;
                ActualizeazaVizual();
            }

            private void ActualizeazaVizual()
            {
                // The active look ignores hover: an active tab keeps its background under the
                // mouse.
                if (_activa)
                {
                    Radacina.SetResourceReference(Border.BackgroundProperty, "NewSchemeBrush2");
                    Radacina.SetResourceReference(Border.BorderBrushProperty, "PanelBackgroundBrush");
                    _titlu.SetResourceReference(TextBlock.ForegroundProperty, "NormalFont");
                    _pictograma.SetResourceReference(TextBlock.ForegroundProperty, "SecundaryColor");
                }
                else
                {
                    if (_subMouse) Radacina.SetResourceReference(Border.BackgroundProperty, "GlassBase");
                    else Radacina.Background = Brushes.Transparent;
                    Radacina.BorderBrush = Brushes.Transparent;
                    _titlu.SetResourceReference(TextBlock.ForegroundProperty, "AlternateNormalFont");
                    _pictograma.SetResourceReference(TextBlock.ForegroundProperty, "SideBarPaint");
                }
                var vizibil = _activa || _subMouse;
                // The modified dot replaces the close glyph only while neither the tab nor the
                // close box is hovered. Hovering the tab swaps it for the close glyph, so it can
                // be clicked.
                if (Descriere.Modificat && !_subMouseInchide && !_subMouse)
                {
                    _glifInchide.Text = PunctModificat;
                    _glifInchide.FontFamily = new FontFamily(Pictograme.Caseta);
                    _glifInchide.FontSize = 11;
                    _glifInchide.SetResourceReference(TextBlock.ForegroundProperty, "CGVisualsEmphasis01");
                    _inchide.Opacity = 1;
                }
                else
                {
                    _glifInchide.Text = GlifInchide;
                    _glifInchide.FontFamily = new FontFamily(Pictograme.Familie);
                    _glifInchide.FontSize = 8;
                    _glifInchide.SetResourceReference(TextBlock.ForegroundProperty,
                        _subMouseInchide ? "NormalFont" : "SideBarPaint");
                    // On an inactive, unhovered tab the close glyph is hidden through opacity, so
                    // it still takes up space and the tab width stays the same when hovered.
                    _inchide.Opacity = vizibil ? 1 : 0;
                }
                if (_subMouseInchide) _inchide.SetResourceReference(Border.BackgroundProperty, "MouseOverColor");
                else _inchide.Background = Brushes.Transparent;
            }

            private void ConstruiesteMeniul()
            {
                var meniu = Radacina.ContextMenu!;
                // Cleared because the same menu instance is reused on every opening.
                meniu.Items.Clear();
                var inchide = new MenuItem { Header = "Închide", InputGestureText = "Ctrl+F4" };
                inchide.Click += (_, _) => _bara.CereInchidere(new[] { _document });
                meniu.Items.Add(inchide);
                // Disabled when this is the only tab.
                var inchideAlte = new MenuItem { Header = "Închide toate celelalte documente", IsEnabled = _bara._ordine.Count > 1 };
                inchideAlte.Click += (_, _) => _bara.CereInchidere(
                    _bara._ordine.Where(d => !ReferenceEquals(d, _document)));
                meniu.Items.Add(inchideAlte);
                var inchideToate = new MenuItem { Header = "Închide toate" };
                // Passes the live order list; CereInchidere copies it before the host sees it.
                inchideToate.Click += (_, _) => _bara.CereInchidere(_bara._ordine);
                meniu.Items.Add(inchideToate);
                // Captured when the menu is built; the click handlers use this path even if the
                // description changes while the menu is open.
                var cale = Descriere.Cale;
                meniu.Items.Add(new Separator());
                var clipboard = new MenuItem { Header = "Copiază calea completă", IsEnabled = !string.IsNullOrEmpty(cale) };
                // A failure to open the clipboard is ignored.
                clipboard.Click += (_, _) => { try { Clipboard.SetText(cale); } catch (System.Runtime.InteropServices.ExternalException) { } };
                meniu.Items.Add(clipboard);
                // The file's existence is checked each time the menu opens.
                var explorer = new MenuItem { Header = "Deschide locația în Windows Explorer", IsEnabled = !string.IsNullOrEmpty(cale) && File.Exists(cale) };
                explorer.Click += (_, _) =>
                {
                    // Explorer's "/select," switch opens the containing folder with the file
                    // selected; the path is quoted so spaces survive. Any launch failure is
                    // ignored.
                    try { global::System.Diagnostics.Process.Start(new global::System.Diagnostics.ProcessStartInfo("explorer.exe", "/select,\"" + cale + "\"") { UseShellExecute = true }); }
                    catch (global::System.Exception) { }
                };
                meniu.Items.Add(explorer);
            }
        }

    #endregion
}
